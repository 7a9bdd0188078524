/*
 * Edits one AcctPortfItem in a form whose layout depends on PortItemPanelState. NewItem has
 * editable ISIN, name and quantity fields but no value header; ExistingItem has the header and a
 * disabled ISIN field but no quantity fields; any other state gets both. OnFormCreate builds the
 * components, and the other hooks depend on the fields it sets. OnFormFillIn copies the item into
 * the components, OnFormValidate checks them, OnFormReadOut writes them back, and OnFormAddObject
 * inserts a new item into its account's portfolio. Because some fields stay null depending on the
 * state, the _Get… helpers fall back to FormObject. The quantity type switches the price inputs
 * between percent and currency mode, and each relevant edit recomputes the header.
 */
using System;
using System.Collections.Generic;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Swift;


namespace Galvira.BankingForms
{
    public sealed class PortfItemPanel : BankingPanelImpl
    {
        /// <summary>
        /// Fixed at construction; decides which components OnFormCreate creates, and the rest
        /// remain null.
        /// </summary>
        PortItemPanelState m_nState;
        /// <summary>
        /// Minimum decimals shown for percent values: the interest rate, and both prices when the
        /// quantity type is FAMT.
        /// </summary>
        const int PERCENTDECIMALS = 2;
        const int MAXDECIMALS = 8;

        AcctSelectorComponent         m_aAcctSelectorComp;
        FormComponent                 m_aCaption;
        /// <summary>
        /// Null in the NewItem state; _UpdateHeader returns early in that case.
        /// </summary>
        PortfItemHeaderComponent      m_aCurrentValueHeader;
        /// <summary>
        /// This field and the three quantity fields below are null in the ExistingItem state.
        /// </summary>
        FormTextComponent             m_aNameTextComp;
        FormSelectorComponent         m_aQuantityTypeSelectorComp;
        FormSelectorComponent         m_aQuantityCurrencySelectorComp;
        FormCalcPadComponent          m_aQuantityDecimalComp;
        FormCalcPadComponent          m_aPriceCurrentDecimalComp;
        FormSelectorComponent         m_aPriceCurrencySelectorComp;
        FormTextComponent             m_aPriceCurrentExchangeRateTextComp;
        FormCalcPadComponent          m_aPriceInvestDecimalComp;
        FormSelectorComponent         m_aPriceInvestCurrencySelectorComp;
        FormDateComponent             m_aPriceInvestDateComp;
        /// <summary>
        /// Created in every state, either editable and mandatory or, for ExistingItem, disabled in
        /// the additional-info section, so code that reads it need not check the state.
        /// </summary>
        FormTextComponent             m_aIsinTextComp;
        FormDateComponent             m_aMaturityDateComp;
        FormCalcPadComponent          m_aInterestRateDecimalComp;
        FormDateComponent             m_aBlockedUntilDate;
        FormTextComponent             m_aAdditionalInfoText;
        FormToolbarComponent          m_aBrokerageLinkToolbarComponent;
        /// <summary>
        /// Used as a format string whose single argument is the ISIN when the brokerage button is
        /// clicked.
        /// </summary>
        string m_sBrokerageLinkURL;


        internal PortfItemPanel(Model aModel, PortItemPanelState nState)
								: base(aModel)
        {
            m_nState = nState;
        }

