/*
 * Contact for a bank-account scraper with a user and password login that is limited to balance and
 * statements. The constructor fills in the product name, login address and bank code as defaults,
 * which later Load calls may replace. Profile returns the two localized login labels, and
 * OnCreateSession returns a new ScraperSessionBankOfScotland.
 */
using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactBankOfScotland : ScraperContact
	{
		//===================================================================
		// Bank of Scotland Scraper
		//
		public ScraperContactBankOfScotland() : base(ScraperBankOfScotland.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement)
		{
			ProductName = Txt.Get("ScraperContactBankOfScotland_DisplayName");
			LoginURL = "https://banking.bankofscotland.de/netbankingde/RetailLoginHome.jsp";
			//
			BankCode = "50220500";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactBankOfScotland_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactBankOfScotland_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionBankOfScotland() { };
		}
	}
}
