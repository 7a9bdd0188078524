/*
 * Portfolio account page that shows an info text, adds a notice when the model has no stock info
 * service, and then shows the account name field, which fill-in preselects with a localized
 * default name.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	internal sealed class NewAcctPortfolioAcctPanel : NewAcctAcctPanel
	{
		public NewAcctPortfolioAcctPanel(Model aModel)
			: base(aModel, AcctTypes.Portfolio)
		{}


		protected override void OnFormCreate()
		{
			base.OnFormCreate();
			AddSmallText(Txt.Get("NewAcctPortfolioAcctPanel_InfoText"));
			if (!Model.HaveStockInfoService)
			{
				AddSmallText(Txt.Get("NewAcctPortfolioAcctPanel_NoStockPrice"));
			}
			AddAcctNameComponent();
		}


		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);
			SelectAcctName(Txt.Get("NewAcctPortfolioAcctPanel_DefaultAcctName"));
		}
	}
}
