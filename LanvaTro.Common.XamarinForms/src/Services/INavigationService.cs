/*
 * Contract for navigation driven by view models: present one as the main page, in a navigation
 * page with an optional bar, modally or pushed, and then go back, back to root or pop a modal.
 * GetCurrentPage is the fallback ViewActions uses for elements without a Page ancestor.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using LanvaTro.Common.XamarinForms.Behaviors;
using LanvaTro.Common.XamarinForms.Controls;
using LanvaTro.Common.XamarinForms.Models;
using Unity;

namespace LanvaTro.Common.XamarinForms.Services
{
    public interface INavigationService
    {
        Task PresentAsMainPage(IViewModelBase viewModel);
        Task PresentAsNavigatableMainPage(IViewModelBase viewModel, bool showNavigationBar = true);
        Task PresentModalAsync(IViewModelBase viewModel);
        Task NavigateTo(IViewModelBase viewModel);

        Task NavigateBack();
        Task NavigateBackToRoot();

        Task SetNavigationBarVisibility(bool visible);
        Task PopModalAsync();
        
        Page GetCurrentPage();
    }
    
}
