/*
 * Settings panel with two seek bars, each paired with a static text that spells out the bar's
 * current value. One sets the number of summary entries (0 to 20) and the other the days of
 * advance notice before due dates (0 to 10). The advance-days pair is built only when neither the
 * NoOrders nor the NoAcctPaymts OEM flag is set; otherwise its fields stay null and every method
 * checks for that. Values are loaded from ViewSettings on fill-in and written back on read-out,
 * after which payment and standing order notifications are produced again. ValueChanged handlers
 * attached in OnFormCreate are detached in OnFormDestroy.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms {
    public class SettingsOverviewPanel : BankingPanelImpl {

        /// <summary>
        /// Displays the seek bar's value in words; the seek bar's Name is copied from this
        /// component's label.
        /// </summary>
        FormStaticComponent m_aSummaryPaymtsStaticText;
        FormSeekBarComponent m_aSummaryPaymtsSeekBar;

        FormStaticComponent m_aNotifyAdvanceDaysStaticText;
        FormSeekBarComponent m_aNotifyAdvanceDaysSeekBar;


        ///
        /// <summary> Constructor </summary>
        ///
        public SettingsOverviewPanel(Model aModel) : base(aModel) {
            FormIconName = ICONNAME_PREFSSUMMARY;
            FormTitle = Txt.Get("SettingsOverviewPanel_Title");
        }


        ///
        /// <summary> Create the controls </summary>
        ///
        protected override void OnFormCreate() {
            AddHeader(Txt.Get("SettingsOverviewPanel_SummaryEntriesHeader"));
            AddSmallText(Txt.Get("SettingsOverviewPanel_SummaryEntriesBodyText"));
            m_aSummaryPaymtsStaticText = AddStaticComponent(Txt.Get("SettingsOverviewPanel_SummaryEntriesLabel"), null);
            m_aSummaryPaymtsSeekBar = AddSeekBarComponent(string.Empty);
            // 0 and 1 get their own wording; every other value uses the formatted text.
            m_aSummaryPaymtsSeekBar.SetRange(0, 20);
            m_aSummaryPaymtsSeekBar.Name = m_aSummaryPaymtsStaticText.Label;
            m_aSummaryPaymtsSeekBar.ValueChanged += SummaryPaymtsSeekBar_ValueChanged;
            // Sets the text once for the bar's starting value; later changes arrive through
            // ValueChanged.
            _UpdateSummaryPayments();

            // Without this section both advance-days fields remain null.
            if (!ModelOEM.NoOrders && !ModelOEM.NoAcctPaymts) {
                AddHeader(Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysHeader"));
                AddSmallText(Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysBodyText"));
                m_aNotifyAdvanceDaysStaticText = AddStaticComponent(Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysLabel"), null);
                m_aNotifyAdvanceDaysSeekBar = AddSeekBarComponent(string.Empty);
                m_aNotifyAdvanceDaysSeekBar.SetRange(0, 10);
                m_aNotifyAdvanceDaysSeekBar.Name = m_aNotifyAdvanceDaysStaticText.Label;
                m_aNotifyAdvanceDaysSeekBar.ValueChanged += NotifyAdvanceDaysSeekBar_ValueChanged;
                _UpdateNotifyAdvanceDays();
            }
        }

        
        ///
        /// <summary> Destroy the controls </summary>
        ///
        protected override void OnFormDestroy() {
            // Detaches the handler and drops the reference; the null check also covers a seek bar
            // that was never created.
            if (m_aSummaryPaymtsSeekBar != null) {
                m_aSummaryPaymtsSeekBar.ValueChanged -= SummaryPaymtsSeekBar_ValueChanged;
                m_aSummaryPaymtsSeekBar = null;
            }

            if (m_aNotifyAdvanceDaysSeekBar != null) {
                m_aNotifyAdvanceDaysSeekBar.ValueChanged -= NotifyAdvanceDaysSeekBar_ValueChanged;
                m_aNotifyAdvanceDaysSeekBar = null;
            }

            // The base cleanup runs after this panel's own handlers are detached.
            base.OnFormDestroy();
        }


        ///
        /// <summary> Fill in the controls </summary>
        ///
        protected override void OnFormFillIn(object aObject) {
            if (m_aSummaryPaymtsSeekBar != null) m_aSummaryPaymtsSeekBar.Value = ViewSettings.MaxSummaryEntries;

            // Null when the advance-days section was not built.
            if (m_aNotifyAdvanceDaysSeekBar != null) m_aNotifyAdvanceDaysSeekBar.Value = ViewSettings.NotifyAdvanceDays;
        }


        ///
        /// <summary> Update data from the fields before saving changes </summary>
        ///
        protected override void OnFormReadOut(object aObject) {
            if (m_aSummaryPaymtsSeekBar != null)
                ViewSettings.MaxSummaryEntries = m_aSummaryPaymtsSeekBar.Value;

            if (m_aNotifyAdvanceDaysSeekBar != null)
                ViewSettings.NotifyAdvanceDays = m_aNotifyAdvanceDaysSeekBar.Value;

            // Both producers run on every read-out, even when neither value changed.
            AcctPaymtsNotification.ProduceNotifications(Model);
            AcctStosNotification.ProduceNotifications(Model);
        }


        ///
        /// <summary> "Summary payments" has changed </summary>
        ///
        private void SummaryPaymtsSeekBar_ValueChanged(object obj, EventArgs args) {
            _UpdateSummaryPayments();
        }


        ///
        /// <summary> "Notify advance days" has changed </summary>
        ///
        private void NotifyAdvanceDaysSeekBar_ValueChanged(object sender, EventArgs e) {
            _UpdateNotifyAdvanceDays();
        }


        ///
        /// <summary> Update the static test of the Summary Pmts group </summary>
        ///
        private void _UpdateSummaryPayments() {
            // Guards against a call after OnFormDestroy has cleared the seek bar.
            if (m_aSummaryPaymtsSeekBar != null) {
                var yValue = m_aSummaryPaymtsSeekBar.Value;

                // Example: 0 gives the "none" text, 1 the singular text, and 7 the formatted text
                // with 7 filled in.
                switch (yValue) {
                    case 0:
                        m_aSummaryPaymtsStaticText.Text = Txt.Get("SettingsOverviewPanel_SummaryEntriesNone");
                        break;
                    case 1:
                        m_aSummaryPaymtsStaticText.Text = Txt.Get("SettingsOverviewPanel_SummaryEntriesOne");
                        break;
                    default:
                        m_aSummaryPaymtsStaticText.Text = Txt.Format("SettingsOverviewPanel_SummaryEntries", yValue);
                        break;
                }
            }
        }


        ///
        /// <summary> Update the static text of the Notify in advance of Due Dates group </summary>
        ///
        private void _UpdateNotifyAdvanceDays() {
            if (m_aNotifyAdvanceDaysSeekBar != null) {
                var yValue = m_aNotifyAdvanceDaysSeekBar.Value;

                // Example: 0 reads as off, 1 uses the singular text, and 5 the formatted text with
                // 5 filled in.
                switch (yValue) {
                    case 0:
                        m_aNotifyAdvanceDaysStaticText.Text = Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysOff");
                        break;
                    case 1:
                        m_aNotifyAdvanceDaysStaticText.Text = Txt.Get("SettingsOverviewPanel_NotifyAdvanceDaysOne");
                        break;
                    default:
                        m_aNotifyAdvanceDaysStaticText.Text = Txt.Format("SettingsOverviewPanel_NotifyAdvanceDays", yValue);
                        break;
                }
            }
        }



    }

}
