using System;
using System.Globalization;

namespace Galvira.Swift
{
	/// <summary>
	/// An amount with its ISO 4217 currency code, as carried by SWIFT and FinTS messages.
	/// </summary>
	public class SwiftAmt
	{
		public SwiftAmt(decimal dValue, string sCurrency)
		{
			m_dValue = dValue;
			m_sCurrency = sCurrency;
		}

		/// <summary>
		/// Takes the value as text with ',' or '.' as the decimal separator.
		/// </summary>
		public SwiftAmt(string sValue, string sCurrency)
			: this(Parse(sValue), sCurrency)
		{
		}

		private SwiftAmt()
		{
			m_fNull = true;
		}

		public static SwiftAmt NullAmt
		{
			get { return g_aNullAmt; }
		}

		public bool IsNull
		{
			get { return m_fNull; }
		}

		public decimal Value
		{
			get { return m_dValue; }
		}

		public string Currency
		{
			get { return m_sCurrency; }
		}

		/// <summary>
		/// Parses an amount such as "1234,56", "1234.56", "1.234,56" or "-12,5". Where both
		/// separators occur, the last one is the decimal separator.
		/// </summary>
		public static decimal Parse(string sValue)
		{
			string s = sValue.Trim().Replace(" ", "").Replace("\u00a0", "");
			int nComma = s.LastIndexOf(',');
			int nPoint = s.LastIndexOf('.');
			if (nComma >= 0 && nPoint >= 0) {
				// the earlier one separates thousands
				s = (nComma > nPoint) ? s.Replace(".", "").Replace(',', '.') : s.Replace(",", "");
			} else if (nComma >= 0) {
				s = s.Replace(',', '.');
			}
			// SWIFT amounts may end with the separator, as in "100,"
			if (s.EndsWith(".")) {
				s = s.Substring(0, s.Length - 1);
			}
			decimal dValue;
			if (!Decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
									CultureInfo.InvariantCulture, out dValue)) {
				throw new SwiftException("Invalid amount: " + sValue);
			}
			return dValue;
		}

		/// <summary>
		/// Formats an amount without group separators; a negative count of decimals writes as many
		/// as the value needs.
		/// </summary>
		public static string Format(decimal dValue, char cDecimalSeparator, int nDecimals)
		{
			string s;
			if (nDecimals < 0) {
				s = dValue.ToString("0.############################", CultureInfo.InvariantCulture);
			} else {
				dValue = Math.Round(dValue, nDecimals, MidpointRounding.AwayFromZero);
				s = dValue.ToString("F" + nDecimals, CultureInfo.InvariantCulture);
			}
			return s.Replace('.', cDecimalSeparator);
		}

		private static readonly SwiftAmt g_aNullAmt = new SwiftAmt();

		private readonly decimal m_dValue;
		private readonly string m_sCurrency;
		private readonly bool m_fNull;
	}
}
