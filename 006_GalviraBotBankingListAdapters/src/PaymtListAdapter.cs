/*
 * Shows an array of payments as a flat list of rows: prefix rows supplied by a subclass, an
 * optional status row, then the payments, each date group led by a separator row. _GetItems builds
 * the row list lazily. SetItems drops it and also forces the theme colours to be read again on the
 * next GetView. GetView sends each row to an overridable builder chosen by its row type.
 * Subclasses extend the list through the prefix virtuals, GetSeparatorValue, GetItemDrawable and
 * OnIconClicked. Payment icons and flag drawables are cached per adapter instance.
 */
using System;
using System.Collections.Generic;

using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using Android.Widget;

using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Swift;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.ListAdapters
{
	// =======================================================================
	// PaymtListItem

	public sealed class PaymtListItem
	{
		// Instance Constructor

		public PaymtListItem(PaymtListItemType nType, Paymt aPaymt)
		{
			ItemType = nType;
			Paymt = aPaymt;
		}

		
		// Instance Fields

		public PaymtListItemType ItemType;

		/// <summary>
		/// Null for prefix and status rows. For a separator it holds the first payment of that
		/// date, which supplies the date.
		/// </summary>
		public Paymt Paymt;
	}




	// =======================================================================
	// PaymtListAdapter
	// =======================================================================

	public class PaymtListAdapter : BaseAdapter
	{
		// Instance Constructor

		public PaymtListAdapter
		(
			IModelObjectView aModelView,
			int nListItemLayoutResID = 0,
			bool fWithStatusItem = true,
			bool fIconClickable = false
		)
		{
			m_aModelView = aModelView;
			m_vPaymtIconCache = new Dictionary<PaymtIcon, Drawable>();
			m_vFlagDrawables = new Dictionary<AcctStmtEntryFlag, Drawable>(8);

			// Zero means the default payment row layout.
			m_nListItemLayoutResID = (nListItemLayoutResID != 0) ? nListItemLayoutResID : Resource.Layout.viewacct_listitem;
			m_fWithStatusItem = fWithStatusItem;
			m_fIconClickable = fIconClickable;
		}




		// Operations

		public virtual void SetItems(Paymt[] vPaymts)
		{
			// Clearing the rows and the colour flag makes the next Count or GetView rebuild both
			// from the new array.
			m_vPaymts = vPaymts;
			m_vItems = null;
			m_fHaveColors = false;

			NotifyDataSetChanged();
		}



		// Protected Properties

		protected Paymt[] Paymts
		{
			get
			{
				return m_vPaymts;
			}
		}


		// Public Operatings

		public Paymt GetPaymtAt(int nPosition)
		{
			// Returns null for separator, status and prefix rows and for positions out of range.
			PaymtListItem aItem = _GetItemAt(nPosition);

			if (aItem != null && aItem.ItemType == PaymtListItemType.Paymt)
			{
				return aItem.Paymt;
			}

			return null;
		}


		public int GetPrefixTypeAt(int nPosition)
		{
			PaymtListItem aItem = _GetItemAt(nPosition);

			// Prefix types are the enum values from Prefix0 upward; anything below is a built
			// in row type.
			if (aItem != null && aItem.ItemType >= PaymtListItemType.Prefix0)
			{
				return (int)aItem.ItemType;
			}

			return -1;
		}




		// IListAdapter

		public override Java.Lang.Object GetItem(int nPosition)
		{
			// The boxed item is just the row's id, not the payment.
			return new Java.Lang.Long(GetItemId(nPosition));
		}


		public override long GetItemId(int nPosition)
		{
			PaymtListItem aItem = _GetItemAt(nPosition);

			// A position out of range gets id 0.
			if (aItem == null)
			{
				return 0;
			}

			// A payment's id is its OID, and a separator's id is its date converted the way Model
			// converts dates to OIDs. Prefix and status rows use their enum value. HasStableIds
			// relies on these ids staying the same across rebuilds.
			switch (aItem.ItemType)
			{
				case PaymtListItemType.Paymt:
					return aItem.Paymt.OID;

				case PaymtListItemType.Separator:
					return Model.ConvertDateTimeToOID(aItem.Paymt.Date.ToDateTime());

				default:
					return (long)aItem.ItemType;
			}
		}


		public override bool HasStableIds
		{
			get
			{
				return true;
			}
		}


		public override int GetItemViewType(int nPosition)
		{
			PaymtListItem aItem = _GetItemAt(nPosition);

			// The view type is the enum value itself, so convertView is only recycled between rows
			// of the same type.
			return (int)aItem.ItemType;
		}


		public override int ViewTypeCount
		{
			get
			{
				// Three built-in types (payment, separator and status) plus the subclass's prefix
				// types. Android expects every GetItemViewType result to be below this count.
				return 3 + PrefixTypeCount;
			}
		}


		public override bool AreAllItemsEnabled()
		{
			// Status and separator rows cannot be selected, so not all items are enabled.
			return false;
		}


		public override bool IsEnabled(int nPosition)
		{
			PaymtListItem aItem = _GetItemAt(nPosition);
			PaymtListItemType nType = aItem.ItemType;

			switch (nType)
			{
				case PaymtListItemType.Paymt:
					return true;

				case PaymtListItemType.Status:
				case PaymtListItemType.Separator:
					return false;

				default:
					// Prefix rows ask the subclass, which says no by default.
					return IsPrefixEnabled(nPosition, (int)aItem.ItemType);
			}
		}


		public override int Count
		{
			get
			{
				// Reading Count builds the row list if it is not built yet.
				return _GetItems().Count;
			}
		}


		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			PaymtListItem aItem = _GetItemAt(nPosition);

			if (aItem == null)
			{
				return null;
			}

			// Colors

			if (!m_fHaveColors)
			{
				// Colours are read from the parent's theme once per data set. Ghost variants are
				// derived from the base colours. When the ViewSettings black-amount flags are set,
				// amounts use the primary text colour.
				ColorListFore = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary, false);
				ColorListGhost = BotDrawable.MakeDisabledColor(ColorListFore);
				ColorListSecondaryFore = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextSecondary, false);
				ColorListSecondaryGhost = BotDrawable.MakeDisabledColor(ColorListSecondaryFore);
				ColorMinusAmount = ViewSettings.StmtBlackMinusAmount ? ColorListFore : BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextMinusAmount, false);
				ColorMinusAmountGhost = BotDrawable.MakeDisabledColor(ColorMinusAmount);
				ColorPlusAmount = ViewSettings.StmtBlackPlusAmount ? ColorListFore : BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPlusAmount, false);
				ColorPlusAmountGhost = BotDrawable.MakeDisabledColor(ColorPlusAmount);

				m_fHaveColors = true;
			}

			if (m_aPaymtIconSource == null)
			{
				// Created on the first GetView because the constructor has no Context.
				// GetItemDrawable depends on it, so it only works after GetView has run.
				m_aPaymtIconSource = new PaymtIconSource(aParentView.Context);
			}


			switch (aItem.ItemType)
			{
				case PaymtListItemType.Paymt:
					return GetPaymtView(nPosition, aItem.Paymt, aConvertView, aParentView);

				case PaymtListItemType.Separator:
					return GetSeparatorView(aItem.Paymt, aConvertView, aParentView);

				case PaymtListItemType.Status:
					return GetStatusView(aConvertView, aParentView);

				default:
					return GetPrefixView(nPosition, (int)aItem.ItemType, aConvertView, aParentView);
			}
		}




		// Protected Virtuals

		protected virtual int PrefixTypeCount
		{
			get
			{
				return 0;
			}
		}


		protected virtual int[] GetPrefixTypes()
		{
			// No prefix rows by default; each returned value is cast to a row type and inserted in
			// order before everything else.
			return new int[0];
		}


		protected virtual bool IsPrefixEnabled(int nPosition, int nPrefixType)
		{
			return false;
		}


		protected virtual View GetPrefixView(int nPosition, int nPrefixType, View aView, ViewGroup aParentView)
		{
			return null;
		}


		protected virtual decimal GetSeparatorValue(Paymt aPaymt, string sCurrencyCode)
		{
			// decimal.MinValue means "no value", and GetSeparatorView then leaves the secondary
			// text empty.
			return decimal.MinValue;
		}


		protected virtual void UpdateIconDrawable(AppCompatImageView aIconView, Paymt aPaymt)
		{
			Drawable aIconDrawable = GetItemDrawable(aIconView.Context, aPaymt);

			aIconView.SetImageDrawable(aIconDrawable);
			aIconView.Visibility = (aIconDrawable != null) ? ViewStates.Visible : ViewStates.Gone;
			// Ghost payments are drawn at 40% opacity.
			aIconView.Alpha = aPaymt.IsGhost ? 0.4f : 1.0f;
		}


		protected virtual Drawable GetItemDrawable(Context aContext, Paymt aPaymt)
		{
			PaymtIcon nIcon = aPaymt.Icon;
			Drawable aDrawable = null;

			// The cache is keyed by icon value. A null icon is not cached, so it is asked for
			// again next time.
			if (!m_vPaymtIconCache.TryGetValue(nIcon, out aDrawable))
			{
				aDrawable = m_aPaymtIconSource.GetPaymtIcon(aContext, nIcon);

				if (aDrawable != null)
				{
					m_vPaymtIconCache.Add(nIcon, aDrawable);
				}
			}

			return aDrawable;
		}


		protected virtual void OnIconClicked(View aIconView, Paymt aPaymt)
		{
		}




		// Private Methods

		private IList<PaymtListItem> _GetItems()
		{
			if (m_vItems == null)
			{
				// A null array is treated as empty, which gives only prefix rows.
				int nPaymts = (m_vPaymts != null) ? m_vPaymts.Length : 0;
				var vItems = new List<PaymtListItem>(1 + nPaymts);

				// Prefix Types

				var vPrefixTypes = GetPrefixTypes();
				int nPrefixTypes = vPrefixTypes.Length;

				for (int n = 0; n < nPrefixTypes; n++)
				{
					var aPrefixItem = new PaymtListItem((PaymtListItemType)vPrefixTypes[n], null);

					vItems.Add(aPrefixItem);
				}


				// Add Status Item at the top

				if (m_fWithStatusItem && nPaymts > 0 && m_aModelView.StatusLabel != null)
				{
					// Added only when enabled, when there is at least one payment, and when the
					// model has a status label.
					var aStatusItem = new PaymtListItem(PaymtListItemType.Status, null);

					vItems.Add(aStatusItem);
				}


				// Add Separator Items mixed with Paymts

				SwiftDate aLastDate = SwiftDate.NullDate;

				for (int n = 0; n < nPaymts; n++)
				{
					Paymt aPaymt = m_vPaymts[n];

					// Example: with dates D1, D1, D2 the rows are Sep(D1), P1, P2, Sep(D2), P3.
					// The n == 0 test ensures the first payment gets a separator even if its date
					// equals NullDate. Input is assumed grouped by date, since only neighbouring
					// payments are compared.
					if (n == 0 || aPaymt.Date != aLastDate)
					{
						aLastDate = aPaymt.Date;

						vItems.Add(new PaymtListItem(PaymtListItemType.Separator, aPaymt));
					}

					var aItem = new PaymtListItem(PaymtListItemType.Paymt, aPaymt);

					vItems.Add(aItem);
				}


				// Store

				m_vItems = vItems;
			}

			return m_vItems;
		}


		private PaymtListItem _GetItemAt(int nPosition)
		{
			IList<PaymtListItem> vItems = _GetItems();

			// Negative or too-large positions return null instead of throwing.
			if (nPosition < 0 || nPosition >= vItems.Count)
			{
				return null;
			}

			return vItems[nPosition];
		}




		// Protected Operations

		protected virtual View GetStatusView(View aView, ViewGroup aParentView)
		{
			if (aView == null)
			{
				// Only a missing convertView is inflated; a recycled view is refilled in place.
				aView = Bot.Inflate(aParentView, Resource.Layout.modelobject_statuslistitem);
			}

			var aPrimaryView = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
			var aSecondaryView = aView.FindViewById<TextView>(Android.Resource.Id.Text2);

			aPrimaryView.Text = m_aModelView.StatusLabel;
			aSecondaryView.Text = m_aModelView.StatusValueDisplayString;
			// A status value of zero or more uses the plus colour.
			aSecondaryView.SetTextColor((m_aModelView.StatusValue >= 0) ? ColorPlusAmount : ColorMinusAmount);

			return aView;
		}


		protected virtual View GetSeparatorView(Paymt aPaymt, View aView, ViewGroup aParentView)
		{
			if (aView == null)
			{
				aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_separatorlistitem);
			}

			var aPrimaryView = (TextView)aView.FindViewById(Android.Resource.Id.Text1);
			var aSecondaryView = (TextView)aView.FindViewById(Android.Resource.Id.Text2);

			// Primary Text

			aPrimaryView.Text = Model.FormatDate(aPaymt.Date);


			// Secondary Text

			string sCurrencyCode = m_aModelView.StatusCurrency;
			decimal nValue = GetSeparatorValue(aPaymt, sCurrencyCode);

			if (nValue > decimal.MinValue)
			{
				aSecondaryView.Text = ModelAmount.FormatCurrency(nValue, sCurrencyCode);
			}
			else
			{
				aSecondaryView.Text = null;
			}


			return aView;
		}


		protected virtual View GetPaymtView(int nPosition, Paymt aPaymt, View aView, ViewGroup aParentView)
		{
			AppCompatImageView aIconView = null;
			TextView aPrimaryView = null;
			TextView aSecondaryView = null;
			TextView aValueView = null;

			// Create View

			if (aView == null)
			{
				aView = Bot.Inflate(aParentView, m_nListItemLayoutResID);

				// The click handler is attached only when the view is inflated, so recycled views
				// do not gain extra handlers. The row position is written to Tag on every bind
				// instead.
				if (m_fIconClickable)
				{
					aIconView = (AppCompatImageView)aView.FindViewById(Resource.Id.icon);

					if (aIconView != null)
					{
						aIconView.Clickable = true;
						aIconView.Focusable = false;	// otherwise it will have focus on TV
						aIconView.Click += IconView_Click;
					}
				}
			}


			// Update Data

			if (aIconView == null)
			{
				aIconView = (AppCompatImageView)aView.FindViewById(Resource.Id.icon);
			}

			aPrimaryView = (TextView)aView.FindViewById(Resource.Id.viewacct_primarytext);
			aSecondaryView = (TextView)aView.FindViewById(Resource.Id.viewacct_secondarytext);
			aValueView = (TextView)aView.FindViewById(Resource.Id.viewacct_valuetext);

			if (aIconView != null)
			{
				UpdateIconDrawable(aIconView, aPaymt);

				if (m_fIconClickable)
				{
					// The tag is refreshed on each bind so the shared handler resolves the row
					// currently shown.
					aIconView.Tag = new Java.Lang.Integer(nPosition);
				}
			}

			if (aPrimaryView != null)
			{
				aPrimaryView.Text = aPaymt.ListPrimaryText;

				aPrimaryView.SetTypeface(Typeface.Default, aPaymt.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);
				aPrimaryView.SetTextColor(aPaymt.IsGhost ? ColorListGhost : ColorListFore);
			}

			if (aSecondaryView != null)
			{
				aSecondaryView.Text = aPaymt.ListSecondaryText;

				aSecondaryView.SetTextColor(aPaymt.IsGhost ? ColorListSecondaryGhost : ColorListSecondaryFore);
			}

			if (aValueView != null)
			{
				decimal nValue = aPaymt.DecValue;
				string sValueText = null;
				Color aColor = aPaymt.IsGhost ? ColorListGhost : ColorListFore;

				// The currency code is shown when the payment's currency differs from its
				// account's or from the status currency. Otherwise only the number is formatted
				// with the payment's decimals. For example, a USD payment in a EUR list shows the
				// currency.
				if (aPaymt.CurrencyCode != aPaymt.Acct.CurrencyCode || aPaymt.CurrencyCode != m_aModelView.StatusCurrency)
				{
					sValueText = ModelAmount.FormatCurrency(nValue, aPaymt.CurrencyCode);
				}
				else
				{
					sValueText = ModelAmount.FormatAmount(nValue, aPaymt.CurrencyDecimals);
				}

				if (nValue < 0)
				{
					// prefix "-" already there
					aColor = aPaymt.IsGhost ? ColorMinusAmountGhost : ColorMinusAmount;
				}
				else
				{
					// Zero also gets "+" and the plus colour.
					sValueText = "+" + sValueText;
					aColor = aPaymt.IsGhost ? ColorPlusAmountGhost : ColorPlusAmount;
				}

				aValueView.Text = sValueText;

				aValueView.SetTypeface(Typeface.Default, aPaymt.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);
				aValueView.SetTextColor(aColor);
			}

			return aView;
		}




		// Protected

		protected Drawable GetFlagDrawable(Context aContext, AcctStmtEntryFlag nFlag)
		{
			Drawable aDrawable = null;

			// None yields null and is never cached. Each other flag is built once per adapter.
			if (nFlag != AcctStmtEntryFlag.None && !m_vFlagDrawables.TryGetValue(nFlag, out aDrawable))
			{
				if (nFlag == AcctStmtEntryFlag.OK)
				{
					// OK uses a small check icon; every other flag is drawn as a 14 dp circle in
					// that flag's colour.
					aDrawable = BotTheme.CreateIconDrawable(aContext, Resource.Drawable.ic_tinycheck);
				}
				else
				{
					var aShapeDrawable = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.OvalShape());
					int nSize = Bot.ScaleDP(aContext, 14);

					aShapeDrawable.SetIntrinsicWidth(nSize);
					aShapeDrawable.SetIntrinsicHeight(nSize);
					aShapeDrawable.Paint.Color = AcctFlagsListAdapter.GetColor(aContext, nFlag);

					aDrawable = aShapeDrawable;
				}

				m_vFlagDrawables[nFlag] = aDrawable;
			}

			return aDrawable;
		}




		// Private Event Handlers

		private void IconView_Click(object aSender, EventArgs e)
		{
			// Clicks whose tag is missing, or whose row has no payment, are ignored.
			ImageView aIconView = aSender as ImageView;

			if (aIconView != null)
			{
				var aID = aIconView.Tag as Java.Lang.Integer;

				if (aID != null)
				{
					PaymtListItem aItem = _GetItemAt(aID.IntValue());

					if (aItem != null && aItem.Paymt != null)
					{
						OnIconClicked(aIconView, aItem.Paymt);
					}
				}
			}
		}




		// Private Fields

		private IModelObjectView m_aModelView;
		private Dictionary<PaymtIcon, Drawable> m_vPaymtIconCache;
		private Dictionary<AcctStmtEntryFlag, Drawable> m_vFlagDrawables;
		private int m_nListItemLayoutResID;
		private bool m_fWithStatusItem;
		private bool m_fIconClickable;

		private Paymt[] m_vPaymts;
		private IList<PaymtListItem> m_vItems;

		private bool m_fHaveColors;

		/// <summary>
		/// Protected so subclasses can use them, but they are only set after the first GetView for
		/// the current data set.
		/// </summary>
		protected Color ColorListFore;
		protected Color ColorListGhost;
		protected Color ColorListSecondaryFore;
		protected Color ColorListSecondaryGhost;
		protected Color ColorMinusAmount;
		protected Color ColorMinusAmountGhost;
		protected Color ColorPlusAmount;
		protected Color ColorPlusAmountGhost;

		private PaymtIconSource m_aPaymtIconSource;
	}
}
