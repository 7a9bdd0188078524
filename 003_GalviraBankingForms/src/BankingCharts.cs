/*
 * Builds chart models for the banking views: monthly income against expenses with a highlighted
 * selection, a daily balance reaching into the future, and a daily portfolio value. Subclasses
 * supply only the theme colours, through GetAppThemeColor. Each builder fills one value per column
 * and labels columns with upper-case month abbreviations. Balances and portfolio values are summed
 * across the given accounts after any foreign currency is converted to the requested one through
 * the model's exchange rates. CategoryTotalsChart keeps the source totals and the selected column
 * range, so callers can map a column back to its month.
 */
using System;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Charting;
namespace Galvira.BankingForms
{
	/*************************************************************************************************/
	public class CategoryTotalsChart : Chart
	{
		/// <summary>
		/// One entry per chart column, in the same order; the base chart is created with one column
		/// per entry and two rows.
		/// </summary>
		private CategoryTotals[] m_vTotals;
		/// <summary>
		/// A value of -1 in both selection fields means no column is selected; they change only
		/// through SetSelection.
		/// </summary>
		private int m_nFirstColumnSelected = -1;
		private int m_nLastColumnSelected = -1;

		/*---------------------------------------------------------------------------------------------*/
		public CategoryTotalsChart(CategoryTotals[] vTotals) :
			base(vTotals.Length, 2, true)
		{
			m_vTotals = vTotals;
		}

		/*---------------------------------------------------------------------------------------------*/
		public CategoryTotals GetMonthTotals(int nColumn)
		{
			// Out-of-range indexes, including -1 from an empty selection, return null instead of
			// throwing.
			if (nColumn >= 0 && nColumn < m_vTotals.Length)
			{
				return m_vTotals[nColumn];
			}
			else
			{
				return null;
			}
		}

		/*---------------------------------------------------------------------------------------------*/
		public int FirstColumnSelected
		{
			get
			{
				return m_nFirstColumnSelected;
			}
		}

		/*---------------------------------------------------------------------------------------------*/
		public int LastColumnSelected
		{
			get
			{
				return m_nLastColumnSelected;
			}
		}

		/*---------------------------------------------------------------------------------------------*/
		internal void SetSelection(int nFirstColumnSelected, int nLastColumnSelected)
		{
			m_nFirstColumnSelected = nFirstColumnSelected;
			m_nLastColumnSelected = nLastColumnSelected;
		}
	}

	//-------------------------------------------------------------------------------------------------------------------------

	/*************************************************************************************************/
	public abstract class BankingCharts
	{

		/*---------------------------------------------------------------------------------------------*/
		public CategoryTotalsChart CreateCategoryTotalsChart(CategoryTotals[] vChartMonthlyTotals,
			CategoryTotalsSelection tCurrentSelection)
		{
			// This start date (the first month's) is never read below.
			DateTime tChartStartDate = (vChartMonthlyTotals.Length > 0) ? vChartMonthlyTotals[0].StartDate : DateTime.Today;

			ChartColor aLabelCaptionAppThemeColor = GetAppThemeColor(AppThemeColors.ChartLabel);
			ChartColor aScaleAppThemeColor = GetAppThemeColor(AppThemeColors.ChartScale);
			ChartColor aIncomeAppThemeColor = GetAppThemeColor(AppThemeColors.ChartPositive);
			ChartColor aExpenseAppThemeColor = GetAppThemeColor(AppThemeColors.ChartNegative);
			ChartColor aLabelBackgroundAppThemeColor = GetAppThemeColor(AppThemeColors.ChartLabelBackground);
			ChartColor aLabelForegroundAppThemeColor = GetAppThemeColor(AppThemeColors.ChartLabelForeground);

			CategoryTotalsChart aChart = new CategoryTotalsChart(vChartMonthlyTotals);
			// Row 0 plots income and row 1 plots expenses, each in its own theme colour; the
			// individual values below pass ChartColor.Empty.
			aChart.Rows[0].ValueColor = aIncomeAppThemeColor;
			aChart.Rows[1].ValueColor = aExpenseAppThemeColor;
			aChart.LabelColor = aLabelCaptionAppThemeColor;
			aChart.ScaleColor = aScaleAppThemeColor;

			int nFirstColumnSelected = -1;
			int nLastColumnSelected = -1;

			for (int i = 0; i < vChartMonthlyTotals.Length; i++)
			{
				CategoryTotals aMonthTotals = vChartMonthlyTotals[i];
				DateTime tStartDate = aMonthTotals.StartDate;
				DateTime tEndDate = aMonthTotals.EndDate;

				aChart.SetValue(0, i, aMonthTotals.IncomeTotal, ChartColor.Empty);
				// ExpenseTotal is negated before plotting, so an expense total stored as a
				// negative number is plotted as positive.
				aChart.SetValue(1, i, -aMonthTotals.ExpenseTotal, ChartColor.Empty);

				ChartColumn column = aChart.Columns[i];
				column.Label = _GetMonthLabel(tStartDate);

				// A month is highlighted only when it lies wholly inside the current selection,
				// and partly covered months stay plain. The first match fixes nFirstColumnSelected
				// and every later match moves nLastColumnSelected, so highlighted columns with
				// gaps still report the outer range.
				if (tStartDate >= tCurrentSelection.StartDate && tEndDate <= tCurrentSelection.EndDate)
				{
					column.LabelColor = aLabelForegroundAppThemeColor;
					column.LabelBackgroundColor = aLabelBackgroundAppThemeColor;
					if (nFirstColumnSelected < 0)
					{
						nFirstColumnSelected = i;
					}
					nLastColumnSelected = i;
				}
			}

			// This holds only if some month matched. Example: matches at columns 3, 4 and 5 give
			// SetSelection(3, 5), while no match leaves both values at -1.
			if (nFirstColumnSelected > -1 && nLastColumnSelected > -1 && nLastColumnSelected >= nFirstColumnSelected)
			{
				aChart.SetSelection(nFirstColumnSelected, nLastColumnSelected);
			}

			return aChart;
		}

