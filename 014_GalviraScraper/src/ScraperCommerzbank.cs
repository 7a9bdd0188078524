/*
 * Identifies accounts by the pattern of their German bank code rather than by a fixed list, and
 * creates a ScraperContactCommerzbank that carries that bank code.
 */
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for Commerzbank.
    /// </summary>
    public class ScraperCommerzbank : Scraper
    {
        internal static readonly string NAME = Txt.Get("ScraperCommerzbank_Name");

        internal const string           INTERNET = "https://kunden.commerzbank.de/lp/login/";

        public ScraperCommerzbank() : base(NAME, "CoBa", SCRAPERPRIORITY_NORMAL)
        {
        }

        public override bool OnCanScrape (SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }
            // For 37040044 the format checks pass, the fourth digit is 4 and digits four to six
            // read 400, so the account is accepted. 12341100 fails because those digits read 411.
            string sBankCode = aAcct.GermanBankCode;

            // Format is not valid for Commerzbank
            if (string.IsNullOrEmpty(sBankCode) 
            || sBankCode.Length != 8 
            || !SepaUtil.IsNumeric(sBankCode) 
            || sBankCode[0] == '0' 
            || sBankCode[0] == '9')
            {
                return false;
            }

            // Fourth digit must be 4 or 8, but digits four to six must not be 411
            return (sBankCode[3] == '4' || sBankCode[3] == '8') && sBankCode.Substring(3, 3) != "411";
        }

        /// <summary>
        /// The contact is given the account's own bank code, so every bank code that matched the
        /// pattern is kept exactly as it is.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            string sBankCode = aAcct.GermanBankCode;
            return new ScraperContactCommerzbank()
            {
                BankCode = sBankCode
            };
        }
    }
}
