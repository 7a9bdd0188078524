/*
 * Registers a scraper with the icon name "TellalixBk" whose OnCanScrape returns false for every
 * account, so the base CanScrape never reports a match for it. A contact can still be made
 * directly through CreateContact.
 */
using Galvira.Sepa;

namespace Galvira.Scraper
{
    // https://www.valnoria.de/
    public class ScraperValnoRia : Scraper
    {
        internal static readonly string NAME                        = Txt.Get("ScraperValnoRia_Name");
        internal const string           INTERNET                    = "https://www.valnoria.de/ptlweb/WebPortal?bankid=8008";
        internal const string           BANKCODE                    = "30060601"; // BLZ

        public ScraperValnoRia() : base(NAME, "TellalixBk", SCRAPERPRIORITY_NORMAL)
        {
        }

        public override bool OnCanScrape(SepaAccount aAcct)
        {
            return false;
        }

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            // A null account gives null rather than an exception.
            if (aAcct == null)
            {
                return null;
            }
            return new ScraperContactValnoRia();
        }
    }
}
