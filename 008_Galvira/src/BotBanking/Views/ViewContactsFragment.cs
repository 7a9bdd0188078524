/*
 * Shows the online contacts of the session model in a list that follows an OnlineContactsView,
 * whose Changed event reloads the adapter and the empty text. A send/receive command taken from
 * that view drives both swipe refresh and the floating action button, and its EnabledChanged event
 * keeps both controls enabled or disabled together. OnBankingCreateView sets the fields that the
 * click, refresh and menu handlers use, so it must run first. OnBankingDestroyView unhooks and
 * disposes the view and the command and clears all three fields. Options menu items start the HBCI
 * or EBICS wizards unless the OEM settings turn them off, and checked contacts are deleted through
 * Payments.
 */
namespace Galvira.BotBanking.Views
{
	using System;

	using Android.App;
	using Android.OS;
	using Android.Text;
	using Android.Util;
	using Android.Views;
	using Android.Widget;

	using Galvira.Forms;
	using Galvira.BankingForms;
	using Galvira.BankingViews;
	using Galvira.FinModel;

	using AppCompatActivity = AndroidX.AppCompat.App.AppCompatActivity;
	using IModelObjectView = Galvira.BankingViews.IModelObjectView;


	// ************************************************************************
	//## --BEGIN CLASS--
	// ************************************************************************
	public class ViewContactsFragment : ViewBaseFragment
	{
		// ========================================================================
		// Constants
		// ========================================================================

		private const int MENUID_ADDHBCI = 101;
		/// <summary>
		/// Both IDs are registered with AddMenuItem and compared in OnBankingMenuItemClick, so each
		/// value must stay distinct.
		/// </summary>
		private const int MENUID_ADDEBICS = 102;


		// ========================================================================
		// Instance Variables
		// ========================================================================

		private OnlineContactsView m_aModelView;
		/// <summary>
		/// Taken from the model view in OnBankingCreateView and shared by swipe refresh and the
		/// FAB; OnBankingDestroyView disposes it and sets it to null.
		/// </summary>
		private ICommand m_aSendReceiveCommand;
		/// <summary>
		/// Holds the contacts last read from m_aModelView; item clicks and OnBankingGetObjectAt map
		/// list positions back to contacts through it.
		/// </summary>
		private ListAdapters.ViewContactsListAdapter m_aAdapter;


		// ========================================================================
		// Constructors
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN CONSTRUCTOR--
		// ------------------------------------------------------------------------
		public ViewContactsFragment() : base(Resource.Layout.viewcontacts_fragment)
		{
		}
		//## --END CONSTRUCTOR--


		// ========================================================================
		// Event Handlers
		// ========================================================================

		private void ModelView_Changed(object sender, EventArgs e)
		{
			// Each change reloads the whole contact list and the empty text rather than updating
			// single rows.
			_UpdateAdapter();
		}


		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void SendReceiveCommand_EnabledChanged(object sender, System.EventArgs e)
		{
			// Re-reads the command's Enabled flag and applies it to swipe refresh and the FAB
			// together.
			_EnableSendReceive();
		}
		//## --END METHOD--


		// ========================================================================
		// Methods
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			// Built over the shared session model; OnBankingDestroyView removes this Changed
			// subscription before it calls Dispose.
			m_aModelView = new OnlineContactsView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;
			// The command is bound to MainActivity.Banking as it is at this point, and the same
			// instance serves refresh and FAB until the view is destroyed.
			m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(MainActivity.Banking);
			m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

			// The adapter is attached before _UpdateAdapter fills it, so the current contacts show
			// at once instead of after the first Changed event.
			m_aAdapter = new ListAdapters.ViewContactsListAdapter();
			ListView.Adapter = m_aAdapter;
			_UpdateAdapter();

			// Contacts are deleted through OnDeleteModelObjects in multi-select action mode; false
			// leaves out its Print item.
			EnableActionMode(false);

			SetEmptyText(m_aModelView.EmptyText);

			// The HBCI item is added only when NoFinTS is off, and the EBICS item only when
			// NoEBICS is off; with both set the menu gets neither entry.
			if (!ModelOEM.NoFinTS)
			{
				AddMenuItem(GetString(Resource.String.viewcontacts_addhbcimenuitem), MENUID_ADDHBCI, Resource.Drawable.ic_add);
			}
			if (!ModelOEM.NoEBICS)
			{
				AddMenuItem(GetString(Resource.String.viewcontacts_addebicsmenuitem), MENUID_ADDEBICS, 0);
			}

			// Sets the starting state of refresh and FAB, because the EnabledChanged handler runs
			// only when that event fires.
			_EnableSendReceive();
			return m_aModelView;
		}

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingDestroyView()
		{
			// The null checks let this run safely before setup or a second time; the handler is
			// removed first, so later EnabledChanged events on this command no longer reach the
			// fragment.
			if (m_aSendReceiveCommand != null)
			{
				m_aSendReceiveCommand.EnabledChanged -= SendReceiveCommand_EnabledChanged;
				m_aSendReceiveCommand.Dispose();
				m_aSendReceiveCommand = null;
			}
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= ModelView_Changed;
				m_aModelView.Dispose();
				m_aModelView = null;
			}
			// Only the field is cleared here; OnBankingCreateView creates a new adapter for the
			// next view.
			m_aAdapter = null;
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			// Show details of item at the specified position
			OnlineContact aContact = (OnlineContact)m_aAdapter.GetObjectAt(nPosition);
			// If the adapter returns null for this position, no contact is shown.
			if (aContact != null)
			{
                // The contact opens in Detail mode with the current Banking; when Payments is
                // null, the null-conditional call does nothing.
                Payments?.ShowContact(aContact, Banking, FormMode.Detail);
            }
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingSwipeRefresh()
		{
			// Download contacts
			m_aSendReceiveCommand.Execute();
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingFABClick()
		{
			// Download contacts
			m_aSendReceiveCommand.Execute();
		}
		//## --END METHOD--


		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override bool OnBankingMenuItemClick(int nItemID)
		{
			// Returns true only for the two add items; any other ID gives false.
			switch (nItemID)
			{
				#region Add HBCI contact
				case MENUID_ADDHBCI:
					{
						MainActivity.ShowNewFinWizard();
						return true;
					}
				#endregion
				#region Add EBICS contact
				case MENUID_ADDEBICS:
					{
						MainActivity.ShowNewEbicsWizard();
						return true;
					}
					#endregion
			}

			return false;
		}

		// ------------------------------------------------------------------------
		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			// Uses the adapter's current items, the same lookup the item click uses.
			return m_aAdapter.GetObjectAt(nPosition);
		}

		// ------------------------------------------------------------------------
		public override bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects)
		{
			// Delete contacts
            Payments?.DeleteContacts(vSelectedObjects.ToTypedArray<OnlineContact>(),
				() => { aActionMode.Finish(); });
			// Returns true at once; the action mode is finished only in the callback passed to
			// DeleteContacts, so it stays open when Payments is null.
			return true;
		}

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void _UpdateAdapter()
		{
			// Reloads every item from GetObjects and then the empty text, so both come from the
			// same state of the model view.
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			SetEmptyText(m_aModelView.EmptyText);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void _EnableSendReceive()
		{
			// A single flag drives both controls, so swipe refresh and the FAB are enabled or
			// disabled together.
			bool fEnabled = m_aSendReceiveCommand.Enabled;
			EnableRefresh(fEnabled);
			EnableFAB(fEnabled);
		}
		//## --END METHOD--

	}
	// ************************************************************************
	//## --END CLASS--
	// ************************************************************************

}
