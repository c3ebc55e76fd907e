/*
 * Builds the page for a view model by a naming convention and binds the two together. Both are
 * then subscribed to the event aggregator. FindPageForViewModel is virtual, so subclasses can
 * change the mapping.
 */
using System;
using LanvaTro.Common.Events;
using LanvaTro.Common.XamarinForms.Models;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;

namespace LanvaTro.Common.XamarinForms.Services
{
    public class ViewLocator : IViewLocator
    {
        private readonly IEventAggregatorService _eventAggregatorService;

        public ViewLocator(IEventAggregatorService eventAggregatorService) => _eventAggregatorService = eventAggregatorService;

        public Page CreateAndBindPageFor<TViewModel>(TViewModel viewModel) where TViewModel : IViewModelBase
        {
            // A null view model yields a null page and subscribes nothing.
            if (viewModel == null)
            {
                return null;
            }

            // The page type needs a public parameterless constructor.
            var page = (Page)Activator.CreateInstance(FindPageForViewModel(viewModel.GetType()));
            page.BindingContext = viewModel;

            _eventAggregatorService.Subscribe(viewModel);
            _eventAggregatorService.Subscribe(page);

            return page;
        }

        protected virtual Type FindPageForViewModel(Type viewModelType)
        {
            // Every "ViewModel" in the name is replaced, so "LoginViewModel" becomes "LoginView".
            // SingleOrDefault throws if more than one loaded type has that name, whatever its
            // namespace.
            var pageTypeName = viewModelType.Name.Replace("ViewModel", "View");

            var pageType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes).SingleOrDefault(p => p.Name == pageTypeName);
            if (pageType == null)
            {
                throw new ArgumentException($"{pageTypeName} type does not exist");
            }
            return pageType;
        }

        // An assembly with types that this runtime cannot load (NReco's .NET Framework proxies) still offers the others.
        private static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
