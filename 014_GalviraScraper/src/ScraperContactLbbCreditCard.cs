using Json = Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// Contact for a credit-card scraper with a user and password login that offers balance,
	/// statements and documents. The constructor sets the default product name from a localized
	/// text, together with the bank code and login address, all of which Load may replace. Profile
	/// gives the two login labels, and each session is a new ScraperSessionLbbCreditCard.
	/// </summary>
	public class ScraperContactLbbCreditCard : ScraperContact
	{
		//===================================================================
		// Landesbank Berlin Scraper
		//
		public ScraperContactLbbCreditCard () : base (ScraperLbbCreditCard.NAME, ScraperAccountServiceTypes.CreditCard, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments)
		{
			ProductName = Txt.Get ("ScraperContactLbbCreditCard_TypeLBB");
			BankCode = "10050000";
			LoginURL = "https://kreditkarten-banking.lbb.de/lbb/";
		}

		public override Json.JsonObject Profile {
			get {
				return new Json.JsonObject {
					{ "UserIDLabel", Txt.Get ("ScraperContactLbbCreditCard_UserIDLabel") },
					{ "PasswordLabel", Txt.Get ("ScraperContactLbbCreditCard_PasswordLabel") },
				};
			}
		}

		public override ScraperSession OnCreateSession ()
		{
			return new ScraperSessionLbbCreditCard ();
		}
	}
}
