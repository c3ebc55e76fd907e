/*
 * Backs the lock screen. InitializeAsync sets the translated title and returns the view model, so
 * creating and initializing it can be chained in one await. Unlock first bumps the user's
 * last-active time through IUserStateService, then pops the modal lock page.
 */
using System.Threading.Tasks;
using LanvaTro.Common.I18N;
using LanvaTro.Common.XamarinForms;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Services;

namespace PeldeVik.HandHeld.Zebra.ViewModels
{
    /// <summary>The lock screen's view model: unlocking marks the user active again and closes the lock screen.</summary>
    public class UnlockViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        private readonly IUserStateService _stateService;

        public UnlockViewModel(INavigationService navigationService, ITranslationService translationService, IUserStateService stateService)
        {
            _navigationService = navigationService;
            _translationService = translationService;
            _stateService = stateService;
        }

        /// <summary>
        /// Returning this lets a caller write "await new UnlockViewModel(...).InitializeAsync()".
        /// </summary>
        public async Task<UnlockViewModel> InitializeAsync()
        {
            Title = await _translationService.TranslateAsync("Locked");
            return this;
        }

        public async Task Unlock()
        {
            // The last-active time is bumped before the modal page is popped.
            _stateService.BumpLastActive();
            await _navigationService.PopModalAsync();
        }
    }
}
