/*
 * Account-details page for asset accounts: the shared header, an info text, a mandatory name field
 * and a currency selector.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    sealed class NewAcctAssetAcctPanel : NewAcctAcctPanel
    {
        public NewAcctAssetAcctPanel(Model aModel)
            : base(aModel, AcctTypes.Asset)
        {
        }

        protected override void OnFormCreate()
        {
            base.OnFormCreate();

            AddSmallText(Txt.Get("NewAcctAssetAcctPanel_InfoText"));
            AddAcctNameComponent();
            AddAcctCurrencyComponent();
        }
    }
}
