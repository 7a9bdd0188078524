using System;
using Galvira.FinModel;
using Galvira.Printing;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Interface: IModelObjectView
	//---------------------------------------------------------------------------
	/// <summary>
	/// This interface is implemented by view classes that manage a specific
	/// object type while incorporating other closely related objet types.
	/// </summary>
	//---------------------------------------------------------------------------

	public interface IModelObjectView
	{
		//---------------------------------------------------------------------------

		event EventHandler <EventArgs>	Changed;			///< Event reporting that the object(s) have changed.
		/// <summary>
		/// Raised when the view wants the table to move to its newest item.
		/// </summary>
		event EventHandler <EventArgs>	ScrollToNewest;		///< Occurrs when the view detects changes requiring to scroll to newest item

		//---------------------------------------------------------------------------

		Model					Model { get; }				///< Model belonging to this view
		ViewID					ViewID { get; }				///< ID denoting the type of view
		int						Count { get; }				///< Number of objects displayed in this view

		/// <summary>
		/// Text shown when the list has no items; views may change it with the active filter or
		/// search term.
		/// </summary>
		string					EmptyText { get; }
		string					StatusLabel { get; }
		decimal					StatusValue { get; }
		string					StatusCurrency { get; }
		string					StatusValueDisplayString { get; }
		/// <summary>
		/// Null means no badge should be shown.
		/// </summary>
		string					BadgeText { get; }
		int						UnreadCount { get; }

		//---------------------------------------------------------------------------

		void CheckAll ();
		bool EnableCheckAll { get; }

		bool HasNewButton { get; }
		bool EnableNewButton { get; }

		TableLayout				TableLayout { get; }
		string					SortColumn { get; }
		TableSortOrder			SortOrder { get; }

		/// <summary>
		/// Views that decide their own order may ignore the column when sorting.
		/// </summary>
		void SetSortOrder (string sSortColumn, TableSortOrder nSortOrder);
		/// <summary>
		/// Where the newest items end up under the current sort, so the table can start there.
		/// </summary>
		TableScrollPosition		DefaultScrollPosition { get; }

		//---------------------------------------------------------------------------

		ReportDocument CreateReport (int[] vnObjectIndices);
		ReportDocument CreateReportForObjectList (ModelObjectList aObjectList);
	}
}
