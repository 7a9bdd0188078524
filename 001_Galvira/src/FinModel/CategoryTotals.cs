using System;
using System.Collections.Generic;
using System.Globalization;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryTotals

	/// <summary>
	/// Income and expense per category over a period: the statement entries of the accounts that
	/// count for totals (CategoryTotalsSettings.GetAccts) whose analysis date lies from StartDate
	/// up to, not including, EndDate. An entry goes by its user category, else its suggested one, and by the
	/// bucket of that category; in the Auto bucket credits are income and debits expense.
	/// Expense values are negative.
	/// </summary>
	public class CategoryTotals
	{
		private Model m_aModel;
		private string m_sCurrency;
		private CategoryTotalsRange m_nRange;
		private int m_nMonths;
		private DateTime m_tStartDate;
		private DateTime m_tEndDate;
		private Dictionary<string, List<Paymt>> m_vIncome;
		private Dictionary<string, List<Paymt>> m_vExpense;
		private Dictionary<string, decimal> m_vIncomeValues;
		private Dictionary<string, decimal> m_vExpenseValues;
		private decimal m_dIncomeTotal;
		private decimal m_dExpenseTotal;

		/// <summary>
		/// The totals of the period of the range that contains tDate; nMonths is the length of a
		/// MonthRange.
		/// </summary>
		public CategoryTotals(Model aModel, CategoryTotalsRange nRange, DateTime tDate, int nMonths)
		{
			CategoryTotalsHelper aHelper = new CategoryTotalsHelper(aModel, aModel.TotalsSettings);
			m_aModel = aModel;
			m_sCurrency = "EUR";
			m_nRange = nRange;
			m_nMonths = nMonths;
			m_tStartDate = aHelper.GetStartDate(nRange, tDate);
			m_tEndDate = (nRange == CategoryTotalsRange.All) ? DateTime.MaxValue : aHelper.GetSuccessorStartDate(nRange, m_tStartDate, nMonths);
			_Reset();
		}

		/// <summary>
		/// The totals of the given dates, in the given currency; entries are added by AddPaymt.
		/// </summary>
		public CategoryTotals(Model aModel, string sCurrency, DateTime tStartDate, DateTime tEndDate)
		{
			m_aModel = aModel;
			m_sCurrency = sCurrency ?? "EUR";
			m_nRange = CategoryTotalsRange.MonthRange;
			m_tStartDate = tStartDate;
			m_tEndDate = tEndDate;
			_Reset();
		}

		public static CategoryTotals CreateInitialCategoryTotals(Model aModel)
		{
			return new CategoryTotals(aModel, aModel.TotalsSettings.Range, DateTime.Today, 0);
		}

		/// <summary>
		/// The totals of today's period of a range, which becomes the range of the settings.
		/// </summary>
		public static CategoryTotals CreateRangeCategoryTotals(Model aModel, CategoryTotalsRange nRange)
		{
			aModel.TotalsSettings.Range = nRange;
			return new CategoryTotals(aModel, nRange, DateTime.Today, 0);
		}

		#region Properties

		public Model Model					{ get { return m_aModel; } }
		public string Currency				{ get { return m_sCurrency; } }
		public CategoryTotalsRange Range	{ get { return m_nRange; } }
		public DateTime StartDate			{ get { return m_tStartDate; } }
		public DateTime EndDate				{ get { return m_tEndDate; } }
		public decimal IncomeTotal			{ get { return m_dIncomeTotal; } }
		public decimal ExpenseTotal			{ get { return m_dExpenseTotal; } }

		/// <summary>
		/// The period, e.g. "März 2024" for a month.
		/// </summary>
		public string Title
		{
			get {
				CultureInfo aCulture = CultureInfo.CurrentCulture;
				switch (m_nRange) {
				case CategoryTotalsRange.All:
					return Txt.Get("CategoryTotals_All");
				case CategoryTotalsRange.Day:
					return m_tStartDate.ToString("d", aCulture);
				case CategoryTotalsRange.Year:
					if (m_tStartDate.Month == 1 && m_tStartDate.Day == 1)
						return m_tStartDate.ToString("yyyy", aCulture);
					break;
				case CategoryTotalsRange.Month:
					if (m_tStartDate.Day == 1)
						return m_tStartDate.ToString("MMMM yyyy", aCulture);
					break;
				}
				return m_tStartDate.ToString("d", aCulture) + " – " + m_tEndDate.AddDays(-1).ToString("d", aCulture);
			}
		}

		#endregion
		#region Computation

		/// <summary>
		/// Collects the entries of the period from the accounts that count for totals.
		/// </summary>
		public void Calculate()
		{
			_Reset();
			foreach (Acct aAcct in CategoryTotalsSettings.GetAccts(m_aModel)) {
				if ((aAcct.Flags & AcctFlags.ExcludeFromCategoryTotals) != 0)
					continue;
				foreach (AcctStmtEntry aEntry in aAcct.Stmt)
					AddPaymt(aEntry);
			}
		}

		/// <summary>
		/// Adds one statement entry, if it falls into the period and into a counted category.
		/// </summary>
		public void AddPaymt(AcctStmtEntry aEntry)
		{
			DateTime tDate = aEntry.GetAnalysisDate(DateTime.Today);
			if (tDate < m_tStartDate || tDate >= m_tEndDate)
				return;
			string sCategory = aEntry.AutoCategory;
			if (sCategory == null && m_aModel.TotalsSettings.ExcludeNullCategory)
				return;
			// An empty user category leaves the entry out of the totals on purpose.
			if (sCategory != null && sCategory.Length == 0)
				return;
			string sKey = sCategory ?? String.Empty;
			decimal dValue = aEntry.DecValueInCurrency(m_sCurrency);

			bool fIncome;
			switch (_GetBucket(sCategory)) {
			case CategoryTotalsBucket.Exclude:	return;
			case CategoryTotalsBucket.Income:	fIncome = true; break;
			case CategoryTotalsBucket.Expense:	fIncome = false; break;
			default:							fIncome = dValue > 0; break;
			}

			if (fIncome) {
				_Add(m_vIncome, m_vIncomeValues, sKey, aEntry, dValue);
				m_dIncomeTotal += dValue;
			} else {
				_Add(m_vExpense, m_vExpenseValues, sKey, aEntry, dValue);
				m_dExpenseTotal += dValue;
			}
		}

		public decimal GetIncomeValue(string sFullName, bool fIncludeSubCategories)
		{
			return _GetValue(m_vIncomeValues, sFullName, fIncludeSubCategories);
		}

		public decimal GetExpenseValue(string sFullName, bool fIncludeSubCategories)
		{
			return _GetValue(m_vExpenseValues, sFullName, fIncludeSubCategories);
		}

		public List<Paymt> GetIncomePaymts(string sFullName)
		{
			return _GetPaymts(m_vIncome, sFullName);
		}

		public List<Paymt> GetExpensePaymts(string sFullName)
		{
			return _GetPaymts(m_vExpense, sFullName);
		}

		/// <summary>
		/// The payments of all categories of the bucket, those without category included.
		/// </summary>
		public List<Paymt> GetAllIncomePaymts()
		{
			return _GetAllPaymts(m_vIncome);
		}

		public List<Paymt> GetAllExpensePaymts()
		{
			return _GetAllPaymts(m_vExpense);
		}

		/// <summary>
		/// The categories right below the parent (null: the top categories) that have income.
		/// </summary>
		public Category[] GetIncomeCategories(Category aParentCategory)
		{
			return _GetCategories(m_vIncomeValues, aParentCategory);
		}

		public Category[] GetExpenseCategories(Category aParentCategory)
		{
			return _GetCategories(m_vExpenseValues, aParentCategory);
		}

		public bool HasSubIncomeCategories(Category aParentCategory)
		{
			return GetIncomeCategories(aParentCategory).Length > 0;
		}

		public bool HasSubExpenseCategories(Category aParentCategory)
		{
			return GetExpenseCategories(aParentCategory).Length > 0;
		}

		/// <summary>
		/// The totals of the period before; null for the range All.
		/// </summary>
		public CategoryTotals GetPreviousTotals()
		{
			if (m_nRange == CategoryTotalsRange.All)
				return null;
			CategoryTotalsHelper aHelper = new CategoryTotalsHelper(m_aModel, m_aModel.TotalsSettings);
			return new CategoryTotals(m_aModel, m_nRange, aHelper.GetPredecessorStartDate(m_nRange, m_tStartDate, m_nMonths), m_nMonths);
		}

		/// <summary>
		/// The totals of the period after; null for the range All.
		/// </summary>
		public CategoryTotals GetNextTotals()
		{
			if (m_nRange == CategoryTotalsRange.All)
				return null;
			return new CategoryTotals(m_aModel, m_nRange, m_tEndDate, m_nMonths);
		}

		#endregion
		#region Private helpers

		private void _Reset()
		{
			m_vIncome = new Dictionary<string, List<Paymt>>();
			m_vExpense = new Dictionary<string, List<Paymt>>();
			m_vIncomeValues = new Dictionary<string, decimal>();
			m_vExpenseValues = new Dictionary<string, decimal>();
			m_dIncomeTotal = 0;
			m_dExpenseTotal = 0;
		}

		/// <summary>
		/// The bucket of a category; Auto takes the bucket of the nearest category above.
		/// </summary>
		private CategoryTotalsBucket _GetBucket(string sCategory)
		{
			for (string s = sCategory; s != null; s = Category.GetParentFullName(s)) {
				Category aCategory = m_aModel.Categories.FindCategory(s);
				if (aCategory != null && aCategory.Bucket != CategoryTotalsBucket.Auto)
					return aCategory.Bucket;
			}
			return CategoryTotalsBucket.Auto;
		}

		private static void _Add(Dictionary<string, List<Paymt>> vPaymts, Dictionary<string, decimal> vValues,
			string sKey, Paymt aPaymt, decimal dValue)
		{
			List<Paymt> vList;
			if (!vPaymts.TryGetValue(sKey, out vList))
				vPaymts[sKey] = vList = new List<Paymt>();
			vList.Add(aPaymt);
			decimal dSum;
			vValues.TryGetValue(sKey, out dSum);
			vValues[sKey] = dSum + dValue;
		}

		private static decimal _GetValue(Dictionary<string, decimal> vValues, string sFullName, bool fIncludeSubCategories)
		{
			string sKey = sFullName ?? String.Empty;
			decimal dTotal = 0;
			foreach (KeyValuePair<string, decimal> aPair in vValues) {
				if (aPair.Key == sKey || (fIncludeSubCategories && sKey.Length > 0 && Category.BelongsTo(aPair.Key, sKey)))
					dTotal += aPair.Value;
			}
			return dTotal;
		}

		private static List<Paymt> _GetPaymts(Dictionary<string, List<Paymt>> vPaymts, string sFullName)
		{
			string sKey = sFullName ?? String.Empty;
			List<Paymt> vResult = new List<Paymt>();
			foreach (KeyValuePair<string, List<Paymt>> aPair in vPaymts) {
				if (aPair.Key == sKey || (sKey.Length > 0 && Category.BelongsTo(aPair.Key, sKey)))
					vResult.AddRange(aPair.Value);
			}
			return vResult;
		}

		private static List<Paymt> _GetAllPaymts(Dictionary<string, List<Paymt>> vPaymts)
		{
			List<Paymt> vResult = new List<Paymt>();
			foreach (List<Paymt> vList in vPaymts.Values)
				vResult.AddRange(vList);
			return vResult;
		}

		private Category[] _GetCategories(Dictionary<string, decimal> vValues, Category aParentCategory)
		{
			List<Category> vResult = new List<Category>();
			string sParent = (aParentCategory == null) ? null : aParentCategory.FullName;
			foreach (Category aCategory in m_aModel.Categories) {
				if (aCategory.ParentFullName != sParent)
					continue;
				if (_GetValue(vValues, aCategory.FullName, true) != 0)
					vResult.Add(aCategory);
			}
			return vResult.ToArray();
		}

		#endregion
	}
}
