/*
 * Shows account portfolio items in an Android list that may begin with a chart row and a status
 * row, each switched on by a flag. GetItemViewType walks the flags in a fixed order, chart first
 * and then status. GetPortfItemAt and Count use m_nFlagCount, which CryUtil.PopCount derives from
 * the flags, as the number of leading rows. The chart is built on first need from the model view's
 * selected accounts and status currency. It is cached until the next NotifyDataSetChanged, which
 * SetItems triggers. Header rows appear only while at least one item exists.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.Charting;
using Galvira.Crypto;
using Galvira.FinModel;
using Galvira.BotUtil;
using AcctPortfView = Galvira.BankingViews.AcctPortfView;

namespace Galvira.BotBanking.ListAdapters
{
    //=======================================================================
    /// <summary>
    /// A generic ListAdapter for displaying an account portfolio.
    /// </summary>
    public sealed class ViewAcctPortfListAdapter : BaseAdapter
    {
        /// <summary>
        /// The public type values run 0 to 2, under ITEMVIEWTYPE__COUNT, as ListView requires for
        /// recycling by type.
        /// </summary>
        public const int ITEMVIEWTYPE_PORTFITEM = 0;
        public const int ITEMVIEWTYPE_STATUS = 1;
        public const int ITEMVIEWTYPE_CHART = 2;
        private const int ITEMVIEWTYPE__COUNT = 3;

        private AcctPortfView m_aModelView;
        private AcctPortfItem[] m_vPortf;
        private AcctPortfViewListFlags m_nFlags;
        /// <summary>
        /// The number of leading rows. It must equal the header rows that GetItemViewType
        /// recognises, or items shift off by that difference.
        /// </summary>
        private int m_nFlagCount;
        /// <summary>
        /// Null until a chart row is first drawn, and reset on every NotifyDataSetChanged.
        /// </summary>
        private Chart m_aChartCache;

        //-------------------------------------------------------------------
        // ctor
        //-------------------------------------------------------------------

        public ViewAcctPortfListAdapter(AcctPortfView aModelView, AcctPortfViewListFlags nFlags)
        {
            m_aModelView = aModelView;
            m_vPortf = new AcctPortfItem[] { };
            m_nFlags = nFlags;
            // Computed once, because the flags cannot change after construction.
            m_nFlagCount = CryUtil.PopCount((int)m_nFlags);
        }

        //-------------------------------------------------------------------
        // public methods
        //-------------------------------------------------------------------

        //-------------------------------------------------------------------
        /// <summary>
        /// Initialize the adapter with a list of portfolio objects.
        /// </summary>

        public void SetItems(AcctPortfItem[] vPortf)
        {
            // A null array becomes empty, so the list then shows neither header rows nor items.
            m_vPortf = vPortf == null ? new AcctPortfItem[] { } : vPortf;
            NotifyDataSetChanged();
        }

        // IListAdapter
        // --------------------------------------------------------------

        //-------------------------------------------------------------------

        public override void NotifyDataSetChanged()
        {
            // The cache is cleared before the base notification, so any chart row drawn afterwards
            // is rebuilt from current model data.
            m_aChartCache = null;

            base.NotifyDataSetChanged();
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Returns the number of items this adapter represents.
        /// </summary>

        public override int Count
        {
            get
            {
                int nCount = m_vPortf.Length;

                if (nCount > 0)
                {
                    // Header rows are added only when items exist: five items with both flags give
                    // 7 rows, and zero items give 0.
                    nCount += m_nFlagCount;
                }

                return nCount;
            }
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Returns the item at the given position. 
        /// </summary>

        public override Java.Lang.Object GetItem(int nPosition)
        {
            // The item is the row id wrapped in a Java Long; header rows yield -1.
            return new Java.Lang.Long(GetItemId(nPosition));
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Returns the id of the item at the given positiom, or -1 of there is
        /// no such item.
        /// </summary>

        public override long GetItemId(int nPosition)
        {
            AcctPortfItem aPortfItem = GetPortfItemAt(nPosition);
            // Items use their OID as id. Header rows and positions past the end give -1.
            return (aPortfItem != null ? aPortfItem.OID : -1L);
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// True, ids are stable while item data is changing.
        /// </summary>

        public override bool HasStableIds
        {
            get { return true; }
        }

        //-------------------------------------------------------------------

        public override int GetItemViewType(int nPosition)
        {
			// Chart comes before status. With both flags, position 0 is the chart, 1 the status
			// and 2 onward the items. With the status flag alone, position 0 is the status.
			if ((m_nFlags & AcctPortfViewListFlags.WithChartItem) != 0)
			{
				if (nPosition == 0)
				{
					return ITEMVIEWTYPE_CHART;
				}
				else
				{
					nPosition--;
				}
			}

			if ((m_nFlags & AcctPortfViewListFlags.WithStatusItem) != 0)
			{
				if (nPosition == 0)
				{
					return ITEMVIEWTYPE_STATUS;
				}
				else
				{
					nPosition--;
				}
			}
            
            // Any position after the header rows counts as a portfolio item, including positions
            // past the end.
            return ITEMVIEWTYPE_PORTFITEM;
        }

        //-------------------------------------------------------------------

        public override int ViewTypeCount
        {
            get { return ITEMVIEWTYPE__COUNT; }
        }

        //-------------------------------------------------------------------

        public override bool AreAllItemsEnabled()
        {
            return false;
        }

        //-------------------------------------------------------------------

        public override bool IsEnabled(int nPosition)
        {
            int nType = GetItemViewType(nPosition);

            // Chart and status rows are disabled, so only portfolio item rows respond to clicks.
            if (nType != ITEMVIEWTYPE_PORTFITEM)
            {
                return false;
            }

            return true;
        }

        // IListAdapter
        // --------------------------------------------------------------

        //-------------------------------------------------------------------
        /// <summary>
        /// Create or update the View in the given list item position.
        /// </summary>

        public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
        {
            int nViewType = GetItemViewType(nPosition);

            // A recycled view handed in here came from a row of the same type, so each helper may
            // reuse it without checking its layout.
            switch (nViewType)
            {
                case ITEMVIEWTYPE_STATUS:
                    return _GetStatusView(aConvertView, aParentView);
                case ITEMVIEWTYPE_CHART:
                    return _GetChartView(aConvertView, aParentView);
                case ITEMVIEWTYPE_PORTFITEM:
                    AcctPortfItem aPortfItem = GetPortfItemAt(nPosition);
                    return _GetPortfItemView(aConvertView, aParentView, aPortfItem);
            }

            return null;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Returns the object at the given position, or null if there is no
        /// such object.
        /// </summary>

        public AcctPortfItem GetPortfItemAt(int nPosition)
        {
            // Remove the header rows: with both flags, position 2 gives index 0, and header
            // positions go negative and return null.
            nPosition -= m_nFlagCount;

            if (nPosition < 0 || nPosition >= m_vPortf.Length)
            {
                return null;
            }

            return m_vPortf[nPosition];
        }

        //-------------------------------------------------------------------

        private View _GetStatusView(View aView, ViewGroup aParentView)
        {
            if (aView == null)
            {
                aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_portfstatusitem);
            }

            TextView aValueView = aView.FindViewById<TextView>(Resource.Id.viewacct_portfstatusamount);
            TextView aTotalRevenueView = aView.FindViewById<TextView>(Resource.Id.viewacct_portfstatussuccess);
            TextView aDateView = aView.FindViewById<TextView>(Resource.Id.viewacct_portfstatusdate);

            // display total portfolio value
            aValueView.Text = m_aModelView.StatusValueDisplayString;

            // display total portfolio revenue
            if (string.IsNullOrEmpty(m_aModelView.TotalSuccessString))
            {
                // With no revenue text the view is cleared and collapsed, so a recycled status row
                // shows nothing stale.
                aTotalRevenueView.Text = null;
                aTotalRevenueView.Visibility = ViewStates.Gone;
            }
            else
            {
                aTotalRevenueView.Text = m_aModelView.TotalSuccessString;
                // Revenue is rounded to an int only to pick a colour. Math.Round rounds half to
                // even, so 0.4 and 0.5 both give 0 and show neutral, while -0.6 gives -1 and shows
                // minus.
                aTotalRevenueView.SetTextColor(_GetTendencyColor(aView.Context, (int)System.Math.Round(m_aModelView.TotalRevenueValue)));
                aTotalRevenueView.Visibility = ViewStates.Visible;
            }

            // display cached portfolio date
            Acct aAcctPortf = m_aModelView.SingleAcct;

            if (aAcctPortf != null)
            {
                // DateTime.MinValue means there is no summary date, and the date view is then
                // hidden.
                System.DateTime dtCached = aAcctPortf.GetSummaryDate();

                if (dtCached > System.DateTime.MinValue)
                {
                    aDateView.Text = Model.FormatDateTime(dtCached);
                    aDateView.Visibility = ViewStates.Visible;
                }
                else
                {
                    aDateView.Text = null;
                    aDateView.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                // The date shows only when the model view reports a single account; otherwise it
                // is hidden.
                aDateView.Text = null;
                aDateView.Visibility = ViewStates.Gone;
            }

            return aView;
        }

        //-------------------------------------------------------------------

        private View _GetPortfItemView(View aConvertView, ViewGroup aParentView, AcctPortfItem aPortfItem)
        {
            if (aConvertView == null)
            {
                aConvertView = Bot.Inflate(aParentView, Resource.Layout.viewacct_portflistitem);
            }

            TextView aCaptionView = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_caption);
            TextView aQuantityView = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_quantity);
            TextView aPriceView = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_price);
            TextView aValueView = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_value);
            TextView aExtraView = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_extra);
            TextView aRevenueView = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_revenue);

            // set revenue text color
            aRevenueView.SetTextColor(_GetTendencyColor(aConvertView.Context, aPortfItem.PriceTendency));
            
            // put interest/maturity in extra field
            string sExtraText = aPortfItem.InterestRateString;
            // Interest and maturity share one field joined by " | ". An interest "3.5 %" plus a
            // maturity date gives "3.5 % | date"; with no interest text, only the date shows.
            if (!aPortfItem.MaturityDate.IsNull)
            {
                if (!string.IsNullOrEmpty(sExtraText))
                {
                    sExtraText += " | ";
                }

                sExtraText += aPortfItem.MaturityDateString;
            }

            // put revenue percent and amount in success field
            string sSuccessText = null;
            // Without a revenue calculation the text stays null, which clears the field in a
            // recycled row.
            if (aPortfItem.CanCalculateRevenue())
            {
                sSuccessText = aPortfItem.RevenuePercentString + " | " + aPortfItem.RevenueString;
            }

            // All six fields are set on every call, so a recycled row never shows values from an
            // earlier item.
            aCaptionView.Text = aPortfItem.ListPrimaryText;
            aQuantityView.Text = aPortfItem.QuantityString;
            aPriceView.Text = aPortfItem.PriceCurrentString;
            aValueView.Text = aPortfItem.ValueCurrentString;
            aExtraView.Text = sExtraText;
            aRevenueView.Text = sSuccessText;

            return aConvertView;
        }

        //-------------------------------------------------------------------
        private View _GetChartView(View aView, ViewGroup aParentView)
        {
            if (aView == null)
            {
                aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_portfchartlistitem);
            }

            ChartView aChartView = aView.FindViewById<ChartView>(Resource.Id.viewacct_portfchartview);
            // A new renderer is made on each bind, but it wraps the cached chart, so the chart
            // itself is built only once per data change.
            aChartView.Renderer = new ChartLineRenderer(_GetChart(aChartView.Context));

            return aView;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Return the view color to use for values with the given tendency
        /// (-1 = minus, 0 = neutral, +1 = plus).
        /// </summary>

        private Color _GetTendencyColor(Context aContext, int nTendency)
        {
            Color aColor;

            // Only the sign counts: below zero is minus, above zero is plus, and zero is neutral.
            if (nTendency < 0)
            {
                aColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextMinusAmount, false);
            }
            else if (nTendency > 0)
            {
                aColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextPlusAmount, false);
            }
            else
            {
                aColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextPrimary, false); // neutral
            }

            return aColor;
        }
        
        //-------------------------------------------------------------------

        Chart _GetChart(Context aContext)
        {
            if (m_aChartCache == null)
            {
                // The charts helper is created only when the cache is empty, so rebinding a chart
                // row reuses the built chart.
                BankingCharts aCharts = new BankingChartsImpl(aContext);

                m_aChartCache = aCharts.CreatePortfolioChart(
                    m_aModelView.SelectedAccts,
                    m_aModelView.StatusCurrency);
            }

            return m_aChartCache;
        }
    }
}
