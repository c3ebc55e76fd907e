/*
 * A single contract that combines web API settings, HTTP client access and token details, and adds
 * a way to supply login credentials.
 */
using LanvaTro.Common.Web;

using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Authentication;

namespace PeldeVik.HandHeld.Zebra
{
    public interface ISetLoginWebApiConfiguration : IWebApiConfiguration, IHttpClientProvider, ITokenInfo
    {
        void SetLoginCredential(string username, string password, string server);
    }

}
