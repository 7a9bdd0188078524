using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Galvira.Swift
{
	/// <summary>
	/// One booking of an MT940/MT942 statement: the field :61: with the field :86: that follows it,
	/// read in the German (DK) structured form "GVC?00text?10primanota?20purpose...?30bank?31acct
	/// ?32name".
	/// </summary>
	public class SwiftStatementLine
	{
		public SwiftStatementLine()
		{
		}

	// field :61: ------------------------------------------------------

		public SwiftDate ValueDate
		{
			get { return m_tValueDate; }
			set { m_tValueDate = value; }
		}

		public SwiftDate EntryDate
		{
			get { return m_tEntryDate; }
			set { m_tEntryDate = value; }
		}

		/// <summary>"C" credit, "D" debit, "RC" reversal of a credit, "RD" reversal of a debit.</summary>
		public string DebitCreditMark
		{
			get { return m_sDebitCreditMark; }
			set { m_sDebitCreditMark = value; }
		}

		/// <summary>A debit or the reversal of a credit takes money from the account.</summary>
		public bool IsDebit
		{
			get { return m_sDebitCreditMark == "D" || m_sDebitCreditMark == "RC" || m_sDebitCreditMark == "ED"; }
		}

		internal bool IsReversal
		{
			get { return m_sDebitCreditMark != null && m_sDebitCreditMark.StartsWith("R"); }
		}

		/// <summary>The amount without sign.</summary>
		public decimal Value
		{
			get { return m_dValue; }
			set { m_dValue = value; }
		}

		/// <summary>The amount, negative for a debit.</summary>
		public decimal DecValue
		{
			get { return IsDebit ? -m_dValue : m_dValue; }
		}

		public string Currency
		{
			get { return m_sCurrency; }
			set { m_sCurrency = value; }
		}

		/// <summary>The amount without sign, with the currency of the statement.</summary>
		public SwiftAmt Amount
		{
			get { return new SwiftAmt(m_dValue, m_sCurrency); }
		}

		/// <summary>Transaction type identification, e.g. "NTRF".</summary>
		public string TranTypeIdCode
		{
			get { return m_sTranTypeIdCode; }
			set { m_sTranTypeIdCode = value; }
		}

		/// <summary>Reference for the account owner (customer reference).</summary>
		public string OwnerRef
		{
			get { return m_sOwnerRef; }
			set { m_sOwnerRef = value; }
		}

		/// <summary>Reference of the account servicing institution.</summary>
		public string BankRef
		{
			get { return m_sBankRef; }
			set { m_sBankRef = value; }
		}

		public string SupplementaryDetails
		{
			get { return m_sSupplementaryDetails; }
			set { m_sSupplementaryDetails = value; }
		}

	// field :86: ------------------------------------------------------

		/// <summary>German transaction code (GVC), e.g. "020".</summary>
		public string ZkaTranCode
		{
			get { return m_sZkaTranCode; }
			set { m_sZkaTranCode = value; }
		}

		public string EntryText
		{
			get { return m_sEntryText; }
			set { m_sEntryText = value; }
		}

		public string PrimaNotaNo
		{
			get { return m_sPrimaNotaNo; }
			set { m_sPrimaNotaNo = value; }
		}

		public string[] PaymtPurpose
		{
			get { return m_vsPaymtPurpose; }
			set { m_vsPaymtPurpose = value; }
		}

		public string PayeePayerBankCode
		{
			get { return m_sPayeePayerBankCode; }
			set { m_sPayeePayerBankCode = value; }
		}

		public string PayeePayerAcctNo
		{
			get { return m_sPayeePayerAcctNo; }
			set { m_sPayeePayerAcctNo = value; }
		}

		public string PayeePayerName1
		{
			get { return m_sPayeePayerName1; }
		}

		public string PayeePayerName2
		{
			get { return m_sPayeePayerName2; }
		}

		/// <summary>Both name lines joined; a new name is split into lines of 27 characters.</summary>
		public string PayeePayerName
		{
			get {
				if (m_sPayeePayerName2 == null) return m_sPayeePayerName1;
				return (m_sPayeePayerName1 ?? "") + m_sPayeePayerName2;
			}
			set {
				m_sPayeePayerName1 = m_sPayeePayerName2 = null;
				if (String.IsNullOrEmpty(value)) return;
				m_sPayeePayerName1 = value.Length > NAMELENGTH ? value.Substring(0, NAMELENGTH) : value;
				if (value.Length > NAMELENGTH) {
					m_sPayeePayerName2 = value.Substring(NAMELENGTH, Math.Min(NAMELENGTH, value.Length - NAMELENGTH));
				}
			}
		}

	// SEPA purpose ----------------------------------------------------

		/// <summary>
		/// The purpose text: the part after "SVWZ+" when the purpose holds SEPA keywords, else the
		/// purpose lines joined by line breaks.
		/// </summary>
		public string SepaPaymtPurpose
		{
			get {
				Dictionary<string, string> vSepa = _GetSepaFields();
				if (vSepa.Count == 0) {
					return (m_vsPaymtPurpose == null) ? null : String.Join(Environment.NewLine, m_vsPaymtPurpose);
				}
				string sPurpose;
				vSepa.TryGetValue("SVWZ", out sPurpose);
				return sPurpose;
			}
		}

		public string EndToEndId
		{
			get { return _GetSepaField("EREF"); }
		}

		public string MandateId
		{
			get { return _GetSepaField("MREF"); }
		}

		public string CreditorId
		{
			get { return _GetSepaField("CRED"); }
		}

		private string _GetSepaField(string sKey)
		{
			string sValue;
			_GetSepaFields().TryGetValue(sKey, out sValue);
			return sValue;
		}

		/// <summary>
		/// The SEPA keywords (EREF+, MREF+, CRED+, SVWZ+ ...) that start purpose lines, each with
		/// its text up to the next keyword; a text may run on over several lines.
		/// </summary>
		private Dictionary<string, string> _GetSepaFields()
		{
			Dictionary<string, string> vFields = new Dictionary<string, string>();
			if (m_vsPaymtPurpose == null) return vFields;
			string sKey = null;
			StringBuilder aValue = new StringBuilder();
			foreach (string sLine in m_vsPaymtPurpose) {
				Match aMatch = g_aSepaKeyRegex.Match(sLine ?? "");
				if (aMatch.Success) {
					if (sKey != null) vFields[sKey] = aValue.ToString().Trim();
					sKey = aMatch.Groups[1].Value;
					aValue.Clear().Append(sLine.Substring(5));
				} else if (sKey != null) {
					aValue.Append(sLine);
				}
			}
			if (sKey != null) vFields[sKey] = aValue.ToString().Trim();
			return vFields;
		}

	// reading and writing ---------------------------------------------

		/// <summary>
		/// Reads the field :61:, e.g. "2001310131DR12,50NTRFNONREF//B1234\nsupplementary details".
		/// </summary>
		internal void Parse61(string sContent)
		{
			string[] vsLines = sContent.Split('\n');
			Match aMatch = g_a61Regex.Match(vsLines[0]);
			if (!aMatch.Success) {
				throw new SwiftException("Invalid statement line: " + vsLines[0]);
			}
			m_tValueDate = SwiftDate.Parse(aMatch.Groups[1].Value, SwiftDateFormat.Short);
			m_tEntryDate = m_tValueDate;
			if (aMatch.Groups[2].Success) {
				// the entry date has no year: take the one nearest to the value date
				int nMonth = Int32.Parse(aMatch.Groups[2].Value.Substring(0, 2));
				int nDay = Int32.Parse(aMatch.Groups[2].Value.Substring(2, 2));
				int nYear = m_tValueDate.Year;
				if (nMonth - m_tValueDate.Month > 6) nYear--;
				else if (m_tValueDate.Month - nMonth > 6) nYear++;
				m_tEntryDate = new SwiftDate(nYear, nMonth, nDay);
			}
			m_sDebitCreditMark = aMatch.Groups[3].Value;
			m_dValue = SwiftAmt.Parse(aMatch.Groups[5].Value);
			m_sTranTypeIdCode = aMatch.Groups[6].Value;
			string sRef = aMatch.Groups[7].Value;
			int nBankRef = sRef.IndexOf("//");
			if (nBankRef >= 0) {
				m_sBankRef = _NullIfEmpty(sRef.Substring(nBankRef + 2));
				sRef = sRef.Substring(0, nBankRef);
			}
			m_sOwnerRef = _NullIfEmpty(sRef);
			if (vsLines.Length > 1) {
				m_sSupplementaryDetails = _NullIfEmpty(String.Join("", vsLines, 1, vsLines.Length - 1));
			}
		}

		/// <summary>
		/// Reads the field :86:, structured ("GVC?00...") or free text.
		/// </summary>
		internal void Parse86(string sContent)
		{
			string sFlat = sContent.Replace("\n", "");
			if (sFlat.Length < 4 || !SwiftCharset.IsNumeric(sFlat.Substring(0, 3))
				|| Char.IsLetterOrDigit(sFlat[3]) || sFlat[3] == ' ') {
				m_vsPaymtPurpose = sContent.Split('\n');
				return;
			}
			m_sZkaTranCode = sFlat.Substring(0, 3);
			List<string> vsPurpose = new List<string>();
			foreach (string sPart in sFlat.Substring(4).Split(sFlat[3])) {
				if (sPart.Length < 2 || !SwiftCharset.IsNumeric(sPart.Substring(0, 2))) continue;
				int nCode = Int32.Parse(sPart.Substring(0, 2));
				string sValue = sPart.Substring(2);
				switch (nCode) {
					case 0: m_sEntryText = _NullIfEmpty(sValue); break;
					case 10: m_sPrimaNotaNo = _NullIfEmpty(sValue); break;
					case 30: m_sPayeePayerBankCode = _NullIfEmpty(sValue); break;
					case 31: m_sPayeePayerAcctNo = _NullIfEmpty(sValue); break;
					case 32: m_sPayeePayerName1 = _NullIfEmpty(sValue); break;
					case 33: m_sPayeePayerName2 = _NullIfEmpty(sValue); break;
					default:
						if ((nCode >= 20 && nCode <= 29) || (nCode >= 60 && nCode <= 63)) {
							vsPurpose.Add(sValue);
						}
						break;
				}
			}
			m_vsPaymtPurpose = vsPurpose.ToArray();
		}

		internal void WriteMT940(SwiftWriter aWriter)
		{
			StringBuilder a61 = new StringBuilder();
			a61.Append(m_tValueDate.ToString(SwiftDateFormat.Short));
			SwiftDate tEntry = m_tEntryDate.IsNull ? m_tValueDate : m_tEntryDate;
			a61.Append(tEntry.ToString(SwiftDateFormat.Short).Substring(2));
			a61.Append(m_sDebitCreditMark ?? (m_dValue < 0 ? "D" : "C"));
			a61.Append(SwiftAmt.Format(Math.Abs(m_dValue), ',', 2));
			a61.Append(m_sTranTypeIdCode ?? "NMSC");
			a61.Append(m_sOwnerRef ?? "NONREF");
			if (m_sBankRef != null) a61.Append("//").Append(m_sBankRef);
			if (m_sSupplementaryDetails != null) a61.Append('\n').Append(m_sSupplementaryDetails);
			aWriter.WriteField("61", a61.ToString());

			StringBuilder a86 = new StringBuilder(m_sZkaTranCode ?? "000");
			_Append86(a86, 0, m_sEntryText);
			_Append86(a86, 10, m_sPrimaNotaNo);
			if (m_vsPaymtPurpose != null) {
				for (int i = 0; i < m_vsPaymtPurpose.Length && i < 14; i++) {
					_Append86(a86, i < 10 ? 20 + i : 50 + i, m_vsPaymtPurpose[i]);
				}
			}
			_Append86(a86, 30, m_sPayeePayerBankCode);
			_Append86(a86, 31, m_sPayeePayerAcctNo);
			_Append86(a86, 32, m_sPayeePayerName1);
			_Append86(a86, 33, m_sPayeePayerName2);
			aWriter.WriteWrappedField("86", a86.ToString());
		}

		private static void _Append86(StringBuilder a86, int nCode, string sValue)
		{
			if (sValue == null) return;
			a86.Append('?').Append(nCode.ToString("D2")).Append(sValue.Replace('?', '.').Replace("\r", "").Replace("\n", " "));
		}

		private static string _NullIfEmpty(string s)
		{
			s = s?.Trim();
			return String.IsNullOrEmpty(s) ? null : s;
		}

	// fields ----------------------------------------------------------

		private const int NAMELENGTH = 27;

		// value date, entry date, mark, funds code, amount, type, reference
		private static readonly Regex g_a61Regex = new Regex(
				@"^(\d{6})(\d{4})?(R?[CD]|E[CD])([A-Z])?(\d[\d,]*)([A-Z][A-Z0-9]{3})(.*)$");
		private static readonly Regex g_aSepaKeyRegex = new Regex(
				@"^(EREF|KREF|MREF|CRED|DEBT|SVWZ|ABWA|ABWE|COAM|OAMT|IBAN)\+");

		private SwiftDate m_tValueDate;
		private SwiftDate m_tEntryDate;
		private string m_sDebitCreditMark;
		private decimal m_dValue;
		private string m_sCurrency;
		private string m_sTranTypeIdCode;
		private string m_sOwnerRef;
		private string m_sBankRef;
		private string m_sSupplementaryDetails;
		private string m_sZkaTranCode;
		private string m_sEntryText;
		private string m_sPrimaNotaNo;
		private string[] m_vsPaymtPurpose;
		private string m_sPayeePayerBankCode;
		private string m_sPayeePayerAcctNo;
		private string m_sPayeePayerName1;
		private string m_sPayeePayerName2;
	}
}
