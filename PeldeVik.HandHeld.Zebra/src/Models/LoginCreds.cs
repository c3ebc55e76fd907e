/*
 * Sign-in fields plus a Unix timestamp, with the language code defaulting to en-US.
 */
namespace PeldeVik.HandHeld.Zebra.Models
{
    public class LoginCreds
    {        
        public string Password { get; set; }        
        public long UnixTimestamp { get; set; }        
        public string Username { get; set; }
        public string LanguageCode { get; set; } = "en-US";
    }
}