        protected override void OnFormCreate()
        {
            m_aAcctSelectorComp = AddAcctSelectorComponent(null);
            m_aAcctSelectorComp.Mandatory = true;

            m_aCaption = AddHeader(Txt.Get("PortfItemPanel_StockHeader"));

            // The header shows values computed from the item, so it is omitted for an item being
            // newly created.
            if(m_nState != PortItemPanelState.NewItem)
            {
                m_aCurrentValueHeader = AddPortfItemHeaderComponent(null);
            }

            // ISIN, name and quantity can be edited only when the item is not an existing one.
            if(m_nState != PortItemPanelState.ExistingItem)
            {
                m_aIsinTextComp = AddTextComponent(Txt.Get("PortfItemPanel_IsinLabel"), FormTextInputMode.Ordinary, FormAccessory.None);
                m_aIsinTextComp.Mandatory = true;
                m_aIsinTextComp.LostFocus += IsinTextComp_LostFocus;

                m_aNameTextComp = AddMultilineTextComponent(Txt.Get("PortfItemPanel_NameLabel"));
                m_aNameTextComp.MinMultipleLines = 2;
                m_aNameTextComp.MaxMultipleLines = 4;

                m_aQuantityTypeSelectorComp = AddSelectorComponent(Txt.Get("PortfItemPanel_QuantityTypeLabel"));
                // Index 0 means UNIT and index 1 means FAMT; _GetQuantityType and the switch in
                // OnFormFillIn depend on this order.
                m_aQuantityTypeSelectorComp.SetStrings(new string[] { Txt.Get("PortfItemPanel_QuantityTypes_UNIT"), Txt.Get("PortfItemPanel_QuantityTypes_FAMT") });
                m_aQuantityTypeSelectorComp.Mandatory = true;
                m_aQuantityTypeSelectorComp.ItemSelected += delegate(object a, EventArgs e)
                {
                    _UpdateQuantityType();
                };

                m_aQuantityCurrencySelectorComp = AddSelectorComponent(Txt.Get("PortfItemPanel_QuantityCurrencyLabel"));
                // Relevant only for FAMT; _UpdateQuantityType makes it visible or hides it.
                m_aQuantityCurrencySelectorComp.SetItems(GetCurrencyItems(AcctCurrencyTypes.Active));
                m_aQuantityCurrencySelectorComp.Mandatory = true;
                m_aQuantityCurrencySelectorComp.ItemSelected += delegate(object a, EventArgs e)
                {
                    _UpdateQuantityCurrency();
                    _UpdateHeader();
                };

                // MinDecimals and CurrencySymbol are replaced by those of the quantity currency
                // when the type is FAMT, and reset to 0 and no symbol otherwise.
                m_aQuantityDecimalComp = AddDebitCreditCalcPadComponent(Txt.Get("PortfItemPanel_QuantityLabel"));
                m_aQuantityDecimalComp.MinDecimals = 0;
                m_aQuantityDecimalComp.MaxDecimals = MAXDECIMALS;
                m_aQuantityDecimalComp.NonZero = true;
                m_aQuantityDecimalComp.Mandatory = true;
                m_aQuantityDecimalComp.AmountChanged += delegate(object a, EventArgs e)
                {
                    _UpdateHeader();
                };
            }

            AddHeader(Txt.Get("PortfItemPanel_PriceCurrentHeading"));

            m_aPriceCurrentDecimalComp = AddCalcPadComponent(Txt.Get("PortfItemPanel_PriceCurrentLabel"));
            m_aPriceCurrentDecimalComp.MinDecimals = 0;
            m_aPriceCurrentDecimalComp.MaxDecimals = MAXDECIMALS;
            m_aPriceCurrentDecimalComp.NonZero = true;
            m_aPriceCurrentDecimalComp.AmountChanged += delegate(object a, EventArgs e)
            {
                _UpdateHeader();
            };

            m_aPriceCurrencySelectorComp = AddSelectorComponent(Txt.Get("PortfItemPanel_PriceCurrencyLabel"));
            m_aPriceCurrencySelectorComp.SetItems(GetCurrencyItems(AcctCurrencyTypes.Active));
            m_aPriceCurrencySelectorComp.Mandatory = true;
            m_aPriceCurrencySelectorComp.ItemSelected += delegate(object a, EventArgs e)
            {
                _UpdatePriceComponents();
                _UpdateHeader();
            };

            // Stays hidden until _UpdatePriceComponents finds an exchange rate between the two
            // price currencies.
            m_aPriceCurrentExchangeRateTextComp = AddTextComponent(string.Empty, default(FormTextInputMode), 0);
            m_aPriceCurrentExchangeRateTextComp.Enabled = false;
            m_aPriceCurrentExchangeRateTextComp.Visible = false;


            AddHeader(Txt.Get("PortfItemPanel_PriceInvestHeading"));

            m_aPriceInvestDecimalComp = AddCalcPadComponent(Txt.Get("PortfItemPanel_PriceInvestLabel"));
            m_aPriceInvestDecimalComp.MinDecimals = 0;
            m_aPriceInvestDecimalComp.MaxDecimals = MAXDECIMALS;
            m_aPriceInvestDecimalComp.NonZero = true;
            m_aPriceInvestDecimalComp.AmountChanged += delegate(object a, EventArgs e)
            {
                _UpdateHeader();
            };

            m_aPriceInvestCurrencySelectorComp = AddSelectorComponent(Txt.Get("PortfItemPanel_PriceInvestCurrencyLabel"));
            m_aPriceInvestCurrencySelectorComp.SetItems(GetCurrencyItems(AcctCurrencyTypes.Active));
            m_aPriceInvestCurrencySelectorComp.Mandatory = true;
            m_aPriceInvestCurrencySelectorComp.ItemSelected += delegate(object a, EventArgs e)
            {
                _UpdatePriceComponents();
                _UpdateHeader();
            };

            m_aPriceInvestDateComp = AddDatePickerComponent(Txt.Get("PortfItemPanel_PriceInvestDateLabel"));

            AddHeader(Txt.Get("PortfItemPanel_AddInfoSectionHeading"));

            // For an existing item the ISIN cannot be changed, so it is shown disabled here
            // instead of in the editable block above.
            if(m_nState == PortItemPanelState.ExistingItem)
            {
                m_aIsinTextComp = AddTextComponent(Txt.Get("PortfItemPanel_IsinLabel"), default(FormTextInputMode), FormAccessory.None);
                m_aIsinTextComp.Enabled = false;
            }

            m_aMaturityDateComp = AddDatePickerComponent(Txt.Get("PortfItemPanel_MaturityDateLabel"));

            m_aInterestRateDecimalComp = AddCalcPadComponent(Txt.Get("PortfItemPanel_InterestRateLabel"));
            m_aInterestRateDecimalComp.MinDecimals = PERCENTDECIMALS;
            m_aInterestRateDecimalComp.MaxDecimals = MAXDECIMALS;
            // The interest rate is always a percentage, whatever the quantity type.
            m_aInterestRateDecimalComp.CurrencySymbol = "%";
            m_aInterestRateDecimalComp.NonZero = true;

            m_aBlockedUntilDate = AddDatePickerComponent(Txt.Get("PortfItemPanel_BlockedUntilDateLabel"));

            // Display only: OnFormReadOut never writes this text back to the item.
            m_aAdditionalInfoText = AddMultilineTextComponent(string.Empty);
            m_aAdditionalInfoText.MinMultipleLines = 3;
            m_aAdditionalInfoText.Enabled = false;

            string brokerageLinkTitle = App.Singleton.Manifest.GetAppParameter("OEM_BrokerageLinkTitle");
            m_sBrokerageLinkURL = App.Singleton.Manifest.GetAppParameter("OEM_BrokerageLinkURL");
            // The button appears only when both manifest parameters are non-empty.
            if(!string.IsNullOrEmpty(brokerageLinkTitle) && !string.IsNullOrEmpty(m_sBrokerageLinkURL))
            {
                m_aBrokerageLinkToolbarComponent = AddToolbarComponent(FormButtonKind.EmojiOfficeBuilding);
                m_aBrokerageLinkToolbarComponent.Caption = brokerageLinkTitle;
                m_aBrokerageLinkToolbarComponent.Click += delegate(object a, EventArgs e)
                {
                    // The ISIN comes from the text field, or from the stored item when that field
                    // is absent.
                    string sURL = string.Format(m_sBrokerageLinkURL, _GetISIN());
                    OpenBrowser(sURL);
                };
            }
        }

