using System.Text.RegularExpressions;

namespace Galvira.VisionML.Banking
{
	/// <summary>
	/// AlgorithmPayeeNameFromLine proposes a company name with a legal form suffix
	/// found at the start of any line as a payee.
	/// </summary>
	public class AlgorithmPayeeNameFromLine : TextRecogAlgorithm
	{
		//--- Constructor -----

		public AlgorithmPayeeNameFromLine()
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
			// Confidence 0 puts these below the envelope window rule (10) and above the first-line
			// fallback (-1).
			TextRecogMatch aMatch = _ExtractCompanyName(aLine, 0);
			if (aMatch != null)
			{
				return new TextRecogMatch[] { aMatch };
			}
			return null;
		}

		private TextRecogMatch _ExtractCompanyName(TextRecogLine aLine, int nConfidence)
		{
			TextRecogMatch aMatch = null;

			if (aLine != null)
			{
				string sText = aLine.Text;

				// Throws if the line text is null, since Regex.Match rejects a null input.
				Match aMatchCompany = PaymentRegexHelper.CompanyNameRegex.Match(sText);
				if (aMatchCompany.Success == true)
				{
					aMatch = new TextRecogMatch(aLine, nConfidence, aMatchCompany.Value);
				}
			}//if
			return aMatch;
		}//_ExtractCompanyName

	}//class AlgorithmPayeeNameFromLine

}//namespace
