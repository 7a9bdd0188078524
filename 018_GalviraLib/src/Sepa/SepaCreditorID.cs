using System;

namespace Galvira.Sepa
{
	/// <summary>
	/// The SEPA creditor identifier of direct debits, e.g. "DE98ZZZ09999999999": country code,
	/// two check digits, a three character business code and the national identifier.
	/// </summary>
	public static class SepaCreditorID
	{
		/// <summary>The text without blanks and in upper case; null for empty text.</summary>
		public static string Capture(string sCreditorID)
		{
			return SepaIBAN.Capture(sCreditorID);
		}

		/// <summary>
		/// Checks the form and the check digits, which are computed over the national identifier
		/// and the country code as for an IBAN; the business code is not part of them.
		/// </summary>
		public static bool IsValid(string sCreditorID)
		{
			string s = Capture(sCreditorID);
			if (s == null || s.Length < 8 || s.Length > 35) return false;
			if (!Char.IsLetter(s[0]) || !Char.IsLetter(s[1]) || !Char.IsDigit(s[2]) || !Char.IsDigit(s[3])) {
				return false;
			}
			foreach (char c in s) {
				if (!((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))) return false;
			}
			if (s.StartsWith("DE") && s.Length != 18) return false;
			return SepaIBAN.Mod97(s.Substring(7) + s.Substring(0, 4)) == 1;
		}

		/// <summary>The identifier as "DE98 ZZZ 09999999999"; invalid text is only captured.</summary>
		public static string Format(string sCreditorID)
		{
			string s = Capture(sCreditorID);
			if (s == null || !IsValid(s)) return s;
			return s.Substring(0, 4) + " " + s.Substring(4, 3) + " " + s.Substring(7);
		}

		/// <summary>
		/// Two identifiers name the same creditor when they agree in all but the business code.
		/// </summary>
		public static bool SameCreditor(string sCreditorID1, string sCreditorID2)
		{
			string s1 = Capture(sCreditorID1);
			string s2 = Capture(sCreditorID2);
			if (s1 == null || s2 == null) return s1 == s2;
			if (s1.Length < 8 || s2.Length < 8) return s1 == s2;
			return s1.Substring(0, 4) == s2.Substring(0, 4) && s1.Substring(7) == s2.Substring(7);
		}
	}

	/// <summary>
	/// The structured creditor reference of ISO 11649, e.g. "RF18539007547034".
	/// </summary>
	public static class SepaRF
	{
		public static bool IsValid(string sReference)
		{
			string s = SepaIBAN.Capture(sReference);
			if (s == null || s.Length < 5 || s.Length > 25 || !s.StartsWith("RF")
				|| !Char.IsDigit(s[2]) || !Char.IsDigit(s[3])) {
				return false;
			}
			foreach (char c in s) {
				if (!((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))) return false;
			}
			return SepaIBAN.Mod97(s.Substring(4) + s.Substring(0, 4)) == 1;
		}
	}
}
