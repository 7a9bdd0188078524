/*
 * Shows an account statement as a searchable, filterable list whose entries can be opened, added,
 * deleted and given a category from an icon in each row. The constructor gives the AcctStmtView a
 * new AcctStmtFilter, hooks the view's Changed event and its send/receive command, and picks the
 * row layout depending on whether the model has any categories. The floating action button, the
 * filter menu item and clicks on prefix rows lead to check-all, a new entry or the filter panel.
 * The filter panel edits the same filter object the view holds. SetupTabPage must run before
 * RefreshTab, since RefreshTab uses the filter menu item it adds, and Dispose removes that item
 * again.
 */
using System;
using System.Text;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Google.Android.Material.FloatingActionButton;

using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.BotUtil;
using Galvira.Forms;
using Galvira.BotBanking.ListAdapters;
using AcctStmtView = Galvira.BankingViews.AcctStmtView;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
    //==============================================
    //       ViewAcctTabStmt Class
    //==============================================

    //==============================================
    // ViewAcctTabStmt Class
    internal class ViewAcctTabStmt : ViewAcctTabBase
    {
        // Public Methods
        
        //----------------------------------------------
        // ViewAcctTabStmt Constructor (2)
        // Creates a new tab base.
        
        public ViewAcctTabStmt(ViewAcct aViewAcct) : 
                base(aViewAcct, ViewID.Stmt)
        {
            m_aModelView = new AcctStmtView(ModelSession.Singleton.Model);
            // Each tab gets its own AcctStmtFilter, and _ShowFilterPanel later edits this same
            // object through m_aModelView.Filter.
            m_aModelView.Filter = new AcctStmtFilter(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;
			m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
			m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;
			
			bool fHasCategories = false;

			// Both conditions must hold for the icon layout: a null or empty category set selects
			// the layout without icons.
			if (m_aModelView.Model.Categories != null && !m_aModelView.Model.Categories.IsEmpty)
                fHasCategories = true;
            
            int nLayoutResID = fHasCategories ? Resource.Layout.viewacct_stmtlistitem : Resource.Layout.viewacct_stmtnoiconlistitem;

			// The adapter receives the icon source and _OnCategoryIconClick, so a row's category
			// icon can open the category picker.
			m_aAdapter = new ViewAcctStmtListAdapter(m_aModelView, CategoryIconSource, _OnCategoryIconClick, nLayoutResID, m_aModelView.ListFlags);
            m_aAdapter.SetItems(m_aModelView.GetObjects());
        }

        //----------------------------------------------
        // Dispose
        // Clean up any resources being used.

        public override void Dispose()
        {
		    if (m_aModelView != null)
		    {
				// Handlers are removed before disposal so the disposed view and command keep no
				// reference to this tab; nulled fields make a repeated Dispose skip these blocks.
				m_aModelView.Changed -= ModelView_Changed;
				m_aModelView.Dispose();
			   m_aModelView = null;
		   }

		   if (m_aSendReceiveCommand != null)
		   {
				m_aSendReceiveCommand.EnabledChanged -= SendReceiveCommand_EnabledChanged;
				m_aSendReceiveCommand.Dispose();
			   m_aSendReceiveCommand = null;
		   }
		  
		   m_aAdapter = null;

           // The filter item exists only if SetupTabPage ran; removing it keeps the ViewAcct menu
           // from showing it after the tab is gone.
           if (m_aFilterMenuItem != null)
           {
                this.ViewAcct.RemoveTabPageMenuItem(m_aFilterMenuItem);
                m_aFilterMenuItem = null;
           }

            base.Dispose();
        }

        // ViewAcctTabBase Abstract Overrides

        //----------------------------------------------
        // Adapter

        public override BaseAdapter Adapter
        {
            get  {  return m_aAdapter;  }
        }
        
        //----------------------------------------------
        // EnableSearch

        public override bool EnableSearch
        {
            get  {  return true;  }
        }
        
        //----------------------------------------------
        // SendReceiveEnable

        public override bool SendReceiveEnable
        {
            // Reads the command without a null check, so it is only valid before Dispose.
            get  {  return m_aSendReceiveCommand.Enabled;  }
        }
        
        //----------------------------------------------
        // SendReceiveName

        public override string SendReceiveName
        {
            get  {  return m_aSendReceiveCommand.Name;  }
        }

        //----------------------------------------------
        // ModelView

        public override IModelObjectView ModelView
        {
            get  {  return m_aModelView;  }
        }

        //----------------------------------------------
        // SetupFAB (1)
        // Set up the appropriate floating action button (if any) for this tab.
        
        public override void SetupFAB(FloatingActionButton aFAB)
        {
            // Check-all takes precedence: when it is enabled, the button shows the double-check
            // icon even if new entries are also supported. When neither is available, the button
            // is hidden.
            if (m_aModelView.EnableCheckAll)
            {
                aFAB.Visibility = ViewStates.Visible;
                aFAB.SetImageResource(Resource.Drawable.ic_menu_doublecheck);
            }

            else if (m_aModelView.SupportsNewStmtEntry)
            {
                aFAB.Visibility = ViewStates.Visible;
                aFAB.SetImageResource(Resource.Drawable.ic_add);
            }

            else
                aFAB.Visibility = ViewStates.Gone;
        }

        //----------------------------------------------
        // FABClick
        
        public override void FABClick()
        {
            // Tests the conditions in the same order as SetupFAB, so the action always matches the
            // icon shown.
            if (m_aModelView.EnableCheckAll)
                m_aModelView.CheckAll();

            else if (m_aModelView.SupportsNewStmtEntry)
                Add();
        }
        
        //----------------------------------------------
        // Add (2)
        
        public override void Add()
        {
            // A null entry from the view means nothing is opened.
            AcctStmtEntry aStmtEntry = m_aModelView.NewStmtEntry();
            
            if (aStmtEntry != null)
                this.MainActivity.Payments.NewPaymt(aStmtEntry);              
        }

        //----------------------------------------------
        // SendReceive
        
        public override void SendReceive()
        {
            if (m_aSendReceiveCommand.Enabled)
				m_aSendReceiveCommand.Execute();
        }

        //----------------------------------------------
        // GetListItem

        public override ModelObject GetListItem(int nPosition)
        {
            return m_aAdapter.GetPaymtAt(nPosition);
        }

        //----------------------------------------------
        // ListItemClick
        
        public override void ListItemClick(int nPosition)
        {
            Paymt aPaymt = m_aAdapter.GetPaymtAt(nPosition);
            
            if (aPaymt != null)
            {
                // The cast requires every payment row from this adapter to be an AcctStmtEntry.
                // The entry opens in edit mode together with the view's whole object list.
                AcctStmtEntry aStmtEntry = (AcctStmtEntry)aPaymt;
                
                this.MainActivity.Payments.ShowStmtEntry(aStmtEntry, FormMode.Edit, m_aModelView.GetObjects());
            }
            
            else
            {
                // Rows without a payment are told apart by their prefix type. Types 3 and above
                // open the filter panel, and lower types are ignored.
                int nPrefixType = m_aAdapter.GetPrefixTypeAt(nPosition);
			
			    if (nPrefixType >= 3)
				    _ShowFilterPanel();
            }
        }

        //----------------------------------------------
        // DeleteItems

        public override void DeleteItems(ModelObjectList vObjectList)
        {
            this.MainActivity.Payments.DeleteStmtEntries(vObjectList, null);
        }
        
        // Overrideables

        //----------------------------------------------
        // SetupTabPage
        
        public override void SetupTabPage()
        {
            // The filter item carries FilterMenuItemId and a filter icon, so MenuItemClick can
            // match it.
            m_aFilterMenuItem = this.ViewAcct.AddTabPageMenuItem(Activity.GetString(Resource.String.viewaccttabstmt_filtermenuitem),
                    FilterMenuItemId, Resource.Drawable.ic_menu_filter);
        }
        
        //----------------------------------------------
        // RefreshTab
        
        internal override void RefreshTab(bool fSelected)
        {
           // The filter item is visible only while this tab is selected, and it must have been
           // created by SetupTabPage.
           m_aFilterMenuItem.SetVisible(fSelected);
            
            base.RefreshTab(fSelected);
        }
        
        //----------------------------------------------
        // MenuItemClick
        
        public override void MenuItemClick(int nItemId)
        {
            // Ids other than FilterMenuItemId go to the base class.
            if (nItemId == FilterMenuItemId)
            {
                _ShowFilterPanel();
            }

            else
                base.MenuItemClick(nItemId);
        }
        
        //----------------------------------------------
        // SearchTextChange
        
        public override bool SearchTextChange(string sSearchText)
        {
            // Each text change restarts the view's search with the new text, passing false as the
            // second argument, and the method always returns true.
            m_aModelView.StartSearch(sSearchText, false);
            return true;
        }
    
        // Internal Methods
        
        //----------------------------------------------
        // _OnCategoryIconClick
        
        private void _OnCategoryIconClick(View aIconView, AcctStmtEntry aStmtEntry)
        {
		    // The picker lists the model's categories together with the NotAssigned pseudo
		    // category and the entry's suggested category, and it preselects the entry's current
		    // user category.
		    CategoryPickerDialog.Show(aIconView.Context, ModelSession.Singleton.Model.Categories.GetCategories(PseudoCategories.NotAssigned, aStmtEntry.SuggestCategory()),
		            CategoryIconSource, aStmtEntry.UserCategory,
		            delegate(object sender, CategorySelectedEventArgs e)
		            {
						// The category is set on the entry in place, so NotifyDataSetChanged is
						// needed to redraw the rows without reloading the items.
						aStmtEntry.SelectCategory(e.Category);
						m_aAdapter.NotifyDataSetChanged();
		            });
        }
        
        //----------------------------------------------
        // _ShowFilterPanel

        private void _ShowFilterPanel()
		{
		    // The panel edits m_aModelView.Filter, which is the filter created in the constructor.
		    FilterPanel aFilterPanel = new FilterPanel(m_aModelView.Model);
			FormActivity.ShowForm(Activity, 0, aFilterPanel, m_aModelView.Filter);
		}
		
        // ModelView_Changed
        
        private void ModelView_Changed(object sender, EventArgs e)
        {
            // Reloads the adapter from the view's current objects, then refreshes the tab page
            // context.
            m_aAdapter.SetItems(m_aModelView.GetObjects());
            this.ViewAcct.RefreshTabPageContext();
        }
        
		//----------------------------------------------
		// SendReceiveCommand_EnabledChanged
		
		private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e)
		{
		    // Only the tab page context is refreshed; the list items stay unchanged.
		    this.ViewAcct.RefreshTabPageContext();
		}
        
        // Private Members
        
        private const int FilterMenuItemId = 2;

        private AcctStmtView m_aModelView = null;
		private ICommand m_aSendReceiveCommand = null;
        private ViewAcctStmtListAdapter m_aAdapter = null;
        /// <summary>
        /// Created by SetupTabPage and removed in Dispose; it is null before setup and after
        /// disposal.
        /// </summary>
        private Android.Views.IMenuItem m_aFilterMenuItem = null;
    }
}
