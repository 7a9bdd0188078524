using System;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Enumeration: AcctPortfViewListFlags
	//---------------------------------------------------------------------------
	/// <summary>
	/// Bit flags that define which child views are created for the view's list.
	/// </summary>
	//---------------------------------------------------------------------------

	[Flags]
	public enum AcctPortfViewListFlags
	{
		//---------------------------------------------------------------------------

		None                    = 0,
		/// <summary>
		/// Values are distinct bits so both items can be requested together, for example 0x3.
		/// </summary>
		WithStatusItem          = 0x00000001,
		WithChartItem           = 0x00000002
	}
}
