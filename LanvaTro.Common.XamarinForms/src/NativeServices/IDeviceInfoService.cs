/*
 * Contract for reading the device orientation and registering a callback that receives a sender
 * and the new orientation.
 */
using System;
using LanvaTro.Common.XamarinForms;

namespace LanvaTro.Common.XamarinForms.NativeServices
{
    public interface IDeviceInfoService
    {
        DeviceOrientation GetDeviceOrientation();
        void ObserveDeviceOrientationChanges(Action<object, DeviceOrientation> action);
    }
}

namespace LanvaTro.Common.XamarinForms
{
    public enum DeviceOrientation
    {
        Unknown,
        LandscapeLeft,
        LandscapeRight,
        Portrait,
        PortraitUpsideDown
    }
}
