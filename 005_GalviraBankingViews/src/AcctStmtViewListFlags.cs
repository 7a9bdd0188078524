using System;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Enumeration: AcctStmtViewListFlags
	//---------------------------------------------------------------------------
	/// <summary>
	/// Bit flags that define which child views are created for the view's list.
	/// </summary>
	//---------------------------------------------------------------------------

	[Flags]
	public enum AcctStmtViewListFlags
	{
		//---------------------------------------------------------------------------

		None                    = 0,
		/// <summary>
		/// Distinct bits allow combining, for example 0x3 asks for both the status and the chart
		/// item.
		/// </summary>
		WithStatusItem          = 0x00000001,
		WithChartItem           = 0x00000002
	}
}
