using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Launcher;
using Android.OS;
using Microsoft.AspNetCore.Builder;
using PeldeVik.HandHeld.Zebra.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace PeldeVik.Tests
{
    /// <summary>The app started by the launcher on a fresh data folder, against the server stand-in on a free port, as a tester drives it.</summary>
    internal sealed class HandHeld : IAsyncDisposable
    {
        private bool _zebra;

        /// <summary>A port on this machine that nothing listens on.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public WebApplication Server { get; private set; }
        public MainActivity Activity { get; private set; }
        public int Port { get; private set; }

        public static async Task<HandHeld> StartAsync(bool zebra = false, bool serverUp = true)
        {
            Environment.SetEnvironmentVariable("ANDROID_DATA", Directory.CreateTempSubdirectory("peldevik").FullName);
            var device = new HandHeld { Port = FreePort(), _zebra = zebra };
            if (serverUp)
            {
                device.Server = PeldeVik.WebServices.StandIn.Server.Build(device.Port, Path.Combine(AppContext.BaseDirectory, "data.json"));
                await device.Server.StartAsync();
            }
            Preferences.Set("ServerName", "localhost:" + device.Port);
            device.Activity = await Launcher.StartAsync(zebra, _ => { });
            return device;
        }

        public Page Page => Activity.CurrentPage;

        /// <summary>The server stand-in's data, as its routes have left it.</summary>
        public PeldeVik.WebServices.StandIn.Data Data => (PeldeVik.WebServices.StandIn.Data)Server.Services.GetService(typeof(PeldeVik.WebServices.StandIn.Data));

        public PeldeVik.WebServices.StandIn.Tag Tag(string id) => Data.Tags.Single(t => t.Id == id);

        /// <summary>Presses the Zebra trigger on the barcode until the page shows it has heard it.</summary>
        public Task Scan(string barcode, Func<bool> heard) =>
            Until(() => Symbol.XamarinEMDK.Barcode.Scanner.Feed(barcode) > 0 && heard() ? barcode : null, "the scan of " + barcode);

        /// <summary>Logs in, chooses the company and station where asked, and waits for the menu.</summary>
        public async Task LoginToMenu(string username, string password, params string[] choices)
        {
            await Login(username, password);
            foreach (var choice in choices)
                await Answer(choice);
            await UntilPage<PeldeVik.HandHeld.Zebra.Views.MenuView>();
        }

        public async Task<TViewModel> Open<TViewModel>(string option) where TViewModel : class
        {
            await Tap(option);
            return await Until(() => Page.BindingContext as TViewModel, typeof(TViewModel).Name);
        }

        /// <summary>Waits on the main thread until the probe gives a value.</summary>
        public async Task<T> Until<T>(Func<T> probe, string what) where T : class
        {
            for (var turn = 0; turn < 300; turn++)
            {
                T found = null;
                await Looper.MainLooper.Run(() => found = probe());
                if (found != null)
                    return found;
                await Task.Delay(50);
            }
            throw new TimeoutException("Waited for " + what);
        }

        public Task<TPage> UntilPage<TPage>() where TPage : Page => Until(() => Page as TPage, typeof(TPage).Name);

        public Task<Xamarin.Forms.Platform.Android.Dialog> UntilDialog() => Until(() => Activity.CurrentDialog, "a dialog");

        public Task Run(Action<Page> action) => Looper.MainLooper.Run(() => action(Page));

        public Task Type(string field, string text) => Run(page => Launcher.FindEntry(page, field).Text = text);

        public Task Tap(string text) => Run(page => Launcher.Tap(page, text));

        public Task Complete(string field) => Run(page => Launcher.FindEntry(page, field).SendCompleted());

        public Task Back() => Looper.MainLooper.Run(Activity.OnBackPressed);

        public async Task<Xamarin.Forms.Platform.Android.Dialog> Answer(string button)
        {
            var dialog = await UntilDialog();
            await Looper.MainLooper.Run(() => Activity.AnswerDialog(button));
            return dialog;
        }

        /// <summary>Types the user's name and password on the Login page and taps Login.</summary>
        public async Task Login(string username, string password)
        {
            await UntilPage<PeldeVik.HandHeld.Zebra.Views.LoginView>();
            await Type("Username", username);
            await Type("Password", password);
            await Tap("Login");
        }

        /// <summary>The device shuts down: its scanner is released, a Zebra device's EMDK jar unmapped, and the server stops.</summary>
        public async ValueTask DisposeAsync()
        {
            DependencyService.Get<PeldeVik.HandHeld.Zebra.Services.IScannerService>()?.StopBarcodeScanner();
            if (_zebra)
                Symbol.XamarinEMDK.EMDKDevice.UnmapJar();
            if (Server != null)
                await Server.DisposeAsync();
        }
    }
}
