/*
 * Runs a two-scan handheld workflow: a source barcode and a target barcode are combined into a
 * scan action request and sent to the server through the execution broker. The reply either fails,
 * completes the action, or carries information requests that are answered through dialogs before
 * the same action is resubmitted, repeating until it completes or the user cancels. Completed ship
 * actions can refresh the product-line text and download and print a label PDF. Transaction events
 * show or dispose a full-page spinner, remove events roll back the last action, and AfterDismissed
 * unsubscribes and blocks further spinners.
 */
using Android.App;
using LanvaTro.Common;
using LanvaTro.Common.ChangeTracking;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.Events;
using LanvaTro.Common.I18N;
using LanvaTro.Common.Models;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Events;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.WebServices;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
    [Activity]
    public class ItemActionViewModel : ScannerViewModelBase,
        IHandleEvent<TxnExecutionEvent>, IHandleEvent<ScanActionRemoveEvent>
    {

        #region Fields

        private readonly IMobileDialogService _dialogService;
        private readonly IEventAggregatorService _eventAggregatorService;
        private readonly IExecutionBroker _execBroker;
        private readonly IHandHeldClient _handHeldClient;
        private readonly IReportingClient _reportingClient;
        private readonly INavigationService _navigationService;
        private readonly IUserStateService _userStateService;
        /// <summary>
        /// Set once in AfterDismissed; HandleEvent checks it both before and after creating a
        /// spinner so a closed page is left holding none.
        /// </summary>
        private bool _isDismissed;
        /// <summary>
        /// Set only by the two-argument InitializeAsync; when present it is the template LastAction
        /// returns to after a remove event, and its Target keys the product-line lookup in
        /// ProcessScanAction.
        /// </summary>
        private ScanAction _shipAction;

        #endregion

        /// <summary>
        /// A plain auto-property; ShowTargetInfoHeader reads it and returns the inverse.
        /// </summary>
        public bool ShowTargetScanEntry { get; set; } = true;

        #region Constructors

        public ItemActionViewModel(IMobileDialogService dialogService,
            INavigationService navigationService,
            IExecutionBroker execBroker,
            IHandHeldClient handHeldClient,
            IReportingClient reportingClient,
            ITranslationService translationService,
            IUserStateService userStateService,
            IEventAggregatorService eventAggregatorService,
            INetworkConnectivityService connectivityService)
        {
            _eventAggregatorService = eventAggregatorService;
            _connectivityService = connectivityService;
            _userStateService = userStateService;
            _handHeldClient = handHeldClient;
            _reportingClient = reportingClient;
            _translationService = translationService;
            _execBroker = execBroker;
            _navigationService = navigationService;
            _dialogService = dialogService;
        }

        #endregion

        #region Properties

        public string FromScan
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Derived from LastAction and subscribed to it, so it follows every LastAction change.
        /// </summary>
        public bool HasLastAction => this.GetAndSubscribeTo(() => LastAction).IsNotNull();

        public bool IsSticky
        {
            get => Get<bool>();
            set => Set(value);
        }

        public ScanAction LastAction
        {
            get => Get<ScanAction>();
            set => Set(value);
        }

        /// <summary>
        /// In sticky mode with a last action, the getter ignores the stored value and returns
        /// LastAction.Target, so one source scan is enough to submit; e.g. IsSticky true and Target
        /// "B1" gives "B1" even right after Reset nulls the stored value, which shows again once
        /// sticky is off.
        /// </summary>
        public string ToScan
        {
            get => this.GetAndSubscribeTo(() => IsSticky) && LastAction.IsNotNull()
                ? LastAction.Target
                : Get<string>();
            set => Set(value);
        }
        /// <summary>
        /// The header shows exactly when target entry is hidden, as in the ship-bound
        /// InitializeAsync call with showTargetScanEntry false.
        /// </summary>
        public bool ShowTargetInfoHeader => this.GetAndSubscribeTo(() => ShowTargetScanEntry).Reverse();
        public string ProdLineInfo
        {
            get => Get<string>();
            set => Set(value);
        }
        #endregion

        #region Fields

        /// <summary>
        /// Holds only the full-page spinner driven by TxnExecutionEvent; the per-request spinners
        /// in ProcessScanAction are separate and disposed by their own using block.
        /// </summary>
        private SpinnerContext spinner { get; set; }

        #endregion

        #region Commands

        /// <summary>
        /// Turning sticky off with no source scan clears the stored target so a stale value cannot
        /// pair with the next scan; reassessing then submits at once if both values are already
        /// present.
        /// </summary>
        public async Task ChangeSticky()
        {
            if (!IsSticky && FromScan.IsNullOrEmpty()) ToScan = null;
            await AsessState();
        }

        /// <summary>
        /// While executing and the page is open, any current spinner is replaced by a new full-page
        /// one; any other event, or one arriving after dismissal, just disposes it.
        /// </summary>
        public async Task HandleEvent(TxnExecutionEvent eventData)
        {
            if (!_isDismissed && eventData.IsExecuting)
            {
                spinner?.Dispose();
                spinner = null;
                Trace.WriteLine("Calling UseWiFiConnectivitySpinner");
                spinner = await UseWiFiConnectivitySpinner("FullPage", eventData.DisplayText, eventData.TokenSource);
                // A page dismissed while the spinner was being made does not keep it
                if (_isDismissed)
                {
                    spinner.Dispose();
                    spinner = null;
                }
            }
            else
            {
                Trace.WriteLine("Calling dispose UseWiFiConnectivitySpinner");
                spinner?.Dispose();
                spinner = null;
            }
        }

        /// <summary>
        /// The flag is set before disposing so a HandleEvent still awaiting spinner creation
        /// disposes what it gets instead of keeping it.
        /// </summary>
        public override Task AfterDismissed()
        {
            _isDismissed = true;
            spinner?.Dispose();
            spinner = null;
            _eventAggregatorService.UnSubscribe(this);
            return base.AfterDismissed();
        }


        #endregion

        #region Methods

        /// <summary>
        /// Free mode: restores the last action from user state and leaves IsSticky and _shipAction
        /// untouched.
        /// </summary>
        public Task<ItemActionViewModel> InitializeAsync()
        {
            Title = "Item Action";
            LastAction = _userStateService.GetLastItemAction();
            return Task.FromResult(this);
        }

        /// <summary>
        /// Ship-bound mode: LastAction becomes a request derived from inAction with a null item
        /// scan and IsSticky is forced on, so ToScan resolves to that action's target and each scan
        /// of an item submits against it.
        /// </summary>
        public Task<ItemActionViewModel> InitializeAsync(ScanAction inAction, bool showTargetScanEntry = true)
        {
            _shipAction = inAction;
            Title = "Item Action";
            ShowTargetScanEntry = showTargetScanEntry;
            if (ShowTargetInfoHeader)
            {
                ProdLineInfo = _shipAction.ScanActionHeaderDisplay;
            }
            LastAction = ScanAction.CreateRequestFromPrevious(_shipAction, null, false);
            IsSticky = true;
            return Task.FromResult(this);
        }

        /// <summary>
        /// Clears both scans; in sticky mode ToScan still reads the last action's target
        /// afterwards.
        /// </summary>
        public Task Reset()
        {
            _userStateService.BumpLastActive();
            FromScan = null;
            ToScan = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The first scan fills FromScan, a different scan fills ToScan, and repeating the source
        /// value is ignored; e.g. "A", "A", "B" gives FromScan "A" and ToScan "B" and submits once.
        /// A further different scan before Reset overwrites ToScan.
        /// </summary>
        protected override async Task BarcodeScanned(BarcodeRead inBarcode)
        {
            if (FromScan.IsNullOrEmpty())
            {
                FromScan = inBarcode.Value;
            }
            else if (inBarcode.Value != FromScan)
            {
                ToScan = inBarcode.Value;
            }
            else
            {
                return;
            }

            await AsessState();
        }

        /// <summary>
        /// Submits only when both values are non-empty; sticky builds on LastAction with FromScan
        /// as the new item scan, otherwise a fresh request uses the selected company, ship station,
        /// both scans and ItemAction.Unknown.
        /// </summary>
        public async Task AsessState()
        {
            _userStateService.BumpLastActive();
            if (FromScan.IsNotNullOrEmpty() && ToScan.IsNotNullOrEmpty())
            {
                var request = IsSticky
                    ? ScanAction.CreateRequestFromPrevious(LastAction, FromScan, false)
                    : ScanAction.CreateNewRequest(_userStateService.SelectedCompanyId, _userStateService.SelectedSOShipStationId, FromScan, ToScan, ItemAction.Unknown);
                await ProcessScanAction(request);
            }
        }

        /// <summary>
        /// Checks run in order: cancellation returns silently keeping the scans, a transport error
        /// shows its message but keeps the scans, a server error resets, a completed request
        /// resets, and pending information requests lead to resubmission.
        /// </summary>
        private async Task ProcessScanAction(ScanAction scanAction)
        {
            // This spinner's token cancels both the server call and any later label download.
            var spinnerContext = await UseWiFiConnectivitySpinner(activityName: "", displayMessage: "");

            using (spinnerContext)
            {
                _userStateService.BumpLastActive();
                var response = await _execBroker.TryBackgroundExecute(
                    () => _handHeldClient.ProcessScanActionAsync(scanAction, spinnerContext.Token),
                    cToken: spinnerContext.Token);

                if (spinnerContext.Token.IsCancellationRequested) return;

                if (response.IsError)
                {
                    await _dialogService.ShowError(await _translationService.TranslateAsync(response.Exception?.Message));
                    return;
                }

                if (response.Content.IsError)
                {
                    await _dialogService.ShowError(await _translationService.TranslateAsync(response.Content.ErrorText));
                    await Reset();
                    return;
                }

                if (response.Content.RequestCompleted)
                {
                    // A completed request with no processed targets only resets, leaving
                    // LastAction unchanged and publishing nothing.
                    if (response.Content.ProcessedTargets.Count() > 0)
                    {
                        // Show Product line Info if showing target headers
                        if (ShowTargetInfoHeader && response.Content.ItemAction == ItemAction.Ship)
                        {
                            // The Data entry keyed "SOProductLine-" plus the ship action's target
                            // is deserialized; a missing key falls back to an empty string, and
                            // the null check guards the result so ProdLineInfo keeps its old text.
                            var productLine = JsonConvert.DeserializeObject<ShipToProductLine>(response.Content.Data
                                .Where(x => x.Key == $"SOProductLine-{_shipAction.Target}")
                                .Select(v => v.Value).FirstOrDefault() ?? string.Empty);
                            if (productLine != null)
                            {
                                // RemainingQty uses "0.##", so 12.50 shows as "12.5" and 3.000 as
                                // "3".
                                ProdLineInfo = $"{productLine.ParentProcessNumber.Trim()}-{productLine.ProductCode.Trim()} \r\nLineNbr:{productLine.LineNumber} \r\nRemainQty:{productLine.RemainingQty:0.##}" ;
                            }
                        }
                        // Set before printing because the label call reads its CompanyId and
                        // ItemScan, and the next sticky request is built from it.
                        LastAction = response.Content;
                        // Print SSCC hybrid tag label
                        if (response.Content.ItemAction == ItemAction.Ship)
                        {
                            // Printing needs both flags: "Print HybridTag from Handheld" equal to
                            // "true" in any case, and "Print HybridTag" holding a parseable Guid
                            // once the "HybridTagId: " prefix is removed; a failed parse leaves
                            // Guid.Empty and skips printing.
                            var hybridTagId = Guid.Empty;
                            var printShipmentLabel = false;
                            if (response.Content.Data.ContainsKey("Print HybridTag from Handheld"))
                            {
                                printShipmentLabel = response.Content.Data
                                .Where(x => x.Key == "Print HybridTag from Handheld")
                                .Select(v => v.Value).FirstOrDefault().ToLower() == "true";
                            }
                            if (response.Content.Data.ContainsKey("Print HybridTag"))
                            {
                                Guid.TryParse(
                                response.Content.Data
                                    .Where(x => x.Key == "Print HybridTag")
                                    .Select(v => v.Value).FirstOrDefault().Replace("HybridTagId: ", ""), out hybridTagId);
                            }
                            if (printShipmentLabel && hybridTagId != Guid.Empty)
                            {
                                var fileName = $"{GetStorageFolder()}/{hybridTagId}_SSCCShipmentLabel.pdf";
                                // An unparseable CompanyId leaves Guid.Empty, which is passed on
                                // to the download as is.
                                Guid.TryParse(LastAction.CompanyId, out var companyId);
                                await PrintSSCCShipmentLabel(fileName, companyId, hybridTagId, LastAction.ItemScan.Trim(), spinnerContext.Token);
                            }
                        }
                        // Published even when printing failed, since PrintSSCCShipmentLabel
                        // reports failures itself and returns false instead of throwing.
                        _eventAggregatorService.BeginPublish(new ScanActionSuccessEvent(response.Content));
                    }
                    await Reset();
                    return;
                }


                // Only requests without a Selection are prompted; already answered ones are
                // skipped. Once all are answered, the same response object, now carrying the
                // selections, is resubmitted recursively inside the current spinner's using block.
                // If nothing is pending, control falls through to the generic failure.
                if (response.Content.InformationRequests.IsNotNull())
                {
                    if (response.Content.InformationRequests.Any(x => x.Selection.IsNull()))
                    {
                        foreach (var infoReq in response.Content.InformationRequests)
                        {
                            if (!infoReq.Selection.IsNotNull())
                            {
                                // Options[0] holds the product line's remaining quantity and
                                // Options[1] the tag's on-hand quantity; unparseable text becomes
                                // 0. The prompt starts at the smaller; e.g. remaining 10 and
                                // on-hand 25 start at "10", and 12 is rejected while 8 is
                                // accepted. Cancel resets silently, while empty or non-numeric
                                // input shows an error.
                                if (infoReq.Tag == "PromptForShipQuantity")
                                {
                                    decimal.TryParse(infoReq.Options[0].DisplayText, out decimal plQtyRemaining);
                                    decimal.TryParse(infoReq.Options[1].DisplayText, out decimal tagOnhandQty);
                                    var result = await _dialogService.DisplayPromptAsync(await _translationService.TranslateAsync("Enter Ship Qty"), await _translationService.TranslateAsync(infoReq.Title),
                                        "OK", "Cancel", initialValue: (tagOnhandQty > plQtyRemaining ? infoReq.Options[0].DisplayText : infoReq.Options[1].DisplayText),
                                       keyboard: Keyboard.Numeric);
                                    if (result.IsNull())
                                    {
                                        await Reset();
                                        return;
                                    }
                                    _userStateService.BumpLastActive();
                                    if (result.IsNotNullOrEmpty() && decimal.TryParse(result, out decimal choice))
                                    {
                                        // The entry must be positive and within both limits; zero
                                        // on either limit rejects every value.
                                        if (choice > 0.00M && choice <= tagOnhandQty && choice <= plQtyRemaining)
                                        {
                                            infoReq.Selection = new InformationRequestOption() { DisplayText = choice.ToString(), Key = "ShipQty" };
                                        }
                                        else
                                        {
                                            await _dialogService.ShowError(await _translationService.TranslateAsync("Entered Ship Qty was not valid"));
                                            await Reset();
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        await _dialogService.ShowError(await _translationService.TranslateAsync("Entered Ship Qty was not valid"));
                                        await Reset();
                                        return;
                                    }
                                    continue;
                                }
                                // The alert's accept button shows Options[0] and its cancel button
                                // Options[1]; accepting selects Options[0], and declining resets.
                                if (infoReq.Tag == "PromptBinDump")
                                {
                                    var choice = await _dialogService.DisplayAlert(await _translationService.TranslateAsync("Dump Anyway?"),
                                        await _translationService.TranslateAsync(infoReq.Title),
                                        _translationService.Translate(infoReq.Options[0].DisplayText),
                                        _translationService.Translate(infoReq.Options[1].DisplayText));
                                    if (!choice)
                                    {
                                        await Reset();
                                        return;
                                    }
                                    _userStateService.BumpLastActive();
                                    infoReq.Selection = infoReq.Options[0];

                                    continue;
                                }
                                // Cancel resets without a message, an empty entry resets with an
                                // error, and any other entry is stored trimmed under the key
                                // "QCOverridePassword".
                                if (infoReq.Tag == "PromptForQCOverridePassword")
                                {
                                    var choice = await _dialogService.DisplayPromptAsync(
                                        await _translationService.TranslateAsync("Enter QC Override Password"), await _translationService.TranslateAsync(infoReq.Title), "OK", "Cancel", initialValue: "");
                                    if (choice.IsNull())
                                    {
                                        await Reset();
                                        return;
                                    }
                                    _userStateService.BumpLastActive();
                                    if (choice.IsNotNullOrEmpty())
                                    {
                                        infoReq.Selection = new InformationRequestOption() { DisplayText = choice.Trim(), Key = "QCOverridePassword" };
                                        continue;
                                    }
                                    else
                                    {
                                        await _dialogService.ShowError(await _translationService.TranslateAsync("Required QC Override Password not supplied."));
                                        await Reset();
                                        return;
                                    }
                                }

                                // Any other tag becomes an action sheet of option texts; Cancel or
                                // an unmatched choice leaves Selection null and resets, and
                                // options sharing a display text resolve to the first.
                                var choiceStr = await _dialogService.DisplayActionSheet(await _translationService.TranslateAsync(infoReq.Title), await _translationService.TranslateAsync("Cancel"), null, infoReq.Options.Select(x => x.DisplayText).ToArray());
                                infoReq.Selection = infoReq.Options.FirstOrDefault(x => x.DisplayText == choiceStr);
                                if (infoReq.Selection.IsNull())
                                {
                                    await _dialogService.ShowError(await _translationService.TranslateAsync("You must select an option to perform the action"));
                                    await Reset();
                                    return;
                                }
                                _userStateService.BumpLastActive();

                            }
                        }
                        await ProcessScanAction(response.Content);
                        return;
                    }
                }

                // Reached when the request is not completed and has no pending information
                // requests, whether the list is null or already fully answered.
                await _dialogService.ShowError(await _translationService.TranslateAsync("Failed to process the scan with the selections provided, contact your administrator"));
                await Reset();
            }
        }


        /// <summary>
        /// Acts only when the removed action equals LastAction: ship-bound mode reverts to the
        /// template derived from _shipAction and stays sticky, while free mode clears the action
        /// and leaves sticky mode.
        /// </summary>
        public Task HandleEvent(ScanActionRemoveEvent eventData)
        {
            if (LastAction == eventData.ScanAction)
            {
                if (_shipAction != null)
                {
                    LastAction = ScanAction.CreateRequestFromPrevious(_shipAction, null, false);
                    IsSticky = true;
                }
                else
                {
                    LastAction = null;
                    IsSticky = false;
                }
            }
            return Task.CompletedTask;
        }

        #endregion


        /// <summary>
        /// Every file in the label folder is deleted first, so only the newest label is kept and
        /// File.OpenWrite, which does not truncate, starts with an empty file. Any failure,
        /// including deletion, download, content checks or printing, is caught, shown in a dialog,
        /// and reported as false.
        /// </summary>
        public async Task<bool> PrintSSCCShipmentLabel(string fileName, Guid companyId, Guid hybridTagId, string hybridTag, CancellationToken cancellationToken)
        {
            try
            {
                var directory = new DirectoryInfo(Path.GetDirectoryName(fileName));
                foreach (var file in directory.GetFiles())
                {
                    file.Delete();
                }

                var response = await _execBroker.TryBackgroundExecute(() => _reportingClient.DownloadSSCCShipmentLabelAsync(hybridTagId, companyId, cancellationToken));
                using (var input = response.Content.Stream)
                using (var output = File.OpenWrite(fileName))
                {
                    await input.CopyToAsync(output);
                }
                var labelFile = new FileInfo(fileName);
                if (!labelFile.Exists || labelFile.Length <= 0)
                {
                    throw new Exception($"Failed to retrieve the SSCC Shipment Label for Hybrid Tag: {hybridTag}");
                }
                // A download whose first text line contains "Error:" is taken as server error
                // text, and the whole file is added to the message.
                if (File.ReadAllLines(fileName).FirstOrDefault().Contains("Error:"))
                {
                    throw new Exception($"Failed to retrieve the SSCC Shipment Label for Hybrid Tag: {hybridTag} \n " +
                        $"{File.ReadAllText(fileName)}");
                }

                if (!_printService.PrintPdf(fileName, Path.GetFileName(fileName)))
                {
                    throw new Exception($"Failed to print the SSCC Shipment Label for Hybrid Tag: {hybridTag}");
                }
                return true;
            }
            catch (Exception ex)
            {
                await _dialogService.ShowError(await _translationService.TranslateAsync($"Error Printing SSCC Shipment Label for {hybridTag} \n {ex.Message}"), ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the "SSCCLabels" folder under MyDocuments, creating it when absent; labels are
        /// written there as "&lt;hybridTagId&gt;_SSCCShipmentLabel.pdf".
        /// </summary>
        public string GetStorageFolder()
        {
            string storagePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/SSCCLabels" ;
            if (!Directory.Exists(storagePath))
            {
                Directory.CreateDirectory(storagePath);
            }
            return storagePath;
        }
    }
}
