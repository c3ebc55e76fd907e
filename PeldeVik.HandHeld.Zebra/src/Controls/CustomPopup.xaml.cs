/*
 * A popup view whose Title bindable property copies each new value into a Label named uxTitle,
 * which is looked up from its template when the title changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeldeVik.HandHeld.Zebra.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPopup : ContentView
    {
        /// <summary>
        /// Registered with TitleChanged as its change callback, so setting Title from code, XAML or
        /// a binding all reach the label; the default is null.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.CreateAttached(
            "Title",
            typeof(string),
            typeof(CustomPopup),
            defaultValue: null,
            propertyChanged: TitleChanged);

        public CustomPopup()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        internal Label uxTitle
        {
            // Looks up the child by its name on every access; nothing is cached.
            get { return (Label)GetTemplateChild(nameof(uxTitle)); }
        }

        static void TitleChanged(BindableObject d, object oldValue, object newValue)
        {
            var customPopup = d as CustomPopup;
            if (customPopup != null)
            {
                // A value that is not a string becomes null through the as cast.
                customPopup.uxTitle.Text = newValue as string;
            }
        }
    }
}
