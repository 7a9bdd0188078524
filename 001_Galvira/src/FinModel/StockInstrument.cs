using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.StockPrice

	/// <summary>
	/// The price of a security on a day.
	/// </summary>
	public sealed class StockPrice
	{
		private DateTime m_tDate;
		private decimal m_dPrice;

		public StockPrice(DateTime tDate, decimal dPrice)
		{
			m_tDate = tDate;
			m_dPrice = dPrice;
		}

		public DateTime Date
		{
			get { return m_tDate; }
		}

		public decimal Price
		{
			get { return m_dPrice; }
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.StockPrices

	/// <summary>
	/// The known prices of a security, oldest first.
	/// </summary>
	public sealed class StockPrices : List<StockPrice>
	{
		public void AddPrice(DateTime tDate, decimal dPrice)
		{
			int i = FindIndex(aPrice => aPrice.Date >= tDate);
			if (i < 0)
				Add(new StockPrice(tDate, dPrice));
			else if (this[i].Date == tDate)
				this[i] = new StockPrice(tDate, dPrice);
			else
				Insert(i, new StockPrice(tDate, dPrice));
		}

		/// <summary>
		/// The last price known on the day; before the first price, the first.
		/// </summary>
		public StockPrice GetPrice(DateTime tDate)
		{
			StockPrice aResult = (Count > 0) ? this[0] : null;
			foreach (StockPrice aPrice in this)
			{
				if (aPrice.Date > tDate)
					break;
				aResult = aPrice;
			}
			return aResult;
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.StockInstrument

	/// <summary>
	/// A security with its price history.
	/// </summary>
	public sealed class StockInstrument
	{
		private string m_sISIN;
		private StockPrices m_vPrices = new StockPrices();

		public StockInstrument(string sISIN)
		{
			m_sISIN = sISIN;
		}

		public string ISIN
		{
			get { return m_sISIN; }
		}

		public StockPrices Prices
		{
			get { return m_vPrices; }
		}
	}
}
