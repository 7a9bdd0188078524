/*
 * Shows an account's payments in a list tab and sends the tab's commands to the payment handlers
 * on the main activity. The constructor builds an AcctPaymtsView on the session's shared model,
 * gets its send/receive command, and fills a list adapter from the view's objects. Whenever the
 * view raises Changed, the adapter is refilled and the containing ViewAcct refreshes its tab
 * context; the command's EnabledChanged event triggers the same refresh. Dispose detaches both
 * handlers before disposing the view and the command, then nulls the fields, so a second call only
 * reaches the base Dispose.
 */
using System;

using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.Banking
    {
    /// <summary>
    /// Manages a list view of account payments, and related commands, for a ViewAcct instance.
    /// </summary>
    class ViewAcctTabPaymts: ViewAcctTabBase
        {
        #region ViewAcctTabPaymt members

        /// <summary>
        /// Initializes an instance of the ViewAcctTabPaymts class.
        /// </summary>
        /// <param name="aViewAcct">
        /// The ViewAcct instance containing this instance.
        /// </param>
        public ViewAcctTabPaymts (ViewAcct aViewAcct) :
            base (aViewAcct, ViewID.Payment)
            {
            // The view is created first because the send/receive command and the adapter are both
            // built from it.
            m_aModelView = new AcctPaymtsView (ModelSession.Singleton.Model);
            m_aModelView.Changed += ModelView_Changed;

            // The command is obtained through the AcctView<AcctPaymt> type and is bound to the
            // main activity's Banking object.
            m_aSendReceiveCommand = (m_aModelView as AcctView<AcctPaymt>).GetSendReceiveCommand (aViewAcct.MainActivity.Banking);
            // Whether send/receive can run changes what the tab offers, so a change in its enabled
            // state refreshes the container's tab context.
            m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

            m_aAdapter = new ViewAcctPaymtListAdapter (m_aModelView);
            // This seeds the initial list; after this, new items arrive only through
            // ModelView_Changed.
            m_aAdapter.SetItems (m_aModelView.GetObjects ());
            }
        private
        void ModelView_Changed (object sender, EventArgs e)
            {
            // The adapter's whole item set is replaced with the view's current objects. The
            // ViewAcct is then refreshed so its tab context matches the new list.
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
            // Unsubscribing before Dispose keeps the view from calling back into this tab while it
            // is being torn down.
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

            // No handler was attached to the adapter, so it is only released, not disposed.
            m_aAdapter = null;

            base.Dispose ();
            }

        #endregion // ViewAcctTabPaymt members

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
        bool SendReceiveEnable
            {
            get
                {
                // This property is valid only before Dispose, which sets the command field to
                // null.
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
        bool EnableAdd
            {
            get
                {
                // Add and Help are always available on this tab, whatever the account's state.
                return true;
                }
            }

        public override
        bool EnableHelp
            {
            get
                {
                return true;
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
        void Add ()
            {
            // Add does not create a payment itself. It builds the new-payment menu from the
            // payments handler and lets the user choose an entry.
            PaymtMenu aMenu = PaymtMenu.CreatePaymentsNewMenu (MainActivity.Payments);
            BankingPanelImpl.CreatePaymtMenu (Activity, aMenu).Choose ();
            }

        public override
        void SendReceive ()
            {
            // The command runs only while it is enabled; otherwise the call is ignored.
            if (m_aSendReceiveCommand.Enabled)
                {
                m_aSendReceiveCommand.Execute ();
                }
            }

        public override void Help ()
            {
            // Help lists the payment icons this view can display, keyed by the view's ViewID.
            MainActivity.Payments.ShowPaymtIconHelp
                (
                m_aModelView.ViewID,
                m_aModelView.GetPossiblePaymtIcons ()
                );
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
            // A null result at the tapped position is ignored, so no payment form opens.
            if (aPaymt != null)
                {
                MainActivity.Payments.ShowPaymt (aPaymt);
                }
            }
        public override
        void DeleteItems (ModelObjectList vObjectList)
            {
            // The whole selection is passed in one call.
            MainActivity.Payments.DeletePayments (vObjectList);
            }

        #endregion // ViewAcctTabBase members

        #region Member data

        AcctPaymtsView          m_aModelView;
        ICommand                m_aSendReceiveCommand;
        ViewAcctPaymtListAdapter   m_aAdapter;

        #endregion // Member data
        }
    }
