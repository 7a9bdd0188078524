/*
 * List adapter for account statement entries that adds flag colours, per-entry balances and
 * split-aware deletion to the payment list base. Every payment it receives is cast to
 * AcctStmtEntry, and the collection passed to OnDeleteItems is cast to AcctStmt.
 */
using System;
using Android.Content;
using Android.Graphics;
using Java.Lang;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.Banking
{
	internal sealed class ViewAcctStmtListAdapter : PaymtListAdapter
	{
		bool m_fNoEntryBalance;

		public ViewAcctStmtListAdapter(ViewBase aViewBase, System.Collections.ICollection vPaymts, bool fNoEntryBalance = false)
			: base(aViewBase, vPaymts, Resource.Layout.AcctDetails_item_layout)
		{
			m_fNoEntryBalance = fNoEntryBalance;
		}

		protected override Color GetFlagColor(Paymt aPaymt)
		{
			AcctStmtEntry aEntry = (AcctStmtEntry)aPaymt;
			return BankingForms.AcctFlagsListAdapter.GetColor(MainActivity, aEntry.Flag);
		}

		protected override decimal GetSeparatorValue(Paymt aPaymt)
		{
			// PayPal statements are really noisy due to splitting payments, and fees. In other words:
			// PayPal does not provide us with a valid "balance" of the account.

			if(aPaymt == null || aPaymt.Acct == null)
				return -1;

			if(aPaymt.Acct.AcctType == AcctTypes.PayPal)
				return -1;

			if(m_fNoEntryBalance)
				return -1;

			AcctStmtEntry aEntry = (AcctStmtEntry)aPaymt;
			return aEntry.EntryBalance;
		}

		protected override void OnPlusItemClick(Acct aAcct)
		{
			// A new manual entry starts as a read debit in the account's currency with the OK
			// flag.
			AcctStmtEntry aEntry = new AcctStmtEntry(aAcct.Model);
			aEntry.Acct = aAcct;
			aEntry.CurrencyCode = aAcct.Currency;
			aEntry.Debit = true;
			aEntry.Flag = AcctStmtEntryFlag.OK;
			aEntry.ReadStatus = true;

			MainActivity.NewPaymt(aEntry);
		}

		protected override void OnDeleteItems(Context aContext, ModelCollection vPaymtCollection, ModelObjectList vPaymtList)
		{
			AcctStmt vStmt = (AcctStmt)vPaymtCollection;

			// A complete split is removed as a whole after confirmation, and then the main
			// activity is refreshed. A selection with split slaves but no complete split only gets
			// an alert, and anything else goes through the generic delete.
			if(AcctStmt.IsCompleteSplit(vPaymtList))
			{
				BotDialogs.Confirm(aContext, Resource.String.Stmt_deleteSplitEntriesMsg, (param0, param1) =>
					{
						vStmt.RemoveStmtEntries(vPaymtList);
						MainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged);
					}
				);
			}
			else if(AcctStmt.ContainsSplitSlave(vPaymtList))
			{
				BotDialogs.Alert(aContext, Resource.String.Stmt_deleteSplitMasterNeededMsg);
			}
			else
			{
				MainActivity.DeleteObjects(aContext, vPaymtCollection, vPaymtList, Resource.String.Stmt_deleteOne);
			}
		}
	}
}
