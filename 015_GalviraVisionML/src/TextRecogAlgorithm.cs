using System.Linq;
using Galvira.Interweb;
using Galvira.VisionML.Banking;

namespace Galvira.VisionML
{
	/// <summary>
	/// A text recognition algorithm that implements a certain matching rule to narrow down element
	/// matches to a most likely candidate.
	/// </summary>
	public abstract class TextRecogAlgorithm
	{
		//--- Constructor -----

		public TextRecogAlgorithm()
		{
			// Each algorithm owns one match list that keeps growing across documents until Clear
			// is called.
			m_aMatchList = new TextRecogMatchList();
		}

		//--- Properties -----

		/// <summary>
		/// The array of unique matches found by this algorithm.
		/// </summary>
		public TextRecogMatchList Matches
		{
			get { return m_aMatchList; }
		}

		//--- Methods -----

		/// <summary>
		/// Implements an algorithm for extracting candidate matches from the given document.
		/// The result may contain zero or more matches that in some way comply with requisites
		/// of this algorithm. The algorithm is of course free to contain more complex
		/// rules to create multiple matches from the same or combined (concatenated) text elements.
		/// </summary>
		/// <param name="aDocument">The document to recognize.</param>
		/// <returns>An array of matches, or null if no matches were found.</returns>
		/// <remarks>
		/// If this algorithm checks values that are expected to occur once per document, then
		/// more than one candidate should be returned in order to find a best match by other
		/// means, for example by analyzing the relative position e.g. of company names within
		/// a given document.
		/// </remarks>
		protected abstract TextRecogMatch[] OnProcessDocument(TextRecogDocument aDocument);

		/// <summary>
		/// Implements an algorithm for extracting candidate matches from the given text line.
		/// The result may contain zero or more matches that in some way comply with requisites
		/// of this algorithm. The algorithm is of course free to contain more complex
		/// rules to create multiple matches from the same or combined (concatenated) text elements.
		/// </summary>
		/// <param name="aDocument">The document to check.</param>
		/// <param name="aLine">The particular line to check inside the given document.</param>
		/// <returns>An array of matches, or null if no matches were found.</returns>
		protected abstract TextRecogMatch[] OnProcessLine(TextRecogDocument aDocument, TextRecogLine aLine);

		/// <summary>
		/// Let this algorithm analyze the given document in order to narrow down possible
		/// matching candidates that comply with this algorithm's rules.
		/// This version can only be used if the algorithm's rules are expected to be met by
		/// checking the entire document text, not depending on any individual lines.
		/// </summary>
		/// <param name="aDocument">The document to analyze.</param>
		public virtual void ProcessDocument(TextRecogDocument aDocument)
		{
			if (aDocument != null)
			{
				// Document-level rules run only for a non-null document; a null result from
				// OnProcessDocument is accepted and adds nothing.
				TextRecogMatch[] vMatches = OnProcessDocument(aDocument);
				AddMatches(vMatches);
			}
		}//ProcessDocument

		/// <summary>
		/// Let this algorithm analyze the given text element in order to narrow down possible
		/// matching candidates that comply with this algorithm's rules.
		/// </summary>
		/// <param name="aDocument">The document to which the line belongs.</param>
		/// <param name="aLine">The particular text line to analyze.</param>
		public virtual void ProcessLine(TextRecogDocument aDocument, TextRecogLine aLine)
		{
			if (aLine != null)
			{
				// The document is passed through unchecked, so overrides that use it must cope
				// with what the caller supplies.
				TextRecogMatch[] vMatches = OnProcessLine(aDocument, aLine);
				AddMatches(vMatches);
			}
		}//ProcessLine

		/// <summary>
		/// Add the given <paramref name="vMatches"/> to this algorithm's match list.
		/// This is called by ProcessDocument and ProcessLine.
		/// </summary>
		/// <param name="vMatches">An array of TextRecogMatch elements to add.</param>
		protected virtual void AddMatches(TextRecogMatch[] vMatches)
		{
			// Implementations may return null or an empty array to mean no matches.
			if (vMatches == null || vMatches.Length < 1) return;

			foreach (TextRecogMatch aMatch in vMatches)
			{
				if (aMatch != null)
				{
					// InsertMatch keeps one entry per MatchText, so repeated finds raise
					// confidence at most and never duplicate.
					this.m_aMatchList.InsertMatch(aMatch);
				}
			}
		}//AddMatches

		/// <summary>
		/// Clear the match list.
		/// </summary>
		public virtual void Clear()
		{
			// Matches are not reset between documents; callers must clear before reusing an
			// algorithm.
			this.m_aMatchList.ClearMatches();
		}//Clear

		//--- Member Variables -----
		private TextRecogMatchList m_aMatchList;

	}//class TextRecogAlgorithm

}//namespace
