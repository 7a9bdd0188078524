using System;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Shows or sets the balance of an account: read-only for an online account, editable for a
    /// manual one, whose date is fixed once it has a statement.
    /// </summary>
    public class AcctBalancePanel : BankingPanelImpl
    {
        public AcctBalancePanel(Model aModel, AcctTypes nAcctType)
            : base(aModel)
        {
            m_nAcctType = nAcctType;
        }

        protected override void OnFormCreate()
        {
            FormTitle = Txt.Get("AcctBalancePanel_FormTitle");
            AddHeader(Txt.Get("AcctBalancePanel_Header"));
            m_aBalDateComp = AddDatePickerComponent(Txt.Get("AcctBalancePanel_DateLabel"));
            m_aBalDateComp.Mandatory = true;
            m_aBalValueComp = AddDebitCreditCalcPadComponent(Txt.Get("AcctBalancePanel_AmountLabel"));
            m_aBalValueComp.Mandatory = true;
            m_aBalInfoTextComp = AddSmallText(string.Empty);
        }

        protected override void OnFormFillIn(object aObject)
        {
            Acct aAcct = (Acct)aObject;

            // The amount is shown as a positive value plus a debit flag, e.g. -50 becomes 50 with
            // Debit set.
            decimal dBalance = aAcct.StmtBalanceValue;
            m_aBalDateComp.Date = aAcct.StmtBalanceDate.ToDateTime();
            m_aBalValueComp.Amount = Math.Abs(dBalance);
            m_aBalValueComp.Debit = dBalance < 0;

            if (aAcct.IsOnlineAccount)
            {
                m_aBalDateComp.Enabled = false;
                m_aBalValueComp.Enabled = false;
                m_aBalInfoTextComp.Label = Txt.Get("AcctBalancePanel_OnlineBalanceInfo");
            }
            else if (aAcct.Stmt != null && !aAcct.Stmt.IsEmpty)
            {
                m_aBalDateComp.Enabled = false;
                m_aBalInfoTextComp.Label = Txt.Get("AcctBalancePanel_BalanceInfo");
            }
            else
            {
                m_aBalInfoTextComp.Visible = false;
            }
        }

        /// <summary>
        /// Disabled fields keep the stored values.
        /// </summary>
        protected override void OnFormReadOut(object aObject)
        {
            Acct aAcct = (Acct)aObject;
            aAcct.BeginUpdate();

            decimal dBalance = aAcct.StmtBalanceValue;
            SwiftDate tBalanceDate = aAcct.StmtBalanceDate;
            if (m_aBalValueComp.Enabled)
                dBalance = m_aBalValueComp.Debit ? -m_aBalValueComp.Amount : m_aBalValueComp.Amount;
            if (m_aBalDateComp.Enabled)
                tBalanceDate = new SwiftDate(m_aBalDateComp.Date);

            aAcct.SetStmtBalance(dBalance, tBalanceDate);
            aAcct.EndUpdate();
        }

        private AcctTypes m_nAcctType;
        private FormDateComponent m_aBalDateComp;
        private FormCalcPadComponent m_aBalValueComp;
        private FormComponent m_aBalInfoTextComp;
    }
}
