using System;

namespace Galvira.Forms
{
    /// <summary>
    /// Base class of all form content components
    /// </summary>
    public abstract class FormComponent : IDisposable
    {
        private FormPanelImpl
            m_aForm;
        private bool
            m_fDisposed;

        private string
            m_sName;
        private string
            m_sLabel;
        private object
            m_aTag;
        private string
            m_sStyleTag;
        private bool
            m_fMandatory;
        private bool
            m_fEnabled;
        private bool
            m_fVisible;
        private string
            m_sErrorText;
        private FormComponentEnable
            m_nEnabledWhen;
        private FormComponentEnable
            m_nAccessoryButtonEnabledWhen;

        /// <summary>
        /// Occurs when the Mandatory flag has changed
        /// </summary>
        public event EventHandler
            MandatoryChanged;

        /// <summary>
        /// Occurs when the Name has changed
        /// </summary>
        public event EventHandler
            NameChanged;

        /// <summary>
        /// Occurs when the Label has changed
        /// </summary>
        public event EventHandler
            LabelChanged;

        /// <summary>
        /// Occurs when the Enabled flag has changed
        /// </summary>
        public event EventHandler
            EnabledChanged;

        /// <summary>
        /// Occurs when the Visible flag has changed
        /// </summary>
        public event EventHandler
            VisibleChanged;


        /// <summary>
        /// Creates a new FormComponent instance
        /// </summary>
        /// <param name="aParentFormPanel">The parent form panel</param>
        public FormComponent(FormPanelImpl aParentFormPanel)
        {
            // New components start enabled and visible but not mandatory.
            m_aForm = aParentFormPanel;
            m_fEnabled = true;
            m_fVisible = true;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        ~FormComponent()
        {
            // Called from the finalizer, so the parent form reference is left alone.
            Dispose(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The flag is set only after Dispose(true) returns, so repeated calls do nothing but
            // an exception there leaves the object undisposed.
            if (!m_fDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                m_fDisposed = true;
            }
        }

        /// <summary>
        /// Dispose of object
        /// </summary>
        /// <param name="fDisposing">If true, release managed resources, else release unmanaged resources</param>
        protected virtual void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                // Only an explicit Dispose clears the parent reference. Afterwards the setters
                // that ask the form to revalidate, and EffectiveEnabled, must not be used.
                m_aForm = null;
            }
        }

        /// <summary>
        /// Gets the parent form
        /// </summary>
        public FormPanelImpl Form
        {
            get { return m_aForm; }
        }

