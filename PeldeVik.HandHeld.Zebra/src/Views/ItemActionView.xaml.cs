/*
 * A Xamarin.Forms page whose XAML layout is compiled at build time, with no logic of its own.
 */
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemActionView : Xamarin.Forms.ContentPage
    {
        public ItemActionView()
        {
            // Builds the controls declared in the XAML; elements named there stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
