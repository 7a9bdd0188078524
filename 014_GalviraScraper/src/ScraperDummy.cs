using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Dummy test scraper (see <see cref="ScraperService.RegisterDummyScraper"/>): its session
    /// produces sample accounts, balances and statements.
    /// </summary>
    public class ScraperDummy : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperDummy_Name");

        /// <summary>
        /// The account number that selects the dummy scraper, with any bank code.
        /// </summary>
        internal const string               ACCTNO = "9999999999";
        /// <summary>
        /// The card number of the dummy credit card account.
        /// </summary>
        internal const string               CARDNO = "2720999999999996";

        public ScraperDummy() : base(NAME, null, SCRAPERPRIORITY_DUMMY)
        {
        }

        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }
            return aAcct.GermanAcctNo == ACCTNO || aAcct.OtherId == CARDNO;
        }

        /// <summary>
        /// The account seeds the session's sample accounts.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactDummy()
            {
                InitAcct = aAcct,
            };
        }
    }
}
