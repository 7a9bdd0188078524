/*
 * Lists an account's payments in a tab that supports adding, deleting, icon help and a toggle for
 * showing reconciled payments. The constructor wires an AcctPaymtsView to a
 * ViewAcctPaymtListAdapter and to the view's send/receive command. Changed and EnabledChanged
 * events flow back through private handlers into an adapter reload and a ViewAcct refresh.
 * SetupTabPage must run before RefreshTab or MenuItemClick, because both use the menu item it
 * creates. Dispose unhooks the handlers, disposes the view and the command, and removes that menu
 * item from the ViewAcct.
 */
using System;
using System.Text;

using Android.Content;
using Android.Views;
using Android.Widget;
using Google.Android.Material.FloatingActionButton;

using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.BotUtil;
using Galvira.BotBanking.ListAdapters;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
    //==============================================
    //       ViewAcctTabPaymts Class
    //==============================================

    //==============================================
    // ViewAcctTabPaymts Class
    internal class ViewAcctTabPaymts : ViewAcctTabBase
    {
        // Public Methods
        
        //----------------------------------------------
        // ViewAcctTabPaymts Constructor (2)
        // Creates a new tab base.
        
        public ViewAcctTabPaymts(ViewAcct aViewAcct) : 
                base(aViewAcct, ViewID.Paymts)
        {
            m_aModelView = new AcctPaymtsView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;
			// The command is obtained from the view using the main activity's banking object, and
			// this tab disposes of it in Dispose.
			m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
			m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

			m_aAdapter = new ViewAcctPaymtListAdapter(m_aModelView);
            m_aAdapter.SetItems(m_aModelView.GetObjects());
        }
        
        //----------------------------------------------
        // Dispose
        // Clean up any resources being used.

        public override void Dispose()
        {
		    if (m_aModelView != null)
		    {
				// Unhooking before disposal keeps the disposed view from calling back into this
				// tab; nulling the fields makes repeated Dispose calls skip the work.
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

           // The menu item exists only if SetupTabPage ran. Removing it keeps the ViewAcct menu
           // from holding an entry for a disposed tab.
           if (m_aShowReconciledMenuItem != null)
           {
                this.ViewAcct.RemoveTabPageMenuItem(m_aShowReconciledMenuItem);
                m_aShowReconciledMenuItem = null;
           }

            base.Dispose();
        }
        
        //----------------------------------------------
        // SetupTabPage
        
        public override void SetupTabPage()
        {
            // The item is added with ShowReconciledItemId so MenuItemClick can recognise it, and
            // its check mark starts from the view's current ShowReconciled setting.
            m_aShowReconciledMenuItem = this.ViewAcct.AddTabPageMenuItem(Activity.GetString(Resource.String.viewpaymts_showreconciled),
                    ShowReconciledItemId, 0);
            m_aShowReconciledMenuItem.SetCheckable(true);
            m_aShowReconciledMenuItem.SetChecked(m_aModelView.ShowReconciled);
        }
        
        //----------------------------------------------
        // RefreshTab
        
        internal override void RefreshTab(bool fSelected)
        {
            // The menu item is visible only while this tab is selected. The field is dereferenced
            // here, so SetupTabPage must have been called first.
            m_aShowReconciledMenuItem.SetVisible(fSelected);
            
            base.RefreshTab(fSelected);
        }
        
        //----------------------------------------------
        // MenuItemClick
        
        public override void MenuItemClick(int nItemId)
        {
            // Ids other than ShowReconciledItemId are passed on to the base class.
            if (nItemId == ShowReconciledItemId)
            {
                // Toggles the view setting first, then copies the new value to the check mark so
                // the two stay equal; for example, false becomes true and the item is shown
                // checked.
                m_aModelView.ShowReconciled = !m_aModelView.ShowReconciled;

                m_aShowReconciledMenuItem.SetChecked(m_aModelView.ShowReconciled);
            }

            else
                base.MenuItemClick(nItemId);
        }

        // ViewAcctTabBase Abstract Overrides

        //----------------------------------------------
        // Adapter

        public override BaseAdapter Adapter
        {
            get  {  return m_aAdapter;  }
        }

        //----------------------------------------------
        // SendReceiveEnable

        public override bool SendReceiveEnable
        {
            get  {  return m_aSendReceiveCommand.Enabled;  }
        }
        
        //----------------------------------------------
        // SendReceiveName

        public override string SendReceiveName
        {
            get  {  return m_aSendReceiveCommand.Name;  }
        }
        
        //----------------------------------------------
        // EnableAdd

        public override bool EnableAdd
        {
            // Adding and icon help are always offered on the payments tab.
            get  {  return true;  }
        }
        
        //----------------------------------------------
        // EnableHelp

        public override bool EnableHelp
        {
            get  {  return true;  }
        }
        
        //----------------------------------------------
        // ModelView

        public override IModelObjectView ModelView
        {
            get  {  return m_aModelView;  }
        }

        //----------------------------------------------
        // Add
        
        public override void Add()
        {
            // Add does not create a payment directly: it builds the new-payment menu from the
            // Payments object and lets the user choose from it.
            PaymtMenu aPaymtMenu = PaymtMenu.CreatePaymentsNewMenu(this.MainActivity.Payments);

            BotMenu aBotMenu = BankingPanelImpl.CreatePaymtMenu(Activity, aPaymtMenu);
            aBotMenu.Choose();
        }

        //----------------------------------------------
        // SendReceive
        
        public override void SendReceive()
        {
            if (m_aSendReceiveCommand.Enabled)
				m_aSendReceiveCommand.Execute();
        }

        //----------------------------------------------
        // Help
        
        public override void Help()
        {
            // The help covers the payment icons this view can show, keyed by the view's ID.
            this.MainActivity.Payments.ShowPaymtIconHelp(m_aModelView.ViewID, m_aModelView.GetPossiblePaymtIcons());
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
            // A null item at the position makes the click do nothing.
            Paymt aPaymt = m_aAdapter.GetPaymtAt(nPosition);

            if (aPaymt != null)
                this.MainActivity.Payments.ShowPaymt(aPaymt);
        }
        
        //----------------------------------------------
        // DeleteItems

        public override void DeleteItems(ModelObjectList vObjectList)
        {
            // Deletion of the whole selection is handed to the Payments object.
            this.MainActivity.Payments.DeletePayments(vObjectList);
        }
        
        // Internal Methods

        //----------------------------------------------
        // ModelView_Changed
        
        private void ModelView_Changed(object sender, EventArgs e)
        {
            // Reloads the adapter items and refreshes the tab page context whenever the view
            // reports a change.
            m_aAdapter.SetItems(m_aModelView.GetObjects());
            this.ViewAcct.RefreshTabPageContext();
        }

        //----------------------------------------------
        // SendReceiveCommand_EnabledChanged
        
        private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e)
        {
            // Only the tab page context is refreshed; the list items are unchanged.
            this.ViewAcct.RefreshTabPageContext();
        }

        // Private Members
        
        private const int ShowReconciledItemId = 32;

        private AcctPaymtsView m_aModelView = null;
		private ICommand m_aSendReceiveCommand = null;
        private ViewAcctPaymtListAdapter m_aAdapter = null;
        /// <summary>
        /// Created by SetupTabPage and removed again in Dispose; it is null before setup and after
        /// disposal.
        /// </summary>
        private Android.Views.IMenuItem m_aShowReconciledMenuItem = null;
    }
}
