/*
 * Collects a bank account's identity and offers the online banking methods that fit it. The
 * identity is entered either as an IBAN or, in the German OEM case, as a bank code plus an account
 * number. Each text change recomputes the country, bank code and account number from whichever
 * fields are visible, refreshes the bank name and the method selector, and may start an
 * asynchronous bank-info request whose result is merged into the wizard's BankInfo. The pending
 * request is the state shared with the completion callback; read-out cancels it before writing the
 * IBAN, BIC, codes and chosen method into the NewAcct that the base class creates.
 */
using System;
using System.Collections.Generic;

using AndroidX.AppCompat.App;

using Galvira.AppBase;
using Galvira.EBICS;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Forms;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
    sealed class NewAcctBankAcctPanel : NewAcctAcctPanel
    {
        /// <summary>
        /// Pending remote bank-info request, or null. It is set in _StartBanksRequest and cleared
        /// on completion or by _DisposeBanksRequest.
        /// </summary>
        BankInfoRequest 
        m_aFinBanksRequest;

        IbanComponent 
        m_aIbanComp;

        FormTextComponent 
        m_aBankCodeTextComp;

        FormTextComponent 
        m_aAcctNoTextComp;

        FormStaticComponent 
        m_aBankNameStaticComp;

        /// <summary>
        /// Small text shown only when an account number is known but no method other than Disabled
        /// survives.
        /// </summary>
        FormComponent 
        m_aOnlineInfoComp;

        FormSelectorComponent
        m_aOnlineBankingMethodSelector;

        public NewAcctBankAcctPanel(Model aModel)
            : base(aModel, AcctTypes.Bank)
        {
        }

        public override FormWizardButton FormWizardRightButton
        {
            get
            {
                // Contact entries are built with a null object, so selecting one, like selecting
                // nothing, gives None and makes this the last page.
                BankingMethods nBankingMethod = _GetBankingMethod();
                if (nBankingMethod == BankingMethods.Disabled || nBankingMethod == BankingMethods.None)
                {
                    return FormWizardButton.Finish;
                }    
                return FormWizardButton.Next;
            }
        }

        protected override void OnFormCreate()
        {
            base.OnFormCreate();

            m_aIbanComp = AddIbanComponent(Txt.Get("NewAcctBankAcctPanel_IbanLabel"));
            m_aIbanComp.Mandatory = true;
            m_aIbanComp.TextChanged += IbanComp_TextChanged;

            m_aBankCodeTextComp = AddTextComponent(Txt.Get("NewAcctBankAcctPanel_BankCodeLabel"),
                FormTextInputMode.Numeric);
            // The bank code cannot be typed here; it is filled from the wizard or the account, so
            // only the IBAN and account-number fields get change handlers.
            m_aBankCodeTextComp.Enabled = false;
            m_aBankCodeTextComp.Squeeze = true;

            m_aAcctNoTextComp = AddTextComponent(Txt.Get("NewAcctBankAcctPanel_AcctNoLabel"),
                FormTextInputMode.AlphaNumeric);
            m_aAcctNoTextComp.Mandatory = true;
            m_aAcctNoTextComp.Squeeze = true;
            m_aAcctNoTextComp.TextChanged += AcctNoTextComp_TextChanged;


            // Starts empty; _UpdateBankName sets its text and icon.
            m_aBankNameStaticComp = AddStaticComponent(String.Empty, null);
         
            AddAcctCurrencyComponent();

            AddHeader(Txt.Get("NewAcctBankAcctPanel_OnlineHeading"));

            m_aOnlineInfoComp = AddSmallText(null);

            m_aOnlineBankingMethodSelector = AddSelectorComponent(null);
            m_aOnlineBankingMethodSelector.Mandatory = true;
            m_aOnlineBankingMethodSelector.Flags = FormSelectorComponentFlags.SelectorView;

            SetDefaultComponent(m_aIbanComp);
        }

        protected override void OnFormFillIn(Object aObject)
        {
            base.OnFormFillIn(aObject);

            NewAcctWizard aWizard = (NewAcctWizard)aObject;
            Acct aAcct = aWizard.NewAcct;

            // The wizard's bank code is the fallback; a non-empty code on an existing account
            // overrides it.
            m_aBankCodeTextComp.Text = aWizard.BankCode;

            if (aAcct != null)
            {
                m_aIbanComp.Text = aAcct.IBAN;

                if (!String.IsNullOrEmpty(aAcct.BankCode))
                {
                    m_aBankCodeTextComp.Text = aAcct.BankCode;
                }
                
                m_aAcctNoTextComp.Text = aAcct.AcctNo;
            }

            // If there's an unused OEM bank code specification, ask for bank code and account number instead
            // of the IBAN.
            if (ModelRegionInfo.DefaultCountryCode == "DE" &&
                !String.IsNullOrEmpty(aWizard.OEMBankCode) && !aWizard.OEMBankCodeUsed)
            {
                // Show account number text components.
                m_aIbanComp.Visible = false;
                m_aBankCodeTextComp.Visible = true;
                m_aAcctNoTextComp.Visible = true;
            }
            else
            {
                // Show IBAN text component.
                m_aIbanComp.Visible = true;
                m_aBankCodeTextComp.Visible = false;
                m_aAcctNoTextComp.Visible = false;
            }

            // These calls must follow the visibility switch because the _Get… helpers choose their
            // source by which fields are visible.
            _UpdateBankName();
            _UpdateOnlineBank(aWizard.BankInfo);
            // Returns early inside if the wizard already holds bank info for the same country and
            // bank code.
            _StartBanksRequest(aWizard);
        }

        protected override void OnFormReadOut(Object aObject)
        {
            // The base read-out runs first and creates the NewAcct that the rest of this method
            // fills in.
            base.OnFormReadOut(aObject);

            NewAcctWizard aWizard = (NewAcctWizard)aObject;

            // Cancelling first detaches the completion handler, so a late response cannot change
            // the wizard's BankInfo after read-out.
            _DisposeBanksRequest();

            Acct aAcct = aWizard.NewAcct;

            if (m_aIbanComp.Visible)
            {
                SepaIBAN aIBAN = SepaIBAN.TryCapture(m_aIbanComp.Text);
                // A parsable IBAN supplies the country, bank code and account number. A known bank
                // also supplies the BIC, and its country overrides the IBAN's.
                if (!aIBAN.IsNull)
                {
                    aAcct.IBAN = aIBAN.IBAN;
                    aAcct.CountryCode = aIBAN.CountryCode;
                    aAcct.IBAN = aIBAN.IBAN;
                    aAcct.BankCode = aIBAN.BankCode;
                    aAcct.AcctNo = aIBAN.AcctNo;

                    SepaBankInfo aBankInfo = Model.BankInfoService.FindBankInfo(aIBAN);
                    if (aBankInfo != null)
                    {
                        aAcct.BIC = aBankInfo.BIC.BIC;
                        aAcct.CountryCode = aBankInfo.BIC.CountryCode;
                    }
                }
                else 
                {
                    // Text that does not parse is stored as typed, with no codes or BIC.
                    aAcct.IBAN = m_aIbanComp.Text;
                }
            }
            else
            {
                string sBankCode = m_aBankCodeTextComp.Text;
                string sAcctNo = m_aAcctNoTextComp.Text;

                // The bank-code path is German only; the IBAN and BIC are derived from the bank
                // code and the account number.
                aAcct.CountryCode = "DE";
                aAcct.BankCode = sBankCode;
                aAcct.AcctNo = sAcctNo;

                Model.DetermineIBAN("DE", sBankCode, sAcctNo, out string sIBAN, out string sBIC);

                aAcct.IBAN = sIBAN;
                aAcct.BIC = sBIC;
            }


            // Read out the selected online banking method.

            BankingMethodItem aItem = (BankingMethodItem)m_aOnlineBankingMethodSelector.SelectedItem;
            // Only contact entries carry a Contact, so any other selection leaves ContactName
            // null.
            aAcct.ContactName = aItem?.Contact?.ContactName;

            aWizard.CountryCode = aAcct.CountryCode;
            aWizard.BankCode = aAcct.BankCode;

            // Overrides the Disabled value written by the base read-out; both security media types
            // start out as Disabled.
            aWizard.BankingMethod = _GetBankingMethod();
            aWizard.FinSecMediaType = FinSecurityMediaType.Disabled;
            aWizard.EbicsSecMediaType = EbicsSecurityMediumType.Disabled;
        }

        protected override string OnFormValidate(Object aObject)
        {
            string sError = null;

            if (m_aIbanComp.Visible)
            {
                string sIban = SepaIBAN.Capture(m_aIbanComp.Text);
                // Returns at the first failure, so an invalid IBAN hides any account-number error;
                // a null result means the input is valid.
                if (!SepaIBAN.IsValid(sIban))
                {
                    sError = Txt.Get("NewAcctBankAcctPanel_ErrorIBAN");
                    return sError;
                }
            }

            // Only visible fields are checked, and the bank code is not validated here.
            if (m_aAcctNoTextComp.Visible)
            {
                string sAcctNo = m_aAcctNoTextComp.Text;
                if (!Model.IsValidGermanAcctNo(sAcctNo))
                {
                    sError = Txt.Get("NewAcctBankAcctPanel_ErrorAcctNo");
                }
            }

            return sError;
        }
        
        private void IbanComp_TextChanged(object sender, EventArgs e)
        {
            // Ignores changes made while the form is being filled in; OnFormFillIn runs the same
            // refresh at its end.
            if (!FormFillingIn)
            {
                string sIban = null;
                AcctCountryInfo aCountryInfo = null;

                string sIBAN = m_aIbanComp.Text;
                if (sIBAN != null && sIBAN.Length >= 2)
                {
                    // The first two characters are taken as a country code; for example, text
                    // starting with DE looks up DE, and a known country switches the currency to
                    // that country's currency.
                    sIban = sIBAN.Substring(0, 2);
                    aCountryInfo = ModelRegionInfo.FindCountry(sIban);
                    if (aCountryInfo != null)
                    {
                        SelectCurrency(aCountryInfo.CurrencyCode);
                    }
                }

                NewWizard aWizard = (NewWizard)FormObject;
                _UpdateOnlineBank(aWizard.BankInfo);
                _StartBanksRequest(aWizard);
            }
        }
        /// <summary>
        /// Refreshes only the method list, because this field cannot change the bank code and so
        /// cannot change the bank info.
        /// </summary>
        private void AcctNoTextComp_TextChanged(object sender, EventArgs e)
        {
            if (!FormFillingIn)
            {
                NewWizard aWizard = (NewWizard)FormObject;
                _UpdateOnlineBank(aWizard.BankInfo);
            }
        }

        private void BanksRequest_RequestCompleted(object aSender, BankInfoRequestEventArgs e)
        {
            // Completion is handed to InvokeUI rather than handled inside the callback, since the
            // handler updates form components and the wizard.
            InvokeUI(() => _BanksRequestCompleted(e));
        }

        private BankingMethods _GetBankingMethod()
        {
            BankingMethods nBankingMethod = BankingMethods.None;

            if (m_aOnlineBankingMethodSelector.SelectedObject != null)
            {
                // For method and scraper entries, the selected object is the BankingMethods value
                // itself.
                nBankingMethod = (BankingMethods)m_aOnlineBankingMethodSelector.SelectedObject;
            }
            return nBankingMethod;
        }

    
        /// <summary>
        /// Each of the three getters reads the IBAN when its field is visible and otherwise reads
        /// the separate field, where the bank-code path implies DE. With neither field visible, the
        /// result is null.
        /// </summary>
        private string _GetCountryCode()
        {
            string sCountryCode = null;

            if (m_aIbanComp.Visible)
            {
                SepaIBAN aIBAN = SepaIBAN.TryCapture(m_aIbanComp.Text);
                sCountryCode = aIBAN.CountryCode;
            }
            else if (m_aBankCodeTextComp.Visible)
            {
                sCountryCode = "DE";
            }

            return sCountryCode;
        }

        private string _GetBankCode()
        {
            string sBankCode = null;

            if (m_aIbanComp.Visible)
            {
                SepaIBAN aIBAN = SepaIBAN.TryCapture(m_aIbanComp.Text);
                sBankCode = aIBAN.BankCode;
            }
            else if (m_aBankCodeTextComp.Visible)
            {
                sBankCode = m_aBankCodeTextComp.Text;
            }

            return sBankCode;
        }

        private string _GetAcctNo()
        {
            string sAcctNo = null;

            if (m_aIbanComp.Visible)
            {
                SepaIBAN aIBAN = SepaIBAN.TryCapture(m_aIbanComp.Text);
                sAcctNo = aIBAN.AcctNo;
            }
            else if (m_aAcctNoTextComp.Visible)
            {
                sAcctNo = m_aAcctNoTextComp.Text;
            }

            return sAcctNo;
        }

        private void _StartBanksRequest(NewWizard aWizard)
        {
            string sCountryCode = _GetCountryCode();
            string sBankCode = _GetBankCode();

            // Returns when the wizard already holds info for this exact country and bank code,
            // which also leaves any running request in place.
            if (aWizard.BankInfo != null && aWizard.BankInfo.CountryCode == sCountryCode &&
                aWizard.BankInfo.BankCode == sBankCode)
            {
                return;
            }

            _DisposeBanksRequest();

            // With no bank code, the bank info and the display are cleared and no request is
            // started.
            if (sBankCode == null)
            {
                _UpdateBankName();
                _UpdateOnlineBank(null);
                aWizard.BankInfo = null;
                return;
            }

            // The local lookup answers at once so the name and methods update immediately; the
            // remote request below may refine it later.
            aWizard.BankInfo = Model.BankInfoService.FindBankInfo(sCountryCode, sBankCode);

            _UpdateBankName();
            _UpdateOnlineBank(aWizard.BankInfo);

            // The remote query runs only for a valid German bank code and only when neither OEM
            // switch turns it off.
            if (!ModelOEM.NoFinBanksQuery && !ModelOEM.NoFinTS &&
                sCountryCode == "DE" && Model.IsValidGermanBankCode(sBankCode))
            {
                m_aFinBanksRequest = new BankInfoRequest();
                m_aFinBanksRequest.RequestCompleted += BanksRequest_RequestCompleted;

                m_aFinBanksRequest.BeginRequest(sBankCode, App.Singleton.Manifest.AppProductID);
            }
        }

        /// <summary>
        /// Drops any pending request and clears the wizard's bank info.
        /// </summary>
        private void _CancelBanksRequest(NewWizard aWizard)
        {
            _DisposeBanksRequest();        
            aWizard.BankInfo = null;
        }

        private void _BanksRequestCompleted(BankInfoRequestEventArgs e)
        {
            NewWizard aWizard = (NewWizard) FormObject;

            if (e.BankInfo != null)
            {
                string sBankCode = _GetBankCode();
                // A result whose bank code no longer matches the fields is ignored as stale.
                if (sBankCode == e.BankCode)
                {
                    if (aWizard.BankInfo == null)
                    {
                        aWizard.BankInfo = e.BankInfo;
                    }
                    else 
                    {                    
                        // Existing local info is merged with the remote result instead of being
                        // replaced.
                        aWizard.BankInfo.Adopt(e.BankInfo);
                    }
                    _UpdateBankName();
                    _UpdateOnlineBank(aWizard.BankInfo);
                }
            }

            // The finished request is only detached and cleared, not cancelled.
            if (m_aFinBanksRequest != null)
            {
                m_aFinBanksRequest.RequestCompleted -= BanksRequest_RequestCompleted;
                m_aFinBanksRequest = null;
            }
        }
        
        private void _DisposeBanksRequest()
        {
            // The lock guards the check-and-clear of the request field.
            lock (this)
            {
                if (m_aFinBanksRequest != null)
                {
                    m_aFinBanksRequest.RequestCompleted -= BanksRequest_RequestCompleted;
                    m_aFinBanksRequest.CancelRequest();
                    m_aFinBanksRequest = null;
                }
            }
        }

        private void _UpdateBankName()
        {
            string sIconName = AcctIcon.GetAcctTypeIconName(AcctTypes.Bank);
            string sName = null;

            string sCountryCode = _GetCountryCode();
            string sBankCode = _GetBankCode();

            // Looks the bank up in the service directly rather than using the wizard's BankInfo.
            SepaBankInfo aBankInfo = Model.BankInfoService.FindBankInfo(sCountryCode, sBankCode);
            if (aBankInfo != null)
            {
                // A bank without an IconName attribute keeps the generic bank icon.
                sIconName = aBankInfo.GetAttribute("IconName") ?? AcctIcon.GetAcctTypeIconName(AcctTypes.Bank);
                sName = aBankInfo.BankName;
            }
            else if (!String.IsNullOrEmpty(sBankCode))
            {
                // A bank code that matches no bank shows the unknown-bank text; with no code at
                // all, the name stays null.
                sIconName = AcctIcon.GetAcctTypeIconName(AcctTypes.Bank);
                sName = Txt.Get("NewAcctBankAcctPanel_BankUnknown");
            }

            m_aBankNameStaticComp.IconName = ICONNAME_ACCTICONPREFIX + sIconName;
            m_aBankNameStaticComp.Text = sName;
        }

        private void _UpdateOnlineBank(SepaBankInfo aBanksInfo)
        {
            // Update the selector for online banking method.
            string sCountryCode = _GetCountryCode();
            string sAcctNo = _GetAcctNo();

            // We always provide offline.
            BankingMethods nSupportedBankingMethods = BankingMethods.Disabled;

            // See if there is a scraper that finds the account number.
            ScraperProductInfo[] vScrapers = null;
            // Scrapers are searched only once an account number is known, and empty values are
            // left out of the search pattern.
            if (!String.IsNullOrEmpty(sAcctNo))
            {
                JsonObject aSearchPattern = new JsonObject();
                aSearchPattern["AcctTpCd"] = "CACC";
                aSearchPattern.SetIfNotEmpty("AcctCcy", GetSelectedCurrency());
                aSearchPattern.SetIfNotEmpty("AcctIBAN", m_aIbanComp.Text);
                aSearchPattern.SetIfNotEmpty("AcctCtry", sCountryCode);
                aSearchPattern.SetIfNotEmpty("AcctNo", sAcctNo);
                aSearchPattern.SetIfNotEmpty("AcctBankCode", _GetBankCode());
                vScrapers = ScraperService.FindScrapers(aSearchPattern);

                if (vScrapers != null && vScrapers.Length > 0)
                {
                    nSupportedBankingMethods |= BankingMethods.Scraper;
                }
            }

            // See if there is an HTTP FinCommAddress.
            string sFinCommAddressHTTP = aBanksInfo?.GetAttribute("FinCommAddressHTTP");
            if (!String.IsNullOrEmpty(sFinCommAddressHTTP))
            {
                // An HTTP communication address in the bank info is what enables FinTS here.
                nSupportedBankingMethods |= BankingMethods.FinTSV3;
            }

            // Disable online banking methods not allowed by the wizard.
            NewAcctWizard aWizard = (NewAcctWizard)FormObject;
            // For example, supported Disabled|Scraper|FinTSV3 with allowed Disabled|FinTSV3 leaves
            // Disabled|FinTSV3. The mask can remove Disabled too if the wizard does not allow it.
            nSupportedBankingMethods &= aWizard.AllowedBankingMethods;

            // Prepare the list of supported contacts.
            _RefillBankingMethodSelector(nSupportedBankingMethods, vScrapers);

            // For the account number 9999999999, select the scraper.
            if ((nSupportedBankingMethods & BankingMethods.Scraper) != 0 && sAcctNo == "9999999999")
            {
                m_aOnlineBankingMethodSelector.SelectedObject = BankingMethods.Scraper;
            }

            // Reselect previously selected banking method.
            if (aWizard.BankingMethod != BankingMethods.None)
            {
                // This runs after the account-number check, so a method already stored in the
                // wizard wins over that choice.
                m_aOnlineBankingMethodSelector.SelectedObject = aWizard.BankingMethod;
            }

            // ~Disabled masks out the offline option, so the hint appears when only Disabled, or
            // nothing, remains.
            if (!String.IsNullOrEmpty(sAcctNo) && (nSupportedBankingMethods & ~BankingMethods.Disabled) == 0)
            {
                m_aOnlineInfoComp.Visible = true;
                m_aOnlineInfoComp.Label = Txt.Get("NewAcctBankAcctPanel_OnlineNotAvailable");
            }
            else 
            {
                m_aOnlineInfoComp.Visible = false;
                m_aOnlineInfoComp.Label = null;
            }
        }

        /// <summary>
        /// Builds items in a fixed order: EBICS, one entry per scraper, FinTS, out-of-band, manual,
        /// print and Disabled. It then appends every existing contact regardless of the supported
        /// set and preselects the first item.
        /// </summary>
        void _RefillBankingMethodSelector(BankingMethods nSupportedBankingMethods, ScraperProductInfo[] vScrapers)
        {
            List<IFormSelectorItem> vItems = new List<IFormSelectorItem>();
            void __AddBankingMethod(BankingMethods nBankingMethod)
            {
                if ((nSupportedBankingMethods & nBankingMethod) != 0)
                {
                    vItems.Add(new BankingMethodItem(nBankingMethod));
                }
            }

            __AddBankingMethod(BankingMethods.EbicsV3);
            if ((nSupportedBankingMethods & BankingMethods.Scraper) != 0)
            {
                // vScrapers is non-null here because _UpdateOnlineBank sets the Scraper flag only
                // after a non-empty search result.
                foreach (ScraperProductInfo aScraper in vScrapers)
                {
                    vItems.Add(new BankingMethodItem(aScraper));
                }
            }
            __AddBankingMethod(BankingMethods.FinTSV3);
            __AddBankingMethod(BankingMethods.OutOfBand);
            __AddBankingMethod(BankingMethods.Manual);
            __AddBankingMethod(BankingMethods.Print);
            __AddBankingMethod(BankingMethods.Disabled);

            foreach (OnlineContact aContact in Model.Contacts)
            {
                vItems.Add(new BankingMethodItem(aContact));
            }

            m_aOnlineBankingMethodSelector.SetItems(vItems);

            if (m_aOnlineBankingMethodSelector.ItemCount > 0)
            {
                m_aOnlineBankingMethodSelector.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Selector entry for a method, a scraper or an existing contact. The object passed to the
        /// base is the method value, or null for contacts.
        /// </summary>
        class BankingMethodItem : FormSelectorItem
        {
            OnlineContact
            m_aContact;

            static string _GetBankingMethodIconName(BankingMethods nMethod)
            {
                // Disabled gets its own icon, and every other method shares one.
                if (nMethod == BankingMethods.Disabled)
                {
                    return "PrefsStatement";
                }
                return "PrefsFavorites";
            }

            /// <summary>
            /// Set only by the contact constructor; it is null for method and scraper entries.
            /// </summary>
            public OnlineContact Contact
            {
                get
                {
                    return m_aContact;
                }
            }

            public BankingMethodItem(OnlineContact aContact)
                : base(null, 
                      aContact.ContactName, Txt.Get("NewAcctBankAcctPanel_ExistingContact"), "PrefsBanking", null)
            {
                m_aContact = aContact;
            }

            /// <summary>
            /// All scraper entries share the Scraper object and differ only in display name.
            /// </summary>
            public BankingMethodItem(ScraperProductInfo aScraper)
                : base(BankingMethods.Scraper, 
                      aScraper.ScraperDisplayName, BankingMethodsConverter.GetNewDescription(BankingMethods.Scraper), 
                      _GetBankingMethodIconName(BankingMethods.Scraper), 
                      null)
            {
            }

            public BankingMethodItem(BankingMethods nMethod)
                : base(nMethod, 
                      BankingMethodsConverter.GetName(nMethod), BankingMethodsConverter.GetNewDescription(nMethod), 
                      _GetBankingMethodIconName(nMethod), 
                      null)
            {
            }
        }
    }
}
