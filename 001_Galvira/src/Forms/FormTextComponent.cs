using System;
using System.Linq;
using Galvira.Util;

namespace Galvira.Forms
{
    /// <summary>
    /// Implementation-independent prompt view for form components, displaying text fields.
    /// </summary>
    public abstract class FormTextComponent : FormTextBaseComponent
    {
        private String m_sCharset;
        private Boolean m_fSqueeze;
        private Boolean m_fAccessoryButtonIsAlwaysEnabled;
        private FormTextInputMode m_nInputMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTextComponent"/> class.
        /// </summary>
        /// <param name="aPanel">The form panel that this form component is a child of.</param>
        public FormTextComponent(FormPanelImpl aPanel) : base(aPanel)
        {
        }
        
        /// <summary>
        /// Returns the text in "Text" property stripped of any unnecessary blanks.
        /// </summary>
        /// <returns>Trimmed version of the text.</returns>
        public String GetTrimmedText()
        {
            return TrimText(Text);
        }
        
        /// <summary>
        /// Returns a trimmed version of the specified text.
        /// </summary>
        /// <returns>Trimmed text.</returns>
        /// <param name="sText">Input text.</param>
        public override String TrimText(String sText)
        {
            if (sText == null)
                sText = String.Empty;
            // Squeeze removes only space characters; tabs and other whitespace in the middle
            // remain, and only the ends are trimmed.
            if (m_fSqueeze)
                sText = sText.Replace(" ", "");     // remove all blanks
            // Null becomes an empty string, so this never returns null; for example "  12 34 "
            // gives "12 34", or "1234" with Squeeze on.
            return sText.Trim();
        }

        
        /// <summary>
        /// Gets or sets the set of characters allowed to be typed by the user in this form component. Null if
        /// all characters are allowed.
        /// </summary>
        public String Charset
        {
            get { return m_sCharset; }
            set
            {
                if (value != m_sCharset)
                {
                    m_sCharset = value;
                    // A changed charset can turn existing text valid or invalid, so the components
                    // are revalidated at once.
                    Form.FormRevalidateComponents();
                }
            }
        }

        
        /// <summary>
        /// Gets or sets whether to remove all blanks from the text.
        /// </summary>
        public Boolean Squeeze
        {
            get { return m_fSqueeze; }
            set
            {
                if (value != m_fSqueeze)
                {
                    m_fSqueeze = value;
                    Form.FormRevalidateComponents();
                }
            }
        }

        
        /// <summary>
        /// Gets or sets whether the accessory button of this text component is always enabled.
        /// </summary>
        /// <remarks>Accessory button location is implementation-specific.</remarks>
        public Boolean AccessoryButtonIsAlwaysEnabled
        {
            get { return m_fAccessoryButtonIsAlwaysEnabled; }
            set
            {
                if (value != m_fAccessoryButtonIsAlwaysEnabled)
                {
                    m_fAccessoryButtonIsAlwaysEnabled = value;
                    OnAccessoryButtonIsAlwaysEnabledChanged(EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// Occurs when accessory button is clicked.
        /// </summary>
        public event EventHandler AccessoryClick;

        /// <summary>
        /// Raises the <see cref="AccessoryClick"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnAccessoryClick(EventArgs e)
        {
            if (AccessoryClick != null)
                AccessoryClick(this, e);
        }


        /// <summary>
        /// Occurs when flag of accessory button being always active changes.
        /// </summary>
        public event EventHandler AccessoryButtonIsAlwaysEnabledChanged;

        /// <summary>
        /// Raises the <see cref="AccessoryButtonIsAlwaysEnabledChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnAccessoryButtonIsAlwaysEnabledChanged(EventArgs e)
        {
            if (AccessoryButtonIsAlwaysEnabledChanged != null)
                AccessoryButtonIsAlwaysEnabledChanged(this, e);
        }


        /// <summary>
        /// Occurs when input mode of keyboard changes.
        /// </summary>
        public event EventHandler InputModeChanged;

        /// <summary>
        /// Gets or sets the input mode of the keyboard.
        /// </summary>
        public FormTextInputMode InputMode
        {
            get { return m_nInputMode; }
            set
            {
                if (value != m_nInputMode)
                {
                    m_nInputMode = value;
                    OnInputModeChanged(EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// Raises the <see cref="InputModeChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnInputModeChanged(EventArgs e)
        {
            if (InputModeChanged != null)
                InputModeChanged(this, e);
        }
        
        
        
        /// <summary>
        /// Occurs when the minimum number of lines changes.
        /// </summary>
        public event EventHandler MinMultipleLinesChanged;

        private Int32 m_nMinMultipleLines = 1;
        
        /// <summary>
        /// Gets or sets the minimum number of lines this edit field displays.
        /// </summary>
        public Int32 MinMultipleLines
        {
            get { return m_nMinMultipleLines; }
            set
            {
                if (value != m_nMinMultipleLines)
                {
                    m_nMinMultipleLines = value;
                    OnMinMultipleLinesChanged(EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// Raises the <see cref="MinMultipleLinesChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnMinMultipleLinesChanged(EventArgs e)
        {
            if (MinMultipleLinesChanged != null)
                MinMultipleLinesChanged(this, e);
        }

       
        private Int32 m_nMaxMultipleLines;
        private FormTextSize m_nTextSize;

        /// <summary>
        /// The most lines a multi-line text shows (0: as many as it has).
        /// </summary>
        public Int32 MaxMultipleLines
        {
            get { return m_nMaxMultipleLines; }
            set
            {
                if (value != m_nMaxMultipleLines)
                {
                    m_nMaxMultipleLines = value;
                    OnMinMultipleLinesChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Whether the accessory button can be used now.
        /// </summary>
        public override Boolean AccessoryButtonEnabled
        {
            get { return m_fAccessoryButtonIsAlwaysEnabled || base.AccessoryButtonEnabled; }
        }

        /// <summary>
        /// The enter key submits the form.
        /// </summary>
        public Boolean SubmitOnEnter { get; set; }

        /// <summary>
        /// The whole text is selected when the field gets the focus.
        /// </summary>
        public Boolean SelectAllWhenFocused { get; set; }

        public FormTextSize TextSize
        {
            get { return m_nTextSize; }
            set
            {
                if (value != m_nTextSize)
                {
                    m_nTextSize = value;
                    OnMinMultipleLinesChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Validates the "Text" property.
        /// </summary>
        /// <returns><c>true</c> if the value is valid; otherwise, <c>false</c> and the "ErrorText" property will indicate why.</returns>
        public override Boolean Validate()
        {
            if (!base.Validate())
                return false;
            
            // The check runs on the trimmed and squeezed text, so removed blanks never count as
            // bad characters.
            String sText = GetTrimmedText();
            if (!String.IsNullOrEmpty(sText) && m_sCharset != null)
            {
                String sBadChars = String.Empty;
                for (Int32 i = 0; i < sText.Length; i++)
                {
                    // Every offending character is collected, repeats included; for example, with
                    // charset "0123456789", "12a3b" reports "ab".
                    if (m_sCharset.IndexOf(sText[i]) < 0)
                        sBadChars += sText[i];
                }
                if (sBadChars.Length > 0)
                {
                    ErrorText = String.Format(Txt.Get("FormComponent_Validation_Charset"), sBadChars);
                    return false;
                }
            }
            return true;
        }
        protected override void OnLostFocus(EventArgs e)
        {
            // Writing back the trimmed text normalizes what the user sees once they leave the
            // field.
            Text = GetTrimmedText();
            base.OnLostFocus(e);
        }
    }
}
