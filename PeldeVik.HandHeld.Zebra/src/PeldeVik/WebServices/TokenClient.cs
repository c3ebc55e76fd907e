using System.Threading;
using System.Threading.Tasks;
using LanvaTro.Common.CommHub.Client.Models;
using LanvaTro.Common.Web;
using Microsoft.Extensions.Logging;

namespace PeldeVik.WebServices
{
    public interface ITokenClient
    {
        Task<AccessToken> GetAccessToken(CancellationToken cancellationToken);
    }

    /// <summary>Signs in at the server's /token route with the configured credentials (WebApiBase keeps the token).</summary>
    public class TokenClient : WebApiBase, ITokenClient
    {
        public TokenClient(IWebApiConfiguration config, ILoggerFactory loggerFactory = null) : base(config, loggerFactory) { }
    }
}
