/*
 * Matches a card number against one card product. The constructor sorts each given BIN entry into
 * a text prefix or an inclusive numeric range of full card numbers. ContainsCard first tests the
 * prefixes, then the ranges. Name, icon and login address are stored unchanged and exposed
 * read-only. ScraperCreditCardInfos builds these objects through AddCard and asks ContainsCard for
 * each one in FindCard.
 */
using System.Collections.Generic;

namespace Galvira.Scraper
{
    /// <summary>
    /// Information about a credit card product, identified by BIN prefixes
    /// or numeric card number ranges.
    /// </summary>
    class ScraperCreditCardInfo
    {
        private string m_sCardName;
        private string m_sIconName;
        private string m_sLoginUrl;
        /// <summary>
        /// Both arrays are filled once by the constructor and are not reassigned afterwards;
        /// prefixes are compared as text, ranges as numbers.
        /// </summary>
        private string[] m_vsBinPrefixes;
        private NumericRange[] m_vNumericRanges;


        /// <summary>
        /// Each BIN range is either a prefix or a range "from-to" of full card numbers.
        /// </summary>
        public ScraperCreditCardInfo(string sCardName, string sIconName, string sLoginUrl, params string[] vsBinRanges)
        {
            m_sCardName = sCardName;
            m_sIconName = sIconName;
            m_sLoginUrl = sLoginUrl;

            List<string> vsBinPrefixes = new List<string>();
            List<NumericRange> vNumericRanges = new List<NumericRange>();

            foreach (string sBinRange in vsBinRanges)
            {
                // Only an entry with exactly one dash becomes a range. "1000-1999" gives
                // FromCardNo 1000 and ToCardNo 1999, while "45" and "1-2-3" (three parts) are both
                // stored as prefixes.
                string[] vsParts = sBinRange.Split('-');
                if (vsParts.Length == 2)
                {
                    NumericRange aRange = new NumericRange();
                    // ulong.Parse throws if either side of the dash is not a plain non-negative
                    // integer, so one bad range string makes construction fail.
                    aRange.FromCardNo = ulong.Parse(vsParts[0]);
                    aRange.ToCardNo = ulong.Parse(vsParts[1]);
                    vNumericRanges.Add(aRange);
                }
                else
                {
                    vsBinPrefixes.Add(sBinRange);
                }
            }

            m_vsBinPrefixes = vsBinPrefixes.ToArray();
            m_vNumericRanges = vNumericRanges.ToArray();
        }


        /// <summary>
        /// Card name
        /// </summary>
        public string CardName
        {
            get { return m_sCardName; }
        }


        /// <summary>
        /// Icon name
        /// </summary>
        public string IconName
        {
            get { return m_sIconName; }
        }


        /// <summary>
        /// Login URL
        /// </summary>
        public string LoginUrl
        {
            get { return m_sLoginUrl; }
        }


        /// <summary>
        /// Does the given credit card number belong to this entry?
        /// </summary>
        public bool ContainsCard(string sCreditCardNo)
        {
            if (m_vsBinPrefixes == null || m_vNumericRanges == null)
            {
                return false;
            }

            // A null or empty number matches nothing, so an empty prefix such as "" can never
            // cause a match here.
            if (string.IsNullOrEmpty(sCreditCardNo))
            {
                return false;
            }

            foreach (string sBinPrefix in m_vsBinPrefixes)
            {
                // Prefixes are tried before ranges, so a prefix hit returns without the card
                // number ever being parsed.
                if (sCreditCardNo.StartsWith(sBinPrefix))
                {
                    return true;
                }
            }

            if (m_vNumericRanges.Length != 0)
            {
                // The number is parsed only when ranges exist. FindCard passes only 16-digit
                // numeric strings, and those stay below 10^16, well inside the ulong maximum of
                // about 1.8×10^19.
                ulong nCardNo = ulong.Parse(sCreditCardNo);
                foreach (NumericRange aRange in m_vNumericRanges)
                {
                    // Both bounds are inclusive: with the range 1000-1999, both 1000 and 1999
                    // match and 2000 does not.
                    if (nCardNo >= aRange.FromCardNo && nCardNo <= aRange.ToCardNo)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        private class NumericRange
        {
            public ulong FromCardNo;
            public ulong ToCardNo;
        }
    } // ScraperCreditCardInfo
} // Galvira.Scraper
