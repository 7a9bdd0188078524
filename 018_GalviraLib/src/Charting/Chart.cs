using System;

namespace Galvira.Charting
{
	/// <summary>
	/// Chart data: a value for each row and column, a label for each column, and the colours to
	/// draw them in. A value's own colour comes first, then its row's, then the chart's.
	/// </summary>
	public class Chart
	{
		private ChartValue[,] m_vValues;

		/// <param name="fZeroBased">The value scale always includes zero (else it spans only the
		/// values).</param>
		public Chart(int nColumns, int nRows, bool fZeroBased)
		{
			ZeroBased = fZeroBased;
			Columns = new ChartColumn[nColumns];
			for (int i = 0; i < nColumns; i++)
				Columns[i] = new ChartColumn();
			Rows = new ChartRow[nRows];
			for (int i = 0; i < nRows; i++)
				Rows[i] = new ChartRow();
			m_vValues = new ChartValue[nRows, nColumns];
			for (int i = 0; i < nRows; i++)
				for (int j = 0; j < nColumns; j++)
					m_vValues[i, j] = new ChartValue();
		}

		public ChartColumn[] Columns { get; private set; }

		public ChartRow[] Rows { get; private set; }

		public ChartColor LabelColor { get; set; }

		public ChartColor ScaleColor { get; set; }

		public ChartColor ValueColor { get; set; }

		internal bool ZeroBased { get; private set; }

		/// <summary>
		/// The value of a column in the first row.
		/// </summary>
		public ChartValue GetValue(int nColumn)
		{
			return (m_vValues[0, nColumn]);
		}

		public void SetValue(int nRow, int nColumn, decimal dValue, ChartColor tColor)
		{
			ChartValue aValue = m_vValues[nRow, nColumn];
			aValue.Value = dValue;
			aValue.Color = tColor;
		}

		internal ChartValue GetValue(int nRow, int nColumn)
		{
			return (m_vValues[nRow, nColumn]);
		}

		internal ChartColor GetValueColor(int nRow, int nColumn)
		{
			ChartColor tColor = m_vValues[nRow, nColumn].Color;
			if (tColor.IsEmpty)
				tColor = Rows[nRow].ValueColor;
			if (tColor.IsEmpty)
				tColor = ValueColor;
			return (tColor);
		}
	}

	public class ChartRow
	{
		public ChartColor ValueColor { get; set; }
	}

	public class ChartColumn
	{
		public string Label { get; set; }

		public ChartColor LabelColor { get; set; }

		public ChartColor LabelBackgroundColor { get; set; }
	}

	public class ChartValue
	{
		public decimal Value { get; set; }

		public ChartColor Color { get; set; }

		// The column is highlighted, e.g. today in a balance chart.
		public bool Mark { get; set; }
	}

	/// <summary>
	/// An RGBA colour; Empty (the default) means none is set.
	/// </summary>
	public struct ChartColor
	{
		public static readonly ChartColor Empty = default(ChartColor);

		private bool m_fSet;

		public ChartColor(byte r, byte g, byte b, byte a)
		{
			Red = r;
			Green = g;
			Blue = b;
			Alpha = a;
			m_fSet = true;
		}

		public byte Alpha { get; private set; }

		internal byte Red { get; private set; }

		internal byte Green { get; private set; }

		internal byte Blue { get; private set; }

		internal bool IsEmpty
		{
			get { return (!m_fSet); }
		}

		public ChartColor WithAlpha(byte nAlpha)
		{
			return (new ChartColor(Red, Green, Blue, nAlpha));
		}
	}

	/// <summary>
	/// The colours of the app's theme, which the app maps to its platform colours.
	/// </summary>
	public enum AppThemeColors
	{
		ChartLabel,
		ChartScale,
		ChartPositive,
		ChartNegative,
		ChartValue,
		ChartLabelBackground,
		ChartLabelForeground,
		Branding,
		Accent,
		AccentTint,
		Background,
		BackgroundEmpty,
		BackgroundElevation,
		ListBackground,
		ToolbarBackground,
		TabbarBackground,
		MenuBackground,
		SelectedRowBackground,
		TipBackground,
		Divider,
		DividerLine,
		TextPrimary,
		TextSecondary,
		TextTertiary,
		PlusAmountText,
		MinusAmountText,
		InverseBackground,
		InverseText,
		Success,
		Information,
		Warning,
		Error,
	}
}
