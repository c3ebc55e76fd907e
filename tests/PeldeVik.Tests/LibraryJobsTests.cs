/*
 * Exercises the LanvaTro.Common pieces the handheld app relies on, one fact per area: symmetric
 * encryption, DataTable XML, salted hashing, the TCP example server, interval tasks, timing
 * metrics, cached selection lists, the pooled rental store, and the CommHub client and relay. Most
 * facts call the library directly. The TCP and CommHub facts go through Program, and each network
 * fact binds to a port from HandHeld.FreePort. The token fact runs its own HttpListener that hands
 * out short-lived tokens, and the CommHub fact starts a relay read from subscribers.json in the
 * test output folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using LanvaTro.Common.Caching;
using LanvaTro.Common.Collections;
using LanvaTro.Common.CommHub.Client;
using LanvaTro.Common.CommHub.Client.Models;
using LanvaTro.Common.Encryption;
using LanvaTro.Common.Example;
using LanvaTro.Common.Metrics;
using LanvaTro.Common.Server.TCP;
using LanvaTro.Common.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace PeldeVik.Tests
{
    public class LibraryJobsTests
    {
        [Fact]
        public void Encryption_RoundTripsWithTheSecret_AndAWrongSecretGivesNoText()
        {
            var aes = AESCryptography.EncryptObject(new Echo { Text = "pallet 7" }, "north-secret");
            Assert.Equal("pallet 7", AESCryptography.DecryptObject<Echo>(aes, "north-secret").Text);
            // With the wrong secret, DecryptString is expected to return null rather than throw.
            Assert.Null(AESCryptography.DecryptString(aes, "south-secret"));

            var des = DESCryptography.Encrypt("pallet 7", "abcdefgh-1");
            // The keys differ only after their eighth character, and the text still decrypts, so
            // only the first eight characters take part here. A key shorter than eight, as in the
            // next lines, yields null from Encrypt.
            Assert.Equal("pallet 7", DESCryptography.Decrypt(des, "abcdefgh-2"));
            Assert.Null(DESCryptography.Decrypt(des, "zyxwvuts"));
            Assert.Null(DESCryptography.Encrypt("pallet 7", "short"));
            // DecryptObject behaves differently from the string call: a wrong key is expected to
            // raise an ArgumentException or a subtype instead of returning null.
            Assert.ThrowsAny<ArgumentException>(() => DESCryptography.DecryptObject<Echo>(DESCryptography.EncryptObject(new Echo { Text = "pallet 7" }, "abcdefgh"), "zyxwvuts"));

            // The one-argument calls use the caller's SecretKey, and there is no built-in key
            DESCryptography.SecretKey = null;
            Assert.Null(DESCryptography.Encrypt("pallet 7"));
            DESCryptography.SecretKey = "dock-key-9";
            // "dock-key-9" and "dock-key" share their first eight characters, so text encrypted
            // with the static key decrypts with the shorter one.
            Assert.Equal("pallet 7", DESCryptography.Decrypt(DESCryptography.Encrypt("pallet 7"), "dock-key"));
        }

        [Fact]
        public void DataTableXml_WritesTheRows_AndLeavesTheTablesNameInItsDataSet()
        {
            var orders = new DataSet("warehouse").Tables.Add("Orders");
            orders.Columns.Add("Id");
            orders.Rows.Add("SO-1001");
            Assert.Contains("<Id>SO-1001</Id>", orders.ToXml());
            // ToXml must not detach the table from the DataSet it was added to.
            Assert.Same(orders, orders.DataSet.Tables["Orders"]);
        }

        [Fact]
        public void Hashing_HashesTheSaltFollowedByTheText()
        {
            var salt = Convert.ToBase64String(Encoding.ASCII.GetBytes("salt-16-bytes-ok"));
            // The expected hash is SHA-1 over the salt's bytes followed by the password's UTF-16
            // bytes, given as Base64, which is what EncodeFormsAuthenticationPassword must
            // reproduce.
            var expected = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes("salt-16-bytes-ok").Concat(Encoding.Unicode.GetBytes("pass")).ToArray()));
            Assert.Equal(expected, Hashing.EncodeFormsAuthenticationPassword("pass", salt));
            Assert.NotEqual(expected, Hashing.EncodeFormsAuthenticationPassword("pass", Convert.ToBase64String(new byte[16])));
        }

        [Fact]
        public void TcpServer_ServesItsWorkOnThePort_AndRefusesConnectionsOnceStopped()
        {
            var port = HandHeld.FreePort();
            // Program.Tcp serves one request and answers with the text upper-cased. It stops the
            // server before returning, which the refused connection below checks.
            Assert.Equal("HELLO DOCK", Program.Tcp(port, "hello dock"));

            using var client = new TcpClient();
            Assert.Throws<SocketException>(() => client.Connect(IPAddress.Loopback, port));
        }

        [Fact]
        public async Task IntervalTask_TicksUntilStopped_AndRunsAtOnceWhenAsked()
        {
            var ticks = 0;
            // The second tick fails: the task keeps ticking
            using var task = new IntervalTask(TimeSpan.FromMilliseconds(30), async () => { if (++ticks == 2) throw new InvalidOperationException("tick failed"); });
            // PerformActionNow must have run the action by the time it returns, because ticks is
            // checked without awaiting.
            task.PerformActionNow();
            Assert.Equal(1, ticks);

            task.StartTimer();
            // Polls for up to 100 × 50 ms = 5 s until a third tick proves the loop outlived the
            // failing second one.
            for (var wait = 0; wait < 100 && ticks < 3; wait++)
                await Task.Delay(50);
            task.StopTimer();
            var stopped = ticks;
            Assert.True(stopped >= 3);
            // 150 ms spans five 30 ms intervals, so any tick left running after StopTimer would
            // show up here.
            await Task.Delay(150);
            Assert.Equal(stopped, ticks);
        }

        [Fact]
        public async Task SystemMetrics_TimesTheJobThroughItsLog()
        {
            var log = new List<string>();
            // Disposing the metrics scope writes exactly one line through the supplied log action,
            // holding the token, the job name and the elapsed milliseconds in brackets.
            using (new SystemMetrics("token-1", "load orders", log.Add))
                await Task.Delay(30);
            var line = Assert.Single(log);
            Assert.StartsWith("token-1: load orders | Execution Time [", line);
            // The bound is 25 rather than 30 to leave a little slack under the 30 ms delay.
            Assert.True(int.Parse(System.Text.RegularExpressions.Regex.Match(line, @"\[(\d+)ms\]").Groups[1].Value) >= 25);
        }

        [Fact]
        public async Task SelectionManager_ListsTheRetrievedItems_SelectsOne_AndCachesThemForItsContext()
        {
            var retrieved = 0;
            // A fresh Guid gives this context its own cache entry, so no earlier run can satisfy
            // the first Initialize.
            var context = new CacheKey("stations", Guid.NewGuid());
            // The first two retrievals return Dock 1 and Dock 2, and every later one returns Dock
            // 2, Dock 3, Dock 2. The selector picks the last item.
            var manager = new SelectionManager<string>(() => context,
                () => Task.FromResult<IEnumerable<string>>(++retrieved < 3 ? new[] { "Dock 1", "Dock 2" } : new[] { "Dock 2", "Dock 3", "Dock 2" }))
                .SetItemSelector(items => items.Last());
            await manager.Initialize();
            Assert.Equal(new[] { "Dock 1", "Dock 2" }, manager.ListItems);
            Assert.Equal("Dock 2", manager.SelectedItem);

            // A plain Initialize reuses the items cached for the context, so the counter stays at
            // 1. Initialize(true) retrieves again.
            await manager.Initialize();
            Assert.Equal(1, retrieved);
            await manager.Initialize(true);
            Assert.Equal(2, retrieved);

            // A later retrieval that lists one item twice is listed as it came
            await manager.Initialize(true);
            Assert.Equal(new[] { "Dock 2", "Dock 3", "Dock 2" }, manager.ListItems);
        }

        [Fact]
        public void RentalStore_ReusesReturnedItems_AndReplacesOnesItsValidationRefuses()
        {
            var made = 0;
            var events = new List<string>();
            var services = new ServiceCollection();
            // The factory numbers the items 1, 2 and so on. Validation refuses an item once it has
            // been rented twice.
            services.AddRentalStore(sp => ++made, onRentalCheckout: i => events.Add("out " + i), onRentalReturn: i => events.Add("in " + i),
                onValidateRental: w => w.RentalCount < 2, onRentalDestroy: i => events.Add("destroyed " + i));
            using var provider = services.BuildServiceProvider();

            for (var use = 0; use < 3; use++)
                using (var rental = provider.GetRequiredService<Rental<int>>())
                    rental.Get();
            // Item 1 serves the first two uses. On the third checkout it fails validation, is
            // destroyed, and item 2 is made in its place.
            Assert.Equal(new[] { "out 1", "in 1", "out 1", "in 1", "destroyed 1", "out 2", "in 2" }, events);
            // After the loop only item 2 sits in the pool.
            Assert.Equal(1, provider.GetRequiredService<RentalStore<int>>().PooledCount);
        }

        [Fact]
        public async Task WebApiBase_RenewsATokenInItsLastSecondsAtOnce()
        {
            var port = HandHeld.FreePort();
            using var tokenServer = new HttpListener();
            tokenServer.Prefixes.Add($"http://localhost:{port}/");
            tokenServer.Start();
            var issued = 0;
            _ = Task.Run(async () =>
            {
                while (tokenServer.IsListening)
                {
                    var request = await tokenServer.GetContextAsync();
                    // Every request gets the next token, t1, t2 and so on, with expires set to 3.
                    await request.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes($"{{\"token\":\"t{++issued}\",\"expires\":3}}"));
                    request.Response.Close();
                }
            });

            var client = new CommHubClient(new HubConfiguration("http://localhost:" + port, "example-client", Guid.NewGuid().ToString()), null);
            Assert.Equal("t1", (await client.GetAccessToken(default)).token);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // The first token's three-second lifetime already falls in its last seconds, so this
            // call must renew straight away instead of waiting out the token.
            Assert.Equal("t2", (await client.GetAccessToken(default)).token);
            Assert.True(clock.ElapsedMilliseconds < 2000, $"took {clock.ElapsedMilliseconds} ms");
        }

        [Fact]
        public async Task CommHub_ServerAnswersTheClientsCommand_AndTheHubRefusesAWrongSecretAndAnUnknownSubscriber()
        {
            var port = HandHeld.FreePort();
            // The relay's subscribers and secrets come from subscribers.json copied to the test
            // output folder.
            await using var relay = CommHub.Relay.Relay.Build(port, Path.Combine(AppContext.BaseDirectory, "subscribers.json"));
            await relay.StartAsync();
            var hub = "http://localhost:" + port;

            // The reply is the success flag, the answering subscriber and the server's response,
            // each on its own line.
            Assert.Equal("success: True\nfrom: example-server\nresponse: Echo: HELLO HUB", await Program.CommHub(hub, "hello hub"));
            // No text: the server's handler fails and answers with its error's message
            Assert.StartsWith("success: False\n", await Program.CommHub(hub, null));

            var intruder = new CommHubClient(new HubConfiguration(hub, "example-client", "guess"), null);
            // A wrong client secret surfaces as a plain Exception carrying the login failure
            // message.
            Assert.Equal("Failed to Login, Please try again.", (await Assert.ThrowsAsync<Exception>(() => intruder.Send("example-server", "hi"))).Message);
            var client = new CommHubClient(new HubConfiguration(hub, "example-client", "client-secret"), null);
            // With a valid login, sending to a subscriber the relay does not know raises an
            // HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => client.Send("nobody", "hi"));
            var unanswered = await client.SendReceive("example-server", 1, JsonCommand.GetCommand(new Echo { Text = "anyone?" }));
            // A SendReceive that gets no answer returns an unsuccessful result instead of
            // throwing.
            Assert.False(unanswered.IsSuccess);
        }
    }
}
