using System;
using System.Collections.Generic;
using System.Globalization;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryTotalsItemType

	/// <summary>
	/// The kinds of rows of the totals lists and report. The list adapters use the value as
	/// their view type, so the kinds of the lists stay below 8; the other names of a value are the
	/// ones the screens of the app versions give the same row.
	/// </summary>
	public enum CategoryTotalsItemType
	{
		// The rows of the totals home screen.
		Budget = 0,
		Income = 1,
		Expense = 2,

		// A category with its value and gauge; tapping it lists its sub categories.
		Category = 3,
		CATEGORY = Category, IncomeCategory = Category, ExpenseCategory = Category,
		Item = Category, CategoryToggleItem = Category, BudgetBarItem = Category,

		// The heading: the category listed; tapping it goes back up.
		Up = 4,
		UP = Up, HomeButton = Up, Heading = Up, CategorySelectItem = Up,

		// A payment of the category listed.
		Paymt = 5,
		PAYMT = Paymt, SummaryBarItem = Paymt, Top = Paymt,

		Subheading = 6,
		SubheadingItem = Subheading,

		// A row that stands for several categories.
		Categories = 7,
		PLACEHOLDER = Categories, Total = Categories,

		// The rows of the report only.
		BucketCredit = 8,				// income, with its total
		BucketDebit,					// expense, with its total
		Abstract,						// the result: income less expense
		CategoryUnspecified				// entries without category
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryTotalsBudgetRating

	/// <summary>
	/// How much of its budget a category used; the second names are the other screens' ones.
	/// </summary>
	public enum CategoryTotalsBudgetRating
	{
		Unplanned = 0,		// spending without a budget
		Keep,				// up to 80 % of the budget
		Caution,			// up to all of it
		Exceeded,			// more than the budget
		None = Unplanned, Little = Keep, Mid = Caution, High = Exceeded
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryTotalsTableFlags

	[Flags]
	public enum CategoryTotalsTableFlags
	{
		SummaryOnly = 0x0000,
		SummaryAndDetails = 0x0001,		// with the payments below their category
		ZeroVisible = 0x0002			// with the categories without value
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryTotalsItem

	/// <summary>
	/// One row of a totals list or of the totals report.
	/// </summary>
	public sealed class CategoryTotalsItem
	{
		internal CategoryTotalsItem(CategoryTotalsItemType nItemType, string sLabel)
		{
			ItemType = nItemType;
			Label = sLabel;
			Date = DateTime.MinValue;
		}

		public CategoryTotalsItemType ItemType { get; private set; }
		public string Label { get; private set; }
		public string IconName { get; internal set; }
		public Category Category { get; internal set; }
		public Paymt Paymt { get; internal set; }
		public DateTime Date { get; internal set; }
		public int Count { get; internal set; }
		public int IndentCount { get; internal set; }
		public decimal DecValue { get; internal set; }

		/// <summary>
		/// The share of the value in the total of the list or bucket, 1 for all of it.
		/// </summary>
		public decimal Percent { get; internal set; }

		/// <summary>
		/// The length of the row's gauge, 0 to 1 (more is cut by the screens).
		/// </summary>
		public decimal Gauge { get; internal set; }

		/// <summary>
		/// The budget of the period (0: none) and the share of it spent.
		/// </summary>
		public decimal Budget { get; internal set; }
		public decimal PercentBudgetUsed { get; internal set; }
		public CategoryTotalsBudgetRating BudgetRating { get; internal set; }
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryTotalsSelection

	/// <summary>
	/// The totals of the months selected on the totals screen: it adds up the monthly totals and
	/// makes the rows of the income, expense and budget lists (below a parent category, null:
	/// the top) and of the report. Expense values are negative, spending against a budget is
	/// positive.
	/// </summary>
	public sealed class CategoryTotalsSelection
	{
		private Model m_aModel;
		private string m_sCurrency;
		private CategoryTotals[] m_vMonthlyTotals;
		private CategoryTotalsRange m_nRange;
		private DateTime m_tStartDate;
		private int m_nMonths;

		public CategoryTotalsSelection(Model aModel, string sCurrency, CategoryTotals[] vMonthlyTotals,
			CategoryTotalsRange nRange, DateTime tStartDate, int nMonths)
		{
			m_aModel = aModel;
			m_sCurrency = sCurrency;
			m_vMonthlyTotals = vMonthlyTotals;
			m_nRange = nRange;
			m_tStartDate = tStartDate;
			m_nMonths = nMonths;
		}

		#region Properties

		public DateTime StartDate
		{
			get { return m_tStartDate; }
		}

		/// <summary>
		/// The first day after the selection.
		/// </summary>
		public DateTime EndDate
		{
			get { return m_tStartDate.AddMonths(m_nMonths); }
		}

		/// <summary>
		/// The period, e.g. "März 2024", "2024" or "01.01.2024 – 31.03.2024".
		/// </summary>
		public string Title
		{
			get {
				CultureInfo aCulture = CultureInfo.CurrentCulture;
				if (m_nRange == CategoryTotalsRange.All)
					return Txt.Get("CategoryTotals_All");
				if (m_nMonths == 1)
					return m_tStartDate.ToString("MMMM yyyy", aCulture);
				if (m_nMonths == 12 && m_tStartDate.Month == 1)
					return m_tStartDate.ToString("yyyy", aCulture);
				return m_tStartDate.ToString("d", aCulture) + " – " + EndDate.AddDays(-1).ToString("d", aCulture);
			}
		}

		public decimal IncomeTotal
		{
			get {
				decimal dTotal = 0.00m;
				foreach (CategoryTotals aTotals in m_vMonthlyTotals)
					dTotal += aTotals.IncomeTotal;
				return dTotal;
			}
		}

		public decimal ExpenseTotal
		{
			get {
				decimal dTotal = 0.00m;
				foreach (CategoryTotals aTotals in m_vMonthlyTotals)
					dTotal += aTotals.ExpenseTotal;
				return dTotal;
			}
		}

		/// <summary>
		/// The budgets of the period; a budget below a category with a budget counts in that one.
		/// </summary>
		public decimal BudgetTotal
		{
			get {
				decimal dTotal = 0.00m;
				foreach (Category aCategory in m_aModel.Categories) {
					if (aCategory.BudgetAmount != 0.00m && !_HasBudgetAbove(aCategory))
						dTotal += _GetBudget(aCategory);
				}
				return dTotal;
			}
		}

		#endregion
		#region Lists

		public CategoryTotalsItem[] GetIncomeListItems(string sParentFullName)
		{
			return _GetListItems(sParentFullName, true);
		}

		public CategoryTotalsItem[] GetExpenseListItems(string sParentFullName)
		{
			return _GetListItems(sParentFullName, false);
		}

		/// <summary>
		/// The categories below the parent that have a budget or spending, with their spending
		/// against their budget.
		/// </summary>
		public CategoryTotalsItem[] GetBudgetListItems(string sParentFullName)
		{
			List<CategoryTotalsItem> vItems = new List<CategoryTotalsItem>();
			Category aParent = _AddHeading(vItems, sParentFullName, false);
			if (aParent != null)
				_SetBudget(vItems[0], aParent);
			foreach (Category aCategory in _GetChildren(sParentFullName)) {
				decimal dSpent = -_GetValue(aCategory.FullName, false, true);
				if (dSpent <= 0.00m && _GetBudget(aCategory) == 0.00m)
					continue;
				CategoryTotalsItem aItem = _NewCategoryItem(aCategory, dSpent, 0.00m, false);
				_SetBudget(aItem, aCategory);
				vItems.Add(aItem);
			}
			return vItems.ToArray();
		}

		#endregion
		#region Report

		/// <summary>
		/// The rows of the report: income and expense, each with its categories as a tree (with
		/// their payments for SummaryAndDetails), then the result.
		/// </summary>
		public CategoryTotalsItem[] GetTableItems(CategoryTotalsTableFlags nFlags)
		{
			List<CategoryTotalsItem> vItems = new List<CategoryTotalsItem>();
			_AddBucket(vItems, nFlags, true);
			_AddBucket(vItems, nFlags, false);
			CategoryTotalsItem aAbstract = new CategoryTotalsItem(CategoryTotalsItemType.Abstract, Txt.Get("CategoryTotals_Abstract"));
			aAbstract.DecValue = IncomeTotal + ExpenseTotal;
			vItems.Add(aAbstract);
			return vItems.ToArray();
		}

		private void _AddBucket(List<CategoryTotalsItem> vItems, CategoryTotalsTableFlags nFlags, bool fIncome)
		{
			decimal dTotal = fIncome ? IncomeTotal : ExpenseTotal;
			CategoryTotalsItem aBucket = new CategoryTotalsItem(fIncome ? CategoryTotalsItemType.BucketCredit : CategoryTotalsItemType.BucketDebit,
				Txt.Get(fIncome ? "CategoryTotals_Income" : "CategoryTotals_Expense"));
			aBucket.DecValue = dTotal;
			aBucket.Percent = (dTotal != 0.00m) ? 1.00m : 0.00m;
			aBucket.Count = _GetPaymts(null, fIncome, true).Count;
			vItems.Add(aBucket);
			_AddTree(vItems, nFlags, null, 1, dTotal, fIncome);

			decimal dUnspecified = _GetValue(String.Empty, fIncome, false);
			if (dUnspecified != 0.00m) {
				CategoryTotalsItem aItem = new CategoryTotalsItem(CategoryTotalsItemType.CategoryUnspecified, Categories.NeedCategoryFullName);
				aItem.IndentCount = 1;
				aItem.DecValue = dUnspecified;
				aItem.Percent = _Share(dUnspecified, dTotal);
				aItem.Count = _GetPaymts(String.Empty, fIncome, false).Count;
				vItems.Add(aItem);
				if ((nFlags & CategoryTotalsTableFlags.SummaryAndDetails) != 0)
					_AddPaymts(vItems, String.Empty, 2, dTotal, fIncome);
			}
		}

		private void _AddTree(List<CategoryTotalsItem> vItems, CategoryTotalsTableFlags nFlags, string sParentFullName, int nIndent,
			decimal dTotal, bool fIncome)
		{
			foreach (Category aCategory in _GetChildren(sParentFullName)) {
				decimal dValue = _GetValue(aCategory.FullName, fIncome, true);
				if (dValue == 0.00m && (nFlags & CategoryTotalsTableFlags.ZeroVisible) == 0)
					continue;
				CategoryTotalsItem aItem = _NewCategoryItem(aCategory, dValue, dTotal, fIncome);
				aItem.IndentCount = nIndent;
				if (!fIncome)
					_SetBudget(aItem, aCategory);
				vItems.Add(aItem);
				_AddTree(vItems, nFlags, aCategory.FullName, nIndent + 1, dTotal, fIncome);
				if ((nFlags & CategoryTotalsTableFlags.SummaryAndDetails) != 0)
					_AddPaymts(vItems, aCategory.FullName, nIndent + 1, dTotal, fIncome);
			}
		}

		#endregion
		#region Private helpers

		/// <summary>
		/// The rows of an income or expense list: the heading of the parent, its sub categories,
		/// and the payments booked on the parent itself (at the top: those without category).
		/// </summary>
		private CategoryTotalsItem[] _GetListItems(string sParentFullName, bool fIncome)
		{
			List<CategoryTotalsItem> vItems = new List<CategoryTotalsItem>();
			_AddHeading(vItems, sParentFullName, fIncome);
			decimal dTotal = (sParentFullName == null) ? (fIncome ? IncomeTotal : ExpenseTotal) : _GetValue(sParentFullName, fIncome, true);
			foreach (Category aCategory in _GetChildren(sParentFullName)) {
				decimal dValue = _GetValue(aCategory.FullName, fIncome, true);
				if (dValue != 0.00m)
					vItems.Add(_NewCategoryItem(aCategory, dValue, dTotal, fIncome));
			}
			string sOwnKey = sParentFullName ?? String.Empty;
			if (_GetPaymts(sOwnKey, fIncome, false).Count > 0) {
				vItems.Add(new CategoryTotalsItem(CategoryTotalsItemType.Subheading,
					(sParentFullName == null) ? Categories.NeedCategoryFullName : Txt.Get("CategoryTotals_Paymts")));
				_AddPaymts(vItems, sOwnKey, 0, dTotal, fIncome);
			}
			return vItems.ToArray();
		}

		/// <summary>
		/// Adds the heading of the parent category (none at the top) and returns the parent.
		/// </summary>
		private Category _AddHeading(List<CategoryTotalsItem> vItems, string sParentFullName, bool fIncome)
		{
			if (sParentFullName == null)
				return null;
			Category aParent = m_aModel.Categories.FindCategory(sParentFullName);
			CategoryTotalsItem aItem = new CategoryTotalsItem(CategoryTotalsItemType.Up, (aParent != null) ? aParent.Name : sParentFullName);
			aItem.Category = aParent;
			aItem.IconName = aParent?.EffectiveIconName;
			aItem.DecValue = _GetValue(sParentFullName, fIncome, true);
			aItem.Count = _GetPaymts(sParentFullName, fIncome, true).Count;
			aItem.Percent = aItem.Gauge = (aItem.DecValue != 0.00m) ? 1.00m : 0.00m;
			vItems.Add(aItem);
			return aParent;
		}

		private CategoryTotalsItem _NewCategoryItem(Category aCategory, decimal dValue, decimal dTotal, bool fIncome)
		{
			CategoryTotalsItem aItem = new CategoryTotalsItem(CategoryTotalsItemType.Category, aCategory.Name);
			aItem.Category = aCategory;
			aItem.IconName = aCategory.EffectiveIconName;
			aItem.DecValue = dValue;
			aItem.Count = _GetPaymts(aCategory.FullName, fIncome, true).Count;
			aItem.Percent = aItem.Gauge = _Share(dValue, dTotal);
			return aItem;
		}

		private void _AddPaymts(List<CategoryTotalsItem> vItems, string sKey, int nIndent, decimal dTotal, bool fIncome)
		{
			foreach (Paymt aPaymt in _GetPaymts(sKey, fIncome, false)) {
				decimal dValue = aPaymt.DecValueInCurrency(m_sCurrency);
				CategoryTotalsItem aItem = new CategoryTotalsItem(CategoryTotalsItemType.Paymt, aPaymt.Caption);
				aItem.Paymt = aPaymt;
				aItem.Date = aPaymt.Date.ToDateTime();
				aItem.DecValue = dValue;
				aItem.Count = 1;
				aItem.IndentCount = nIndent;
				aItem.Percent = aItem.Gauge = _Share(dValue, dTotal);
				vItems.Add(aItem);
			}
		}

		/// <summary>
		/// The budget of the period, spending as positive value, the share used and its rating.
		/// </summary>
		private void _SetBudget(CategoryTotalsItem aItem, Category aCategory)
		{
			decimal dBudget = _GetBudget(aCategory);
			decimal dSpent = -_GetValue(aCategory.FullName, false, true);
			aItem.Budget = dBudget;
			if (dBudget > 0.00m) {
				aItem.DecValue = dSpent;
				aItem.PercentBudgetUsed = aItem.Gauge = dSpent / dBudget;
				aItem.BudgetRating = (aItem.PercentBudgetUsed <= 0.80m) ? CategoryTotalsBudgetRating.Keep
					: (aItem.PercentBudgetUsed <= 1.00m) ? CategoryTotalsBudgetRating.Caution : CategoryTotalsBudgetRating.Exceeded;
			} else {
				aItem.BudgetRating = CategoryTotalsBudgetRating.Unplanned;
			}
		}

		private decimal _GetBudget(Category aCategory)
		{
			decimal dBudget = 0.00m;
			foreach (CategoryTotals aTotals in m_vMonthlyTotals)
				dBudget += aCategory.GetBudgetAmount(aTotals);
			return dBudget;
		}

		private static bool _HasBudgetAbove(Category aCategory)
		{
			for (Category aParent = aCategory.GetParentCategory(); aParent != null; aParent = aParent.GetParentCategory()) {
				if (aParent.BudgetAmount != 0.00m)
					return true;
			}
			return false;
		}

		private List<Category> _GetChildren(string sParentFullName)
		{
			List<Category> vChildren = new List<Category>();
			foreach (Category aCategory in m_aModel.Categories) {
				if (aCategory.ParentFullName == sParentFullName)
					vChildren.Add(aCategory);
			}
			return vChildren;
		}

		private decimal _GetValue(string sFullName, bool fIncome, bool fIncludeSubCategories)
		{
			decimal dValue = 0.00m;
			foreach (CategoryTotals aTotals in m_vMonthlyTotals) {
				dValue += fIncome ? aTotals.GetIncomeValue(sFullName, fIncludeSubCategories)
					: aTotals.GetExpenseValue(sFullName, fIncludeSubCategories);
			}
			return dValue;
		}

		/// <summary>
		/// The payments of a category (String.Empty: without category), with or without those of
		/// its sub categories; null: all of the bucket.
		/// </summary>
		private List<Paymt> _GetPaymts(string sFullName, bool fIncome, bool fIncludeSubCategories)
		{
			List<Paymt> vPaymts = new List<Paymt>();
			foreach (CategoryTotals aTotals in m_vMonthlyTotals) {
				if (sFullName == null) {
					vPaymts.AddRange(fIncome ? aTotals.GetAllIncomePaymts() : aTotals.GetAllExpensePaymts());
					continue;
				}
				foreach (Paymt aPaymt in fIncome ? aTotals.GetIncomePaymts(sFullName) : aTotals.GetExpensePaymts(sFullName)) {
					if (fIncludeSubCategories || (aPaymt.AutoCategory ?? String.Empty) == sFullName)
						vPaymts.Add(aPaymt);
				}
			}
			return vPaymts;
		}

		private static decimal _Share(decimal dValue, decimal dTotal)
		{
			return (dTotal != 0.00m) ? dValue / dTotal : 0.00m;
		}

		#endregion
	}
}
