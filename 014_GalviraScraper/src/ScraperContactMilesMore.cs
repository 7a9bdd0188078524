using Json = Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// Contact for a credit-card scraper with a user and password login that offers balance,
	/// statements and documents. Its Profile shows localized advice text next to the user and
	/// password labels. The constructor defaults for product name, bank code and login address stay
	/// in place unless Load restores other values. Each session is a new ScraperSessionMilesMore.
	/// </summary>
	public class ScraperContactMilesMore : ScraperContact
	{
		//===================================================================
		// Lufthansa Miles & More Scraper
		//
		public ScraperContactMilesMore() : base(ScraperMilesMore.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement|ScraperCapabilities.ImplementsDocuments)
		{
			ProductName = Txt.Get("ScraperContactMilesMore_DisplayName");
			BankCode = "99931401";
			LoginURL = "https://www.miles-and-more.kartenabrechnung.de/mam/Home/content/FinancialStatus.xhtml";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactMilesMore_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactMilesMore_PasswordLabel") },
					{ "AdviceText", Txt.Get("ScraperContactMilesMore_AdviceText") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionMilesMore() { };
		}
	}
}
