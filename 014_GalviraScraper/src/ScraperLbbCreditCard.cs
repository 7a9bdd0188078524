using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Scraper for the credit cards of Landesbank Berlin (LBB, Amazon, ADAC, AirBerlin, prepaid).
    /// https://kreditkarten-banking.lbb.de/lbb/
    /// </summary>
    public class ScraperLbbCreditCard : Scraper
    {
        internal static readonly string     NAME = Txt.Get("ScraperLbbCreditCard_Name");

        internal const string               INTERNET = "https://kreditkarten-banking.lbb.de/lbb/";

        /// <summary>
        /// The card products, known by the first four digits of the card number.
        /// </summary>
        private static readonly ScraperCreditCardInfos g_aCards = _CreateCards();

        public ScraperLbbCreditCard() : base(NAME, "Lbb", SCRAPERPRIORITY_NORMAL)
        {
        }

        /// <summary>
        /// Matches a 16-digit card number of one of the card products.
        /// </summary>
        public override bool OnCanScrape(SepaAccount aAcct)
        {
            if (aAcct == null)
            {
                return false;
            }
            return g_aCards.ContainsCard(aAcct.OtherId);
        }

        public override string OnGetIconName(SepaAccount aAcct)
        {
            return g_aCards.GetIconName(aAcct.OtherId) ?? base.OnGetIconName(aAcct);
        }

        /// <summary>
        /// The contact is named after the card product of the card number.
        /// </summary>
        public override IScraperContact OnCreateScraperContact(SepaAccount aAcct)
        {
            ScraperContactLbbCreditCard aContact = new ScraperContactLbbCreditCard();
            ScraperCreditCardInfo aCardInfo = g_aCards.FindCard(aAcct?.OtherId);
            if (aCardInfo != null)
            {
                aContact.ProductName = aCardInfo.CardName;
                aContact.LoginURL = aCardInfo.LoginUrl;
            }
            return aContact;
        }

        private static ScraperCreditCardInfos _CreateCards()
        {
            ScraperCreditCardInfos aCards = new ScraperCreditCardInfos();
            aCards.DefaultIconName = "Lbb";
            aCards.DefaultLoginUrl = INTERNET;
            aCards.AddCard(Txt.Get("ScraperContactLbbCreditCard_TypeLBB"), null, null, "4282", "4544", "4555");
            aCards.AddCard(Txt.Get("ScraperContactLbbCreditCard_TypeAmazon"), null, null, "4344");
            aCards.AddCard(Txt.Get("ScraperContactLbbCreditCard_TypeADAC"), null, null, "4216", "5268", "5160", "5460", "4363", "4568");
            aCards.AddCard(Txt.Get("ScraperContactLbbCreditCard_TypeAirBerlin"), null, null, "4451");
            aCards.AddCard(Txt.Get("ScraperContactLbbCreditCard_TypePrepaid"), null, null, "4213");
            return aCards;
        }
    }
}