        /// <summary>
        /// Gets/sets the name of the component.
        /// If no name has been set, defaults to Label.
        /// </summary>
        public string Name
        {
            get { return(m_sName ?? m_sLabel); }
            set
            {
                // The comparison uses the effective Name, so with no explicit name and Label
                // "Amount", setting Name to "Amount" raises no NameChanged.
                string
                    sSaveName = Name;

                m_sName = value;
                
                if (Name != sSaveName)
                {
                    OnNameChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets/sets the label text. Setting the label to an empty string "" will remove the label.
        /// </summary>
        public string Label
        {
            get { return(m_sLabel); }
            set
            {
                string
                    sSaveName = Name;

                if (value != m_sLabel)
                {
                    m_sLabel = value;
                    OnLabelChanged(EventArgs.Empty);
                }

                // LabelChanged is raised before NameChanged. With an explicit name set, Name is
                // unaffected and only LabelChanged fires.
                if (Name != sSaveName)
                {
                    OnNameChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets/sets an associated object as user-defined data
        /// </summary>
        public object Tag
        {
            get { return m_aTag; }
            set { m_aTag = value; }
        }

        /// <summary>
        /// Gets/sets whether the component is mandatory
        /// </summary>
        public bool Mandatory
        {
            get { return(m_fMandatory); }
            set
            {
                if (value != m_fMandatory)
                {
                    m_fMandatory = value;
                    OnMandatoryChanged(EventArgs.Empty);
                    // Listeners see the new flag before the form rechecks its components.
                    m_aForm.FormRevalidateComponents();
                }
            }
        }

        /// <summary>
        /// Gets/sets the contained text, or an empty string ("") if no text is associated with the component
        /// </summary>
        public virtual string Text
        {
            get { return GetText(); }
            set
            {
                // Revalidation runs on every assignment, even when the text is unchanged, and no
                // change event is raised for text.
                SetText(value);
                m_aForm.FormRevalidateComponents();
            }
        }

        /// <summary>
        /// Gets the text length, or zero if no text is associated with the component
        /// </summary>
        public int TextLength
        {
            get
            {
                string
                    sText = GetText();
                // GetText may return null when no text is contained; report that as length zero.
                if (sText == null)
                {
                    return 0;
                }

                return sText.Length;
            }
        }

        /// <summary>
        /// Gets whether controls are effectively enabled
        /// </summary>
        public bool EffectiveEnabled
        {
            get
            {
                // A component counts as enabled only when both the form and its own flag are
                // enabled, unless EnabledWhen lets it be used in a form that is only shown.
                bool
                    fEffectiveEnabled = Enabled && IsEnabledWhen(m_nEnabledWhen);

                return fEffectiveEnabled;
            }
        }

        /// <summary>
        /// When the component can be used (see FormComponentEnable).
        /// </summary>
        public FormComponentEnable EnabledWhen
        {
            get { return m_nEnabledWhen; }
            set
            {
                if (value != m_nEnabledWhen)
                {
                    m_nEnabledWhen = value;
                    OnEnabledChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// When the accessory button can be used, also while the component itself is disabled.
        /// </summary>
        public FormComponentEnable AccessoryButtonEnabledWhen
        {
            get { return m_nAccessoryButtonEnabledWhen; }
            set
            {
                if (value != m_nAccessoryButtonEnabledWhen)
                {
                    m_nAccessoryButtonEnabledWhen = value;
                    OnEnabledChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Whether the accessory button can be used now.
        /// </summary>
        public virtual bool AccessoryButtonEnabled
        {
            get
            {
                if (m_nAccessoryButtonEnabledWhen == FormComponentEnable.FormEnabled)
                    return EffectiveEnabled;
                return IsEnabledWhen(m_nAccessoryButtonEnabledWhen);
            }
        }

        /// <summary>
        /// Whether the form's state allows what nEnabledWhen asks for.
        /// </summary>
        private bool IsEnabledWhen(FormComponentEnable nEnabledWhen)
        {
            switch (nEnabledWhen)
            {
            case FormComponentEnable.Always:
                return true;
            case FormComponentEnable.HaveFormObject:
            case FormComponentEnable.IsNotNew:
                return Form.FormObject != null;
            default:
                return Form.FormEnabled;
            }
        }

        /// <summary>
        /// Gets/sets whether the control is enabled
        /// </summary>
        public bool Enabled
        {
            get { return m_fEnabled; }
            set
            {
                if (value != m_fEnabled)
                {
                    m_fEnabled = value;
                    OnEnabledChanged(EventArgs.Empty);
                    m_aForm.FormRevalidateComponents();
                }
            }
        }

        /// <summary>
        /// Gets/sets whether the control is visible
        /// </summary>
        public bool Visible
        {
            get { return m_fVisible; }
            set
            {
                if (value != m_fVisible)
                {
                    m_fVisible = value;
                    OnVisibleChanged(EventArgs.Empty);
                    m_aForm.FormRevalidateComponents();
                }
            }
        }

        /// <summary>
        /// Gets the style name
        /// </summary>
        public string StyleTag
        {
            get { return(m_sStyleTag); }
        }

        /// <summary>
        /// Applies a style using the style tag
        /// </summary>
        /// <param name="sStyleTag">The style tag</param>
        public virtual void ApplyStyle(string sStyleTag)
        {
            // The base only records the tag; overrides can apply the visual style.
            m_sStyleTag = sStyleTag;
        }

        /// <summary>
        /// Validates this component.
        /// Returns true if the component passed validation, else false.
        /// </summary>
        public virtual bool Validate()
        {
            if (m_fMandatory)
            {
                string
                    sText = Text;
                // Only null or "" fails; whitespace-only text passes the mandatory check.
                if ((sText == null) || (sText == ""))
                {
                    // The message is looked up by key rather than held inline.
                    m_sErrorText = Galvira.Util.Txt.Get("FormComponent_ErrorMandatoryMissing");
                    return false;
                }
            }

            // Non-mandatory components always pass, and passing leaves ErrorText null.
            m_sErrorText = null;
            return true;
        }

        /// <summary>
        /// Gets/sets the error text, or an empty string if validation was successful or no validation has occurred yet
        /// </summary>
        public string ErrorText
        {
            get { return m_sErrorText; }
            set { m_sErrorText = value; }
        }

        /// <summary>
        /// Raises EnabledChanged without touching the component's own flag, so listeners can
        /// re-read EffectiveEnabled after the form's state changed.
        /// </summary>
        internal void FormEnabledChanged()
        {
            OnEnabledChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Gets the text
        /// </summary>
        /// <returns>The text of the component, or null if no text is contained</returns>
        protected virtual string GetText()
        {
            return null;
        }

        /// <summary>
        /// Sets the text
        /// </summary>
        /// <param name="sText">The text to set; a component that holds no text ignores it</param>
        protected virtual void SetText(string sText)
        {
        }

        /// <summary>
        /// Selects the control
        /// </summary>
        public virtual void Select()
        {
        }

        /// <summary>
        /// Gets whether the control can be selected
        /// </summary>
        public virtual bool Selectable
        {
            // Components are not selectable unless a subclass overrides this, and the base Select
            // does nothing.
            get { return false; }
        }

        /// <summary>
        /// Raises the MandatoryChanged event
        /// </summary>
        /// <param name="e">Event args</param>
        protected virtual void OnMandatoryChanged(EventArgs e)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (MandatoryChanged != null)
            {
                MandatoryChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the EnabledChanged event
        /// </summary>
        /// <param name="e">Event args</param>
        protected virtual void OnEnabledChanged(EventArgs e)
        {
            if (EnabledChanged != null)
            {
                EnabledChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the VisibleChanged event
        /// </summary>
        /// <param name="e">Event args</param>
        protected virtual void OnVisibleChanged(EventArgs e)
        {
            if (VisibleChanged != null)
            {
                VisibleChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the NameChanged event
        /// </summary>
        /// <param name="e">Event args</param>
        protected virtual void OnNameChanged(EventArgs e)
        {
            if (NameChanged != null)
            {
                NameChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the LabelChanged event
        /// </summary>
        /// <param name="e">Event args</param>
        protected virtual void OnLabelChanged(EventArgs e)
        {
            if (LabelChanged != null)
            {
                LabelChanged(this, e);
            }
        }
    }
}
