/*
 * BuildListItems flattens an array of outbox orders into list items and inserts a separator before
 * each run of consecutive orders with the same entry date. The adapter shows those items:
 * separators become date headers, and orders become rows with a status icon, primary and secondary
 * text and a formatted amount. SetItems replaces the items and notifies the list. ItemType doubles
 * as the view type, so convert views are recycled only within the same kind of row. Separators are
 * disabled, and they carry the first order of their run.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.AppBase;
using Galvira.BotUtil;
using Android.Content;
using Android.Views;
using Android.Runtime;
using AndroidGraphics = Android.Graphics;
using AndroidRM = Android.Resource;
using AndroidApp = Android.App;
using AndroidOS = Android.OS;
using AndroidViews = Android.Views;
using AndroidWidget = Android.Widget;
using Android.Widget;

namespace Galvira.BankingForms
	{
	/// <summary>
	/// Pairs a row kind with an order. A separator's Order is the first order of its date run and
	/// supplies the header date.
	/// </summary>
	public sealed class ViewOutboxListItem 
		{
		public ViewOutboxListItemType ItemType;
		public OutboxOrder Order;

		public static ViewOutboxListItem[] BuildListItems (OutboxOrder[] vOrders)
			{
			// The capacity of twice the order count covers the worst case, where every order
			// starts a new date and so adds a separator and a row.
			List <ViewOutboxListItem> vListItems = new List <ViewOutboxListItem> (vOrders.Length * 2);
			// Starting from NullDate gives the first order a separator unless its EntryDate equals
			// NullDate. For example, dates D1, D1, D2 give Sep(D1), O1, O2, Sep(D2), O3. Only
			// adjacent equal dates are grouped, so unsorted input repeats headers.
			Galvira.Swift.SwiftDate dtPrev = Galvira.Swift.SwiftDate.NullDate;

			for (int i = 0; i < vOrders.Length; i++)
				{
				OutboxOrder aOrder = vOrders[i];
				if (aOrder.EntryDate != dtPrev)
					{
					dtPrev = aOrder.EntryDate;
					vListItems.Add (new ViewOutboxListItem (ViewOutboxListItemType.Separator, aOrder));
					}

				ViewOutboxListItem aItem = new ViewOutboxListItem (
												ViewOutboxListItemType.Object, aOrder);
				vListItems.Add (aItem);
				}

			return vListItems.ToArray ();
			}

		public ViewOutboxListItem (ViewOutboxListItemType nItemType, OutboxOrder aOrder)
			{
			ItemType = nItemType;
			Order = aOrder;
			}
		}
		

	public class ViewOutboxListAdapter : AndroidWidget.BaseAdapter 
		{
		/// <summary>
		/// Never null, because the constructor and SetItems substitute an empty array.
		/// </summary>
		private ViewOutboxListItem[] m_vItems;
		private bool m_fHaveColors;
		private AndroidGraphics.Color m_tColorListFore;
		private AndroidGraphics.Color m_tColorListHeadingFore;
		private AndroidGraphics.Color m_tColorListHeadingBack;
		private StatusIconSource m_aIconSource;
			
		public ViewOutboxListAdapter ()
			{
			m_vItems = new ViewOutboxListItem[0];
			}

		/// <summary>
		/// Returns the run's first order for a separator position as well, and null outside the
		/// list.
		/// </summary>
		public OutboxOrder GetOrder (int nPosition)
			{
			ViewOutboxListItem aItem = _GetItem (nPosition);
			if (aItem == null)
				return null;

			return aItem.Order;
			}

		public void SetItems (ViewOutboxListItem[] vItems)
			{
			m_vItems = vItems != null ? vItems : new ViewOutboxListItem[0];
			NotifyDataSetChanged ();
			}

		/// <summary>
		/// Always null, so callers use GetOrder or GetItemId instead.
		/// </summary>
		public override Java.Lang.Object GetItem (int nPosition) 
			{
			return null;
			}

		public override long GetItemId (int nPosition) 
			{
			ViewOutboxListItem aItem = _GetItem (nPosition);
			// A separator shares its OID with the first order row that follows it.
			if (aItem == null || aItem.Order == null)
				return -1;
	
			return aItem.Order.OID;
			}

		public override bool HasStableIds
			{
			get { return true; }
			}

		public  override int GetItemViewType (int nPosition)
			{
			// Android expects a value from 0 to ViewTypeCount-1, so the two ItemType values must
			// map to 0 and 1.
			return (byte) _GetItem (nPosition).ItemType;
			}

		public override int ViewTypeCount
			{
			get { return 2; }
			}

		public override bool AreAllItemsEnabled ()
			{
			return false;
			}

		/// <summary>
		/// Only order rows can be clicked or selected. Separators and out-of-range positions are
		/// disabled.
		/// </summary>
		public override bool IsEnabled (int nPosition)
			{
			ViewOutboxListItem aItem = _GetItem (nPosition);
			return aItem != null && aItem.ItemType == ViewOutboxListItemType.Object;
			}

		public override int Count
			{
			get 
				{
				return m_vItems.Length;
				}
			}

		public override AndroidViews.View GetView (	int nPosition, 
										AndroidViews.View aConvertView, 
										AndroidViews.ViewGroup aParentView)
			{
			ViewOutboxListItem aItem = _GetItem (nPosition);
			if (aItem == null)
				return null;

			// The theme colors are read once, with the first parent's context.
			if (!m_fHaveColors)
				{
				m_tColorListFore = BotTheme.GetColor (aParentView.Context, 
													Resource.Attribute.shinyColorTextPrimary, false);
				m_tColorListHeadingFore = BotTheme.GetColor (aParentView.Context, 
													Resource.Attribute.shinyColorTextSecondary, false);
				m_tColorListHeadingBack = BotTheme.GetColor (aParentView.Context, 
													Resource.Attribute.shinyColorBackgroundPanel, false);
				m_fHaveColors = true;
				}

			AndroidViews.View aView = null;
			if (aItem.ItemType == ViewOutboxListItemType.Separator)
				{
				// The list hands over only convert views of the same view type, so a separator is
				// given only a separator view to reuse.
				aView = _GetSeparatorView (aItem.Order, aConvertView, aParentView);
				}
			else
				{
				aView = _GetOrderView (aItem.Order, aConvertView, aParentView);
				}

			return aView;
			}

		private AndroidViews.View _GetSeparatorView (
											OutboxOrder aOrder,
											AndroidViews.View aConvertView, 
											AndroidViews.ViewGroup aParentView)
			{
			AndroidViews.View aView = aConvertView;
			if (aView == null)
				{
				aView = Bot.Inflate (aParentView, Resource.Layout.viewacct_separatorlistitem);
				}

			TextView aText1 = (TextView) aView.FindViewById (AndroidRM.Id.Text1);
			aText1.Text = Model.FormatDate (aOrder.EntryDate);

			return aView;
			}

		private AndroidViews.View _GetOrderView (
											OutboxOrder aOrder,
											AndroidViews.View aConvertView, 
											AndroidViews.ViewGroup aParentView)
			{
			ImageView aIconImageView = null;
			TextView aText1TV = null;
			TextView aText2TV = null;

			AndroidViews.View aView = aConvertView;
			if (aView == null)
				{
				aView = Bot.Inflate (aParentView, Resource.Layout.viewacct_listitem);
				}

			// Get icon widget
			aIconImageView = (ImageView) aView.FindViewById (Resource.Id.icon);

			// Get text widgets
			aText1TV = (TextView) aView.FindViewById (Resource.Id.viewacct_primarytext);
			aText2TV = (TextView) aView.FindViewById (Resource.Id.viewacct_valuetext);
			TextView aText3TV = (TextView) aView.FindViewById (Resource.Id.viewacct_secondarytext);

			// Status icon
			if (aIconImageView != null)
				{
				aIconImageView.SetImageDrawable (_GetItemDrawable (aParentView.Context, aOrder));
				}

			aText1TV.Text = aOrder.ListPrimaryText;
			// Both styles are set explicitly because a recycled view may still be bold from the
			// order it showed before.
			if (aOrder.IsEmphasized)
				{
				aText1TV.SetTypeface (AndroidGraphics.Typeface.Default, 
													AndroidGraphics.TypefaceStyle.Bold);
				}
			else
				{
				aText1TV.SetTypeface (AndroidGraphics.Typeface.Default, 
													AndroidGraphics.TypefaceStyle.Normal);
				}

			aText3TV.Text = aOrder.ListSecondaryText;

			// The amount is formatted by the order's own model, using the order's currency code.
			aText2TV.Text = aOrder.Model.FormatCurrency (aOrder.OrderAmount, aOrder.CurrencyCode);

			return aView;
			}

		private AndroidGraphics.Drawables.Drawable _GetItemDrawable (
													Context aContext,
													OutboxOrder aOrder)
			{
			// A null order leaves the icon empty.
			if (aOrder == null)
				return null;

			// Created on first use and then reused, so the status icons are shared by all rows.
			if (m_aIconSource == null)
				m_aIconSource = new StatusIconSource (aContext);

			// An active order shows the refresh icon. Each succeeded state maps to success or
			// warning, and every other state, including unknown ones, shows the failure icon.
			switch (aOrder.State)
				{
				case OutboxOrderState.Active :
					return BotTheme.CreateIconDrawable (aContext, 
						Resource.Drawable.ic_menu_refresh);
				case OutboxOrderState.Succeeded :
				case OutboxOrderState.SucceededInfo :
					return m_aIconSource.SuccessIcon;
				case OutboxOrderState.SucceededWarning :
					return m_aIconSource.WarnIcon;
				default :
					return m_aIconSource.FailIcon;
				}
			}

		private AndroidGraphics.Bitmap _LoadIcon (Context aContext, int nIconResourceId)
			{
			return AndroidGraphics.BitmapFactory.DecodeResource (aContext.Resources, nIconResourceId);
			}

		private ViewOutboxListItem _GetItem (int nPosition)
			{
			// Positions outside the array give null instead of throwing.
			if (nPosition < 0 || nPosition >= m_vItems.Length)
				return null;

			return m_vItems[nPosition];
			}
		}
	}
