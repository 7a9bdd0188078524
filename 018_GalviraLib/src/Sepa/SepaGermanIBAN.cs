using System;

namespace Galvira.Sepa
{
	/// <summary>
	/// German IBANs: "DE", two check digits, the 8 digit bank code (BLZ) and the 10 digit account
	/// number. Derives the IBAN from bank code and account number.
	/// </summary>
	public class SepaGermanIBAN
	{
		public SepaGermanIBAN()
		{
		}

		/// <summary>A valid IBAN of German form.</summary>
		public static bool IsValid(string sIBAN)
		{
			sIBAN = SepaIBAN.Capture(sIBAN);
			return sIBAN != null && sIBAN.Length == 22 && sIBAN.StartsWith("DE")
				&& SepaUtil.IsNumeric(sIBAN.Substring(2)) && SepaIBAN.IsValid(sIBAN);
		}

		/// <summary>The bank code of a German IBAN, else null.</summary>
		public static string GetBankCode(string sIBAN)
		{
			sIBAN = SepaIBAN.Capture(sIBAN);
			return IsValid(sIBAN) ? sIBAN.Substring(4, 8) : null;
		}

		/// <summary>The account number of a German IBAN without leading zeros, else null.</summary>
		public static string GetAcctNo(string sIBAN)
		{
			sIBAN = SepaIBAN.Capture(sIBAN);
			if (!IsValid(sIBAN)) return null;
			string sAcctNo = sIBAN.Substring(12).TrimStart('0');
			return (sAcctNo.Length == 0) ? "0" : sAcctNo;
		}

		/// <summary>
		/// The IBAN rule of the bank. Without the Bundesbank rule table every bank follows the
		/// standard rule 0.
		/// </summary>
		public int DetermineRuleID(string sBankCode)
		{
			return STANDARDRULE;
		}

		/// <summary>
		/// Derives IBAN and BIC from bank code and account number by the given rule. The standard
		/// rule gives no BIC; invalid input or an unknown rule gives neither.
		/// </summary>
		public void DetermineIBAN(string sBankCode, string sAcctNo, int nRuleID, out string sIBAN, out string sBIC)
		{
			sIBAN = null;
			sBIC = null;
			if (nRuleID != STANDARDRULE || sBankCode == null || sAcctNo == null
				|| sBankCode.Length != 8 || !SepaUtil.IsNumeric(sBankCode)
				|| sAcctNo.Length > 10 || !SepaUtil.IsNumeric(sAcctNo)) {
				return;
			}
			string sBody = sBankCode + sAcctNo.PadLeft(10, '0');
			sIBAN = "DE" + SepaIBAN.CheckDigits(sBody, "DE") + sBody;
		}

		private const int STANDARDRULE = 0;
	}
}
