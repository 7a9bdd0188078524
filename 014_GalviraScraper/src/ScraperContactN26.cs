/*
 * Describes N26 as a bank the scraper can reach with a user name and password. The base
 * constructor declares that it delivers balances, statements and documents. The constructor adds
 * the display name, login address and bank code. Profile supplies localized labels for the login
 * form, and OnCreateSession creates a ScraperSessionN26 for each session.
 */
using Galvira.Json;

// ReSharper disable InvalidXmlDocComment
namespace Galvira.Scraper
{
    /// <summary>
    /// This class represents an instance of N26.
    /// </summary>
    public class ScraperContactN26 : ScraperContact
    {
        public ScraperContactN26()
            : base(
            ScraperN26.NAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement | ScraperCapabilities.ImplementsDocuments)
        {
            ProductName = Txt.Get("ScraperContactN26_DisplayName");
            LoginURL = "https://api.tech26.de/";
            BankCode = "10011001";
        }

        /// <summary>
        /// Builds a new JsonObject on every read, so a caller can change the returned labels
        /// without affecting later reads.
        /// </summary>
        public override JsonObject Profile
        {
            get
            {
                return new JsonObject
                {
                     { "UserIDLabel", Txt.Get("ScraperContactN26_UserIDLabel") },
                     { "PasswordLabel", Txt.Get("ScraperContactN26_PasswordLabel") }
                };
            }
        }

        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionN26();
        }
    }

} // Galvira.Scraper
