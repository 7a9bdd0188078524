/*
 * Turns the creditor references found in a line's text into matches with the highest possible
 * confidence, so they sort ahead of lower-ranked matches with other text in a match list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Galvira.VisionML.Banking
{
	public class AlgorithmCreditorReference : TextRecogAlgorithm
	{
		//--- Constructor -----

		public AlgorithmCreditorReference()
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
			string sText = aLine.Text;
			List<TextRecogMatch> vMatches = new List<TextRecogMatch>();

			// Null or empty text yields an empty array here, so no null check comes before this
			// call.
			string[] vRefs = DataMine.GrabClientReferences(sText);
			if (vRefs != null)
			{
				foreach (string sIban in vRefs)
				{
					TextRecogMatch aMatch = new TextRecogMatch(aLine, int.MaxValue, sIban);
					vMatches.Add(aMatch);
				}//foreach
			}//if

			return vMatches.ToArray();
		}//OnProcessLine

	}//class AlgorithmCreditorReference

}//namespace
