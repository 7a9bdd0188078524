using System;
using System.Collections.Generic;

namespace Galvira.Printing
{
	/// <summary>
	/// A part of a report: text block, dictionary or table, printed one below the other.
	/// </summary>
	public abstract class ReportSnippet
	{
		internal abstract void Print(ReportPdfWriter aWriter);
	}

	/// <summary>
	/// Text that wraps at the page edge; line breaks in the text are kept.
	/// </summary>
	public class ReportTextBlock : ReportSnippet
	{
		public string Text { get; set; }

		public ReportFont Font { get; set; }

		public float TopMargin { get; set; }

		public int Indent { get; set; }

		internal override void Print(ReportPdfWriter aWriter)
		{
			aWriter.Skip(TopMargin);
			aWriter.PrintText(Text, aWriter.GetFont(Font), Indent);
		}
	}

	/// <summary>
	/// Terms with their values: the term on the left, the value starting at TermWidth.
	/// </summary>
	public class ReportDictionary : ReportSnippet
	{
		private List<KeyValuePair<string, string>> m_vItems = new List<KeyValuePair<string, string>>();

		public float TopMargin { get; set; }

		public float TermWidth { get; set; } = 150f;

		public void AddItem(string sTerm, string sValue)
		{
			m_vItems.Add(new KeyValuePair<string, string>(sTerm, sValue));
		}

		internal override void Print(ReportPdfWriter aWriter)
		{
			aWriter.Skip(TopMargin);
			foreach (KeyValuePair<string, string> aItem in m_vItems)
				aWriter.PrintTerm(aItem.Key, aItem.Value, aWriter.GetFont(null), TermWidth);
		}
	}

	/// <summary>
	/// A table with a header row; the columns share the page width in proportion to their widths.
	/// </summary>
	public class ReportTable : ReportSnippet
	{
		public List<ReportTableColumn> Columns { get; } = new List<ReportTableColumn>();

		public List<ReportTableRow> Rows { get; } = new List<ReportTableRow>();

		public int TopMargin { get; set; }

		public ReportFont HeaderFont { get; set; }

		public ReportFont DataFont { get; set; }

		/// <summary>
		/// Shrinks the fonts when the column widths add up to more than the page width.
		/// </summary>
		public bool AutoScaleFont { get; set; }

		internal override void Print(ReportPdfWriter aWriter)
		{
			aWriter.Skip(TopMargin);
			aWriter.PrintTable(this);
		}
	}

	public class ReportTableColumn
	{
		public string HeaderText { get; set; }

		// Width on screen; used for printing when PrintWidth is not set.
		public int Width { get; set; }

		public float PrintWidth { get; set; }

		public ReportTextAlignment Alignment { get; set; }

		public string Tag { get; set; }
	}

	public class ReportTableRow
	{
		private List<string> m_vCells = new List<string>();

		public ReportTableRow(ReportTable aTable)
		{
		}

		public ReportColor BackColor { get; set; }

		public ReportColor ForeColor { get; set; }

		public void AddCell(string sText)
		{
			m_vCells.Add(sText);
		}

		internal string GetCell(int nColumn)
		{
			return ((nColumn < m_vCells.Count) ? m_vCells[nColumn] : null);
		}
	}
}
