/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanActionView : ContentView 
    { 
        public ScanActionView()
        {
            // Builds the child views declared in XAML; they don't exist until this call.
            InitializeComponent();
        }
    }
}//class
