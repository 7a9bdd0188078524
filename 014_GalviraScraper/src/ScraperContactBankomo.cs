using Json = Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// Contact for a credit-card scraper with balance, statements and documents. The login form
	/// asks for an alias rather than a user ID, so the user label comes from the AliasLabel text
	/// key. Sessions are not of a type of their own: they are ScraperSessionWirecard instances set
	/// up with a brand name and an alias type.
	/// </summary>
	public class ScraperContactBankomo : ScraperContact
	{
		//===================================================================
		// Bankomo Scraper
		//
		public ScraperContactBankomo() : base(ScraperBankomo.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement|ScraperCapabilities.ImplementsDocuments)
		{
			ProductName = Txt.Get("ScraperContactBankomo_ProductName");
			LoginURL = "https://account.reisebank.de/#/login";
			//
			BankCode = "51230800";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactBankomo_AliasLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactBankomo_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			//
			// The Bankomo scraper is a brand of the Wirecard Scraper
			//
			return new ScraperSessionWirecard() { BrandName = "ReiseBank", AliasType = "email" };
		}
	}
}
