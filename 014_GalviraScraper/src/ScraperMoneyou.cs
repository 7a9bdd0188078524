using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for Moneyou.
    /// </summary>
    public class ScraperMoneyou : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperMoneyou_Name");
        internal const string               BANKCODE = "50324040"; // BLZ

        public ScraperMoneyou() : base(NAME, "Moneyou", SCRAPERPRIORITY_NORMAL)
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
            return new ScraperContactMoneyou();
        }
    }
}
