/*
 * Registers the shared services with a Unity container. MobileDialogService backs both dialog
 * interfaces, and the event aggregator is a singleton, so the pages and view models ViewLocator
 * subscribes all share one instance.
 */
using LanvaTro.Common.Events;
using LanvaTro.Common.I18N;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.UserInteraction;
using Unity;

namespace LanvaTro.Common.XamarinForms.Services
{
    public class ServiceSetup
    {
        public static void RegisterServices(IUnityContainer container)
        {
			//Register types
            container.RegisterType<IViewLocator, ViewLocator>();
			// Without a lifetime manager Unity builds a new instance on each resolve, so these two
			// interfaces do not share one.
			container.RegisterType<IUserDisplayService, MobileDialogService>();
            container.RegisterType<IMobileDialogService, MobileDialogService>();
            container.RegisterType<IExecutionBroker, ExecutionBroker>();
            container.RegisterType<INavigationService, NavigationService>();

            //Register singletons
            container.RegisterSingleton<IEventAggregatorService, EventAggregatorService>();
        }
    }
}
