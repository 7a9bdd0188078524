/*
 * Contact for a credit-card scraper with balance, statements and documents. Unlike most contacts,
 * it passes its login address into the session. The constructor's LoginURL default carries query
 * parameters that the session receives as its pre-logon address. Profile supplies the localized
 * user and password labels.
 */
using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactCobaBusinessCard : ScraperContact
	{
		//===================================================================
		// VISA Coba BusinessCard Scraper
		//
		public ScraperContactCobaBusinessCard() : base(ScraperCobaBusinessCard.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement|ScraperCapabilities.ImplementsDocuments)
		{
			ProductName = Txt.Get("ScraperContactCobaBusinessCard_DisplayName_BusinessCard");
			LoginURL = "https://www.kreditkartenbanking.de/businesscard/cas/dispatch.do?bt_PRELON=1&ref=1500_CHAM&service=COS";
			//
			BankCode = "99512625";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactCobaBusinessCard_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactCobaBusinessCard_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			// LoginURL is read when the session is created, so a login address restored by Load
			// replaces the constructor default for every new session.
			return new ScraperSessionCobaBusinessCard() { PreLogonUrl = LoginURL };
		}
	}
}
