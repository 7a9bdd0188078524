/*
 * Turns an array of payments into flat rows for an Android list. Optional prefix rows come first,
 * then an optional status row, then each payment with a date separator before every run of
 * payments sharing a date. SetItems replaces the payments and drops the cached rows, and _GetItems
 * rebuilds them lazily on the next Count, GetView or position lookup. GetView resolves theme
 * colors once per data set and the icon source once per adapter, then dispatches on the row type
 * to per-type view builders that subclasses can override. Icon and flag drawables are cached per
 * key for the adapter's lifetime.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	/// <summary>
	/// One list row with its type and, for payment and separator rows, the payment it shows; prefix
	/// and status rows carry null.
	/// </summary>
	public sealed class PaymtListItem
	{
		public PaymtListItemType ItemType;
		public Paymt Paymt;

		public PaymtListItem(PaymtListItemType nType, Paymt aPaymt)
		{
			ItemType = nType;
			Paymt = aPaymt;
		}
	}

	public class PaymtListAdapter : BaseAdapter
	{
		/// <summary>
		/// A layout id of zero selects viewacct_listitem; fIconClickable makes payment icons
		/// clickable and routes clicks to OnIconClicked.
		/// </summary>
		public 	PaymtListAdapter(IModelObjectView aModelView, int nListItemLayoutResID = 0, bool fWithStatusItem = true, bool fIconClickable = false)
		{
			m_aModelView = aModelView;
			m_vPaymtIconCache = new Dictionary<PaymtIcon, Drawable>();
			m_vFlagDrawables = new Dictionary<AcctStmtEntryFlag, Drawable>(8);

			m_nListItemLayoutResID = (nListItemLayoutResID != 0 ? nListItemLayoutResID : Resource.Layout.viewacct_listitem);
			m_fWithStatusItem = fWithStatusItem;
			m_fIconClickable = fIconClickable;
		}

		public virtual void SetItems(Paymt[] vPaymts)
		{
			m_vPaymts = vPaymts;
			// Clearing m_vItems forces a row rebuild, and clearing m_fHaveColors makes the next
			// GetView reload theme colors.
			m_vItems = null;
			m_fHaveColors = false;
			NotifyDataSetChanged();
		}

		protected Paymt[] Paymts
		{
			get { return m_vPaymts; }
		}

		public Paymt GetPaymtAt(int nPosition)
		{
			PaymtListItem aItem = _GetItemAt(nPosition);
			// Gives null for out-of-range positions and for separator, status and prefix rows,
			// even though separators also carry a payment.
			return (aItem != null && aItem.ItemType == PaymtListItemType.Paymt ? aItem.Paymt : null);
		}

		public int GetPrefixTypeAt(int nPosition)
		{
			PaymtListItem aItem = _GetItemAt(nPosition);
			// Prefix rows are any item type at or above Prefix0, so subclass prefix values must
			// sit above Paymt, Separator and Status; every other row gives -1.
			return (aItem != null && aItem.ItemType >= PaymtListItemType.Prefix0 ? (int)aItem.ItemType : -1);
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			// Wraps the row id rather than the row itself, so it matches GetItemId.
			return new Java.Lang.Long(GetItemId(nPosition));
		}

		public override long GetItemId(int nPosition)
		{
			// The id depends on the row type: the payment's OID, an OID derived from the
			// separator's date, or the numeric item type for status and prefix rows; 0 marks an
			// out-of-range position. HasStableIds relies on these being the same for the same row
			// across rebuilds.
			PaymtListItem aItem = _GetItemAt(nPosition);
			if (aItem == null)
				return 0;
			else if (aItem.ItemType == PaymtListItemType.Paymt)
				return aItem.Paymt.OID;
			else if (aItem.ItemType == PaymtListItemType.Separator)
				return Model.ConvertDateTimeToOID(aItem.Paymt.Date.ToDateTime());
			else
				return (int)aItem.ItemType;
		}

		public override Boolean HasStableIds
		{
			get { return true; }
		}

		public override int GetItemViewType(int nPosition)
		{
			// The enum value doubles as the Android view type, so it must stay below
			// ViewTypeCount.
			return (int)_GetItemAt(nPosition).ItemType;
		}

		public override int ViewTypeCount
		{
			// Example: a subclass with PrefixTypeCount 2 gets 5 view types.
			get { return 3 + PrefixTypeCount; }
			// Paymt, Separator, Status, Prefix0, ...
		}

		public override Boolean AreAllItemsEnabled()
		{
			// Separator and status rows are disabled, so the list must ask IsEnabled for each
			// position.
			return false;
		}

		public override Boolean IsEnabled(int nPosition)
		{
			PaymtListItem aItem = _GetItemAt(nPosition);
			switch (aItem.ItemType)
			{
				case PaymtListItemType.Paymt:
					return true;
				case PaymtListItemType.Separator:
				case PaymtListItemType.Status:
					return false;
				default:
					return IsPrefixEnabled(nPosition, (int)aItem.ItemType);
			}
		}

		public override int Count
		{
			get { return _GetItems().Count; }
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			PaymtListItem aItem = _GetItemAt(nPosition);
			if (aItem == null)
				return null;

			// Colors come from the parent context's theme and the view settings, so they are
			// resolved here and kept until SetItems resets the flag; with StmtBlackMinusAmount or
			// StmtBlackPlusAmount set, those amounts use the primary text color.
			if (!m_fHaveColors)
			{
				ColorListFore = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary);
				ColorListGhost = BotDrawable.MakeDisabledColor(ColorListFore);
				ColorListSecondaryFore = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextSecondary);
				ColorListSecondaryGhost = BotDrawable.MakeDisabledColor(ColorListSecondaryFore);
				ColorMinusAmount = ViewSettings.StmtBlackMinusAmount ? ColorListFore : BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextMinusAmount);
				ColorMinusAmountGhost = BotDrawable.MakeDisabledColor(ColorMinusAmount);
				ColorPlusAmount = ViewSettings.StmtBlackPlusAmount ? ColorListFore : BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPlusAmount);
				ColorPlusAmountGhost = BotDrawable.MakeDisabledColor(ColorPlusAmount);
				m_fHaveColors = true;
			}

			if (m_aPaymtIconSource == null)
				m_aPaymtIconSource = new PaymtIconSource(aParentView.Context);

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

		/// <summary>
		/// Prefix hooks for subclasses; the defaults add no prefix rows, and ViewTypeCount relies
		/// on PrefixTypeCount covering every type that GetPrefixTypes returns.
		/// </summary>
		protected virtual int PrefixTypeCount
		{
			get { return 0; }
		}

		protected virtual int[] GetPrefixTypes()
		{
			return new int[0];
		}

		protected virtual Boolean IsPrefixEnabled(int nPosition, int nPrefixType)
		{
			return false;
		}

		protected virtual View GetPrefixView(int nPosition, int nPrefixType, View aView, ViewGroup aParentView)
		{
			return null;
		}

		protected virtual void UpdateIconDrawable(AppCompatImageView aIconView, Paymt aPaymt)
		{
			Drawable aIcon = GetItemDrawable(aIconView.Context, aPaymt);
			aIconView.SetImageDrawable(aIcon);
			aIconView.Visibility = (aIcon != null ? ViewStates.Visible : ViewStates.Gone);
			// Ghost payments are drawn at 40% opacity; a null drawable hides the icon view.
			aIconView.Alpha = (aPaymt.IsGhost ? 0.4f : 1f);
		}

		protected virtual Drawable GetItemDrawable(Android.Content.Context aContext, Paymt aPaymt)
		{
			PaymtIcon nIcon = aPaymt.Icon;
			Drawable aDrawable = null;
			// The cache key is the full icon value, main image plus overlay bits, so each
			// combination is built once. Example: a main icon with the Warn overlay is wrapped
			// once and reused afterwards. A null result is not cached and is retried on the next
			// call.
			if (!m_vPaymtIconCache.TryGetValue(nIcon, out aDrawable))
			{
				// Only the main bits pick the base image; the overlay bits pick a wrapper, and any
				// other overlay value leaves the base image unchanged.
				Drawable aIcon = m_aPaymtIconSource.GetPaymtIcon(aContext, nIcon & PaymtIcon.MainMask);
				switch (nIcon & PaymtIcon.OverlayMask)
				{
					case PaymtIcon.Warn:
						aDrawable = BotStatusIcon.CreateOverlayWarnDrawable(aContext, aIcon);
						break;
					case PaymtIcon.Sync:
						aDrawable = BotStatusIcon.CreateOverlaySyncDrawable(aContext, aIcon);
						break;
					case PaymtIcon.Success:
						aDrawable = BotStatusIcon.CreateOverlaySuccessDrawable(aContext, aIcon);
						break;
					case PaymtIcon.Cancel:
						aDrawable = BotStatusIcon.CreateOverlayCancelDrawable(aContext, aIcon);
						break;
					default:
						aDrawable = aIcon;
						break;
				}

				if (aDrawable != null)
					m_vPaymtIconCache.Add(nIcon, aDrawable);
			}

			return aDrawable;
		}

		protected virtual void OnIconClicked(View aIconView, Paymt aPaymt)
		{
			// For override
		}

		private IList<PaymtListItem> _GetItems()
		{
			if (m_vItems == null)
			{
				// Rows are added in a fixed order: all prefix rows, then at most one status row,
				// then the payments with their separators.
				int nCount = (m_vPaymts != null ? m_vPaymts.Length : 0);
				var aItems = new List<PaymtListItem>(1 + nCount);

				int[] vPrefixTypes = GetPrefixTypes();
				int nTypeCount = vPrefixTypes.Length;
				for (int nType = 0; nType < nTypeCount; nType++)
					aItems.Add(new PaymtListItem((PaymtListItemType)vPrefixTypes[nType], null));

				// The status row needs at least one payment and a non-null status label on the
				// model view.
				if (m_fWithStatusItem && nCount > 0 && m_aModelView.StatusLabel != null)
					aItems.Add(new PaymtListItem(PaymtListItemType.Status, null));

				SwiftDate aDayDate = SwiftDate.NullDate;
				for (int nPosition = 0; nPosition < nCount; nPosition++)
				{
					Paymt aPaymt = m_vPaymts[nPosition];
					// A separator goes before the first payment and before any payment whose date
					// differs from the previous one, so only date-grouped input gets one separator
					// per date. Example: dates D1, D1, D2 give Separator(D1), P1, P2,
					// Separator(D2), P3.
					if (nPosition == 0 || aPaymt.Date != aDayDate)
					{
						aDayDate = aPaymt.Date;
						aItems.Add(new PaymtListItem(PaymtListItemType.Separator, aPaymt));
					}

					PaymtListItem aPaymtItem = new PaymtListItem(PaymtListItemType.Paymt, aPaymt);
					aItems.Add(aPaymtItem);
				}

				m_vItems = aItems;
			}

			return m_vItems;
		}

		private PaymtListItem _GetItemAt(int nPosition)
		{
			var aItems = _GetItems();
			// Returns null for out-of-range positions instead of throwing; GetPaymtAt, GetItemId
			// and GetView check for it.
			if (nPosition < 0 || nPosition >= aItems.Count)
				return null;
			else
				return aItems[nPosition];
		}

		protected virtual View GetStatusView(View aView, ViewGroup aParentView)
		{
			if (aView == null)
				aView = Bot.Inflate(aParentView, Resource.Layout.modelobject_statuslistitem);

			TextView aLabelView = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
			TextView aValueView = aView.FindViewById<TextView>(Android.Resource.Id.Text2);
			aLabelView.Text = m_aModelView.StatusLabel;
			aValueView.Text = m_aModelView.StatusValueDisplayString;
			// A status value of zero counts as positive and gets the plus color.
			aValueView.SetTextColor(m_aModelView.StatusValue >= 0 ? ColorPlusAmount : ColorMinusAmount);
			return aView;
		}

		protected virtual View GetSeparatorView(Paymt aPaymt, View aView, ViewGroup aParentView)
		{
			if (aView == null)
				aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_separatorlistitem);

			TextView aLabelView = (TextView)aView.FindViewById(Android.Resource.Id.Text1);
			TextView aNetView = (TextView)aView.FindViewById(Android.Resource.Id.Text2);
			aLabelView.Text = Model.FormatDate(aPaymt.Date);

			String sCurrency = m_aModelView.StatusCurrency;
			decimal decSumValue = GetSeparatorValue(aPaymt, sCurrency);
			// decimal.MinValue means there is no sum. The base GetSeparatorValue always returns
			// it, so separators show only the date unless a subclass overrides that method.
			if (decSumValue > decimal.MinValue)
				aNetView.Text = aPaymt.Model.FormatCurrency(decSumValue, sCurrency);
			else
				aNetView.Text = null;

			return aView;
		}

		protected virtual decimal GetSeparatorValue(Paymt aPaymt, String sCurrencyCode)
		{
			return decimal.MinValue;
		}

		protected virtual View GetPaymtView(int nPosition, Paymt aPaymt, View aView, ViewGroup aParentView)
		{
			AppCompatImageView aIconView = null;
			TextView aPrimaryView = null;
			TextView aSecondaryView = null;
			TextView aValueView = null;

			// The click handler is attached only when a view is inflated, so recycled views are
			// not subscribed twice. The position is written to the icon's Tag on every bind so the
			// shared handler finds the current row.
			if (aView == null)
			{
				aView = Bot.Inflate(aParentView, m_nListItemLayoutResID);

				if (m_fIconClickable)
				{
					aIconView = (AppCompatImageView)aView.FindViewById(Resource.Id.icon);
					if (aIconView != null)
					{
						aIconView.Clickable = true;
						aIconView.Focusable = false;
						aIconView.Click += IconView_Click;
					}
				}
			}

			if (aIconView == null)
				aIconView = (AppCompatImageView)aView.FindViewById(Resource.Id.icon);

			aPrimaryView = (TextView)aView.FindViewById(Resource.Id.viewacct_primarytext);
			aSecondaryView = (TextView)aView.FindViewById(Resource.Id.viewacct_secondarytext);
			aValueView = (TextView)aView.FindViewById(Resource.Id.viewacct_valuetext);

			if (aIconView != null)
			{
				UpdateIconDrawable(aIconView, aPaymt);

				if (m_fIconClickable)
					aIconView.Tag = new Java.Lang.Integer(nPosition);
			}

			if (aPrimaryView != null)
			{
				aPrimaryView.Text = aPaymt.ListPrimaryText;
				aPrimaryView.SetTypeface(Typeface.Default, (aPaymt.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal));
				aPrimaryView.SetTextColor(aPaymt.IsGhost ? ColorListGhost : ColorListFore);
			}

			if (aSecondaryView != null)
			{
				aSecondaryView.Text = aPaymt.ListSecondaryText;
				aSecondaryView.SetTextColor(aPaymt.IsGhost ? ColorListSecondaryGhost : ColorListSecondaryFore);
			}

			if (aValueView != null)
			{
				decimal decValue = aPaymt.DecValue;
				String sDec = null;
				Color nColor = (aPaymt.IsGhost ? ColorListGhost : ColorListFore);
				// The currency is formatted in only when the payment's currency differs from its
				// account's or from the model view's status currency; otherwise a bare amount with
				// the payment's decimal places is shown.
				if (aPaymt.CurrencyCode != aPaymt.Acct.CurrencyCode ||
					aPaymt.CurrencyCode != m_aModelView.StatusCurrency)
				{
					sDec = aPaymt.Model.FormatCurrency(decValue, aPaymt.CurrencyCode);
				}
				else
				{
					sDec = Model.FormatAmount(decValue, aPaymt.CurrencyDecimals);
				}

				// Zero and positive values get a leading plus and the plus color, so zero is shown
				// with a plus sign.
				if (decValue < decimal.Zero)
				{
					nColor = (aPaymt.IsGhost ? ColorMinusAmountGhost : ColorMinusAmount);
				}
				else
				{
					sDec = "+" + sDec;
					nColor = (aPaymt.IsGhost ? ColorPlusAmountGhost : ColorPlusAmount);
				}

				aValueView.Text = sDec;
				aValueView.SetTypeface(Typeface.Default, (aPaymt.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal));
				aValueView.SetTextColor(nColor);
			}

			return aView;
		}

		protected Drawable GetFlagDrawable(Android.Content.Context aContext, AcctStmtEntryFlag nFlag)
		{
			Drawable aDrawable = null;

			// None gives null and is never cached. Checked uses a check icon; every other flag
			// becomes a 14 dp circle tinted with AcctFlagsListAdapter's color for that flag, built
			// once and then reused.
			if (nFlag != AcctStmtEntryFlag.None && !m_vFlagDrawables.TryGetValue(nFlag, out aDrawable))
			{
				if (nFlag == AcctStmtEntryFlag.Checked)
				{
					aDrawable = BotTheme.CreateIconDrawable(aContext, Resource.Drawable.ic_tinycheck);
				}
				else
				{
					ShapeDrawable aShapeDrawable = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.OvalShape());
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

		void IconView_Click(Object aSender, EventArgs e)
		{
			// The position comes from the Tag set in GetPaymtView; clicks with no tag or on a row
			// without a payment are ignored.
			ImageView aIconView = (aSender as ImageView);
			if (aIconView != null)
			{
				Java.Lang.Integer nPosition = aIconView.Tag as Java.Lang.Integer;
				if (nPosition != null)
				{
					PaymtListItem aItem = _GetItemAt(nPosition.IntValue());
					if (aItem != null && aItem.Paymt != null)
						OnIconClicked(aIconView, aItem.Paymt);
				}
			}
		}

		private IModelObjectView m_aModelView;
		private Dictionary<PaymtIcon, Drawable> m_vPaymtIconCache;
		private Dictionary<AcctStmtEntryFlag, Drawable> m_vFlagDrawables;
		private int m_nListItemLayoutResID;
		private Boolean m_fWithStatusItem;
		private Boolean m_fIconClickable;
		private Paymt[] m_vPaymts;
		/// <summary>
		/// Cached rows; null until _GetItems builds them after each SetItems.
		/// </summary>
		private IList<PaymtListItem> m_vItems;
		private Boolean m_fHaveColors = false;
		/// <summary>
		/// Protected so subclass view builders can reuse these colors; they are valid only after
		/// GetView has run since the last SetItems.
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
