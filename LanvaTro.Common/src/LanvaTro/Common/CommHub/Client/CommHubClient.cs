/*
 * Posts JSON messages to a relay web API. Send delivers one message to a subscriber and only
 * checks the HTTP status. SendReceive also returns the reply as a ResponseMessage, passing its
 * timeout in the query string, and its generic overload turns the reply's JSON payload into a
 * typed object.
 */
using LanvaTro.Common.CommHub.Client.Models;
using LanvaTro.Common.Web;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaTro.Common.CommHub.Client
{
	public class CommHubClient : WebApiBase, ICommHubClient
	{
		protected class ControllerEndpoint
		{
			public const string SEND = "Relay/Send";
			public const string SEND_RECEIVE = "Relay/SendReceive";
			public const string SEND_RESPONSE = "Relay/SendResponse";
			public const string WAIT_FOR_MESSAGES = "Relay/WaitForMessages";
		}

		public CommHubClient(ICommHubConfiguration options, ILoggerFactory loggerFactory) : base(options, loggerFactory) { }
		/// <summary>
		/// Delegates to the untyped overload, then deserializes the reply's JSON string into T only
		/// when IsSuccess is true; on failure Response is default(T), so null for reference types.
		/// </summary>
		public async Task<ResponseMessage<T>> SendReceive<T>(string ToSubscriber, int TimeoutSeconds, object message, CancellationToken token = default)
		{
			var result = await SendReceive(ToSubscriber, TimeoutSeconds, message, token);
			return new ResponseMessage<T>()
			{
				IsSuccess = result.IsSuccess,
				Id = result.Id,
				Response = result.IsSuccess ? JsonConvert.DeserializeObject<T>(result.Response) : default,
				To = result.To
			};
		}
		public async Task<ResponseMessage> SendReceive(string ToSubscriber, int TimeoutSeconds, object message, CancellationToken token = default)
		{
			using (var httpClient = await GetClient(token))
			{
                // TrimEnd keeps a trailing slash on ApiBase from doubling, so "base/" and "base"
                // both give "base/Relay/SendReceive?…".
                var url = $"{_config.ApiBase.TrimEnd('/')}/{ControllerEndpoint.SEND_RECEIVE}?ToSubscriber={ToSubscriber}&TimeoutSeconds={TimeoutSeconds}";
                var response = await httpClient.PostAsync(url, MakeJsonContent(message), token).ConfigureAwait(false);

                // Throws HttpRequestException on any non-2xx status, so a failed call never
                // reaches deserialization.
                response.EnsureSuccessStatusCode();
                return await response.DeserializeContent<ResponseMessage>();
            }
		}
		public async Task Send(string ToSubscriber, object message, CancellationToken token = default)
		{
			using (var httpClient = await GetClient(token))
			{
				var url = $"{_config.ApiBase.TrimEnd('/')}/{ControllerEndpoint.SEND}?ToSubscriber={ToSubscriber}";
				var response = await httpClient.PostAsync(url, MakeJsonContent(message), token).ConfigureAwait(false);

				response.EnsureSuccessStatusCode();
			}
		}
	}
}
