/*
 * Drives a handheld screen that looks up product lines for a scanned value and lets one line be
 * chosen to start an unship action on an item-action screen. A barcode scan stores the value in
 * TargetScan, and AssesState (also run from OnAppearing) queries the server whenever TargetScan is
 * non-empty, so coming back to the page reloads the list for the last scan. ProcessScanAction
 * turns each returned JSON value into a ShipToProductLine bound to UnShipTag and publishes the
 * lines through ProductLines in the order received. Error responses clear both the scan and the
 * list through Reset, while a cancelled request leaves them unchanged.
 */
using LanvaTro.Common.ChangeTracking;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.Events;
using LanvaTro.Common.I18N;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.WebServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
    public class UnshipTagViewModel : ScannerViewModelBase
    {
        #region SERVICE INITIALIZATION FIELDS
        private IMobileDialogService _dialogService;
        private IExecutionBroker _execBroker;
        private IHandHeldClient _handHeldClient;
        private INavigationService _navigationService;
        private IUserStateService _userStateService;
        private readonly IEventAggregatorService _eventAggregatorService;
        #endregion
        #region CONSTRUCTORS
        public UnshipTagViewModel(IMobileDialogService dialogService, INavigationService navigationService,
                                 IExecutionBroker execBroker, IHandHeldClient handHeldClient, ITranslationService translationService
                              , IUserStateService userStateService, IEventAggregatorService eventAggregatorService)
        {
            _userStateService = userStateService;
            _translationService = translationService;
            _handHeldClient = handHeldClient;
            _execBroker = execBroker;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _eventAggregatorService = eventAggregatorService;
        }
        #endregion //CONSTRUCTORS
        #region PUBLIC PROPERTIES
        /// <summary>
        /// When ProductLines is null, the lifted comparison null &gt; 0 is false, so a null list
        /// and an empty list both give false.
        /// </summary>
        public bool HasProductLines => GetAndSubscribeTo(() => ProductLines)?.Count > 0;

        public List<ShipToProductLine> ProductLines
        {
            get => get();
            set => set(value);
        }
        /// <summary>
        /// A non-empty value makes every AssesState call query the server again; Reset clears it to
        /// stop that.
        /// </summary>
        public string TargetScan
        {
            get => get();
            set => set(value);
        }
        #endregion
        #region PUBLIC METHODS
        public async Task AssesState()
        {
            _userStateService.BumpLastActive();
            if (TargetScan.IsNotNullOrEmpty())
            {
                await ProcessScanAction();
            }
        }
        /// <summary>
        /// Returns this as a completed task so a caller can await initialization and navigate to
        /// the result. This method does not record user activity.
        /// </summary>
        public Task<UnshipTagViewModel> InitializeAsync()
        {
            Title = "Unship Tag Action";
            return Task.FromResult(this);
        }
        public async Task OnAppearing()
        {
            await AssesState();
        }
        /// <summary>
        /// Uses a new empty list rather than null, and clears TargetScan so the next OnAppearing
        /// does not repeat a failed query.
        /// </summary>
        public Task Reset()
        {
            _userStateService.BumpLastActive();
            TargetScan = null;
            ProductLines = new List<ShipToProductLine>();
            return Task.CompletedTask;
        }
        public async Task UnShipTag(ShipToProductLine prodLine)
        {
            _userStateService.BumpLastActive();

            // The request starts with the line Id as the scan value and ItemAction.Unknown. Apply
            // then overwrites the action with StartUnShip and adds the target and description
            // fields. ParentProcessNumber and ProductCode must be non-null because Trim is called
            // on them. RemainingQty is formatted with F2, so 3 shows as 3.00 and 12.5 as 12.50.
            var action = ScanAction
                             .CreateNewRequest(_userStateService.SelectedCompanyId,
                                               _userStateService.SelectedSOShipStationId,
                                               string.Empty, //TagNbr,
                                               prodLine.Id.ToString(),
                                               ItemAction.Unknown)
                            .Apply(new
                            {
                                ItemAction = ItemAction.StartUnShip,
                                TargetId = prodLine.Id.ToString(),
                                TargetType = prodLine.ProductLineType,
                                ShortDescription = $"{prodLine.ParentProcessNumber.Trim()} LineNbr:{prodLine.LineNumber}",
                                LongDescription = $"{prodLine.ParentProcessNumber.Trim()}-{prodLine.ProductCode.Trim()} LineNbr:{prodLine.LineNumber} Qty:{prodLine.RemainingQty.ToString("F2")}"
                            });

            // A new ItemActionViewModel is resolved on each call and initialized with the request
            // before navigation.
            await _navigationService.NavigateTo(await DependencyService.Resolve<ItemActionViewModel>().InitializeAsync(action, false));
        }

        #endregion
        #region OVERRIDE METHODS

        protected override async Task BarcodeScanned(BarcodeRead inBarcode)
        {
            // Storing the value first lets this call and any later OnAppearing work from the same
            // scan.
            TargetScan = inBarcode.Value;
            await AssesState();
        }
        private async Task ProcessScanAction()
        {
            _userStateService.BumpLastActive();

            // The spinner context's token goes to both the client call and the broker. The context
            // is disposed on every return path out of this block.
            using (var spinnerContext = await UseWiFiConnectivitySpinner())
            {
                var scanActionResponse = await _execBroker.TryBackgroundExecute(() => _handHeldClient.GetProductLinesAsync(ScanAction
                                                                                                                      .CreateNewRequest(_userStateService.SelectedCompanyId,
                                                                                                                                        _userStateService.SelectedSOShipStationId,
                                                                                                                                        string.Empty, //TagNbr,
                                                                                                                                        TargetScan,
                                                                                                                                        ItemAction.Unknown),
                                                                                                       spinnerContext.Token),
                                                                                allowUserPrompts: true,
                                                                                cToken: spinnerContext.Token);
                // A cancelled request returns without Reset, so the previous scan and list stay in
                // place.
                if (spinnerContext.Token.IsCancellationRequested)
                {
                    return;
                }
                // A failure reported by DisplayErrorToUser(this) clears the screen before
                // returning.
                if (scanActionResponse.DisplayErrorToUser(this).IsError)
                {
                    await Reset();
                    return;
                }
                //business error
                if (scanActionResponse.Content.IsError)
                {
                    // The server's error text is translated before it is shown, and then the
                    // screen is cleared.
                    await _dialogService.ShowError(await _translationService.TranslateAsync(scanActionResponse.Content.ErrorText));
                    await Reset();
                    return;
                }
                //good data we have?
                if (scanActionResponse.Content.RequestCompleted)
                {
                    var lines = new List<ShipToProductLine>();

                    foreach (var kvp in scanActionResponse.Content.Data)
                    {
                        // Only the values of Data are read, each being JSON for one line. Apply
                        // attaches ShipFunc so the line itself can start UnShipTag for that line.
                        var record = JsonConvert.DeserializeObject<ShipToProductLine>(kvp.Value)
                                                .Apply(new { ShipFunc = new Func<ShipToProductLine, Task>(x => UnShipTag(x)) });
                        lines.Add(record);
                    }
                    // Assigned without sorting or filtering, so lines appear in the order Data
                    // enumerates them, and lines with no remaining quantity are kept.
                    ProductLines = lines;
                }
                else
                {
                    // A response that is neither an error nor completed gets a generic translated
                    // message and a reset.
                    await _dialogService.ShowError(await _translationService.TranslateAsync("Failed to process the scan with the selections provided, contact your administrator"));
                    await Reset();
                }

            }
        }
        public override Task AfterDismissed()
        {
            // Detaches from the event aggregator before the base dismissal runs.
            _eventAggregatorService.UnSubscribe(this);
            return base.AfterDismissed();
        }
        #endregion
    }
}
