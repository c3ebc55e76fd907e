/*
 * Declares work done on one accepted TCP socket until cancelled.
 */
using System.Net.Sockets;
using System.Threading;

namespace LanvaTro.Common.Server.TCP
{
    public interface ITcpWork
    {
        void Execute(Socket client, CancellationToken token);
    }
}
