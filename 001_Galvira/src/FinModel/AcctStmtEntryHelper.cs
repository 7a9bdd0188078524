/*
 * Translates transaction types of account statement entries between AcctStmtEntryTranCode and the
 * codes a statement line carries: three-letter type codes, four-character identification codes and
 * three-digit ZKA/GVC numbers. SetTranCodeInStmtLine writes all three codes onto a
 * SwiftStatementLine. GetTranCodeFromStmtLine reads a type back, trying the numeric code first and
 * the identification code second. GetTransactionText turns a type into localized display text. All
 * members are static, and the two arrays are filled once by static initialisers.
 */
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	public class AcctStmtEntryHelper
	{
		/// <summary>
		/// GetTransactionText indexes this array by the integer value of AcctStmtEntryTranCode, so
		/// entry order must follow the enum's numbering.
		/// </summary>
		public static readonly string[] TransactionTexts = 
		{
			Txt.Get("AcctStmtEntry_Other"),
			Txt.Get("AcctStmtEntry_Remittance"),
			Txt.Get("AcctStmtEntry_Debit"),
			Txt.Get("AcctStmtEntry_WithdrawDeposit"),
			Txt.Get("AcctStmtEntry_Check"),
			Txt.Get("AcctStmtEntry_StandingOrder"),
			Txt.Get("AcctStmtEntry_Reversal"),
			Txt.Get("AcctStmtEntry_Charges"),
			Txt.Get("AcctStmtEntry_CashManagement")
		};

		/// <summary>
		/// Matching is case-sensitive, and several codes share a type: DDT and COL give Debit, and
		/// CHK, ECK and TCK give Check. Null, unknown codes and MSC give Other.
		/// </summary>
		public static AcctStmtEntryTranCode ToTranCode(string sTranCode)
		{
			switch (sTranCode)
			{
			case "TRF":
				return AcctStmtEntryTranCode.Remittance;
			case "DDT":
			case "COL":
				return AcctStmtEntryTranCode.Debit;
			case "CLR":
				return AcctStmtEntryTranCode.WithdrawDeposit;
			case "CHK":
			case "ECK":
			case "TCK":
				return AcctStmtEntryTranCode.Check;
			case "STO":
				return AcctStmtEntryTranCode.StandingOrder;
			case "RTI":
				return AcctStmtEntryTranCode.Reversal;
			case "CHG":
				return AcctStmtEntryTranCode.Charges;
			case "CMI":
				return AcctStmtEntryTranCode.CashManagement;
			}
			return AcctStmtEntryTranCode.Other;
		}

		/// <summary>
		/// For each named type this returns the first code of its group, so
		/// ToTranCode(FromTranCode(t)) gives t again, while COL, ECK and TCK come back as DDT and
		/// CHK. Other and any unlisted value give MSC, which ToTranCode maps back to Other.
		/// </summary>
		public static string FromTranCode(AcctStmtEntryTranCode nTranCode)
		{
			switch (nTranCode)
			{
			case AcctStmtEntryTranCode.Remittance:
				return "TRF";
			case AcctStmtEntryTranCode.Debit:
				return "DDT";
			case AcctStmtEntryTranCode.WithdrawDeposit:
				return "CLR";
			case AcctStmtEntryTranCode.Check:
				return "CHK";
			case AcctStmtEntryTranCode.StandingOrder:
				return "STO";
			case AcctStmtEntryTranCode.Reversal:
				return "RTI";
			case AcctStmtEntryTranCode.Charges:
				return "CHG";
			case AcctStmtEntryTranCode.CashManagement:
				return "CMI";
			}
			return "MSC";
		}

		/// <summary>
		/// The first value is for debits and the second for credits; for example, Remittance gives
		/// 020 when fDebit is true and 051 otherwise. Reversal, Charges and CashManagement use one
		/// code for both sides. SetTranCodeInStmtLine hardcodes the same numbers, so a change here
		/// must be made there too.
		/// </summary>
		public static string TranCodeToGVC(AcctStmtEntryTranCode nTranCode, bool fDebit)
		{
			switch (nTranCode)
			{
				case AcctStmtEntryTranCode.Remittance:
					return fDebit ? "020" : "051";
				case AcctStmtEntryTranCode.Debit:
					return fDebit ? "005" : "071";
				case AcctStmtEntryTranCode.WithdrawDeposit:
					return fDebit ? "083" : "082";
				case AcctStmtEntryTranCode.Check:
					return fDebit ? "074" : "070";
				case AcctStmtEntryTranCode.StandingOrder:
					return fDebit ? "008" : "052";
				case AcctStmtEntryTranCode.Reversal:
					return "899";
				case AcctStmtEntryTranCode.Charges:
					return "808";
				case AcctStmtEntryTranCode.CashManagement:
					return "820";
				default:
					return "835";
			}
		}

		/// <summary>
		/// fExpense selects the debit branch. The mark is set before the switch because only
		/// Reversal overwrites it, and it does so with the other side's reversal mark: RC for
		/// expenses and RD for income.
		/// </summary>
		public static void SetTranCodeInStmtLine(SwiftStatementLine aStmtLine, AcctStmtEntryTranCode nTranCode, bool fExpense)
		{
			if (fExpense)
			{
				aStmtLine.DebitCreditMark = "D";
				switch (nTranCode)
				{
				// The identification code is N plus FromTranCode's code, except that
				// WithdrawDeposit gets NMSC and CashManagement gets NTRF. Reading such a line back
				// therefore depends on its ZKA code, which is tried first.
				case AcctStmtEntryTranCode.Other:
				default:
					aStmtLine.ZkaTranCode = "835";
					aStmtLine.TranTypeIdCode = "NMSC";
					break;
				case AcctStmtEntryTranCode.Remittance:
					aStmtLine.ZkaTranCode = "020";
					aStmtLine.TranTypeIdCode = "NTRF";
					break;
				case AcctStmtEntryTranCode.Debit:
					aStmtLine.ZkaTranCode = "005";
					aStmtLine.TranTypeIdCode = "NDDT";
					break;
				case AcctStmtEntryTranCode.WithdrawDeposit:
					aStmtLine.ZkaTranCode = "083";
					aStmtLine.TranTypeIdCode = "NMSC";
					break;
				case AcctStmtEntryTranCode.Check:
					aStmtLine.ZkaTranCode = "074";
					aStmtLine.TranTypeIdCode = "NCHK";
					break;
				case AcctStmtEntryTranCode.StandingOrder:
					aStmtLine.ZkaTranCode = "008";
					aStmtLine.TranTypeIdCode = "NSTO";
					break;
				case AcctStmtEntryTranCode.Reversal:
					aStmtLine.ZkaTranCode = "899";
					aStmtLine.TranTypeIdCode = "NRTI";
					aStmtLine.DebitCreditMark = "RC";
					break;
				case AcctStmtEntryTranCode.Charges:
					aStmtLine.ZkaTranCode = "808";
					aStmtLine.TranTypeIdCode = "NCHG";
					break;
				case AcctStmtEntryTranCode.CashManagement:
					aStmtLine.ZkaTranCode = "820";
					aStmtLine.TranTypeIdCode = "NTRF";
					break;
				}
			}
			else
			{
				aStmtLine.DebitCreditMark = "C";
				switch (nTranCode)
				{
				case AcctStmtEntryTranCode.Other:
				default:
					aStmtLine.ZkaTranCode = "835";
					aStmtLine.TranTypeIdCode = "NMSC";
					break;
				case AcctStmtEntryTranCode.Remittance:
					aStmtLine.ZkaTranCode = "051";
					aStmtLine.TranTypeIdCode = "NTRF";
					break;
				case AcctStmtEntryTranCode.Debit:
					aStmtLine.ZkaTranCode = "071";
					aStmtLine.TranTypeIdCode = "NDDT";
					break;
				case AcctStmtEntryTranCode.WithdrawDeposit:
					aStmtLine.ZkaTranCode = "082";
					aStmtLine.TranTypeIdCode = "NMSC";
					break;
				case AcctStmtEntryTranCode.Check:
					aStmtLine.ZkaTranCode = "070";
					aStmtLine.TranTypeIdCode = "NCHK";
					break;
				case AcctStmtEntryTranCode.StandingOrder:
					aStmtLine.ZkaTranCode = "052";
					aStmtLine.TranTypeIdCode = "NSTO";
					break;
				case AcctStmtEntryTranCode.Reversal:
					aStmtLine.ZkaTranCode = "899";
					aStmtLine.TranTypeIdCode = "NRTI";
					aStmtLine.DebitCreditMark = "RD";
					break;
				case AcctStmtEntryTranCode.Charges:
					aStmtLine.ZkaTranCode = "808";
					aStmtLine.TranTypeIdCode = "NCHG";
					break;
				case AcctStmtEntryTranCode.CashManagement:
					aStmtLine.ZkaTranCode = "820";
					aStmtLine.TranTypeIdCode = "NTRF";
					break;
				}
			}
		}

		public static AcctStmtEntryTranCode GetTranCodeFromStmtLine(SwiftStatementLine aStmtLine)
		{
			return GetTranCodeFromStmtLine(aStmtLine.ZkaTranCode, aStmtLine.TranTypeIdCode);
		}

		/// <summary>
		/// The identification code is used only when the ZKA code yields Other, and only if it has
		/// four characters and starts with N or F; its last three letters then go through
		/// ToTranCode. Example: ZKA 835 is neither below 200 nor 820, so it gives Other, and NCHK
		/// then yields Check. A ZKA code that maps to a type wins over a conflicting identification
		/// code.
		/// </summary>
		public static AcctStmtEntryTranCode GetTranCodeFromStmtLine(string sZkaTranCode, string sTranTypeIdCode)
		{
			AcctStmtEntryTranCode nTranCode = AcctStmtEntryTranCode.Other;

			nTranCode = GetTranCodeFromZkaTranCode(sZkaTranCode);
			if (nTranCode == AcctStmtEntryTranCode.Other)
			{
				if (sTranTypeIdCode != null && sTranTypeIdCode.Length == 4)
				{
					if (sTranTypeIdCode[0] == 'N' || sTranTypeIdCode[0] == 'F')
					{
						nTranCode = ToTranCode(sTranTypeIdCode.Substring(1));
					}
				}
			}
			return nTranCode;
		}

		public static AcctStmtEntryTranCode GetTranCodeFromZkaTranCode(string sZkaTranCode)
		{
			AcctStmtEntryTranCode nTranCode = AcctStmtEntryTranCode.Other;

			// Only three-character strings are parsed, so 20 written without its leading zero
			// yields Other.
			if (sZkaTranCode != null && sZkaTranCode.Length == 3)
			{
				int n = Model.ParseInt(sZkaTranCode);
				// Values from 0 to 199 are looked up in the table, where 255 means no mapping. Above
				// that, only 820 is recognised.
				if (n >= 0 && n < 200 && n < g_vbZkaTranCodeToStmtEntryTranCode.Length)
				{
					// Codes past the end of the table give Other.
					byte vb = g_vbZkaTranCodeToStmtEntryTranCode[n];
					if (vb != 255)
					{
						nTranCode = (AcctStmtEntryTranCode) vb;
					}
				}
				else if (n == 820)
				{
					nTranCode = AcctStmtEntryTranCode.CashManagement;
				}
			}
			return nTranCode;
		}

		public static string GetTransactionText(AcctStmtEntryTranCode nTranCode)
		{
			int n = (int) nTranCode;
			// Values outside the array, including negative ones, fall back to the first text.
			if (n >= 0 && n < TransactionTexts.Length)
			{
				return TransactionTexts[n];
			}
			return TransactionTexts[0];
		}

		/// <summary>
		/// Indexed by the numeric ZKA code. Each byte other than 255 is cast straight to
		/// AcctStmtEntryTranCode, so the table is tied to the enum's numbering.
		/// </summary>
		private static readonly byte[] g_vbZkaTranCodeToStmtEntryTranCode =
		{
			255, 4, 4, 4, 2, 2, 2, 255, 5, 6, 6, 4, 4, 1, 4, 1, 255, 1, 1, 1, 1, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 1, 5, 1, 1, 255, 1, 255, 1, 6, 255, 255, 255, 1, 255, 1, 4, 1, 1, 1, 4, 

			2, 4, 4, 4, 4, 1, 1, 1, 1, 1, 1, 3, 3, 1, 255, 255, 1, 1, 1, 1, 1, 1, 4, 4, 255, 8, 8, 255, 255, 255, 255, 255, 255, 255, 2, 255, 255, 255, 6, 255, 255, 255, 255, 255, 255, 1, 255, 255, 255, 255, 255, 

			255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 6, 255, 255, 255, 255, 255, 255, 1, 255, 255, 255, 255, 

			2, 255, 255, 255, 255, 255, 1, 255, 255, 255, 2, 255, 255, 255, 255, 255, 255, 255, 255, 255, 1, 2, 6, 1, 2, 255, 255, 255, 255,
		};
	}
}
