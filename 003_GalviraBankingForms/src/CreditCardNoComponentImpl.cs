/*
 * Card-number field on an EditText that uses the phone input class, stays on one line, takes the
 * base text events, and copies hint changes onto the view.
 */
using System;

using Android.Text;
using Android.Widget;

using Galvira.Forms;

namespace Galvira.BankingForms
{
	public class CreditCardNoComponentImpl : CreditCardNoComponent
	{
		private EditText
			m_aEditText;

		public CreditCardNoComponentImpl(FormPanelImpl aForm, EditText aEditText) : base(aForm)
		{
			m_aEditText = aEditText;

			m_aEditText.InputType = InputTypes.ClassPhone;
			m_aEditText.SetSingleLine(true);
			SetupEditTextEvents(m_aEditText);
		}

		protected override void SetInput(string sInputText)
		{
			SetEditTextInput(sInputText);
		}

		protected override void OnHintChanged(EventArgs e)
		{
			m_aEditText.Hint = Hint;
			base.OnHintChanged(e);
		}

	}

}
