using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Galvira.Swift
{
	/// <summary>
	/// How the quantity of a holding is given (MT535 field :93B:).
	/// </summary>
	public enum SwiftQuantityType
	{
		Undefined = 0,
		None = 0,
		Null = 0,
		UNIT = 1,			// number of units
		Units = 1,
		FAMT = 2,			// face amount in a currency
		Currency = 2
	}

	/// <summary>
	/// How the price of a holding is given (MT535 fields :90A:/:90B:).
	/// </summary>
	public enum SwiftPriceType
	{
		None = 0,
		Null = 0,
		DEAL = 1,			// amount per unit
		AdvisedPrice = 1,
		OMON = 1,
		FCUR = 2,			// percent of the face amount
		PRCT = 2,
		Rate = 2,
		FUNT = 3			// percent on top of the face amount
	}

	/// <summary>
	/// An MT535 statement of holdings (or an MT571 statement of account) of a securities account.
	/// </summary>
	public class SwiftStatementOfHoldings
	{
		/// <summary>Reads the holdings of the first message; nMsgType is 535 or 571.</summary>
		public static SwiftStatementOfHoldings Read(int nMsgType, SwiftReader aReader)
		{
			SwiftStatementOfHoldings aHoldings = new SwiftStatementOfHoldings();
			SwiftStatementOfHoldingsFinancialInstrument aInstrument = null;
			SwiftStatementOfHoldingsSubBalance aSubBalance = null;
			SwiftField aField;
			while ((aField = aReader.ReadField()) != null && !aField.IsEndOfMessage) {
				string sContent = aField.Content;
				switch (aField.Tag) {
					case "16R":
						if (sContent == "FIN") {
							aInstrument = new SwiftStatementOfHoldingsFinancialInstrument();
							aHoldings.m_vInstruments.Add(aInstrument);
						} else if (sContent == "SUBBAL" && aInstrument != null) {
							aSubBalance = new SwiftStatementOfHoldingsSubBalance();
							aInstrument.AddSubBalance(aSubBalance);
						}
						break;
					case "16S":
						if (sContent == "FIN") aInstrument = null;
						else if (sContent == "SUBBAL") aSubBalance = null;
						break;
					default:
						if (aSubBalance != null) aSubBalance.ReadField(aField);
						else if (aInstrument != null) aInstrument.ReadField(aField);
						break;
				}
			}
			return aHoldings;
		}

		public int NumberOfFinancialInstruments
		{
			get { return m_vInstruments.Count; }
		}

		public SwiftStatementOfHoldingsFinancialInstrument this[int nIndex]
		{
			get { return m_vInstruments[nIndex]; }
		}

		private readonly List<SwiftStatementOfHoldingsFinancialInstrument> m_vInstruments =
						new List<SwiftStatementOfHoldingsFinancialInstrument>();
	}

	/// <summary>
	/// One holding of an MT535 statement (sequence FIN).
	/// </summary>
	public class SwiftStatementOfHoldingsFinancialInstrument
	{
		/// <summary>"ISIN DE0005140008", or null when only a national code is given.</summary>
		public string ISIN { get { return m_sISIN; } }
		/// <summary>German securities code ("/DE/514000").</summary>
		public string WKN { get { return m_sWKN; } }
		public SwiftTextLines SecurityName { get { return m_aSecurityName; } }
		public decimal Quantity { get { return m_dQuantity; } }
		public string QuantityCurrency { get { return m_sQuantityCurrency; } }
		public SwiftQuantityType QuantityType { get { return m_nQuantityType; } }
		public decimal Price { get { return m_dPrice; } }
		public string PriceCurrency { get { return m_sPriceCurrency; } }
		public SwiftPriceType PriceType { get { return m_nPriceType; } }
		public SwiftDate QuotationDateOfPrice { get { return m_tQuotationDate; } }
		public SwiftTime QuotationTimeOfPrice { get { return m_tQuotationTime; } }
		public decimal InterestRate { get { return m_dInterestRate; } }
		public SwiftDate MaturityDate { get { return m_tMaturityDate; } }
		public decimal CostPriceRate { get { return m_dCostPriceRate; } }
		public SwiftDate BuyingDate { get { return m_tBuyingDate; } }

		public int NumberOfSubBalances
		{
			get { return m_vSubBalances.Count; }
		}

		public SwiftStatementOfHoldingsSubBalance GetSubBalance(int nIndex)
		{
			return m_vSubBalances[nIndex];
		}

		internal void AddSubBalance(SwiftStatementOfHoldingsSubBalance aSubBalance)
		{
			m_vSubBalances.Add(aSubBalance);
		}

		internal void ReadField(SwiftField aField)
		{
			string sContent = aField.Content;
			Match aMatch;
			switch (aField.Tag) {
				case "35B":
					// "ISIN DE0005140008\n/DE/514000\nDeutsche Bank AG\nNamens-Aktien"
					List<string> vsName = new List<string>();
					foreach (string sLine in sContent.Split('\n')) {
						if (sLine.StartsWith("ISIN ")) m_sISIN = sLine.Substring(5).Trim();
						else if (sLine.StartsWith("/DE/")) m_sWKN = sLine.Substring(4).Trim();
						else if (sLine.StartsWith("/") && m_sWKN == null) m_sWKN = sLine.Trim();
						else vsName.Add(sLine);
					}
					m_aSecurityName = new SwiftTextLines(vsName.ToArray());
					break;
				case "93B":
					// ":AGGR//UNIT/100," or ":AGGR//FAMT/EUR1000,"
					aMatch = Regex.Match(sContent, @"^:AGGR//(UNIT|FAMT)/(N?)([A-Z]{3})?([\d,]+)");
					if (aMatch.Success) {
						m_nQuantityType = (aMatch.Groups[1].Value == "FAMT") ? SwiftQuantityType.FAMT : SwiftQuantityType.UNIT;
						m_sQuantityCurrency = aMatch.Groups[3].Success ? aMatch.Groups[3].Value : null;
						m_dQuantity = SwiftAmt.Parse(aMatch.Groups[4].Value);
						if (aMatch.Groups[2].Value == "N") m_dQuantity = -m_dQuantity;
					}
					break;
				case "90A":
				case "90B":
					// ":MRKT//PRCT/101,5" or ":MRKT//ACTU/EUR12,34"
					aMatch = Regex.Match(sContent, @"^:[A-Z]{4}//([A-Z]{4})/(N?)([A-Z]{3})?([\d,]+)");
					if (aMatch.Success) {
						m_nPriceType = (aMatch.Groups[1].Value == "PRCT") ? SwiftPriceType.PRCT : SwiftPriceType.AdvisedPrice;
						m_sPriceCurrency = aMatch.Groups[3].Success ? aMatch.Groups[3].Value : null;
						m_dPrice = SwiftAmt.Parse(aMatch.Groups[4].Value);
					}
					break;
				case "98A":
				case "98C":
					// ":PRIC//20200131" or ":PRIC//20200131153000"; ":MATU//20301231"
					aMatch = Regex.Match(sContent, @"^:([A-Z]{4})//(\d{8})(\d{6})?");
					if (aMatch.Success) {
						SwiftDate tDate = SwiftDate.Parse(aMatch.Groups[2].Value, SwiftDateFormat.YYYYMMDD);
						if (aMatch.Groups[1].Value == "PRIC") {
							m_tQuotationDate = tDate;
							if (aMatch.Groups[3].Success) {
								string sTime = aMatch.Groups[3].Value;
								m_tQuotationTime = new SwiftTime(Int32.Parse(sTime.Substring(0, 2)),
										Int32.Parse(sTime.Substring(2, 2)), Int32.Parse(sTime.Substring(4, 2)));
							}
						} else if (aMatch.Groups[1].Value == "MATU") {
							m_tMaturityDate = tDate;
						}
					}
					break;
				case "92A":
					// ":INTR//5,25"
					aMatch = Regex.Match(sContent, @"^:INTR//(N?)([\d,]+)");
					if (aMatch.Success) m_dInterestRate = SwiftAmt.Parse(aMatch.Groups[2].Value);
					break;
				case "70E":
					// ":HOLD//1STK++++20190315+\n2123,45+EUR": line 1 ends with the buying date,
					// line 2 holds the cost price and its currency
					if (!sContent.StartsWith(":HOLD//")) break;
					foreach (string sLine in sContent.Substring(7).Split('\n')) {
						string[] vsParts = sLine.Split('+');
						if (sLine.StartsWith("1")) {
							foreach (string sPart in vsParts) {
								if (sPart.Length == 8 && SwiftCharset.IsNumeric(sPart)) {
									m_tBuyingDate = SwiftDate.Parse(sPart, SwiftDateFormat.YYYYMMDD);
								}
							}
						} else if (sLine.StartsWith("2") && vsParts[0].Length > 1) {
							m_dCostPriceRate = SwiftAmt.Parse(vsParts[0].Substring(1));
						}
					}
					break;
			}
		}

		private string m_sISIN;
		private string m_sWKN;
		private SwiftTextLines m_aSecurityName = new SwiftTextLines();
		private decimal m_dQuantity;
		private string m_sQuantityCurrency;
		private SwiftQuantityType m_nQuantityType;
		private decimal m_dPrice;
		private string m_sPriceCurrency;
		private SwiftPriceType m_nPriceType;
		private SwiftDate m_tQuotationDate;
		private SwiftTime m_tQuotationTime;
		private decimal m_dInterestRate;
		private SwiftDate m_tMaturityDate;
		private decimal m_dCostPriceRate;
		private SwiftDate m_tBuyingDate;
		private readonly List<SwiftStatementOfHoldingsSubBalance> m_vSubBalances =
						new List<SwiftStatementOfHoldingsSubBalance>();
	}

	/// <summary>
	/// A part of a holding kept under its own key (MT535 sequence SUBBAL).
	/// </summary>
	public class SwiftStatementOfHoldingsSubBalance
	{
		/// <summary>The storage key of field :70C::SUBB// (e.g. a Lagerstelle), or null.</summary>
		public string PortfolioKey
		{
			get { return m_sPortfolioKey; }
		}

		internal void ReadField(SwiftField aField)
		{
			if (aField.Tag == "70C" && aField.Content.StartsWith(":SUBB//")) {
				string s = aField.Content.Substring(7).Replace("\n", " ").Trim();
				m_sPortfolioKey = (s.Length == 0) ? null : s;
			}
		}

		private string m_sPortfolioKey;
	}
}
