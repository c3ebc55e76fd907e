/*
 * Hosts the Xamarin.Forms app as its launcher activity: it initializes Essentials and Forms,
 * registers a print service and a scanner service, and only then builds and loads the App. Which
 * scanner service is used depends on whether the EMDK jar appears in this process's memory map.
 * Permission results are passed to Essentials and Plugin.Permissions. The back button either
 * navigates back or sends the user to the home screen, as the App allows.
 */
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using PeldeVik.HandHeld.Zebra.Droid.Services;
using PeldeVik.HandHeld.Zebra.Services;
using Plugin.Permissions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace PeldeVik.HandHeld.Zebra.Droid
{
    [Activity(Label = "PeldeVik HH", Icon = "@mipmap/icon",
        Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize |
            ConfigChanges.Orientation | ConfigChanges.UiMode |
            ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        private App _app;
        /// <summary>
        /// Set in the constructor so code without an activity reference can reach the current
        /// activity as a context; each new instance overwrites it.
        /// </summary>
        public static Context hhContext;
        public MainActivity()
        {
            hhContext = this;
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);


            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            // Services are registered before the App is constructed so it can resolve them as it
            // starts.
            DependencyService.RegisterSingleton<IPrintService>(new PrintService());

            if (CurrentlyRunningOnZebraHandheld())
            {
                DependencyService.RegisterSingleton<IScannerService>(new ZebraScannerService().StartBarcodeScanner());
            }
            else
            {
                DependencyService.RegisterSingleton<IScannerService>(new NoZebraHardwareService().StartBarcodeScanner());
            }

            _app = new App();
            LoadApplication(_app);
        }
        public override void OnBackPressed()
        {
            if (_app.AllowNavigateBack)
            {
                base.OnBackPressed();
            }
            else
            {
                // Launching the home screen puts the app in the background rather than finishing
                // the activity.
                Intent homeIntent = new Intent(Intent.ActionMain);
                homeIntent.AddCategory(Intent.CategoryHome);
                StartActivity(homeIntent);
            }
        }

        private bool CurrentlyRunningOnZebraHandheld()
        {
            var result = false;
            var librariesToCheck = new[] { "com.symbol.emdk.jar" };

            foreach (var lib in librariesToCheck)
            {
                result = IsLibraryLoaded(lib);

                if (result)
                    break;
            }

            return result;
        }

        private bool IsLibraryLoaded(string library)
        {
            // Each line of /proc/<pid>/maps describes a mapped region and, for files, its path, so
            // a line naming com.symbol.emdk.jar shows the jar is loaded; the match ignores case.
            string mapsLocation = string.Format("/proc/{0}/maps", Process.MyPid());
            string[] libraryList = File.ReadAllLines(mapsLocation);
            return libraryList.Any(x => x.ToLower().Contains(library.ToLower()));
        }
    }
}
