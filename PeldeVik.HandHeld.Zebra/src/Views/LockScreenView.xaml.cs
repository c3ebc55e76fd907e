/*
 * Provides the lock page that is pushed modally when the app locks, taking an unlock view model as
 * its binding context.
 */
using System.Threading.Tasks;
using LanvaTro.Common;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.HandHeld.Zebra.ViewModels;
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockScreen
    {
        public LockScreen()
        {
            InitializeComponent();
        }

        public LockScreen(UnlockViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }

        async protected override Task OnBindingContextChangedAsync()
        {
            await base.OnBindingContextChangedAsync();
            // The title bar is hidden each time the binding context changes, after the base
            // handling.
            this.GetParentWindow()?.HideTitleBar();
        }

    }
}
