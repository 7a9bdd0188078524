using System;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryTotalsSelection

	/// <summary>
	/// The period the totals screens show: nMonths months of the range from tStartDate, with the
	/// totals of each month.
	/// </summary>
	public class CategoryTotalsSelection
	{
		private Model m_aModel;
		private string m_sCurrency;
		private CategoryTotals[] m_vMonthlyTotals;
		private CategoryTotalsRange m_nRange;
		private DateTime m_tStartDate;
		private DateTime m_tEndDate;

		public CategoryTotalsSelection(Model aModel, string sCurrency, CategoryTotals[] vMonthlyTotals, CategoryTotalsRange nRange, DateTime tStartDate, int nMonths)
		{
			m_aModel = aModel;
			m_sCurrency = sCurrency;
			m_vMonthlyTotals = vMonthlyTotals;
			m_nRange = nRange;
			m_tStartDate = tStartDate;
			m_tEndDate = tStartDate.AddMonths(Math.Max(nMonths, 1));
		}

		public DateTime StartDate
		{
			get { return m_tStartDate; }
		}

		/// <summary>
		/// The first day after the period.
		/// </summary>
		public DateTime EndDate
		{
			get { return m_tEndDate; }
		}
	}
}
