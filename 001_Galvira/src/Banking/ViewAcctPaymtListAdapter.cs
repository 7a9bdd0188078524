/*
 * List adapter for an account's payments, using the statement row layout. A payment's separator
 * value is the sum of DecValue over all payments of its account with the same Date; for example,
 * 20 and 5 on one day give 25. The plus button asks for the payment type, where choice 0 makes it
 * a debit and 1 a credit, and then opens the new payment.
 */
using System;
using Android.Content;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.Banking
{
	internal sealed class ViewAcctPaymtListAdapter : PaymtListAdapter
	{
		public ViewAcctPaymtListAdapter(ViewBase aViewBase, System.Collections.ICollection vPaymts)
			: base(aViewBase, vPaymts, Resource.Layout.AcctStmtList_item_layout) { }

		protected override decimal GetSeparatorValue(Paymt aPaymt)
		{
			decimal nSum = 0;

			foreach(Paymt aItem in aPaymt.Acct.Paymts)
			{
				if(aItem.Date == aPaymt.Date)
					nSum += aItem.DecValue;
			}

			return nSum;
		}

		protected override void OnPlusItemClick(Acct aAcct)
		{
			AcctPaymt aPaymt = new AcctPaymt(aAcct, true);

			BotDialogs.Choose(MainActivity, Resource.String.Payment_typePrompt_msg, Resource.Array.Payment_typeItems_tbl,
				(aSender, aClick) => 
				{
					int nWhich = aClick.Which;
					switch(nWhich)
					{
					case 0:
						aPaymt.Debit = true;
						break;

					case 1:
						aPaymt.Debit = false;
						break;
					}

					MainActivity.NewPaymt(aPaymt);
				}
			);
		}
	}
}
