using System.Collections.Generic;

namespace Galvira.VisionML
{
	/// <summary>
	/// A collection of text recognition algorithms.
	/// In order to combine multiple algorithms into a joint result, use class
	/// AlgorithmCombine instead.
	/// </summary>
	public class TextRecogAlgorithms
	{
		//--- Constructor -----

		public TextRecogAlgorithms()
		{
			m_vAlgorithms = new List<TextRecogAlgorithm>();
		}

		//--- Methods -----

		public void AddAlgorithm(TextRecogAlgorithm aTextRecogAlgorithm)
		{
			if (aTextRecogAlgorithm == null) return;
			m_vAlgorithms.Add(aTextRecogAlgorithm);
		}//AddAlgorithm

		public TextRecogAlgorithm[] Algorithms
		{
			// A copy is returned, so callers cannot add or remove algorithms through it.
			get { return m_vAlgorithms.ToArray(); }
		}

		/// <summary>
		/// Let all algorithms analyze the given top-level document and each of its lines.
		/// </summary>
		/// <param name="aDocument">The text document to analyze.</param>
		public void ProcessDocument(TextRecogDocument aDocument)
		{
			// Analyze entire document.
			foreach (TextRecogAlgorithm aAlgorithm in m_vAlgorithms)
			{
				aAlgorithm.ProcessDocument(aDocument);
			}//foreach

			// Analyze individual lines.
			foreach (TextRecogLine aLine in aDocument.AllLines)
			{
				foreach (TextRecogAlgorithm aAlgorithm in m_vAlgorithms)
				{
					aAlgorithm.ProcessLine(aDocument, aLine);
				}
			}//foreach

		}//ProcessDocument

		//--- Member Variables -----
		List<TextRecogAlgorithm> m_vAlgorithms;

	}//class TextRecogAlgorithms

}//namespace
