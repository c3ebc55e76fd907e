/*
 * Carries a login Payload string together with its Key string.
 */
namespace PeldeVik.HandHeld.Zebra.Models
{
    public class LoginPayload
    {
        public string Payload { get; set; }
        public string Key { get; set; }
    }
}
