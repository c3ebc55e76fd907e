/*
 * Describes which owner checks a device offers: its biometric kind, or None, and whether a PIN is
 * available.
 */
namespace LanvaTro.Common.XamarinForms.NativeServices
{
    public enum BiometricType
    {
        None,
        BiometricUnknownType,
        Fingerprint,
        FacialRecognition,
    }
    public interface IDeviceOwnerAuthenticationInfo
    {
        BiometricType BiometricType { get; }
        bool DevicePinAvailiable { get; }
    }
}
