/*
 * Binds the calc pad component to an optional debit/credit Spinner and a required Button. The
 * spinner writes Debit, and the button shows the formatted amount and opens a FormCalcPadDialog.
 * The overridden change hooks push each state change back into these widgets. Without a spinner
 * the field has no sign control.
 */
using Android.Widget;
using System;


namespace Galvira.Forms {

	public class FormCalcPadComponentImpl:FormCalcPadComponent {
		public FormCalcPadComponentImpl(FormPanelImpl aForm, Spinner aSpinner, Button aButton)
			: base(aForm) {

			if (aSpinner != null) {
				m_aSpinner = aSpinner;
				m_aSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(Spinner_ItemSelected);
				// The selection is set after subscribing, so any ItemSelected it raises writes
				// back the same Debit value.
				m_aSpinner.SetSelection(this.Debit ? 0 : 1);
			}

			m_aButton = aButton;
			m_aButton.Text = _GetButtonText();
			m_aButton.Click += new EventHandler(Button_Click);

			// One dialog object is kept and reused for every click.
			m_aCalcPad = new FormCalcPadDialog();
		}

		public bool IsCreditDebit {
			get { return m_aSpinner != null; }
		}

		void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e) {
			// Position 0 means debit, and any other position means credit.
			this.Debit = (m_aSpinner.SelectedItemPosition == 0);
		}

		void Button_Click(object sender, EventArgs e) {
			m_aCalcPad.ShowCalcPad(this.Form.Activity, this);
		}

		protected override void OnDebitChanged() {
			if (m_aSpinner != null)
				m_aSpinner.SetSelection(this.Debit ? 0 : 1);

			base.OnDebitChanged();
		}

		protected override void OnAmountChanged() {
			m_aButton.Text = _GetButtonText();

			base.OnAmountChanged();
		}

		protected override void OnCurrencySymbolChanged() {
			m_aButton.Text = _GetButtonText();

			base.OnCurrencySymbolChanged();
		}
		protected override void OnNonZeroChanged() {
			m_aButton.Text = _GetButtonText();

			base.OnNonZeroChanged();
		}
		protected override void OnDecimalsChanged() {
			m_aButton.Text = _GetButtonText();

			base.OnDecimalsChanged();
		}

		protected override void OnEnabledChanged(EventArgs e) {
			// EffectiveEnabled is applied to both widgets.
			bool fEnabled = this.EffectiveEnabled;

			if (m_aSpinner != null)
				m_aSpinner.Enabled = fEnabled;
			m_aButton.Enabled = fEnabled;

			base.OnEnabledChanged(e);
		}

		private string _GetButtonText() {
			string sText = this.GetText();
			if (string.IsNullOrEmpty(sText))
				sText = this.FormatAmount(0);

			if (!string.IsNullOrEmpty(this.CurrencySymbol))
				sText += " " + this.CurrencySymbol;
			if (!string.IsNullOrEmpty(this.PreHintText))
				sText = this.PreHintText + " " + sText;
			// The font size is set here as a side effect, so any change that rebuilds the label
			// also re-applies Big.
			m_aButton.TextSize = this.Big ? FormPanelImpl.TEXTSIZE_CAPTION : FormPanelImpl.TEXTSIZE_NORMAL;

			return sText;
		}

		private Spinner m_aSpinner;
		private Button m_aButton;
		private FormCalcPadDialog m_aCalcPad;
	}

}
