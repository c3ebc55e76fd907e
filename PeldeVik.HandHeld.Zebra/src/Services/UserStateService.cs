using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using LanvaTro.Common;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.ViewModels;
using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra.Services
{
    public partial class UserStateService : IUserStateService
    {
        private readonly IApplication _application;
        private readonly ISecurityService _securityService;

        public event EventHandler<EventArgs> OnUserStateChanged;

        public DateTime LastActive { get => _lastActiveTimestamp.LocalDateTime; set => _lastActiveTimestamp = value; }

        private readonly ApplicationState _applicationState = new ApplicationState();
        private bool _lockScreenIfOpenedLongAgo = true;

        public UserStateService(IApplication application, ISecurityService securityService)
        {
            _application = application;
            _securityService = securityService;

        }

        public async Task CheckWhenActive()
        {
#if !DEBUG
            if (_application.AllowNavigateBack)
            {
                if (DateTime.Now.Subtract(LastActive).TotalMinutes > _applicationState.LockScreenAfterMinutes) 
                {
                    await LockScreenIfOpenedLongAgo();
                }
            }
#endif
        }

        public async Task LockScreenIfOpenedLongAgo()
        {
            // Need NavigationService to initiate from Active Window which is located
            // within the host application
            var navigationService = DependencyService.Resolve<INavigationService>(DependencyFetchTarget.GlobalInstance);
#if !DEBUG
            if (_application.AllowNavigateBack)
            {
                if (DateTime.Now.Subtract(LastActive).TotalMinutes > _applicationState.LockScreenAfterMinutes) 
                {
                    // app was opened long time ago, lock it
                    Debug.WriteLine("Locking screen : App was opened long time ago");
                    _lockScreenIfOpenedLongAgo = false;
                    DependencyService.Resolve<IScannerService>()?.RaiseScannerSoftTrigger(false);
                    await navigationService.GetCurrentPage().Navigation.PushModalAsync(new Views.LockScreen(await DependencyService.Resolve<UnlockViewModel>().InitializeAsync()));
                    return;
                }
            }
            _lockScreenIfOpenedLongAgo = true;
#endif
        }
    }
}
