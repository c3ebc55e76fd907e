/*
 * Contract for building the page that belongs to a view model and binding the two.
 */
using LanvaTro.Common.XamarinForms.Models;
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Services
{
    public interface IViewLocator
    {
        Page CreateAndBindPageFor<TViewModel>(TViewModel viewModel) where TViewModel : IViewModelBase;
    }
}
