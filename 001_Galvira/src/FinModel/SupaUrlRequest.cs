using System;

using Galvira.Sepa;
using Galvira.Supa;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// A supa: link that asks the wallet to pay a record or to import it, e.g.
	/// "supa:Remitt?RmtdNm=Max%20Muster&amp;RmtdAcctIBAN=DE02...&amp;Amt=12.50". The record type is
	/// the path of the link; the fields are those of SupaRecordUri.
	/// </summary>
	public class SupaUrlRequest
	{
		private SupaRecordUri m_aRecordUri;

		public SupaUrlRequest(Uri aUri, SupaRecordUriAction nAction)
		{
			m_aRecordUri = new SupaRecordUri(aUri);
			Action = nAction;
			string sPath = aUri.AbsolutePath.Trim('/');
			RecordType = Enum.TryParse(sPath, true, out SupaRecordType nType) ? nType : SupaRecordType.Remitt;
		}

		public SupaRecordUriAction Action { get; }
		public SupaRecordType RecordType { get; }

		/// <summary>
		/// A SEPA transfer to the party of the link.
		/// </summary>
		public AcctPaymt GetPaymt(Model aModel)
		{
			AcctPaymt aPaymt = new AcctPaymt(aModel);
			aPaymt.Class = PaymtClass.SEPA;
			aPaymt.Debit = true;
			_FillPaymt(aPaymt);
			return aPaymt;
		}

		public Payee GetPayee(Model aModel)
		{
			Payee aPayee = new Payee(aModel);
			aPayee.Name = m_aRecordUri.GetValue("RmtdNm");
			aPayee.IBAN = SepaIBAN.Capture(m_aRecordUri.GetValue("RmtdAcctIBAN"));
			aPayee.BIC = m_aRecordUri.GetValue("RmtdAcctBIC");
			aPayee.Amount = m_aRecordUri.GetDecimal("Amt");
			aPayee.CurrencyCode = m_aRecordUri.GetValue("AmtCcy") ?? "EUR";
			aPayee.PaymtPurpose = new SwiftTextLines(m_aRecordUri.GetValue("RmtInf"));
			return aPayee;
		}

		/// <summary>
		/// A booking on the wallet's account of the link's IBAN; null if the wallet has none.
		/// </summary>
		public AcctStmtEntry GetStmtEntry(Model aModel)
		{
			Acct aAcct = aModel.Accts.FindAcct(SepaIBAN.Capture(m_aRecordUri.GetValue("AcctIBAN")), null, null, AcctTypes.Stmt);
			if (aAcct == null)
				return null;
			decimal dAmount = m_aRecordUri.GetDecimal("Amt");
			AcctStmtEntry aEntry = new AcctStmtEntry(aAcct, dAmount < 0);
			_FillPaymt(aEntry);
			aEntry.Amount = Math.Abs(dAmount);
			return aEntry;
		}

		/// <summary>
		/// A sales invoice to the party of the link.
		/// </summary>
		public Invoice GetInvoice(Model aModel)
		{
			Invoice aInvoice = new Invoice(aModel, InvoiceType.Receivable);
			aInvoice.Name = m_aRecordUri.GetValue("RmtdNm");
			aInvoice.InvoiceNumber = m_aRecordUri.GetValue("RmtInf");
			aInvoice.Amount = m_aRecordUri.GetDecimal("Amt");
			aInvoice.CurrencyCode = m_aRecordUri.GetValue("AmtCcy") ?? "EUR";
			return aInvoice;
		}

		private void _FillPaymt(Paymt aPaymt)
		{
			aPaymt.PayeePayerName = m_aRecordUri.GetValue("RmtdNm");
			aPaymt.PayeePayerAcctNo = SepaIBAN.Capture(m_aRecordUri.GetValue("RmtdAcctIBAN"));
			aPaymt.PayeePayerBankCode = m_aRecordUri.GetValue("RmtdAcctBIC");
			aPaymt.Amount = m_aRecordUri.GetDecimal("Amt");
			aPaymt.CurrencyCode = m_aRecordUri.GetValue("AmtCcy") ?? "EUR";
			aPaymt.EndToEndId = m_aRecordUri.GetValue("EndToEndId");
			aPaymt.PaymtPurpose = new SwiftTextLines(m_aRecordUri.GetValue("RmtInf"));
		}
	}
}
