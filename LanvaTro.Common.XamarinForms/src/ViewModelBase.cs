/*
 * Base class for screen view models, with empty lifecycle hooks, a validation check that can raise
 * an alert, and one app-wide spinner. UseWiFiConnectivitySpinner replaces the active spinner with
 * a new one that shows a translated message. CancelSpinner cancels that spinner, and
 * UpdateSpinnerTextEvent handling changes its text.
 */
using LanvaTro.Common.I18N;
using LanvaTro.Common.XamarinForms.Events;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.XamarinForms.Services;
using LanvaTro.Common.Validation;
using System.Threading.Tasks;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;
using Xamarin.Forms;
using LanvaTro.Common.Events;
using System;

namespace LanvaTro.Common.XamarinForms
{
    public abstract class ViewModelBase : ValidationPropertyChangedBase, IViewModelBase, IHandleEvent<UpdateSpinnerTextEvent>
    {
        /// <summary>
        /// Static, so one spinner is shared by every view model; starting a spinner on any screen
        /// cancels the one started elsewhere.
        /// </summary>
        protected static SpinnerContext activeSpinnerContext;

        public virtual string Title { get => Get<string>(); set => Set(value); }

        public BusyManager BusyManager { get; set; } = new BusyManager();

        public virtual Task AfterDismissed()
        {
            return Task.CompletedTask;
        }

        public virtual Task BeforeFirstShown()
        {
            return Task.CompletedTask;
        }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        protected virtual bool ValidateRules(bool showError = false)
        {
            // The alert lists all errors and appears only when it is requested and errors exist;
            // in both cases the result is true only when there are no errors.
            if (showError && HasErrors)
            {
                DependencyService.Resolve<IMobileDialogService>().DisplayAlert("Validation Errors", GetAllErrors(), "Acknowledge");
            }
            return !HasErrors;
        }

        protected virtual async Task<SpinnerContext> UseWiFiConnectivitySpinner(string activityName = "", string displayMessage = "", System.Threading.CancellationTokenSource tSource = null)
        {
            // The previous spinner is cancelled first, which disposes its helper, so only one
            // stays active.
            activeSpinnerContext?.Cancel();
            activeSpinnerContext = null;

            // Arguments that fail IsNotNullOrEmpty fall back to "FullPage" and a generic waiting
            // message, and the message is translated below.
            var localActivityName = activityName.IsNotNullOrEmpty() ? activityName : "FullPage";
            var localDisplayMessage = displayMessage.IsNotNullOrEmpty() ? displayMessage : "Executing Action, Please Wait";

            var cancelSource = tSource ?? new System.Threading.CancellationTokenSource();

            // The translation is awaited before the new context exists; a spinner that another
            // start set during that wait is cancelled before it is replaced.
            var busyHelper = new BusyHelper(BusyManager, localActivityName, await DependencyService.Resolve<ITranslationService>().TranslateAsync(localDisplayMessage), false);
            activeSpinnerContext?.Cancel();
            activeSpinnerContext = new SpinnerContext(busyHelper, cancelSource);
            Console.WriteLine($"Setting Spinner Context with hashcode: {activeSpinnerContext.GetHashCode()}.");

            return activeSpinnerContext;
        }

        public virtual void CancelSpinner(string activityName)
        {
            Console.WriteLine($"Cancelling Active Spinner Context with hashcode: {activeSpinnerContext?.GetHashCode()}");
            activeSpinnerContext?.Cancel();
        }

        public Task HandleEvent(UpdateSpinnerTextEvent eventData)
        {
            Console.WriteLine("Updating Active Spinner Context. Calling SetDisplayText");
            Console.WriteLine($"ActiveSpinnerContext is Null: {activeSpinnerContext == null}");
            // Does nothing when no spinner has been started.
            activeSpinnerContext?.SetDisplayText(eventData.SpinnerText, eventData.ShowCancelButton);
            return Task.CompletedTask;
        }

    }
}
