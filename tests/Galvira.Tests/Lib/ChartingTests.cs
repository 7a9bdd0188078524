using Galvira.Charting;
using SkiaSharp;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class ChartingTests
	{
		private static readonly ChartColor g_tIncome = new ChartColor(0, 160, 0, 255);

		private static Chart _CreateChart()
		{
			Chart aChart = new Chart(6, 2, true);
			aChart.Rows[0].ValueColor = g_tIncome;
			aChart.Rows[1].ValueColor = new ChartColor(200, 0, 0, 255);
			aChart.LabelColor = new ChartColor(0, 0, 0, 255);
			aChart.ScaleColor = new ChartColor(128, 128, 128, 255);
			for (int i = 0; i < 6; i++)
			{
				aChart.SetValue(0, i, 1000 + i * 100, ChartColor.Empty);
				aChart.SetValue(1, i, -800, ChartColor.Empty);
				aChart.Columns[i].Label = "M" + i;
			}
			return (aChart);
		}

		[Fact]
		public void BarChartIsDrawnToPngOfRequestedSize()
		{
			ChartBarRenderer aRenderer = new ChartBarRenderer(_CreateChart());
			using SKSurface aSurface = SKSurface.Create(new SKImageInfo(600, 300));
			aRenderer.Draw(aSurface.Canvas, new SKRect(0, 0, 600, 300));
			using SKImage aImage = aSurface.Snapshot();
			using SKData aPng = aImage.Encode(SKEncodedImageFormat.Png, 100);

			using SKBitmap aBitmap = SKBitmap.Decode(aPng.ToArray());
			Assert.Equal(600, aBitmap.Width);
			Assert.Equal(300, aBitmap.Height);
			// The income bar of the last column rises from the zero line in its row colour.
			SKRect rcColumn = aRenderer.ComputeColumnRect(new SKRect(0, 0, 600, 300), 5);
			Assert.Equal(new SKColor(0, 160, 0, 255), aBitmap.GetPixel((int)rcColumn.Left + 30, 60));
		}
	}
}
