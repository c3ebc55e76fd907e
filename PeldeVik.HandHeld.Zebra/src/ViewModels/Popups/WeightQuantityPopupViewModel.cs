/*
 * Backs a popup that shows quantity and weight values and lets an async caller wait until the user
 * closes it. ShowPopupWindow fills the values, makes the popup visible and awaits a semaphore.
 * Save and Cancel both go through Reset, which hides the popup, records the outcome in IsSuccess
 * and releases that wait.
 */
using LanvaTro.Common.XamarinForms;
using LanvaTro.Common.I18N;
using LanvaTro.Common.XamarinForms.Models;
using System.Threading;
using System.Threading.Tasks;

namespace PeldeVik.HandHeld.Zebra.ViewModels.Popups
{
    public class WeightQuantityPopupViewModel : ViewModelBase
    {
        private readonly ITranslationService _translationService;

        /// <summary>
        /// Created for each showing with a count of zero so the awaiting caller stays suspended;
        /// null whenever no popup is waiting.
        /// </summary>
        private SemaphoreSlim _semaphore;

        public WeightQuantityPopupViewModel(ITranslationService translationService)
        {
            _translationService = translationService;
        }

        public string EnteredWeight
        {
            get => Get();
            set => Set(value);
        }

        public bool IsSuccess
        {
            get => Get();
            private set => Set(value);
        }

        public bool IsVisible
        {
            get => Get(() => false);
            private set => Set(value);
        }

        public string NetWeight
        {
            get => Get();
            private set => Set(value);
        }

        public string PackageWeight
        {
            get => Get();
            private set => Set(value);
        }

        public string Quantity
        {
            get => Get();
            set => Set(value);
        }

        public Task Cancel()
        {
            Reset(false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the translated title and clears any earlier outcome; returning the instance lets
        /// creation and initialization be chained.
        /// </summary>
        public async Task<WeightQuantityPopupViewModel> InitializeAsync()
        {
            Title = await _translationService.TranslateAsync("Quantity");
            Reset(false);
            return this;
        }

        public Task Save()
        {
            // After the awaited ShowPopupWindow returns, IsSuccess is true when Save closed the
            // popup and false when Cancel did.
            Reset(true);
            return Task.CompletedTask;
        }

        public async Task ShowPopupWindow(string quantity, string enteredWeight, string packageWeight, string netWeight)
        {
            NetWeight = netWeight;
            PackageWeight = packageWeight;
            EnteredWeight = enteredWeight;
            Quantity = quantity;
            IsVisible = true;
            _semaphore?.Dispose();
            // Any previous semaphore is disposed first, then a zero-count one makes the following
            // wait last until Reset releases it.
            _semaphore = new SemaphoreSlim(0);
            await _semaphore.WaitAsync();
        }

        private void Reset(bool isSuccess)
        {
            IsVisible = false;
            IsSuccess = isSuccess;
            // Releasing lets the awaiting ShowPopupWindow resume; nulling afterwards means a
            // second Save or Cancel only sets the flags again.
            _semaphore?.Release();
            _semaphore = null;
        }
    }
}
