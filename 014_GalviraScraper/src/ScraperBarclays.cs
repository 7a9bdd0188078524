/*
 * Decides from the first six digits of a 16-digit card number whether a credit-card account
 * belongs to this issuer, and maps the same prefix to a localized product name when it creates the
 * contact. OnCanScrape and OnCreateScraperContact share the prefix constants. A prefix added to
 * one switch therefore also needs a case in the other; otherwise a card that is claimed gets the
 * unknown-card name.
 */
using System;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    // Barclaycard
    // https://de.barclaycard.de/

    public class ScraperBarclays : Scraper
    {
        internal static readonly string NAME                                    = Txt.Get("ScraperBarclays_Name");
        internal const string           BANKCODE                                = "99490638";

        internal const string           INTERNET                                = "https://banking.barclaycard.de";

        /// <summary>
        /// Six-digit prefixes that are compared with the start of the card number.
        /// </summary>
        private const string            ISSUERCODE                              = "490638";
        private const string            ISSUERCODE_GOLD_VISA                    = "?????1";
        private const string            ISSUERCODE_PLATINUM_VISA                = "415423";
        private const string            ISSUERCODE_PLATINUM_MASTERCARD          = "548081";
        private const string            ISSUERCODE_STUDENTS_VISA                = "?????2";
        private const string            ISSUERCODE_STUDENTS_MASTERCARD          = "?????3";
        private const string            ISSUERCODE_EUROWINGS_CLASSICVISA        = "429590";
        private const string            ISSUERCODE_UNKNOWN_MASTERCARD           = "540609";
        private const string            ISSUERCODE_UNKNOWN_MASTERCARD2          = "542555";

        public ScraperBarclays() : base(NAME, "Barclaycard", SCRAPERPRIORITY_NORMAL)
        {
        }

        /// <summary>
        /// The card must be of type "CRDC" with an OtherId of exactly 16 digits. For example,
        /// 4154230000000000 yields the prefix 415423 and is accepted, while a 15-digit number is
        /// rejected before any prefix is taken.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null || aAcct.TypeCode != "CRDC")
            {
                return false;
            }

            // Despite its name, sIssuerCode holds the whole card number; sIssuerCode2 below holds
            // its first six digits.
            string sIssuerCode = aAcct.OtherId;
            if (string.IsNullOrEmpty(sIssuerCode))
            {
                return false;
            }
            if (sIssuerCode.Length != 16 || !SepaUtil.IsNumeric(sIssuerCode))
            {
                return false;
            }

            string sIssuerCode2 = sIssuerCode.Substring(0, 6);
            switch (sIssuerCode2)
            {
                case ISSUERCODE:
                case ISSUERCODE_GOLD_VISA:
                case ISSUERCODE_PLATINUM_VISA:
                case ISSUERCODE_PLATINUM_MASTERCARD:
                case ISSUERCODE_STUDENTS_VISA:
                case ISSUERCODE_STUDENTS_MASTERCARD:
                case ISSUERCODE_EUROWINGS_CLASSICVISA:
                case ISSUERCODE_UNKNOWN_MASTERCARD:
                case ISSUERCODE_UNKNOWN_MASTERCARD2:
                    return true;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Unlike OnCanScrape, this does not check the account type. A null account throws
        /// ArgumentNullException, which the base CreateContact catches and turns into a null
        /// contact.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                throw new ArgumentNullException();
            }

            ScraperContactBarclays  contact         = new ScraperContactBarclays();

            string                  sIssuerCode     = aAcct.OtherId;
            string                  sProductName    = null;
            // There are three outcomes. An empty card number gives a contact with the unknown-card
            // name. A non-empty number that is not 16 digits gives no contact at all. A valid
            // number whose prefix is not listed also falls back to the unknown-card name.
            if (!string.IsNullOrEmpty(sIssuerCode))
            {
                if (sIssuerCode.Length != 16 || !SepaUtil.IsNumeric(sIssuerCode))
                {
                    return null;
                }

                string sIssuerCode2 = sIssuerCode.Substring(0, 6);
                switch (sIssuerCode2)
                {
                case ISSUERCODE:
                    sProductName = Txt.Get("ScraperContactBarclays_ProductName_NewVisa");
                    break;
                case ISSUERCODE_GOLD_VISA:
                    sProductName = Txt.Get("ScraperContactBarclays_ProductName_GoldVisa");
                    break;
                case ISSUERCODE_PLATINUM_VISA:
                    sProductName = Txt.Get("ScraperContactBarclays_ProductName_PlatinumVisa");
                    break;
                case ISSUERCODE_PLATINUM_MASTERCARD:
                    sProductName = Txt.Get("ScraperContactBarclays_ProductName_PlatinumMasterCard");
                    break;
                case ISSUERCODE_STUDENTS_VISA:
                    sProductName = Txt.Get("ScraperContactBarclays_ProductName_StudentsVisa");
                    break;
                case ISSUERCODE_STUDENTS_MASTERCARD:
                    sProductName = Txt.Get("ScraperContactBarclays_ProductName_StudentsMasterCard");
                    break;
                case ISSUERCODE_EUROWINGS_CLASSICVISA:
                    sProductName = Txt.Get("ScraperContactBarclays_ProductName_EurowingsClassic");
                    break;
                // ISSUERCODE_UNKNOWN_MASTERCARD and ISSUERCODE_UNKNOWN_MASTERCARD2 share one
                // product-name text.
                case ISSUERCODE_UNKNOWN_MASTERCARD:
                case ISSUERCODE_UNKNOWN_MASTERCARD2:
                    sProductName = Txt.Get("ScraperContactBarclays_ProductName_MasterCard");
                    break;
                default:
                    sProductName = Txt.Get("ScraperContactBarclays_ProductName_UnknownCard");
                    break;
                }
            }
            else
            {
                sProductName = Txt.Get("ScraperContactBarclays_ProductName_UnknownCard");
            }

            // Only ProductName is set on the contact; no bank code or login address is given to it
            // here.
            contact.ProductName = sProductName;

            return contact;
        }
    }
}
