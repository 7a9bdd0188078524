/*
 * Supplies the list adapters for the totals screens: an abstract base that holds the shared
 * view-type numbers, row enabling and gauge sizing, and three subclasses for the home summary, the
 * budget breakdown and the expense breakdown by category. Each subclass reads its totals, category
 * array and reference amounts in its constructor. GetItemViewType then maps a position to a type,
 * and GetView dispatches to a private builder that inflates or reuses a row layout and fills it.
 * Gauge bars are sized through SetGauge as a percentage of a reference amount. Expense values from
 * CategoryTotals are negated before they are shown or used in percentages.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Galvira;
using Galvira.Forms;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.Banking {
	internal abstract class ViewTotalsListAdapter : BaseAdapter
	{
		/// <summary>
		/// These numbers are shared by all subclasses and must stay in the range 0 to
		/// ViewType__Count-1, because ViewTypeCount reports ViewType__Count and the list recycles
		/// row views by type.
		/// </summary>
		public const int ViewType_Graphic	= 0;
		public const int ViewType_Budget	= 1;
		public const int ViewType_Heading   = 2;
		public const int ViewType_Income	= 3;
		public const int ViewType_Expense	= 4;
		public const int ViewType_Profit	= 5;
		public const int ViewType__Count	= 6;
		protected enum ViewType { Heading = ViewType_Heading, Income = ViewType_Income }

		/// <summary>
		/// Maps a list position to its category, or null for rows without one; positions count any
		/// heading row.
		/// </summary>
		public abstract Category GetCategory(int nPosition);

		public ViewTotalsListAdapter()
		{
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			return null;
		}

		public override long GetItemId(int nPosition)
		{
			return 0L;
		}

		public override bool HasStableIds
		{
			get { return false; }
		}

		/// <summary>
		/// Returning false tells the list that some rows cannot be selected; IsEnabled decides
		/// which.
		/// </summary>
		public override bool AreAllItemsEnabled()
		{
			return false;
		}

		public override bool IsEnabled(int nPosition)
		{
			// Only budget, income and expense rows can be clicked. Heading, graphic and profit
			// rows are disabled, and so is the -1 type the home adapter returns for positions past
			// its table.
			int nItemViewType = GetItemViewType(nPosition);
			switch (nItemViewType){
			case ViewType_Budget:
			case ViewType_Income:
			case ViewType_Expense:
				return true;

			default:
				return false;
			}
		}

		public override int ViewTypeCount
		{
			get { return ViewType__Count; }
		}

		/// <summary>
		/// Sizes a gauge by setting its LinearLayout weight to the absolute value as a percentage
		/// of the absolute reference, capped at 100. The view's layout params must be
		/// LinearLayout.LayoutParams. A null view is skipped.
		/// </summary>
		protected static void SetGauge(View aGaugeView, decimal nValue, decimal nReference)
		{
			if (aGaugeView == null) return;

			if (nValue < 0) nValue = -nValue;
			if (nReference < 0) nReference = -nReference;

			// A reference of zero gives weight 0 instead of dividing. For example, value -250 with
			// reference 1000 gives 25, and value 1500 with reference 1000 gives 150, which is
			// capped to 100.
			decimal nPercent = (nReference > 0) ? (new decimal(100) * nValue / nReference) : 0;
			if (nPercent > 100) nPercent = 100;

			LinearLayout.LayoutParams aLayoutParams = (LinearLayout.LayoutParams) aGaugeView.LayoutParameters;
			aLayoutParams.Weight = (float) nPercent;
		}
	}

	// ----- ViewTotalsBudgetListAdapter -----

	internal class ViewTotalsBudgetListAdapter : ViewTotalsListAdapter
	{
		private MainActivity m_aMainActivity;
		private CategoryTotals m_aTotals;
		private Category m_aParentCategory;
		/// <summary>
		/// Expense total under the parent category, or under a null name when there is no parent,
		/// negated; it is shown in the heading row.
		/// </summary>
		private decimal m_nExpenseCatsTotal;
		private Category[] m_vExpenseCats;
		/// <summary>
		/// Denominator for each row's percentage and value gauge, chosen once in the constructor.
		/// </summary>
		private decimal m_nReferenceTotal;

		public ViewTotalsBudgetListAdapter(MainActivity aMainActivity, CategoryTotals aTotals, Category aParentCategory)
		{
			m_aMainActivity = aMainActivity;
			m_aTotals = aTotals;
			m_aParentCategory = aParentCategory;

			string sParentCategoryFullName = (aParentCategory != null) ? aParentCategory.FullName : null;
			m_nExpenseCatsTotal = -aTotals.GetExpenseValue(sParentCategoryFullName, true);
			m_vExpenseCats = aTotals.GetExpenseCategories(aParentCategory);

			decimal nParentBudgetAmount = (aParentCategory != null) ? aParentCategory.GetBudgetAmount(m_aTotals) : 
				aTotals.Model.Categories.GetTotalBudgetAmount(aTotals);

			// The reference falls back in order: parent budget, then income total, then negated
			// expense total, then 1, so it is never zero when the rows divide by it. For example,
			// budget 0, income 0 and expense total -800 give 800.
			m_nReferenceTotal = nParentBudgetAmount;
			if (m_nReferenceTotal == 0) m_nReferenceTotal = aTotals.IncomeTotal;
			if (m_nReferenceTotal == 0) m_nReferenceTotal = -aTotals.ExpenseTotal;
			if (m_nReferenceTotal == 0) m_nReferenceTotal = 1;		// nothing?
		}

		public override int Count
		{
			get { return m_vExpenseCats.Length + 1; }		// + 1 for heading view
		}

		public override int GetItemViewType(int nPosition)
		{
			// Position 0 is always the heading; every other position is a budget row.
			if (nPosition == 0)
				return ViewType_Heading;
			else
				return ViewType_Budget;
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			int nViewType = GetItemViewType(nPosition);

			switch (nViewType){
			case ViewType_Heading:
				return _GetHeadingView(aConvertView, aParentView);

			default:
			// Default shares the budget case, so any type other than heading builds a budget row.
			case ViewType_Budget:
				Category aCat = GetCategory(nPosition);
				return _GetBudgetView(aConvertView, aParentView, aCat);
			}
		}

		public override Category GetCategory(int nPosition)
		{
			--nPosition;		// adjust for heading row
			// Positions past the array, and the heading itself (which becomes -1), give null.
			if (nPosition >= 0 && nPosition < m_vExpenseCats.Length)
				return m_vExpenseCats[nPosition];
			else
				return null;
		}

		// ----- Builtin Item View -----

		private View _GetHeadingView(View aConvertView, ViewGroup aParentView)
		{
			if (aConvertView == null){
				aConvertView = m_aMainActivity.LayoutInflater.Inflate (
					Resource.Layout.view_totalsheadingitem,
					aParentView, false);
			}

			TextView aLabelCategory =
				(TextView) aConvertView.FindViewById(Resource.Id.labelCategory);
			TextView aLabelValue =
				(TextView) aConvertView.FindViewById(Resource.Id.labelValue);

			aLabelCategory.Text = (m_aParentCategory != null) ? m_aParentCategory.Name : 
				m_aMainActivity.GetString(Resource.String.label_expense);
			aLabelValue.Text = m_aTotals.Model.FormatCurrency(m_nExpenseCatsTotal, m_aTotals.Currency);

			return aConvertView;
		}

		private View _GetBudgetView(View aConvertView, ViewGroup aParentView, Category aCat)
		{
			if (aConvertView == null){
				aConvertView = m_aMainActivity.LayoutInflater.Inflate (
					Resource.Layout.view_totalsbudgetitem,
					aParentView, false);
			}

			TextView aLabelCategory =
				(TextView) aConvertView.FindViewById(Resource.Id.labelCategory);
			TextView aLabelValue =
				(TextView) aConvertView.FindViewById(Resource.Id.labelValue);
			TextView aLabelPercent =
				(TextView) aConvertView.FindViewById(Resource.Id.labelPercent);
			View aGaugeValue =
				aConvertView.FindViewById(Resource.Id.gaugeValue);

			View aBudgetSpaceGauge =
				aConvertView.FindViewById(Resource.Id.spaceGaugeLayout);
			View aGaugeBudget =
				aConvertView.FindViewById(Resource.Id.gaugeBudget);
			TextView aLabelBudget =
				(TextView) aConvertView.FindViewById(Resource.Id.labelBudget);
			TextView aLabelBudgetPercent =
				(TextView) aConvertView.FindViewById(Resource.Id.labelBudgetPercent);

			// Rows at least 480 dp wide show the percent and budget labels. Narrower rows hide
			// them: the budget amount is Invisible, so it keeps its space, and both percentages
			// are Gone.
			if (m_aMainActivity.GetViewWidthDP() >= 480) {
				aLabelPercent.Visibility = ViewStates.Visible;
				aLabelBudget.Visibility = ViewStates.Visible;
				aLabelBudgetPercent.Visibility = ViewStates.Visible;
			}
			else {
				aLabelPercent.Visibility = ViewStates.Gone;
				aLabelBudget.Visibility = ViewStates.Invisible;
				aLabelBudgetPercent.Visibility = ViewStates.Gone;
			}

			aLabelCategory.Text = aCat.Name;

			// The expense value is negated so that it compares with the positive reference and
			// budget amounts.
			decimal nValue = -m_aTotals.GetExpenseValue(aCat.FullName, true);
			aLabelValue.Text = m_aTotals.Model.FormatCurrency(nValue, m_aTotals.Currency);

			// Share of the reference, shown with one decimal place. For example, 300 against a
			// reference of 1200 gives "25.0 %".
			decimal nPercent = new decimal(100) * nValue / m_nReferenceTotal;
			aLabelPercent.Text = nPercent.ToString("N1") + " %";
			SetGauge(aGaugeValue, nValue, m_nReferenceTotal);

			// Show budget info if there's something
			decimal nBudget = aCat.GetBudgetAmount(m_aTotals);
			// Budget details appear only for a positive budget; the budget gauge then uses the
			// same reference, so both bars share one scale. Both branches set every budget field,
			// so a recycled row keeps none of a previous row's values.
			if (nBudget > 0){
				aBudgetSpaceGauge.Visibility = ViewStates.Visible;
				aLabelBudget.Text = m_aTotals.Model.FormatCurrency(nBudget, m_aTotals.Currency);
				SetGauge(aGaugeBudget, nBudget, m_nReferenceTotal);

				// Spending against the category's own budget picks the value gauge colour. For
				// example, 450 of 400 is 112.5 %, above 110, so the over colour; 380 of 400 is 95
				// %, near; 90 % or less, within. Exactly 90 counts as within and exactly 110 as
				// near.
				decimal nBudgetPercent = new decimal(100) * nValue / nBudget;
				aLabelBudgetPercent.Text = nBudgetPercent.ToString("N1") + " %";

				if (nBudgetPercent > new decimal(110))
					aGaugeValue.SetBackgroundColor(m_aMainActivity.Resources.GetColor(Resource.Color.gaugeBudget_over_color));
				else if (nBudgetPercent > new decimal(90))
					aGaugeValue.SetBackgroundColor(m_aMainActivity.Resources.GetColor(Resource.Color.gaugeBudget_near_color));
				else
					aGaugeValue.SetBackgroundColor(m_aMainActivity.Resources.GetColor(Resource.Color.gaugeBudget_within_color));

			} else {
				// Without a budget, the budget gauge area is made Invisible, so the row keeps its
				// height, and the value gauge gets the not-specified colour.
				aBudgetSpaceGauge.Visibility = ViewStates.Invisible;
				aLabelBudget.Text = null;
				aLabelBudgetPercent.Text = null;
				aGaugeValue.SetBackgroundColor(m_aMainActivity.Resources.GetColor(Resource.Color.gaugeBudget_notspec_color));
			}

			return aConvertView;
		}
	}

	internal class ViewTotalsExpenseListAdapter : ViewTotalsListAdapter
	{
		private MainActivity m_aMainActivity;
		private CategoryTotals m_aTotals;
		private Category m_aParentCategory;
		/// <summary>
		/// Positive expense total under the parent; it is both the heading value and the
		/// denominator for the row percentages and gauges.
		/// </summary>
		private decimal m_nExpenseCatsTotal;
		private Category[] m_vExpenseCats;

		public ViewTotalsExpenseListAdapter(MainActivity aMainActivity, CategoryTotals aTotals, Category aParentCategory)
		{
			m_aMainActivity = aMainActivity;
			m_aTotals = aTotals;
			m_aParentCategory = aParentCategory;

			string sParentCategoryFullName = (aParentCategory != null) ? aParentCategory.FullName : null;
			m_nExpenseCatsTotal = -aTotals.GetExpenseValue(sParentCategoryFullName, true);
			m_vExpenseCats = aTotals.GetExpenseCategories(aParentCategory);
		}

		public override int Count
		{
			get { return m_vExpenseCats.Length + 1; }		// + 1 for heading view
		}

		public override int GetItemViewType(int nPosition)
		{
			// Position 0 is the heading; all later positions are expense rows.
			if (nPosition == 0)
				return ViewType_Heading;
			else
				return ViewType_Expense;
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			int nViewType = GetItemViewType(nPosition);

			switch (nViewType){
			case ViewType_Heading:
				return _GetHeadingView(aConvertView, aParentView);

			default:
			// Default shares the expense case, so any type other than heading builds an expense
			// row.
			case ViewType_Expense:
				Category aCat = GetCategory(nPosition);
				return _GetExpenseView(aConvertView, aParentView, aCat);
			}
		}

		public override Category GetCategory(int nPosition)
		{
			--nPosition;		// adjust for heading row
			// Positions are shifted past the heading; out-of-range positions give null.
			if (nPosition >= 0 && nPosition < m_vExpenseCats.Length)
				return m_vExpenseCats[nPosition];
			else
				return null;
		}

		// ----- Builtin Item View -----

		private View _GetHeadingView(View aConvertView, ViewGroup aParentView)
		{
			if (aConvertView == null){
				aConvertView = m_aMainActivity.LayoutInflater.Inflate (
					Resource.Layout.view_totalsheadingitem,
					aParentView, false);
			}

			TextView aLabelCategory =
				(TextView) aConvertView.FindViewById(Resource.Id.labelCategory);
			TextView aLabelValue =
				(TextView) aConvertView.FindViewById(Resource.Id.labelValue);

			aLabelCategory.Text = (m_aParentCategory != null) ? m_aParentCategory.Name : 
				m_aMainActivity.GetString(Resource.String.label_expense);
			aLabelValue.Text = m_aTotals.Model.FormatCurrency(m_nExpenseCatsTotal, m_aTotals.Currency);

			return aConvertView;
		}

		private View _GetExpenseView(View aConvertView, ViewGroup aParentView, Category aCat)
		{
			if (aConvertView == null){
				aConvertView = m_aMainActivity.LayoutInflater.Inflate (
					Resource.Layout.view_totalsexpenseitem,
					aParentView, false);
			}

			TextView aLabelCategory =
				(TextView) aConvertView.FindViewById(Resource.Id.labelCategory);
			TextView aLabelValue =
				(TextView) aConvertView.FindViewById(Resource.Id.labelValue);
			View aGaugeValue =
				aConvertView.FindViewById(Resource.Id.gaugeValue);
			TextView aLabelPercent =
				(TextView) aConvertView.FindViewById(Resource.Id.labelPercent);

			aLabelCategory.Text = aCat.Name;

			decimal nValue = -m_aTotals.GetExpenseValue(aCat.FullName, true);
			aLabelValue.Text = m_aTotals.Model.FormatCurrency(nValue, m_aTotals.Currency);

			// The percentage is shown only when the total is positive, for example 150 of 600
			// gives "25.0 %"; otherwise the text is cleared. The gauge is set in both cases, and a
			// zero total gives it weight 0.
			if (m_nExpenseCatsTotal > 0) {
				decimal nPercent = new decimal(100) * nValue / m_nExpenseCatsTotal;
				aLabelPercent.Text = nPercent.ToString("N1") + " %";
			} else {
				aLabelPercent.Text = null;
			}
			SetGauge(aGaugeValue, nValue, m_nExpenseCatsTotal);

			return aConvertView;
		}
	}

	// ----- ViewTotalsHomeListAdapter -----

	internal class ViewTotalsHomeListAdapter : ViewTotalsListAdapter
	{
		private MainActivity m_aMainActivity;
		private CategoryTotals m_aTotals;
		private decimal m_nTotalBudget;
		private decimal m_nTotalIncome;
		private decimal m_nTotalExpense;
		/// <summary>
		/// The largest of total budget, income and expenses, so the three home gauges share one
		/// scale and the largest fills its bar. For example, budget 2000, income 2500 and expenses
		/// 1800 give 2500.
		/// </summary>
		private decimal m_nReferenceTotal;

		public ViewTotalsHomeListAdapter(MainActivity aMainActivity, CategoryTotals aTotals)
		{
			m_aMainActivity = aMainActivity;
			m_aTotals = aTotals;
			m_nTotalBudget = aTotals.Model.Categories.GetTotalBudgetAmount(aTotals);
			m_nTotalIncome = aTotals.IncomeTotal;
			m_nTotalExpense = -aTotals.ExpenseTotal;
			m_nReferenceTotal = m_nTotalBudget;
			if (m_nTotalIncome > m_nReferenceTotal) m_nReferenceTotal = m_nTotalIncome;
			if (m_nTotalExpense > m_nReferenceTotal) m_nReferenceTotal = m_nTotalExpense;
		}

		public override Category GetCategory(int nPosition)
		{
			return null;
		}

		public override int Count
		{
			get {
				int nViewCount = 4;		/* graph + income + expense + profit = 4 */
				// A budget row is added only when the total budget is positive; this must match
				// the table in GetItemViewType.
				if (m_nTotalBudget > 0) ++nViewCount;
				return nViewCount;
			}
		}

		public override int GetItemViewType(int nPosition)
		{
			int[] vViewTypes;
			// The table holds five types with a budget and four without, the same counts as Count.
			// Positions past it give -1.
			if (m_nTotalBudget > 0)
				vViewTypes = new int[] { ViewType_Graphic, ViewType_Budget, ViewType_Income, ViewType_Expense, ViewType_Profit };
			else 
				vViewTypes = new int[] { ViewType_Graphic, ViewType_Income, ViewType_Expense, ViewType_Profit };

			if (nPosition >= 0 && nPosition < vViewTypes.Length)
				return vViewTypes[nPosition];
			else
				return -1;
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			int nViewType = GetItemViewType(nPosition);
			switch (nViewType){
			case ViewType_Graphic:
				return _GetGraphicView(aConvertView, aParentView);

			default:
			case ViewType_Budget:
			case ViewType_Income:
			case ViewType_Expense:
			case ViewType_Profit:
				// Default joins these cases, so any type other than graphic, including -1, goes to
				// the line-item builder.
				return _GetItemView(aConvertView, aParentView, nViewType);
			}
		}

		// ----- Builtin Item View -----

		private View _GetGraphicView(View aConvertView, ViewGroup aParentView)
		{
			if (aConvertView == null){
				aConvertView = m_aMainActivity.LayoutInflater.Inflate (
					Resource.Layout.view_totalsitem,
					aParentView, false);
			}

			View aSpaceGaugeLayout =
				aConvertView.FindViewById(Resource.Id.spaceGaugeLayout);
			View aGaugeBudget =
				aConvertView.FindViewById(Resource.Id.gaugeBudget);
			View aGaugeIncome =
				aConvertView.FindViewById(Resource.Id.gaugeIncome);
			View aGaugeExpense =
				aConvertView.FindViewById(Resource.Id.gaugeExpense);
			TextView aLabelIncome =
				(TextView) aConvertView.FindViewById(Resource.Id.labelIncome);
			TextView aLabelExpense =
				(TextView) aConvertView.FindViewById(Resource.Id.labelExpense);

			// Without a budget, the budget gauge area is Invisible and keeps its space. All three
			// gauges are measured against the same reference.
			aSpaceGaugeLayout.Visibility = (m_nTotalBudget > 0) ? ViewStates.Visible : ViewStates.Invisible;
			SetGauge(aGaugeBudget, m_nTotalBudget, m_nReferenceTotal);
			SetGauge(aGaugeIncome, m_nTotalIncome, m_nReferenceTotal);
			SetGauge(aGaugeExpense, m_nTotalExpense, m_nReferenceTotal);
			// Income and expenses are both held as positive amounts, so the sign is added as text.
			aLabelIncome.Text = "+" + m_aTotals.Model.FormatCurrency(m_nTotalIncome, m_aTotals.Currency);
			aLabelExpense.Text = "-" + m_aTotals.Model.FormatCurrency(m_nTotalExpense, m_aTotals.Currency);

			return aConvertView;
		}

		private View _GetItemView(View aConvertView, ViewGroup aParentView, int nItemViewType)
		{
			if (aConvertView == null){
				aConvertView = m_aMainActivity.LayoutInflater.Inflate (
					Resource.Layout.view_totalslineitem,
					aParentView, false);
			}

			TextView aLabelCategory =
				(TextView) aConvertView.FindViewById(Resource.Id.labelCategory);
			TextView aLabelValue =
				(TextView) aConvertView.FindViewById(Resource.Id.labelValue);
			TextView aLabelPercent =
				(TextView) aConvertView.FindViewById(Resource.Id.labelPercent);
			ImageView aIndicatorCaret =
				(ImageView) aConvertView.FindViewById(Resource.Id.indicatorCaret);

			string sCategory = null;
			decimal nValue = 0;
			decimal nPercent = 0;
			bool fDrilldown = false;

			switch (nItemViewType) {
			case ViewType_Budget:
				sCategory = m_aMainActivity.GetString(Resource.String.label_budget);
				nValue = m_nTotalBudget;
				// Budget, income and expense rows show the drill-down caret; the profit row hides
				// it but keeps its space.
				fDrilldown = true;
				break;
			case ViewType_Income:
				sCategory = m_aMainActivity.GetString(Resource.String.label_totalIncome);
				nValue = m_nTotalIncome;
				fDrilldown = true;
				break;
			case ViewType_Expense:
				sCategory = m_aMainActivity.GetString(Resource.String.label_totalExpense);
				nValue = m_nTotalExpense;
				fDrilldown = true;
				break;
			case ViewType_Profit:
				sCategory = m_aMainActivity.GetString(Resource.String.label_profit);
				// Profit is income minus expenses and can be negative. For example, 2500 - 1800
				// gives 700.
				nValue = m_nTotalIncome - m_nTotalExpense;
				break;
			}

			aLabelCategory.Text = sCategory;
			aLabelValue.Text = m_aTotals.Model.FormatCurrency(nValue, m_aTotals.Currency);
			// Every line's percentage is relative to the total budget. For example, expenses of
			// 1800 against a budget of 2000 give "90.0 %". Without a budget the percent label is
			// removed from the layout.
			if (m_nTotalBudget > 0) {
				nPercent = new decimal(100) * nValue / m_nTotalBudget;
				aLabelPercent.Text = nPercent.ToString("N1") + " %";
				aLabelPercent.Visibility = ViewStates.Visible;
			} else {
				aLabelPercent.Text = null;
				aLabelPercent.Visibility = ViewStates.Gone;
			}
			aIndicatorCaret.Visibility = fDrilldown ? ViewStates.Visible : ViewStates.Invisible;

			return aConvertView;
		}
	}
}
