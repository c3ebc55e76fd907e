/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in XAML and compiled at build time.
 */
using PeldeVik.HandHeld.Zebra.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanvaTro.Common.XamarinForms.Controls;

namespace PeldeVik.HandHeld.Zebra.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShipToProductLineView : ContentView {

        public ShipToProductLineView() {
            // Loads the compiled XAML, so named elements are null until this call returns.
            InitializeComponent();
        }
    }

}
