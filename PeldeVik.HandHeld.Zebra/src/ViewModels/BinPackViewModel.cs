/*
 * Drives the bin pack scanning screen. A first barcode starts a new bin pack request, and later
 * barcodes count as bin scans against the stored request. AssesState chooses which request to
 * build from TargetScan, BinScan and CurrentActionScan. ProcessScanAction then fills each
 * unanswered information request by auto-selection, action sheet or weight popup before it sends
 * the action to the hand held client. A product choice hands off to BinPackBinViewModel with this
 * instance, and the next OnAppearing clears state first whenever TriggerReset has been set.
 */
using LanvaTro.Common.ChangeTracking;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.Events;
using LanvaTro.Common.Collections;
using LanvaTro.Common.I18N;
using LanvaTro.Common.Models;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Events;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.HandHeld.Zebra.ViewModels.Popups;
using PeldeVik.HandHeld.Zebra.Views;
using PeldeVik.HandHeld.Zebra.Views.Popups;
using PeldeVik.WebServices;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
    public class BinPackViewModel : ScannerViewModelBase
    {
        IEventAggregatorService _eventAggregatorService;
        IMobileDialogService _dialogService;
        INavigationService _navigationService;
        IExecutionBroker _execBroker;
        IHandHeldClient _handHeldClient;
        IUserStateService _userStateService;

        public BinPackViewModel(IMobileDialogService dialogService, INavigationService navigationService, IExecutionBroker execBroker, IHandHeldClient handHeldClient, ITranslationService translationService, IUserStateService userStateService, IEventAggregatorService eventAggregatorService)
        {
            _eventAggregatorService = eventAggregatorService;
            _userStateService = userStateService;
            _translationService = translationService;
            _handHeldClient = handHeldClient;
            _execBroker = execBroker;
            _dialogService = dialogService;
            _navigationService = navigationService;

        }

        #region Constants
        /// <summary>
        /// Tags matched against each information request's Tag to decide how ProcessScanAction
        /// answers it.
        /// </summary>
        class InformationRequestTags
        {
            public const string Product = "Product";
            public const string Run = "Run";
            public const string Bin = "Bin";
            public const string TagWeightPrompt = "TagWeightPrompt";
        }

        /// <summary>
        /// Keys into ScanAction.Data; Quantity is read before the weight popup, and Quantity and
        /// EnteredWeight are written after it succeeds.
        /// </summary>
        class DataVariables
        {
            public const string BlockId = "BlockId";
            public const string EnteredWeight = "EnteredWeight";
            public const string Quantity = "Quantity";
            public const string SeasonId = "SeasonId";
            public const string StationId = "StationId";
            public const string StorageLocationId = "StorageLocationId";
        }

        /// <summary>
        /// Keys into the Data of the selected product option, passed to the weight popup.
        /// </summary>
        class ProductDataVariables
        {
            public const string NetWeight = "NetWeight";
            public const string PackageWeight = "PackageWeight";
            public const string EnteredWeight = "EnteredWeight";
        }
        #endregion


        #region Bound Data

        public string BinScan { get; set; }
        /// <summary>
        /// These flags are derived from CurrentActionScan, LastAction and SelectedProduct rather
        /// than stored.
        /// </summary>
        public bool HasAction => GetAndSubscribeTo(() => CurrentActionScan).IsNotNull();
        public bool HasLastAction => GetAndSubscribeTo(() => LastAction).IsNotNull();
        public bool HasProduct => GetAndSubscribeTo(() => SelectedProduct).IsNotNullOrEmpty();
        public bool IsReset => GetAndSubscribeTo(() => CurrentActionScan).IsNull();
        public ScanAction LastAction { get; private set; }
        /// <summary>
        /// Null when there is no current action, no Run request or no selection on it; otherwise
        /// the chosen option's display text.
        /// </summary>
        public string SelectedRun => GetAndSubscribeTo(() => CurrentActionScan)?.InformationRequests.FirstOrDefault(x => x.Tag == InformationRequestTags.Run)?.Selection?.DisplayText;
        public string SelectedProduct => GetAndSubscribeTo(() => CurrentActionScan)?.InformationRequests.FirstOrDefault(x => x.Tag == InformationRequestTags.Product)?.Selection?.DisplayText;
        public string TargetScan { get; set; }

        public WeightQuantityPopupViewModel WeightPopupViewModel { get; private set; }

        /// <summary>
        /// The request in progress; whether it is set decides if the next barcode becomes a target
        /// scan or a bin scan.
        /// </summary>
        protected ScanAction CurrentActionScan { get; private set; }
        public bool TriggerReset { get; set; }
        /// <summary>
        /// Set once a product has been chosen and the bin page opened; while true, an unanswered
        /// product re-prompt resets without the must-select error.
        /// </summary>
        public bool RePromptForProduct { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// A target scan starts a new request when nothing is in progress or the product choice is
        /// empty, which also covers coming back from the bin page after the product selection was
        /// cleared. Otherwise a pending bin scan continues the current request, and with neither
        /// scan set nothing happens.
        /// </summary>
        public async Task AssesState()
        {
            _userStateService.BumpLastActive();
            if (TargetScan.IsNotNullOrEmpty() && (CurrentActionScan.IsNull() || SelectedProduct.IsNullOrEmpty()))
            {
                await ProcessScanAction(ScanAction.CreateNewRequest(_userStateService.SelectedCompanyId, _userStateService.SelectedSOShipStationId, String.Empty, TargetScan, ItemAction.BinPack));
            }
            else if (BinScan.IsNotNullOrEmpty())
            {
                await ProcessScanAction(ScanAction.CreateRequestFromPrevious(CurrentActionScan, BinScan, true));
            }
        }

        /// <summary>
        /// Fresh entry point: resolves the weight popup model and clears all scan state.
        /// </summary>
        public async Task<BinPackViewModel> InitializeAsync()
        {
            Title = "Bin Pack";
            this.WeightPopupViewModel = await DependencyService.Resolve<WeightQuantityPopupViewModel>().InitializeAsync();
            await Reset();
            return this;
        }
  
        /// <summary>
        /// Resumes with an existing action and optional bin scan without calling Reset, so the next
        /// AssesState continues that action when TargetScan is empty.
        /// </summary>
        public async Task<BinPackViewModel> InitializeAsync(ScanAction inAction, string binScan = null)
        {

            Title = "Bin Pack";
            CurrentActionScan = inAction;
            this.WeightPopupViewModel = await DependencyService.Resolve<WeightQuantityPopupViewModel>().InitializeAsync();
            BinScan = binScan;
            return this;
        }

        

        /// <summary>
        /// Reset has to run before AssesState, or scans left over from the child page would be
        /// submitted again.
        /// </summary>
        public async Task OnAppearing()
        {
            if (this.TriggerReset) // State reset from child page.
            {
                await Reset();
                this.TriggerReset = false;
            }
            await AssesState();
        }

        /// <summary>
        /// Clears the request and both scans but keeps LastAction, so the last completed action
        /// stays available.
        /// </summary>
        public Task Reset()
        {
            _userStateService.BumpLastActive();
            CurrentActionScan = null;
            TargetScan = null;
            BinScan = null;
            RePromptForProduct = false;
            return Task.CompletedTask;
        }
        #endregion



        /// <summary>
        /// Example: with no current action, a first scan becomes TargetScan and starts a request;
        /// once the server returns an action awaiting a bin, the next scan becomes BinScan.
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

        /// <summary>
        /// Walks the information requests in order and returns early when input is still needed,
        /// the user cancels, or control passes to the bin page. It reaches the server call only
        /// when no request is left unanswered, apart from Bin requests on an action whose ItemScan
        /// is not empty.
        /// </summary>
        async Task ProcessScanAction(ScanAction scanAction)
        {
            _userStateService.BumpLastActive();
            foreach (var infoReq in scanAction.InformationRequests)
            {
                if (infoReq.Selection.IsNull())
                {
                    if (infoReq.Tag == InformationRequestTags.Bin)
                    {
                        // An empty ItemScan means no bin has been scanned yet, so the action is
                        // stored and the method waits for the next barcode to arrive as BinScan.
                        if (scanAction.ItemScan == "")
                        {
                            CurrentActionScan = scanAction;
                            return;
                        }
                    }
                    else if (infoReq.Tag == InformationRequestTags.TagWeightPrompt)
                    {
                        // First throws unless some Product request already has a selection, so the
                        // product must be answered before the weight prompt is reached.
                        var selectedProductInformation = scanAction.InformationRequests.First(x => x.Tag == InformationRequestTags.Product && x.Selection != null).Selection;
                        await WeightPopupViewModel.ShowPopupWindow(scanAction.Data[DataVariables.Quantity], selectedProductInformation.Data[ProductDataVariables.EnteredWeight],
                            selectedProductInformation.Data[ProductDataVariables.PackageWeight], selectedProductInformation.Data[ProductDataVariables.NetWeight]);
                        if (WeightPopupViewModel.IsSuccess)
                        {
                            scanAction.Data[DataVariables.Quantity] = WeightPopupViewModel.Quantity;
                            scanAction.Data[DataVariables.EnteredWeight] = WeightPopupViewModel.EnteredWeight;
                        }
                        else
                        {
                            // A failed popup drops the bin scan but leaves CurrentActionScan
                            // alone, so scanning a bin again starts from the same request.
                            BinScan = null;
                            return;
                        }
                    }

                    else
                    {
                        // A single option is taken without asking; zero options on a non-product
                        // request still go to the action sheet, which then offers nothing to pick.
                        if (infoReq.Options.Count == 1)
                        {
                            infoReq.Selection = infoReq.Options.FirstOrDefault();
                        }
                        else
                        {
                            if (infoReq.Options.Count == 0 && infoReq.Tag == InformationRequestTags.Product)
                            {
                                await _dialogService.ShowError(await _translationService.TranslateAsync("No Products setup for packing out on this Run"));

                                await Reset();
                                return;
                            }
                            else
                            {
                                var choice = await _dialogService.DisplayActionSheet(await _translationService.TranslateAsync(infoReq.Title), await _translationService.TranslateAsync("Cancel"), null, infoReq.Options.Select(x => x.DisplayText).ToArray());
                                // A choice matching no option's DisplayText leaves Selection null.
                                infoReq.Selection = infoReq.Options.FirstOrDefault(x => x.DisplayText == choice);
                            }
                        }
                        _userStateService.BumpLastActive();
                        if (infoReq.Selection.IsNull())
                        {
                            // After a product has been chosen once, an unanswered re-prompt resets
                            // quietly.
                            if (RePromptForProduct == false)
                            {
                                await _dialogService.ShowError(await _translationService.TranslateAsync("You must select an item to perform the action"));
                            }

                            if (infoReq.Tag == InformationRequestTags.Product)
                            {
                                await Reset();
                            }
                            return;
                        }
                        // Stores the action, opens the bin page with this instance, then clears
                        // the product selection; SelectedProduct then reads empty, so AssesState
                        // asks for the product again when this page reappears.
                        if (infoReq.Tag == InformationRequestTags.Product && infoReq.Selection.IsNotNullOrEmpty())
                        {
                            RePromptForProduct = true;

                            CurrentActionScan = scanAction;
                            await _navigationService.NavigateTo(await DependencyService.Resolve<BinPackBinViewModel>().InitializeAsync(ScanAction.CreateRequestFromPrevious(scanAction, BinScan, true), this));
                            infoReq.Selection = null;
                            return;
                        }

                    }
                }

            }


            // The server round trip runs under a spinner whose token also goes to the client call;
            // a cancelled spinner ends the method without changing state.
            using (var spinnerContext = await UseWiFiConnectivitySpinner("", "", null))
            {

                var response = await _execBroker.TryBackgroundExecute<ScanAction>(() =>
                {
                    return _handHeldClient.ProcessScanActionAsync(scanAction, spinnerContext.Token);
                }, null, allowUserPrompts: false, cToken: spinnerContext.Token);

                if (spinnerContext.Token.IsCancellationRequested)
                {
                    return;
                }
                // Broker failures are shown by DisplayErrorToUser; errors inside the returned
                // action are translated and shown here, and clear the bin scan so another can be
                // scanned.
                if (response.DisplayErrorToUser(this).IsError)
                {
                    return;
                }
                if (response.Content.IsError)
                {
                    await _dialogService.ShowError(await _translationService.TranslateAsync(response.Content.ErrorText));
                    BinScan = null;
                    return;
                }
                // Completion records LastAction and publishes a success event but leaves
                // CurrentActionScan, so further bin scans build on the same request.
                if (response.Content.RequestCompleted)
                {
                    LastAction = response.Content;

                    _eventAggregatorService.BeginPublish(new ScanActionSuccessEvent(response.Content));
                    BinScan = null;
                    return;
                }

                if (response.Content.InformationRequests.IsNotNull())
                {
                    // Example: a reply with an unselected Run request, or with no Bin request at
                    // all, is processed again locally so the user can answer it. The spinner is
                    // closed first because the recursive call may prompt and opens its own
                    // spinner.
                    if (response.Content.InformationRequests.Any(x => (x.Tag == InformationRequestTags.Run || x.Tag == InformationRequestTags.Product) && x.Selection.IsNull()) || !response.Content.InformationRequests.Any(b => b.Tag == InformationRequestTags.Bin))
                    {
                        spinnerContext?.Cancel();
                        spinnerContext?.Dispose();
                        await ProcessScanAction(response.Content);
                        return;
                    }
                }
                // Any other reply becomes the current action and waits for a bin scan.
                CurrentActionScan = response.Content;


            }
        }

        /// <summary>
        /// Drops both actions and stops receiving aggregator events before the base dismissal runs.
        /// </summary>
        public override Task AfterDismissed()
        {
            CurrentActionScan = null;
            LastAction = null;
            _eventAggregatorService.UnSubscribe(this);
            return base.AfterDismissed();
        }
    }
}
