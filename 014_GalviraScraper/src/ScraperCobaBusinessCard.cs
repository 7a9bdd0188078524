/*
 * Recognises a family of credit-card products by a six-digit issuer code and, when it creates a
 * contact, picks the product name, login address and bank code that belong to that code.
 * OnCanScrape and OnCreateScraperContact both get the code from GetIssuerCode, which reads it from
 * the card number or, when there is no card number, from the German bank code. Each bank-code
 * constant is "99" followed by its issuer code, so an account stored under such a bank code maps
 * back to its card product. No icon name is passed to the base class.
 */
using Galvira.Sepa;
using Galvira.Json;
using Galvira.Crypto;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for Commerzbank credit cards (a.k.a. KreditkartenBanking.de).
    /// </summary>
    public class ScraperCobaBusinessCard : Scraper
    {
        // Business Card
        internal const string               BUSINESSCARD_INTERNET = "https://www.kreditkartenbanking.de/businesscard/cas/dispatch.do?bt_PRELON=1&ref=1500_CHAM&service=COS";

        internal const string               BUSINESSCARD_BANKCODE = "99512625";
        internal const string               BUSINESSCARD_ISSUERCODE = "512625";
        private const string                BUSINESSCARD_ISSUERCODE2 = "552757";

        // Corporate Card
        private const string                CORPORATECARD_INTERNET = "https://www.kreditkartenbanking.de/businesscard/cas/dispatch.do?bt_PRELON=1&ref=1500_CHAM&service=COS";

        private const string                CORPORATECARD_BANKCODE = "99552756";
        private const string                CORPORATECARD_ISSUERCODE = "552756";

        // Free Card
        private const string                FREECARD_INTERNET = "https://www.kreditkartenbanking.de/coba/cas/dispatch.do?bt_PRELON=1&ref=1500_COBA&service=COS";

        private const string                FREECARD_BANKCODE = "99520913";
        private const string                FREECARD_ISSUERCODE = "520913";

        // Bahncard
        private const string                BAHNCARD_INTERNET = "https://www.kreditkartenbanking.de/bahncard/cas/dispatch.do?bt_PRELON=1&ref=1500_KROKO&service=COS";

        private const string                BAHNCARD_BANKCODE = "99519344";
        private const string                BAHNCARD_ISSUERCODE = "519344";

        // Tchibo
        private const string                TCHIBO_INTERNET = "https://www.kreditkartenbanking.de/tchibo/cas/dispatch.do?bt_PRELON=1&ref=1500_TCHIBO&service=COS";

        private const string                TCHIBO_BANKCODE = "99514312";
        private const string                TCHIBO_ISSUERCODE = "514312";

        // Tui Card
        private const string                TUICARD_INTERNET = "https://www.kreditkartenbanking.de/tui/cas/dispatch.do?bt_PRELON=1&ref=1500_TUI&service=COS";

        private const string                TUICARD_BANKCODE = "99454618";
        private const string                TUICARD_ISSUERCODE = "454618";
        private const string                TUICARD_ISSUERCODE2 = "455055";

        // TUI Card Gold
        private const string                TUICARDGOLD_BANKCODE = "99479292";
        private const string                TUICARDGOLD_ISSUERCODE = "479292";

        // GRC Card
        private const string                GRCCARD_INTERNET = "https://www.kreditkartenbanking.de/grc/cas/dispatch.do?bt_PRELON=1&ref=1500_GRC&service=COS";


        /// <summary>
        /// The display name is read from the text table once, when the class is initialised.
        /// </summary>
        internal static readonly string NAME = Txt.Get("ScraperCobaBusinessCard_Name");


        public ScraperCobaBusinessCard() : base(NAME, null, SCRAPERPRIORITY_NORMAL)
        {
        }

        /// <summary>
        /// Returns true only when GetIssuerCode yields one of the nine listed codes. A null code,
        /// which comes from a malformed number or from missing data, gives false.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }
            string sIssuerCode = GetIssuerCode(aAcct);
            if (sIssuerCode != null)
            {
                switch (sIssuerCode)
                {
                case BUSINESSCARD_ISSUERCODE:
                case BUSINESSCARD_ISSUERCODE2:
                case CORPORATECARD_ISSUERCODE:
                case FREECARD_ISSUERCODE:
                case BAHNCARD_ISSUERCODE:
                case TCHIBO_ISSUERCODE:
                case TUICARD_ISSUERCODE:
                case TUICARD_ISSUERCODE2:
                case TUICARDGOLD_ISSUERCODE:
                    return true;
                default:
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// No null check is needed here, because GetIssuerCode returns null for a null account. In
        /// that case, and for any code that is not listed, the contact is still created with
        /// ProductName, BankCode and LoginURL all null.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            string sIssuerCode = GetIssuerCode(aAcct);

            string sProductName = null;
            string sLoginURL = null;
            string sBankCode = null;

            if (sIssuerCode != null)
            {
                switch (sIssuerCode)
                {
                // The two business-card prefixes share one product and both resolve to
                // BUSINESSCARD_BANKCODE, so the bank code alone does not show which prefix the
                // card had.
                case BUSINESSCARD_ISSUERCODE:
                case BUSINESSCARD_ISSUERCODE2:
                    sProductName = Txt.Get("ScraperContactCobaBusinessCard_DisplayName_BusinessCard");
                    sLoginURL = ScraperCobaBusinessCard.BUSINESSCARD_INTERNET;
                    sBankCode = BUSINESSCARD_BANKCODE;
                    break;
                case CORPORATECARD_ISSUERCODE:
                    sProductName = Txt.Get("ScraperContactCobaBusinessCard_DisplayName_CorporateCard");
                    sLoginURL = ScraperCobaBusinessCard.BUSINESSCARD_INTERNET;
                    sBankCode = CORPORATECARD_BANKCODE;
                    break;
                case FREECARD_ISSUERCODE:
                    sProductName = Txt.Get("ScraperContactCobaBusinessCard_DisplayName_FreeCard");
                    sLoginURL = ScraperCobaBusinessCard.FREECARD_INTERNET;
                    sBankCode = FREECARD_BANKCODE;
                    break;
                case BAHNCARD_ISSUERCODE:
                    sProductName = Txt.Get("ScraperContactCobaBusinessCard_DisplayName_BahnCard");
                    sLoginURL = ScraperCobaBusinessCard.BAHNCARD_INTERNET;
                    sBankCode = BAHNCARD_BANKCODE;
                    break;
                case TCHIBO_ISSUERCODE:
                    sProductName = Txt.Get("ScraperContactCobaBusinessCard_DisplayName_TchiboCard");
                    sLoginURL = ScraperCobaBusinessCard.TCHIBO_INTERNET;
                    sBankCode = TCHIBO_BANKCODE;
                    break;
                // Both TUICARD issuer codes map to TUICARD_BANKCODE. The TUICARDGOLD case below
                // keeps its own bank code but reuses the same display-name text and login address.
                case TUICARD_ISSUERCODE:
                case TUICARD_ISSUERCODE2:
                    sProductName = Txt.Get("ScraperContactCobaBusinessCard_DisplayName_TuiCard");
                    sLoginURL = ScraperCobaBusinessCard.TUICARD_INTERNET;
                    sBankCode = TUICARD_BANKCODE;
                    break;
                case TUICARDGOLD_ISSUERCODE:
                    sProductName = Txt.Get("ScraperContactCobaBusinessCard_DisplayName_TuiCard");
                    sLoginURL = ScraperCobaBusinessCard.TUICARD_INTERNET;
                    sBankCode = TUICARDGOLD_BANKCODE;
                    break;
                default:
                    break;
                }
            }

            return new ScraperContactCobaBusinessCard()
                {
                    ProductName = sProductName,
                    BankCode = sBankCode,
                    LoginURL = sLoginURL
                };
        }


        /// <summary>
        /// Returns a six-digit code or null. The card number in OtherId takes precedence and, when
        /// present, must be exactly 16 digits. A malformed card number gives null even if a usable
        /// bank code exists, because the bank code is consulted only when OtherId is empty.
        /// </summary>
        internal static string GetIssuerCode(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return null;
            }
            
            string sCardNo = aAcct.OtherId;
            // The variable is named sAcctNo but holds the German bank code.
            string sAcctNo = aAcct.GermanBankCode;
            if (string.IsNullOrEmpty(sCardNo) && string.IsNullOrEmpty(sAcctNo))
            {
                return null;
            }

            string sIssuerCode = null;
            if (!string.IsNullOrEmpty(sCardNo))
            {
                if (sCardNo.Length != 16 || !SepaUtil.IsNumeric(sCardNo))
                {
                    return null;
                }
                // For 5126251234567890 the code is 512625, which matches BUSINESSCARD_ISSUERCODE.
                sIssuerCode = sCardNo.Substring(0, 6);
            }
            else
            {
                if (sAcctNo.Length != 8 || !SepaUtil.IsNumeric(sAcctNo))
                {
                    return null;
                }
                // Drops the first two digits of the 8-digit bank code, so 99519344 becomes 519344,
                // which matches BAHNCARD_ISSUERCODE.
                sIssuerCode = sAcctNo.Substring(2);
            }

            return sIssuerCode;
        }
    }
}
