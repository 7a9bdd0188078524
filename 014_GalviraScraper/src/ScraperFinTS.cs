using System;
using System.IO;
using Galvira.Sepa;
using Galvira.FinTS.Banks;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for every bank with a FinTS PIN/TAN server (see
    /// <see cref="ScraperService.RegisterFinTSScraper"/>). It loses to every other scraper.
    /// </summary>
    public class ScraperFinTS : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperFinTS_Name");

        /// <summary>
        /// The banks register (FinBanks.dat among the program's assets) that names each bank's
        /// FinTS server; without it no bank is known.
        /// </summary>
        private FinBanksFile                m_aBanksFile = new FinBanksFile();

        public ScraperFinTS() : base(NAME, null, SCRAPERPRIORITY_FINTS)
        {
            string sFileName = Path.Combine(AppContext.BaseDirectory, "Assets", "FinBanks.dat");
            if (File.Exists(sFileName))
            {
                m_aBanksFile.Load(sFileName);
            }
        }

        /// <summary>
        /// Matches an account of a bank whose FinTS server has an HTTPS (PIN/TAN) address.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            return _FindBank(aAcct) != null;
        }

        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            FinBanksInfo aBanksInfo = _FindBank(aAcct);
            if (aBanksInfo == null)
            {
                return null;
            }
            ScraperContactFinTS aContact = new ScraperContactFinTS();
            aContact.Init(aBanksInfo);
            return aContact;
        }

        private FinBanksInfo _FindBank(SepaAccount aAcct)
        {
            FinBanksInfo aBanksInfo = aAcct == null ? null : m_aBanksFile.FindBank(aAcct.GermanBankCode);
            if (aBanksInfo == null || aBanksInfo.Server == null || String.IsNullOrEmpty(aBanksInfo.Server.HttpCommAddress))
            {
                return null;
            }
            return aBanksInfo;
        }
    }
}
