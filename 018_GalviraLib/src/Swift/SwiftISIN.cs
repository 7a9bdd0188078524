using System;

namespace Galvira.Swift
{
	/// <summary>
	/// An ISO 6166 securities identification number, checked by its check digit.
	/// </summary>
	public class SwiftISIN
	{
		private SwiftISIN(string sISIN)
		{
			m_sISIN = sISIN;
		}

		/// <summary>
		/// Takes the ISIN from the text, ignoring blanks and case; text that is no valid ISIN
		/// gives a null ISIN.
		/// </summary>
		public static SwiftISIN Parse(string sText)
		{
			string s = (sText ?? "").Replace(" ", "").Trim().ToUpperInvariant();
			return new SwiftISIN(_IsValid(s) ? s : null);
		}

		public string ISIN
		{
			get { return m_sISIN; }
		}

		public bool IsNull
		{
			get { return m_sISIN == null; }
		}

		private static bool _IsValid(string s)
		{
			if (s.Length != 12 || !SwiftCharset.IsAlpha(s.Substring(0, 2))
				|| !SwiftCharset.IsAlphaNumeric(s.Substring(2, 9)) || !Char.IsDigit(s[11])) {
				return false;
			}
			// letters count as two digits (A = 10), then the Luhn check over all digits
			string sDigits = "";
			foreach (char c in s) {
				sDigits += Char.IsDigit(c) ? c.ToString() : ((int)(c - 'A') + 10).ToString();
			}
			int nSum = 0;
			bool fDouble = false;
			for (int i = sDigits.Length - 1; i >= 0; i--) {
				int n = sDigits[i] - '0';
				if (fDouble) {
					n *= 2;
					if (n > 9) n -= 9;
				}
				nSum += n;
				fDouble = !fDouble;
			}
			return nSum % 10 == 0;
		}

		private readonly string m_sISIN;
	}
}
