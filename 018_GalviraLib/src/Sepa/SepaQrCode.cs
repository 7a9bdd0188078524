using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Galvira.Sepa
{
	/// <summary>
	/// Character sets of the EPC QR code, by their code in the payload.
	/// </summary>
	public enum SepaQrCodeCharacterSet
	{
		UTF8 = 1
	}

	/// <summary>
	/// The payload of the EPC QR code for SEPA credit transfers ("GiroCode", EPC069-12): lines
	/// "BCD", version, character set, "SCT", BIC, name, IBAN, amount, purpose, creditor reference,
	/// remittance text.
	/// </summary>
	public class SepaQrCode
	{
		public SepaQrCode()
		{
		}

		/// <summary>The payment of a QR code text, or null when it is no valid EPC QR code.</summary>
		public static SepaQrCode TryParse(string sData)
		{
			if (sData == null) return null;
			string[] vsLines = sData.Replace("\r\n", "\n").Split('\n');
			if (vsLines.Length < 7 || vsLines[0].Trim() != "BCD" || vsLines[3].Trim() != "SCT") return null;
			string sVersion = vsLines[1].Trim();
			if (sVersion != "001" && sVersion != "002") return null;

			SepaQrCode aCode = new SepaQrCode();
			string sBIC = SepaUtil.Trim(vsLines[4]);
			aCode.m_aBeneficiaryBIC = SepaBIC.TryCapture(sBIC);
			if (aCode.m_aBeneficiaryBIC.IsNull && (sBIC != null || sVersion == "001")) return null;
			aCode.m_sBeneficiaryName = SepaUtil.Trim(vsLines[5]);
			aCode.m_aBeneficiaryIBAN = SepaIBAN.TryCapture(vsLines[6]);
			if (aCode.m_sBeneficiaryName == null || aCode.m_aBeneficiaryIBAN.IsNull) return null;

			string sAmount = (vsLines.Length > 7) ? SepaUtil.Trim(vsLines[7]) : null;
			if (sAmount != null) {
				decimal dAmount;
				if (sAmount.Length < 4 || !SepaUtil.IsValidCurrencyCode(sAmount.Substring(0, 3))
					|| !Decimal.TryParse(sAmount.Substring(3), NumberStyles.AllowDecimalPoint,
										CultureInfo.InvariantCulture, out dAmount)) {
					return null;
				}
				aCode.m_sCurrency = sAmount.Substring(0, 3);
				aCode.m_dAmount = dAmount;
			}
			aCode.m_sPurposeCode = _Line(vsLines, 8);
			aCode.m_sCreditorReferenceInformation = _Line(vsLines, 9);
			aCode.m_sRemittanceInformation = _Line(vsLines, 10);
			return aCode;
		}

		public SepaBIC BeneficiaryBIC
		{
			get { return m_aBeneficiaryBIC; }
			set { m_aBeneficiaryBIC = value ?? SepaBIC.NullBIC; }
		}

		public SepaIBAN BeneficiaryIBAN
		{
			get { return m_aBeneficiaryIBAN; }
			set { m_aBeneficiaryIBAN = value ?? SepaIBAN.NullIBAN; }
		}

		public string BeneficiaryName
		{
			get { return m_sBeneficiaryName; }
			set { m_sBeneficiaryName = value; }
		}

		/// <summary>The amount; 0 when the code leaves it to the payer.</summary>
		public decimal Amount
		{
			get { return m_dAmount; }
		}

		public string Currency
		{
			get { return m_sCurrency; }
		}

		public string CreditorReferenceInformation
		{
			get { return m_sCreditorReferenceInformation; }
		}

		public string RemittanceInformation
		{
			get { return m_sRemittanceInformation; }
		}

		/// <summary>The QR code text of this payment (version 002).</summary>
		public string Create(SepaQrCodeCharacterSet nCharacterSet)
		{
			List<string> vsLines = new List<string> {
				"BCD", "002", ((int)nCharacterSet).ToString(CultureInfo.InvariantCulture), "SCT",
				m_aBeneficiaryBIC.BIC ?? "",
				m_sBeneficiaryName ?? "",
				m_aBeneficiaryIBAN.IBAN ?? "",
				(m_dAmount > 0) ? (m_sCurrency ?? "EUR") + m_dAmount.ToString("0.00", CultureInfo.InvariantCulture) : "",
				m_sPurposeCode ?? "",
				m_sCreditorReferenceInformation ?? "",
				m_sRemittanceInformation ?? ""
			};
			while (vsLines[vsLines.Count - 1].Length == 0) {
				vsLines.RemoveAt(vsLines.Count - 1);
			}
			return String.Join("\n", vsLines);
		}

		private static string _Line(string[] vsLines, int nIndex)
		{
			return (nIndex < vsLines.Length) ? SepaUtil.Trim(vsLines[nIndex]) : null;
		}

		private SepaBIC m_aBeneficiaryBIC = SepaBIC.NullBIC;
		private SepaIBAN m_aBeneficiaryIBAN = SepaIBAN.NullIBAN;
		private string m_sBeneficiaryName;
		private decimal m_dAmount;
		private string m_sCurrency;
		private string m_sPurposeCode;
		private string m_sCreditorReferenceInformation;
		private string m_sRemittanceInformation;
	}
}
