/*
 * Claims credit-card accounts whose OtherId is a 15-digit number beginning with 34 or 37 and
 * creates a ScraperContactAmEx for them, registered under the icon name "AmExNew" at normal
 * priority.
 */
using System;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    // American Express Vertragspartner in Deutschland
    // https://www.americanexpress.com/de/

    public class ScraperAmEx : Scraper
    {
        internal static readonly string NAME                        = Txt.Get("ScraperAmEx_Name");
        internal const string           BANKCODE                    = "99375099"; // BLZ

        internal const string           INTERNET                    = "https://www.americanexpress.com/de/";
        private const string            ISSUERCODE_34               = "34";
        private const string            ISSUERCODE_37               = "37";

        public ScraperAmEx() : base(NAME, "AmExNew", SCRAPERPRIORITY_NORMAL)
        {
        }

        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null || aAcct.TypeCode != "CRDC")
            {
                return false;
            }

            string sCardNo = aAcct.OtherId;
            // A 15-digit number such as 371234567890123 passes this check and goes on to the
            // prefix test; a 16-digit number is rejected here even if it starts with 37.
            if (string.IsNullOrEmpty(sCardNo)
            || sCardNo.Length != 15
            || !SepaUtil.IsNumeric(sCardNo))
            {
                return false;
            }

            return sCardNo.StartsWith(ISSUERCODE_34) || sCardNo.StartsWith(ISSUERCODE_37);
        }

        /// <summary>
        /// The account is ignored, and each call returns a fresh contact.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactAmEx();
        }
    }
}
