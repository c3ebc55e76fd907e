/*
 * Contract for confirming the device owner: query which biometric and PIN options exist, then
 * check by biometric or PIN, showing a localized reason.
 */
using System.Threading.Tasks;

namespace LanvaTro.Common.XamarinForms.NativeServices
{
    public interface IDeviceOwnerAuthenticationService
    {
        Task<IDeviceOwnerAuthenticationInfo> GetDeviceOwnerAuthenticationInfo();

        Task<IDeviceOwnerAuthenticationResponse> CheckIfOwnerViaBiometric(BiometricType biometricType, string localizedReason);
        Task<IDeviceOwnerAuthenticationResponse> CheckIfOwnerViaPin(string localizedReason);
    }
}
