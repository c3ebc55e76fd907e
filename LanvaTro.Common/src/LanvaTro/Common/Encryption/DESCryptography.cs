using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace LanvaTro.Common.Encryption
{
	/// <summary>
	/// DES cryptography. Using a secret key you may (de)encrypt a text or an object into a string.
	/// </summary>
	public class DESCryptography
	{
		/// <summary>
		/// The key of the one-argument Encrypt and Decrypt, set by the caller from its own configuration; there is no built-in key.
		/// </summary>
		public static string SecretKey { get; set; }

		private static byte[] IV = { 0x26, 0x37, 0xCE, 0x30, 0x1C, 0x40, 0x14, 0x10 };

		/// <summary>
		/// Decrypts a text (generally it is a password) using the SecretKey (must be the same as encrypt)
		/// </summary>
		/// <param name="text">Encrypted text</param>
		/// <returns>The text, or null if it fails</returns>
		public static string Decrypt(string text)
		{
			return Decrypt(text, SecretKey);
		}

		/// <summary>
		/// Decrypts a text (generally it is a password) using encrypt/decrypt password (must be the same as encrypt)
		/// </summary>
		/// <param name="text">Encrypted text</param>
		/// <param name="pSecret">encrypt/decrypt password</param>
		/// <returns>The text, or null if it fails (a wrong or short secret, or a corrupt text)</returns>
		public static string Decrypt(string text, string pSecret)
		{
			try
			{
				var key = System.Text.Encoding.UTF8.GetBytes(pSecret.Substring(0, 8));

				DESCryptoServiceProvider crypto = new DESCryptoServiceProvider();

				byte[] inText = Convert.FromBase64String(text);

				MemoryStream ms = new MemoryStream();

				CryptoStream cs = new CryptoStream(ms, crypto.CreateDecryptor(key, IV), CryptoStreamMode.Write);

				cs.Write(inText, 0, inText.Length);
				cs.FlushFinalBlock();

				return System.Text.Encoding.UTF8.GetString(ms.ToArray());
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Decrypts an object which has been encrypted by the same secret key
		/// </summary>
		/// <typeparam name="T">The object type</typeparam>
		/// <param name="pEncryptedText">The string of encrypted "T"</param>
		/// <param name="pSecret">The secret key whih has been used to encrypt the object</param>
		/// <returns>Returns "T": the decrypted object</returns>
		public static T DecryptObject<T>(string pEncryptedText, string pSecret)
		{
			return JsonConvert.DeserializeObject<T>(Decrypt(pEncryptedText, pSecret));
		}

		/// <summary>
		/// Hashes a password with MD5 into a lowercase hexadecimal string
		/// </summary>
		/// <param name="originalPassword">Password as string</param>
		/// <returns></returns>
		public static string EncodePassword(string originalPassword)
		{
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] inArray = System.Text.Encoding.Default.GetBytes(originalPassword);
			return BitConverter.ToString(md5.ComputeHash(inArray)).Replace("-", "").ToLower();
		}


		/// <summary>
		/// Encrpyt a string using the SecretKey
		/// </summary>
		/// <param name="text">Text to be encrypted</param>
		/// <returns>The encrypted text, or null if it fails</returns>
		public static string Encrypt(string text)
		{
			return Encrypt(text, SecretKey);
		}

		/// <summary>
		/// Encrpyt a string using encrypt/decrypt password
		/// </summary>
		/// <param name="text">Text to be encrypted</param>
		/// <param name="pSecret">encrypt/decrypt password</param>
		/// <returns>The encrypted text, or null if it fails (a secret shorter than 8 characters, or no text)</returns>
		public static string Encrypt(string text, string pSecret)
		{
			try
			{

				var key = System.Text.Encoding.UTF8.GetBytes(pSecret.Substring(0, 8));

				DESCryptoServiceProvider crypto = new DESCryptoServiceProvider();

				byte[] inText = System.Text.Encoding.UTF8.GetBytes(text);

				MemoryStream ms = new MemoryStream();

				CryptoStream cs = new CryptoStream(ms, crypto.CreateEncryptor(key, IV), CryptoStreamMode.Write);

				cs.Write(inText, 0, inText.Length);
				cs.FlushFinalBlock();

				return Convert.ToBase64String(ms.ToArray());
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Encrypts an object using the secret key as salt
		/// </summary>
		/// <param name="pTarget">The object to encrypt</param>
		/// <param name="pSecret">The secret key</param>
		/// <returns>Returns the encrypted string of the object</returns>
		public static string EncryptObject(object pTarget, string pSecret)
		{
			return Encrypt(JsonConvert.SerializeObject(pTarget), pSecret);
		}
	}
}
