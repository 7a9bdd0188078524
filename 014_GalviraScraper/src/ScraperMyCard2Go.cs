using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for the MyCard2Go prepaid card, a brand of the Wirecard session.
    /// </summary>
    public class ScraperMyCard2Go : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperMyCard2Go_Name");
        internal const string               BANKCODE = "51230800"; // BLZ

        /// <summary>
        /// Low priority: the card accounts of this bank code that a more specific scraper (Bankomo)
        /// claims go to that one.
        /// </summary>
        public ScraperMyCard2Go() : base(NAME, "MyCard2Go", SCRAPERPRIORITY_LOW)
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
            return new ScraperContactMyCard2Go();
        }
    }
}
