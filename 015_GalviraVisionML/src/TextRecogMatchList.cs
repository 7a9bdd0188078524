using System.Collections.Generic;

namespace Galvira.VisionML
{
	/// <summary>
	/// Implements a list of unique documentt field matches.
	/// </summary>
	public class TextRecogMatchList
	{
		//--- Constructor -----

		public TextRecogMatchList()
		{
			m_vMatches = new List<TextRecogMatch>();
		}

		//--- Properties -----

		/// <summary>
		/// The array of unique matches found by this algorithm.
		/// </summary>
		public TextRecogMatch[] FieldMatches
		{
			get { return m_vMatches.ToArray(); }
		}//FieldMatches

		/// <summary>
		/// The number of unique matches found by this algorithm.
		/// </summary>
		public int FieldMatchCount
		{
			get { return m_vMatches.Count; }
		}//FieldMatchCount

		public bool IsEmpty
		{ 
			get { return m_vMatches.Count == 0; }
		}

		//--- Methods -----

		/// <summary>
		/// Try to insert a new recognized text candidate.
		/// The position in the list will depend on the confidence level.
		/// Any match with the same MatchText as the inserted match and a lower
		/// confidence level will be removed.
		/// If the new match's confidence level is not higher than an already proposed match
		/// with the same MatchText, the new match will be ignored.
		/// </summary>
		/// <param name="aMatch">The match to insert.</param>
		public void InsertMatch(TextRecogMatch aMatch)
		{
			// List was empty - just insert the match.
			if (m_vMatches.Count == 0)
			{
				m_vMatches.Add(aMatch);
				return;
			}//if

			for (int x=0; x < m_vMatches.Count; x++)
			{
				// String comparison is ordinal and case-sensitive, so "Gmbh" and "GmbH" are kept
				// as separate entries.
				if (aMatch.MatchText == m_vMatches[x].MatchText)
				{
					if (aMatch.MatchConfidence > m_vMatches[x].MatchConfidence)
					{
						// Remove the weaker duplicate first so the re-insert below places the
						// match by its new confidence.
						m_vMatches.RemoveAt(x);
						break;
					}//if
					else
					{
						// An equal or lower confidence keeps the existing entry, so the first
						// match of equal rank wins.
						return;
					}
				}
			}//for

			for (int x = 0; x < m_vMatches.Count; x++)
			{
				// Strictly greater confidence goes first, so the new match lands after existing
				// matches of equal confidence.
				if (aMatch.MatchConfidence > m_vMatches[x].MatchConfidence)
				{
					m_vMatches.Insert(x, aMatch);
					return;
				}//if
			}//for

			// Lowest precedence - fits at the end of the list.
			m_vMatches.Add(aMatch);
		}//InsertMatch

		/// <summary>
		/// Clear the match list.
		/// </summary>
		public void ClearMatches()
		{
			m_vMatches.Clear();
		}//ClearMatches

		//--- Member Variables -----
		List<TextRecogMatch> m_vMatches;

	}//class TextRecogMatchList

}//namespace
