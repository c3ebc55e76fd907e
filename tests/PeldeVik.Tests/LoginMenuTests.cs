/*
 * Drives the simulated handheld from HandHeld through server setup, login, company and
 * ship-station choice and the main menu, checking what each user is offered. Each fact starts its
 * own device and disposes it when done, and most log in against the test server with a fixed user.
 * The error facts cover a wrong password, an empty field and an unreachable server, each ending
 * back on LoginView.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Launcher;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.HandHeld.Zebra.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace PeldeVik.Tests
{
    /// <summary>
    /// Sharing the Forms collection stops xUnit from running these facts in parallel with the other
    /// Forms facts that use the same DependencyService, Application and Preferences.
    /// </summary>
    [Collection("Forms")]
    public class LoginMenuTests
    {
        /// <summary>
        /// Waits for the MenuView and returns the text of its buttons bound to a MenuOption,
        /// leaving out any other buttons on the page.
        /// </summary>
        private static Task<string[]> MenuOptions(HandHeld device) =>
            device.Until(() => device.Page is MenuView menu ? Launcher.Descendants(menu).OfType<Button>().Where(b => b.BindingContext is MenuOption).Select(b => b.Text).ToArray() : null, "the menu");

        [Fact]
        public async Task Setup_SavesTheServer_AndTheNextLoginUsesIt()
        {
            await using var device = await HandHeld.StartAsync();
            await device.UntilPage<LoginView>();
            // Clearing ServerName makes the Setup page show its placeholder, which the next steps
            // check.
            Preferences.Remove("ServerName");

            await device.Tap("Setup");
            await device.UntilPage<SetupView>();
            await device.Run(page => Assert.Equal("<EnterServer>", Launcher.FindEntry(page, "Hostname / IP").Text));
            await device.Type("Hostname / IP", "localhost:" + device.Port);
            await device.Tap("Save & Return");

            await device.UntilPage<LoginView>();
            Assert.Equal("localhost:" + device.Port, Preferences.Get("ServerName", null));
            await device.Login("picker", "picker-pass");
            // The picker is never asked for a company, so the first dialog is the SO ship station
            // choice.
            var stations = await device.Answer("Dock 2");
            Assert.Equal("Choose a SO Ship Station", stations.Title);
            Assert.Equal(new[] { "Item Action", "Item Detail", "History" }, await MenuOptions(device));
            // A successful login also records the user name under LastAuthenticatedUsername.
            Assert.Equal("picker", Preferences.Get("LastAuthenticatedUsername", null));
        }

        [Fact]
        public async Task Login_OffersTheUsersCompanies_AndTakesTheChosenCompanysLogoutTimeAndPermissions()
        {
            await using var device = await HandHeld.StartAsync();
            await device.Login("lead", "lead-pass");

            var companies = await device.Answer("South Warehouse");
            Assert.Equal("Choose a company", companies.Title);
            // The lead belongs to two companies, and the dialog lists them with a Cancel button
            // last.
            Assert.Equal(new[] { "North Warehouse", "South Warehouse", "Cancel" }, companies.Buttons);
            Assert.Equal(new[] { "Item Action", "Bin Pack", "Shipping Action", "Unship Tag", "Item Detail", "Receive Bins", "History" }, await MenuOptions(device));
            Assert.Equal("Menu - South Warehouse", device.Page.Title);
            var state = (UserStateService)DependencyService.Resolve<IUserStateService>();
            // Choosing South Warehouse leads to the menu without a station prompt, and South Dock
            // is the station already selected.
            Assert.Equal("South Dock", state.SelectedSOShipStation.Name);
            // The logout time is private, so it is read through reflection. The chosen company's
            // value is 5 minutes.
            Assert.Equal(5, typeof(UserStateService).GetField("_logoutMinutes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(state));
        }

        [Fact]
        public async Task Menu_OffersAFeatureOnlyWithItsActionPermission()
        {
            await using var device = await HandHeld.StartAsync();
            await device.Login("clerk", "clerk-pass");

            // The clerk only has the action permissions for these two features.
            Assert.Equal(new[] { "Shipping Action", "Receive Bins" }, await MenuOptions(device));
        }

        [Fact]
        public async Task Menu_EachOptionOpensItsPage_AndAboutShowsTheAppsVersion()
        {
            await using var device = await HandHeld.StartAsync();
            await device.Login("lead", "lead-pass");
            await device.Answer("North Warehouse");
            await device.Answer("Dock 1");
            await MenuOptions(device);

            // Each menu option paired with the page type it must open.
            var pages = new (string Option, Type Page)[]
            {
                ("Item Action", typeof(ItemActionView)), ("Bin Pack", typeof(BinPackView)), ("Shipping Action", typeof(ShippingView)), ("Unship Tag", typeof(UnshipTagView)),
                ("Item Detail", typeof(ItemDetailView)), ("Receive Bins", typeof(ReceiveBinView)), ("History", typeof(HistoryView))
            };
            foreach (var (option, page) in pages)
            {
                await device.Tap(option);
                // Waits until the shown page is of the expected type, then goes back to the menu
                // for the next option.
                await device.Until(() => page.IsInstanceOfType(device.Page) ? device.Page : null, page.Name);
                await device.Back();
                await device.UntilPage<MenuView>();
            }

            await device.Tap("About");
            var about = await device.Answer("Ok");
            Assert.Equal("Version: 1.0.0.0", about.Message);
        }

        [Fact]
        public async Task Login_WithAWrongPassword_TellsTheUser_AndStaysOnLogin()
        {
            await using var device = await HandHeld.StartAsync();
            await device.Login("lead", "wrong");

            var error = await device.UntilDialog();
            Assert.Equal("Failed to Login, Please try again.", error.Message);
            // Dismisses the dialog with its first button.
            await device.Answer(error.Buttons[0]);
            Assert.IsType<LoginView>(device.Page);
        }

        [Fact]
        public async Task Login_WithAnEmptyField_ShowsTheValidationErrors_AndSendsNothing()
        {
            // The server is down, so a login that reached it would fail with a connection error.
            // The validation dialog instead shows that nothing was sent.
            await using var device = await HandHeld.StartAsync(serverUp: false);
            await device.Login("lead", "");

            var errors = await device.Answer("Acknowledge");
            Assert.Equal("Validation Errors", errors.Title);
            Assert.Contains("Please enter a value for Password", errors.Message);
            // The user name was filled in, so only the password appears in the errors.
            Assert.DoesNotContain("Username", errors.Message);
            Assert.IsType<LoginView>(device.Page);
        }

        [Fact]
        public async Task Login_WhenTheServerIsUnreachable_TellsTheUser()
        {
            await using var device = await HandHeld.StartAsync(serverUp: false);
            await device.Login("lead", "lead-pass");

            var error = await device.UntilDialog();
            // The failure message names the host and port taken from the saved server.
            Assert.Equal($"Connection refused (localhost:{device.Port})", error.Message);
            await device.Answer(error.Buttons[0]);
            Assert.IsType<LoginView>(device.Page);
        }
    }
}
