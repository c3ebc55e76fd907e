/*
 * Xamarin.Forms page whose XAML is compiled at build time; the constructor only builds it from
 * that markup.
 */
using PeldeVik.HandHeld.Zebra.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiveBinView : ContentPage
    {
        public ReceiveBinView()
        {
            // Controls declared in the XAML stay unset until this call runs.
            InitializeComponent();
        }
    }
}
