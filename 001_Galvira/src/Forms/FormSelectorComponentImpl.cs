using System;
using System.Collections.Generic;
using Android.Widget;

namespace Galvira.Forms
{
    /// <summary>
    /// Generic prompt view for form components based on the Android spinner control.
    /// </summary>
    public class FormSelectorComponentImpl : FormSelectorComponent
    {
        private Spinner m_aSpinner;
        private FormSelectorAdapter m_aAdapter;


        /// <summary>
        /// Initializes a new instance of the <see cref="FormSelectorComponentImpl"/> class.
        /// </summary>
        /// <param name="aForm">The form panel that this form component is a child of.</param>
        /// <param name="aSpinner">Spinner control implementing this form component.</param>
        public FormSelectorComponentImpl(FormPanelImpl aForm, Spinner aSpinner) : base(aForm)
        {
            m_aSpinner = aSpinner;
            // The Android spinner also raises ItemSelected when a new adapter is set and when
            // selection changes in code, so OnItemSelected runs for those too, not only for user
            // picks.
            m_aSpinner.ItemSelected += Spinner_ItemSelected;
        }
        
        /// <summary>
        /// Gets the native Android control associated with this component.
        /// </summary>
        /// <value>The native Android control associated with this component.</value>
        public Spinner Spinner
        {
            get { return m_aSpinner; }
        }
        
        /// <summary>
        /// Raises the <see cref="FormComponent.MandatoryChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnMandatoryChanged(EventArgs e)
        {
            base.OnMandatoryChanged(e);
            // Mandatory changes the position offset and the presence of the "please select" row,
            // so the spinner has to redraw its rows.
            if (m_aAdapter != null)
                m_aAdapter.NotifyDataSetChanged();
        }


        /// <summary>
        /// Index of currently selected item. -1 if no item is selected.
        /// </summary>
        /// <value>Index of currently selected item.</value>
        public override Int32 SelectedIndex
        {
            get
            {
                // Before SetItems has run there is no adapter, so nothing can be selected and
                // setting the index has no effect.
                if (m_aAdapter != null)
                {
                    Int32 nSpinnerPosition = m_aSpinner.SelectedItemPosition;
                    Int32 nTextPosition = m_aAdapter.GetTextPosition(nSpinnerPosition);
                    return nTextPosition;
                }
                return -1;      // not found
            }
            set
            {
                if (m_aAdapter != null)
                    m_aSpinner.SetSelection(m_aAdapter.GetSpinnerPosition(value));
            }
        }

        private void Spinner_ItemSelected(object sender, EventArgs e)
        {
            OnItemSelected(EventArgs.Empty);
        }
        
        /// <summary>
        /// Sets the list of texts and items.
        /// </summary>
        /// <param name="vTexts">List of standard texts to show.</param>
        /// <param name="vItems">List of internal items.</param>
        protected override void OnSetItems(String[] vTexts, Object[] vItems)
        {
            // A new adapter is built on every call, so the spinner's selection resets whenever the
            // list is replaced.
            m_aAdapter = new FormSelectorAdapter(Form.Activity, Form.Inflater, this, vTexts);
            m_aSpinner.Adapter = m_aAdapter;
        }
        
        /// <summary>
        /// Raises the <see cref="EnabledChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnEnabledChanged(EventArgs e)
        {
            // EffectiveEnabled is applied, rather than Enabled, so the spinner also follows the
            // disabled state that the base class derives.
            m_aSpinner.Enabled = EffectiveEnabled;
            base.OnEnabledChanged(e);
        }
    }
}
