/*
 * Key and secret pair used as a login body.
 */
namespace LanvaTro.Common.CommHub.Client.Models
{
    public class LoginPayload
    {
        public string Key { get; set; }
        public string Secret { get; set; }
    }
}
