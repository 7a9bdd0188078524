
/*
 * Runs several child algorithms on the same document or line and merges what they found into this
 * algorithm's own list. After each child call, the child's full match list is read back. The
 * result therefore holds every match the child has gathered since its last Clear, not only the
 * matches from this call. Merging goes through InsertMatch, which keeps one match per MatchText,
 * the one with the highest confidence.
 */
namespace Galvira.VisionML.Banking
{
	public class AlgorithmCombine : TextRecogAlgorithm
	{
		//--- Constructor -----

		public AlgorithmCombine(params TextRecogAlgorithm[] vAlgorithms)
		{
			// An explicit null argument becomes an empty array, so the loops below need no null
			// check on the array itself.
			m_vTextRecogAlgorithm = vAlgorithms ?? new TextRecogAlgorithm[0];
		}//AlgorithmCombine

		//--- Methods -----

		protected override TextRecogMatch[] OnProcessDocument(TextRecogDocument aDocument)
		{
			TextRecogMatchList aMatchList = new TextRecogMatchList();
			foreach (TextRecogAlgorithm aAlgorithm in m_vTextRecogAlgorithm)
			{
				if (aAlgorithm != null)
				{
					aAlgorithm.ProcessDocument(aDocument);
					TextRecogMatch[] vMatches = aAlgorithm.Matches.FieldMatches;
					this._AddMatches(aMatchList, vMatches);
				}
			}//foreach
			return aMatchList.FieldMatches;
		}//OnProcessDocument

		protected override TextRecogMatch[] OnProcessLine(TextRecogDocument aDocument, TextRecogLine aLine)
		{
			TextRecogMatchList aMatchList = new TextRecogMatchList();
			foreach (TextRecogAlgorithm aAlgorithm in m_vTextRecogAlgorithm)
			{
				if (aAlgorithm != null)
				{
					aAlgorithm.ProcessLine(aDocument, aLine);
					TextRecogMatch[] vMatches = aAlgorithm.Matches.FieldMatches;
					this._AddMatches(aMatchList, vMatches);
				}
			}//foreach
			return aMatchList.FieldMatches;
		}//OnProcessLine

		protected void _AddMatches(TextRecogMatchList aMatchList, TextRecogMatch[] vMatches)
		{
			if (vMatches == null || vMatches.Length < 1) return;

			foreach (TextRecogMatch aMatch in vMatches)
			{
				aMatchList.InsertMatch(aMatch);
			}//foreach
		}

		public override void Clear()
		{
			foreach (TextRecogAlgorithm aAlgorithm in m_vTextRecogAlgorithm)
			{
				if (aAlgorithm != null) aAlgorithm.Clear();
			}
			base.Clear();
		}

		//--- Member Variables -----
		TextRecogAlgorithm[] m_vTextRecogAlgorithm;

	}//class AlgorithmCombine

}//namespace
