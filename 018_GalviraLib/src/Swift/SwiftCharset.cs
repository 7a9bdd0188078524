using System;
using Galvira.Sepa;

namespace Galvira.Swift
{
	/// <summary>
	/// Checks against the SWIFT character classes: 'a' upper case letters, 'n' digits, 'c' upper
	/// case letters and digits.
	/// </summary>
	public static class SwiftCharset
	{
		public static bool IsAlpha(string s)
		{
			return _All(s, c => c >= 'A' && c <= 'Z');
		}

		public static bool IsNumeric(string s)
		{
			return SepaUtil.IsNumeric(s);
		}

		public static bool IsAlphaNumeric(string s)
		{
			return _All(s, c => (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'));
		}

		private static bool _All(string s, Func<char, bool> fnIsValid)
		{
			if (String.IsNullOrEmpty(s)) return false;
			foreach (char c in s) {
				if (!fnIsValid(c)) return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Parts of an ISO 9362 business identifier code (BIC).
	/// </summary>
	public static class SwiftBIC
	{
		/// <summary>The country code, characters 5 and 6 of the BIC, or null.</summary>
		public static string GetCountryCode(string sBIC)
		{
			return SepaBIC.GetCountryCode(sBIC);
		}
	}
}
