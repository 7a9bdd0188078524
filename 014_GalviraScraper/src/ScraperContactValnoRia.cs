using Json = Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// ValnoRia contact. It declares documents as its only capability, so no balance or statement is
	/// offered.
	/// </summary>
	public class ScraperContactValnoRia : ScraperContact
	{
		//===================================================================
		// ValnoRia Scraper
		//
		public ScraperContactValnoRia() : base(ScraperValnoRia.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsDocuments)
		{
			// The display name is a localized text.
			ProductName = Txt.Get("ScraperContactValnoRia_DisplayName");
			LoginURL = "https://www.valnoria.de/ptlweb/WebPortal?bankid=8008";
			//
			BankCode = "30060601";
		}

		/// <summary>
		/// This is the login form profile with user ID and password labels only.
		/// </summary>
		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "UserIDLabel", Txt.Get("ScraperContactValnoRia_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactValnoRia_PasswordLabel") },
				};
			}
		}

		/// <summary>
		/// Each call returns a new ScraperSessionValnoRia.
		/// </summary>
		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionValnoRia() { };
		}
	}
}
