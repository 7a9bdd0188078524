using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Database;
using Android.Views;
using Android.Graphics.Drawables;

using Android.OS;
using Android.Provider;
using Android.Widget;
using Android.Graphics;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Charting;
using AcctStmtView = Galvira.BankingViews.AcctStmtView;

namespace Galvira.BotBanking.ListAdapters
{
    /// <summary>
    /// <para>
    /// List adapter for a <see cref="T:Galvira.BankingViews.AcctStmtView" /> that displays the
    /// list of transaction statements from online accounts for an Android phone app.
    /// </para>
    /// </summary>
    public sealed class ViewAcctStmtListAdapter : StmtListAdapter
    {
        // Public constants
        /// <summary>
        /// The first prefix item for the first period filter. This item is disabled if the
        /// filter has been deactivated.
        /// </summary>
        public const int PREFIX_FILTERFIRST = 3;

        /// <summary>
        /// The first prefix item for the period filter. This item is disabled if the
        /// filter has been deactivated.
        /// </summary>
        public const int PREFIX_FILTERPERIOD = 3;

        /// <summary>
        /// The prefix item for the amount filter. This item is disabled if the filter has
        /// been deactivated.
        /// </summary>
        public const int PREFIX_FILTERAMOUNT = 4;

        /// <summary>
        /// The prefix item for the category filter. This item is disabled if the filter has
        /// been deactivated.
        /// </summary>
        public const int PREFIX_FILTERCATEGORY = 5;

        /// <summary>
        /// The prefix item for the flag filter. This item is disabled if the
        /// filter has been deactivated.
        /// </summary>
        public const int PREFIX_FILTERFLAG = 6;

        /// <summary>
        /// The prefix item for the transaction type filter. This item is disabled if the
        /// filter has been deactivated.
        /// </summary>
        public const int PREFIX_FILTERTRANSACTIONTYPE = 7;

        /// <summary>
        /// The prefix item showing the available funds and the overdraft limit of the
        /// single selected account.
        /// </summary>
        public const int PREFIX_AVAILABLEITEM = 8;

        /// <summary>
        /// The prefix item for a chart view displayed at the top of the list. Optional.
        /// </summary>
        public const int PREFIX_BALANCECHART = 9;

        /// <summary>
        /// Seven prefix types can be active at once: five filter chips, the available-funds item
        /// and the balance chart. This value sizes the list in GetPrefixTypes and is reported to
        /// the base class as the type count.
        /// </summary>
        private const int PREFIX_TYPECOUNT = 7;

        /// <summary>
        /// The adapter only reads from the model view; the filter is the one shared object it also
        /// changes.
        /// </summary>
        private AcctStmtView m_aModelView;
        private AcctStmtFilter m_aFilter;
        private Action<View, AcctStmtEntry> m_fnOnIconClicked;

        /// <summary>
        /// Holds the built balance chart so recycled chart rows reuse it. NotifyDataSetChanged
        /// clears it so the next chart row rebuilds it from the current accounts.
        /// </summary>
        private Chart m_aChartCache;

