using System;
using Android.Widget;
using Android.Views;
using Android.Text;

namespace Galvira.Forms
{
    /// <summary>
    /// Generic android multiline text view for form components based on the Android text edit control.
    /// </summary>
    public class FormTextComponentImpl : FormTextComponent
    {
        private EditText m_aEditText;
        private Boolean m_fMultiline;
        private ImageButton m_aAccessoryImageButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTextComponentImpl"/> class.
        /// </summary>
        /// <param name="aForm">The form panel that this form component is a child of.</param>
        /// <param name="aEditText">Edit text control implementing this form component.</param>
        /// <param name="fMultiline">Flag whether the specified edit text control is set to multiline mode.</param>
        /// <param name="aAccessoryImageButton">Optional accessory image control implementing the accessory button. Null if none.</param>
        public FormTextComponentImpl(FormPanelImpl aForm, EditText aEditText, Boolean fMultiline = false, ImageButton aAccessoryImageButton = null) : base(aForm)
        {
            m_aEditText = aEditText;
            m_fMultiline = fMultiline;
            m_aAccessoryImageButton = aAccessoryImageButton;
            // TextChanged fires for changes made in code as well, including the write-back in
            // SetText.
            m_aEditText.TextChanged += EditText_TextChanged;
            m_aEditText.FocusChange += EditText_FocusChange;
            m_aEditText.EditorAction += EditText_EditorAction;
            // A multiline field keeps the plain text class, and later InputMode changes are
            // ignored for it so the multiline flag is kept.
            m_aEditText.InputType = m_fMultiline ? InputTypes.ClassText | InputTypes.TextFlagMultiLine : InputTypes.ClassText;
            m_aEditText.SetSingleLine(! m_fMultiline);
            if (m_aAccessoryImageButton != null)
                m_aAccessoryImageButton.Click += AccessoryImageButton_Click;
        }
        private void EditText_TextChanged(object sender, Android.Text.TextChangedEventArgs args)
        {
            OnTextChanged(EventArgs.Empty);
        }
        private void EditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
                OnLostFocus(EventArgs.Empty);
            else if (SelectAllWhenFocused)
                m_aEditText.SelectAll();
        }
        private void EditText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // The enter key submits the form when it asks for that and can be submitted.
            e.Handled = false;
            if (SubmitOnEnter && Form.FormAcceptable)
            {
                Form.FormSubmit();
                e.Handled = true;
            }
        }

        protected override void OnMinMultipleLinesChanged(EventArgs e)
        {
            // MinMultipleLines, MaxMultipleLines and TextSize all change how the text is laid out.
            if (m_fMultiline && MaxMultipleLines > 0)
                m_aEditText.SetMaxLines(MaxMultipleLines);
            m_aEditText.TextSize = TextSize == FormTextSize.Small ? FormPanelImpl.TEXTSIZE_SMALL :
                TextSize == FormTextSize.Medium ? FormPanelImpl.TEXTSIZE_MEDIUM : FormPanelImpl.TEXTSIZE_NORMAL;
            base.OnMinMultipleLinesChanged(e);
        }

        private void AccessoryImageButton_Click(object sender, EventArgs e)
        {
            OnAccessoryClick(EventArgs.Empty);
        }

        /// <summary>
        /// Gets the text of the edit control and prepares it for returning to user code.
        /// </summary>
        /// <returns>Trimmed text of the edit control.</returns>
        protected override String GetText()
        {
            // Callers always get trimmed text, never the raw contents of the field.
            return TrimText(m_aEditText.Text);
        }
        
        /// <summary>
        /// Sets text to the edit control and possibly prepares it for representing.
        /// </summary>
        /// <param name="sText">Text to set.</param>
        protected override void SetText(String sText)
        {
            sText = TrimText(sText);
            // Writing only when the text differs avoids a needless TextChanged event and moving
            // the cursor while the user types.
            if (m_aEditText.Text != sText)
                m_aEditText.Text = sText;
        }
        
        /// <summary>
        /// Set the view focus on this prompt.
        /// </summary>
        public override void Select()
        {
            m_aEditText.RequestFocus();
        }

        /// <summary>
        /// Gets the native Android control associated with this component.
        /// </summary>
        /// <value>The native Android control associated with this component.</value>
        public EditText EditText
        {
            get { return m_aEditText; }
        }
        
        /// <summary>
        /// Raises the <see cref="EnabledChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnEnabledChanged(EventArgs e)
        {
            Boolean fEnabled = EffectiveEnabled;
            if (m_aEditText != null)
                m_aEditText.Enabled = fEnabled;
            if (m_aAccessoryImageButton != null)
                m_aAccessoryImageButton.Enabled = AccessoryButtonEnabled;
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Raises the <see cref="HintChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnHintChanged(EventArgs e)
        {
            if (m_aEditText != null)
                m_aEditText.Hint = Hint;
            base.OnHintChanged(e);
        }

        /// <summary>
        /// Raises the <see cref="InputModeChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnInputModeChanged(EventArgs e)
        {
            // Multiline fields are skipped because the input types here have no multiline flag and
            // would turn the field back into a single line.
            if (m_aEditText != null && !m_fMultiline)
                m_aEditText.InputType = _GetInputTypes(InputMode);
            base.OnInputModeChanged(e);
        }
        
        /// <summary>
        /// Returns corresponding Android input type of keyboard input for the specified input mode.
        /// </summary>
        /// <returns>The input types.</returns>
        /// <param name="nInputMode">Input mode.</param>
        private static InputTypes _GetInputTypes(FormTextInputMode nInputMode)
        {
            // Unlisted modes fall back to plain text.
            InputTypes nInputType = InputTypes.ClassText;
            switch (nInputMode)
            {
                case FormTextInputMode.Text:
                    nInputType = InputTypes.ClassText;
                    break;
                case FormTextInputMode.TextUpperCase:
                    nInputType = InputTypes.ClassText | InputTypes.TextFlagCapCharacters | InputTypes.TextFlagNoSuggestions;
                    break;
                case FormTextInputMode.TextTitleCase:
                    nInputType = InputTypes.ClassText | InputTypes.TextFlagCapWords | InputTypes.TextFlagNoSuggestions;
                    break;
                case FormTextInputMode.TextSentenceCase:
                    nInputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagAutoCorrect;
                    break;
                case FormTextInputMode.Digits:
                    nInputType = InputTypes.ClassNumber;
                    break;
                case FormTextInputMode.URL:
                    nInputType = InputTypes.ClassText | InputTypes.TextVariationUri;
                    break;
                case FormTextInputMode.EMail:
                    nInputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
                    break;
                case FormTextInputMode.Phone:
                    nInputType = InputTypes.ClassPhone;
                    break;
            }
            return nInputType;
        }
    }
}
