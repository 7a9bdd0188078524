/*
 * Lets the user pick a date through an Android button that opens a DatePickerDialog, with an
 * optional check box that switches the date on or off. The date is kept in m_tDate, and
 * DateTime.MinValue means no date. A date chosen in the dialog goes through the Date setter, which
 * sets the check box, redraws the button text and raises the date-changed event. Toggling the box
 * only redraws the button and raises the event. While the box is unchecked, the getter hides the
 * stored date, so the component reads as MinValue.
 */
using System;
using System.Text;

using Android.Widget;
using Android.App;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;

using Galvira.Util;

namespace Galvira.Forms
{
    /// <summary>
    /// Represents and Android specific implementation of a FormDateComponent.
    /// </summary>
    public class FormDateComponentImpl: FormDateComponent
    {
        /// <summary>
        /// Fixed outer bounds for the dialog's start date. _GetMinDate and _GetMaxDate narrow them
        /// further by the MinDate and MaxDate properties.
        /// </summary>
        readonly DateTime MINDATE = new DateTime (1900, 1, 1);
        readonly DateTime MAXDATE = new DateTime (2100, 12, 31);

        Button m_aButton;
        CheckBox m_aCheckBox;
        DateTime m_tDate;

        public FormDateComponentImpl
        (
            FormPanelImpl aForm,
            Button aButton,
            CheckBox aCheckBox
        )
            : base (aForm)
        {
            m_aButton = aButton;
            m_aCheckBox = aCheckBox;
            m_tDate = DateTime.MinValue;
            // Sets the button text before the handlers are attached, so a new component shows the
            // select prompt for its empty date.
            _Refresh ();

            if (m_aCheckBox != null) {
                m_aCheckBox.CheckedChange += CheckBox_CheckedChange;
            }

            if (m_aButton != null) {
                m_aButton.Clickable = true;
                m_aButton.Click += Button_Click;
            }
        }

        public override DateTime Date
        {
            set
            {
                m_tDate = value;

                // A real date checks the box and MinValue unchecks it, which keeps the box in step
                // with whether a date is set.
                if (m_aCheckBox != null) {
                    m_aCheckBox.Checked = (m_tDate > DateTime.MinValue);
                }
                
                _Refresh ();

                OnDateChanged (EventArgs.Empty);
            }
            get
            {
                // Without a check box the component always counts as checked, so the stored date
                // is returned.
                if (! _IsChecked ()) {
                    return DateTime.MinValue;
                }

                return m_tDate;
            }
        }

        private void CheckBox_CheckedChange
        (
            object sender,
            CompoundButton.CheckedChangeEventArgs e
        )
        {
            _Refresh ();
            OnDateChanged (EventArgs.Empty);
        }

        private void Button_Click
        (
            object sender,
            EventArgs e
        )
        {
            DateTime tDate = m_tDate;

            // The dialog opens on today when no date is set, and otherwise on the stored date
            // pulled into the allowed range. For example, with MinDate 2000-01-01 a stored
            // 1990-05-01 opens on 2000-01-01; m_tDate itself is left unchanged.
            if (tDate == DateTime.MinValue) {
                tDate = DateTime.Today;
            }
            else if (tDate < _GetMinDate ()) {
                tDate = _GetMinDate ();
            }
            else if (tDate > _GetMaxDate ()) {
                tDate = _GetMaxDate ();
            }

            // Android's date picker counts months from 0, hence the Month - 1 argument.
            DatePickerDialog aDialog = new DatePickerDialog
            (
                m_aButton.Context,
                DatePickerDialog_DateSet,

                tDate.Year,
                tDate.Month - 1, // "0-based"
                tDate.Day
            );
            aDialog.Show ();
        }

        private void DatePickerDialog_DateSet
        (
            object sender,
            DatePickerDialog.DateSetEventArgs e
        )
        {
            // Goes through the Date setter so the check box, the button text and the event all
            // follow the picked date.
            Date = e.Date;
        }

        protected override void OnEnabledChanged (EventArgs e)
        {
            bool fEnabled = EffectiveEnabled;

            if (m_aButton != null) {
                m_aButton.Enabled = fEnabled;
            }

            if (m_aCheckBox != null) {
                m_aCheckBox.Enabled = fEnabled;
            }

            base.OnEnabledChanged (e);
        }

        private bool _IsChecked ()
        {
            return (m_aCheckBox == null || m_aCheckBox.Checked);
        }

        private void _Refresh ()
        {
            if (m_aCheckBox != null) {
                // A mandatory date cannot be switched off, so its box is hidden; otherwise the box
                // follows the button's visibility.
                m_aCheckBox.Visibility = Mandatory
                    ? ViewStates.Gone : m_aButton.Visibility;
            }

            if (m_aButton != null) {
                String sText;

                // The button shows the date in the current culture's short format only when it is
                // checked and set; otherwise it shows the localized select prompt.
                if (_IsChecked () && m_tDate > DateTime.MinValue) {
                    sText = m_tDate.ToShortDateString ();
                }
                else {
                    sText = m_aButton.Context.Resources.GetString
                        (Resource.String.FormDateComponent_Select);
                }

                m_aButton.Text = sText;
            }
        }

        private DateTime _GetMinDate ()
        {
            // Takes the later of MinDate and 1900-01-01.
            if (MinDate > MINDATE) {
                return MinDate;
            }
            
            return MINDATE;
        }

        private DateTime _GetMaxDate ()
        {
            // Takes the earlier of MaxDate and 2100-12-31.
            if (MaxDate < MAXDATE) {
                return MaxDate;
            }
            
            return MAXDATE;
        }
    }
}
