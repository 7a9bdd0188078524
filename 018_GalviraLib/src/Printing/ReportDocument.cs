using System;
using System.Collections.Generic;

namespace Galvira.Printing
{
	/// <summary>
	/// A device-independent report: a header and footer line on every page, then the snippets
	/// in the order they were added. Header and footer texts split at tabs into a left, centre
	/// and right part.
	/// </summary>
	public class ReportDocument
	{
		private List<ReportSnippet> m_vSnippets = new List<ReportSnippet>();

		public string HeaderText { get; set; }

		public string FooterText { get; set; }

		public string DocumentName { get; set; }

		public ReportFont HeaderFont { get; set; }

		public ReportFont DefaultFont { get; set; }

		public void AddSnippet(ReportSnippet aSnippet)
		{
			m_vSnippets.Add(aSnippet);
		}

		/// <summary>
		/// Writes the report as a PDF file; false when it could not be written.
		/// </summary>
		public bool WritePDF(ReportPageFormat aPageFormat, string sFilePath)
		{
			try
			{
				ReportPdfWriter aWriter = new ReportPdfWriter(this, aPageFormat);
				foreach (ReportSnippet aSnippet in m_vSnippets)
					aSnippet.Print(aWriter);
				aWriter.Save(sFilePath);
				return (true);
			}
			catch (Exception)
			{
				return (false);
			}
		}
	}
}
