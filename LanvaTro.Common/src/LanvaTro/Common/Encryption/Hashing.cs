using System;
using System.Security.Cryptography;
using System.Text;

namespace LanvaTro.Common.Encryption
{
	/// <summary>
	/// Produces strings which are very hard to decrypt in attempt to be hacked by tons of password attemps
	/// </summary>
	public class Hashing
	{
		/// <summary>
		/// Encrypts string very tough to be decrypted
		/// </summary>
		/// <param name="value">Value to be encrypted</param>
		/// <param name="salt">Salt for the hashing</param>
		/// <returns></returns>
		public static string EncodeFormsAuthenticationPassword(string value, string salt)
		{
			byte[] bIn = Encoding.Unicode.GetBytes(value);
			byte[] bSalt = Convert.FromBase64String(salt);
			byte[] bAll = new byte[bSalt.Length + bIn.Length];
			//Salt is prepended to the plaintext password
			Buffer.BlockCopy(bSalt, 0, bAll, 0, bSalt.Length);
			Buffer.BlockCopy(bIn, 0, bAll, bSalt.Length, bIn.Length);

			//Hashing...
			byte[] bRet = HashAlgorithm.Create("SHA1").ComputeHash(bAll);
			return Convert.ToBase64String(bRet);
		}
	}
}
