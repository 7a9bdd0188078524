/*
 * Keeps the model's currency exchange rates, each a base and term currency with a quote rate, and
 * converts amounts between them. Rates come from the persisted binary store, from fixed fallback
 * rates added after loading, from a downloaded XML cube of euro rates, from a JSON price quote, or
 * through InsertRate. The imports and InsertRate go through _UpdateRate, which drops any rate for
 * the same pair in either direction before inserting, while Convert and GetExchangeRate accept a
 * pair stored either way by inverting its rate. ShouldDownload and LastDownloadDateTime let
 * callers decide when to fetch again.
 */
using System;
using System.Xml;
using Galvira.Json;
using Galvira.Util;
using Galvira.Interweb;

namespace Galvira.FinModel {
	public class ExchangeRates : ModelCollection {

		#region Internal, static, I/O

		internal const string ECBRATESURL = "http://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml";
		internal const string BITCOINRATESURL = "http://api.bitcoincharts.com/v1/weighted_prices.json";

		/// <summary>
		/// Any failure, network or parse, yields null instead of an exception.
		/// </summary>
		internal static XmlDocument DownloadCubeXml() {
			try {
				HttpClient xHttpClient = new HttpClient();
				XmlDocument xCubeDocument = xHttpClient.HttpGetXml(ECBRATESURL);
				return xCubeDocument;
			} catch {
				return null;
			}
		}

		internal static string DownloadBitcoinJson() {
			try {
				HttpClient xHttpClient = new HttpClient();
				string sJson = xHttpClient.HttpGet(BITCOINRATESURL);
				return sJson;
			} catch {
				return null;
			}
		}

		internal ExchangeRates(Model aModel)
			: base(aModel, 42, PersistFormat.Bin) {
		}

		/// <summary>
		/// Keeps the first rate read for each base and term pair and drops later duplicates; always
		/// returns true.
		/// </summary>
		protected override bool OnReadBin(PersistBinData aBinData) {
			ExchangeRate xExchangeRate = new ExchangeRate(Model, aBinData);

			if (FindExchangeRate(xExchangeRate.BaseCurrencyCode, xExchangeRate.TermCurrencyCode) == null) {
				LoadObject(xExchangeRate);
			}

			return true;
		}

		/// <summary>
		/// Runs after the stored rates are read, so a stored EUR rate for any of these codes wins
		/// over the fixed value, which is marked Fixed.
		/// </summary>
		protected override bool OnFinishReadBin() {
			// These are the pre-euro have fallback fixed rates
			_LoadEuroRate("ATS", 13.7603M);
			_LoadEuroRate("BEF", 40.3399M);
			_LoadEuroRate("CYP", .585274M);
			_LoadEuroRate("DEM", 1.95583M);
			_LoadEuroRate("EEK", 15.6466M);
			_LoadEuroRate("ESP", 166.386M);
			_LoadEuroRate("FIM", 5.94573M);
			_LoadEuroRate("FRF", 6.55957M);
			_LoadEuroRate("GRD", 340.75M);
			_LoadEuroRate("IEP", .787564M);
			_LoadEuroRate("ITL", 1936.27M);
			_LoadEuroRate("LUF", 40.3399M);
			_LoadEuroRate("LTL", 3.4528M);
			_LoadEuroRate("LVL", .702804M);
			_LoadEuroRate("MTL", .4293M);
			_LoadEuroRate("NLG", 2.20371M);
			_LoadEuroRate("PTE", 200.482M);
			_LoadEuroRate("SIT", 239.64M);
			_LoadEuroRate("SKK", 30.126M);

			return base.OnFinishReadBin();
		}

		#endregion Internal

		public bool CanConvert(string sBaseCurrencyCode, string sTermCurrencyCode) {
			if (sBaseCurrencyCode == sTermCurrencyCode)
				return true;

			return (null != GetExchangeRate(sBaseCurrencyCode, sTermCurrencyCode));
		}

