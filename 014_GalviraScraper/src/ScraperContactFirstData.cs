/*
 * Contact for a credit-card scraper with a user and password login that offers balance and
 * statements. The product name default comes from a constant on ScraperFirstData instead of a
 * localized text. The login address is handed to the session, so a value restored by Load is what
 * the session uses. Profile includes localized advice text.
 */
using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactFirstData : ScraperContact
	{
		//===================================================================
		// FirstData Mastercard Scraper
		//
		public ScraperContactFirstData() : base(ScraperFirstData.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement)
		{
			ProductName = ScraperFirstData.DEFAULT_PRODUCTNAME;
			BankCode = "99900100";
			LoginURL = "https://asp2.paybillag.com/Willkommen?brandID=G00100&providerID=G00100";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactFirstData_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactFirstData_PasswordLabel") },
					{ "AdviceText", Txt.Get("ScraperContactFirstData_Advice") }
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			// LoginURL is copied when the session is created, so later changes to the contact do
			// not affect this session.
			return new ScraperSessionFirstData { LoginURL = LoginURL };
		}
	}
}
