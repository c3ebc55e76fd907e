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

    /// <summary>Writes a print job's document into the destination stream.</summary>
    public abstract class PrintDocumentAdapter
    {
        public abstract void OnWrite(System.IO.Stream destination);
    }

    public class PrintJob
    {
        public PrintJob(string name, string filePath) { Name = name; FilePath = filePath; }
        public string Name { get; }
        public string FilePath { get; }
    }

    /// <summary>
    /// The host's print system: each job's document goes, named by the job, into the print folder
    /// (ANDROID_PRINT, else the folder prints under the app's data folder).
    /// </summary>
    public class PrintManager
    {
        public static string Folder => Environment.GetEnvironmentVariable("ANDROID_PRINT") ?? System.IO.Path.Combine(
            Environment.GetEnvironmentVariable("ANDROID_DATA") ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PeldeVik"),
            "prints");

        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            System.IO.Directory.CreateDirectory(Folder);
            var path = System.IO.Path.Combine(Folder, System.IO.Path.GetFileNameWithoutExtension(printJobName) + ".pdf");
            using (var destination = System.IO.File.Create(path))
                documentAdapter.OnWrite(destination);
            Console.WriteLine("Printed: " + path);
            return new PrintJob(printJobName, path);
        }
    }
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
