using System;

using Galvira.Sepa;
using Galvira.Json;
using Galvira.Crypto;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for boon (from Boon Payment GmbH).
    /// "https://www.boonpayment.com/de/"
    /// </summary>
    public class ScraperBoon : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperBoon_Name");

        /// <summary>
        /// This is the same bank code as ScraperBankomo, but Boon never checks the bank code. It
        /// relies on card prefixes alone.
        /// </summary>
        internal const string               BANKCODE = "51230800";    // BLZ
        internal const string               INTERNET = "https://www.boonpayment.com/de/";

        /// <summary>
        /// Each entry is eight digits long and compared by StartsWith. For example,
        /// 5184042012345678 matches "51840420".
        /// </summary>
        internal static readonly string[]   g_vsIssuerCodesBoon = new string[]
        {
            "51840401",
            "51840420",
            "51840421",
            "51840432",
            "51840440",
            "51840452",
            "51840461",
            "51840467",
            "51840468",
            "51840477",
            "51840480",
            "54400610",
            "54400611",
            "54400643",
            "54400667",
            "54400677",
            "54400678"
        };

        internal const string               BRAND_NAME = "boon";


        public ScraperBoon() : base(NAME, "Boon", SCRAPERPRIORITY_NORMAL)
        {
        }

        /// <summary>
        /// Matches any account type with a 16-digit numeric OtherId that starts with one of the
        /// eight-digit prefixes below.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }
            string sCardNo = aAcct.OtherId;
            if (string.IsNullOrEmpty(sCardNo))
            {
                return false;
            }
            if (sCardNo.Length != 16 || !SepaUtil.IsNumeric(sCardNo))
            {
                return false;
            }

            if (_ContainsIssuerCode(g_vsIssuerCodesBoon, sCardNo))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null account throws. The base CreateContact catches this and returns null.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                throw new ArgumentNullException();
            }
            return new ScraperContactBoon();
        }


        /// <summary>
        /// Checks the specified card number starts with any of the specified issuer codes 
        /// from the specified list.
        /// </summary>
        /// <param name="vsIssuerCodes">One or more issuer code prefixes of 
        /// supported cards.</param>
        /// <param name="sCardNo">A card number.</param>
        /// <returns>True, if the card number starts with that issuer code.</returns>
        private static bool _ContainsIssuerCode(string[] vsIssuerCodes, string sCardNo)
        {
            // Returns on the first prefix match. An empty list always gives false.
            foreach (string sIssuerCode in vsIssuerCodes)
            {
                if (sCardNo.StartsWith(sIssuerCode))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
