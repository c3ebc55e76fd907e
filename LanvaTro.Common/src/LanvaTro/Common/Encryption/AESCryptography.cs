using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LanvaTro.Common.Encryption
{
	/// <summary>
	/// AES cryptography. Using a secret key you may (de)encrypt a text or an object into a string.
	/// </summary>
	public class AESCryptography
	{
		/// <summary>
		/// Decrypts an object which has been encrypted by the same secret key
		/// </summary>
		/// <typeparam name="T">The object type</typeparam>
		/// <param name="pEncryptedText">The string of encrypted "T"</param>
		/// <param name="pSecret">The secret key whih has been used to encrypt the object</param>
		/// <returns>Returns "T": the decrypted object</returns>
		public static T DecryptObject<T>(string pEncryptedText, string pSecret)
		{
			return JsonConvert.DeserializeObject<T>(DecryptString(pEncryptedText, pSecret));
		}

		/// <summary>
		/// Decrypts a text which has been encrypted by the same secret key
		/// </summary>
		/// <param name="data">The text to decrypt</param>
		/// <param name="secret">The secret key whih has been used to encrypt the object</param>
		/// <returns>Returns the decrypted string</returns>
		/// <exception cref="ArgumentNullException">Invalid secret key</exception>
		public static string DecryptString(string data, string secret)
		{
			string toReturn = null;
			byte[][] keys = GetHashKeys(secret);
			try
			{
				// Decrypt returning the text (or null if fails)
				toReturn = DecryptStringFromBytes_Aes(data, keys[0], keys[1]);
			}
			catch (CryptographicException)
			{
				// Nothing to do
			}
			catch (ArgumentNullException)
			{
				// Nothing to do
			}
			return toReturn;
		}

		/// <summary>
		/// Encrypts an object using the secret key as salt
		/// </summary>
		/// <param name="pTarget">The object to encrypt</param>
		/// <param name="pSecret">The secret key</param>
		/// <returns>Returns the encrypted string of the object</returns>
		public static string EncryptObject(object pTarget, string pSecret)
		{
			return EncryptString(JsonConvert.SerializeObject(pTarget), pSecret);
		}

		/// <summary>
		/// Encrypts a text using the secret key as salt
		/// </summary>
		/// <param name="data">The text to encrypt</param>
		/// <param name="secret">The secret key</param>
		/// <returns>Returns the encrypted string</returns>
		/// <exception cref="ArgumentNullException">Invalid secret key</exception>
		public static string EncryptString(string data, string secret)
		{
			string toReturn = null;
			byte[][] keys = GetHashKeys(secret);
			try
			{
				// Encrypt returning the text (or null if fails)
				toReturn = EncryptStringToBytes_Aes(data, keys[0], keys[1]);
			}
			catch (CryptographicException)
			{
				// Nothing to do
			}
			catch (ArgumentNullException)
			{
				// Nothing to do
			}
			return toReturn;
		}

		// AES symmetric decryption
		private static string DecryptStringFromBytes_Aes(string cipherTextString, byte[] Key, byte[] IV)
		{
			var cipherText = Convert.FromBase64String(cipherTextString);
			if (cipherText == null || cipherText.Length == 0)
			{
				throw new ArgumentNullException("cipherText");
			}
			if (Key == null || Key.Length == 0)
			{
				throw new ArgumentNullException("Key");
			}
			if (IV == null || IV.Length == 0)
			{
				throw new ArgumentNullException("IV");
			}

			// Declare the string used to hold
			// the decrypted text.
			string plaintext = null;

			// Create an Aes object
			// with the specified key and IV.
			using (Aes aesAlg = Aes.Create())
			{
				aesAlg.Key = Key;
				aesAlg.IV = IV;

				// Create a decryptor to perform the stream transform.
				var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
				// Create the streams used for decryption.
				using (MemoryStream msDecrypt = new MemoryStream(cipherText))
				{
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
					{
						using (StreamReader srDecrypt = new StreamReader(csDecrypt))
							// Read the decrypted bytes from the decrypting stream
							// and place them in a string.
							plaintext = srDecrypt.ReadToEnd();
					}
				}
			}
			return plaintext;
		}

		// AES symmetric encryption
		private static string EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
		{
			// Check arguments.
			if (plainText == null || plainText.Length <= 0)
			{
				throw new ArgumentNullException("plainText");
			}
			if (Key == null || Key.Length == 0)
			{
				throw new ArgumentNullException("Key");
			}
			if (IV == null || IV.Length == 0)
			{
				throw new ArgumentNullException("IV");
			}
			byte[] encrypted;

			// Create an AesManaged object
			// with the specified key and IV.
			using (AesManaged aesAlg = new AesManaged())
			{
				aesAlg.Key = Key;
				aesAlg.IV = IV;

				// Create an encryptor to perform the stream transform.
				var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
				// Create the streams used for encryption.
				using (MemoryStream msEncrypt = new MemoryStream())
				{
					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
					{
						using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
						{
							//Write all data to the stream.
							swEncrypt.Write(plainText);
						}
						encrypted = msEncrypt.ToArray();
					}
				}
			}
			// Return the text
			return Convert.ToBase64String(encrypted);
		}

		// Gets the hash encrypt set for Key and IV
		private static byte[][] GetHashKeys(string key)
		{
			byte[][] result = new byte[2][];
			Encoding enc = Encoding.UTF8;
			SHA256 sha2 = new SHA256CryptoServiceProvider();
			byte[] rawKey = enc.GetBytes(key);
			byte[] rawIV = enc.GetBytes(key);
			byte[] hashKey = sha2.ComputeHash(rawKey);
			byte[] hashIV = sha2.ComputeHash(rawIV);
			// Use 16 bytes from IV
			Array.Resize(ref hashIV, 16);
			result[0] = hashKey;
			result[1] = hashIV;
			return result;
		}
	}
}
