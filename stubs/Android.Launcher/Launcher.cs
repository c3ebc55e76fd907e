// Stand-in for Android's launcher: does what Android does for the app and no more. It creates
// MainActivity on the main looper, calls its OnCreate, prints the page shown each time the main
// page or a navigation stack changes, and passes the device's input read from stdin, one a line:
//   back                 the back button (OnBackPressed)
//   sleep / resume       the app leaves the front / comes back (OnPause / OnResume)
//   scan <data> [type]   a barcode under the Zebra scanner's trigger (type: an EMDK label type)
//   type <field>=<text>  types into the entry titled or placeholdered <field> (or the n-th entry)
//   complete <field>     the keyboard's done key on that entry
//   tap <text>           taps the button or toolbar item showing <text>
//   answer <button>      answers the shown dialog
//   show                 prints the shown page's entries and buttons
//   quit                 ends the run (as does the end of the input)
// With --zebra, the device is a Zebra hand-held: its system maps the EMDK jar into the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using LanvaTro.Common.XamarinForms.Controls;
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

        private static string Rest(string line) => line.Trim().Substring(line.Trim().IndexOf(' ') + 1).Trim();

        private static async Task OnPage(MainActivity activity, Action<Page> action)
        {
            try { await Looper.MainLooper.Run(() => action(activity.CurrentPage)); }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        public static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        private static IEnumerable<Entry> Entries(Page page) => Descendants(page).OfType<Entry>().Where(e => e.IsVisible);

        /// <summary>What a user reads at an entry: the title of the wrapper around it, else its placeholder.</summary>
        private static string Label(Entry entry)
        {
            for (Element parent = entry; parent != null; parent = parent.Parent)
                if (parent is InputWrapper wrapper && !string.IsNullOrEmpty(wrapper.Title))
                    return wrapper.Title;
            return entry.Placeholder;
        }

        public static Entry FindEntry(Page page, string field)
        {
            var entries = Entries(page).ToList();
            return (int.TryParse(field, out var n) && n >= 1 && n <= entries.Count ? entries[n - 1] : null)
                ?? entries.FirstOrDefault(e => string.Equals(Label(e), field, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No entry " + field + " on this page");
        }

        public static void Tap(Page page, string text)
        {
            var button = Descendants(page).OfType<Button>().FirstOrDefault(b => b.IsVisible && string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            if (button != null)
            {
                button.SendClicked();
                return;
            }
            var item = page.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No button " + text + " on this page");
            ((IMenuItemController)item).Activate();
        }

        public static async Task<int> Main(string[] args)
        {
            var activity = await StartAsync(args.Contains("--zebra"), page => Console.WriteLine(Describe(page)));
            activity.DialogShown += dialog => Console.WriteLine("Dialog: " + dialog);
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
                    case "sleep":
                        await Looper.MainLooper.Run(() => new Instrumentation().CallActivityOnPause(activity));
                        break;
                    case "resume":
                        await Looper.MainLooper.Run(() => new Instrumentation().CallActivityOnResume(activity));
                        break;
                    case "scan" when words.Length > 1:
                        var type = words.Length > 2 && Enum.TryParse<LabelType>(words[2], true, out var t) ? t : LabelType.CODE128;
                        Console.WriteLine(Scanner.Feed(words[1], type) > 0 ? "Scanned: " + words[1] : "No scanner is reading");
                        break;
                    case "type" when line.Contains('='):
                        var field = line.Trim().Substring(5, line.Trim().IndexOf('=') - 5).Trim();
                        await OnPage(activity, page => FindEntry(page, field).Text = line.Substring(line.IndexOf('=') + 1));
                        break;
                    case "complete" when words.Length > 1:
                        await OnPage(activity, page => FindEntry(page, Rest(line)).SendCompleted());
                        break;
                    case "tap" when words.Length > 1:
                        await OnPage(activity, page => Tap(page, Rest(line)));
                        break;
                    case "answer" when words.Length > 1:
                        await OnPage(activity, page => activity.AnswerDialog(Rest(line)));
                        break;
                    case "show":
                        await OnPage(activity, page => Console.WriteLine(Describe(page) + "\n  entries: " + string.Join(", ", Entries(page).Select(Label))
                            + "\n  buttons: " + string.Join(", ", Descendants(page).OfType<Button>().Select(b => b.Text).Concat(page.ToolbarItems.Select(t => t.Text)))));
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
