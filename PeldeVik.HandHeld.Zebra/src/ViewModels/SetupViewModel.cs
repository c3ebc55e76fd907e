/*
 * Lets the user view and change the server name kept in device preferences. InitializeAsync loads
 * the stored name, or a placeholder when none is stored, and Save writes the current Server value
 * back before returning to the previous page.
 */
using LanvaTro.Common.XamarinForms;
using LanvaTro.Common.I18N;
using LanvaTro.Common.ChangeTracking;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.XamarinForms.Services;
using System.Threading.Tasks;
using LanvaTro.Common.ErrorHandling;
using Xamarin.Essentials;
using PeldeVik.HandHeld.Zebra.Models;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
    internal class SetupViewModel : ViewModelBase
    {
        private readonly IMobileDialogService _dialogService;
        private readonly IExecutionBroker _execBroker;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;

        public SetupViewModel(IMobileDialogService dialogService
            , INavigationService navigationService
            , IExecutionBroker execBroker
            , ITranslationService translationService)
        {
            _translationService = translationService;
            _execBroker = execBroker;
            _navigationService = navigationService;
            _dialogService = dialogService;


        }
        public string Server
        {
            get { return Get<string>(); }
            set { Set(value, () => Server); }
        }

        public async Task<SetupViewModel> InitializeAsync()
        {
            Title = await _translationService.TranslateAsync("Setup");
            Server = Preferences.Get(
                PreferenceKeys.ServerName,
                "<EnterServer>"
            );

            return this;
        }

        /// <summary>
        /// Whatever Server holds is stored, including the placeholder if it was left unchanged, and
        /// navigation back happens only after the preference is written.
        /// </summary>
        public async Task Save()
        {
            Preferences.Set(
                PreferenceKeys.ServerName,
                Server
            );

            await _navigationService.NavigateBack();

        }
    }
}
