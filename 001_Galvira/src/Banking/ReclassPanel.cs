/*
 * Builds and drives the form of a transfer between two accounts: a destination selector, an amount
 * pad and a purpose text, with the source account handled by the base panel. The payment limits in
 * m_aLimits depend on both accounts, so every change of the source or the destination rebuilds
 * them before amounts and purposes are checked or formatted. OnFormCreate builds the components,
 * OnFormFillIn loads an OrderReclass into them, OnFormValidate returns the first error text or
 * null, and OnFormReadOut writes the input back to the order.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Graphics.Drawables;
using Galvira.Util;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.Banking
{
    ////////////////////////////////////////////////////////////////////////
    // Banking.ReclassPanel
    //
    // The Reclass (Reclassification) Panel allows the user to transfer
    // money from one account to another, subject to the payment limits.

    public class ReclassPanel : OrderPanelBase
    {
        ////////////////////////////////////////////////////////////////////
        // Instance data

        private Model m_aModel;
        /// <summary>
        /// The limits for the current pair of accounts. _UpdatePaymtLimits replaces them with a new
        /// object rather than changing them, and they serve the amount and purpose checks and the
        /// formatting of the purpose.
        /// </summary>
        private Galvira.FinModel.PaymtLimits
                                m_aLimits;

        private FormSelectorComponent   // Destination acct
                                m_aDestAcctSelectorComp;

        private FormCalcPadComponent    // Amount
                                m_aCalcPadComp;

        private FormTextComponent       // Purpose
                                m_aPurposeTextComp;


        ////////////////////////////////////////////////////////////////////
        // Creator

        public ReclassPanel(Model aModel, Acct[] vOrderAccts)
                : base(vOrderAccts)
        {
            // The limits start without an account and with the type Reclassification, the same
            // fallback that _UpdatePaymtLimits uses, so validation and purpose formatting have
            // limits before any account is chosen.
            m_aModel = aModel;

            // Create initial limits

            m_aLimits = new Galvira.FinModel.PaymtLimits(null,
                                OutboxOrderType.Reclassification);
        }


        ////////////////////////////////////////////////////////////////////
        // OnFormCreate [virtual, override]

        protected override void OnFormCreate()
        {
            base.OnFormCreate();

            // Destination acct selector

            m_aDestAcctSelectorComp = AddSelectorComponent(
                            Txt.Get("ReclassPanel_PayeeAcctLabel"));
            m_aDestAcctSelectorComp.Mandatory = true;
            // Choosing a destination rebuilds the limits and revalidates the whole form, because
            // the real order type, and with it every limit, depends on the destination.
            m_aDestAcctSelectorComp.ItemSelected
                                    += PayeeAcctSpinner_ItemSelected;

            // Amount calcpad

            m_aCalcPadComp = AddCalcPadComponent(
                            Txt.Get("ReclassPanel_AmountLabel"));
            // The amount must be entered, and NonZero rejects an amount of 0.
            m_aCalcPadComp.Mandatory = true;
            m_aCalcPadComp.NonZero = true;

            // Purpose text

            m_aPurposeTextComp = AddTextComponent(
                            Txt.Get("ReclassPanel_PurposeLabel"),
                            FormTextInputMode.Text, FormAccessory.None);
            // On leaving the field, the purpose is rewritten in the layout the limits give it, so
            // the user sees the text as it will be stored.
            m_aPurposeTextComp.LostFocus += Purpose_LostFocus;

            // Default component

            SetDefaultComponent(m_aCalcPadComp);
        }


        ////////////////////////////////////////////////////////////////////
        // OnFormFillIn [virtual, override]

        protected override void OnFormFillIn(object aObject)
        {
            OrderReclass aOrder = (OrderReclass) aObject;
            // The source account is filled in before the destination and the limits, which
            // _UpdatePaymtLimits computes from OrderAcct together with the selected destination.
            FillInOrderAcct(aOrder.SourceAcct);
            m_aDestAcctSelectorComp.SelectedItem = aOrder.DestinationAcct;
            // The limits are rebuilt only after the destination has been selected, since
            // GetRealOrderType needs both accounts.
            _UpdatePaymtLimits();

            m_aCalcPadComp.Amount = aOrder.Amount;
            // The currency symbol comes from the order's currency code, looked up through the
            // model's region info.
            m_aCalcPadComp.CurrencySymbol = m_aModel.RegionInfo.GetCurrencySymbol(
                                    aOrder.CurrencyCode);
            _SetBalanceText();

            // Appending an empty string turns a null purpose into an empty text and otherwise uses
            // the purpose's string form.
            m_aPurposeTextComp.Text = aOrder.Purpose + "";
        }


        ////////////////////////////////////////////////////////////////////
        // OnFormReadOut [virtual, override]

        protected override void OnFormReadOut(object aObject)
        {
            OrderReclass aOrder = (OrderReclass) aObject;
            aOrder.SourceAcct = OrderAcct;
            aOrder.DestinationAcct = _GetSelectedDestAcct();
            aOrder.Amount = m_aCalcPadComp.Amount;
            // The purpose is stored in the layout of the current limits, so the limits must
            // already match the chosen accounts when this runs.
            aOrder.Purpose = this.m_aLimits.FormatPurpose(
                                    m_aPurposeTextComp.Text);
        }


        ////////////////////////////////////////////////////////////////////
        // OnFormValidate [virtual, override]

        protected override string OnFormValidate(object aObject)
        {
            string aErrorMessage = null;

            Acct aDestAcct = _GetSelectedDestAcct();
            // The checks run in a fixed order and stop at the first failure: destination first,
            // then amount, then purpose. A missing destination reports this message and skips the
            // limit checks.
            if (aDestAcct == null)
            {
                aErrorMessage = Txt.Get(
                                "ReclassPanel_ErrorSourceAcctRequired");
            }
            else
            {
                decimal nAmount = m_aCalcPadComp.Amount;

                bool bValidateAmount = m_aLimits.ValidateAmount(
                        nAmount, 2);
                if (! bValidateAmount)
                {
                    // ErrorText is read right after the failed check, so it holds that check's
                    // message.
                    aErrorMessage = m_aLimits.ErrorText;
                }
                else
                {
                    bValidateAmount = m_aLimits.ValidatePurpose(
                                        m_aPurposeTextComp.Text);
                    if (! bValidateAmount)
                    {
                        aErrorMessage = m_aLimits.ErrorText;
                    }
                }
            }

            // Null means that every check here passed.
            return aErrorMessage;
        }


        ////////////////////////////////////////////////////////////////////
        // OnOrderAcctChanged

        protected override void OnOrderAcctChanged(EventArgs e)
        {
            // A new source account brings a new list of destinations from OrderReclass, and then
            // new limits and a new balance line.
            this.m_aDestAcctSelectorComp.SetItems(OrderReclass
                                .GetDestinationAccts(OrderAcct));

            _UpdatePaymtLimits();
            _SetBalanceText();
        }


        ////////////////////////////////////////////////////////////////////
        // PayeeAcctSpinner_ItemSelected

        private void PayeeAcctSpinner_ItemSelected(object sender,
                                                   EventArgs e)
        {
            _UpdatePaymtLimits();
            // Revalidating at once shows whether the amount and purpose already entered fit the
            // new limits.
            FormRevalidateComponents();
        }


        ////////////////////////////////////////////////////////////////////
        // Purpose_LostFocus

        private void Purpose_LostFocus(object sender, EventArgs e)
        {
            // FormatPurpose returns SwiftTextLines. Appending an empty string turns them into the
            // text of the field.
            SwiftTextLines vFormatted = this.m_aLimits.FormatPurpose(
                                        m_aPurposeTextComp.Text);
            m_aPurposeTextComp.Text = vFormatted + "";
        }


        ////////////////////////////////////////////////////////////////////
        // _SetBalanceText

        private void _SetBalanceText()
        {
            // The balance line shows AvailableBalance, the balance plus the line of credit: a
            // balance of 100 with a credit line of 500 shows 600 in the account's currency.
            m_aCalcPadComp.Balance = Txt.Get("ReclassPanel_BalanceLabel")
                    + ": " + m_aModel.FormatCurrency(OrderAcct
                                    .AvailableBalance(), OrderAcct.Currency);
        }


        ////////////////////////////////////////////////////////////////////
        // _UpdatePaymtLimits

        private void _UpdatePaymtLimits()
        {
            Acct aDestAcct = _GetSelectedDestAcct();
            // GetRealOrderType maps the pair of accounts to the order type that is actually sent.
            // None falls back to Reclassification limits without an account, as in the
            // constructor.
            OutboxOrderType nOrderType = OrderReclass.GetRealOrderType(
                                        this.OrderAcct, aDestAcct);
            if (nOrderType == OutboxOrderType.None)
            {
                m_aLimits = new PaymtLimits(null, OutboxOrderType
                                            .Reclassification);
            }
            else
            {
                m_aLimits = new PaymtLimits(this.OrderAcct,
                                            nOrderType);
            }
        }


        ////////////////////////////////////////////////////////////////////
        // _GetSelectedDestAcct

        private Acct _GetSelectedDestAcct()
        {
            // A null selection casts to null, which OnFormValidate reports as its first error.
            return (Acct) m_aDestAcctSelectorComp.SelectedItem;
        }
    }
}
