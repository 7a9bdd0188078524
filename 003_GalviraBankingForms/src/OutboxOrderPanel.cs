#region Using directives

using System;
using System.Linq;
using System.Text;

using Galvira.Forms;
using Galvira.Json;
using Galvira.Sepa;

using FinModel = Galvira.FinModel;

#endregion

namespace Galvira.BankingForms
{
    //================
    // OutboxOrderPanel
    //================
    #region OutboxOrderPanel class

    /// <summary>
    /// The outboxOrder panel displays the properties of a SEPA order in the outbox.
    /// </summary>
    internal sealed class OutboxOrderPanel : BankingPanelImpl
    {
        //=======
        // Class
        //=======
        #region Class data members

        /// <summary>
        /// The panel title text component.
        /// </summary>
        private FormComponent m_aTitleCmp;

        #endregion
        #region Properties

        //========
        // Fields
        //========
        #region Fields

        /// <summary>
        /// The parent oneline banking object.
        /// </summary>
        private FinModel.OnlineBanking m_aParentBanking;

        /// <summary>
        /// The selected account text component.
        /// </summary>
        private FormTextComponent m_aAcctTextCmp;

        /// <summary>
        /// The info text component.
        /// </summary>
        private FormTextComponent m_aInfoTextCmp;

        /// <summary>
        /// The amount text component.
        /// </summary>
        private FormTextComponent m_aAmountTextCmp;

        /// <summary>
        /// The entry date text component.
        /// </summary>
        private FormTextComponent m_aEntryDateTextCmp;

        /// <summary>
        /// The status text component.
        /// </summary>
        private FormTextComponent m_aStatusTextCmp;

        /// <summary>
        /// The execution date text component.
        /// </summary>
        private FormTextComponent m_aExecDateTextCmp;

        /// <summary>
        /// The reference text component.
        /// </summary>
        private FormTextComponent m_aReferenceTextCmp;

        /// <summary>
        /// The response text component.
        /// </summary>
        private FormTextComponent m_aResponseTextCmp;

        /// <summary>
        /// The used TAN text component.
        /// </summary>
        private FormTextComponent m_aUsedTanTextCmp;

        /// <summary>
        /// The protocol subtitle component.
        /// </summary>
        private FormComponent m_aProtocolHeaderComp;

        /// <summary>
        /// The protocol text component.
        /// </summary>
        private FormTextComponent m_aProtocolTextCmp;

        /// <summary>
        /// The send order toolbar component.
        /// </summary>
        private FormToolbarComponent m_aSendToolbarComponent;

        #endregion


        #endregion
        #region Constructors

        //=============
        // Constructor
        //=============
        #region OutboxOrderPanel

        /// <summary>
        /// The default constructor. Takes a required model object and secondly the parent oneline banking object for the new panel.
        /// </summary>
        public OutboxOrderPanel(FinModel.Model aModel, FinModel.OnlineBanking aParentBanking)
            : base(aModel)
        {
            // Kept so the send button can hand the order to this banking object; the panel itself
            // never sends anything.
            m_aParentBanking = aParentBanking;
            return;
        }

        #endregion

        #endregion
        #region Methods

        //=================
        // Private methods
        //=================
        #region Private methods

        /// <summary>
        /// Called when the form is about to be created. Adds all the panel's form components.
        /// </summary>
        protected override void OnFormCreate()
        {
            // Kept in a field so the header label can be replaced per order with the order type
            // text when the form is filled in.
            m_aTitleCmp = AddHeader(Txt.Get("OutboxOrderPanel_Title"));

            // Account text is held to exactly three lines so the layout below does not shift
            // between orders.
            m_aAcctTextCmp = AddMultilineTextComponent(Txt.Get("OutboxOrderPanel_AcctLabel"));
            m_aAcctTextCmp.MinMultipleLines = 3;
            m_aAcctTextCmp.MaxMultipleLines = 3;

            m_aInfoTextCmp = base.AddMultilineTextComponent(Txt.Get("OutboxOrderPanel_InfoLabel"));
            m_aInfoTextCmp.MinMultipleLines = 4;
            m_aInfoTextCmp.MaxMultipleLines = 8;

            m_aAmountTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_AmountLabel"));
            
            m_aEntryDateTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_EntryDateLabel"));

            AddHeader(Txt.Get("OutboxOrderPanel_ExecSubtitle"));

            m_aStatusTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_StatusLabel"));

            m_aExecDateTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_ExecDateLabel"));
            
            m_aReferenceTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_ReferenceLabel"));
            
            m_aResponseTextCmp = AddMultilineTextComponent(Txt.Get("OutboxOrderPanel_ResponseLabel"));
            m_aResponseTextCmp.MinMultipleLines = 2;
            m_aResponseTextCmp.MaxMultipleLines = 4;

            m_aUsedTanTextCmp = AddTextComponent(Txt.Get("OutboxOrderPanel_UsedTanLabel"));

            // The protocol header is kept in a field because it is hidden together with the
            // protocol text when an order has no protocol entries.
            m_aProtocolHeaderComp = AddHeader(Txt.Get("OutboxOrderPanel_ProtocolSubtitle"));

            // Fixed-width text keeps the bracketed timestamp and state lines of the protocol
            // aligned.
            m_aProtocolTextCmp = AddTeletypeTextComponent();
            m_aProtocolTextCmp.MinMultipleLines = 10;
            m_aProtocolTextCmp.MaxMultipleLines = 20;


            // Add buttons
            m_aSendToolbarComponent = AddToolbarComponent(FormButtonKind.Cancel);
            // The toolbar slot is created as a Cancel button but relabelled as Send; its click
            // handler cancels the form before sending.
            m_aSendToolbarComponent.Caption = Txt.Get("OutboxOrderPanel_Send");
            m_aSendToolbarComponent.Click += new EventHandler(SendToolbarComponent_Click);
        }

