/*
 * Code-behind for a XAML content view; the constructor only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BinPackActionView : ContentView
    {
        public BinPackActionView():base()
        {
            InitializeComponent();
        }
    }
}
