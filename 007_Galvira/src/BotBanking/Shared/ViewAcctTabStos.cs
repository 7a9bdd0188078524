/*
 * Shows an account's standing orders as a list tab and forwards the tab's actions to the main
 * activity's payments object. The constructor builds the model view, subscribes to its Changed
 * event and to the send/receive command's EnabledChanged event, and fills the adapter with the
 * view's objects. Each model change refills the adapter and refreshes the tab page context.
 * Dispose unsubscribes, disposes and nulls the model view and the command, so the tab must not be
 * used afterwards.
 */
using System;

using Android.Widget;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.BotBanking.ListAdapters;
using Galvira.FinModel;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
    internal class ViewAcctTabStos : ViewAcctTabBase
    {
        #region Constructor

        /// <summary>
        /// The order matters: the command and the adapter are both taken from the model view, so it
        /// has to exist first.
        /// </summary>
        public ViewAcctTabStos(ViewAcct aViewAcct) : base(aViewAcct, ViewID.StandingOrdersSend)
        {
            m_aModelView = new AcctStosView(ModelSession.Singleton.Model);
            m_aModelView.Changed += new EventHandler<EventArgs>(ModelView_Changed);

            m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
            m_aSendReceiveCommand.EnabledChanged += new EventHandler(SendReceiveCommand_EnabledChanged);

            m_aAdapter = new ViewAcctStosListAdapter(m_aModelView);
            m_aAdapter.SetItems(m_aModelView.GetObjects());
        }

        #endregion

        #region Event Handlers

        private void ModelView_Changed(object sender, EventArgs e)
        {
            // The adapter is refilled before the context is refreshed, so anything the refresh
            // reads from the list sees the new items.
            m_aAdapter.SetItems(m_aModelView.GetObjects());
            ViewAcct.RefreshTabPageContext();
        }

        private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e)
        {
            // Only the command's enabled state changed, so the list is left as it is and just the
            // page context is refreshed.
            ViewAcct.RefreshTabPageContext();
        }

        #endregion

        #region Implemenation of IDisposable

        public override void Dispose()
        {
            if (m_aModelView != null)
            {
                // Removing a newly built delegate works because delegates compare equal when they
                // have the same target and method.
                m_aModelView.Changed -= new EventHandler<EventArgs>(ModelView_Changed);
                m_aModelView.Dispose();
                m_aModelView = null;
            }

            if (m_aSendReceiveCommand != null)
            {
                m_aSendReceiveCommand.EnabledChanged -= new EventHandler(SendReceiveCommand_EnabledChanged);
                m_aSendReceiveCommand.Dispose();
                m_aSendReceiveCommand = null;
            }

            // The adapter is only released here, not disposed.
            m_aAdapter = null;
            base.Dispose();
        }

        #endregion

        #region Implementation of ViewAcctTabBase

        public override BaseAdapter Adapter
        {
            get { return m_aAdapter; }
        }

        public override bool SendReceiveEnable
        {
            get { return m_aSendReceiveCommand.Enabled; }
        }

        public override string SendReceiveName
        {
            get { return m_aSendReceiveCommand.Name; }
        }

        public override bool EnableAdd
        {
            get { return true; }
        }

        public override bool EnableHelp
        {
            get { return true; }
        }

        public override IModelObjectView ModelView
        {
            get { return m_aModelView; }
        }

        public override void Add()
        {
            // create a new standing order
            PaymtMenu aMenu = PaymtMenu.CreateStandingOrdersNewMenu(MainActivity.Payments);
            BotUtil.BotMenu aBotMenu = BankingPanelImpl.CreatePaymtMenu(Activity, aMenu);
            aBotMenu.Choose();
        }

        public override void SendReceive()
        {
            // Execute runs only while the command reports Enabled; otherwise the call does
            // nothing.
            if (m_aSendReceiveCommand.Enabled)
                m_aSendReceiveCommand.Execute();
        }

        public override void Help()
        {
            MainActivity.Payments.ShowPaymtIconHelp(m_aModelView.ViewID, m_aModelView.GetPossiblePaymtIcons());
        }

        public override ModelObject GetListItem(int nPosition)
        {
            return m_aAdapter.GetPaymtAt(nPosition);
        }

        public override void ListItemClick(int nPosition)
        {
            // The cast expects every item in this adapter to be an AcctSto; any other type throws
            // InvalidCastException.
            AcctSto aAcctSto = (AcctSto)m_aAdapter.GetPaymtAt(nPosition);
            MainActivity.Payments.ShowPaymt(aAcctSto);
        }

        public override void DeleteItems(ModelObjectList vObjectList)
        {
            MainActivity.Payments.DeleteStandingOrders(vObjectList, null);
        }

        #endregion

        #region Data

        AcctStosView m_aModelView;
        ICommand m_aSendReceiveCommand;

        ViewAcctStosListAdapter m_aAdapter;

        #endregion
    }
}
