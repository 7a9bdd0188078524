using System;

namespace Galvira.Printing
{
	public enum ReportFontFamily
	{
		Serif,
		SansSerif,
		Monospace,
		Arial,
	}

	public enum ReportFontStyle
	{
		Regular,
		Bold,
	}

	public enum ReportTextAlignment
	{
		Left,
		Center,
		Right,
		// Right-aligned at the top of the cell.
		TopRight,
	}

	/// <summary>
	/// A font of a report; sizes are in points.
	/// </summary>
	public class ReportFont
	{
		public ReportFont(ReportFontFamily nFamily, float fSize, ReportFontStyle nStyle = ReportFontStyle.Regular)
		{
			Family = nFamily;
			Size = fSize;
			Style = nStyle;
		}

		internal ReportFontFamily Family { get; private set; }

		internal float Size { get; private set; }

		internal ReportFontStyle Style { get; private set; }
	}

	/// <summary>
	/// A colour of a report; the default value means none (no background, black text).
	/// </summary>
	public struct ReportColor
	{
		public static readonly ReportColor LightGray = new ReportColor(0xE4, 0xE4, 0xE4);
		public static readonly ReportColor Gray = new ReportColor(0x80, 0x80, 0x80);

		private ReportColor(byte r, byte g, byte b)
		{
			R = r;
			G = g;
			B = b;
			IsSet = true;
		}

		internal byte R { get; private set; }

		internal byte G { get; private set; }

		internal byte B { get; private set; }

		internal bool IsSet { get; private set; }
	}

	/// <summary>
	/// Page size and margin of a report, in points.
	/// </summary>
	public class ReportPageFormat
	{
		public static readonly ReportPageFormat DefaultPortraitA4 = new ReportPageFormat(595, 842, 40);
		public static readonly ReportPageFormat DefaultLandscapeA4 = new ReportPageFormat(842, 595, 40);

		private ReportPageFormat(double dWidth, double dHeight, double dMargin)
		{
			Width = dWidth;
			Height = dHeight;
			Margin = dMargin;
		}

		internal double Width { get; private set; }

		internal double Height { get; private set; }

		internal double Margin { get; private set; }
	}
}
