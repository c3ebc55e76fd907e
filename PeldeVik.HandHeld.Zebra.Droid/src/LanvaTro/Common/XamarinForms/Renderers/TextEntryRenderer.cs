/*
 * Customizes the Android entry control for a TextEntry when it is first attached. With
 * AutoSelectOnEntry set, it selects all text on focus and fires a context click each time the
 * entry gains focus. With HideUnderline set, it swaps the background for a transparent one and
 * turns off suggestions.
 */
using Android.Content;
using Android.Text;
using Android.Graphics.Drawables;
using Android.Graphics;
using LanvaTro.Common.XamarinForms.Controls;
using LanvaTro.Common.XamarinForms.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TextEntry), typeof(TextEntryRenderer))]
namespace LanvaTro.Common.XamarinForms.Renderers
{
    class TextEntryRenderer : EntryRenderer
    {
        public TextEntryRenderer(Context context) : base(context) {}

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Setup runs only for the first element attached to a live native control, so the
            // focus handler is not added again on later element changes.
            if(e.OldElement == null && Control != null)
            {
                var elementFromXamarin = e.NewElement as TextEntry;

                if(elementFromXamarin != null)
                {
                    if(elementFromXamarin.AutoSelectOnEntry)
                    {
                        Control.SetSelectAllOnFocus(true);

                        e.NewElement.Focused += HandleFocus;
                    }

                    if(elementFromXamarin.HideUnderline)
                    {
                        // A transparent drawable used as the background removes the default
                        // underline.
                        var background = new GradientDrawable();
                        background.SetColor((int)global::Android.Graphics.Color.Transparent);
                        Control.SetBackgroundDrawable(background);
                        Control.SetRawInputType(InputTypes.TextFlagNoSuggestions);
                    }
                }
            }
        }

        void HandleFocus(object s, FocusEventArgs args)
        {
            Control.PerformContextClick();
        }
    }
}
