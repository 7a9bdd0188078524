/*
 * Supplies the common base for list screens hosted by an activity that implements IMainActivity:
 * it inflates the layout passed in by a subclass and looks up optional common views
 * (swipe-refresh, list, empty view, floating button, context bar). It wires their events to
 * protected virtual hooks and unhooks them again on view teardown. Subclasses plug in through
 * three abstract methods: OnBankingCreateView runs as the last step of OnCreateView, and
 * OnBankingDestroyView runs at the start of OnDestroyView, after any open action mode is finished.
 * Once a subclass calls EnableActionMode, multi-selection runs through the platform action-mode
 * callbacks. These route select-all, delete and print through overridable methods that turn
 * checked list positions into model objects via OnBankingGetObjectAt. Option menu items are added
 * through the main activity with this fragment as listener, so OnMenuItemClick dispatches reload,
 * help, context-bar actions and subclass items.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Printing;

namespace Galvira.Banking.Views
{

    /// <summary>
    /// Acts as the list's multi-choice listener and as the click listener handed to the main
    /// activity and the context bar, so option, context-bar and action-mode clicks all arrive in
    /// this class.
    /// </summary>
    public abstract class ViewBaseFragment :
        Android.Support.V4.App.Fragment, IViewFragment,
        AbsListView.IMultiChoiceModeListener,
        IMenuItemOnMenuItemClickListener
    {
        #region Constants

        /// <summary>
        /// Ids for the action-mode (context) menu. They reuse the numbers 1 to 3 of the option menu
        /// ids below, so the same id means different things depending on which menu raised it;
        /// subclasses in this document use ids above the VIEWBASE value (101, 102).
        /// </summary>
        public const int
            MENUID_ACTIONMODE_SELECTALL = 1,
            MENUID_ACTIONMODE_DELETE = 2,
            MENUID_ACTIONMODE_PRINT = 3,
            MENUID_ACTIONMODE_VIEWBASE = 100;

        public const int
            MENUID_SEARCH = 1,
            MENUID_RELOAD = 2,
            MENUID_HELP = 3,
            MENUID_VIEWBASE = 100;

        #endregion
        #region Members

        /// <summary>
        /// Layout resource given by the subclass constructor and inflated in OnCreateView.
        /// </summary>
        private int m_nFragmentLayoutResID;
        /// <summary>
        /// Set in OnAttach and cleared in OnDetach; the helpers below use null-conditional calls
        /// because it is null outside that window.
        /// </summary>
        private IMainActivity m_aMainActivity; // reference
        /// <summary>
        /// Built lazily by the CategoryIconSource property and dropped in OnDetach.
        /// </summary>
        private CategoryIconSource m_aCategoryIconSource; // created on demand

        /// <summary>
        /// Kept so the title can be applied again on attach and written to the saved-instance
        /// bundle.
        /// </summary>
        private String m_sTitle;
        /// <summary>
        /// Each item is created at most once by its Add… method; only the search item is reset in
        /// OnDestroyView.
        /// </summary>
        private IMenuItem
            m_aSearchMenuItem,
            m_aRefreshMenuItem,
            m_aHelpMenuItem;

        private Android.Support.V4.Widget.SwipeRefreshLayout m_aSwipeRefreshLayout;
        private ListView m_aListView;
        private View m_aEmptyView;
        private Android.Support.Design.Widget.FloatingActionButton m_aFAB;
        /// <summary>
        /// Visibility to restore on the floating button when action mode ends; taken from the
        /// layout at inflate time and overwritten by EnableFAB.
        /// </summary>
        private ViewStates m_nFABVisibility;

        /// <summary>
        /// Toolbar shown while an action mode is active; OnMenuItemClick checks its visibility to
        /// decide whether a click belongs to the action mode.
        /// </summary>
        private Android.Support.V7.Widget.Toolbar m_aContextBar;

        /// <summary>
        /// Model view returned by the subclass; when null, the base delete, print and object lookup
        /// paths do nothing.
        /// </summary>
        private IModelObjectView m_aModelView;

        /// <summary>
        /// Set in OnCreateActionMode and cleared in OnDestroyActionMode or FinishActionMode.
        /// </summary>
        private ActionMode m_aCurrentActionMode;
        /// <summary>
        /// Set by EnableActionMode and read in OnCreateActionMode to decide whether a print item is
        /// added.
        /// </summary>
        private bool m_fActionModePrint;

        #endregion
        #region Constructors

        protected ViewBaseFragment(int nLayoutResID)
        {
            m_nFragmentLayoutResID = nLayoutResID;
        }

        #endregion
        #region Methods - Overrides

        [Obsolete]
        public override void OnAttach(Activity aActivity)
        {
            // The cast throws InvalidCastException if the host activity does not implement
            // IMainActivity.
            m_aMainActivity = (IMainActivity)aActivity;
            if (!String.IsNullOrEmpty(m_sTitle))
            {
                // A title set through SetTitle before attach was only stored, so it is applied
                // here.
                m_aMainActivity.SetTitle(m_sTitle);
            }
            // Paired with the unsubscribe in OnDetach; the handler forwards the in-progress flag
            // to OnBankingInProgressChanged.
            m_aMainActivity.Banking.InProgressChanged += Banking_InProgressChanged;
            base.OnAttach(aActivity);
        }

        public override void OnCreate(Bundle aSavedInstanceState)
        {
            // in case system has killed us, read back our saved state
            m_sTitle = (aSavedInstanceState != null)
                ? aSavedInstanceState.GetString("m_sTitle") : null;

            // Without a saved bundle the title field is reset to null here.
            base.OnCreate(aSavedInstanceState);
        }

        /// <summary>
        /// Sealed so every subclass builds its content in OnBankingCreateView after the shared
        /// views are looked up; each shared view is optional and null-checked before use.
        /// </summary>
        public sealed override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aSavedInstanceState)
        {
            View aFragmentView = aLayoutInflater.Inflate(m_nFragmentLayoutResID, aViewGroup, false);

            // look for common views
            m_aSwipeRefreshLayout = aFragmentView.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swiperefresh);
            m_aListView = aFragmentView.FindViewById<ListView>(Android.Resource.Id.List);
            m_aEmptyView = aFragmentView.FindViewById(Android.Resource.Id.Empty);
            if (m_aListView != null && m_aEmptyView != null)
            {
                // The list then shows the empty view by itself whenever its adapter has no rows.
                m_aListView.EmptyView = m_aEmptyView;
            }
            if (m_aSwipeRefreshLayout != null)
            {
                m_aSwipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
            }
            if (m_aListView != null)
            {
                m_aListView.ItemClick += ListView_ItemClick;
            }
            m_aFAB = aFragmentView.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.fab);
            if (m_aFAB != null)
            {
                m_aFAB.Click += FAB_Click;

                // Captures the visibility the layout gives the button, so that OnDestroyActionMode
                // can restore it.
                m_nFABVisibility = m_aFAB.Visibility;

                if (m_aListView != null)
                {
                    // create intrinsic footer view which creates enough padding for the FAB
                    View vFooterView = new View(aFragmentView.Context);
                    // The footer is 88 dp high, converted to pixels for the device. It is added as
                    // not selectable and without dividers, so the last real row can scroll clear
                    // of the floating button.
                    vFooterView.LayoutParameters = new AbsListView.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent, Galvira.BotUtil.Bot.ScaleDP(aFragmentView.Context, 88));
                    m_aListView.AddFooterView(vFooterView, null, false);
                    m_aListView.SetFooterDividersEnabled(false);
                }
            }
            m_aContextBar = aFragmentView.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.contextbar);


            // ask sub-class to create their views
            m_aModelView = OnBankingCreateView(aFragmentView, aSavedInstanceState);

            return aFragmentView;
        }

        public sealed override void OnDestroyView()
        {
            // The action mode is closed first so its OnDestroyActionMode still finds the views;
            // the subclass hook then runs while the shared fields are still set.
            FinishActionMode();
            OnBankingDestroyView();

            if (m_aSwipeRefreshLayout != null)
            {
                m_aSwipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
                m_aSwipeRefreshLayout = null;
            }
            if (m_aListView != null)
            {
                m_aListView.ItemClick -= ListView_ItemClick;
                m_aListView = null;
            }
            m_aEmptyView = null;
            if (m_aFAB != null)
            {
                m_aFAB.Click -= FAB_Click;
                m_aFAB = null;
            }
            m_aContextBar = null;

            if (m_aSearchMenuItem != null)
            {
                // The search handlers are removed and the item is cleared, so a later
                // AddSearchMenuItem creates and wires a new one; the refresh and help items keep
                // their references.
                Android.Support.V7.Widget.SearchView sv = (Android.Support.V7.Widget.SearchView) m_aSearchMenuItem.ActionView;
                sv.QueryTextChange -= SearchView_QueryTextChange;
                sv.QueryTextSubmit -= SearchView_QueryTextSubmit;
                m_aSearchMenuItem = null;
            }

            m_aModelView = null;

            base.OnDestroyView();
        }

        public override void OnDetach()
        {
            m_aCategoryIconSource = null; // release

            // Assumes OnAttach ran before and set the activity reference.
            m_aMainActivity.Banking.InProgressChanged -= Banking_InProgressChanged;
            m_aMainActivity = null;

            base.OnDetach();
        }

        public override void OnSaveInstanceState(Bundle aSavedInstanceState)
        {
            // Restored by OnCreate after the system recreates the fragment.
            aSavedInstanceState.PutString("m_sTitle", m_sTitle);

            // call base implementation
            base.OnSaveInstanceState(aSavedInstanceState);
        }

        #endregion
        #region Methods - Publics

        /// <summary>
        /// Options reload and help map straight to their hooks. Every other id goes to the
        /// action-mode handler while the context bar is visible and an action mode exists, and to
        /// OnBankingMenuItemClick otherwise. Because the reload and help cases are tested first, id
        /// 2 always reaches OnBankingSwipeRefresh here.
        /// </summary>
        public bool OnMenuItemClick(IMenuItem aMenuItem)
        {
            switch (aMenuItem.ItemId)
            {
                case MENUID_RELOAD:
                    OnBankingSwipeRefresh();
                    return true;
                case MENUID_HELP:
                    OnBankingHelp();
                    return true;
                default:
                    // if currently showing context menu..
                    if (m_aContextBar != null && m_aContextBar.Visibility == ViewStates.Visible && m_aCurrentActionMode != null)
                    {
                        return OnActionItemClicked(m_aCurrentActionMode, aMenuItem);
                    }
                    else
                    {
                        // other menu items in this fragment
                        return OnBankingMenuItemClick(aMenuItem.ItemId);
                    }
            }
        }

        #endregion
        #region Methods - Overridables

        /// <summary>
        /// Adds select-all and delete in order 1 and 2, and print as order 3 only when enabled. It
        /// stores the mode so other code can finish it, and returns true so the mode starts.
        /// </summary>
        public virtual bool OnCreateActionMode(ActionMode aActionMode, IMenu aMenu)
        {
            // provide context menu items
            IMenuItem mi;
            mi = aMenu.Add(0, MENUID_ACTIONMODE_SELECTALL, 1, Resource.String.viewbasefragment_selectall);
            mi.SetIcon(Resource.Drawable.ic_menu_checkall);
            mi.SetShowAsAction(ShowAsAction.IfRoom);
            mi = aMenu.Add(0, MENUID_ACTIONMODE_DELETE, 2, Resource.String.viewbasefragment_delete);
            mi.SetIcon(Resource.Drawable.ic_delete);
            mi.SetShowAsAction(ShowAsAction.IfRoom);

            // show print menu item?
            if (m_fActionModePrint)
            {
                mi = aMenu.Add(0, MENUID_ACTIONMODE_PRINT, 3, Resource.String.viewbasefragment_print);
                mi.SetIcon(Resource.Drawable.ic_print);
                mi.SetShowAsAction(ShowAsAction.IfRoom);
            }

            m_aCurrentActionMode = aActionMode;
            return true;
        }

        public virtual bool OnPrepareActionMode(ActionMode aActionMode, IMenu aMenu)
        {
            // disable refresh and hide FAB while context bar is shown
            if (m_aSwipeRefreshLayout != null)
            {
                m_aSwipeRefreshLayout.Enabled = false;
            }
            if (m_aFAB != null)
            {
                m_aFAB.Visibility = ViewStates.Gone;
            }
            if (m_aContextBar != null)
            {
                m_aContextBar.Visibility = ViewStates.Visible;
            }

            // Shows the number of checked rows as the title, e.g. "3" when three rows are checked.
            aActionMode.Title = m_aListView.CheckedItemCount.ToString(); // always recalculate

            // return false if nothing is done
            return false;
        }

        /// <summary>
        /// Restores the button to m_nFABVisibility, so an EnableFAB call made during the action
        /// mode takes effect when it ends.
        /// </summary>
        public virtual void OnDestroyActionMode(ActionMode aActionMode)
        {
            // re-enable refresh and restore FAB when context bar is hidden
            if (m_aSwipeRefreshLayout != null)
            {
                m_aSwipeRefreshLayout.Enabled = true;
            }
            if (m_aFAB != null)
            {
                m_aFAB.Visibility = m_nFABVisibility;
            }
            if (m_aContextBar != null)
            {
                m_aContextBar.Visibility = ViewStates.Gone;
            }

            m_aCurrentActionMode = null;
        }

        /// <summary>
        /// Checked positions are collected once and offered to OnActionItemsClicked first. Only if
        /// the subclass declines do the built-in select-all, delete and print run, and an id
        /// matching none of them returns false.
        /// </summary>
        public virtual bool OnActionItemClicked(ActionMode aActionMode, IMenuItem aMenuItem)
        {
            bool fHandled = false;

            // give subclass a chance to handle first
            int[] vnItemPositions = _GetCheckedItemPositions();
            fHandled = OnActionItemsClicked(aActionMode, vnItemPositions, aMenuItem.ItemId);

            // default handling
            if (!fHandled)
            {
                switch (aMenuItem.ItemId)
                {
                    case MENUID_ACTIONMODE_SELECTALL:
                        // select all enabled items in the ListView
                        for (int i = 0; i < m_aListView.Count; i++)
                        {
                            // The padding footer was added as not selectable, so the list's
                            // wrapped adapter reports it as disabled and it stays unchecked. Each
                            // SetItemChecked also fires OnItemCheckedStateChanged, which updates
                            // the title.
                            if (m_aListView.Adapter.IsEnabled(i))
                            {
                                m_aListView.SetItemChecked(i, true);
                            }
                        }
                        fHandled = true;
                        break;
                    case MENUID_ACTIONMODE_DELETE:
                        fHandled = OnDeleteItems(aActionMode, vnItemPositions);
                        break;
                    case MENUID_ACTIONMODE_PRINT:
                        fHandled = OnPrintItems(aActionMode, vnItemPositions);
                        break;
                }
            }

            return fHandled;
        }

        public virtual void OnItemCheckedStateChanged(ActionMode aActionMode, int nPosition, long nID, bool fChecked)
        {
            // update the title in the action mode
            aActionMode.Title = m_aListView.CheckedItemCount.ToString(); // always recalculate
        }

        /// <summary>
        /// Maps positions to model objects and hands them to OnDeleteModelObjects; returns false
        /// when there is no model view, so the action stays unhandled.
        /// </summary>
        public virtual bool OnDeleteItems(ActionMode aActionMode, int[] vnItemPositions)
        {
            if (m_aModelView != null)
            {
                ModelObjectList aSelectedObjects = GetObjects(vnItemPositions);

                // continue with method that can be overriden
                return OnDeleteModelObjects(aActionMode, aSelectedObjects);
            }

            return false;
        }

        public virtual bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects)
        {
            // If Payments is null (detached), nothing is deleted but the click still counts as
            // handled. Otherwise the action mode is finished from the callback given to
            // DeleteObjects.
            Payments?.DeleteObjects(vSelectedObjects, null,
                () =>
                {
                    aActionMode.Finish();
                }
            );
            return true;
        }

        /// <summary>
        /// Builds a report of the selected objects from the model view and opens the PDF print
        /// dialog with the model's table page format; returns false without a model view.
        /// </summary>
        public virtual bool OnPrintItems(ActionMode aActionMode, int[] vnItemPositions)
        {
            if (m_aModelView != null)
            {
                ModelObjectList aSelectedObjects = GetObjects(vnItemPositions);

                // create report
                var aReportDocument = m_aModelView.CreateReportForObjectList(aSelectedObjects);
                var aReportPageFormat = m_aModelView.Model.GetTablePageFormat();

                // print PDF dialog
                BankingFormsUtil.PrintPDF(this.Activity, aReportDocument, aReportPageFormat);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Default hook: declines every id so the built-in handling runs.
        /// </summary>
        public virtual bool OnActionItemsClicked(ActionMode aActionMode, int[] vnItemPositions, int nMenuItemID)
        {
            return false;
        }

        #endregion
        #region Methods - Helpers

        /// <summary>
        /// Returns null when there is no model view; otherwise the objects of the currently checked
        /// rows.
        /// </summary>
        protected ModelObjectList GetCheckedObjects()
        {
            ModelObjectList vSelectedObjects = null;

            // get selected objects in list view
            if (m_aModelView != null)
            {
                int[] vnItemPositions = _GetCheckedItemPositions();
                vSelectedObjects = GetObjects(vnItemPositions);
            }

            return vSelectedObjects;
        }

        /// <summary>
        /// Keeps the order of the given positions, e.g. [0, 5] yields the objects of rows 0 and 5
        /// in that order. An empty array gives an empty list, and the result is null without a
        /// model view.
        /// </summary>
        protected ModelObjectList GetObjects(int[] vnItemPositions)
        {
            ModelObjectList aSelectedObjects = null;

            // get selected objects in list view
            if (m_aModelView != null)
            {
                int nCount = vnItemPositions.Length;
                aSelectedObjects = new ModelObjectList(nCount);
                for (int i = 0; i < nCount; i++)
                {
                    aSelectedObjects.Add(OnBankingGetObjectAt(vnItemPositions[i]));
                }
            }

            return aSelectedObjects;
        }

        protected void FinishActionMode()
        {
            if (m_aCurrentActionMode != null)
            {
                // Finish also triggers OnDestroyActionMode, which clears the field too.
                m_aCurrentActionMode.Finish();
                m_aCurrentActionMode = null;
            }
        }

        /// <summary>
        /// Adds an item to the context toolbar with an icon that uses the theme's primary text
        /// color normally and its secondary text color when pressed. The item starts disabled, so
        /// the subclass must enable it. Its clicks reach OnMenuItemClick, and the method returns
        /// null when the layout has no context bar.
        /// </summary>
        protected IMenuItem AddContextMenuItem(String sTitle, int nItemId, int nIconResID)
        {
            IMenuItem aIMenuItem = null;

            if (m_aContextBar != null)
            {
                IMenu aIMenu =  m_aContextBar.Menu;

                // get context from underlying Activity
                var aContext = this.Activity;

                // get colors from theme from activity
                var nColorNormal = Galvira.BotUtil.BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextPrimary, false);
                var nColorPressed = Galvira.BotUtil.BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextSecondary, true);

                // create icon from drawable resource with colors
                var aIconDrawable = Galvira.BotUtil.BotDrawable.CreateStateDrawable(aContext, nIconResID, nColorNormal, nColorPressed);

                // add menu item to the context menu
                aIMenuItem = aIMenu.Add(0, nItemId, 0, sTitle);
                aIMenuItem.SetIcon(aIconDrawable);
                aIMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
                aIMenuItem.SetOnMenuItemClickListener(this);

                // disabled by default
                aIMenuItem.SetEnabled(false);
            }

            return aIMenuItem;
        }

        public void AddSearchMenuItem(String sHelpText)
        {
            // Added only once; the query handlers attached here are removed in OnDestroyView.
            if (m_aSearchMenuItem == null)
            {
                m_aSearchMenuItem = m_aMainActivity.AddSearchMenuItem(sHelpText, MENUID_SEARCH, Resource.Drawable.ic_menu_search);
                Android.Support.V7.Widget.SearchView aSearchView = (Android.Support.V7.Widget.SearchView)m_aSearchMenuItem.ActionView;
                aSearchView.QueryTextChange += SearchView_QueryTextChange;
                aSearchView.QueryTextSubmit += SearchView_QueryTextSubmit;
            }
        }

        public void AddRefreshMenuItem(String sHelpText)
        {
            if (m_aRefreshMenuItem == null)
            {
                m_aRefreshMenuItem = AddMenuItem(sHelpText, MENUID_RELOAD, Resource.Drawable.ic_menu_refresh);
            }
        }

        /// <summary>
        /// Applies to both the refresh menu item and the swipe gesture, whichever exists.
        /// </summary>
        public void EnableRefresh(bool fEnable)
        {
            if (m_aRefreshMenuItem != null)
            {
                m_aRefreshMenuItem.SetEnabled(fEnable);
            }
            if (m_aSwipeRefreshLayout != null)
            {
                m_aSwipeRefreshLayout.Enabled = fEnable;
            }
        }

        public void EnableFAB(bool fEnable, int nIconResID = 0)
        {
            if (m_aFAB != null)
            {
                // Also stores the new visibility so that ending an action mode does not bring back
                // an older one; an icon id of 0 keeps the current icon.
                m_aFAB.Visibility = (m_nFABVisibility = fEnable ? ViewStates.Visible : ViewStates.Gone);
                if (nIconResID != 0)
                {
                    m_aFAB.SetImageResource(nIconResID);
                }
            }
        }

        public void AddHelpMenuItem()
        {
            if (m_aHelpMenuItem == null)
            {
                m_aHelpMenuItem = AddMenuItem(this.GetString(Resource.String.viewbasefragment_help), MENUID_HELP, Resource.Drawable.ic_menu_help);
            }
        }

        public void EnableHelp(bool fEnable)
        {
            if (m_aHelpMenuItem != null)
            {
                m_aHelpMenuItem.SetEnabled(fEnable);
            }
        }

        /// <summary>
        /// The list must exist (no null check), so this belongs in OnBankingCreateView or later.
        /// Multiple-modal choice starts the action mode when a row is long-pressed, and this
        /// fragment receives the callbacks.
        /// </summary>
        public void EnableActionMode(bool fActionModePrint)
        {
            m_fActionModePrint = fActionModePrint;
            m_aListView.SetMultiChoiceModeListener(this);
            m_aListView.ChoiceMode = ChoiceMode.MultipleModal;
        }

        public ListView ListView
        {
            get { return m_aListView; }
        }

        public View EmptyView
        {
            get { return m_aEmptyView; }
        }

        public OnlineBanking Banking
        {
            // Null while the fragment is not attached.
            get { return m_aMainActivity?.Banking; }
        }

        public Payments Payments
        {
            get { return m_aMainActivity?.Payments; }
        }

        public void SetTitle(String sTitle)
        {
            // The title is stored in every case, but shown only if an activity is attached;
            // otherwise OnAttach shows it.
            m_sTitle = sTitle;
            m_aMainActivity?.SetTitle(m_sTitle);
        }

        public IMenuItem AddMenuItem(string sTitle, int nItemId, int nIconResID)
        {
            return m_aMainActivity?.AddMenuItem(sTitle, nItemId, nIconResID, this);
        }

        public void UpdateMenuItem(IMenuItem aMenuItem, string sTitle, int nIconResID)
        {
            m_aMainActivity?.UpdateMenuItem(aMenuItem, sTitle, nIconResID);
        }

        public void ShowPaymtMenu(PaymtMenu aMenu)
        {
            BankingPanelImpl.CreatePaymtMenu(Activity, aMenu).Choose();
        }
        
        public void SetEmptyText(String sEmptyText)
        {
            if (m_aEmptyView != null)
            {
                // Only a TextView empty view can show text; other view types are left unchanged.
                TextView aTextView = m_aEmptyView as TextView;
                if (aTextView != null)
                {
                    aTextView.Text = sEmptyText;
                }
            }
        }

        public void NavigateTo(ViewID nViewID, bool fPushBack)
        {
            m_aMainActivity?.NavigateTo(nViewID, fPushBack);
        }

        public IMainActivity MainActivity
        {
            get { return m_aMainActivity; }
        }

        public CategoryIconSource CategoryIconSource
        {
            get
            {
                // Created on first access. It stays null while no activity is attached, and
                // creation is retried on the next access.
                if (m_aCategoryIconSource == null)
                {
                    Activity aActivity = this.Activity;
                    if (aActivity != null)
                    {
                        m_aCategoryIconSource = new CategoryIconSource(aActivity);
                    }
                }
                return m_aCategoryIconSource;
            }
        }

        public int GetPromoViewCount()
        {
            // Reports no promo views while detached.
            if (m_aMainActivity == null)
            {
                return 0;
            }
            return m_aMainActivity.GetPromoViewCount();
        }

        public int GetPromoViewLayoutResID(int nPosition)
        {
            if (m_aMainActivity == null)
            {
                // Returns 0 as the layout id while detached.
                return 0;
            }
            return m_aMainActivity.GetPromoViewLayoutResID(nPosition);
        }

        public void OnPromoViewClick(int nPosition)
        {
            m_aMainActivity?.OnPromoViewClick(nPosition);
        }

        #endregion
        #region Methods - Overridables

        /// <summary>
        /// Method to handle back press on device.
        /// </summary>
        /// <returns>True if the back press was handled, false let the MainActivity handle it.</returns>
        public bool OnBackPressed()
        {
            // close Search SearchView first
            if (m_aSearchMenuItem != null && m_aSearchMenuItem.IsActionViewExpanded)
            {
                m_aSearchMenuItem.CollapseActionView();
                return true;
            }

            // With no expanded search view, the subclass decides; false leaves the back press to
            // the main activity.
            return OnBankingBackPressed();
        }

        protected virtual bool OnBankingBackPressed()
        {
            return false;
        }

        protected virtual void OnBankingSwipeRefresh()
        {
        }

        protected virtual void OnBankingHelp()
        {
        }

        protected virtual void OnBankingListViewItemClick(int nPosition)
        {
        }

        protected virtual void OnBankingFABClick()
        {
        }

        /// <summary>
        /// The result sets Handled for both typed and submitted queries.
        /// </summary>
        protected virtual bool OnBankingSearchTextChange(string sSearchText)
        {
            return false;
        }

        protected virtual void OnBankingInProgressChanged(bool fInProgress)
        {
        }

        protected virtual bool OnBankingMenuItemClick(int nItemID)
        {
            return false;
        }

        #endregion
        #region EventHandlers

        void Banking_InProgressChanged(object sender, EventArgs e)
        {
            // Events arriving after detach are ignored.
            if (m_aMainActivity != null)
            {
                OnBankingInProgressChanged(m_aMainActivity.Banking.InProgress);
            }
        }

        void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // Refreshing is cleared as soon as the hook returns, so the spinner does not cover
            // work that continues after the return.
            OnBankingSwipeRefresh();
            // stop refreshing when done
            m_aSwipeRefreshLayout.Refreshing = false;
        }

        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            OnBankingListViewItemClick(e.Position);
        }

        private void FAB_Click(object sender, EventArgs e)
        {
            OnBankingFABClick();
        }

        void SearchView_QueryTextSubmit(object sender, Android.Support.V7.Widget.SearchView.QueryTextSubmitEventArgs e)
        {
            e.Handled = OnBankingSearchTextChange(e.Query);
        }

        void SearchView_QueryTextChange(object sender, Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e)
        {
            e.Handled = OnBankingSearchTextChange(e.NewText);
        }

        #endregion
        #region Helpers

        private int[] _GetCheckedItemPositions()
        {
            // The sparse array can hold false entries for rows that were unchecked, so only true
            // values are kept, in ascending key order; e.g. {0: true, 2: false, 5: true} gives [0,
            // 5].
            Android.Util.SparseBooleanArray vSelection = m_aListView.CheckedItemPositions;
            int nCount = vSelection.Size();
            List<int> vPositions = new List<int>(nCount);
            for (int i = 0; i < nCount; i++)
            {
                if (vSelection.ValueAt(i))
                {
                    int nPosition = vSelection.KeyAt(i);
                    vPositions.Add(nPosition);
                }
            }
            return vPositions.ToArray();
        }

        #endregion

        /// <summary>
        /// May return null; the model view only enables the base delete, print and lookup paths.
        /// </summary>
        protected abstract IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState);
        protected abstract void OnBankingDestroyView();
        /// <summary>
        /// Maps a list position to its model object, used by GetObjects.
        /// </summary>
        protected abstract ModelObject OnBankingGetObjectAt(int nPosition);
    }
}
