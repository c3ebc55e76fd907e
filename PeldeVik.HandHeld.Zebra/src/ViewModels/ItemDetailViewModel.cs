/*
 * A screen that looks up details for one scanned or typed target ID. It fetches them from the
 * hand-held web client for the currently selected company. A barcode scan sets TargetId and then
 * calls GetTargetDetail, which shows a Wi-Fi spinner while the request runs and stores the
 * returned list in TargetDetail. ShowDetailPanel is computed from that list. Reset clears both the
 * ID and the list, and InitializeAsync runs it after setting the translated title.
 */
using LanvaTro.Common;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.Models;
using LanvaTro.Common.Validation;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.WebServices;

using System;
using System.Collections.Generic;
using System.Linq;
using LanvaTro.Common.Events;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using LanvaTro.Common.I18N;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
	public class ItemDetailViewModel : ScannerViewModelBase
	{
		private readonly IExecutionBroker _execBroker;
		private readonly IHandHeldClient _handHeldClient;
		private readonly IUserStateService _stateService;
		private readonly IEventAggregatorService _eventAggregatorService;

		public ItemDetailViewModel(IHandHeldClient handHeldClient, IExecutionBroker execBroker,
			IUserStateService stateService, ITranslationService translationService,
			IEventAggregatorService eventAggregatorService)
		{
			_translationService = translationService;
			_stateService = stateService;
			_handHeldClient = handHeldClient;
			_execBroker = execBroker;
			_eventAggregatorService = eventAggregatorService;
		}

		#region Properties

		/// <summary>
		/// Reads TargetDetail through GetAndSubscribeTo, so the panel flag is computed from the
		/// list each time rather than stored.
		/// </summary>
		public bool ShowDetailPanel => GetAndSubscribeTo(() => TargetDetail).IsNotNullOrEmpty();

		public List<TargetDetail> TargetDetail
		{
			get { return Get(); }
			private set { Set(value); }
		}

		public string TargetId
		{
			get { return Get(); }
			set { Set(value); }
		}

		#endregion

		#region Methods

		public async Task GetTargetDetail()
		{
			_stateService.BumpLastActive();
			CommBrokerResponse<IList<TargetDetail>> result;
			using (var spinnerContext = await UseWiFiConnectivitySpinner("", "Getting Details, Please Wait"))
			{
				// Guid.Parse throws a FormatException if SelectedCompanyId is not a valid GUID.
				// TargetId is read when the lambda runs, so it must already be set.
				result = await _execBroker.TryBackgroundExecute(() =>
					   _handHeldClient.GetTargetDetailAsync(Guid.Parse(_stateService.SelectedCompanyId), TargetId, spinnerContext.Token));

				// If the spinner was cancelled, the method returns early and the previous
				// TargetDetail stays in place.
				if (spinnerContext.Token.IsCancellationRequested)
				{
					return;
				}

				// When the response has no Content, TargetDetail becomes null instead of an empty
				// list.
				TargetDetail = result.DisplayErrorToUser(this).Content?.ToList();
			}
		}

		public async Task<ItemDetailViewModel> InitializeAsync()
		{
			Title = await _translationService.TranslateAsync("Item Detail");
			await Reset();
			return this;
		}

		public Task Reset()
		{
			_stateService.BumpLastActive();
			TargetId = null;
			// Reset leaves an empty list here, whereas a failed fetch can leave null.
			TargetDetail = new List<TargetDetail>();
			return Task.CompletedTask;
		}

		#endregion

		#region Event Overrides

		protected override async Task BarcodeScanned(BarcodeRead inBarcode)
		{
			// TargetId has to be assigned before the fetch, because GetTargetDetail builds its
			// request from it.
			TargetId = inBarcode.Value;
			await GetTargetDetail();
		}

		public override Task AfterDismissed()
		{
			// Removes this view model's event subscriptions before the base dismissal logic runs.
			_eventAggregatorService.UnSubscribe(this);
			return base.AfterDismissed();
		}

		#endregion
	}
}
