using System;
using System.Collections.Generic;
using Galvira.Printing;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineBankingUnattended

	/// <summary>
	/// The online jobs of a wallet opened without its user (the background fetch, Replenish):
	/// scripts run unattended, with no docket view and no questions to the user, and the job
	/// ends with its script.
	/// </summary>
	public class OnlineBankingUnattended : OnlineBanking
	{
		public OnlineBankingUnattended(Model aModel)
		{
			m_aModel = aModel;
		}

		/// <summary>
		/// Fetches what is new for the wallet's Replenish accounts (as send and receive does with
		/// their own flags); each statement entry that came new is handed to fnNewDisclosure. Null
		/// when the wallet has no Replenish account.
		/// </summary>
		public OnlineScript SendReceiveReplenish(OnlineReplenishNewDisclosure fnNewDisclosure)
		{
			Acct[] vAccts = m_aModel.GetReplenishAccts();
			if (vAccts.Length == 0)
				return null;
			return RunScript(new ReplenishScript(m_aModel, vAccts, fnNewDisclosure));
		}

		protected override bool OnRunScript(OnlineScript aScript)
		{
			aScript.RunScript(this, null, true);
			return true;
		}

		/// <summary>
		/// Nobody is there to print a letter.
		/// </summary>
		public override void OnShowIniLetter(ReportDocument aDocument)
		{
		}

		private Model m_aModel;

		/// <summary>
		/// Send and receive for the accounts; afterwards the unread entries that were not there
		/// before are disclosed, to be marked as read from their notification.
		/// </summary>
		private sealed class ReplenishScript : OnlineScript
		{
			public ReplenishScript(Model aModel, Acct[] vAccts, OnlineReplenishNewDisclosure fnNewDisclosure)
				: base(aModel)
			{
				m_vAccts = vAccts;
				m_fnNewDisclosure = fnNewDisclosure;
			}

			protected override void Run()
			{
				HashSet<int> vKnownEntries = new HashSet<int>();
				foreach (Acct aAcct in m_vAccts)
					if (aAcct.Stmt != null)
						foreach (AcctStmtEntry aEntry in aAcct.Stmt)
							vKnownEntries.Add(aEntry.OID);

				new OnlineSendReceiveScript(Model, m_vAccts, OnlineSendReceiveFlags.None).RunAsSubScript(Docket);

				if (m_fnNewDisclosure == null)
					return;
				int nWalletOID = ModelDisclosures.GetWalletOID(Model.WalletFile);
				foreach (Acct aAcct in m_vAccts) {
					if (aAcct.Stmt == null)
						continue;
					foreach (AcctStmtEntry aEntry in aAcct.Stmt) {
						if (aEntry.ReadStatus || vKnownEntries.Contains(aEntry.OID))
							continue;
						m_fnNewDisclosure(new ModelDisclosure(aEntry.OID, nWalletOID, ModelDisclosureType.Unknown,
							ModelDisclosureActions.MarkAsRead, DateTime.Now, aEntry.PayeePayerName ?? aEntry.CaptionText,
							aEntry.PaymtPurpose?.Pack(), aAcct.Caption, aEntry.AmountDisplayString));
					}
				}
			}

			private Acct[] m_vAccts;
			private OnlineReplenishNewDisclosure m_fnNewDisclosure;
		}
	}
}