		/*---------------------------------------------------------------------------------------------*/
		public Chart CreateBalanceChart(Acct[] vAccts, string sCurrency)
		{
			// Fifty daily columns starting 35 days ago put today at index 35 and the last 14
			// columns (today + 1 to today + 14) in the future.
			const int nCount = 50;
			Chart aChart = new Chart(nCount, 1, true);

			DateTime dtToday = DateTime.Today;
			DateTime dtChartDate = dtToday.AddDays(-35);

			ChartColor aLabelCaptionAppThemeColor = GetAppThemeColor(AppThemeColors.ChartLabel);
			ChartColor aScaleAppThemeColor = GetAppThemeColor(AppThemeColors.ChartScale);
			ChartColor aPositiveAppThemeColor = GetAppThemeColor(AppThemeColors.ChartPositive);
			ChartColor aNegativeAppThemeColor = GetAppThemeColor(AppThemeColors.ChartNegative);
			// Future days use the same colours at half alpha; for example, an alpha of 255 becomes
			// 127 after integer division.
			ChartColor aFutPositiveAppThemeColor = aPositiveAppThemeColor.WithAlpha((byte)(aPositiveAppThemeColor.Alpha / 2));
			ChartColor aFutNegativeAppThemeColor = aNegativeAppThemeColor.WithAlpha((byte)(aNegativeAppThemeColor.Alpha / 2));

			aChart.LabelColor = aLabelCaptionAppThemeColor;
			aChart.ScaleColor = aScaleAppThemeColor;

			for (int i = 0; i < nCount; i++)
			{
				// Computed per day, so every column walks all accounts once.
				decimal rBalance = _GetChartBalance(vAccts, sCurrency, dtToday, dtChartDate);

				ChartColor tColor;
				if (dtChartDate > dtToday)
				{
					// Future day
					tColor = (rBalance < 0) ? aFutNegativeAppThemeColor : aFutPositiveAppThemeColor;
				}
				else
				{
					// Today or past
					tColor = (rBalance < 0) ? aNegativeAppThemeColor : aPositiveAppThemeColor;
				}

				ChartValue aValue = aChart.GetValue(i);
				aValue.Value = rBalance;
				aValue.Color = tColor;
				// Only today's column is marked.
				aValue.Mark = (dtChartDate == dtToday);

				// Only the first day of a month gets a label, so a 50-day span always shows one or
				// two labels.
				if (dtChartDate.Day == 1)
				{
					aChart.Columns[i].Label = _GetMonthLabel(dtChartDate);
				}

				dtChartDate = dtChartDate.AddDays(1);
			}

			return aChart;
		}

