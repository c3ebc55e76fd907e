/*
 * Runs a bin-packing workflow for a handheld scanner, where one barcode starts a BinPack scan
 * action and later barcodes supply the bin that continues it. BarcodeScanned stores each scan in
 * TargetScan or BinScan, depending on whether an action is already held, and then calls
 * AssesState, which builds a ScanAction request and passes it to ProcessScanAction.
 * ProcessScanAction answers open information requests on the device through automatic selection,
 * an action sheet or the weight popup. It then sends the action to the server and either records a
 * completed action, calls itself again for new requests, or keeps the returned action while it
 * waits for a bin scan. Reset marks the calling BinPackViewModel for reset and navigates back.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.Models;
using LanvaTro.Common.XamarinForms.Services;
using Xamarin.Forms;
using LanvaTro.Common.I18N;
using System.ComponentModel;
using System.Linq.Expressions;
using LanvaTro.Common.ChangeTracking;
using PeldeVik.WebServices;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.ViewModels.Popups;
using PeldeVik.HandHeld.Zebra.Services;
using LanvaTro.Common.Events;
using PeldeVik.HandHeld.Zebra.Events;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
    /// <summary>
    /// The whole workflow hangs on CurrentActionScan: when it is null the page waits for a target
    /// scan, and when it is set the page waits for a bin scan.
    /// </summary>
    public class BinPackBinViewModel : ScannerViewModelBase
    {
        #region Private Members
        private readonly IEventAggregatorService _eventAggregatorService;
        private IMobileDialogService _dialogService;
        private INavigationService _navigationService;
        private IExecutionBroker _execBroker;
        private IHandHeldClient _handHeldClient;
        private IUserStateService _userStateService;

        /// <summary>
        /// Set only by the three-argument InitializeAsync, so after the other overload it stays
        /// null and Reset has nothing to flag.
        /// </summary>
        BinPackViewModel _callingViewModel;
        #endregion

        #region Initalization
        public BinPackBinViewModel(IMobileDialogService dialogService, INavigationService navigationService, IExecutionBroker execBroker,
                                   IHandHeldClient handHeldClient,
                                   ITranslationService translationService,
                                   IUserStateService userStateService,
                                   IEventAggregatorService eventAggregatorService)
        {
            _eventAggregatorService = eventAggregatorService;
            _userStateService = userStateService;
            _translationService = translationService;
            _handHeldClient = handHeldClient;
            _execBroker = execBroker;
            _dialogService = dialogService;
            _navigationService = navigationService;
        }
        #endregion

        #region Bindable Properties

        public string BinScan { get => Get(); set => Set(value); }

        /// <summary>
        /// These flags read CurrentActionScan or LastAction through GetAndSubscribeTo, which ties
        /// them to the change notifications of the property they read.
        /// </summary>
        public bool HasAction => GetAndSubscribeTo<ScanAction>(() => CurrentActionScan).IsNotNull();

        public bool HasLastAction => GetAndSubscribeTo<ScanAction>(() => LastAction).IsNotNull();

        public bool HasProduct => GetAndSubscribeTo<string>(() => SelectedProduct).IsNotNullOrEmpty();

        /// <summary>
        /// The inverse of HasAction: true only when no action is in progress.
        /// </summary>
        public bool IsReset => GetAndSubscribeTo<ScanAction>(() => CurrentActionScan).IsNull();

        public ScanAction LastAction { get => Get(); private set => Set(value); }

        /// <summary>
        /// Null when there is no action, no Run-tagged request, or no selection on it;
        /// SelectedProduct below works the same way for the Product tag.
        /// </summary>
        public string SelectedRun => GetAndSubscribeTo<ScanAction>(() => CurrentActionScan)?.InformationRequests.FirstOrDefault(x => x.Tag == InformationRequestTags.Run)?.Selection?.DisplayText;

        public string SelectedProduct => GetAndSubscribeTo<ScanAction>(() => CurrentActionScan)?.InformationRequests.FirstOrDefault(x => x.Tag == InformationRequestTags.Product)?.Selection?.DisplayText;

        public string TargetScan { get => Get(); set => Set(value); }

        public WeightQuantityPopupViewModel WeightPopupViewModel { get => Get(); private set => Set(value); }
        #endregion

        #region Properties

        protected ScanAction CurrentActionScan { get => Get(); private set => Set(value); }
        #endregion

        #region Data Variables

        /// <summary>
        /// Keys into a ScanAction's Data dictionary; ProcessScanAction reads and writes only
        /// Quantity and EnteredWeight.
        /// </summary>
        private class DataVariables
        {
            public const string BlockId = "BlockId";
            public const string EnteredWeight = "EnteredWeight";
            public const string Quantity = "Quantity";
            public const string SeasonId = "SeasonId";
            public const string StationId = "StationId";
            public const string StorageLocationId = "StorageLocationId";
        }

        /// <summary>
        /// Keys into the Data of the chosen product option, used to prefill the weight popup.
        /// </summary>
        private class ProductDataVariables
        {
            public const string NetWeight = "NetWeight";
            public const string PackageWeight = "PackageWeight";
            public const string EnteredWeight = "EnteredWeight";
        }

        /// <summary>
        /// Bin requests are answered by a bin scan, TagWeightPrompt requests by the weight popup,
        /// and every other tag by picking one of its Options.
        /// </summary>
        private class InformationRequestTags
        {
            public const string Product = "Product";
            public const string Run = "Run";
            public const string Bin = "Bin";
            public const string TagWeightPrompt = "TagWeightPrompt";
        }

        #endregion

        /// <summary>
        /// With no current action and a TargetScan, it starts a new BinPack request from the user's
        /// selected company and ship station, an empty string and TargetScan. Otherwise a non-empty
        /// BinScan continues CurrentActionScan. With neither, it does nothing.
        /// </summary>
        public async Task AssesState()
        {
            _userStateService.BumpLastActive();
            if (string.IsNullOrEmpty(TargetScan) == false && CurrentActionScan.IsNull())
            {
                await ProcessScanAction(ScanAction.CreateNewRequest(_userStateService.SelectedCompanyId, _userStateService.SelectedSOShipStationId, string.Empty, TargetScan, ItemAction.BinPack));
                // Returning here stops a leftover BinScan from also being sent in the same pass.
                return;
            }
            if (string.IsNullOrEmpty(BinScan) == false)
            {
                await ProcessScanAction(ScanAction.CreateRequestFromPrevious(CurrentActionScan, BinScan, true));
                return;
            }
            return;
        }

        #region Intialization
        /// <summary>
        /// Calls Reset straight after creating the popup, so this overload navigates back at once,
        /// with no calling view model to flag.
        /// </summary>
        public async Task<BinPackBinViewModel> InitializeAsync()
        {
            Title = "Bin Pack";
            WeightPopupViewModel = await DependencyService.Resolve<WeightQuantityPopupViewModel>().InitializeAsync();
            await Reset();
            return this;
        }

        /// <summary>
        /// Starts with an action already in progress, so the next barcode lands in BinScan. A
        /// binScan passed here is not processed until OnAppearing runs AssesState.
        /// </summary>
        public async Task<BinPackBinViewModel> InitializeAsync(ScanAction inAction, BinPackViewModel callingViewModel, string binScan = null)
        {
            Title = "Bin Pack";
            CurrentActionScan = inAction;
            WeightPopupViewModel = await DependencyService.Resolve<WeightQuantityPopupViewModel>().InitializeAsync();
            BinScan = binScan;
            _callingViewModel = callingViewModel;

            return this;
        }
        #endregion

        #region Workflow Actions
        #region Lifecycle

        /// <summary>
        /// Clears both actions so the flags above read as reset, and stops receiving aggregated
        /// events.
        /// </summary>
        public override Task AfterDismissed()
        {
            CurrentActionScan = null;
            this.LastAction = null;
            _eventAggregatorService.UnSubscribe(this);
            return base.AfterDismissed();
        }
        #endregion

        public async Task OnAppearing()
        {
            await AssesState();
        }
        #region Backbutton/Gestures
        public Task Reset()
        {
            _userStateService.BumpLastActive();
            // The calling view model is flagged before navigation so it can reset itself when it
            // shows again.
            if (_callingViewModel != null)
                _callingViewModel.TriggerReset = true;
            _navigationService.NavigateBack();
            return Task.CompletedTask;
        }
        #endregion

        #endregion

        #region Scanning
        /// <summary>
        /// The same barcode means a target when no action is held and a bin once one is.
        /// </summary>
        protected override async Task BarcodeScanned(BarcodeRead inBarcode)
        {
            if (CurrentActionScan.IsNotNull())
            {
                BinScan = inBarcode.Value;
            }
            else
            {
                TargetScan = inBarcode.Value;
            }
            await AssesState();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Each pass handles requests in list order and returns early whenever the user cancels or
        /// an input is still needed, so the server sees the action only after every request has
        /// been dealt with.
        /// </summary>
        private async Task ProcessScanAction(ScanAction scanAction)
        {
            _userStateService.BumpLastActive();
            foreach (InformationRequest infoReq in scanAction.InformationRequests)
            {
                // Requests answered on an earlier pass are skipped, so a re-entry with the
                // server's reply prompts only for new ones.
                if (infoReq.Selection.IsNotNull()) continue;

                if (infoReq.Tag == InformationRequestTags.Bin)
                {
                    // Any ItemScan other than the empty string, null included, skips the Bin
                    // request. Otherwise the action is stored, unsent, to wait for a bin scan.
                    if (scanAction.ItemScan != "") continue;
                    else
                    {
                        CurrentActionScan = scanAction;
                        return;
                    }
                }
                else if (infoReq.Tag != InformationRequestTags.TagWeightPrompt)
                {

                    // A single option is selected without asking the user.
                    if (infoReq.Options.Count == 1)
                    {
                        infoReq.Selection = infoReq.Options.FirstOrDefault();
                    }
                    else
                    {
                        // A Product request with no options cannot be fulfilled, so the flow is
                        // abandoned.
                        if(infoReq.Options.Count == 0 && infoReq.Tag == InformationRequestTags.Product)
                        {
                            // Display error that no product options were supplied for bin pack
                            await _dialogService.ShowError(await _translationService.TranslateAsync("No Products setup for packing out on this Run"), null);
                            await Reset();
                            return;
                        }

                        var choice = (await _dialogService.DisplayActionSheet(
                            await _translationService.TranslateAsync(infoReq.Title), await _translationService.TranslateAsync("Cancel"), null,
                            infoReq.Options.Select(x => x.DisplayText).ToArray()));

                        // Selection is matched by display text. Cancel, or text that matches no
                        // option, leaves Selection null.
                        infoReq.Selection = infoReq.Options.FirstOrDefault(x => x.DisplayText == choice);
                    }

                    _userStateService.BumpLastActive();
                    if (infoReq.Selection.IsNull())
                    {
                        await _dialogService.ShowError(await _translationService.TranslateAsync("You must select an item to perform the action"), null);
                        // A missed product choice keeps the current action and clears BinScan, so
                        // the user can scan the bin again. A missed choice of any other kind
                        // abandons the flow.
                        if (infoReq.Tag == InformationRequestTags.Product)
                        {
                            BinScan = null;
                            return;
                        }
                        else
                        {
                            await Reset();
                            return;
                        }
                    }
                }

                if (infoReq.Tag == InformationRequestTags.TagWeightPrompt)
                {
                    // First throws InvalidOperationException if no Product request has a selection
                    // by this point.
                    var productSelection = scanAction.InformationRequests.First(x => x.Tag == InformationRequestTags.Product 
                                                                                                   && x.Selection != null).Selection;
                    await WeightPopupViewModel.ShowPopupWindow(scanAction.Data[DataVariables.Quantity], productSelection.Data[ProductDataVariables.EnteredWeight], 
                                                                           productSelection.Data[ProductDataVariables.PackageWeight], productSelection.Data[ProductDataVariables.NetWeight]);
                    // On success the popup's quantity and weight overwrite the action's data. On
                    // cancel the action is not sent, and BinScan is cleared.
                    if (WeightPopupViewModel.IsSuccess)
                    {
                        scanAction.Data[DataVariables.Quantity] = WeightPopupViewModel.Quantity;
                        scanAction.Data[DataVariables.EnteredWeight] = WeightPopupViewModel.EnteredWeight;
                    }
                    else
                    {
                        BinScan = null;
                        return;
                    }
                }


            }
            using (var spinnerContext = await UseWiFiConnectivitySpinner())
            {
                // The server call runs through the execution broker under the spinner's
                // cancellation token.
                var result = await _execBroker.TryBackgroundExecute(async () => await _handHeldClient.ProcessScanActionAsync(scanAction, spinnerContext.Token), 2, null, true, spinnerContext.Token);
                // If the spinner is cancelled, the method returns and leaves all state unchanged.
                if (spinnerContext.Token.IsCancellationRequested) return;

                // DisplayErrorToUser shows call-level failures itself; here the method only stops.
                if (result.DisplayErrorToUser(this).IsError)
                {
                    return;
                }

                // A server-side error is shown translated, and BinScan is cleared so the next scan
                // can retry with the same action.
                if (result.Content.IsError)
                {
                    await _dialogService.ShowError(await _translationService.TranslateAsync(result.Content.ErrorText), null);
                    BinScan = null;
                    return;
                }

                // CurrentActionScan is left as it is, so further bin scans keep continuing the
                // same action.
                if (result.Content.RequestCompleted)
                {
                    LastAction = result.Content;
                    _eventAggregatorService.BeginPublish(new ScanActionSuccessEvent(result.Content));
                    BinScan = null;
                    return;
                }

                // The method re-enters when the reply still has an unselected Run or Product, or
                // has no Bin request at all. Example: a reply with Product unselected and a Bin
                // request present makes the user pick the product before anything is sent again.
                if (result.Content.InformationRequests.IsNotNull() && (result.Content.InformationRequests.Any(x => (x.Tag == InformationRequestTags.Run ||
                x.Tag == InformationRequestTags.Product) && x.Selection.IsNull()) || !result.Content.InformationRequests.Any(b => b.Tag == InformationRequestTags.Bin)))
                {
                    // The spinner is released before the nested call, which may prompt the user
                    // and opens its own spinner.
                    spinnerContext?.Cancel();
                    spinnerContext?.Dispose();
                    await ProcessScanAction(result.Content);
                    return;
                }
                else
                {
                    // The returned action is kept and now waits for the user to scan a bin.
                    CurrentActionScan = result.Content;
                }
            }
        }
        #endregion
    }
}
