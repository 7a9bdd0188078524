using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Balance and limit of a credit card (DKKKS).
	/// </summary>
	public class FinCreditCardBal : FinOrder
	{
		internal FinCreditCardBal(FinSegment aOrderSegment)
			: base(aOrderSegment, "FinCreditCardBal")
		{
		}

		public SwiftBalance Balance
		{
			get { return m_aBalance; }
		}

		public SwiftAmt LimitAmt
		{
			get { return m_aLimitAmt; }
		}

		/// <summary>
		/// DIKKS: account, card number, balance (credit/debit, value, currency, date), limit.
		/// </summary>
		protected override void OnExecuteComplete()
		{
			FinSegment aDIKKS = ResponseSegments.FindSegment("DIKKS", 0);
			if (aDIKKS != null)
			{
				m_aBalance = aDIKKS.GetBalance(4, 1);
				m_aLimitAmt = aDIKKS.GetAmount(5, 1);
			}
		}

		private SwiftBalance m_aBalance;
		private SwiftAmt m_aLimitAmt = SwiftAmt.NullAmt;
	}

	public class FinCreditCardBalBuilder : FinOrderBuilder
	{
		public FinCreditCardBalBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.CreditCard)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("DKKKS", "DIKKSS", 1, 220) });
		}

		/// <param name="aOrderAcct">Account of the card.</param>
		/// <param name="sCardID">Card number.</param>
		public FinCreditCardBal Build(FinAcct aOrderAcct, string sCardID)
		{
			FinSegment aSegment = BuildOrderSegment(aOrderAcct);
			aSegment.SetStringElement(3, 1, sCardID);
			return new FinCreditCardBal(aSegment);
		}
	}

	/// <summary>
	/// One card transaction of DIKKU.
	/// </summary>
	public class FinCreditCardMvmt
	{
		/// <summary>
		/// Reads a transaction group: card number, receipt, booking and value date, original
		/// amount (value, currency, credit/debit), booked amount (value, currency,
		/// credit/debit), text, foreign and cash charge information.
		/// </summary>
		internal FinCreditCardMvmt(FinSegment aDIKKU, int nDEG)
		{
			m_tReceiptDate = aDIKKU.GetDateElement(nDEG, 2);
			m_tBookingDate = aDIKKU.GetDateElement(nDEG, 3);
			m_tValueDate = aDIKKU.GetDateElement(nDEG, 4);
			m_aOriginalAmount = _Amount(aDIKKU, nDEG, 5);
			m_aBookedAmount = _Amount(aDIKKU, nDEG, 8);
			m_sTransactionText = aDIKKU.GetStringElement(nDEG, 11);
			m_sForeignChargeInfo = aDIKKU.GetStringElement(nDEG, 12);
			m_sCashChargeInfo = aDIKKU.GetStringElement(nDEG, 13);
		}

		public SwiftDate ReceiptDate
		{
			get { return m_tReceiptDate; }
		}

		public SwiftDate BookingDate
		{
			get { return m_tBookingDate; }
		}

		public SwiftDate ValueDate
		{
			get { return m_tValueDate; }
		}

		public SwiftAmt OriginalAmount
		{
			get { return m_aOriginalAmount; }
		}

		/// <summary>
		/// The booked amount, negative for a debit.
		/// </summary>
		public SwiftAmt BookedAmount
		{
			get { return m_aBookedAmount; }
		}

		public string TransactionText
		{
			get { return m_sTransactionText; }
		}

		public string ForeignChargeInfo
		{
			get { return m_sForeignChargeInfo; }
		}

		public string CashChargeInfo
		{
			get { return m_sCashChargeInfo; }
		}

		private static SwiftAmt _Amount(FinSegment aSegment, int nDEG, int nGD)
		{
			SwiftAmt aAmt = aSegment.GetAmount(nDEG, nGD);
			if (!aAmt.IsNull && aSegment.GetStringElement(nDEG, nGD + 2) == "D")
				aAmt = new SwiftAmt(-aAmt.Value, aAmt.Currency);
			return aAmt;
		}

		private SwiftDate m_tReceiptDate;
		private SwiftDate m_tBookingDate;
		private SwiftDate m_tValueDate;
		private SwiftAmt m_aOriginalAmount;
		private SwiftAmt m_aBookedAmount;
		private string m_sTransactionText;
		private string m_sForeignChargeInfo;
		private string m_sCashChargeInfo;
	}

	/// <summary>
	/// Transactions of a credit card (DKKKU).
	/// </summary>
	public class FinCreditCardMvmts : FinOrder
	{
		internal FinCreditCardMvmts(FinSegment aOrderSegment)
			: base(aOrderSegment, "FinCreditCardMvmts")
		{
		}

		public SwiftBalance Balance
		{
			get { return m_aBalance; }
		}

		public IEnumerable<FinCreditCardMvmt> CreditCardMvmts
		{
			get { return m_vMvmts; }
		}

		protected override bool InsertScrollRef(string sScrollRef)
		{
			OrderSegment.SetStringElement(7, 1, sScrollRef);
			return true;
		}

		/// <summary>
		/// DIKKU: account, card number, balance, then one group per transaction.
		/// </summary>
		protected override void OnExecuteComplete()
		{
			m_vMvmts.Clear();
			foreach (FinSegment aDIKKU in ResponseSegments)
			{
				if (aDIKKU.Type != "DIKKU")
					continue;
				m_aBalance = aDIKKU.GetBalance(4, 1);
				for (int nDEG = 5; nDEG <= aDIKKU.MaxDEG; nDEG++)
					m_vMvmts.Add(new FinCreditCardMvmt(aDIKKU, nDEG));
			}
		}

		private SwiftBalance m_aBalance;
		private List<FinCreditCardMvmt> m_vMvmts = new List<FinCreditCardMvmt>();
	}

	public class FinCreditCardMvmtsBuilder : FinOrderBuilder
	{
		public FinCreditCardMvmtsBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.CreditCard)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("DKKKU", "DIKKUS", 2, 220),
				new FinOrderSegmentInfo("DKKKU", "DIKKUS", 1, 220) });
		}

		/// <param name="aOrderAcct">Account of the card.</param>
		/// <param name="sCardID">Card number.</param>
		/// <param name="tFromDate">First day, or the null date.</param>
		/// <param name="tToDate">Last day, or the null date.</param>
		/// <param name="nMaxNoEntries">Most transactions to return, 0 for no limit.</param>
		/// <param name="sScrollRef">Scroll reference, or null.</param>
		public FinCreditCardMvmts Build(FinAcct aOrderAcct, string sCardID, SwiftDate tFromDate, SwiftDate tToDate, int nMaxNoEntries, string sScrollRef)
		{
			FinSegment aSegment = BuildOrderSegment(aOrderAcct);
			aSegment.SetStringElement(3, 1, sCardID);
			aSegment.SetDateElement(4, 1, tFromDate);
			aSegment.SetDateElement(5, 1, tToDate);
			if (nMaxNoEntries > 0)
				aSegment.SetIntegerElement(6, 1, nMaxNoEntries);
			aSegment.SetStringElement(7, 1, sScrollRef);
			return new FinCreditCardMvmts(aSegment);
		}
	}

	/// <summary>
	/// One statement of a credit card as listed in DIKAU.
	/// </summary>
	public class FinCreditCardStmtInfo
	{
		internal FinCreditCardStmtInfo(string sCardID, FinSegment aDIKAU, int nDEG)
		{
			m_sCardID = sCardID;
			m_sStmtID = aDIKAU.GetStringElement(nDEG, 1);
			m_fWasAcknowledged = aDIKAU.GetBoolElement(nDEG, 3);
		}

		public bool WasAcknowledged
		{
			get { return m_fWasAcknowledged; }
		}

		internal string CardID
		{
			get { return m_sCardID; }
		}

		internal string StmtID
		{
			get { return m_sStmtID; }
		}

		private string m_sCardID;
		private string m_sStmtID;
		private bool m_fWasAcknowledged;
	}

	/// <summary>
	/// The list of statements of a credit card (DKKAU).
	/// </summary>
	public class FinCreditCardStmtListOrder : FinOrder
	{
		internal FinCreditCardStmtListOrder(FinSegment aOrderSegment)
			: base(aOrderSegment, "FinCreditCardStmtListOrder")
		{
		}

		public IEnumerable<FinCreditCardStmtInfo> CreditCardStmtInfos
		{
			get { return m_vStmtInfos; }
		}

		protected override bool InsertScrollRef(string sScrollRef)
		{
			OrderSegment.SetStringElement(5, 1, sScrollRef);
			return true;
		}

		/// <summary>
		/// DIKAU: account, card number, then one group per statement (statement ID, date of
		/// issue, acknowledged).
		/// </summary>
		protected override void OnExecuteComplete()
		{
			m_vStmtInfos.Clear();
			foreach (FinSegment aDIKAU in ResponseSegments)
			{
				if (aDIKAU.Type != "DIKAU")
					continue;
				string sCardID = aDIKAU.GetStringElement(3, 1);
				for (int nDEG = 4; nDEG <= aDIKAU.MaxDEG; nDEG++)
					m_vStmtInfos.Add(new FinCreditCardStmtInfo(sCardID, aDIKAU, nDEG));
			}
		}

		private List<FinCreditCardStmtInfo> m_vStmtInfos = new List<FinCreditCardStmtInfo>();
	}

	public class FinCreditCardStmtListBuilder : FinOrderBuilder
	{
		public FinCreditCardStmtListBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.CreditCard)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("DKKAU", "DIKAUS", 1, 220) });
		}

		public FinCreditCardStmtListOrder Build(FinAcct aOrderAcct, string sCardID, int nMaxNoEntries, string sScrollRef)
		{
			FinSegment aSegment = BuildOrderSegment(aOrderAcct);
			aSegment.SetStringElement(3, 1, sCardID);
			if (nMaxNoEntries > 0)
				aSegment.SetIntegerElement(4, 1, nMaxNoEntries);
			aSegment.SetStringElement(5, 1, sScrollRef);
			return new FinCreditCardStmtListOrder(aSegment);
		}
	}

	/// <summary>
	/// Fetches one statement of a credit card (DKKKA); the answer DIKKA holds a PDF document.
	/// </summary>
	public class FinCreditCardStmtBuilder : FinOrderBuilder
	{
		public FinCreditCardStmtBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.CreditCard)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("DKKKA", "DIKKAS", 1, 220) });
		}

		/// <summary>
		/// Credit card statements (DIKKA) are PDF documents.
		/// </summary>
		public FinAcctStmtFormat StmtFormat
		{
			get { return FinAcctStmtFormat.PDF; }
		}

		public FinAcctStmtOrder Build(FinAcct aOrderAcct, FinCreditCardStmtInfo aStmtInfo)
		{
			return Build(aOrderAcct, aStmtInfo.CardID, aStmtInfo.StmtID, 0, null);
		}

		/// <param name="aOrderAcct">Account of the card.</param>
		/// <param name="sCardID">Card number.</param>
		/// <param name="sStmtID">ID of the statement, or null for the latest.</param>
		/// <param name="nMaxNoEntries">Most statements to return, 0 for no limit.</param>
		/// <param name="sScrollRef">Scroll reference, or null.</param>
		public FinAcctStmtOrder Build(FinAcct aOrderAcct, string sCardID, string sStmtID, int nMaxNoEntries, string sScrollRef)
		{
			FinSegment aSegment = BuildOrderSegment(aOrderAcct);
			aSegment.SetStringElement(3, 1, sCardID);
			aSegment.SetStringElement(4, 1, sStmtID);
			if (nMaxNoEntries > 0)
				aSegment.SetIntegerElement(6, 1, nMaxNoEntries);
			aSegment.SetStringElement(7, 1, sScrollRef);
			return new FinAcctStmtOrder(aSegment);
		}
	}
}
