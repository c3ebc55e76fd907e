// Stand-in for the PeldeVik.WebServices server: the routes that the app's TokenClient, HandHeldClient
// and ReportingClient call, under /PeldeVik.WebServices, over HTTPS on localhost with the self-signed
// certificate beside it (localhost.pem, which a run trusts through SSL_CERT_FILE). Its data is the JSON
// file beside it, read at start and kept in memory; /token checks the user's password and issues a JWT
// carrying the user's allowed features, which the other routes require.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace PeldeVik.WebServices.StandIn
{
    public class IdName
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Company : IdName
    {
        public List<IdName> SoShipStations { get; set; } = new List<IdName>();
    }

    public class UserRecord
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public List<string> Companies { get; set; } = new List<string>();
        public List<string> Features { get; set; } = new List<string>();
        public List<string> Permissions { get; set; } = new List<string>();
    }

    public class Data
    {
        public Dictionary<string, int> InactiveLogoutMinutes { get; set; } = new Dictionary<string, int>();
        public List<Company> Companies { get; set; } = new List<Company>();
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
    }

    public class LoginPayload
    {
        public string Payload { get; set; }
        public string Key { get; set; }
    }

    public class LoginCreds
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public static class Server
    {
        public const string PathBase = "/PeldeVik.WebServices";
        public const string FeatureClaim = "LanvaTro.Envio.AllowedFeature";
        public const int TokenSeconds = 3600;

        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public static WebApplication Build(int port, string dataFile)
        {
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), _json);
            var signingKey = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
            var folder = AppContext.BaseDirectory;
            var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(folder, "localhost.pem"), Path.Combine(folder, "localhost.key"));

            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, o => o.UseHttps(certificate)));
            var app = builder.Build();
            var root = app.MapGroup(PathBase);

            root.MapPost("/token", (LoginPayload login) =>
            {
                var creds = login?.Payload == null ? null : JsonSerializer.Deserialize<LoginCreds>(login.Payload, _json);
                var user = data.Users.FirstOrDefault(u => string.Equals(u.Username, creds?.Username, StringComparison.OrdinalIgnoreCase));
                if (user == null || user.Password != creds.Password)
                    return Results.Text("Invalid username or password", statusCode: 401);
                var claims = new List<Claim> { new Claim(JwtRegisteredClaimNames.UniqueName, user.Username) };
                claims.AddRange(user.Features.Select(f => new Claim(FeatureClaim, f)));
                var jwt = new JwtSecurityToken(claims: claims, expires: DateTime.UtcNow.AddSeconds(TokenSeconds),
                    signingCredentials: new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256));
                return Results.Json(new { token = new JwtSecurityTokenHandler().WriteToken(jwt), expires = TokenSeconds });
            });

            var handHeld = root.MapGroup("/api/HandHeld");
            UserRecord CurrentUser(HttpContext context) => data.Users.First(u => u.Username == (string)context.Items["user"]);
            Company UserCompany(HttpContext context, string companyId) =>
                CurrentUser(context).Companies.Contains(companyId, StringComparer.OrdinalIgnoreCase) ? data.Companies.FirstOrDefault(c => string.Equals(c.Id, companyId, StringComparison.OrdinalIgnoreCase)) : null;

            handHeld.AddEndpointFilter(async (context, next) =>
            {
                var user = Authorize(context.HttpContext.Request, signingKey);
                if (user == null)
                    return Results.Text("Not signed in", statusCode: 401);
                context.HttpContext.Items["user"] = user;
                return await next(context);
            });

            handHeld.MapGet("/UserCompanyList", (HttpContext context) =>
                Results.Json(data.Companies.Where(c => CurrentUser(context).Companies.Contains(c.Id, StringComparer.OrdinalIgnoreCase)).Select(c => new IdName { Id = c.Id, Name = c.Name })));

            handHeld.MapGet("/UserSOShipStationList", (HttpContext context, string companyId) =>
                UserCompany(context, companyId) is Company company ? Results.Json(company.SoShipStations) : Results.Text("Unknown company " + companyId, statusCode: 404));

            handHeld.MapGet("/InactiveLogoutTime", (HttpContext context, string companyId) =>
                UserCompany(context, companyId) == null ? Results.Text("Unknown company " + companyId, statusCode: 404)
                    : Results.Json(data.InactiveLogoutMinutes.TryGetValue(companyId, out var minutes) ? minutes : 0));

            handHeld.MapGet("/Permissions", (HttpContext context, string companyId) =>
                UserCompany(context, companyId) == null ? Results.Text("Unknown company " + companyId, statusCode: 404) : Results.Json(CurrentUser(context).Permissions));

            return app;
        }

        /// <summary>The user named by a valid bearer token that this server issued, else null.</summary>
        private static string Authorize(HttpRequest request, SecurityKey signingKey)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.Ordinal))
                return null;
            try
            {
                var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
                var principal = handler.ValidateToken(header.Substring(7), new TokenValidationParameters
                {
                    IssuerSigningKey = signingKey,
                    ValidateIssuer = false,
                    ValidateAudience = false
                }, out _);
                return principal.FindFirst(JwtRegisteredClaimNames.UniqueName)?.Value;
            }
            catch (SecurityTokenException)
            {
                return null;
            }
        }
    }
}
