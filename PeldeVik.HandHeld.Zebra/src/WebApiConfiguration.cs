/*
 * Holds the server address and login credentials the web clients use and builds what they send to
 * log in. SetLoginCredential sets all three values together. The base URL, cache key and payload
 * read them afresh on each call, and before that call the server is the loopback address and both
 * credentials are null. The payload is the credentials, UI culture name and current Unix time,
 * serialized as JSON. A received token is parsed as a JWT and passed to the user state service.
 */
using System;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LanvaTro.Common.CommHub.Client.Models;
using LanvaTro.Common.Web;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using LoginPayload = PeldeVik.HandHeld.Zebra.Models.LoginPayload;

namespace PeldeVik.HandHeld.Zebra
{
    public class WebApiConfiguration : ISetLoginWebApiConfiguration
    {
        private readonly HttpClient _client;
        private string _server = "127.0.0.1";

        public WebApiConfiguration(HttpClient client)
        {
            _client = client;
        }

        public string ApiBase => "https://" + _server + "/" + @"PeldeVik.WebServices";

        public string Password
        {
            get;
            private set;
        }

        public string Username
        {
            get;
            private set;
        }

        public string GetCacheKey()
        {
            // Combines base URL, username and password, so changing any of them gives a different
            // key, barring hash collisions.
            return (ApiBase + "_" + Username + "_" + Password).GetHashCode().ToString();
        }



        public HttpClient GetHttpClient()
        {
            return _client;
        }

        public object GetSecurityPayload()
        {
            var timestamp = DateTimeOffset.Now.ToUnixTimeSeconds();
            var loginCreds = new LoginCreds { Username = Username,
                Password = Password,    
                LanguageCode = CultureInfo.CurrentUICulture.Name.Split('/').First(),
                UnixTimestamp = timestamp,
            };
            var loginPayload = new LoginPayload();
            loginPayload.Payload = JsonConvert.SerializeObject(loginCreds);
            return loginPayload;
        }

        public Task SetCurrentToken(AccessToken token)
        {
            // The constructor parses the compact token string and throws if it is not in JWT form.
            var jwt = new JwtSecurityToken(token.token);
            var userStateService = DependencyService.Resolve<IUserStateService>();
            userStateService.SetCurrentJwt(jwt);
            return Task.CompletedTask;
        }

        public void SetLoginCredential(string username, string password, string server)
        {
            _server = server;
            Username = username;
            Password = password;
        }

    }

}
