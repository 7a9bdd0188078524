/*
 * Claims any account whose German bank code is 27020001 and passes that bank code to a new
 * ScraperContactAudiBank; the icon name given to the base class is "VWFS".
 */
using Galvira.Sepa;
using Galvira.Json;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for Audi Bank.
    /// </summary>
    public class ScraperAudiBank : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperAudiBank_Name");
        internal const string               BANKCODE = "27020001"; // BLZ

        internal const string               BIC = "AUDFDE21XXX";

        public ScraperAudiBank() : base(NAME, "VWFS", SCRAPERPRIORITY_NORMAL)
        {
        }

        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }
            return aAcct.GermanBankCode == ScraperAudiBank.BANKCODE;
        }

        /// <summary>
        /// A null account gives null rather than an exception. Otherwise the contact's BankCode is
        /// copied from the account, not from the BANKCODE constant.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return null;
            }
            string sBankCode = aAcct.GermanBankCode;
            return new ScraperContactAudiBank()
            {
                BankCode = sBankCode,
            };
        }
    }
}
