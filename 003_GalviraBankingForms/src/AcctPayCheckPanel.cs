/*
 * Shows a pending payment approval (AcctPayCheck) for one order type. The order type given to the
 * constructor decides the title and whether sign and reject toolbar buttons are created; only
 * OutboxOrderType.None gets them. OnFormCreate builds every component once, and OnFormFillIn fills
 * them from the pay check passed in, hiding each part that has nothing to show: party info,
 * scheduled date, originator block, split list and display file. The toolbar handlers cancel the
 * form and pass the form object back to the creating Payments with PaymentSignature or
 * PaymentCancelation.
 */
using System;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.FinBanks;
using Galvira.Forms;
using Galvira.Swift;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Shows a pending payment approval. Only an OutboxOrderType.None panel gets sign and reject
    /// toolbar buttons.
    /// </summary>
    internal sealed class AcctPayCheckPanel : BankingPanelImpl
    {
        // ----------------------------------------------------------------
        // Constructor
        public AcctPayCheckPanel(Model aModel, Payments aCreatorPayments, OutboxOrderType nOrderType)
            : base(aModel)
        {
            // The creator receives the SignPayCheck calls from both toolbar buttons.
            m_aCreatorPayments = aCreatorPayments;
            // Fixed for the life of the panel; OnFormCreate and OnFormFillIn both branch on it.
            m_nOrderType = nOrderType;
        }

        // ----------------------------------------------------------------
        // Protected Functions
        protected override void OnFormCreate()
        {
            // Create components.
            m_aAcctSelectorComponent = AddAcctSelectorComponent(null);
            // Marked mandatory; OnFormFillIn supplies the bank account list and the pay check's
            // account.
            m_aAcctSelectorComponent.Mandatory = true;

            // Created with an empty label; OnFormFillIn sets it to the pay check's order type
            // text.
            m_aOrderTypeHeaderComponent = AddHeader(string.Empty);

            m_aOrderPartyInfoTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderPartyInfoLabel"), FormTextInputMode.NoEdit);
            m_aOrderAmountTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderAmountLabel"), FormTextInputMode.NoEdit);
            m_aOrderCountTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderCountLabel"), FormTextInputMode.NoEdit);
            m_aOrderScheduledDateTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderScheduledDateLabel"), FormTextInputMode.NoEdit);
            m_aOrderBatchReferenceTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OrderBatchReferenceLabel"), FormTextInputMode.NoEdit);

            m_aOriginatorHeaderComponent = AddHeader(Txt.Get("AcctPayCheckPanel_OriginatorHeader"));
            m_aOriginatorNameTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OriginatorNameLabel"), FormTextInputMode.NoEdit);
            m_aOriginatorUserIDTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OriginatorUserIDLabel"), FormTextInputMode.NoEdit);
            m_aOriginatorTimestampTextComponent = AddTextComponent(Txt.Get("AcctPayCheckPanel_OriginatorTimestampLabel"), FormTextInputMode.NoEdit);

            m_aSplitHeader = AddHeader(Txt.Get("AcctPayCheckPanel_SplitHeader"));
            m_aSplitListBox = AddListBoxComponent(null);
            // Lets list items be activated through an accessory; each item added in OnFormFillIn
            // is also flagged activatable.
            m_aSplitListBox.Flags = FormSelectorComponentFlags.EnableActivateAccessory;

            m_aDisplayFileHeader = AddHeader(Txt.Get("AcctPayCheckPanel_DisplayFileHeader"));
            // The teletype box holds either the display file or the hash text, chosen in
            // OnFormFillIn, and grows from 10 up to 20 lines.
            m_aDisplayFileTextComponent = AddTeletypeTextComponent();
            m_aDisplayFileTextComponent.MinMultipleLines = 10;
            m_aDisplayFileTextComponent.MaxMultipleLines = 20;

            // With any other order type both toolbar fields stay null, and the null checks at the
            // end of OnFormFillIn skip them.
            if (m_nOrderType == OutboxOrderType.None)
            {
                m_aSignTool = AddToolbarComponent(FormButtonKind.Submit);
                m_aSignTool.Caption = Txt.Get("AcctPayCheckPanel_SignButton");
                m_aSignTool.Click += delegate (object a, EventArgs e)
                {
                    // Both handlers cancel the form first and then hand the current form object to
                    // SignPayCheck. They differ only in the order type passed: PaymentSignature to
                    // sign, PaymentCancelation to reject.
                    FormCancel();
                    AcctPayCheck aAcctPayCheck = (AcctPayCheck)FormObject;
                    m_aCreatorPayments.SignPayCheck(aAcctPayCheck, OutboxOrderType.PaymentSignature);
                };

                m_aCancelTool = AddToolbarComponent(FormButtonKind.Cancel);
                m_aCancelTool.Caption = Txt.Get("AcctPayCheckPanel_CancelButton");
                m_aCancelTool.Click += delegate (object a, EventArgs e)
                {
                    FormCancel();
                    AcctPayCheck aAcctPayCheck = (AcctPayCheck)FormObject;
                    m_aCreatorPayments.SignPayCheck(aAcctPayCheck, OutboxOrderType.PaymentCancelation);
                };
            }
        }

        protected override void OnFormFillIn(object aObject)
        {
            AcctPayCheck aAcctPayCheck = (AcctPayCheck)aObject;

            if (m_nOrderType == OutboxOrderType.None)
            {
                // With no order type the pay check's own caption is the title; otherwise the title
                // is the text for the panel's order type.
                FormTitle = aAcctPayCheck.Caption;
            }
            else
            {
                FormTitle = OutboxOrder.GetOrderTypeText(m_nOrderType);
            }

            // Order matters: the list is set before the selection, because the SelectedAcct setter
            // rejects any account not in the current list. If the pay check's account is not among
            // these bank accounts, the selector ends up with no selection.
            m_aAcctSelectorComponent.Accts = Model.Accts.GetAccts(AcctTypes.Bank, true, true);
            m_aAcctSelectorComponent.SelectedAcct = aAcctPayCheck.Acct;

            m_aOrderTypeHeaderComponent.Label = aAcctPayCheck.OrderTypeText;

            // Null or empty party info hides the field.
            if (!String.IsNullOrEmpty(aAcctPayCheck.OrderPartyInfo))
            {
                m_aOrderPartyInfoTextComponent.Text = aAcctPayCheck.OrderPartyInfo;
                m_aOrderPartyInfoTextComponent.Visible = true;
            }
            else
            {
                m_aOrderPartyInfoTextComponent.Visible = false;
            }

            // The amount is formatted with the pay check's own currency code.
            m_aOrderAmountTextComponent.Text = ModelAmount.FormatCurrency(aAcctPayCheck.Amount, aAcctPayCheck.CurrencyCode);

            // A count of 0 or less gives null text, so 0 leaves the field empty and 3 shows "3";
            // the field itself stays visible.
            m_aOrderCountTextComponent.Text = aAcctPayCheck.OrderCount > 0 ? aAcctPayCheck.OrderCount.ToString() : null;

            // ScheduledDate has a null state. When set, it is shown as a short date in the current
            // culture.
            if (!aAcctPayCheck.ScheduledDate.IsNull)
            {
                m_aOrderScheduledDateTextComponent.Text = aAcctPayCheck.ScheduledDate.ToDateTime().ToShortDateString();
                m_aOrderScheduledDateTextComponent.Visible = true;
            }
            else
            {
                m_aOrderScheduledDateTextComponent.Visible = false;
            }

            // Assigned even when null or empty; this field is never hidden.
            m_aOrderBatchReferenceTextComponent.Text = aAcctPayCheck.OrderBatchReference;

            // The originator block is hidden only when name and user ID are both empty and the
            // timestamp equals DateTime.MinValue, which is treated here as no timestamp. Otherwise
            // each of the three fields is shown or hidden on its own; a name alone, for example,
            // shows just the name field.
            if (String.IsNullOrEmpty(aAcctPayCheck.OriginatorName)
                && String.IsNullOrEmpty(aAcctPayCheck.OriginatorUserID)
                && aAcctPayCheck.OriginatorTimestamp == DateTime.MinValue)
            {
                // There's no Originator information.
                // Hide Originator.

                m_aOriginatorHeaderComponent.Visible = false;
                m_aOriginatorNameTextComponent.Visible = false;
                m_aOriginatorUserIDTextComponent.Visible = false;
                m_aOriginatorTimestampTextComponent.Visible = false;
            }
            else
            {
                // Display Originator information.

                if (!String.IsNullOrEmpty(aAcctPayCheck.OriginatorName))
                {
                    m_aOriginatorNameTextComponent.Text = aAcctPayCheck.OriginatorName;
                    m_aOriginatorNameTextComponent.Visible = true;
                }
                else
                {
                    m_aOriginatorNameTextComponent.Text = null;
                    m_aOriginatorNameTextComponent.Visible = false;
                }

                if (!String.IsNullOrEmpty(aAcctPayCheck.OriginatorUserID))
                {
                    m_aOriginatorUserIDTextComponent.Text = aAcctPayCheck.OriginatorUserID;
                    m_aOriginatorUserIDTextComponent.Visible = true;
                }
                else
                {
                    m_aOriginatorUserIDTextComponent.Text = null;
                    m_aOriginatorUserIDTextComponent.Visible = false;
                }

                // The display text comes from OriginatorTimestampString rather than being
                // formatted here.
                if (aAcctPayCheck.OriginatorTimestamp != DateTime.MinValue)
                {
                    m_aOriginatorTimestampTextComponent.Text = aAcctPayCheck.OriginatorTimestampString;
                    m_aOriginatorTimestampTextComponent.Visible = true;
                }
                else
                {
                    m_aOriginatorTimestampTextComponent.Text = null;
                    m_aOriginatorTimestampTextComponent.Visible = false;
                }
            }

            AcctPayCheckSplit[] vSplits = aAcctPayCheck.GetPayCheckSplits();
            // A null or empty split list hides the list and its header. Otherwise both are shown.
            if (vSplits != null && vSplits.Length > 0)
            {
                int nSplits = vSplits.Length;
                FormSelectorItem[] vItems = new FormSelectorItem[nSplits];

                for (int i = 0; i < nSplits; i++)
                {
                    AcctPayCheckSplit aSplit = vSplits[i];
                    // Each item carries the split itself as its object, its primary and secondary
                    // list texts, no third text, and the amount display string, and it is both
                    // selectable and activatable.
                    FormSelectorItem aItem = new FormSelectorItem(aSplit,
                                        aSplit.ListPrimaryText,
                                        aSplit.ListSecondaryText,
                                        null,
                                        aSplit.AmountDisplayString,
                                        FormSelectorItemFlags.Selectable | FormSelectorItemFlags.Activatable);
                    vItems[i] = aItem;
                }
                // The new array replaces the list's items on each fill-in.
                m_aSplitListBox.Items = vItems;
                m_aSplitHeader.Visible = true;
                m_aSplitListBox.Visible = true;
            }
            else
            {
                // No splits to display.
                m_aSplitHeader.Visible = false;
                m_aSplitListBox.Visible = false;
            }

            string sDisplayFile = aAcctPayCheck.DisplayFile;
            string sHashText = aAcctPayCheck.HashText;

            // The display file takes precedence. The hash text is shown only when there is no
            // display file, under a different header and in smaller text. With neither, the header
            // and box are hidden.
            if (!String.IsNullOrEmpty(sDisplayFile))
            {
                // Display DisplayFile.
                m_aDisplayFileHeader.Label = Txt.Get("AcctPayCheckPanel_DisplayFileHeader");
                m_aDisplayFileHeader.Visible = true;
                m_aDisplayFileTextComponent.Text = sDisplayFile;
                m_aDisplayFileTextComponent.Visible = true;
                m_aDisplayFileTextComponent.TextSize = FormTextSize.Normal;
            }
            else if (!String.IsNullOrEmpty(sHashText))
            {
                // Display HashText.
                m_aDisplayFileHeader.Label = Txt.Get("AcctPayCheckPanel_HashValueHeader");
                m_aDisplayFileHeader.Visible = true;
                m_aDisplayFileTextComponent.Text = sHashText;
                m_aDisplayFileTextComponent.Visible = true;
                m_aDisplayFileTextComponent.TextSize = FormTextSize.Smaller;
            }
            else
            {
                // Hide DisplayFile.
                m_aDisplayFileHeader.Visible = false;
                m_aDisplayFileTextComponent.Visible = false;
            }

            if (m_aSignTool != null)
            {
                // Each button is shown and enabled together, only while the pay check is still
                // Created and its account supports the matching order type. A Created pay check
                // whose account supports signature but not cancelation shows only the sign button.
                // The pay check's Acct is dereferenced here, so it must not be null.
                m_aSignTool.Enabled = m_aSignTool.Visible =
                    (aAcctPayCheck.State == AcctPayCheckState.Created
                    && aAcctPayCheck.Acct.SupportsOrder(OutboxOrderType.PaymentSignature));
            }

            if (m_aCancelTool != null)
            {
                m_aCancelTool.Enabled = m_aCancelTool.Visible =
                    (aAcctPayCheck.State == AcctPayCheckState.Created
                    && aAcctPayCheck.Acct.SupportsOrder(OutboxOrderType.PaymentCancelation));
            }
        }

        private Payments m_aCreatorPayments;

        /// <summary>
        /// None selects the variant with sign and reject toolbar buttons.
        /// </summary>
        private OutboxOrderType m_nOrderType;

        private AcctSelectorComponent m_aAcctSelectorComponent;

        /// <summary>
        /// Header whose label is the order type text.
        /// </summary>
        private FormComponent m_aOrderTypeHeaderComponent;
        private FormTextComponent m_aOrderPartyInfoTextComponent;
        private FormTextComponent m_aOrderAmountTextComponent;
        private FormTextComponent m_aOrderCountTextComponent;
        private FormTextComponent m_aOrderScheduledDateTextComponent;
        private FormTextComponent m_aOrderBatchReferenceTextComponent;

        private FormComponent m_aOriginatorHeaderComponent;
        private FormTextComponent m_aOriginatorNameTextComponent;
        private FormTextComponent m_aOriginatorUserIDTextComponent;
        private FormTextComponent m_aOriginatorTimestampTextComponent;

        private FormComponent m_aSplitHeader;
        /// <summary>
        /// Hidden together with its header when the pay check has no splits.
        /// </summary>
        private FormListBoxComponent m_aSplitListBox;


        private FormComponent m_aDisplayFileHeader;
        private FormTextComponent m_aDisplayFileTextComponent;

        /// <summary>
        /// Both toolbar fields stay null unless the order type is None.
        /// </summary>
        private FormToolbarComponent m_aSignTool;
        private FormToolbarComponent m_aCancelTool;
    }
}
