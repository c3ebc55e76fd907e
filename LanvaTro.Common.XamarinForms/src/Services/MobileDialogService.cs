/*
 * Shows dialogs on the application's main page and translates fixed captions through the
 * translation service. The explicit IUserDisplayService members are synchronous wrappers, while
 * the public members return tasks. Every dialog goes through _application.MainPage, so a main page
 * must be set before any call. ShowError also records an App Center analytics event before it
 * shows the alert.
 */
using System;
using System.Threading.Tasks;
using LanvaTro.Common.UserInteraction;
using LanvaTro.Common.I18N;
using Xamarin.Forms;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace LanvaTro.Common.XamarinForms.Services
{
    public class MobileDialogService : IMobileDialogService, IUserDisplayService
    {
        private readonly IApplication _application;
        private readonly ITranslationService _translationService;

        public MobileDialogService(IApplication application, ITranslationService translationService)
        {
            _translationService = translationService;
            _application = application;
        }

        /// <summary>
        /// Blocks on the alert's task and returns true only when its OK button is chosen.
        /// </summary>
        bool IUserDisplayService.AreYouSure(object parentViewModel, string message) => DisplayAlert(_translationService.Translate("Are you sure?"), message, _translationService.Translate("OK"), _translationService.Translate("Cancel")).Result;

        /// <summary>
        /// Falls back to the exception's message when Message is null, and does not await the
        /// alert.
        /// </summary>
        void IUserDisplayService.ShowError(object parentViewModel, string Message, Exception ex) => DisplayAlert(_translationService.Translate("Error"), Message.IsNull() ? ex.Message : Message, _translationService.Translate("Acknowledge")).FireAndForgetSafeAsync();

        /// <summary>
        /// The question is translated asynchronously and the button captions synchronously. The
        /// result is true when the translated "Yes" button is chosen.
        /// </summary>
        public async Task<bool> AreYouSure(string message)
        {
            var question = await _translationService.TranslateAsync("Are you sure?");
            return await DisplayAlert(question, message, _translationService.Translate("Yes"), _translationService.Translate("Cancel"));
        }
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) => _application.MainPage.DisplayActionSheet(title, cancel, destruction, buttons);

        public Task DisplayAlert(string title, string message, string cancel) => _application.MainPage.DisplayAlert(title, message, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => _application.MainPage.DisplayAlert(title, message, accept, cancel);

        /// <summary>
        /// accept, cancel, placeholder and initialValue all pass through translation, so callers
        /// supply untranslated text.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "") => _application.MainPage.DisplayPromptAsync(title, message, _translationService.Translate(accept), _translationService.Translate(cancel), _translationService.Translate(placeholder), maxLength, keyboard, _translationService.Translate(initialValue));

        /// <summary>
        /// The event is tracked before the alert is shown. When Message is null or empty, the full
        /// ex.ToString() is displayed, including the stack trace; ex itself may be null.
        /// </summary>
        public Task ShowError(string Message, Exception ex)
        {
            Analytics.TrackEvent("Error Displayed to User", new Dictionary<string, string> { { "Message", Message }, { "Exception", ex?.ToString() } });
            return DisplayAlert(_translationService.Translate("Error"), Message.IsNullOrEmpty() ? ex?.ToString() : Message, _translationService.Translate("Acknowledge"));
        }
    }
}
