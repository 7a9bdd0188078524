/*
 * Registers VW Bank as a bank contact with user name and password login and with balance,
 * statement and document capabilities. The constructor sets localized product name, login address
 * and bank code, Profile returns the localized login labels, and OnCreateSession creates a
 * ScraperSessionVWBank for each session.
 */
namespace Galvira.Scraper
{
    public class ScraperContactVWBank : ScraperContact
    {
        public ScraperContactVWBank()
            : base(
            ScraperVWBank.NAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments)
        {
            ProductName = Txt.Get("ScraperContactVWBank_DisplayName");
            LoginURL = "https://banking.vwfs.de/";
            BankCode = "27020000";
        }

        public override Json.JsonObject Profile
        {
            get
            {
                return new Json.JsonObject
                {
                     { "UserIDLabel", Txt.Get("ScraperContactVWBank_UserIDLabel") },
                     { "PasswordLabel", Txt.Get("ScraperContactVWBank_PasswordLabel") }
                };
            }
        }

        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionVWBank();
        }
    }
} // Galvira.Scraper
