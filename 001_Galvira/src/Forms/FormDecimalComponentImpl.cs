/*
 * Binds a decimal amount component to an Android EditText. The constructor sets up a single-line,
 * right-aligned field, and the view's text and focus events are forwarded to the base. As a
 * result, typing revalidates the form and leaving the field reformats the amount.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;

namespace Galvira.Forms
{
    /// <summary>
    /// Represents an Android implementation of a FormDecimalComponent.
    /// </summary>
    public class FormDecimalComponentImpl: FormDecimalComponent
    {
        EditText m_aEditText;

        public FormDecimalComponentImpl
        (
            FormPanelImpl aForm,
            EditText aEditText
        )
            : base (aForm)
        {
            m_aEditText = aEditText;
            m_aEditText.SetSingleLine ();
            // Focusing the field selects the whole amount, so typing replaces it.
            m_aEditText.SetSelectAllOnFocus (true);
            m_aEditText.Gravity = GravityFlags.Right;
            // Uses plain text input without suggestions; whatever is typed is read back through
            // FormAmount.Evaluate.
            m_aEditText.InputType = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions;
            m_aEditText.TextChanged += EditText_TextChanged;
            m_aEditText.FocusChange += EditText_FocusChange;
        }

        private void EditText_TextChanged
        (
            object sender,
            Android.Text.TextChangedEventArgs e
        )
        {
            OnTextChanged (EventArgs.Empty);
        }

        private void EditText_FocusChange
        (
            object sender,
            Android.Views.View.FocusChangeEventArgs e
        )
        {
            // Only losing focus counts; gaining focus is ignored.
            if (! e.HasFocus) {
                OnLostFocus (EventArgs.Empty);
            }
        }

        protected override string GetText ()
        {
            // The text is trimmed, and a null text reads as empty rather than null.
            String sText = m_aEditText.Text;
            if (sText != null) {
                return sText.Trim ();
            }

            return "";
        }

        protected override void SetText (string sText)
        {
            m_aEditText.Text = (sText == null) ? "" : sText.Trim ();
        }

        public override void Select ()
        {
            m_aEditText.RequestFocus ();
        }

        protected override void OnEnabledChanged (EventArgs e)
        {
            m_aEditText.Enabled = EffectiveEnabled;
            base.OnEnabledChanged (e);
        }
    }
}