		/// <summary>
		/// Looks for the pair stored either way: the stored direction multiplies, the reverse
		/// divides, and the result is rounded to 2 places away from zero. With a stored EUR to USD
		/// rate of 1.0850, 100 EUR gives 108.50 and 108.50 USD gives 100.00. Returns 0 when no rate
		/// is found, and the value unchanged for zero or equal codes.
		/// </summary>
		public decimal Convert(string sBaseCurrencyCode, string sTermCurrencyCode, decimal dValue) {
			if (dValue == 0 || sBaseCurrencyCode == sTermCurrencyCode)
				return dValue;

			decimal dConverted = 0;

			foreach (ExchangeRate xRate in this) {
				if (xRate.BaseCurrencyCode == sBaseCurrencyCode && xRate.TermCurrencyCode == sTermCurrencyCode) {
					dConverted = decimal.Round(dValue * xRate.QuoteRate, 2, MidpointRounding.AwayFromZero);
					break;
				} else if (xRate.BaseCurrencyCode == sTermCurrencyCode && xRate.TermCurrencyCode == sBaseCurrencyCode) {
					dConverted = decimal.Round(dValue / xRate.QuoteRate, 2, MidpointRounding.AwayFromZero);
					break;
				}
			}

			return dConverted;
		}

		/// <summary>
		/// A reverse match yields a new ExchangeRate, not added to the collection, whose rate is 1
		/// divided by the stored rate rounded to 4 places: 1.0850 gives 0.9217.
		/// </summary>
		public ExchangeRate GetExchangeRate(string sBaseCurrencyCode, string sTermCurrencyCode) {
			foreach (ExchangeRate aRate in this) {
				if (aRate.BaseCurrencyCode == sBaseCurrencyCode && aRate.TermCurrencyCode == sTermCurrencyCode) {
					return aRate;
				} else if (aRate.BaseCurrencyCode == sTermCurrencyCode && aRate.TermCurrencyCode == sBaseCurrencyCode) {
					return new ExchangeRate(Model) {
						BaseCurrencyCode = sBaseCurrencyCode,
						TermCurrencyCode = sTermCurrencyCode,
						QuoteDateTime = aRate.QuoteDateTime,
						QuoteRate = decimal.Round(1 / aRate.QuoteRate, 4, MidpointRounding.AwayFromZero)
					};
				}
			}
			return null;
		}

		/// <summary>
		/// Adds a rate the person entered, in place of the rate of its pair, and saves the rates.
		/// </summary>
		public void InsertRate(ExchangeRate aExchangeRate) {
			_UpdateRate(aExchangeRate);
			Save();
		}

		/// <summary>
		/// Unlike GetExchangeRate this matches only the stored direction.
		/// </summary>
		public ExchangeRate FindExchangeRate(string sBaseCurrencyCode, string sTermCurrencyCode) {
			foreach (ExchangeRate xRate in this) {
				if (xRate.BaseCurrencyCode == sBaseCurrencyCode && xRate.TermCurrencyCode == sTermCurrencyCode) {
					return xRate;
				}
			}
			return null;
		}

		internal DateTime LastDownloadDateTime {
			get { return m_tLastDownloadDateTime; }
		}

		/// <summary>
		/// The threshold is 14:30 local time today once that time has passed, else 14:30 yesterday;
		/// true when the last import is older. At 10:00 with a last import yesterday at 15:00 the
		/// threshold is yesterday 14:30, so no download is due. Before any import the field holds
		/// DateTime.MinValue, so the answer is true.
		/// </summary>
		internal bool ShouldDownload {
			get {
				DateTime tDownloadTime = DateTime.Today.AddHours(14.5);
				DateTime tLastDownloadTime = ((DateTime.Now > tDownloadTime) ? tDownloadTime : tDownloadTime.AddDays(-1));
				return (m_tLastDownloadDateTime < tLastDownloadTime);
			}
		}

