using System;

namespace Galvira.Forms
{
    /// <summary>
    /// Implementation-independent prompt view for form components, displaying static content.
    /// </summary>
    public abstract class FormStaticComponent : FormComponentImpl
    {
        private String m_sIconName;
        private FormTextSize m_nTextSize;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FormStaticComponent"/> class.
        /// </summary>
        /// <param name="aPanel">The form panel that this form component is a child of.</param>
        public FormStaticComponent(FormPanelImpl aPanel) : base(aPanel)
        {
        }
        

        /// <summary>
        /// Occurs when icon name changes.
        /// </summary>
        public event EventHandler IconNameChanged;

        /// <summary>
        /// Gets or sets the name of the icon to be shown. May be null.
        /// </summary>
        public String IconName
        {
            get { return m_sIconName; }
            set
            {
                // Comparing before assigning means the event is raised only on a real change;
                // setting the same name again does not reload the icon.
                if (value != m_sIconName)
                {
                    m_sIconName = value;
                    OnIconNameChanged(EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// Raises the <see cref="IconNameChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnIconNameChanged(EventArgs e)
        {
            if (IconNameChanged != null)
                IconNameChanged(this, e);
        }


        private FormTextAlignment m_nTextAlignment;

        /// <summary>
        /// The horizontal alignment of the text; a change is shown like a change of TextSize.
        /// </summary>
        public FormTextAlignment TextAlignment
        {
            get { return m_nTextAlignment; }
            set
            {
                if (value != m_nTextAlignment)
                {
                    m_nTextAlignment = value;
                    OnTextSizeChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when text size changes.
        /// </summary>
        public event EventHandler TextSizeChanged;

        /// <summary>
        /// Gets or sets the size of the used text font.
        /// </summary>
        public FormTextSize TextSize
        {
            get { return m_nTextSize; }
            set
            {
                // The event is raised only on a real change, so handlers do not redo layout for
                // the same size.
                if (value != m_nTextSize)
                {
                    m_nTextSize = value;
                    OnTextSizeChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="TextSizeChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnTextSizeChanged(EventArgs e)
        {
            if (TextSizeChanged != null)
                TextSizeChanged(this, e);
        }
    }
}
