/*
 * The login screen. InitializeAsync prefills the username saved by the last successful login, sets
 * the translated title and builds the validation rules. Login runs only when both Username and
 * Password pass those rules. It authenticates through the user state service behind a Wi-Fi
 * spinner. On success it saves the username and makes an initialized MenuViewModel the navigable
 * main page. NavigateToSetup pushes an initialized SetupViewModel instead.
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
using PeldeVik.WebServices;

using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
	[Preserve(AllMembers = true)]
	class LoginViewModel : ViewModelBase
	{
		#region Fields

		private readonly IMobileDialogService _dialogService;
		private readonly IExecutionBroker _execBroker;
		private readonly INavigationService _navigationService;
		private readonly ITranslationService _translationService;
		private readonly IUserStateService _userStateService;
		/// <summary>
		/// Holds the required-field rules built by InitializeValidationRules; the list stays null
		/// until InitializeAsync has run.
		/// </summary>
		private List<PropertyValidationRule> _rules;

		#endregion

		public LoginViewModel(IMobileDialogService dialogService, INavigationService navigationService,
			IExecutionBroker execBroker, IUserStateService userStateService,
			ITranslationService translationService)
		{
			_userStateService = userStateService;
			_translationService = translationService;
			_execBroker = execBroker;
			_navigationService = navigationService;
			_dialogService = dialogService;
		}

		#region Data Bindings

		public List<SerializableKeyValuePair<string, string>> ComboData
		{
			get
			{
				// Every read of ComboData builds a new list holding the same six fixed pairs.
				return new List<SerializableKeyValuePair<string, string>>
				{
					new SerializableKeyValuePair<string, string>("TestId", "TestValue"),
					new SerializableKeyValuePair<string, string>("TestId1", "TestValue1"),
					new SerializableKeyValuePair<string, string>("TestId2", "TestValue2"),
					new SerializableKeyValuePair<string, string>("TestId3", "TestValue3"),
					new SerializableKeyValuePair<string, string>("TestId4", "TestValue4"),
					new SerializableKeyValuePair<string, string>("TestId5", "TestValue5")
				};
			}
		}

		public SerializableKeyValuePair<string, string> ComboSelectedItem
		{
			get { return Get(); }
			set { Set(value); }
		}

		public double DoubleVal
		{
			// The lambda supplies 2 as the value used before anything has been set.
			get { return Get(() => 2d); }
			set { Set(value); }
		}

		public string Password
		{
			get { return Get(); }
			set { Set(value); }
		}

		public string Username
		{
			get { return Get(); }
			set { Set(value); }
		}

		public async Task<LoginViewModel> InitializeAsync()
		{
			// Passing null as the default means Username stays null when no login has succeeded
			// yet on this device.
			Username = Preferences.Get(PreferenceKeys.LastAuthenticatedUsername, null);

			Title = await _translationService.TranslateAsync("Login");
			InitializeValidationRules();
			return this;
		}

		#endregion

		#region Commands

		public async Task Login()
		{
			// ValidateRules checks the rules built in InitializeAsync, so calling Login before
			// initialization has no rules in place.
			if (ValidateRules(true))
			{
				using (var context = await UseWiFiConnectivitySpinner("LoginScreen", "Logging in please wait!"))
				{
					// The third argument is passed as null. The spinner context is handed to
					// Authenticate so the call runs under the same spinner.
					if (await _userStateService.Authenticate(Username, Password, null, context))
					{
						// The username is stored only after authentication succeeds, so a failed
						// attempt never replaces the saved name.
						Preferences.Set(PreferenceKeys.LastAuthenticatedUsername, Username);
						// The menu is resolved and fully initialized before it is presented as the
						// new main page.
						await _navigationService.PresentAsNavigatableMainPage(await DependencyService.Resolve<MenuViewModel>().InitializeAsync());
					}
				}
			}
		}

		public async Task NavigateToSetup()
		{
			await _navigationService.NavigateTo(await DependencyService.Resolve<SetupViewModel>().InitializeAsync());
		}

		#endregion

		#region Private Methods

		private void InitializeValidationRules()
		{
			// Disposes and clears any earlier rules first, so calling InitializeAsync again does
			// not leave old property bindings attached.
			_rules?.ForEach(x => x.Dispose());
			_rules?.Clear();

			// Each rule binds to one property by name and fails when that property is null or
			// empty. Its message is translated at the moment it is shown.
			_rules = new List<PropertyValidationRule>
			{
				new PropertyValidationRule(
					new PropertyValidationBinding(this, nameof(Username)),
					() => _translationService.Translate("Please enter a value for Username"),
					() => Username.IsNotNullOrEmpty()),
				new PropertyValidationRule(
					new PropertyValidationBinding(this, nameof(Password)),
					() => _translationService.Translate("Please enter a value for Password"),
					() => Password.IsNotNullOrEmpty()),
			};
		}

		#endregion
	}
}