        protected override void OnFormFillIn(object aObject)
        {
            AcctPortfItem aItem = (AcctPortfItem) aObject;
            FormTitle = aItem.Caption;

            // The Local flag enables the account selector and is passed, along with its inverse,
            // as the two bool arguments of GetAccts.
            bool fExistingItem = aItem.State.HasFlag(AcctPortfItemState.Local);
            m_aAcctSelectorComp.Enabled = fExistingItem;
            Acct[] aAccts = Model.Accts.GetAccts(AcctTypes.Portfolio, !fExistingItem, fExistingItem);
            Acct aParentAcct = aItem.Acct;
            // When the item's account is not in the list, a new array is built with it at index 0
            // so the selector can display it; for example, 3 accounts become 4, with the parent
            // account first.
            if(aParentAcct != null && Array.IndexOf(aAccts, aParentAcct) < 0)
            {
                // Parent account is currently not included. Add it anyway.
                Acct[] aAcctList = new Acct[aAccts.Length + 1];
                aAcctList[0] = aParentAcct;
                aAccts.CopyTo(aAcctList, 1);
                aAccts = aAcctList;
            }
            m_aAcctSelectorComp.Accts = aAccts;
            m_aAcctSelectorComp.SelectedAcct = aParentAcct;

            m_aCaption.Label = aItem.Caption;
            // For the initial fill the header is built from the stored item itself, not from the
            // component values.
            if(m_aCurrentValueHeader != null)
                _FillHeader(aItem);
            if(m_aNameTextComp != null)
                m_aNameTextComp.Text = aItem.Name?.ToString();

            if(m_aQuantityTypeSelectorComp != null)
            {
                // Any other quantity type, such as Null, leaves the selector's current selection
                // unchanged.
                switch(aItem.QuantityType)
                {
                    case SwiftQuantityType.FAMT:
                        m_aQuantityTypeSelectorComp.SelectedIndex = 1;
                        break;
                    case SwiftQuantityType.UNIT:
                        m_aQuantityTypeSelectorComp.SelectedIndex = 0;
                        break;
                }
            }

            if(m_aQuantityCurrencySelectorComp != null)
            {
                _SetCurrencyCode(m_aQuantityCurrencySelectorComp, aItem.QuantityCurrency);
            }

            if(m_aQuantityDecimalComp != null)
            {
                m_aQuantityDecimalComp.Value = aItem.Quantity;
            }

            // The label includes the price date only when one is stored.
            if(!aItem.PriceCurrentDate.IsNull)
            {
                m_aPriceCurrentDecimalComp.Label = Txt.Format("PortfItemPanel_PriceCurrentLabelWithDate", aItem.PriceCurrentDateTime);
            }
            m_aPriceCurrentDecimalComp.Amount = aItem.PriceCurrent;
            _SetCurrencyCode(m_aPriceCurrencySelectorComp, aItem.PriceCurrency);

            m_aPriceInvestDecimalComp.Amount = aItem.PriceInvest;
            _SetCurrencyCode(m_aPriceInvestCurrencySelectorComp, aItem.PriceInvestCurrency);
            m_aPriceInvestDateComp.Date = aItem.PriceInvestDate.ToDateTime();

            m_aIsinTextComp.Text = aItem.ISIN;
            m_aMaturityDateComp.Date = aItem.MaturityDate.ToDateTime();
            m_aInterestRateDecimalComp.Amount = aItem.InterestRate;
            m_aBlockedUntilDate.Date = aItem.BlockedUntilDate.ToDateTime();
            m_aAdditionalInfoText.Text = aItem.AdditionalInfo.ToString();

            // Runs after every value has been loaded, so field visibility, decimals, symbols and
            // the header match the loaded quantity type and currencies.
            _UpdateQuantityType();
        }

