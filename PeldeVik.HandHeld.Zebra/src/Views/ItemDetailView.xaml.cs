/*
 * Code-behind for a XAML content page whose constructor only builds the page from its compiled
 * markup.
 */
using PeldeVik.HandHeld.Zebra.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailView : ContentPage
    {
        public ItemDetailView()
        {
            // Creates the controls declared in the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
