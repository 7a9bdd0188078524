/*
 * Feeds a securities portfolio to an Android list view, preceded by up to three header rows chosen
 * by flags: a promotion row, a chart row and a status row, in that order. The number of set flag
 * bits is cached in m_nFlagCount. It serves both as the count of header rows and as the offset
 * from a list position to an index in the portfolio array. SetItems and NotifyDataSetChanged drop
 * the cached chart, so it is rebuilt from the model view the next time the chart row is drawn.
 * Closing the promotion row clears its flag, recomputes the offset and redraws the list.
 */
namespace Galvira.BankingForms {
//----------------------------------------------------------------------------

using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Util;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;
using AcctPortfViewListFlags = Galvira.BankingViews.AcctPortfViewListFlags;
using Galvira.Charting;
using Galvira.Crypto;

//----------------------------------------------------------------------------

public sealed class ViewAcctPortfListAdapter : BaseAdapter {

	//------------------------------------------------------------------------

	public const int ITEMVIEWTYPE_PORTFITEM = 0;
	/// <summary>
	/// Four view types give Android four recycling pools, so each row kind only gets back views of
	/// its own layout.
	/// </summary>
	public const int ITEMVIEWTYPE_STATUS = 1;
	public const int ITEMVIEWTYPE_CHART = 2;
	public const int ITEMVIEWTYPE_DEPOTANALYSE = 3;
	private const int ITEMVIEWTYPE__COUNT = 4;

	//------------------------------------------------------------------------

	public ViewAcctPortfListAdapter(AcctPortfView aModelView, AcctPortfViewListFlags nFlags)
	{
		m_aModelView = aModelView;
		// Starts empty so Count and GetPortfItemAt work before SetItems.
		m_vPortf = new AcctPortfItem[0];
		m_nFlags = nFlags;
		// PopCount counts the set bits. With WithChart and WithStatusItem set it is 2, so two
		// header rows precede the first holding.
		m_nFlagCount = CryUtil.PopCount((Int32)m_nFlags);
	}

	//------------------------------------------------------------------------

	public void SetItems(AcctPortfItem[] vPortf)
	{
		m_vPortf = vPortf ?? new AcctPortfItem[0];
		NotifyDataSetChanged();
	}

	//------------------------------------------------------------------------

	public override void NotifyDataSetChanged()
	{
		// Clearing the cache before the base call means any redraw after a data change builds a
		// fresh chart.
		m_aChartCache = null;

		base.NotifyDataSetChanged();
	}

	//------------------------------------------------------------------------

	public override int Count {
		get {
			int nRetCount = m_vPortf.Length;
			// Header rows are shown only when there is at least one holding. For example, flags
			// WithChart and WithStatusItem with 3 holdings give 3 + 2 = 5 rows.
			if (nRetCount > 0) {
				nRetCount += m_nFlagCount;
			}
			return nRetCount;
		}
	}

	//------------------------------------------------------------------------

	public override Java.Lang.Object GetItem(int nPosition)
	{
		return new Java.Lang.Long(GetItemId(nPosition));
	}

	//------------------------------------------------------------------------

	public override long GetItemId(int nPosition)
	{
		AcctPortfItem aPortfItem = GetPortfItemAt(nPosition);
		// Header rows map to negative indices in GetPortfItemAt and so report InvalidItemId.
		return aPortfItem != null ? aPortfItem.OID : global::Android.Widget.AdapterView.InvalidItemId;
	}

	//------------------------------------------------------------------------

	public override bool HasStableIds {
		get {
			return true;
		}
	}

	//------------------------------------------------------------------------

	public override int GetItemViewType(int nPosition)
	{
		// Each enabled header claims the next position and shifts the rest down by one. With
		// WithChart and WithStatusItem set, position 0 is the chart, 1 the status row, and 2
		// onward the holdings.
		if ((m_nFlags & AcctPortfViewListFlags.DepotanalysePromo) != 0) {
			if (nPosition == 0) {
				return ITEMVIEWTYPE_DEPOTANALYSE;
			}
			nPosition--;
		}

		if ((m_nFlags & AcctPortfViewListFlags.WithChart) != 0) {
			if (nPosition == 0) {
				return ITEMVIEWTYPE_CHART;
			}
			nPosition--;
		}

		if ((m_nFlags & AcctPortfViewListFlags.WithStatusItem) != 0) {
			if (nPosition == 0) {
				return ITEMVIEWTYPE_STATUS;
			}
			nPosition--;
		}

		return ITEMVIEWTYPE_PORTFITEM;
	}

