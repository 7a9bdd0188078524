namespace Galvira.BotBanking.Views
{
	using AndroidX.Fragment.App;
	using Galvira.FinModel;

	using Galvira.AppBase;

	// ************************************************************************
	//## --BEGIN CLASS--
	// ************************************************************************
	/// <summary>
	/// Creates Android Fragments for each Banking view.
	/// </summary>
	public class ViewFactory
	{
		// ========================================================================
		// Static Methods
		// ========================================================================

		/// <summary>
		/// Shared instance of the factory.
		/// </summary>
		public static ViewFactory Singleton = new ViewFactory();


		#region Singleton Methods

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		public virtual Fragment CreateViewFragment(ViewID nViewID)
		{
			// Returns null for any ViewID without a case; callers must handle a null fragment.
			Fragment aRetVal = null;

			// Every call builds a new fragment instance; nothing is cached, so state lives in the
			// model, not in the fragment.
			switch (nViewID)
			{
				// View ID ViewHome
				case ViewID.ViewHome:
					aRetVal = new ViewHomeFragment();
					break;

				// View ID AcctOutlook
				case ViewID.AcctOutlook:
					aRetVal = new ViewOutlookFragment();
					break;

				// View ID AcctStmt
				case ViewID.AcctStmt:
					aRetVal = new ViewAcctStmtFragment();
					break;

				// View ID AcctPortf
				case ViewID.AcctPortf:
					aRetVal = new ViewPortfolioFragment();
					break;

				// View ID AcctAssets
				case ViewID.AcctAssets:
					aRetVal = new ViewAssetsFragment();
					break;

				// View ID AcctStandingOrders
				case ViewID.AcctStandingOrders:
					aRetVal = new ViewStandingOrdersFragment();
					break;

				// View ID ViewPayees
				case ViewID.ViewPayees:
					aRetVal = new ViewPayeesFragment();
					break;

				// View ID ViewCategories
				case ViewID.ViewCategories:
					aRetVal = new ViewCategoriesFragment();
					break;

				// View ID ExchangeRates
				case ViewID.ExchangeRates:
					// Both the exchange-rates and contacts screens are listed here; adding a
					// screen requires a case here as well as a new ViewID.
					aRetVal = new ViewExchangeRatesFragment();
					break;

				// View ID ViewSearch
				case ViewID.ViewSearch:
					aRetVal = new ViewSearchFragment();
					break;

				// View ID ViewContacts
				case ViewID.ViewContacts:
					aRetVal = new ViewContactsFragment();
					break;

				// View ID ViewTotals
				case ViewID.ViewTotals:
					aRetVal = new ViewTotalsFragment();
					break;

				// View ID ViewOutbox
				case ViewID.ViewOutbox:
					aRetVal = new ViewOutboxFragment();
					break;

				// View ID ViewTraces
				case ViewID.ViewTraces:
					aRetVal = new ViewTracesFragment();
					break;
			}

			return aRetVal;
		}
		//## --END METHOD--

		#endregion

	}
	// ************************************************************************
	//## --END CLASS--
	// ************************************************************************

}
