// Runs one of LanvaTro.Common's public jobs on the command line's input and prints its result:
//   aes <secret> <text>              AESCryptography round trip
//   des <secret> <text>              DESCryptography round trip (the secret's first 8 characters are its key)
//   hash <text> <base64 salt>        Hashing.EncodeFormsAuthenticationPassword
//   tcp <port> <text>                TcpServer serving an upper-casing ITcpWork on localhost, one request
//   interval <ms> <count>            IntervalTask ticks
//   metrics <text>                   SystemMetrics timing a job, logged through MetricLogger
//   select <selected> <items...>     SelectionManager over the items (cached), with the item selected
//   rental <uses>                    AddRentalStore<> and Rental<> over a pooled counter
//   commhub <hub url> <text>         CommHubServer (example-server) answers a JsonCommand that CommHubClient (example-client) sends
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanvaTro.Common.Caching;
using LanvaTro.Common.Collections;
using LanvaTro.Common.CommHub.Client;
using LanvaTro.Common.CommHub.Client.Models;
using LanvaTro.Common.Encryption;
using LanvaTro.Common.Metrics;
using LanvaTro.Common.Server.TCP;
using LanvaTro.Common.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LanvaTro.Common.Example
{
    /// <summary>Upper-cases the line a client sends and writes it back.</summary>
    public class UpperCaseWork : ITcpWork
    {
        /// <summary>
        /// Answers with one Receive of at most 4096 bytes, decoded as UTF-8 and upper-cased with
        /// invariant rules. A Receive of 0 bytes, as when the client closes first, sends back an
        /// empty reply.
        /// </summary>
        public void Execute(Socket client, CancellationToken token)
        {
            var buffer = new byte[4096];
            var read = client.Receive(buffer);
            client.Send(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(buffer, 0, read).ToUpperInvariant()));
        }
    }

    /// <summary>Where the hub is and who signs in at it.</summary>
    public class HubConfiguration : ICommHubConfiguration
    {
        public HubConfiguration(string apiBase, string key, string secret)
        {
            ApiBase = apiBase;
            Key = key;
            Secret = secret;
        }

        public string ApiBase { get; }
        public string Key { get; }
        public string Secret { get; }
        public int ProcessingThreadCount => 2;
        public string GetCacheKey() => ApiBase + "_" + Key + "_" + Secret;
        public object GetSecurityPayload() => new LoginPayload { Key = Key, Secret = Secret };
    }

    /// <summary>
    /// Body of the commhub run in both directions: the client sends one and the server's handler
    /// answers with one.
    /// </summary>
    public class Echo
    {
        public string Text { get; set; }
    }

    public static class Program
    {
        /// <summary>
        /// Dispatches on the first argument, and no arguments or an unknown word give the usage
        /// line. A job given too few arguments throws IndexOutOfRangeException. A non-numeric port,
        /// interval, count or uses value throws FormatException from int.Parse.
        /// </summary>
        public static async Task<string> RunAsync(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "aes":
                    // The text is args[2] and the secret is args[1]. Printing the ciphertext
                    // beside its decryption shows whether the round trip gives the text back.
                    var aes = AESCryptography.EncryptString(args[2], args[1]);
                    return $"encrypted: {aes}\ndecrypted: {AESCryptography.DecryptString(aes, args[1])}";
                case "des":
                    var des = DESCryptography.Encrypt(args[2], args[1]);
                    return $"encrypted: {des}\ndecrypted: {DESCryptography.Decrypt(des, args[1])}";
                case "hash":
                    return "hash: " + Hashing.EncodeFormsAuthenticationPassword(args[1], args[2]);
                case "tcp":
                    return "reply: " + Tcp(int.Parse(args[1]), args[2]);
                case "interval":
                    return await Interval(TimeSpan.FromMilliseconds(int.Parse(args[1])), int.Parse(args[2]));
                case "metrics":
                    var log = new List<string>();
                    // The 20 ms delay is the job being timed. The list is read only after the
                    // using block has disposed the metric, so lines written at disposal are
                    // included.
                    using (var metric = new SystemMetrics("example", args[1], log.Add))
                        await Task.Delay(20);
                    return string.Join("\n", log);
                case "select":
                    // For "select b a b c", args has length 5, so the cache key is ("example", 5),
                    // the items are a, b, c and the selector picks b. A selected value that is not
                    // among the items gives null, which prints as empty.
                    var manager = await new SelectionManager<string>(() => new CacheKey("example", args.Length), () => Task.FromResult<IEnumerable<string>>(args.Skip(2).ToList()))
                        .SetItemSelector(items => items.FirstOrDefault(x => x == args[1]))
                        .Initialize();
                    return $"items: {string.Join(", ", manager.ListItems)}\nselected: {manager.SelectedItem}";
                case "rental":
                    return Rentals(int.Parse(args[1]));
                case "commhub":
                    return await CommHub(args[1], string.Join(" ", args.Skip(2)));
                default:
                    return "usage: aes|des|hash|tcp|interval|metrics|select|rental|commhub ... (see Program.cs)";
            }
        }

        public static string Tcp(int port, string text)
        {
            var server = new TcpServer<UpperCaseWork>(IPAddress.Loopback, port);
            server.StartServer();
            try
            {
                using (var client = new TcpClient())
                {
                    // StartServer starts listening on its own thread: the first connection may come before it listens.
                    for (var attempt = 1; !client.Connected; attempt++)
                    {
                        // Attempts 1 to 19 swallow a refused connection and wait 100 ms. On
                        // attempt 20 the filter is false, so that SocketException leaves the
                        // method once the finally block has stopped the server.
                        try { client.Connect(IPAddress.Loopback, port); }
                        catch (SocketException) when (attempt < 20) { Thread.Sleep(100); }
                    }
                    var stream = client.GetStream();
                    var request = Encoding.UTF8.GetBytes(text);
                    stream.Write(request, 0, request.Length);
                    var buffer = new byte[4096];
                    // Returns what one Read delivers, up to 4096 bytes. A Read of 0, when the
                    // server closes without answering, gives an empty reply.
                    return Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                }
            }
            finally
            {
                server.StopServer();
            }
        }

        public static async Task<string> Interval(TimeSpan interval, int count)
        {
            var ticks = new List<string>();
            // Completed by the tick that brings the list to count entries. With a count of 0 or
            // less the equality never holds and the await does not finish.
            var done = new TaskCompletionSource<bool>();
            using (var task = new IntervalTask(interval, () =>
            {
                // The lock keeps the Count read and the Add together if timer callbacks overlap.
                // For a count of 3 the lines are tick 1, tick 2 and tick 3.
                lock (ticks)
                {
                    ticks.Add($"tick {ticks.Count + 1}");
                    if (ticks.Count == count)
                        done.TrySetResult(true);
                }
                return Task.CompletedTask;
            }))
            {
                task.StartTimer();
                await done.Task;
                task.StopTimer();
            }
            return string.Join("\n", ticks);
        }

        public static string Rentals(int uses)
        {
            // The factory returns the new value of made, so items are numbered 1, 2 and so on in
            // the order they are created, and made ends as the number created. Interlocked keeps
            // the numbers distinct if two are created at once.
            var made = 0;
            var services = new ServiceCollection();
            services.AddRentalStore(sp => Interlocked.Increment(ref made), maxPoolCount: 2);
            using (var provider = services.BuildServiceProvider())
            {
                var lines = new List<string>();
                for (var use = 1; use <= uses; use++)
                    using (var rental = provider.GetRequiredService<Rental<int>>())
                        lines.Add($"use {use}: item {rental.Get()}");
                // Read after every rental has been disposed. When items are reused, items made is
                // below uses.
                lines.Add($"items made: {made}, pooled: {provider.GetRequiredService<RentalStore<int>>().PooledCount}");
                return string.Join("\n", lines);
            }
        }

        public static async Task<string> CommHub(string hub, string text)
        {
            // A factory with no providers, so the server's and client's logs go nowhere.
            using (var loggers = LoggerFactory.Create(b => { }))
            {
                var server = new CommHubServer(new HubConfiguration(hub, "example-server", "server-secret"), loggers);
                // Unwraps the JsonCommand, reads its Content as an Echo and answers with the
                // command type, a colon and the upper-cased text, so "hi there" becomes "<type>:
                // HI THERE".
                server.ProcessIncommingMessage = message =>
                {
                    var command = JsonCommand.UnwrapResponse(message.Request);
                    var echo = Newtonsoft.Json.JsonConvert.DeserializeObject<Echo>(command.Content);
                    return Task.FromResult(Newtonsoft.Json.JsonConvert.SerializeObject(new Echo { Text = $"{command.CommandType}: {echo.Text.ToUpperInvariant()}" }));
                };
                server.StartListening();
                try
                {
                    var client = new CommHubClient(new HubConfiguration(hub, "example-client", "client-secret"), loggers);
                    // The text is every argument after the hub URL, joined with spaces. It is
                    // addressed to example-server, the key the server above uses.
                    var response = await client.SendReceive<Echo>("example-server", 10, JsonCommand.GetCommand(new Echo { Text = text }));
                    return $"success: {response.IsSuccess}\nfrom: {response.To}\nresponse: {response.Response?.Text}";
                }
                finally
                {
                    // Stopped in finally, so listening ends even when SendReceive throws.
                    server.StopListening();
                }
            }
        }

        /// <summary>
        /// The exit code is 0 whenever RunAsync returns, the usage text included. An exception from
        /// a job ends the process instead.
        /// </summary>
        public static async Task<int> Main(string[] args)
        {
            Console.WriteLine(await RunAsync(args));
            return 0;
        }
    }
}
