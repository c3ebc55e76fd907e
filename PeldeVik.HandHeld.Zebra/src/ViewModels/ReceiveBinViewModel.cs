/*
 * Drives a handheld bin-receiving flow from barcode scans: the first scan becomes the target, and
 * once a scan action exists each later scan is treated as a bin. BarcodeScanned records the value
 * and calls AssesState, which either builds a new ScanAction or derives one from CurrentActionScan
 * and passes it to ProcessScanAction. ProcessScanAction asks the user to pick any open supplier
 * receipt and sends the action to the handheld client. Depending on the reply, it then clears,
 * keeps or replaces CurrentActionScan, TargetScan and BinScan. A completed action is kept as
 * LastAction and published as a success event, and a matching removal event clears it again.
 */
using System;
using System.Threading.Tasks;
using LanvaTro.Common.I18N;
using LanvaTro.Common.Events;
using LanvaTro.Common.ChangeTracking;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.HandHeld.Zebra.Models;
using System.Linq;
using PeldeVik.WebServices;
using PeldeVik.HandHeld.Zebra.Events;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
    public class ReceiveBinViewModel : ScannerViewModelBase
    {
        readonly IEventAggregatorService _eventAggregatorService;
        private IMobileDialogService _dialogService;
        private IExecutionBroker _execBroker;
        private IHandHeldClient _handHeldClient;
        private IUserStateService _userStateService;

        #region Constructor
        public ReceiveBinViewModel(IMobileDialogService dialogService
            , IExecutionBroker execBroker
            , IHandHeldClient handHeldClient
            , ITranslationService translationService
            , IUserStateService userStateService
            , IEventAggregatorService eventAggregatorService)
        {
            _eventAggregatorService = eventAggregatorService;

            _userStateService = userStateService;
            _translationService = translationService;

            _handHeldClient = handHeldClient;
            _execBroker = execBroker;
            _dialogService = dialogService;
            
            // Percent full starts at 100, and Reset restores the same value.
            PctFull = 100;
        }
        #endregion
        #region Public Utility Functions
        /// <summary>
        /// Returns the instance itself so creation and initialization can be chained; Reset runs
        /// here so the flow starts with no target, bin or action.
        /// </summary>
        public async Task<ReceiveBinViewModel> InitializeAsync()
        {
            Title = "Recieve Bins";
            await Reset();

            return this;
        }

        public async Task OnAppearing()
        {
            
            await AssesState();
        }

        /// <summary>
        /// Decides the next step from the scanned state. With a target but no action yet, a fresh
        /// ReceiveBin request is built from the selected company, the ship station, the target and
        /// PctFull, with an empty string as the other scan value. With a bin scan, the user's
        /// current PctFull is first copied onto the existing action, and then a follow-up request
        /// carrying the bin is built from that action.
        /// </summary>
        public async Task AssesState()
        {
            _userStateService.BumpLastActive();
            //We can already see the target and scanAction is not available so create a new scan.
            if (TargetScan.IsNotNullOrEmpty() && CurrentActionScan.IsNull())
            {
                var scanAction = ScanAction.CreateNewRequest(
                    _userStateService.SelectedCompanyId,
                    _userStateService.SelectedSOShipStationId,
                    string.Empty,
                    TargetScan,
                    PctFull,
                    ItemAction.ReceiveBin);
                await ProcessScanAction(scanAction);
            }
            else if (BinScan.IsNotNullOrEmpty())
            {
                CurrentActionScan.PercentFull = PctFull;
                //Continue to process the scan Action
                await ProcessScanAction(ScanAction.CreateRequestFromPrevious(CurrentActionScan, BinScan, true));
            }
        }

        /// <summary>
        /// Clears all scan state so the next barcode is read as a new target; LastAction is kept,
        /// so the last result stays visible.
        /// </summary>
        public async Task Reset()
        {
            _userStateService.BumpLastActive();

            CurrentActionScan = null;
            TargetScan = null;
            BinScan = null;
            PctFull = 100;

            await Task.CompletedTask;
        }
        #endregion
        #region Accessors
        public string BinScan
        {
            get { return Get<string>(); }
            set { Set(value, () => BinScan); }
        }

        /// <summary>
        /// These flags read CurrentActionScan or LastAction through GetAndSubscribeTo and only test
        /// them for null.
        /// </summary>
        public bool HasAction => GetAndSubscribeTo<ScanAction>(() => CurrentActionScan).IsNotNull();
        public bool HasLastAction => GetAndSubscribeTo<ScanAction>(() => LastAction).IsNotNull();
        public bool IsReset => GetAndSubscribeTo<ScanAction>(() => CurrentActionScan).IsNull();

        public ScanAction LastAction
        {
            get { return Get<ScanAction>(); }
            private set { Set(value, () => LastAction); }
        }

        /// <summary>
        /// Display text of the chosen supplier receipt on the current action; null when there is no
        /// action, no supplier-receipt request or no selection yet.
        /// </summary>
        public string SelectedSupplierReceipt
        {
            get { return GetAndSubscribeTo<ScanAction>(() => CurrentActionScan)?.InformationRequests
                .FirstOrDefault(x => x.Tag == InformationRequestTags.SupplierReceipt)?.Selection?.DisplayText; }
        }

        public string TargetScan
        {
            get { return Get<string>(); }
            set { Set(value, () => TargetScan); }
        }

        protected ScanAction CurrentActionScan
        {
            get { return Get<ScanAction>(); }
            private set { Set(value, () => CurrentActionScan); }
        }

        public decimal PctFull
        {
            get { return Get<decimal>(); }
            set { Set(value, () => PctFull); }
        }

        #endregion
        #region Data Variable Constants
        private static class DataVariables
        {
            public const string Quantity = "Quantity";
            public const string StationId = "StationId";
            public const string StorageLocationId = "StorageLocationId";
            public const string SupplierPartnerId = "SupplierPartnerId";
            public const string DefaultPercentFull = "DefaultPercentFull";
            public const string DefaultWeight = "DefaultWeight";
            public const string DefaultTare = "DefaultTare";
            public const string DefaultProduct = "DefaultProduct";
            public const string DefaultProductId = "DefaultProductId";
            public const string DefaultQuantity = "DefaultQuantity";
            public const string DefaultBlockId = "DefaultBlockId";
            public const string LotCode = "LotCode";
            public const string FieldTicket = "FieldTicket";
            public const string Supplier = "Supplier";
            public const string SupplierReceiptNumber = "SupplierReceiptNumber";
        }
        #endregion
        #region Info Request Constants
        /// <summary>
        /// Tags that ProcessScanAction matches against each information request to choose between
        /// waiting for a bin and prompting for a supplier receipt.
        /// </summary>
        private static class InformationRequestTags
        {
            public const string Bin = "Bin";
            public const string SupplierReceipt = "SupplierReceipt";
        }
        #endregion

        /// <summary>
        /// Only the presence of CurrentActionScan decides a barcode's role. Before an action exists
        /// the barcode replaces TargetScan; afterwards it replaces BinScan, so a new target cannot
        /// be scanned until the action is cleared.
        /// </summary>
        protected override async Task BarcodeScanned(BarcodeRead inBarcode)
        {
            //See if one of the scan actions is already created. If not this must be the bin scan.
            if (CurrentActionScan.IsNotNull()) {
                BinScan = inBarcode.Value;
            }
            //otherwise this must be the target scan.
            else {
                TargetScan = inBarcode.Value;
            }
            await AssesState();
        }

        private async Task ProcessScanAction(ScanAction scanAction)
        {
            _userStateService.BumpLastActive();

            // PctFull follows the percentage carried by the action being processed, so a value
            // from the server replaces what the user entered.
            PctFull = scanAction.PercentFull.Value;

            //Prompt the User for Remaining Information Requests
            foreach (var infoReq in scanAction.InformationRequests)
            {
                // Requests that already have a selection are left as they are.
                if (infoReq.Selection.IsNotNull())
                    continue;

                //If we have nothing to select, just set it
                if (infoReq.Tag == InformationRequestTags.Bin)
                {
                    // An open bin request on an action whose ItemScan is empty means the bin has
                    // not been scanned yet. The action is stored and processing stops until the
                    // next scan supplies the bin.
                    if (scanAction.ItemScan == "")
                    {
                        CurrentActionScan = scanAction;
                        return;
                    }
                }
                else if (infoReq.Tag == InformationRequestTags.SupplierReceipt)
                {
                    //If there is only one option, don't prompt for anything
                    if (infoReq.Options.Count == 1)
                        infoReq.Selection = infoReq.Options.FirstOrDefault();
                    else
                    {
                        // The action sheet returns the tapped display text, which is mapped back
                        // to an option by comparing text. A returned text that matches no option,
                        // such as the translated cancel label, leaves Selection null.
                        var optionChoice = await _dialogService.DisplayActionSheet(
                            await _translationService.TranslateAsync(infoReq.Title),
                            await _translationService.TranslateAsync("Cancel"),
                            null,
                            infoReq.Options.Select(x => x.DisplayText)
                                .ToArray());

                        infoReq.Selection = infoReq.Options.FirstOrDefault(x => x.DisplayText == optionChoice);
                    }
                    _userStateService.BumpLastActive();                    

                    // Without a supplier receipt the action cannot go on. Only BinScan is cleared,
                    // so the target and the current action remain and the bin can be scanned
                    // again.
                    if (infoReq.Selection.IsNull())
                    {
                        await _dialogService.ShowError(await _translationService.TranslateAsync("You must select a Supplier Receipt to perform the action"));
                        if(infoReq.Tag == InformationRequestTags.SupplierReceipt)
                        {
                            BinScan = null;
                            return;
                        }
                        await Reset();
                        return;
                    }    
                }
            }

            //Send the message for processing
            using (var spinnerContext = await UseWiFiConnectivitySpinner())
            {
                // The client call runs through the execution broker under the Wi-Fi spinner, whose
                // token is passed to the request. If the spinner was cancelled the reply is
                // dropped, and a transport failure is shown by DisplayErrorToUser before
                // returning.
                var result = await _execBroker.TryBackgroundExecute(() =>
                                                                    _handHeldClient.ProcessScanActionAsync(
                                                                        scanAction,
                                                                        spinnerContext.Token));

                if (spinnerContext.Token.IsCancellationRequested)
                    return;

                if (result.DisplayErrorToUser(this).IsError)
                    return;

                if (result.Content.IsError)
                {
                    await _dialogService.ShowError(await _translationService.TranslateAsync(result.Content.ErrorText));
                    // A server error on the first request, with only a target scanned, starts over
                    // from nothing. An error after a bin scan clears just the bin, so another bin
                    // can be scanned against the same action.
                    if (TargetScan != null && BinScan == null) {
                        await Reset();
                    }
                    else {
                        BinScan = null;
                    }
                    return;
                }
                else if (result.Content.RequestCompleted)
                {
                    // After a completed receipt only BinScan is cleared; CurrentActionScan and
                    // TargetScan stay, so the next scan is taken as another bin for the same
                    // target.
                    LastAction = result.Content;

                    //Raise a success event
                    _eventAggregatorService.BeginPublish(
                        new ScanActionSuccessEvent(result.Content)
                    );

                    BinScan = null;
                    return;
                }

                //A supplier receipt still has to be chosen or no bin is requested, so process the result again
                if (result.Content.InformationRequests.IsNotNull())
                {
                    // The reply goes straight back into ProcessScanAction when it still has an
                    // unselected supplier receipt or has no bin request at all. The spinner is
                    // cancelled and disposed before the nested call, which opens its own.
                    if (result.Content.InformationRequests.Any(x => x.Tag == InformationRequestTags.SupplierReceipt
                        && x.Selection.IsNull()) || result.Content.InformationRequests.Any(x => x.Tag == InformationRequestTags.Bin) == false){
                        
                        spinnerContext?.Cancel();
                        spinnerContext?.Dispose();
                        await ProcessScanAction(result.Content);
                        return;
                    }
                }
                // Otherwise the reply becomes the action that waits for a bin scan, and PctFull
                // takes its percentage.
                CurrentActionScan = result.Content;
                PctFull = CurrentActionScan.PercentFull.Value;
            }
        }

        /// <summary>
        /// On leaving the page, the current and last actions are dropped and the view model
        /// unsubscribes from the event aggregator.
        /// </summary>
        public override Task AfterDismissed()
        {
            CurrentActionScan = null;
            LastAction = null;
            _eventAggregatorService.UnSubscribe(this);
            return base.AfterDismissed();
        }

        /// <summary>
        /// LastAction is cleared only when the removed action is the very same instance, compared
        /// by reference, and not merely an equal copy.
        /// </summary>
        public Task HandleEvent(ScanActionRemoveEvent eventData)
        {
            if (ReferenceEquals(LastAction, eventData.ScanAction))
            {
                LastAction = null;
            }

            return Task.CompletedTask;
        }

    }
}
