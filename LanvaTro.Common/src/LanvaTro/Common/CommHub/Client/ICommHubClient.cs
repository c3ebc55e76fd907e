/*
 * Declares a messaging client that sends a message to a named subscriber, either waiting up to a
 * timeout in seconds for a response or not. Also declares a server that adds start and stop
 * listening.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LanvaTro.Common.CommHub.Client.Models;
using LanvaTro.Common.Web;

namespace LanvaTro.Common.CommHub.Client
{
    public interface ICommHubConfiguration : IWebApiConfiguration
    {
        int ProcessingThreadCount { get; }
    }

    public interface ICommHubClient
    {
        Task<ResponseMessage<T>> SendReceive<T>(string ToSubscriber, int TimeoutSeconds, object message, CancellationToken token = default);
        Task<ResponseMessage> SendReceive(string ToSubscriber, int TimeoutSeconds, object message, CancellationToken token = default);
        Task Send(string ToSubscriber, object message, CancellationToken token = default);
    }

    public interface ICommHubServer : ICommHubClient
    {
        bool IsListening { get; }
        /// <summary>
        /// Set to turn each incoming message into a string.
        /// </summary>
        Func<IMessage, Task<string>> ProcessIncommingMessage { get; set; }
        ICommHubServer StartListening();
        ICommHubServer StopListening();
    }
}
