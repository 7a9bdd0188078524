/*
 * Supplies Android's ListView with the outbox rows built by ViewOutbox. Each ViewOutboxListItem is
 * either a date separator or an order row, and both kinds hold an order. The adapter serves the
 * list it was given, reports two view types with each row's type taken from ItemType, and keeps
 * separators disabled. Separator views are built in code as colored TextViews that show the
 * order's entry date. Order views are inflated from a layout and filled with caption, amount,
 * account name and a state icon. The icons are loaded on first use and then reused. Positions
 * outside the list resolve to null through _GetItem.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.Banking
{
	/// <summary>
	/// One row of the outbox list. Separator rows and order rows both reference an order, and a
	/// separator uses its order only for the entry date.
	/// </summary>
	sealed internal class ViewOutboxListItem
	{
		public ViewOutboxListItemType ItemType;
		public OutboxOrder Order;
		/// <summary>
		/// Set by ViewOutbox from the row's parity within its date group. It stays false for
		/// separators.
		/// </summary>
		public bool Alternate;

		public ViewOutboxListItem(ViewOutboxListItemType nItemType, OutboxOrder aOrder, bool fAlternate = false)
		{
			ItemType = nItemType;
			Order = aOrder;
			Alternate = fAlternate;
		}
	}

	// ----------------------------------------------------------------------------

	/// <summary>
	/// Bridge class to provide outbox orders to Android's ListView.
	/// </summary>

	internal class ViewOutboxListAdapter : BaseAdapter
	{
		MainActivity m_aMainActivity;
		/// <summary>
		/// The caller's list is stored by reference, not copied, so the rows are exactly the ones
		/// ViewOutbox built.
		/// </summary>
		IList<ViewOutboxListItem> m_vItems;

		// Colors
		//
		Color m_tColorListFore;
		/// <summary>
		/// Colors are read once in the constructor and applied to newly created separator views.
		/// </summary>
		Color m_tColorListHeadingFore;
		Color m_tColorListHeadingBack;

		// Icons
		//
		Bitmap m_aSyncIcon;
		/// <summary>
		/// These stay null until _GetItemBitmap first needs an icon, and then all four are loaded
		/// together.
		/// </summary>
		Bitmap m_aSuccessIcon;
		Bitmap m_aWarnIcon;
		Bitmap m_aFailIcon;

		// --------------------------------------------------------------------
		// Constructors
		//

		// ----------------------------------------------------------------------------

		public ViewOutboxListAdapter(MainActivity aMainActivity, IList<ViewOutboxListItem> vItems)
		{
			m_aMainActivity = aMainActivity;
			m_vItems = vItems;

			m_tColorListFore = aMainActivity.Resources.GetColor(Resource.Color.BotTextFore);
			m_tColorListHeadingFore = aMainActivity.Resources.GetColor(Resource.Color.BotLightCaptionFore);
			m_tColorListHeadingBack = aMainActivity.Resources.GetColor(Resource.Color.BotDarkBack);
		}

		// ----------------------------------------------------------------------------
		// Extract order
		//

		public OutboxOrder GetOrder(int nPosition)
		{
			// Returns the order for separator rows as well as order rows. Callers that must skip
			// separators rely on IsEnabled instead.
			ViewOutboxListItem aItem = _GetItem(nPosition);
			if (aItem == null)
			{
				return null;
			}

			return aItem.Order;
		}

		// --------------------------------------------------------------------
		// Contract for BaseAdapter.
		//

		/// <summary>
		/// Resolve an item by position. It's not clear to me how this relates
		/// to a listview position.
		/// </summary>

		public override Java.Lang.Object GetItem(int nPosition)
		{
			// Always returns null. Orders are fetched through GetOrder rather than through this
			// BaseAdapter member.
			return null;
		}

		// ----------------------------------------------------------------------------
		/// <summary>
		/// Get id for item by position.
		/// </summary>

		public override long GetItemId(int nPosition)
		{
			ViewOutboxListItem aItem = _GetItem(nPosition);
			// Missing rows, and rows without an order, report -1.
			if (aItem == null || aItem.Order == null)
			{
				return -1;
			}
			// The order's OID is the row id. A separator and the order row below it hold the same
			// order, so they report the same id.
			return aItem.Order.OID;
		}

		// ----------------------------------------------------------------------------

		public override bool HasStableIds
		{
			// Tells ListView that a row's id stays the same across data changes.
			get { return true; }
		}

		// ----------------------------------------------------------------------------

		public override int GetItemViewType(int nPosition)
		{
			var tItem = _GetItem(nPosition);

			// The row's ItemType is cast through byte to give the view type that ListView uses
			// when it hands back recycled views.
			return (byte)tItem.ItemType;
		}

		// ----------------------------------------------------------------------------

		public override int ViewTypeCount
		{
			// One view type for separators and one for orders.
			get { return 2; }
		}

		// ----------------------------------------------------------------------------

		public override bool AreAllItemsEnabled()
		{
			// Not all rows are enabled, because separators are disabled.
			return false;
		}

		// ----------------------------------------------------------------------------

		public override bool IsEnabled(int nPosition)
		{
			ViewOutboxListItem aItem = _GetItem(nPosition);
			// Only order rows can be clicked or checked. Out-of-range positions count as disabled.
			return aItem != null && aItem.ItemType == ViewOutboxListItemType.Object;
		}

		// ----------------------------------------------------------------------------

		public override int Count
		{
			get { return m_vItems.Count; }
		}

		// ----------------------------------------------------------------------------
		/// <summary>
		/// Create and set up view for order element.
		/// </summary>

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			ViewOutboxListItem aItem = _GetItem(nPosition);
			if (aItem == null)
			{
				return null;
			}

			View aView = null;
			ViewOutboxListItemType nItemType = aItem.ItemType;
			// Any type other than Separator is drawn as an order row.
			switch (nItemType)
			{
				case ViewOutboxListItemType.Separator:
					aView = _GetSeparatorView(aItem.Order, aConvertView, aParentView);
					break;

				default:
					aView = _GetOrderView(aItem.Order, aConvertView, aParentView);
					break;
			}
			return aView;
		}

		// --------------------------------------------------------------------
		// Creation of elements
		//

		/// <summary>
		/// Provide view for an outbox order separator by date.
		/// </summary>

		private View _GetSeparatorView(OutboxOrder aOrder, View aConvertView, ViewGroup aParentView)
		{
			// The recycled view is cast straight to TextView. This relies on ListView passing back
			// only a view of the same type, which here is a separator built below.
			TextView aTextView = (TextView)aConvertView;
			if (aTextView == null)
			{
				// The horizontal and vertical padding are computed from the parent's context. The
				// first value is used for left and right, the second for top and bottom.
				int nDimXY = Bot.ScaleSP(aParentView.Context, 4.0);
				int nDimY = Bot.ScaleDP(aParentView.Context, 2.0);

				aTextView = new TextView(aParentView.Context);
				aTextView.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent);
				aTextView.SetPadding(nDimXY, nDimY, nDimXY, nDimY);
				aTextView.SetBackgroundColor(m_tColorListHeadingBack);
				aTextView.SetTextColor(m_tColorListHeadingFore);
				aTextView.TextSize = 14.0f;
			}

			// The date text is set on every call, so a recycled separator always shows its current
			// order's date.
			aTextView.Text = aOrder.EntryDate.ToDateTime().ToShortDateString();

			return aTextView;
		}

		// ----------------------------------------------------------------------------
		/// <summary>
		/// Provide view for an outbox order.
		/// </summary>

		private View _GetOrderView(OutboxOrder aOrder, View aConvertView, ViewGroup aParentView)
		{
			ImageView aStateImageView = null;
			TextView aTextOrderNameView = null;
			TextView aTextOrderAmountView = null;
			TextView aTextOrderAcctNameView = null;

			//
			// Find view.
			//

			View aView = aConvertView;

			if (aView == null)
			{
				// Inflated without attaching to the parent, because ListView adds the returned
				// view itself.
				aView = m_aMainActivity.LayoutInflater.Inflate(Resource.Layout.ViewOutboxListItem, aParentView, false);
			}

			// The child views are looked up on every call, for both fresh and recycled views.
			aStateImageView = (ImageView)aView.FindViewById(Resource.Id.outbox_order_state_icon_image_view);
			aTextOrderNameView = (TextView)aView.FindViewById(Resource.Id.outbox_order_name_text_view);
			aTextOrderAmountView = (TextView)aView.FindViewById(Resource.Id.outbox_order_amount_text_view);
			aTextOrderAcctNameView = (TextView)aView.FindViewById(Resource.Id.outbox_order_acct_name_text_view);

			//
			// Fill view.
			//

			if (aStateImageView != null)
			{
				aStateImageView.SetImageBitmap(_GetItemBitmap(aOrder));
			}

			aTextOrderNameView.Text = aOrder.Caption;
			// The typeface is set in both cases so that a recycled view does not keep bold from an
			// earlier emphasized order.
			aTextOrderNameView.SetTypeface(Typeface.Default, aOrder.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);

			// The amount is formatted by the order's own model in the order's currency.
			aTextOrderAmountView.Text = aOrder.Model.FormatCurrency(aOrder.OrderAmount, aOrder.OrderCurrency);

			Acct aOrderAcct = aOrder.OrderAcct;
			// An order without an account shows the MissingAcct text instead of a name.
			aTextOrderAcctNameView.Text = aOrderAcct != null ? aOrderAcct.AcctName : m_aMainActivity.GetString(Resource.String.MissingAcct);

			//
			// Return finished view.
			//

			return aView;
		}

		// ----------------------------------------------------------------------------
		// Helpers
		//

		/// <summary>
		/// Get icon bitmap to reflect outbox order state.
		/// </summary>

		private Bitmap _GetItemBitmap(OutboxOrder aOrder)
		{
			if (aOrder == null)
			{
				return null;
			}

			// Only the sync icon is checked, because all four icons are always loaded together.
			if (m_aSyncIcon == null)
			{
				m_aSyncIcon = m_aMainActivity.LoadIcon(Resource.Drawable.StateSending);
				m_aSuccessIcon = m_aMainActivity.LoadIcon(Resource.Drawable.StateSuccess);
				m_aWarnIcon = m_aMainActivity.LoadIcon(Resource.Drawable.StateWarning);
				m_aFailIcon = m_aMainActivity.LoadIcon(Resource.Drawable.StateFail);
			}

			// Active maps to the sending icon, both success states to the success icon, and a
			// warning to the warning icon. Failed, and any other state, falls to the fail icon.
			switch (aOrder.State)
			{
				case OutboxOrderState.Active:
					return m_aSyncIcon;

				case OutboxOrderState.Succeeded:
				case OutboxOrderState.SucceededInfo:
					return m_aSuccessIcon;

				case OutboxOrderState.SucceededWarning:
					return m_aWarnIcon;

				default:
					return m_aFailIcon;
			}
		}

		// ----------------------------------------------------------------------------

		private ViewOutboxListItem _GetItem(int nPosition)
		{
			// Guards every position lookup in this adapter, returning null for a negative index or
			// one at or past Count.
			if (nPosition < 0 || nPosition >= m_vItems.Count)
			{
				return null;
			}

			return m_vItems[nPosition];
		}
	}
}
