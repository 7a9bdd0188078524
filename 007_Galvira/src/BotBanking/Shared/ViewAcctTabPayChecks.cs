/*
 * Shows an account's pay checks as a read-only list tab. The constructor creates an
 * AcctPayChecksView over the session model, takes the view's send/receive command, and loads the
 * view's objects into a PaymtListAdapter. When the view raises Changed, the adapter is reloaded
 * and the owning ViewAcct refreshes its tab page context. A change in the command's enabled state
 * triggers only that refresh. Dispose unhooks both handlers before disposing the view and the
 * command, and the properties that read the command assume Dispose has not run yet.
 */
using System;

using Android.Widget;

using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BotBanking.ListAdapters;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
    //==============================================
    //       ViewAcctTabPayChecks Class
    //==============================================

    //==============================================
    // ViewAcctTabPayChecks Class
    internal class ViewAcctTabPayChecks : ViewAcctTabBase
    {
        // Public Methods
        
        //----------------------------------------------
        // ViewAcctTabPayChecks Constructor (2)
        // Creates a new tab base.
        
        public ViewAcctTabPayChecks(ViewAcct aViewAcct) : 
                base(aViewAcct, ViewID.PayChecks)
        {
            m_aModelView = new AcctPayChecksView(ModelSession.Singleton.Model);
            // Every later Changed event from the view reloads the adapter through
            // ModelView_Changed.
            m_aModelView.Changed += ModelView_Changed;

            m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
            m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

            // Send/receive is offered both through pull-to-refresh and through a menu item, so the
            // two flags are combined with a bitwise OR.
            this.SendReceiveOption = SendReceiveOptions.PullToRefresh | SendReceiveOptions.MenuItem;

            m_aAdapter = new PaymtListAdapter(m_aModelView, 0, true, false);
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
                // reference back to this tab; setting the fields to null makes a second Dispose
                // call skip these blocks.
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
            // Reads the command without a null check, so it is only valid between construction and
            // Dispose.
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
            // Pay checks cannot be added from this tab, and Add below does nothing.
            get  {  return false;  }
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
        }

        //----------------------------------------------
        // SendReceive
        
        public override void SendReceive()
        {
            // The Enabled check stops a pull-to-refresh or menu request from running the command
            // while it is disabled.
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
            // The as cast yields null for a null item or for an item that is not an AcctPayCheck,
            // and the click is then ignored.
            AcctPayCheck aPayCheck = m_aAdapter.GetPaymtAt(nPosition) as AcctPayCheck;

            if (aPayCheck != null)
                this.MainActivity.Payments.ShowPayCheck(aPayCheck);
        }

        //----------------------------------------------
        // GetTotalValue
        
        public override decimal GetTotalValue(ModelObjectList vObjectList, string sCurrencyCode)
        {
            // Sums each pay check's value converted to sCurrencyCode, and a null list gives 0. The
            // typed foreach casts every element, so the list must hold only AcctPayCheck objects.
            // For example, checks worth 1200.00 and 350.50 in the requested currency total
            // 1550.50.
            decimal nTotal = 0;

            if (vObjectList != null)
            {
                foreach (AcctPayCheck aPayCheck in vObjectList)
                    nTotal = nTotal + aPayCheck.DecValueInCurrency(sCurrencyCode);
            }

            return nTotal;
        }

        // Internal Methods

        //----------------------------------------------
        // ModelView_Changed
        
        private void ModelView_Changed(object sender, EventArgs e)
        {
            // Rebuilds the adapter from the view's current objects, then lets the ViewAcct refresh
            // its tab page context.
            m_aAdapter.SetItems(m_aModelView.GetObjects());
            this.ViewAcct.RefreshTabPageContext();
        }

        //----------------------------------------------
        // SendReceiveCommand_EnabledChanged
        
        private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e)
        {
            // Only the tab page context is refreshed here; the list items stay as they are.
            this.ViewAcct.RefreshTabPageContext();
        }
        
        // Private Members

		private AcctPayChecksView m_aModelView = null;
		private ICommand m_aSendReceiveCommand = null;
        private PaymtListAdapter m_aAdapter = null;
    }

}
