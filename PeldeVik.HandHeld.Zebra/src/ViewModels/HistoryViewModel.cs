/*
 * Shows the user's historical scan actions and a full-page spinner while transactions run. The
 * history list is loaded lazily from the user state service and pruned when a
 * ScanActionRemoveEvent arrives. A TxnExecutionEvent opens or closes the spinner. AfterDismissed
 * sets a flag that stops later events from opening new spinners, disposes any current one and
 * unsubscribes.
 */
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
using PeldeVik.HandHeld.Zebra.Views;
using PeldeVik.HandHeld.Zebra.Views.Popups;
using PeldeVik.WebServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
    class HistoryViewModel : LanvaTro.Common.XamarinForms.ViewModelBase, IHandleEvent<TxnExecutionEvent>, IHandleEvent<ScanActionRemoveEvent>
    {
        private readonly IMobileDialogService _dialogService;
        private readonly IExecutionBroker _execBroker;
        private readonly INavigationService _navigationService;
        private readonly IUserStateService _stateService;
        private readonly ITranslationService _translationService;
        private readonly IEventAggregatorService _eventAggregatorService;
        private ObservableCollection<ScanAction> _historyActions = null;
        /// <summary>
        /// Set only by AfterDismissed; it is checked both before and after creating a spinner
        /// because events can arrive while the page is closing.
        /// </summary>
        bool _isDismissed = false;

        public HistoryViewModel(IMobileDialogService dialogService, INavigationService navigationService,
            IExecutionBroker execBroker, ITranslationService translationService, IUserStateService stateService, IEventAggregatorService eventAggregatorService)
        {

            _stateService = stateService;
            _translationService = translationService;
            _execBroker = execBroker;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _eventAggregatorService = eventAggregatorService;

        }

        /// <summary>
        /// At most one spinner is held; each executing event disposes the old one before creating
        /// the next.
        /// </summary>
        private SpinnerContext spinner { get; set; }

        /// <summary>
        /// An empty history is returned as null, and because the field is cleared, the next read
        /// loads from the state service again. Example: with zero stored actions every read gives
        /// null until some exist.
        /// </summary>
        public ObservableCollection<ScanAction> HistoryActions
        {
            get
            {

                if (_historyActions.IsNull())
                {
                    _historyActions = new ObservableCollection<ScanAction>(_stateService.GetHistoricalActions());
                }

                if (_historyActions.Count == 0)
                {
                    _historyActions = null;
                }

                return _historyActions;
            }

            set
            {
                _historyActions = value;
            }
        }

        public async Task HandleEvent(TxnExecutionEvent eventData)
        {
            _stateService.BumpLastActive();
            // An event that is not executing, or one arriving after dismissal, only closes the
            // current spinner.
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

        public override Task AfterDismissed()
        {
            _stateService.BumpLastActive();
            _isDismissed = true;
            spinner?.Dispose();
            spinner = null;            
            _eventAggregatorService.UnSubscribe(this);
            return base.AfterDismissed();
        }

        public async Task<HistoryViewModel> InitializeAsync()
        {
            _stateService.BumpLastActive();
            Title = await _translationService.TranslateAsync("History");
            return this;
        }

        public Task HandleEvent(ScanActionRemoveEvent eventData)
        {
            _stateService.BumpLastActive();
            // Only a loaded list is pruned; a null list is left for the next read to reload.
            _historyActions?.Remove(eventData.ScanAction);
            return Task.CompletedTask;

        }
    }
}