        protected override void OnFormReadOut(object aObject)
        {
            AcctPortfItem aPortfItem = (AcctPortfItem) aObject;

            Acct aNewParentAcct = m_aAcctSelectorComp.SelectedAcct;
            // When the item already has a parent it is removed from its old collection and added
            // to the new account's portfolio. Otherwise only Acct is set, and OnFormAddObject
            // later inserts the item through that account.
            if(aPortfItem.Acct != aNewParentAcct)
            {
                if(aPortfItem.Parent != null)
                {
                    aPortfItem.Remove();
                    aPortfItem.Acct = aNewParentAcct;
                    aNewParentAcct.Portf.Add(aPortfItem);
                }
                else
                {
                    aPortfItem.Acct = aNewParentAcct;
                }
            }

            // The account move above happens outside this update bracket; every field write below
            // happens inside it.
            aPortfItem.BeginUpdate();

            if(m_nState != PortItemPanelState.ExistingItem)
            {
                // Stores the ISIN as produced by SwiftISIN, not the raw text.
                SwiftISIN aISIN = SwiftISIN.Parse(m_aIsinTextComp.Text);
                aPortfItem.ISIN = aISIN.ISIN;

                aPortfItem.Name = new SwiftTextLines(Model.Trim(m_aNameTextComp.Text), true);

                // The quantity type determines the price type: FAMT gives PRCT with a quantity
                // currency, UNIT gives OMON without one, and anything else gives Null with no
                // currency.
                SwiftQuantityType nQuantityType = aPortfItem.QuantityType = _GetQuantityType();
                switch(nQuantityType)
                {
                    case SwiftQuantityType.FAMT:
                        aPortfItem.PriceType = SwiftPriceType.PRCT;
                        aPortfItem.QuantityCurrency = _GetQuantityCurrency()?.Code;
                        break;

                    case SwiftQuantityType.UNIT:
                        aPortfItem.PriceType = SwiftPriceType.OMON;
                        aPortfItem.QuantityCurrency = null;
                        break;

                    default:
                        aPortfItem.PriceType = SwiftPriceType.Null;
                        aPortfItem.QuantityCurrency = null;
                        break;
                }

                aPortfItem.Quantity = m_aQuantityDecimalComp.Value;
            }

            // The comparison happens before the assignment, so the price date and time are stamped
            // with the current time only when the amount differs. A change from 12.50 to 12.75
            // updates the timestamp; resaving 12.50 keeps the old one.
            bool   fPriceChanged = aPortfItem.PriceCurrent != m_aPriceCurrentDecimalComp.Amount;
            aPortfItem.PriceCurrent = m_aPriceCurrentDecimalComp.Amount;
            // Null when the selector is hidden, so a FAMT item keeps no price currency.
            aPortfItem.PriceCurrency = _GetCurrencyCode(m_aPriceCurrencySelectorComp);
            if(fPriceChanged)
            {
                DateTime dtCurrent = DateTime.Now;
                aPortfItem.PriceCurrentDate = new SwiftDate(dtCurrent);
                aPortfItem.PriceCurrentTime = new SwiftTime(dtCurrent);
            }

            aPortfItem.PriceInvest = m_aPriceInvestDecimalComp.Amount;
            aPortfItem.PriceInvestCurrency = _GetCurrencyCode(m_aPriceInvestCurrencySelectorComp);
            aPortfItem.PriceInvestDate = new SwiftDate(m_aPriceInvestDateComp.Date);

            aPortfItem.MaturityDate = new SwiftDate(m_aMaturityDateComp.Date);
            aPortfItem.InterestRate = m_aInterestRateDecimalComp.Amount;
            aPortfItem.BlockedUntilDate = new SwiftDate(m_aBlockedUntilDate.Date);

            aPortfItem.EndUpdate();
        }

