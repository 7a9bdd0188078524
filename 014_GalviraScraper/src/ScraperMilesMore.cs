using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for the Miles &amp; More credit card.
    /// </summary>
    public class ScraperMilesMore : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperMilesMore_Name");
        internal const string               BANKCODE = "99931401"; // BLZ

        public ScraperMilesMore() : base(NAME, "MilesMore", SCRAPERPRIORITY_NORMAL)
        {
        }

        /// <summary>
        /// Matches a credit card account ("CRDC") with this bank code.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null || aAcct.TypeCode != "CRDC")
            {
                return false;
            }
            return aAcct.GermanBankCode == BANKCODE;
        }

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactMilesMore();
        }
    }
}
