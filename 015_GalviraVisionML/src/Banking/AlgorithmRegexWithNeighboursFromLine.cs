using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galvira.VisionML.Banking
{
	/// <summary>
	/// An algorithm for extracting text pattern using RegEx, labels and adjacent neighbours.
	/// </summary>
	/// <remarks>
	/// Class AlgorithmRegexWithNeighboursFromLine will search for a given regular expression <see cref="m_aRegLabel"/>
	/// such as "RGN(UNG)?\s?(NR|NUMMER|NO)?" for bills or receipts. Then a value can be sought inside the label line itself, or
	/// within a neighbouring line, either to the right or below.
	/// </remarks>
	public class AlgorithmRegexWithNeighboursFromLine : TextRecogAlgorithm
	{
		public AlgorithmRegexWithNeighboursFromLine(Regex aRegLabel, string sRestextFormatName = null)
			: base()
		{
			m_aRegLabel = aRegLabel;
			m_sRestextFormatName = sRestextFormatName;
		}

		//--- Methods -----

		protected override TextRecogMatch[] OnProcessDocument(TextRecogDocument aDocument)
		{
			return null;
		}//OnProcessDocument

		protected override TextRecogMatch[] OnProcessLine(TextRecogDocument aDocument, TextRecogLine aLine)
		{
			List<TextRecogMatch> vMatches = new List<TextRecogMatch>();

			// Assumes the line has a non-null Elements array with at least one element; otherwise
			// this throws below.
			TextRecogElement aElement0 = aLine.FirstElement;
			TextRecogElement aElement1 = null;

			if (aLine.Elements.Length > 1)
			{
				aElement1 = aLine.Elements[1];
				// If the second element is a number suffix such as "NR", the value is taken from
				// the third element. With only two elements it stays on the suffix element.
				if (PaymentRegexHelper.NumberRegex.IsMatch(aElement1.Text ))
				{
					if (aLine.Elements.Length > 2)
					{
						aElement1 = aLine.Elements[2];
					}
				}
			}//if

			// Only the first element is tested as the label, so a label in the middle of a line is
			// not found.
			if (m_aRegLabel.Match(aElement0.Text).Success)
			{
				// A value on the same line wins; neighbours are searched only when it yields no
				// number.
				string sValue = VisionUtil.ExtractNumber(aElement1?.Text);
				if (sValue != null)
				{
					TextRecogMatch aMatchNeighbour = _CreateMatch(aElement1, sValue, 0);
					vMatches.Add(aMatchNeighbour);
				}
				else
				{
					// Check adjacent neighbours to the right and below.
					TextRecogElement[] vNeighbours = _FindAdjacentNeighbours(aDocument, aLine);
					TextRecogElement aElementRight = vNeighbours[HORIZONTAL];
					TextRecogElement aElementBelow = vNeighbours[VERTICAL];

					sValue = VisionUtil.ExtractNumber(aElementRight?.Text);
					if (sValue != null)
					{
						// Right and below neighbours can both give a match; equal text merges in
						// the match list.
						vMatches.Add(_CreateMatch(aElementRight, sValue, 0));
					}

					sValue = VisionUtil.ExtractNumber(aElementBelow?.Text);
					if (sValue != null)
					{
						vMatches.Add(_CreateMatch(aElementBelow, sValue, 0));
					}
				}

				return vMatches.ToArray();
			}

			return null;

		}//OnProcessLine

		/// <summary>
		/// Without a format resource, the raw number becomes the match text. With one, the number
		/// is inserted via Txt.Format; an unknown resource name becomes the format string itself.
		/// </summary>
		public TextRecogMatch _CreateMatch(TextRecogElement aElement, string sText = null, int nConfidence = 0)
		{
			if (sText == null)
				sText = aElement.Text;

			string sMatchText = sText;
			if (!String.IsNullOrEmpty(m_sRestextFormatName))
			{
				sMatchText = Txt.Format(m_sRestextFormatName, sText);
			}
			return new TextRecogMatch(aElement, nConfidence, sMatchText);
		}

		private TextRecogElement[] _FindAdjacentNeighbours(TextRecogDocument aDocument, TextRecogLine aOrigin)
		{
			TextRecogElement aNeighbourRight = null;
			TextRecogElement aNeighbourBelow = null;

			foreach (TextRecogLine aNewLine in aDocument.AllLines)
			{
				// Reference comparison skips the origin line itself even when another line
				// compares equal.
				if ((object)aNewLine == (object)aOrigin) continue;

				TextRecogElement aNewElement = aNewLine.FirstElement;
				if (aNewElement != null)
				{
					// Right Neighbour...
					if (aNewElement.Top <= aOrigin.Bottom && aNewElement.Bottom >= aOrigin.Top && aNewElement.Left > aOrigin.Left)
					{
						if (aNeighbourRight == null || aNewElement.Left < aNeighbourRight.Left)
						{
							// The whole line is stored, not just its first element, so its full
							// text is parsed.
							aNeighbourRight = aNewLine;
						}//if
					}

					// Bottom Neighbour...
					if (aNewElement.Left <= aOrigin.Right && aNewElement.Right >= aOrigin.Left && aNewElement.Top > aOrigin.Top)
					{
						if (aNeighbourBelow == null || aNewElement.Top < aNeighbourBelow.Top)
						{
							aNeighbourBelow = aNewLine;
						}//if
					}
				}//if
			}//foreach

			// Return both neighbours as a result...
			return new TextRecogElement[] { aNeighbourRight, aNeighbourBelow };

		}//_FindAdjacentNeighbours

		//--- Member Variables -----
		Regex m_aRegLabel;
		string m_sRestextFormatName;

		private const int HORIZONTAL = 0;
		private const int VERTICAL = 1;
	}

}//namespace
