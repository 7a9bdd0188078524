/*
 * Presents an account's portfolio items in a tab backed by an AcctPortfView and a
 * ViewAcctPortfListAdapter that takes its list flags from the view. The view's Changed event
 * reloads the adapter and refreshes the owning ViewAcct. The send/receive command's EnabledChanged
 * event refreshes the ViewAcct only. New items are created by the view and open in an edit form,
 * as do clicked items. Deletions and total values work on lists of AcctPortfItem.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;
using Google.Android.Material.FloatingActionButton;

using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.BotUtil;
using Galvira.BotBanking.ListAdapters;
using AcctPortfView = Galvira.BankingViews.AcctPortfView;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
    //==============================================
    //       ViewAcctTabPortf Class
    //==============================================

    //==============================================
    // ViewAcctTabPortf Class
    internal class ViewAcctTabPortf : ViewAcctTabBase
    {
        // Public Methods
        
        //----------------------------------------------
        // ViewAcctTabPortf Constructor (2)
        // Creates a new tab base.
        
        public ViewAcctTabPortf(ViewAcct aViewAcct) : 
                base(aViewAcct, ViewID.Portf)
        {
            m_aModelView = new AcctPortfView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;
			m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
			m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

			// The adapter receives the view's ListFlags once, at construction.
			m_aAdapter = new ViewAcctPortfListAdapter(m_aModelView, m_aModelView.ListFlags);
            m_aAdapter.SetItems(m_aModelView.GetObjects());
        }
        
        //----------------------------------------------
        // Dispose
        // Clean up any resources being used.

        public override void Dispose()
        {
            if (m_aModelView != null)
            {
                // Handlers are removed before disposal so the disposed view and command cannot
                // call back into this tab; nulled fields make a second Dispose a no-op for these
                // blocks.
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
        // EnableAdd

        public override bool EnableAdd
        {
            // Whether a new item can be added is decided by the view, not fixed by this tab.
            get  {  return m_aModelView.EnableNewButton;  }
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
            // The view creates the new item, which then opens in edit mode through the Payments
            // object.
            AcctPortfItem aPortfItem = m_aModelView.NewPortfItem();

            this.MainActivity.Payments.ShowPortfItem(aPortfItem, FormMode.Edit);
        }

        //----------------------------------------------
        // SendReceive
        
        public override void SendReceive()
        {
            // The Enabled check keeps a refresh or menu request from running a disabled command.
            if (m_aSendReceiveCommand.Enabled)
				m_aSendReceiveCommand.Execute();
        }

        //----------------------------------------------
        // GetListItem

        public override ModelObject GetListItem(int nPosition)
        {
            return m_aAdapter.GetPortfItemAt(nPosition);
        }

        //----------------------------------------------
        // ListItemClick
        
        public override void ListItemClick(int nPosition)
        {
            // Only rows of view type 0 open an item. Rows of any other view type are ignored, and
            // a null item at a type 0 row also does nothing.
            int nViewType = m_aAdapter.GetItemViewType(nPosition);

            if (nViewType == 0)
            {
                AcctPortfItem aPortfItem = m_aAdapter.GetPortfItemAt(nPosition);

                if (aPortfItem != null)
                    this.MainActivity.Payments.ShowPortfItem(aPortfItem, FormMode.Edit);
            }
        }
        
        //----------------------------------------------
        // DeleteItems

        public override void DeleteItems(ModelObjectList vObjectList)
        {
            this.MainActivity.Payments.DeletePortfItems(vObjectList, null);
        }
        
        //----------------------------------------------
        // GetTotalValue
        
        public override decimal GetTotalValue(ModelObjectList vObjectList, string sCurrencyCode)
        {
            // Adds each item's current value in sCurrencyCode, starting from 0, so a null or empty
            // list gives 0. The typed foreach casts every element, so the list must contain only
            // AcctPortfItem objects. For example, items currently worth 500 and 250.75 in that
            // currency total 750.75.
            decimal nTotal = 0;

            if (vObjectList != null)
            {
                foreach (AcctPortfItem aPortfItem in vObjectList)
                    nTotal = nTotal + aPortfItem.ValueCurrentInCurrency(sCurrencyCode);
            }

            return nTotal;
        }

        // Internal Methods

        //----------------------------------------------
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
            // Only the tab page context is refreshed; the list items are unchanged.
            this.ViewAcct.RefreshTabPageContext();
        }
        
        // Private Members
        
        private AcctPortfView m_aModelView = null;
		private ICommand m_aSendReceiveCommand = null;
        private ViewAcctPortfListAdapter m_aAdapter = null;
    }
}
