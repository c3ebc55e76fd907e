// Stand-in for the Android widget, graphics, text and print types (Mono.Android) that the app's
// renderer and print service name: called members only, holding the state they set.
using System;
using Android.Content;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;
        public Color(int argb) { _argb = argb; }
        public static Color Transparent => new Color(0);
        public static explicit operator int(Color color) => color._argb;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public void SetColor(int argb) => Color = argb;
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        TextFlagNoSuggestions = 0x80000
    }
}

namespace Android.Print
{
    public class PrintAttributes { }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public Android.Graphics.Drawables.Drawable Background { get; private set; }
        public int ContextClicks { get; private set; }

        public bool PerformContextClick() { ContextClicks++; return true; }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) => Background = drawable;
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context) { }
        public bool SelectAllOnFocus { get; private set; }
        public Android.Text.InputTypes InputType { get; private set; } = Android.Text.InputTypes.ClassText;

        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;
        public void SetRawInputType(Android.Text.InputTypes type) => InputType = type;
    }
}
