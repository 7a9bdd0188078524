using System;
using System.Collections.Generic;
using System.Text;
using Galvira.Printing;

namespace Galvira.Forms
{
    /// <summary>
    ///     Serves as an abstract base class for device-specific form panel implementations.
    /// </summary>
    public abstract class FormPanel : IDisposable
    {
        #region User Interface

        /// <summary>
        ///     Adds a calculator pad.
        /// </summary>
        protected abstract FormCalcPadComponent AddCalcPadComponent(string sLabel);

        /// <summary>
        ///     Adds a debit/credit calculator pad.
        /// </summary>
        protected abstract FormCalcPadComponent AddDebitCreditCalcPadComponent(string sLabel);

        /// <summary>
        ///     Invokes the given action on the form's user interface thread.
        /// </summary>
        public abstract void FormInvokeUI(Action fnAction);

        #endregion
        #region Form Content

        /// <summary>
        ///     Called when the form has been created.
        /// </summary>
        protected abstract void OnFormCreate();

        /// <summary>
        ///     Called to fill in the form from the given object.
        /// </summary>
        protected abstract void OnFormFillIn(object aObject);

        /// <summary>
        ///     Add a text-only component.
        /// </summary>
        protected abstract FormComponent AddText(string sText);

        /// <summary>
        ///     Add a header text-only component.
        /// </summary>
        protected abstract FormComponent AddHeader(string sHeader);

        /// <summary>
        ///     Add a small text-only component.
        /// </summary>
        protected abstract FormComponent AddSmallText(string sText);

        /// <summary>
        ///     Add space.
        /// </summary>
        protected abstract void AddSpace();

        /// <summary>
        ///     Add a static label/text component.
        /// </summary>
        protected abstract FormStaticComponent AddStaticComponent(string sLabel, string sText);

        /// <summary>
        ///     Add a single-line text input component.
        /// </summary>
        protected abstract FormTextComponent AddTextComponent(string sLabel, FormTextInputMode nInputMode = FormTextInputMode.Text, FormAccessory nAccessory = FormAccessory.None);

        /// <summary>
        ///     Add a multi-line text input component.
        /// </summary>
        protected abstract FormTextComponent AddMultilineTextComponent(string sLabel);

        /// <summary>
        ///     Add a password input component.
        /// </summary>
        protected abstract FormPasswordComponent AddPasswordComponent(string sLabel);

        /// <summary>
        ///     Add a decimal input component.
        /// </summary>
        protected abstract FormDecimalComponent AddDecimalComponent(string sLabel);

        /// <summary>
        ///     Adds a check-box component.
        /// </summary>
        protected abstract FormCheckBoxComponent AddCheckBoxComponent(string sLabel, string sCheckBoxText);

        /// <summary>
        ///     Adds a date picker component.
        /// </summary>
        protected abstract FormDateComponent AddDatePickerComponent(string sLabel);

        /// <summary>
        ///     Adds a selector component.
        /// </summary>
        protected abstract FormSelectorComponent AddSelectorComponent(string sLabel);

        /// <summary>
        ///     Add a button component.
        /// </summary>
        protected abstract FormButtonComponent AddButtonComponent(string sLabel, string sButtonText);

        /// <summary>
        ///     Add a seek bar component.
        /// </summary>
        protected abstract FormSeekBarComponent AddSeekBarComponent(string sLabel);

        /// <summary>
        ///     Add a file picker component.
        /// </summary>
        protected abstract FormFilePickerComponent AddFilePickerComponent(string sLabel);

        /// <summary>
        ///     Adds a toolbar component.
        /// </summary>
        protected abstract FormToolbarComponent AddToolbarComponent(string sLabel, string sImageName);

        #endregion
        #region Form Logic

        /// <summary>
        ///     Gets the components that make up the form itself.
        /// </summary>
        public FormComponent[] FormComponents
        {
            // Returns a copy, so callers cannot change the form's component list.
            get { return m_vFormComponents.ToArray(); }
        }

