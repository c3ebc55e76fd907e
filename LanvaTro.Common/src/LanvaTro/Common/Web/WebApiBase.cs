/*
 * Base class for JSON web API clients that put a bearer token on each request. GetAccessToken
 * posts the configuration's security payload to the API's /token endpoint. It caches the result in
 * a static dictionary keyed by the configuration's cache key, so instances that share a key reuse
 * one token until it reports IsExpiring. GetClient and CreateHttpRequestMessageAsync both get the
 * token first, then apply the global headers and then the per-call headers, so a per-call value
 * replaces a global one of the same name. A configuration that also implements IHttpClientProvider
 * supplies the HttpClient; otherwise a new one is created.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanvaTro.Common.CommHub.Client.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace LanvaTro.Common.Web
{
    public abstract class WebApiBase
    {
        /// <summary>
        /// Static, so token refreshes are serialized across every subclass and instance, not just
        /// within this one.
        /// </summary>
        private static SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Shared by all instances; configurations that return the same cache key share one token.
        /// </summary>
        private static ConcurrentDictionary<string, AccessToken> _tokens = new ConcurrentDictionary<string, AccessToken>();

        protected Dictionary<string, string> AdditionalHeadersGlobal { get; set; } = new Dictionary<string, string>();
        protected readonly ILogger _logger;
        protected readonly IWebApiConfiguration _config;
        protected string BaseUrl => _config.ApiBase;

        public WebApiBase(IWebApiConfiguration config, ILoggerFactory loggerFactory = null)
        {
            _config = config;
            _logger = loggerFactory?.CreateLogger(GetType());
        }

        protected Task<HttpClient> CreateHttpClientAsync(CancellationToken cancellationToken) => GetClient(cancellationToken);
        /// <summary>
        /// Sets the headers on the message rather than on a client, so no client's default headers
        /// change.
        /// </summary>
        protected async Task<HttpRequestMessage> CreateHttpRequestMessageAsync(CancellationToken cancellationToken, Dictionary<string, string> pSpecificHeaders = null)
        {
            var ret = new HttpRequestMessage();
            ret.Headers.Authorization = await GetAuthorizationHeader(cancellationToken);

            // Add headers in AdditionalHeadersGlobal
            if (AdditionalHeadersGlobal.Count > 0)
                foreach (var header in AdditionalHeadersGlobal)
                {
                    // Removing before adding replaces a header instead of appending a second
                    // value. For example, a global X-A of 1 and a specific X-A of 2 leave only 2.
                    if (ret.Headers.Contains(header.Key))
                        ret.Headers.Remove(header.Key);
                    ret.Headers.Add(header.Key, header.Value);
                }
            
            //Add headers in pSpecificHeaders
            if (pSpecificHeaders?.Count > 0)
                foreach (var header in pSpecificHeaders)
                {
                    if (ret.Headers.Contains(header.Key))
                        ret.Headers.Remove(header.Key);
                    ret.Headers.Add(header.Key, header.Value);
                }

            return ret;
        }

        protected async Task<HttpClient> GetClient(CancellationToken cancellationToken = default, Dictionary<string, string> pSpecificHeaders = null)
        {
            // If IWebApiConfiguration also implements IHttpClientProvider, use the IHttpClientProvider
            HttpClient client;
            if (_config is IHttpClientProvider p)
            {
                // A provider's client is used as it is, and its default Authorization and extra
                // headers are overwritten below on each call.
                client = p.GetHttpClient();
            }
            else
            {
                // Connection: close drops the connection after each request, and Accept asks for
                // JSON.
                client = new HttpClient();
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Add("Connection", "close");
                client.DefaultRequestHeaders.Add("Accept", "application/json");
            }

            // Getting the token here may first trigger a login POST through GetAccessToken.
            client.DefaultRequestHeaders.Authorization = await GetAuthorizationHeader(cancellationToken);
            
            // Add headers in AdditionalHeadersGlobal
            if (AdditionalHeadersGlobal.Count > 0)
                foreach (var header in AdditionalHeadersGlobal)
                {
                    if (client.DefaultRequestHeaders.Contains(header.Key))
                        client.DefaultRequestHeaders.Remove(header.Key);
                    client.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            
            //Add headers in pSpecificHeaders
            if (pSpecificHeaders?.Count > 0)
                foreach (var header in pSpecificHeaders)
                {
                    if (client.DefaultRequestHeaders.Contains(header.Key))
                        client.DefaultRequestHeaders.Remove(header.Key);
                    client.DefaultRequestHeaders.Add(header.Key, header.Value);
                }

            return client;
        }

        protected StringContent MakeJsonContent(object content, JsonSerializerSettings settings = null)
        {
            // Builds a UTF-8 JSON body. Without settings, Json.NET applies
            // JsonConvert.DefaultSettings when those are set.
            return settings != null 
                ? new StringContent(JsonConvert.SerializeObject(content, settings), Encoding.UTF8, "application/json")
                : new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
        }

        private async Task<AuthenticationHeaderValue> GetAuthorizationHeader(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var token = await GetAccessToken(cancellationToken);
            return new AuthenticationHeaderValue("Bearer", token.token);
        }

        /// <summary>
        /// Copies every writable property of the current JsonConvert.DefaultSettings onto settings
        /// and replaces any values already set there. When no defaults are registered, settings is
        /// left as it is.
        /// </summary>
        public virtual void UpdateJsonSerializerSettings(JsonSerializerSettings settings)
        {
            var old = JsonConvert.DefaultSettings?.Invoke();
            if (old.IsNotNull())
            {
                foreach (var p in settings.GetType().GetProperties().Where(x => x.CanWrite))
                {
                    p.SetValue(settings, p.GetValue(old));
                }
            }
        }



        public async Task<AccessToken> GetAccessToken(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _semaphore.WaitAsync();
            try
            {
                AccessToken token;
                var cacheKey = _config.GetCacheKey();
                _tokens.TryGetValue(cacheKey, out token);
                // A missing or expiring token triggers a new login; otherwise the cached token is
                // returned without a network call.
                if (token == null || token.IsExpiring)
                {
                    // The old entry is removed first so the TryAdd below does not find the key
                    // already present.
                    if(token != null && !_tokens.TryRemove(cacheKey, out var _))
                        throw new Exception("Failed to remove the old token from the dictionary");

                    var externalClient = false;
                    HttpClient client;
                    
                    if (_config is IHttpClientProvider p)
                    {
                        client = p.GetHttpClient();
                        // Marks the client as belonging to the provider, so it is not disposed at
                        // the end.
                        externalClient = true;
                    }
                    else
                    {
                        client = new HttpClient();
                        client.DefaultRequestHeaders.Clear();
                        client.DefaultRequestHeaders.Add("Connection", "close");
                        client.DefaultRequestHeaders.Add("Accept", "application/json");
                    }

                    var response = await client.PostAsync($"{_config.ApiBase.TrimEnd('/')}/token", MakeJsonContent(_config.GetSecurityPayload()), cancellationToken);
                    if (!response.IsSuccessStatusCode)
                    {
                        var responseText = await response.Content.ReadAsStringAsync();
                        // The response body goes into the inner exception's message, so the
                        // server's reply is kept.
                        throw new Exception("Failed to Login, Please try again.", new Exception("WebException Response: " + responseText));
                    }

                    token = await response.DeserializeContent<AccessToken>();
                    if(!_tokens.TryAdd(cacheKey, token))
                        throw new Exception("Failed to add the token to the dictionary");
                    _logger?.LogInformation("Successfully Aquired a token");

                    // A configuration that also implements ITokenInfo receives each newly fetched
                    // token, but never a cached one.
                    if(_config is ITokenInfo tk)
                        await tk.SetCurrentToken(token);

                    if (!externalClient)
                    {
                        client.Dispose();
                    }
                }
                
                return token;
            }
            finally
            {
                // Released in finally, so a failed login or a cancelled post does not leave later
                // callers waiting forever.
                _semaphore.Release();
            }
                
            

        }
    }
}
