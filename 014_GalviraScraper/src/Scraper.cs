using System;
using Galvira.Sepa;
using Galvira.Json;
using Galvira.Supa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Abstract base class for implementing <see cref="IScraper" />.
    /// </summary>
    public abstract class Scraper : IScraper
    {
        /// <summary>
        /// Sits below SCRAPERPRIORITY_LOW (10), so a scraper with this priority loses to every
        /// public priority level.
        /// </summary>
        internal const int                  SCRAPERPRIORITY_FINTS = 1;
        /// <summary>
        /// Low priority. Scraper does not take priority over if 
        /// there is another more specific scraper for that account.
        /// </summary>
        public  const int                   SCRAPERPRIORITY_LOW = 10;
        /// <summary>
        /// Normal scraper.
        /// </summary>
        public  const int                   SCRAPERPRIORITY_NORMAL = 100;
        /// <summary>
        /// High priority. Scraper takes priority over ones
        /// with lower priority.
        /// </summary>
        public  const int                   SCRAPERPRIORITY_HIGH = 1000;
        /// <summary>
        /// Dummy test scraper.
        /// </summary>
        internal const int                  SCRAPERPRIORITY_DUMMY = 10000;

        private string                      m_sClassName;
        private string                      m_sName;
        private int                         m_nPriority;
        private string                      m_sIconName;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sName">The multilingual display name of this scraper.</param>
        /// <param name="sIconName">Optional icon name.</param>
        /// <param name="nPriority">Scraper priority.</param>
        public Scraper(string sName, string sIconName = null, int nPriority = SCRAPERPRIORITY_NORMAL)
        {
            // The display name is required. Null throws ArgumentNullException and an empty string
            // throws ArgumentException, so Name is never null or empty after construction.
            if (sName == null)
            {
                throw new ArgumentNullException();
            }
            if (sName == string.Empty)
            {
                throw new ArgumentException();
            }
            // The class name minus a leading "Scraper" prefix becomes ClassName. For example,
            // ScraperAmEx gives "AmEx". A class not starting with "Scraper" keeps its full name.
            string sClassName = this.GetType().Name;
            if (sClassName.StartsWith("Scraper"))
            {
                sClassName = sClassName.Substring(7);
            }
            m_sClassName = sClassName;
            m_sName = sName;
            m_nPriority = nPriority;
            m_sIconName = sIconName;
        }

        /// <summary>
        /// Must be implemented by subclass.
        /// </summary>
        /// <param name="aAcct">The account to check.</param>
        /// <returns>True, if this scraper can handle that account.</returns>
        public abstract bool OnCanScrape(SepaAccount aAcct);

        /// <summary>
        /// Optional method for subclass to override.
        /// </summary>
        /// <returns>Name of image file for account icon.</returns>
        public virtual string OnGetIconName(SepaAccount aAcct)
        {
            return m_sIconName;
        }

        /// <summary>
        /// Must be implemented by subclass.
        /// </summary>
        /// <param name="aAcct">SepaAccount for this account.</param>
        /// <returns></returns>
        public abstract IScraperContact OnCreateScraperContact(SepaAccount aAcct);

        //----------------------------------------------
        // IScraper Implementation
        //----------------------------------------------

        public string ClassName
        {
            get
            {
                return m_sClassName;
            }
        }

        public string Name
        {
            get
            {
                return m_sName;
            }
        }

        public int Priority
        {
            get
            {
                return m_nPriority;
            }
        }

        /// <summary>
        /// Returns null rather than throwing for a null account, an invalid IBAN or any conversion
        /// or subclass failure. Callers must treat null as "no icon".
        /// </summary>
        public string GetIconName(JsonObject jsAcct)
        {
            if (jsAcct == null)
            {
                return null;
            }

            // Protect against bad scraper details

            string sIBAN = jsAcct.GetIfNotEmpty("AcctIBAN");
            // A missing IBAN is allowed, so card-only accounts still reach the subclass. A present
            // but invalid IBAN is rejected before conversion.
            if (!string.IsNullOrEmpty(sIBAN) && !SepaIBAN.IsValid(sIBAN))
            {
                return null;
            }

            try
            {
                // Any exception from conversion or from the subclass override is swallowed and
                // turned into null.
                SepaAccount aAcct = SupaConverter.ProduceAccount(jsAcct);
                return this.OnGetIconName(aAcct);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This follows the same guards as GetIconName, but every failure path yields false. A
        /// scraper that throws simply does not claim the account.
        /// </summary>
        public bool CanScrape(JsonObject jsAcct)
        {
            if (jsAcct == null)
            {
                return false;
            }

            // Protect against bad scraper details

            string sIBAN = jsAcct.GetIfNotEmpty("AcctIBAN");
            if (!string.IsNullOrEmpty(sIBAN) && !SepaIBAN.IsValid(sIBAN))
            {
                return false;
            }

            try
            {
                SepaAccount aAcct = SupaConverter.ProduceAccount(jsAcct);
                return this.OnCanScrape(aAcct);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the other two entry points, a null account throws here. There is no IBAN
        /// pre-check, and any exception during conversion or creation turns into a null contact.
        /// </summary>
        public IScraperContact CreateContact(JsonObject jsAcct)
        {
            if (jsAcct == null)
            {
                throw new ArgumentNullException();
            }

            // Protect against bad scraper details

            try
            {
                SepaAccount aAcct = SupaConverter.ProduceAccount(jsAcct);
                return this.OnCreateScraperContact(aAcct);
            }
            catch
            {
                return null;
            }
        }
    }
}
