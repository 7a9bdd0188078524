/*
 * Edits one AcctAlarm: a header and text describing the payment, an enable check box, and a date
 * plus an hour that make up the alarm time. OnFormFillIn loads the alarm, and OnFormValidate
 * rejects enabled times that are already past. OnFormReadOut writes the result, adding new alarms
 * to their account and scheduling notifications through NotificationService, or removing a
 * disabled alarm that already has a parent. _UpdateAlarmEnabled shows or hides the date and time
 * controls to match the check box, and _GetAlarmDateTime joins the chosen date and hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BankingReplenish;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Allows editing of a payment alarm
    /// </summary>
    public sealed class AlarmPanel : BankingPanelImpl
    {
        #region ***************************** Constants **************************

        /// <summary>
        /// Hour range of the time selector, both ends inclusive: 6 through 20 gives 15 whole-hour
        /// choices, and minutes are never selectable.
        /// </summary>
        private const int STARTHOUR = 6;
        private const int ENDHOUR = 20;

        #endregion ***************************** Constants **************************


        #region ************************ UI Components **************************

        FormComponent m_aPaymtHeader;

        FormComponent m_aPaymtHelpText;

        FormCheckBoxComponent m_aAlarmEnabledCheckBox;

        FormComponent m_aAlarmHelpText;

        FormDateComponent m_aAlarmDate;

        FormSelectorComponent m_aTimeSelectorComponent;

        #endregion ************************ UI Components **************************


        #region *********************** Constructors *****************************

        public AlarmPanel(Model aModel) : base(aModel)
        {
            FormTitle = BankingForms.Txt.Get("AlarmPanel_FormTitle");
        }

        #endregion ******************** Constructors *****************************


        protected override void OnFormCreate()
        {
            m_aPaymtHeader = base.AddHeader(String.Empty);
            m_aPaymtHelpText = base.AddSmallText(String.Empty);

            m_aAlarmEnabledCheckBox = base.AddCheckBoxComponent(
                null,
                BankingForms.Txt.Get("AlarmPanel_EnableAlarm"));
            m_aAlarmEnabledCheckBox.HeaderStyle = true;

            m_aAlarmHelpText = base.AddSmallText(String.Empty);

            m_aAlarmDate = base.AddDatePickerComponent(null);
            m_aAlarmDate.Mandatory = true;

            List<FormSelectorItem> vItems = new List<FormSelectorItem>();

            // Each item's value is the hour as an int, which _GetAlarmDateTime reads back; its
            // caption is today's midnight plus that hour in the current culture's long time
            // format.
            for (int i = STARTHOUR; i <= ENDHOUR; ++i)
            {
                DateTime aDate = System.DateTime.Today.AddHours(i);
                var dateFilterItem = new FormSelectorItem(
                    i,
                    aDate.ToLongTimeString(),
                    null,
                    null,
                    null);
                vItems.Add(dateFilterItem);
            }

            m_aTimeSelectorComponent = base.AddSelectorComponent(BankingForms.Txt.Get("AlarmPanel_Time"));
            m_aTimeSelectorComponent.Mandatory = true;
            m_aTimeSelectorComponent.SetItems(vItems.ToArray());

            // Sets the initial help text and visibility before the handler is attached; the
            // handler then keeps them in step with later check box changes.
            _UpdateAlarmEnabled();

            m_aAlarmEnabledCheckBox.CheckedChanged += (a, e) =>
                {
                    _UpdateAlarmEnabled();
                };
        }

        protected override void OnFormFillIn(Object aObject)
        {
            AcctAlarm aAlarm = (AcctAlarm)aObject;
            ModelDisclosure aDisclosure = aAlarm.GetDisclosure();

            m_aPaymtHeader.Label = aDisclosure.Title;
            m_aPaymtHelpText.Text = aDisclosure.Text + ": " + aDisclosure.ValueString;

            m_aAlarmEnabledCheckBox.Checked = aAlarm.IsEnabled;

            DateTime dueDate = aAlarm.AlarmDateTime;
            // DateTime.MinValue marks an alarm that has no time yet; such an alarm is shown as
            // today at hour 8.
            if (dueDate != DateTime.MinValue)
            {
                m_aAlarmDate.Date = dueDate;
                m_aTimeSelectorComponent.SelectedObject = dueDate.Hour;
            }
            else
            {
                m_aAlarmDate.Date = DateTime.Today;
                m_aTimeSelectorComponent.SelectedObject = 8;
            }
        }

        /// <summary>
        /// Disabled alarms skip the past-time check because readout does not store their time.
        /// Example: today with hour 8, validated at 9:30, lies before DateTime.Now and returns the
        /// error text.
        /// </summary>
        protected override String OnFormValidate(Object aObject)
        {
            // We only validate if it's enabled.

            if (m_aAlarmEnabledCheckBox.Checked)
            {
                DateTime d = _GetAlarmDateTime();

                // See that we don't have an alarm in the past

                if (d < DateTime.Now)
                    return BankingForms.Txt.Get("AlarmPanel_ErrorAlarmInPast");
            }

            return base.OnFormValidate(aObject);
        }

        protected override void OnFormReadOut(Object aObject)
        {
            AcctAlarm aAlarm = (AcctAlarm)aObject;

            if (m_aAlarmEnabledCheckBox.Checked)
            {
                // Permissions are requested before anything is scheduled.
                NotificationService.Singleton.EnsurePermissionsGiven();

                aAlarm.IsEnabled = true;
                aAlarm.AlarmDateTime = _GetAlarmDateTime();

                // A null Parent means the alarm is not yet in an account's list, so it is added
                // there before its notification is scheduled; a stored alarm has its notification
                // removed and then scheduled again.
                if (aAlarm.Parent == null)
                {
                    // For a new alarm
                    aAlarm.Acct.Alarms.Add(aAlarm);

                    NotificationService.Singleton.ScheduleNotification(
                        aAlarm.GetDisclosure(), aAlarm.AlarmDateTime);
                }
                else
                {
                    NotificationService.Singleton.RemoveScheduledNotification(
                        aAlarm.GetDisclosure(), aAlarm.AlarmDateTime);

                    NotificationService.Singleton.ScheduleNotification(
                        aAlarm.GetDisclosure(), aAlarm.AlarmDateTime);
                }
            }
            else
            {
                aAlarm.IsEnabled = false;

                // If it's not enabled, remove any alarm and quit
                if (aAlarm.Parent != null)
                {
                    // A draft alarm without a parent needs no cleanup; a stored one loses its
                    // scheduled notification and is then removed.
                    NotificationService.Singleton.RemoveScheduledNotification(
                        aAlarm.GetDisclosure(), aAlarm.AlarmDateTime);

                    aAlarm.Remove();
                }
            }
        }

        private void _UpdateAlarmEnabled()
        {
            if (m_aAlarmEnabledCheckBox.Checked)
            {
                m_aAlarmHelpText.Text = BankingForms.Txt.Get("AlarmPanel_HelpText_AlarmEnabled");
                m_aAlarmDate.Visible = true;
                m_aTimeSelectorComponent.Visible = true;
            }
            else
            {
                m_aAlarmHelpText.Text = BankingForms.Txt.Get("AlarmPanel_HelpText_AlarmDisabled");
                m_aAlarmDate.Visible = false;
                m_aTimeSelectorComponent.Visible = false;
            }
        }

        private DateTime _GetAlarmDateTime()
        {
            // A missing selection falls back to hour 8; otherwise the boxed int item value is cast
            // back.
            int nHour = m_aTimeSelectorComponent.SelectedObject == null ?
                8 : (int)m_aTimeSelectorComponent.SelectedObject;

            DateTime aAlarmDateTime;
            // The picked date is cut to midnight first, so hour 14 always gives 14:00 on that day,
            // whatever time of day the date component carries.
            DateTime aDate = m_aAlarmDate.Date.Date;
            aAlarmDateTime = aDate.AddHours(nHour);

            return aAlarmDateTime;
        }
    }
}
