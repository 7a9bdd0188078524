/*
 * Account-details page for cash accounts: the shared header, an info text, a mandatory name field
 * and a currency selector.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    sealed class NewAcctCashAcctPanel : NewAcctAcctPanel
    {
        public NewAcctCashAcctPanel(Model aModel)
            : base(aModel, AcctTypes.Cash)
        {
        }

        protected override void OnFormCreate()
        {
            base.OnFormCreate();

            AddSmallText(Txt.Get("NewAcctCashAcctPanel_InfoText"));
            AddAcctNameComponent();
            AddAcctCurrencyComponent();
        }
    }
}