        /// <summary>
        /// <para>
        /// Constructor.
        /// </para>
        /// </summary>
        /// <param name="aModelView">
        /// <para>
        /// The model view to display.
        /// </para>
        /// </param>
        /// <param name="aCategoryIconSource">
        /// <para>
        /// The category icon source.
        /// </para>
        /// </param>
        /// <param name="fnOnCategoryIconClicked">
        /// <para>
        /// The delegate to call when a category icon was clicked.
        /// </para>
        /// </param>
        /// <param name="nItemResID">
        /// <para>
        /// The layout resource identifier of a model object list item.
        /// </para>
        /// </param>
        /// <param name="nFlags">
        /// <para>
        /// Optional view list flags.
        /// </para>
        /// </param>
        public ViewAcctStmtListAdapter(AcctStmtView aModelView, CategoryIconSource aCategoryIconSource, Action<View, AcctStmtEntry> fnOnCategoryIconClicked, int nItemResID, AcctStmtViewListFlags nFlags)
            : base(aModelView, aCategoryIconSource, nItemResID, (nFlags & AcctStmtViewListFlags.WithStatusItem) != 0, true)
        {
            // Filter set-up has to come after the base constructor, because GetPrefixTypes and
            // every close button read m_aFilter.
            m_aModelView = aModelView;
            m_aFilter = aModelView.Filter;
            // When the view has no filter yet, a fresh one is created and stored back on the view.
            // The view and the adapter then share one instance, so clearing a chip changes the
            // view's own filter.
            if (m_aFilter == null)
            {
                m_aFilter = new AcctStmtFilter(aModelView.Model);
                aModelView.Filter = m_aFilter;
            }

            m_fnOnIconClicked = fnOnCategoryIconClicked;
        }
        /// <summary>
        /// <para>
        /// Notifies observers that the underlying data has changed.
        /// </para>
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            // The cache is cleared before the base notifies observers. Otherwise a redraw started
            // by that notification could bind the old chart.
            m_aChartCache = null;
            base.NotifyDataSetChanged();
        }
        /// <summary>
        /// <para>
        /// Returns the number of prefix types in this instance.
        /// </para>
        /// </summary>
        ///
        /// <value>
        /// <para>
        /// The number of prefix types.
        /// </para>
        /// </value>
        protected override int PrefixTypeCount { get { return PREFIX_TYPECOUNT; } }
        /// <summary>
        /// <para>
        /// Returns an array with the enabled prefix position types. The prefix position
        /// types must be stored in the array in the same order as the items are supposed
        /// to fit on the screen.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para>
        /// An array with the currently active prefix items.
        /// </para>
        /// </returns>
        protected override int[] GetPrefixTypes()
        {
            // The order of the additions sets the order of the prefix rows on screen. With every
            // filter active and the chart flag set, the chip rows come in this order: period,
            // amount, category, flag, transaction type.
            List<int> aList = new List<int>(PREFIX_TYPECOUNT);

            // A filter chip is added only when that filter is set. If nothing is filtered, no chip
            // rows appear.
            if (m_aFilter.Period != AcctStmtFilterPeriod.Null)
            {
                aList.Add(PREFIX_FILTERPERIOD);
            }
            if (m_aFilter.AmountFilter != AcctStmtFilterAmount.None)
            {
                aList.Add(PREFIX_FILTERAMOUNT);
            }
            // For categories, null means no category filter. A non-null collection, even an empty
            // one, still gets a chip.
            if (m_aFilter.Categories != null)
            {
                aList.Add(PREFIX_FILTERCATEGORY);
            }
            if (m_aFilter.FlagBits != 0)
            {
                aList.Add(PREFIX_FILTERFLAG);
            }
            if (m_aFilter.TransactionType != AcctStmtEntryTranCode.Other)
            {
                aList.Add(PREFIX_FILTERTRANSACTIONTYPE);
            }

            // The chart appears only when the flag is set and no filter is active. A filtered list
            // would not match a chart of total balances.
            if (((m_aModelView.ListFlags & AcctStmtViewListFlags.WithChartItem) != 0)
                && m_aFilter.IsNullFilter)
            {
                aList.Add(PREFIX_BALANCECHART);
            }
            // The available-funds row shows only what a single account reports, so it is added
            // only then.
            if ((m_aModelView.SingleAcct != null)
                && ((m_aModelView.SingleAcct.BalanceFlags & AcctBalanceFlags.LineOfCredit) != 0))
            {
                aList.Add(PREFIX_AVAILABLEITEM);
            }

            return aList.ToArray();
        }
        /// <summary>
        /// <para>
        /// Determines whether prefix item is enabled.
        /// </para>
        /// </summary>
        /// <param name="nPosition">
        /// <para>
        /// The 0-based prefix position.
        /// </para>
        /// </param>
        /// <param name="nPrefixType">
        /// <para>
        /// A prefix position type.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// A System.Boolean value.
        /// </para>
        /// </returns>
        protected override bool IsPrefixEnabled(int nPosition, int nPrefixType)
        {
            // Only the filter chips return true. The chart and the available-funds item return
            // false.
            switch (nPrefixType)
            {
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
        // factory method
        /// <summary>
        /// <para>
        /// Returns a prefix View for display.
        /// </para>
        /// </summary>
        /// <param name="nPosition">
        /// <para>
        /// The 0-based prefix position of the item for which to return the View.
        /// </para>
        /// </param>
        /// <param name="nPrefixType">
        /// <para>
        /// A prefix position type.
        /// </para>
        /// </param>
        /// <param name="aView">
        /// <para>
        /// Optional. Recycled View to render data into if possible or null if not.
        /// </para>
        /// </param>
        /// <param name="aParentView">
        /// <para>
        /// Parent View. Used to create an inflater context and as a parent for this view.
        /// Recycled Views have been properly initialized with this parent whereas converted
        /// Views had aParentView passed in as their parent.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// A View displaying summary data of the item at the nPosition position.
        /// </para>
        /// </returns>
        protected override View GetPrefixView(int nPosition, int nPrefixType, View aView, ViewGroup aParentView)
        {
            // Tracks whether the row was just inflated, so close-button handlers are attached once
            // per view and not again on each rebind.
            bool fNewView = false;

            if (aView == null)
            {
                // The chart and available-funds rows have their own layouts. All filter chips
                // share the info list item layout, so a recycled chip view can serve any filter
                // type.
                switch (nPrefixType)
                {
                    case PREFIX_AVAILABLEITEM:
                        aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_stmtavailablelistitem);
                        break;
                    case PREFIX_BALANCECHART:
                        aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_stmtchartlistitem);
                        break;
                    default:
                        aView = Bot.Inflate(aParentView, Resource.Layout.infolistitem);
                        break;
                }

                fNewView = true;
            }

            switch (nPrefixType)
            {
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
                    // The cast relies on the chart row layout having a FrameLayout root.
                    _SetupBalanceChartView((FrameLayout)aView, fNewView);
                    break;
                case PREFIX_AVAILABLEITEM:
                    // SingleAcct is passed without a null check, so this row must only be shown
                    // while one account is selected.
                    Acct aAcct = m_aModelView.SingleAcct;

                    _SetupAvailableItemView(aView, aAcct);
                    break;
            }

            return aView;
        }
        // factory method
        /// <summary>
        /// <para>
        /// Returns a status View for display.
        /// </para>
        /// </summary>
        /// <param name="aView">
        /// <para>
        /// Optional. Recycled View to render data into if possible or null if not.
        /// </para>
        /// </param>
        /// <param name="aParentView">
        /// <para>
        /// Parent View. Used to create an inflater context and as a parent for this view.
        /// Recycled Views have been properly initialized with this parent whereas converted
        /// Views had aParentView passed in as their parent.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// The status View.
        /// </para>
        /// </returns>
        protected override View GetStatusView(View aView, ViewGroup aParentView)
        {
            if (aView == null)
            {
                aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_stmtbalanceitem);
            }

