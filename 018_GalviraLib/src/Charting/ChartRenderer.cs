using System;

using SkiaSharp;

namespace Galvira.Charting
{
	/// <summary>
	/// Draws a Chart into a rectangle of a SkiaSharp canvas: the columns share the width, the
	/// column labels take a band at the bottom, the values the rest.
	/// </summary>
	public abstract class ChartRenderer
	{
		protected ChartRenderer(Chart aChart)
		{
			Chart = aChart;
		}

		protected Chart Chart { get; private set; }

		public abstract void Draw(SKCanvas aCanvas, SKRect rcChart);

		public SKRect ComputeColumnRect(SKRect rcChart, int nColumn)
		{
			float fWidth = rcChart.Width / Math.Max(Chart.Columns.Length, 1);
			return (new SKRect(rcChart.Left + nColumn * fWidth, rcChart.Top, rcChart.Left + (nColumn + 1) * fWidth, rcChart.Bottom));
		}

		/// <summary>
		/// The column under an x position, or -1 outside the chart.
		/// </summary>
		public int ComputeColumnIndex(SKRect rcChart, float fX)
		{
			if (fX < rcChart.Left || fX >= rcChart.Right || Chart.Columns.Length == 0)
				return (-1);
			return ((int)((fX - rcChart.Left) * Chart.Columns.Length / rcChart.Width));
		}

		protected float LabelTextSize(SKRect rcChart)
		{
			return (Math.Max(10f, rcChart.Height / 12f));
		}

		protected float ValueBottom(SKRect rcChart)
		{
			return (rcChart.Bottom - LabelTextSize(rcChart) * 1.6f);
		}

		/// <summary>
		/// Maps a value to a y position between the top and the label band.
		/// </summary>
		protected Func<decimal, float> ValueScale(SKRect rcChart)
		{
			decimal dMin = Chart.ZeroBased ? 0 : decimal.MaxValue;
			decimal dMax = Chart.ZeroBased ? 0 : decimal.MinValue;
			for (int i = 0; i < Chart.Rows.Length; i++)
			{
				for (int j = 0; j < Chart.Columns.Length; j++)
				{
					decimal dValue = Chart.GetValue(i, j).Value;
					dMin = Math.Min(dMin, dValue);
					dMax = Math.Max(dMax, dValue);
				}
			}
			if (dMax <= dMin)
			{
				dMin -= 1;
				dMax += 1;
			}
			float fTop = rcChart.Top + rcChart.Height * 0.05f;
			float fHeight = ValueBottom(rcChart) - fTop;
			return (dValue => fTop + (float)((dMax - dValue) / (dMax - dMin)) * fHeight);
		}

		protected static SKPaint Paint(ChartColor tColor, SKPaintStyle nStyle, float fStrokeWidth = 1)
		{
			return (new SKPaint
			{
				Color = new SKColor(tColor.Red, tColor.Green, tColor.Blue, tColor.Alpha),
				Style = nStyle,
				StrokeWidth = fStrokeWidth,
				IsAntialias = true,
			});
		}

