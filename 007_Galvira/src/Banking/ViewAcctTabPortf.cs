/*
 * Lists an account's portfolio items in a tab and forwards the tab's commands for them. The
 * constructor wires an AcctPortfView to a list adapter the same way the other account tabs do, and
 * also passes the view's ListFlags to the adapter. A model change refills the adapter and
 * refreshes the ViewAcct's tab context, and so does a change in the send/receive command's enabled
 * state. Add is offered only when the view reports offline accounts, and it opens a new item in
 * Details mode. A row tap is dispatched on the adapter's row view type. GetTotalValue sums the
 * current values of the selected items in a requested currency.
 */
using System;

using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.Banking
    {
    /// <summary>
    /// Manages a list view of AcctPortfItems, and provides related menu commands,
    /// for a ViewAcct instance.
    /// </summary>
    class ViewAcctTabPortf: ViewAcctTabBase
        {
        #region ViewAcctTabPortf members

        /// <summary>
        /// Initializes an instance of the ViewAcctTabPortf class.
        /// </summary>
        /// <param name="aViewAcct">
        /// The ViewAcct instance containing this instance.
        /// </param>
        public ViewAcctTabPortf (ViewAcct aViewAcct) :
            base (aViewAcct, ViewID.Portfolio)
            {
            m_aModelView = new AcctPortfView (ModelSession.Singleton.Model);
            m_aModelView.Changed += ModelView_Changed;

            // The command is bound to the main activity's Banking object. Its EnabledChanged event
            // is subscribed on the next line and unsubscribed in Dispose.
            m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand (aViewAcct.MainActivity.Banking);
            m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

            // The view's ListFlags are passed so the adapter builds its rows the way the view
            // specifies.
            m_aAdapter = new ViewAcctPortfListAdapter (m_aModelView, m_aModelView.ListFlags);
            m_aAdapter.SetItems (m_aModelView.GetObjects ());
            }
        private
        void ModelView_Changed (object sender, EventArgs e)
            {
            // The adapter's list is replaced in full, not merged, and then the container refreshes
            // its tab context.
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
            // Each handler is detached before its object is disposed, and the field is then nulled
            // so a repeated Dispose skips these blocks.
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

            // The adapter is only released because this tab attached no handlers to it.
            m_aAdapter = null;

            base.Dispose ();
            }

        #endregion // ViewAcctTabPortf members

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
                // Unlike the payment tabs, adding is allowed only when the view reports offline
                // accounts.
                return m_aModelView.HaveOfflineAccts;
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
            // The new item is created by the model view and then opened in Details mode through
            // the payments handler.
            AcctPortfItem aPortfItem = m_aModelView.NewPortfItem ();
            MainActivity.Payments.ShowPortfItem (aPortfItem, FormMode.Details);
            }

        public override
        void SendReceive ()
            {
            // A call while the command is disabled does nothing.
            if (m_aSendReceiveCommand.Enabled)
                {
                m_aSendReceiveCommand.Execute ();
                }
            }

        public override
        ModelObject GetListItem (int nPosition)
            {
            // The returned item may be null; ListItemClick checks for null before using it.
            return m_aAdapter.GetPortfItemAt (nPosition);
            }
        public override
        void ListItemClick (int nPosition)
            {
            // The action depends on the adapter's view type for the row. Type 0 opens the
            // portfolio item and type 3 opens the analysis form. Any other type matches no case,
            // so the tap does nothing.
            int nItemType = m_aAdapter.GetItemViewType (nPosition);
            switch (nItemType)
                {
            case 0:
                AcctPortfItem aPortfItem = m_aAdapter.GetPortfItemAt (nPosition);
                if (aPortfItem != null)
                    {
                    MainActivity.Payments.ShowPortfItem (aPortfItem, FormMode.Details);
                    }
                break;

            case 3:
                // The analysis form exists only when the OEM proxy implements IOEMValnoRiaForms; if
                // it does not, the tap does nothing.
                var aOEMValnoRiaForms = ModelOEM.OEMProxy as IOEMValnoRiaForms;
                // The form is shown with MainActivity.Payments, so that must be non-null as well
                // as the OEM interface.
                if (aOEMValnoRiaForms != null && MainActivity.Payments != null)
                    {
                    aOEMValnoRiaForms.ShowDepotanalyseForm (MainActivity.Payments);
                    }
                break;
                }
            }
        public override
        void DeleteItems (ModelObjectList vObjectList)
            {
            // The selection is handed over with null as the second argument.
            MainActivity.Payments.DeletePortfItems (vObjectList, null);
            }
        public override
        decimal GetTotalValue (ModelObjectList vObjectList, string sCurrencyCode)
            {
            // A null or empty list yields a total of 0.
            decimal fTotalValue = 0;
            if (vObjectList != null)
                {
                // Total the account values for all selected items
                using (System.Collections.Generic.IEnumerator<ModelObject> aENum = vObjectList.GetEnumerator ())
                    {
                    while (aENum.MoveNext())
                        {
                        // The cast requires every selected object to be an AcctPortfItem; any
                        // other type throws InvalidCastException.
                        var aPortfItem = (AcctPortfItem)aENum.Current;
                        // Each item gives its own current value in sCurrencyCode. For example,
                        // items worth 100 and 250 in that currency give a total of 350.
                        fTotalValue += aPortfItem.ValueCurrentInCurrency (sCurrencyCode);
                        }
                    }
                }
            return fTotalValue;
            }

        #endregion ViewAcctTabBase members

        #region Member data

        AcctPortfView           m_aModelView;
        ICommand                m_aSendReceiveCommand;
        ViewAcctPortfListAdapter   m_aAdapter;

        #endregion // Member data
        }
    }
