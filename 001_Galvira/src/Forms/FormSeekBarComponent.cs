using System;

namespace Galvira.Forms
{
    /// <summary>
    /// Represents a form component that allows the user to select
    /// an integer value within a range.
    /// </summary>
    public abstract class FormSeekBarComponent: FormComponentImpl
    {
        public event EventHandler ValueChanged;

        public FormSeekBarComponent (FormPanelImpl aForm)
            : base (aForm)
        {
        }

        public abstract int Value { set; get; }

        public abstract void SetRange (int nMinValue, int nMaxValue);

        public abstract int MinValue { get; }

        public abstract int MaxValue { get; }

        /// <summary>
        /// The step between the values the user can pick.
        /// </summary>
        public int Increment { get; set; } = 1;

        /// <summary>
        /// Sealed, so the text form is always the decimal integer Value.
        /// </summary>
        protected sealed override string GetText ()
        {
            return Value.ToString ();
        }

        protected sealed override void SetText (string sText)
        {
            int nValue;
            // Text that does not parse is ignored and Value stays the same.
            if (int.TryParse (sText, out nValue)) {
                Value = nValue;
            }
        }

        protected virtual void OnValueChanged (EventArgs e)
        {
            Form.FormRevalidateComponents ();

            if (ValueChanged != null) {
                ValueChanged (this, e);
            }
        }
    }
}
