using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for N26.
    /// </summary>
    public class ScraperN26 : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperN26_Name");
        internal const string               BANKCODE = "10011001"; // BLZ

        public ScraperN26() : base(NAME, "N26", SCRAPERPRIORITY_NORMAL)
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
            return new ScraperContactN26();
        }
    }
}
