using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Views.Popups
{
    /// <summary>The Weight/Quantity popup on its own, bound to a WeightQuantityPopupViewModel.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeightQuantityPopupView : ContentView
    {
        public WeightQuantityPopupView()
        {
            InitializeComponent();
        }
    }
}
