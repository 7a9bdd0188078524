/*
 * Shows the selected accounts' payments with a persisted "show reconciled" switch and a text
 * search, both of which refresh the list when they change. OnFilterObject applies visibility,
 * reconciled state and the search term in that order, and OnSortObjects orders rows by date
 * following the view's descending setting. The view listens to ViewSettings.Changed from
 * construction until Dispose and reloads only when the notice-days setting changes. Its badge
 * counts emphasized payments across all selected accounts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    public class AcctPaymtsView : AcctView<AcctPaymt>
    {
        /// <summary>
        /// Settings key under which the reconciled switch is stored between sessions.
        /// </summary>
        private const string SETTING_ACCTPAYMTSVIEW_SHOWRECINCILED = "AcctPaymtsView_ShowReconciled";
        public AcctPaymtsView(Model aModel)
            : base(aModel, ViewID.Paymts, OnlineSendReceiveFlags.NO_ORDERS_DIRDEB, Txt.Get("AcctPaymtsView_SendReceiveCaption"))
        {
            // Set before subscribing so Dispose knows there is a handler to remove.
            m_fViewSettings = true;
            ViewSettings.Changed += new ViewSettingsChangedEventHandler(ViewSettings_Changed);
            m_fShowReconciled = Settings.GetBoolValue(SETTING_ACCTPAYMTSVIEW_SHOWRECINCILED);
            Refresh(null);
        }
        public override void Dispose()
        {
            // The flag makes a second Dispose skip the unsubscribe.
            if (m_fViewSettings)
            {
                ViewSettings.Changed -= ViewSettings_Changed;
                m_fViewSettings = false;
            }
            base.Dispose();
        }
        public bool ShowReconciled
        {
            get { return m_fShowReconciled; }
            set
            {
                // A repeated assignment of the same value neither writes the setting nor
                // refreshes.
                if (value != m_fShowReconciled)
                {
                    m_fShowReconciled = value;
                    Settings.SetBoolValue(SETTING_ACCTPAYMTSVIEW_SHOWRECINCILED, value);
                    Refresh(null);
                }
            }
        }
        public string TextFilter
        {
            get { return m_sTextFilter; }
            set
            {
                // The comparison uses the trimmed value, so input that differs only in surrounding
                // spaces does not trigger a refresh.
                string sValue = Model.Trim(value);
                if (sValue != m_sTextFilter)
                {
                    m_sTextFilter = sValue;
                    Refresh(null);
                }
            }
        }
        /// <summary>
        /// Order icons appear only with orders enabled; batch icons only with batches enabled, and
        /// the batch order pair also needs orders. With every option on, nine icons are returned.
        /// </summary>
        public PaymtIcon[] GetPossiblePaymtIcons()
        {
            List<PaymtIcon> aPaymtIcons = new List<PaymtIcon>();
            if (!ModelOEM.NoOrders)
            {
                aPaymtIcons.Add(PaymtIcon.OrderPartner);
                aPaymtIcons.Add(PaymtIcon.OrderTransfer);
            }
            aPaymtIcons.Add(PaymtIcon.DateReceived);
            if (!ModelOEM.NoDirDeb)
            {
                aPaymtIcons.Add(PaymtIcon.DirDebReceived);
            }
            if (!ModelOEM.NoBatch)
            {
                if (!ModelOEM.NoOrders)
                {
                    aPaymtIcons.Add(PaymtIcon.BatchOrderPartner);
                    aPaymtIcons.Add(PaymtIcon.BatchOrderTransfer);
                }
                aPaymtIcons.Add(PaymtIcon.BatchIncomingpayPartner);
                aPaymtIcons.Add(PaymtIcon.BatchIncomingpayTransfer);
            }
            aPaymtIcons.Add(PaymtIcon.DateSent);
            return aPaymtIcons.ToArray();
        }
        public AcctPaymt NewPaymt(bool fDebit)
        {
            // A new payment always belongs to the session's first account, not to a selected one;
            // with no account null is returned.
            Acct aAcct = Session.FirstAcct;
            return (aAcct != null) ? new AcctPaymt(aAcct, fDebit) : null;
        }
        public override TableScrollPosition DefaultScrollPosition
        {
            get
            {
                if (SortColumn == "OID" || SortColumn == "ScheduledDate")
                {
                    return (SortOrder != TableSortOrder.UP) ? TableScrollPosition.MIDDLE : TableScrollPosition.TOP;
                }
                else if ((SortColumn == null) || (SortOrder == TableSortOrder.NONE))
                {
                    return ViewSettings.SortOrderDescending ? TableScrollPosition.MIDDLE : TableScrollPosition.TOP;
                }
                return TableScrollPosition.MIDDLE;
            }
        }
        /// <summary>
        /// Adds up TotalCountEmphasized of each selected account's payment list.
        /// </summary>
        public override int BadgeCount
        {
            get
            {
                int nCount = 0;
                foreach (Acct aAcct in SelectedAccts)
                {
                    AcctPaymts aPaymts = aAcct.Paymts;
                    nCount += aPaymts.TotalCountEmphasized;
                }
                return nCount;
            }
        }
        /// <summary>
        /// True only when the selection holds at least one payment and each one is local: an empty
        /// or null selection gives false, and the first non-local payment ends the loop with false.
        /// </summary>
        public static bool ToolScheduleDateEnabled(IEnumerable vSelection)
        {
            if (vSelection == null) return false;
            bool fAllLocal = false;
            if (vSelection != null)
            {
                // Each item is cast to AcctPaymt, so a selection of another type throws an
                // InvalidCastException.
                foreach (AcctPaymt aPaymt in vSelection)
                {
                    if (aPaymt.IsLocal)
                    {
                        fAllLocal = true;
                    }
                    else
                    {
                        fAllLocal = false;
                        break;
                    }
                }
            }
            return fAllLocal;
        }
        protected override ModelCollection OnGetCollection(Acct aAcct)
        {
            return aAcct.Paymts;
        }
        protected override void OnSortObjects(List<AcctPaymt> vObjects)
        {
            // The comparer is built per sort, so it picks up the current descending setting each
            // time.
            IComparer<AcctPaymt> aDateComparer = new PaymtDateComparer<AcctPaymt>(!ViewSettings.SortOrderDescending);
            vObjects.Sort(aDateComparer);
        }
        protected override bool OnFilterObject(AcctPaymt aObject)
        {
            if (!aObject.IsVisible)
            {
                return false;
            }
            if (!ShowReconciled)
            {
                // Only the state bits under STATEMASK are compared, so other flags set alongside
                // RECONCILED do not keep a reconciled payment visible.
                if ((aObject.State & AcctPaymtState.STATEMASK) == AcctPaymtState.RECONCILED)
                {
                    return false;
                }
            }
            // An empty or null search term lets every remaining payment through.
            if (!String.IsNullOrEmpty(TextFilter))
            {
                if (aObject.MatchSearchTerm(TextFilter) == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Sums each listed payment converted into sCurrency; an empty list gives 0.
        /// </summary>
        protected override void OnGetStatus(ICollection<AcctPaymt> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
        {
            sStatusLabel = Txt.Get("AcctPaymtsView_StatusLabel");
            nStatusValue = 0;
            foreach (AcctPaymt aPaymt in vObjects)
            {
                nStatusValue += aPaymt.DecValueInCurrency(sCurrency);
            }
        }
        private void ViewSettings_Changed(object sender, ViewSettingsChangedEventArgs e)
        {
            // Other setting changes are ignored; this one reloads the list with the event passed
            // on.
            if (e.Setting == "NotifyAdvanceDays")
            {
                Refresh(e);
            }
        }
        private bool m_fViewSettings;
        private bool m_fShowReconciled;
        private string m_sTextFilter;
    }
}
