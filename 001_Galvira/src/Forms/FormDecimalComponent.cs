/*
 * Keeps a non-negative decimal amount as text in a form component and reformats it through
 * FormAmount whenever the amount, NonZero, Decimals or Mandatory changes, or when the field loses
 * focus. Reading Amount parses the current text, and writing it formats the value back into text.
 * Because of this, _ReformatAmount normalizes a typed entry just by reading and then writing
 * Amount. Every change revalidates the form, and Validate hands the amount rules to FormAmount.
 */
using System;
using Galvira.Util;

namespace Galvira.Forms
{
    /// <summary>
    /// Represents a decimal amount component of a FormPanel.
    /// </summary>
    public abstract class FormDecimalComponent: FormTextBaseComponent
    {
        bool m_fNonZero;
        int m_nDecimals;

        public event EventHandler NonZeroChanged;
        public event EventHandler DecimalsChanged;

        public FormDecimalComponent (FormPanelImpl aPanel)
            : base (aPanel)
        {
        }

        public decimal Amount
        {
            get
            {
                var sText = GetText ();
                // A null text reads as 0.
                var decAmount = sText != null ? FormAmount.Evaluate (sText) : 0;
                return decAmount;
            }
            set
            {
                decimal decAmount = value;
                // Negative amounts are clamped to 0.
                if (decAmount < 0) {
                    decAmount = 0;
                }

                string sText = null;
                // Zero is written out only when the field is mandatory and zero is allowed; in
                // every other case zero leaves the text empty. For example, Amount = 0 on an
                // optional field clears it.
                if (decAmount > 0 || (decAmount == 0 && Mandatory && ! m_fNonZero)) {
                    sText = FormAmount.FormatAmount (decAmount, m_nDecimals);
                }

                SetText (sText);

                Form.FormRevalidateComponents ();
            }
        }

        public bool NonZero
        {
            set
            {
                // Only a real change reformats, raises NonZeroChanged and revalidates; Decimals
                // follows the same rule.
                if (value != m_fNonZero) {
                    m_fNonZero = value;
                    _ReformatAmount ();
                    OnNonZeroChanged ();
                    Form.FormRevalidateComponents ();
                }
            }
            get
            {
                return m_fNonZero;
            }
        }

        public int Decimals
        {
            set
            {
                if (value != m_nDecimals) {
                    m_nDecimals = value;
                    // Reformatting makes the shown text carry the new number of decimals.
                    _ReformatAmount ();
                    OnDecimalsChanged ();
                    Form.FormRevalidateComponents ();
                }
            }
            get
            {
                return m_nDecimals;
            }
        }

        public override bool Validate ()
        {
            var sText = GetText ();

            // Empty text gets only the base checks; the amount rules apply only to text that has
            // been entered.
            if (String.IsNullOrEmpty (sText)) {
                return base.Validate ();
            }

            var decAmount = Amount;
            var sError = FormAmount.ValidateAmount (decAmount, m_fNonZero, m_nDecimals);
            if (sError != null) {
                ErrorText = sError;
                return false;
            }

            return true;
        }

        protected override void OnMandatoryChanged (EventArgs e)
        {
            // Mandatory decides whether a zero is shown as text, so the amount is rewritten when
            // it changes.
            _ReformatAmount ();
            base.OnMandatoryChanged (e);
        }

        protected override void OnLostFocus (EventArgs e)
        {
            // A typed entry is rewritten into its formatted form when the user leaves the field.
            _ReformatAmount ();
            base.OnLostFocus (e);
        }

        protected virtual void OnNonZeroChanged ()
        {
            if (NonZeroChanged != null) {
                NonZeroChanged (this, EventArgs.Empty);
            }
        }

        protected virtual void OnDecimalsChanged ()
        {
            if (DecimalsChanged != null) {
                DecimalsChanged (this, EventArgs.Empty);
            }
        }

        private void _ReformatAmount ()
        {
            var decAmount = Amount;
            if (decAmount != -1) {
                Amount = decAmount;
            }
        }
    }
}
