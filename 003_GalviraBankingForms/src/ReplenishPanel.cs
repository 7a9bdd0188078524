/*
 * Lets the user pick a checking or credit card account and a date range, then request a replenish
 * send/receive for that account. ShowForm creates the panel and opens it in add mode with the
 * account, which fill-in preselects. Selecting an account sets the from date to the earliest day
 * its online contact's statement history allows. The button is enabled only while the form is
 * acceptable. Acceptability adds a date check: the from date must be earlier than the to date
 * unless the to date is DateTime.MinValue. A click passes the single account and both dates to
 * Banking.SendReceiveReplenish.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.BankingForms
{
    // *** ReplenishPanel Form
    public class ReplenishPanel : BankingPanelImpl
    {
        #region Public

        // *** Public
        public static void ShowForm(IFormHost aFormHost,Acct aAcct)
        {
            ReplenishPanel aReplenishPanel = new ReplenishPanel(aAcct.Model);

            aFormHost.ShowForm(aReplenishPanel, aAcct, FormMode.Add);
        }

        public ReplenishPanel(Model aModel): base(aModel)
        {
            FormTitle = Txt.Get("ReplenishPanel_FormTitle");
        }
        #endregion
        #region FormFields

        // *** FormFields

        AcctSelectorComponent m_aAcctSelector;

        FormDateComponent m_aFromDate;
        FormDateComponent m_aToDate;
        FormButtonComponent m_aReplenishButton;
        #endregion
        #region FormEvents

        // *** FormEvents

        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("ReplenishPanel_Header"));
            AddSmallText(Txt.Get("ReplenishPanel_Info"));
            m_aAcctSelector = AddAcctSelectorComponent(null);
            m_aAcctSelector.Accts = Model.Accts.GetAccts(AcctTypes.Checking | AcctTypes.CreditCard, true, false);
            m_aAcctSelector.Mandatory = true;
            m_aAcctSelector.SelectedAcctChanged += new EventHandler(AcctSelector_SelectedAcctChanged);

            AddSmallText(Txt.Get("ReplenishPanel_DateHelp"));
            m_aFromDate = AddDatePickerComponent(Txt.Get("ReplenishPanel_FromDateLabel"));
            m_aToDate = AddDatePickerComponent(Txt.Get("ReplenishPanel_ToDateLabel"));
            // The to date defaults to today, so the range ends at the current day unless changed.
            m_aToDate.Date = DateTime.Today;
            m_aReplenishButton = AddButtonComponent(string.Empty, Txt.Get("ReplenishPanel_ReplenishButton"));
            // Sets the button's initial state; later changes arrive through
            // OnFormAcceptableChanged.
            m_aReplenishButton.Enabled = FormAcceptable;
            m_aReplenishButton.Click += new EventHandler(ReplenishButton_Click);
        }

        // OnFormFillIn
        protected override void OnFormFillIn(object aObject)
        {
            Acct aAcct = aObject as Acct;
            m_aAcctSelector.SelectedAcct = aAcct;
        }

        // Validation
        protected override bool OnFormAcceptable()
        {
            DateTime fromDate = m_aFromDate.Date;
            DateTime toDate = m_aToDate.Date;
            // The comparison is strict, so equal from and to dates are rejected. A to date of
            // DateTime.MinValue is accepted whatever the from date is.
            return base.OnFormAcceptable() && (toDate == DateTime.MinValue || fromDate < toDate);
        }
        protected override void OnFormAcceptableChanged(EventArgs e)
        {
            // The button is updated before the base handler runs, so it already reflects the new
            // state when the change is passed on.
            m_aReplenishButton.Enabled = FormAcceptable;
            base.OnFormAcceptableChanged(e);
        }

        // *** Events
        void AcctSelector_SelectedAcctChanged(object sender, EventArgs e)
        {
            Acct aAcct = m_aAcctSelector.SelectedAcct;
            m_aFromDate.Date = _GetMinDate(aAcct);
        }

        void ReplenishButton_Click(object sender, EventArgs e)
        {
            Acct aAcct = m_aAcctSelector.SelectedAcct;
            // Without a selected account the click is ignored and nothing is sent.
            if (aAcct == null) return;
            DateTime dtStart = m_aFromDate.Date;
            DateTime dtEnd = m_aToDate.Date;
            Banking.SendReceiveReplenish(new Acct[] { aAcct }, dtStart, dtEnd);
        }
        #endregion
        #region PrivateMethods
        /// <summary>
        /// Computes today plus (1 - MaxStatementHistory) days. For a history of 90 that is 89 days
        /// back, so the range spans 90 days including today. Without a contact it returns
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _GetMinDate(Acct aAcct)
        {
            DateTime dtMaxDate = DateTime.MinValue;
            OnlineContact aContact = aAcct.Contact;
            if (aContact != null)
                dtMaxDate = DateTime.Today.AddDays(1 - aContact.MaxStatementHistory);
            return dtMaxDate;
        }

        #endregion


    }
}
