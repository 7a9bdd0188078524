/*
 * Hosts the account screen as a strip of tab pages, one per view kind that the session's selected
 * accounts support, and routes the base view's list, menu, FAB, search, help and send/receive
 * events to whichever tab is current. The current tab is whichever one's ModelView.ViewID equals
 * m_nViewMode, and _SetViewMode is the single place that changes it: it updates the title, list
 * adapter, tab refresh state and toolbar/menu context together. An account spinner feeds choices
 * into ModelSession, and the session's SelectedAcctsChanged event rebuilds the tabs when the set
 * of supported views changes. In selection mode a context toolbar of image buttons acts on the
 * checked objects, and _UpdateContextToolbar decides per view mode which of them are enabled.
 * OnSetup must run before any other member, because it creates the buttons, tab bar and tabs that
 * the rest use; OnTeardown releases them again.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Google.Android.Material.FloatingActionButton;

 using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.Util;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;


namespace Galvira.BotBanking.Shared
{
	/// <summary>
	/// ViewAcct
	/// </summary>
	public sealed class ViewAcct : ViewBase
	{
		public ViewAcct(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.Acct, Resource.Layout.viewacct)
		{
			// The list starts empty here and is filled in OnSetup by _RebuildTabPages, so before
			// setup every tab lookup returns null.
			m_vTabPages = new List<ViewAcctTabBase>();
		}

		/// <summary>
		/// Pushes the current tab's capabilities into the shared chrome: FAB, search, print,
		/// send/receive name and enable state, help and empty text. When in selection mode, the
		/// selection context is refreshed first. Badges are updated for every tab, including
		/// inactive ones, so counts stay current across the whole tab bar.
		/// </summary>
		public void RefreshTabPageContext()
		{
			if (IsSelectionMode)
			{
				UpdateSelectionContext();
			}

			ViewAcctTabBase aViewTabPage = _GetCurrentTab();
			// With no current tab, for example when no views are supported, the chrome is left as
			// it was and only badges are updated.
			if (aViewTabPage != null)
			{
				SetupFAB();
				EnableSearch(aViewTabPage.EnableSearch);
				EnablePrint(true);
				EnableSendReceive(aViewTabPage.SendReceiveName, aViewTabPage.SendReceiveEnable);
				ShowSendReceiveMenuItem(aViewTabPage.SendReceiveOption.HasFlag(ViewAcctTabBase.SendReceiveOptions.MenuItem));
				EnableHelpButton(aViewTabPage.EnableHelp);
				SetEmptyText(aViewTabPage.ModelView.EmptyText);
			}

			foreach (ViewAcctTabBase aViewTab in m_vTabPages)
			{
				aViewTab.UpdateBadgeText(aViewTab.ModelView.BadgeText);
			}
		}

		/// <summary>
		/// Builds the view once per layout: menu items, the account spinner, the context toolbar
		/// buttons and the tabs, and only then the event subscriptions.
		/// </summary>
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			AddRemittMenuItem();
			AddSendReceiveMenuItem();

			var aHeader = aViewLayout.FindViewById(Resource.Id.acctheader);
			// In split view the account header is hidden, so the spinner exists but is not shown.
			aHeader.Visibility = MainActivity.SplitView ? ViewStates.Gone : ViewStates.Visible;
			
			m_aAcctSpinner = aViewLayout.FindViewById<Spinner>(Resource.Id.acctspinner);
			
			m_aAcctListAdapter = new AcctChoicesListAdapter(false);
			m_aAcctListAdapter.SetItems(ModelSession.Singleton.GetChoices());
			m_aAcctSpinner.Adapter = m_aAcctListAdapter;
			// The spinner starts on the session's current choice, and ItemSelected is only
			// subscribed further down, after this initial selection has been set.
			m_aAcctSpinner.SetSelection(ModelSession.Singleton.GetChoicesIndex());

			m_aCheckImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_check,
				Resource.String.viewacct_checkbutton);
			m_aCheckImageButton.Click += CheckImageButton_Click;
			m_aDateImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_date,
				Resource.String.viewacct_datebutton);
			m_aDateImageButton.Click += DateImageButton_Click;
			m_aFlagOKImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_flag_ok,
				Resource.String.viewacct_flagokbutton);
			m_aFlagOKImageButton.Click += FlagOKImageButton_Click;
			m_aFlagImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_flag,
				Resource.String.viewacct_flagbutton);
			m_aFlagImageButton.Click += FlagImageButton_Click;
			// The category button is created only when categories are enabled, so
			// m_aCategoryImageButton can stay null for the life of the view.
			if (!ModelOEM.NoCategories)
			{
				m_aCategoryImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_category,
					Resource.String.viewacct_categorybutton);
				m_aCategoryImageButton.Click += CategoryImageButton_Click;
			}
			m_aBatchImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_tool_batch,
				Resource.String.viewacct_batchbutton);
			m_aBatchImageButton.Click += BatchImageButton_Click;
			m_aSendImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_tool_send,
				Resource.String.viewacct_sendbutton);
			m_aSendImageButton.Click += SendImageButton_Click;

			m_aExportImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_export,
				Resource.String.viewacct_exportbutton);
			m_aExportImageButton.Click += ExportImageButton_Click;

			m_aDiscardImageButton = AddContextToolbarImageButton(Resource.Drawable.form_cancel,
				Resource.String.viewacct_discardbutton);
			m_aDiscardImageButton.Click += DiscardImageButton_Click;

			m_aAcceptImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_check,
				Resource.String.viewacct_acceptbutton);
			m_aAcceptImageButton.Click += AcceptImageButton_Click;

			m_aRejectImageButton = AddContextToolbarImageButton(Resource.Drawable.form_cancel,
				Resource.String.viewacct_rejectbutton);
			m_aRejectImageButton.Click += RejectImageButton_Click;

			m_aTabBar = aViewLayout.FindViewById(Resource.Id.viewacct_tabbar);
			m_aTabBarLayout = aViewLayout.FindViewById<LinearLayout>(Resource.Id.viewacct_tabbarlayout);
			// Tabs are created from ModelSession's supported views; the first tab in
			// _RebuildTabPages order becomes the initial view mode.
			_RebuildTabPages();
			if (m_vTabPages.Count > 0)
			{
				_SetViewMode(m_vTabPages[0].ModelView.ViewID);
			}

			m_aAcctSpinner.ItemSelected += AcctSpinner_ItemSelected;

			// Later account selection changes arrive through this event and go to
			// SelectedAcctsChanged.
			ModelSession.Singleton.SelectedAcctsChanged += ModelSession_SelectedAcctsChanged;
		}

		/// <summary>
		/// Resolves to the current tab's model view, or null when no tab matches m_nViewMode.
		/// </summary>
		public override IModelObjectView ModelView
		{
			get
			{
				ViewAcctTabBase aPage = _GetCurrentTab();
				return aPage == null ? null : aPage.ModelView;
			}
		}

		/// <summary>
		/// Undoes OnSetup: the session and spinner handlers are detached, the tabs are disposed
		/// through _RemoveAllTabTages, and the button references are cleared along with their click
		/// handlers.
		/// </summary>
		protected override void OnTeardown()
		{
			ModelSession.Singleton.SelectedAcctsChanged -= ModelSession_SelectedAcctsChanged;

			if (m_aAcctSpinner != null)
			{
				m_aAcctSpinner.ItemSelected -= AcctSpinner_ItemSelected;
				m_aAcctSpinner = null;
			}
			m_aAcctListAdapter = null;

			_RemoveAllTabTages();

			if (m_aCheckImageButton != null)
			{
				m_aCheckImageButton.Click -= CheckImageButton_Click;
				m_aCheckImageButton = null;
			}
			if (m_aDateImageButton != null)
			{
				m_aDateImageButton.Click -= DateImageButton_Click;
				m_aDateImageButton = null;
			}
			if (m_aFlagOKImageButton != null)
			{
				m_aFlagOKImageButton.Click -= FlagOKImageButton_Click;
				m_aFlagOKImageButton = null;
			}
			if (m_aFlagImageButton != null)
			{
				m_aFlagImageButton.Click -= FlagImageButton_Click;
				m_aFlagImageButton = null;
			}
			if (m_aCategoryImageButton != null)
			{
				m_aCategoryImageButton.Click -= CategoryImageButton_Click;
				m_aCategoryImageButton = null;
			}
			if (m_aBatchImageButton != null)
			{
				m_aBatchImageButton.Click -= BatchImageButton_Click;
				m_aBatchImageButton = null;
			}
			if (m_aSendImageButton != null)
			{
				m_aSendImageButton.Click -= SendImageButton_Click;
				m_aSendImageButton = null;
			}
			if (m_aExportImageButton != null)
			{
				m_aExportImageButton.Click -= ExportImageButton_Click;
				m_aExportImageButton = null;
			}
			if (m_aDiscardImageButton != null)
			{
				m_aDiscardImageButton.Click -= DiscardImageButton_Click;
				m_aDiscardImageButton = null;
			}

			// Reset to None so that a later setup starts with no view selected.
			m_nViewMode = ViewID.None;
		}

		/// <summary>
		/// The FAB's look and behaviour are supplied entirely by the current tab.
		/// </summary>
		protected override void OnSetupFAB(FloatingActionButton aFAB)
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			if (aCurTab != null)
			{
				aCurTab.SetupFAB(aFAB);
			}
		}

		protected override ModelObject OnGetObject(int nPosition)
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			return aCurTab == null ? null : aCurTab.GetListItem(nPosition);
		}

		/// <summary>
		/// List clicks, menu clicks, FAB clicks and Add are forwarded to the current tab and
		/// ignored when there is none.
		/// </summary>
		protected override void OnListItemClick(int nPosition)
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			if (aCurTab != null)
			{
				aCurTab.ListItemClick(nPosition);
			}
		}

		protected override void OnMenuItemClick(int nItemId)
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			if (aCurTab != null)
			{
				aCurTab.MenuItemClick(nItemId);
			}
		}

		protected override void OnFABClick()
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			if (aCurTab != null)
			{
				aCurTab.FABClick();
			}
		}

		protected override void OnAdd()
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			if (aCurTab != null)
			{
				aCurTab.Add();
			}
		}

		/// <summary>
		/// Deletion only happens when at least one object is checked; the current tab decides how
		/// the checked objects are removed.
		/// </summary>
		protected override void OnDelete()
		{
			ModelObjectList aSelObjects = GetCheckedObjects();
			if (aSelObjects != null && aSelObjects.Count > 0)
			{
				ViewAcctTabBase aCurTab = _GetCurrentTab();
				aCurTab.DeleteItems(aSelObjects);
			}
		}

		/// <summary>
		/// Send/receive runs only if the current tab has it enabled, which matches the enable state
		/// set in RefreshTabPageContext.
		/// </summary>
		protected override void OnSendReceive()
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			if (aCurTab != null && aCurTab.SendReceiveEnable)
			{
				aCurTab.SendReceive();
			}
		}

		protected override void OnHelp()
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			if (aCurTab != null && aCurTab.EnableHelp)
			{
				aCurTab.Help();
			}
		}

		/// <summary>
		/// The tab bar is hidden while objects are being selected, so the tab cannot change during
		/// a selection. Leaving selection mode shows it again and refreshes the chrome, which
		/// selection mode had replaced.
		/// </summary>
		protected override void SetSelectionMode(bool fSelection)
		{
			base.SetSelectionMode(fSelection);
			if (fSelection)
			{
				m_aTabBar.Visibility = ViewStates.Gone;
			}
			else
			{
				m_aTabBar.Visibility = ViewStates.Visible;
				RefreshTabPageContext();
			}
		}

		/// <summary>
		/// Recomputes the selection bar for the current check state. Delete is enabled only when
		/// something is checked and the current tab accepts those objects, and the title shows the
		/// count plus an optional total.
		/// </summary>
		protected override void OnUpdateSelectionContext()
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			ModelObjectList vMobs = GetCheckedObjects();
			EnableDeleteButton(true, vMobs != null && vMobs.Count > 0 && aCurTab.EnableDeleteItems(vMobs));

			decimal rTotalValue = 0;
			int nCount = 0;
			if (vMobs != null)
			{
				rTotalValue = aCurTab.GetTotalValue(vMobs, ModelSession.Singleton.CurrencyCode);
				nCount = vMobs.Count;
			}
			string sTitle = nCount.ToString();
			// The tab returns decimal.MinValue to suppress the total. For example, 3 checked items
			// summing 150 give "3 / " followed by 150 formatted in the session currency, while
			// decimal.MinValue gives just "3". With nothing checked, the total stays 0, so the
			// title is "0 / " plus formatted zero.
			if (rTotalValue > decimal.MinValue)
			{
				sTitle += " / " + ModelAmount.FormatCurrency(rTotalValue, ModelSession.Singleton.CurrencyCode);
			}
			SetSelectionBarTitle(sTitle);

			// Button enable state depends on both the view mode and the checked objects, so it is
			// recomputed on every selection change.
			_UpdateContextToolbar(vMobs);
		}

		/// <summary>
		/// Returns false when there is no current tab; otherwise the tab's own result is passed
		/// back.
		/// </summary>
		protected override bool OnSearchTextChange(String sSearchText)
		{
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			return aCurTab == null ? false : aCurTab.SearchTextChange(sSearchText);
		}

		// Protected

		protected override internal void OnOpenDocument(Intent aIntent)
		{
			// The incoming document intent is handled by whichever tab is current.
			ViewAcctTabBase aCurTab = _GetCurrentTab();
			aCurTab.OnOpenDocument(aIntent);
		}

		// Implementation

		internal ViewID CurrentViewMode
		{
			// A requested mode is applied only when it differs from the current one and a tab with
			// that ViewID exists; any other value is ignored silently.
			set
			{
				if (value != m_nViewMode)
				{
					foreach (ViewAcctTabBase aViewTab in m_vTabPages)
					{
						if (value == aViewTab.ModelView.ViewID)
						{
							_SetViewMode(value);
							break;
						}
					}
				}
			}

			get
			{
				return m_nViewMode;
			}
		}

		/// <summary>
		/// Combines the ViewIDs of all existing tabs into one flags value, for example Acct |
		/// Payments when those two tabs exist. SelectedAcctsChanged compares it with the session's
		/// supported views.
		/// </summary>
		internal ViewID CurrentViews
		{
			get
			{
				ViewID nViewID = ViewID.None;
				foreach (ViewAcctTabBase aViewTab in m_vTabPages)
				{
					nViewID |= aViewTab.ModelView.ViewID;
				}
				return nViewID;
			}
		}

		/// <summary>
		/// Rebuilds the tabs only when the supported set differs from the tabs that exist now, so a
		/// selection change that keeps the same views leaves tabs and scroll state untouched.
		/// </summary>
		internal void SelectedAcctsChanged()
		{
			ViewID nSupportedViews = ModelSession.Singleton.SupportedViews;
			ViewID nCurrentViews = CurrentViews;
			if (nSupportedViews != nCurrentViews)
			{
				// Captured before the rebuild, because _RebuildTabPages resets m_nViewMode to
				// None.
				ViewID nOldView = m_nViewMode;

				_RebuildTabPages();

				// The previous view is kept if the new account selection still supports it;
				// otherwise the AND gives None and the first tab is used. For example, an old
				// Payments view with a new set of Acct | Sto falls back to the first tab, Acct.
				ViewID nNewView = nOldView & ModelSession.Singleton.SupportedViews;
				if (nNewView == ViewID.None && m_vTabPages.Count > 0)
				{
					nNewView = m_vTabPages[0].ModelView.ViewID;
				}
				if (nNewView != ViewID.None)
				{
					_SetViewMode(nNewView);
				}
			}
		}

		/// <summary>
		/// Unlike the CurrentViewMode setter, this does not check that a tab exists for the ID. It
		/// also updates the main activity's navigation menu.
		/// </summary>
		internal void SelectTabPage(ViewID nViewID)
		{
			if (m_nViewMode != nViewID)
			{
				_SetViewMode(nViewID);
				MainActivity.UpdateNavigationMenu();
			}
		}

		internal IMenuItem AddTabPageMenuItem(string sMenuItem, int nMenuID, int nIconResID)
		{
			return AddMenuItem(sMenuItem, nMenuID, nIconResID);
		}

		internal void RemoveTabPageMenuItem(IMenuItem aMenuItem)
		{
			RemoveMenuItem(aMenuItem);
		}

		/// <summary>
		/// The session is updated only when the chosen item differs from its current choice, so
		/// selecting the already active choice does not trigger a session change.
		/// </summary>
		private void AcctSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			AcctChoice aChoice = m_aAcctListAdapter.GetAcctChoice(e.Position);
			if (aChoice != ModelSession.Singleton.AcctChoice)
			{
				ModelSession.Singleton.SelectAcctChoice(aChoice);
			}
		}

		private void ModelSession_SelectedAcctsChanged(object sender, ModelSessionSelectionChangeEventArgs e)
		{
			SelectedAcctsChanged();
		}

		/// <summary>
		/// Routes the refresh event through OnSendReceive, so the current tab's send/receive enable
		/// check applies here as well.
		/// </summary>
		private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
		{
			OnSendReceive();
		}

		/// <summary>
		/// Sets the read status of every checked object to m_fToolRead, the target state computed
		/// by _UpdateToolRead. The icon is then recomputed for the new state and all checks are
		/// cleared. This only acts in the Acct and Files modes.
		/// </summary>
		private void CheckImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			ViewID nViewMode = m_nViewMode;
			if (nViewMode == ViewID.Acct || nViewMode == ViewID.Files)
			{
				FinModel.Util.SetReadStatus(vMobs, m_fToolRead);
				_UpdateToolRead(vMobs);
				CheckAll(false);
			}
		}

		/// <summary>
		/// Opens the schedule date form in edit mode for all checked objects, built on the model of
		/// the first checked object.
		/// </summary>
		private void DateImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			Model aModel = vMobs[0].Model;
			ScheduleDatePanel aScheduleDatePanel = new ScheduleDatePanel(aModel);
			FormActivity.ShowForm(Activity, 0, aScheduleDatePanel, vMobs, FormMode.Edit);
			CheckAll(false);
		}

		/// <summary>
		/// Sets the OK flag directly on every checked object, without a dialog.
		/// </summary>
		private void FlagOKImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vModelObjects = GetCheckedObjects();
			if (vModelObjects == null || vModelObjects.Count == 0)
			{
				return;
			}

			FinModel.Util.SetFlag(vModelObjects, AcctStmtEntryFlag.OK);
			CheckAll(false);
		}

		/// <summary>
		/// Shows every flag item in a chooser; the chosen position is cast to AcctStmtEntryFlag and
		/// applied to all checked objects. Checks are cleared only inside the callback, after a
		/// choice has been made.
		/// </summary>
		private void FlagImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vModelObjects = GetCheckedObjects();
			if (vModelObjects == null || vModelObjects.Count == 0)
			{
				return;
			}

			Model aModel = vModelObjects[0].Model;
			AcctFlagsListAdapter aAdapter = new AcctFlagsListAdapter();
			aAdapter.FlagItems = AcctStmtEntryFlagConverter.GetAllFlagItems(aModel, null);
			BotDialogs.Choose(Activity, null, aAdapter, (aSender, aClick) => 
			{
				FinModel.Util.SetFlag(vModelObjects, (AcctStmtEntryFlag)aClick.Which);
				CheckAll(false);
			});
		}

		/// <summary>
		/// Checks are cleared right after the picker is shown; the category itself is applied later
		/// by the picker's callback in _PickCategory.
		/// </summary>
		private void CategoryImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			_PickCategory(vMobs);
			CheckAll(false);
		}

		/// <summary>
		/// Only acts in the Payments mode. Creating a batch takes precedence; breaking is tried
		/// only when the checked orders cannot form a batch. This mirrors the icon choice in
		/// _UpdateToolBatch.
		/// </summary>
		private void BatchImageButton_Click(object sender, EventArgs e)
		{
			if (m_nViewMode != ViewID.Payments) return;

			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			if (BatchOrders.CanObtainBatchOrder(vMobs) != OutboxOrderType.None)
			{
				MainActivity.Payments.SendBatch(vMobs);
			}
			else if (BatchOrders.CanBreakBatch(vMobs))
			{
				MainActivity.Payments.BreakBatch(vMobs, null);
			}
		}

		/// <summary>
		/// Submits the checked orders in bulk through the payments controller, but only in the
		/// Payments mode and only when BulkOrders allows it for the selection.
		/// </summary>
		private void SendImageButton_Click(object sender, EventArgs e)
		{
			if (m_nViewMode != ViewID.Payments) return;

			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			if (Galvira.FinModel.BulkOrders.CanBulkSubmitOrder(vMobs))
			{
				MainActivity.Payments.BulkSubmit(vMobs, MainActivity.Banking);
			}
		}

		/// <summary>
		/// Export of the checked objects is handled by the current tab.
		/// </summary>
		private void ExportImageButton_Click(Object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			ViewAcctTabBase aCurTab = _GetCurrentTab();
			aCurTab.OnExportSelection(vMobs);
		}

		/// <summary>
		/// Discarding downloads only acts in the Files mode.
		/// </summary>
		private void DiscardImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			ViewID nViewMode = m_nViewMode;
			if (nViewMode == ViewID.Files)
			{
				MainActivity.Payments.DiscardDownloads(vMobs, null);
			}
		}

		/// <summary>
		/// Every checked object is cast to AcctSto; _UpdateContextToolbar enables this button in
		/// the Sto mode only when all of them are auto-created standing orders.
		/// </summary>
		private void AcceptImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			ViewID nViewMode = m_nViewMode;
			if (nViewMode == ViewID.Sto)
			{
				ModelObjectList.ForEach(vMobs, aObject =>
				{
					AcctSto aSto = (AcctSto)aObject;
					aSto.AcceptAutoSto();
				});
				CheckAll(false);
			}
		}

		/// <summary>
		/// Unlike accept, reject keeps the checks and only refreshes the selection context after
		/// the change.
		/// </summary>
		private void RejectImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			ViewID nViewMode = m_nViewMode;
			if (nViewMode == ViewID.Sto)
			{
				ModelObjectList.ForEach(vMobs, aObject =>
				{
					AcctSto aSto = (AcctSto)aObject;
					aSto.RejectAutoSto();
				});
				UpdateSelectionContext();
			}
		}

		/// <summary>
		/// Recreates all tabs from scratch in a fixed order, so that the first tab, and with it the
		/// default view, is predictable.
		/// </summary>
		private void _RebuildTabPages()
		{
			_RemoveAllTabTages();

			ViewID nSupportedViews = ModelSession.Singleton.SupportedViews;

			// PayChecks is placed first when ModelOEM.PayCheck is set, and otherwise after Sto.
			// The two conditions exclude each other, so the tab is never added twice.
			if (ModelOEM.PayCheck && (nSupportedViews & ViewID.PayChecks) != 0)
			{
				_AddTabPage(ViewID.PayChecks);
			}
			if ((nSupportedViews & ViewID.Acct) != 0)
			{
				_AddTabPage(ViewID.Acct);
			}
			if ((nSupportedViews & ViewID.Payments) != 0)
			{
				_AddTabPage(ViewID.Payments);
			}
			if ((nSupportedViews & ViewID.Sto) != 0)
			{
				_AddTabPage(ViewID.Sto);
			}
			if (!ModelOEM.PayCheck && (nSupportedViews & ViewID.PayChecks) != 0)
			{
				_AddTabPage(ViewID.PayChecks);
			}
			if ((nSupportedViews & ViewID.Portfolio) != 0)
			{
				_AddTabPage(ViewID.Portfolio);
			}
			if ((nSupportedViews & ViewID.Asset) != 0)
			{
				_AddTabPage(ViewID.Asset);
			}
			if ((nSupportedViews & ViewID.Files) != 0)
			{
				_AddTabPage(ViewID.Files);
			}
		}

		/// <summary>
		/// Removes each tab's view from the tab bar and disposes the tab, then leaves no current
		/// view.
		/// </summary>
		private void _RemoveAllTabTages()
		{
			foreach (ViewAcctTabBase aViewTab in m_vTabPages)
			{
				m_aTabBarLayout.RemoveView(aViewTab.TabView);
				aViewTab.Dispose();
			}
			m_vTabPages.Clear();

			m_nViewMode = ViewID.None;
		}

		/// <summary>
		/// Every caller in this class passes one of the seven IDs handled here. The tab's view is
		/// added to the bar before SetupTabPage runs, and the tab joins m_vTabPages only once it is
		/// fully set up.
		/// </summary>
		private void _AddTabPage(ViewID nViewID)
		{
			ViewAcctTabBase aNewTab = null;
			switch (nViewID)
			{
				case ViewID.Acct:
					aNewTab = new ViewAcctTabStmt(this);
					break;
				case ViewID.Payments:
					aNewTab = new ViewAcctTabPaymts(this);
					break;
				case ViewID.Sto:
					aNewTab = new ViewAcctTabStos(this);
					break;
				case ViewID.PayChecks:
					aNewTab = new ViewAcctTabPayChecks(this);
					break;
				case ViewID.Portfolio:
					aNewTab = new ViewAcctTabPortf(this);
					break;
				case ViewID.Asset:
					aNewTab = new ViewAcctTabAssets(this);
					break;
				case ViewID.Files:
					aNewTab = new ViewAcctTabFiles(this);
					break;
			}
			View aView = aNewTab.CreateTab();
			m_aTabBarLayout.AddView(aView);
			aNewTab.SetupTabPage();
			aNewTab.UpdateBadgeText(aNewTab.ModelView.BadgeText);
			m_vTabPages.Add(aNewTab);
		}

		/// <summary>
		/// Removes only the first tab with the given ID, from the given layout, and stops there.
		/// </summary>
		private void _RemoveTabPage(ViewID nViewID, LinearLayout aTabBarViewGroup)
		{
			for (int i = 0; i < m_vTabPages.Count; i++)
			{
				ViewAcctTabBase aViewTab = m_vTabPages[i];
				if (aViewTab.ModelView.ViewID == nViewID)
				{
					aTabBarViewGroup.RemoveView(aViewTab.TabView);
					aViewTab.Dispose();
					m_vTabPages.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Makes the tab with this ID current. Its adapter becomes the list's adapter and it is
		/// refreshed as active, while every other tab is refreshed as inactive. The chrome then
		/// follows through RefreshTabPageContext.
		/// </summary>
		private void _SetViewMode(ViewID nViewMode)
		{
			m_nViewMode = nViewMode;

			// Set the page title
			SetTitle(ViewName.GetViewDisplayName(nViewMode));

			foreach (ViewAcctTabBase aViewTab in m_vTabPages)
			{
				if (m_nViewMode == aViewTab.ModelView.ViewID)
				{
					// Activate the Tab
					SetListAdapter(aViewTab.Adapter, false);
					aViewTab.RefreshTab(true);
				}
				else
				{
					aViewTab.RefreshTab(false);
				}
			}

			RefreshTabPageContext();
		}

		/// <summary>
		/// A linear search by ViewID; it returns null when m_nViewMode is None or no tab has that
		/// ID.
		/// </summary>
		private ViewAcctTabBase _GetCurrentTab()
		{
			foreach (ViewAcctTabBase aViewTab in m_vTabPages)
			{
				if (m_nViewMode == aViewTab.ModelView.ViewID)
				{
					return aViewTab;
				}
			}

			return null;
		}

		/// <summary>
		/// Enables context toolbar buttons for the current mode and the checked objects. Buttons
		/// that belong to the mode get true as the third argument; buttons that do not get false
		/// for both enable and third argument.
		/// </summary>
		private void _UpdateContextToolbar(ModelObjectList vMobs)
		{
			int nSelectionCount = vMobs == null ? 0 : vMobs.Count;

			ViewAcctTabBase aCurTab = _GetCurrentTab();

			// Update tool-bar content
			switch (m_nViewMode)
			{
				case ViewID.Acct:
					// FlagOK is useful only when at least one checked entry is not already OK; if
					// all are OK, it stays disabled.
					bool fEnableOK = false;
					if (nSelectionCount > 0)
					{
						// In this mode the checked objects are cast to AcctStmtEntry.
						foreach (AcctStmtEntry aEntry in vMobs)
						{
							if (aEntry.Flag != AcctStmtEntryFlag.OK)
							{
								fEnableOK = true;
								break;
							}
						}
					}
					EnableToolbarButton(m_aCheckImageButton, nSelectionCount > 0, true);
					EnableToolbarButton(m_aDateImageButton, false, false);
					EnableToolbarButton(m_aFlagOKImageButton, fEnableOK, true);
					EnableToolbarButton(m_aFlagImageButton, nSelectionCount > 0, true);
					EnableToolbarButton(m_aCategoryImageButton, nSelectionCount > 0, true);
					EnableToolbarButton(m_aBatchImageButton, false, false);
					EnableToolbarButton(m_aSendImageButton, false, false);
					EnableToolbarButton(m_aExportImageButton, false, false);
					EnableToolbarButton(m_aDiscardImageButton, false, false);
					EnableToolbarButton(m_aAcceptImageButton, false, false);
					EnableToolbarButton(m_aRejectImageButton, false, false);
					_UpdateToolRead(vMobs);		// have to do this after setting EnableToolbarButton state
					break;

				case ViewID.Payments:
					EnableToolbarButton(m_aCheckImageButton, false, false);
					EnableToolbarButton(m_aDateImageButton, 
						AcctPaymtsView.ToolScheduleDateEnabled(vMobs), true);
					EnableToolbarButton(m_aFlagOKImageButton, false, false);
					EnableToolbarButton(m_aFlagImageButton, false, false);
					EnableToolbarButton(m_aCategoryImageButton, nSelectionCount > 0, true);
					bool fCanCreateBatch = BatchOrders.CanObtainBatchOrder(vMobs) != OutboxOrderType.None;
					bool fCanBreakBatch = BatchOrders.CanBreakBatch(vMobs);
					// The batch button stays enabled as long as the selection can either be
					// batched or be broken up; its icon is chosen afterwards by _UpdateToolBatch.
					EnableToolbarButton(m_aBatchImageButton, fCanCreateBatch || fCanBreakBatch, true);
					bool fCanSendBatch = Galvira.FinModel.BulkOrders.CanBulkSubmitOrder(vMobs);
					EnableToolbarButton(m_aSendImageButton, fCanSendBatch, true);
					EnableToolbarButton(m_aExportImageButton, false, false);
					EnableToolbarButton(m_aDiscardImageButton, false, false);
					EnableToolbarButton(m_aAcceptImageButton, false, false);
					EnableToolbarButton(m_aRejectImageButton, false, false);
					_UpdateToolBatch(vMobs);	// have to do this after setting EnableToolbarButton state
					break;

				case ViewID.Sto:
					// Accept and reject need a non-empty selection in which every standing order
					// has the AutoCreated state bit; a single manually created order disables
					// both.
					bool fEnableAcceptReject = nSelectionCount > 0;
					if (vMobs != null)
					{
						foreach (AcctSto aAcctSto in vMobs)
						{
							if ((aAcctSto.State & AcctStoState.AutoCreated) == AcctStoState.None)
							{
								fEnableAcceptReject = false;
								break;
							}
						}
					}
					EnableToolbarButton(m_aCheckImageButton, false, false);
					EnableToolbarButton(m_aDateImageButton, false, false);
					EnableToolbarButton(m_aFlagOKImageButton, false, false);
					EnableToolbarButton(m_aFlagImageButton, false, false);
					EnableToolbarButton(m_aCategoryImageButton, nSelectionCount > 0, true);
					EnableToolbarButton(m_aBatchImageButton, false, false);
					EnableToolbarButton(m_aSendImageButton, false, false);
					EnableToolbarButton(m_aExportImageButton, false, false);
					EnableToolbarButton(m_aDiscardImageButton, false, false);
					EnableToolbarButton(m_aAcceptImageButton, fEnableAcceptReject, true);
					EnableToolbarButton(m_aRejectImageButton, fEnableAcceptReject, true);
					break;

				case ViewID.PayChecks:
				case ViewID.Portfolio:
				case ViewID.Asset:
					EnableToolbarButton(m_aCheckImageButton, false, false);
					EnableToolbarButton(m_aDateImageButton, false, false);
					EnableToolbarButton(m_aFlagOKImageButton, false, false);
					EnableToolbarButton(m_aFlagImageButton, false, false);
					EnableToolbarButton(m_aCategoryImageButton, false, false);
					EnableToolbarButton(m_aBatchImageButton, false, false);
					EnableToolbarButton(m_aSendImageButton, false, false);
					EnableToolbarButton(m_aExportImageButton, false, false);
					EnableToolbarButton(m_aDiscardImageButton, false, false);
					EnableToolbarButton(m_aAcceptImageButton, false, false);
					EnableToolbarButton(m_aRejectImageButton, false, false);
					break;

				case ViewID.Files:
					// Export is disabled by any file that is not Transferred. CanDiscardDownload
					// is consulted only for transferred files, so a non-transferred file does not
					// by itself disable discard.
					bool fEnableExport = nSelectionCount > 0;
					bool fEnableDiscard = nSelectionCount > 0;
					if (vMobs != null)
					{
						foreach (AcctFile aAcctFile in vMobs)
						{
							if (aAcctFile.Status != AcctFileStatus.Transferred)
							{
								fEnableExport = false;
							}
							else if (!aAcctFile.CanDiscardDownload)
							{
								fEnableDiscard = false;
							}
						}
					}
					EnableToolbarButton(m_aCheckImageButton, nSelectionCount > 0, true);
					EnableToolbarButton(m_aDateImageButton, false, false);
					EnableToolbarButton(m_aFlagOKImageButton, false, false);
					EnableToolbarButton(m_aFlagImageButton, false, false);
					EnableToolbarButton(m_aCategoryImageButton, false, false);
					EnableToolbarButton(m_aBatchImageButton, false, false);
					EnableToolbarButton(m_aSendImageButton, false, false);
					EnableToolbarButton(m_aExportImageButton, fEnableExport, true);
					EnableToolbarButton(m_aDiscardImageButton, fEnableDiscard, true);
					EnableToolbarButton(m_aAcceptImageButton, false, false);
					EnableToolbarButton(m_aRejectImageButton, false, false);
					_UpdateToolRead(vMobs);		// have to do this after setting EnableToolbarButton state
					break;
			}
		}

		/// <summary>
		/// Computes m_fToolRead as the state the check button will apply: true if any checked
		/// object is unread, false if all are read. For example, with 3 checked items and one
		/// unread, it is true and shows the check icon; with all read, it is false and shows the
		/// uncheck icon. With nothing checked, it stays true.
		/// </summary>
		private void _UpdateToolRead(ModelObjectList vMobs)
		{
			m_fToolRead = true;		// mark as true until we find a false entry
			if (vMobs != null && vMobs.Count > 0)
			{
				m_fToolRead = false;
				foreach (IReadableObject aMob in vMobs)
				{
					if (!aMob.ReadStatus)
					{
						m_fToolRead = true;
						break;
					}
				}
			}

			// Both state icons are created once from the button's context and cached in fields for
			// later calls.
			if (m_aCheckDrawable == null)
			{
				m_aCheckDrawable = BotTheme.CreateStateIconDrawable(m_aCheckImageButton.Context,
					Resource.Drawable.ic_menu_check);
			}
			if (m_aUncheckDrawable == null)
			{
				m_aUncheckDrawable = BotTheme.CreateStateIconDrawable(m_aCheckImageButton.Context,
					Resource.Drawable.ic_menu_uncheck);
			}
			m_aCheckImageButton.SetImageDrawable(m_fToolRead ? m_aCheckDrawable : m_aUncheckDrawable);
		}

		/// <summary>
		/// Shows the batch icon unless breaking is the only possible action. For example: can
		/// create gives batch; cannot create but can break gives break; neither gives batch.
		/// </summary>
		private void _UpdateToolBatch(ModelObjectList vMobs)
		{
			bool fIsCreate = BatchOrders.CanObtainBatchOrder(vMobs) != OutboxOrderType.None ||
				!BatchOrders.CanBreakBatch(vMobs);

			// The batch and break icons are likewise created once and reused.
			if (m_aBatchDrawable == null)
			{
				m_aBatchDrawable =BotTheme.CreateStateIconDrawable(m_aBatchImageButton.Context,
					Resource.Drawable.ic_tool_batch);
			}
			if (m_aBreakDrawable == null)
			{
				m_aBreakDrawable = BotTheme.CreateStateIconDrawable(m_aBatchImageButton.Context,
					Resource.Drawable.ic_tool_break);
			}
			m_aBatchImageButton.SetImageDrawable(fIsCreate ? m_aBatchDrawable : m_aBreakDrawable);
		}

		/// <summary>
		/// The current category is shown only for a single selection; with several objects there is
		/// no single current value. The category chosen in the picker is applied to all objects in
		/// vMobs.
		/// </summary>
		private void _PickCategory(ModelObjectList vMobs)
		{
			string sCurCategory = null;
			string sDefaultCategory = null;

			ICategorizableObject aItem = null;
			if (vMobs.Count == 1)
			{
				aItem = vMobs[0] as ICategorizableObject;
				sCurCategory = aItem == null ? null : aItem.UserCategory;
			}

			// External categories are always offered; Suggested is added only in the Acct mode,
			// when the single entry has a suggestion or several objects are checked.
			PseudoCategories nCategoryOptions = PseudoCategories.External;
			if (m_nViewMode == ViewID.Acct)
			{
				AcctStmtEntry aAcctEntry = aItem as AcctStmtEntry;
				sDefaultCategory = aAcctEntry?.SuggestCategory();
				if (sDefaultCategory != null || vMobs.Count > 1)
				{
					nCategoryOptions |= PseudoCategories.Suggested;		// Entry has a suggested category or multiple selection
				}
			}
			CategoryPickerDialog.Show(Activity, ModelSession.Singleton.Model.Categories.GetCategories(
				nCategoryOptions, sDefaultCategory, false),
				CategoryIconSource, sCurCategory, (sender, e) =>
				{
					FinModel.Util.SelectCategory(vMobs, e.Category);
				});
		}

		private Spinner m_aAcctSpinner;
		private AcctChoicesListAdapter m_aAcctListAdapter;

		private ImageButton m_aCheckImageButton;
		private ImageButton m_aDateImageButton;
		private ImageButton m_aFlagOKImageButton;
		private ImageButton m_aFlagImageButton;
		private ImageButton m_aCategoryImageButton;
		private ImageButton m_aBatchImageButton;
		private ImageButton m_aSendImageButton;
		private ImageButton m_aExportImageButton;
		private ImageButton m_aDiscardImageButton;

		private ImageButton m_aAcceptImageButton;
		private ImageButton m_aRejectImageButton;

		private View m_aTabBar;
		private LinearLayout m_aTabBarLayout;

		// The main view we are rendering
		private ViewID m_nViewMode = ViewID.None;
		// The sub tab views available
		private List<ViewAcctTabBase> m_vTabPages;

		// States for context toolbar buttons
		private bool m_fToolRead;
		/// <summary>
		/// Icon caches, filled lazily on first use and kept for the life of the view.
		/// </summary>
		private Drawable m_aCheckDrawable;
		private Drawable m_aUncheckDrawable;
		private Drawable m_aBatchDrawable;
		private Drawable m_aBreakDrawable;
	}
}
