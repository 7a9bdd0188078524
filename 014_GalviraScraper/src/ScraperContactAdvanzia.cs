/*
 * Contact for a credit-card scraper that uses a user and password login and offers balance,
 * statements and documents. The constructor fills in default product name, login address and bank
 * code, which Load may replace with stored values. Profile gives the localized login-form labels,
 * and OnCreateSession returns a new ScraperSessionAdvanzia.
 */
using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactAdvanzia : ScraperContact
	{
		//===================================================================
		// Advanzia Bank Scraper
		//
		public ScraperContactAdvanzia() : base(ScraperAdvanzia.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement|ScraperCapabilities.ImplementsDocuments)
		{
			ProductName = Txt.Get("ScraperContactAdvanzia_ProductName");
			LoginURL = "https://mein.advanzia.com/";
			//
			BankCode = "99540187";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactAdvanzia_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactAdvanzia_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionAdvanzia() { };
		}
	}
}
