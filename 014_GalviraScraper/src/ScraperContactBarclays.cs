using Json = Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// Contact for a credit-card scraper with a user and password login that offers balance,
	/// statements and documents. The constructor sets default product name, login address and bank
	/// code, which are kept unless Load brings stored values. Profile supplies the localized login
	/// labels, and each session is a new ScraperSessionBarclays.
	/// </summary>
	public class ScraperContactBarclays : ScraperContact
	{
		//===================================================================
		// Barclays Scraper
		//
		public ScraperContactBarclays() : base(ScraperBarclays.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement|ScraperCapabilities.ImplementsDocuments)
		{
			ProductName = Txt.Get("ScraperContactBarclays_ProductName_NewVisa");
			LoginURL = "https://banking.barclaycard.de";
			//
			BankCode = "99490638";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactBarclays_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactBarclays_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionBarclays() { };
		}
	}
}