            // The balance layout has to supply the standard text1 and text2 ids.
            TextView aStatusValueTextView = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
            TextView aStatusDateTextView = aView.FindViewById<TextView>(Android.Resource.Id.Text2);

            aStatusValueTextView.Text = m_aModelView.StatusValueDisplayString;
            // Zero counts as a plus amount and takes ColorPlusAmount.
            aStatusValueTextView.SetTextColor((m_aModelView.StatusValue >= 0) ? ColorPlusAmount : ColorMinusAmount);

            Acct aAcct = m_aModelView.SingleAcct;

            if (aAcct != null)
            {
                DateTime aSummaryDate = aAcct.GetSummaryDate();

                // DateTime.MinValue means the account has no summary date, so the date line is
                // hidden and not shown as a bogus date.
                if (aSummaryDate > DateTime.MinValue)
                {
                    aStatusDateTextView.Text = Model.FormatDateTime(aSummaryDate);
                    aStatusDateTextView.Visibility = ViewStates.Visible;
                }
                else
                {
                    aStatusDateTextView.Text = null;
                    aStatusDateTextView.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                // With no single account, as when several accounts are shown, the date line is
                // hidden.
                aStatusDateTextView.Visibility = ViewStates.Gone;
            }

            return aView;
        }
        /// <summary>
        /// <para>
        /// Gets the separator value to use for the specified statement item, e.g. the balance.
        /// </para>
        /// </summary>
        /// <param name="aPaymt">
        /// <para>
        /// The statement item in question.
        /// </para>
        /// </param>
        /// <param name="sCurrencyCode">
        /// <para>
        /// The currency code to use for the value to retrieve.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// The separator value.
        /// </para>
        /// </returns>
        protected override decimal GetSeparatorValue(Paymt aPaymt, string sCurrencyCode)
        {
            // A null item yields Decimal.MinValue as the separator value.
            if (aPaymt == null)
            {
                return System.Decimal.MinValue;
            }
            else
            {
                // The separator shows the total balance as of the entry's date in the requested
                // currency.
                return m_aModelView.GetTotalEntryBalance(aPaymt.Date.ToDateTime(), sCurrencyCode);
            }
        }
        /// <summary>
        /// <para>
        /// Called when the icon for the specified transaction item was clicked.
        /// </para>
        /// </summary>
        /// <param name="aIconView">
        /// <para>
        /// The view in question.
        /// </para>
        /// </param>
        /// <param name="aPaymt">
        /// <para>
        /// The statement item in question.
        /// </para>
        /// </param>
        protected override void OnIconClicked(View aIconView, Paymt aPaymt)
        {
            if (m_fnOnIconClicked != null)
            {
                // Every item in this adapter is expected to be an AcctStmtEntry. Any other Paymt
                // makes this cast throw.
                m_fnOnIconClicked(aIconView, (AcctStmtEntry)aPaymt);
            }
        }

