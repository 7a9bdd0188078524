/*
 * Recognises one issuer's credit-card accounts by the first six digits of a 16-digit card number
 * and builds a ScraperContactAdvanzia for them. It passes its name, the icon name "Advanzia" and
 * normal priority to the Scraper base class. The base class turns the account JSON into a
 * SepaAccount before it calls OnCanScrape or OnCreateScraperContact here. The service addresses,
 * script-name fragments and month names are internal constants kept for other code in the
 * assembly.
 */
using System;

using Galvira.Sepa;
using Galvira.Interweb;

namespace Galvira.Scraper
{
    // Advanzia Bank S.A. Mastercard Gold
    // https://www.advanzia.com/

    public class ScraperAdvanzia : Scraper
    {
        internal static readonly string NAME                        = Txt.Get("ScraperAdvanzia_Name");
        /// <summary>
        /// The bank code is "99" followed by the six digits of ISSUERCODE_MASTERCARD_GOLD.
        /// </summary>
        internal const string           BANKCODE                    = "99540187"; // BLZ

        internal const string           INTERNET                    = "https://mein.advanzia.com/";

        internal static readonly string[] CREDIT_NOCACHE_NAMES      = new string[]
        {
            "',jc='",
            "',kc='",
            "',lc='",
            "',mc='",
            "',nc='",
            "',oc='",
            "',pc='",
            "',qc='",
            "',rc='",
            "',sc='",
            "',tc='",
        };

        internal const string           CREDIT_NOCACHE
                                                                    = "https://mein.advanzia.com/advanzia-credit/credit/credit.nocache.js";

        internal const string           CREDIT                      = "https://mein.advanzia.com/advanzia-credit/credit/";
        internal const string           CREDIT_SERVICE              = "https://mein.advanzia.com/advanzia-credit/credit/creditService";
        internal const string           CAPTCHA_SERVICE             = "https://mein.advanzia.com/advanzia-credit/credit/captchaService";
        internal const string           CREDIT_POLICY               = "'creditService'";
        internal const string           CAPTCHA_POLICY              = "$moduleBase,'captchaService'";
        internal const string           CAPTCHA                     = "https://mein.advanzia.com/advanzia-credit/jcaptcha.jpg";

        // Followed by the document id.
        internal const string           CREDIT_SERVLET              = "https://mein.advanzia.com/advanzia-credit/creditServlet?action=openAsPdf&id=";

        /// <summary>
        /// German month names in calendar order, so index 0 is January and index 11 is December.
        /// </summary>
        internal static readonly string[] MONTHS_NAMES              = new string[]
        {
            "Januar", "Februar", "März", "April", "Mai", "Juni", "Juli", "August", "September", "Oktober", "November", "Dezember"
        };

        // Credit Card IIN Ranges

        public const string             ISSUERCODE_MASTERCARD_GOLD                  
                                                                    = "540187";
        public const string             ISSUERCODE_MASTERCARD_STANDARD              
                                                                    = "513143";

        public ScraperAdvanzia() : base(NAME, "Advanzia", SCRAPERPRIORITY_NORMAL)
        {
        }

        /// <summary>
        /// Three checks run in turn: the account type must be "CRDC", OtherId must be exactly 16
        /// digits, and its first six digits must equal one of the two issuer codes. For example, a
        /// card number starting 513143 passes, while one starting 513144 fails.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null || aAcct.TypeCode != "CRDC")
            {
                return false;
            }

            string sCardNo = aAcct.OtherId;
            if (string.IsNullOrEmpty(sCardNo))
            {
                return false;
            }
            // The length is checked before Substring(0, 6), so a shorter card number never reaches
            // that call.
            if (sCardNo.Length != 16 || !SepaUtil.IsNumeric(sCardNo))
            {
                return false;
            }

            string sIssuerCode = sCardNo.Substring(0, 6);
            switch (sIssuerCode)
            {
                case ISSUERCODE_MASTERCARD_GOLD:
                case ISSUERCODE_MASTERCARD_STANDARD:
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// The account is not read, so a null account still gets a new contact.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            return new ScraperContactAdvanzia();
        }
    }
}
