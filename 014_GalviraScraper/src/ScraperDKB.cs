using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for the VISA cards of Deutsche Kreditbank (DKB).
    /// </summary>
    public class ScraperDKB : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperDKB_Name");
        internal const string               BANKCODE = "12030000"; // BLZ

        public ScraperDKB() : base(NAME, "DKB", SCRAPERPRIORITY_NORMAL)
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
            return new ScraperContactDKB();
        }
    }
}
