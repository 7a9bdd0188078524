/*
 * Builds the rows of the home screen list from a HomeView. Notifications come first, then promo
 * rows produced by the callback, then the account choices (totals, accounts and groups), then an
 * optional single add-account row. The notification array, promo count and choice array are
 * snapshots taken in the constructor and again in Update. Count, GetView and the position lookups
 * all subtract the lengths of earlier sections from these snapshots, so all three must come from
 * the same moment. Click handlers on the rows forward to the callback or to the model objects,
 * which collapse, expand or dismiss themselves.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Galvira.FinModel;
using Galvira.Swift;
using Galvira.BotUtil;
using Galvira.AppBase;
using AndroidRM = Android.Resource;
using AndroidApp = Android.App;
using AndroidGraphics = Android.Graphics;
using AndroidOS = Android.OS;
using AndroidViews = Android.Views;
using AndroidWidget = Android.Widget;
using Galvira.Forms;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace Galvira.BankingForms
	{
	public class ViewHomeListAdapter : AndroidWidget.BaseAdapter 
		{
		/// <summary>
		/// Receives the promo count and promo views, the highlight setting and account context-menu
		/// requests.
		/// </summary>
		private IViewHomeListAdapterCallback m_aCallback;
		private HomeView m_aHomeView;
		/// <summary>
		/// Snapshot of the notification section, refreshed only by the constructor and Update.
		/// </summary>
		private ModelNotification[] m_vNotifications;
		/// <summary>
		/// Number of promo rows between the notifications and the account choices, as reported by
		/// the callback when last read.
		/// </summary>
		private int m_nPromoCount;
		/// <summary>
		/// Snapshot of the account choice section, in display order.
		/// </summary>
		private AcctChoice[] m_vChoices;
		/// <summary>
		/// When true, one extra row follows the last account choice.
		/// </summary>
		private bool m_fWithAddAcctItem;
		/// <summary>
		/// Created on the first notification row that has an icon view, then reused for every later
		/// notification.
		/// </summary>
		private NotificationIconSource m_aNotificationIconSource;
		/// <summary>
		/// Pixel value of 76dp, computed on the first GetView because a Context is only available
		/// there; zero means not yet computed.
		/// </summary>
		private int m_nLeftIndent;
		/// <summary>
		/// Pixel value of 16dp, computed lazily like m_nLeftIndent.
		/// </summary>
		private int m_nRightIndent;

		public ViewHomeListAdapter (IViewHomeListAdapterCallback aCallback, HomeView aHomeView, bool fWithAddAcctItem = false)
			{
			m_aCallback = aCallback;
			m_aHomeView = aHomeView;

			m_vNotifications = m_aHomeView.Notifications;
			m_nPromoCount = m_aCallback.PromoCount;
			m_vChoices = m_aHomeView.GetObjects ();

			m_fWithAddAcctItem = fWithAddAcctItem;
			}

		/// <summary>
		/// Re-reads all three section sources together and then calls NotifyDataSetChanged so the
		/// list queries Count and GetView again. Without this call, positions keep being mapped
		/// with the old section lengths after notifications, promos or account objects change.
		/// </summary>
		public void Update ()
			{
			m_vNotifications = m_aHomeView.Notifications;
			m_nPromoCount = m_aCallback.PromoCount;
			m_vChoices = m_aHomeView.GetObjects ();

			this.NotifyDataSetChanged ();
			}

		/// <summary>
		/// Notifications occupy positions 0 to Length-1, so the position needs no offset. Any other
		/// position gives null.
		/// </summary>
		public ModelNotification GetNotificationAt (int nPosition)
			{
			if (nPosition >= 0 && nPosition < m_vNotifications.Length)
				return m_vNotifications[nPosition];

			return null;
			}

		public AcctChoice GetAcctChoiceAt (int nPosition)
			{
			// The position is shifted past the notification and promo sections. For example, with
			// 2 notifications and 1 promo, position 5 becomes choice index 2. Positions in earlier
			// sections go negative and give null, and so does the add-account row.
			nPosition -= (m_vNotifications.Length + m_nPromoCount);
			if (nPosition < 0 || nPosition >= m_vChoices.Length)
				return null;

			return m_vChoices[nPosition];
			}

		public int GetPromoAt (int nPosition)
			{
			// The result is the index within the promo section. For example, with 2 notifications,
			// position 2 gives promo 0 and position 1 gives -1.
			nPosition -= (m_vNotifications.Length);
			if (nPosition < 0 || nPosition >= m_nPromoCount)
				return -1;

			return nPosition;
			}

		public bool IsAddAcctAt (int nPosition)
			{
			// The add-account row directly follows the last choice. For example, with 2
			// notifications, 1 promo and 4 choices, it is position 7, the last of 8 rows.
			int nNotAcctItemCount = m_vNotifications.Length + m_nPromoCount + m_vChoices.Length;
			return m_fWithAddAcctItem && nPosition == nNotAcctItemCount;
			}

		/// <summary>
		/// Wraps the item ID, so every row that is not an account choice yields a Long of -1.
		/// </summary>
		public override Java.Lang.Object GetItem (int nPosition)
			{
			return new Java.Lang.Long (this.GetItemId (nPosition));
			}

		/// <summary>
		/// Only account choice rows have an ID, which is their OID. Notification, promo and
		/// add-account rows all return -1.
		/// </summary>
		public override long GetItemId (int nPosition)
			{
			AcctChoice aChoice = this.GetAcctChoiceAt (nPosition);
			return aChoice != null ? aChoice.OID : -1;
			}

		public override bool HasStableIds
			{
			get { return true; }
			}

		/// <summary>
		/// -1 is Android's value for ignoring a row's view type, so the list keeps no scrap views
		/// for these rows. This fits GetView, which ignores aConvertView and builds every row anew.
		/// </summary>
		public override int GetItemViewType (int nPosition)
			{
			return -1;
			}

		public override int Count
			{
			get
				{
				int nNotificationCount = m_vNotifications.Length;
				int nPromoCount = m_nPromoCount;
				int nAcctCount = m_vChoices.Length;
				int nAddAcctCount = (m_fWithAddAcctItem ? 1 : 0);

				// For example, 2 notifications, 1 promo, 4 choices and the add-account item give 2
				// + 1 + 4 + 1 = 8 rows.
				return nNotificationCount + nPromoCount + nAcctCount + nAddAcctCount;
				}
			}

		public override AndroidViews.View GetView (	int nPosition,
											AndroidViews.View aConvertView,
											AndroidViews.ViewGroup aParentView)
			{
			// Zero marks an indent that has not been computed yet. The scaled values are kept for
			// all later rows.
			if (m_nLeftIndent == 0)
				m_nLeftIndent = Bot.ScaleDP (aParentView.Context, 76);

			if (m_nRightIndent == 0)
				m_nRightIndent = Bot.ScaleDP (aParentView.Context, 16);

			// Each section test is followed by subtracting that section's length. For example,
			// with 2 notifications, 1 promo and 4 choices, position 3 becomes 1, then 0, and shows
			// m_vChoices[0].
			if (nPosition < m_vNotifications.Length)
				{
				return GetInfoView (aParentView, m_vNotifications[nPosition]);
				}

			nPosition -= m_vNotifications.Length;
			if (nPosition < m_nPromoCount)
				{
				return m_aCallback.GetPromoView (aParentView, nPosition);
				}

			nPosition -= m_nPromoCount;
			if (nPosition < m_vChoices.Length)
				{
				AcctChoice aChoice = m_vChoices[nPosition];
				return _GetAcctChoiceView (aParentView, aChoice);
				}

			nPosition -= m_vChoices.Length;
			// After all subtractions, only relative position 0 is the add-account row. GetView
			// draws it at that position whatever the value of m_fWithAddAcctItem. When the flag is
			// false, Count does not include that position.
			if (nPosition == 0)
				{
				return GetAddAcctView (aParentView);
				}

			return null;
			}

		/// <summary>
		/// Chooses the row builder by ChoiceType and casts the choice to the matching concrete
		/// type. The row is then highlighted when needed, and its divider is narrowed when the
		/// choice asks for an indented divider.
		/// </summary>
		private AndroidViews.View _GetAcctChoiceView (AndroidViews.ViewGroup aParentView, AcctChoice aChoice)
			{
			AndroidViews.View aChoiceView = null;
			switch (aChoice.ChoiceType)
				{
				case AcctChoiceType.Total:
					aChoiceView = GetTotalView (aParentView, (AllAccts) aChoice);
					break;
				case AcctChoiceType.Acct:
					aChoiceView = GetAcctView (aParentView, (Acct) aChoice);
					break;
				case AcctChoiceType.Group:
					aChoiceView = GetGroupView (aParentView, (AcctGroup) aChoice);
					break;
				}

			// The highlight needs both the callback's setting and the session's per-choice check.
			if (m_aCallback.HighlightSelectedAcctChoice && ModelSession.Singleton.IsHighlight (aChoice))
				{
				aChoiceView.SetBackgroundColor (
							BotTheme.GetColor (
									aParentView.Context,
									Resource.Attribute.shinyColorBackgroundSelected,
									false));
				}

			// Apply the indented divider
			if (aChoice.IndentedDivider)
				{
				// Padding the divider by 76dp on the left and 16dp on the right makes it start
				// beside the content instead of spanning the full row width.
				AndroidWidget.ImageView aDividerIV = aChoiceView.FindViewById <AndroidWidget.ImageView> 
																		(Resource.Id.viewhome_divider);
				if (aDividerIV != null)
					aDividerIV.SetPadding 	(m_nLeftIndent, 0, m_nRightIndent, 0);
				}

			return aChoiceView;
			}
		
		/// <summary>
		/// Inflates a new account row and fills it with the icon, name, info, menu button, summary
		/// balance with its date, extra summary lines and collapse control. Each widget lookup is
		/// null-checked, so a layout may omit any of them.
		/// </summary>
		protected virtual AndroidViews.View GetAcctView (AndroidViews.ViewGroup aParentView, Acct aAcct)
			{
			Context aContext = aParentView.Context;

			int nPad1 = Bot.ScaleDP (aContext, 16);
			int nPad2 = Bot.ScaleDP (aContext, 8);
			int nPad3 = Bot.ScaleDP (aContext, 2);

			AndroidViews.View aView = Bot.Inflate (aParentView, Resource.Layout.viewhome_acct);

			AndroidWidget.ImageView aIconIV = aView.FindViewById <AndroidWidget.ImageView>
															(Resource.Id.viewhome_accticon);
			if (aIconIV != null)
				{
				// When the group row already shows this account's icon, the account's own icon is
				// cleared. Invisible keeps the icon's space in the layout, so the name stays
				// aligned with the group icon.
				if (aAcct.Group != null && aAcct.Group.ShowFirstAcctIcon)
					{
					// Hide the icon so we can align the account name with the group icon.
					aIconIV.SetImageDrawable (null);
					aIconIV.Visibility = ViewStates.Invisible;
					}
				else
					{
					AndroidGraphics.Drawables.Drawable aIcon = AcctLogoSource.LoadIconDrawable (aIconIV.Context, 
														aAcct.AcctIconName);
					aIconIV.SetImageDrawable (aIcon);
					aIconIV.Visibility = ViewStates.Visible;
					}
				}

			// Acct name
			AndroidWidget.TextView aNameTV = aView.FindViewById <AndroidWidget.TextView>
															(Resource.Id.viewhome_acctname);
			if (aNameTV != null)
				aNameTV.Text = aAcct.AcctName;

			// Acct info
			AndroidWidget.TextView aInfoTV = aView.FindViewById <AndroidWidget.TextView>
															(Resource.Id.viewhome_acctinfo);
			if (aInfoTV != null)
				aInfoTV.Text = aAcct.AcctInfoDisplayString;

			// Summary button
			AndroidWidget.ImageView aMenuIV = aView.FindViewById <AndroidWidget.ImageView>
															(Resource.Id.viewhome_acctmenu);
			if (aMenuIV != null)
				aMenuIV.Click += (a, e) => 
					{
					m_aCallback.OpenAccountContextMenu (aAcct);
					};

			// Summary balance
			SepaBalance aSummaryBalance = aAcct.GetSummaryBalance ();
			// FormatBalance returns at least two parts, and this row joins the first two with a
			// space.
			string[] astrSummaryBalance = m_aHomeView.FormatBalance (aSummaryBalance.Amount.Value, 
										aSummaryBalance.Amount.Currency);
			string strSummaryBalanceDate = Model.FormatDateTime (aSummaryBalance.Date);

			AndroidWidget.TextView aSummaryBalanceDateTV = aView.FindViewById <AndroidWidget.TextView>
																(Resource.Id.viewhome_balancedate);
			if (aSummaryBalanceDateTV != null)
				aSummaryBalanceDateTV.Text = strSummaryBalanceDate;

			AndroidWidget.TextView aSummaryBalanceValueTV = aView.FindViewById <AndroidWidget.TextView>
																(Resource.Id.viewhome_balancevalue);
			if (aSummaryBalanceValueTV != null)
				{
				// A debit balance uses the minus-amount color and any other balance uses the
				// plus-amount color.
				AndroidGraphics.Color tSummaryBalanceColor = aSummaryBalance.Amount.IsDebit ? 
											BotTheme.GetColor (aParentView.Context, 
											Resource.Attribute.shinyColorTextMinusAmount, false) :
											BotTheme.GetColor (aParentView.Context, 
											Resource.Attribute.shinyColorTextPlusAmount, false);

				// An account excluded from totals keeps its sign color but in its disabled form.
				if (((AcctChoice) aAcct).ExcludeFromTotals)
					tSummaryBalanceColor = BotDrawable.MakeDisabledColor (tSummaryBalanceColor);

				aSummaryBalanceValueTV.SetTextColor (tSummaryBalanceColor);
				aSummaryBalanceValueTV.Text = astrSummaryBalance[0] + " " + astrSummaryBalance[1];
				}

			// Additional summary items
			_UpdateSummaryItems (aView, aAcct);

			// Apply collapse behaviour
			AndroidWidget.ImageView aGroupCollapseIV = aView.FindViewById <AndroidWidget.ImageView> 
																(Resource.Id.viewhome_groupcollapseimage);
			AndroidWidget.ImageView aGroupCollapseButton = aView.FindViewById <AndroidWidget.ImageView> 
																(Resource.Id.viewhome_groupcollapsebutton);
			if (aGroupCollapseIV != null && aGroupCollapseButton != null)
				{
				AcctGroup aAcctGroup = aAcct.Group;
				// Only accounts in a collapsible group get the collapse handler. The collapse
				// image is shown only when the account has no indented divider, while the button
				// works in both cases.
				if ((aAcctGroup != null) && (aAcctGroup.IsCollapsible))
					{
					if (!aAcct.IndentedDivider)
						{
						aGroupCollapseIV.Visibility = ViewStates.Visible;
						}

					aGroupCollapseButton.Click += (a, e) => 
						{
						aAcctGroup.Collapse ();
						};
					}
				}

			return aView;
			}

		/// <summary>
		/// Inflates a new total row with its label and formatted total. A value of zero counts as
		/// positive for the color.
		/// </summary>
		protected virtual AndroidViews.View GetTotalView (	AndroidViews.ViewGroup aParentView,
													AllAccts aAllAcctsChoice)
			{
			AndroidViews.View aView = Bot.Inflate (aParentView, Resource.Layout.viewhome_allaccts);

			AndroidWidget.TextView aLabelTV = aView.FindViewById <AndroidWidget.TextView> 
																		(Resource.Id.viewhome_allacctslabel);
			AndroidWidget.TextView aValueTV = aView.FindViewById <AndroidWidget.TextView> 
																		(Resource.Id.viewhome_allacctsvalue);

			if (aLabelTV != null)
				aLabelTV.Text = aAllAcctsChoice.ListPrimaryText;

			string[] astrValue = m_aHomeView.FormatBalance (aAllAcctsChoice.DecValue, aAllAcctsChoice.CurrencyCode);
			aValueTV.SetTextColor (aAllAcctsChoice.DecValue >= 0 ? 
											BotTheme.GetColor (	aParentView.Context, 
																Resource.Attribute.shinyColorTextPlusAmount, false) : 
											BotTheme.GetColor (	aParentView.Context, 
																Resource.Attribute.shinyColorTextMinusAmount, false));
			aValueTV.Text = astrValue[0] + " " + astrValue[1];

			return aView;
			}

		/// <summary>
		/// Inflates a new group row with an icon, label, total, expand or collapse control and
		/// extra summary lines. Unlike an account row, a group without a first-account icon uses
		/// Gone, so the icon takes no space.
		/// </summary>
		protected virtual AndroidViews.View GetGroupView (	AndroidViews.ViewGroup aParentView,
													AcctGroup aGroupChoice)
			{
			// Inflate.
			AndroidViews.View aView = Bot.Inflate (aParentView, Resource.Layout.viewhome_group);

			// Icon
			AndroidWidget.ImageView aIconIV = aView.FindViewById <AndroidWidget.ImageView> 
																			(Resource.Id.viewhome_groupicon);
			if (aIconIV != null)
				{
				if (aGroupChoice.ShowFirstAcctIcon)
					{
					AndroidGraphics.Drawables.Drawable aIcon = AcctLogoSource.LoadIconDrawable (aParentView.Context, 
														aGroupChoice.AcctIconName);
					aIconIV.SetImageDrawable (aIcon);
					aIconIV.Visibility = ViewStates.Visible;
					}
				else
					{
					// Hide the icon
					aIconIV.SetImageDrawable (null);
					aIconIV.Visibility = ViewStates.Gone;
					}
				}

			// Label
			AndroidWidget.TextView aLabelTV = aView.FindViewById <AndroidWidget.TextView> 
																		(Resource.Id.viewhome_grouplabel);
			if (aLabelTV != null)
				aLabelTV.Text = aGroupChoice.ListPrimaryText;

			// Balance
			AndroidWidget.TextView aTotalValueTV = aView.FindViewById <AndroidWidget.TextView> 
																		(Resource.Id.viewhome_groupvalue);
			if (aTotalValueTV != null)
				{
				string[] astrGroupValue = m_aHomeView.FormatBalance (aGroupChoice.DecValue, 
																		aGroupChoice.CurrencyCode);
				AndroidGraphics.Color tColor = aGroupChoice.DecValue >= 0 ? 
											BotTheme.GetColor (	aParentView.Context, 
																Resource.Attribute.shinyColorTextPlusAmount, false) : 
											BotTheme.GetColor (	aParentView.Context, 
																Resource.Attribute.shinyColorTextMinusAmount, false);
				// Excluded groups keep the sign color in its disabled form, as account rows do.
				if (aGroupChoice.ExcludeFromTotals)
					tColor = BotDrawable.MakeDisabledColor (tColor);
	
				aTotalValueTV.SetTextColor (tColor);
				aTotalValueTV.Text = astrGroupValue[0] + astrGroupValue[1];
				}

			// Apply expand/collapse behaviour
			AndroidWidget.ImageView aGroupExpandIV = aView.FindViewById <AndroidWidget.ImageView> 
																(Resource.Id.viewhome_groupexpandimage);
			AndroidWidget.ImageView aGroupExpandButton = aView.FindViewById <AndroidWidget.ImageView> 
																(Resource.Id.viewhome_groupexpandbutton);
			if (aGroupExpandIV != null && aGroupExpandButton != null)
				{
				// A collapsed group shows the expand image and expands on click. An expanded
				// collapsible group only gets a collapse handler, and the image keeps its layout
				// default. Any other group gets no handler.
				if (aGroupChoice.IsCollapsed)
					{
					aGroupExpandIV.Visibility = ViewStates.Visible;

					aGroupExpandButton.Click += (a, e) => 
						{
						aGroupChoice.Expand ();
						};
					}
				else if (aGroupChoice.IsCollapsible)
					{
					aGroupExpandButton.Click += (a, e) => 
						{
						aGroupChoice.Collapse ();
						};
					}
				}

			// Additional summary items
			_UpdateSummaryItems (aView, aGroupChoice);

			return aView;
			}

		/// <summary>
		/// Inflates a new notification row whose background and text color depend on severity. Any
		/// severity not tested here keeps the primary text color and the layout's own background.
		/// </summary>
		protected virtual AndroidViews.View GetInfoView (	AndroidViews.ViewGroup aParentView,
													ModelNotification aNotification)
			{
			// Inflate
			AndroidViews.View aInfoView = Bot.Inflate (aParentView, Resource.Layout.infolistitem);

			// Colors
			ModelNotificationSeverity nSeverity = aNotification.Severity;
			AndroidGraphics.Color tTextColor = BotTheme.GetColor (aParentView.Context, 
													Resource.Attribute.shinyColorTextPrimary, false);
			int nBackgroundAttributeResource = 0;
			if (nSeverity == ModelNotificationSeverity.Information) 
				{
				nBackgroundAttributeResource = Resource.Attribute.shinyColorIconInfo;
				tTextColor = AndroidGraphics.Color.White;
				}
			else if (nSeverity == ModelNotificationSeverity.Warning) 
				{
				nBackgroundAttributeResource = Resource.Attribute.shinyColorIconWarn;
				tTextColor = AndroidGraphics.Color.White;
				}
			else if (nSeverity == ModelNotificationSeverity.Success) 
				{
				nBackgroundAttributeResource = Resource.Attribute.shinyColorIconSuccess;
				tTextColor = AndroidGraphics.Color.White;
				}
			else if (nSeverity == ModelNotificationSeverity.Error) 
				{
				nBackgroundAttributeResource = Resource.Attribute.shinyColorIconError;
				tTextColor = AndroidGraphics.Color.White;
				}

			// Zero means no severity matched, so the layout background is left unchanged.
			if (nBackgroundAttributeResource != 0)
				aInfoView.SetBackgroundColor (
													BotTheme.GetColor (
															aParentView.Context,
															nBackgroundAttributeResource,
															false));

			// Icon
			AppCompatImageView aIconIV = aInfoView.FindViewById <AppCompatImageView>
															(AndroidRM.Id.Icon);
			if (aIconIV != null)
				{
				if (m_aNotificationIconSource == null)
					m_aNotificationIconSource = new NotificationIconSource (aParentView.Context);

				AndroidGraphics.Drawables.Drawable aIconDrawable = m_aNotificationIconSource.GetIcon 
													(ModelNotificationIconName.GetIconName (aNotification.Icon));
				if (aIconDrawable != null)
					{
					// The icon is tinted with the text color so that it matches the text on the
					// severity background.
					global::Android.Support.V4.Widget.ImageViewCompat.SetImageTintList (
											aIconIV, 
											global::Android.Content.Res.ColorStateList.ValueOf (tTextColor));
					aIconIV.SetImageDrawable (aIconDrawable);
					aIconIV.Visibility = ViewStates.Visible;
					}
				else
					{
					aIconIV.Visibility = ViewStates.Gone;
					}
				}

			// Subject
			AndroidWidget.TextView aSubjectTV = aInfoView.FindViewById <AndroidWidget.TextView> (AndroidRM.Id.Text2);
			if (aSubjectTV != null)
				{
				// A null subject hides the subject line, so that only the body text remains.
				if (aNotification.Subject != null)
					{
					aSubjectTV.Text = aNotification.Subject;
					aSubjectTV.Visibility = ViewStates.Visible;
					aSubjectTV.SetTextColor (tTextColor);
					}
				else
					{
					aSubjectTV.Visibility = ViewStates.Gone;
					}
				}

			// Body text
			AndroidWidget.TextView aBodyTV = aInfoView.FindViewById <AndroidWidget.TextView> (AndroidRM.Id.Text1);
			if (aBodyTV != null)
				{
				aBodyTV.Text = aNotification.BodyText;
				aBodyTV.SetTextColor (tTextColor);
				}

			// Close button
			AndroidWidget.ImageView aCloseIV = aInfoView.FindViewById <AndroidWidget.ImageView> (Resource.Id.close);
			if (aCloseIV != null)
				{
				// The close button appears only for dismissable notifications. Dismissing acts on
				// the model's notification list, but this adapter's snapshot changes only when
				// Update runs.
				aCloseIV.Visibility = aNotification.Dismissable ? ViewStates.Visible : ViewStates.Gone;
				aCloseIV.Click += (a, e) => 
					{
					aNotification.Dismiss (m_aHomeView.Model.Notifications);
					};
				}

			return aInfoView;
			}

		/// <summary>
		/// The add-account row is a plain inflated layout with no data bound to it.
		/// </summary>
		protected virtual AndroidViews.View GetAddAcctView (AndroidViews.ViewGroup aParentView)
			{
			// Inflate
			AndroidViews.View aView = Bot.Inflate (aParentView, Resource.Layout.viewhome_addacct);
			return aView;
			}

		/// <summary>
		/// Adds one table row per summary item to the item view's summary table. Each row holds a
		/// label and a right-aligned value. The method returns at once when the layout has no
		/// summary table. With no items, the table's visibility is left at its layout default.
		/// </summary>
		private void _UpdateSummaryItems (	AndroidViews.View aItemView, AcctChoice aChoice)
			{
			AndroidWidget.TableLayout aSummaryTable = aItemView.FindViewById <AndroidWidget.TableLayout> 
																(Resource.Id.viewhome_summarytable);
			if (aSummaryTable == null)
				return;

			Context aContext = aItemView.Context;
			int nPad1 = Bot.ScaleDP (aContext, 2);
			int nPad2 = Bot.ScaleDP (aContext, 8);

			AcctSummaryItems aSummaryItemList = aChoice.GetSummaryItems ();
			if (aSummaryItemList != null && aSummaryItemList.Count > 0)
				{
				aSummaryTable.Visibility = ViewStates.Visible;
				foreach (AcctSummaryItem aSummaryItem in aSummaryItemList)
					{
					AndroidWidget.TableRow aRow = new AndroidWidget.TableRow (aItemView.Context);

					// By default, no distinct background for summary items. All default colors
					AndroidGraphics.Color tItemBackground = AndroidGraphics.Color.Transparent;
					AndroidGraphics.Color tItemColor = BotTheme.GetColor (	aContext, 
																Resource.Attribute.shinyColorTextPrimary, false);
					int nPad = 0;

					// Items with the Custom1 flag get the branding background and text color. They
					// also get 2dp of padding, which frames the colored row.
					if ((aSummaryItem.Flags & AcctImportance.Custom1) != 0)
						{
						tItemBackground = BotTheme.GetColor (	aContext, 
															Resource.Attribute.shinyColorBranding, false);
						tItemColor = BotTheme.GetColor (	aContext, 
															Resource.Attribute.shinyColorBrandingText, false);
						nPad = nPad1;
						}

					// Background and text color
					aRow.SetBackgroundColor (tItemBackground);

					AndroidGraphics.TypefaceStyle nItemStyle = aSummaryItem.Bold ? 
																AndroidGraphics.TypefaceStyle.Bold : 
																AndroidGraphics.TypefaceStyle.Normal;

					AndroidWidget.TextView aLabelTV = new AndroidWidget.TextView (aItemView.Context);
					// The 8dp right padding separates the label from the value in the next column.
					aLabelTV.SetPadding (nPad, nPad, nPad2, nPad);
					aLabelTV.SetTextColor (tItemColor);
					aLabelTV.SetTypeface (AndroidGraphics.Typeface.Default, nItemStyle);
					// Both cells use 14sp text on a single line. Only the label is truncated with
					// an ellipsis.
					aLabelTV.TextSize = 14;
					aLabelTV.SetSingleLine ();
					aLabelTV.Ellipsize = global::Android.Text.TextUtils.TruncateAt.End;
					aLabelTV.Text = aSummaryItem.Label;

					AndroidWidget.TextView aValueTV = new AndroidWidget.TextView (aItemView.Context);
					aValueTV.Gravity = AndroidViews.GravityFlags.Right;
					aValueTV.SetPadding (0, nPad, nPad, nPad);
					aValueTV.SetTextColor (tItemColor);
					aValueTV.SetTypeface (AndroidGraphics.Typeface.Default, nItemStyle);
					aValueTV.TextSize = 14;
					aValueTV.SetSingleLine ();
					// A value is formatted only when the item has a currency code. Otherwise the
					// cell is empty, so the row shows just a label.
					aValueTV.Text = aSummaryItem.CurrencyCode != null ? 
											m_aHomeView.FormatSummaryValue (aSummaryItem) : String.Empty;

					// Add to table
					aRow.AddView (aLabelTV);
					aRow.AddView (aValueTV);
					aSummaryTable.AddView (aRow);
					}
				}
			}
		}
	}
