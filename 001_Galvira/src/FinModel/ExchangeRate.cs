namespace Galvira.FinModel
{
    using System;

    /// <summary>
    /// Represents an exchange rate with base and term currency
    /// and the date and time when the rate was quoted.
    /// </summary>
    public class ExchangeRate : ModelObject
    {
        /// <summary>
        /// Creates a new exchange rate with default currency (EUR) and a rate of one.
        /// </summary>
        /// <param name="aModel">The model owning this exchange rate.</param>
        public ExchangeRate(Model aModel) : base(aModel)
        {
            m_sBaseCurrencyCode = "EUR";
            // A new rate is an identity rate, with base equal to term and a rate of 1.
            m_sTermCurrencyCode = m_sBaseCurrencyCode;
            m_dQuoteRate = 1.0000M;
        }

        /// <summary>
        /// Deserialize exchange rate.
        /// </summary>
        /// <param name="aModel">The model owning the exchange rate.</param>
        /// <param name="aBinData">Binary deserialization data.</param>
        internal ExchangeRate(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
        {
            // The fields are read in the exact order in which WriteBin writes them: base code,
            // term code, quote time, rate. Changing one side means changing the other.
            m_sBaseCurrencyCode = aBinData.ReadCode(3);
            m_sTermCurrencyCode = aBinData.ReadCode(3);
            m_tQuoteDateTime = aBinData.ReadDateTime();
            m_dQuoteRate = aBinData.ReadDecimal();
        }

        /// <summary>
        /// Serialize exchange rate.
        /// </summary>
        /// <param name="aBinData">Binary serialization data.</param>
        internal override void WriteBin(PersistBinData aBinData)
        {
            // The base data comes first, which matches the base(aModel, aBinData) call in the
            // deserializing constructor.
            base.WriteBin(aBinData);
            aBinData.WriteCode(m_sBaseCurrencyCode, 3);
            aBinData.WriteCode(m_sTermCurrencyCode, 3);
            aBinData.WriteDateTime(m_tQuoteDateTime);
            aBinData.WriteDecimal(m_dQuoteRate);
        }

        /// <summary>
        /// Get a short description of the exchange rate.
        /// </summary>
        /// <remarks>
        /// This member overrides <see cref="ModelObject.Caption"/>.
        /// </remarks>
        public override string Caption => ToString();

        /// <summary>
        /// True for the fixed euro rates of the former currencies, which are not stored.
        /// </summary>
        public bool Fixed { get; internal set; }

        /// <summary>
        /// Get or set the base currency code.
        /// </summary>
        public string BaseCurrencyCode {
            get { return m_sBaseCurrencyCode; }
            set {
                // The value is compared only after trimming, so an assignment that differs only in
                // padding leaves the object clean. SetDirty is called only on an actual change.
                string sCode = Model.Trim(value);
                if (sCode != m_sBaseCurrencyCode) {
                    m_sBaseCurrencyCode = sCode;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Get or set the term currency code.
        /// </summary>
        public string TermCurrencyCode {
            get { return m_sTermCurrencyCode; }
            set {
                string sCode = Model.Trim(value);
                if (sCode != m_sTermCurrencyCode) {
                    m_sTermCurrencyCode = sCode;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// The currency one euro (the base) is quoted in.
        /// </summary>
        public string TargetCurrencyCode {
            get { return TermCurrencyCode; }
            set { TermCurrencyCode = value; }
        }

        /// <summary>
        /// The rate as the rate form shows it: for a precious metal the price of one ounce in
        /// euro (the inverse of the quote), else the quote.
        /// </summary>
        public decimal QuoteDisplayPrice {
            get {
                AcctCurrencyInfo aCurrency = ModelRegionInfo.FindCurrency(m_sTermCurrencyCode);
                if (aCurrency != null && aCurrency.CurrencyType == AcctCurrencyTypes.PreciousMetal && m_dQuoteRate != 0)
                    return decimal.One / m_dQuoteRate;
                return m_dQuoteRate;
            }
        }

        /// <summary>
        /// Get or set the date and time when the exchange rate was quoted.
        /// </summary>
        public DateTime QuoteDateTime {
            get { return m_tQuoteDateTime; }
            set {
                if (value != m_tQuoteDateTime) {
                    m_tQuoteDateTime = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Get or set the exchange rate itself.
        /// </summary>
        public decimal QuoteRate {
            get { return m_dQuoteRate; }
            set {
                if (value != m_dQuoteRate) {
                    m_dQuoteRate = value;
                    SetDirty(false);
                }
            }
        }

        /// <summary>
        /// Compare this <see cref="ExchangeRate"/> to another <see cref="ExchangeRate"/>.
        /// </summary>
        /// <param name="aObject">Other <see cref="ExchangeRate"/> instance.</param>
        /// <returns>Zero if both <see cref="ExchangeRate"/> instances are same, less than zero if this
        /// <see cref="ExchangeRate"/> precedes the other <see cref="ExchangeRate"/> in the sort order, or greater
        /// than zero otherwise.</returns>
        public override int CompareTo(object aObject)
        {
            // The direct cast throws for objects of any other type.
            ExchangeRate aRate = (ExchangeRate)aObject;
            // Sorting is by base currency code and then by term currency code. Quote time and rate
            // are ignored, so two quotes for the same pair compare as equal.
            int nDiff = m_sBaseCurrencyCode.CompareTo(aRate.BaseCurrencyCode);
            if (nDiff == 0) {
                nDiff = m_sTermCurrencyCode.CompareTo(aRate.TermCurrencyCode);
            }
            return nDiff;
        }

        /// <summary>
        /// Return a short description of this exchange rate.
        /// </summary>
        /// <returns>Exchange rate description.</returns>
        public override string ToString()
        {
            // The rate is formatted with four decimals. For example: "1 EUR = 1.0850 USD".
            return "1 " + m_sBaseCurrencyCode + " = " + Model.FormatAmount(m_dQuoteRate, 4) + " " + m_sTermCurrencyCode;
        }

        private string m_sBaseCurrencyCode; // ISO-4217 currency code
        private string m_sTermCurrencyCode; // ISO-4217 currency code
        private DateTime m_tQuoteDateTime;
        private decimal m_dQuoteRate;
    }
}