		/// <summary>
		/// Expects the rates under the root's first Cube child, then its first Cube child carrying
		/// the time attribute; each child of that gives one EUR-based rate. Missing elements or any
		/// parse failure return false, but rates imported before the failure stay in place.
		/// </summary>
		internal bool ImportCubeXml(XmlDocument aCubeDocument) {
			this.BeginUpdate();
			try {
				XmlElement xCube1Element = aCubeDocument.DocumentElement["Cube"];
				if (null == xCube1Element)
					return false;

				XmlElement xCube2Element = xCube1Element["Cube"];
				if (null == xCube2Element)
					return false;

				string sDate = xCube2Element.GetAttribute("time");
				DateTime tDate = XmlConvert.ToDateTime(sDate);

				foreach (XmlElement xCubeElement in xCube2Element) {
					string sCurrency = xCubeElement.GetAttribute("currency");
					decimal dRate = XmlConvert.ToDecimal(xCubeElement.GetAttribute("rate"));

					ExchangeRate aRate = new ExchangeRate(this.Model);
					aRate.BaseCurrencyCode = "EUR";
					aRate.TermCurrencyCode = sCurrency;
					aRate.QuoteDateTime = tDate;
					aRate.QuoteRate = dRate;
					_UpdateRate(aRate);
				}

				// Set only after every rate imported, so a failed import leaves ShouldDownload as
				// it was.
				m_tLastDownloadDateTime = DateTime.Now;
				return true;
			} catch {
			} finally {
				this.EndUpdate();
			}
			return false;
		}

		internal bool ImportBitcoinJson(string sJson) {
			try {
				JsonValue xJson = JsonValue.Parse(sJson);
				JsonValue xEurJson = xJson["EUR"];
				JsonValue x24hJson = xEurJson["24h"];
				string s24hPrice = x24hJson.ValueAsString;
				// The quoted value is inverted for the EUR base: a value of 20000 gives 0.00005. A
				// zero or malformed value throws and the method returns false.
				decimal dRate = 1 / XmlConvert.ToDecimal(s24hPrice);
				
				ExchangeRate aRate = new ExchangeRate(this.Model);
				aRate.BaseCurrencyCode = "EUR";
				aRate.TermCurrencyCode = "XBT";
				aRate.QuoteDateTime = DateTime.Now;
				aRate.QuoteRate = dRate;
				_UpdateRate(aRate);


				return true;
			} catch {
			}
			return false;
		}

		#region Private

		/// <summary>
		/// Adds the fixed rate only when no EUR-to-code rate is already held.
		/// </summary>
		private void _LoadEuroRate(string sTermCurrencyCode, decimal dRate) {
			if (null == FindExchangeRate("EUR", sTermCurrencyCode)) {
				ExchangeRate aExchangeRate = new ExchangeRate(this.Model);
				aExchangeRate.BaseCurrencyCode = "EUR";
				aExchangeRate.TermCurrencyCode = sTermCurrencyCode;
				aExchangeRate.QuoteRate = dRate;
				aExchangeRate.Fixed = true;
				LoadObject(aExchangeRate);
			}
		}

		/// <summary>
		/// Removes the stored rate for the pair and for its reverse before inserting, so an
		/// imported EUR to X rate replaces an X to EUR rate entered through InsertRate. BeginUpdate
		/// and EndUpdate are paired here and nest inside the pair held by ImportCubeXml.
		/// </summary>
		private void _UpdateRate(ExchangeRate aExchangeRate) {
			this.BeginUpdate();
			ExchangeRate aExistingRate = FindExchangeRate(aExchangeRate.BaseCurrencyCode, aExchangeRate.TermCurrencyCode);
			if (null != aExistingRate) {
				RemoveObject(aExistingRate);
			}
			aExistingRate = FindExchangeRate(aExchangeRate.TermCurrencyCode, aExchangeRate.BaseCurrencyCode);
			if (null != aExistingRate) {
				RemoveObject(aExistingRate);
			}
			InsertObject(aExchangeRate);
			this.EndUpdate();
		}

		/// <summary>
		/// Only ImportCubeXml sets this; the JSON import does not.
		/// </summary>
		private DateTime m_tLastDownloadDateTime;

		#endregion Private
	}
}
