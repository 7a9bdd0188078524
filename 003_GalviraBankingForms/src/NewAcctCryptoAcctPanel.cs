/*
 * Crypto account page that shows an info text after base setup, then the account name and currency
 * fields.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	internal sealed class NewAcctCryptoAcctPanel : NewAcctAcctPanel
	{
		public NewAcctCryptoAcctPanel(Model aModel)
			: base(aModel, AcctTypes.Crypto)
		{}


		protected override void OnFormCreate()
		{
			base.OnFormCreate();
			AddSmallText(Txt.Get("NewAcctCryptoAcctPanel_InfoText"));
			AddAcctNameComponent();
			AddAcctCurrencyComponent();
		}
	}
}
