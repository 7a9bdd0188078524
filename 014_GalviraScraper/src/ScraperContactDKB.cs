using Json = Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// Internal contact for a credit-card scraper offering balance and statements. The product name
	/// is the scraper's NAME constant rather than a localized text, while the login labels and
	/// advice text in Profile are localized. Each session is a new ScraperSessionDKB.
	/// </summary>
	class ScraperContactDKB : ScraperContact
	{
		//===================================================================
		// VISA Deutsche Kreditbank Scraper
		//
		public ScraperContactDKB() : base(ScraperDKB.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance |ScraperCapabilities.ImplementsStatement)
		{
			ProductName = ScraperDKB.NAME;
			BankCode = "12030000";
			LoginURL = "https://www.dkb.de/banking/";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactDKB_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactDKB_PasswordLabel") },
					{ "AdviceText", Txt.Get("ScraperContactDKB_AdviceText") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionDKB() { };
		}
	}
}
