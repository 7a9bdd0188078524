using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.Ai

	/// <summary>
	/// Finds what the statements show without being told.
	/// </summary>
	public static class Ai
	{
		private const int MINMONTHS = 3;

		/// <summary>
		/// Adds, as standing orders in the state Incomplete, the debits the account's statement
		/// shows month after month (the same payee account and amount in at least three months
		/// running), unless the account has a standing order for them.
		/// </summary>
		public static void ProduceStandingOrders(Acct aAcct)
		{
			AcctStmt vStmt = aAcct.Stmt;
			AcctStos vStos = aAcct.Stos;
			if (vStmt == null || vStos == null)
				return;

			Dictionary<string, List<AcctStmtEntry>> vGroups = new Dictionary<string, List<AcctStmtEntry>>();
			foreach (AcctStmtEntry aEntry in vStmt)
			{
				if (!aEntry.Debit || String.IsNullOrEmpty(aEntry.PayeePayerAcctNo) || aEntry.EntryDate.IsNull)
					continue;
				string sKey = aEntry.PayeePayerAcctNo + "|" + aEntry.Amount.ToString(CultureInfo.InvariantCulture);
				List<AcctStmtEntry> vEntries;
				if (!vGroups.TryGetValue(sKey, out vEntries))
					vGroups[sKey] = vEntries = new List<AcctStmtEntry>();
				vEntries.Add(aEntry);
			}

			vStos.BeginUpdate();
			foreach (List<AcctStmtEntry> vEntries in vGroups.Values)
			{
				vEntries.Sort((a, b) => a.EntryDate.ToDateTime().CompareTo(b.EntryDate.ToDateTime()));
				AcctStmtEntry aLast = vEntries[vEntries.Count - 1];
				if (_CountMonthsRunning(vEntries) >= MINMONTHS && !_HasSto(vStos, aLast))
				{
					AcctSto aSto = new AcctSto(aLast);
					aSto.State = AcctStoState.Incomplete;
					vStos.Add(aSto);
				}
			}
			vStos.EndUpdate();
		}

		// The months running up to the last entry that each have an entry.
		private static int _CountMonthsRunning(List<AcctStmtEntry> vEntries)
		{
			int nCount = 1;
			DateTime tMonth = vEntries[vEntries.Count - 1].EntryDate.ToDateTime();
			tMonth = new DateTime(tMonth.Year, tMonth.Month, 1);
			for (int i = vEntries.Count - 2; i >= 0; i--)
			{
				DateTime tDate = vEntries[i].EntryDate.ToDateTime();
				DateTime tEntryMonth = new DateTime(tDate.Year, tDate.Month, 1);
				if (tEntryMonth == tMonth)
					continue;
				if (tEntryMonth != tMonth.AddMonths(-1))
					break;
				tMonth = tEntryMonth;
				nCount++;
			}
			return nCount;
		}

		private static bool _HasSto(AcctStos vStos, AcctStmtEntry aEntry)
		{
			foreach (AcctSto aSto in vStos)
				if (aSto.PayeePayerAcctNo == aEntry.PayeePayerAcctNo && aSto.Amount == aEntry.Amount)
					return true;
			return false;
		}
	}
}
