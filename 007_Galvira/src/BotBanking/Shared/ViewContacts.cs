/*
 * Lists online contacts from an OnlineContactsView and opens, deletes or adds contacts through
 * MainActivity. A send/receive command from the model view drives the floating action button,
 * which is shown only while that command is enabled. Add and import menu entries appear only for
 * the protocols not disabled by ModelOEM flags. Changed events from the model view refill the
 * adapter and the empty text through _UpdateAdapter. OnTeardown unsubscribes from and disposes
 * both the model view and the command.
 */
using System;
using Google.Android.Material.FloatingActionButton;
using Android.Content;
using Android.Views;
using Android.Widget;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.BotBanking.ListAdapters;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using ViewContactsListAdapter = Galvira.BotBanking.ListAdapters.ViewContactsListAdapter;

namespace Galvira.BotBanking.Shared
{
	//---------------------------------------------------------------------------
	public sealed class ViewContacts : ViewBase
	{
		#region Construction

		//-----------------------------------------------------------------------
		public ViewContacts(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.Contacts, Resource.Layout.viewcontacts)
		{
		}

		#endregion

		#region Overrides

		//-----------------------------------------------------------------------
		public override IModelObjectView ModelView
		{
			get
			{
				return m_aModelView;
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			// The model view is created first because both the command and the adapter contents
			// come from it.
			m_aModelView = new OnlineContactsView(ModelSession.Singleton.Model);
			m_aModelView.Changed += new EventHandler<System.EventArgs>(ModelView_Changed);
			
			// The command is bound to MainActivity.Banking, and its EnabledChanged event re-runs
			// SetupFAB so the button follows its state.
			m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(MainActivity.Banking);
			m_aSendReceiveCommand.EnabledChanged += new EventHandler(SendReceiveCommand_EnabledChanged);

			// The HBCI entry depends on NoFinTS, while both EBICS entries share the NoEBICS flag.
			if (!ModelOEM.NoFinTS)
			{
				AddMenuItem(GetString(Resource.String.viewcontacts_addhbcimenuitem), (int)ViewMenuItemID.viewcontacts_addhbci, 0);
			}
			if (!ModelOEM.NoEBICS)
			{
				AddMenuItem(GetString(Resource.String.viewcontacts_addebicsmenuitem), (int)ViewMenuItemID.viewcontacts_addebics, 0);
				AddMenuItem(GetString(Resource.String.viewcontacts_importebicsmenuitem), (int)ViewMenuItemID.viewcontacts_importebics, 0);
			}

			// The adapter must exist before _UpdateAdapter, which writes into it.
			m_aAdapter = new ViewContactsListAdapter();
			SetListAdapter(m_aAdapter, false);
			_UpdateAdapter();

			// Delete starts with its enable flag false.
			EnableDeleteButton(true, false);
			this.EnablePrint(true);
		}

		//-----------------------------------------------------------------------
		protected override void OnTeardown()
		{
			// Both subscriptions are removed before Dispose, so no handler runs against the nulled
			// fields afterwards.
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= new EventHandler<System.EventArgs>(ModelView_Changed);
				m_aModelView.Dispose();
				m_aModelView = null;
			}
			if (m_aSendReceiveCommand != null)
			{
				m_aSendReceiveCommand.EnabledChanged -= new EventHandler(SendReceiveCommand_EnabledChanged);
				m_aSendReceiveCommand.Dispose();
				m_aSendReceiveCommand = null;
			}

			m_aAdapter = null;
		}

		//-----------------------------------------------------------------------
		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetObjectAt(nPosition);
		}

		//-----------------------------------------------------------------------
		protected override void OnSetupFAB(FloatingActionButton aFAB)
		{
			// Gone removes the button from the layout entirely rather than just hiding it.
			aFAB.Visibility = m_aSendReceiveCommand.Enabled ? ViewStates.Visible : ViewStates.Gone;
		}

		//-----------------------------------------------------------------------
		protected override void OnFABClick()
		{
			// The FAB executes the command, while OnSendReceive below calls the model view's
			// SendReceive directly.
			m_aSendReceiveCommand.Execute();
		}

		//-----------------------------------------------------------------------
		protected override void OnSendReceive()
		{
			m_aModelView.SendReceive(MainActivity.Banking);
		}

		//-----------------------------------------------------------------------
		protected override void OnListItemClick(int nPosition)
		{
			// The cast assumes the adapter holds only OnlineContact objects; a null result opens
			// nothing.
			OnlineContact oContact = (OnlineContact)m_aAdapter.GetObjectAt(nPosition);
			if (oContact != null)
			{
				MainActivity.Payments.ShowContact(oContact, MainActivity.Banking, FormMode.Change);
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnDelete()
		{
			ModelObjectList aModelObjectList = GetCheckedObjects();
			// Nothing checked means nothing to delete, so the checks are left untouched.
			if (aModelObjectList == null || aModelObjectList.Count == 0)
			{
				return;
			}

			// Uncheck all checks, because we probably delete this selection
			CheckAll(false);

			// Delete these objects
			MainActivity.Payments.DeleteContacts(aModelObjectList.ToTypedArray<OnlineContact>());
		}

		//-----------------------------------------------------------------------
		protected override void OnMenuItemClick(int nItemId)
		{
			// IDs that match none of the cases are ignored.
			switch ((ViewMenuItemID)nItemId)
			{
				case ViewMenuItemID.viewcontacts_addhbci:
					MainActivity.ShowNewFinWizard();
					break;
				case ViewMenuItemID.viewcontacts_addebics:
					MainActivity.ShowNewEbicsWizard();
					break;
				case ViewMenuItemID.viewcontacts_importebics:
					MainActivity.ShowImportEbics();
					break;
			}
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Model Events

		//-----------------------------------------------------------------------
		private void ModelView_Changed(object sender, System.EventArgs e)
		{
			_UpdateAdapter();
		}

		//-----------------------------------------------------------------------
		void SendReceiveCommand_EnabledChanged(object sender, EventArgs e)
		{
			SetupFAB();
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Helper Methods

		//-----------------------------------------------------------------------
		private void _UpdateAdapter()
		{
			// Items and empty text are refreshed together, so an empty list always has current
			// text.
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			SetEmptyText(m_aModelView.EmptyText);
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Fields

		private OnlineContactsView			m_aModelView = null;
		/// <summary>
		/// Owned by this view: it is disposed in OnTeardown, and its EnabledChanged event drives
		/// the FAB.
		/// </summary>
		private ICommand					m_aSendReceiveCommand = null;
		private ViewContactsListAdapter		m_aAdapter = null;

		#endregion
	}
}
