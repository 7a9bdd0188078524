namespace Galvira.Forms
{
    /// <summary>
    /// An editable password component of a FormPanel.
    /// </summary>
    public abstract class FormPasswordComponent: FormTextBaseComponent
    {
        /// <summary>
        /// Adds nothing; it gives password fields a distinct type for the form.
        /// </summary>
        public FormPasswordComponent (FormPanelImpl aPanel)
            : base (aPanel)
        {
        }
    }
}
