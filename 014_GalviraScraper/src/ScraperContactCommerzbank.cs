/*
 * Contact for a bank-account scraper with a user and password login that offers balance and
 * statements. Its Profile adds localized advice text to the two login labels. The constructor sets
 * no BankCode, so that field stays null unless Load restores one.
 */
using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactCommerzbank : ScraperContact
	{
		//===================================================================
		// Commerzbank Scraper
		//
		public ScraperContactCommerzbank() : base(ScraperCommerzbank.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement)
		{
			ProductName = Txt.Get("ScraperContactCommerzbank_DisplayName");
			LoginURL = "https://kunden.commerzbank.de/lp/login/";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactCommerzbank_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactCommerzbank_PasswordLabel") },
					{ "AdviceText", Txt.Get("ScraperContactCommerzbank_AdviceText") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionCommerzbank() { };
		}
	}
}