        // Private methods
        private void _SetupFilterPeriodView(View aView, bool fNewView)
        {
            _SetupFilterView(aView, Resource.Drawable.ic_filter_period, m_aFilter.PeriodText);

            if (fNewView)
            {
                ImageView aDisableFilterButton = (ImageView)aView.FindViewById(Resource.Id.close);

                // This handler captures the adapter's shared filter, not the row. A recycled chip
                // that is later rebound to another filter type still clears the period filter.
                aDisableFilterButton.Click += delegate
                {
                    // Zero is taken as meaning no period. GetPrefixTypes drops this chip only if 0
                    // equals AcctStmtFilterPeriod.Null.
                    m_aFilter.Period = 0;
                };
            }
        }
        private void _SetupFilterAmountView(View aView, bool fNewView)
        {
            _SetupFilterView(aView, Resource.Drawable.ic_filter_amount, m_aFilter.AmountText);

            if (fNewView)
            {
                ImageView aDisableFilterButton = (ImageView)aView.FindViewById(Resource.Id.close);

                aDisableFilterButton.Click += delegate
                {
                    m_aFilter.AmountFilter = 0;
                };
            }
        }
        private void _SetupFilterCategoryView(View aView, bool fNewView)
        {
            _SetupFilterView(aView, Resource.Drawable.ic_filter_categories, m_aFilter.CategoriesText);

            if (fNewView)
            {
                ImageView aDisableFilterButton = (ImageView)aView.FindViewById(Resource.Id.close);

                aDisableFilterButton.Click += delegate
                {
                    // Null brings back the no-category-filter state tested in GetPrefixTypes.
                    m_aFilter.Categories = null;
                };
            }
        }
        private void _SetupFilterFlagView(View aView, bool fNewView)
        {
            _SetupFilterView(aView, Resource.Drawable.ic_filter_flag, m_aFilter.FlagText);

            if (fNewView)
            {
                ImageView aDisableFilterButton = (ImageView)aView.FindViewById(Resource.Id.close);

                aDisableFilterButton.Click += delegate
                {
                    m_aFilter.FlagBits = 0;
                };
            }
        }
        private void _SetupFilterTransactionTypeView(View aView, bool fNewView)
        {
            _SetupFilterView(aView, Resource.Drawable.ic_filter_trantype, m_aFilter.TransactionTypeText);

            if (fNewView)
            {
                ImageView aDisableFilterButton = (ImageView)aView.FindViewById(Resource.Id.close);

                aDisableFilterButton.Click += delegate
                {
                    m_aFilter.TransactionType = 0;
                };
            }
        }
        private static void _SetupFilterView(View aView, int nIconResID, string sText)
        {
            // Filter chips use the standard icon, text1 and text2 ids of the info list item
            // layout.
            ImageView aIconImageView = (ImageView)aView.FindViewById(Android.Resource.Id.Icon);
            TextView aText1TextView = (TextView)aView.FindViewById(Android.Resource.Id.Text1);
            TextView aText2TextView = (TextView)aView.FindViewById(Android.Resource.Id.Text2);

            aIconImageView.SetImageResource(nIconResID);

            // Text1 is cleared and hidden so a chip shows only the filter description in text2.
            aText1TextView.Text = null;
            aText1TextView.Visibility = ViewStates.Gone;

            aText2TextView.Text = sText;
            aText2TextView.Visibility = ViewStates.Visible;
        }
        private void _SetupBalanceChartView(FrameLayout aView, bool fNewView)
        {
            ChartView aChart = aView.FindViewById<ChartView>(Resource.Id.viewacct_stmtchartview);

            // A new renderer is created on every bind, but the chart it draws comes from the
            // cache.
            ChartLineRenderer aRenderer = new ChartLineRenderer(_GetChart(aChart.Context));

            aChart.Renderer = aRenderer;
        }
        private void _SetupAvailableItemView(View aView, Acct aAcct)
        {
            LinearLayout aRow = aView.FindViewById<LinearLayout>(Resource.Id.viewacct_availablevaluerow);
            TextView aLabel = aView.FindViewById<TextView>(Resource.Id.viewacct_availablevaluelabel);
            TextView aValue = aView.FindViewById<TextView>(Resource.Id.viewacct_availablevalue);
            LinearLayout aRow2 = aView.FindViewById<LinearLayout>(Resource.Id.viewacct_overdraftlimitrow);
            TextView aLabel2 = aView.FindViewById<TextView>(Resource.Id.viewacct_overdraftlimitlabel);
            TextView aValue2 = aView.FindViewById<TextView>(Resource.Id.viewacct_overdraftlimit);

            // Each row appears only when the account reports that value. The flags tell an
            // unreported amount apart from a zero amount.
            if ((aAcct.BalanceFlags & AcctBalanceFlags.LineOfCredit) != 0)
            {
                // Zero available funds count as a plus amount. The overdraft limit below is never
                // colored.
                aValue.SetTextColor((aAcct.AvailableFunds >= 0) ? ColorPlusAmount : ColorMinusAmount);
                aValue.Text = ModelAmount.FormatCurrency(aAcct.AvailableFunds, aAcct.CurrencyCode);
                aRow.Visibility = ViewStates.Visible;
            }
            else
            {
                aValue.Text = null;
                aRow.Visibility = ViewStates.Gone;
            }

            if ((aAcct.BalanceFlags & AcctBalanceFlags.LineOfCredit) != 0)
            {
                aValue2.Text = ModelAmount.FormatCurrency(aAcct.OverdraftLimit, aAcct.CurrencyCode);
                aRow2.Visibility = ViewStates.Visible;
            }
            else
            {
                aValue2.Text = null;
                aRow2.Visibility = ViewStates.Gone;
            }
        }
        private Chart _GetChart(Context aContext)
        {
            if (m_aChartCache == null)
            {
                // The chart is built from all selected accounts in the view's status currency, so
                // it matches the balance shown in the status view.
                BankingCharts aBankingCharts = new BankingChartsImpl(aContext);

                m_aChartCache = aBankingCharts.CreateBalanceChart(m_aModelView.SelectedAccts, m_aModelView.StatusCurrency);
            }

            return m_aChartCache;
        }
    }
}
