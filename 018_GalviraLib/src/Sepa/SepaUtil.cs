using System;
using System.Text;

namespace Galvira.Sepa
{
	/// <summary>
	/// The SEPA character set (latin letters, digits, blank and / - ? : ( ) . , ' +) and helpers
	/// that make names, texts and identifiers fit it.
	/// </summary>
	public static class SepaUtil
	{
		/// <summary>True when every character is in the SEPA character set.</summary>
		public static bool CheckCharset(string s)
		{
			if (s == null) return true;
			foreach (char c in s) {
				if (!_IsSepaChar(c)) return false;
			}
			return true;
		}

		/// <summary>
		/// Writes umlauts and sharp s as two letters and replaces every other character outside
		/// the SEPA character set with cReplace.
		/// </summary>
		public static string EnforceCharset(string s, char cReplace)
		{
			if (s == null) return null;
			StringBuilder aText = new StringBuilder(s.Length);
			foreach (char c in s) {
				string sSubst = _Transliterate(c);
				if (sSubst != null) aText.Append(sSubst);
				else aText.Append(_IsSepaChar(c) ? c : cReplace);
			}
			return aText.ToString();
		}

		/// <summary>A name in the SEPA character set, at most 70 characters; null when empty.</summary>
		public static string EnforceName(string s)
		{
			s = Trim(EnforceCharset(s, ' '));
			return Trim(s, MAXNAMELENGTH);
		}

		/// <summary>
		/// An identifier (reference, mandate id) in the SEPA character set, at most 35 characters;
		/// null when empty.
		/// </summary>
		public static string EnforceIdentification(string s)
		{
			s = Trim(EnforceCharset(s, '.'));
			return Trim(s, MAXIDLENGTH);
		}

		/// <summary>A new identifier: the prefix, the current time and a random part.</summary>
		public static string GenerateIdentification(string sPrefix)
		{
			string s = (sPrefix ?? "") + DateTime.Now.ToString("yyyyMMddHHmmssfff")
						+ Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
			return EnforceIdentification(s);
		}

		public static bool IsNumeric(string s)
		{
			if (String.IsNullOrEmpty(s)) return false;
			foreach (char c in s) {
				if (!IsNumeric(c)) return false;
			}
			return true;
		}

		public static bool IsNumeric(char c)
		{
			return c >= '0' && c <= '9';
		}

		/// <summary>Two upper case letters, as in ISO 3166.</summary>
		public static bool IsValidCountryCode(string s)
		{
			return s != null && s.Length == 2 && _IsUpper(s[0]) && _IsUpper(s[1]);
		}

		/// <summary>Three upper case letters, as in ISO 4217.</summary>
		public static bool IsValidCurrencyCode(string s)
		{
			return s != null && s.Length == 3 && _IsUpper(s[0]) && _IsUpper(s[1]) && _IsUpper(s[2]);
		}

		/// <summary>The text without surrounding blanks; null when empty.</summary>
		public static string Trim(string s)
		{
			if (s == null) return null;
			s = s.Trim();
			return (s.Length == 0) ? null : s;
		}

		/// <summary>The text cut to nMaxLength characters and trimmed; null when empty.</summary>
		public static string Trim(string s, int nMaxLength)
		{
			s = Trim(s);
			if (s != null && s.Length > nMaxLength) {
				s = Trim(s.Substring(0, nMaxLength));
			}
			return s;
		}

		private static bool _IsUpper(char c)
		{
			return c >= 'A' && c <= 'Z';
		}

		private static bool _IsSepaChar(char c)
		{
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')
				|| SEPACHARS.IndexOf(c) >= 0;
		}

		private static string _Transliterate(char c)
		{
			switch (c) {
				case 'Ä': return "Ae";
				case 'Ö': return "Oe";
				case 'Ü': return "Ue";
				case 'ä': return "ae";
				case 'ö': return "oe";
				case 'ü': return "ue";
				case 'ß': return "ss";
				default: return null;
			}
		}

		private const string SEPACHARS = " /-?:().,'+";
		private const int MAXNAMELENGTH = 70;
		private const int MAXIDLENGTH = 35;
	}
}
