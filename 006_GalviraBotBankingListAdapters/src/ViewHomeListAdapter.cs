/*
 * Builds the rows of a home screen list from a HomeView: notifications come first, then the
 * account choices (the all-accounts total, single accounts and groups), then an optional
 * add-account row. The constructor and Update copy both arrays from the HomeView, and every
 * position lookup subtracts the notification count before indexing the choices, so both arrays
 * must stay as they are until the next Update. GetView builds a fresh row on each call and picks a
 * builder by choice type, then applies highlighting and divider indentation; account and group
 * rows also get a summary table. Taps on the menu, collapse and expand buttons go to the callback
 * or to the group.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Runtime;
using AndroidX.AppCompat.Widget;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.Sepa;
using TableLayout = Android.Widget.TableLayout;

namespace Galvira.BotBanking.ListAdapters
{
	public class ViewHomeListAdapter : BaseAdapter
	{
		private IViewHomeListAdapterCallback m_aCallback;
		private HomeView m_aHomeView;
		/// <summary>
		/// Created on the first GetView from the parent's context and reused afterwards.
		/// </summary>
		private NotificationViewFactory m_aNotificationViewFactory;
		private ModelNotification[] m_vNotifications;
		private AcctChoice[] m_vChoices;
		/// <summary>
		/// When set, Count includes one extra row after the last choice for adding an account.
		/// </summary>
		private bool m_fWithAddAcctItem;
		/// <summary>
		/// Divider padding in pixels; zero means not yet computed, so both are scaled on the first
		/// GetView.
		/// </summary>
		private int m_nLeftIndent;
		private int m_nRightIndent;

		public ViewHomeListAdapter(IViewHomeListAdapterCallback aCallback, HomeView aHomeView, bool fWithAddAcctItem = false)
		{
			m_aCallback = aCallback;
			m_aHomeView = aHomeView;
			m_vNotifications = m_aHomeView.Notifications;
			m_vChoices = m_aHomeView.GetObjects();
			m_fWithAddAcctItem = fWithAddAcctItem;
		}

		/// <summary>
		/// Re-reads both arrays from the HomeView before notifying, so the list and the position
		/// arithmetic see the same new lengths.
		/// </summary>
		public void Update()
		{
			m_vNotifications = m_aHomeView.Notifications;
			m_vChoices = m_aHomeView.GetObjects();
			NotifyDataSetChanged();
		}

		public ModelNotification GetNotificationAt(int nPosition)
		{
			if (nPosition >= 0 && nPosition < m_vNotifications.Length)
				return m_vNotifications[nPosition];
			return null;
		}

		/// <summary>
		/// Positions below the notification count give a negative index and return null. Example:
		/// with 2 notifications and 3 choices, position 3 maps to choice index 1, while position 5
		/// gives index 3 and returns null.
		/// </summary>
		public AcctChoice GetAcctChoiceAt(int nPosition)
		{
			nPosition -= m_vNotifications.Length;
			if (nPosition >= 0 && nPosition < m_vChoices.Length)
				return m_vChoices[nPosition];
			return null;
		}

		public bool IsAddAcctAt(int nPosition)
		{
			// The add-account row sits just past the last choice; with 2 notifications and 3
			// choices it is position 5.
			int nLimit = m_vNotifications.Length + m_vChoices.Length;
			return (m_fWithAddAcctItem && nPosition == nLimit);
		}

		/// <summary>
		/// Wraps the row id, so notification and add-account rows yield a Long of -1.
		/// </summary>
		public override Java.Lang.Object GetItem(int nPosition)
		{
			return new Java.Lang.Long(GetItemId(nPosition));
		}

		public override long GetItemId(int nPosition)
		{
			AcctChoice aChoice = GetAcctChoiceAt(nPosition);
			return aChoice != null ? aChoice.OID : -1L;
		}

		public override bool HasStableIds
		{
			get { return true; }
		}

		public override int GetItemViewType(int nPosition)
		{
			return -1; // Return TYPE_IGNORE for all our view types.
		}

		public override int Count
		{
			get
			{
				// Example: 2 notifications, 3 choices and the add-account row give a count of 6.
				int nCount = m_vNotifications.Length + m_vChoices.Length;
				if (m_fWithAddAcctItem)
					nCount++;
				return nCount;
			}
		}

		/// <summary>
		/// aConvertView is not reused; each call inflates or creates a new view, in line with the
		/// ignored view type. A position past all sections returns null.
		/// </summary>
		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			if (m_aNotificationViewFactory == null)
				m_aNotificationViewFactory = new NotificationViewFactory(aParentView.Context);
			// 20 + 56 dp on the left and 16 dp on the right, converted to pixels once with the
			// first parent's context.
			if (m_nLeftIndent == 0)
				m_nLeftIndent = Bot.ScaleDP(aParentView.Context, 20.0 + 56.0);
			if (m_nRightIndent == 0)
				m_nRightIndent = Bot.ScaleDP(aParentView.Context, 16.0);

			// Notifications take positions 0 to Length - 1 and are built by the factory; the
			// position is then shifted into the choice range, and once more into the trailing
			// add-account slot.
			if (nPosition < m_vNotifications.Length)
				return m_aNotificationViewFactory.CreateView(aParentView, m_vNotifications[nPosition]);
			nPosition -= m_vNotifications.Length;
			if (nPosition < m_vChoices.Length)
			{
				AcctChoice aChoice = m_vChoices[nPosition];
				return _GetAcctChoiceView(aParentView, aChoice);
			}
			nPosition -= m_vChoices.Length;
			if (m_fWithAddAcctItem && nPosition == 0)
				return GetAddAcctView(aParentView);
			return null;
		}

		/// <summary>
		/// Picks the row builder by ChoiceType and casts the choice to match, then decorates the
		/// finished row.
		/// </summary>
		private View _GetAcctChoiceView(ViewGroup aParentView, AcctChoice aChoice)
		{
			View aView = null;
			switch (aChoice.ChoiceType)
			{
				case AcctChoiceType.AllAccts:
					aView = GetTotalView(aParentView, (AllAccts) aChoice);
					break;
				case AcctChoiceType.Acct:
					aView = GetAcctView(aParentView, (Acct) aChoice);
					break;
				case AcctChoiceType.Group:
					aView = GetGroupView(aParentView, (AcctGroup) aChoice);
					break;
			}

			if (m_aCallback.HighlightSelectedAcctChoice)
			{
				// Change the background of the selected acct.
				if (ModelSession.Singleton.IsHighlight(aChoice))
					aView.SetBackgroundColor(BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorBackgroundSelected));
			}

			// For choices with an indented divider, pads the row's divider image so it starts 76
			// dp in and stops 16 dp short of the right edge; rows without that image are left
			// alone.
			if (aChoice.IndentedDivider)
			{
				var ivDivider = aView.FindViewById<ImageView>(Resource.Id.viewhome_divider);
				if (ivDivider != null)
				{
					ivDivider.SetPadding(m_nLeftIndent, 0, m_nRightIndent, 0);
				}
			}

			return aView;
		}

		/// <summary>
		/// Fills an account row with icon, name, info, menu tap, summary balance in a sign colour,
		/// summary table and collapse button. Each row is freshly inflated, so the click handlers
		/// attached here are never stacked on a reused view.
		/// </summary>
		protected virtual View GetAcctView(ViewGroup aParentView, Acct aAcct)
		{
			int nLeftIndent = Bot.ScaleDP(aParentView.Context, 16);
			int nPaddingY = Bot.ScaleDP(aParentView.Context, 8);
			int nPaddingSmall = Bot.ScaleDP(aParentView.Context, 2);

			View aView = Bot.Inflate(aParentView, Resource.Layout.viewhome_acct);

			ImageView aIconView = aView.FindViewById<ImageView>(Resource.Id.viewhome_accticon);
			if (aIconView != null)
			{
				// Hide the icon when the group already shows the first acct icon.
				if (aAcct.Group != null && aAcct.Group.ShowFirstAcctIcon)
				{
					aIconView.SetImageDrawable(null);
					// Invisible rather than Gone keeps the icon's space in the layout.
					aIconView.Visibility = ViewStates.Invisible;
				}
				else
				{
					Drawable aDrawable = AcctLogoSource.LoadIconDrawable(aIconView.Context, aAcct.AcctIconName);
					aIconView.SetImageDrawable(aDrawable);
					aIconView.Visibility = ViewStates.Visible;
				}
			}

			TextView aNameView = aView.FindViewById<TextView>(Resource.Id.viewhome_acctname);
			if (aNameView != null)
				aNameView.Text = aAcct.AcctName;

			TextView aInfoView = aView.FindViewById<TextView>(Resource.Id.viewhome_acctinfo);
			if (aInfoView != null)
				aInfoView.Text = aAcct.AcctInfoDisplayString;

			ImageView aMenuView = aView.FindViewById<ImageView>(Resource.Id.viewhome_acctmenu);
			if (aMenuView != null)
				aMenuView.Click += (e, args) =>
					{
						m_aCallback.OpenAccountContextMenu(aAcct);
					};

			// Get the status balance out of our summary items (if available), instead of the acct object.
			SepaBalance aSepaBalance = aAcct.GetSummaryBalance();
			// Amount and date both come from the summary balance, so the date shown matches the
			// value shown.
			string sBalanceValue = m_aHomeView.FormatBalance(aSepaBalance.Amount.Value, aSepaBalance.Amount.Currency);
			string sBalanceDate = Model.FormatDateTime(aSepaBalance.Date);

			TextView aDateView = aView.FindViewById<TextView>(Resource.Id.viewhome_balancedate);
			if (aDateView != null)
				aDateView.Text = sBalanceDate;

			TextView aValueView = aView.FindViewById<TextView>(Resource.Id.viewhome_balancevalue);
			if (aValueView != null)
			{
				// Debit amounts use the minus colour; an account excluded from totals gets a
				// disabled form of whichever colour was chosen.
				Color aColor = aSepaBalance.Amount.IsDebit ? BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextMinusAmount)
					: BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPlusAmount);
				if (aAcct.ExcludeFromTotals)
					aColor = BotDrawable.MakeDisabledColor(aColor);
				aValueView.SetTextColor(aColor);
				aValueView.Text = sBalanceValue;
			}

			// Add acct summary items
			_UpdateSummaryItems(aView, aAcct);

			// Let the acct collapse its collapsible group.
			ImageView aCollapseImage = aView.FindViewById<ImageView>(Resource.Id.viewhome_groupcollapseimage);
			ImageView aCollapseButton = aView.FindViewById<ImageView>(Resource.Id.viewhome_groupcollapsebutton);
			// Both views must exist. The button collapses the account's group whenever the group
			// is collapsible, but the collapse image is only made visible for accounts without an
			// indented divider.
			if (aCollapseImage != null && aCollapseButton != null)
			{
				AcctGroup aGroup = aAcct.Group;
				if (aGroup != null && aGroup.IsCollapsible)
				{
					if (!aAcct.IndentedDivider)
						aCollapseImage.Visibility = ViewStates.Visible;
					aCollapseButton.Click += (e, args) =>
						{
							aGroup.Collapse();
						};
				}
			}

			return aView;
		}

		/// <summary>
		/// The value view is used without a null check, so the all-accounts layout has to contain
		/// it. A total of zero counts as positive and takes the plus colour.
		/// </summary>
		protected virtual View GetTotalView(ViewGroup aParentView, AllAccts aAllAcctsChoice)
		{
			View aView = Bot.Inflate(aParentView, Resource.Layout.viewhome_allaccts);

			TextView aLabelView = aView.FindViewById<TextView>(Resource.Id.viewhome_allacctslabel);
			TextView aValueView = aView.FindViewById<TextView>(Resource.Id.viewhome_allacctsvalue);

			if (aLabelView != null)
				aLabelView.Text = aAllAcctsChoice.ListPrimaryText;

			string sBalance = m_aHomeView.FormatBalance(aAllAcctsChoice.DecValue, aAllAcctsChoice.CurrencyCode);
			aValueView.SetTextColor(aAllAcctsChoice.DecValue >= 0 ?
					BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPlusAmount) :
					BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextMinusAmount));
			aValueView.Text = sBalance;

			return aView;
		}

		/// <summary>
		/// Unlike account rows, a group without ShowFirstAcctIcon hides its icon with Gone, which
		/// removes its space.
		/// </summary>
		protected virtual View GetGroupView(ViewGroup aParentView, AcctGroup aGroupChoice)
		{
			View aView = Bot.Inflate(aParentView, Resource.Layout.viewhome_group);

			ImageView aIconView = aView.FindViewById<ImageView>(Resource.Id.viewhome_groupicon);
			if (aIconView != null)
			{
				if (aGroupChoice.ShowFirstAcctIcon)
				{
					Drawable aDrawable = AcctLogoSource.LoadIconDrawable(aParentView.Context, aGroupChoice.AcctIconName);
					aIconView.SetImageDrawable(aDrawable);
					aIconView.Visibility = ViewStates.Visible;
				}
				else
				{
					aIconView.SetImageDrawable(null);
					aIconView.Visibility = ViewStates.Gone;
				}
			}

			TextView aLabelView = aView.FindViewById<TextView>(Resource.Id.viewhome_grouplabel);
			if (aLabelView != null)
				aLabelView.Text = aGroupChoice.ListPrimaryText;

			TextView aValueView = aView.FindViewById<TextView>(Resource.Id.viewhome_groupvalue);
			if (aValueView != null)
			{
				string sBalance = m_aHomeView.FormatBalance(aGroupChoice.DecValue, aGroupChoice.CurrencyCode);
				// A balance of zero or more uses the plus colour; groups excluded from totals get
				// the disabled variant.
				Color aColor = aGroupChoice.DecValue >= 0 ? BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPlusAmount) :
					BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextMinusAmount);
				if (aGroupChoice.ExcludeFromTotals)
					aColor = BotDrawable.MakeDisabledColor(aColor);
				aValueView.SetTextColor(aColor);
				aValueView.Text = sBalance;
			}

			ImageView aExpandImage = aView.FindViewById<ImageView>(Resource.Id.viewhome_groupexpandimage);
			ImageView aExpandButton = aView.FindViewById<ImageView>(Resource.Id.viewhome_groupexpandbutton);
			// A collapsed group shows the expand image and expands on tap; an expanded but
			// collapsible group collapses on tap, with the image left as the layout sets it; other
			// groups get no handler.
			if (aExpandImage != null && aExpandButton != null)
			{
				if (aGroupChoice.IsCollapsed)
				{
					aExpandImage.Visibility = ViewStates.Visible;
					aExpandButton.Click += (e, args) =>
						{
							aGroupChoice.Expand();
						};
				}
				else if (aGroupChoice.IsCollapsible)
				{
					aExpandButton.Click += (e, args) =>
						{
							aGroupChoice.Collapse();
						};
				}
			}

			// Add acct summary items.
			_UpdateSummaryItems(aView, aGroupChoice);

			return aView;
		}

		protected virtual View GetAddAcctView(ViewGroup aParentView)
		{
			return Bot.Inflate(aParentView, Resource.Layout.viewhome_addacct);
		}

		/// <summary>
		/// Appends one table row per summary item to the row's summary table; layouts without that
		/// table are skipped. The table is made visible only when there are items and otherwise
		/// keeps the layout's visibility. Rows are added without clearing the table, which relies
		/// on the item view being newly inflated.
		/// </summary>
		private void _UpdateSummaryItems(View aItemView, AcctChoice aChoice)
		{
			TableLayout aTable = aItemView.FindViewById<TableLayout>(Resource.Id.viewhome_summarytable);
			if (aTable == null)
				return;

			// Important items get a 2 dp accent inset on their outer edges, and 8 dp separates the
			// label from the value.
			int nAccentPadding = Bot.ScaleDP(aItemView.Context, 2);
			int nPadding = Bot.ScaleDP(aItemView.Context, 8);

			AcctSummaryItems aSummaryItems = null;
			aSummaryItems = aChoice.GetSummaryItems();

			if (aSummaryItems != null && aSummaryItems.Count > 0)
			{
				aTable.Visibility = ViewStates.Visible;

				foreach (AcctSummaryItem aSummaryItem in aSummaryItems)
				{
					TableRow aTableRow = new TableRow(aItemView.Context);

					Color aBackgroundColor = Color.Transparent;
					Color aForegroundColor = BotTheme.GetColor(aItemView.Context, Resource.Attribute.shinyColorTextPrimary);

					int nAccentPad = 0;
					// Important items are drawn in the branding colours with the accent padding;
					// the others keep a transparent background and the primary text colour.
					if ((aSummaryItem.Flags & AcctSummaryFlags.Important) != 0)
					{
						aBackgroundColor = BotTheme.GetColor(aItemView.Context, Resource.Attribute.shinyColorBranding);
						aForegroundColor = BotTheme.GetColor(aItemView.Context, Resource.Attribute.shinyColorBrandingText);
						nAccentPad = nAccentPadding;
					}

					aTableRow.SetBackgroundColor(aBackgroundColor);

					TypefaceStyle nStyle = aSummaryItem.Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal;

					TextView aLabelView = new TextView(aItemView.Context);
					// The label pads the accent on left, top and bottom and 8 dp on the right
					// before the value; the value pads the accent on top, right and bottom.
					aLabelView.SetPadding(nAccentPad, nAccentPad, nPadding, nAccentPad);
					aLabelView.SetTextColor(aForegroundColor);
					aLabelView.SetTypeface(Typeface.Default, nStyle);
					aLabelView.TextSize = 14;
					aLabelView.SetSingleLine();
					// Long labels are cut with an ellipsis on one line; the value is single-line
					// but not ellipsized.
					aLabelView.Ellipsize = global::Android.Text.TextUtils.TruncateAt.End;
					aLabelView.Text = aSummaryItem.Label;

					TextView aValueView = new TextView(aItemView.Context);
					aValueView.Gravity = GravityFlags.Right;
					aValueView.SetPadding(0, nAccentPad, nAccentPad, nAccentPad);
					aValueView.SetTextColor(aForegroundColor);
					aValueView.SetTypeface(Typeface.Default, nStyle);
					aValueView.TextSize = 14;
					aValueView.SetSingleLine();
					// Items without a currency code show only their label, and the value cell
					// stays empty.
					aValueView.Text = aSummaryItem.CurrencyCode != null ? m_aHomeView.FormatSummaryValue(aSummaryItem) : string.Empty;

					aTableRow.AddView(aLabelView);
					aTableRow.AddView(aValueView);

					aTable.AddView(aTableRow);
				}
			}
		}
	}
}