	//------------------------------------------------------------------------

	public override int ViewTypeCount {
		get {
			return ITEMVIEWTYPE__COUNT;
		}
	}

	//------------------------------------------------------------------------

	public override bool AreAllItemsEnabled()
	{
		return false;
	}

	//------------------------------------------------------------------------

	public override bool IsEnabled(int nPosition)
	{
		// The chart and status rows are display-only; holdings and the promotion row can be
		// selected.
		switch (GetItemViewType(nPosition)) {
		case ITEMVIEWTYPE_STATUS:			return false;
		case ITEMVIEWTYPE_CHART:			return false;
		case ITEMVIEWTYPE_PORTFITEM:		return true;
		case ITEMVIEWTYPE_DEPOTANALYSE:		return true;
		}
		return false;
	}

	//------------------------------------------------------------------------

	public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
	{
		int nItemViewType = GetItemViewType(nPosition);

		View aRetView = null;

		switch (nItemViewType) {
		case ITEMVIEWTYPE_STATUS:
			aRetView = _GetStatusView(aConvertView, aParentView);
			break;
		case ITEMVIEWTYPE_CHART:
			aRetView = _GetChartView(aConvertView, aParentView);
			break;
		case ITEMVIEWTYPE_PORTFITEM:
			aRetView = _GetPortfItemView(aConvertView, aParentView, GetPortfItemAt(nPosition));
			break;
		case ITEMVIEWTYPE_DEPOTANALYSE:
			aRetView = _GetDepotanalyseView(aConvertView, aParentView);
			break;
		}

		return aRetView;
	}

	//------------------------------------------------------------------------

	public AcctPortfItem GetPortfItemAt(int nPosition)
	{
		// Continuing the example with two header rows, position 2 maps to index 0 and position 4
		// to index 2.
		nPosition -= m_nFlagCount;
		return (nPosition >= 0 && nPosition < m_vPortf.Length) ? m_vPortf[nPosition] : null;
	}

	//------------------------------------------------------------------------

	private View _GetStatusView(View aView, ViewGroup aParentView)
	{
		if (aView == null) {
			aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_portfstatusitem);
		}

		TextView aStatusText = aView.FindViewById<TextView>(Resource.Id.viewacct_portfstatusamount);
		TextView aSuccessText = aView.FindViewById<TextView>(Resource.Id.viewacct_portfstatussuccess);
		TextView aDateText = aView.FindViewById<TextView>(Resource.Id.viewacct_portfstatusdate);

		aStatusText.Text = m_aModelView.StatusValueDisplayString;

		// The success line is hidden when the model has no success text. Otherwise its color
		// follows the sign of the total revenue rounded to a whole number, so a revenue of -0.4
		// rounds to 0 and uses the primary color.
		if (String.IsNullOrEmpty(m_aModelView.TotalSuccessString)) {
			aSuccessText.Text = null;
			aSuccessText.Visibility = ViewStates.Gone;
		} else {
			aSuccessText.Text = m_aModelView.TotalSuccessString;
			aSuccessText.SetTextColor(_GetTendencyColor(aView.Context, (Int32) Math.Round(m_aModelView.TotalRevenueValue)));
			aSuccessText.Visibility = ViewStates.Visible;
		}
		
		// The last position load date is shown only when the view covers a single account and that
		// account has a summary date later than DateTime.MinValue.
		Acct aAcct = m_aModelView.SingleAcct;
		if (aAcct != null) {
			DateTime dtLastPositionLoad = aAcct.GetSummaryDate();
			if (dtLastPositionLoad > DateTime.MinValue) {
				aDateText.Text = Model.FormatDateTime(dtLastPositionLoad);
				aDateText.Visibility = ViewStates.Visible;
			} else {
				aDateText.Text = null;
				aDateText.Visibility = ViewStates.Gone;
			}
		} else {
			aDateText.Text = null;
			aDateText.Visibility = ViewStates.Gone;
		}

		return aView;
	}

	//------------------------------------------------------------------------

