// Stand-in for Android's launcher: does what Android does for the app and no more. It creates
// MainActivity on the main looper, calls its OnCreate, prints the page shown each time the main
// page or a navigation stack changes, and passes the device's input read from stdin, one a line:
//   back                 the back button (OnBackPressed)
//   scan <data> [type]   a barcode under the Zebra scanner's trigger (type: an EMDK label type)
//   quit                 ends the run (as does the end of the input)
// With --zebra, the device is a Zebra hand-held: its system maps the EMDK jar into the process.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using PeldeVik.HandHeld.Zebra.Droid;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;
using Xamarin.Forms;

namespace Android.Launcher
{
    public static class Launcher
    {
        /// <summary>Starts the app as Android does and returns its activity once OnCreate has run.</summary>
        public static async Task<MainActivity> StartAsync(bool zebra, Action<Page> onPageShown)
        {
            if (zebra)
                EMDKDevice.MapJar();
            MainActivity activity = null;
            await Looper.MainLooper.Run(() =>
            {
                activity = new MainActivity();
                activity.PageShown += onPageShown;
                new Instrumentation().CallActivityOnCreate(activity, null);
            });
            return activity;
        }

        public static string Describe(Page page) =>
            $"Page shown: {page.GetType().Name} \"{page.Title}\" bound to {page.BindingContext?.GetType().Name ?? "nothing"}";

        public static async Task<int> Main(string[] args)
        {
            var activity = await StartAsync(args.Contains("--zebra"), page => Console.WriteLine(Describe(page)));
            string line;
            while ((line = Console.ReadLine()) != null && !activity.IsFinishing)
            {
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                switch (words[0])
                {
                    case "back":
                        await Looper.MainLooper.Run(activity.OnBackPressed);
                        break;
                    case "scan" when words.Length > 1:
                        var type = words.Length > 2 && Enum.TryParse<LabelType>(words[2], true, out var t) ? t : LabelType.CODE128;
                        Console.WriteLine(Scanner.Feed(words[1], type) > 0 ? "Scanned: " + words[1] : "No scanner is reading");
                        break;
                    case "quit":
                        return 0;
                    default:
                        Console.WriteLine("Unknown input: " + line);
                        break;
                }
            }
            return 0;
        }
    }
}
