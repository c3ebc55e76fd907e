/*
 * Base view model for pages driven by the handheld's barcode scanner. When first shown, it fetches
 * the scanner and print services and registers this instance with the scanner. It passes two
 * callbacks: one for status text and one for scan data. Scan data is logged and then handed to the
 * subclass's BarcodeScanned on the main thread. Both callbacks feed a newest-first log that Log
 * exposes, and dismissal unregisters the instance.
 */
using LanvaTro.Common.XamarinForms;
using LanvaTro.Common.ChangeTracking;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.I18N;
using LanvaTro.Common.XamarinForms.Models;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra
{
    public abstract class ScannerViewModelBase : ViewModelBase
    {
        private IScannerService _scannerService;
        public IPrintService _printService;
        protected INetworkConnectivityService _connectivityService;
        protected ITranslationService _translationService;

        /// <summary>
        /// Joins the stored messages, newest first, one per line.
        /// </summary>
        public string Log => string.Join(Environment.NewLine, GetAndSubscribeTo<List<string>>(() => _logMessages));
        protected List<string> _logMessages { get => get(() => new List<string>()); set => set(value); }
        protected bool cancelling = false;

        protected abstract Task BarcodeScanned(BarcodeRead inBarcode);

        protected int retryTimeOutSeconds = 12;
        public ScannerViewModelBase()
        {
        }

        public override Task AfterDismissed()
        {
            // Null-conditional because dismissal can come before BeforeFirstShown has assigned the
            // service.
            _scannerService?.StopListeningBarcodeScanner(this);
            return base.AfterDismissed();
        }

        public override async Task BeforeFirstShown()
        {
            // Get scanner service from global service registry
            _scannerService = DependencyService.Get<IScannerService>();
            _printService = DependencyService.Get<IPrintService>();
            // Define call back action for when scan data is received from handheld's scanner
            await Task.Run(() =>
            {
                _scannerService.StartListenBarcodeScanner(this, x =>
                {
                    LogInfo(x);
                    return Task.CompletedTask;
                }, async x =>
                {
                    LogInfo(x.BarcodeType + " scan data received");
                    if (Application.Current.Dispatcher.IsInvokeRequired)
                    {
                        // BeginInvokeOnMainThread does not wait, so in this branch the scanner's
                        // callback task completes before BarcodeScanned has run.
                        Application.Current.Dispatcher.BeginInvokeOnMainThread(async () =>
                        {
                            await BarcodeScanned(x);
                        });
                    }
                    else
                    {
                        await BarcodeScanned(x);
                    }
                });
            });
            await base.BeforeFirstShown();
        }

        private void LogInfo(string message)
        {
            var numberOfMessagesToDisplay = 24;
            // Keeping the first 24 and inserting the new message at the front caps the log at 25
            // entries; with 25 stored, the oldest one is dropped and the count stays 25.
            var messages = new List<string>(_logMessages.Take(numberOfMessagesToDisplay));
            messages.Insert(0, message);
            // A new list is assigned rather than the old one changed in place, so the setter runs
            // on every message.
            _logMessages = messages;
        }
    }
}
