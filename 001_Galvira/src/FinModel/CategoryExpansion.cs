using System.Collections.Generic;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.CategoryExpansion

	/// <summary>
	/// Which categories the totals lists show expanded, for each bucket (income, expense …); each
	/// call returns whether it changed something, ToggleExpanded the new state.
	/// </summary>
	public class CategoryExpansion
	{
		private HashSet<string> m_vExpanded = new HashSet<string>();

		public bool Expand(CategoryTotalsBucket nBucket, string sFullName)
		{
			return m_vExpanded.Add(nBucket + "|" + sFullName);
		}

		public bool Collapse(CategoryTotalsBucket nBucket, string sFullName)
		{
			return m_vExpanded.Remove(nBucket + "|" + sFullName);
		}

		public bool ToggleExpanded(CategoryTotalsBucket nBucket, string sFullName)
		{
			return Expand(nBucket, sFullName) || !Collapse(nBucket, sFullName);
		}
	}
}
