/*
 * Builds a printable report for one model, with fonts scaled from the model's printing text size.
 * Callers append content in the order it should appear. Consecutive AddDictionaryEntry calls share
 * one label/value table, which is created when its first entry arrives. AddSubHeader and
 * AddMonospaceTextBlock drop that table, so the next entry starts a new one below them.
 */
using Galvira.Printing;
using Galvira.Util;

namespace Galvira.FinModel
{
	public class ModelDocument : ReportDocument
	{
		private Model m_aModel;
		private ReportFont m_aHeaderFont;
		private ReportFont m_aMonospaceFont;
		private ReportDictionary m_aCurrentDictionary;

		public ModelDocument(Model aModel)
		{
			m_aModel = aModel;

			var nTextSize = m_aModel.Settings.PrintingTextSize;

			// The header is 1.25 times the body size, so the default size of 8 gives a 10-point
			// bold header.
			m_aHeaderFont = new ReportFont(ReportFontFamily.SansSerif, nTextSize * 1.25f, ReportFontStyle.Bold);
			m_aMonospaceFont = new ReportFont(ReportFontFamily.Monospace, nTextSize);

			HeaderFont = m_aHeaderFont;
			DefaultFont = new ReportFont(ReportFontFamily.SansSerif, nTextSize);
			FooterText = Txt.Get("ModelDocument_ReportFooter");
			}

		public void AddDictionaryEntry(string sLabel, string sValue)
		{
			if (m_aCurrentDictionary == null)
				{
				m_aCurrentDictionary = new ReportDictionary();
				m_aCurrentDictionary.TermWidth = 150f;
				m_aCurrentDictionary.TopMargin = 10f;
				// The table is placed in the document while still empty; later AddItem calls fill
				// this same instance in place.
				base.AddSnippet(m_aCurrentDictionary);
				}

			// Every label gets a trailing colon, so "Balance" prints as "Balance:".
			m_aCurrentDictionary.AddItem(sLabel + ":", sValue);
			}

		public void AddSubHeader(string sText)
		{
			// The table is dropped even when the text is empty, so an empty header still splits
			// two runs of entries into separate tables.
			m_aCurrentDictionary = null;
			if (!string.IsNullOrEmpty(sText))
				{
				var aText = new ReportTextBlock();
				aText.TopMargin = 20f;
				aText.Font = m_aHeaderFont;
				aText.Text = sText;
				AddSnippet(aText);
				}
			}

		public void AddMonospaceTextBlock(string sText)
		{
			m_aCurrentDictionary = null;
			if (!string.IsNullOrEmpty(sText))
				{
				var aText = new ReportTextBlock();
				aText.TopMargin = 10f;
				aText.Font = m_aMonospaceFont;
				aText.Text = sText;
				AddSnippet(aText);
				}
			}
		}
	}
