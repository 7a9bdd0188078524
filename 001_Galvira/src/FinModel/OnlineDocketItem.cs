using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineDocketItem

	/// <summary>
	/// One line of the docket of a script run: its icon and text.
	/// </summary>
	public sealed class OnlineDocketItem
	{
		public OnlineDocketItem(OnlineDocketIcon nIcon, string sText)
		{
			m_nIcon = nIcon;
			m_sText = sText;
		}

		public OnlineDocketIcon Icon
		{
			get { return m_nIcon; }
		}

		public string Text
		{
			get { return m_sText; }
		}

		public override string ToString()
		{
			return m_sText;
		}

		private OnlineDocketIcon m_nIcon;
		private string m_sText;
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineDocketItems

	/// <summary>
	/// The lines of a docket, in the order they were appended.
	/// </summary>
	public sealed class OnlineDocketItems : List<OnlineDocketItem>
	{
		public OnlineDocketItems()
		{
		}

		public OnlineDocketItems(IEnumerable<OnlineDocketItem> vItems) : base(vItems)
		{
		}

		/// <summary>
		/// The most severe icon of the lines, None when there are none.
		/// </summary>
		public OnlineDocketIcon WorstIcon
		{
			get { return WorstItem.Icon; }
		}

		/// <summary>
		/// The first line with the most severe icon; an empty line when there are none.
		/// </summary>
		public OnlineDocketItem WorstItem
		{
			get {
				OnlineDocketItem aWorst = null;
				foreach (OnlineDocketItem aItem in this)
					if (aWorst == null || aItem.Icon > aWorst.Icon)
						aWorst = aItem;
				return aWorst ?? new OnlineDocketItem(OnlineDocketIcon.None, String.Empty);
			}
		}
	}
}
