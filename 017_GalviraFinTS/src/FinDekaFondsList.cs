using System.Collections;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// One fund holding of a Deka fund account (DIFAF).
	/// </summary>
	public class FinDekaFondsListEntry
	{
		/// <summary>
		/// Reads a holding group: portfolio key, security ID (WKN or ISIN), fund name, shares,
		/// redemption price (value, currency), price date, total value (value, currency).
		/// </summary>
		internal FinDekaFondsListEntry(FinSegment aDIFAF, int nDEG)
		{
			m_sPortfolioKey = aDIFAF.GetStringElement(nDEG, 1);
			m_sFondSecurityID = aDIFAF.GetStringElement(nDEG, 2);
			m_sFondSecurityName = aDIFAF.GetStringElement(nDEG, 3);
			m_dShares = aDIFAF.GetDecimalElement(nDEG, 4);
			m_aRedemptionPrice = aDIFAF.GetAmount(nDEG, 5);
			m_tPriceDate = aDIFAF.GetDateElement(nDEG, 7);
			m_aTotalValue = aDIFAF.GetAmount(nDEG, 8);
		}

		public string PortfolioKey
		{
			get { return m_sPortfolioKey; }
		}

		public string FondSecurityID
		{
			get { return m_sFondSecurityID; }
		}

		public string FondSecurityName
		{
			get { return m_sFondSecurityName; }
		}

		public decimal Shares
		{
			get { return m_dShares; }
		}

		/// <summary>
		/// Price of one share; the null amount when the bank gives only the total value.
		/// </summary>
		public SwiftAmt RedemptionPrice
		{
			get { return m_aRedemptionPrice; }
		}

		public SwiftDate PriceDate
		{
			get { return m_tPriceDate; }
		}

		public SwiftAmt TotalValue
		{
			get { return m_aTotalValue; }
		}

		private string m_sPortfolioKey;
		private string m_sFondSecurityID;
		private string m_sFondSecurityName;
		private decimal m_dShares;
		private SwiftAmt m_aRedemptionPrice;
		private SwiftDate m_tPriceDate;
		private SwiftAmt m_aTotalValue;
	}

	/// <summary>
	/// The fund holdings of a Deka fund account (DKFAF).
	/// </summary>
	public class FinDekaFondsList : FinOrder
	{
		internal FinDekaFondsList(FinSegment aOrderSegment)
			: base(aOrderSegment, "FinDekaFondsList")
		{
		}

		/// <summary>
		/// The holdings, each a <see cref="FinDekaFondsListEntry"/>.
		/// </summary>
		public IList DekaFondsList
		{
			get { return m_vEntries; }
		}

		protected override bool InsertScrollRef(string sScrollRef)
		{
			OrderSegment.SetStringElement(4, 1, sScrollRef);
			return true;
		}

		/// <summary>
		/// DIFAF: account, then one group per holding.
		/// </summary>
		protected override void OnExecuteComplete()
		{
			m_vEntries.Clear();
			foreach (FinSegment aDIFAF in ResponseSegments)
			{
				if (aDIFAF.Type != "DIFAF")
					continue;
				for (int nDEG = 3; nDEG <= aDIFAF.MaxDEG; nDEG++)
					m_vEntries.Add(new FinDekaFondsListEntry(aDIFAF, nDEG));
			}
		}

		private ArrayList m_vEntries = new ArrayList();
	}

	public class FinDekaFondsListBuilder : FinOrderBuilder
	{
		public FinDekaFondsListBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.FondsPortfolio)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("DKFAF", "DIFAFS", 1, 220) });
		}

		/// <param name="aOrderAcct">The fund account.</param>
		/// <param name="nMaxNoEntries">Most holdings to return, 0 for no limit.</param>
		/// <param name="sScrollRef">Scroll reference, or null.</param>
		public FinDekaFondsList Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef)
		{
			FinSegment aSegment = BuildOrderSegment(aOrderAcct);
			if (nMaxNoEntries > 0)
				aSegment.SetIntegerElement(3, 1, nMaxNoEntries);
			aSegment.SetStringElement(4, 1, sScrollRef);
			return new FinDekaFondsList(aSegment);
		}
	}
}
