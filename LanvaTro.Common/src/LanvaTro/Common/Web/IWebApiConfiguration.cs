/*
 * Declares a Web API's base address, cache key and security payload. Also declares an HttpClient
 * source and a setter for the current AccessToken.
 */
using System.Net.Http;
using System.Threading.Tasks;
using LanvaTro.Common.CommHub.Client.Models;

namespace LanvaTro.Common.Web
{
    public interface IWebApiConfiguration
    {
        string ApiBase { get; }
        string GetCacheKey();
        object GetSecurityPayload();
    }

    public interface IHttpClientProvider
    {
        HttpClient GetHttpClient();
    }

    public interface ITokenInfo
    {
        Task SetCurrentToken(AccessToken token);
    }
}
