/*
 * Lists an account's payments with the shared payment list adapter, with the status item turned on
 * and icons not clickable. Separator values come from the model view.
 */
namespace Galvira.BankingForms {
//----------------------------------------------------------------------------

using System;

using Android.Content.Res;
using Android.Graphics;
using Android.Text.Util;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;

//----------------------------------------------------------------------------

public sealed class ViewAcctPaymtListAdapter : PaymtListAdapter {

	//------------------------------------------------------------------------

	public ViewAcctPaymtListAdapter(AcctPaymtsView aModelView) :
		base(aModelView, 0, true, false)
	{
		m_aModelView = aModelView;
	}

	//------------------------------------------------------------------------

	protected override decimal GetSeparatorValue(Paymt aPaymt, String sCurrencyCode)
	{
		// A separator shows the model view's total entry balance on the payment's date in the
		// given currency. With no payment it returns new Decimal(-1, -1, -1, true, 0), which
		// equals decimal.MinValue.
		return (aPaymt != null)
			? m_aModelView.GetTotalEntryBalance(aPaymt.Date.ToDateTime(), sCurrencyCode)
			: new Decimal(-1, -1, -1, true, 0);
	}

	//------------------------------------------------------------------------

	private AcctPaymtsView	m_aModelView;

	//------------------------------------------------------------------------

}

//----------------------------------------------------------------------------

}