		/// <summary>
		/// Draws the zero line and the column labels; with fCentered a label sits in the middle
		/// of its column, else it starts at the column's left edge.
		/// </summary>
		protected void DrawScaleAndLabels(SKCanvas aCanvas, SKRect rcChart, bool fCentered)
		{
			float fZero = ValueScale(rcChart)(0);
			if (!Chart.ScaleColor.IsEmpty && fZero >= rcChart.Top && fZero <= ValueBottom(rcChart))
			{
				using (SKPaint aPaint = Paint(Chart.ScaleColor, SKPaintStyle.Stroke))
					aCanvas.DrawLine(rcChart.Left, fZero, rcChart.Right, fZero, aPaint);
			}

			float fTextSize = LabelTextSize(rcChart);
			using (SKFont aFont = new SKFont(SKTypeface.Default, fTextSize))
			{
				for (int i = 0; i < Chart.Columns.Length; i++)
				{
					ChartColumn aColumn = Chart.Columns[i];
					SKRect rcColumn = ComputeColumnRect(rcChart, i);
					SKRect rcLabel = new SKRect(rcColumn.Left, ValueBottom(rcChart), rcColumn.Right, rcChart.Bottom);
					if (!aColumn.LabelBackgroundColor.IsEmpty)
					{
						using (SKPaint aPaint = Paint(aColumn.LabelBackgroundColor, SKPaintStyle.Fill))
							aCanvas.DrawRect(rcLabel, aPaint);
					}
					ChartColor tColor = aColumn.LabelColor.IsEmpty ? Chart.LabelColor : aColumn.LabelColor;
					if (String.IsNullOrEmpty(aColumn.Label) || tColor.IsEmpty)
						continue;
					using (SKPaint aPaint = Paint(tColor, SKPaintStyle.Fill))
					{
						float fY = rcLabel.MidY + fTextSize * 0.35f;
						if (fCentered)
							aCanvas.DrawText(aColumn.Label, rcLabel.MidX, fY, SKTextAlign.Center, aFont, aPaint);
						else
							aCanvas.DrawText(aColumn.Label, rcLabel.Left, fY, SKTextAlign.Left, aFont, aPaint);
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws the first row as a line through the column centres; each piece of line takes the
	/// colour of the value it leads to, and a marked value gets a dot.
	/// </summary>
	public class ChartLineRenderer : ChartRenderer
	{
		public ChartLineRenderer(Chart aChart) : base(aChart)
		{
		}

		public override void Draw(SKCanvas aCanvas, SKRect rcChart)
		{
			DrawScaleAndLabels(aCanvas, rcChart, false);
			Func<decimal, float> fnY = ValueScale(rcChart);
			float fStroke = Math.Max(2f, rcChart.Height / 60f);
			SKPoint tLast = SKPoint.Empty;
			for (int i = 0; i < Chart.Columns.Length; i++)
			{
				SKPoint tPoint = new SKPoint(ComputeColumnRect(rcChart, i).MidX, fnY(Chart.GetValue(0, i).Value));
				ChartColor tColor = Chart.GetValueColor(0, i);
				if (!tColor.IsEmpty)
				{
					using (SKPaint aPaint = Paint(tColor, SKPaintStyle.Stroke, fStroke))
					{
						if (i > 0)
							aCanvas.DrawLine(tLast, tPoint, aPaint);
						if (Chart.GetValue(0, i).Mark)
						{
							aPaint.Style = SKPaintStyle.Fill;
							aCanvas.DrawCircle(tPoint, fStroke * 2, aPaint);
						}
					}
				}
				tLast = tPoint;
			}
		}
	}

	/// <summary>
	/// Draws each column as bars from zero, one beside the other for each row.
	/// </summary>
	public class ChartBarRenderer : ChartRenderer
	{
		public ChartBarRenderer(Chart aChart) : base(aChart)
		{
		}

		public override void Draw(SKCanvas aCanvas, SKRect rcChart)
		{
			DrawScaleAndLabels(aCanvas, rcChart, true);
			Func<decimal, float> fnY = ValueScale(rcChart);
			int nRows = Math.Max(Chart.Rows.Length, 1);
			for (int i = 0; i < Chart.Columns.Length; i++)
			{
				SKRect rcColumn = ComputeColumnRect(rcChart, i);
				float fBarWidth = rcColumn.Width * 0.7f / nRows;
				float fLeft = rcColumn.Left + rcColumn.Width * 0.15f;
				for (int j = 0; j < Chart.Rows.Length; j++)
				{
					ChartColor tColor = Chart.GetValueColor(j, i);
					if (tColor.IsEmpty)
						continue;
					float fY = fnY(Chart.GetValue(j, i).Value);
					float fZero = fnY(0);
					using (SKPaint aPaint = Paint(tColor, SKPaintStyle.Fill))
						aCanvas.DrawRect(new SKRect(fLeft + j * fBarWidth, Math.Min(fY, fZero), fLeft + (j + 1) * fBarWidth, Math.Max(fY, fZero)), aPaint);
				}
			}
		}
	}
}
