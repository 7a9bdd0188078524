using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.VisionML.Banking
{
	/// <summary>
	/// An algorithm for extracting decimal amounts with 2 decimal places (= Cents).
	/// </summary>
	/// <remarks>
	/// Class AlgorithmAmountsWith2DPFromLine will 	select monetary field values
	/// with at least 2 decimal places. This is useful when searching for totals, tax amounts,
	/// etc. on document such as an invoice, especially if the amounts are not explicitly
	/// labeled, or other amount components such as netto amount, subtotal, sum untaxed, etc.
	/// could confound attempts to recognize an amount by its label.
	/// </remarks>
	public class AlgorithmAmountsWith2DPFromLine : TextRecogAlgorithm
	{
		//--- Constructor -----

		public AlgorithmAmountsWith2DPFromLine()
			: base()
		{
		}

		//--- Methods -----

		protected override TextRecogMatch[] OnProcessLine(TextRecogDocument aDocument, TextRecogLine aLine)
		{
			List<TextRecogMatch> vMatches = new List<TextRecogMatch>();

			string sText = aLine.Text;
			if (string.IsNullOrEmpty(sText)) return null;

			// The same amount can come back more than once when several patterns hit it; the match
			// list merges these.
			Decimal[] vDecimals = DataMine.GetAmountsWith2DP(sText);
			if (vDecimals != null)
			{
				foreach (Decimal nAmount in vDecimals)
				{
					TextRecogMatch aMatch = _CreateTextMatch(aLine, nAmount);
					vMatches.Add(aMatch);
				}//foreach
			}//if

			return vMatches.ToArray();
		}//OnProcessLine

		private static TextRecogMatch _CreateTextMatch(TextRecogLine aLine, Decimal nAmount)
		{
			// MatchText is the formatted amount, so the same amount found on several lines is kept
			// once.
			string sMatchText = VisionUtil.FormatAmountGerman(nAmount);
			// Confidence is the amount in cents, so larger amounts rank higher and totals tend to
			// sort first. Example: 123.45 gives 12345. Values outside the int range are
			// clamped to it.
			int nMatchConfidence = (int) Math.Min(Math.Max(nAmount * 100, int.MinValue), int.MaxValue);
			return new TextRecogMatch(aLine, nMatchConfidence, sMatchText, nAmount);
		}


		protected override TextRecogMatch[] OnProcessDocument(TextRecogDocument aDocument)
		{
			return null;
		}

	}//class AlgorithmAmountsWith2DPFromLine

}//namespace
