using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace PeldeVik.HandHeld.Zebra.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BinPackView : global::Xamarin.Forms.ContentPage {
        public BinPackView() {
            InitializeComponent();
        }
    }
}
