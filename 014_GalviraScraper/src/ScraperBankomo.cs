using System;

using Galvira.Sepa;
using Galvira.Json;
using Galvira.Crypto;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for Bankomo/REISE BANK (Reisebank MasterCard).
    /// https://www.reisebank.de/
    /// </summary>
    public class ScraperBankomo : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperBankomo_Name");

        internal const string               BANKCODE = "51230800";    // BLZ
        internal const string               INTERNET = "https://account.reisebank.de/#/login";

        internal static readonly string[]   g_vsIssuerCodesBankomo = new string[]
        {
            "5570940" // BankOmo
        };

        internal const long                 STARTACCTNORANGE_BANKOMO = 2620000000L;
        internal const long                 ENDACCTNORANGE_BANKOMO   = 2629989999L;

        internal const string               BRAND_NAME = "ReiseBank";


        public ScraperBankomo() : base(NAME, "Bankomo", SCRAPERPRIORITY_NORMAL)
        {
        }

        /// <summary>
        /// Two routes to a match: an IBAN with this bank code and an account number in range, or
        /// otherwise a 16-digit card number with the issuer prefix.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }

            // German bank code and account number from the IBAN
            string sBankCode = null;
            string sAcctNo   = null;
            // The bank code and account number are read only when an IBAN is present. Without one,
            // both stay null and the card-number route decides.
            if (!string.IsNullOrEmpty(aAcct.IBAN.IBAN))
            {
                sBankCode = aAcct.GermanBankCode;
                sAcctNo   = aAcct.GermanAcctNo;
            }
            // Once the bank code matches, the result is final. An out-of-range account number
            // returns false without trying the card number.
            if (sBankCode == ScraperBankomo.BANKCODE && !string.IsNullOrEmpty(sAcctNo) && sAcctNo.Length <= 10)
            {
                long       nAcctNo;
                // If parsing fails, nAcctNo stays 0, which lies below the range, so the account is
                // rejected.
                long.TryParse(sAcctNo, out nAcctNo);
                // The range is inclusive on both ends. For example, 2620000000 and 2629989999
                // match, while 2629990000 does not.
                if (nAcctNo >= ScraperBankomo.STARTACCTNORANGE_BANKOMO && nAcctNo <= ScraperBankomo.ENDACCTNORANGE_BANKOMO)
                {
                    return true;
                }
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

            // The issuer prefix here is seven digits, longer than the usual six, so it matches by
            // StartsWith rather than by an exact six-digit lookup.
            if (_ContainsIssuerCode(g_vsIssuerCodesBankomo, sCardNo))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Throws on null, unlike scrapers that return null. CreateContact in the base class
        /// catches the exception and returns null.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                throw new ArgumentNullException();
            }
            return new ScraperContactBankomo();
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
            // The first matching prefix wins. Order does not matter, because only a yes or no is
            // returned.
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
