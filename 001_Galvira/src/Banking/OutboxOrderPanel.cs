/*
 * Displays an outbox order in a form. The first header takes the order type text and is followed
 * by the account, description, amount and entry timestamp. An execution section then shows the
 * status, execution timestamp, reference and bank response. All values come from the OutboxOrder
 * passed to OnFormFillIn.
 */
using System;

using Galvira.Util;
using Galvira.Swift;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
    class OutboxOrderPanel : FormPanelImpl
    {
        //***********************************************************************
        // Constructor
        //***********************************************************************
        public OutboxOrderPanel()
        {
        }
        
        //***********************************************************************
        // Event Handling
        //***********************************************************************

        protected override void OnFormCreate()
        {
            // OnFormFillIn replaces this header's label with the order type; the second header
            // keeps its fixed text and needs no field.
            m_aTitleCmp = AddHeader(Txt.Get("OutboxOrderPanel_Title"));
            m_aAcctTextCmp = AddMultilineTextComponent(Txt.Get("OutboxOrderPanel_AcctLabel"));
            m_aInfoTextCmp = AddMultilineTextComponent(Txt.Get("OutboxOrderPanel_InfoLabel"));
            m_aAmountTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_AmountLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aEntryDateTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_EntryDateLabel"), FormTextInputMode.Text, FormAccessory.None);
            AddHeader(Txt.Get("OutboxOrderPanel_ExecSubtitle"));
            m_aStatusTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_StatusLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aExecDateTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_ExecDateLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aReferenceTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_ReferenceLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aResponseTextCmp = AddMultilineTextComponent(Txt.Get("OutboxOrderPanel_ResponseLabel"));
        }

        protected override void OnFormFillIn(object aObject)
        {
            // order
            OutboxOrder aOutboxOrder = (OutboxOrder)aObject;
            m_aTitleCmp.Label = aOutboxOrder.OrderTypeText;
            m_aAcctTextCmp.Text = aOutboxOrder.OrderAcctText;
            m_aInfoTextCmp.Text = aOutboxOrder.OrderText;
            // The amount is formatted together with the order's currency through the order's own
            // model.
            m_aAmountTextCmp.Text = aOutboxOrder.Model.FormatCurrency(aOutboxOrder.OrderAmount, aOutboxOrder.OrderCurrency);
            // Timestamps show the date in the current culture's short date format, followed by
            // hours and minutes.
            m_aEntryDateTextCmp.Text = aOutboxOrder.EntryDate.ToDateTime().ToShortDateString() + " " 
                + aOutboxOrder.EntryTime.ToString(SwiftTimeFormat.HH_MM);
            m_aStatusTextCmp.Text = aOutboxOrder.StateText;

            // response
            SwiftDate nExecDate = aOutboxOrder.ExecutedDate;
            // When the order has not been executed its date is null, and the execution date field
            // is left untouched rather than cleared.
            if (!nExecDate.IsNull) {
                m_aExecDateTextCmp.Text = aOutboxOrder.ExecutedDate.ToDateTime().ToShortDateString() + " " 
                    + aOutboxOrder.ExecutedTime.ToString(SwiftTimeFormat.HH_MM);
            }
            m_aReferenceTextCmp.Text = aOutboxOrder.OrderReference;
            if (aOutboxOrder.ResponseTexts != null) {
                // Multiple response texts are shown one per line in the multiline field; when
                // there are no responses, the field is not set.
                m_aResponseTextCmp.Text = String.Join(Environment.NewLine, aOutboxOrder.ResponseTexts);
            }

        }

        //***********************************************************************
        // Private
        //***********************************************************************
        private FormComponent m_aTitleCmp;
        private FormTextComponent m_aAcctTextCmp;
        private FormTextComponent m_aInfoTextCmp;
        private FormTextComponent m_aAmountTextCmp;
        private FormTextComponent m_aEntryDateTextCmp;
        private FormTextComponent m_aStatusTextCmp;
        private FormTextComponent m_aExecDateTextCmp;
        private FormTextComponent m_aReferenceTextCmp;
        private FormTextComponent m_aResponseTextCmp;
    }
}
