/*
 * Binds an account portfolio's items to an Android list, one row per item. The constructor copies
 * the portfolio's items into an array once, so later changes to the portfolio only appear after a
 * new adapter is built. GetView fills each new or reused row with the item's texts and colours its
 * price change and revenue by the item's price tendency. GetPortfItemAt gives bounds-checked
 * access to the array, and GetItemId uses it to report each item's OID as the row id.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Galvira;
using Galvira.Forms;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.Banking {
	using RefreshReason = MainActivity.RefreshReason;

	internal class ViewPortfListAdapter : BaseAdapter
	{
		private MainActivity m_aMainActivity;
		/// <summary>
		/// Filled once in the constructor from GetPortfItems(true); Count and GetPortfItemAt both
		/// read this array.
		/// </summary>
		private AcctPortfItem[] m_vPortf;

		public ViewPortfListAdapter(ViewBase aViewBase, AcctPortf aPortf)
		{
			m_aMainActivity = aViewBase.MainActivity;
			m_vPortf = aPortf.GetPortfItems(true);
		}

		public override int Count
		{
			get { return m_vPortf.Length; }
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			return null;
		}

		public override long GetItemId(int nPosition)
		{
			AcctPortfItem aPortfItem = GetPortfItemAt(nPosition);
			// Positions outside the array give -1; in range, the item's OID is the id, and
			// HasStableIds reports true on the basis of these OIDs.
			return (aPortfItem != null) ? aPortfItem.OID : -1;
		}

		public override bool HasStableIds
		{
			get { return true; }
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			AcctPortfItem aPortfItem = GetPortfItemAt(nPosition);

			// A recycled row already holds the inflated layout, so only a null convert view is
			// inflated; passing false leaves attaching the row to the list.
			if (aConvertView == null){
				aConvertView = m_aMainActivity.LayoutInflater.Inflate (
					Resource.Layout.view_portfolioitem,
					aParentView, false);
			}

			TextView aTextSecurityType		= (TextView) aConvertView.FindViewById(Resource.Id.textSecurityType);
			TextView aTextPriceDate			= (TextView) aConvertView.FindViewById(Resource.Id.textDate);
			TextView aTextSecurityName		= (TextView) aConvertView.FindViewById(Resource.Id.textName);
			TextView aTextPriceChange		= (TextView) aConvertView.FindViewById(Resource.Id.textPriceChange);
			TextView aTextPrice				= (TextView) aConvertView.FindViewById(Resource.Id.textPrice);
			TextView aTextRevenue			= (TextView) aConvertView.FindViewById(Resource.Id.textRevenue);
			TextView aTextValue				= (TextView) aConvertView.FindViewById(Resource.Id.textValue);

			// The sign of the tendency picks one colour for both price change and revenue: red
			// below zero, green above, the default text colour at zero. Each branch sets both
			// colours, so a recycled row never keeps the previous row's colour.
			int nTendency = aPortfItem.PriceTendency;
			if (nTendency < 0){
				aTextPriceChange.SetTextColor(m_aMainActivity.Resources.GetColor(Resource.Color.red));
				aTextRevenue.SetTextColor(m_aMainActivity.Resources.GetColor(Resource.Color.red));
			}
			else if (nTendency > 0){
				aTextPriceChange.SetTextColor(m_aMainActivity.Resources.GetColor(Resource.Color.green));
				aTextRevenue.SetTextColor(m_aMainActivity.Resources.GetColor(Resource.Color.green));
			}
			else {
				aTextPriceChange.SetTextColor(m_aMainActivity.Resources.GetColor(Resource.Color.defaultTextColor));
				aTextRevenue.SetTextColor(m_aMainActivity.Resources.GetColor(Resource.Color.defaultTextColor));
			}

			aTextSecurityType.Text = aPortfItem.SecurityTypeString;
			SwiftDate aPriceDate = aPortfItem.PriceCurrentDate;
			// A null price date leaves the date field empty instead of formatting a value.
			aTextPriceDate.Text = (aPriceDate.IsNull ? null : aPriceDate.ToDateTime().ToShortDateString());
			aTextSecurityName.Text = aPortfItem.Caption;
			aTextPriceChange.Text = aPortfItem.PriceChangeString;
			aTextPrice.Text = aPortfItem.PriceCurrentString;
			aTextRevenue.Text = aPortfItem.RevenueString;
			aTextValue.Text = aPortfItem.ValueCurrentString;

			return aConvertView;
		}

		public AcctPortfItem GetPortfItemAt(int nPosition)
		{
			// Returns null for any position outside 0 to Length-1 rather than throwing.
			if (nPosition < 0 || nPosition >= m_vPortf.Length) return null;
			return m_vPortf[nPosition];
		}
	}


}
