using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>Creates an FinPortfList object.</summary>
    /// <threadsafety static="true" instance="false"/>
    public class FinPortfListBuilder : FinOrderBuilder
    {
        /// <summary>Indicates whether a maximum number of entries is supported.</summary>
        /// <value>
        /// 	<b>true</b> if supported, otherwise <b>false</b>
        /// </value>
        public bool MaxEntriesAllowed
        {
            get
            {
                return GetBoolParameter(1);
            }
        }

        /// <summary>Indicates whether a portfolio securities list currency is supported.</summary>
        /// <value>
        /// 	<b>true</b> if supported, otherwise <b>false</b>
        /// </value>
        public bool PortfolioSecListCcyAvail
        {
            get
            {
                return GetBoolParameter(2);
            }
        }

        /// <summary>Indicates whether an exchange rate quality is supported.</summary>
        /// <value>
        /// 	<b>true</b> if supported, otherwise <b>false</b>
        /// </value>
        public bool ExchRateQualityAvailable
        {
            get
            {
                return GetBoolParameter(3);
            }
        }

        /// <summary>Builds a FinTS order.</summary>
        /// <param name="aOrderAcct">ordering account</param>
        /// <param name="sPortfolioSecurListCcy">portfolio securites list currency (ISO 4217 3-letter currency code, or <b>null</b>)</param>
        /// <param name="nExchRateQuality">exchange rate quality</param>
        /// <param name="nMaxNoEntries">max number of entries (0-999), or 0 for unlimited</param>
        /// <param name="sScrollRef">scroll ref</param>
        /// <returns>FinTS order</returns>
        /// <exception cref="System.ArgumentNullException">When <paramref name="aOrderAcct"/> is <b>null</b>.</exception>
        public FinPortfList Build(FinAcct aOrderAcct,
            string sPortfolioSecurListCcy, FinExchRateQuality nExchRateQuality,
            int nMaxNoEntries, string sScrollRef)
        {
            FinSegment aOrderSegment = BuildOrderSegment(aOrderAcct);
            // Element positions advance even when a value is omitted, so empty slots keep the
            // later elements in place. For version 4 and later: currency is 3, rate quality 4, max
            // entries 5, scroll reference 6. Below version 4: max entries 3, scroll reference 4.
            int nDE = 3;
            if (SegmentVersion >= 4)
            {
                if (sPortfolioSecurListCcy != null)
                {
                    aOrderSegment.SetStringElement(nDE, 1, sPortfolioSecurListCcy);
                }
                nDE++;
                if (nExchRateQuality != FinExchRateQuality.Undefined)
                {
                    aOrderSegment.SetIntegerElement(nDE, 1, (int)nExchRateQuality);
                }
                nDE++;
            }
            // Zero or a negative value leaves the element empty, which means unlimited. The upper
            // bound of 999 is not checked here.
            if (nMaxNoEntries > 0)
            {
                aOrderSegment.SetIntegerElement(nDE, 1, nMaxNoEntries);
            }
            nDE++;
            if (sScrollRef != null)
            {
                aOrderSegment.SetStringElement(nDE, 1, sScrollRef);
            }
            nDE++;
            FinPortfList aFinPortfList = new FinPortfList(aOrderSegment);
            return aFinPortfList;
        }

        /// <summary>Creates an FinOrderBuilder instance for a contact.</summary>
        /// <param name="aContact">FinTS contact</param>
        /// <exception cref="System.ArgumentNullException">When <paramref name="aContact"/> is <b>null</b>.</exception>
        public FinPortfListBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Portfolio)
        {
            // Versions are listed from newest to oldest, each with its response segment name and
            // the number passed as the fourth value.
            FinOrderSegmentInfo[] vOrderSegmentInfo =
                {
                    new FinOrderSegmentInfo("HKWPD", "HIWPDS", 6, 300),
                    new FinOrderSegmentInfo("HKWPD", "HIWPDS", 5, 220),
                    new FinOrderSegmentInfo("HKWPD", "HIWPDS", 4, 220),
                    new FinOrderSegmentInfo("HKWPD", "HIWPDS", 3, 210),
                    new FinOrderSegmentInfo("HKWPD", "HIWPDS", 2, 201)
                };
            Init(vOrderSegmentInfo);
        }
    }
}
