using System;
using Android.Widget;
using Galvira.AppBase;

namespace Galvira.Forms
{
    /// <summary>
    /// A button that starts an action of the form: an icon, a primary text and an optional
    /// secondary text below it, drawn in a message style.
    /// </summary>
    public class FormActionButtonComponent : FormButtonComponentImpl
    {
        private Button m_aButton;
        private string m_sPrimaryText;
        private string m_sSecondaryText;
        private string m_sIconName;

        public FormActionButtonComponent(FormPanelImpl aForm, Button aButton) : base(aForm, aButton)
        {
            m_aButton = aButton;
        }

        public AppThemeMessageStyle Style { get; set; }

        public string PrimaryText
        {
            get { return m_sPrimaryText; }
            set { m_sPrimaryText = value; _UpdateText(); }
        }

        public string SecondaryText
        {
            get { return m_sSecondaryText; }
            set { m_sSecondaryText = value; _UpdateText(); }
        }

        public string IconName
        {
            get { return m_sIconName; }
            set
            {
                m_sIconName = value;
                int nResID = (value == null) ? 0 : Form.GetResourceID(value);
                m_aButton.SetCompoundDrawablesWithIntrinsicBounds(nResID, 0, 0, 0);
            }
        }

        private void _UpdateText()
        {
            m_aButton.Text = (m_sSecondaryText == null) ? m_sPrimaryText : m_sPrimaryText + "\n" + m_sSecondaryText;
        }
    }
}
