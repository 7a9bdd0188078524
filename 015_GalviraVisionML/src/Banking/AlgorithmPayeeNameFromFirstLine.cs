using System;
using System.Text.RegularExpressions;

namespace Galvira.VisionML.Banking
{
	/// <summary>
	/// AlgorithmPayeeNameFromFirstLine implements a simple matching algorithm that
	/// just proposes the topmost line of text with at least 4 letters in it as the default
	/// payee.
	/// This algorithm is useful for receipts and order confirmations.
	/// </summary>
	public class AlgorithmPayeeNameFromFirstLine : TextRecogAlgorithm
	{
		//--- Constructor -----

		public AlgorithmPayeeNameFromFirstLine()
			: base()
		{
		}

		//--- Methods -----

		protected override TextRecogMatch[] OnProcessDocument(TextRecogDocument aDocument)
		{
			string sCompanyName = null;
			int nFirstPos = Int32.MaxValue;
			TextRecogLine aFirstLine = null;
			TextRecogMatch aMatch = null;

			foreach (TextRecogLine aLine in aDocument.AllLines)
			{
				string sText = aLine.Text;
				// Uses the top-left corner only, so a tilted line ranks by that corner; truncation
				// to int can tie nearby lines, and the earlier line in AllLines order wins.
				int nLinePos = (int) aLine.TopLeft.Y;
				// The four-letter minimum skips lines made of digits, dates or symbols.
				if (_CountLetters(sText) >= 4 && nLinePos < nFirstPos)
				{
					aFirstLine = aLine;
					nFirstPos = nLinePos;

					Match aMatchCompany = PaymentRegexHelper.CompanyNameRegex.Match(sText);
					if (aMatchCompany.Success == true)
					{
						sCompanyName = aMatchCompany.Value;
					}//if
					else
					{
						// Without a legal form suffix, the whole line text is proposed.
						sCompanyName = sText;
					}//else
				}//if
			}//foreach

			if (sCompanyName != null)
			{
				// Confidence -1 ranks this fallback below every other payee rule.
				aMatch = new TextRecogMatch(aFirstLine, -1, sCompanyName);
				return new TextRecogMatch[] { aMatch };
			}

			return null;
		}//OnProcessDocument

		protected override TextRecogMatch[] OnProcessLine(TextRecogDocument aDocument, TextRecogLine aLine)
		{
			return null;
		}//OnProcessLine

		/// <summary>
		/// Counts Unicode letters, including umlauts.
		/// </summary>
		private static int _CountLetters(string s)
		{
			int nLetters = 0;
			if (s != null)
			{
				foreach (char ch in s)
				{
					if (Char.IsLetter(ch)) nLetters++;
				}
			}
			return nLetters;
		}//_CountLetters

	}//class AlgorithmPayeeNameFromFirstLine

}//namespace
