/*
 * Lists an account's statement entries in a tab that supports filtering, search, a floating action
 * button and picking a category for each entry. The constructor sets a new AcctStmtFilter on the
 * AcctStmtView and hooks the view's Changed event and the command's EnabledChanged event. It picks
 * a row layout with or without category icons, depending on whether the model has any categories,
 * and then seeds the adapter. SetupTabPage adds a filter menu item. RefreshTab shows that item
 * only while the tab is selected, and Dispose removes it from the ViewAcct. The filter panel opens
 * from that menu item or from tapping certain header or footer rows. A category icon tap opens a
 * picker whose callback stores the chosen category and marks the entry as read.
 */
using System;

using Android.Views;

using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.Banking
    {
    /// <summary>
    /// Manages a list view of AcctStmtEntry objects, and provides related
    /// menu commands, for a ViewAcct instance.
    /// </summary>
    class ViewAcctTabStmt: ViewAcctTabBase
        {
        #region ViewAcctTabStmt members

        /// <summary>
        /// Initializes an instance of the ViewAcctTabStmt class.
        /// </summary>
        /// <param name="aViewAcct">
        /// The ViewAcct instance containing this instance.
        /// </param>
        public ViewAcctTabStmt (ViewAcct aViewAcct) :
            base (aViewAcct, ViewID.Statement)
            {
            m_aModelView = new AcctStmtView (ModelSession.Singleton.Model);
            // The filter is set before the first GetObjects call, which seeds the adapter.
            m_aModelView.Filter = new AcctStmtFilter (ModelSession.Singleton.Model);
            m_aModelView.Changed += ModelView_Changed;

            // The command is bound to the main activity's Banking object. Its enabled state feeds
            // SendReceiveEnable and triggers tab context refreshes.
            m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand (aViewAcct.MainActivity.Banking);
            m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

            bool fShowIcons = false;
            // Icons are shown only when Categories exists and holds at least one category; a null
            // or empty set selects the layout without icons.
            if (m_aModelView.Model.Categories != null &&
                !m_aModelView.Model.Categories.IsEmpty)
                {
                fShowIcons = true;
                }
            int nLayoutResource = fShowIcons ? Resource.Layout.viewacct_stmtlistitem : Resource.Layout.viewacct_stmtnoiconlistitem;
            // The adapter receives the icon source and _OnCategoryIconClick, so a tap on a row's
            // icon comes back to this tab with that row's entry.
            m_aAdapter = new ViewAcctStmtListAdapter (m_aModelView, CategoryIconSource, _OnCategoryIconClick, nLayoutResource, m_aModelView.ListFlags);
            m_aAdapter.SetItems (m_aModelView.GetObjects ());
            }
        private
        void ModelView_Changed (object sender, EventArgs e)
            {
            // A view change rebuilds the adapter's items and refreshes the container's tab
            // context.
            m_aAdapter.SetItems (m_aModelView.GetObjects ());
            ViewAcct.RefreshTabPageContext ();
            }
        private
        void SendReceiveCommand_EnabledChanged (object sender, EventArgs e)
            {
            ViewAcct.RefreshTabPageContext ();
            }
        public
        override
        void Dispose ()
            {
            if (m_aModelView != null)
                {
                m_aModelView.Changed -= ModelView_Changed;
                m_aModelView.Dispose ();
                m_aModelView = null;
                }

            if (m_aSendReceiveCommand != null)
                {
                m_aSendReceiveCommand.EnabledChanged -= SendReceiveCommand_EnabledChanged;
                m_aSendReceiveCommand.Dispose ();
                m_aSendReceiveCommand = null;
                }

            m_aAdapter = null;

            // The filter item exists only after SetupTabPage has run. Removing it from the
            // ViewAcct keeps a disposed tab's item out of the shared menu.
            if (m_aFilterMenuItem != null)
                {
                ViewAcct.RemoveTabPageMenuItem (m_aFilterMenuItem);
                m_aFilterMenuItem = null;
                }

            base.Dispose ();
            }

        #endregion // ViewAcctTabStmt members

        #region ViewAcctTabBase members

        public override
        Android.Widget.BaseAdapter Adapter
            {
            get
                {
                return m_aAdapter;
                }
            }

        public override
        bool EnableSearch
            {
            get
                {
                // Search is offered on this tab; the text arrives through SearchTextChange.
                return true;
                }
            }

        public override
        bool SendReceiveEnable
            {
            get
                {
                return m_aSendReceiveCommand.Enabled;
                }
            }
        public override
        string SendReceiveName
            {
            get
                {
                return m_aSendReceiveCommand.Name;
                }
            }

        public override
        IModelObjectView ModelView
            {
            get
                {
                return m_aModelView;
                }
            }

        public override
        void SetupFAB (Android.Support.Design.Widget.FloatingActionButton aFAB)
            {
            // EnableCheckAll takes precedence. When both conditions hold, the button shows the
            // double-check icon, and when neither holds, the button is hidden.
            if (m_aModelView.EnableCheckAll)
                {
                aFAB.Visibility = Android.Views.ViewStates.Visible;
                aFAB.SetImageResource (Resource.Drawable.ic_menu_doublecheck);
                return;
                }
            if (m_aModelView.SupportsNewStmtEntry)
                {
                aFAB.Visibility = Android.Views.ViewStates.Visible;
                aFAB.SetImageResource (Resource.Drawable.ic_add);
                return;
                }
            aFAB.Visibility = Android.Views.ViewStates.Gone;
            }
        public override
        void FABClick ()
            {
            // The checks run in the same order as in SetupFAB, so a click does what the button's
            // icon shows.
            if (m_aModelView.EnableCheckAll)
                {
                m_aModelView.CheckAll();
                }
            else if (m_aModelView.SupportsNewStmtEntry)
                {
                Add ();
                }
            }

        public override
        void Add ()
            {
            // NewStmtEntry can return null, in which case no payment form opens.
            AcctStmtEntry aStmtEntry = m_aModelView.NewStmtEntry ();
            if (aStmtEntry != null)
                {
                MainActivity.Payments.NewPaymt (aStmtEntry);
                }
            }

        public override
        void SendReceive ()
            {
            if (m_aSendReceiveCommand.Enabled)
                {
                m_aSendReceiveCommand.Execute ();
                }
            }

        public override
        ModelObject GetListItem (int nPosition)
            {
            return m_aAdapter.GetPaymtAt (nPosition);
            }
        public override
        void ListItemClick (int nPosition)
            {
            Paymt aPaymt = m_aAdapter.GetPaymtAt (nPosition);
            if (aPaymt != null)
                {
                // A non-null row item is cast to AcctStmtEntry and opened in Details mode together
                // with the view's current object list.
                AcctStmtEntry aStmtEntry = (AcctStmtEntry)aPaymt;
                MainActivity.Payments.ShowStmtEntry (aStmtEntry, FormMode.Details, m_aModelView.GetObjects ());
                }
            else
                {
                // Header or Footer
                if (m_aAdapter.GetPrefixTypeAt (nPosition) >= 3)
                    {
                    _ShowFilterPanel ();
                    }
                }
            }
        public override
        void DeleteItems (ModelObjectList vObjectList)
            {
            MainActivity.Payments.DeleteStmtEntries (vObjectList, null);
            }
        public override
        void SetupTabPage ()
            {
            // The menu item uses IdFilter as its id, which is the id MenuItemClick matches.
            // RefreshTab uses this field, so SetupTabPage must run before RefreshTab.
            m_aFilterMenuItem = 
                ViewAcct.AddTabPageMenuItem
                    (Activity.GetString (Resource.String.viewaccttabstmt_filtermenuitem), IdFilter, Resource.Drawable.ic_menu_filter);
            }
        internal
        override
        void RefreshTab (bool fSelected)
            {
            // The filter item is visible only while this tab is selected.
            m_aFilterMenuItem.SetVisible (fSelected);
            base.RefreshTab (fSelected);
            }
        public override
        void MenuItemClick (int nItemId)
            {
            if (nItemId == IdFilter)
                {
                _ShowFilterPanel ();
                }
            else
                {
                // Any id other than IdFilter is passed to the base handling.
                base.MenuItemClick (nItemId);
                }
            }
        public override
        bool SearchTextChange (string sSearchText)
            {
            // Every text change starts a search on the view with false as the second argument, and
            // the method always reports the change as handled.
            m_aModelView.StartSearch (sSearchText, false);
            return true;
            }

        private
        void _ShowFilterPanel ()
            {
            FilterPanel aPanel = new FilterPanel (m_aModelView.Model);
            // The panel is opened through FormActivity with request code 0 in New mode, and it is
            // given the view's Filter object.
            FormActivity.ShowForm (Activity, 0, aPanel, m_aModelView.Filter, FormMode.New);
            }

        private
        void _OnCategoryIconClick (View aIconView, AcctStmtEntry aStmtEntry)
            {
            CategoryPickerDialog.Show
                (
                aIconView.Context,
                ModelSession.Singleton.Model.Categories.GetCategories (PseudoCategories.SupportsDNL, aStmtEntry.SuggestedCategory),
                CategoryIconSource,
                aStmtEntry.UserCategory,
                (sender, e) =>
                    {
                    // Both changes are made between BeginUpdate and EndUpdate.
                    // NotifyDataSetChanged then redraws the list so the new category icon appears.
                    aStmtEntry.BeginUpdate ();
                    aStmtEntry.UserCategory = e.CategoryFullName;
                    aStmtEntry.ReadStatus = true;
                    aStmtEntry.EndUpdate ();
                    m_aAdapter.NotifyDataSetChanged ();
                    }
                );
            }

        #endregion ViewAcctTabBase members

        #region Member data

        /// <summary>
        /// The menu item id that SetupTabPage assigns and MenuItemClick checks.
        /// </summary>
        const int           IdFilter = 2;

        AcctStmtView        m_aModelView;
        ICommand            m_aSendReceiveCommand;
        ViewAcctStmtListAdapter m_aAdapter;
        Android.Views.IMenuItem m_aFilterMenuItem;

        #endregion // Member data
        }
    }
