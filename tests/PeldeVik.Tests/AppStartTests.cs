/*
 * Starts the app through the launcher on a fresh data folder and checks what the user first sees.
 * The main page must be a NavigationPage whose current page is the LoginView handed to the
 * launcher's callback, bound to a LoginViewModel, with back navigation off on the App. It then
 * checks the Android controls behind the login page's text entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Launcher;
using LanvaTro.Common.XamarinForms.Controls;
using PeldeVik.HandHeld.Zebra.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace PeldeVik.Tests
{
    /// <summary>
    /// Sharing the "Forms" collection with the other app tests makes xUnit run them one after
    /// another rather than in parallel, since they share the app, the main looper and the
    /// ANDROID_DATA variable.
    /// </summary>
    [Collection("Forms")]
    public class AppStartTests
    {
        [Fact]
        public async Task Launcher_StartsMainActivity_ShowsLoginPageWithItsRenderers()
        {
            // Preferences keeps its JSON file under ANDROID_DATA, so a new temporary folder gives
            // this run an empty preferences.json and no state from earlier runs.
            Environment.SetEnvironmentVariable("ANDROID_DATA", Directory.CreateTempSubdirectory("peldevik").FullName);
            Page shown = null;

            var activity = await Launcher.StartAsync(false, page => shown = page);

            var navigation = Assert.IsType<NavigationPage>(activity.Application.MainPage);
            var login = Assert.IsType<LoginView>(navigation.CurrentPage);
            Assert.Same(login, shown);
            Assert.Equal("LoginViewModel", login.BindingContext.GetType().Name);
            Assert.False(((PeldeVik.HandHeld.Zebra.App)activity.Application).AllowNavigateBack);

            // The exported TextEntryRenderer is set on each TextEntry of the shown page, as its templates place them.
            var entries = new System.Collections.Generic.List<TextEntry>();
            // The entries may not exist yet when the page is first shown, so the tree is read
            // again on the main looper until two are found, up to 100 turns with no delay between
            // them.
            for (var turn = 0; turn < 100 && entries.Count < 2; turn++)
                await Android.OS.Looper.MainLooper.Run(() => entries = Launcher.Descendants(login).OfType<TextEntry>().ToList());
            Assert.Equal(2, entries.Count);
            foreach (var entry in entries)
            {
                // The renderer must derive from EntryRenderer, and its Control is the native
                // Android view whose settings follow.
                var control = Assert.IsAssignableFrom<EntryRenderer>(activity.GetRenderer(entry)).Control;
                Assert.True(control.SelectAllOnFocus);
                Assert.Equal(Android.Text.InputTypes.TextFlagNoSuggestions, control.InputType);
                Assert.Equal(0, Assert.IsType<Android.Graphics.Drawables.GradientDrawable>(control.Background).Color);
            }
        }
    }
}
