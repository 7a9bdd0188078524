using System;
using Android.Widget;
using Android.Views;

namespace Galvira.Forms
{
    /// <summary>
    /// Button for form components based on an Android view.
    /// </summary>
    public class FormToolbarComponentImpl : FormToolbarComponent
    {
        private View m_aButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormToolbarComponentImpl"/> class.
        /// </summary>
        /// <param name="aForm">The form panel that this form component is a child of.</param>
        /// <param name="aButton">The native Android control implementing this component.</param>
        public FormToolbarComponentImpl(FormPanelImpl aForm, View aButton) : base(aForm)
        {
            m_aButton = aButton;
            m_aButton.Click += Button_Click;
        }

        /// <summary>
        /// Gets the content description of the button.
        /// </summary>
        public override String Label
        {
            get { return m_aButton.ContentDescription; }
        }

        /// <summary>
        /// A text button shows the caption with the image beside it, an image button only the image.
        /// </summary>
        protected override void OnAppearanceChanged()
        {
            Android.Graphics.Drawables.Drawable aImage = ImageName == null ? null : Form.GetDrawable(m_aButton.Context, ImageName);
            if (m_aButton is Button aButton)
            {
                aButton.Text = Caption;
                aButton.SetCompoundDrawablesWithIntrinsicBounds(null, aImage, null, null);
            }
            else if (m_aButton is ImageButton aImageButton)
            {
                aImageButton.SetImageDrawable(aImage);
            }
            m_aButton.ContentDescription = Caption ?? HelpText;
        }

        /// <summary>
        /// Raises the <see cref="EnabledChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnEnabledChanged(EventArgs e)
        {
            // Enabled is used here, unlike the other components, which use EffectiveEnabled.
            Boolean fEnabled = Enabled;
            m_aButton.Enabled = fEnabled;
            
            // For image buttons, also change alpha blend:
            ImageButton ibtn = m_aButton as ImageButton;
            if (ibtn != null)
                ibtn.SetAlpha(fEnabled ? 255 : 96);
                        
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Raises the <see cref="VisibleChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            // Gone removes the button from layout, so the remaining buttons close the gap;
            // Invisible would keep the space.
            m_aButton.Visibility = Visible ? ViewStates.Visible : ViewStates.Gone;
            base.OnVisibleChanged(e);
        }

        private void Button_Click(object sender, EventArgs e)
        {
            OnClick(EventArgs.Empty);
        }
    }
}
