/*
 * Shows one account as a tabbed list of statement entries, payments, standing orders and files,
 * offering each tab only when the account allows it. OnSetup binds the layout widgets and picks
 * the first available mode. Full refreshes and tab clicks both go through _SetViewMode, which
 * rebuilds the list adapter, the tab states and the footer. The adapter, cast to
 * IViewAcctListController, handles item lookup, clicks, deletes and selection totals, while
 * m_vViewModelCollection names the model collection that edits are bracketed on. In
 * multiple-choice mode the status bar is swapped for a selection bar and a context toolbar, and a
 * drawer menu and a batch menu start new payment orders.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.Banking
{
	/// <summary>
	/// View for a single account whose content switches between up to four modes held in
	/// m_nViewMode. Widget fields are valid only between OnSetup and OnTeardown.
	/// </summary>
	internal sealed class ViewAcct : ViewBase
	{
		/// <summary>
		/// Drawer menu of new-order actions. It is built once in the constructor and reused across
		/// setups.
		/// </summary>
		BotMenu m_aMenu;
		
		TextView m_aNumberOfElementsTextView;
		TextView m_aCheckedAmountTextView;
		View m_aAcctHeader;
		ImageView m_aAcctIconView;
		TextView m_aAcctNameTextView;
		TextView m_aAcctInfoTextView;
		
		ImageButton m_aDeleteImageButton;
		ImageButton m_aCheckImageButton;
		ImageButton m_aFlagImageButton;
		ImageButton m_aCategoryImageButton;
		ImageButton m_aPrintImageButton;
		ImageButton m_aBatchImageButton;
		
		View m_aStatusBar;
		ImageButton m_aDrawerButton;
		
		View m_aStmtFrame;
		ImageButton m_aStmtTabButton;
		TextView m_aStmtBadgeTextView;
		View m_aPaymtFrame;
		ImageButton m_aPaymtTabButton;
		TextView m_aPaymtBadgeTextView;
		View m_aStosFrame;
		ImageButton m_aStosTabButton;
		TextView m_aStosBadgeTextView;
		View m_aFilesFrame;
		ImageButton m_aFilesTabButton;
		TextView m_aFilesBadgeTextView;
		TextView m_aFooterTextView;
		
		/// <summary>
		/// Current mode, a single ViewID flag. After teardown it is ViewID.None, so OnSendReceive
		/// then does nothing.
		/// </summary>
		ViewID m_nViewMode;
		/// <summary>
		/// Model collection behind the current list. Flag, category and delete edits are bracketed
		/// with its BeginUpdate/EndUpdate, and for payments it is the full collection even though
		/// only shown payments are listed.
		/// </summary>
		private ModelCollection m_vViewModelCollection;
		/// <summary>
		/// Adapter for the current mode. Every adapter built here is cast to
		/// IViewAcctListController by the list callbacks, so any new adapter must implement it.
		/// </summary>
		BaseAdapter m_aAdapter;
		/// <summary>
		/// Number of visible tab frames, counted in _SetViewMode and used by _UpdateFooter to
		/// decide whether the footer amount fits.
		/// </summary>
		int m_nTabCount;

		// === Constructors ==================================================

		internal ViewAcct(MainActivity aMainActivity) : base(aMainActivity, ViewID.Acct, Resource.Layout.View_Acct)
		{
			// The two AddGap calls split the items into three groups: reclassification and QR
			// code, then remittances and debits, then messages and prepaid load.
			m_aMenu = new BotMenu(aMainActivity);
			m_aMenu.AddHeader(Resource.String.PaymtMenuHeader);
			
			m_aMenu.AddItem(OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaReclassification), Resource.Drawable.MenuItem_Reclass, ReclassItem_Click);
			
			// The QR-code item is added only on devices that report a camera, so item positions
			// differ between devices.
			if (aMainActivity.PackageManager.HasSystemFeature(PackageManager.FeatureCamera))
				m_aMenu.AddItem(GetString(Resource.String.QRCodePaymtMenuItemHeader), Resource.Drawable.MenuItem_QRCode, QRCodeItem_Click);
			
			m_aMenu.AddGap();
			
			m_aMenu.AddItem(OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingRemitt), Resource.Drawable.MenuItem_Outgo, SepaRemittItem_Click);
			
			m_aMenu.AddItem(OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingOrder), Resource.Drawable.MenuItem_StandingOutgo, SepaSetupStoItem_Click);
			
			m_aMenu.AddItem(OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingDirDeb), 0, SepaDirDebItem_Click);
			
			m_aMenu.AddItem(OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingDirDeb), 0, SetupStandingDirDeb_Click);
			
			m_aMenu.AddItem(OutboxOrder.GetOrderTypeText(OutboxOrderType.IntRemitt), 0, IntRemittItem_Click);
			
			m_aMenu.AddGap();

			m_aMenu.AddItem(OutboxOrder.GetOrderTypeText(OutboxOrderType.CustMsg), 0, CustMsgItem_Click);

			m_aMenu.AddItem(OutboxOrder.GetOrderTypeText(OutboxOrderType.PrepaidLoad), 0, PrepaidLoadItem_Click);
			
			// Closing the menu closes the drawer that hosts it.
			m_aMenu.Close += Menu_Close;
		}

		// === ViewBase ======================================================

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			// Send/receive is only enabled for online accounts. OnSendReceive then routes by the
			// current mode.
			EnableSendReceiveButton(aAcct.IsOnlineAccount);
			
			m_aNumberOfElementsTextView = (TextView)aViewLayout.FindViewById(Resource.Id.NumberOfElementsTextView);
			m_aCheckedAmountTextView = (TextView)aViewLayout.FindViewById(Resource.Id.CheckedAmountTextView);

			View aHeaderShadow = aViewLayout.FindViewById(Resource.Id.AcctHeaderShadow);
			// The header shadow is always hidden by this view.
			aHeaderShadow.Visibility = ViewStates.Invisible;
			
			m_aAcctHeader = aViewLayout.FindViewById(Resource.Id.AcctHeader);
			
			m_aAcctIconView = (ImageView)aViewLayout.FindViewById(Resource.Id.AcctIconView);
			m_aAcctNameTextView = (TextView)aViewLayout.FindViewById(Resource.Id.AcctNameTextView);
			m_aAcctInfoTextView = (TextView)aViewLayout.FindViewById(Resource.Id.AcctInfoTextView);

			m_aDeleteImageButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.DeleteImageButton);
			m_aDeleteImageButton.Click += DeleteImageButton_Click;

			m_aCheckImageButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.CheckImageButton);
			m_aCheckImageButton.Click += CheckImageButton_Click;

			m_aFlagImageButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.FlagImageButton);
			m_aFlagImageButton.Click += FlagImageButton_Click;

			m_aCategoryImageButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.CategoryImageButton);
			m_aCategoryImageButton.Click += CategoryImageButton_Click;

			m_aPrintImageButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.PrintImageButton);
			m_aPrintImageButton.Click += PrintImageButton_Click;

			m_aBatchImageButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.BatchImageButton);
			m_aBatchImageButton.Click += BatchImageButton_Click;

			m_aStatusBar = aViewLayout.FindViewById(Resource.Id.StatusBar);

			m_aDrawerButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.DrawerButton);
			m_aDrawerButton.Click += DrawerButton_Click;

			m_aStmtFrame = aViewLayout.FindViewById(Resource.Id.StmtFrame);
				m_aStmtTabButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.StmtTabButton);
				m_aStmtBadgeTextView = (TextView)aViewLayout.FindViewById(Resource.Id.StmtBadgeTextView);
				// Each tab button's content description is the display name of the mode it
				// switches to, the same name _SetViewMode sets as the title.
				m_aStmtTabButton.ContentDescription = ViewName.GetViewDisplayName(ViewID.Acct);
				m_aStmtTabButton.Click += StmtTabButton_Click;
			m_aPaymtFrame = aViewLayout.FindViewById(Resource.Id.PaymtFrame);
				m_aPaymtTabButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.PaymtTabButton);
				m_aPaymtBadgeTextView = (TextView)aViewLayout.FindViewById(Resource.Id.PaymtBadgeTextView);
				m_aPaymtTabButton.ContentDescription = ViewName.GetViewDisplayName(ViewID.Payments);
				m_aPaymtTabButton.Click += PaymtTabButton_Click;
			m_aStosFrame = aViewLayout.FindViewById(Resource.Id.StosFrame);
				m_aStosTabButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.StosTabButton);
				m_aStosBadgeTextView = (TextView)aViewLayout.FindViewById(Resource.Id.StosBadgeTextView);
				m_aStosTabButton.ContentDescription = ViewName.GetViewDisplayName(ViewID.StandingOrders);
				m_aStosTabButton.Click += StosTabButton_Click;
			m_aFilesFrame = aViewLayout.FindViewById(Resource.Id.FilesFrame);
				m_aFilesTabButton = (ImageButton)aViewLayout.FindViewById(Resource.Id.FilesTabButton);
				m_aFilesBadgeTextView = (TextView)aViewLayout.FindViewById(Resource.Id.FilesBadgeTextView);
				m_aFilesTabButton.ContentDescription = ViewName.GetViewDisplayName(ViewID.Files);
				m_aFilesTabButton.Click += FilesTabButton_Click;
			m_aFooterTextView = (TextView)aViewLayout.FindViewById(Resource.Id.FooterTextView);
			
			// Start in the lowest available mode. The loop walks single-bit values upward from
			// ViewID.Acct by shifting left and stops at the first bit in nViewModes, or when the
			// value reaches ViewID.None. For example, an account offering only StandingOrders and
			// Files starts in whichever of those two has the lower bit.
			ViewID nViewModes = _GetAvailableViewModes(aAcct);
			ViewID nViewMode;
			for (nViewMode = ViewID.Acct; nViewMode != ViewID.None; nViewMode = (ViewID)((int)nViewMode << 1))
			{
				if ((nViewModes & nViewMode) != 0)
					break;
			}
			m_nViewMode = nViewMode;
		}
		
		/// <summary>
		/// Drawer content is the new-order menu, given a scaled width of 272 dp, full height and
		/// left gravity.
		/// </summary>
		protected override View OnGetDrawer(Acct aAcct, ViewGroup aParentLayout)
		{
			View aView = m_aMenu.BuildDrawer(MainActivity, aParentLayout);
			aView.LayoutParameters = new DrawerLayout.LayoutParams (Bot.ScaleDP (aView.Context, 272d), ViewGroup.LayoutParams.MatchParent, (int)GravityFlags.Left);
			return aView;
		}

		/// <summary>
		/// Click handlers are removed before the button references are dropped, so a torn-down view
		/// no longer reacts to the old widgets. Mode, collection, adapter and tab count are reset
		/// so the next OnSetup starts from scratch.
		/// </summary>
		protected override void OnTeardown()
		{
			m_aNumberOfElementsTextView = null;
			m_aCheckedAmountTextView = null;
			
			m_aAcctIconView = null;
			m_aAcctNameTextView = null;
			m_aAcctInfoTextView = null;
			
			m_aDeleteImageButton.Click -= DeleteImageButton_Click;
			m_aDeleteImageButton = null;
			m_aCheckImageButton.Click -= CheckImageButton_Click;
			m_aCheckImageButton = null;
			m_aFlagImageButton.Click -= FlagImageButton_Click;
			m_aFlagImageButton = null;
			m_aCategoryImageButton.Click -= CategoryImageButton_Click;
			m_aCategoryImageButton = null;
			m_aPrintImageButton.Click -= PrintImageButton_Click;
			m_aPrintImageButton = null;
			m_aBatchImageButton.Click -= BatchImageButton_Click;
			m_aBatchImageButton = null;
			
			m_aStatusBar = null;
			m_aDrawerButton.Click -= DrawerButton_Click;
			m_aStmtTabButton.Click -= StmtTabButton_Click;
			m_aStmtFrame = null;
			m_aStmtTabButton = null;
			m_aStmtBadgeTextView = null;
			m_aPaymtTabButton.Click -= PaymtTabButton_Click;
			m_aPaymtFrame = null;
			m_aPaymtTabButton = null;
			m_aPaymtBadgeTextView = null;
			m_aStosTabButton.Click -= StosTabButton_Click;
			m_aStosFrame = null;
			m_aStosTabButton = null;
			m_aStosBadgeTextView = null;
			m_aFilesTabButton.Click -= FilesTabButton_Click;
			m_aFilesFrame = null;
			m_aFilesTabButton = null;
			m_aFilesBadgeTextView = null;
			m_aFooterTextView = null;
			
			m_nViewMode = ViewID.None;
			m_vViewModelCollection = null;
			m_aAdapter = null;
			m_nTabCount = 0;
		}
		
		/// <summary>
		/// A full refresh, or a refresh before any adapter exists, rebuilds everything through
		/// _SetViewMode. Otherwise the existing adapter is just told its data changed. A full
		/// refresh therefore updates the footer twice, once inside _SetViewMode and once here.
		/// </summary>
		protected override void OnRefresh(bool fFullRefresh)
		{
			if (fFullRefresh || m_aAdapter == null)
				_SetViewMode(m_nViewMode);
			else
				m_aAdapter.NotifyDataSetChanged();
			
			_UpdateAcctInfo();
			_UpdateFooter();
		}
		
		/// <summary>
		/// Position lookups are delegated to whichever adapter the current mode installed.
		/// </summary>
		protected override ModelObject OnGetObject(int nPosition)
		{
			IViewAcctListController aController = (IViewAcctListController)m_aAdapter;
			return aController.GetObjectAt(nPosition);
		}
		
		protected override void OnPlusItemClick()
		{
			IViewAcctListController aController = (IViewAcctListController)m_aAdapter;
			aController.PlusItemClick(Acct);
		}
		
		protected override void OnListItemClick(int nPosition)
		{
			IViewAcctListController aController = (IViewAcctListController)m_aAdapter;
			aController.ListItemClick(nPosition);
		}
		
		/// <summary>
		/// The add action behaves exactly like the plus list item; both let the adapter decide what
		/// to create for this account.
		/// </summary>
		protected override void OnAdd()
		{
			IViewAcctListController aController = (IViewAcctListController)m_aAdapter;
			aController.PlusItemClick(Acct);
		}
		
		/// <summary>
		/// Each mode has its own online exchange. Any other value of m_nViewMode matches no case
		/// and nothing happens.
		/// </summary>
		protected override void OnSendReceive()
		{
			var aMainActivity = this.MainActivity;
			var aAcct = Acct;

			switch (m_nViewMode) {
			case ViewID.Acct:
				OnlineBanking.SendReceiveStmt(aMainActivity, aAcct);
				break;
			case ViewID.Payments:
				OnlineBanking.SendReceivePaymts(aMainActivity, aAcct);
				break;
			case ViewID.StandingOrders:
				OnlineBanking.SendReceiveStos(aMainActivity, aAcct);
				break;
			case ViewID.Files:
				OnlineBanking.SendReceiveFiles(aMainActivity, aAcct);
				break;
			}
		}
		
		/// <summary>
		/// Entering multiple choice replaces the status bar with the selection bar and context
		/// toolbar. Leaving it brings the status bar back and refreshes the footer, since the tab
		/// count or amounts may have changed meanwhile.
		/// </summary>
		protected override void OnChoiceModeChanged(ChoiceMode nChoiceMode)
		{
			if (nChoiceMode == ChoiceMode.Multiple)
			{
				m_aStatusBar.Visibility = ViewStates.Gone;
				_UpdateSelectionBar();
				_UpdateContextToolbar();
			}
			else
			{
				m_aStatusBar.Visibility = ViewStates.Visible;
				_UpdateFooter();
			}
		}
		
		/// <summary>
		/// Each check or uncheck recomputes the selection count, the total and which toolbar
		/// buttons apply.
		/// </summary>
		protected override void OnCheckedItemChanged(int nPosition)
		{
			_UpdateSelectionBar();
			_UpdateContextToolbar();
		}

		// === Events ========================================================
		
		private void Menu_Close(object sender, EventArgs e)
		{
			this.CloseDrawer(false);
		}

		private void DeleteImageButton_Click(object sender, EventArgs e)
		{
			_DeleteObjects();
		}

		private void CheckImageButton_Click(object sender, EventArgs e)
		{
			_SetFlag(AcctStmtEntryFlag.OK);
		}

		private void FlagImageButton_Click(object sender, EventArgs e)
		{
			// Offers all flag items from the model. The chosen list index is cast directly to
			// AcctStmtEntryFlag, so the list order must match the enum values.
			BotDialogs.Choose(MainActivity, Resource.String.FlagMenuHeader, new BankingForms.AcctFlagsListAdapter { FlagItems = AcctStmtEntryFlagConverter.GetAllFlagItems(MainActivity.Model, null) },
				delegate(object aSender, DialogClickEventArgs aClick) { _SetFlag((AcctStmtEntryFlag)aClick.Which); }
				);
		}

		private void CategoryImageButton_Click(object sender, EventArgs e)
		{
			_PickCategory();
		}

		private void PrintImageButton_Click(object sender, EventArgs e)
		{
			PrintPDF(m_nViewMode);
		}

		/// <summary>
		/// Only payments can be batched. A null or empty selection leaves nothing to offer, so the
		/// click is ignored.
		/// </summary>
		private void BatchImageButton_Click(object sender, EventArgs e)
		{
			// The button's enabled state will have been set properly.
			if (m_nViewMode != ViewID.Payments)
				return;
			
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
				return;
			
			_BatchMenu(vMobs);
		}
		
		private void ReclassItem_Click(object sender, EventArgs e)
		{
			MainActivity.Payments.NewReclass(Acct);
		}
		
		private void QRCodeItem_Click(object sender, EventArgs e)
		{
			MainActivity.CaptureQRCode(Acct);
		}
		
		private void SepaRemittItem_Click(object sender, EventArgs e)
		{
			MainActivity.Payments.NewSepaRemitt(Acct);
		}
		
		private void SepaSetupStoItem_Click(object sender, EventArgs e)
		{
			MainActivity.Payments.SetupStandingOrder(Acct);
		}
		
		private void SepaDirDebItem_Click(object senderm, EventArgs e)
		{
			MainActivity.Payments.NewSepaDirDeb(Acct);
		}
		
		private void SetupStandingDirDeb_Click(object senderm, EventArgs e)
		{
			MainActivity.Payments.SetupStandingDirDeb(Acct);
		}
		
		private void IntRemittItem_Click(object sender, EventArgs e)
		{
			MainActivity.Payments.NewIntRemitt(Acct);
		}
		
		private void CustMsgItem_Click(object sender, EventArgs e)
		{
			MainActivity.Payments.NewCustMsg(Acct);
		}

		private void PrepaidLoadItem_Click(object sender, EventArgs e)
		{
			MainActivity.Payments.NewPrepaidLoad(Acct);
		}

		private void DrawerButton_Click(object sender, EventArgs e)
		{
			OpenDrawer();
		}

		/// <summary>
		/// Each tab handler skips the rebuild when its mode is already shown; _SetViewMode itself
		/// also ignores modes the account does not offer.
		/// </summary>
		private void StmtTabButton_Click(object sender, EventArgs e)
		{
			if (m_nViewMode != ViewID.Acct)
				_SetViewMode(ViewID.Acct);
		}

		private void PaymtTabButton_Click(object sender, EventArgs e)
		{
			if (m_nViewMode != ViewID.Payments)
				_SetViewMode(ViewID.Payments);
		}

		private void StosTabButton_Click(object sender, EventArgs e)
		{
			if (m_nViewMode != ViewID.StandingOrders)
				_SetViewMode(ViewID.StandingOrders);
		}

		private void FilesTabButton_Click(object sender, EventArgs e)
		{
			if (m_nViewMode != ViewID.Files)
				_SetViewMode(ViewID.Files);
		}

		// === Private =======================================================

		private void _SetViewMode(ViewID nViewMode)
		{
			Acct aAcct = Acct;
			ViewID nViewModes = _GetAvailableViewModes(aAcct); // check bogus param
			if ((nViewMode & nViewModes) == 0)
				return;
			
			m_nViewMode = nViewMode;
			m_vViewModelCollection = null;
			m_aAdapter = null;
			// Tab count is recounted from zero below, one per available mode.
			m_nTabCount = 0;
			
			string sEmptyText = GetString(Resource.String.NoItemsText);
			
			switch (nViewMode) {
			// Offline accounts show their own empty text and allow manual adds; online statements
			// cannot be added to here. The adapter lists the objects of an AcctStmtView set to
			// this account, while edits go to aAcct.Stmt.
			case ViewID.Acct: {
				if (aAcct.IsOfflineAccount)
				{
					sEmptyText = GetString(Resource.String.AcctNoNonOnlineStmtText);
					EnableAddButton(true);
				}
				else
				{
					EnableAddButton(false);
				}

				m_vViewModelCollection = aAcct.Stmt;
				AcctStmtView aStmtView = new AcctStmtView(aAcct.Model, MainActivity.RunOnUiThread);
				aStmtView.SelectAcct(aAcct);
				m_aAdapter = new ViewAcctStmtListAdapter(this, aStmtView.GetObjects(), false);
				break;
			}
			// Only payments whose Show property is true are listed, but the collection kept for
			// edits is the whole Paymts collection.
			case ViewID.Payments: {
				sEmptyText = GetString(Resource.String.AcctNoNonStandingPaymtsText);
				EnableAddButton(true);
					
				m_vViewModelCollection = aAcct.Paymts;
				List<AcctPaymt> vAcctPaymts = new List<AcctPaymt>();
				foreach (AcctPaymt aAcctPaymt in aAcct.Paymts)
				{
					if (aAcctPaymt.Show)
						vAcctPaymts.Add(aAcctPaymt);
				}
				m_aAdapter = new ViewAcctPaymtListAdapter(this, vAcctPaymts);
				break;
			}
			case ViewID.StandingOrders: {
				sEmptyText = GetString(Resource.String.AcctNoStandingPaymtsText);
				EnableAddButton(true);
				
				m_vViewModelCollection = aAcct.Stos;
				// Standing orders are handed to the adapter as an array copied at this moment, so
				// the list reflects the collection as of the last full rebuild.
				m_aAdapter = new ViewAcctStosListAdapter(this, aAcct.Stos.ToArray());
				break;
			}
			case ViewID.Files: {
				sEmptyText = GetString(Resource.String.AcctNoFilesText);
				m_aAdapter = new ViewAcctFilesListAdapter(this, aAcct.Files);
				EnableAddButton(false);
				m_vViewModelCollection = aAcct.Files;
				break;
			}
			}
			
			SetTitle(ViewName.GetViewDisplayName(nViewMode));
			SetListAdapter(m_aAdapter);
			SetEmptyText(sEmptyText);

			// Each available mode shows its tab frame, marks it selected when it is the current
			// mode and adds one to the tab count. Unavailable modes hide their frame entirely.
			if ((nViewModes & ViewID.Acct) != ViewID.None)
			{
				m_aStmtFrame.Visibility = ViewStates.Visible;
				m_aStmtTabButton.Selected = ((nViewMode & ViewID.Acct) != ViewID.None);
				m_nTabCount++;
			}
			else
			{
				m_aStmtFrame.Visibility = ViewStates.Gone;
			}

			if ((nViewModes & ViewID.Payments) != ViewID.None)
			{
				m_aPaymtFrame.Visibility = ViewStates.Visible;
				m_aPaymtTabButton.Selected = ((nViewMode & ViewID.Payments) != ViewID.None);
				m_nTabCount++;
			}
			else
			{
				m_aPaymtFrame.Visibility = ViewStates.Gone;
			}
			
			if ((nViewModes & ViewID.StandingOrders) != ViewID.None)
			{
				m_aStosFrame.Visibility = ViewStates.Visible;
				m_aStosTabButton.Selected = ((nViewMode & ViewID.StandingOrders) != ViewID.None);
				m_nTabCount++;
			}
			else
			{
				m_aStosFrame.Visibility = ViewStates.Gone;
			}

			if ((nViewModes & ViewID.Files) != ViewID.None)
			{
				m_aFilesFrame.Visibility = ViewStates.Visible;
				m_aFilesTabButton.Selected = ((nViewMode & ViewID.Files) != ViewID.None);
				m_nTabCount++;
			}
			else
			{
				m_aFilesFrame.Visibility = ViewStates.Gone;
			}
			
			_UpdateFooter();
		}

		/// <summary>
		/// Sets the footer amount and the four tab badges. The amount depends on the current mode;
		/// the badges are computed for all tabs regardless of mode.
		/// </summary>
		private void _UpdateFooter()
		{
			Acct aAcct = Acct;
			Model aModel = aAcct.Model;
			
			string sFooterText = null;
			int nFooterColorResource = Resource.Color.FinancialAmountNeutralTextColor;

			// Show footer text only if there is space for it.
			int nWidthDP = Bot.WidthDP(MainActivity) - (64 * m_nTabCount) - 72;
			if (nWidthDP > 160)
			{
				string sCurrency = null;
				decimal dAmount = 0;
				
				// Files mode sets no currency, so its footer stays empty and keeps the neutral
				// color.
				switch (m_nViewMode) {
				case ViewID.Acct: {
					sCurrency = aAcct.Currency;
					dAmount = aAcct.StmtBalanceValue;
					break;
				}
				case ViewID.Payments: {
					sCurrency = aAcct.Currency;
					dAmount = aAcct.Paymts.TotalAmount();
					break;
				}
				case ViewID.StandingOrders: {
					sCurrency = aAcct.Currency;
					dAmount = aAcct.Stos.TotalAmount();
					break;
				}
				}

				if (sCurrency != null)
				{
					sFooterText = aModel.FormatCurrency(dAmount, sCurrency);
					// Zero counts as positive for the color choice.
					nFooterColorResource = (dAmount >= 0)
										 ? Resource.Color.FinancialAmountPositiveTextColor
										 : Resource.Color.FinancialAmountNegativeTextColor;
				}
			}
			
			m_aFooterTextView.Text = sFooterText;
			m_aFooterTextView.SetTextColor(MainActivity.Resources.GetColor(nFooterColorResource));

			string sStmtBadgeText = null;
			string sPaymtBadgeText = null;
			string sStosBadgeText = null;
			string sFilesBadgeText = null;
			
			int nUnreadStmts;
			int nTotalPaymts;
			int nTotalStos;
			int nUnreadFiles;
			
			// Statements and files badge their unread counts, payments and standing orders their
			// due counts. A null collection or a count of zero leaves the badge text null, which
			// hides the badge below.
			if (aAcct.Stmt != null)
			{
				nUnreadStmts = aAcct.Stmt.UnreadCount;
				if (nUnreadStmts > 0)
					sStmtBadgeText = nUnreadStmts.ToString();
			}
			
			if (aAcct.Paymts != null)
			{
				nTotalPaymts = aAcct.Paymts.TotalCountDue;
				if (nTotalPaymts > 0)
					sPaymtBadgeText = nTotalPaymts.ToString();
			}
			
			if (aAcct.Stos != null)
			{
				nTotalStos = aAcct.Stos.TotalCountDue;
				if (nTotalStos > 0)
					sStosBadgeText = nTotalStos.ToString();
			}

			if (aAcct.Files != null)
			{
				nUnreadFiles = aAcct.Files.UnreadCount;
				if (nUnreadFiles > 0)
					sFilesBadgeText = nUnreadFiles.ToString();
			}
			
			m_aStmtBadgeTextView.Text = sStmtBadgeText;
			m_aStmtBadgeTextView.Visibility = (sStmtBadgeText != null) ? ViewStates.Visible : ViewStates.Gone;
			
			m_aPaymtBadgeTextView.Text = sPaymtBadgeText;
			m_aPaymtBadgeTextView.Visibility = (sPaymtBadgeText != null) ? ViewStates.Visible : ViewStates.Gone;

			m_aStosBadgeTextView.Text = sStosBadgeText;
			m_aStosBadgeTextView.Visibility = (sStosBadgeText != null) ? ViewStates.Visible : ViewStates.Gone;

			m_aFilesBadgeTextView.Text = sFilesBadgeText;
			m_aFilesBadgeTextView.Visibility = (sFilesBadgeText != null) ? ViewStates.Visible : ViewStates.Gone;

		}
		
		/// <summary>
		/// Builds the set of modes this account type allows. A null account yields ViewID.None.
		/// Giro, savings and Visa accounts get statement, payments and standing orders, while
		/// internal offline accounts get only the statement.
		/// </summary>
		private ViewID _GetAvailableViewModes(Acct aAcct)
		{
			ViewID nViewModes = ViewID.None;
			if (aAcct != null)
			{
				AcctTypes nAcctType = aAcct.AcctType;
				if ((nAcctType & (AcctTypes.Giro | AcctTypes.Savings | AcctTypes.Visa | AcctTypes.InternalOffline)) != AcctTypes.None)
					nViewModes |= ViewID.Acct;
				if ((nAcctType & (AcctTypes.Giro | AcctTypes.Savings | AcctTypes.Visa)) != AcctTypes.None)
					nViewModes |= ViewID.Payments;
				if ((nAcctType & (AcctTypes.Giro | AcctTypes.Savings | AcctTypes.Visa)) != AcctTypes.None)
					nViewModes |= ViewID.StandingOrders;
				// Files is offered to a wider set of account types, and then only if files already
				// exist or the account's contact supports files for it.
				if ((nAcctType & (AcctTypes.Giro | AcctTypes.Savings | AcctTypes.Visa | AcctTypes.InternalOffline | AcctTypes.Share | AcctTypes.Loan)) != AcctTypes.None)
				{
					AcctFiles vAcctFiles = aAcct.Files;
					OnlineContact aContact = aAcct.Contact;
					if ((vAcctFiles != null && vAcctFiles.Count > 0) || (aContact != null && aContact.SupportsFiles(aAcct)))
						nViewModes |= ViewID.Files;
				}
			}
			
			return nViewModes;
		}

		/// <summary>
		/// The account header is hidden in split view or without an account. Otherwise icon, name
		/// and info text are filled in, each only if its widget was found.
		/// </summary>
		private void _UpdateAcctInfo()
		{
			Acct aAcct = Acct;
			if (aAcct == null || MainActivity.SplitView)
			{
				m_aAcctHeader.Visibility = ViewStates.Gone;
				return;
			}
			m_aAcctHeader.Visibility = ViewStates.Visible;
			
			if (m_aAcctIconView != null)
				m_aAcctIconView.SetImageResource(AcctHeader.GetIconResourceId(aAcct));
			if (m_aAcctNameTextView != null)
				m_aAcctNameTextView.Text = aAcct.AcctName;
			if (m_aAcctInfoTextView != null)
				m_aAcctInfoTextView.Text = aAcct.AcctInfoDisplayString;
		}

		/// <summary>
		/// Enables toolbar buttons for the current mode and selection. Delete and print need at
		/// least one checked item in every mode, while check, flag and category apply only to
		/// statement entries.
		/// </summary>
		private void _UpdateContextToolbar()
		{
			ModelObjectList vMobs = GetCheckedObjects();
			int nCheckedCount = (vMobs != null) ? vMobs.Count : 0;
			switch (m_nViewMode) {
			case ViewID.Acct: {
				// Check-OK is enabled only if at least one checked entry is not already flagged
				// OK. Every checked object is cast to AcctStmtEntry, which holds because this case
				// runs only in statement mode.
				bool fCheckOK = false;
				if (vMobs != null)
				{
					foreach (AcctStmtEntry aEntry in vMobs)
					{
						if (aEntry.Flag != AcctStmtEntryFlag.OK)
						{
							fCheckOK = true;
							break;
						}
					}
				}
				EnableToolbarButton(m_aDeleteImageButton, (nCheckedCount > 0), true);
				EnableToolbarButton(m_aCheckImageButton, fCheckOK, true);
				EnableToolbarButton(m_aFlagImageButton, (nCheckedCount > 0), true);
				EnableToolbarButton(m_aCategoryImageButton, (nCheckedCount > 0), true);
				EnableToolbarButton(m_aPrintImageButton, (nCheckedCount > 0), true);
				EnableToolbarButton(m_aBatchImageButton, false, false);
				break;
			}
			case ViewID.Payments: {
				EnableToolbarButton(m_aDeleteImageButton, (nCheckedCount > 0), true);
				EnableToolbarButton(m_aCheckImageButton, false, false);
				EnableToolbarButton(m_aFlagImageButton, false, false);
				EnableToolbarButton(m_aCategoryImageButton, false, false);
				EnableToolbarButton(m_aPrintImageButton, (nCheckedCount > 0), true);

				// Batch is enabled only when _GetBatchMenu would offer at least one item, which is
				// what lets _BatchMenu assume a non-null menu.
				bool batchEnabled = (nCheckedCount > 0) && (_GetBatchMenu(GetCheckedObjects()) != null);
				EnableToolbarButton(m_aBatchImageButton, batchEnabled, true);
				break;
			}
			case ViewID.StandingOrders: {
				EnableToolbarButton(m_aDeleteImageButton, (nCheckedCount > 0), true);
				EnableToolbarButton(m_aCheckImageButton, false, false);
				EnableToolbarButton(m_aFlagImageButton, false, false);
				EnableToolbarButton(m_aCategoryImageButton, false, false);
				EnableToolbarButton(m_aPrintImageButton, (nCheckedCount > 0), true);
				EnableToolbarButton(m_aBatchImageButton, false, false);
				break;
			}
			case ViewID.Files: {
				EnableToolbarButton(m_aDeleteImageButton, (nCheckedCount > 0), true);
				EnableToolbarButton(m_aCheckImageButton, false, false);
				EnableToolbarButton(m_aFlagImageButton, false, false);
				EnableToolbarButton(m_aCategoryImageButton, false, false);
				EnableToolbarButton(m_aPrintImageButton, (nCheckedCount > 0), true);
				EnableToolbarButton(m_aBatchImageButton, false, false);
				break;
			}
			}
		}
		
		/// <summary>
		/// Shows the checked count and the sum reported by the adapter for the checked positions.
		/// decimal.MinValue marks "no sum", so with no positions, or when the adapter returns that
		/// value, no amount is shown and the zero color is used.
		/// </summary>
		private void _UpdateSelectionBar()
		{
			List<int> vnCheckedItemPositions = GetCheckedItemPositions();
			decimal dSumAmount = decimal.MinValue;
			int nChecked = 0;
			if (vnCheckedItemPositions != null)
			{
				IViewAcctListController aController = (IViewAcctListController)m_aAdapter;
				dSumAmount = aController.ContextTotalValue(vnCheckedItemPositions);
				nChecked = vnCheckedItemPositions.Count;
			}

			m_aNumberOfElementsTextView.Text = MainActivity.Resources.GetQuantityString(Resource.Plurals.AcctMax, nChecked, nChecked);

			string sCheckedText = null;
			int nCheckedColorResource = Resource.Color.FinancialAmountZeroTextColor;
			if (dSumAmount > decimal.MinValue)
			{
				sCheckedText = MainActivity.Model.FormatCurrency(dSumAmount, Acct.Currency);
				nCheckedColorResource = (dSumAmount >= 0)
								? Resource.Color.FinancialAmountPositiveTextColor
								: Resource.Color.FinancialAmountNegativeTextColor;
			}
			
			m_aCheckedAmountTextView.Text = sCheckedText;
			m_aCheckedAmountTextView.SetTextColor(MainActivity.Resources.GetColor(nCheckedColorResource));
		}

		/// <summary>
		/// Opens the category picker preset to the first checked item's user category. The checked
		/// positions are captured now and applied when a category is selected, after which the
		/// selection is cleared.
		/// </summary>
		private void _PickCategory()
		{
			List<int> vnCheckedItemPositions = GetCheckedItemPositions();
			if (vnCheckedItemPositions == null || vnCheckedItemPositions.Count == 0)
				return;
			
			// The category and flag actions cast the adapter to PaymtListAdapter; their buttons
			// are enabled only in statement mode.
			PaymtListAdapter aPaymtListAdapter = (PaymtListAdapter)m_aAdapter;
			Paymt aPaymt = (Paymt)aPaymtListAdapter.GetObjectAt(vnCheckedItemPositions[0]);
			string sCategoryFullName = aPaymt.UserCategory;
			
			CategoryPickerDialog aPickerDialog = new CategoryPickerDialog(MainActivity, MainActivity.Model.Categories, null, PseudoCategories.Auto|PseudoCategories.Omit);
			aPickerDialog.CategorySelected +=
				delegate(object aSender, CategorySelectedEventArgs aEventArgs) {
					m_vViewModelCollection.BeginUpdate();
					aPaymtListAdapter.SetCategory(vnCheckedItemPositions, aEventArgs.CategoryFullName);
					m_vViewModelCollection.EndUpdate();
					ClearChoices();
				};
			aPickerDialog.ShowPicker(sCategoryFullName);
		}
		
		/// <summary>
		/// Applies nFlag to every checked position inside one update bracket on the current
		/// collection, then clears the selection. Nothing happens with no checked items.
		/// </summary>
		private void _SetFlag(AcctStmtEntryFlag nFlag)
		{
			List<int> vnCheckedItemPositions = GetCheckedItemPositions();
			if (vnCheckedItemPositions == null || vnCheckedItemPositions.Count == 0)
				return;
			
			PaymtListAdapter aPaymtListAdapter = (PaymtListAdapter)m_aAdapter;
			m_vViewModelCollection.BeginUpdate();
			aPaymtListAdapter.SetFlag(vnCheckedItemPositions, nFlag);
			m_vViewModelCollection.EndUpdate();

			ClearChoices();
		}

		/// <summary>
		/// Deletion is bracketed on the account rather than on the collection, and the adapter
		/// removes the checked positions from the current collection.
		/// </summary>
		private void _DeleteObjects()
		{
			List<int> vnCheckedItemPositions = GetCheckedItemPositions();
			if (vnCheckedItemPositions == null || vnCheckedItemPositions.Count == 0)
				return;

			Acct.BeginUpdate();
			IViewAcctListController aController = (IViewAcctListController)m_aAdapter;
			aController.DeleteItems(m_vViewModelCollection, vnCheckedItemPositions);
			Acct.EndUpdate();
		}
		
		/// <summary>
		/// Tags stored on batch menu items. Handlers switch on these tags rather than on item
		/// positions, because which items exist varies.
		/// </summary>
		private enum ViewAcctBatchMenuChoice
		{
			SendBatch = 0,
			BreakBatch = 1,
			BulkSubmit = 2
		}

		/// <summary>
		/// Builds the batch menu for the checked payments, taking the first as representative, or
		/// returns null for no selection or no applicable action. Break is offered only for exactly
		/// one batch master, send only when the model can form a SEPA batch, and bulk submit only
		/// when the bulk orders code accepts the selection.
		/// </summary>
		private BotMenu _GetBatchMenu(ModelObjectList vMobs)
		{
			if (vMobs == null || vMobs.Count == 0)
			{
				return null;
			}

			AcctPaymt aAcctPaymt = (AcctPaymt)vMobs[0];

			BotMenu aMenu = new BotMenu(MainActivity);
			aMenu.MenuTitle = GetString(Resource.String.BatchMenuHeader);
			
			if (vMobs.Count == 1 && ((aAcctPaymt.State & AcctPaymtState.BatchMaster) != AcctPaymtState.None))
			{
				BotMenuItem aMenuItemBreak = new BotMenuItem();
				aMenuItemBreak.Text = GetString(Resource.String.BatchBreakBatchMenuText);
				aMenuItemBreak.TagObject = ViewAcctBatchMenuChoice.BreakBatch;
				aMenu.AddItem(aMenuItemBreak);
			}
			
			if (Model.CanCreateBatch(vMobs, PaymtClass.SEPA))
			{
				BotMenuItem aMenuItemSend = new BotMenuItem();
				// The send item is labelled as a multiple remittance when the first payment is a
				// debit, otherwise as a multiple direct debit.
				aMenuItemSend.Text = OutboxOrder.GetOrderTypeText(aAcctPaymt.Debit ? OutboxOrderType.SepaMultRemitt : OutboxOrderType.SepaMultDirDeb);
				aMenuItemSend.TagObject = ViewAcctBatchMenuChoice.SendBatch;
				aMenu.AddItem(aMenuItemSend);
			}
			
			if (BulkOrders.CanBulkSubmitOrder(vMobs))
			{
				BotMenuItem aMenuItemBulk = new BotMenuItem();
				aMenuItemBulk.Text = GetString(Resource.String.BatchBulkSubmitMenuText);
				aMenuItemBulk.TagObject = ViewAcctBatchMenuChoice.BulkSubmit;
				aMenu.AddItem(aMenuItemBulk);
			}

			return (aMenu.Items.Count != 0) ? aMenu : null;
		}
		
		/// <summary>
		/// Shows the batch menu and maps the tapped index back to its item's tag. This assumes a
		/// non-empty selection for which _GetBatchMenu returns a menu, as ensured by the toolbar
		/// state and the click handler's checks.
		/// </summary>
		private void _BatchMenu(ModelObjectList vMobs)
		{
			AcctPaymt aAcctPaymt = (AcctPaymt)vMobs[0];
			
			BotMenu aMenu = _GetBatchMenu(vMobs);

			aMenu.Choose(
				delegate(object aSender, DialogClickEventArgs aClick) {
					BotMenuItem aMenuItem = aMenu.GetItem(aClick.Which);
					
					switch ((ViewAcctBatchMenuChoice)aMenuItem.TagObject) {

					case ViewAcctBatchMenuChoice.SendBatch:
					{
						_SendBatch(vMobs);
						break;
					}
					
					case ViewAcctBatchMenuChoice.BreakBatch:
					{
						_BreakBatch(aAcctPaymt);
						break;
					}
					
					case ViewAcctBatchMenuChoice.BulkSubmit:
					{
						_BulkSubmit(vMobs);
						break;
					}
					
					}
				});
		}

		/// <summary>
		/// Asks the model for a SEPA batch of the checked payments and alerts if none can be made.
		/// Otherwise it refreshes, so the new batch shows everywhere, before opening the matching
		/// multiple-order form.
		/// </summary>
		private void _SendBatch(ModelObjectList vPaymts)
		{
		    AcctPaymt aBatch = Model.ObtainBatch(vPaymts, PaymtClass.SEPA, false);
			if (aBatch == null)
			{
				BotDialogs.Alert(MainActivity, Resource.String.BatchOrderInvalidAlert, Android.Resource.String.DialogAlertTitle, null);
				return;
			}
			
			// Refresh to update all displayed:
			MainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged);
			
			// Initiate order of new, single batch:
			if (aBatch.Debit)
				MainActivity.Payments.NewSepaMultRemitt(aBatch);
			else
				MainActivity.Payments.NewSepaMultDirDeb(aBatch);
		}
		
		/// <summary>
		/// Breaks a batch master back into its payments; non-masters are ignored. When Local is the
		/// only state bit within AcctPaymtState.All, the break happens at once followed by a
		/// refresh. In any other state the user confirms first, and the refresh runs inside the
		/// confirmation, so the early return skips the outer one.
		/// </summary>
		private void _BreakBatch(AcctPaymt aMasterPaymt)
		{
			if ((aMasterPaymt.State & AcctPaymtState.BatchMaster) == AcctPaymtState.None)
				return;
			
			Acct aAcct = aMasterPaymt.Acct;
			AcctPaymts vAcctPaymts = aAcct.Paymts;

			if ((aMasterPaymt.State & AcctPaymtState.All) == AcctPaymtState.Local)
			{
				vAcctPaymts.BreakBatch(aMasterPaymt);
			}
			else
			{
				BotDialogs.Confirm(MainActivity, aMasterPaymt.Caption, Resource.String.BatchBreakConfirm,
					delegate { vAcctPaymts.BreakBatch(aMasterPaymt); MainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged); } );
				return;
			}
			
			// Refresh to update all displayed:
			MainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged);
		}
		
		/// <summary>
		/// Bulk submission always asks for confirmation first. The model is refreshed only after
		/// the order is submitted.
		/// </summary>
		private void _BulkSubmit(ModelObjectList vPaymts)
		{
			BotDialogs.Confirm(MainActivity, Resource.String.BatchBulkSubmitConfirm,
				delegate { BulkOrders.BulkSubmitOrder(MainActivity.Model, vPaymts); MainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged); } );
		}
	}
}
