/*
 * Contact for a bank-account scraper with a user and password login that offers balance,
 * statements and documents. After setting its defaults it does not create a session type of its
 * own name: OnCreateSession returns a ScraperSessionVWBank. Profile supplies the localized user
 * and password labels.
 */
using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactAudiBank : ScraperContact
	{
		//===================================================================
		// Vw-Bank Scraper
		//
		public ScraperContactAudiBank ()
			: base (ScraperAudiBank.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments)
		{
			ProductName = Txt.Get ("ScraperContactAudiBank_DisplayName");
			LoginURL = "https://banking.vwfs.de/";
			//
			BankCode = "27020001";
		}

		public override Json.JsonObject Profile {
			get {
				return new Json.JsonObject {
					{ "UserIDLabel", Txt.Get ("ScraperContactAudiBank_UserIDLabel") },
					{ "PasswordLabel", Txt.Get ("ScraperContactAudiBank_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession ()
		{
			return new ScraperSessionVWBank ();
		}
	}
}
