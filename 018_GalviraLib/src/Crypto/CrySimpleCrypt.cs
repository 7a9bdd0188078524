using System;
using System.Security.Cryptography;
using System.Text;

namespace Galvira.Crypto
{
	/// <summary>
	/// Encrypts strings with a password, e.g. stored credentials and tokens.
	/// </summary>
	/// <remarks>
	/// The text is Base64 of: 16 bytes salt, 12 bytes nonce, 16 bytes tag, then the UTF-8 text
	/// encrypted with AES-256-GCM under the key that PBKDF2 (SHA-256, 10000 rounds) derives from
	/// the password and the salt. A wrong password fails the tag check.
	/// </remarks>
	public class CrySimpleCrypt
	{
		private const int SALTSIZE = 16;
		private const int NONCESIZE = 12;
		private const int TAGSIZE = 16;
		private const int ITERATIONS = 10000;

		private string m_sPassword = "";

		public void SetPassword(string sPassword)
		{
			m_sPassword = sPassword ?? "";
		}

		/// <summary>
		/// The encrypted text; null stays null.
		/// </summary>
		public string Encrypt(string sData)
		{
			if (sData == null)
				return null;
			return Convert.ToBase64String(Seal(Encoding.UTF8.GetBytes(sData), m_sPassword));
		}

		/// <summary>
		/// The decrypted text; null or empty gives null. A wrong password throws a
		/// CryptographicException.
		/// </summary>
		public string Decrypt(string sCrypt)
		{
			if (String.IsNullOrEmpty(sCrypt))
				return null;
			return Encoding.UTF8.GetString(Open(Convert.FromBase64String(sCrypt), m_sPassword));
		}

		/// <summary>
		/// Encrypts vbData with the password into salt, nonce, tag and cipher text.
		/// </summary>
		internal static byte[] Seal(byte[] vbData, string sPassword)
		{
			byte[] vbCrypt = new byte[SALTSIZE + NONCESIZE + TAGSIZE + vbData.Length];
			Span<byte> vbSalt = new Span<byte>(vbCrypt, 0, SALTSIZE);
			Span<byte> vbNonce = new Span<byte>(vbCrypt, SALTSIZE, NONCESIZE);
			RandomNumberGenerator.Fill(vbSalt);
			RandomNumberGenerator.Fill(vbNonce);
			using (AesGcm aAes = new AesGcm(_DeriveKey(sPassword, vbSalt), TAGSIZE))
			{
				aAes.Encrypt(vbNonce, vbData, new Span<byte>(vbCrypt, SALTSIZE + NONCESIZE + TAGSIZE, vbData.Length),
					new Span<byte>(vbCrypt, SALTSIZE + NONCESIZE, TAGSIZE));
			}
			return vbCrypt;
		}

		/// <summary>
		/// Decrypts what Seal made; throws a CryptographicException for a wrong password.
		/// </summary>
		internal static byte[] Open(byte[] vbCrypt, string sPassword)
		{
			int nHeader = SALTSIZE + NONCESIZE + TAGSIZE;
			byte[] vbData = new byte[vbCrypt.Length - nHeader];
			using (AesGcm aAes = new AesGcm(_DeriveKey(sPassword, new ReadOnlySpan<byte>(vbCrypt, 0, SALTSIZE)), TAGSIZE))
			{
				aAes.Decrypt(new ReadOnlySpan<byte>(vbCrypt, SALTSIZE, NONCESIZE), new ReadOnlySpan<byte>(vbCrypt, nHeader, vbData.Length),
					new ReadOnlySpan<byte>(vbCrypt, SALTSIZE + NONCESIZE, TAGSIZE), vbData);
			}
			return vbData;
		}

		private static byte[] _DeriveKey(string sPassword, ReadOnlySpan<byte> vbSalt)
		{
			return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(sPassword), vbSalt, ITERATIONS, HashAlgorithmName.SHA256, 32);
		}
	}
}
