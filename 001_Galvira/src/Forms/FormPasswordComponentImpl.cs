/*
 * Binds a password component to an Android EditText that masks its input. It forwards the view's
 * text and focus events to the base and pushes the enabled state and the hint into the view.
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
    /// An editable component that is implemented using a Android.Widget.EditText.
    /// </summary>
    public class FormPasswordComponentImpl: FormPasswordComponent
    {
        EditText m_aEditText;

        public FormPasswordComponentImpl
        (
            FormPanelImpl aForm,
            EditText aEditText
        )
            : base (aForm)
        {
            m_aEditText = aEditText;
            // The password variation masks the typed characters.
            m_aEditText.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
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
            if (! e.HasFocus) {
                OnLostFocus (EventArgs.Empty);
            }
        }

        protected override string GetText ()
        {
            // Unlike the decimal field, the text is returned exactly as typed, without trimming.
            return m_aEditText.Text;
        }

        protected override void SetText (string sText)
        {
            // Writing only on a real difference avoids a needless TextChanged from the view.
            if (m_aEditText.Text != sText) {
                m_aEditText.Text = sText;
            }
        }

        public override void Select ()
        {
            // Selecting all first means that typing after focus replaces the old password.
            m_aEditText.SelectAll ();
            m_aEditText.RequestFocus ();
        }

        protected override void OnEnabledChanged (EventArgs e)
        {
            // Pushes into the view are guarded in case the EditText is missing.
            if (m_aEditText != null) {
                m_aEditText.Enabled = EffectiveEnabled;
            }

            base.OnEnabledChanged (e);
        }

        protected override void OnHintChanged (EventArgs e)
        {
            if (m_aEditText != null) {
                m_aEditText.Hint = Hint;
            }

            base.OnHintChanged (e);
        }
    }
}
