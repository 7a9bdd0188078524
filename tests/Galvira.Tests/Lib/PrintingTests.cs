using System;
using System.IO;
using System.Text;
using Galvira.Printing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class PrintingTests
	{
		private static ReportDocument _CreateReport()
		{
			ReportDocument aReport = new ReportDocument();
			aReport.DocumentName = "Statement";
			aReport.HeaderText = "Giro\t\tStatement";
			aReport.FooterText = "Printed";
			ReportTextBlock aText = new ReportTextBlock();
			aText.Text = "Opening balance";
			aText.Font = new ReportFont(ReportFontFamily.Serif, 16, ReportFontStyle.Bold);
			aReport.AddSnippet(aText);
			ReportDictionary aDict = new ReportDictionary();
			aDict.AddItem("IBAN:", "DE02120300000000202051");
			aReport.AddSnippet(aDict);
			ReportTable aTable = new ReportTable();
			aTable.Columns.Add(new ReportTableColumn { HeaderText = "Payee", Width = 30 });
			aTable.Columns.Add(new ReportTableColumn { HeaderText = "Amount", Width = 10, Alignment = ReportTextAlignment.Right });
			for (int i = 0; i < 80; i++)
			{
				ReportTableRow aRow = new ReportTableRow(aTable);
				aRow.AddCell("Payee " + i);
				aRow.AddCell("12.50");
				aRow.BackColor = (i % 2 == 1) ? ReportColor.LightGray : default(ReportColor);
				aTable.Rows.Add(aRow);
			}
			aReport.AddSnippet(aTable);
			return (aReport);
		}

		private static string _PageText(PdfPage aPage)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < aPage.Contents.Elements.Count; i++)
				sb.Append(Encoding.Latin1.GetString(aPage.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue));
			return (sb.ToString());
		}

		[Fact]
		public void ReportIsWrittenAsPdfWithItsText()
		{
			string sPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
			try
			{
				Assert.True(_CreateReport().WritePDF(ReportPageFormat.DefaultPortraitA4, sPath));
				Assert.StartsWith("%PDF", File.ReadAllText(sPath));
				using PdfDocument aPdf = PdfReader.Open(sPath, PdfDocumentOpenMode.Import);
				Assert.True(aPdf.PageCount > 1);
				string sText = _PageText(aPdf.Pages[0]);
				Assert.Contains("Opening balance", sText);
				Assert.Contains("Payee 1", sText);
			}
			finally
			{
				File.Delete(sPath);
			}
		}

		[Fact]
		public void UnwritablePathGivesFalse()
		{
			Assert.False(_CreateReport().WritePDF(ReportPageFormat.DefaultLandscapeA4, "/nonexistent/dir/print.pdf"));
		}
	}
}
