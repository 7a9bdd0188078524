using System;
using System.Collections.Generic;

using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Galvira.Printing
{
	/// <summary>
	/// Lays a ReportDocument out on PDF pages with PDFsharp: keeps the current line, starts a new
	/// page (with header and footer) when the next line does not fit.
	/// </summary>
	internal sealed class ReportPdfWriter
	{
		private const double CELLPADDING = 2;
		private static readonly ReportFont g_aDefaultFont = new ReportFont(ReportFontFamily.SansSerif, 10);

		private ReportDocument m_aReport;
		private ReportPageFormat m_aFormat;
		private PdfDocument m_aPdf;
		private XGraphics m_aGfx;
		private double m_dLeft, m_dRight, m_dTop, m_dBottom;
		private double m_dY;

		public ReportPdfWriter(ReportDocument aReport, ReportPageFormat aFormat)
		{
			ReportFontResolver.Register();
			m_aReport = aReport;
			m_aFormat = aFormat;
			m_aPdf = new PdfDocument();
			m_aPdf.Info.Title = aReport.DocumentName ?? "";
			_NewPage();
		}

		public void Save(string sFilePath)
		{
			m_aGfx.Dispose();
			m_aPdf.Save(sFilePath);
		}

		public XFont GetFont(ReportFont aFont, double dScale = 1)
		{
			aFont = aFont ?? m_aReport.DefaultFont ?? g_aDefaultFont;
			string sFamily;
			switch (aFont.Family)
			{
			case ReportFontFamily.Serif:		sFamily = "DejaVuSerif"; break;
			case ReportFontFamily.Monospace:	sFamily = "DejaVuSansMono"; break;
			default:							sFamily = "DejaVuSans"; break;
			}
			XFontStyleEx nStyle = (aFont.Style == ReportFontStyle.Bold) ? XFontStyleEx.Bold : XFontStyleEx.Regular;
			return (new XFont(sFamily, Math.Max(aFont.Size * dScale, 1), nStyle));
		}

		public void Skip(double dHeight)
		{
			m_dY += dHeight;
		}

		public void PrintText(string sText, XFont aFont, double dIndent)
		{
			double dLineHeight = aFont.GetHeight();
			foreach (string sLine in _Wrap(sText, aFont, m_dRight - m_dLeft - dIndent))
			{
				_EnsureSpace(dLineHeight);
				_DrawString(sLine, aFont, XBrushes.Black, new XRect(m_dLeft + dIndent, m_dY, m_dRight - m_dLeft - dIndent, dLineHeight), XStringFormats.TopLeft);
				m_dY += dLineHeight;
			}
		}

		public void PrintTerm(string sTerm, string sValue, XFont aFont, double dTermWidth)
		{
			double dLineHeight = aFont.GetHeight();
			List<string> vTerm = _Wrap(sTerm, aFont, dTermWidth - CELLPADDING);
			List<string> vValue = _Wrap(sValue, aFont, m_dRight - m_dLeft - dTermWidth);
			_EnsureSpace(Math.Max(vTerm.Count, vValue.Count) * dLineHeight);
			for (int i = 0; i < vTerm.Count; i++)
				_DrawString(vTerm[i], aFont, XBrushes.Black, new XRect(m_dLeft, m_dY + i * dLineHeight, dTermWidth, dLineHeight), XStringFormats.TopLeft);
			for (int i = 0; i < vValue.Count; i++)
				_DrawString(vValue[i], aFont, XBrushes.Black, new XRect(m_dLeft + dTermWidth, m_dY + i * dLineHeight, m_dRight - m_dLeft - dTermWidth, dLineHeight), XStringFormats.TopLeft);
			m_dY += Math.Max(vTerm.Count, vValue.Count) * dLineHeight;
		}

		public void PrintTable(ReportTable aTable)
		{
			int nColumns = aTable.Columns.Count;
			if (nColumns == 0)
				return;

			// Columns share the page width in proportion to their widths (all equal when none is
			// set); AutoScaleFont shrinks the fonts as much as a wider table is shrunk.
			double[] vdWidths = new double[nColumns];
			double dTotal = 0;
			foreach (ReportTableColumn aColumn in aTable.Columns)
				dTotal += (aColumn.PrintWidth > 0) ? aColumn.PrintWidth : Math.Max(aColumn.Width, 0);
			double dPageWidth = m_dRight - m_dLeft;
			for (int i = 0; i < nColumns; i++)
			{
				ReportTableColumn aColumn = aTable.Columns[i];
				double dWidth = (aColumn.PrintWidth > 0) ? aColumn.PrintWidth : Math.Max(aColumn.Width, 0);
				vdWidths[i] = (dTotal > 0) ? dWidth * dPageWidth / dTotal : dPageWidth / nColumns;
			}
			double dScale = (aTable.AutoScaleFont && dTotal > dPageWidth) ? dPageWidth / dTotal : 1;
			// Without its own font the header row is the default font in bold.
			ReportFont aDefault = m_aReport.DefaultFont ?? g_aDefaultFont;
			XFont aHeaderFont = GetFont(aTable.HeaderFont ?? new ReportFont(aDefault.Family, aDefault.Size, ReportFontStyle.Bold), dScale);
			XFont aDataFont = GetFont(aTable.DataFont, dScale);

			string[] vsHeader = new string[nColumns];
			for (int i = 0; i < nColumns; i++)
				vsHeader[i] = aTable.Columns[i].HeaderText;
			_PrintRow(aTable, vdWidths, vsHeader, aHeaderFont, default(ReportColor), default(ReportColor));
			m_aGfx.DrawLine(XPens.Black, m_dLeft, m_dY, m_dRight, m_dY);

			foreach (ReportTableRow aRow in aTable.Rows)
			{
				string[] vsCells = new string[nColumns];
				for (int i = 0; i < nColumns; i++)
					vsCells[i] = aRow.GetCell(i);
				// A row that starts a new page gets the header row again.
				if (_EnsureSpace(aDataFont.GetHeight() + 2 * CELLPADDING))
				{
					_PrintRow(aTable, vdWidths, vsHeader, aHeaderFont, default(ReportColor), default(ReportColor));
					m_aGfx.DrawLine(XPens.Black, m_dLeft, m_dY, m_dRight, m_dY);
				}
				_PrintRow(aTable, vdWidths, vsCells, aDataFont, aRow.BackColor, aRow.ForeColor);
			}
		}

		private void _PrintRow(ReportTable aTable, double[] vdWidths, string[] vsCells, XFont aFont, ReportColor tBackColor, ReportColor tForeColor)
		{
			double dHeight = aFont.GetHeight() + 2 * CELLPADDING;
			_EnsureSpace(dHeight);
			if (tBackColor.IsSet)
				m_aGfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(tBackColor.R, tBackColor.G, tBackColor.B)), m_dLeft, m_dY, m_dRight - m_dLeft, dHeight);
			XBrush aBrush = tForeColor.IsSet ? new XSolidBrush(XColor.FromArgb(tForeColor.R, tForeColor.G, tForeColor.B)) : XBrushes.Black;
			double dX = m_dLeft;
			for (int i = 0; i < vsCells.Length; i++)
			{
				XStringFormat aFormat;
				switch (aTable.Columns[i].Alignment)
				{
				case ReportTextAlignment.Center:	aFormat = XStringFormats.TopCenter; break;
				case ReportTextAlignment.Right:
				case ReportTextAlignment.TopRight:	aFormat = XStringFormats.TopRight; break;
				default:							aFormat = XStringFormats.TopLeft; break;
				}
				XRect tCell = new XRect(dX + CELLPADDING, m_dY + CELLPADDING, Math.Max(vdWidths[i] - 2 * CELLPADDING, 0), aFont.GetHeight());
				// Text longer than its cell is cut at the cell edge.
				m_aGfx.Save();
				m_aGfx.IntersectClip(tCell);
				_DrawString(vsCells[i], aFont, aBrush, tCell, aFormat);
				m_aGfx.Restore();
				dX += vdWidths[i];
			}
			m_dY += dHeight;
		}

		// Starts a new page when the height does not fit below the current line; true if it did.
		private bool _EnsureSpace(double dHeight)
		{
			if (m_dY + dHeight <= m_dBottom || m_dY <= m_dTop)
				return (false);
			_NewPage();
			return (true);
		}

		private void _NewPage()
		{
			if (m_aGfx != null)
				m_aGfx.Dispose();
			PdfPage aPage = m_aPdf.AddPage();
			aPage.Width = XUnit.FromPoint(m_aFormat.Width);
			aPage.Height = XUnit.FromPoint(m_aFormat.Height);
			m_aGfx = XGraphics.FromPdfPage(aPage);

			double dMargin = m_aFormat.Margin;
			m_dLeft = dMargin;
			m_dRight = m_aFormat.Width - dMargin;
			m_dTop = dMargin;
			m_dBottom = m_aFormat.Height - dMargin;

			if (!String.IsNullOrEmpty(m_aReport.HeaderText))
			{
				XFont aFont = GetFont(m_aReport.HeaderFont);
				double dHeight = aFont.GetHeight();
				_DrawParts(m_aReport.HeaderText, aFont, m_dTop);
				m_dTop += dHeight + 4;
				m_aGfx.DrawLine(XPens.Black, m_dLeft, m_dTop, m_dRight, m_dTop);
				m_dTop += 8;
			}
			if (!String.IsNullOrEmpty(m_aReport.FooterText))
			{
				XFont aFont = GetFont(m_aReport.DefaultFont, 0.8);
				double dHeight = aFont.GetHeight();
				m_dBottom -= dHeight;
				_DrawParts(m_aReport.FooterText, aFont, m_dBottom);
				m_dBottom -= 4;
				m_aGfx.DrawLine(XPens.Black, m_dLeft, m_dBottom, m_dRight, m_dBottom);
				m_dBottom -= 8;
			}
			m_dY = m_dTop;
		}

		// Draws "left\tcentre\tright" on one line.
		private void _DrawParts(string sText, XFont aFont, double dY)
		{
			string[] vsParts = sText.Split('\t');
			XStringFormat[] vFormats = { XStringFormats.TopLeft, XStringFormats.TopCenter, XStringFormats.TopRight };
			XRect tLine = new XRect(m_dLeft, dY, m_dRight - m_dLeft, aFont.GetHeight());
			for (int i = 0; i < vsParts.Length && i < 3; i++)
				_DrawString(vsParts[i], aFont, XBrushes.Black, tLine, vFormats[i]);
		}

		private void _DrawString(string sText, XFont aFont, XBrush aBrush, XRect tRect, XStringFormat aFormat)
		{
			if (!String.IsNullOrEmpty(sText))
				m_aGfx.DrawString(sText, aFont, aBrush, tRect, aFormat);
		}

		// Splits at line breaks, then wraps each line at spaces to fit the width.
		private List<string> _Wrap(string sText, XFont aFont, double dWidth)
		{
			List<string> vLines = new List<string>();
			foreach (string sLine in (sText ?? "").Replace("\r\n", "\n").Split('\n'))
			{
				string[] vsWords = sLine.Split(' ');
				string sCurrent = vsWords[0];
				for (int i = 1; i < vsWords.Length; i++)
				{
					string sNext = sCurrent + " " + vsWords[i];
					if (sCurrent.Trim().Length > 0 && m_aGfx.MeasureString(sNext, aFont).Width > dWidth)
					{
						vLines.Add(sCurrent);
						sCurrent = vsWords[i];
					}
					else
						sCurrent = sNext;
				}
				vLines.Add(sCurrent);
			}
			return (vLines);
		}
	}
}
