using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Terms of a fixed-term deposit: deposit and expiry date, interest rate and method.
	/// </summary>
	public class FinFixedtermDepositTerms
	{
		internal FinFixedtermDepositTerms(FinSegment aHIFGB, int nDEG)
		{
			m_tDepositDate = aHIFGB.GetDateElement(nDEG, 1);
			m_tExpireDate = aHIFGB.GetDateElement(nDEG, 2);
			m_dIntRate = aHIFGB.GetDecimalElement(nDEG, 3);
			m_sIntMethod = aHIFGB.GetStringElement(nDEG, 4);
		}

		public SwiftDate DepositDate
		{
			get { return m_tDepositDate; }
		}

		public SwiftDate ExpireDate
		{
			get { return m_tExpireDate; }
		}

		/// <summary>Interest rate in percent.</summary>
		public decimal IntRate
		{
			get { return m_dIntRate; }
		}

		/// <summary>Method of interest calculation, as the bank names it.</summary>
		public string IntMethod
		{
			get { return m_sIntMethod; }
		}

		private SwiftDate m_tDepositDate;
		private SwiftDate m_tExpireDate;
		private decimal m_dIntRate;
		private string m_sIntMethod;
	}

	/// <summary>
	/// One fixed-term deposit of HIFGB: contract reference, amount and terms.
	/// </summary>
	public class FinFixedtermDepositInventoryResp
	{
		internal FinFixedtermDepositInventoryResp(FinSegment aHIFGB)
		{
			m_sContractRef = aHIFGB.GetStringElement(3, 1);
			m_aDepositAmt = aHIFGB.GetAmount(4, 1);
			m_aTerms = new FinFixedtermDepositTerms(aHIFGB, 5);
		}

		public string ContractRef
		{
			get { return m_sContractRef; }
		}

		public SwiftAmt DepositAmt
		{
			get { return m_aDepositAmt; }
		}

		public FinFixedtermDepositTerms Terms
		{
			get { return m_aTerms; }
		}

		private string m_sContractRef;
		private SwiftAmt m_aDepositAmt;
		private FinFixedtermDepositTerms m_aTerms;
	}

	/// <summary>
	/// The fixed-term deposits of an account (HKFGB).
	/// </summary>
	public class FinFixedtermDepositInventory : FinOrder
	{
		internal FinFixedtermDepositInventory(FinSegment aOrderSegment)
			: base(aOrderSegment, "FinFixedtermDepositInventory")
		{
		}

		public FinFixedtermDepositInventoryResp[] FixedtermDeposits
		{
			get { return m_vaDeposits; }
		}

		protected override bool InsertScrollRef(string sScrollRef)
		{
			OrderSegment.SetStringElement(6, 1, sScrollRef);
			return true;
		}

		/// <summary>
		/// Each HIFGB is one deposit: account, contract reference, amount, terms.
		/// </summary>
		protected override void OnExecuteComplete()
		{
			List<FinFixedtermDepositInventoryResp> vDeposits = new List<FinFixedtermDepositInventoryResp>();
			foreach (FinSegment aHIFGB in ResponseSegments)
			{
				if (aHIFGB.Type == "HIFGB")
					vDeposits.Add(new FinFixedtermDepositInventoryResp(aHIFGB));
			}
			m_vaDeposits = vDeposits.ToArray();
		}

		private FinFixedtermDepositInventoryResp[] m_vaDeposits;
	}

	public class FinFixedtermDepositInventoryBuilder : FinOrderBuilder
	{
		public FinFixedtermDepositInventoryBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.FixedtermDeposit)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKFGB", "HIFGBS", 1, 220) });
		}

		/// <param name="aOrderAcct">The account the deposits belong to.</param>
		/// <param name="sContractRef">Reference of one deposit, or null for all.</param>
		/// <param name="fAllAcct">Deposits of all accounts of the user.</param>
		/// <param name="nMaxNoEntries">Most deposits to return, 0 for no limit.</param>
		/// <param name="sScrollRef">Scroll reference, or null.</param>
		public FinFixedtermDepositInventory Build(FinAcct aOrderAcct, string sContractRef, bool fAllAcct, int nMaxNoEntries, string sScrollRef)
		{
			FinSegment aSegment = BuildOrderSegment(aOrderAcct);
			aSegment.SetStringElement(3, 1, sContractRef);
			aSegment.SetBoolElement(4, 1, fAllAcct);
			if (nMaxNoEntries > 0)
				aSegment.SetIntegerElement(5, 1, nMaxNoEntries);
			aSegment.SetStringElement(6, 1, sScrollRef);
			return new FinFixedtermDepositInventory(aSegment);
		}
	}
}
