/*
 * Builds and drives the form of a SEPA batch order, a multiple remittance or a multiple direct
 * debit, chosen once by the order type given to the constructor. A read-only summary shows the
 * batch's count and sum. The order section edits the initiator, batch booking, reference and
 * schedule date, and for direct debits also the creditor ID, local instrument and sequence type.
 * OnFormFillIn rebuilds m_aLimits for the ordering account before it fills the local instrument
 * list those limits supply. OnFormValidate checks the reference, the creditor ID and the schedule
 * date in that order, and OnFormReadOut writes the fields back to the OrderSepaMultRemitt.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Galvira.Util;
using Galvira.Sepa;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
    ////////////////////////////////////////////////////////////////////////
    // Banking.SepaMultRemittPanel

    public class SepaMultRemittPanel : OrderPanelBase
    {
        ////////////////////////////////////////////////////////////////////
        // Instance data

        private Model m_aModel;
        /// <summary>
        /// Fixed for the life of the panel. It decides which components exist and which schedule
        /// rule applies.
        /// </summary>
        private OutboxOrderType m_nOrderType;
        /// <summary>
        /// OnFormFillIn replaces these with limits for the ordering account; until then they have
        /// no account.
        /// </summary>
        private Galvira.FinModel.PaymtLimits
                                m_aLimits;

        private FormTextComponent       // Count
                                m_aCountCtrl;

        private FormTextComponent       // Amount
                                m_aAmountTextCtrl;

        private FormTextComponent       // Initiator name
                                m_aInitiatorNameCtrl;

        /// <summary>
        /// The items are the three batch booking states in the order Default, True, False, so
        /// indices 0, 1 and 2 map to them in both OnFormFillIn and OnFormReadOut.
        /// </summary>
        private FormSelectorComponent   // Batch booking
                                m_aBatchBookingSpinnerCtrl;

        private FormTextComponent       // Reference
                                m_aPmtInfIdTextCtrl;

        private FormDateComponent       // Schedule date
                                m_aScheduleDateCtrl;

        /// <summary>
        /// This and the two selectors below exist only for direct debits and stay null for
        /// remittances. OnFormValidate relies on that when it tests the creditor ID field for null.
        /// </summary>
        private FormTextComponent       // Creditor ID
                                m_aCreditorIdTextCtrl;

        private FormSelectorComponent   // Local instrument
                                m_aLocalInstrumentSpinnerCtrl;

        private FormSelectorComponent   // Sequence type
                                m_aSequenceTypeSpinnerCtrl;



        ////////////////////////////////////////////////////////////////////
        // Creator

        public SepaMultRemittPanel(Model aModel,
                                   OutboxOrderType nOrderType)
                : base(null)
        {
            // The base panel gets no account list; the ordering account comes from the order in
            // OnFormFillIn.
            m_aModel = aModel;
            m_nOrderType = nOrderType;

            // Create initial limits

            m_aLimits = new Galvira.FinModel.PaymtLimits(null, nOrderType);
        }


        ////////////////////////////////////////////////////////////////////
        // OnFormCreate [virtual, override]

        protected override void OnFormCreate()
        {
            base.OnFormCreate();

            // Summary section

            AddHeader(Txt.Get("SepaMultiRemittPanel_SummarySectionTitle"));

            m_aCountCtrl = AddTextComponent(Txt.Get(
                                "SepaMultiRemittPanel_CountLabel"),
                                FormTextInputMode.Text, FormAccessory.None);
            // Count and amount describe the batch as it is and are shown, not edited.
            m_aCountCtrl.Enabled = false;

            m_aAmountTextCtrl = AddTextComponent(Txt.Get(
                                "SepaMultiRemittPanel_AmountLabel"),
                                FormTextInputMode.Text, FormAccessory.None);
            m_aAmountTextCtrl.Enabled = false;


            // Order section

            AddHeader(Txt.Get("SepaMultiRemittPanel_OrderSectionTitle"));

            m_aInitiatorNameCtrl = AddTextComponent(Txt.Get(
                                "SepaMultiRemittPanel_InitiatorNameLabel"),
                                FormTextInputMode.Text, FormAccessory.None);

            m_aBatchBookingSpinnerCtrl = AddSelectorComponent(Txt.Get(
                                "SepaMultiRemittPanel_BatchBookingLabel"));
            // The order of these three items is the index mapping used in OnFormFillIn and
            // OnFormReadOut; reordering them would swap the stored states.
            m_aBatchBookingSpinnerCtrl.SetItems(
                    new string[]{
                        SepaBatchBookingConverter.GetDescription(SepaTriState
                                                                .Default),
                        SepaBatchBookingConverter.GetDescription(SepaTriState
                                                                .True),
                        SepaBatchBookingConverter.GetDescription(SepaTriState
                                                                .False)
                            });
            m_aBatchBookingSpinnerCtrl.Mandatory = true;

            m_aPmtInfIdTextCtrl = AddTextComponent(Txt.Get(
                                "SepaMultiRemittPanel_ReferenceLabel"),
                                FormTextInputMode.Text, FormAccessory.None);
            m_aPmtInfIdTextCtrl.Mandatory = true;

            m_aScheduleDateCtrl = AddDatePickerComponent(Txt.Get(
                                "SepaMultiRemittPanel_ScheduleLabel"));
            // Only direct debits require a date. A remittance may leave it empty, which
            // _ValidateScheduleLimits accepts.
            m_aScheduleDateCtrl.Mandatory = (m_nOrderType ==
                                OutboxOrderType.SepaMultDirDeb);

            if (m_nOrderType == OutboxOrderType.SepaMultDirDeb)
            {
                m_aCreditorIdTextCtrl = AddTextComponent(Txt.Get(
                                "SepaMultiRemittPanel_CreditorIDLabel"),
                                FormTextInputMode.Text, FormAccessory.None);
                m_aCreditorIdTextCtrl.Mandatory = true;

                // Its items come from the limits for the ordering account, which exist only after
                // OnFormFillIn.
                m_aLocalInstrumentSpinnerCtrl = AddSelectorComponent(Txt.Get(
                                "SepaMultiRemittPanel_LocalInstrumentLabel"));
                m_aLocalInstrumentSpinnerCtrl.Mandatory = true;
                // _SetLclInstrmItems() later

                m_aSequenceTypeSpinnerCtrl = AddSelectorComponent(Txt.Get(
                                "SepaMultiRemittPanel_SequenceTypeLabel"));
                // Descriptions are shown and codes are the values, so SelectedItem is the code
                // that OnFormReadOut stores and that OnFormFillIn selects, such as OOFF.
                m_aSequenceTypeSpinnerCtrl.SetItems(SepaSequenceTypeConverter
                                .GetAllDescriptions(), SepaSequenceTypeConverter
                                .GetAllCodes());
                m_aSequenceTypeSpinnerCtrl.Mandatory = true;
            }
        }


        ////////////////////////////////////////////////////////////////////
        // OnFormFillIn [virtual, override]

        protected override void OnFormFillIn(object aObject)
        {
            OrderSepaMultRemitt aOrder = (OrderSepaMultRemitt) aObject;
            // The limits are rebuilt for this account right after it is filled in, before
            // _SetLclInstrmItems reads their local instrument codes. The initiator name below
            // falls back to the holder name of the payment's account.
            FillInOrderAcct(aOrder.OrderingCustAcct);

            // Update limits for the ordering account
            m_aLimits = new PaymtLimits(aOrder.OrderingCustAcct, m_nOrderType);

            // Count and amount are read-only

            m_aCountCtrl.Text = aOrder.Count + "";

            // The sum is always formatted as EUR, whatever the account's currency.
            m_aAmountTextCtrl.Text = m_aModel.FormatCurrency(
                                aOrder.AmountSum, "EUR");

            // Initiator name

            m_aInitiatorNameCtrl.Text = aOrder.InitiatorName ?? aOrder
                                        .Paymt.Acct.AcctHolderName;

            // This is the reverse of the read-out mapping: True is index 1, False is index 2, and
            // Default or any other state selects index 0.
            switch (aOrder.BatchBooking)
            {
            case SepaTriState.True:
                    m_aBatchBookingSpinnerCtrl.SelectedIndex = 1;
                    break;

            case SepaTriState.False:
                    m_aBatchBookingSpinnerCtrl.SelectedIndex = 2;
                    break;

            default:
                    m_aBatchBookingSpinnerCtrl.SelectedIndex = 0;
                    break;
            }

            m_aPmtInfIdTextCtrl.Text = aOrder.PmtInfId;

            m_aScheduleDateCtrl.Date = aOrder.ScheduleDate.ToDateTime();

            if (m_nOrderType == OutboxOrderType.SepaMultDirDeb)
            {
                // The local instrument list is filled only now that the limits belong to the
                // ordering account, and before a code is selected in it.
                _SetLclInstrmItems();

                // An order without its own creditor ID shows the one stored with the ordering
                // account.
                m_aCreditorIdTextCtrl.Text = aOrder.CreditorID ?? aOrder
                                .OrderingCustAcct.CreditorID;

                // An order without a local instrument or sequence type gets CORE and OOFF
                // preselected.
                m_aLocalInstrumentSpinnerCtrl.SelectedItem =
                                        aOrder.LocalInstrumentCode ?? "CORE";

                m_aSequenceTypeSpinnerCtrl.SelectedItem = aOrder
                                .SequenceType ?? "OOFF";
            }
        }


        ////////////////////////////////////////////////////////////////////
        // OnFormValidate [virtual, override]

        protected override string OnFormValidate(object aObject)
        {
            string sErrorMessage = null;

            // The reference is trimmed the same way OnFormReadOut trims it, so the value checked
            // is the value stored.
            string sPmtInfId = Model.Trim(m_aPmtInfIdTextCtrl.Text);

            // A reference longer than 35 characters, or with a character outside the SEPA charset,
            // fails. A null reference after trimming skips this test and goes on to the other
            // checks.
            if (sPmtInfId != null &&
                    (sPmtInfId.Length > 35 ||
                     ! SepaUtil.CheckCharset(sPmtInfId))
                )
            {
                sErrorMessage = Txt.Get("SepaMultiRemittPanel_BadReference");
            }
            else
            {
                // Only direct debits have a creditor ID field; for remittances it is null and is
                // not checked.
                if (m_aCreditorIdTextCtrl != null)
                {
                    // The ID is normalised by Capture before IsValid judges it, so spacing or
                    // letter case typed by the user does not decide the result.
                    string sCreditorID = SepaCreditorID.Capture(
                                            m_aCreditorIdTextCtrl.Text);
                    if (! SepaCreditorID.IsValid(sCreditorID))
                    {
                        sErrorMessage = Txt.Get(
                                "SepaMultiRemittPanel_BadCreditorId");
                    }
                }

                if (sErrorMessage == null) // Test for undue schedule date
                {
                    // The schedule date is checked only when the reference and the creditor ID
                    // passed, so just one message is returned.
                    sErrorMessage = _ValidateScheduleLimits(
                                            m_aScheduleDateCtrl.Date);
                }
            }

            return  sErrorMessage;
        }


        ////////////////////////////////////////////////////////////////////
        // OnFormReadOut [virtual, override]

        protected override void OnFormReadOut(object aObject)
        {
            OrderSepaMultRemitt aOrder = (OrderSepaMultRemitt) aObject;

            aOrder.InitiatorName = m_aInitiatorNameCtrl.Text;

            // Index 0, 1 or 2 maps to Default, True or False; any other index, such as no
            // selection, leaves BatchBooking as it was.
            switch (m_aBatchBookingSpinnerCtrl.SelectedIndex)
            {
            case 0:
                    aOrder.BatchBooking = SepaTriState.Default;
                    break;

            case 1:
                    aOrder.BatchBooking = SepaTriState.True;
                    break;

            case 2:
                    aOrder.BatchBooking = SepaTriState.False;
                    break;
            }

            // The reference is stored trimmed, as it was validated.
            aOrder.PmtInfId = Model.Trim(m_aPmtInfIdTextCtrl.Text);
            aOrder.ScheduleDate = new Galvira.Swift.SwiftDate(
                                    m_aScheduleDateCtrl.Date);

            if (m_nOrderType == OutboxOrderType.SepaMultDirDeb)
            {
                aOrder.CreditorID = Model.Trim(m_aCreditorIdTextCtrl.Text);

                // SelectedItem holds the code, not the description, because of the code list given
                // to SetItems.
                aOrder.LocalInstrumentCode = (string)
                                    m_aLocalInstrumentSpinnerCtrl.SelectedItem;

                aOrder.SequenceType = (string)
                                    m_aSequenceTypeSpinnerCtrl.SelectedItem;
            }
        }


        ////////////////////////////////////////////////////////////////////
        // _SetLclInstrmItems

        private void _SetLclInstrmItems()
        {
        // Parallel lists: the description at index i belongs to the code at index i, and SetItems
        // pairs them by position.
        List<string> vCodes = new List<string>();
        List<string> vDescs = new List<string>();

            foreach (string sCode in m_aLimits.LocalInstrumentCodes)
            {
                vDescs.Add(SepaLocalInstrumentCodeConverter
                                    .GetDescription(sCode));
                vCodes.Add(sCode);
            }

            // The cast of string[] to object[] relies on array covariance and copies nothing.
            m_aLocalInstrumentSpinnerCtrl.SetItems(vDescs.ToArray(),
                                                    (object[]) vCodes.ToArray());
        }


        /////////////////////////////////////////////////////////////////////
        // _ValidateScheduleLimits

        private string _ValidateScheduleLimits(DateTime tScheduledDate)
        {
        DateTime tMinDate;
        // The latest allowed date always comes from the limits; only the earliest date depends on
        // the order type.
        DateTime tMaxDate = m_aLimits.MaxScheduleDate;

            // An empty date (MinValue) is accepted only for a remittance. For a direct debit it
            // falls through to the minimum-date rule and fails, since MinValue lies before any
            // minimum.
            if (tScheduledDate == DateTime.MinValue
                    && m_nOrderType == OutboxOrderType.SepaMultRemitt)
            {
                return null;
            }
            else if (m_nOrderType != OutboxOrderType.SepaMultDirDeb)
            {
                // Remittances and any other non-direct-debit type use the limits' general earliest
                // date.
                tMinDate = m_aLimits.MinScheduleDate;
            }
            else
            {
            // For direct debits the earliest date depends on the local instrument and the sequence
            // type chosen in the form, so changing either can change the valid range.
            string sLclInstr = (string)m_aLocalInstrumentSpinnerCtrl
                                    .SelectedItem;
            string sSeqType = (string)m_aSequenceTypeSpinnerCtrl
                                    .SelectedItem;

                tMinDate = m_aLimits.GetSepaDebitScheduleMinDate(sLclInstr,
                                                                 sSeqType);
            }

            // Both bounds are inclusive: with an earliest date of the 5th and a latest of the
            // 20th, the 5th and the 20th pass and the 4th fails with both dates in the message.
            if (tScheduledDate < tMinDate || tScheduledDate > tMaxDate)
            {
                return string.Format(Txt.Get(
                        "SepaMultiRemittPanel_BadScheduleDate"),
                        tMinDate.ToShortDateString(),
                        tMaxDate.ToShortDateString());
            }

            return null;
        }
    }
}
