/*
 * Contact for a bank-account scraper with a user and password login that is limited to balance and
 * statements. The constructor sets default product name, login address and bank code, which Load
 * may replace. Profile returns the localized user and password labels, and OnCreateSession returns
 * a new ScraperSessionMoneyou.
 */
using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactMoneyou : ScraperContact
	{
		//===================================================================
		// Moneyou Scraper
		//
		public ScraperContactMoneyou() : base(ScraperMoneyou.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement)
		{
			ProductName = Txt.Get("ScraperContactMoneyou_DisplayName");
			LoginURL = "https://www.moneyou.de/PersoenlicheSeite/Login";
			//
			BankCode = "50324040";
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactMoneyou_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactMoneyou_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionMoneyou() { };
		}
	}
}