        private List<FormComponent> m_vFormComponents = new List<FormComponent>();
        private List<FormToolbarComponent> m_vToolbarComponents = new List<FormToolbarComponent>();

        /// <summary>
        ///     Gets the object that is being processed in this form.
        /// </summary>
        public object FormObject
        {
            get { return m_aObject; }
        }

        /// <summary>
        ///     Gets or sets the form's title; its host shows it.
        /// </summary>
        public string FormTitle
        {
            get { return m_sTitle; }
            set
            {
                if (m_sTitle == value) return;
                m_sTitle = value;
                if (FormTitleChanged != null)
                {
                    FormTitleChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        ///     Raised when the form's title has changed.
        /// </summary>
        public event EventHandler FormTitleChanged;

        /// <summary>
        ///     Gets or sets the name of the icon that stands for the form (e.g. in a list of
        ///     settings forms).
        /// </summary>
        public string FormIconName { get; set; }

        /// <summary>
        ///     Raised when the form has been closed and its views are gone.
        /// </summary>
        public event EventHandler FormDestroyed;

        #endregion
        #region State

        /// <summary>
        ///     Gets or sets a flag whether the form is enabled.
        /// </summary>
        public bool FormEnabled
        {
            get { return m_fEnabled; }
            set
            {
                if (m_fEnabled == value) return;

                // The override runs before m_fEnabled changes, so inside OnFormEnable the
                // FormEnabled property still returns the previous value; components are notified
                // only after the flag has changed.
                OnFormEnable(value);

                m_fEnabled = value;

                foreach (FormComponent aComponent in m_vFormComponents)
                {
                    aComponent.FormEnabledChanged();
                }
            }
        }

        /// <summary>
        ///     Checks whether the form is acceptable, i.e. can be submitted (commited).
        /// </summary>
        public bool FormAcceptable
        {
            get { return m_fAcceptable; }
        }

        /// <summary>
        ///     Gets a flag whether the form is currently filling in (after creation).
        /// </summary>
        public bool FormFillingIn
        {
            // Also true before FormCreated, matching the point from which FormRevalidateComponents
            // starts evaluating.
            get { return m_fFillingIn || !m_fCreated; }
        }

        #endregion
        #region API

        /// <summary>
        ///     Determines the default component to select in the form.
        /// </summary>
        protected void SetDefaultComponent(FormComponent aComponent)
        {
            m_aDefaultComponent = aComponent;
        }

        /// <summary>
        ///     Called after the form has been created.
        /// </summary>
        public void FormCreated(IFormController aController)
        {
            // The controller must be set before revalidation, which calls FormUpdateButtons on it.
            m_aController = aController;
            m_fCreated = true;

            FormRevalidateComponents();
            _SelectFormDefaultComponent();
        }

        /// <summary>
        ///     Fills in a form object.
        /// </summary>
        public void FormFillIn(object aObject)
        {
            m_aObject = aObject;
            // Suppresses revalidation for the duration of OnFormFillIn; a single revalidation runs
            // once the flag is cleared again.
            m_fFillingIn = true;
            OnFormFillIn(aObject);
            m_fFillingIn = false;

            FormRevalidateComponents();
        }

        /// <summary>
        ///     Reads out the form object, either modifying or adding the current object.
        /// </summary>
        public void FormReadOut(bool fAddObject)
        {
            // The object is always read out before it is added, so OnFormAddObject sees the
            // updated values.
            OnFormReadOut(m_aObject);

            if (fAddObject)
            {
                OnFormAddObject(m_aObject);
            }
        }

        private FormComponent m_aDefaultComponent;

        /// <summary>
        ///     Gets the default component to select in the form.
        /// </summary>
        protected FormComponent GetDefaultComponent()
        {
            Func<FormComponent, bool> fnIsViableComponent =
                (aComponent) =>
                    aComponent != null && aComponent.Visible && aComponent.Enabled && aComponent.Selectable;

            FormComponent aComponent = m_aDefaultComponent;
            if (!fnIsViableComponent(aComponent))
            {
                aComponent = null;
                // Falls back to the first viable component in insertion order; returns null when
                // none is visible, enabled and selectable.
                foreach (FormComponent aTryComponent in m_vFormComponents)
                {
                    if (fnIsViableComponent(aTryComponent))
                    {
                        aComponent = aTryComponent;
                        break;
                    }
                }
            }
            return aComponent;
        }

        /// <summary>
        ///     Called to validate all form components, and recalculate whether the form is acceptable.
        /// </summary>
        public bool FormRevalidateComponents()
        {
            // Skipped while filling in or before creation. It returns false without touching
            // m_fAcceptable or refreshing the controller's buttons, so each change made during
            // OnFormFillIn does not trigger its own pass.
            if (m_fFillingIn || !m_fCreated)
            {
                return false;
            }

            bool fAccept = true;
            bool fValid = true;

            foreach (FormComponent aComponent in m_vFormComponents)
            {
                // Disabled or hidden components never block validity or acceptance.
                if (aComponent.Enabled && aComponent.Visible)
                {
                    if (!aComponent.Validate())
                    {
                        fValid = false;
                    }

                    if (aComponent.Mandatory)
                    {
                        String sText = aComponent.Text;
                        // Only a null or empty Text counts as missing, so whitespace satisfies a
                        // mandatory field.
                        if (String.IsNullOrEmpty(sText))
                        {
                            fAccept = false;
                        }
                    }
                }
            }

            // The subclass hook is consulted only when every mandatory field is filled.
            if (fAccept)
            {
                fAccept = OnFormAcceptable();
            }

            bool fAcceptableChanged = (fAccept != m_fAcceptable);
            m_fAcceptable = fAccept;
            if (fAcceptableChanged)
            {
                OnFormAcceptableChanged(EventArgs.Empty);
            }
            if (m_aController != null)
            {
                m_aController.FormUpdateButtons();
            }

            // The result reports validity only. A form whose mandatory fields are all filled can
            // be acceptable and still return false here.
            return fValid;
        }

        /// <summary>
        ///     Called to submit the filled-in form.
        /// </summary>
        public void FormSubmit(bool fAddObject)
        {
            FormComponent aComponentToSelect;
            String sError = FormValidate(out aComponentToSelect);
            if (sError != null)
            {
                if (aComponentToSelect != null)
                {
                    aComponentToSelect.Select();
                }

                // Needs the controller set by FormCreated; this path does not check m_fAcceptable.
                m_aController.FormShowMessage(sError, null);
            }
            else
            {
                // Read-out and FormSubmitted happen only when the override invokes the callback,
                // so an override can defer submission or drop it.
                OnFormSubmit(m_aObject, fAddObject, delegate
                {
                    FormReadOut(fAddObject);
                    m_aController.FormSubmitted();
                });
            }
        }

        /// <summary>
        ///     Submits the form without adding its object (as a wizard page does).
        /// </summary>
        public void FormSubmit()
        {
            FormSubmit(false);
        }

        /// <summary>
        ///     Called to cancel the filled-in form.
        /// </summary>
        public void FormCancel()
        {
            m_aController.FormCancelled();
        }

        /// <summary>
        ///     Suspends revalidation while the form's components are filled in outside
        ///     OnFormFillIn; FormEndFillingIn revalidates once.
        /// </summary>
        protected void FormBeginFillingIn()
        {
            m_fFillingIn = true;
        }

        protected void FormEndFillingIn()
        {
            m_fFillingIn = false;
            FormRevalidateComponents();
        }

        /// <summary>
        ///     Validates the form as FormSubmit does, without submitting it: returns the error
        ///     text (null when the form is valid) and the first failing component.
        /// </summary>
        protected string FormValidate(out FormComponent aComponentToSelect)
        {
            StringBuilder aError = new StringBuilder();
            aComponentToSelect = null;
            foreach (FormComponent aComponent in m_vFormComponents)
            {
                if (aComponent.Enabled && aComponent.Visible)
                {
                    if (!aComponent.Validate())
                    {
                        if (!String.IsNullOrEmpty(aComponent.Name))
                        {
                            aError.Append(aComponent.Name + ": ");
                        }
                        aError.AppendLine(aComponent.ErrorText);

                        if (aComponentToSelect == null)
                        {
                            // Only the first failing component in insertion order receives focus.
                            aComponentToSelect = aComponent;
                        }
                    }
                }
            }

            // Runs even when components already failed, and its message is appended after theirs.
            // With one failing component named "Amount" the text reads "Amount: <ErrorText>" on
            // one line, followed by this message.
            String sValidateError = OnFormValidate(m_aObject);
            if (sValidateError != null)
            {
                aError.AppendLine(sValidateError);
            }

            return (aError.Length > 0) ? aError.ToString() : null;
        }

        /// <summary>
        ///     Called by the host when the form has been closed.
        /// </summary>
        public void FormDestroy()
        {
            OnFormDestroy();
        }

        /// <summary>
        ///     Finda a component by its tag.
        /// </summary>
        public FormComponent FormComponentFindByTag(object aTag)
        {
            if (aTag == null) return null;
            foreach (FormComponent aComponent in m_vFormComponents)
            {
                // Compares by value, so a boxed value type or an equal but distinct string
                // matches as well.
                if (Object.Equals(aComponent.Tag, aTag))
                {
                    return aComponent;
                }
            }
            return null;
        }

        #endregion
        #region Form Logic

        /// <summary>
        ///     Adds a component to the form.
        /// </summary>
        public virtual void AddComponent(FormComponent aComponent)
        {
            m_vFormComponents.Add(aComponent);
            // Lets a newly added component pick up the form's current enabled state.
            aComponent.FormEnabledChanged();
        }

        #endregion
        #region Toolbar

        /// <summary>
        ///     Gets the toolbar components of the form.
        /// </summary>
        public FormToolbarComponent[] ToolbarComponents
        {
            get { return m_vToolbarComponents.ToArray(); }
        }
        protected void AddToolbarComponent(FormToolbarComponent aToolbarComponent)
        {
            // Toolbar components are kept apart from form components: they are not validated, not
            // considered for default selection and not notified of enable changes.
            m_vToolbarComponents.Add(aToolbarComponent);
        }

        #endregion
        #region Wizard Logic

        /// <summary>
        ///     Gets the left wizard button that should be shown.
        /// </summary>
        public virtual FormWizardButton FormWizardLeftButton
        {
            // Wizard defaults: Cancel on the left and Finish on the right, unless a subclass
            // overrides them.
            get { return FormWizardButton.Cancel; }
        }

        /// <summary>
        ///     Gets the right wizard button that should be shown.
        /// </summary>
        public virtual FormWizardButton FormWizardRightButton
        {
            get { return FormWizardButton.Finish; }
        }

        /// <summary>
        ///     Gets the submit button text, or null to use the default.
        /// </summary>
        public virtual String FormSubmitButtonText
        {
            get { return null; }
        }

        #endregion
        #region Kernel Logic

        /// <summary>
        ///     Called when the form is deinitialized.
        /// </summary>
        protected virtual void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                foreach (FormComponent aComponent in m_vFormComponents)
                {
                    aComponent.Dispose();
                }
                m_vFormComponents.Clear();

                foreach (FormToolbarComponent aToolbarComponent in m_vToolbarComponents)
                {
                    aToolbarComponent.Dispose();
                }
                m_vToolbarComponents.Clear();

                // Components are disposed before the lists are cleared; the controller reference
                // is dropped last.
                m_aController = null;
            }
        }

        #endregion
        #region Kernel API

        /// <summary>
        ///     Destroys the instance.
        /// </summary>
        ~FormPanel()
        {
            // Only the disposing path releases anything here; components and the controller are
            // left alone on finalization.
            Dispose(false);
        }

        /// <summary>
        ///     Called to dispose the instance.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls are ignored. After disposal the controller is null, so FormSubmit,
            // FormCancel and ShowInfo cannot be used.
            if (!m_fDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                m_fDisposed = true;
            }
        }

