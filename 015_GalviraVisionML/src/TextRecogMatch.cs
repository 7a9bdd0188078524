using System;

namespace Galvira.VisionML
{
	/// <summary>
	/// Implements a possible match of some text recognized within a document or line.
	/// These offers need to be evaluated using a selection algorithm in order to produce
	/// a definite result.
	/// </summary>
	public class TextRecogMatch
	{
		//--- Constructor -----

		public TextRecogMatch(TextRecogElement aMatchElement, int nMatchConfidence = 0, string sMatchText = null, object aMatchValue = null)
		{
			m_aMatchElement = aMatchElement;
			m_nMatchConfidence = nMatchConfidence;
			// Throws if aMatchElement is null and no sMatchText is given. MatchValue falls back to
			// the text, so it is never null unless both are.
			m_sMatchText = sMatchText ?? aMatchElement.Text;
			m_aMatchValue = aMatchValue ?? m_sMatchText;
		}

		//--- Properties -----

		/// <summary>
		/// The element initiall matched by this text matching algorithm.
		/// This may or may not be thew field element (and subelement with potentially
		/// trailing text) that will be used to produce the result field element.
		/// </summary>
		public TextRecogElement MatchElement
		{
			get { return m_aMatchElement; }
		}

		public int MatchConfidence
		{
			get { return m_nMatchConfidence; }
		}

		public string MatchText
		{
			get { return m_sMatchText; }
		}

		public object MatchValue
		{
			get { return m_aMatchValue; }
		}

		//--- Methods -----

		public override int GetHashCode()
		{
			// Hash and equality use MatchText only, so matches from different elements or with
			// different confidence compare equal.
			int nHash = 0;
			if (MatchText != null) nHash ^= MatchText.GetHashCode();
			return nHash;
		}//GetHashCode

		/// <summary>
		/// This is consistent with GetHashCode, which allows hashed collections to merge matches by
		/// text.
		/// </summary>
		public override bool Equals(object obj)
		{
			TextRecogMatch aOther = obj as TextRecogMatch;
			if (aOther == null) return false;
			return this.MatchText == aOther.MatchText;
		}//Equals

		//--- Member Variables -----
		TextRecogElement m_aMatchElement;
		int m_nMatchConfidence;

		// Match text is either the same as the MatchElement text, but can appear differently
		// depending on the matching algorithm, e.g. matched duplicate labels will have different text.
		string m_sMatchText;

		// The parsed match text value; just a string or a parsed DateTime object, etc.
		object m_aMatchValue;    

	}//class TextRecogMatch
}
