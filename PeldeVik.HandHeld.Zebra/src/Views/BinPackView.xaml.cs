/*
 * Xamarin.Forms page whose layout is declared in its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PeldeVik.HandHeld.Zebra.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BinPackView : ContentPage {
        public BinPackView() {
            // Loads that XAML layout into the page; without it the page stays empty.
            InitializeComponent();
        }
    }
}