        protected override string OnFormValidate(object aObject)
        {
            // Checks run in order and the first failure returns its message; null means every
            // check passed.
            string sMessage = null;

            // Runs in every state because the ISIN field always exists, including the disabled
            // field for an existing item.
            if(m_aIsinTextComp != null)
            {
                SwiftISIN aISIN = SwiftISIN.Parse(m_aIsinTextComp.Text);
                if(aISIN.IsNull)
                {
                    sMessage = Txt.Get("PortfItemPanel_IsinRequired");
                    return sMessage;
                }
            }

            // Only negative values are rejected here, so 0 passes this method; the components
            // themselves carry the NonZero setting.
            decimal dInvestPrice = m_aPriceInvestDecimalComp.Amount;
            if(dInvestPrice < 0.0m)
            {
                sMessage = Txt.Get("PortfItemPanel_PriceInvestInvalid");
                return sMessage;
            }

            decimal dCurrentPrice = m_aPriceCurrentDecimalComp.Amount;
            if(dCurrentPrice < 0.0m)
            {
                sMessage = Txt.Get("PortfItemPanel_PriceCurrentInvalid");
                return sMessage;
            }

            decimal dInterestRate = m_aInterestRateDecimalComp.Amount;
            if(dInterestRate < 0.0m)
            {
                sMessage = Txt.Get("PortfItemPanel_InterestRateInvalid");
                return sMessage;
            }

            return sMessage;
        }

        protected override void OnFormAddObject(object aObject)
        {
            AcctPortfItem aNewItem = (AcctPortfItem) aObject;
            // Depends on Acct, which OnFormReadOut sets from the account selector.
            aNewItem.Acct.Portf.Add(aNewItem);
        }

        void IsinTextComp_LostFocus(object sender, EventArgs e)
        {
            // Replaces the text with the parsed ISIN only when parsing succeeds; unparseable text
            // is left unchanged for OnFormValidate to report.
            SwiftISIN aISIN = SwiftISIN.Parse(m_aIsinTextComp.Text);
            if(!aISIN.IsNull)
                m_aIsinTextComp.Text = aISIN.ISIN;
        }

