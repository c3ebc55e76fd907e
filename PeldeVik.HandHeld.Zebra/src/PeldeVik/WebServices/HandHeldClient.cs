/*
 * Calls the server's hand-held routes. Each public method only chooses an HTTP method, a route
 * with its query, and an optional body, then delegates to SendAsync. SendAsync builds the client
 * and request through WebApiBase, sends the request, turns a failure status into an exception and
 * deserializes the JSON answer into the requested type.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanvaTro.Common.Web;
using Microsoft.Extensions.Logging;
using PeldeVik.HandHeld.Zebra.Models;

namespace PeldeVik.WebServices
{
    /// <summary>
    /// The hand-held routes of PeldeVik.WebServices (api/HandHeld/...): each call sends its request with the
    /// bearer token of the current login and reads the JSON answer; a refused request throws with the server's text.
    /// </summary>
    public class HandHeldClient : WebApiBase, IHandHeldClient
    {
        public HandHeldClient(IWebApiConfiguration config, ILoggerFactory loggerFactory = null) : base(config, loggerFactory) { }

        /// <summary>
        /// A null companyId is interpolated as an empty string, so the query becomes "companyId=".
        /// A Guid is written in its hyphenated 36-character form.
        /// </summary>
        public Task<int> GetInactiveLogoutTimeAsync(Guid? companyId = default, CancellationToken cancellationToken = default)
            => SendAsync<int>(HttpMethod.Get, $"InactiveLogoutTime?companyId={companyId}", null, cancellationToken);

        public Task<IList<string>> GetPermissionsAsync(Guid? companyId = default, CancellationToken cancellationToken = default)
            => SendAsync<IList<string>>(HttpMethod.Get, $"Permissions?companyId={companyId}", null, cancellationToken);

        /// <summary>
        /// The POST routes send the body as JSON. A null body is sent with no content at all.
        /// </summary>
        public Task<ScanAction> GetProductLinesAsync(ScanAction body = default, CancellationToken cancellationToken = default)
            => SendAsync<ScanAction>(HttpMethod.Post, "ProductLines", body, cancellationToken);

        /// <summary>
        /// targetId is URL-escaped, so "A B" is sent as "A%20B". A null targetId is sent as an
        /// empty value.
        /// </summary>
        public Task<IList<TargetDetail>> GetTargetDetailAsync(Guid? companyId = default, string targetId = default, CancellationToken cancellationToken = default)
            => SendAsync<IList<TargetDetail>>(HttpMethod.Get, $"TargetDetail?companyId={companyId}&targetId={Uri.EscapeDataString(targetId ?? "")}", null, cancellationToken);

        /// <summary>
        /// The only route here with no query string.
        /// </summary>
        public Task<IList<IdNameItem>> GetUserCompanyListAsync(CancellationToken cancellationToken = default)
            => SendAsync<IList<IdNameItem>>(HttpMethod.Get, "UserCompanyList", null, cancellationToken);

        public Task<IList<IdNameItem>> GetUserSOShipStationListAsync(Guid? companyId = default, CancellationToken cancellationToken = default)
            => SendAsync<IList<IdNameItem>>(HttpMethod.Get, $"UserSOShipStationList?companyId={companyId}", null, cancellationToken);

        public Task<ScanAction> ProcessScanActionAsync(ScanAction body = default, CancellationToken cancellationToken = default)
            => SendAsync<ScanAction>(HttpMethod.Post, "ProcessScanAction", body, cancellationToken);

        public Task<TxnActionContext> ProcessTxnActionAsync(TxnActionContext body = default, CancellationToken cancellationToken = default)
            => SendAsync<TxnActionContext>(HttpMethod.Post, "ProcessTxnAction", body, cancellationToken);

        /// <summary>
        /// Shared by every public call: route is appended to BaseUrl under api/HandHeld.
        /// </summary>
        private async Task<T> SendAsync<T>(HttpMethod method, string route, object body, CancellationToken cancellationToken)
        {
            var client = await CreateHttpClientAsync(cancellationToken);
            using (var request = await CreateHttpRequestMessageAsync(cancellationToken))
            {
                request.Method = method;
                // Trimming means a BaseUrl with or without a trailing slash yields exactly one
                // slash before "api".
                request.RequestUri = new Uri($"{BaseUrl.TrimEnd('/')}/api/HandHeld/{route}");
                if (body != null)
                    request.Content = MakeJsonContent(body);
                using (var response = await client.SendAsync(request, cancellationToken))
                {
                    // The exception carries only the response text, not the status code.
                    if (!response.IsSuccessStatusCode)
                        throw new Exception(await response.Content.ReadAsStringAsync());
                    // The response and request are disposed by the usings only after
                    // deserialization finishes, because the await happens inside them.
                    return await response.DeserializeContent<T>();
                }
            }
        }
    }
}
