/*
 * Presents the Model's online contacts in a list and drives a send/receive sync for the contacts
 * in ActiveInit status. The view subscribes to the contacts collection so each change refreshes
 * the list. The nested command listens to both the view and an OnlineBanking instance, so its
 * Enabled state follows whether a sync is running and whether any contact is ready to sync. Both
 * subscriptions are removed on Dispose.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Class: OnlineContactsView
	//---------------------------------------------------------------------------
	/// <summary>
	/// This class implements a view that displays EBICS bank communication partners.
	/// </summary>
	//---------------------------------------------------------------------------

	public class OnlineContactsView : ModelObjectView<OnlineContact>
	{
		//---------------------------------------------------------------------------

		public OnlineContactsView (Model aModel) : base (aModel, ViewID.OnlineContactsView)
		{
			m_vContacts = aModel.Contacts;
			m_vContacts.Changed += new EventHandler (Contacts_Changed);

			// Fills the list at construction rather than waiting for the first Changed event.
			Refresh (null);
		}

		//---------------------------------------------------------------------------

		public override void Dispose ()
		{
			// The null check turns a second Dispose call into a no-op. Removing a newly created
			// delegate works because delegates with the same target and method compare equal.
			if (m_vContacts != null) {

				m_vContacts.Changed -= new EventHandler (Contacts_Changed);
				m_vContacts = null;
			}

			base.Dispose ();
		}

		//---------------------------------------------------------------------------

		public override string EmptyText {

			get {
				return (Txt.Get ("OnlineContactsView_EmptyText"));
			}
		}

		//---------------------------------------------------------------------------

		protected override void OnProvideObjects (List<OnlineContact> vObjects)
		{
			// Lists only what GetVisibleContacts returns, not the whole collection.
			OnlineContact[]		vContacts = m_vContacts.GetVisibleContacts ();

			vObjects.AddRange (vContacts);
		}

		//---------------------------------------------------------------------------

		public OnlineContact[] GetSyncContacts ()
		{
			return (m_vContacts.GetContacts (OnlineContactStatus.ActiveInit));
		}

		//---------------------------------------------------------------------------

		public bool SendReceive (OnlineBanking aBanking)
		{
			// Refuses to start when no banking object is given, when one is already in progress,
			// or when no contact is in ActiveInit status. Success means SyncContacts returned a
			// non-null result.
			if ((aBanking == null) || aBanking.InProgress)
				return (false);
			
			OnlineContact[]		vContacts = GetSyncContacts ();

			if ((vContacts == null) || (vContacts.Length == 0))
				return (false);

			return (aBanking.SyncContacts (vContacts, false, null) != null);
		}

		//---------------------------------------------------------------------------

		public bool SendReceiveEnabled {

			get {

				OnlineContact[]		vContacts = GetSyncContacts ();

				// Repeats the contact check from SendReceive but ignores the banking state, which
				// the command adds in _DetermineEnabled.
				return ((vContacts != null) && (vContacts.Length != 0));
			}
		}

		//---------------------------------------------------------------------------

		public ICommand GetSendReceiveCommand (OnlineBanking aOnlineBanking)
		{
			return (new SendReceiveCommand (this, aOnlineBanking));
		}

		//---------------------------------------------------------------------------

		class SendReceiveCommand : Command
		{
			//---------------------------------------------------------------------------

			public SendReceiveCommand (OnlineContactsView aThis, OnlineBanking aOnlineBanking) :
				base (Txt.Get ("OnlineContactsView_SendReceiveName"),
						Txt.Get ("OnlineContactsView_SendReceiveDescription"),
						"CommandRundruf")
			{
				// Both arguments must be non-null because their events are subscribed immediately.
				// Enabled is computed once here and then recomputed on each view Changed or
				// InProgressChanged event.
				m_aThis = aThis;
				m_aThis.Changed += new EventHandler <EventArgs> (This_Changed);
				
				m_aOnlineBanking = aOnlineBanking;
				m_aOnlineBanking.InProgressChanged += new EventHandler (OnlineBanking_InProgressChanged);
				
				Enabled = _DetermineEnabled ();
			}

			//---------------------------------------------------------------------------

			protected override void Dispose (bool fDisposing)
			{
				// Unsubscribes from both sources, so the view and the banking object stop holding
				// delegates that reference this command.
				if (m_aThis != null) {

					m_aThis.Changed -= new EventHandler <EventArgs> (This_Changed);
					m_aThis = null;
				}

				if (m_aOnlineBanking != null) {

					m_aOnlineBanking.InProgressChanged -= new EventHandler (OnlineBanking_InProgressChanged);
					m_aOnlineBanking = null;
				}

				base.Dispose (fDisposing);
			}

			//---------------------------------------------------------------------------

			protected override bool OnExecute ()
			{
				return (m_aThis.SendReceive (m_aOnlineBanking));
			}

			//---------------------------------------------------------------------------

			void This_Changed (object sender, EventArgs e)
			{
				Enabled = _DetermineEnabled ();
			}

			//---------------------------------------------------------------------------

			void OnlineBanking_InProgressChanged (object sender, EventArgs e)
			{
				Enabled = _DetermineEnabled ();
			}

			//---------------------------------------------------------------------------

			bool _DetermineEnabled ()
			{
				// A transfer in progress disables the command regardless of contacts. Otherwise it
				// is enabled exactly when at least one contact is in ActiveInit status.
				if (m_aOnlineBanking.InProgress)
					return (false);
				
				return (m_aThis.SendReceiveEnabled);
			}

			//---------------------------------------------------------------------------

			OnlineContactsView	m_aThis;
			OnlineBanking		m_aOnlineBanking;
		}

		//---------------------------------------------------------------------------

		void Contacts_Changed (object sender, EventArgs e)
		{
			// Any change in the contacts collection rebuilds the list; the event args are not
			// passed on.
			Refresh (null);
		}

		//---------------------------------------------------------------------------

		OnlineContacts		m_vContacts;
	}
}
