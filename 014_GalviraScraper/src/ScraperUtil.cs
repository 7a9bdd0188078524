using System;
using System.Globalization;
using System.Text;
using Galvira.FinTS;

namespace Galvira.Scraper
{
	/// <summary>
	/// Text, number, date and account number helpers of the scrapers and CSV converters.
	/// </summary>
	public static class ScraperUtil
	{
		//--- Text -----

		/// <summary>
		/// Trims white space and cuts the text to at most nMaxLen characters; null stays null.
		/// </summary>
		public static string Trim(string sText, int nMaxLen = int.MaxValue)
		{
			if (sText == null) return null;
			sText = sText.Trim();
			if (sText.Length > nMaxLen) sText = sText.Substring(0, nMaxLen).TrimEnd();
			return sText;
		}

		/// <summary>
		/// Like <see cref="Trim"/>, but an empty result is null.
		/// </summary>
		public static string NullTrim(string sText, int nMaxLen = int.MaxValue)
		{
			sText = Trim(sText, nMaxLen);
			return String.IsNullOrEmpty(sText) ? null : sText;
		}

		/// <summary>
		/// Removes all white space, e.g. "4930 1234" gives "49301234"; null stays null.
		/// </summary>
		public static string Squeeze(string sText)
		{
			return FinUtil.TrimBankCode(sText);
		}

		/// <summary>
		/// Replaces each run of white space by one space and trims the text; null stays null.
		/// </summary>
		public static string CoalesceSpaces(string sText)
		{
			if (sText == null) return null;
			StringBuilder sb = new StringBuilder(sText.Length);
			bool fSpace = false;
			foreach (char ch in sText.Trim())
			{
				if (Char.IsWhiteSpace(ch))
				{
					fSpace = true;
					continue;
				}
				if (fSpace) sb.Append(' ');
				fSpace = false;
				sb.Append(ch);
			}
			return sb.ToString();
		}

		/// <summary>
		/// True if the bytes are well-formed UTF-8 (pure ASCII included).
		/// </summary>
		public static bool IsValidUTF8(byte[] vbData, int nOffset, int nLength)
		{
			try
			{
				new UTF8Encoding(false, true).GetCharCount(vbData, nOffset, nLength);
				return true;
			}
			catch (DecoderFallbackException)
			{
				return false;
			}
		}

		//--- Numbers and dates -----

