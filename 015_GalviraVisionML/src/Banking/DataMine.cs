/*
 * Holds the pattern searches that the banking algorithms run on line text: creditor references,
 * IBANs, company names, two-decimal amounts, client numbers and invoice numbers. Most methods
 * return every candidate they find. The two number grabbers return only the first candidate that
 * contains a digit, or null. The static constructor builds the IBAN country-code alternation once;
 * every other regex is built per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Galvira.Sepa;

namespace Galvira.VisionML.Banking
{
	/// <summary>
	/// This static class collects various text matching algorithms in one spot to centralize
	/// fine tuning.
	/// </summary>
	public static class DataMine
	{
		//--- Constructor -----

		static DataMine()
		{
			StringBuilder sbCountries = new StringBuilder();
			foreach (SepaIBANSpec aIbanSpec in SepaIBANSpec.Specs)
			{
				if (sbCountries.Length > 0) sbCountries.Append("|");
				sbCountries.Append(aIbanSpec.CountryCode);
			}
			g_sCountryCodes = sbCountries.ToString();
		}

		//--- Methods -----

		public static string[] GrabClientReferences(string sText)
		{
			if (String.IsNullOrEmpty(sText)) return new string[0];

			List<string> vRefs = new List<string>();
			sText = VisionUtil.Squeeze(sText);

			// Find creditor references.
			// Format: "Rechnungsnr.: 'RF00RNN202102092141641509'\n'RF00RNN202102092161641519'"
			Regex aRegReference = new Regex(@"RF\d{2}");
			for (Match aMatchRef = aRegReference.Match(sText); aMatchRef.Success; aMatchRef = aMatchRef.NextMatch())
			{
				string sInitializer = aMatchRef.Value;
				int nBegin = aMatchRef.Index + aMatchRef.Value.Length;
				// Collects up to 26 letters or digits after the RF prefix and check digits,
				// stopping at the first other character. A hit at the very end of the text leaves
				// nEnd below nBegin, so the suffix stays empty.
				int nEnd = Math.Min(nBegin + 25, sText.Length - 1);
				string sSuffix = string.Empty;

				for (int x = nBegin; x <= nEnd; x++)
				{
					char ch = sText[x];
					if (!Char.IsLetterOrDigit(ch)) break;
					sSuffix += ch.ToString();
				}//for

				// Tests each prefix of the suffix, from longest down to two characters, and adds
				// every one SepaRF accepts, so one RF hit can yield several references; for
				// example "RF18ABC" tries RF18ABC, then RF18AB.
				for (int x = sSuffix.Length; x > 1; x--)
				{
					string sSuffixX = sSuffix.Substring(0, x);
					string sReference = sInitializer + sSuffixX;

					if (SepaRF.IsValid(sReference))
					{
						vRefs.Add(sReference);
					}
				}//for
			}//for

			return vRefs.ToArray();
		}//GrabClientReferences

		public static string[] GrabIBANs(string sText)
		{
			sText = VisionUtil.Squeeze(sText);
			if (sText == null) return null;

			List<string> vIbans = new List<string>();
			Regex regex = new Regex(@"(" + g_sCountryCodes + @")\d{2}");

			for (Match aMatch0 = regex.Match(sText); aMatch0.Success; aMatch0 = aMatch0.NextMatch())
			{
				string sLead = aMatch0.Groups[1].Value;
				int vpos = aMatch0.Index;
				SepaIBANSpec aSpec = SepaIBANSpec.Find(sLead);
				if ((object)aSpec != null)
				{
					int nLength = aSpec.Length;
					// The candidate is the spec's fixed number of characters from the match start.
					// It must fit in the text, pass the IBAN validity check and not be listed
					// already.
					if (vpos + nLength <= sText.Length)
					{
						string sValue = sText.Substring(vpos, nLength);
						if (SepaIBAN.IsValid(sValue) && !vIbans.Contains(sValue))
						{
							vIbans.Add(sValue);
						}
					}
				}
			}//for

			return vIbans.ToArray();
		}//GrabIBANs

		public static string[] GetCompanyNames(string sLineText)
		{
			List<string> vCompanyNames = new List<string>();
			if (String.IsNullOrEmpty(sLineText)) return new string[0];

			// The pattern is anchored to the start of the text without multiline mode, so this
			// loop yields at most one name.
			for (Match aMatchCompany = PaymentRegexHelper.CompanyNameRegex.Match(sLineText); aMatchCompany.Success; aMatchCompany = aMatchCompany.NextMatch())
			{
				vCompanyNames.Add(aMatchCompany.Value);
			}
			return vCompanyNames.ToArray();
		}

		public static Decimal[] GetAmountsWith2DP(string sInputText)
		{
			List<Decimal> vDecimals = new List<decimal>();

			// All four patterns run over the whole text and append independently, so one amount
			// can appear twice; "€ 12,50" is caught by both the euro-left and the remaining-values
			// pattern.
			_DoReg(@"(?:€|\bEURO?)[ +-]*(\d{1,3}(?:[.,]\d{3})*[.,]\d{2})(?:[^\d.,]|$)", "_GetAmounts.EuroLeft");
			_DoReg(@"[ +-]*(\d{1,3}(?:[.,]\d{3})*[.,]\d{2})(?:[^\d.,]|$)(?:€|\bEURO?)", "_GetAmounts.EuroRight");
			// The lookahead rejects an amount followed by a percent sign, or by a dot.
			_DoReg(@"[ +-]*(\b\d{1,3}(?:[.,]\d{3})*[.,]\d{2}\b)(?!%|\s%|\s\s%|\.)", "_GetAmounts.RemainingValues");
			// Catches four-digit amounts such as 1234,56 that have no thousands separator, which
			// the \d{1,3} patterns above miss because no word boundary comes before the 2 or the
			// 3.
			_DoReg(@"[ +-]*(\b\d{4}[.,]\d{2}\b)", "_GetAmounts.4digits");

			void _DoReg(string sRegExLocal, string sName)
			{
				Regex regexUptoNRow = new Regex(sRegExLocal, RegexOptions.IgnoreCase);
				for (Match aMatch = regexUptoNRow.Match(sInputText); aMatch.Success; aMatch = aMatch.NextMatch())
				{
					if (aMatch.Groups != null && aMatch.Groups.Count >= 1)
					{
						decimal nAmount;
						// Every dot and comma is stripped and the integer is divided by 100, which
						// relies on exactly two digits after the last separator: 1.234,56 becomes
						// 123456 and then 1234.56.
						nAmount = Decimal.Parse(aMatch.Groups[1].Value.Replace(".", "").Replace(",", ""));
						nAmount /= 100;
						vDecimals.Add(nAmount);
					}//if
				}//for
			}//_DoReg

			return vDecimals.ToArray();
		}

		public static string GrabClientNumber(string sInputText)
		{
			return RegExWithAtLeastOneDigit(@"\bKUNDEN?(?:[ \-]?NR\.?|[ \-]?NUMMER)?[ ]*(?::\s*|\s+)([A-Z0-9#][A-Z0-9\-\/]+)", sInputText, 1);
		}

		public static string GrabInvoiceNumber(string sInputText)
		{
			string sInvoiceNo = RegExWithAtLeastOneDigit(@"\bRECHNUNGS?(?:[ \-]?NR\.?|[ \-]?NUMMER)[ ]*(?::\s*|\s+)([A-Z0-9#][A-Z0-9\-\/]+)", sInputText, 1);
			string sFallback = @"\bRECHNUNG[ ]*(?::[ ]*|[ ]+)([A-Z0-9#][A-Z0-9\-\/]+)";
			if (String.IsNullOrEmpty(sInvoiceNo))
			{
				sInvoiceNo = RegExWithAtLeastOneDigit(sFallback, sInputText, 1);
			}
			return sInvoiceNo;
		}

		private static string RegExWithAtLeastOneDigit(string sRegEx, string sInputText, int nGroupMatch = -1)
		{
			Regex regex = new Regex(sRegEx, RegexOptions.IgnoreCase);
			// Returns the first captured value that holds at least one digit, skipping tokens made
			// only of letters; returns null when no match qualifies.
			for (Match aMatch = regex.Match(sInputText); aMatch.Success; aMatch = aMatch.NextMatch())
			{
				string sValue = aMatch.Value;
				if (nGroupMatch > 0)
				{
					if (aMatch.Groups == null || aMatch.Groups.Count < nGroupMatch) continue;
					sValue = aMatch.Groups[nGroupMatch].Value;
				}//if

				if (!String.IsNullOrWhiteSpace(sValue))
				{
					foreach (char ch in sValue)
					{
						if (Char.IsDigit(ch))
						{
							return sValue;
						}//if
					}//foreach
				}//if
			}//for
			return null;
		}

		//--- Member Variables -----
		static string g_sCountryCodes;

	}//class DataMine

}//namespace
