/*
 * An Entry subclass with two boolean bindable properties, AutoSelectOnEntry and HideUnderline,
 * both false by default, and a Clear method that empties the text.
 */
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Controls
{
    public class TextEntry : Entry
    {
        /// <summary>
        /// Registered with CreateAttached under this class as owner; the instance property below
        /// reads and writes the same value on this control.
        /// </summary>
        public static readonly BindableProperty AutoSelectOnEntryProperty =
           BindableProperty.CreateAttached("AutoSelectOnEntry", typeof(bool), typeof(TextEntry), false);

        public bool AutoSelectOnEntry
        {
            get => (bool)GetValue(AutoSelectOnEntryProperty);
            set => SetValue(AutoSelectOnEntryProperty, value);
        }

        public static readonly BindableProperty HideUnderlineProperty =
           BindableProperty.CreateAttached("HideUnderline", typeof(bool), typeof(TextEntry), false);

        public bool HideUnderline
        {
            get => (bool)GetValue(HideUnderlineProperty);
            set => SetValue(HideUnderlineProperty, value);
        }

        public TextEntry() : base()
        {
        }       

        /// <summary>
        /// Sets Text to an empty string rather than null.
        /// </summary>
        public void Clear()
        {
            Text = string.Empty;
        }
    }

}
