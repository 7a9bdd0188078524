/*
 * Static helpers for the financial model. They cover lookups in a fixed table of code pairs, bulk
 * setters that change only objects of a fitting type, and string helpers that compare or shorten
 * names and format addresses, account numbers, bank codes, IBANs and BICs. The class holds no
 * state besides the lookup table and cannot be instantiated.
 */
using System;
using Galvira.Crypto;
using Galvira.Sepa;

namespace Galvira.FinModel
{
	public sealed class Util
	{
		private Util()
		{
		}

		public static string GetCurrencyCodeFromBundesbankLanderverzeichnis(string sBundesbankCountryCode)
		{
			// The table is a flat array of pairs: a currency code at each even index, and its
			// partner code at the odd index after it. This method matches odd entries and returns
			// their partner; the next method goes the other way. No match gives null.
			for (int j=0; j<g_vsBundesbankLanderverzeichnis.Length; j+=2)
			{
				if (sBundesbankCountryCode == g_vsBundesbankLanderverzeichnis[j+1])
					return g_vsBundesbankLanderverzeichnis[j+0];
			}
			return null;
		}

		public static string GetNumericCodeFromBundesbankLanderverzeichnis(string sCurrencyCode)
		{
			for (int j=0; j<g_vsBundesbankLanderverzeichnis.Length; j+=2)
			{
				if (sCurrencyCode == g_vsBundesbankLanderverzeichnis[j+0])
					return g_vsBundesbankLanderverzeichnis[j+1];
			}
			return null;
		}

		/// <summary>
		/// Marks the objects read or unread.
		/// </summary>
		public static void SetReadStatus(System.Collections.IEnumerable vObjects, bool fRead)
		{
			// Objects that don't implement the interface are skipped without error, so a mixed
			// selection can be passed in.
			foreach (object aObject in vObjects)
				if (aObject is IReadableObject aReadable)
					aReadable.ReadStatus = fRead;
		}

		/// <summary>
		/// Gives the statement entries the flag.
		/// </summary>
		public static void SetFlag(System.Collections.IEnumerable vObjects, AcctStmtEntryFlag nFlag)
		{
			foreach (object aObject in vObjects)
				if (aObject is AcctStmtEntry aEntry)
					aEntry.Flag = nFlag;
		}

		/// <summary>
		/// Gives the objects the picked category (a pseudo category included).
		/// </summary>
		public static void SelectCategory(System.Collections.IEnumerable vObjects, Category aCategory)
		{
			foreach (object aObject in vObjects)
			{
				// Statement entries go through their own SelectCategory. Any other categorizable
				// object gets the category's full name, or null when no category is given.
				if (aObject is AcctStmtEntry aEntry)
					aEntry.SelectCategory(aCategory);
				else if (aObject is ICategorizableObject aCategorizable)
					aCategorizable.UserCategory = aCategory?.FullName;
			}
		}

		public static bool IsUpper(string s)
		{
			// Only A to Z and space count. An empty string gives true; lower-case letters,
			// accented letters and digits give false.
			int nLen = s.Length;
			for (int j=0; j<nLen; j++)
			{
				char ch = s[j];
				if ((ch < 'A' || ch > 'Z') && ch != ' ')
					return false;
			}
			return true;
		}

		public static bool PrettyMuchTheSame(string s1, string s2, bool fHiZ)
		{
			if (s1 == null) s1 = "";
			if (s2 == null) s2 = "";
			s1 = s1.Trim();
			s2 = s2.Trim();
			// After spaces and leading zeros are trimmed, "  00123" and "123" match, compared
			// without case. With fHiZ, an empty side matches anything, and "000" also trims to
			// empty.
			s1 = s1.TrimStart('0');
			s2 = s2.TrimStart('0');
			if (fHiZ)
			{
				if (s1 == "" || s2 == "")
					return true;
			}
			return string.Compare(s1, s2, true, System.Globalization.CultureInfo.InvariantCulture) == 0;
		}

		public static string BuildAddressStringFromSubfields(string sStreet, string sZipCode, string sCity, int nMaxAddressLength)
		{
			string s = sStreet;
			// With all three parts set, the result is the street, a newline, then zip and city
			// joined by a space. A null part adds nothing, and only three nulls give null. A limit
			// of zero or less means no cut.
			if (s != null)
				s = s + Model.NEWLINE + sZipCode;
			else
				s = sZipCode;
			if (s != null)
				s = s + " " + sCity;
			else
				s = sCity;
			if (s != null && nMaxAddressLength > 0 && s.Length > nMaxAddressLength)
				s = s.Substring(0, nMaxAddressLength);
			return s;
		}

		public static Guid GenerateGuid()
		{
			return CryUtil.GenerateGuid();
		}

		public static string GetFirstWord(string sText)
		{
			if (sText != null)
			{
				int nIndex = sText.IndexOf(' ');
				if (nIndex >= 0)
					sText = sText.Substring(0, nIndex);
			}
			return sText;
		}

		public static string GetShortBankName(string sLongBankName)
		{
			if (sLongBankName == null)
				return null;

			// Two fixed prefixes and two substrings map to short forms; any other name falls back
			// to its first word.
			if (sLongBankName.StartsWith("Deutsche Bank"))				return "DB";
			if (sLongBankName.StartsWith("Deutsche Kreditbank"))			return "DKB";
			if (sLongBankName.Contains("Volks") || sLongBankName.Contains("Raiffeisen"))	return "VR";

			return GetFirstWord(sLongBankName);
		}

		public static string FormatAcctNo(string sAcctNo)
		{
			sAcctNo = Model.Squeeze(sAcctNo);
			if (Model.IsValidGermanAcctNo(sAcctNo))
				return (new string('0', (10 - sAcctNo.Length))) + sAcctNo;
			return sAcctNo;
		}

		public static string FormatBankCode(string sBankCode)
		{
			sBankCode = Model.Squeeze(sBankCode);
			if (Model.IsValidGermanBankCode(sBankCode))
				return sBankCode.Substring(0, 3) + " " + sBankCode.Substring(3, 3) + " " + sBankCode.Substring(6);
			return sBankCode;
		}

		public static string FormatIban(string sIban)
		{
			sIban = global::Galvira.Sepa.SepaIBAN.Capture(sIban);
			if (global::Galvira.Sepa.SepaIBAN.IsValid(sIban))
			{
				SepaIBAN aIban = new SepaIBAN(sIban);
				// An invalid IBAN comes back in its captured form, not formatted.
				sIban = aIban.Format();
			}
			return sIban;
		}

		public static string FormatBic(string sBic)
		{
			sBic = global::Galvira.Sepa.SepaBIC.Capture(sBic);
			return sBic;
		}

		private static string[] g_vsBundesbankLanderverzeichnis =
		{
			"EUR", "888",
			"USD", "400",
			"JPY", "732",
			"BGN", "068",
			"CZK", "061",
			"DKK", "008",
			"EEK", "053",
			"GBP", "006",
			"HUF", "064",
			"LTL", "055",
			"LVL", "054",
			"PLN", "060",
			"RON", "066",
			"SEK", "030",
			"CHF", "039",
			"NOK", "028",
			"HRK", "092",
			"RUB", "075",
			"TRY", "052",
			"AUD", "800",
			"BRL", "508",
			"CAD", "404",
			"CNY", "720",
			"HKD", "740",
			"IDR", "700",
			"INR", "664",
			"KRW", "728",
			"MXN", "412",
			"MYR", "701",
			"NZD", "804",
			"PHP", "708",
			"SGD", "706",
			"THB", "680",
			"ZAR", "388",
		};
	}
}
