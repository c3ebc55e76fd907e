/*
 * Dialog service base with an empty constructor and a protected MainPage that subclasses may set.
 */
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Services
{
    public class DialogService : IDialogService
    {
        public DialogService()
        {

        }

        protected Page MainPage { get; set; }

    }
}
