/*
 * Edits the shared fields of a SEPA payment order, which may be one order or a batch: the account,
 * member count and total are shown read-only, and the schedule date, initiator name, batch booking
 * and payment information reference can be changed. For direct debits it can also edit the
 * creditor ID, the local instrument and the sequence type. Controls are built in OnFormCreate,
 * loaded from an AcctPaymt in OnFormFillIn, checked in OnFormValidate and written back in
 * OnFormReadOut, and the later three dereference components created by the first. The payment
 * limits start without an account and are rebuilt for the order's account on fill-in. Those limits
 * then drive the date range, the schedule date check and the local instrument list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.FinBanks;

namespace Galvira.BankingForms {


    public class SepaMultRemittPanel : BankingPanelImpl {

        /// <summary>
        /// Decides the title, whether the schedule date is mandatory, and whether the direct debit
        /// section is built and read out (only for SepaSingDirDeb).
        /// </summary>
        OutboxOrderType m_nOrderType;
        /// <summary>
        /// Bit-tested for EditLocalInstrument and EditSequenceType to decide whether those two
        /// direct debit selectors exist.
        /// </summary>
        SepaMultRemittPanelFlags m_nPanelFlags;
        /// <summary>
        /// Starts as account-less limits from the constructor; OnFormFillIn replaces it with limits
        /// for the order's account.
        /// </summary>
        PaymtLimits m_aLimits;

        /// <summary>
        /// Members of the order's batch as returned by GetBatch; only its Count is used here.
        /// </summary>
        ModelObjectList m_vBatchSlaves;

        /* The following components will be created in OnFormCreate and remain accessible thereafter. */

        AcctSelectorComponent m_aAcctSelectorComp;
        FormTextComponent m_aCountText;
        FormStaticComponent m_aSingleOrderWarning;
        FormTextComponent m_aTotalAmountText;
        FormDateComponent m_aScheduleDate;
        FormTextComponent m_aInitiatorNameText;
        FormSelectorComponent m_aBatchBookingSelector;
        FormTextComponent m_aPmtInfIdTextCtrl;
        /// <summary>
        /// Created only for SepaSingDirDeb, so it stays null otherwise; validation null-checks it,
        /// while read-out relies on the order type check instead.
        /// </summary>
        FormTextComponent m_aCreditorIdTextCtrl;
        /// <summary>
        /// Null unless the order is a direct debit and the matching panel flag is set; every use
        /// checks for null.
        /// </summary>
        FormSelectorComponent m_aLocalInstrumentSpinnerCtrl;
        FormSelectorComponent m_aSequenceTypeSpinnerCtrl;


        ///
        /// <summary> Constructor </summary>
        ///
        public SepaMultRemittPanel(Model aModel, OutboxOrderType nOrderType, SepaMultRemittPanelFlags nPanelFlags) : base(aModel) {
            m_nOrderType = nOrderType;
            m_nPanelFlags = nPanelFlags;
            // Gives the field a value before any fill-in, with a null account; OnFormFillIn
            // replaces it once the order's account is known.
            m_aLimits = new PaymtLimits(null, nOrderType);
        }


        ///
        /// <summary> Create the controls </summary>
        ///
        protected override void OnFormCreate() {
            FormTitle = OutboxOrder.GetOrderTypeText(m_nOrderType);

            //
            // Account selector
            //
            m_aAcctSelectorComp = AddAcctSelectorComponent(null);
            m_aAcctSelectorComp.Mandatory = true;
            // Shows the order's account but cannot be changed here; fill-in sets the selection
            // from the order.
            m_aAcctSelectorComp.Enabled = false;

            //
            // Summary
            //
            AddHeader(Txt.Get("SepaMultRemittPanel_SummarySectionTitle"));
            m_aCountText = AddTextComponent(Txt.Get("SepaMultRemittPanel_CountLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aCountText.Enabled = false;

            // Shown only when the batch has exactly one member; fill-in toggles its visibility.
            m_aSingleOrderWarning = AddStaticComponent(string.Empty, Txt.Get("SepaMultRemittPanel_SingleOrderWarning"));
            m_aSingleOrderWarning.IconName = "status_warn";

            m_aTotalAmountText = AddTextComponent(Txt.Get("SepaMultRemittPanel_AmountLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aTotalAmountText.Enabled = false;

            //
            // Form controls
            //
            AddHeader(Txt.Get("SepaMultRemittPanel_OrderSectionTitle"));
            m_aScheduleDate = AddDatePickerComponent(Txt.Get("SepaMultRemittPanel_ScheduleLabel"));
            // The schedule date is mandatory only for direct debits.
            m_aScheduleDate.Mandatory = (m_nOrderType == OutboxOrderType.SepaSingDirDeb);

            m_aInitiatorNameText = AddTextComponent(Txt.Get("SepaMultRemittPanel_InitiatorNameLabel"), FormTextInputMode.Text, FormAccessory.None);

            m_aBatchBookingSelector = AddSelectorComponent(Txt.Get("SepaMultRemittPanel_BatchBookingLabel"));
            m_aBatchBookingSelector.Mandatory = true;
            // Fill-in and read-out cast the selected index directly to and from SepaTriState, so
            // the order of these descriptions must match that enum's values.
            m_aBatchBookingSelector.SetStrings(SepaBatchBookingConverter.GetAllDescriptions());

            m_aPmtInfIdTextCtrl = AddTextComponent(Txt.Get("SepaMultRemittPanel_ReferenceLabel"), FormTextInputMode.Text, FormAccessory.None);

            if (m_nOrderType == OutboxOrderType.SepaSingDirDeb) {
                AddHeader(Txt.Get("SepaMultRemittPanel_DirDebHeader"));

                m_aCreditorIdTextCtrl = AddTextComponent(Txt.Get("SepaMultRemittPanel_CreditorIDLabel"), FormTextInputMode.Text, FormAccessory.None);
                m_aCreditorIdTextCtrl.Mandatory = true;
                // On leaving the field, the entered creditor ID is reformatted; see
                // CreditorIdTextCtrl_LostFocus.
                m_aCreditorIdTextCtrl.LostFocus += CreditorIdTextCtrl_LostFocus;

                if ((m_nPanelFlags & SepaMultRemittPanelFlags.EditLocalInstrument) != 0) {
                    m_aLocalInstrumentSpinnerCtrl = AddSelectorComponent(Txt.Get("SepaMultRemittPanel_LocalInstrumentLabel"));
                    m_aLocalInstrumentSpinnerCtrl.Mandatory = true;
                }

                if ((m_nPanelFlags & SepaMultRemittPanelFlags.EditSequenceType) != 0) {
                    m_aSequenceTypeSpinnerCtrl = AddSelectorComponent(Txt.Get("SepaMultRemittPanel_SequenceTypeLabel"));
                    // Descriptions are shown while codes are the item objects, so SelectedObject
                    // yields a code string such as "OOFF".
                    m_aSequenceTypeSpinnerCtrl.SetItems(SepaSequenceTypeConverter.GetAllDescriptions(), SepaSequenceTypeConverter.GetAllCodes());
                    m_aSequenceTypeSpinnerCtrl.Mandatory = true;
                }
            }

            SetDefaultComponent(m_aPmtInfIdTextCtrl);
        }
        
                
        ///
        /// <summary> Fill in the controls </summary>
        ///
        protected override void OnFormFillIn(object aObject) {
            AcctPaymt aSingleOrBatch = (AcctPaymt)aObject;
            m_vBatchSlaves = aSingleOrBatch.Paymts.GetBatch(aSingleOrBatch);
            int nBatchSlavesCount = m_vBatchSlaves.Count;

            m_aAcctSelectorComp.SelectedAcct = aSingleOrBatch.Acct;
            // Rebuilt with the account before the date range is set and before _FillLclInstrmItems
            // reads LocalInstrumentCodes; both depend on the account-specific limits.
            m_aLimits = new PaymtLimits(aSingleOrBatch.Acct, m_nOrderType);

            m_aCountText.Text = nBatchSlavesCount.ToString();
            m_aSingleOrderWarning.Visible = (nBatchSlavesCount == 1);
            m_aTotalAmountText.Text = ModelAmount.FormatCurrency(aSingleOrBatch.Amount, aSingleOrBatch.CurrencyCode);

            m_aScheduleDate.SetDateRange(m_aLimits.MinScheduleDate, m_aLimits.MaxScheduleDate);
            m_aScheduleDate.SetSafeDate(aSingleOrBatch.ScheduledDate.ToDateTime());

            // Falls back from the order's initiator name to the account's originator name, then to
            // the account holder name.
            m_aInitiatorNameText.Text = aSingleOrBatch.InitiatorName ?? aSingleOrBatch.Acct.AcctOriginatorName ?? aSingleOrBatch.Acct.AcctHolderName;

            m_aBatchBookingSelector.SelectedIndex = (int)aSingleOrBatch.BatchBooking;

            m_aPmtInfIdTextCtrl.Text = aSingleOrBatch.PmtInfId;

            if (m_nOrderType == OutboxOrderType.SepaSingDirDeb) {
                // Prefers the order's own creditor ID and falls back to the account's.
                string sCreditorId = aSingleOrBatch.CreditorId ?? aSingleOrBatch.Acct?.CreditorID;
                m_aCreditorIdTextCtrl.Text = SepaCreditorID.Format(sCreditorId);

                if (m_aLocalInstrumentSpinnerCtrl != null) {
                    // Items must be loaded before selecting, so that the stored code, or "CORE"
                    // when none is stored, can match one of the limit's codes.
                    _FillLclInstrmItems();
                    m_aLocalInstrumentSpinnerCtrl.SelectedObject = aSingleOrBatch.LocalInstrumentCode ?? "CORE";
                }

                if (m_aSequenceTypeSpinnerCtrl != null) {
                    // Defaults to "OOFF" when the order has no sequence type.
                    m_aSequenceTypeSpinnerCtrl.SelectedObject = aSingleOrBatch.SequenceType ?? "OOFF";
                }
            }
        }


        ///
        /// <summary> Check and validate the data in the fields before accepting changes </summary>
        ///
        protected override string OnFormValidate(object aObject) {
            // Checks run in order and the first failure wins: reference, then creditor ID if its
            // control exists, then the schedule date. The date check gets the selected local
            // instrument and sequence type, or null for a selector that was not created.
            string sErrorMessage = null;

            // Payment information ID
            string sPmtInfIdCaptured = Model.Trim(m_aPmtInfIdTextCtrl.Text);
            // A null trimmed reference passes. Otherwise more than 35 characters or a failed
            // charset check rejects it; for example, a 36-character reference gives BadReference.
            if (sPmtInfIdCaptured != null && (sPmtInfIdCaptured.Length > 35 || !SepaUtil.CheckCharset(sPmtInfIdCaptured))) {
                sErrorMessage = Txt.Get("SepaMultRemittPanel_BadReference");
            }
            else if (m_aCreditorIdTextCtrl != null && !SepaCreditorID.IsValid(SepaCreditorID.Capture(m_aCreditorIdTextCtrl.Text))) {
                // Creditor ID
                sErrorMessage = Txt.Get("SepaMultRemittPanel_BadCreditorId");
            }
            else {
                // Schedule date (only if not something was already wrong)
                sErrorMessage = m_aLimits.ValidateSepaScheduleDate(m_aScheduleDate.Date, (string)m_aLocalInstrumentSpinnerCtrl?.SelectedObject, (string)m_aSequenceTypeSpinnerCtrl?.SelectedObject);
            }

            // Null means every check passed; otherwise this is the message for the first failure.
            return sErrorMessage;
        }
        

        ///
        /// <summary> Update data from the fields before saving changes </summary>
        ///
        protected override void OnFormReadOut(object aObject) {
            AcctPaymt aSingleOrBatch = (AcctPaymt)aObject;
            // All writes to the order are bracketed by BeginUpdate here and EndUpdate at the end
            // of the method.
            aSingleOrBatch.BeginUpdate();

			aSingleOrBatch.InitiatorName = m_aInitiatorNameText.Text;
            aSingleOrBatch.BatchBooking = (SepaTriState)m_aBatchBookingSelector.SelectedIndex;

            // Stores the same trimmed text that validation checked.
            aSingleOrBatch.PmtInfId = Model.Trim(m_aPmtInfIdTextCtrl.Text);
            aSingleOrBatch.ScheduledDate = new SwiftDate(m_aScheduleDate.Date);

            if (m_nOrderType == OutboxOrderType.SepaSingDirDeb) {
                // The captured ID is written to both the account and the order. Fill-in falls back
                // to the account's value, so later orders on this account start with it.
                string sCapturedCreditorId = SepaCreditorID.Capture(m_aCreditorIdTextCtrl.Text);
                aSingleOrBatch.Acct.CreditorID = sCapturedCreditorId; 
                aSingleOrBatch.CreditorId = sCapturedCreditorId; 

                if (m_aLocalInstrumentSpinnerCtrl != null) {
                    aSingleOrBatch.LocalInstrumentCode = (string)m_aLocalInstrumentSpinnerCtrl.SelectedObject; 
                }

                if (m_aSequenceTypeSpinnerCtrl != null) {
                    aSingleOrBatch.SequenceType = (string)m_aSequenceTypeSpinnerCtrl.SelectedObject; 
                }
            }

            aSingleOrBatch.EndUpdate();
        }


        ///
        /// <summary> Normalize CreditorID </summary>
        ///
        private void CreditorIdTextCtrl_LostFocus(object sender, EventArgs e) {
            // When Capture returns null, the text is left as typed, and validation reports it as a
            // bad creditor ID.
            var sCapturedCreditorId = SepaCreditorID.Capture(m_aCreditorIdTextCtrl.Text);
            if (sCapturedCreditorId != null) {
                m_aCreditorIdTextCtrl.Text = SepaCreditorID.Format(sCapturedCreditorId);
            }
        }


        ///
        /// <summary> Local instrument spinner </summary>
        ///
        private void _FillLclInstrmItems() {
            List<string> vWrittenDownDescriptions = new List<string>();
            List<string> vWrittenDownCodes = new List<string>();

            // Builds one item per code in the limits' LocalInstrumentCodes, keeping their order: a
            // converter description for display, with the raw code as the selection object.
            foreach (string sCode in m_aLimits.LocalInstrumentCodes) {
                vWrittenDownDescriptions.Add(SepaLocalInstrumentCodeConverter.GetDescription(sCode));
                vWrittenDownCodes.Add(sCode);
            }

            m_aLocalInstrumentSpinnerCtrl.SetItems(vWrittenDownDescriptions.ToArray(), vWrittenDownCodes.ToArray());
        }


    }
}
