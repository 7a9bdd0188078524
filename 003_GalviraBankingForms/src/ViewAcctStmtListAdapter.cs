/*
 * Binds a filtered account statement list on top of StmtListAdapter, adding header rows
 * ("prefixes") before the entries, a status row, per-day balance separators and category-icon
 * clicks. GetPrefixTypes builds the prefix list from the shared AcctStmtFilter and the model
 * view's list flags. GetPrefixView inflates or reuses a row and passes it to one setup method per
 * prefix type. Each filter row has a close button that clears only its own criterion on the shared
 * filter object. The balance chart is built lazily and cached until NotifyDataSetChanged drops it,
 * so a data change forces a rebuild on the next chart bind.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.Charting;
using Galvira.FinModel;
using AcctStmtViewListFlags = Galvira.BankingViews.AcctStmtViewListFlags;

namespace Galvira.BankingForms
{
/// <summary>
/// Adapter for a list of account statement entries.
/// </summary>
public sealed class ViewAcctStmtListAdapter : StmtListAdapter
{
	#region Prefix Types

	/// <summary>
	/// Has the same value as PREFIX_FILTERPERIOD, the lowest of the filter prefix codes.
	/// </summary>
	public const int PREFIX_FILTERFIRST     = 3;

	public const int PREFIX_FILTERPERIOD    = 3;
	public const int PREFIX_FILTERAMOUNT    = 4;
	public const int PREFIX_FILTERCATEGORY  = 5;
	public const int PREFIX_FILTERFLAG      = 6;
	public const int PREFIX_FILTERTRANSACTIONTYPE = 7;
	public const int PREFIX_AVAILABLEITEM   = 8;
	public const int PREFIX_BALANCECHART    = 9;

	/// <summary>
	/// The seven codes 3 through 9 are the distinct prefix types; GetPrefixTypes also uses this
	/// count as its list's initial capacity.
	/// </summary>
	private const int PREFIX_TYPECOUNT      = 7;

	#endregion
	#region Constructors

	/// <summary>
	/// Only the NoDateGrouping bit of nFlags is used, reduced to a bool for the base class; the
	/// balance-chart check later reads m_aModelView.ListFlags rather than nFlags.
	/// </summary>
	public ViewAcctStmtListAdapter(AcctStmtView aModelView, CategoryIconSource aCategoryIconSource, Action<View, AcctStmtEntry> fnOnCategoryIconClicked, 
		int nItemResID, AcctStmtViewListFlags nFlags) : 
		base(aModelView, aCategoryIconSource, nItemResID, (nFlags & AcctStmtViewListFlags.NoDateGrouping) != 0, true)
	{
		m_aModelView = aModelView;

		m_aFilter = aModelView.Filter;
		// Without a filter, a fresh AcctStmtFilter is created and written back to the model view,
		// so the adapter and the model view hold the same object; GetPrefixTypes and the close
		// handlers dereference m_aFilter without null checks.
		if(m_aFilter == null) {
			//use a filter object in case we want to use filter settings
			m_aFilter = new AcctStmtFilter(m_aModelView.Model);
			aModelView.Filter = m_aFilter;
		}

		m_fnOnIconClicked = fnOnCategoryIconClicked;
	}

	#endregion
	#region Overrides -- Data

	public override void NotifyDataSetChanged()
	{
		// Dropping the cached chart makes the next _GetChart call rebuild it from the current
		// accounts and currency.
		m_aChartCache = null;
		base.NotifyDataSetChanged();
	}

	#endregion
	#region Overrides -- Prefix


	protected override int PrefixTypeCount { get { return PREFIX_TYPECOUNT; } }

	protected override int[] GetPrefixTypes()
	{
		var vPrefixes = new List<int>(PREFIX_TYPECOUNT);

		// Each active criterion adds one row in this fixed order: period, amount, category, flag,
		// transaction type. For example, with only a period and a flag set, the result is {3, 6}.
		if(m_aFilter.Period != AcctStmtFilterPeriod.None)
			vPrefixes.Add(PREFIX_FILTERPERIOD);
		if(m_aFilter.AmountFilter != AcctStmtFilterAmount.None)
			vPrefixes.Add(PREFIX_FILTERAMOUNT);
		if(m_aFilter.Categories != null)
			vPrefixes.Add(PREFIX_FILTERCATEGORY);
		if(m_aFilter.FlagBits != 0)
			vPrefixes.Add(PREFIX_FILTERFLAG);
		if(m_aFilter.TransactionType != AcctStmtEntryTranCode.None)
			vPrefixes.Add(PREFIX_FILTERTRANSACTIONTYPE);

		// The chart row is added last, and only when the BalanceChart list flag is set and the
		// filter reports IsNullFilter.
		if((m_aModelView.ListFlags & AcctStmtViewListFlags.BalanceChart) != 0 && m_aFilter.IsNullFilter)
			vPrefixes.Add(PREFIX_BALANCECHART);

		return vPrefixes.ToArray();
	}

	protected override bool IsPrefixEnabled(int nPosition, int nPrefixType)
	{
		// Only the five filter rows return true; the balance chart, the available-funds row and
		// any other code return false.
		switch(nPrefixType) {
		case PREFIX_FILTERPERIOD:
		case PREFIX_FILTERAMOUNT:
		case PREFIX_FILTERCATEGORY:
		case PREFIX_FILTERFLAG:
		case PREFIX_FILTERTRANSACTIONTYPE:
			return true;
		default:
			return false;
		}
	}

	protected override View GetPrefixView(int nPosition, int nPrefixType, View aView, ViewGroup aParentView)
	{
		bool fNewView = false;

		// A recycled view is reused as it is. The layout chosen here depends on the prefix type,
		// and fNewView marks a just-inflated row so that click handlers are attached once per
		// view, not once per bind.
		if(aView == null) {
			switch(nPrefixType) {
			case PREFIX_BALANCECHART:
				aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_stmtchartlistitem);
				break;
			case PREFIX_AVAILABLEITEM:
				aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_stmtavailablelistitem);
				break;
			default:
				aView = Bot.Inflate(aParentView, Resource.Layout.infolistitem);
				break;
			}

			fNewView = true;
		}

		switch(nPrefixType) {
		case PREFIX_FILTERPERIOD:
			_SetupFilterPeriodView(aView, fNewView);
			break;
		case PREFIX_FILTERAMOUNT:
			_SetupFilterAmountView(aView, fNewView);
			break;
		case PREFIX_FILTERCATEGORY:
			_SetupFilterCategoryView(aView, fNewView);
			break;
		case PREFIX_FILTERFLAG:
			_SetupFilterFlagView(aView, fNewView);
			break;
		case PREFIX_FILTERTRANSACTIONTYPE:
			_SetupFilterTransactionTypeView(aView, fNewView);
			break;
		case PREFIX_BALANCECHART:
			_SetupBalanceChartView((FrameLayout)aView, fNewView);
			break;
		case PREFIX_AVAILABLEITEM:
			// Reads the single account from the model view and passes it to
			// _SetupAvailableItemView, which reads its balance flags directly.
			Acct aAcct = m_aModelView.SingleAcct;
			_SetupAvailableItemView(aView, aAcct);
			break;
		}
		return aView;
	}

	protected override View GetStatusView(View aView, ViewGroup aParentView)
	{
		if(aView == null) {
			aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_stmtbalanceitem);
		}

		var aLabelBox = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
		var aValueBox = aView.FindViewById<TextView>(Android.Resource.Id.Text2);
		aLabelBox.Text = m_aModelView.StatusValueDisplayString;
		// Non-negative status values use ColorPlusAmount and negative ones use ColorMinusAmount;
		// zero counts as plus.
		aLabelBox.SetTextColor(m_aModelView.StatusValue >= 0m ? (Android.Graphics.Color)ColorPlusAmount : (Android.Graphics.Color)ColorMinusAmount);

		Acct aAcct = m_aModelView.SingleAcct;
		if(aAcct != null) {
			DateTime dtSummary = aAcct.GetSummaryDate();
			// DateTime.MinValue is treated as having no summary date, so the date box is hidden
			// instead of showing that value.
			if(dtSummary > DateTime.MinValue) {
				aValueBox.Text = Model.FormatDateTime(dtSummary);
				aValueBox.Visibility = ViewStates.Visible;
			} else {
				aValueBox.Text = null;
				aValueBox.Visibility = ViewStates.Gone;
			}
		} else {
			// When SingleAcct is null, the date box is hidden.
			aValueBox.Visibility = ViewStates.Gone;
		}

		return aView;
	}

	/// <summary>
	/// A null payment yields decimal.MinValue; otherwise the separator shows the model view's total
	/// entry balance for that payment's date in the given currency.
	/// </summary>
	protected override decimal GetSeparatorValue(Paymt aPaymt, string sCurrencyCode)
	{
		//get the balance for the day
		if(aPaymt == null)
			return decimal.MinValue;
		return m_aModelView.GetTotalEntryBalance(aPaymt.Date.ToDateTime(), sCurrencyCode);
	}

	protected override void OnIconClicked(View aIconView, Paymt aPaymt)
	{
		// The cast assumes each payment in this list is an AcctStmtEntry; when no callback was
		// supplied, the click is ignored.
		if(m_fnOnIconClicked != null)
			m_fnOnIconClicked(aIconView, (AcctStmtEntry)aPaymt);
	}

	#endregion
	#region Filter Views

	private void _SetupFilterPeriodView(View aView, bool fNewView)
	{
		_SetupFilterView(aView, Resource.Drawable.ic_filter_period, m_aFilter.PeriodText);
		if(fNewView) {
			// The handler clears the period on the shared filter and does not touch the row
			// itself; the amount, category, flag and transaction-type rows below follow the same
			// pattern for their own criterion.
			aView.FindViewById(Resource.Id.close).Click += delegate {
				m_aFilter.Period = AcctStmtFilterPeriod.None;
			};
		}
	}

	private void _SetupFilterAmountView(View aView, bool fNewView)
	{
		_SetupFilterView(aView, Resource.Drawable.ic_filter_amount, m_aFilter.AmountText);
		if(fNewView) {
			aView.FindViewById(Resource.Id.close).Click += delegate {
				m_aFilter.AmountFilter = AcctStmtFilterAmount.None;
			};
		}
	}

	private void _SetupFilterCategoryView(View aView, bool fNewView)
	{
		_SetupFilterView(aView, Resource.Drawable.ic_filter_categories, m_aFilter.CategoriesText);
		if(fNewView) {
			aView.FindViewById(Resource.Id.close).Click += delegate {
				m_aFilter.Categories = null;
			};
		}
	}

	private void _SetupFilterFlagView(View aView, bool fNewView)
	{
		_SetupFilterView(aView, Resource.Drawable.ic_filter_flag, m_aFilter.FlagText);
		if(fNewView) {
			aView.FindViewById(Resource.Id.close).Click += delegate {
				m_aFilter.FlagBits = 0;
			};
		}
	}

	private void _SetupFilterTransactionTypeView(View aView, bool fNewView)
	{
		_SetupFilterView(aView, Resource.Drawable.ic_filter_trantype, m_aFilter.TransactionTypeText);
		if(fNewView) {
			aView.FindViewById(Resource.Id.close).Click += delegate {
				m_aFilter.TransactionType = AcctStmtEntryTranCode.None;
			};
		}
	}

	private static void _SetupFilterView(View aView, int nIconResID, string sText)
	{
		// Expects the row to provide Icon1, Text1 and Text2. The label line is hidden, so only the
		// icon and the filter's descriptive text show.
		var aIconView = (ImageView)aView.FindViewById(Android.Resource.Id.Icon1);
		var aLabeView = (TextView)aView.FindViewById(Android.Resource.Id.Text1);
		var aValueView = (TextView)aView.FindViewById(Android.Resource.Id.Text2);

		aIconView.SetImageResource(nIconResID);
		aLabeView.Text = null;
		aLabeView.Visibility = ViewStates.Gone;
		aValueView.Text = sText;
		aValueView.Visibility = ViewStates.Visible;
	}

	#endregion
	#region Chart View

	private void _SetupBalanceChartView(FrameLayout aView, bool fNewView)
	{
		var aChartView = aView.FindViewById<ChartView>(Resource.Id.viewacct_stmtchartview);

		// A new renderer is created on every bind but wraps the cached chart, so the chart itself
		// is built once until the next data change.
		var aChartRenderer = new ChartLineRenderer(_GetChart(aChartView.Context));

		aChartView.Renderer = aChartRenderer;

		if(fNewView)
		{
			// The help button is shown and wired only for one OEM name and only on first
			// inflation, so repeated binds do not stack click handlers; the null check allows a
			// layout without the button.
			if(ModelOEM.OEMName == "VALNORIA")
			{
				var aButton = aView.FindViewById<ImageButton>(Resource.Id.viewacct_stmtcharthelpbutton);
				if(aButton != null)
				{
					aButton.Visibility = ViewStates.Visible;
					aButton.Click += (a,e) => {
						BotDialogs.Info(aButton.Context, Resource.String.viewacctstmtlistadapter_stmtcharthelpbutton, null);
					};
				}
			}
		}
	}

	private void _SetupAvailableItemView(View aView, Acct aAcct)
	{
		var aAvailableRow = aView.FindViewById<LinearLayout>(Resource.Id.viewacct_availablevaluerow);
		var aAvailableLabel = aView.FindViewById<TextView>(Resource.Id.viewacct_availablevaluelabel);
		var aAvailableValue = aView.FindViewById<TextView>(Resource.Id.viewacct_availablevalue);
		var aOverdraftRow = aView.FindViewById<LinearLayout>(Resource.Id.viewacct_overdraftlimitrow);
		var aOverdraftLabel = aView.FindViewById<TextView>(Resource.Id.viewacct_overdraftlimitlabel);
		var aOverdraft = aView.FindViewById<TextView>(Resource.Id.viewacct_overdraftlimit);

		// Each row shows only when the account's BalanceFlags has the matching bit. Otherwise its
		// text is cleared and the row collapsed, so a reused view does not keep an earlier
		// account's value.
		if((aAcct.BalanceFlags & AcctBalanceFlags.AvailableFunds) != 0) {
			// Zero available funds gets the plus colour.
			aAvailableValue.SetTextColor(aAcct.AvailableFunds >= 0m ? (Android.Graphics.Color)ColorPlusAmount : (Android.Graphics.Color)ColorMinusAmount);
			aAvailableValue.Text = aAcct.Model.FormatCurrency(aAcct.AvailableFunds, aAcct.CurrencyCode);
			aAvailableRow.Visibility = ViewStates.Visible;
		} else {
			aAvailableValue.Text = null;
			aAvailableRow.Visibility = ViewStates.Gone;
		}

		if((aAcct.BalanceFlags & AcctBalanceFlags.OverdraftLimit) != 0) {
			aOverdraft.Text = aAcct.Model.FormatCurrency(aAcct.OverdraftLimit, aAcct.CurrencyCode);
			aOverdraftRow.Visibility = ViewStates.Visible;
		} else {
			aOverdraft.Text = null;
			aOverdraftRow.Visibility = ViewStates.Gone;
		}
	}

	private Chart _GetChart(Context aContext)
	{
		// Lazily builds the balance chart for the selected accounts in the status currency, using
		// the context of the chart view that first asks for it.
		if(m_aChartCache == null) {
			BankingCharts aCharts = new BankingChartsImpl(aContext);
			m_aChartCache = aCharts.CreateBalanceChart(m_aModelView.SelectedAccts, m_aModelView.StatusCurrency);
		}
		return m_aChartCache;
	}

	#endregion
	#region Data

	private AcctStmtView        m_aModelView;
	/// <summary>
	/// Taken from, or written back to, m_aModelView.Filter in the constructor; it is not null after
	/// construction.
	/// </summary>
	private AcctStmtFilter      m_aFilter;
	private Action<View,AcctStmtEntry> m_fnOnIconClicked;
	/// <summary>
	/// Cached balance chart; null means it is not yet built or was dropped by NotifyDataSetChanged.
	/// </summary>
	private Chart               m_aChartCache;

	#endregion
}
}