        #endregion
        #region Special Virtuals

        /// <summary>
        ///     Called to show a prompt.
        /// </summary>
        protected virtual void ShowPrompt(String sCaption, String sDescription)
        {
            // nop
        }

        /// <summary>
        ///     Called to hide an active prompt.
        /// </summary>
        protected virtual void HidePrompt()
        {
            // nop
        }

        /// <summary>
        ///     Called to read out a form object.
        /// </summary>
        protected virtual void OnFormReadOut(Object aObject)
        {
            // nop
        }

        /// <summary>
        ///     Called to add a form object.
        /// </summary>
        protected virtual void OnFormAddObject(Object aObject)
        {
            // nop
        }

        /// <summary>
        ///     Called to validate the filled-in form.
        /// </summary>
        protected virtual String OnFormValidate(Object aObject)
        {
            return null;
        }

        /// <summary>
        ///     Called to submit the form.
        /// </summary>
        protected virtual void OnFormSubmit(Object aObject, Action fnSubmit)
        {
            // The default submits immediately and synchronously.
            fnSubmit();
        }

        /// <summary>
        ///     Called to submit the form; fAddObject tells whether the object is new.
        /// </summary>
        protected virtual void OnFormSubmit(Object aObject, bool fAddObject, Action fnSubmit)
        {
            OnFormSubmit(aObject, fnSubmit);
        }

