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
    public class NavProbeViewModel : ViewModelBase
    {
        public int Dismissed;
        public int Saved;
        public override Task AfterDismissed() { Dismissed++; return Task.CompletedTask; }
        public Task Save(int amount) { Saved += amount; return Task.CompletedTask; }
    }

    public class NavProbeView : ContentPage { }

    public class OtherProbeViewModel : NavProbeViewModel { }

    public class OtherProbeView : ContentPage { }

    [Collection("Forms")]
    public class XamarinFormsTests
    {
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

            await navigation.PresentAsNavigatableMainPage(first);
            var navPage = Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.IsType<NavProbeView>(navPage.CurrentPage);
            Assert.Same(first, navPage.CurrentPage.BindingContext);

            await navigation.NavigateTo(second);
            Assert.Same(second, navigation.GetCurrentPage().BindingContext);
            Assert.IsType<OtherProbeView>(navigation.GetCurrentPage());

            await navigation.NavigateBack();
            Assert.Same(first, navigation.GetCurrentPage().BindingContext);
            Assert.NotEqual(0, second.Dismissed);
            Assert.Equal(0, first.Dismissed);
        }

        [Fact]
        public async Task BusyHelper_ShowsTheNewestSpinner_AndClearsItWhenCancelled()
        {
            var manager = new BusyManager();
            var outer = new BusyHelper(manager, "FullPage", "Loading");
            var inner = new BusyHelper(manager, "FullPage", "Saving");
            Assert.True(manager["FullPage"].IsBusy);
            Assert.Equal("Saving", manager["FullPage"].BusyText);

            inner.SetText("Failed", ActivityState.Fail);
            Assert.Equal(manager["FullPage"].FailBackgroundColor, manager["FullPage"].BackgroundColor);

            inner.CancelSpinner();
            await WaitUntil(() => manager["FullPage"].Helpers.Count == 1);
            Assert.Equal("Loading", manager["FullPage"].BusyText);
            outer.CancelSpinner();
            await WaitUntil(() => !manager["FullPage"].IsBusy);
            Assert.False(manager["Other"].IsBusy);
        }

        [Fact]
        public async Task ViewActions_RunsTheEventsExpressionAgainstTheBoundViewModel()
        {
            var viewModel = new NavProbeViewModel();
            var button = new Button();
            var page = new NavProbeView { Content = button, BindingContext = viewModel };
            ViewActions.SetExecute(button, "[Clicked] = [Save(5)]");

            ((IButtonController)button).SendClicked();
            await WaitUntil(() => viewModel.Saved == 5);
            Assert.True(button.IsEnabled);
        }

        private static async Task WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }
    }
}
