/*
 * Runs a modal calculator dialog for a calc pad component. ShowCalcPad inflates the layout and
 * fills in the symbol, the balance and the current amount. It then wires the on-screen buttons and
 * the hardware keys to a shared set of editing steps that build an expression string in the amount
 * text view. The equals step evaluates that string with FormAmount.Evaluate and shows the result.
 * OK evaluates the string once more and writes it to the component's Amount, while Cancel or Back
 * leave the component untouched. A result flag decides whether the next digit replaces the shown
 * text or is appended to it.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.OS;
using Galvira.Util;
using Android.Content;

namespace Galvira.Forms {

	class FormCalcPadDialog {

		/// <summary>
		/// The same instance is reused for each opening, so every field is reset on each call.
		/// </summary>
		public void ShowCalcPad(Activity aActivity, FormCalcPadComponentImpl aCalcPadComp) {
			m_aCalcPadComp = aCalcPadComp;

			// Inflate the view
			// /////////////////////////////////////////
			View aView = aActivity.LayoutInflater.Inflate(Resource.Layout.calcpad, null);


			// Init
			// /////////////////////////////////////////
			TextView aSymbolTextView = (TextView)aView.FindViewById(Resource.Id.amounttextview1);
			aSymbolTextView.Text = m_aCalcPadComp.CurrencySymbol;

			TextView aBalanceTextView = (TextView)aView.FindViewById(Resource.Id.amounttextview2);
			string sBalance = m_aCalcPadComp.Balance;
			aBalanceTextView.Text = sBalance;
			// The balance line is hidden when the component has no balance.
			aBalanceTextView.Visibility = sBalance != null ? ViewStates.Visible : ViewStates.Gone;

			m_aAmountTextView = (TextView)aView.FindViewById(Resource.Id.amounttextview3);
			// While the text is empty, the hint shows a formatted zero.
			m_aAmountTextView.Hint = m_aCalcPadComp.FormatAmount(0);
			_SetAmount(m_aCalcPadComp.Amount);

			// The loaded amount counts as a result, so the first digit typed replaces it instead
			// of extending it.
			m_fResultState = true;


			// Setup buttons
			// /////////////////////////////////////////
			_SetupButton(aView, Resource.Id.calcbutton_0);
			// Each of these buttons enters its own label text, so the labels in the layout decide
			// what gets typed.
			_SetupButton(aView, Resource.Id.calcbutton_1);
			_SetupButton(aView, Resource.Id.calcbutton_2);
			_SetupButton(aView, Resource.Id.calcbutton_3);
			_SetupButton(aView, Resource.Id.calcbutton_4);
			_SetupButton(aView, Resource.Id.calcbutton_5);
			_SetupButton(aView, Resource.Id.calcbutton_6);
			_SetupButton(aView, Resource.Id.calcbutton_7);
			_SetupButton(aView, Resource.Id.calcbutton_8);
			_SetupButton(aView, Resource.Id.calcbutton_9);
			_SetupButton(aView, Resource.Id.calcbutton_percent);
			_SetupButton(aView, Resource.Id.calcbutton_0zero);

			Button aPlusButton = (Button)aView.FindViewById(Resource.Id.calcbutton_plus);
			// Plus and minus also append their label text, but through the operator path.
			aPlusButton.Click += new EventHandler(OperatorButton_Click);

			Button aMinusButton = (Button)aView.FindViewById(Resource.Id.calcbutton_minus);
			aMinusButton.Click += new EventHandler(OperatorButton_Click);

			ImageButton aBackspaceButton = (ImageButton)aView.FindViewById(Resource.Id.calcbutton_backspace);
			aBackspaceButton.Click += new EventHandler(BackspaceButton_Click);

			Button aCreditDebitButton = (Button)aView.FindViewById(Resource.Id.calcbutton_creditdebit);
			if (aCreditDebitButton != null) {
				if (aCalcPadComp.IsCreditDebit) {
					aCreditDebitButton.Visibility = ViewStates.Invisible;
					aCreditDebitButton.Enabled = false;
				}
				else {
					aCreditDebitButton.Visibility = ViewStates.Invisible;
					aCreditDebitButton.Enabled = false;
				}
			}

			Button aEqualsButton = (Button)aView.FindViewById(Resource.Id.calcbutton_ok);
			aEqualsButton.Click += new EventHandler(EqualsButton_Click);


			// Build dialog
			// /////////////////////////////////////////
			AlertDialog.Builder oBuilder = BotUtil.BotDialogs.CreateAlert(aActivity, null, false);
			oBuilder.SetView(aView);
			oBuilder.SetPositiveButton(Android.Resource.String.Ok,
				(sender, e) => {
					// The expression still in the text view is evaluated here, so pressing OK
					// without pressing equals first still applies the typed sum.
					decimal nAmount = FormAmount.Evaluate(m_aAmountTextView.Text);
					m_aCalcPadComp.Amount = nAmount;
				});
			// With a null listener, Cancel only closes the dialog.
			oBuilder.SetNegativeButton(Android.Resource.String.Cancel, (IDialogInterfaceOnClickListener)null);
			m_aDialog = oBuilder.Create();

			// Taps outside the dialog cannot close it and lose the entry.
			m_aDialog.SetCanceledOnTouchOutside(false);
			m_aDialog.KeyPress += new EventHandler<DialogKeyEventArgs>(Dialog_KeyPress);
			m_aDialog.DismissEvent += new EventHandler(Dialog_DismissEvent);

			m_aDialog.Show();
		}

		private void _SetAmount(decimal nAmount) {
			// Zero and negative results show as empty text with the hint visible.
			m_aAmountTextView.Text = nAmount <= 0 ? null : m_aCalcPadComp.FormatAmount(nAmount);
		}

		private void _SetupButton(View aView, int nResID) {
			Button aButton = (Button)aView.FindViewById(nResID);
			// All digit buttons share one handler, which reads the label of the pressed button.
			aButton.Click += new EventHandler(Button_Click);
		}

 		private void Button_Click(object sender, EventArgs e) {
			Button aButton = (Button)sender;
			string sChar = aButton.Text;
			_EnterChar(sChar);
		}

		void OperatorButton_Click(object sender, EventArgs e) {
			Button aButton = (Button)sender;
			string sChar = aButton.Text;
			_EnterOperator(sChar);
		}

		void BackspaceButton_Click(object sender, EventArgs e) {
			_Backspace();
		}

		void EqualsButton_Click(object sender, EventArgs e) {
			_Equals();
		}

		private void Dialog_KeyPress(object sender, DialogKeyEventArgs e) {
			// Only actions other than Up are handled, so a single press is not entered twice.
			if (e.Event.Action == Android.Views.KeyEventActions.Up)
				return;

			// Ten consecutive key codes map onto digits: code 7 gives 0 and code 16 gives 9. The
			// second range, starting at 144, is handled the same way.
			int nDigit = (int)e.KeyCode - 7;
			if (nDigit >= 0 && nDigit <= 9) {
				_EnterChar(nDigit.ToString());
				e.Handled = true;
				return;
			}
			nDigit = (int)e.KeyCode - 144;
			if (nDigit >= 0 && nDigit <= 9) {
				_EnterChar(nDigit.ToString());
				e.Handled = true;
				return;
			}

			switch (e.KeyCode) {

				case Keycode.P:
					_EnterChar("%");
					e.Handled = true;
					break;

				case Keycode.Comma:
				case Keycode.Period:
				case Keycode.NumpadDot:
				case Keycode.NumpadComma:
					// Every decimal-separator key enters a comma.
					_EnterChar(",");
					e.Handled = true;
					break;

				case Keycode.Plus:
				case Keycode.NumpadAdd:
					_EnterOperator("+");
					e.Handled = true;
					break;

				case Keycode.Enter:
				case Keycode.Equals:
				case Keycode.NumpadEnter:
				case Keycode.NumpadEquals:
					_Equals();
					e.Handled = true;
					break;

				case Keycode.Back:
					// Back closes the dialog without applying the amount, since only the OK button
					// writes it.
					if (m_aDialog != null)
						m_aDialog.Dismiss();
					e.Handled = true;
					break;

				case Keycode.Del:
					_Backspace();
					e.Handled = true;
					break;

				case Keycode.Minus:
				case Keycode.NumpadSubtract:
					_EnterOperator("-");
					e.Handled = true;
					break;

			}

		}

		private void Dialog_DismissEvent(object sender, EventArgs e) {
			// Drops the references to the closed dialog's views; the next ShowCalcPad creates new
			// ones.
			m_aDialog = null;
			m_aAmountTextView = null;
		}

		private void _EnterChar(string sChar) {
			if (m_fResultState) {
				// Example: after equals shows 12, pressing 5 gives "5", and pressing 5 again gives
				// "55".
				m_aAmountTextView.Text = sChar;
				m_fResultState = false;
				return;
			}

			string sText = m_aAmountTextView.Text;
			m_aAmountTextView.Text = sText + sChar;
		}

		private void _EnterOperator(string sChar) {
			string sText = m_aAmountTextView.Text;
			// An operator always appends, even to a result: "12" becomes "12+", and the next digit
			// continues the expression.
			m_aAmountTextView.Text = sText + sChar;
			m_fResultState = false;
		}

		private void _Backspace() {
			if (m_fResultState) {
				// On a result, backspace clears the whole text rather than one character.
				m_aAmountTextView.Text = null;
				m_fResultState = false;
				return;
			}

			string sText = m_aAmountTextView.Text;
			// Empty text stays empty.
			if (!string.IsNullOrEmpty(sText))
				m_aAmountTextView.Text = sText.Substring(0, sText.Length - 1);
		}

		private void _Equals() {
			decimal nAmount = FormAmount.Evaluate(m_aAmountTextView.Text);
			_SetAmount(nAmount);
			// The evaluated value becomes a result, so typing a digit starts a new entry.
			m_fResultState = true;
		}

		private AlertDialog m_aDialog;
		private FormCalcPadComponent m_aCalcPadComp;
		private TextView m_aAmountTextView;
		private bool m_fResultState;
	}

}