		/*---------------------------------------------------------------------------------------------*/
		public Chart CreatePortfolioChart(Acct[] vAccts, string sCurrency)
		{
			// Ninety daily columns end today: index 0 is 89 days ago and index 89 is today, so no
			// future dates are charted. The third Chart argument is false here, unlike in the
			// other two charts.
			const int nCount = 90;
			Chart aChart = new Chart(nCount, 1, false);

			DateTime dtToday = DateTime.Today;
			DateTime dtChartDate = dtToday.AddDays(-89);

			ChartColor aLabelCaptionAppThemeColor = GetAppThemeColor(AppThemeColors.ChartLabel);
			ChartColor aScaleAppThemeColor = GetAppThemeColor(AppThemeColors.ChartScale);
			ChartColor aValueAppThemeColor = GetAppThemeColor(AppThemeColors.ChartValue);

			aChart.LabelColor = aLabelCaptionAppThemeColor;
			aChart.ScaleColor = aScaleAppThemeColor;
			aChart.ValueColor = aValueAppThemeColor;

			for (int i = 0; i < nCount; i++)
			{
				decimal rValue = _GetPortfolioValue(vAccts, sCurrency, dtChartDate);

				ChartValue aChartValue = aChart.GetValue(i);
				aChartValue.Value = rValue;

				if (dtChartDate.Day == 1)
				{
					aChart.Columns[i].Label = _GetMonthLabel(dtChartDate);
				}

				dtChartDate = dtChartDate.AddDays(1);
			}

			return aChart;
		}

		/*---------------------------------------------------------------------------------------------*/
		private decimal _GetChartBalance(Acct[] vAccts, string sCurrency, DateTime tToday, DateTime tDate)
		{
			decimal rResult = 0;

			foreach (Acct aAcct in vAccts)
			{
				// Dates after tToday use FutureBalance and all others use EntryBalance; each
				// balance is converted to sCurrency before summing when the account's currency
				// differs.
				decimal rBalance = (tDate > tToday) ? aAcct.FutureBalance(tDate) : aAcct.EntryBalance(tDate);
				if (aAcct.CurrencyCode != sCurrency)
				{
					rBalance = aAcct.Model.ExchangeRates.Convert(aAcct.CurrencyCode, sCurrency, rBalance);
				}

				rResult += rBalance;
			}

			return rResult;
		}

		/*---------------------------------------------------------------------------------------------*/
		private static decimal _GetPortfolioValue(Acct[] vAccts, string sCurrency, DateTime tDate)
		{
			decimal rResult = 0;

			foreach (Acct aAcct in vAccts)
			{
				AcctPortf aPortf = aAcct.Portf;
				// Accounts without a portfolio contribute nothing.
				if (aPortf != null)
				{
					foreach (AcctPortfItem aPortfItem in aPortf.GetPortfItems())
					{
						rResult += _GetStockValue(aPortfItem, sCurrency, tDate);
					}
				}
			}

			return rResult;
		}

		/*---------------------------------------------------------------------------------------------*/
		// Computes the value of the stock item on an arbitrary date.

		private static decimal _GetStockValue(AcctPortfItem aPortfItem, string sCurrency, DateTime tDate)
		{
			decimal rResult = 0;

			StockInstrument aStock = aPortfItem.GetStockInstrument(false);
			// The date matters only when the stock has prices. Otherwise the item's current value
			// is used, so that item adds the same amount to every day of the chart.
			if (aStock != null && aStock.Prices.Count > 0)
			{
				// The price GetPrice returns for tDate is valued with ComputeValue in the item's
				// ValueCurrency and converted to sCurrency if that differs.
				StockPrice aPrice = aStock.Prices.GetPrice(tDate);
				rResult = aPortfItem.ComputeValue(aPrice.Price);
				if (aPortfItem.ValueCurrency != sCurrency)
				{
					// Portfolio is showing this value in a different currency.
					rResult = aPortfItem.Model.ExchangeRates.Convert(aPortfItem.ValueCurrency, sCurrency, rResult);
				}
			}
			else
			{
				// No prices known.
				rResult = aPortfItem.ValueCurrentInCurrency(sCurrency);
			}

			return rResult;
		}

		/*---------------------------------------------------------------------------------------------*/
		private static string _GetMonthLabel(DateTime tDate)
		{
			// Both the "MMM" format and ToUpper follow the current culture, so labels are
			// localised abbreviated month names.
			return tDate.ToString("MMM").ToUpper();
		}

		/*---------------------------------------------------------------------------------------------*/
		protected BankingCharts()
		{
		}

		/*---------------------------------------------------------------------------------------------*/
		public abstract ChartColor GetAppThemeColor(AppThemeColors nColor);
	}
}
