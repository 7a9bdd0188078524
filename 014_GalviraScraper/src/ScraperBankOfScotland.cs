/*
 * Selects accounts by the single German bank code 50220500 and creates a
 * ScraperContactBankOfScotland that carries the account's own bank code, registered under the icon
 * name "BoS" at normal priority.
 */
using Galvira.Sepa;

namespace Galvira.Scraper
{
    // Bank of Scotland
    // https://www.bankofscotland.de/
    // BIC:	BOFSDEF1XXX

    /// <summary>
    /// Scraper for Bank of Scotland.
    /// </summary>
    public class ScraperBankOfScotland : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperBankOfScotland_Name");
        internal const string               INTERNET = "https://banking.bankofscotland.de/netbankingde/RetailLoginHome.jsp";
        internal const string               BANKCODE1 = "50220500"; // BLZ
        internal const string               BIC = "BOFSDEF1XXX";

        public ScraperBankOfScotland() : base(NAME, "BoS", SCRAPERPRIORITY_NORMAL)
        {
        }

        /// <summary>
        /// Only an exact string match counts, so a null bank code, or one written in any other
        /// form, returns false.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }
            return aAcct.GermanBankCode == ScraperBankOfScotland.BANKCODE1;
        }

        /// <summary>
        /// Returns null for a null account; for any other account, the contact's BankCode is taken
        /// from GermanBankCode.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return null;
            }
            string sBankCode = aAcct.GermanBankCode;
            return new ScraperContactBankOfScotland()
            {
                BankCode = sBankCode,
            };
        }
    }
}
