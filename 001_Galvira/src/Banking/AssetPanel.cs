/*
 * Edits an account asset (description, amount, currency, deposit and expiry dates, interest rate)
 * in a form panel built on OrderPanelBase. The component fields are assigned only in OnFormCreate,
 * so that hook has to run before the fill-in, read-out and validate hooks that use them.
 * OnFormFillIn copies an AcctAsset into the components, OnFormReadOut writes them back inside a
 * BeginUpdate/EndUpdate bracket, and OnFormAddObject appends the asset to its account's asset
 * list. The amount pad's currency symbol and decimals follow the selected currency, or the order
 * account's currency when none is selected, and are refreshed whenever either one changes.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.Banking
{
    public class AssetPanel : OrderPanelBase
    {
        /// <summary>
        /// Supplies RegionInfo, which gives the currency list, the symbols and the decimal counts
        /// used by this panel.
        /// </summary>
        private Model m_aModel;

        private FormTextComponent m_aDescriptionTextComp;
        private FormCalcPadComponent m_aAmountCalcPadComp;
        private FormSelectorComponent m_aCurrencySelectorComp;
        private FormDateComponent m_aDepositDateComp;
        private FormDateComponent m_aExpiryDateComp;
        private FormDecimalComponent m_aInterestRateDecimalComp;




        /// <summary>
        /// Constructor for AssetFragment class.
        /// </summary>
        public AssetPanel(Model aModel)
            : base(null)
        {
            m_aModel = aModel;
        }


        protected override void OnFormCreate()
        {
            base.OnFormCreate();

            m_aDescriptionTextComp = AddTextComponent(Txt.Get("AssetPanel_DescriptionLabel"),
                FormTextInputMode.TextTitleCase, FormAccessory.None);
            m_aAmountCalcPadComp = AddCalcPadComponent(Txt.Get("AssetPanel_AmountLabel"));
            m_aAmountCalcPadComp.Mandatory = true;
            m_aCurrencySelectorComp = AddSelectorComponent(Txt.Get("AssetPanel_CurrencyLabel"));
            // The selector's items are AcctCurrencyInfo objects, so SelectedItem is cast back to
            // that type in _GetSelectedCurrencyCode.
            m_aCurrencySelectorComp.SetItems(m_aModel.RegionInfo.GetCurrencies(AcctCurrencyTypes.All));
            m_aCurrencySelectorComp.Mandatory = true;
            m_aDepositDateComp = AddDatePickerComponent(Txt.Get("AssetPanel_DepositDateLabel"));
            m_aExpiryDateComp = AddDatePickerComponent(Txt.Get("AssetPanel_ExpiryDateLabel"));
            m_aInterestRateDecimalComp = AddDecimalComponent(Txt.Get("AssetPanel_InterestRateLabel"));
            // The rate is flagged non-zero and edited with three decimals, so a rate such as 2.375
            // keeps all its digits.
            m_aInterestRateDecimalComp.NonZero = true;
            m_aInterestRateDecimalComp.Decimals = 3;

            // Event Handlers
            m_aCurrencySelectorComp.ItemSelected += CurrencySelectorComp_ItemSelected;
        }

        private void CurrencySelectorComp_ItemSelected(object sender, EventArgs e)
        {
            _UpdateAmountCalcPadCurrency();
        }


        protected override void OnOrderAcctChanged(EventArgs e)
        {
            // With no currency selected, the pad's symbol and decimals come from the order
            // account's currency, so they are refreshed here before the base handler runs.
            _UpdateAmountCalcPadCurrency();

            base.OnOrderAcctChanged(e);
        }




        #region IFormPanel Members


        /// <summary>
        /// Called when UI is filled with underlying Object.
        /// </summary>
        protected override void OnFormFillIn(object aObject)
        {
            AcctAsset aAsset = (AcctAsset)aObject;
            FillInOrderAcct(aAsset.Acct);

            m_aDescriptionTextComp.Text = aAsset.Description;
            m_aAmountCalcPadComp.Amount = aAsset.Amount;
            // Decimals and symbol are set straight from the asset's own currency data instead of
            // going through _UpdateAmountCalcPadCurrency.
            m_aAmountCalcPadComp.Decimals = aAsset.CurrencyDecimals;
            m_aAmountCalcPadComp.CurrencySymbol = m_aModel.RegionInfo.GetCurrencySymbol(aAsset.CurrencyCode);

            m_aCurrencySelectorComp.SelectedItem = m_aModel.RegionInfo.FindCurrency(aAsset.CurrencyCode);

            // SwiftDate values are converted to DateTime; OnFormValidate treats DateTime.MinValue
            // as an unset date.
            m_aDepositDateComp.Date = aAsset.DepositDate.ToDateTime();
            m_aExpiryDateComp.Date = aAsset.ExpiryDate.ToDateTime();
            m_aInterestRateDecimalComp.Amount = aAsset.InterestRate;
        }


        /// <summary>
        /// Called when UI is read out to underlying Object.
        /// </summary>
        protected override void OnFormReadOut(object aObject)
        {
            AcctAsset aAsset = (AcctAsset)aObject;
            // All property writes sit between BeginUpdate and EndUpdate, so the asset receives
            // them as one batch.
            aAsset.BeginUpdate();

            aAsset.Acct = OrderAcct;

            aAsset.Description = m_aDescriptionTextComp.Text;
            aAsset.Amount = m_aAmountCalcPadComp.Amount;
            // Yields the selected currency's code, else the order account's currency, else null.
            aAsset.CurrencyCode = _GetSelectedCurrencyCode();
            aAsset.DepositDate = new SwiftDate(m_aDepositDateComp.Date);
            aAsset.ExpiryDate = new SwiftDate(m_aExpiryDateComp.Date);
            aAsset.InterestRate = m_aInterestRateDecimalComp.Amount;

            aAsset.EndUpdate();
        }


        /// <summary>
        /// Called to validate UI.
        /// </summary>
        protected override string OnFormValidate(object aObject)
        {
            // NOTE: The return value is an invalid error string with detail,
            //  or null if the UI validates.
            string sError = null;

            DateTime aStartDate = m_aDepositDateComp.Date;
            DateTime aEndDate = m_aExpiryDateComp.Date;

            // The check applies only when both dates are set; a deposit date later than the expiry
            // date gives the error, and an empty date on either side passes.
            if ((aStartDate != DateTime.MinValue) && (aEndDate != DateTime.MinValue) && (aStartDate > aEndDate))
            {
                sError = Txt.Get("AssetPanel_ExpiryDateInvalid");
            }

            return sError;
        }


        /// <summary>
        /// Called to add object to master Model list.
        /// </summary>
        protected override void OnFormAddObject(object aObject)
        {
            AcctAsset aAsset = (AcctAsset)aObject;
            // Uses the account stored on the asset itself, which OnFormReadOut sets from
            // OrderAcct.
            aAsset.Acct.Assets.Add(aAsset);
        }
        #endregion


        #region Private Methods

        // ********************
        // *** Private Methods

        // ***************
        // *** UI Updates

        private void _UpdateAmountCalcPadCurrency()
        {
            AcctCurrencyInfo aCurrencyInfo = m_aModel.RegionInfo.FindCurrency(_GetSelectedCurrencyCode());
            if (aCurrencyInfo != null)
            {
                m_aAmountCalcPadComp.CurrencySymbol = aCurrencyInfo.SymbolOrCode;
                m_aAmountCalcPadComp.Decimals = aCurrencyInfo.Decimals;
            }
            else
            {
                // An unknown or missing currency clears the symbol and falls back to two decimals.
                m_aAmountCalcPadComp.CurrencySymbol = null;
                m_aAmountCalcPadComp.Decimals = 2;
            }
        }

        private string _GetSelectedCurrencyCode()
        {
            string sCurrency = null;
            AcctCurrencyInfo aCurrencyInfo = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedItem;
            if (aCurrencyInfo != null)
                sCurrency = aCurrencyInfo.Code;

            else
            {
                // Fallback used when the selector is empty, e.g. before the user picks a currency
                // on a new asset.
                Acct aOrderAcct = OrderAcct;
                if (aOrderAcct != null)
                    sCurrency = aOrderAcct.Currency;
            }
            return sCurrency;
        }
        #endregion


    }

}
