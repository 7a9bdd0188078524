/*
 * Form panel for editing a portfolio item: ISIN, name, quantity type and currency, quantity,
 * investment and current prices with their dates, maturity date and interest rate. OnFormFillIn
 * copies an AcctPortfItem into the components. OnFormReadOut writes the values back between
 * BeginUpdate and EndUpdate, and the single currency selector becomes either the quantity currency
 * or the price currency, depending on the quantity type. OnFormValidate rejects negative values
 * and inverted dates, and OnFormAddObject adds a new item to its account's portfolio. The price
 * section header follows the quantity-type and currency selectors through their ItemSelected
 * events.
 */
using System;

#region Galvira dependencies

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.Util;

#endregion

namespace Galvira.Banking
{
    public class PortfItemPanel : OrderPanelBase
    {
        #region Constructor

        public PortfItemPanel(Model aModel)
            : base(null)
        {
            m_aModel = aModel;
        }

        #endregion


        #region Overrides

        protected override void OnFormCreate()
        {
            base.OnFormCreate();

            m_aIsinTextComp = AddTextComponent(Txt.Get("PortfItemPanel_IsinLabel"), FormTextInputMode.TextUpperCase);
            m_aIsinTextComp.Mandatory = true;

            m_aNameTextComp = AddTextComponent(Txt.Get("PortfItemPanel_NameLabel"), FormTextInputMode.TextTitleCase);
            m_aNameTextComp.Mandatory = true;

            AddHeader(Txt.Get("PortfItemPanel_QuantitySectionHeading"));

            m_aQuantitySelectorComp = AddSelectorComponent(Txt.Get("PortfItemPanel_QuantityTypeLabel"));
            m_aQuantitySelectorComp.SetItems(new string[] { Txt.Get("PortfItemPanel_QuantityTypes_UNIT"), Txt.Get("PortfItemPanel_QuantityTypes_FAMT") });
            m_aQuantitySelectorComp.Mandatory = true;

            // Changing the quantity type or the currency relabels the price section header.
            m_aQuantitySelectorComp.ItemSelected += delegate { _UpdatePriceSectionHeader(); };

            m_aCurrencySelectorComp = AddSelectorComponent(Txt.Get("PortfItemPanel_CurrenyLabel"));
            // Historic currencies are listed as well as active ones, so items held in older
            // currencies can still be selected.
            m_aCurrencySelectorComp.SetItems(m_aModel.RegionInfo.GetCurrencies(AcctCurrencyTypes.Active | AcctCurrencyTypes.Historic));
            m_aCurrencySelectorComp.Mandatory = true;

            m_aCurrencySelectorComp.ItemSelected += delegate { _UpdatePriceSectionHeader(); };

            m_aQuantityDecimalComp = AddDecimalComponent(Txt.Get("PortfItemPanel_QuantityLabel"));
            m_aQuantityDecimalComp.Decimals = 3;
            m_aQuantityDecimalComp.NonZero = true;
            m_aQuantityDecimalComp.Mandatory = true;

            m_aPriceSectionHeaderComp = AddHeader(string.Empty); // To be filled in on _UpdatePriceSectionHeader()

            m_aPriceInvestDecimalComp = AddDecimalComponent(Txt.Get("PortfItemPanel_PriceInvestLabel"));
            m_aPriceInvestDecimalComp.Decimals = 3;
            m_aPriceInvestDecimalComp.NonZero = true;

            m_aPriceInvestDateComp = AddDatePickerComponent(Txt.Get("PortfItemPanel_PriceInvestDateLabel"));

            m_aPriceCurrentDecimalComp = AddDecimalComponent(Txt.Get("PortfItemPanel_PriceCurrentLabel"));
            m_aPriceCurrentDecimalComp.Decimals = 3;
            m_aPriceCurrentDecimalComp.NonZero = true;

            m_aPriceCurrentDateComp = AddDatePickerComponent(Txt.Get("PortfItemPanel_PriceCurrentDateLabel"));

            AddHeader(Txt.Get("PortfItemPanel_AddInfoSectionHeading"));

            m_aMaturityDateComp = AddDatePickerComponent(Txt.Get("PortfItemPanel_MaturityDateLabel"));

            m_aInterestRateDecimalComp = AddDecimalComponent(Txt.Get("PortfItemPanel_InterestRateLabel"));
            // No Decimals value is set here, so the interest rate uses the component's default
            // precision.
            m_aInterestRateDecimalComp.NonZero = true;
        }


