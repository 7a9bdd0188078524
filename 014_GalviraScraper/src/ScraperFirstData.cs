using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for the FirstData Mastercard (paybill portal).
    /// </summary>
    public class ScraperFirstData : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperFirstData_Name");
        internal const string               BANKCODE = "99900100"; // BLZ
        internal const string               DEFAULT_PRODUCTNAME = "FirstData Mastercard";

        public ScraperFirstData() : base(NAME, "FirstData", SCRAPERPRIORITY_NORMAL)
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
            return new ScraperContactFirstData();
        }
    }
}
