/*
 * Keeps the value of an editable text component in m_sText, separate from the text shown. TrimText
 * turns shown or typed text into the value, and FormatText turns the value into the text to show.
 * When a subclass hands its EditText to SetupEditTextEvents, each edit flows through TextInput,
 * and a formatted result that differs from the typed text is written back while m_fSettingInput
 * mutes the TextChanged handler. SetText takes the same route for text set by the program, and
 * Validate checks the value's length against MinLength and MaxLength. Changes to the value, length
 * limits or focus revalidate the whole form before raising their events.
 */
using System;

using Android.Widget;

using Galvira.Util;

namespace Galvira.Forms
{
    /// <summary>
    /// Represents an editable text component of a FormPanel.
    /// </summary>
    public abstract class FormTextBaseComponent: FormComponentImpl
    {
        int m_nMinLength;
        int m_nMaxLength;
        string m_sHint;
        string m_sText;
        EditText m_aInputEditText;
        /// <summary>
        /// True while the code writes into the EditText, so the TextChanged handler does not treat
        /// that write as typing.
        /// </summary>
        bool m_fSettingInput;

        public event EventHandler TextChanged;
        public event EventHandler LostFocus;
        public event EventHandler MinLengthChanged;
        public event EventHandler MaxLengthChanged;
        public event EventHandler HintChanged;

        public FormTextBaseComponent (FormPanelImpl aPanel)
            : base (aPanel)
        {
        }

        public int MinLength
        {
            set
            {
                // Only a real change raises the event and revalidates; MaxLength follows the same
                // rule.
                if (value != m_nMinLength) {
                    m_nMinLength = value;
                    OnMinLengthChanged (EventArgs.Empty);
                }
            }
            get
            {
                return m_nMinLength;
            }
        }

        public int MaxLength
        {
            set
            {
                if (value != m_nMaxLength) {
                    m_nMaxLength = value;
                    OnMaxLengthChanged (EventArgs.Empty);
                }
            }
            get
            {
                return m_nMaxLength;
            }
        }

        public string Hint
        {
            set
            {
                if (value != m_sHint) {
                    m_sHint = value;
                    OnHintChanged (EventArgs.Empty);
                }
            }
            get
            {
                return m_sHint;
            }
        }

        /// <summary>
        /// The value kept from the text the user typed: what TrimText leaves of it.
        /// </summary>
        public virtual string TrimText(string sText)
        {
            return sText;
        }

        /// <summary>
        /// The text shown for a value, e.g. an IBAN in groups of four.
        /// </summary>
        public virtual string FormatText(string sText)
        {
            return sText;
        }

        /// <summary>
        /// The user typed sText with the cursor at nCursorPosition: the value becomes its trimmed
        /// form and the formatted text to show is returned (subclasses move the cursor).
        /// </summary>
        public virtual string TextInput(string sText, ref int nCursorPosition)
        {
            string sTrimmedText = TrimText(sText);
            // The event fires only when the trimmed value changes, so edits that TrimText strips
            // away raise nothing.
            if (sTrimmedText != m_sText)
            {
                m_sText = sTrimmedText;
                OnTextChanged(EventArgs.Empty);
            }
            return FormatText(sTrimmedText);
        }

        /// <summary>
        /// Shows sInputText in the component's view without treating it as typed text.
        /// </summary>
        protected virtual void SetInput(string sInputText)
        {
        }

        /// <summary>
        /// The view lost the focus: the value is shown formatted.
        /// </summary>
        protected void LooseFocus()
        {
            // Once the user leaves the view, the value is shown formatted, replacing whatever was
            // typed.
            SetInput(FormatText(m_sText));
            OnLostFocus(EventArgs.Empty);
        }

        /// <summary>
        /// Lets aEditText carry the value: typing goes through TextInput and the formatted text
        /// replaces what was typed.
        /// </summary>
        protected void SetupEditTextEvents(EditText aEditText)
        {
            m_aInputEditText = aEditText;
            aEditText.TextChanged += (a, e) =>
            {
                // Skips text written by SetEditTextInput, which would otherwise loop back into
                // TextInput.
                if (!m_fSettingInput)
                {
                    int nCursorPosition = aEditText.SelectionStart;
                    string sFormattedText = TextInput(aEditText.Text, ref nCursorPosition);
                    // Only a formatted text that differs from the typed one is written back, so
                    // with the default identity TrimText and FormatText nothing is rewritten. The
                    // cursor is then clamped to the new length; for example, position 9 in a
                    // 7-character text becomes 7.
                    if (sFormattedText != aEditText.Text)
                    {
                        SetEditTextInput(sFormattedText);
                        aEditText.SetSelection(Math.Min(nCursorPosition, (sFormattedText ?? "").Length));
                    }
                }
            };
            aEditText.FocusChange += (a, e) =>
            {
                if (!e.HasFocus)
                {
                    LooseFocus();
                }
            };
        }

        /// <summary>
        /// Writes sInputText into the EditText set up by SetupEditTextEvents.
        /// </summary>
        protected void SetEditTextInput(string sInputText)
        {
            m_fSettingInput = true;
            // Requires SetupEditTextEvents to have run first, since that call sets
            // m_aInputEditText.
            m_aInputEditText.Text = sInputText;
            m_fSettingInput = false;
        }

        protected override string GetText()
        {
            return m_sText;
        }

        protected override void SetText(string sText)
        {
            string sTrimmedText = TrimText(sText);
            // The view is updated even when the value stays the same, but the event fires only on
            // a change.
            SetInput(FormatText(sTrimmedText));
            if (sTrimmedText != m_sText)
            {
                m_sText = sTrimmedText;
                OnTextChanged(EventArgs.Empty);
            }
        }

        public override bool Selectable
        {
            get { return true; }
        }

        public override bool Validate ()
        {
            if (! base.Validate ()) {
                return false;
            }

            var sText = GetText ();
            if (! String.IsNullOrEmpty (sText)) {
                // Length limits apply only to non-empty text. For example, MinLength 3 rejects
                // "ab", while an empty text passes here.
                if (sText.Length < m_nMinLength) {
                    ErrorText = String.Format
                    (
                        Txt.Get ("FormComponent_Validation_MinLength"),
                        m_nMinLength
                    );
                    return false;
                }

                // A MaxLength of 0 means there is no upper limit.
                if (m_nMaxLength > 0 && sText.Length > m_nMaxLength) {
                    ErrorText = String.Format
                    (
                        Txt.Get ("FormComponent_Validation_MaxLength"),
                        m_nMaxLength
                    );
                    return false;
                }
            }

            return true;
        }

        protected virtual void OnTextChanged (EventArgs e)
        {
            // The form is revalidated before listeners hear of the change; OnHintChanged skips
            // this step.
            Form.FormRevalidateComponents ();

            if (TextChanged != null) {
                TextChanged (this, e);
            }
        }

        protected virtual void OnLostFocus (EventArgs e)
        {
            Form.FormRevalidateComponents ();
            
            if (LostFocus != null) {
                LostFocus (this, e);
            }
        }

        protected virtual void OnMinLengthChanged (EventArgs e)
        {
            Form.FormRevalidateComponents ();
            
            if (MinLengthChanged != null) {
                MinLengthChanged (this, e);
            }
        }

        protected virtual void OnMaxLengthChanged (EventArgs e)
        {
            Form.FormRevalidateComponents ();

            if (MaxLengthChanged != null) {
                MaxLengthChanged (this, e);
            }
        }

        protected virtual void OnHintChanged (EventArgs e)
        {
            if (HintChanged != null) {
                HintChanged (this, e);
            }
        }
    }
}
