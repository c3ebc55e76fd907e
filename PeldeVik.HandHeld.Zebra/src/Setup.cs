/*
 * Registers the app's services in a Unity container. One HttpClient and one LoggerFactory are
 * registered as instances kept for the container's lifetime. WebApiConfiguration is registered as
 * a singleton that also answers for IWebApiConfiguration, so credentials set through one interface
 * are seen through the other. The web clients are plain type registrations, so each resolve builds
 * a new one.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using LanvaTro.Common.Web;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.WebServices;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;

namespace PeldeVik.HandHeld.Zebra
{
    public class Setup
    {
        public static void RegisterServices(IUnityContainer container)
        {
            var handler = new HttpClientHandler();

            container.RegisterInstance<HttpClient>(new HttpClient(handler), new ContainerControlledLifetimeManager());

            container.RegisterInstance<ILoggerFactory>(new LoggerFactory(), new ContainerControlledLifetimeManager());

            // Register webapi config and token service
            container.RegisterSingleton<ISetLoginWebApiConfiguration, WebApiConfiguration>();
            // The factory resolves the singleton rather than building a new object, so both
            // interfaces share one instance.
            container.RegisterFactory<IWebApiConfiguration>(c => c.Resolve<ISetLoginWebApiConfiguration>());
            container.RegisterSingleton<IUserStateService, UserStateService>();

            // Register clients
            container.RegisterType<ITokenClient, TokenClient>();
            container.RegisterType<IHandHeldClient, HandHeldClient>();
            container.RegisterType<IReportingClient, ReportingClient>();

            // In Unity a later registration for the same interface replaces an earlier one, so the
            // two lines below win over any registration this call makes for those interfaces.
            ServiceSetup.RegisterServices(container);

            container.RegisterType<LanvaTro.Common.I18N.ITranslationService, TranslationService>();
            container.RegisterType<LanvaTro.Common.ErrorHandling.INetworkConnectivityService, NetworkConnectivityService>();
        }
    }
}
