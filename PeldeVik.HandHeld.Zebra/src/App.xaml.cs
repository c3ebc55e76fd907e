/*
 * Builds the app's Unity dependency container at startup and routes Xamarin.Forms dependency
 * lookups through it. It then resolves the login view model, initializes it and presents it as the
 * navigable main page, all before the constructor returns. Page appearances and app resumes are
 * forwarded to the user-state service, which records activity and decides whether to lock.
 */
using System;
using LanvaTro.Common;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.HandHeld.Zebra.ViewModels;
using Plugin.Media;
using Plugin.Permissions;
using Unity;
using Unity.Extension;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using LockScreen = PeldeVik.HandHeld.Zebra.Views.LockScreen;

namespace PeldeVik.HandHeld.Zebra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application, IApplication
    {
        private IUnityContainer _container;

        public App ()
        {
            InitializeComponent ();

            VersionTracking.Track ();
            Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync ( true );
            _container = new UnityContainer().AddExtension(new Diagnostic ());
            // Any resolution failure is swallowed, so the resolver returns null instead of
            // throwing.
            DependencyResolver.ResolveUsing(x => {
                try {
                    return _container.Resolve(x);
                } catch (Exception)
                {
                    // nop
                }
                return null;
            });

            _container.MakeJsonConvertUseUnity();
            Setup.RegisterServices(_container);
            // The app registers itself as the single IApplication so that services such as the
            // user-state service can read AllowNavigateBack.
            _container.RegisterInstance<IApplication>(this, new Unity.Lifetime.ContainerControlledLifetimeManager());
            _container.RegisterInstance<Plugin.Media.Abstractions.IMedia>(CrossMedia.Current);
            _container.RegisterInstance<Plugin.Permissions.Abstractions.IPermissions>(CrossPermissions.Current);

            // Every registration above has to come first, or resolving the view model and
            // navigation service would fail.
            var vm = _container.Resolve<LoginViewModel> ();
            // The constructor cannot await, so it blocks here until initialization and
            // presentation finish.
            AsyncHelper.RunSync ( () => vm.InitializeAsync () );
            AsyncHelper.RunSync ( () => DependencyService.Resolve<INavigationService>().PresentAsNavigatableMainPage(vm, true));

            PageAppearing += App_PageAppearing;
        }

        public bool AllowNavigateBack {
            // This is false on the first page only, with a stack count of 1, and true once any
            // page has been pushed.
            get => MainPage.Navigation.NavigationStack.Count > 1;
        }

        protected override void OnStart ()
        {
        }

        protected override void OnSleep ()
        {
        }

        protected override async void OnResume ()
        {
            await DependencyService.Resolve<IUserStateService>().CheckWhenActive();
        }

        private void App_PageAppearing(object sender, Page e)
        {
            // Each page appearance refreshes the last-active time that the resume check compares
            // against.
            DependencyService.Resolve<IUserStateService>().BumpLastActive();
        }
    }
}
