using System.Collections.ObjectModel;
using Sepa = Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Collection of credit card information entries.
    /// </summary>
    class ScraperCreditCardInfos : Collection<ScraperCreditCardInfo>
    {
        /// <summary>
        /// Icon name
        /// </summary>
        public string DefaultIconName
        {
            get;
            set;
        }


        /// <summary>
        /// Login URl
        /// </summary>
        public string DefaultLoginUrl
        {
            get;
            set;
        }


        /// <summary>
        /// Add a credit card entry.
        /// </summary>
        public void AddCard(string sCardName, string sIconName, string sLoginUrl, params string[] vsBinRanges)
        {
            ScraperCreditCardInfo aCardInfo = new ScraperCreditCardInfo(
                sCardName,
                sIconName ?? DefaultIconName,
                sLoginUrl ?? DefaultLoginUrl,
                vsBinRanges);

            Add(aCardInfo);
        }


        /// <summary>
        /// Find the credit card entry matching any given credit card number.
        /// </summary>
        public ScraperCreditCardInfo FindCard(string sCreditCardNo)
        {
            // Trimmed before the length check, so surrounding spaces do not make a valid number
            // fail.
            sCreditCardNo = ScraperUtil.Trim(sCreditCardNo, int.MaxValue);

            // Only 16-digit numeric strings are looked up; other lengths always yield null.
            if (string.IsNullOrEmpty(sCreditCardNo) || sCreditCardNo.Length != 16 || !Sepa.SepaUtil.IsNumeric(sCreditCardNo))
            {
                return null;
            }

            // Returns the first match in insertion order, so add more specific entries before
            // broader ones.
            foreach (ScraperCreditCardInfo aScraperCreditCardInfo in this)
            {
                if (aScraperCreditCardInfo.ContainsCard(sCreditCardNo))
                {
                    return aScraperCreditCardInfo;
                }
            }

            return null;
        }


        /// <summary>
        /// Is there an entry for the given credit card number?
        /// </summary>
        public bool ContainsCard(string sCreditCardNo)
        {
            return FindCard(sCreditCardNo) != null;
        }


        /// <summary>
        /// Get the card name of the given credit card number.
        /// </summary>
        public string GetCardName(string sCreditCardNo)
        {
            ScraperCreditCardInfo aCardInfo = FindCard(sCreditCardNo);
            return aCardInfo != null ? aCardInfo.CardName : null;
        }


        /// <summary>
        /// Get the icon name of the given credit card number.
        /// </summary>
        public string GetIconName(string sCreditCardNo)
        {
            ScraperCreditCardInfo aCardInfo = FindCard(sCreditCardNo);
            return aCardInfo != null ? aCardInfo.IconName : null;
        }
    } // ScraperCreditCardInfos
} // Galvira.Scraper