        /// <summary>
        ///     FormAcceptable changed, e.g. to enable a panel's own submit button.
        /// </summary>
        protected virtual void OnFormAcceptableChanged(EventArgs e)
        {
        }

        /// <summary>
        ///     Returns a flag whether the form can currently be submitted (accepted).
        /// </summary>
        protected virtual bool OnFormAcceptable()
        {
            return true;
        }

        /// <summary>
        ///     Called when the form is enabled or disabled.
        /// </summary>
        protected virtual void OnFormEnable(bool fEnable)
        {
            // nop
        }

        protected virtual void OnFormDestroy()
        {
            if (FormDestroyed != null)
            {
                FormDestroyed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Whether the form can print the given object; FormCreateReport then makes the report
        ///     in FormPageFormat.
        /// </summary>
        public virtual bool FormPrintable(object aObject)
        {
            return false;
        }

        public virtual ReportPageFormat FormPageFormat
        {
            get { return null; }
        }

        public virtual ReportDocument FormCreateReport(object aObject)
        {
            return null;
        }

        #endregion
        #region Helpers

        /// <summary>
        ///     Displays an information block.
        /// </summary>
        protected void ShowInfo(String sInfoText, String sCaption)
        {
            m_aController.FormShowMessage(sInfoText, sCaption);
        }

        /// <summary>
        ///     Called to select the default component.
        /// </summary>
        private void _SelectFormDefaultComponent()
        {
            // Selection happens only while the form is enabled. m_fEnabled starts false, so
            // nothing is selected at creation unless FormEnabled was set to true before
            // FormCreated.
            if (FormEnabled)
            {
                FormComponent aComponent = GetDefaultComponent();
                if (aComponent != null)
                {
                    aComponent.Select();
                }
            }
        }

        #endregion
        #region Instance Fields

        private IFormController
                m_aController;

        private bool
                m_fDisposed,
                m_fEnabled,
                m_fAcceptable,
                m_fCreated,
                m_fFillingIn;

        private Object
                m_aObject;

        private String
                m_sTitle;

        #endregion
    }
}
