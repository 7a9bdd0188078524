/*
 * Base class for the screens in the view flipper. It binds the shared action bar buttons, the
 * list, the empty text, an optional selection bar and an optional drawer from a layout, and
 * forwards their events to abstract or virtual hooks that subclasses override. Setup must run
 * first: it stores the views, registers the context menu, then calls OnSetup and OnRefresh.
 * OnRefresh must call SetListAdapter before any list position is used. Positions reported by the
 * ListView include leading rows whose count GetContentOffset returns, and the hooks receive
 * content positions with that offset removed. Teardown removes the event subscriptions and drops
 * the view references.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.Animation;

namespace Galvira.Banking
{
	// ViewBase
	// 
	// Base class for all Views displayed within ViewFlipper
	// 
	internal abstract class ViewBase
	{
		private const int DRAWERANIMATIONTIME = 400;

		// private instance variables
		MainActivity	m_aMainActivity;
		FinModel.ViewID	m_nViewID;
		int				m_nLayoutResourceID;
		FinModel.Acct	m_aAcct;

		/// <summary>
		/// The selection bar, finish button and context toolbar are optional in the layout and stay
		/// null when absent.
		/// </summary>
		View			m_aSelectionBar;
		View			m_aSelectionFinishButton;
		View			m_aContextToolbar;
		ListView		m_aListView;
		/// <summary>
		/// m_aListAdapter wraps m_aContentAdapter and adds the leading rows; SetListAdapter
		/// replaces both together.
		/// </summary>
		ViewListAdapter	m_aListAdapter;
		BaseAdapter		m_aContentAdapter;
		TextView		m_aEmptyTextView;

		/// <summary>
		/// The scrim and drawer stay null when OnGetDrawer returns null, and every drawer method
		/// then does nothing.
		/// </summary>
		View			m_aScrimView;
		View			m_aDrawerView;

		View			m_aActionBar;
		Button			m_aBackButton;
		ImageButton		m_aAddButton;
		ImageButton		m_aSendReceiveButton;
		ImageButton		m_aHiddenButton;
		ImageButton		m_aMenuButton;
		
		/// <summary>
		/// Set in Setup when the layout has a finish button; a long click then starts multi-choice
		/// instead of calling OnListItemLongClick.
		/// </summary>
		bool			m_fMultiChoiceFromLongClick;

		// ctor
		// -----
		public ViewBase(MainActivity aMainActivity, FinModel.ViewID nViewID, int nLayoutResourceID)
		{
			m_aMainActivity = aMainActivity;
			m_nViewID = nViewID;
			m_nLayoutResourceID = nLayoutResourceID;
		}

		// properties
		// ----------
		public MainActivity MainActivity
			{ get { return m_aMainActivity; } }
		public FinModel.ViewID ViewID
			{ get { return m_nViewID; } }
		public int LayoutResourceID
			{ get { return m_nLayoutResourceID; } }
		public FinModel.Acct Acct
			{ get { return m_aAcct; } }

		// abstract method declarations
		// ----------------------------
		protected abstract void OnSetup(FinModel.Acct aAcct, ViewGroup aViewLayout);
		protected abstract void OnTeardown();
		protected abstract void OnRefresh(bool fFullRefresh);

		protected abstract FinModel.ModelObject OnGetObject(int nPosition);

		// package methods
		// ---------------
		internal int GetContextMenuResourceID(int nPosition)
		{
			// Positions on leading rows or past the content return 0, the same value the default
			// hook returns.
			int nContentPos = nPosition - m_aListAdapter.GetContentOffset();
			if (nContentPos >= 0 && nContentPos < m_aContentAdapter.Count) {
				return OnGetContextMenuResourceID(nContentPos);
			}

			return 0;
		}
	
		internal bool IsOurContextMenu(Android.Views.View aContextView)
		{
			return (aContextView == m_aListView);
		}
	
		internal void Setup(FinModel.Acct aAcct, ViewGroup aViewLayout, ViewGroup aParentLayout)
		{
			m_aAcct = aAcct;

			m_aActionBar = aViewLayout.FindViewById(Resource.Id.viewactionbar);
			m_aBackButton = (Button) aViewLayout.FindViewById(Resource.Id.viewback);
			m_aAddButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.viewadd);
			m_aSendReceiveButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.viewsendreceive);
			m_aHiddenButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.viewhidden);
			m_aMenuButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.viewmenu);

			m_aListView = (ListView) aViewLayout.FindViewById(Android.Resource.Id.List);
			m_aEmptyTextView = (TextView) aViewLayout.FindViewById(Android.Resource.Id.Empty);
			// The ListView shows this text view instead of the list while its adapter has no
			// items.
			m_aListView.EmptyView = m_aEmptyTextView;

			m_aBackButton.Text = FinModel.ViewName.GetViewDisplayName(m_nViewID);
			m_aBackButton.Click += BackButton_Click;

			m_aAddButton.Click += AddButton_Click;
			m_aSendReceiveButton.Click += SendReceiveButton_Click;
			m_aHiddenButton.Click += HiddenButton_Click;
			m_aMenuButton.Click += MenuButton_Click;

			m_aListView.ItemClick += ListView_ItemClick;
			m_aListView.ItemLongClick += ListView_ItemLongClick;

			m_aSelectionBar = aViewLayout.FindViewById(Resource.Id.viewselectionbar);
			m_aSelectionFinishButton = aViewLayout.FindViewById(Resource.Id.viewselectionfinish);
			// Only a layout with a finish button gets multi-choice through long click.
			if (m_aSelectionFinishButton != null) {
				m_fMultiChoiceFromLongClick = true;
				m_aSelectionFinishButton.Click += SelectionFinishButton_Click;
			}

			m_aContextToolbar = aViewLayout.FindViewById(Resource.Id.toolbar_actionbar);

			// In split view on a view other than Home, this removes the back symbol and indents
			// the title; in other cases the button stays enabled.
			EnableBackButton(false);

			MainActivity.RegisterForContextMenu(m_aListView);

			// OnSetup runs after the shared views are bound so subclasses can use them. The drawer
			// and the first OnRefresh come after it.
			OnSetup(aAcct, aViewLayout);

			m_aDrawerView = OnGetDrawer(aAcct, aParentLayout);
			if (m_aDrawerView != null) {
				// The scrim fills the parent with black at alpha 153 of 255, and clicking it
				// closes the drawer. Scrim and drawer both start invisible.
				m_aScrimView = new View(MainActivity);
				m_aScrimView.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(Android.Widget.FrameLayout.LayoutParams.MatchParent, Android.Widget.FrameLayout.LayoutParams.MatchParent);
				m_aScrimView.SetBackgroundColor(Android.Graphics.Color.Argb(153, 0, 0, 0));
				m_aScrimView.Clickable = true;
				m_aScrimView.Click += (object param0, EventArgs param1) => { CloseDrawer(true); };
				m_aScrimView.Visibility = ViewStates.Invisible;
				m_aDrawerView.Visibility = ViewStates.Invisible;
			}

			OnRefresh(true);
		}

		internal View Drawer
			{ get { return m_aDrawerView; } }
		internal View Scrim
			{ get { return m_aScrimView; } }

		internal void Shown()
		{
			OnShown();
		}

		internal void Teardown()
		{
			// OnTeardown runs first, while the views and Acct are still set.
			OnTeardown();

			if (m_aSelectionFinishButton != null) {
				m_aSelectionFinishButton.Click -= SelectionFinishButton_Click;
				m_aSelectionFinishButton = null;
			}
			m_aSelectionBar = null;
			m_aContextToolbar = null;

			m_aBackButton.Click -= BackButton_Click;

			m_aAddButton.Click -= AddButton_Click;
			m_aSendReceiveButton.Click -= SendReceiveButton_Click;
			m_aHiddenButton.Click -= HiddenButton_Click;
			m_aMenuButton.Click -= MenuButton_Click;

			m_aListView.ItemClick -= ListView_ItemClick;
			m_aListView.ItemLongClick -= ListView_ItemLongClick;

			m_aActionBar = null;
			m_aBackButton = null;
			m_aAddButton = null;
			m_aSendReceiveButton = null;
			m_aMenuButton = null;
			m_aAcct = null;

			// The adapter is detached and the context menu unregistered while m_aListView is still
			// set, because it is nulled last.
			m_aListView.Adapter = null;
			MainActivity.UnregisterForContextMenu(m_aListView);
			m_aListView = null;
		}

		internal void Refresh(bool fFullRefresh)
		{
			OnRefresh(fFullRefresh);
		}

		internal bool AllItemsChecked()
		{
			// Only enabled content rows count. Outside multi-choice the result is false; in
			// multi-choice, content with no enabled rows gives true.
			if (m_aListView.ChoiceMode == ChoiceMode.Multiple) {
				int nOffset = m_aListAdapter.GetContentOffset();

				int nCount = m_aContentAdapter.Count;
				for (int i = 0; i < nCount; i++) {
					if (m_aContentAdapter.IsEnabled(i) && !m_aListView.IsItemChecked(nOffset + i)) {
						return false;
					}
				}

				return true;
			}

			return false;
		}

		internal void ListItemClick(int nPosition)
		{
			int nOffset = m_aListAdapter.GetContentOffset();

			if (m_aListView.ChoiceMode == ChoiceMode.Multiple) {
				// In multi-choice, row 0 acts as select-all: its checked state, already toggled by
				// the ListView, is copied to every enabled content row. A click on any other row
				// updates row 0 to match AllItemsChecked.
				if (nPosition == 0) {// plus item at header is always at position 0
					bool fChecked = m_aListView.IsItemChecked(0);// header is always checked if multichoice
					for (int i = 0; i < m_aContentAdapter.Count; i++) {
						if (m_aContentAdapter.IsEnabled(i)) {
							m_aListView.SetItemChecked(nOffset + i, fChecked);
						}
					}
				}
				else {
					m_aListView.SetItemChecked(0, AllItemsChecked());
				}

				// For row 0 the position passed is negative; with an offset of 1 it is -1.
				OnCheckedItemChanged(nPosition - nOffset);
			}
			else {
				// Row 0 counts as the plus item only when PlusItemText is set; otherwise the click
				// is passed on as a content position.
				if (m_aListAdapter.PlusItemText != null && nPosition == 0) {
					OnPlusItemClick();
				}
				else {
					OnListItemClick(nPosition - nOffset);
				}
			}
		}
	
		internal bool ListItemLongClick(int nPosition)
		{
			// Only content rows react to a long click. Returning true marks the long click as
			// handled.
			int nContentPos = nPosition - m_aListAdapter.GetContentOffset();
			if (nContentPos >= 0 && nContentPos < m_aContentAdapter.Count) {
				if (m_fMultiChoiceFromLongClick) {
					// SetChoiceMode clears all checks first, so afterwards the long-pressed row is
					// the only one checked.
					SetChoiceMode(ChoiceMode.Multiple);
					SetChecked(nContentPos, true);
					m_aListView.SetItemChecked(nContentPos + m_aListAdapter.GetContentOffset(), true);
					OnCheckedItemChanged(nContentPos);
					return true;
				}

				return OnListItemLongClick(nContentPos);
			}

			return false;
		}

		internal void OpenContextMenu(IContextMenu aMenu, int nPosition)
		{
			int nContentPos = nPosition - m_aListAdapter.GetContentOffset();
			if (nContentPos >= 0 && nContentPos < m_aContentAdapter.Count) {
				OnOpenContextMenu(aMenu, nContentPos);
			}
		}

		internal bool ContextItemSelected(IMenuItem aMenuItem, int nPosition)
		{
			int nContentPos = nPosition - m_aListAdapter.GetContentOffset();
			if (nContentPos >= 0 && nContentPos < m_aContentAdapter.Count) {
				return OnContextItemSelected(aMenuItem, nContentPos);
			}

			return false;
		}

		internal bool NavigateBack()
		{
			// Order of precedence: a back press first ends multi-choice, then closes an open
			// drawer, and only then reaches OnNavigateBack. True means the press was consumed.
			if (m_aListView.ChoiceMode == ChoiceMode.Multiple) {// finish selection
				SetChoiceMode(ChoiceMode.None);
				return true;
			}

			if (m_aDrawerView != null && MainActivity.IsDrawerOpen(this)) { // close drawer
				CloseDrawer(true);
				return true;
			}

			return OnNavigateBack();
		}

		internal bool MenuButtonPressed()
		{
			// When a drawer exists, it takes the menu button and OnMenu is never called.
			if (m_aDrawerView != null) { // open or close drawer
				ToggleDrawer();
				return true;
			}

			return OnMenu();
		}

		internal void OpenDrawer()
		{
			if (m_aDrawerView != null) {
				MainActivity.OpenDrawer(this);
			}
		}

		internal void CloseDrawer(bool fAnimate)
		{
			if (m_aDrawerView != null) {
				MainActivity.CloseDrawer(this);
			}
		}

		internal void ToggleDrawer()
		{
			if (m_aDrawerView != null) {
				MainActivity.ToggleDrawer(this);
			}
		}

		// protected methods
		// -----------------
		// called from OnRefresh()

		protected void SetListAdapter(BaseAdapter aContentAdapter, string sPlusItemText = null)
		{
			// A non-null sPlusItemText becomes a leading row of the wrapper. Choices are cleared
			// and multi-choice is left, so no check mark stays on a list position of the new
			// adapter.
			m_aListAdapter = new ViewListAdapter(MainActivity, aContentAdapter, sPlusItemText);
			m_aContentAdapter = aContentAdapter;

			m_aListView.ClearChoices();
			m_aListView.ChoiceMode = ChoiceMode.None;
			m_aListView.Adapter = m_aListAdapter;

			SetChoiceMode(ChoiceMode.None);
		}

		protected void SetEmptyText(string sEmptyText)
		{
			m_aEmptyTextView.Text = sEmptyText;
		}

		protected int GetFirstVisiblePosition()
		{
			// Returns -1 after Teardown has nulled the list; SetSelection likewise does nothing
			// then.
			if (m_aListView == null) {
				return -1;
			}

			return m_aListView.FirstVisiblePosition;
		}

		protected void SetSelection(int nPosition)
		{
			if (m_aListView != null) {
				m_aListView.SetSelectionFromTop(nPosition, 0);
			}
		}

		protected void SetChoiceMode(ChoiceMode nChoiceMode)
		{
			// Every call clears all checks, even when the mode stays the same, and then notifies
			// OnChoiceModeChanged.
			m_aListView.ClearChoices();
			m_aListView.ChoiceMode = nChoiceMode;
			m_aListAdapter.ChoiceMode = nChoiceMode;

			if (nChoiceMode == ChoiceMode.Multiple) {
				// The action bar is swapped with the selection bar only when the layout has a
				// selection bar.
				if (m_aSelectionBar != null) {
					m_aActionBar.Visibility = ViewStates.Gone;
					m_aSelectionBar.Visibility = ViewStates.Visible;
				}

				if (m_aContextToolbar != null) {
					m_aContextToolbar.Visibility = ViewStates.Visible;
				}
			}
			else {
				if (m_aSelectionBar != null) {
					m_aActionBar.Visibility = ViewStates.Visible;
					m_aSelectionBar.Visibility = ViewStates.Gone;
				}

				if (m_aContextToolbar != null) {
					m_aContextToolbar.Visibility = ViewStates.Gone;
				}
			}

			OnChoiceModeChanged(nChoiceMode);
		}

		protected List<int> GetCheckedItemPositions()
		{
			// Returns null outside multi-choice. List position 0 is skipped and the others are
			// turned into content positions; with an offset of 1, checked positions 0, 2 and 3
			// give 1 and 2.
			if (m_aListView.ChoiceMode != ChoiceMode.Multiple) {
				return null;
			}

			Android.Util.SparseBooleanArray aCheckedPositions = m_aListView.CheckedItemPositions;

			int nSize = aCheckedPositions.Size();

			List<int> vCheckedPositions = new List<int>(nSize);
			for (int i = 0; i < nSize; i++) {
				if (aCheckedPositions.ValueAt(i)) {
					int nPosition = aCheckedPositions.KeyAt(i);
					if (nPosition > 0) { // ignore plus item at pos 0
						vCheckedPositions.Add(nPosition - m_aListAdapter.GetContentOffset());
					}
				}
			}

			return vCheckedPositions;
		}

		protected int GetCheckedItemCount()
		{
			// Counts by the same rule as GetCheckedItemPositions: checked rows other than position
			// 0, in multi-choice only.
			int nCount = 0;

			if (m_aListView.ChoiceMode == ChoiceMode.Multiple) {
				Android.Util.SparseBooleanArray aCheckedPositions = m_aListView.CheckedItemPositions;

				int nSize = aCheckedPositions.Size();
				for (int i = 0; i < nSize; i++) {
					if (aCheckedPositions.ValueAt(i)) {
						int nPosition = aCheckedPositions.KeyAt(i);
						if (nPosition > 0) { // ignore plus item at pos 0
							nCount++;
						}
					}
				}
			}

			return nCount;
		}

		protected FinModel.ModelObjectList GetCheckedObjects()
		{
			List<int> vCheckedPositions = GetCheckedItemPositions();

			// Returns null when nothing is checked. Positions for which OnGetObject returns null
			// are dropped, so the list can be shorter than the number of checked rows.
			if (vCheckedPositions == null || vCheckedPositions.Count == 0) {
				return null;
			}

			FinModel.ModelObjectList vObjects = new FinModel.ModelObjectList(vCheckedPositions.Count);

			for (int i = 0; i < vCheckedPositions.Count; i++) {
				FinModel.ModelObject aMOB = OnGetObject(vCheckedPositions[i]);
				if (aMOB != null) {
					vObjects.Add(aMOB);
				}
			}

			return vObjects;
		}

		protected void SetChecked(int nPosition, bool fChecked)
		{
			// Takes a content position and adds the offset to get the list position.
			m_aListView.SetItemChecked(nPosition + m_aListAdapter.GetContentOffset(), fChecked);
		}

		protected bool GetChecked(int nPosition)
		{
			return m_aListView.IsItemChecked(nPosition + m_aListAdapter.GetContentOffset());
		}

		protected void ClearChoices()
		{
			m_aListView.ClearChoices();
			// The adapter is notified so rows redraw without check marks, and -1 tells
			// OnCheckedItemChanged that no row is current.
			m_aListAdapter.NotifyDataSetChanged();
			OnCheckedItemChanged(-1);
		}

		protected string GetString(int nResID)
		{
			return MainActivity.GetString(nResID);
		}

		protected void SetTitle(string sTitle)
		{
			m_aBackButton.Text = sTitle;
		}

		protected void EnableBackButton(bool fEnabled)
		{
			// fEnabled only has an effect in split view on a view other than Home. There,
			// disabling removes the symbol and sets 16 dp of left padding.
			if (m_aMainActivity.SplitView && m_nViewID != FinModel.ViewID.Home) {
				m_aBackButton.SetCompoundDrawablesWithIntrinsicBounds(fEnabled ? Resource.Drawable.flippersymbol : 0, 0, 0, 0);
				m_aBackButton.Enabled = fEnabled;
				m_aBackButton.SetPadding(fEnabled ? 0 : (int) BotUtil.Bot.ScaleDP(m_aMainActivity, 16), 0, 0, 0);
			}
			else {
				m_aBackButton.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.flippersymbol, 0, 0, 0);
				m_aBackButton.Enabled = true;
				m_aBackButton.SetPadding(0, 0, 0, 0);
			}
		}

		protected void EnableAddButton(bool fEnabled)
		{
			m_aAddButton.Visibility = fEnabled ? ViewStates.Visible : ViewStates.Gone;
		}

		protected void EnableSendReceiveButton(bool fEnabled)
		{
			m_aSendReceiveButton.Visibility = fEnabled ? ViewStates.Visible : ViewStates.Gone;
		}

		protected void EnableHiddenButton(bool fEnabled)
		{
			m_aHiddenButton.Visibility = fEnabled ? ViewStates.Visible : ViewStates.Gone;
		}

		protected void EnableMenuButton(bool fEnabled)
		{
			m_aMenuButton.Visibility = fEnabled ? ViewStates.Visible : ViewStates.Gone;
		}

		protected void EnableToolbarButton(View aButton, bool fEnabled, bool fVisible = true)
		{
			// A null button is ignored. Image buttons are also dimmed to alpha 96 of 255 while
			// disabled.
			if (aButton != null) {
				aButton.Visibility = fVisible ? ViewStates.Visible : ViewStates.Gone;
				aButton.Enabled = fEnabled;
			}

			ImageButton oImageButton = aButton as ImageButton;
			if (oImageButton != null) {
				oImageButton.SetAlpha(fEnabled ? 255 : 96);
			}
		}

		protected void PrintPDF(FinModel.ViewID nViewID)
		{
			// Only the checked objects are printed, and nothing happens when none is checked.
			FinModel.ModelObjectList vObjects = GetCheckedObjects();
			if (vObjects == null || vObjects.Count == 0) {
				return;
			}

			Printing.ReportDocument aReport = MainActivity.Model.CreateReportDocument(nViewID, m_aAcct);
			Printing.ReportSnippet aSnippet = MainActivity.Model.CreateDefaultReportSnippet(nViewID, m_aAcct, vObjects);
			aReport.AddSnippet(aSnippet);
			Printing.ReportPageFormat aPageFormat = MainActivity.Model.GetTablePageFormat();
			MainActivity.PrintPDF(aReport, aPageFormat);
		}

		// virtual methods
		// ---------------
		protected virtual View OnGetDrawer(FinModel.Acct aAcct, ViewGroup aParentLayout)
			{ return null; }

		protected virtual void OnShown() {}

		protected virtual void OnPlusItemClick() {}

		protected virtual void OnChoiceModeChanged(ChoiceMode nChoiceMode) {}
		protected virtual void OnCheckedItemChanged(int nPosition) {}

		protected virtual void OnListItemClick(int nPosition) {}
		protected virtual bool OnListItemLongClick(int nPosition)
			{ return false; }

		protected virtual int OnGetContextMenuResourceID(int nPosition)
			{ return 0; }
		protected virtual void OnOpenContextMenu(IContextMenu aMenu, int nPosition) {}
		protected virtual bool OnContextItemSelected(IMenuItem aMenuItem, int nPosition)
			{ return false; }

		protected virtual void OnAdd() {}
		protected virtual void OnSendReceive() {}
		protected virtual void OnHiddenButton() {}
		protected virtual bool OnMenu()
			{ return false; }

		protected virtual bool OnNavigateBack()
			{ return false; }

		// event handlers
		// --------------
		private void BackButton_Click(object sender, EventArgs e)
		{
			MainActivity.NavigateUp();
		}

		private void AddButton_Click(object sender, EventArgs e)
		{
			OnAdd();
		}

		private void SendReceiveButton_Click(object aSender, EventArgs e)
		{
			OnSendReceive();
		}

		private void HiddenButton_Click(object sender, EventArgs e)
		{
			OnHiddenButton();
		}

		private void MenuButton_Click(object sender, EventArgs e)
		{
			MenuButtonPressed();
		}

		private void SelectionFinishButton_Click(object sender, EventArgs e)
		{
			SetChoiceMode(ChoiceMode.None);
		}

		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs itemEventArgs)
		{
			ListItemClick(itemEventArgs.Position);
		}

		private void ListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			// The result of ListItemLongClick tells Android whether the long click was consumed.
			e.Handled = ListItemLongClick(e.Position);
		}
	}
}