        void _UpdateQuantityType()
        {
            SwiftQuantityType nQuantityType = _GetQuantityType();
            // FAMT shows both prices as percentages and hides their currency selectors, which also
            // makes _GetCurrencyCode return null for them.
            if(nQuantityType == SwiftQuantityType.FAMT)
            {
                if(m_aQuantityCurrencySelectorComp != null)
                {
                    m_aQuantityCurrencySelectorComp.Visible = true;
                    _UpdateQuantityCurrency();
                }

                m_aPriceCurrencySelectorComp.Visible = false;
                m_aPriceCurrentDecimalComp.MinDecimals = PERCENTDECIMALS;
                m_aPriceCurrentDecimalComp.CurrencySymbol = "%";

                m_aPriceInvestCurrencySelectorComp.Visible = false;
                m_aPriceInvestDecimalComp.MinDecimals = PERCENTDECIMALS;
                m_aPriceInvestDecimalComp.CurrencySymbol = "%";
            }
            else
            {
                // For any other type the quantity is a plain count with no symbol, and
                // _UpdatePriceComponents restores the currency decimals and symbols on the price
                // inputs.
                if(m_aQuantityCurrencySelectorComp != null)
                {
                    m_aQuantityCurrencySelectorComp.Visible = false;
                }
                if(m_aQuantityDecimalComp != null)
                {
                    m_aQuantityDecimalComp.MinDecimals = 0;
                    m_aQuantityDecimalComp.CurrencySymbol = null;
                }

                m_aPriceCurrencySelectorComp.Visible = true;
                m_aPriceInvestCurrencySelectorComp.Visible = true;

                _UpdatePriceComponents();
            }

            // Runs in both branches, because the quantity type changes how the header values are
            // calculated.
            _UpdateHeader();
        }

        void _UpdateQuantityCurrency()
        {
            // When no currency is chosen, the quantity input keeps its current decimals and
            // symbol. Callers reach this method only when the quantity selector exists, so the
            // quantity input exists too.
            AcctCurrencyInfo aCurrency = _GetQuantityCurrency();
            if(aCurrency != null)
            {
                m_aQuantityDecimalComp.MinDecimals = aCurrency.Decimals;
                m_aQuantityDecimalComp.CurrencySymbol = aCurrency.SymbolOrCode;
            }
        }

        void _UpdateHeader()
        {
            if(m_aCurrentValueHeader == null)
                return;

            // A new AcctPortfItem is built from FormObject, and the current inputs are assigned to
            // that new instance, so the header can preview the values before they are read out.
            AcctPortfItem aItem = new AcctPortfItem((AcctPortfItem) FormObject);
            aItem.QuantityType = _GetQuantityType();
            aItem.Quantity = _GetQuantity();
            aItem.QuantityCurrency = _GetQuantityCurrency()?.Code;
            aItem.PriceInvest = m_aPriceInvestDecimalComp.Amount;
            aItem.PriceInvestCurrency = _GetPriceInvestCurrency();
            aItem.PriceCurrent = m_aPriceCurrentDecimalComp.Amount;
            aItem.PriceCurrency = _GetPriceCurrency();

            _FillHeader(aItem);
        }

        void _FillHeader(AcctPortfItem aPortfolioItem)
        {
            m_aCurrentValueHeader.StockName = aPortfolioItem.NameString;
            m_aCurrentValueHeader.StockQuantity = aPortfolioItem.QuantityString;
            m_aCurrentValueHeader.StockPerformance = aPortfolioItem.RevenueString;
            m_aCurrentValueHeader.StockValue = aPortfolioItem.ValueCurrentString;
            // The loss flag is set only for a negative price change: -0.5 gives true, while 0
            // gives false.
            m_aCurrentValueHeader.StockValueLoss = aPortfolioItem.PriceChange < 0.0m;
        }

        string _GetISIN()
        {
            // When the text field is absent, the ISIN is read from the form object.
            if(m_aIsinTextComp != null)
            {
                return m_aIsinTextComp.Text;
            }
            else
            {
                AcctPortfItem aItem = (AcctPortfItem) FormObject;
                return aItem.ISIN;
            }
        }

        SwiftQuantityType _GetQuantityType()
        {
            if(m_aQuantityTypeSelectorComp != null)
            {
                // Any index other than 0 or 1, including no selection, gives Null.
                switch(m_aQuantityTypeSelectorComp.SelectedIndex)
                {
                    case 0:
                        return SwiftQuantityType.UNIT;
                    case 1:
                        return SwiftQuantityType.FAMT;
                    default:
                        return SwiftQuantityType.Null;
                }
            }
            else
            {
                // When the selector is absent, as in the ExistingItem state, the stored quantity
                // type is used.
                AcctPortfItem aItem = (AcctPortfItem) FormObject;
                return aItem.QuantityType;
            }
        }

