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
using Microsoft.Extensions.DependencyInjection;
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
        public bool PrintLabelsFromHandheld { get; set; }
        public string SsccPrefix { get; set; }
        public long LastSsccSerial { get; set; }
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
        public List<Location> Locations { get; set; } = new List<Location>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<Tag> Tags { get; set; } = new List<Tag>();
        public List<SalesOrder> SalesOrders { get; set; } = new List<SalesOrder>();
        public List<TransferOrder> TransferOrders { get; set; } = new List<TransferOrder>();
        public List<PurchaseOrder> PurchaseOrders { get; set; } = new List<PurchaseOrder>();
        public List<Bin> Bins { get; set; } = new List<Bin>();
        public List<PackingLine> PackingLines { get; set; } = new List<PackingLine>();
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
            builder.Services.AddSingleton(data);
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
            IResult UnknownCompany(string companyId) => Results.Text("Unknown company " + companyId, statusCode: 404);
            Company UserCompany(HttpContext context, string companyId) =>
                CurrentUser(context).Companies.Contains(companyId, StringComparer.OrdinalIgnoreCase) ? data.Companies.FirstOrDefault(c => string.Equals(c.Id, companyId, StringComparison.OrdinalIgnoreCase)) : null;

            var reporting = root.MapGroup("/api/Reporting");
            foreach (var group in new[] { handHeld, reporting })
                group.AddEndpointFilter(async (context, next) =>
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
                UserCompany(context, companyId) is Company company ? Results.Json(company.SoShipStations) : UnknownCompany(companyId));

            handHeld.MapGet("/InactiveLogoutTime", (HttpContext context, string companyId) =>
                UserCompany(context, companyId) == null ? UnknownCompany(companyId)
                    : Results.Json(data.InactiveLogoutMinutes.TryGetValue(companyId, out var minutes) ? minutes : 0));

            handHeld.MapGet("/Permissions", (HttpContext context, string companyId) =>
                UserCompany(context, companyId) == null ? UnknownCompany(companyId) : Results.Json(CurrentUser(context).Permissions));

            handHeld.MapGet("/TargetDetail", (HttpContext context, string companyId, string targetId) =>
            {
                lock (data)
                    return UserCompany(context, companyId) == null ? UnknownCompany(companyId)
                        : ScanRules.Detail(data, companyId, targetId) is List<object> details ? Results.Json(details)
                        : Results.Text($"Unknown target {targetId}", statusCode: 404);
            });

            handHeld.MapPost("/ProcessScanAction", (HttpContext context, ScanAction action) =>
            {
                lock (data)
                    return UserCompany(context, action.CompanyId) == null ? UnknownCompany(action.CompanyId)
                        : Results.Json(ScanRules.Process(data, CurrentUser(context), action));
            });

            handHeld.MapPost("/ProductLines", (HttpContext context, ScanAction action) =>
            {
                lock (data)
                    return UserCompany(context, action.CompanyId) == null ? UnknownCompany(action.CompanyId)
                        : Results.Json(ScanRules.ProductLines(data, action));
            });

            handHeld.MapPost("/ProcessTxnAction", (HttpContext context, TxnActionContext txn) =>
            {
                lock (data)
                    return UserCompany(context, txn.ScanAction?.CompanyId) == null ? UnknownCompany(txn.ScanAction?.CompanyId)
                        : Results.Json(ScanRules.Undo(data, txn));
            });

            reporting.MapGet("/SSCCShipmentLabel", (HttpContext context, string hybridTagId, string companyId) =>
            {
                lock (data)
                {
                    var company = UserCompany(context, companyId);
                    var tag = data.Tags.FirstOrDefault(t => t.Company == company?.Id && t.HybridTagId != null && string.Equals(t.HybridTagId, hybridTagId, StringComparison.OrdinalIgnoreCase));
                    if (tag == null)
                        return Results.Text($"Error: no shipment for hybrid tag {hybridTagId}", statusCode: 404);
                    var order = data.SalesOrders.First(o => o.Lines.Any(l => l.Id == tag.SalesOrderLine));
                    var line = order.Lines.First(l => l.Id == tag.SalesOrderLine);
                    return Results.File(ScanRules.LabelPdf(new[]
                    {
                        company.Name, "SSCC (00) " + ScanRules.Sscc(company, tag), "Ship to: " + order.ReceiverName,
                        $"Order: {order.Id} line {line.LineNumber}", $"Tag: {tag.Id}", $"Product: {tag.Product}",
                        "Qty: " + tag.Quantity.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    }), "application/pdf", tag.HybridTagId + "_SSCCShipmentLabel.pdf");
                }
            });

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
