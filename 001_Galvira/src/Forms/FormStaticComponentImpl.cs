using System;
using Android.Widget;
using Android.Graphics.Drawables;

namespace Galvira.Forms
{
    /// <summary>
    /// Generic prompt view for form components based on the Android text view, to display simple texts.
    /// </summary>
    public sealed class FormStaticComponentImpl : FormStaticComponent
    {
        private ImageView m_aImageView;
        private TextView m_aTextView;

        internal FormStaticComponentImpl(FormPanelImpl aPanel, ImageView aImageView, TextView aTextView) : base(aPanel)
        {
            m_aImageView = aImageView;
            m_aTextView = aTextView;
        }
        
        /// <summary>
        /// Gets the text of the text view.
        /// </summary>
        /// <returns>Text of the text view.</returns>
        protected override String GetText()
        {
            return m_aTextView.Text;
        }
        
        /// <summary>
        /// Sets text to the text view.
        /// </summary>
        /// <param name="sText">Text to set.</param>
        protected override void SetText(String sText)
        {
            m_aTextView.Text = sText;
        }

        protected override void OnTextSizeChanged(EventArgs e)
        {
            m_aTextView.TextSize = TextSize == FormTextSize.Small ? FormPanelImpl.TEXTSIZE_SMALL :
                TextSize == FormTextSize.Medium ? FormPanelImpl.TEXTSIZE_MEDIUM : FormPanelImpl.TEXTSIZE_NORMAL;
            m_aTextView.Gravity = TextAlignment == FormTextAlignment.Center ? Android.Views.GravityFlags.CenterHorizontal :
                TextAlignment == FormTextAlignment.Right ? Android.Views.GravityFlags.End : Android.Views.GravityFlags.Start;
            base.OnTextSizeChanged(e);
        }

        /// <summary>
        /// Raises the <see cref="IconNameChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected sealed override void OnIconNameChanged(EventArgs e)
        {
            // A result of 0 means no resource was found, including for a null name, so the image
            // is cleared instead of being set to an invalid id.
            int nResID = Form.GetResourceID(IconName);
            if (nResID == 0)
                m_aImageView.SetImageDrawable(null);
            else
                m_aImageView.SetImageResource(nResID);

            // The image is updated before the event is raised, so handlers see the new icon.
            base.OnIconNameChanged(e);
        }
    }
    
    
}
