/*
 * Reports whether the device has local or internet network access and, when it has neither, waits
 * for access to return before the caller goes on. PerformConnectivityCheck publishes a spinner
 * message through the event aggregator and then polls IsConnected at a fixed interval. If prompts
 * are allowed, it then asks the user, in a translated dialog raised on the main thread, whether to
 * poll again. Defining TRACE keeps the Trace.WriteLine diagnostics compiled in.
 */
#define TRACE
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.Events;
using LanvaTro.Common.I18N;
using LanvaTro.Common.XamarinForms.Events;
using LanvaTro.Common.XamarinForms.Services;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace PeldeVik.HandHeld.Zebra.Services
{
    public class NetworkConnectivityService : INetworkConnectivityService
    {
        private readonly IMobileDialogService _mobileDialogService;
        private readonly ITranslationService _translationService;
        private readonly IEventAggregatorService _aggregatorService;

        /// <summary>
        /// Upper bound for the polling loop; because the counter is post-incremented and compared
        /// with &lt;=, a value of 120 allows 121 waits.
        /// </summary>
        public int NumberOfRetries { get; set; } = 120;

        /// <summary>
        /// Pause between polls; with both defaults one polling round lasts about 121 seconds.
        /// </summary>
        public int MillisecondsBetweenRetryAttempts { get; set; } = 1000;

        public NetworkConnectivityService(
            IMobileDialogService mobileDialogService,
            ITranslationService translationService,
            IEventAggregatorService aggregatorService)
        {
            _translationService = translationService;
            _aggregatorService = aggregatorService;
            _mobileDialogService = mobileDialogService;
        }

        /// <summary>
        /// Local access counts as connected, so a network without internet still passes this check.
        /// </summary>
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet ||
            Connectivity.NetworkAccess == NetworkAccess.Local;

        public async Task<bool> PerformConnectivityCheck(bool allowUserPrompts, CancellationToken cToken = default)
        {
            Trace.WriteLine($"PerformConnectivityCheck says IsConnected is: {IsConnected}");
            // Already connected: no spinner message is published and no waiting happens.
            if (IsConnected) { return true; }

            Trace.WriteLine($"PerformConnectivityCheck _eventaggreagator is null: {_aggregatorService == null}");

            await _aggregatorService.PublishAsync(new UpdateSpinnerTextEvent(cToken,
                "No WiFi detected… Retrying", true));

            bool errorShown;
            do
            {
                Trace.WriteLine("After Updating Spinner text, do retry loop.");
                Trace.WriteLine($"Retry loop token cancelled value: {cToken.IsCancellationRequested}");
                int retries = 0;
                // Trace with NumberOfRetries = 2: retries 0, 1 and 2 pass the test (becoming 1, 2
                // and 3), then 3 <= 2 fails, so three delays run; the loop also stops early on
                // cancellation or once IsConnected turns true.
                while (!cToken.IsCancellationRequested && !IsConnected && retries++ <= NumberOfRetries)
                {
                    Trace.WriteLine($"Retrying -- IsConnected is {IsConnected}");

                    // Cancelling the token during a delay ends it with a TaskCanceledException,
                    // which leaves this method instead of returning false.
                    await Task.Delay(TimeSpan.FromMilliseconds(MillisecondsBetweenRetryAttempts), cToken);
                }

                // Short-circuiting means the dialog appears only when still disconnected, not
                // cancelled and prompts are allowed; a true result starts a fresh round with the
                // counter back at zero.
                errorShown = !cToken.IsCancellationRequested && !IsConnected && allowUserPrompts &&
                    await DisplayErrorToUser();
            } while (errorShown);

            // A cancelled check reports false even if the network has come back.
            return !cToken.IsCancellationRequested && IsConnected;
        }

        private async Task<bool> DisplayErrorToUser()
        {
            // All four texts are translated inside the lambda, so that work runs on whichever
            // thread invokes it.
            Func<Task<bool>> retryFunc = async () =>
                await _mobileDialogService.DisplayAlert(await _translationService.TranslateAsync("Network Connectivity Error"),
                    await _translationService.TranslateAsync("Internet Connectivity issues, Would you like to retry?"),
                    await _translationService.TranslateAsync("Retry"),
                    await _translationService.TranslateAsync("Cancel")
            );

            // The dialog is shown on the UI thread: awaited directly when already there, otherwise
            // marshalled through MainThread.
            return MainThread.IsMainThread ? await retryFunc() : await MainThread.InvokeOnMainThreadAsync(retryFunc);
        }
    }
}
