/*
 * A base class for list screens on Android. It connects an inflated layout's toolbar, list, empty
 * view, pull-to-refresh, floating button and selection toolbars to virtual hooks that subclasses
 * override. The host calls Setup once on the inflated layout, then Shown, then Teardown, and Setup
 * must come first because every other member relies on the controls it finds. Selection mode is
 * not stored in a flag: it is read from the list's ChoiceMode, and switching to Multiple swaps the
 * action bar for the selection bar and context toolbar. Menu clicks, list clicks, swipes and
 * floating-button taps all go to private handlers, which route each event to a base action or to
 * an On… hook.
 */
using System;
using System.Collections.Generic;

using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;


using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BankingViews;

using Galvira.BotUtil;
using Galvira.Printing;
using Galvira.FinModel;
using Galvira.Forms;
using Google.Android.Material.FloatingActionButton;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace Galvira.BotBanking.Shared
{
    /// <summary>
    /// Subclasses must implement OnSetup, OnTeardown and OnGetObject, and they can override the
    /// other On… hooks to change what a click, selection or refresh does. The base methods call
    /// those hooks, so subclasses should not call the event handlers directly.
    /// </summary>
    public abstract class ViewBase : IPayeeListAdapterCallback
    {
        //
        // Constructor
        //

        public ViewBase(IMainActivityLegacy aMainFragment, ViewID nViewID, int nLayoutResourceID)
        {
            // The constructor only stores its arguments and touches no views, so the instance is
            // usable only after Setup has run on a layout.
            m_aMainActivity = aMainFragment;
            m_nViewID = nViewID;
            m_nLayoutResourceID = nLayoutResourceID;
        }

        //
        // Properties
        //

        public IMainActivityLegacy MainActivity
        {
            get { return m_aMainActivity; }
        }

        public AppCompatActivity Activity
        {
            // This is null when the holder activity is not an AppCompatActivity, because it uses
            // an "as" cast.
            get { return m_aMainActivity as AppCompatActivity; }
        }

        public ViewID ViewID
        {
            get { return m_nViewID; }
        }

        public int LayoutResourceID
        {
            get { return m_nLayoutResourceID; }
        }

        public CategoryIconSource CategoryIconSource
        {
            get
            {
                // The icon source is created lazily on first use and is then cached. It stays null
                // when ModelOEM.NoCategories is set or when there is no activity yet, and in the
                // second case it is tried again on every access.
                if ((m_aCategoryIconSource == null) &&
                    (!ModelOEM.NoCategories))
                {
                    var aContext = this.Activity;
                    if (aContext != null)
                    {
                        m_aCategoryIconSource = new CategoryIconSource(aContext);
                    }
                }
                return m_aCategoryIconSource;
            }
        }

        //
        // Base class helpers
        //

        public void Setup(ViewGroup aViewLayout)
        {
            // The layout must contain the action bar toolbar, because it is dereferenced below
            // without a null check. The list, swipe layout, floating button, selection bar and
            // context toolbar are optional. Subclass OnSetup runs only after all base controls and
            // handlers exist, so it can add menu items, and SetupFAB runs last so OnSetupFAB sees
            // whatever state OnSetup set.
            m_aActionBar = aViewLayout.
                FindViewById<Toolbar>(Resource.Id.actionbar);

            SetTitle(ViewName.GetViewDisplayName(m_nViewID));

            // setup search
            IMenu aActionBarMenu = m_aActionBar.Menu;

            // The search view has suggestions turned off. It is placed on a menu item that
            // collapses into an icon, and it stays hidden until a subclass calls
            // EnableSearch(true).
            m_aSearchView = new SearchView(m_aActionBar.Context);
            m_aSearchView.InputType = (int)(Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagNoSuggestions);
            // The order value 1 puts search ahead of the help, edit, print and send/receive items,
            // whose order values equal their IDs (1001 to 1004).
            m_aSearchMenuItem = aActionBarMenu.Add(0, MENUID_SEARCH, 1, Resource.String.actionbar_search);
            m_aSearchMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_menu_search));
            m_aSearchMenuItem.SetShowAsAction(ShowAsAction.IfRoom | ShowAsAction.CollapseActionView);
            m_aSearchMenuItem.SetActionView(m_aSearchView);
            m_aSearchMenuItem.SetVisible(false);

            // Help uses its ID as its order, so it sorts among the other 1000-range items. It
            // starts hidden until EnableHelpButton is called.
            m_aHelpMenuItem = aActionBarMenu.Add(0, MENUID_HELP, MENUID_HELP, Resource.String.actionbar_help);
            m_aHelpMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_help));
            m_aHelpMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
            m_aHelpMenuItem.SetVisible(false);

            // The standard android list and empty IDs are used, so layouts without a list still
            // work, and every list-related method checks m_aListView first.
            m_aListView = aViewLayout.
                FindViewById<ListView>(Android.Resource.Id.List);

            m_aEmptyView = aViewLayout.
                FindViewById<View>(Android.Resource.Id.Empty);

            // setup the action bar
            m_aActionBar.MenuItemClick += ActionBar_MenuItemClick;
            m_aSearchView.QueryTextChange += SearchView_QueryTextChange;
            m_aSearchView.QueryTextSubmit += SearchView_QueryTextSubmit;

            // setup the list
            if (m_aListView != null)
            {
                m_aListView.ItemClick += ListView_ItemClick;
                m_aListView.ItemLongClick += ListView_ItemLongClick;
            }

            // setup swipe or pull refresh
            m_aSwipeRefreshLayout = aViewLayout.
                FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.swiperefresh);

            if (m_aSwipeRefreshLayout != null)
            {
                // Pull-to-refresh starts disabled. Only EnableSendReceive turns it on.
                m_aSwipeRefreshLayout.Enabled = false;
                m_aSwipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
            }

            // floating action button
            m_aFAB = aViewLayout.
                FindViewById<FloatingActionButton>(Resource.Id.fab);

            if (m_aFAB != null)
            {
                m_aFAB.Click += FAB_Click;

                // make room at the bottom of the list for it
                if (m_aListView != null)
                {
                    // An 88dp footer that cannot be selected is added, so the last row can scroll
                    // above the floating button instead of staying under it. It sits after all
                    // rows, so the list positions of real rows are unchanged.
                    var aFooterView = new View(aViewLayout.Context);
                    aFooterView.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, Bot.ScaleDP(aViewLayout.Context, 88));
                    m_aListView.AddFooterView(aFooterView, null, false);
                    m_aListView.SetFooterDividersEnabled(false);
                }
            }

            // setup selection and context bars
            m_aSelectionBar = aViewLayout.
                FindViewById<Toolbar>(Resource.Id.selectionbar);

            if (m_aSelectionBar != null)
            {
                // The back arrow on the selection bar leaves selection mode through NavigateBack,
                // which OnNavigateBack handles while the list is in Multiple choice mode.
                m_aSelectionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aSelectionBar, Resource.Drawable.form_back);
                m_aSelectionBar.SetNavigationContentDescription(Resource.String.viewbase_exitselectionmode);
                m_aSelectionBar.NavigationClick += (e, @as) => { NavigateBack(); };

                // setup the menus
                IMenu aSelectionBarMenu = m_aSelectionBar.Menu;

                // These IDs reuse the values 1 to 3, which also belong to action bar items. That
                // is safe because selection-bar clicks go to their own handler.
                m_aSelectionAllMenuItem = aSelectionBarMenu.Add(0, MENUID_SELECTIONALL, 1, Resource.String.viewbase_selectall);
                m_aSelectionAllMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aSelectionBar, Resource.Drawable.ic_menu_checkall));
                m_aSelectionAllMenuItem.SetShowAsAction(ShowAsAction.IfRoom);

                m_aSelectionDeleteMenuItem = aSelectionBarMenu.Add(0, MENUID_SELECTIONDELETE, 2, Resource.String.viewbase_deleteselection);
                m_aSelectionDeleteMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aSelectionBar, Resource.Drawable.ic_delete));
                m_aSelectionDeleteMenuItem.SetShowAsAction(ShowAsAction.IfRoom);

                m_aSelectionPrintMenuItem = aSelectionBarMenu.Add(0, MENUID_SELECTIONPRINT, 3, Resource.String.viewbase_printselection);
                m_aSelectionPrintMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aSelectionBar, Resource.Drawable.ic_print));
                m_aSelectionPrintMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
                // Selection print starts hidden and is shown only through EnablePrint(true).
                m_aSelectionPrintMenuItem.SetVisible(false);

                // setup event handlers
                m_aSelectionBar.MenuItemClick += SelectionBar_MenuItemClick;
            }

            // The context toolbar is optional here, but AddContextToolbarImageButton needs it to
            // exist.
            m_aContextToolbar = aViewLayout.
                FindViewById<LinearLayout>(Resource.Id.contexttoolbar);

            // call for sub class setup
            OnSetup(aViewLayout);

            // setup the FAB
            SetupFAB();
        }

        public void Shown()
        {
            // This is called each time the view becomes visible, after Setup. The base does
            // nothing beyond calling the hook.
            OnShown();
        }

        public void Teardown()
        {
            // call for sub class teardown before we clear controls
            OnTeardown();

            // OnTeardown has already run, so subclasses could still reach the controls. Handlers
            // are removed next so the widgets no longer refer back to this instance.
            m_aSelectionBar = null;
            m_aContextToolbar = null;

            if (m_aListView != null)
            {
                m_aListView.ItemClick -= ListView_ItemClick;
                m_aListView.ItemLongClick -= ListView_ItemLongClick;
                m_aListView.Adapter = null;
                m_aListView = null;
            }
            m_aListAdapter = null;
            m_aEmptyView = null;

            if (m_aActionBar != null)
            {
                m_aActionBar.MenuItemClick -= ActionBar_MenuItemClick;
                m_aActionBar = null;
            }

            if (m_aSearchView != null)
            {
                m_aSearchView.QueryTextChange -= SearchView_QueryTextChange;
                m_aSearchView.QueryTextSubmit -= SearchView_QueryTextSubmit;
                m_aSearchView = null;
            }

            if (m_aFAB != null)
            {
                m_aFAB.Click -= FAB_Click;
                m_aFAB = null;
            }

            if (m_aSwipeRefreshLayout != null)
            {
                m_aSwipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
                m_aSwipeRefreshLayout = null;
            }

            m_aSearchMenuItem = null;
            m_aEditMenuItem = null;
            m_aPrintMenuItem = null;
            m_aSendReceiveMenuItem = null;
            m_aHelpMenuItem = null;

        }

        internal void Refresh(bool fFullRefresh)
        {
            // A refresh here only re-runs the floating button setup, so subclasses can change its
            // visibility after the data changes.
            SetupFAB();
        }

        internal void ListItemClick(int nPosition)
        {
            // In Multiple choice mode the ListView has already toggled the row's check before
            // ItemClick fires. This code only redraws rows and recounts, and outside selection
            // mode the click goes to OnListItemClick.
            if (IsSelectionMode)
            {
                // refresh
                m_aListAdapter.NotifyDataSetChanged();

                // check one item
                OnCheckedItemChanged(nPosition);
            }
            else
            {
                // pass it on to subclasses
                OnListItemClick(nPosition);
            }
        }

        public bool NavigateBack()
        {
            // Returns true when the view used up the back action (for example by leaving selection
            // mode), and false when the host should go back.
            return OnNavigateBack();
        }

        internal void EditList(int nPosition)
        {
            // A position of -1 (the edit menu) enters selection mode with nothing checked, while a
            // long click passes the row to check.
            OnEditList(nPosition);
        }

        internal void SendReceive()
        {
            OnSendReceive();

            // stop the pull to refresh indicator
            if (m_aSwipeRefreshLayout != null)
            {
                // The pull-to-refresh spinner is stopped as soon as OnSendReceive returns, whether
                // the refresh came from the menu or from a swipe.
                m_aSwipeRefreshLayout.Refreshing = false;
            }
        }

        internal void Help()
        {
            OnHelp();
        }

        protected void SetupFAB()
        {
            // Without a floating button in the layout, OnSetupFAB is never called.
            if (m_aFAB != null)
            {
                OnSetupFAB(m_aFAB);
            }
        }

        protected void SetListAdapter(BaseAdapter aContentAdapter, bool fDontWrap = false)
        {
            // Unless fDontWrap is set, the content adapter is wrapped in ViewListAdapter, and the
            // wrapper is what the list and m_aListAdapter hold. This needs a list found by Setup.
            m_aListAdapter = (fDontWrap) ? aContentAdapter : new ViewListAdapter(aContentAdapter);

            // Setting a new adapter always resets to normal mode with no checks, so positions from
            // the old data are never kept.
            m_aListView.ClearChoices();
            m_aListView.ChoiceMode = ChoiceMode.None;
            m_aListView.Adapter = m_aListAdapter;
            SetSelectionMode(false);

            UpdateSelectionContext();
        }

        protected void SetEmptyText(string sEmptyText)
        {
            if (m_aEmptyView != null)
            {
                // Text is set only when the empty view is a TextView. Its visibility is worked out
                // again either way.
                TextView aTextView = (m_aEmptyView as TextView);
                if (aTextView != null)
                {
                    aTextView.Text = sEmptyText;
                }
                _UpdateEmptyViewVisibility();
            }
        }

        protected void SetSelectionBarTitle(string sTitle)
        {
            if (m_aSelectionBar != null)
            {
                m_aSelectionBar.Title = sTitle;
            }
        }

        protected void SetSelection(int nPosition)
        {
            if (m_aListView != null)
            {
                // The call is posted so it runs after layout, when Height is known. It scrolls the
                // row so its top sits 96dp above the list's bottom: for example, a 1200px list at
                // density 2 gives 1200 - 192 = 1008px from the top.
                m_aListView.Post(() =>
                {
                    var listHeight = m_aListView.Height;
                    m_aListView.SetSelectionFromTop(nPosition, listHeight - Bot.ScaleDP(Activity, 96));
                });
            }
        }

        protected virtual void SetSelectionMode(bool fSelection)
        {
            // Entering selection mode hides the action bar and floating button and shows the
            // selection bar and context toolbar. Leaving does the reverse, but the floating
            // button's visibility is left to OnSetupFAB.
            if (fSelection)
            {
                if (m_aActionBar != null)
                {
                    m_aActionBar.Visibility = ViewStates.Gone;
                }
                if (m_aSelectionBar != null)
                {
                    m_aSelectionBar.Visibility = ViewStates.Visible;
                }
                if (m_aContextToolbar != null)
                {
                    m_aContextToolbar.Visibility = ViewStates.Visible;
                }
                if (m_aFAB != null)
                {
                    m_aFAB.Visibility = ViewStates.Gone;
                }
                // The select-all toggle is reset so the first tap after entering selection mode
                // checks every row.
                m_fCheckAll = true;
            }
            else
            {
                if (m_aActionBar != null)
                {
                    m_aActionBar.Visibility = ViewStates.Visible;
                }
                if (m_aSelectionBar != null)
                {
                    m_aSelectionBar.Visibility = ViewStates.Gone;
                }
                if (m_aContextToolbar != null)
                {
                    m_aContextToolbar.Visibility = ViewStates.Gone;
                }
                SetupFAB();
            }

            // The empty view is always hidden in selection mode, so it cannot cover the selection
            // state.
            _UpdateEmptyViewVisibility();
        }

        protected virtual bool IsSelectionMode
        {
            // ChoiceMode is the only record of selection mode. Multiple means selecting, and None
            // or a missing list means not selecting.
            get { return (m_aListView != null) && (m_aListView.ChoiceMode == ChoiceMode.Multiple); }
        }

        protected void UpdateSelectionContext()
        {
            // get how many are checked now (may be none)
            int nNumChecked = GetCheckedItemCount();

            // set selection (aka title) to reflect this
            if (m_aSelectionBar != null)
            {
                // The selection bar title is the count of checked rows, for example "3". Delete
                // and print are enabled only when that count is above zero.
                m_aSelectionBar.Title = nNumChecked.ToString();
            }

            // enable stuff accordingly
            if (m_aSelectionDeleteMenuItem != null)
            {
                m_aSelectionDeleteMenuItem.SetEnabled(nNumChecked > 0);
            }
            if (m_aSelectionPrintMenuItem != null)
            {
                m_aSelectionPrintMenuItem.SetEnabled(nNumChecked > 0);
            }

            // pass on to sub classes
            OnUpdateSelectionContext();
        }

        protected ListView ListView
        {
            get { return m_aListView; }
        }

        protected List<int> GetCheckedItemPositions()
        {
            // Returns null outside selection mode, as opposed to an empty list, and callers treat
            // null as none checked.
            if (!IsSelectionMode)
                return null;

            SparseBooleanArray aCheckedItemPositions = m_aListView.CheckedItemPositions;
            // The sparse array can hold false entries for rows that were checked and then
            // unchecked, so only true values are kept. For example, {2:true, 5:false, 7:true}
            // gives [2, 7].
            int nSize = aCheckedItemPositions.Size();
            List<int> aPositionIndices = new List<int>(nSize);

            for (int i = 0; i < nSize; i++)
            {
                if (aCheckedItemPositions.ValueAt(i))
                {
                    int nPosition = aCheckedItemPositions.KeyAt(i);
                    aPositionIndices.Add(nPosition);
                }
            }

            return aPositionIndices;
        }

        protected int GetCheckedItemCount()
        {
            return OnGetCheckedItemCount();
        }

        protected ModelObjectList GetCheckedObjects()
        {
            return OnGetCheckedObjects();
        }

        protected void SetChecked(int nPosition, bool fChecked)
        {
            // Position is a ListView position. The only extra row is the footer after the data, so
            // it matches the adapter index.
            m_aListView.SetItemChecked(nPosition, fChecked);
        }

        protected bool GetChecked(int nPosition)
        {
            return m_aListView.IsItemChecked(nPosition);
        }

        protected void CheckAll(bool fCheck)
        {
            // After checking or unchecking all, -1 is passed because no single row changed, and
            // the base OnCheckedItemChanged then recounts.
            OnCheckAll(fCheck);
            OnCheckedItemChanged(-1);
        }

        protected string GetString(int nResID)
        {
            return Activity.GetString(nResID);
        }

        protected void SetTitle(string sTitle)
        {
            // On the account summary view only, a manifest value "OEM_HomeTitle", when present,
            // replaces the title given.
            if (m_nViewID == ViewID.AccountSummary)
            {
                string sTitleOverride = App.Singleton.Manifest.GetAppParameter("OEM_HomeTitle");
                if (sTitleOverride != null) sTitle = sTitleOverride;
            }

            AppTypeface.SetTitle(m_aActionBar, sTitle);
        }

        protected internal void SetSubtitle(string sText)
        {
            m_aActionBar.Subtitle = sText;
        }

        public IMenuItem AddMenuItem(string sTitle, int nItemId, int nIconResID = 0)
        {
            // and add our own menu item
            IMenuItem aMenuItem = m_aActionBar.Menu.Add(0, nItemId, nItemId, sTitle);
            // The item ID is also its order, so items sort by ID. Items with an icon may appear on
            // the bar, and items without one always go to the overflow menu.
            if (nIconResID != 0)
            {
                aMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, nIconResID));
                aMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
            }
            else
            {
                aMenuItem.SetShowAsAction(ShowAsAction.Never);
            }

            return aMenuItem;
        }

        public void UpdateMenuItem(IMenuItem aMenuItem, string sTitle, int nIconResID)
        {
            aMenuItem.SetTitle(sTitle);
            if (nIconResID != 0)
            {
                aMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, nIconResID));
            }
            else
            {
                // An icon resource ID of 0 removes the icon instead of keeping the old one.
                aMenuItem.SetIcon(null);
            }
        }

        protected void RemoveMenuItem(IMenuItem aMenuItem)
        {
            // Removal is by item ID, so any other item added with the same ID is affected too.
            m_aActionBar.Menu.RemoveItem(aMenuItem.ItemId);
        }

        protected ImageButton AddContextToolbarImageButton(int nIconResID, int nHelpTextResID)
        {
            // Width 0 with weight 1 gives every button on the context toolbar an equal share of
            // the width. It needs the context toolbar to exist.
            ImageButton aButton = new ImageButton(m_aContextToolbar.Context, null, Android.Resource.Attribute.ActionButtonStyle);
            aButton.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1);
            aButton.SetScaleType(ImageView.ScaleType.Center);
            if (nIconResID != 0)
            {
                aButton.SetImageDrawable(BotTheme.CreateStateIconDrawable(m_aContextToolbar.Context, nIconResID));
            }
            if (nHelpTextResID != 0)
            {
                aButton.ContentDescription = m_aContextToolbar.Resources.GetString(nHelpTextResID);
            }

            m_aContextToolbar.AddView(aButton);

            return aButton;
        }

        // MENIID_REMITTMENU
        protected void AddRemittMenuItem()
        {
            // The payment item is added only when the payment backend reports an order menu. Its
            // ID 1100 puts it after help.
            if (PaymtMenu.HaveOrderMenu(this.MainActivity.Payments))
            {
                AddMenuItem(GetString(Resource.String.viewbase_remittmenuitem), ViewBase.MENIID_REMITTMENU, Resource.Drawable.ic_shinyremitt);
            }
        }

        //MENUID_SEARCH
        protected void EnableSearch(bool fEnabled)
        {
            // collapse the search view if it is expanded while being disabled
            if (!fEnabled && m_aSearchMenuItem.IsActionViewExpanded)
            {
                // An expanded search view is collapsed before it is hidden, so it cannot stay open
                // while hidden.
                m_aSearchMenuItem.CollapseActionView();
            }

            m_aSearchMenuItem.SetVisible(fEnabled);
        }

        // MENUID_SELECTIONDELETE
        protected void EnableDeleteButton(bool fVisible, bool fEnabled)
        {
            // Visibility and enabled state are set separately, but UpdateSelectionContext later
            // sets the enabled state again from the checked count.
            if (m_aSelectionDeleteMenuItem != null)
            {
                m_aSelectionDeleteMenuItem.SetVisible(fVisible);
                m_aSelectionDeleteMenuItem.SetEnabled(fEnabled);
            }
        }

        // MENUID_EDIT
        protected void AddEditMenuItem()
        {
            // Edit always goes to the overflow menu. When tapped, it enters selection mode with no
            // row checked.
            m_aEditMenuItem = m_aActionBar.Menu.Add(0, MENUID_EDIT, MENUID_EDIT, Resource.String.actionbar_edit);
            m_aEditMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_edit));
            m_aEditMenuItem.SetShowAsAction(ShowAsAction.Never);
        }

        protected void EnableEdit(bool fEnabled)
        {
            if (m_aEditMenuItem != null)
            {
                m_aEditMenuItem.SetEnabled(fEnabled);
            }
        }

        // MENUID_PRINT
        protected void AddPrintMenuItem()
        {
            m_aPrintMenuItem = m_aActionBar.Menu.Add(0, MENUID_PRINT, MENUID_PRINT, Resource.String.actionbar_print);
            m_aPrintMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_print));
            m_aPrintMenuItem.SetShowAsAction(ShowAsAction.Never);
        }

        protected void EnablePrint(bool fEnabled)
        {
            // The flag enables the action bar print item but only shows or hides the selection
            // print item, whose enabled state follows the checked count.
            if (m_aPrintMenuItem != null)
            {
                m_aPrintMenuItem.SetEnabled(fEnabled);
            }
            if (m_aSelectionPrintMenuItem != null)
            {
                m_aSelectionPrintMenuItem.SetVisible(fEnabled);
            }
        }

        // MENUID_SENDRECV
        internal void AddSendReceiveMenuItem()
        {
            // Send/receive is shown on the bar when there is room. Both this item and a
            // pull-to-refresh swipe lead to SendReceive.
            m_aSendReceiveMenuItem = m_aActionBar.Menu.Add(0, MENUID_SENDRECV, MENUID_SENDRECV, Resource.String.actionbar_sendrecv);
            m_aSendReceiveMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_menu_refresh));
            m_aSendReceiveMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
        }

        protected void EnableSendReceive(string sMenuText, bool fEnabled)
        {
            if (m_aSendReceiveMenuItem != null)
            {
                m_aSendReceiveMenuItem.SetTitle(sMenuText);
                m_aSendReceiveMenuItem.SetEnabled(fEnabled);
            }
            if (m_aSwipeRefreshLayout != null)
            {
                // The menu text is also the swipe layout's accessibility description, and the same
                // flag enables the menu item and the swipe gesture.
                m_aSwipeRefreshLayout.ContentDescription = sMenuText;
                m_aSwipeRefreshLayout.Enabled = fEnabled;
            }
        }
        protected void ShowSendReceiveMenuItem(bool fShow)
        {
            if (m_aSendReceiveMenuItem != null)
            {
                m_aSendReceiveMenuItem.SetVisible(fShow);
            }
        }

        // MENUID_HELP
        protected void EnableHelpButton(bool fEnabled)
        {
            if (m_aHelpMenuItem != null)
            {
                m_aHelpMenuItem.SetVisible(fEnabled);
            }
        }

        protected void EnableToolbarButton(View aButton, bool fEnabled, bool fVisible = true)
        {
            if (aButton != null)
            {
                // Gone is used, not Invisible, so the other weighted buttons widen to fill the
                // space.
                aButton.Visibility = fVisible ? ViewStates.Visible : ViewStates.Gone;
                aButton.Enabled = fEnabled;
            }
        }

        protected void PrintPDF()
        {
            // get items
            ModelObjectList aItems = GetCheckedObjects();

            // get view
            IModelObjectView aModelView = ModelView;
            // Nothing is printed unless a subclass supplies ModelView, because the base property
            // returns null.
            if (aModelView != null)
            {
                // With no checked objects (outside selection mode, or none checked) the full
                // report is built, and otherwise only the checked objects are included.
                ReportDocument aReportDocument = (aItems == null) ?
                    aModelView.CreateReport(null) : aModelView.CreateReportForObjectList(aItems);

                ReportPageFormat aReportPageFormat = aModelView.Model.GetTablePageFormat();

                // print pdf
                FormPrinter.PrintReport(Activity, aReportDocument, aReportPageFormat);
            }
        }

        protected virtual void OnSetupFAB(FloatingActionButton aFAB)
        {
            // By default the button is simply shown. Overrides decide visibility themselves,
            // because SetSelectionMode(false) defers to this hook.
            aFAB.Visibility = ViewStates.Visible;
        }

        public virtual IModelObjectView ModelView
        {
            get { return null; }
        }

        protected virtual void OnShown()
        {
        }

        protected virtual void OnUpdateSelectionContext()
        {
        }

        protected virtual void OnCheckedItemChanged(int nPosition)
        {
            // update and refresh everything
            UpdateSelectionContext();
        }

        protected virtual int OnGetCheckedItemCount()
        {
            // A null result (not in selection mode) is counted as 0 checked.
            List<int> aItemPositions = GetCheckedItemPositions();
            if (aItemPositions == null)
            {
                return 0;
            }

            return aItemPositions.Count;
        }

        protected virtual ModelObjectList OnGetCheckedObjects()
        {
            List<int> aItemPositions = GetCheckedItemPositions();
            // Returns null, not an empty list, when nothing is checked, and PrintPDF and OnDelete
            // depend on that.
            if ((aItemPositions == null) || (aItemPositions.Count == 0))
            {
                return null;
            }

            ModelObjectList aCheckedObjects = new ModelObjectList(aItemPositions.Count);
            for (int i = 0; i < aItemPositions.Count; i++)
            {
                // Positions for which OnGetObject returns null are skipped, so the result can be
                // shorter than the count of checked positions.
                ModelObject aModelObject = OnGetObject(aItemPositions[i]);
                if (aModelObject != null)
                {
                    aCheckedObjects.Add(aModelObject);
                }
            }

            return aCheckedObjects;
        }

        protected virtual void OnCheckAll(bool fCheck)
        {
            // This does nothing before an adapter is set or after Teardown.
            if (m_aListAdapter == null || m_aListView == null)
            {
                return;
            }

            if (fCheck)
            {
                // check all items (adapter aware of headers)
                for (int i = 0; i < m_aListAdapter.Count; i++)
                {
                    // Only enabled rows of view type 0 are checked, so rows of other types are
                    // left alone. Adapter indexes can be used as list positions because the only
                    // extra row is a trailing footer.
                    if (m_aListAdapter.IsEnabled(i) && (m_aListAdapter.GetItemViewType(i) == 0))
                    {
                        m_aListView.SetItemChecked(i, true);
                    }
                }
            }
            else
            {
                // uncheck everything
                m_aListView.ClearChoices();
            }

            // refresh everything
            m_aListAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// OnSetup runs inside Setup after the base controls are wired. OnTeardown runs first in
        /// Teardown, while those controls are still set.
        /// </summary>
        protected abstract void OnSetup(ViewGroup aViewLayout);
        protected abstract void OnTeardown();

        protected virtual void OnListItemClick(int nPosition)
        {
        }

        protected virtual bool OnListItemLongClick(int nPosition)
        {
            // By default a long click enters selection mode with that row checked. Returning true
            // uses up the long click.
            EditList(nPosition);
            return true;
        }

        /// <summary>
        /// This maps a list position to its model object and may return null. OnGetCheckedObjects
        /// skips any null result.
        /// </summary>
        protected abstract ModelObject OnGetObject(int nPosition);

        protected virtual void OnAdd()
        {
        }

        protected virtual void OnDelete()
        {
            // get items
            ModelObjectList aItems = GetCheckedObjects();
            // A delete with nothing checked does nothing. Otherwise the objects are handed to the
            // payments controller, with null for its other two arguments.
            if ((aItems == null) || (aItems.Count == 0))
            {
                return;
            }

            // The base does not leave selection mode here.
            this.MainActivity.Payments.DeleteObjects(aItems, null, null);
        }

        protected virtual void OnEditList(int nPosition)
        {
            // only relevant for list selections
            _SetChoiceMode(ChoiceMode.Multiple);

            // select the clicked item if valid
            if (nPosition >= 0)
            {
                // This runs after _SetChoiceMode has cleared the old checks, so only this row is
                // checked when selection mode starts.
                SetChecked(nPosition, true);
                m_aListView.SetItemChecked(nPosition, true);
                OnCheckedItemChanged(nPosition);
            }
        }

        protected virtual void OnSendReceive()
        {
        }

        protected virtual void OnHelp()
        {
        }

        protected virtual void OnMenuItemClick(int nItemId)
        {
        }

        protected virtual void OnFABClick()
        {
            // By default a floating button tap means add.
            OnAdd();
        }

        protected virtual bool OnNavigateBack()
        {
            // Back in selection mode only leaves selection mode, which also clears every check.
            if (IsSelectionMode)
            {
                _SetChoiceMode(ChoiceMode.None);
                // tell dashboard we handled this and can continue to ignore click and don't go back
                return true;
            }

            // false == tell dashboard to go back to previous fragment
            return false;
        }

        protected virtual bool OnSearchTextChange(string sSearchText)
        {
            // true == tell search view to ignore search result and treat as handled
            return false;
        }

        /// <summary>
        /// A hook for an intent that opens a document. The base ignores it.
        /// </summary>
        protected internal virtual void OnOpenDocument(Intent aIntent)
        {
        }


        //
        // Sub class support
        //

        // returns 'true' if remitts are supported on the current payment backend
        public bool SupportsRemitt()
        {
            // This defers to the payments controller of the holder activity.
            return this.MainActivity.Payments.SupportsRemitt();
        }

        // launches new remitt builder
        public void NewRemitt(Payee aPayee)
        {
            if (ModelOEM.Shiny && !ModelOEM.Business)
            {
                // always create Shiny remits for users on a Shiny server
                this.MainActivity.Payments.NewShinyRemitt(aPayee);
            }
            else
            {
                // otherwise create a SEPA remitt
                this.MainActivity.Payments.NewSepaRemitt(aPayee);
            }
        }

        //
        // Callbacks
        //

        private void ActionBar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            // Items with their own IDs are handled here, and all other IDs go to OnMenuItemClick,
            // so IDs a subclass adds must not clash with these.
            switch (e.Item.ItemId)
            {
            case MENUID_EDIT:
                EditList(-1);   // no presetting
                break;

            case MENUID_PRINT:
                PrintPDF();
                break;

            case MENUID_SENDRECV:
                SendReceive();
                break;

            case MENUID_HELP:
                Help();
                break;

            case MENIID_REMITTMENU:
                // No menu is shown when CreateOrderMenu returns null.
                PaymtMenu aPaymtMenu = PaymtMenu.CreateOrderMenu(this.MainActivity.Payments);
                if (aPaymtMenu != null)
                {
                    BotMenu aBotMenu = BankingPanelImpl.CreatePaymtMenu((Activity)this.Activity, aPaymtMenu);

                    // show the menu
                    aBotMenu.Choose();
                }
                break;

            default:
                OnMenuItemClick(e.Item.ItemId);
                break;
            }
        }

        private void SearchView_QueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
        {
            // Submitting the query and changing its text both go to the same hook. Its result
            // decides whether the SearchView's own handling is skipped.
            e.Handled = OnSearchTextChange(e.Query);
        }

        private void SearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            e.Handled = OnSearchTextChange(e.NewText);
        }

        private void SelectionBar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
            case MENUID_SELECTIONALL:
                // The select-all item alternates between checking and unchecking all. It does not
                // follow manual checks, so after a user clears every row by hand the next tap may
                // uncheck again.
                CheckAll(m_fCheckAll);
                m_fCheckAll = !m_fCheckAll;
                break;

            case MENUID_SELECTIONDELETE:
                OnDelete();
                break;

            case MENUID_SELECTIONPRINT:
                PrintPDF();
                break;
            }
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs itemEventArgs)
        {
            ListItemClick(itemEventArgs.Position);
        }

        private void ListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // Marking the event handled stops the list from also treating the long press as a
            // click.
            e.Handled = OnListItemLongClick(e.Position);
        }

        private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // A swipe runs the same path as the send/receive menu item, and SendReceive stops the
            // spinner afterwards.
            SendReceive();
        }

        private void FAB_Click(object sender, EventArgs e)
        {
            OnFABClick();
        }

        //
        // Internal helpers
        //

        /// Set the list ChoiceMode and update the selection state
        void _SetChoiceMode(ChoiceMode nChoiceMode)
        {
            // Old checks are cleared before the mode changes, so checks never carry across a
            // switch. The adapter is told to redraw so row check visuals match.
            m_aListView.ClearChoices();
            m_aListView.ChoiceMode = nChoiceMode;
            if (m_aListAdapter != null)
            {
                m_aListAdapter.NotifyDataSetChanged();
            }
            // Bars are swapped before the selection context is refreshed, so the title and enabled
            // states are set on the bar that is showing.
            SetSelectionMode(nChoiceMode == ChoiceMode.Multiple);

            // update info
            UpdateSelectionContext();
        }

        private void _UpdateEmptyViewVisibility()
        {
            if (m_aEmptyView != null)
            {
                // The empty view is visible only when an adapter is set, it has no items and the
                // list is not in selection mode. The footer is not counted because m_aListAdapter
                // is the caller's adapter, not the list's header wrapper.
                m_aEmptyView.Visibility = !IsSelectionMode && m_aListAdapter != null && m_aListAdapter.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        //
        // Members
        //

        private IMainActivityLegacy m_aMainActivity;        // holder activity
        private ViewID m_nViewID;                           // id for this view
        private int m_nLayoutResourceID;                    // layout res id for this view
        private bool m_fCheckAll;                           // whether select-all checks or unchecks next

        /// <summary>
        /// This stays null until CategoryIconSource is first read successfully.
        /// </summary>
        private CategoryIconSource m_aCategoryIconSource;

        // view controls
        internal const int MENUID_SELECTIONALL = 1;
        /// <summary>
        /// Selection-bar IDs, used only by SelectionBar_MenuItemClick.
        /// </summary>
        internal const int MENUID_SELECTIONDELETE = 2;
        internal const int MENUID_SELECTIONPRINT = 3;
        private Toolbar m_aSelectionBar;
        private IMenuItem m_aSelectionAllMenuItem;
        private IMenuItem m_aSelectionDeleteMenuItem;
        private IMenuItem m_aSelectionPrintMenuItem;
        private LinearLayout m_aContextToolbar;
        private ListView m_aListView;
        private BaseAdapter m_aListAdapter;
        private View m_aEmptyView;

        // common action bar controls
        internal const int MENUID_SEARCH = 1;
        /// <summary>
        /// Action bar IDs that double as order values. Items from AddMenuItem sort by these
        /// numbers, and the shared 1000 range keeps edit, print, send/receive and help together
        /// near the end.
        /// </summary>
        internal const int MENUID_FILTER = 2;
        internal const int MENUID_ADDHBCI = 12;
        internal const int MENUID_ADDEBICS = 13;
        internal const int MENUID_IMPORTEBICS = 14;
        internal const int MENUID_REQUESTDOCUMENT = 21;

        internal const int MENUID_SHOWALLINVOICES = 31;
        internal const int MENUID_SHOWRECONCILED = 32;

        internal const int MENUID_GROUPBYCONTACT = 51;
        internal const int MENUID_GROUPBYACCTTYPE = 52;
        internal const int MENUID_GROUPPAYPAL = 53;

        internal const int MENIID_CLEAR = 100;
        internal const int MENIID_APPLY = 101;
        internal const int MENIID_RESET = 102;

        internal const int MENIID_REPORT = 200;
        internal const int MENIID_DATERANGE = 201;
        internal const int MENIID_ACCTS = 202;

        internal const int MENUID_VIEWPRIVATE = 500;

        internal const int MENUID_TEST = 999;
        /// <summary>
        /// These four IDs are handled by the base and never reach OnMenuItemClick.
        /// </summary>
        internal const int MENUID_EDIT = 1001;
        internal const int MENUID_PRINT = 1002;
        internal const int MENUID_SENDRECV = 1003;
        internal const int MENUID_HELP = 1004;

        /// <summary>
        /// The payment menu ID, handled in the base by building and showing a payment menu.
        /// </summary>
        internal const int MENIID_REMITTMENU = 1100;

        /// <summary>
        /// Setup assumes this is set, and Teardown sets it back to null.
        /// </summary>
        private Toolbar m_aActionBar;

        private SearchView m_aSearchView;
        private IMenuItem m_aSearchMenuItem;
        private IMenuItem m_aEditMenuItem;
        private IMenuItem m_aPrintMenuItem;
        private IMenuItem m_aSendReceiveMenuItem;
        private IMenuItem m_aHelpMenuItem;
        private AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout m_aSwipeRefreshLayout;
        private FloatingActionButton m_aFAB;
    }
}
