using Android.Content;
using Android.Views;
using Android.Widget;

using Galvira.FinModel;

namespace Galvira.BankingForms
{
/// <summary>
/// Adapter for a list of account order entries.
/// </summary>
public sealed class ViewAcctStosListAdapter : PaymtListAdapter
{
	#region Constructors

	public ViewAcctStosListAdapter(AcctStosView aModelView)
		: base(aModelView, 0, true, false)
	{
		m_aModelView = aModelView;
	}

	#endregion
	#region Overrides

	/// <summary>
	/// The separator value is the order total for the day of the entry, in the given currency.
	/// decimal.MinValue is returned when there is no entry.
	/// </summary>
	protected override decimal GetSeparatorValue(Paymt aPaymt, string sCurrencyCode)
	{
		//get the total order amount for the day
		if(aPaymt == null)
			return decimal.MinValue;
		return m_aModelView.GetTotalEntryBalance(aPaymt.Date.ToDateTime(), sCurrencyCode);
	}

	#endregion
	#region Data

	private AcctStosView m_aModelView;

	#endregion
}
}
