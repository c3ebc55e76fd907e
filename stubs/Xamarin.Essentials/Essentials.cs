// Stand-in for the Android half of Xamarin.Essentials that the app calls: Preferences kept in a
// JSON file under the app's data folder (ANDROID_DATA, else the user's local data folder),
// Connectivity read from this machine's network interfaces, MainThread on the Android looper,
// VersionTracking and Platform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object _lock = new object();

        public static string FilePath => Path.Combine(
            Environment.GetEnvironmentVariable("ANDROID_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PeldeVik"),
            "preferences.json");

        public static bool ContainsKey(string key) => Load().ContainsKey(key);

        public static string Get(string key, string defaultValue) => Load().TryGetValue(key, out var value) ? value : defaultValue;
        public static bool Get(string key, bool defaultValue) => Load().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;
        public static int Get(string key, int defaultValue) => Load().TryGetValue(key, out var value) ? int.Parse(value) : defaultValue;

        public static void Set(string key, string value) => Update(values => values[key] = value);
        public static void Set(string key, bool value) => Set(key, value.ToString());
        public static void Set(string key, int value) => Set(key, value.ToString());

        public static void Remove(string key) => Update(values => values.Remove(key));

        private static Dictionary<string, string> Load()
        {
            lock (_lock)
                return File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
        }

        private static void Update(Action<Dictionary<string, string>> change)
        {
            lock (_lock)
            {
                var values = Load();
                change(values);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>Internet when an interface other than loopback is up, Local when only loopback is.</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up || x.NetworkInterfaceType == NetworkInterfaceType.Loopback).ToList();
                if (up.Any(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)) return NetworkAccess.Internet;
                // Any non-loopback interface that is up counts as Internet, so ConstrainedInternet
                // is never returned. Xamarin.Essentials reads Android's connectivity manager
                // instead.
                return up.Any() ? NetworkAccess.Local : NetworkAccess.None;
            }
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// This always posts, even on the main thread, where Xamarin.Essentials runs the action at
        /// once.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(_ => action(), null);

        public static Task InvokeOnMainThreadAsync(Action action) => Looper.MainLooper.Run(action);

        public static Task InvokeOnMainThreadAsync(Func<Task> function) => Looper.MainLooper.Run(function);

        public static async Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> function)
        {
            var result = default(T);
            await Looper.MainLooper.Run(async () => result = await function());
            return result;
        }
    }

    public static class VersionTracking
    {
        private const string VersionsKey = "VersionTracking.Versions";

        public static string CurrentVersion => (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version.ToString();

        public static bool IsFirstLaunchEver { get; private set; }

        /// <summary>Records the running version among the versions this app has been launched in.</summary>
        public static void Track()
        {
            var versions = Preferences.Get(VersionsKey, null)?.Split('|').ToList();
            IsFirstLaunchEver = versions == null;
            versions = versions ?? new List<string>();
            if (!versions.Contains(CurrentVersion))
                versions.Add(CurrentVersion);
            Preferences.Set(VersionsKey, string.Join("|", versions));
        }
    }

    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>
        /// The body is empty here, while Xamarin.Essentials passes the results on to pending
        /// permission requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}
