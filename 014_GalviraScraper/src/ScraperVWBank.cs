using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for Volkswagen Bank.
    /// </summary>
    public class ScraperVWBank : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperVWBank_Name");
        internal const string               BANKCODE = "27020000"; // BLZ

        public ScraperVWBank() : base(NAME, "VWFS", SCRAPERPRIORITY_NORMAL)
        {
        }

        /// <summary>
        /// Matches on the German bank code alone.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }
            return aAcct.GermanBankCode == BANKCODE;
        }

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactVWBank();
        }
    }
}
