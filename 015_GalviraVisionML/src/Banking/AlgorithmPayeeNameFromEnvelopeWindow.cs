/*
 * Proposes the payee from the first line of one chosen block. Among blocks whose Top exceeds one
 * sixth of the document height and whose Left is below one quarter of its width, it picks the one
 * with the smallest Top. That line counts only if it matches the company-name pattern.
 */
using System.Text.RegularExpressions;

namespace Galvira.VisionML.Banking
{
	public class AlgorithmPayeeNameFromEnvelopeWindow : TextRecogAlgorithm
	{
		//--- Constructor -----

		public AlgorithmPayeeNameFromEnvelopeWindow()
			: base()
		{
		}

		//--- Methods -----

		protected override TextRecogMatch[] OnProcessDocument(TextRecogDocument aDocument)
		{
			// Example: a 1200 by 800 document needs Top above 200 and Left below 200; both
			// comparisons are strict.
			int nTop = aDocument.Height / 6;
			int nLeft = aDocument.Width / 4;

			TextRecogBlock aMinBlock = null;
			TextRecogMatch aMatch = null;

			foreach (TextRecogBlock aBlock in aDocument.Blocks)
			{
				if (aBlock.Top > nTop && aBlock.Left < nLeft)
				{
					if (aMinBlock == null || aBlock.Top < aMinBlock.Top)
					{
						aMinBlock = aBlock;
					}//if
				}
			}//foreach


			if (aMinBlock != null)
			{
				// A block without lines gives a null FirstLine, which _ExtractCompanyName turns
				// into no match.
				aMatch = _ExtractCompanyName(aMinBlock.FirstLine, 10);
			}

			if (aMatch != null)
			{
				return new TextRecogMatch[] { aMatch };
			}
			
			return null;
		}//OnProcessDocument

		protected override TextRecogMatch[] OnProcessLine(TextRecogDocument aDocument, TextRecogLine aLine)
		{
			return null;
		}//OnProcessLine



		private TextRecogMatch _ExtractCompanyName(TextRecogLine aLine, int nConfidence)
		{
			TextRecogMatch aMatch = null;

			if (aLine != null)
			{
				string sText = aLine.Text;

				Match aMatchCompany = PaymentRegexHelper.CompanyNameRegex.Match(sText);
				if (aMatchCompany.Success == true)
				{
					aMatch = new TextRecogMatch(aLine, nConfidence, aMatchCompany.Value);
				}
			}//if
			return aMatch;
		}//_ExtractCompanyName
	}//class AlgorithmPayeeNameFromEnvelopeWindow

}//namespace