        protected override void OnFormFillIn(object aObject)
        {
            AcctPortfItem aItem = (AcctPortfItem)aObject;

            this.FillInOrderAcct(aItem.Acct);
            m_aIsinTextComp.Text = aItem.ISIN;
            m_aNameTextComp.Text = aItem.NameString;

            // A quantity type other than UNIT or FAMT leaves the selector unchanged.
            _SelectQuantityType(aItem.QuantityType);
            _SelectCurrency(aItem.ValueCurrency);

            m_aQuantityDecimalComp.Amount = aItem.Quantity;

            m_aPriceInvestDecimalComp.Amount = aItem.PriceInvest;
            m_aPriceInvestDateComp.Date = aItem.PriceInvestDate.ToDateTime();

            m_aPriceCurrentDecimalComp.Amount = aItem.PriceCurrent;
            m_aPriceCurrentDateComp.Date = aItem.PriceCurrentDate.ToDateTime();

            m_aMaturityDateComp.Date = aItem.MaturityDate.ToDateTime();

            m_aInterestRateDecimalComp.Amount = aItem.InterestRate;

            // Brings the header in line with the quantity type and currency just filled in.
            _UpdatePriceSectionHeader();
        }


        protected override void OnFormReadOut(object aObject)
        {
            AcctPortfItem aItem = (AcctPortfItem)aObject;

            // All property writes are grouped between BeginUpdate and the matching EndUpdate at
            // the end.
            aItem.BeginUpdate();

            aItem.Acct = this.OrderAcct;
            aItem.ISIN = Model.Trim(m_aIsinTextComp.Text);
            aItem.Name = new SwiftTextLines(Model.Trim(m_aNameTextComp.Text), Environment.NewLine);

            // Set this also on the underlying properties
            string sCurrencyCode = _GetSelectedCurrencyCode();
            // QuantityType is assigned and switched on in one step. UNIT counts pieces, so the
            // currency belongs to the price. FAMT is a nominal amount, so the currency belongs to
            // the quantity, and the header shows the price as "%". For example, FAMT with EUR
            // gives QuantityCurrency "EUR" and PriceCurrency null.
            switch (aItem.QuantityType = _GetSelectedQuantityType())
            {
                case SwiftQuantityType.UNIT:
                    aItem.QuantityCurrency = null;
                    aItem.PriceCurrency = sCurrencyCode;
                    break;

                case SwiftQuantityType.FAMT:
                    aItem.QuantityCurrency = sCurrencyCode;
                    aItem.PriceCurrency = null;
                    break;

                default:
                    aItem.QuantityCurrency = null;
                    aItem.PriceCurrency = null;
                    break;
            }

            aItem.Quantity = m_aQuantityDecimalComp.Amount;

            aItem.PriceInvest = m_aPriceInvestDecimalComp.Amount;
            aItem.PriceInvestDate = new SwiftDate(m_aPriceInvestDateComp.Date);

            aItem.PriceCurrent = m_aPriceCurrentDecimalComp.Amount;
            aItem.PriceCurrentDate = new SwiftDate(m_aPriceCurrentDateComp.Date);
            // Only a date is entered for the current price, so any stored time is cleared.
            aItem.PriceCurrentTime = SwiftTime.NullTime;

            aItem.MaturityDate = new SwiftDate(m_aMaturityDateComp.Date);

            aItem.InterestRate = m_aInterestRateDecimalComp.Amount;

            aItem.EndUpdate();
        }


