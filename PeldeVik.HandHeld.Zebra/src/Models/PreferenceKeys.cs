/*
 * Names of the preference entries for the server and the last authenticated username.
 */
namespace PeldeVik.HandHeld.Zebra.Models
{
    public class PreferenceKeys
    {
        public const string ServerName = "ServerName";
        public const string LastAuthenticatedUsername = "LastAuthenticatedUsername";
    }
}
