using Json = Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// Contact for a credit-card scraper with balance, statements and documents. Besides the alias
	/// and password labels, its Profile also carries localized advice text for the login form. Like
	/// other alias-based contacts, it creates a ScraperSessionWirecard configured with its own
	/// brand name and alias type.
	/// </summary>
	public class ScraperContactBoon : ScraperContact
	{
		//===================================================================
		// Boon Scraper
		//
		public ScraperContactBoon() : base(ScraperBoon.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement|ScraperCapabilities.ImplementsDocuments)
		{
			ProductName = Txt.Get("ScraperContactBoon_ProductName");
			LoginURL = "https://www.boonpayment.com/de/";
			//
			BankCode = "51230800";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactBoon_AliasLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactBoon_PasswordLabel") },
					{ "AdviceText", Txt.Get("ScraperContactBoon_AdviceText") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			//
			// The Boon scraper is a brand of the Wirecard Scraper
			//
			return new ScraperSessionWirecard() { BrandName = "boon", AliasType = "msisdn" };
		}
	}
}
