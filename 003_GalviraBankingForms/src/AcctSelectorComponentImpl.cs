using System;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms {
	//
	// Summary:
	// Account Selector Component for Xamarin
	// 
	public class AcctSelectorComponentImpl : AcctSelectorComponent {
		//
		// Constructor
		// 
		public AcctSelectorComponentImpl(Galvira.Forms.FormPanelImpl aForm, Spinner aSpinner, IAcctChoicesListAdapter aAdapter) : base(aForm) {
			m_aSpinner = aSpinner;
			m_aSpinner.ItemSelected += Spinner_ItemSelected;

			m_aAdapter = aAdapter;
			// The adapter must also implement ISpinnerAdapter, otherwise this cast throws.
			m_aSpinner.Adapter = (ISpinnerAdapter)aAdapter;

			// Runs after the handler is attached; programmatic SetSelection calls do not raise
			// ItemSelected, so this does not write back to SelectedAcct.
			_UpdateAccts();
		}
		//
		// Dispose
		// 
		protected override void Dispose(bool fDisposing) {
			if (m_aSpinner != null) {
				m_aSpinner.ItemSelected -= Spinner_ItemSelected;
				m_aSpinner = null;
			}
			base.Dispose(fDisposing);
		}
		//
		// Refresh the UI
		// 
		protected override void OnRefresh() {
			// Have the Adapter recalculate all row views when the root view is refreshed
			m_aAdapter.NotifyDataSetChanged();
		}
		//
		// Summary:
		// Accts changed, repopulate the Spinner
		// 
		protected override void OnAcctsChanged(EventArgs e) {
			_UpdateAccts();

			base.OnAcctsChanged(e);
		}
		//
		// Summary:
		// SelectedAcct changed, set the Spinner selection
		// 
		protected override void OnSelectedAcctChanged(EventArgs e) {
			_UpdateSelectedAcct();

			base.OnSelectedAcctChanged(e);
		}
		//
		// Summary:
		// Event Handler for val mandatory-ness.
		// 
		protected override void OnMandatoryChanged(EventArgs e) {
			base.OnMandatoryChanged(e);
		}
		//
		// Let derived types do something when the Enabled property changes.
		// 
		protected override void OnEnabledChanged(EventArgs e) {
			// m_aSpinner is null after Dispose, so this must not run once the component is
			// disposed.
			m_aSpinner.Enabled = EffectiveEnabled;

			base.OnEnabledChanged(e);
		}

		//
		// When the selection changes then update the SelectedAcct property
		// 
		void Spinner_ItemSelected(object sender, EventArgs e) {
			// Only an Acct at the selected position updates SelectedAcct; other choices, such as
			// non-account rows, leave it unchanged.
			if (m_aAdapter.GetAcctChoice(m_aSpinner.SelectedItemPosition) is Acct aAcct) {
				SelectedAcct = aAcct;
			}
		}

		//
		// Populate the list of Account Choices.  Also if SelectedAcct doesn't exist in the choices, add it.
		// 
		void _UpdateAccts() {
			Acct[] aAccts;
			if (Accts != null) {
				// With no Accts list, the spinner shows just the current selection, or nothing
				// when that is null too.
				aAccts = Accts;
			} else {
				if (SelectedAcct != null) {
					aAccts = new Acct[] { SelectedAcct };
				} else {
					aAccts = new Acct[0];
				}
			}

			if (SelectedAcct != null && Array.IndexOf(aAccts, SelectedAcct) < 0) {
				Array.Resize(ref aAccts, aAccts.Length + 1);
				aAccts[aAccts.Length - 1] = SelectedAcct;
			}

			// Load the Adapter
			m_aAdapter.SetAcctChoices(aAccts);

			// SelectedAcct is always among the choices here, so IndexOf finds it.
			if (SelectedAcct != null) {
				// Look for the current selection
				var nIndex = Array.IndexOf(aAccts, SelectedAcct);
				// Changing the Spinner selection does not notify the listener, that's just for user selection
				m_aSpinner.SetSelection(nIndex);
			}
		}
		//
		// Update the UI from the current SelectedAcct property 
		// 
		void _UpdateSelectedAcct() {
			// Without an Accts list the single-entry choice list must be rebuilt so it holds the
			// new selection.
			if (Accts == null || (SelectedAcct != null && Array.IndexOf(Accts, SelectedAcct) < 0)) {
				_UpdateAccts();
			} else {
				// Look for the current selection
				var nIndex = Array.IndexOf(Accts, SelectedAcct);
				// Changing the Spinner selection does not notify the listener, that's just for user selection
				m_aSpinner.SetSelection(nIndex);
			}
		}
		//
		// Spinner
		// 
		Spinner m_aSpinner;
		//
		// Spinner Adapter
		// 
		IAcctChoicesListAdapter m_aAdapter;
	}
}
