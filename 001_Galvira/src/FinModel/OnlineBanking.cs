using System;
using System.Collections.Generic;
using System.Xml;
using Galvira.Printing;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineBanking

	/// <summary>
	/// Starts the online jobs (send and receive, orders, setting up and synchronising contacts,
	/// exchange rates …) as scripts, one at a time. The app's subclass shows the docket of a
	/// script (OnRunScript) and prints INI letters (OnShowIniLetter); a job is in progress from its
	/// start until its docket is closed (OnDocketClosed). Each job gives back the script started, or
	/// null when none was (another job in progress, or nothing to do).
	/// </summary>
	public abstract class OnlineBanking : IOnlineBanking
	{
		protected OnlineBanking()
		{
		}

		public event EventHandler InProgressChanged;
		public event EventHandler DocketClosed;

		public bool InProgress
		{
			get { return m_aScript != null; }
		}

		public OnlineScript RunScript(OnlineScript aScript)
		{
			if (aScript == null || InProgress)
				return null;
			// the user may want every docket shown whole
			if (LocalSettings.DocketModal)
				aScript.Modal = true;
			m_aScript = aScript;
			OnInProgressChanged(EventArgs.Empty);
			if (!OnRunScript(aScript)) {
				m_aScript = null;
				OnInProgressChanged(EventArgs.Empty);
				return null;
			}
			return aScript;
		}

		/// <summary>
		/// The docket of the job is closed: the job has ended.
		/// </summary>
		public virtual void OnDocketClosed(EventArgs e)
		{
			m_aScript = null;
			OnInProgressChanged(EventArgs.Empty);
			if (DocketClosed != null)
				DocketClosed(this, e);
		}

		protected abstract bool OnRunScript(OnlineScript aScript);
		public abstract void OnShowIniLetter(ReportDocument aDocument);

		protected virtual void OnInProgressChanged(EventArgs e)
		{
			if (InProgressChanged != null)
				InProgressChanged(this, e);
		}

		#region Jobs

		public OnlineScript SendReceiveAll(Model aModel, OnlineSendReceiveFlags nFlags)
		{
			return RunScript(new OnlineSendReceiveScript(aModel, nFlags));
		}

		// The jobs as the model's commands start them (CommandRundruf, CommandSendOrders, the views'
		// send/receive); the general send/receive is the session model's.
		void IOnlineBanking.SendReceiveAll(string sAction) { SendReceiveAll(ModelSession.Singleton.Model, OnlineSendReceiveFlags.Rundruf); }
		void IOnlineBanking.SendReceive(Acct[] vAccts, OnlineSendReceiveFlags nFlags, string sAction) { SendReceive(vAccts, nFlags); }
		void IOnlineBanking.SendOrders(OutboxOrder[] vOrders, string sAction) { SendOrders(vOrders); }

		public OnlineScript SendReceive(Acct[] vAccts, OnlineSendReceiveFlags nFlags)
		{
			if (vAccts == null || vAccts.Length == 0)
				return null;
			return RunScript(new OnlineSendReceiveScript(vAccts[0].Model, vAccts, nFlags));
		}

		/// <summary>
		/// Downloads the statements of the accounts again from tStart to tEnd and adds what is
		/// missing.
		/// </summary>
		public OnlineScript SendReceiveReplenish(Acct[] vAccts, DateTime tStart, DateTime tEnd)
		{
			if (vAccts == null || vAccts.Length == 0)
				return null;
			return RunScript(new ReplenishScript(vAccts[0].Model, vAccts, tStart, tEnd));
		}

		public OnlineScript SendOrder(OutboxOrder aOrder)
		{
			return RunScript(new OnlineSendOrdersScript(aOrder.Model, aOrder));
		}

		public OnlineScript SendOrders(OutboxOrder[] vOrders)
		{
			if (vOrders == null || vOrders.Length == 0)
				return null;
			return RunScript(new OnlineSendOrdersScript(vOrders[0].Model, vOrders));
		}

		public OnlineScript SendOutbox(Outbox aOutbox)
		{
			return RunScript(new OnlineSendOrdersScript(aOutbox.Model));
		}

		/// <summary>
		/// Synchronises the contact with its bank and sets up the accounts it reports; fModal shows
		/// the whole docket. vTanMediaList, when given, receives the names of the TAN media.
		/// </summary>
		public OnlineScript SyncContact(OnlineContact aContact, bool fModal, IList<string> vTanMediaList)
		{
			OnlineScript aScript = new OnlineSynchroniseScript(aContact.Model, aContact, null, vTanMediaList);
			aScript.Modal = fModal;
			return RunScript(aScript);
		}

		public OnlineScript SyncContacts(OnlineContact[] vContacts, bool fModal, IList<string> vTanMediaList)
		{
			if (vContacts == null || vContacts.Length == 0)
				return null;
			OnlineScript aScript = new SynchroniseContactsScript(vContacts[0].Model, vContacts, vTanMediaList);
			aScript.Modal = fModal;
			return RunScript(aScript);
		}

		/// <summary>
		/// Sets up the keys of a contact with its bank (FinTS RDH, EBICS INI).
		/// </summary>
		public OnlineScript Initialize(OnlineContact aContact, bool fModal)
		{
			OnlineScript aScript = new OnlineInitializeScript(aContact.Model, aContact);
			aScript.Modal = fModal;
			return RunScript(aScript);
		}

		public OnlineScript KeyManagement(OnlineContact aContact, OnlineKeyManagementAction nAction)
		{
			return RunScript(new KeyManagementScript(aContact.Model, aContact, nAction));
		}

		public OnlineScript TanGeneratorSync(OnlineContactFinTS aContact)
		{
			return RunScript(new TanGeneratorSyncScript(aContact.Model, aContact));
		}

		public OnlineScript DownloadExchangeRates(Model aModel)
		{
			return RunScript(new ExchangeRatesScript(aModel));
		}

		public OnlineScript Test(Model aModel)
		{
			return RunScript(new OnlineTestScript(aModel));
		}

		/// <summary>
		/// Prints the INI letter of a contact with keys (FinTS RDH, EBICS); false when the contact
		/// has none.
		/// </summary>
		public bool ShowIniLetter(OnlineContact aContact)
		{
			ReportDocument aDocument = null;
			if (aContact is OnlineContactFinTS)
				aDocument = OnlineContactFactoryFinTS.GenerateIniLetter((OnlineContactFinTS)aContact);
			else if (aContact is OnlineContactEbics)
				aDocument = ((OnlineContactEbics)aContact).CreateIniLetter();
			if (aDocument == null)
				return false;
			OnShowIniLetter(aDocument);
			return true;
		}

		#endregion

		private OnlineScript m_aScript;

		#region Scripts of the jobs

		/// <summary>
		/// Synchronises several contacts one after the other.
		/// </summary>
		private sealed class SynchroniseContactsScript : OnlineScript
		{
			public SynchroniseContactsScript(Model aModel, OnlineContact[] vContacts, IList<string> vTanMediaList)
				: base(aModel)
			{
				m_vContacts = vContacts;
				m_vTanMediaList = vTanMediaList;
			}

			protected override void Run()
			{
				foreach (OnlineContact aContact in m_vContacts) {
					if (Docket.CancelFlag)
						return;
					Docket.Append(OnlineDocketIcon.Heading1, aContact.ContactName);
					new OnlineSynchroniseScript(Model, aContact, null, m_vTanMediaList).RunAsSubScript(Docket);
				}
			}

			private OnlineContact[] m_vContacts;
			private IList<string> m_vTanMediaList;
		}

		/// <summary>
		/// Downloads the statements of accounts from a start date, keeps the entries up to the end
		/// date and adds those the account does not have yet.
		/// </summary>
		private sealed class ReplenishScript : OnlineScript
		{
			public ReplenishScript(Model aModel, Acct[] vAccts, DateTime tStart, DateTime tEnd)
				: base(aModel)
			{
				m_vAccts = vAccts;
				m_tStart = tStart;
				m_tEnd = tEnd;
			}

			protected override void Run()
			{
				foreach (Acct aAcct in m_vAccts) {
					if (Docket.CancelFlag)
						return;
					OnlineContact aContact = aAcct.Contact;
					if (aContact == null || !aContact.SupportsStatement(aAcct))
						continue;
					if (!Connect(aContact))
						continue;
					try {
						Docket.Append(OnlineDocketIcon.Progress, aAcct.Caption);
						List<AcctStmtEntry> vNew = new List<AcctStmtEntry>();
						List<AcctStmtEntry> vAdvised = new List<AcctStmtEntry>();
						SwiftBalance aBookedBalance;
						OnlineContactResult cr = aContact.DownloadEntries(aAcct, new SwiftDate(m_tStart), vNew, vAdvised, out aBookedBalance);
						if (cr != OnlineContactResult.Success)
							continue;
						// m_tEnd is unset (MinValue) when the form's end date was left empty
						if (m_tEnd != DateTime.MinValue)
							vNew.RemoveAll(aEntry => aEntry.EntryDate.ToDateTime() > m_tEnd);
						LockModel();
						aAcct.BeginUpdate();
						aAcct.Stmt.ImportDownloadNew(vNew, aBookedBalance);
						aAcct.EndUpdate();
						UnlockModel();
					}
					finally {
						Disconnect(aContact, false);
					}
				}
			}

			private Acct[] m_vAccts;
			private DateTime m_tStart;
			private DateTime m_tEnd;
		}

		private sealed class KeyManagementScript : OnlineScript
		{
			public KeyManagementScript(Model aModel, OnlineContact aContact, OnlineKeyManagementAction nAction)
				: base(aModel)
			{
				m_aContact = aContact;
				m_nAction = nAction;
			}

			protected override void Run()
			{
				Docket.Append(OnlineDocketIcon.Heading1, m_aContact.ContactName);
				m_aContact.KeyManagement(Docket, m_nAction);
			}

			private OnlineContact m_aContact;
			private OnlineKeyManagementAction m_nAction;
		}

		private sealed class TanGeneratorSyncScript : OnlineScript
		{
			public TanGeneratorSyncScript(Model aModel, OnlineContactFinTS aContact)
				: base(aModel)
			{
				m_aContact = aContact;
			}

			protected override void Run()
			{
				Docket.Append(OnlineDocketIcon.Heading1, m_aContact.ContactName);
				m_aContact.TanGeneratorSync(Docket);
			}

			private OnlineContactFinTS m_aContact;
		}

		/// <summary>
		/// Downloads the exchange rates of the ECB and the bitcoin rate now, as send and receive
		/// does when they are due.
		/// </summary>
		private sealed class ExchangeRatesScript : OnlineScript
		{
			public ExchangeRatesScript(Model aModel)
				: base(aModel)
			{
			}

			protected override void Run()
			{
				ExchangeRates aRates = Model.ExchangeRates;
				Docket.Append(OnlineDocketIcon.Heading1, Txt.Get("OnlineSendReceiveScript_ExchangeRates"));
				Docket.Append(OnlineDocketIcon.Heading2, Txt.Get("OnlineSendReceiveScript_DownloadCubeXml"));
				XmlDocument aDoc = ExchangeRates.DownloadCubeXml();
				if (aDoc == null)
					Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineSendReceiveScript_FailExchangeRates"));
				else {
					LockModel();
					if (!aRates.ImportCubeXml(aDoc))
						Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineSendReceiveScript_BadExchangeRates"));
					UnlockModel();
				}
				if (Docket.CancelFlag)
					return;
				Docket.Append(OnlineDocketIcon.Heading2, Txt.Get("OnlineSendReceiveScript_DownloadBitcoinJson"));
				string sJson = ExchangeRates.DownloadBitcoinJson();
				if (sJson == null)
					Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineSendReceiveScript_FailBitcoinExchangeRates"));
				else {
					LockModel();
					if (!aRates.ImportBitcoinJson(sJson))
						Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineSendReceiveScript_BadBitcoinExchangeRates"));
					UnlockModel();
				}
			}
		}

		#endregion
	}
}
