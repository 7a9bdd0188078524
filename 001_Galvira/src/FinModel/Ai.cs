using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galvira.FinModel
{
	/// <summary>
	/// Finds what the user did not enter from the statement of an account.
	/// </summary>
	public static class Ai
	{
		private const int MINCOUNT = 3;			// bookings before a run counts as a standing order
		private const int MINDAYS = 25;			// days between two monthly bookings
		private const int MAXDAYS = 36;

		/// <summary>
		/// (Re)builds the automatic standing orders of the account: debits to the same party of
		/// the same amount, booked about monthly at least three times, that no standing order of
		/// the account stands for yet. They replace the automatic ones made before.
		/// </summary>
		public static void ProduceStandingOrders(Acct aAcct)
		{
			if (aAcct.Stmt == null || aAcct.Stos == null)
				return;

			Dictionary<string, List<AcctStmtEntry>> vRuns = new Dictionary<string, List<AcctStmtEntry>>();
			foreach (AcctStmtEntry aEntry in aAcct.Stmt) {
				if (!aEntry.Debit || String.IsNullOrEmpty(aEntry.PayeePayerName))
					continue;
				string sKey = aEntry.PayeePayerName.ToLowerInvariant() + "|" + aEntry.PayeePayerAcctNo + "|"
					+ aEntry.Amount.ToString(CultureInfo.InvariantCulture);
				if (!vRuns.TryGetValue(sKey, out List<AcctStmtEntry> vRun))
					vRuns[sKey] = vRun = new List<AcctStmtEntry>();
				vRun.Add(aEntry);
			}

			List<AcctSto> vStos = new List<AcctSto>();
			foreach (List<AcctStmtEntry> vRun in vRuns.Values) {
				if (vRun.Count < MINCOUNT)
					continue;
				vRun.Sort((a, b) => a.EntryDate.ToDateTime().CompareTo(b.EntryDate.ToDateTime()));
				bool fMonthly = true;
				for (int i = 1; i < vRun.Count && fMonthly; i++) {
					int nDays = (vRun[i].EntryDate.ToDateTime() - vRun[i - 1].EntryDate.ToDateTime()).Days;
					fMonthly = (nDays >= MINDAYS && nDays <= MAXDAYS);
				}
				AcctStmtEntry aLast = vRun[vRun.Count - 1];
				if (!fMonthly || aAcct.Stos.FindBestMatch(aLast, AcctStoState.All & ~AcctStoState._QuatetecFuzzy, 1) != null)
					continue;
				AcctSto aSto = new AcctSto(aLast);
				aSto.State = AcctStoState._QuatetecFuzzy;
				vStos.Add(aSto);
			}
			aAcct.Stos.Replace(AcctStoState._QuatetecFuzzy, vStos.ToArray());
		}
	}
}
