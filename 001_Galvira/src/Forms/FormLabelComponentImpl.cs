using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Galvira.Forms
{
    /// <summary>
    /// A minimalish form component that mostly provides a convenient
    /// way to display a label next to a component to explain what
    /// the component is for.
    /// </summary>
    internal sealed class FormLabelComponentImpl: FormComponentImpl
    {
        public FormLabelComponentImpl (FormPanelImpl aPanel)
            : base (aPanel)
        {
        }

        /// <summary>
        /// The label's text is its value, so reading and writing the component means reading and
        /// writing the label.
        /// </summary>
        protected override string GetText ()
        {
            return Label;
        }

        protected override void SetText (string sText)
        {
            Label = sText;
        }
    }
}
