using System;
using Galvira.Sepa;

namespace Galvira.Swift
{
	/// <summary>
	/// Conversion of SWIFT MT messages to their ISO 20022 (MX) counterparts, following the DK
	/// mapping of MT940 to camt.053.
	/// </summary>
	public static class SwiftMX
	{
		/// <summary>
		/// The MT940 statement as a camt.053 statement ("Stmt"): account, opening balance (PRCD),
		/// closing balance (CLBD) and one entry with one transaction per booking.
		/// </summary>
		public static SepaStatement Convert(SwiftStatement aStmt)
		{
			if (aStmt == null) return null;
			SepaStatement aSepaStmt = new SepaStatement("Stmt");
			_ConvertAccount(aStmt, aSepaStmt.Account);

			SwiftBalance aOpening = aStmt.OpeningBalance;
			SwiftBalance aClosing = aStmt.ClosingBalance;
			if (aOpening != null) {
				aSepaStmt.Balances.Add(new SepaBalance(aOpening.DecValue, aOpening.Currency,
								aOpening.Date.ToDateTime(), SepaBalanceType.PreviouslyClosedBooked));
				aSepaStmt.FromDateTime = aOpening.Date.ToDateTime();
			}
			if (aClosing != null) {
				aSepaStmt.Balances.Add(new SepaBalance(aClosing.DecValue, aClosing.Currency,
								aClosing.Date.ToDateTime(), SepaBalanceType.ClosingBooked));
				aSepaStmt.ToDateTime = aClosing.Date.ToDateTime();
			}
			foreach (SwiftStatementLine aLine in aStmt) {
				aSepaStmt.Entries.Add(_ConvertLine(aLine));
			}
			return aSepaStmt;
		}

		/// <summary>
		/// Field :25: holds "bank code/account number", possibly with the currency appended, or
		/// an IBAN.
		/// </summary>
		private static void _ConvertAccount(SwiftStatement aStmt, SepaAccount aAccount)
		{
			SwiftBalance aBalance = aStmt.ClosingBalance ?? aStmt.OpeningBalance;
			string sCurrency = (aBalance == null) ? null : aBalance.Currency;
			aAccount.Currency = sCurrency;
			string sId = SepaUtil.Trim(aStmt.AccountIdentification);
			if (sId == null) return;
			if (sCurrency != null && sId.EndsWith(sCurrency) && sId.Length > 3) {
				sId = sId.Substring(0, sId.Length - 3).TrimEnd();
			}
			int nSlash = sId.IndexOf('/');
			if (SepaIBAN.IsValid(sId)) {
				aAccount.IBAN = new SepaIBAN(sId);
			} else if (nSlash > 0) {
				string sBankCode = sId.Substring(0, nSlash);
				string sAcctNo = sId.Substring(nSlash + 1);
				if (SepaBIC.IsValid(sBankCode)) {
					aAccount.Servicer.BIC = new SepaBIC(sBankCode);
				} else {
					aAccount.Servicer.ClearingSystemMemberIdentification = sBankCode;
				}
				if (SepaIBAN.IsValid(sAcctNo)) aAccount.IBAN = new SepaIBAN(sAcctNo);
				else aAccount.OtherId = sAcctNo;
			} else {
				aAccount.OtherId = sId;
			}
		}

		private static SepaStatementEntry _ConvertLine(SwiftStatementLine aLine)
		{
			SepaTransactionDetails aTx = new SepaTransactionDetails();
			SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aTx);
			aEntry.Amount.SetValue(aLine.DecValue);
			aEntry.Amount.Currency = aLine.Currency;
			aEntry.ReversalIndicator = aLine.IsReversal;
			aEntry.BookingDate = (aLine.EntryDate.IsNull ? aLine.ValueDate : aLine.EntryDate).ToDateTime();
			aEntry.ValueDate = aLine.ValueDate.ToDateTime();
			aEntry.AdditionalEntryInformation = aLine.EntryText;
			aEntry.AccountServicerReference = aLine.BankRef;

			// DK form of the proprietary code: transaction type + GVC + primanota
			string sCode = aLine.TranTypeIdCode;
			if (aLine.ZkaTranCode != null) {
				sCode = (sCode ?? "NMSC") + "+" + aLine.ZkaTranCode;
				if (aLine.PrimaNotaNo != null) sCode += "+" + aLine.PrimaNotaNo;
			}
			aEntry.BankTransactionCode = sCode;

			aTx.TransactionAmount.SetValue(aLine.DecValue);
			aTx.TransactionAmount.Currency = aLine.Currency;
			aTx.AccountServicerReference = aLine.BankRef;
			aTx.EndToEndId = aLine.EndToEndId;
			aTx.MandateIdentification = aLine.MandateId;
			aTx.Creditor.CreditorSchemeIdentification = aLine.CreditorId;
			aTx.RemittanceInformation = aLine.SepaPaymtPurpose;

			// the other party pays a credit and receives a debit; a reversal swaps the roles
			bool fOtherIsCreditor = aLine.IsDebit ^ aLine.IsReversal;
			SepaPartyIdentification aParty = fOtherIsCreditor ? aTx.Creditor : aTx.Debtor;
			SepaAccount aAccount = fOtherIsCreditor ? aTx.CreditorAccount : aTx.DebtorAccount;
			SepaFinancialInstitutionIdentification aAgent = fOtherIsCreditor ? aTx.CreditorAgent : aTx.DebtorAgent;
			aParty.Name = aLine.PayeePayerName;
			string sAcctNo = aLine.PayeePayerAcctNo;
			if (SepaIBAN.IsValid(sAcctNo)) aAccount.IBAN = new SepaIBAN(sAcctNo);
			else aAccount.OtherId = sAcctNo;
			string sBankCode = aLine.PayeePayerBankCode;
			if (SepaBIC.IsValid(sBankCode)) aAgent.BIC = new SepaBIC(sBankCode);
			else aAgent.ClearingSystemMemberIdentification = sBankCode;
			return aEntry;
		}
	}
}