        /// <summary>
        /// Checks run in order, and only the first failure is returned. Negative prices or rates
        /// fail, while zero passes this method. Dates are compared only when both are set; for
        /// example, an investment date after the current date fails, but equal dates pass.
        /// </summary>
        protected override string OnFormValidate(object aObject)
        {
            string sMessage = null;

            decimal nPriceInvest = m_aPriceInvestDecimalComp.Amount;
            if (nPriceInvest < 0)
            {
                sMessage = Txt.Get("PortfItemPanel_PriceInvestInvalid");
            }
            else
            {
                decimal nPriceCurrent = m_aPriceCurrentDecimalComp.Amount;
                if (nPriceCurrent < 0)
                {
                    sMessage = Txt.Get("PortfItemPanel_PriceCurrentInvalid");
                }
                else
                {
                    SwiftDate aPriceInvestDate = new SwiftDate(m_aPriceInvestDateComp.Date);
                    SwiftDate aPriceCurrentDate = new SwiftDate(m_aPriceCurrentDateComp.Date);
                    if (!aPriceInvestDate.IsNull && !aPriceCurrentDate.IsNull && aPriceInvestDate > aPriceCurrentDate)
                    {
                        sMessage = Txt.Get("PortfItemPanel_PriceInvestDateInvalid");
                    }
                    else
                    {
                        decimal nInterestRate = m_aInterestRateDecimalComp.Amount;
                        if (nInterestRate < 0)
                        {
                            sMessage = Txt.Get("PortfItemPanel_InterestRateInvalid");
                        }
                    }
                }
            }

            return sMessage;
        }


        /// <summary>
        /// The item is added to the portfolio of the account that read-out assigned to it.
        /// </summary>
        protected override void OnFormAddObject(object aObject)
        {
            AcctPortfItem aPortfItem = (AcctPortfItem)aObject;
            aPortfItem.Acct.Portf.Add(aPortfItem);
        }

        #endregion


        #region Private methods

        private void _UpdatePriceSectionHeader()
        {
            // FAMT prices are percentages, so the header shows "%". Otherwise it shows the
            // selected currency code, which is null when no currency is selected.
            string sCurrencyField = (_GetSelectedQuantityType() == SwiftQuantityType.FAMT) ? "%" : _GetSelectedCurrencyCode();
            m_aPriceSectionHeaderComp.Label = Txt.Format("PortfItemPanel_PriceSectionHeading", sCurrencyField);
        }



        #region Quantity type

        private SwiftQuantityType _GetSelectedQuantityType()
        {
            switch (m_aQuantitySelectorComp.SelectedIndex)
            {
                case 0: return SwiftQuantityType.UNIT;
                case 1: return SwiftQuantityType.FAMT;
                default: return SwiftQuantityType.None;
            }
        }


        private void _SelectQuantityType(SwiftQuantityType nType)
        {
            switch (nType)
            {
                case SwiftQuantityType.UNIT:
                    m_aQuantitySelectorComp.SelectedIndex = 0;
                    break;

                case SwiftQuantityType.FAMT:
                    m_aQuantitySelectorComp.SelectedIndex = 1;
                    break;
            }
        }

        #endregion



        #region Currency

        private string _GetSelectedCurrencyCode()
        {
            // The selector holds AcctCurrencyInfo items; when nothing is selected, the method
            // returns null.
            AcctCurrencyInfo aCurrencyInfo = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedItem;
            return (aCurrencyInfo != null) ? aCurrencyInfo.Code : null;
        }

        private void _SelectCurrency(string sCurrencyCode)
        {
            m_aCurrencySelectorComp.SelectedItem = m_aModel.RegionInfo.FindCurrency(sCurrencyCode);
        }

        #endregion

        #endregion


        #region Private variables

        private Model m_aModel;


        #region Form Components

        private FormTextComponent m_aIsinTextComp;
        private FormTextComponent m_aNameTextComp;
        private FormSelectorComponent m_aQuantitySelectorComp;
        private FormSelectorComponent m_aCurrencySelectorComp;
        private FormDecimalComponent m_aQuantityDecimalComp;

        private FormComponent m_aPriceSectionHeaderComp;
        private FormDecimalComponent m_aPriceInvestDecimalComp;
        private FormDateComponent m_aPriceInvestDateComp;
        private FormDecimalComponent m_aPriceCurrentDecimalComp;
        private FormDateComponent m_aPriceCurrentDateComp;
        private FormDateComponent m_aMaturityDateComp;
        private FormDecimalComponent m_aInterestRateDecimalComp;

        #endregion

        #endregion
    }
}
