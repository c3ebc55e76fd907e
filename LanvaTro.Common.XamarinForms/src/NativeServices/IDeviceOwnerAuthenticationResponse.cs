/*
 * Outcome of an owner check: a success flag and error text.
 */
namespace LanvaTro.Common.XamarinForms.NativeServices
{
    public interface IDeviceOwnerAuthenticationResponse
    {
        string ErrorText { get; }

        bool IsSuccess { get; }
    }
}
