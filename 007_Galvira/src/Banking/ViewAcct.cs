/*
 * Shows the account screen as a row of tabs, one per view type that the current session supports,
 * and hands list, menu, floating button, search, help and send/receive events on to the tab whose
 * ViewID equals m_nViewMode. The account spinner changes the session's account choice;
 * SelectedAcctsChanged then rebuilds the tabs and keeps the previous view type if the new choice
 * still supports it. While items are checked, the tab bar is hidden. A context toolbar offers
 * per-mode actions whose enabled state and icons are recomputed from the checked objects. OnSetup
 * must run before any tab lookup, and OnTeardown releases what OnSetup wired up.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.Banking
{
	//========================================================================================================================
	// ViewAcct
	//========================================================================================================================
	public sealed class ViewAcct : ViewBase
	{
		//==============================================================
		// Construction
		//==============================================================
		public ViewAcct(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.Statements, Resource.Layout.viewacct)
		{
			// The list exists from construction, so tab lookups before OnSetup find no tab and
			// return null instead of failing.
			m_vTabPages = new List<ViewAcctTabBase>();
		}

		//==============================================================
		// Public methods
		//==============================================================
		public void RefreshTabPageContext()
		{
			// Runs whenever the active tab changes or selection mode ends. It pushes the current
			// tab's search, send/receive, help and empty-text settings into the shared menu and
			// list.
			if (IsSelectionMode)
			{
				// update title with number of entries / Total
				UpdateSelectionContext();
			}

			// With no matching tab, the menu is left as it was and only the badges below are
			// refreshed.
			ViewAcctTabBase vTab = _GetCurrentTab();
			if (vTab != null)
			{
				SetupFAB();
				EnableSearch(vTab.EnableSearch);
				EnablePrint(true);

				EnableSendReceive(vTab.SendReceiveName, vTab.SendReceiveEnable);
				ShowSendReceiveMenuItem(vTab.SendReceiveOption.HasFlag(ViewAcctTabBase.SendReceiveOptions.MenuItem));

				EnableHelpButton(vTab.EnableHelp);

				SetEmptyText(vTab.ModelView.EmptyText);
			}

			// Badges are refreshed on every tab, not only the current one, because inactive tabs
			// stay visible in the tab bar.
			for (int i = 0; i < m_vTabPages.Count; i++)
			{
				ViewAcctTabBase vTabPage = m_vTabPages[i];
				vTabPage.UpdateBadgeText(vTabPage.ModelView.BadgeText);
			}
		}

		/// <summary>
		/// Returns null when m_nViewMode matches no tab, for example after teardown has cleared the
		/// tab list.
		/// </summary>
		public override IModelObjectView ModelView
		{
			get
			{
				ViewAcctTabBase vTab = _GetCurrentTab();
				return vTab != null ? vTab.ModelView : null;
			}
		}

		//==============================================================
		// Protected methods
		//==============================================================
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			// Sets up the menu, spinner, context toolbar and tabs, then selects the first tab. The
			// spinner handler is attached last.
			AddRemittMenuItem();
			AddSendReceiveMenuItem();

			// In split view the account header is hidden, so the spinner inside it is created but
			// not shown.
			aViewLayout.FindViewById(Resource.Id.acctheader).Visibility = MainActivity.SplitView ? ViewStates.Gone : ViewStates.Visible;

			// The spinner starts on the session's current choice. AcctSpinner_ItemSelected ignores
			// a selection equal to that choice, so reporting the initial position triggers no
			// rebuild.
			m_aAcctSpinner = aViewLayout.FindViewById<Spinner>(Resource.Id.acctspinner);
			m_aAcctListAdapter = new AcctChoicesListAdapter(false);
			m_aAcctListAdapter.SetItems(ModelSession.Singleton.GetChoices());
			m_aAcctSpinner.Adapter = m_aAcctListAdapter;
			m_aAcctSpinner.SetSelection(ModelSession.Singleton.GetChoicesIndex()); // force initial selection

			// Context toolbar
			m_aCheckImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_check, Resource.String.viewacct_checkbutton);
			m_aCheckImageButton.Click += CheckImageButton_Click;
			m_aDateImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_date, Resource.String.viewacct_datebutton);
			m_aDateImageButton.Click += DateImageButton_Click;
			m_aFlagOKImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_flag_ok, Resource.String.viewacct_flagokbutton);
			m_aFlagOKImageButton.Click += FlagOKImageButton_Click;
			m_aFlagImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_flag, Resource.String.viewacct_flagbutton);
			m_aFlagImageButton.Click += FlagImageButton_Click;
			m_aCategoryImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_category, Resource.String.viewacct_categorybutton);
			m_aCategoryImageButton.Click += CategoryImageButton_Click;
			m_aBatchImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_tool_batch, Resource.String.viewacct_batchbutton);
			m_aBatchImageButton.Click += BatchImageButton_Click;
			m_aSendImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_tool_send, Resource.String.viewacct_sendbutton);
			m_aSendImageButton.Click += SendImageButton_Click;
			m_aExportImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_export, Resource.String.viewacct_exportbutton);
			m_aExportImageButton.Click += ExportImageButton_Click;
			m_aDiscardImageButton = AddContextToolbarImageButton(Resource.Drawable.form_cancel, Resource.String.viewacct_discardbutton);
			m_aDiscardImageButton.Click += DiscardImageButton_Click;
			m_aAcceptImageButton = AddContextToolbarImageButton(Resource.Drawable.ic_menu_check, Resource.String.viewacct_acceptbutton);
			m_aAcceptImageButton.Click += AcceptImageButton_Click;
			m_aRejectImageButton = AddContextToolbarImageButton(Resource.Drawable.form_cancel, Resource.String.viewacct_rejectbutton);
			m_aRejectImageButton.Click += RejectImageButton_Click;

			// Tab bar and layout
			m_aTabBar = aViewLayout.FindViewById(Resource.Id.viewacct_tabbar);
			// Tab views are added to and removed from this layout; m_aTabBar is the container
			// hidden during selection mode.
			m_aTabBarLayout = aViewLayout.FindViewById<LinearLayout>(Resource.Id.viewacct_tabbarlayout);

			// Create or recreate tab views
			_RebuildTabPages();

			// Setup view
			if (m_vTabPages.Count > 0)
			{
				// The first tab in the fixed order of _RebuildTabPages becomes active. If the
				// session supports no views, m_nViewMode stays None and every delegating method
				// does nothing.
				_SetViewMode(m_vTabPages[0].ModelView.ViewID);
			}

			m_aAcctSpinner.ItemSelected += AcctSpinner_ItemSelected;
		}

		/// <summary>
		/// Detaches the toolbar click handlers and drops the view references. Because an event
		/// holds a reference to its handler, a button left subscribed would keep this object
		/// reachable.
		/// </summary>
		protected override void OnTeardown()
		{
			// Disposes the tabs first; this also sets m_nViewMode to ViewID.None.
			_RemoveAllTabTages();

			m_aAcctSpinner = null;
			m_aAcctListAdapter = null;

			m_aCheckImageButton.Click -= CheckImageButton_Click;
			m_aCheckImageButton = null;
			m_aDateImageButton.Click -= DateImageButton_Click;
			m_aDateImageButton = null;
			m_aFlagOKImageButton.Click -= FlagOKImageButton_Click;
			m_aFlagOKImageButton = null;
			m_aFlagImageButton.Click -= FlagImageButton_Click;
			m_aFlagImageButton = null;
			m_aCategoryImageButton.Click -= CategoryImageButton_Click;
			m_aCategoryImageButton = null;
			m_aBatchImageButton.Click -= BatchImageButton_Click;
			m_aBatchImageButton = null;
			m_aSendImageButton.Click -= SendImageButton_Click;
			m_aSendImageButton = null;
			m_aExportImageButton.Click -= ExportImageButton_Click;
			m_aExportImageButton = null;
			m_aDiscardImageButton.Click -= DiscardImageButton_Click;
			m_aDiscardImageButton = null;

			m_nViewMode = 0;
		}

		/// <summary>
		/// The floating button's look and action belong to the active tab, so the base class asks
		/// here each time SetupFAB runs.
		/// </summary>
		protected override void OnSetupFAB(FloatingActionButton aFAB)
		{
			ViewAcctTabBase vTab = _GetCurrentTab();
			if (vTab != null)
			{
				vTab.SetupFAB(aFAB);
			}
		}

		/// <summary>
		/// Translates a list position into the active tab's item; the position refers to that tab's
		/// adapter, which _SetViewMode installed.
		/// </summary>
		protected override ModelObject OnGetObject(int nPosition)
		{
			ViewAcctTabBase vTab = _GetCurrentTab();
			return vTab != null ? vTab.GetListItem(nPosition) : null;
		}

		protected override void OnListItemClick(int nPosition)
		{
			ViewAcctTabBase vTab = _GetCurrentTab();
			if (vTab != null)
			{
				vTab.ListItemClick(nPosition);
			}
		}

		protected override void OnMenuItemClick(int nItemId)
		{
			ViewAcctTabBase vTab = _GetCurrentTab();
			if (vTab != null)
			{
				vTab.MenuItemClick(nItemId);
			}
		}

		protected override void OnFABClick()
		{
			ViewAcctTabBase vTab = _GetCurrentTab();
			if (vTab != null)
			{
				vTab.FABClick();
			}
		}

		protected override void OnAdd()
		{
			ViewAcctTabBase vTab = _GetCurrentTab();
			if (vTab != null)
			{
				vTab.Add();
			}
		}

		/// <summary>
		/// Deletes only when at least one object is checked. Which objects the tab will actually
		/// delete is its own decision.
		/// </summary>
		protected override void OnDelete()
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs != null && vMobs.Count > 0)
			{
				ViewAcctTabBase vTab = _GetCurrentTab();
				vTab.DeleteItems(vMobs);
			}
		}

		/// <summary>
		/// SendReceiveEnable is checked again here because the menu item may still be reachable
		/// after the tab disabled it.
		/// </summary>
		protected override void OnSendReceive()
		{
			ViewAcctTabBase vTab = _GetCurrentTab();
			if (vTab != null && vTab.SendReceiveEnable)
			{
				vTab.SendReceive();
			}
		}

		protected override void OnHelp()
		{
			ViewAcctTabBase vTab = _GetCurrentTab();
			if (vTab != null && vTab.EnableHelp)
			{
				vTab.Help();
			}
		}

		/// <summary>
		/// In selection mode the tab bar is hidden so the user cannot switch tabs while objects of
		/// the current tab are checked.
		/// </summary>
		protected override void SetSelectionMode(bool fSelection)
		{
			base.SetSelectionMode(fSelection);

			if (fSelection)
			{
				// hide tab bar
				m_aTabBar.Visibility = ViewStates.Gone;
			}
			else
			{
				// show tab bar and refresh tab menus
				m_aTabBar.Visibility = ViewStates.Visible;
				// Leaving selection mode restores the tab-specific menu state that the selection
				// bar replaced.
				RefreshTabPageContext();
			}
		}

		/// <summary>
		/// Builds the selection title as "count / total", enables Delete only when something is
		/// checked and the tab allows deleting those objects, then refreshes the context toolbar.
		/// </summary>
		protected override void OnUpdateSelectionContext()
		{
			ViewAcctTabBase vTab = _GetCurrentTab();

			ModelObjectList vMobs = GetCheckedObjects();
			EnableDeleteButton(true, vMobs != null && vMobs.Count > 0 && vTab.EnableDeleteItems(vMobs));

			// With nothing checked the title is "0" followed by a formatted zero total, since 0 is
			// greater than decimal.MinValue.
			decimal dTotal = 0;
			int nCount = 0;
			if (vMobs != null)
			{
				dTotal = vTab.GetTotalValue(vMobs, ModelSession.Singleton.CurrencyCode);
				nCount = vMobs.Count;
			}

			string sTitle = nCount.ToString();
			// A tab that returns decimal.MinValue from GetTotalValue drops the total, leaving only
			// the count, e.g. "3" instead of "3 / 120.00".
			if (dTotal > decimal.MinValue)
			{
				sTitle += " / " + ModelSession.Singleton.Model.FormatCurrency(dTotal, ModelSession.Singleton.CurrencyCode);
			}
			SetSelectionBarTitle(sTitle);

			// Toolbar
			_UpdateContextToolbar(vMobs);
		}

		protected override bool OnSearchTextChange(string sSearchText)
		{
			ViewAcctTabBase vTab = _GetCurrentTab();
			return vTab != null ? vTab.SearchTextChange(sSearchText) : false;
		}


		//==============================================================
		// Package methods
		//==============================================================
		internal ViewID CurrentViewMode
		{
			// The ViewID of the active tab, or ViewID.None when no tab is active.
			get
			{
				return m_nViewMode;
			}

			set
			{
				// A value equal to the current mode, or one for which no tab exists, is ignored
				// without error.
				if (value != m_nViewMode)
				{
					foreach (ViewAcctTabBase vTab in m_vTabPages)
					{
						if (value == vTab.ModelView.ViewID)
						{
							_SetViewMode(value);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Called after the session's account choice has changed. It rebuilds the tabs and tries to
		/// stay on the same view type.
		/// </summary>
		internal void SelectedAcctsChanged()
		{
			// The mode must be saved now because _RebuildTabPages resets m_nViewMode to None.
			ViewID nViewID = m_nViewMode;
			_RebuildTabPages();

			// Example: the previous mode was Payments and the new account supports only Statements
			// and Files. The mask gives None, so the first tab (Statements) is chosen.
			ViewID nTabMode = nViewID & ModelSession.Singleton.SupportedViews;
			if (nTabMode == ViewID.None && m_vTabPages.Count > 0)
			{
				nTabMode = m_vTabPages[0].ModelView.ViewID;
			}

			if (nTabMode != ViewID.None)
			{
				_SetViewMode(nTabMode);
			}
		}

		/// <summary>
		/// Unlike the CurrentViewMode setter, this does not check that a tab for nViewID exists;
		/// with no match, _GetCurrentTab later returns null.
		/// </summary>
		internal void SelectTabPage(ViewID nViewID)
		{
			if (m_nViewMode != nViewID)
			{
				_SetViewMode(nViewID);
			}
		}

		/// <summary>
		/// Lets a tab add its own items to this view's menu and remove them again through
		/// RemoveTabPageMenuItem.
		/// </summary>
		internal IMenuItem AddTabPageMenuItem(string sMenuItem, int nMenuID, int nIconResID)
		{
			return AddMenuItem(sMenuItem, nMenuID, nIconResID);
		}

		internal void RemoveTabPageMenuItem(IMenuItem aMenuItem)
		{
			RemoveMenuItem(aMenuItem);
		}

		//==============================================================
		// Private methods
		//==============================================================
		private void AcctSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// The chosen account goes into the session singleton first, because _RebuildTabPages
			// reads SupportedViews from there.
			var vAcctChoice = m_aAcctListAdapter.GetAcctChoice(e.Position);
			AcctChoice vCurrentAcctChoice = ModelSession.Singleton.SelectedAcctChoice;

			if (vAcctChoice != vCurrentAcctChoice)
			{
				ModelSession.Singleton.SelectAcctChoice(vAcctChoice);
				SelectedAcctsChanged();
			}
		}

		/// <summary>
		/// Refreshing the list runs the same path as the send/receive menu item, including the
		/// active tab's SendReceiveEnable check.
		/// </summary>
		private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
		{
			OnSendReceive();
		}

		/// <summary>
		/// Toggles read status of the checked statement entries or files. The direction comes from
		/// m_fToolRead as last computed by _UpdateToolRead for this selection.
		/// </summary>
		private void CheckImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			ViewID nViewID = m_nViewMode;
			if (nViewID == ViewID.Statements || nViewID == ViewID.Files)
			{
				// After the change the read state is recomputed so the icon flips, and then the
				// selection is cleared.
				Util.SetReadStatus(vMobs, m_fToolRead);
				_UpdateToolRead(vMobs);
				CheckAll(false);
			}
		}

		private void DateImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			// The date form is opened for all checked objects together, and the selection is
			// cleared without waiting for the form to close.
			var aPanel = new ScheduleDatePanel(ModelSession.Singleton.Model);
			FormActivity.ShowForm(Activity, 0, aPanel, vMobs, Galvira.Forms.FormMode.Update, null);
			CheckAll(false);
		}

		private void FlagOKImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			Util.SetFlag(vMobs, AcctStmtEntryFlag.OK);
			CheckAll(false);
		}

		private void FlagImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vModelObjects = GetCheckedObjects();
			if (vModelObjects == null || vModelObjects.Count == 0)
			{
				return;
			}

			// The chosen list position is cast directly to AcctStmtEntryFlag, so the order of
			// AcctFlagsListAdapter must match the enum values.
			BotDialogs.Choose(Activity, null, new AcctFlagsListAdapter(), delegate (object aSender, DialogClickEventArgs aClick)
			{
				Util.SetFlag(vModelObjects, (AcctStmtEntryFlag)aClick.Which);
				CheckAll(false);
			});
		}

		private void CategoryImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			// The picker callback keeps its own reference to vMobs, so clearing the selection
			// right after showing the dialog does not stop the category from being applied later.
			_PickCategory(vMobs);
			CheckAll(false);
		}

		private void BatchImageButton_Click(object sender, EventArgs e)
		{
			if (m_nViewMode != ViewID.Payments)
			{
				return;
			}

			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			// Creating a batch takes priority; breaking is tried only when the checked payments
			// cannot be batched. _UpdateToolBatch uses the same order to pick the icon.
			if (BatchOrders.CanCreateBatch(vMobs, PaymtClass.Banking))
			{
				MainActivity.Payments.SendBatch(vMobs);
			}
			else if (BatchOrders.CanBreakBatch(vMobs))
			{
				MainActivity.Payments.BreakBatch(vMobs);
			}
		}

		private void SendImageButton_Click(object sender, EventArgs e)
		{
			if (m_nViewMode != ViewID.Payments)
			{
				return;
			}

			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			// Bulk submission goes through the payments component, with the banking component
			// passed along.
			if (BulkOrders.CanBulkSubmitOrder(vMobs))
			{
				MainActivity.Payments.BulkSubmit(vMobs, MainActivity.Banking);
			}
		}

		private void ExportImageButton_Click(object sender, EventArgs e)
		{
			if (m_nViewMode != ViewID.Files)
			{
				return;
			}

			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			// The export folder is read before the confirmation dialog and captured by the
			// callback.
			string sDir = App.Singleton.MyDocumentsPath;
			BotDialogs.Confirm(Activity, Resource.String.viewacct_exportconfirm, delegate (object aSender, DialogClickEventArgs aClick)
			{
				// ExportBulk returns the number of files that failed. Any failure shows an alert
				// with that count; otherwise the info message reports the number of checked files.
				int nCount = AcctFiles.ExportBulk(vMobs, sDir);
				if (nCount > 0)
				{
					BotDialogs.Alert(Activity, string.Format(GetString(Resource.String.viewacct_exportfailingfiles), nCount));
				}
				else
				{
					BotDialogs.Info(Activity, string.Format(GetString(Resource.String.viewacct_exportsucceedingfiles), vMobs.Count));
				}
			});
		}

		private void DiscardImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			// Only the Files tab discards downloads. The selection is not cleared here.
			if (m_nViewMode == ViewID.Files)
			{
				MainActivity.Payments.DiscardDownloads(vMobs, null);
			}
		}

		private void AcceptImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			if (m_nViewMode == ViewID.Standing)
			{
				// Every checked object is cast to AcctSto, which holds because this button is
				// enabled only on the Standing tab.
				ModelObjectList.ForEach(vMobs, delegate (ModelObject aObject)
				{
					((AcctSto)aObject).AcceptAutoSto();
				});
				CheckAll(false);
			}
		}

		private void RejectImageButton_Click(object sender, EventArgs e)
		{
			ModelObjectList vMobs = GetCheckedObjects();
			if (vMobs == null || vMobs.Count == 0)
			{
				return;
			}

			if (m_nViewMode == ViewID.Standing)
			{
				ModelObjectList.ForEach(vMobs, delegate (ModelObject aObject)
				{
					((AcctSto)aObject).RejectAutoSto();
				});
				// The selection is kept here, so the title and toolbar are recomputed to match the
				// rejected orders' new state.
				UpdateSelectionContext();
			}
		}

		/// <summary>
		/// Disposes all tabs and creates one per supported ViewID flag, in the fixed order
		/// Statements, Payments, Standing, Checks, Portfolio, Assets, Files. Tab bar order and the
		/// default first tab follow from this order.
		/// </summary>
		private void _RebuildTabPages()
		{
			_RemoveAllTabTages();

			ViewID nSuportedViews = ModelSession.Singleton.SupportedViews;
			if ((nSuportedViews & ViewID.Statements) != ViewID.None)
			{
				_AddTabPage(ViewID.Statements);
			}
			if ((nSuportedViews & ViewID.Payments) != ViewID.None)
			{
				_AddTabPage(ViewID.Payments);
			}
			if ((nSuportedViews & ViewID.Standing) != ViewID.None)
			{
				_AddTabPage(ViewID.Standing);
			}
			if ((nSuportedViews & ViewID.Checks) != ViewID.None)
			{
				_AddTabPage(ViewID.Checks);
			}
			if ((nSuportedViews & ViewID.Portfolio) != ViewID.None)
			{
				_AddTabPage(ViewID.Portfolio);
			}
			if ((nSuportedViews & ViewID.Assets) != ViewID.None)
			{
				_AddTabPage(ViewID.Assets);
			}
			if ((nSuportedViews & ViewID.Files) != ViewID.None)
			{
				_AddTabPage(ViewID.Files);
			}
		}

		/// <summary>
		/// Each tab's view is taken out of the bar before the tab is disposed. Clearing the mode
		/// keeps later lookups from matching a disposed tab.
		/// </summary>
		private void _RemoveAllTabTages()
		{
			foreach (ViewAcctTabBase vTab in m_vTabPages)
			{
				m_aTabBarLayout.RemoveView(vTab.TabView);
				vTab.Dispose();
			}
			m_vTabPages.Clear();
			m_nViewMode = ViewID.None;
		}

		/// <summary>
		/// Creates the tab for one ViewID, puts its view in the bar, sets it up and shows its
		/// badge. It is appended to m_vTabPages only after that, so the list and the bar stay in
		/// the same order.
		/// </summary>
		private void _AddTabPage(ViewID nViewID)
		{
			ViewAcctTabBase vTab = null;

			switch (nViewID)
			{
				case ViewID.Statements: vTab = new ViewAcctTabStmt(this); break;
				case ViewID.Payments: vTab = new ViewAcctTabPaymts(this); break;
				case ViewID.Standing: vTab = new ViewAcctTabStos(this); break;
				case ViewID.Checks: vTab = new ViewAcctTabPayChecks(this); break;
				case ViewID.Portfolio: vTab = new ViewAcctTabPortf(this); break;
				case ViewID.Assets: vTab = new ViewAcctTabAssets(this); break;
				case ViewID.Files: vTab = new ViewAcctTabFiles(this); break;
			}

			View aView = vTab.CreateTab();
			m_aTabBarLayout.AddView(aView);

			vTab.SetupTabPage();
			vTab.UpdateBadgeText(vTab.ModelView.BadgeText);

			m_vTabPages.Add(vTab);
		}

		/// <summary>
		/// Removes only the first tab whose ViewID matches, from the given layout, and disposes it.
		/// </summary>
		private void _RemoveTabPage(ViewID nViewID, LinearLayout aTabBarViewGroup)
		{
			for (int i = 0; i < m_vTabPages.Count; i++)
			{
				ViewAcctTabBase vTab = m_vTabPages[i];
				if (vTab.ModelView.ViewID == nViewID)
				{
					aTabBarViewGroup.RemoveView(vTab.TabView);
					vTab.Dispose();
					m_vTabPages.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Stores the mode before anything else, because RefreshTab and RefreshTabPageContext find
		/// the active tab through m_nViewMode.
		/// </summary>
		private void _SetViewMode(ViewID nViewMode)
		{
			m_nViewMode = nViewMode;
			SetTitle(ViewName.GetViewDisplayName(nViewMode));

			foreach (ViewAcctTabBase vTab in m_vTabPages)
			{
				if (m_nViewMode == vTab.ModelView.ViewID)
				{
					// Only the active tab's adapter is installed in the shared list; the other
					// tabs are refreshed in their inactive state.
					SetListAdapter(vTab.Adapter, false);
					vTab.RefreshTab(true);
				}
				else
				{
					vTab.RefreshTab(false);
				}
			}

			RefreshTabPageContext();
		}

		/// <summary>
		/// Linear search by ViewID; the first matching tab wins. Returns null when the mode is None
		/// or no tab matches.
		/// </summary>
		private ViewAcctTabBase _GetCurrentTab()
		{
			foreach (ViewAcctTabBase vTab in m_vTabPages)
			{
				if (m_nViewMode == vTab.ModelView.ViewID)
				{
					return vTab;
				}
			}

			return null;
		}

		/// <summary>
		/// Sets every context toolbar button for the current mode from the checked objects. Each
		/// case casts the objects to that mode's model type.
		/// </summary>
		private void _UpdateContextToolbar(ModelObjectList vMobs)
		{
			// update the context toolbar items
			int nCount = vMobs != null ? vMobs.Count : 0;
			ViewAcctTabBase vTab = _GetCurrentTab();

			switch (m_nViewMode)
			{
				case ViewID.Statements:
				{
					// OK is offered only when at least one checked entry is not yet flagged OK;
					// for example, three entries all flagged OK leave it off.
					bool fFlagOK = false;
					if (nCount > 0)
					{
						foreach (AcctStmtEntry vStmtEntry in vMobs)
						{
							if (vStmtEntry.Flag != AcctStmtEntryFlag.OK)
							{
								// At least one statement is not marked as OK -> show "OK"
								fFlagOK = true;
								break;
							}
						}
					}
					EnableToolbarButton(m_aCheckImageButton, nCount > 0, true);
					EnableToolbarButton(m_aDateImageButton, false, false);
					EnableToolbarButton(m_aFlagOKImageButton, fFlagOK, true);
					EnableToolbarButton(m_aFlagImageButton, nCount > 0, true);
					EnableToolbarButton(m_aCategoryImageButton, nCount > 0, true);
					EnableToolbarButton(m_aBatchImageButton, false, false);
					EnableToolbarButton(m_aSendImageButton, false, false);
					EnableToolbarButton(m_aExportImageButton, false, false);
					EnableToolbarButton(m_aDiscardImageButton, false, false);
					EnableToolbarButton(m_aAcceptImageButton, false, false);
					EnableToolbarButton(m_aRejectImageButton, false, false);
					_UpdateToolRead(vMobs);
					break;
				}

				case ViewID.Payments:
				{
					EnableToolbarButton(m_aCheckImageButton, false, false);
					EnableToolbarButton(m_aDateImageButton, AcctPaymtsView.ToolScheduleDateEnabled(vMobs), true);
					EnableToolbarButton(m_aFlagOKImageButton, false, false);
					EnableToolbarButton(m_aFlagImageButton, false, false);
					EnableToolbarButton(m_aCategoryImageButton, nCount > 0, true);
					bool fBatchCreate = BatchOrders.CanCreateBatch(vMobs, PaymtClass.Banking);
					bool fBatchBreak = BatchOrders.CanBreakBatch(vMobs);
					EnableToolbarButton(m_aBatchImageButton, fBatchCreate || fBatchBreak, true);
					bool fSend = BulkOrders.CanBulkSubmitOrder(vMobs);
					EnableToolbarButton(m_aSendImageButton, fSend, true);
					EnableToolbarButton(m_aExportImageButton, false, false);
					EnableToolbarButton(m_aDiscardImageButton, false, false);
					EnableToolbarButton(m_aAcceptImageButton, false, false);
					EnableToolbarButton(m_aRejectImageButton, false, false);
					_UpdateToolBatch(vMobs);
					break;
				}

				case ViewID.Standing:
				{
					// Accept and Reject need a non-empty selection in which every standing order
					// has the Queued bit in its State.
					bool fAccept = nCount > 0;
					if (vMobs != null)
					{
						foreach (AcctSto vSto in vMobs)
						{
							if ((vSto.State & AcctStoState.Queued) == 0)
							{
								// At least one selected standing order cannot be accepted -> disable "Accept"/"Reject"
								fAccept = false;
								break;
							}
						}
					}
					EnableToolbarButton(m_aCheckImageButton, false, false);
					EnableToolbarButton(m_aDateImageButton, false, false);
					EnableToolbarButton(m_aFlagOKImageButton, false, false);
					EnableToolbarButton(m_aFlagImageButton, false, false);
					EnableToolbarButton(m_aCategoryImageButton, nCount > 0, true);
					EnableToolbarButton(m_aBatchImageButton, false, false);
					EnableToolbarButton(m_aSendImageButton, false, false);
					EnableToolbarButton(m_aExportImageButton, false, false);
					EnableToolbarButton(m_aDiscardImageButton, false, false);
					EnableToolbarButton(m_aAcceptImageButton, fAccept, true);
					EnableToolbarButton(m_aRejectImageButton, fAccept, true);
					break;
				}


				case ViewID.Checks:
				case ViewID.Portfolio:
				case ViewID.Assets:
				{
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
				}

				case ViewID.Files:
				{
					// A file whose status is not Downloading turns Export off. A Downloading file
					// that cannot discard its download turns Discard off. Files that are not
					// Downloading do not affect Discard.
					bool fExport = nCount > 0;
					bool fDiscard = nCount > 0;
					if (vMobs != null)
					{
						foreach (AcctFile vFile in vMobs)
						{
							if (vFile.Status != AcctFileStatus.Downloading)
							{
								fExport = false;
							}
							else if (!vFile.CanDiscardDownload)
							{
								// At least one selected file cannot be discarded -> disable "Discard"
								fDiscard = false;
							}
						}
					}

					EnableToolbarButton(m_aCheckImageButton, nCount > 0, true);
					EnableToolbarButton(m_aDateImageButton, false, false);
					EnableToolbarButton(m_aFlagOKImageButton, false, false);
					EnableToolbarButton(m_aFlagImageButton, false, false);
					EnableToolbarButton(m_aCategoryImageButton, false, false);
					EnableToolbarButton(m_aBatchImageButton, false, false);
					EnableToolbarButton(m_aSendImageButton, false, false);
					EnableToolbarButton(m_aExportImageButton, fExport, true);
					EnableToolbarButton(m_aDiscardImageButton, fDiscard, true);
					EnableToolbarButton(m_aAcceptImageButton, false, false);
					EnableToolbarButton(m_aRejectImageButton, false, false);
					_UpdateToolRead(vMobs);
					break;
				}

			}
		}

		/// <summary>
		/// m_fToolRead true means the next check action marks items as read. Example: three
		/// checked, one of them unread, gives true and the check icon; all three read gives false
		/// and the uncheck icon; no selection gives true.
		/// </summary>
		private void _UpdateToolRead(ModelObjectList vMobs)
		{
			m_fToolRead = true;
			if (vMobs != null && vMobs.Count > 0)
			{
				m_fToolRead = false; // if all selected items are read then next tool action marks them as unread

				foreach (var vMob in vMobs)
				{
					if (!((IReadableObject)vMob).ReadStatus)
					{
						m_fToolRead = true; // there is at least one item unread, show mark as read tool icon
						break;
					}
				}
			}
			// Both icons are created once, lazily, from the check button's context and then reused
			// on later calls.
			if (m_aCheckDrawable == null)
			{
				m_aCheckDrawable = BotTheme.CreateStateIconDrawable(m_aCheckImageButton.Context, Resource.Drawable.ic_menu_check);
			}
			if (m_aUncheckDrawable == null)
			{
				m_aUncheckDrawable = BotTheme.CreateStateIconDrawable(m_aCheckImageButton.Context, Resource.Drawable.ic_menu_uncheck);
			}
			m_aCheckImageButton.SetImageDrawable(m_fToolRead ? m_aCheckDrawable : m_aUncheckDrawable);
		}

		/// <summary>
		/// The batch icon is shown when a batch can be created or none can be broken; the break
		/// icon appears only when breaking is possible and creating is not. This matches the
		/// priority in BatchImageButton_Click.
		/// </summary>
		private void _UpdateToolBatch(ModelObjectList vMobs)
		{
			bool fBatch = BatchOrders.CanCreateBatch(vMobs, PaymtClass.Banking) || !BatchOrders.CanBreakBatch(vMobs);
			if (m_aBatchDrawable == null)
			{
				m_aBatchDrawable = BotTheme.CreateStateIconDrawable(m_aBatchImageButton.Context, Resource.Drawable.ic_tool_batch);
			}
			if (m_aBreakDrawable == null)
			{
				m_aBreakDrawable = BotTheme.CreateStateIconDrawable(m_aBatchImageButton.Context, Resource.Drawable.ic_tool_break);
			}
			m_aBatchImageButton.SetImageDrawable(fBatch ? m_aBatchDrawable : m_aBreakDrawable);
		}

		/// <summary>
		/// The first checked object supplies the preselected user category and the suggested
		/// category. Callers check that the list is not empty before calling, and an object that is
		/// not ICategorizableObject leaves both null.
		/// </summary>
		private void _PickCategory(ModelObjectList vMobs)
		{
			string sUserCategory = null;
			string sSuggCategory = null;
			if (vMobs[0] is ICategorizableObject vCategorizableObject)
			{
				sUserCategory = vCategorizableObject.UserCategory;
				sSuggCategory = vCategorizableObject.SuggestedCategory;
			}

			CategoryPickerDialog.Show(Activity,
				ModelSession.Singleton.Model.Categories.GetCategories(PseudoCategories.All, sSuggCategory),
				CategoryIconSource, sUserCategory, delegate (object sender, CategorySelectedEventArgs e)
				{
					Util.SetCategory(vMobs, e.CategoryFullName);
				});
		}


		//==============================================================
		// Private fields
		//==============================================================
		private Spinner m_aAcctSpinner;
		/// <summary>
		/// Holds the account choices loaded from the session in OnSetup and maps spinner positions
		/// back to AcctChoice objects.
		/// </summary>
		private AcctChoicesListAdapter m_aAcctListAdapter;

		/// <summary>
		/// Context toolbar buttons; OnSetup creates them and OnTeardown releases them.
		/// </summary>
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
		/// <summary>
		/// ViewID of the active tab; _GetCurrentTab and every delegating method depend on it.
		/// </summary>
		private ViewID m_nViewMode;
		/// <summary>
		/// Tabs in tab bar order; each owns a view inside m_aTabBarLayout.
		/// </summary>
		private List<ViewAcctTabBase> m_vTabPages;

		/// <summary>
		/// Direction of the next read toggle, recomputed by _UpdateToolRead whenever the selection
		/// changes.
		/// </summary>
		private bool m_fToolRead;
		/// <summary>
		/// Cached toolbar icons, created on first use and swapped according to the selection.
		/// </summary>
		private Drawable m_aCheckDrawable;
		private Drawable m_aUncheckDrawable;
		private Drawable m_aBatchDrawable;
		private Drawable m_aBreakDrawable;
	}
}
