/*
 * Maps a ViewID to a newly constructed view over the given Model and returns it cast to the type
 * the caller asks for. Each listed ID builds its own view class with only the Model as argument,
 * so any other constructor options keep their defaults. TaxVoucherView, ContractView and any ID
 * without a case leave the result null.
 */
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Class: ModelViewFactory
	//---------------------------------------------------------------------------
	/// <summary>
	/// Creates an instance of a <see cref="IModelObjectView"/> that displays
	/// the specified <see cref="Galvira.FinModel.Model"/>, or null if the
	/// view ID is unknown.
	/// </summary>
	//---------------------------------------------------------------------------

	public static class ModelViewFactory
	{
		//---------------------------------------------------------------------------

		public static TModelObjectView CreateModelView<TModelObjectView> (ViewID nViewID, Model aModel) where TModelObjectView : IModelObjectView
		{
			// Stays null for IDs without a constructing case, and the cast below passes that null
			// through when TModelObjectView is a reference type.
			IModelObjectView	vView = null;

			switch (nViewID)
			{
				case ViewID.HomeView:					vView = new HomeView (aModel);				break;
				case ViewID.AcctStmtView:				vView = new AcctStmtView (aModel);			break;
				case ViewID.AcctPaymtsView:				vView = new AcctPaymtsView (aModel);		break;
				case ViewID.AcctStosView:				vView = new AcctStosView (aModel);			break;
				case ViewID.AcctPortfView:				vView = new AcctPortfView (aModel);			break;
				case ViewID.PayeesView:					vView = new PayeesView (aModel);			break;
				case ViewID.CategoriesView:				vView = new CategoriesView (aModel);		break;
				case ViewID.AcctFilesView:				vView = new AcctFilesView (aModel);			break;
				case ViewID.AcctAssetsView:				vView = new AcctAssetsView (aModel);		break;
				case ViewID.AcctsView:					vView = new AcctsView (aModel);				break;
				case ViewID.AcctPayChecksView:			vView = new AcctPayChecksView (aModel);		break;
				case ViewID.AcctGroupsView:				vView = new AcctGroupsView (aModel);		break;
				case ViewID.MandatesView:				vView = new MandatesView (aModel);			break;
				case ViewID.ExchangeRatesView:			vView = new ExchangeRatesView (aModel);		break;
				// SearchView is built with its default payment type, PaymtType.Transaction.
				case ViewID.SearchView:					vView = new SearchView (aModel);			break;
				case ViewID.CategoryTotalsView:			vView = new CategoryTotalsView (aModel);	break;
				case ViewID.PayersView:					vView = new PayersView (aModel);			break;
				case ViewID.InvoicesView:				vView = new InvoicesView (aModel);			break;
				case ViewID.OnlineContactsView:			vView = new OnlineContactsView (aModel);	break;
				case ViewID.OnlineTracesView:			vView = new OnlineTracesView (aModel);		break;
				case ViewID.OutboxView:					vView = new OutboxView (aModel);			break;
				case ViewID.TaxVoucherView:				break;
				case ViewID.ContractView:				break;
			}

			// The cast is checked at run time. Asking for OutboxView while passing
			// ViewID.PayeesView throws InvalidCastException, whereas IModelObjectView accepts
			// every view created here.
			return (TModelObjectView)vView;
		}
	}
}
