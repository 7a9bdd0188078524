namespace Galvira.Forms
{
    /// <summary>
    /// Data type that should be picked by the user for this text field.
    /// </summary>
    public enum FormTextInputMode
    {
        /// <summary>
        /// Text is 0, so a field given no mode accepts free text.
        /// </summary>
        Text = 0,
        TextUpperCase,
        TextTitleCase,
        TextSentenceCase,
        Digits,
        URL,
        EMail,
        Phone,
    }

    /// <summary>
    /// The text size used for a form field.
    /// </summary>
    public enum FormTextSize
    {
        Normal,
        Small,
    }

    /// <summary>
    /// Indicate mode in which the form can be edited or closed.
    /// </summary>
    public enum FormMode
    {
        /// <summary>
        /// OkCancel is 0 and so the default when no mode is given.
        /// </summary>
        OkCancel = 0,
        Done,
        Show,
        EditDone,
        EditOkCancel,
        New,
        Settings,
        /// <summary>
        /// A page shown inside a wizard, whose bar uses FormWizardButton values.
        /// </summary>
        WizardPage,
    }

    /// <summary>
    /// A button that can be rendered in a form wizard button bar.
    /// </summary>
    public enum FormWizardButton
    {
        /// <summary>
        /// Null is 0 and stands for no button.
        /// </summary>
        Null = 0,
        Cancel,
        Back,
        Next,
        Finish,
    }

    /// <summary>
    /// A component that can deliver messages to a form controller.
    /// </summary>
    public interface IFormController
    {
        /// <summary>
        /// The form has changed and its buttons should be updated.
        /// </summary>
        void FormUpdateButtons();

        /// <summary>
        /// The from wants to submit itself to the controller.
        /// Actually, the form has already been submitted.
        /// FormSubmitted calls are used mostly in dialog forms.
        /// The form is expected to call EndDialog in FormSubmitted().
        /// </summary>
        void FormSubmitted();

        /// <summary>
        /// The from wants to cancel itself.
        /// Actually, the form has already been canceled.
        /// FormSubmitted calls are used mostly in dialog forms.
        /// The form is expected to call EndDialog in FormCancelled().
        /// </summary>
        void FormCancelled();

        /// <summary>
        /// The form has produced a message that should be shown to the user.
        /// </summary>
        void FormShowMessage(string sText, string sCaption);
    }
}
