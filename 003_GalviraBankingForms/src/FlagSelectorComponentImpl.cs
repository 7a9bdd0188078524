/*
 * Connects the flag selector's state to an Android Spinner in both directions through an
 * AcctFlagsListAdapter. Picks made in the spinner or in the toolbar's choose dialog set
 * SelectedFlag by adapter position. Changes to SelectedFlag, the flag list or the enabled state
 * are pushed back to the spinner.
 */
using Android.Content;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms {

	#region FlagSelectorComponentImpl class

	internal class FlagSelectorComponentImpl : FlagSelectorComponent {
		private Spinner m_aSpinner;
		private AcctFlagsListAdapter m_aAdapter;


		public FlagSelectorComponentImpl(BankingPanel aForm, Spinner aSpinner) : base(aForm) {
			m_aSpinner = aSpinner;
			m_aAdapter = new AcctFlagsListAdapter();
			m_aAdapter.FlagItems = AllFlagItems;
			m_aSpinner.Adapter = m_aAdapter;
			m_aSpinner.ItemSelected += Spinner_ItemSelected;
		}


		protected override void Dispose(bool fDisposing) {
			if (m_aSpinner != null) {
				m_aSpinner.ItemSelected -= Spinner_ItemSelected;
				m_aSpinner = null;
			}
			base.Dispose(fDisposing);
		}


		protected override void OnSelectedFlagChanged(System.EventArgs e) {
			// The adapter maps the flag to its list index, and the spinner is moved to that index.
			m_aSpinner.SetSelection(m_aAdapter.GetIndex(SelectedFlag));
			base.OnSelectedFlagChanged(e);
		}


		protected override void OnAllFlagItemsChanged(System.EventArgs e) {
			// The adapter is given the new list, and the spinner selection is reapplied to match SelectedFlag.
			m_aAdapter.FlagItems = AllFlagItems;
			m_aSpinner.SetSelection(m_aAdapter.GetIndex(SelectedFlag));
			base.OnAllFlagItemsChanged(e);
		}


		protected override void OnEnabledChanged(System.EventArgs e) {
			m_aSpinner.Enabled = EffectiveEnabled;
			base.OnEnabledChanged(e);
		}


		protected override void OnToolPickFlag(Forms.FormToolbarComponent aToolbarComponent) {
			// The dialog is filled from the same adapter, so the clicked index Which maps back to
			// a flag through GetFlag.
			BotDialogs.Choose(Form.Activity, null, m_aAdapter, delegate(object aSender, DialogClickEventArgs aClick) {
				SelectedFlag = m_aAdapter.GetFlag(aClick.Which);
			});
		}


		private void Spinner_ItemSelected(object sender, System.EventArgs e) {
			// SelectedItemPosition is the spinner's current index into the adapter's flag list.
			SelectedFlag = m_aAdapter.GetFlag(m_aSpinner.SelectedItemPosition);
		}
	}

	#endregion
}
