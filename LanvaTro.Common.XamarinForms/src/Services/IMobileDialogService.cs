/*
 * Contract for asynchronous user dialogs: error display, alerts, action sheets, a yes/no
 * confirmation and a text prompt. DisplayPromptAsync defaults to OK and Cancel buttons, no
 * placeholder, a maxLength of -1 and an empty initial value.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace LanvaTro.Common.XamarinForms.Services
{
    public interface IMobileDialogService
    {
        Task ShowError(string Message, Exception ex = null);

        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);
        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        
        Task<bool> AreYouSure(string message);
        Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "");
       }
}
