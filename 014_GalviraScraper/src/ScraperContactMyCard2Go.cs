/*
 * Contact for a credit-card scraper with balance, statements and documents that logs in with an
 * alias, so its user label comes from the AliasLabel text key. It shares the
 * ScraperSessionWirecard session type with the other alias-based contacts and sets only its own
 * brand name and alias type.
 */
using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactMyCard2Go : ScraperContact
	{
		//===================================================================
		// MyCard2Go Scraper
		//
		public ScraperContactMyCard2Go() : base(ScraperMyCard2Go.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement|ScraperCapabilities.ImplementsDocuments)
		{
			ProductName = Txt.Get("ScraperContactMyCard2Go_ProductName");
			LoginURL = "https://login.mycard2go.com/#/login";
			//
			BankCode = "51230800";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactMyCard2Go_AliasLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactMyCard2Go_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			//
			// The MyCard2Go scraper is a brand of the Wirecard Scraper
			//
			return new ScraperSessionWirecard() { BrandName = "mywirecard2go", AliasType = "loadingNumber" };
		}
	}
}
