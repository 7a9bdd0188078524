using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Galvira.Printing;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    // ---- AcctView class declaration ----------------------------------------

	/// <summary>
	/// The AcctView class subscribes to various kinds of view information as provided 
    /// by multiple accounts. Account related views are derived from this class.
	/// </summary>
    public abstract class AcctView<TModelObject> : ModelObjectView<TModelObject> where TModelObject : ModelObject
    {
        // ---- Fields --------------------------------

        private ModelSession m_aModelSession;
        /// <summary>
        /// Snapshot of the accounts whose collections or change events were hooked; non-null only
        /// while subscribed, so unsubscribing walks exactly the accounts that were hooked rather
        /// than the current selection.
        /// </summary>
        private Acct[] m_vSubscribedAccts;
        private ExchangeRates m_vExchangeRates;
        private OnlineSendReceiveFlags m_nSendRecvFlags;
        private string m_sSendRecvCaption;

        // ---- Constructor and destructor ------------

        protected AcctView(Model aModel, ViewID nViewID, OnlineSendReceiveFlags nSendRecvFlags, string sSendRecvCaption)
			: base(aModel, nViewID)
		{
            m_nSendRecvFlags = nSendRecvFlags;
            m_sSendRecvCaption = sSendRecvCaption;

            m_aModelSession = ModelSession.Singleton;
            m_aModelSession.SelectedAcctsChanged += ModelSession_SelectedAcctsChanged;
            m_vExchangeRates = aModel.ExchangeRates;
            m_vExchangeRates.Changed += ExchangeRates_Changed;

            // Subscribes through the virtual OnGetCollection while the derived constructor has not
            // yet run, so overrides must not rely on fields set in a derived constructor.
            _SubscribeAccts();
        }

		/// <summary>
		/// This is invoked to release all references.
		/// </summary>
		public override void Dispose()
		{
			// Null when the accounts were never subscribed or were already released, which keeps a
			// second Dispose from walking a missing array.
			if (m_vSubscribedAccts != null)
			{
				_UnsubscribeAccts();
			}

            if (m_aModelSession != null)
            {
                m_aModelSession.SelectedAcctsChanged -= ModelSession_SelectedAcctsChanged;
                m_aModelSession = null;
            }
            if (m_vExchangeRates != null)
            {
                m_vExchangeRates.Changed -= ExchangeRates_Changed;
                m_vExchangeRates = null;
            }

			base.Dispose();
		}

        /// <summary>
        /// Gets the ISO 4217 three-letter code for the accounts currency.
        /// </summary>
        public string CurrencyCode
        {
            get { return m_aModelSession.CurrencyCode; }
        }

        /// <summary>
        /// Gets the account types of the current session selection.
        /// </summary>
        public AcctTypes AcctTypes
        {
            get { return m_aModelSession.SelectedAcctTypes; }
        }

        /// <summary>
        /// Gets the number of active accounts being viewed.
        /// </summary>
        public int AcctCount
        {
            get { return m_aModelSession.SelectedAcctCount; }
        }

        /// <summary>
        /// Returns only the selected accounts that this view can fetch online for its flags; an
        /// empty array, never null, when none qualify.
        /// </summary>
        public Acct[] GetSendReceiveAccts()
        {
            Acct[] vSelectedAccts = SelectedAccts;
            List<Acct> vAccts = new List<Acct>(vSelectedAccts.Length);
            foreach (Acct aAcct in vSelectedAccts)
            {
                OnlineContact aContact = aAcct.Contact;
                if (OnSupportsSendReceive(aContact, aAcct))
                {
                    vAccts.Add(aAcct);
                }
            }
            return vAccts.ToArray();
        }

        public bool SendReceive(OnlineBanking aBanking)
        {
            if (aBanking == null)
            {
                return false;
            }
            // Both SendReceive and the command's enabled state come from this same list, so a view
            // with no capable accounts neither starts nor offers a transfer.
            Acct[] vSendRecvAccts = GetSendReceiveAccts();
            if (vSendRecvAccts == null || vSendRecvAccts.Length == 0)
            {
                return false;
            }
            // True only when the banking call returned a result; a null result counts as not
            // started.
            return (aBanking.SendReceive(vSendRecvAccts, m_nSendRecvFlags) != null);
        }

        public ICommand GetSendReceiveCommand(OnlineBanking aOnlineBanking)
        {
            return new SendReceiveCommand(this, aOnlineBanking);
        }

        private class SendReceiveCommand : Command
        {
            private AcctView<TModelObject> m_aThis;
            private OnlineBanking m_aOnlineBanking;

            public SendReceiveCommand(AcctView<TModelObject> aThis, OnlineBanking aOnlineBanking)
                : base(Txt.Get("AcctView_SendReceiveName"), aThis.m_sSendRecvCaption)
            {
                m_aThis = aThis;
                m_aOnlineBanking = aOnlineBanking;
                
                // The command listens to the view and to the banking object so that its enabled
                // state follows selection changes and the start or end of a transfer.
                m_aThis.Changed += This_Changed;
                m_aOnlineBanking.InProgressChanged += OnlineBanking_InProgressChanged;

                // Set once at construction; afterwards it is only recalculated when one of the two
                // events fires.
                Enabled = _DetermineEnabled();
            }

            /// <summary>
            /// Detaches from both sources so that a disposed command no longer keeps the view or
            /// the banking object hooked, and those no longer call into it.
            /// </summary>
            protected override void Dispose(bool fDisposing)
            {
                if (m_aThis != null)
                {
                    m_aThis.Changed -= This_Changed;
                    m_aThis = null;
                }

                if (m_aOnlineBanking != null)
                {
                    m_aOnlineBanking.InProgressChanged -= OnlineBanking_InProgressChanged;
                    m_aOnlineBanking = null;
                }

                base.Dispose(fDisposing);
            }

            protected override bool OnExecute()
            {
                bool fDidIt = m_aThis.SendReceive(m_aOnlineBanking);
                return fDidIt;
            }

            private void This_Changed(object sender, EventArgs e)
            {
                Enabled = _DetermineEnabled();
            }

            private void OnlineBanking_InProgressChanged(object sender, EventArgs e)
            {
                Enabled = _DetermineEnabled();
            }

            private bool _DetermineEnabled()
            {
                // Banking in progress -> disabled
                if (m_aOnlineBanking.InProgress)
                {
                    return false;
                }
                // Send/recv possible accounts present -> enabled
                Acct[] vAccts = m_aThis.GetSendReceiveAccts();
                bool fEnabled = (vAccts.Length > 0);
                return fEnabled;
            }
        }

        /// <summary>
        /// Gets total Account Balances in given Currency for entries up to Date 
        /// </summary>
        public decimal GetTotalEntryBalance(DateTime tDate, String sCurrency)
        {
            // Get all selected accts
            Acct[] vAccts = SelectedAccts;
            if (vAccts == null || vAccts.Length == 0)
            {
                // decimal.MinValue stands for "no balance available", both here and for single
                // accounts below; callers must test for it before treating the result as an
                // amount.
                return decimal.MinValue; // no accounts
            }

            // Add up account balances, converted to target currency
            decimal nTotalBalance = new decimal();
            foreach (Acct aAcct in vAccts)
            {
                // determine balance of each account and convert to the desired currency
                decimal nValue = OnGetBalance(aAcct, tDate);
                // Accounts reporting decimal.MinValue are skipped, so the total covers only
                // accounts that have a balance; when all are skipped the result is 0, not
                // MinValue.
                if (nValue > decimal.MinValue) // exclude balances that are not available
                {
                    nTotalBalance += GetAcctValueInCurrency(aAcct, nValue, sCurrency);
                }
            }
            return nTotalBalance;
        }

        /// <summary>
        /// convert balance of acct to sCurrency and return the balance
        /// </summary>
        public decimal GetAcctValueInCurrency(Acct aAcct, decimal nValue, String sCurrency)
        {
            // A zero amount and an amount already in the target currency skip the rate lookup and
            // come back unchanged.
            if (nValue != decimal.Zero && aAcct.CurrencyCode != sCurrency)
            {
                nValue = Model.ExchangeRates.Convert(aAcct.CurrencyCode, sCurrency, nValue);
            }
            return nValue;
        }

        // ---------------- Subscription handling ---------------------

        void ModelSession_SelectedAcctsChanged(object sender, ModelSessionSelectionChangeEventArgs e)
        {
            // The view may already be disposed when a queued selection event arrives;
            // m_aModelSession is null from then on.
            if (m_aModelSession == null)
            {
                return;
            }

            // Did selected accounts change?
            if (e.Change.HasFlag(ModelSessionSelectionChange.AcctSelection))
            {
                // The old subscriptions must be removed before SelectedAccts is read again;
                // otherwise handlers stay attached to accounts that are no longer selected.
                if (m_vSubscribedAccts != null)
                {
                    _UnsubscribeAccts();
                }
                _SubscribeAccts();
                // The table layout depends on the selected account types, so it is reloaded before
                // the rows are refreshed.
                RefreshTableLayout();
                Refresh(e);
            }
        }

        void ExchangeRates_Changed(object sender, EventArgs e)
        {
            foreach (Acct aAcct in SelectedAccts)
            {
                // A refresh is needed only when some selected account is converted or valued
                // through rates: a foreign currency, or an assets or portfolio account. One match
                // is enough, so the loop stops there.
                if (aAcct.CurrencyCode != ModelRegionInfo.DefaultCurrencyCode || aAcct.AcctType == AcctTypes.Assets || aAcct.AcctType == AcctTypes.Portfolio)
                {
                    Refresh(e);
                    break;
                }
            }
        }

        void AcctCollection_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }

        void AcctCollection_CollectionChanged(object sender, ModelCollectionChangedEventArgs e)
        {
            // Check if new objects were added
            if (e.Change.HasFlag(ModelCollectionChange.ObjectsAdded))
            {
                OnScrollToNewest(EventArgs.Empty);
            }
        }

        void Acct_Changed(object sender, EventArgs e)
        {
            Refresh(e);
        }

        // ---------------- Data provider implementation ---------------------

        /// <summary>
        /// Provides the objects of all selected accounts.
        /// </summary>
        protected override void OnProvideObjects(List<TModelObject> vObjects)
        {
            // Get objects from all selected accts one after the other.
            // Call OnFilterObject() to do extra validation if necessary.
            foreach (Acct aAcct in SelectedAccts)
            {
                // Accounts with no collection for this view contribute no rows; for those the
                // subscription watches the account itself instead.
                ModelCollection aCollection = OnGetCollection(aAcct);
                if (aCollection != null)
                {
                    foreach (TModelObject aObject in aCollection)
                    {
                        if (OnFilterObject(aObject))
                        {
                            vObjects.Add(aObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Is called after the objects were provided to determine the status line.
        /// </summary>
        protected override void OnProvideStatus(ICollection<TModelObject> vObjects, out string sStatusLabel, out decimal nStatusValue, out string sStatusCurrency)
        {
            sStatusCurrency = m_aModelSession.CurrencyCode;
            // With no supported account selected, the status has no label and a zero value, and
            // OnGetStatus is never called.
            if (SelectedAccts.Length == 0)
            {
                sStatusLabel = null;
                nStatusValue = new decimal(0);
                return;
            }
            OnGetStatus(vObjects, sStatusCurrency, out sStatusLabel, out nStatusValue);
        }

        /// <summary>
        /// Provides a TableLayout object that depends only on the active account session types.
        /// </summary>
        protected override TableLayout OnLoadTableLayout(ViewID nViewID)
        {
            return TableLayout.Load(nViewID, AcctTypes);
        }

        protected override ModelDocument OnCreateReportDocument()
        {
            return Model.CreateReportDocument(ViewID, m_aModelSession.SingleAcct);
        }

        /// <summary>
        /// Is called from GetTotalEntryBalance() to determine the provided date's entry balance of a given account.
        /// </summary>
		protected virtual decimal OnGetBalance(Acct aAcct, DateTime tDate)
        {
            // Today and later dates use the projected future balance; past dates use the booked
            // entry balance.
            if (tDate >= DateTime.Today)
            {
                return aAcct.FutureBalance(tDate);
            }
            return aAcct.EntryBalance(tDate);
        }

        /// <summary>
        /// Is invoked when the online service contact determines send/recv capabilities.
        /// This can be subclassed to implement specific conditions.
        /// </summary>
        protected virtual bool OnSupportsSendReceive(OnlineContact aContact, Acct aAcct)
        {
            if (aContact == null || aAcct == null)
            {
                return false;
            }
            // The account qualifies as soon as the contact supports any one kind of data that this
            // view's flags request.
            if (((m_nSendRecvFlags & OnlineSendReceiveFlags.Balance) != 0) && aContact.SupportsBalance(aAcct))
            {
                return true;
            }
            if (((m_nSendRecvFlags & OnlineSendReceiveFlags.Statement) != 0) && aContact.SupportsStatement(aAcct))
            {
                return true;
            }
            if (((m_nSendRecvFlags & OnlineSendReceiveFlags.StandingOrders) != 0) && aContact.SupportsStandingOrders(aAcct))
            {
                return true;
            }
            if (((m_nSendRecvFlags & OnlineSendReceiveFlags.PostdatedRemitts) != 0) && aContact.SupportsPostdatedRemitts(aAcct))
            {
                return true;
            }
            if (((m_nSendRecvFlags & OnlineSendReceiveFlags.Portfolio) != 0) && aContact.SupportsPortfolio(aAcct))
            {
                return true;
            }
            if (((m_nSendRecvFlags & OnlineSendReceiveFlags.Assets) != 0) && aContact.SupportsAssets(aAcct))
            {
                return true;
            }
            if (((m_nSendRecvFlags & OnlineSendReceiveFlags.PayChecks) != 0) && aContact.SupportsPayChecks(aAcct))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Default method accepts every object. Can be overridden to do extra checks 
        /// when providing objects in OnProvideObjects() for each object found.
        /// No subclassing is needed if no further filtering is required.
        /// </summary>
        protected virtual bool OnFilterObject(TModelObject aObject)
        {
            return true;
        }

        /// <summary>
        /// This must be an abstract method to support all different collection types.
        /// </summary>
        protected abstract ModelCollection OnGetCollection(Acct aAcct);

        /// <summary>
        /// This must be an abstract method to support all different status message types.
        /// </summary>
        protected abstract void OnGetStatus(ICollection<TModelObject> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue);

        /// <summary>
        /// Subscribe to relevant changes of selected accts.
        /// </summary>
        private void _SubscribeAccts()
        {
            // This must be the same per-account branch as in _UnsubscribeAccts: each account gets
            // either the collection handlers or Acct_Changed, never both, and the removal has to
            // mirror it.
            m_vSubscribedAccts = SelectedAccts;
            if (m_vSubscribedAccts != null)
            {
                foreach (Acct aAcct in m_vSubscribedAccts)
                {
                    ModelCollection aCollection = OnGetCollection(aAcct);
                    if (aCollection != null)
                    {
                        aCollection.Changed += AcctCollection_Changed;
                        aCollection.CollectionChanged += AcctCollection_CollectionChanged;
                    }
                    else
                    {
                        aAcct.Changed += Acct_Changed;
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribe changes of selected accts.
        /// </summary>
        private void _UnsubscribeAccts()
        {
            foreach (Acct aAcct in m_vSubscribedAccts)
            {
                // Calls OnGetCollection again rather than reusing stored collections, so it must
                // return the same collection for an account as it did at subscribe time, or the
                // handlers stay attached.
                ModelCollection aCollection = OnGetCollection(aAcct);
                if (aCollection != null)
                {
                    aCollection.Changed -= AcctCollection_Changed;
                    aCollection.CollectionChanged -= AcctCollection_CollectionChanged;
                }
                else
                {
                    aAcct.Changed -= Acct_Changed;
                }
            }
            // Cleared so that a later Dispose or a further selection change does not unsubscribe
            // twice.
            m_vSubscribedAccts = null;
        }

        public override int UnreadCount
        {
            get
            {
                int nUnreadCount = 0;
                foreach (Acct aAcct in SelectedAccts)
                {
                    ModelCollection aCollection = OnGetCollection(aAcct);
                    if (aCollection != null)
                    {
                        nUnreadCount += aCollection.UnreadCount;
                    }
                }
                return nUnreadCount;
            }
        }

        public override void CheckAll()
        {
            foreach (Acct aAcct in SelectedAccts)
            {
                ModelCollection aCollection = OnGetCollection(aAcct);
                if (aCollection != null)
                {
                    aCollection.CheckAll();
                }
            }
        }

        public override bool EnableCheckAll
        {
            get
            {
                foreach (Acct aAcct in SelectedAccts)
                {
                    ModelCollection aCollection = OnGetCollection(aAcct);
                    if (aCollection != null && aCollection.EnableCheckAll)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the model session that provides the account selection.
        /// </summary>
        protected ModelSession Session
        {
            get { return m_aModelSession; }
        }

        // ---------------- Accessing accounts ---------------------

        /// <summary>
        /// Gets all selected accounts that support this view.
        /// </summary>
        public Acct[] SelectedAccts
        {
            get
            {
                Acct[] vAllSelectedAccts = m_aModelSession.SelectedAccts;
                List<Acct> vSelectedAccts = new List<Acct>();
                foreach (Acct aAcct in vAllSelectedAccts)
                {
                    // add to list of selected accts only if it supports the current view
                    if ((aAcct.SupportedViews & ViewID) != 0)
                    {
                        vSelectedAccts.Add(aAcct);
                    }
                }
                return vSelectedAccts.ToArray();
            }
        }

        /// <summary>
        /// Provides first account of SelectedAccts.
        /// </summary>
        public Acct FirstAcct
        {
            get
            {
                Acct[] vSelectedAccts = SelectedAccts;
                if (vSelectedAccts != null && vSelectedAccts.Length > 0)
                {
                    return vSelectedAccts[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Provides a single account if only one was selected, otherwise null.
        /// </summary>
        public Acct SingleAcct
        {
            get
            {
                Acct[] vSelectedAccts = SelectedAccts;
                // Null both for no selection and for several accounts; only exactly one yields an
                // account.
                if (vSelectedAccts != null && vSelectedAccts.Length == 1)
                {
                    return vSelectedAccts[0];
                }
                return null;
            }
        }
    }
}
