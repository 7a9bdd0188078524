/*
 * Claims accounts in the Netherlands whose IBAN carries the bank identifier BUNQ and creates a
 * ScraperContactBunq with that identifier as its bank code. BASE_URI selects the production API
 * address over the sandbox one.
 */
using Galvira.Sepa;
using Galvira.Json;

namespace Galvira.Scraper
{
    // https://www.bunq.com/de/
    // Banking license in the Netherlands

    public class ScraperBunq : Scraper
    {
        internal static readonly string NAME                = Txt.Get("ScraperBunq_Name");
        internal const string           BANKCODE            = "BUNQ";
        internal const string           BIC                 = "BUNQNL2A";

        internal const string           BASE_URI_PRODUCTION = "https://api.bunq.com/v1/";
        internal const string           BASE_URI_SANDBOX    = "https://sandbox.public.api.bunq.com/v1/";
        internal const string           BASE_URI            = BASE_URI_PRODUCTION;

        public ScraperBunq() : base(NAME, "Bunq", SCRAPERPRIORITY_NORMAL)
        {
        }

        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }

            // The IBAN is validated first, so the country check and the four-character bank
            // identifier at positions 4 to 7 are read only from a well-formed IBAN. In NLkkBUNQ…,
            // the characters after the country code and the check digits are "BUNQ".
            string sIBAN = aAcct.IBAN.IBAN;
            if (!SepaIBAN.IsValid(sIBAN))
            {
                return false;
            }
            if (aAcct.IBAN.CountryCode != "NL")
            {
                return false;
            }
            if (sIBAN.Substring(4, 4) != BANKCODE)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The bank code comes from the constant, not from the account, so a null account still
        /// yields a contact.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactBunq()
            {
                BankCode = BANKCODE,
            };
        }
    }
}
