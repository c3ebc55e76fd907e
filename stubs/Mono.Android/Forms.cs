// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init and
// the activity that loads the Forms application, without a renderer.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<Xamarin.Forms.Internals.ISystemResourcesProvider, AndroidSystemResources>();
            IsInitialized = true;
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        public Application Application { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        public void LoadApplication(Application application)
        {
            Application = application;
            Application.Current = application;
        }

        /// <summary>Gives the back button to the Forms page first, as the platform does; when no page takes it, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (!(Application?.MainPage?.SendBackButtonPressed() ?? false))
                base.OnBackPressed();
        }
    }
}
