/*
 * Navigates between pages starting from view models. Each navigation asks IViewLocator for a page
 * bound to the given view model and awaits BeforeFirstShown before the page appears.
 * AfterDismissed is called on view models whose pages leave the screen. When a NavigationPage
 * becomes the main page, NavPagePopRequested is attached so that its pops, NavigateBack's and the
 * back button's, notify the leaving view model. The handler is detached from the old NavigationPage whenever the main page
 * is replaced.
 */
using System.Linq;
using System.Threading.Tasks;
using LanvaTro.Common.XamarinForms.Models;
using Xamarin.Forms;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace LanvaTro.Common.XamarinForms.Services
{
    public partial class NavigationService : INavigationService
    {
        private readonly IViewLocator _viewLocator;
        /// <summary>
        /// Evaluated on each access, so it always follows the current main page.
        /// </summary>
        private INavigation Navigator => Application.Current.MainPage.Navigation;

        public NavigationService(IViewLocator viewLocator) => _viewLocator = viewLocator;

        /// <summary>
        /// Unwraps up to three levels, for example NavigationPage, then its MasterDetailPage, then
        /// the Detail's NavigationPage, which yields that inner stack's top page.
        /// </summary>
        public Page GetCurrentPage()
        {
            var page = (Application.Current.MainPage as NavigationPage)?.CurrentPage ?? Application.Current.MainPage;
            if (page is MasterDetailPage masterDetailPage)
            {
                page = masterDetailPage.Detail;
            }
            if (page is NavigationPage navPage)
            {
                page = navPage.CurrentPage;
            }
            return page;
        }
        public async Task NavigateBack()
        {
            // The pop raises PopRequested, whose handler (NavPagePopRequested) calls the leaving
            // view model's AfterDismissed, once, as for the back button.
            await Navigator.PopAsync();
        }

        public async Task NavigateBackToRoot()
        {
            // Skip(1) leaves out the root page, which stays on the stack. The others are collected
            // before PopToRootAsync removes them.
            var toDismiss = Navigator.NavigationStack.Skip(1).Select(vw => vw.BindingContext).OfType<IViewModelBase>().ToArray();
            await Navigator.PopToRootAsync();
            foreach (var viewModelBase in toDismiss)
            {
                viewModelBase.AfterDismissed();
            }
        }

        public async Task NavigateTo(IViewModelBase viewModel)
        {
            var page = _viewLocator.CreateAndBindPageFor(viewModel);
            await viewModel.BeforeFirstShown();
            await Navigator.PushAsync(page);
        }
        public Task PopModalAsync() => Navigator.PopModalAsync();

        public async Task PresentAsMainPage(IViewModelBase viewModel)
        {
            var page = _viewLocator.CreateAndBindPageFor(viewModel);
            // Collected before MainPage is replaced, because FindViewModelsToDismiss reads
            // Navigator, which follows the current main page.
            var viewModelsToDismiss = FindViewModelsToDismiss(Application.Current.MainPage);
            if (Application.Current.MainPage is NavigationPage navPage)
            {
                navPage.PopRequested -= NavPagePopRequested;
            }
            await viewModel.BeforeFirstShown();
            Application.Current.MainPage = page;
            // Old view models are notified concurrently, and only after the new page is showing.
            await Task.WhenAll(viewModelsToDismiss.Select(x => x.AfterDismissed()));
        }

        public async Task PresentAsNavigatableMainPage(IViewModelBase viewModel, bool showNavigationBar = true)
        {
            var page = _viewLocator.CreateAndBindPageFor(viewModel);
            var newNavigationPage = new NavigationPage(page);
            var viewModelsToDismiss = FindViewModelsToDismiss(Application.Current.MainPage);
            if (Application.Current.MainPage is NavigationPage navPage)
            {
                navPage.PopRequested -= NavPagePopRequested;
            }
            await viewModel.BeforeFirstShown();
            newNavigationPage.PopRequested += NavPagePopRequested;
            Application.Current.MainPage = newNavigationPage;
            // Set on the page shown, which is where the NavigationPage reads it.
            NavigationPage.SetHasNavigationBar(page, showNavigationBar);
            await Task.WhenAll(viewModelsToDismiss.Select(x => x.AfterDismissed()));
        }

        public async Task PresentModalAsync(IViewModelBase viewModel)
        {
            var page = _viewLocator.CreateAndBindPageFor(viewModel);
            await viewModel.BeforeFirstShown();
            await Navigator.PushModalAsync(page);
        }

        public Task SetNavigationBarVisibility(bool visible)
        {
            // Does nothing unless the main page is a NavigationPage.
            if (Application.Current.MainPage is NavigationPage navPage)
            {
                NavigationPage.SetHasNavigationBar(navPage.CurrentPage, visible);
            }
            return Task.CompletedTask;
        }


        /// <summary>
        /// For a NavigationPage, takes every bound view model on the current navigation stack. For
        /// any other page, takes only its own binding context. A null page yields an empty list.
        /// </summary>
        private IEnumerable<IViewModelBase> FindViewModelsToDismiss(Page dismissingPage)
        {
            var dismissingModels = new List<IViewModelBase>();
            if (dismissingPage is NavigationPage)
            {
                dismissingModels.AddRange(Navigator.NavigationStack.Select(p => p.BindingContext).OfType<IViewModelBase>());
            }
            else
            {
                if (dismissingPage?.BindingContext is IViewModelBase vmb)
                {
                    dismissingModels.Add(vmb);
                }
            }

            return dismissingModels;
        }

        /// <summary>
        /// Treats the topmost page on the stack at event time as the page being popped.
        /// </summary>
        private void NavPagePopRequested(object sender, NavigationRequestedEventArgs e)
        {
            var dismissing = Navigator.NavigationStack.LastOrDefault()?.BindingContext as IViewModelBase;
            dismissing?.AfterDismissed();
        }
    }
}