        /// <summary>
        /// Called when the form is about to be filled in. Populates the panel's form components.
        /// </summary>
        /// <param name="aObject">The model object being displayed in this panel</param>
        protected override void OnFormFillIn(object aObject)
        {
            // The object must be an OutboxOrder; any other type throws an invalid cast here.
            FinModel.OutboxOrder aOrder = (FinModel.OutboxOrder)aObject;
            FormTitle = aOrder.Caption;

            m_aTitleCmp.Label = aOrder.OrderTypeText;
            m_aAcctTextCmp.Text = aOrder.OrderAcctText;
            m_aInfoTextCmp.Text = aOrder.OrderText;
            m_aAmountTextCmp.Text = FinModel.ModelAmount.FormatCurrency(aOrder.OrderAmount, aOrder.CurrencyCode);
            m_aEntryDateTextCmp.Text = aOrder.EntryDate.ToDateTime().ToShortDateString() + " " + aOrder.EntryTime.ToString(Swift.SwiftTimeFormat.HHMMSS);
            
            m_aStatusTextCmp.Text = aOrder.StateText;
            if (!aOrder.ExecutedDate.IsNull)
            {
                // Execution time is only shown together with a non-null execution date; otherwise
                // the field is cleared so a previous order's value does not remain.
                m_aExecDateTextCmp.Text = aOrder.ExecutedDate.ToDateTime().ToShortDateString() + " " + aOrder.ExecutedTime.ToString(Swift.SwiftTimeFormat.HHMMSS);
            }
            else
            {
                m_aExecDateTextCmp.Text = null;
            }
            m_aReferenceTextCmp.Text = aOrder.OrderReference;

            if (aOrder.ResponseTexts != null)
            {
                // Each bank response text goes on its own line; a null list clears the field
                // rather than leaving stale text.
                m_aResponseTextCmp.Text = String.Join(Environment.NewLine, aOrder.ResponseTexts);
            }
            else
            {
                m_aResponseTextCmp.Text = null;
            }

            m_aUsedTanTextCmp.Text = aOrder.UsedTAN;

            FinModel.OutboxOrderProtocolEntry[] aProtocol = aOrder.Protocol;
            // A null or empty protocol hides both the subtitle and the text, so the screen shows
            // no empty protocol section.
            if (aProtocol != null && aProtocol.Length > 0)
            {
                StringBuilder aSB = new StringBuilder();
                foreach (FinModel.OutboxOrderProtocolEntry aEntry in aProtocol)
                {
                    aSB.Append("[");
                    // Each entry starts with a line like "[2024-01-31T14:05:00 State]"; the "s"
                    // format gives a sortable ISO 8601 timestamp, and the state is left out when
                    // its text is empty.
                    aSB.Append(aEntry.TimeStamp.ToString("s"));
                    String sState = FinModel.OutboxOrder.GetOrderStateText(aEntry.Status);
                    if (!String.IsNullOrEmpty(sState))
                    {
                        aSB.Append(" ");
                        aSB.Append(sState);
                    }
                    aSB.AppendLine("]");
                    if (!String.IsNullOrEmpty(aEntry.Text))
                    {
                        aSB.AppendLine(aEntry.Text);
                    }
                }
                m_aProtocolHeaderComp.Visible = true;
                m_aProtocolTextCmp.Visible = true;
                m_aProtocolTextCmp.Text = aSB.ToString();
            }
            else
            {
                m_aProtocolHeaderComp.Visible = false;
                m_aProtocolTextCmp.Visible = false;
                m_aProtocolTextCmp.Text = null;
            }
            // Displaying the order counts as having seen its protocol, so the new-entries flag is
            // reset on every fill-in, even when there is no protocol.
            aOrder.NewProtocolEntries = false;

            // The send button is both shown and enabled only for orders still in the Initialized
            // state.
            m_aSendToolbarComponent.Enabled = m_aSendToolbarComponent.Visible = aOrder.State == FinModel.OutboxOrderState.Active;
        }

        /// <summary>
        /// Handles the send toolbar component Click event. Cancels the form and sends the order.
        /// </summary>
        /// <param name="sender">Form Toolbar Component</param>
        /// <param name="e">Event Parameters</param>
        private void SendToolbarComponent_Click(Object sender, EventArgs e)
        {
            FinModel.OutboxOrder aOrder = (FinModel.OutboxOrder)FormObject;
            // The state is checked again at click time because the order may have changed since
            // the form was filled in.
            if (aOrder.State == FinModel.OutboxOrderState.Active)
            {
                // The form is closed before sending, so the panel no longer shows the order while
                // the parent banking object processes it.
                FormCancel();
                m_aParentBanking.SendOrder(aOrder);
            }
        }


        #endregion

        #endregion
    }

    #endregion
}
