/*
 * Forwards device orientation changes from the platform's IDeviceInfoService to one static event
 * and drops repeated values. Initialize registers SetOrientationChanged as the service callback
 * once per process. Each callback is compared with the last orientation seen, and
 * OnOrientationChanged is raised only when the value differs. Orientation does not use this cached
 * value and asks the service on every read.
 */
using System;
using LanvaTro.Common.XamarinForms.NativeServices;
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms
{
    public class DeviceInfoManager
    {
        private static bool _isInitialized;
        private static DeviceOrientation _knownOrientation;

        public static event EventHandler<DeviceOrientation> OnOrientationChanged;

        public static DeviceOrientation Orientation => DependencyService.Get<IDeviceInfoService>().GetDeviceOrientation();

        public static void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            DependencyService.Get<IDeviceInfoService>().ObserveDeviceOrientationChanges(SetOrientationChanged);
            _isInitialized = true;
        }

        private static void SetOrientationChanged(object sender, DeviceOrientation newOrientation)
        {
            // _knownOrientation starts at the enum's default value, so a first report equal to
            // that value raises nothing.
            if (_knownOrientation != newOrientation)
            {
                _knownOrientation = newOrientation;

                // Exceptions thrown by handlers are caught and discarded, so they never reach the
                // platform callback.
                try
                {
                    if (OnOrientationChanged.IsNotNull())
                    {
                        OnOrientationChanged?.Invoke(sender, newOrientation);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
