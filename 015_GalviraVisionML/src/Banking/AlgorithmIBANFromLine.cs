using System.Collections.Generic;
using System.Linq;
using Galvira.Sepa;

namespace Galvira.VisionML.Banking
{
	/// <summary>
	/// An algorithm for extracting IBAN numbers from text on a line-by-line basis.
	/// </summary>
	/// <remarks>
	/// This algorith will match candidate IBAN fields by scanning individual lines for a potential
	/// start of an IBAN structure. If the IBAN spec indicates a valid length, the string will
	/// also be checked against valid checksums.
	/// </remarks>
	public class AlgorithmIBANFromLine : TextRecogAlgorithm
	{
		//--- Constructor -----

		public AlgorithmIBANFromLine()
			: base()
		{
		}

		//--- Methods -----

		protected override TextRecogMatch[] OnProcessDocument(TextRecogDocument aDocument)
		{
			return null;
		}//OnProcessDocument

		protected override TextRecogMatch[] OnProcessLine(TextRecogDocument aDocument, TextRecogLine aLine)
		{
			List<TextRecogMatch> vMatches = new List<TextRecogMatch>();

			string sText = aLine.Text;
			// Empty lines give null, which AddMatches treats as no matches.
			if (string.IsNullOrEmpty(sText)) return null;

			string[] vIbans = DataMine.GrabIBANs(sText);
			if (vIbans != null)
			{
				foreach (string sIban in vIbans)
				{
					TextRecogMatch aMatch = _CreateTextMatch(aLine, sIban);
					vMatches.Add(aMatch);
				}//foreach
			}//if

			return vMatches.ToArray();
		}

		private TextRecogMatch _CreateTextMatch(TextRecogLine aLine, string sIban)
		{
			// MatchText is the display form, so raw IBANs that differ only in spacing collapse
			// into one entry; MatchValue keeps the raw IBAN.
			string sMatchText = SepaIBAN.Format(sIban);
			// Confidence 0 leaves ranking among IBANs to insertion order.
			return new TextRecogMatch(aLine, 0, sMatchText, sIban);
		}

	}//class AlgorithmIBANFromLine

}//namespace
