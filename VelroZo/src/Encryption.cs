using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VelroZo
{
	/// <summary>
	/// Encrypts and decrypts text with AES (Rijndael, 256-bit key, CBC), the key and IV derived
	/// from the pass phrase and salt (PBKDF2). Encrypt gives Base64 text that Decrypt with the same
	/// pass phrase and salt turns back into the original.
	/// </summary>
	public class Encryption
	{
		private byte[] keyBytes;
		private byte[] ivBytes;

		public Encryption(string passPhrase, string saltValue)
		{
			using (Rfc2898DeriveBytes objDerive = new Rfc2898DeriveBytes(passPhrase, Encoding.UTF8.GetBytes(saltValue), 1000))
			{
				keyBytes = objDerive.GetBytes(32);
				ivBytes = objDerive.GetBytes(16);
			}
		}

		public string Encrypt(string plainText)
		{
			byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
			using (RijndaelManaged objCipher = new RijndaelManaged())
			using (ICryptoTransform objEncryptor = objCipher.CreateEncryptor(keyBytes, ivBytes))
			{
				return Convert.ToBase64String(objEncryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
			}
		}

		public string Decrypt(string cipherText)
		{
			byte[] cipherBytes = Convert.FromBase64String(cipherText);
			using (RijndaelManaged objCipher = new RijndaelManaged())
			using (ICryptoTransform objDecryptor = objCipher.CreateDecryptor(keyBytes, ivBytes))
			{
				return Encoding.UTF8.GetString(objDecryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
			}
		}
	}
}