	private View _GetPortfItemView(View aConvertView, ViewGroup aParentView, AcctPortfItem aPortfItem)
	{
		if (aConvertView == null) {
			aConvertView = Bot.Inflate(aParentView, Resource.Layout.viewacct_portflistitem);
		}

		TextView aCaptionText = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_caption);
		TextView aQuantityText = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_quantity);
		TextView aPriceText = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_price);
		TextView aValueText = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_value);
		TextView aExtraText = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_extra);
		TextView aRevenueText = (TextView)aConvertView.FindViewById(Resource.Id.portfitem_revenue);

		// The revenue line is colored by the sign of the item's price tendency, not by the revenue
		// value.
		aRevenueText.SetTextColor(_GetTendencyColor(aConvertView.Context, aPortfItem.PriceTendency));

		String sExtra = aPortfItem.InterestRateString;
		// The extra line joins interest rate and maturity date with " | " when both exist, or
		// shows whichever one exists.
		if (!aPortfItem.MaturityDate.IsNull) {
			if (!String.IsNullOrEmpty(sExtra)) {
				sExtra += " | ";
			}
			sExtra += aPortfItem.MaturityDateString;
		}

		String sRevenue = null;
		// When revenue cannot be calculated the text is set to null, which clears any revenue left
		// in a recycled row.
		if (aPortfItem.CanCalculateRevenue()) {
			sRevenue = aPortfItem.RevenuePercentString + " | " + aPortfItem.RevenueString;
		}			

		aCaptionText.Text = aPortfItem.ListPrimaryText;
		aQuantityText.Text = aPortfItem.QuantityString;
		aPriceText.Text = aPortfItem.PriceCurrentString;
		aValueText.Text = aPortfItem.ValueCurrentString;
		aExtraText.Text = sExtra;
		aRevenueText.Text = sRevenue;

		return aConvertView;
	}

	//------------------------------------------------------------------------

	private View _GetChartView(View aView, ViewGroup aParentView)
	{
		if (aView == null) {
			aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_portfchartlistitem);
		}

		ChartView aChartView = aView.FindViewById<ChartView>(Resource.Id.viewacct_portfchartview);
		// A new renderer is made on each bind, but the Chart it draws comes from the cache, so the
		// chart is built at most once per data change.
		aChartView.Renderer = new ChartLineRenderer(_GetChart(aChartView.Context));

		return aView;
	}

	//------------------------------------------------------------------------

	private Color _GetTendencyColor(Context aContext, int nTendency)
	{
		Color aRetColor;
		// Negative tendency gives the minus color, positive the plus color, and zero the primary
		// text color.
		if (nTendency < 0) {
			aRetColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextMinusAmount);
		} else if (nTendency > 0) {
			aRetColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextPlusAmount);
		} else {
			aRetColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextPrimary);
		}
		return aRetColor;
	}

	//------------------------------------------------------------------------

	private Chart _GetChart(Context aContext)
	{
		if (m_aChartCache == null) {
			BankingCharts aCharts = new BankingChartsImpl(aContext);
			// The chart covers the model view's selected accounts in its status currency. It is
			// built with the context of the first chart view drawn after the cache was cleared.
			m_aChartCache = aCharts.CreatePortfolioChart(m_aModelView.SelectedAccts, m_aModelView.StatusCurrency);
		}
		return m_aChartCache;
	}

	//------------------------------------------------------------------------

	private View _GetDepotanalyseView(View aView, ViewGroup aParentView)
	{
		if (aView == null) {
			aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_portfdepotanalyseitem);
			
			// The close handler is attached only when the promotion row is first inflated;
			// recycled views keep it.
			ImageView aCloseView = aView.FindViewById<ImageView>(Resource.Id.close);
			aCloseView.Click += new System.EventHandler((a, e) => {
				// Nothing changes unless the OEM proxy implements IOEMValnoRia. If it does, it is
				// asked to hide the promotion and then the flag is cleared locally.
				IOEMValnoRia aBank = ModelOEM.OEMProxy as IOEMValnoRia;
				if (aBank != null) {
					aBank.HideDepotanalysePromo();
					m_nFlags &= ~AcctPortfViewListFlags.DepotanalysePromo;
					// Recomputing the bit count shifts every later position up by one.
					// NotifyDataSetChanged also drops the chart cache before the list redraws.
					m_nFlagCount = CryUtil.PopCount((Int32)m_nFlags);
					NotifyDataSetChanged();
				}
			});
		}

		return aView;
	}

	//------------------------------------------------------------------------

	private AcctPortfView				m_aModelView;
	private AcctPortfItem[]				m_vPortf;
	private AcctPortfViewListFlags		m_nFlags;
	/// <summary>
	/// Number of header rows; it must be recomputed whenever m_nFlags changes.
	/// </summary>
	private int							m_nFlagCount;
	/// <summary>
	/// Built lazily by _GetChart and cleared by NotifyDataSetChanged.
	/// </summary>
	private Chart						m_aChartCache;

	//------------------------------------------------------------------------

}

//----------------------------------------------------------------------------

}
