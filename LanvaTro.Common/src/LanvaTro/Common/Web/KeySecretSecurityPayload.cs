/*
 * Credential shapes: a key and secret, a user name and password, or all four, each with an
 * optional dictionary of claims.
 */
using LanvaTro.Common.Models;

namespace LanvaTro.Common.Web
{
	public class KeySecretSecurityPayload
	{
		public string Key { get; set; }
		public string Secret { get; set; }
		public SerializableDictionary<string, string> Claims { get; set; }
	}
	public class KeySecretUserPassSecurityPayload
	{
		public string Key { get; set; }
		public string Secret { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
		public SerializableDictionary<string, string> Claims { get; set; }
	}
	public class UserPassSecurityPayload
	{
		public string User { get; set; }
		public string Password { get; set; }
		public SerializableDictionary<string, string> Claims { get; set; }
	}
}