		/// <summary>
		/// Parses an amount such as "-1.234,56", "1.234,56 EUR" or, with fUS, "1,234.56".
		/// When both separators occur, the last one is the decimal separator whatever fUS says.
		/// Throws FormatException when there are no digits.
		/// </summary>
		public static decimal ParseValue(string sValue, bool fUS = false)
		{
			StringBuilder sb = new StringBuilder(sValue.Length);
			bool fNegative = false;
			foreach (char ch in sValue)
			{
				if (Char.IsDigit(ch) || ch == '.' || ch == ',') sb.Append(ch);
				else if (ch == '-' || ch == '\u2212') fNegative = true;
			}
			string sNumber = sb.ToString();

			int iDot = sNumber.LastIndexOf('.');
			int iComma = sNumber.LastIndexOf(',');
			char chDecimal = fUS ? '.' : ',';
			if (iDot >= 0 && iComma >= 0) chDecimal = iDot > iComma ? '.' : ',';

			sNumber = sNumber.Replace(chDecimal == '.' ? "," : ".", "").Replace(chDecimal, '.');
			decimal dValue = Decimal.Parse(sNumber, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
			return fNegative ? -dValue : dValue;
		}

		/// <summary>
		/// Parses a date whose day, month and year come in the order of sFormat ("DMY" or "YMD"),
		/// e.g. "24.12.2023", "24.12.23", "4. Juli 2013" or "2023-12-24". A date starting with a
		/// four-digit year is read as year, month, day. Returns DateTime.MinValue if it is no date.
		/// </summary>
		public static DateTime ParseDate(string sDate, string sFormat)
		{
			if (String.IsNullOrEmpty(sDate) || sFormat == null || sFormat.Length != 3) return DateTime.MinValue;

			// Split into runs of digits and runs of letters
			string[] vsParts = new string[3];
			int nParts = 0;
			for (int i = 0; i < sDate.Length && nParts < 3; )
			{
				char ch = sDate[i];
				int j = i;
				if (Char.IsDigit(ch)) while (j < sDate.Length && Char.IsDigit(sDate[j])) j++;
				else if (Char.IsLetter(ch)) while (j < sDate.Length && Char.IsLetter(sDate[j])) j++;
				else { i++; continue; }
				vsParts[nParts++] = sDate.Substring(i, j - i);
				i = j;
			}
			if (nParts != 3) return DateTime.MinValue;

			if (vsParts[0].Length == 4) sFormat = "YMD";
			int nDay = 0, nMonth = 0, nYear = 0;
			for (int i = 0; i < 3; i++)
			{
				int nValue;
				if (!Int32.TryParse(vsParts[i], NumberStyles.None, CultureInfo.InvariantCulture, out nValue))
				{
					nValue = sFormat[i] == 'M' ? _ParseMonthName(vsParts[i]) : 0;
				}
				switch (sFormat[i])
				{
				case 'D': nDay = nValue; break;
				case 'M': nMonth = nValue; break;
				case 'Y': nYear = vsParts[i].Length <= 2 ? 2000 + nValue : nValue; break;
				}
			}

			if (nYear < 1 || nYear > 9999 || nMonth < 1 || nMonth > 12 || nDay < 1 || nDay > DateTime.DaysInMonth(nYear, nMonth))
			{
				return DateTime.MinValue;
			}
			return new DateTime(nYear, nMonth, nDay);
		}

		private static int _ParseMonthName(string sMonth)
		{
			if (sMonth.Length < 3) return 0;
			string sPrefix = sMonth.Substring(0, 3).ToLowerInvariant();
			for (int i = 0; i < g_vsMonthNames.Length; i++)
			{
				if (g_vsMonthNames[i].Contains(sPrefix)) return i + 1;
			}
			return 0;
		}

		// German and English month name prefixes
		private static readonly string[] g_vsMonthNames = new string[]
		{
			"jan", "feb", "mär mae mar", "apr", "mai may", "jun", "jul", "aug", "sep", "okt oct", "nov", "dez dec"
		};

		//--- Account and card numbers -----

		/// <summary>
		/// True if both are the same account number, leading zeros and white space aside.
		/// </summary>
		public static bool AcctNoCompare(string sAcctNo1, string sAcctNo2)
		{
			sAcctNo1 = Squeeze(sAcctNo1)?.TrimStart('0');
			sAcctNo2 = Squeeze(sAcctNo2)?.TrimStart('0');
			if (String.IsNullOrEmpty(sAcctNo1) || String.IsNullOrEmpty(sAcctNo2)) return false;
			return sAcctNo1 == sAcctNo2;
		}

		/// <summary>
		/// True if the masked card number, e.g. "4930 12** **** 1234", fits the card number:
		/// same length, and every digit that is shown matches.
		/// </summary>
		public static bool IsMaskedCreditCardNo(string sCardNo, string sMaskedCardNo)
		{
			sCardNo = Squeeze(sCardNo);
			sMaskedCardNo = Squeeze(sMaskedCardNo);
			if (String.IsNullOrEmpty(sCardNo) || String.IsNullOrEmpty(sMaskedCardNo) || sCardNo.Length != sMaskedCardNo.Length) return false;
			for (int i = 0; i < sCardNo.Length; i++)
			{
				char ch1 = sCardNo[i], ch2 = sMaskedCardNo[i];
				if (ch1 != ch2 && Char.IsDigit(ch1) && Char.IsDigit(ch2)) return false;
			}
			return true;
		}

		/// <summary>
		/// True for 13 to 19 digits with a valid Luhn check digit.
		/// </summary>
		public static bool IsValidCreditCardNo(string sCardNo)
		{
			if (String.IsNullOrEmpty(sCardNo) || sCardNo.Length < 13 || sCardNo.Length > 19 || !FinUtil.IsDigits(sCardNo)) return false;
			int nSum = 0;
			for (int i = 0; i < sCardNo.Length; i++)
			{
				int nDigit = sCardNo[sCardNo.Length - 1 - i] - '0';
				if (i % 2 == 1)
				{
					nDigit *= 2;
					if (nDigit > 9) nDigit -= 9;
				}
				nSum += nDigit;
			}
			return nSum % 10 == 0;
		}

		/// <summary>
		/// True for an eight-digit German bank code (BLZ), which never starts with 0.
		/// </summary>
		public static bool IsValidGermanBankCode(string sBankCode)
		{
			return sBankCode != null && sBankCode.Length == 8 && FinUtil.IsDigits(sBankCode) && sBankCode[0] != '0';
		}

		/// <summary>
		/// True for a German account number of one to ten digits.
		/// </summary>
		public static bool IsValidGermanAcctNo(string sAcctNo)
		{
			return !String.IsNullOrEmpty(sAcctNo) && sAcctNo.Length <= 10 && FinUtil.IsDigits(sAcctNo);
		}
	}
}
