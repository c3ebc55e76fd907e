/*
 * The main menu shown after login. InitializeAsync titles the page with the selected company's
 * name. It then builds the option list, adding each option only when the user state service
 * reports the feature as enabled and, for some options, the matching action permission. Each
 * option's selection handler records activity and shows a full-screen busy indicator while the
 * target view model is resolved, initialized and navigated to. The remaining commands change the
 * company or ship station and retitle the page, show the app version, or log out.
 */
using LanvaTro.Common.XamarinForms;
using LanvaTro.Common.Collections;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.Events;
using LanvaTro.Common.I18N;
using LanvaTro.Common.Models;
using LanvaTro.Common.Validation;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;

using System;

using Xamarin.Forms;
using PeldeVik.WebServices;
using System.Threading.Tasks;
using Android.Content.PM;
using PeldeVik.HandHeld.Zebra.Views;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
	public class MenuViewModel : ViewModelBase
	{
		#region Fields

		private readonly IMobileDialogService _dialogService;
		private readonly IExecutionBroker _execBroker;
		private readonly INavigationService _navigationService;
		private readonly IUserStateService _stateService;
		private readonly ITranslationService _translationService;

		#endregion

		public MenuViewModel(IMobileDialogService dialogService, INavigationService navigationService,
			IExecutionBroker execBroker, ITranslationService translationService, IUserStateService stateService)
		{
			_stateService = stateService;
			_translationService = translationService;
			_execBroker = execBroker;
			_navigationService = navigationService;
			_dialogService = dialogService;
		}

		#region Data Bindings

		public MvvmCollection<MenuOption> MenuOptions
		{
			get { return Get(); }
			private set { Set(value); }
		}

		#endregion

		#region Commands

		/// <summary>
		/// The title is rebuilt only after ChangeCompany completes, so it shows the newly selected
		/// company.
		/// </summary>
		public async Task ChangeCompany()
		{
			_stateService.BumpLastActive();
			await _stateService.ChangeCompany();
			// The company name is joined to the text before translation, so the whole combined
			// string is what gets passed to the translator.
			Title = await _translationService.TranslateAsync("Menu - " + _stateService.SelectedCompany.Name);
		}

		public async Task ChangeSOShipStation()
		{
			_stateService.BumpLastActive();
			await _stateService.ChangeSOShipStation();
			// The title uses the ship station name, replacing the company-based title.
			Title = await _translationService.TranslateAsync("Menu - " + _stateService.SelectedSOShipStation.Name);
		}

		public async Task DisplayAboutInfo()
		{
			_stateService.BumpLastActive();
			string version = "Not Found";
			long code = 0;
			try
			{
				Android.Content.Context context = Android.App.Application.Context;
				PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);

				version = info.VersionName;

				// API level 28 is Android 9, where LongVersionCode replaced the int VersionCode,
				// so older devices read the int property.
				if ((int)Android.OS.Build.VERSION.SdkInt < 28)
				{
					code = info.VersionCode;
				}
				else
				{
					code = info.LongVersionCode;
				}
				// For example, a VersionName of 1.4 with code 12 is shown as "Version: 1.4.12".
				await _dialogService.DisplayAlert("PeldeVik Handheld", $"Version: {version}.{code}", "Ok");
			}
			catch (Exception ex)
			{
				// Any failure while reading package info is shown as a translated error dialog
				// instead of propagating.
				await _dialogService.ShowError(await _translationService.TranslateAsync("Error getting Handheld App version info."), ex);
			}
		}

		public async Task<MenuViewModel> InitializeAsync()
		{
			_stateService.BumpLastActive();
			// Reads SelectedCompany.Name, so a company must already be selected when the menu is
			// initialized.
			Title = await _translationService.TranslateAsync("Menu - " + _stateService.SelectedCompany.Name);

			// The list is built locally and assigned to MenuOptions once at the end, so bindings
			// see only the finished collection.
			var menuOptions = new MvvmCollection<MenuOption>();

			// Item Action needs only its feature flag.
			if (_stateService.HasFeature(Feature.ItemAction))
			{
				menuOptions.Add(new MenuOption
				{
					Key = "ItemAction",
					DisplayText = await _translationService.TranslateAsync("Item Action"),
					OnSelection = async () =>
					{
						_stateService.BumpLastActive();
						// The busy indicator stays up through resolution, initialization and
						// navigation, and is removed when the using block ends. The other options
						// follow the same pattern.
						using (var busyHelper = new BusyHelper(BusyManager, "FullScreen", await _translationService.TranslateAsync("Opening Item Action")))
						{
							var vm = await DependencyService.Resolve<ItemActionViewModel>().InitializeAsync();
							await _navigationService.NavigateTo(vm);
						}
					}
				});
			}

			// Bin Pack appears only when both the feature and the BinPack action permission are
			// present.
			if (_stateService.HasFeature(Feature.BinPack) && _stateService.HasActionPermission(ItemAction.BinPack))
			{
				menuOptions.Add(new MenuOption
				{
					Key = "BinPack",
					DisplayText = await _translationService.TranslateAsync("Bin Pack"),
					OnSelection = async () =>
					{
						_stateService.BumpLastActive();
						using (var busyHelper = new BusyHelper(BusyManager, "FullScreen", await _translationService.TranslateAsync("Opening Bin Pack")))
						{
							var vm = await DependencyService.Resolve<BinPackViewModel>().InitializeAsync();
							await _navigationService.NavigateTo(vm);
						}
					}
				});
			}

			// Shipping appears only when both the feature and the Ship action permission are
			// present.
			if (_stateService.HasFeature(Feature.ShippingAction) && _stateService.HasActionPermission(ItemAction.Ship))
			{
				menuOptions.Add(new MenuOption
				{
					Key = "Shipping",
					DisplayText = await _translationService.TranslateAsync("Shipping Action"),
					OnSelection = async () =>
					{
						_stateService.BumpLastActive();
						using (var busyHelper = new BusyHelper(BusyManager, "FullScreen", await _translationService.TranslateAsync("Opening Shipping Action")))
						{
							var vm = await DependencyService.Resolve<ShippingViewModel>().InitializeAsync();
							await _navigationService.NavigateTo(vm);
						}
					}
				});
			}

			// Unship Tag appears only when both the feature and the UnShip action permission are
			// present.
			if (_stateService.HasFeature(Feature.UnShipTag) && _stateService.HasActionPermission(ItemAction.UnShip))
			{
				menuOptions.Add(new MenuOption
				{
					Key = "UnShipTag",
					DisplayText = await _translationService.TranslateAsync("Unship Tag"),
					OnSelection = async () =>
					{
						_stateService.BumpLastActive();
						using (var busyHelper = new BusyHelper(BusyManager, "FullScreen", await _translationService.TranslateAsync("Opening Unship Tag")))
						{
							var vm = await DependencyService.Resolve<UnshipTagViewModel>().InitializeAsync();
							await _navigationService.NavigateTo(vm);
						}
					}
				});
			}

			// Item Detail, Receive Bins and History each need only their feature flag.
			if (_stateService.HasFeature(Feature.ItemDetail))
			{
				menuOptions.Add(new MenuOption
				{
					Key = "ItemDetail",
					DisplayText = await _translationService.TranslateAsync("Item Detail"),
					OnSelection = async () =>
					{
						_stateService.BumpLastActive();
						using (var busyHelper = new BusyHelper(BusyManager, "FullScreen", await _translationService.TranslateAsync("Opening Item Detail")))
						{
							var vm = await DependencyService.Resolve<ItemDetailViewModel>().InitializeAsync();
							await _navigationService.NavigateTo(vm);
						}
					}
				});
			}

			if (_stateService.HasFeature(Feature.ReceiveBin))
			{
				menuOptions.Add(new MenuOption
				{
					Key = "ReceiveBin",
					DisplayText = await _translationService.TranslateAsync("Receive Bins"),
					OnSelection = async () =>
					{
						_stateService.BumpLastActive();
						using (var busyHelper = new BusyHelper(BusyManager, "FullScreen", await _translationService.TranslateAsync("Opening Receive Bins")))
						{
							var vm = await DependencyService.Resolve<ReceiveBinViewModel>().InitializeAsync();
							await _navigationService.NavigateTo(vm);
						}
					}
				});
			}

			if (_stateService.HasFeature(Feature.History))
			{
				menuOptions.Add(new MenuOption
				{
					Key = "History",
					DisplayText = await _translationService.TranslateAsync("History"),
					OnSelection = async () =>
					{
						_stateService.BumpLastActive();
						using (var busyHelper = new BusyHelper(BusyManager, "FullScreen", await _translationService.TranslateAsync("Opening History")))
						{
							var vm = await DependencyService.Resolve<HistoryViewModel>().InitializeAsync();
							await _navigationService.NavigateTo(vm);
						}
					}
				});
			}

			// Options appear in the order they were added: Item Action, Bin Pack, Shipping, Unship
			// Tag, Item Detail, Receive Bins, History.
			MenuOptions = menuOptions;
			return this;
		}

		public Task Logout()
		{
			// Logout is handed straight to the user state service. This view model does no
			// navigation of its own afterwards.
			return _stateService.Logout();
		}

		#endregion
	}
}
