/*
 * Registers Postbank as a bank contact with user name and password login. Its capabilities cover
 * balances and statements but not documents. It fills product name, login address and bank code,
 * exposes login-form texts through Profile, and creates a ScraperSessionPostbank for each session.
 */
namespace Galvira.Scraper
{
    public class ScraperContactPostbank : ScraperContact
    {
        public ScraperContactPostbank()
            : base(
            ScraperPostbank.NAME,
            ScraperAccountServiceTypes.Bank,
            ScraperAuthentication.UserPassword,
            ScraperCapabilities.ImplementsBalance | ScraperCapabilities.ImplementsStatement)
        {
            // The product name is the NAME constant itself, not a localized text lookup as in the
            // N26 and VW Bank contacts.
            ProductName = ScraperPostbank.NAME;
            LoginURL = "https://meine.postbank.de";
            BankCode = "10010010";
        }

        public override Json.JsonObject Profile
        {
            get
            {
                // Besides the two login labels this profile adds an AdviceText entry; a fresh
                // object is returned on each read.
                return new Json.JsonObject
                {
                     { "AdviceText", Txt.Get("ScraperContactPostbank_AdviceText") },
                     { "UserIDLabel", Txt.Get("ScraperContactPostbank_UserIDLabel") },
                     { "PasswordLabel", Txt.Get("ScraperContactPostbank_PasswordLabel") }
                };
            }
        }


        public override ScraperSession OnCreateSession()
        {
            return new ScraperSessionPostbank();
        }


    } // ScraperContactPostbank

} // Galvira.Scraper
