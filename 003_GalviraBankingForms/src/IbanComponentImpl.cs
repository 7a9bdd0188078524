/*
 * Backs an IBAN form field with an EditText and an accessory button that opens an IBAN helper
 * form. Clicking the button copies the current text into an IbanHelperObject and shows the helper
 * form in edit mode. The form's activity result then comes back through OnActivityResult, which
 * applies the helper's selection only on an Ok result and always discards the object afterwards.
 * The button's enabled state follows EffectiveEnabled, and the button is hidden unless
 * HasIbanHelper is set.
 */
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Galvira.FinModel;
using Galvira.Forms;
using System;

namespace Galvira.BankingForms {

	#region IbanComponentImpl class

	public class IbanComponentImpl : IbanComponent {
		private const int IDFORM_IBANHELPER = 7076;

		private Model m_aModel;
		private IbanHelperObject m_aIbanHelperObject;

		private EditText m_aEditText;
		private ImageButton m_aAccessoryImageButton;


		public IbanComponentImpl(FormPanelImpl aForm, Model aModel, EditText aEditText, ImageButton aAccessoryImageButton) : base(aForm) {
			m_aModel = aModel;
			m_aEditText = aEditText;
			m_aAccessoryImageButton = aAccessoryImageButton;

			// Input stays on a single line with capital letters and no suggestions, which suits
			// the IBAN letter-and-digit format.
			m_aEditText.InputType = InputTypes.TextFlagNoSuggestions | InputTypes.TextFlagCapCharacters | InputTypes.ClassText;
			m_aEditText.SetSingleLine(true);
			SetupEditTextEvents(m_aEditText);

			_UpdateAccessoryImageButton();
			m_aAccessoryImageButton.Click += AccessoryImageButton_Click;
		}


		// Disposable members...


		protected override void Dispose(bool fDisposing) {
			// The null check lets Dispose run more than once, and the handler is detached before
			// the reference is dropped.
			if (m_aAccessoryImageButton != null) {
				m_aAccessoryImageButton.Click -= AccessoryImageButton_Click;
				m_aAccessoryImageButton = null;
			}
			base.Dispose(fDisposing);
		}


		// Event handlers...


		private void AccessoryImageButton_Click(object sender, EventArgs e) {
			// Kept in a field so that OnActivityResult can read the helper's outcome when the form
			// returns.
			m_aIbanHelperObject = new IbanHelperObject(m_aEditText.Text);
			Form.ShowForm(IDFORM_IBANHELPER, new IbanHelperPanel(m_aModel), m_aIbanHelperObject, FormMode.Edit);
		}


		// Activity result sent from form...


		internal void OnActivityResult(Result nResultCode, Intent aIntent) {
			if (nResultCode == Result.Ok && m_aIbanHelperObject != null) {
				SelectionFromIbanHelper(m_aIbanHelperObject);
			}
			// Cleared on every result, so a later result cannot reapply an old selection.
			m_aIbanHelperObject = null;
		}


		// Override methods...


		/// <inheritdoc />
		protected override void SetInput(string sInputText) {
			SetEditTextInput(sInputText);
		}


		protected override void OnEnabledChanged(EventArgs e) {
			_UpdateAccessoryImageButton();
			base.OnEnabledChanged(e);
		}


		protected override void OnHintChanged(EventArgs e) {
			m_aEditText.Hint = Hint;
			base.OnHintChanged(e);
		}


		protected override void OnHasIbanHelperChanged(EventArgs e) {
			_UpdateAccessoryImageButton();
			base.OnHasIbanHelperChanged(e);
		}


		// Private methods...


		private void _UpdateAccessoryImageButton() {
			if (m_aAccessoryImageButton != null) {
				m_aAccessoryImageButton.Enabled = EffectiveEnabled;
				// Gone rather than Invisible, so a hidden button takes no layout space.
				m_aAccessoryImageButton.Visibility = HasIbanHelper ? ViewStates.Visible : ViewStates.Gone;
			}
		}
	}

	#endregion
}