        AcctCurrencyInfo _GetQuantityCurrency()
        {
            // When the selector is hidden, as for UNIT, or absent, the stored item's currency code
            // is looked up instead.
            if(m_aQuantityCurrencySelectorComp != null && m_aQuantityCurrencySelectorComp.Visible)
            {
                return (AcctCurrencyInfo) m_aQuantityCurrencySelectorComp.SelectedObject;
            }
            else
            {
                AcctPortfItem aItem = (AcctPortfItem) FormObject;
                return ModelRegionInfo.FindCurrency(aItem.QuantityCurrency);
            }
        }

        decimal _GetQuantity()
        {
            // When the quantity input is absent, the stored quantity is used for the header.
            if(m_aQuantityDecimalComp != null)
            {
                return m_aQuantityDecimalComp.Value;
            }
            else
            {
                AcctPortfItem aItem = (AcctPortfItem) FormObject;
                return aItem.Quantity;
            }
        }

        string _GetPriceInvestCurrency()
        {
            return _GetCurrencyCode(m_aPriceInvestCurrencySelectorComp);
        }

        string _GetPriceCurrency()
        {
            return _GetCurrencyCode(m_aPriceCurrencySelectorComp);
        }

        void _UpdatePriceComponents()
        {
            // Each price input takes its currency's decimals and symbol only when a currency is
            // selected; otherwise the previous settings remain.
            AcctCurrencyInfo aPriceCurrency = (AcctCurrencyInfo) m_aPriceCurrencySelectorComp.SelectedObject;
            if(aPriceCurrency != null)
            {
                m_aPriceCurrentDecimalComp.MinDecimals = aPriceCurrency.Decimals;
                m_aPriceCurrentDecimalComp.CurrencySymbol = aPriceCurrency.SymbolOrCode;
            }

            AcctCurrencyInfo aPriceInvestCurrency = (AcctCurrencyInfo) m_aPriceInvestCurrencySelectorComp.SelectedObject;
            if(aPriceInvestCurrency != null)
            {
                m_aPriceInvestDecimalComp.MinDecimals = aPriceInvestCurrency.Decimals;
                m_aPriceInvestDecimalComp.CurrencySymbol = aPriceInvestCurrency.SymbolOrCode;
            }

            ExchangeRate aExchangeRateModel = null;
            // A rate is looked up only when both currencies are selected and their codes differ.
            if(aPriceCurrency != null && aPriceInvestCurrency != null && aPriceInvestCurrency.Code != aPriceCurrency.Code)
            {
                aExchangeRateModel = Model.ExchangeRates.GetExchangeRate(aPriceCurrency.Code, aPriceInvestCurrency.Code);
            }

            // The rate text is shown when the model returns a rate; otherwise it is cleared and
            // hidden.
            if(aExchangeRateModel != null)
            {
                m_aPriceCurrentExchangeRateTextComp.Text = aExchangeRateModel.Caption;
                m_aPriceCurrentExchangeRateTextComp.Visible = true;
            }
            else
            {
                m_aPriceCurrentExchangeRateTextComp.Text = string.Empty;
                m_aPriceCurrentExchangeRateTextComp.Visible = false;
            }
        }

        void _SetCurrencyCode(FormSelectorComponent aCurrencySelectorComponent, string sCurrencyCode)
        {
            // Does nothing for a selector that was not created in this state; the FindCurrency
            // result is selected as returned.
            if(aCurrencySelectorComponent != null)
            {
                AcctCurrencyInfo aCurrencyInfo = ModelRegionInfo.FindCurrency(sCurrencyCode);
                aCurrencySelectorComponent.SelectedObject = aCurrencyInfo;
            }
        }

        string _GetCurrencyCode(FormSelectorComponent aCurrencySelectorComponent)
        {
            AcctCurrencyInfo aCurrencyInfo = null;
            // A hidden or absent selector gives null, which OnFormReadOut and _UpdateHeader store
            // as the currency code.
            if(aCurrencySelectorComponent != null && aCurrencySelectorComponent.Visible)
            {
                aCurrencyInfo = (AcctCurrencyInfo) aCurrencySelectorComponent.SelectedObject;
            }
            return aCurrencyInfo?.Code;
        }
    }
}
