/*
 * Contact for a credit-card scraper with a user and password login that offers only balance and
 * statements, with no documents. The constructor sets defaults that Load can overwrite. Profile
 * supplies the two localized login labels, and each session is a new ScraperSessionAmEx.
 */
using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactAmEx : ScraperContact
	{
		//===================================================================
		// American Express Germany Scraper
		//
		public ScraperContactAmEx() : base(ScraperAmEx.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement)
		{
			ProductName = Txt.Get("ScraperAmEx_ProductNameDefault");
			LoginURL = "https://www.americanexpress.com/de/";
			//
			BankCode = "99375099";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactAmEx_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactAmEx_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionAmEx() { };
		}
	}
}
