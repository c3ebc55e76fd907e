// Stand-in for the CommHub relay server: subscribers sign in at /token with their key and secret
// (subscribers.json beside it) and get a bearer token; Relay/Send and Relay/SendReceive queue a
// message for another subscriber, which takes its messages from Relay/WaitForMessages (a long poll)
// and answers a SendReceive through Relay/SendResponse. Plain HTTP on localhost.
// Start: dotnet run --project stubs/CommHub.Relay [-- --port 5480]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace CommHub.Relay
{
    public class LoginPayload
    {
        public string Key { get; set; }
        public string Secret { get; set; }
    }

    public class RelayedMessage
    {
        public string Id { get; set; }
        public string ToSubscriberId { get; set; }
        public string Request { get; set; }
        public DateTimeOffset CreatedDateTime { get; set; }
        public bool WaitOnResponse { get; set; }
        public bool SentToDestination { get; set; }
    }

    public class ResponseMessage
    {
        public string Id { get; set; }
        public string Response { get; set; }
        public string To { get; set; }
        public bool IsSuccess { get; set; }
    }

    public static class Relay
    {
        public static readonly TimeSpan LongPoll = TimeSpan.FromSeconds(5);

        public static WebApplication Build(int port, string subscribersFile)
        {
            var secrets = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(subscribersFile));
            var tokens = new ConcurrentDictionary<string, string>();
            var queues = new ConcurrentDictionary<string, Channel<RelayedMessage>>(secrets.Keys.Select(k => new KeyValuePair<string, Channel<RelayedMessage>>(k, Channel.CreateUnbounded<RelayedMessage>())));
            var pending = new ConcurrentDictionary<string, TaskCompletionSource<ResponseMessage>>();

            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var app = builder.Build();

            app.MapPost("/token", (LoginPayload login) =>
            {
                if (login?.Key == null || !secrets.TryGetValue(login.Key, out var secret) || secret != login.Secret)
                    return Results.Text("Invalid key or secret", statusCode: 401);
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = login.Key;
                return Results.Json(new { token, expires = 3600 });
            });

            var relay = app.MapGroup("/Relay");
            relay.AddEndpointFilter(async (context, next) =>
            {
                var header = context.HttpContext.Request.Headers.Authorization.ToString();
                if (!header.StartsWith("Bearer ", StringComparison.Ordinal) || !tokens.TryGetValue(header.Substring(7), out var subscriber))
                    return Results.Text("Not signed in", statusCode: 401);
                context.HttpContext.Items["subscriber"] = subscriber;
                return await next(context);
            });

            async Task<RelayedMessage> Queue(HttpRequest request, string to, bool waitOnResponse)
            {
                if (to == null || !queues.TryGetValue(to, out var queue))
                    return null;
                var message = new RelayedMessage
                {
                    Id = Guid.NewGuid().ToString(),
                    ToSubscriberId = to,
                    Request = await new StreamReader(request.Body).ReadToEndAsync(),
                    CreatedDateTime = DateTimeOffset.Now,
                    WaitOnResponse = waitOnResponse
                };
                if (waitOnResponse)
                    pending[message.Id] = new TaskCompletionSource<ResponseMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
                await queue.Writer.WriteAsync(message);
                return message;
            }

            relay.MapPost("/Send", async (HttpRequest request, string ToSubscriber) =>
                await Queue(request, ToSubscriber, false) == null ? Results.Text("Unknown subscriber " + ToSubscriber, statusCode: 404) : Results.Ok());

            relay.MapPost("/SendReceive", async (HttpRequest request, string ToSubscriber, int TimeoutSeconds) =>
            {
                var message = await Queue(request, ToSubscriber, true);
                if (message == null)
                    return Results.Text("Unknown subscriber " + ToSubscriber, statusCode: 404);
                var answer = pending[message.Id].Task;
                var done = await Task.WhenAny(answer, Task.Delay(TimeSpan.FromSeconds(TimeoutSeconds)));
                pending.TryRemove(message.Id, out _);
                return Results.Json(done == answer ? answer.Result
                    : new ResponseMessage { Id = message.Id, To = ToSubscriber, IsSuccess = false, Response = $"No response from {ToSubscriber} within {TimeoutSeconds} seconds" });
            });

            relay.MapGet("/WaitForMessages", async (HttpContext context) =>
            {
                var reader = queues[(string)context.Items["subscriber"]].Reader;
                using (var wait = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted))
                {
                    wait.CancelAfter(LongPoll);
                    try { await reader.WaitToReadAsync(wait.Token); }
                    catch (OperationCanceledException) { }
                }
                var messages = new List<RelayedMessage>();
                while (reader.TryRead(out var message))
                {
                    message.SentToDestination = true;
                    messages.Add(message);
                }
                return Results.Json(messages);
            });

            relay.MapPost("/SendResponse", async (HttpRequest request, string MessageId, bool IsSuccess) =>
            {
                if (MessageId == null || !pending.TryGetValue(MessageId, out var waiting))
                    return Results.Text("No message waits on " + MessageId, statusCode: 404);
                var body = await new StreamReader(request.Body).ReadToEndAsync();
                waiting.TrySetResult(new ResponseMessage
                {
                    Id = MessageId,
                    To = (string)request.HttpContext.Items["subscriber"],
                    IsSuccess = IsSuccess,
                    Response = JsonSerializer.Deserialize<string>(body)
                });
                return Results.Ok();
            });

            return app;
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 5480;
            var app = Build(port, Path.Combine(AppContext.BaseDirectory, "subscribers.json"));
            Console.WriteLine($"CommHub relay stand-in on http://localhost:{port}");
            app.Run();
        }
    }
}
