using System;
using Galvira.Util;

namespace Galvira.Crypto
{
	/// <summary>
	/// Cipher that a password protects; its key length bounds the strength a password can have.
	/// </summary>
	public enum CipherAlgorithm
	{
		/// <summary>
		/// AES with a 256-bit key, the default.
		/// </summary>
		AES256 = 0,
	}

	/// <summary>
	/// Rates the strength of passwords.
	/// </summary>
	public static class PasswordGenerator
	{
		/// <summary>
		/// Strength in bits: the length times the bits per character of the character classes the
		/// password uses (digits, lower, upper, other ASCII, other Latin), at most the key length of
		/// the cipher. Null or empty gives 0.
		/// </summary>
		public static int GetStrength(string sPassword, CipherAlgorithm nCipherAlgorithm)
		{
			if (String.IsNullOrEmpty(sPassword))
				return 0;

			PasswordCharClasses nClasses = PasswordCharClasses.None;
			foreach (char c in sPassword)
			{
				if (c >= '0' && c <= '9')
					nClasses |= PasswordCharClasses.Digits;
				else if (c >= 'a' && c <= 'z')
					nClasses |= PasswordCharClasses.Lower;
				else if (c >= 'A' && c <= 'Z')
					nClasses |= PasswordCharClasses.Upper;
				else if (c < 128)
					nClasses |= PasswordCharClasses.Ascii;
				else
					nClasses |= PasswordCharClasses.Latin;
			}

			int nAlphabet = 0;
			if ((nClasses & PasswordCharClasses.Digits) != 0)
				nAlphabet += 10;
			if ((nClasses & PasswordCharClasses.Lower) != 0)
				nAlphabet += 26;
			if ((nClasses & PasswordCharClasses.Upper) != 0)
				nAlphabet += 26;
			if ((nClasses & PasswordCharClasses.Ascii) != 0)
				nAlphabet += 33;
			if ((nClasses & PasswordCharClasses.Latin) != 0)
				nAlphabet += 64;

			int nStrength = (int)(sPassword.Length * Math.Log2(nAlphabet));
			return Math.Min(nStrength, _GetKeyBits(nCipherAlgorithm));
		}

		/// <summary>
		/// Rating of a strength from GetStrength: 0 None, under 40 bits Weak, under 64 Medium,
		/// under 100 Strong, else VeryStrong.
		/// </summary>
		public static PasswordRating GetRating(int nStrength)
		{
			if (nStrength <= 0)
				return PasswordRating.None;
			if (nStrength < 40)
				return PasswordRating.Weak;
			if (nStrength < 64)
				return PasswordRating.Medium;
			if (nStrength < 100)
				return PasswordRating.Strong;
			return PasswordRating.VeryStrong;
		}

		private static int _GetKeyBits(CipherAlgorithm nCipherAlgorithm)
		{
			return 256;
		}
	}
}
