using LanvaTro.Common.XamarinForms.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Views
{
    /// <summary>
    /// Presentacion con la configuracion de la aplicacion
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupView : ContentPage
    {
        /// <summary>
        /// Instanciar la presentacion
        /// </summary>
        public SetupView()
        {
            InitializeComponent();
        }
    }
}
