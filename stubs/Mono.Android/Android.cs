// Stand-in for the Android types (Mono.Android) that the app calls: called members only.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Context
    {
        public const string PrintService = "print";

        /// <summary>
        /// Any name but the print service gives null here, unlike Android, which returns a manager
        /// for each system service it provides.
        /// </summary>
        public virtual object GetSystemService(string name) => name == PrintService ? new Android.Print.PrintManager() : null;
        public virtual string PackageName => GetType().Assembly.GetName().Name;
        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        /// <summary>
        /// Only prints the intent, where Android starts the matching activity.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Console.WriteLine("StartActivity: " + intent.Action + " " + string.Join(",", intent.Categories));
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryHome = "android.intent.category.HOME";

        public Intent(string action) { Action = action; }

        public string Action { get; }
        public List<string> Categories { get; } = new List<string>();

        public Intent AddCategory(string category) { Categories.Add(category); return this; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800
    }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
    }

    /// <summary>Reports the installed package as the version of the running app's entry assembly.</summary>
    public class PackageManager
    {
        /// <summary>
        /// An unknown package falls back to the entry assembly here, where Android throws
        /// PackageManager.NameNotFoundException.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var package = Array.Find(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == packageName) ?? System.Reflection.Assembly.GetEntryAssembly();
            var version = package?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}",
                VersionCode = Math.Max(version.Revision, 0),
                LongVersionCode = Math.Max(version.Revision, 0)
            };
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { P = 28, Q = 29, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always R here, where Android reports the device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Context = this;

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public void Finish()
        {
            // Only marks the activity as finishing, where Android goes on to pause and destroy it.
            IsFinishing = true;
            Console.WriteLine("Activity finished");
        }
    }

    /// <summary>What the system uses to drive an activity's lifecycle.</summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
    }

    public static class Application
    {
        public static Context Context { get; internal set; }
    }
}
