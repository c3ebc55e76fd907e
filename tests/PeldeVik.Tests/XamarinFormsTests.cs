/*
 * Covers the LanvaTro.Common Xamarin.Forms helpers outside the app: view-model navigation through
 * the ViewLocator, stacked busy spinners, NumericEntry limits, the mobile confirm dialog and
 * ViewActions event expressions. The probe view models count dismissals and saves so navigation
 * and bound actions can be observed. Polled conditions go through WaitUntil, because spinner
 * removal and bound actions complete after the triggering call returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LanvaTro.Common.Events;
using LanvaTro.Common.XamarinForms;
using LanvaTro.Common.XamarinForms.Behaviors;
using LanvaTro.Common.XamarinForms.Models;
using LanvaTro.Common.XamarinForms.Services;
using Xamarin.Forms;
using Xunit;

namespace PeldeVik.Tests
{
    /// <summary>
    /// Counts AfterDismissed calls and the amounts passed to Save, so the facts can see which view
    /// model navigation dismissed and what a view action ran.
    /// </summary>
    public class NavProbeViewModel : ViewModelBase
    {
        public int Dismissed;
        public int Saved;
        public override Task AfterDismissed() { Dismissed++; return Task.CompletedTask; }
        public Task Save(int amount) { Saved += amount; return Task.CompletedTask; }
    }

    /// <summary>
    /// The page the ViewLocator is expected to pick for NavProbeViewModel.
    /// </summary>
    public class NavProbeView : ContentPage { }

    /// <summary>
    /// Inherits the counters, so a second page in the navigation stack can be told apart and
    /// checked for dismissal.
    /// </summary>
    public class OtherProbeViewModel : NavProbeViewModel { }

    public class OtherProbeView : ContentPage { }

    [Collection("Forms")]
    public class XamarinFormsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so each fact gets a freshly initialised
        /// Forms and its own Application.Current.
        /// </summary>
        public XamarinFormsTests()
        {
            Xamarin.Forms.Platform.Android.Forms.Init(new Android.App.Activity(), null);
            Application.Current = new Application();
        }

        [Fact]
        public async Task NavigationService_PresentsTheLocatedPage_NavigatesToAnotherAndBack()
        {
            var aggregator = new EventAggregatorService();
            var navigation = new NavigationService(new ViewLocator(aggregator));
            var first = new NavProbeViewModel();
            var second = new OtherProbeViewModel();

            // Passing false presents the page without a navigation bar, as the next asserts show.
            await navigation.PresentAsNavigatableMainPage(first, false);
            var navPage = Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.IsType<NavProbeView>(navPage.CurrentPage);
            Assert.Same(first, navPage.CurrentPage.BindingContext);
            Assert.False(NavigationPage.GetHasNavigationBar(navPage.CurrentPage));
            await navigation.SetNavigationBarVisibility(true);
            Assert.True(NavigationPage.GetHasNavigationBar(navPage.CurrentPage));

            await navigation.NavigateTo(second);
            Assert.Same(second, navigation.GetCurrentPage().BindingContext);
            Assert.IsType<OtherProbeView>(navigation.GetCurrentPage());

            // Going back dismisses only the page that was popped. The first view model's counter
            // stays at zero.
            await navigation.NavigateBack();
            Assert.Same(first, navigation.GetCurrentPage().BindingContext);
            Assert.Equal(1, second.Dismissed);
            Assert.Equal(0, first.Dismissed);
        }

        [Fact]
        public async Task BusyHelper_ShowsTheNewestSpinner_AndClearsItWhenCancelled()
        {
            var manager = new BusyManager();
            var outer = new BusyHelper(manager, "FullPage", "Loading");
            var inner = new BusyHelper(manager, "FullPage", "Saving");
            Assert.True(manager["FullPage"].IsBusy);
            // With two helpers on the same key, the newest helper's text is the one shown.
            Assert.Equal("Saving", manager["FullPage"].BusyText);

            inner.SetText("Failed", ActivityState.Fail);
            Assert.Equal(manager["FullPage"].FailBackgroundColor, manager["FullPage"].BackgroundColor);

            inner.CancelSpinner();
            // Cancelling removes the helper asynchronously, so the count is polled, and the older
            // helper's text then returns.
            await WaitUntil(() => manager["FullPage"].Helpers.Count == 1);
            Assert.Equal("Loading", manager["FullPage"].BusyText);
            outer.CancelSpinner();
            await WaitUntil(() => !manager["FullPage"].IsBusy);
            // A key no helper ever used reports not busy.
            Assert.False(manager["Other"].IsBusy);

            // Work that still reports its progress after its spinner was cancelled
            var context = new SpinnerContext(new BusyHelper(manager, "FullPage", "Printing"));
            context.Cancel();
            // The fact passes as long as setting text after the spinner was cancelled throws
            // nothing.
            context.SetDisplayText("Printed", false);
        }

        [Fact]
        public void NumericEntry_KeepsTheValueWithinItsLimits_WithOnlyAMinimumSet()
        {
            var entry = new LanvaTro.Common.XamarinForms.Controls.NumericEntry { Minimum = 5, StringFormat = "F0" };
            // Only Minimum is set, so 3 is raised to 5 while 12 is kept, with no maximum applied.
            entry.Value = 3;
            Assert.Equal(5, entry.Value);
            entry.Value = 12;
            Assert.Equal(12, entry.Value);
        }

        [Fact]
        public async Task MobileDialogService_ConfirmsWithTheAlertsOkButton()
        {
            await using var device = await HandHeld.StartAsync();
            var display = DependencyService.Resolve<LanvaTro.Common.UserInteraction.IUserDisplayService>();
            // AreYouSure waits for the user, so it runs on another task while the device taps OK.
            var sure = Task.Run(() => display.AreYouSure(null, "Undo the move?"));
            Assert.Equal("Undo the move?", (await device.Answer("OK")).Message);
            Assert.True(await sure);
        }

        [Fact]
        public async Task ViewActions_RunsTheEventsExpressionAgainstTheBoundViewModel()
        {
            var viewModel = new NavProbeViewModel();
            var button = new Button();
            var page = new NavProbeView { Content = button, BindingContext = viewModel };
            // The expression binds the button's Clicked event to Save(5) on the page's binding
            // context.
            ViewActions.SetExecute(button, "[Clicked] = [Save(5)]");

            ((IButtonController)button).SendClicked();
            await WaitUntil(() => viewModel.Saved == 5);
            // The button is enabled again once the action has run.
            Assert.True(button.IsEnabled);
        }

        /// <summary>
        /// Polls every 50 ms for up to 200 tries, about 10 s. The final assert turns a timeout into
        /// a failed fact.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }
    }
}
