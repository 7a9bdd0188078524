/*
 * Shows outbox orders as a list grouped by entry date, with a date separator row before each run
 * of orders that share a date. BuildListItems turns the order array into separator and order
 * items, and SetItems hands that array to the adapter, which maps each position to one item.
 * Separators and orders are two view types, so recycled views match their layout; only order rows
 * are enabled, and they show a state icon, texts and a formatted amount.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.Swift;

namespace Galvira.BotBanking.ListAdapters
{
	public sealed class ViewOutboxListItem
	{
		public ViewOutboxListItemType ItemType;
		public OutboxOrder Order;

		/// <summary>
		/// Orders must already be grouped by entry date, because a separator is added only when the
		/// date differs from the previous order's. Example: dates A, A, B give Separator(A), order,
		/// order, Separator(B), order, which is five items. A capacity of twice the order count
		/// covers the case where every order has its own date.
		/// </summary>
		public static ViewOutboxListItem[] BuildListItems(OutboxOrder[] vOrders)
		{
			List<ViewOutboxListItem> aList = new List<ViewOutboxListItem>(vOrders.Length * 2);

			SwiftDate aPrevDate = SwiftDate.NullDate;
			for (int i = 0; i < vOrders.Length; i++)
			{
				OutboxOrder aOrder = vOrders[i];
				if (aOrder.EntryDate != aPrevDate)
				{
					// Add separator
					aPrevDate = aOrder.EntryDate;

					// The separator keeps the first order of its date so its view can read that
					// date.
					aList.Add(new ViewOutboxListItem(ViewOutboxListItemType.Separator, aOrder));
				}

				// Add item
				ViewOutboxListItem aListItem = new ViewOutboxListItem(ViewOutboxListItemType.Object, aOrder);
				aList.Add(aListItem);
			}

			return aList.ToArray();
		}

		public ViewOutboxListItem(ViewOutboxListItemType nItemType, OutboxOrder aOrder)
		{
			ItemType = nItemType;
			Order = aOrder;
		}
	}

	public class ViewOutboxListAdapter : BaseAdapter
	{
		/// <summary>
		/// Never null, because the constructor and SetItems substitute an empty array.
		/// </summary>
		private ViewOutboxListItem[] m_vItems;

		// Style values for list items
		private bool m_fHaveColors;
		private Color m_tColorListFore;
		private Color m_tColorListHeadingFore;
		private Color m_tColorListHeadingBack;

		private StatusIconSource m_aIconSource;

		public ViewOutboxListAdapter()
		{
			m_vItems = new ViewOutboxListItem[0];
		}

		/// <summary>
		/// At a separator position this returns the order the separator was built from;
		/// out-of-range positions give null.
		/// </summary>
		public OutboxOrder GetOrder(int nPosition)
		{
			ViewOutboxListItem aItem = _GetItem(nPosition);
			return aItem == null ? null : aItem.Order;
		}

		public void SetItems(ViewOutboxListItem[] vItems)
		{
			m_vItems = vItems ?? new ViewOutboxListItem[0];
			NotifyDataSetChanged();
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			return null;
		}

		public override long GetItemId(int nPosition)
		{
			// A separator reports the same OID as the order it was built from; out-of-range
			// positions give -1.
			ViewOutboxListItem aItem = _GetItem(nPosition);
			if (aItem == null || aItem.Order == null)
				return -1;
			return aItem.Order.OID;
		}

		public override bool HasStableIds
		{
			get { return true; }
		}

		public override int GetItemViewType(int nPosition)
		{
			// The ItemType value serves as the view type, which Android expects in the range 0 to
			// ViewTypeCount - 1.
			return (int) _GetItem(nPosition).ItemType;
		}

		public override int ViewTypeCount
		{
			get { return 2; }
		}

		public override bool AreAllItemsEnabled()
		{
			return false;
		}

		/// <summary>
		/// Separators are disabled, so only order rows respond to taps.
		/// </summary>
		public override bool IsEnabled(int nPosition)
		{
			ViewOutboxListItem aItem = _GetItem(nPosition);
			return aItem != null && aItem.ItemType == ViewOutboxListItemType.Object;
		}
		public override int Count
		{
			get { return m_vItems.Length; }
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			ViewOutboxListItem aItem = _GetItem(nPosition);
			if (aItem == null)
				return null;

			// Theme colours are read once from the first parent's context and kept for later
			// calls.
			if (!m_fHaveColors)
			{
				m_tColorListFore = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary);
				m_tColorListHeadingFore = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextSecondary);
				m_tColorListHeadingBack = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorBackgroundPanel);
				m_fHaveColors = true;
			}

			View aView = null;
			if (aItem.ItemType == ViewOutboxListItemType.Separator)
				aView = _GetSeparatorView(aItem.Order, aConvertView, aParentView);
			else
				aView = _GetOrderView(aItem.Order, aConvertView, aParentView);

			return aView;
		}

		private View _GetSeparatorView(OutboxOrder aOrder, View aConvertView, ViewGroup aParentView)
		{
			// A recycled view here is always a separator view, since separators have their own
			// view type.
			View aView = aConvertView;
			if (aView == null)
				aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_separatorlistitem);

			TextView aText = (TextView)aView.FindViewById(global::Android.Resource.Id.Text1);
			aText.Text = Model.FormatDate(aOrder.EntryDate);

			return aView;
		}

		private View _GetOrderView(OutboxOrder aOrder, View aConvertView, ViewGroup aParentView)
		{
			// Icon
			ImageView aIconView = null;

			// Text-1 is primary info text (e.g. order type)
			TextView aPrimaryTextView = null;

			// Amount
			TextView aValueTextView = null;

			// Every field is set on each bind, the typeface included, so a recycled row keeps
			// nothing from its previous order.
			View aView = aConvertView;
			if (aView == null)
				aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_listitem);
			aIconView = (ImageView)aView.FindViewById(Resource.Id.icon);
			aPrimaryTextView = (TextView)aView.FindViewById(Resource.Id.viewacct_primarytext);
			aValueTextView = (TextView)aView.FindViewById(Resource.Id.viewacct_valuetext);
			TextView aSecondaryTextView = (TextView)aView.FindViewById(Resource.Id.viewacct_secondarytext);

			if (aIconView != null)
			{
				aIconView.SetImageDrawable(_GetItemDrawable(aParentView.Context, aOrder));
			}

			aPrimaryTextView.Text = aOrder.ListPrimaryText;
			aPrimaryTextView.SetTypeface(Typeface.Default, aOrder.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);

			aSecondaryTextView.Text = aOrder.ListSecondaryText;

			aValueTextView.Text = ModelAmount.FormatCurrency(aOrder.OrderAmount, aOrder.CurrencyCode);

			return aView;
		}

		private Drawable _GetItemDrawable(Context aContext, OutboxOrder aOrder)
		{
			if (aOrder == null)
				return null;

			// Lazily create the StatusIconSource
			if (m_aIconSource == null)
				m_aIconSource = new StatusIconSource(aContext);

			// Any state not listed, including future ones, falls back to the fail icon. An active
			// order (still to be sent) builds a new drawable on each call, while the others share
			// the icon source's instances.
			switch (aOrder.State)
			{
				case OutboxOrderState.Active:
					return BotTheme.CreateIconDrawable(aContext, Resource.Drawable.ic_menu_refresh);

				case OutboxOrderState.Succeeded:
				case OutboxOrderState.SucceededInfo:
					return m_aIconSource.SuccessIcon;

				case OutboxOrderState.SucceededWarning:
					return m_aIconSource.WarnIcon;

				default:
					return m_aIconSource.FailIcon;
			}
		}

		private Bitmap _LoadIcon(Context aContext, int nIconResourceId)
		{
			global::Android.Content.Res.Resources aResources = aContext.Resources;
			return BitmapFactory.DecodeResource(aResources, nIconResourceId);
		}

		/// <summary>
		/// Shared bounds check; callers treat null as a missing position.
		/// </summary>
		private ViewOutboxListItem _GetItem(int nPosition)
		{
			if (nPosition < 0 || nPosition >= m_vItems.Length)
				return null;
			return m_vItems[nPosition];
		}
	}
}
