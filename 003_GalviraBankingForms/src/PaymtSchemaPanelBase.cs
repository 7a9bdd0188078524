/*
 * Builds a data-entry form for a payment, order or bank statement entry from a payment schema, and
 * moves values between that form and a Paymt object. Derived panels construct it through one of
 * three constructors, then call AddPaymtSchemaFields to create one component per recognised schema
 * field, and after that AddPaymtExtraFields, which depends on what the first call created. The
 * overrides then handle the flow of data: OnFormFillIn copies the object into the components,
 * OnFormValidate returns the first failing check, OnFormReadOut writes enabled components back,
 * and OnFormDestroy drops references. Shared state is the set of component fields, which stay null
 * for fields the schema lacks, and m_aLimits, which is rebuilt on fill-in and on account changes
 * and drives validation, formatting and the purpose-code list. Event handlers keep dependent
 * fields in step, such as BIC and bank name from the IBAN, and soft defaults from a picked payee.
 */
using System;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.BankingForms
{
    /// <summary>
    /// 'Form' bases on a payment/order schema
    /// </summary>
    public abstract class PaymtSchemaPanelBase : BankingPanelImpl
	{
        /// <summary>
        /// Settings key for the show-all-fields checkbox. It is read when the extra fields are
        /// built and written back in OnFormReadOut, so the choice carries over to the next form.
        /// </summary>
        public const string SETTING_SHOWADVANCEDFIELDS = "ShowAdvancedFields";

        /// <summary>
        /// Selects what _AutoBankInfo writes from the IBAN lookup. An Auto flag fills its field
        /// only when that field is empty, while a Force flag overwrites it even if the user typed
        /// something. Fill-in and the lost-focus handlers pass Auto flags, and the IBAN text
        /// handler passes Force flags.
        /// </summary>
        [Flags]
        private enum AutoBankInfoFlags
        {
            /// <summary>
            /// Each member is a separate bit so callers can combine them; for example AutoBIC |
            /// AutoBankName has the value 5.
            /// </summary>
            AutoBIC       = 1 << 0,
            ForceBIC      = 1 << 1,
            AutoBankName  = 1 << 2,
            ForceBankName = 1 << 3,
        }

        /// <summary>
        /// Taken once from the application singleton when the panel is created, and used only for
        /// the show-advanced-fields setting.
        /// </summary>
        private IAppSettings    m_aSettings = App.Singleton.Settings;
        /// <summary>
        /// Field list that AddPaymtSchemaFields walks. Every constructor sets it and nothing
        /// replaces it afterwards.
        /// </summary>
        private PaymtSchema     m_aSchema;
        private PaymtType       m_nPaymtType;
        /// <summary>
        /// Only the order-type constructor assigns this; the other constructors leave it at the
        /// enum default. Many branches below compare it with OutboxOrderType.None to tell order
        /// forms from plain payment forms.
        /// </summary>
        private OutboxOrderType m_nOrderType;
        /// <summary>
        /// Rules for lengths, purpose lines, purpose codes and dates. It is replaced in
        /// OnFormFillIn and whenever the selected account changes on an order form, so validation
        /// and formatting use the account chosen at that moment.
        /// </summary>
        private PaymtLimits     m_aLimits;
        /// <summary>
        /// Accounts offered by the account selector. OnFormFillIn narrows the selector to the
        /// payment's own account when that account is not in this array or the array is null.
        /// </summary>
        private Acct[]       m_vOrderAccts;
        /// <summary>
        /// Reference values for the soft replacement in _SelectPayee. It is cleared on fill-in, set
        /// to the form object on the first payee pick, and set to the picked payee after each pick.
        /// </summary>
        private IPaymtTemplate  m_aPayeeSelected;
        
        // Components and component members

        private PaymtSchemaField  m_aPaymtPurposeHeaderField;
        /// <summary>
        /// Schema fields for the purpose subheader and the purpose text. _UpdateAdvancedVisibility
        /// swaps their labels between the header and the text box.
        /// </summary>
        private PaymtSchemaField  m_aPaymtPurposeField;

        private AcctSelectorComponent m_aAcctSelectorComp;
        private PaymtHeaderComponent  m_aPaymtHeaderComp;
        private PayeeComponent        m_aPayeeComp;

        private FormTextComponent           m_aUltimatePayeePayerNameTextComp;
        private FormTextComponent           m_aPayeeAcctNoTextComp;
        private IbanComponent               m_aPayeeIBANTextComp;
        private FormTextComponent           m_aPayeeBICTextComp;
        private FormTextComponent           m_aPayeeBankCodeTextComp;
        private FormTextComponent           m_aPayeeBankNameTextComp;
        private FormCalcPadComponent        m_aAmountCalcPadComp;
        private FormTextComponent           m_aEndToEndTextComp;
        private FormTextComponent           m_aPaymtPurposeTextComp;
        private FormSelectorComponent       m_aPurposeCodeSelectorComp;
        private FormDateComponent           m_aDateDateComp;
        private FormTextComponent           m_aCreditorIDTextComp;
        private FormTextComponent           m_aMandateIDTextComp;
        private FormDateComponent           m_aDateOfSignatureDateComp;
        private FormSelectorComponent       m_aSequenceTypeSelectorComp;
        private FormSelectorComponent       m_aLocalInstrumentSelectorComp;
        private FormTextComponent           m_aPayeeAddressTextComp;
        private FormSelectorComponent       m_aPayeeCountrySelectorComp;
        private FormTextComponent           m_aPayeeBankAddressTextComp;
        private FormSelectorComponent       m_aCurrencySelectorComp;
        private FormSelectorComponent       m_aCostBearerSelectorComp;
        private FormSelectorComponent       m_aIntRemittMethodSelectorComp;
        private FormSelectorComponent       m_aIntRemittInstructionCodeSelectorComp;
        private FormTextComponent           m_aIntRemittInstructionTextComp;
        private FormDateComponent           m_aEntryDateDateComp;
        private FormDateComponent           m_aValueDateDateComp;
        private FormDateComponent           m_aTransactionDateDateComp;
        private FormDateComponent           m_aAnalysisDateComp;
        private FormTextComponent           m_aEntryTextTextComp;
        private FormTextComponent           m_aPrimanotaTextComp;
        private FormTextComponent           m_aPmtInfIdTextComp;
        private FormTextComponent           m_aBankRefTextComp;
        private FlagSelectorComponent       m_aFlagSelectorComp;
        private FormTextComponent           m_aNotesTextComp;
        private FormCheckBoxComponent       m_aSavePayeeCheckBox;
        private CategoryComponent           m_aCategoryComp;
        private FormCheckBoxComponent       m_aShowAllFieldsCheckBox;
        /// <summary>
        /// Components whose schema field is marked Advanced. _UpdateAdvancedVisibility hides or
        /// shows exactly these when the show-all checkbox exists.
        /// </summary>
        private List<FormComponent>         m_vAdvancedComponents = new List<FormComponent>();

        /// <summary>
        /// Subheader components are kept so fill-in can relabel the entry-text header and the
        /// visibility logic can relabel or hide the purpose and date headers.
        /// </summary>
        private FormComponent m_aEntryTextHeaderComp;
        private FormComponent m_aPaymtPurposeHeaderComp;
        private FormComponent m_aDateHeaderComp;

        /// <summary>
        /// Payment constructor: the schema, limits and account list all come from the payment's
        /// model, class, debit flag and type.
        /// </summary>
        protected PaymtSchemaPanelBase(Paymt aPaymt)
            : base(aPaymt.Model)
        {
            m_aSchema = aPaymt.Model.PaymtSchemas.GetPaymtSchema(aPaymt.Class, aPaymt.Debit);
            m_nPaymtType = aPaymt.Type;
            m_aLimits = new PaymtLimits(m_nPaymtType, aPaymt.Class);
            m_vOrderAccts = aPaymt.Model.Accts.GetPaymtAccts(m_nPaymtType);
        }

        /// <summary>
        /// Used when the caller already has the schema and the account list; the limits come from
        /// the given type and the schema's class.
        /// </summary>
        protected PaymtSchemaPanelBase(Model aModel, PaymtSchema aSchema, Acct[] vOrderAccts, PaymtType nPaymtType)
            : base(aModel)
        {
            m_aSchema = aSchema;
            m_nPaymtType = nPaymtType;
            m_aLimits = new PaymtLimits(nPaymtType, aSchema.Class);
            m_vOrderAccts = vOrderAccts;
        }

        /// <summary>
        /// Order constructor: the schema and account list come from the order type, and the initial
        /// limits are built without an account. OnFormFillIn replaces these limits once the
        /// payment's account is known.
        /// </summary>
        protected PaymtSchemaPanelBase(Model aModel, OutboxOrderType nOrderType)
            : base(aModel)
        {
            m_aSchema = aModel.PaymtSchemas.GetOrderSchema(nOrderType);
            m_nOrderType = nOrderType;
            m_aLimits = new PaymtLimits(null, nOrderType);
            m_vOrderAccts = aModel.Accts.GetOrderAccts(nOrderType);
        }
        
        /// <summary>
        /// Exposes the current limits. These can be swapped out after fill-in or an account change,
        /// so callers should not keep the returned object.
        /// </summary>
        internal PaymtLimits Limits
        {
            get
            {
                return m_aLimits;
            }
        }

        protected OutboxOrderType OrderType
        {
            get
            {
                return m_nOrderType;
            }
        }

        /// <summary>
        /// Hook for derived panels. It is called at the end of the account-change handler, after
        /// the limits, balance text and creditor ID have been updated.
        /// </summary>
        protected virtual void OnSelectedAcctChanged()
        {
        }

        /// <summary>
        /// Creates components in schema order. Subheaders become headers, text-only fields become
        /// small text, and every other field is matched on its tag; unknown tags create nothing.
        /// Each component is kept in its own field so later methods can test for null instead of
        /// rereading the schema. This must run before AddPaymtExtraFields, which looks at the
        /// category component and the advanced list built here.
        /// </summary>
        protected void AddPaymtSchemaFields()
        {
            foreach (PaymtSchemaField aField in m_aSchema)
            {
                string sTag = aField.Tag;
                string sLabel = aField.Label;

                FormComponent aComp = null; // Comp that holds Advanced attribute, or null if component doesn't.

                    
                if (aField.IsSubHeader)
                {
                    // Only three subheader tags are remembered. Any other subheader is still added
                    // but is never touched again.
                    aComp = AddHeader(sLabel);

                    switch (sTag)
                    {
                        case "EntryTextSubHeader":
                            m_aEntryTextHeaderComp = aComp;
                            break;

                        case "PaymtPurposeSubHeader":
                            m_aPaymtPurposeHeaderField = aField;
                            m_aPaymtPurposeHeaderComp = aComp;
                            break;

                        case "DateSubHeader":
                            m_aDateHeaderComp = aComp;
                            break;
                    }
                }
                else if (aField.IsText)
                {
                    aComp = AddSmallText(aField.Label);
                }
                else
                {
                    // Some tags share a field. PayeePayerAcctNo and PayeePayerAcctNoESR both set
                    // the account-number component, and Value and Amount both set the amount
                    // component. If a schema lists both tags of a pair, the later one is the one
                    // that fill-in, validation and read-out use.
                    switch (sTag)
                    {
                        case "Acct":
                            m_aAcctSelectorComp = AddAcctSelectorComponent(aField.Label);
                            m_aAcctSelectorComp.Accts = m_vOrderAccts;
                            m_aAcctSelectorComp.Mandatory = true;
                            m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
                            aComp = m_aAcctSelectorComp;
                            break;

                        case "PaymtHeader":
                            m_aPaymtHeaderComp = AddPaymtHeaderComponent(aField.Label);
                            aComp = m_aPaymtHeaderComp;
                            break;

                        // The payee picker goes through _SetupTextBaseComponent rather than
                        // _SetupTextComponent, so it gets no charset or squeeze setting. Its
                        // events tick save-payee on typing and pull in stored payee data on a
                        // pick.
                        case "PayeePayerName":
                            m_aPayeeComp = AddPayeeComponent(aField.Label);
                            _SetupTextBaseComponent(m_aPayeeComp, aField);
                            m_aPayeeComp.TextChanged += PayeeComp_TextChanged;
                            m_aPayeeComp.PayeeSelected += PayeeComp_PayeeSelected;
                            aComp = m_aPayeeComp;
                            break;

                        case "PayeePayerInformationalName":
                            m_aUltimatePayeePayerNameTextComp = _AddTextComponent(aField);
                            aComp = m_aUltimatePayeePayerNameTextComp;
                            break;

                        case "PayeePayerAcctNo":
                            m_aPayeeAcctNoTextComp = _AddTextComponent(aField);
                            aComp = m_aPayeeAcctNoTextComp;
                            break;

                        // In the ESR variant, each text change relabels the amount component with
                        // a currency code; see PayeeAcctNoESR_TextChanged.
                        case "PayeePayerAcctNoESR":
                            m_aPayeeAcctNoTextComp = _AddTextComponent(aField);
                            m_aPayeeAcctNoTextComp.TextChanged += PayeeAcctNoESR_TextChanged;
                            aComp = m_aPayeeAcctNoTextComp;
                            break;
                            
                        // The IBAN component is limited to SEPA. Any text change overwrites BIC
                        // and bank name, and choosing an entry from its helper fills the country,
                        // bank and account fields.
                        case "PayeePayerIBAN":
                            m_aPayeeIBANTextComp = AddIbanComponent(aField.Label);
                            m_aPayeeIBANTextComp.OnlySEPA = true;
                            _SetupTextBaseComponent(m_aPayeeIBANTextComp, aField);
                            m_aPayeeIBANTextComp.TextChanged += PayeeIBAN_TextChanged;
                            m_aPayeeIBANTextComp.IbanHelperSelection += PayeeIBAN_IbanHelperSelection;
                            aComp = m_aPayeeIBANTextComp;
                            break;

                        // The BIC and bank-name components refill themselves from the IBAN when
                        // they lose focus while empty; a value the user typed is left alone.
                        case "PayeePayerBIC":
                            m_aPayeeBICTextComp = _AddTextComponent(aField);
                            m_aPayeeBICTextComp.LostFocus += PayeeBIC_LostFocus;
                            aComp = m_aPayeeBICTextComp;
                            break;

                        case "PayeePayerBankCode":
                            m_aPayeeBankCodeTextComp = _AddTextComponent(aField);
                            aComp = m_aPayeeBankCodeTextComp;
                            break;

                        case "PayeePayerBankName":
                            m_aPayeeBankNameTextComp = _AddTextComponent(aField);
                            m_aPayeeBankNameTextComp.LostFocus += PayeeBankNameTextComp_LostFocus;
                            aComp = m_aPayeeBankNameTextComp;
                            break;

                        // Value builds a debit/credit amount pad and Amount builds a plain one.
                        // Both take mandatory and read-only from the schema, and NonZero is set
                        // only when the field trim is NonZero.
                        case "Value":
                            m_aAmountCalcPadComp = AddDebitCreditCalcPadComponent(aField.Label);
                            m_aAmountCalcPadComp.Mandatory = aField.Mandatory;
                            m_aAmountCalcPadComp.Enabled = !aField.ReadOnly;
                            m_aAmountCalcPadComp.NonZero = (aField.FieldTrim == PaymtSchemaFieldTrim.NonZero);
                            aComp = m_aAmountCalcPadComp;
                            break;

                        case "Amount":
                            m_aAmountCalcPadComp = AddCalcPadComponent(aField.Label);
                            m_aAmountCalcPadComp.Mandatory = aField.Mandatory;
                            m_aAmountCalcPadComp.Enabled = !aField.ReadOnly;
                            m_aAmountCalcPadComp.NonZero = (aField.FieldTrim == PaymtSchemaFieldTrim.NonZero);
                            aComp = m_aAmountCalcPadComp;
                            break;

                        case "Date":
                            m_aDateDateComp = _AddDateComponent(aField);
                            aComp = m_aDateDateComp;
                            break;

                        case "EndToEndId":
                            m_aEndToEndTextComp = _AddTextComponent(aField);
                            aComp = m_aEndToEndTextComp;
                            break;

                        // Both purpose tags record the schema field for the header-label swap.
                        // Only the plain variant reformats the text on focus loss.
                        case "PaymtPurpose":
                            m_aPaymtPurposeTextComp = _AddTextComponent(aField);
                            m_aPaymtPurposeTextComp.LostFocus += Purpose_LostFocus;
                            m_aPaymtPurposeField = aField;
                            aComp = m_aPaymtPurposeTextComp;
                            break;

                        case "PaymtPurposeESR":
                            m_aPaymtPurposeTextComp = _AddTextComponent(aField);
                            m_aPaymtPurposeTextComp.LostFocus += PaymtPurposeESR_LostFocus;
                            m_aPaymtPurposeField = aField;
                            aComp = m_aPaymtPurposeTextComp;
                            break;

                        // The item list depends on m_aLimits, which at this point still holds the
                        // limits from the constructor. _UpdateLimits rebuilds the list after
                        // fill-in.
                        case "PurposeCode":
                            m_aPurposeCodeSelectorComp = _AddSelectorComponent(aField);
                            _SetPurpCdItems();
                            aComp = m_aPurposeCodeSelectorComp;
                            break;

                        // Skipped when categories are switched off or the model has none;
                        // AddPaymtExtraFields may then add a category component of its own.
                        case "Category":
                            if (!ModelOEM.NoCategories && !Model.Categories.IsEmpty)
                            {
                                m_aCategoryComp = AddCategoryComponent(aField.Label);
                                _SetupTextBaseComponent(m_aCategoryComp, aField);
                                aComp = m_aCategoryComp;
                            }
                            break;

                        case "CreditorId":
                            m_aCreditorIDTextComp = _AddTextComponent(aField);
                            m_aCreditorIDTextComp.LostFocus += CreditorId_LostFocus;
                            aComp = m_aCreditorIDTextComp;
                            break;

                        case "MandateId":
                            m_aMandateIDTextComp = _AddTextComponent(aField);
                            aComp = m_aMandateIDTextComp;
                            break;

                        case "MandateDateOfSignature":
                            m_aDateOfSignatureDateComp = _AddDateComponent(aField);
                            aComp = m_aDateOfSignatureDateComp;
                            break;

                        // The sequence type, local instrument, cost bearer, method and instruction
                        // code selectors take parallel description and code arrays. The selected
                        // object is therefore the code string that read-out stores.
                        case "SeqTp":
                            m_aSequenceTypeSelectorComp = _AddSelectorComponent(aField);
                            m_aSequenceTypeSelectorComp.SetItems(
                                SepaSequenceTypeConverter.GetAllDescriptions(),
                                SepaSequenceTypeConverter.GetAllCodes()
                                );
                            aComp = m_aSequenceTypeSelectorComp;
                            break;

                        case "LclInstrmCd":
                            m_aLocalInstrumentSelectorComp = _AddSelectorComponent(aField);
                            m_aLocalInstrumentSelectorComp.SetItems(
                                SepaLocalInstrumentCodeConverter.GetAllDescriptions(),
                                SepaLocalInstrumentCodeConverter.GetAllCodes()
                                );
                            aComp = m_aLocalInstrumentSelectorComp;
                            break;

                        case "PayeePayerAddress":
                            m_aPayeeAddressTextComp = _AddTextComponent(aField);
                            m_aPayeeAddressTextComp.LostFocus += PayeeAddress_LostFocus;
                            aComp = m_aPayeeAddressTextComp;
                            break;

                        // The country and currency selectors hold info objects rather than codes.
                        // That is why fill-in looks them up by code and read-out casts the
                        // selection back.
                        case "PayeePayerCountryCode":
                            m_aPayeeCountrySelectorComp = _AddSelectorComponent(aField);
                            m_aPayeeCountrySelectorComp.SetItems(GetCountryItems(null));
                            m_aPayeeCountrySelectorComp.ItemSelected += PayeeCountry_ItemSelected;
                            aComp = m_aPayeeCountrySelectorComp;
                            break;

                        case "PayeePayerBankAddress":
                            m_aPayeeBankAddressTextComp = _AddTextComponent(aField);
                            m_aPayeeBankAddressTextComp.LostFocus += PayeeBankAddress_LostFocus;
                            aComp = m_aPayeeBankAddressTextComp;
                            break;

                        case "CurrencyCode":
                            m_aCurrencySelectorComp = _AddSelectorComponent(aField);
                            m_aCurrencySelectorComp.SetItems(
                                GetCurrencyItems(AcctCurrencyTypes.Active));
                            m_aCurrencySelectorComp.ItemSelected += Currency_ItemSelected;
                            aComp = m_aCurrencySelectorComp;
                            break;

                        case "CostBearer":
                            m_aCostBearerSelectorComp = _AddSelectorComponent(aField);
                            m_aCostBearerSelectorComp.SetItems(
                                IntRemittCostBearerConverter.GetAllDescriptions(),
                                IntRemittCostBearerConverter.GetAllCodes()
                                );
                            aComp = m_aCostBearerSelectorComp;
                            break;

                        // A null-choice text is set only here, using the converter's description
                        // for null, so this selector offers an explicit empty choice.
                        case "IntRemittMethod":
                            m_aIntRemittMethodSelectorComp = _AddSelectorComponent(aField);
                            m_aIntRemittMethodSelectorComp.NullChoiceText = IntRemittPaymtMethodConverter.GetDescription(null);
                            m_aIntRemittMethodSelectorComp.SetItems(
                                IntRemittPaymtMethodConverter.GetAllDescriptions(),
                                IntRemittPaymtMethodConverter.GetAllCodes()
                                );
                            aComp = m_aIntRemittMethodSelectorComp;
                            break;

                        case "IntRemittInstructionCode":
                            m_aIntRemittInstructionCodeSelectorComp = _AddSelectorComponent(aField);
                            m_aIntRemittInstructionCodeSelectorComp.SetItems(
                                IntRemittInstructionCodeConverter.GetAllDescriptions(),
                                IntRemittInstructionCodeConverter.GetAllCodes()
                                );
                            aComp = m_aIntRemittInstructionCodeSelectorComp;
                            break;

                        case "IntRemittInstructionText":
                            m_aIntRemittInstructionTextComp = _AddTextComponent(aField);
                            aComp = m_aIntRemittInstructionTextComp;
                            break;

                        case "EntryDate":
                            m_aEntryDateDateComp = _AddDateComponent(aField);
                            aComp = m_aEntryDateDateComp;
                            break;

                        case "ValueDate":
                            m_aValueDateDateComp = _AddDateComponent(aField);
                            aComp = m_aValueDateDateComp;
                            break;

                        case "TransactionDate":
                            m_aTransactionDateDateComp = _AddDateComponent(aField);
                            aComp = m_aTransactionDateDateComp;
                            break;

                        // Unlike Category, the analysis date depends only on the categories
                        // switch, not on whether the model has any categories.
                        case "AnalysisDate":
                            if (!ModelOEM.NoCategories)
                            {
                                m_aAnalysisDateComp = _AddDateComponent(aField);
                                aComp = m_aAnalysisDateComp;
                            }
                            break;

                        case "EntryText":
                            m_aEntryTextTextComp = _AddTextComponent(aField);
                            aComp = m_aEntryTextTextComp;
                            break;

                        case "Primanota":
                            m_aPrimanotaTextComp = _AddTextComponent(aField);
                            aComp = m_aPrimanotaTextComp;
                            break;

                        case "OriginatorId":
                            m_aPmtInfIdTextComp = _AddTextComponent(aField);
                            aComp = m_aPmtInfIdTextComp;
                            break;

                        case "BankRef":
                            m_aBankRefTextComp = _AddTextComponent(aField);
                            aComp = m_aBankRefTextComp;
                            break;
                            
                        // Read-only is applied through Enabled, so read-out skips a read-only flag
                        // field.
                        case "Flag":
                            if (!ModelOEM.NoAcctFlags)
                            {
                                m_aFlagSelectorComp = AddFlagSelectorComponent(aField.Label);
                                m_aFlagSelectorComp.Enabled = !aField.ReadOnly;
                                aComp = m_aFlagSelectorComp;
                            }
                            break;
                            
                        case "Notes":
                            m_aNotesTextComp = _AddTextComponent(aField);
                            aComp = m_aNotesTextComp;
                            break;
                    }
                }

                // A null component means the tag was unknown or the field was switched off, and
                // then neither the advanced list nor the name is touched. When the schema name is
                // set, it replaces the component name, which _ErrorWithLabel uses when a component
                // has no label.
                if (aComp != null)
                {
                    if (aField.Advanced)
                        m_vAdvancedComponents.Add(aComp);

                    if (!string.IsNullOrEmpty(aField.Name))
                        aComp.Name = aField.Name;
                }
            }

            // For statement entries, the amount gets the initial focus if it is present,
            // selectable and enabled. Otherwise the notes field gets it under the same conditions.
            // If neither qualifies, no default is set.
            if (m_nPaymtType == PaymtType.StatementEntry)
            {
                // Nostro intrabank transactions should involve at least an amount and a comment

                if (m_aAmountCalcPadComp != null && m_aAmountCalcPadComp.Selectable && m_aAmountCalcPadComp.Enabled)
                {
                    SetDefaultComponent(m_aAmountCalcPadComp);
                }
                else if (m_aNotesTextComp != null && m_aNotesTextComp.Selectable && m_aNotesTextComp.Enabled)
                {
                    SetDefaultComponent(m_aNotesTextComp);
                }
            }
        }

        /// <summary>
        /// Adds components below the schema fields. The three flags say whether anything might
        /// follow: a category is possible when categories are on and the schema had none, and the
        /// save-payee and show-all checkboxes exist only on order forms. When all three are false,
        /// nothing is added, not even the divider.
        /// </summary>
        protected void AddPaymtExtraFields()
        {
            bool bHaveExtraFields = false;
            bHaveExtraFields |= !ModelOEM.NoCategories && (m_aCategoryComp == null);
            bHaveExtraFields |= m_nOrderType != OutboxOrderType.None && !ModelOEM.NoPayees;
            bHaveExtraFields |= m_nOrderType != OutboxOrderType.None && m_vAdvancedComponents.Count > 0;

            if (!bHaveExtraFields)
                return;

            AddDivider();

            // Added only when categories are on, the model has some, and the schema did not
            // already supply a category field.
            if (!ModelOEM.NoCategories && !Model.Categories.IsEmpty && m_aCategoryComp == null)
            {
                m_aCategoryComp = AddCategoryComponent(Txt.Get("PaymtSchemaPanelBase_CategoryLabel"));
            }

            if (m_nOrderType != OutboxOrderType.None)
            {
                if (!ModelOEM.NoPayees)
                {
                    m_aSavePayeeCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("PaymtSchemaPanelBase_SavePayeeCheckbox"));
                }

                if (m_vAdvancedComponents.Count > 0)
                {
                    m_aShowAllFieldsCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("PaymtSchemaPanelBase_ShowAllFieldsCheckBox"));
                    // The checkbox starts from the stored setting and reacts to later clicks at
                    // once. The new state is written back only in OnFormReadOut.
                    m_aShowAllFieldsCheckBox.Checked = m_aSettings.GetBoolValue(SETTING_SHOWADVANCEDFIELDS);
                    m_aShowAllFieldsCheckBox.CheckedChanged += ShowAllFieldsCheckBox_CheckedChanged;
                }
            }
        }

        /// <summary>
        /// Has no effect when the schema had no PayeePayerName field.
        /// </summary>
        protected void SetPayeePayerNameLabel(string sLabel)
        {
            if (m_aPayeeComp != null)
            {
                m_aPayeeComp.Label = sLabel;
            }
        }

        protected CategoryComponent CategoryComponent
        {
            get { return m_aCategoryComp; }
        }

		protected FlagSelectorComponent FlagSelectorComponent
		{
			get { return m_aFlagSelectorComp; }
		}

        /// <summary>
        /// Copies a Paymt into the components. It first settles the account and limits, which later
        /// steps rely on. It then fills every component that exists and marks a statement entry as
        /// read. Finally it fills an empty BIC and bank name from the IBAN, applies advanced-field
        /// visibility and reapplies the limits. A missing account is filled in on the payment
        /// itself, not just in the form.
        /// </summary>
        protected override void OnFormFillIn(object aObject)
        {
            Paymt aPaymt = (Paymt) aObject;
            // Null when the payment is not a statement entry, and all entry-only fields below are
            // then skipped.
            AcctStmtEntry aEntry = aPaymt as AcctStmtEntry;

            //----------------------------

            m_aPayeeSelected = null;

            // Order forms rebuild the limits from the payment's account and the order type. Plain
            // payment forms rebuild them from the payment type and the schema class.
            if (m_nOrderType != OutboxOrderType.None)
            {
                //----------------------------
                // Payment may have incomplete Acct, Currency etc. -> fill in missing data...

                FormTitle = OutboxOrder.GetOrderTypeText(m_nOrderType);

                if (aPaymt.Acct == null)
                {
                    aPaymt.Acct = Model.Accts.ChooseDefaultOrderAcct(m_nOrderType, null);
                }

                // Built after the default account is chosen, so the limits match the account
                // actually shown.
                m_aLimits = new PaymtLimits(aPaymt.Acct, m_nOrderType);
            }
            else
            {
                FormTitle = aPaymt.Caption;

                if (aPaymt.Acct == null)
                {
                    aPaymt.Acct = Model.Accts.ChooseDefaultPaymtAcct(m_nPaymtType, null);
                }

                m_aLimits = new PaymtLimits(m_nPaymtType, m_aSchema.Class);
            }

            //----------------------------

            if (m_aAcctSelectorComp != null)
            {
                // If the account is outside the offered list, or the list is null, the selector is
                // left with only that one account, so the selection below can always find it.
                if (m_vOrderAccts == null || Array.IndexOf(m_vOrderAccts, aPaymt.Acct) < 0)
                {
                    m_aAcctSelectorComp.Accts = new Acct[] { aPaymt.Acct };
                }

                m_aAcctSelectorComp.SelectedAcct = aPaymt.Acct;

                // Non-editable accounts for orders

                switch (m_nOrderType)
                {
                    // On plain payment forms the account can be changed only when the payment
                    // IsLocal. The listed modify and cancel order types always lock it, and all
                    // other order types allow a change.
                    case OutboxOrderType.None:
                        m_aAcctSelectorComp.Enabled = aPaymt.IsLocal;
                        break;

                    case OutboxOrderType.CancelStandingOrder:
                    case OutboxOrderType.SepaModifyStandingOrder:
                    case OutboxOrderType.SepaCancelStandingOrder:
                    case OutboxOrderType.SepaModifyStandingDirDeb:
                    case OutboxOrderType.CancelPostdatedSingRemitt:
                    case OutboxOrderType.SepaCancelStandingDirDeb:
                    case OutboxOrderType.SepaCancelPostdatedSingRemitt:
                    case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
                        m_aAcctSelectorComp.Enabled = false;
                        break;

                    default:
                        m_aAcctSelectorComp.Enabled = true;
                        break;
                }
            }
            
            //----------------------------

            if (m_aPayeeComp != null)
            {
                // Direct-debit orders offer payer entries. Every other case offers payees and
                // internal entries; the two non-default branches produce the same value as the
                // default.
                m_aPayeeComp.Payees = aPaymt.Model.Payees;
                switch (m_nOrderType)
                {
                    case OutboxOrderType.SepaSetupStandingDirDeb:
                    case OutboxOrderType.SepaSingDirDeb:
                        m_aPayeeComp.PayeeTypes = PayeeTypes.Payer;
                        break;

                    case OutboxOrderType.SepaSingRemitt:
                    case OutboxOrderType.SepaSetupStandingOrder:
                    case OutboxOrderType.IntRemitt:
                        m_aPayeeComp.PayeeTypes = PayeeTypes.Payee | PayeeTypes.Internal;
                        break;

                    default:
                        m_aPayeeComp.PayeeTypes = PayeeTypes.Payee | PayeeTypes.Internal;
                        break;
                }

                // Make sure that the picked payee name is displayed and not the ultimate payee name

                if (m_aUltimatePayeePayerNameTextComp == null)
                {
                    // Without a separate ultimate-name field, this component shows the ultimate
                    // name if set and otherwise the payee name. With that field, this component
                    // shows the payee name and the ultimate name goes to its own field.
                    m_aPayeeComp.Text = aPaymt.UltimatePayeePayerName ?? aPaymt.PayeePayerName;
                }
                else
                {
                    m_aPayeeComp.Text = aPaymt.PayeePayerName;
                }
            }
            
            // The ultimate-name field is hidden only when it is both empty and disabled; an
            // editable field stays visible even when empty.
            if (m_aUltimatePayeePayerNameTextComp != null)
            {
                // Hide (mostly) empty informational payee name field

                if (string.IsNullOrEmpty(aPaymt.UltimatePayeePayerName) && !m_aUltimatePayeePayerNameTextComp.Enabled)
                {
                    m_aUltimatePayeePayerNameTextComp.Visible = false;
                }
                else
                {
                    m_aUltimatePayeePayerNameTextComp.Visible = true;
                    m_aUltimatePayeePayerNameTextComp.Text = aPaymt.UltimatePayeePayerName;
                }
            }
            
            //----------------------------

            if (m_aPaymtHeaderComp != null)
            {
                // The header shows the ultimate name when there is one and falls back to the payee
                // name.
                m_aPaymtHeaderComp.PayeeName = aPaymt.UltimatePayeePayerName ?? aPaymt.PayeePayerName;
            }

            if (m_aPayeeAcctNoTextComp != null)
            {
                string sAcctNo = aPaymt.PayeePayerAcctNo;

                // A valid IBAN stored as the account number is shown formatted; any other value is
                // shown as stored.
                if (SepaIBAN.IsValid(sAcctNo))
                {
                    sAcctNo = SepaIBAN.Format(sAcctNo);
                }

                m_aPayeeAcctNoTextComp.Text = sAcctNo;
            }

            // A stored IBAN is shown directly. Otherwise an IBAN is derived from the bank code and
            // account number with country "DE", and the BIC that comes back is not used here.
            if (m_aPayeeIBANTextComp != null)
            {
                if (SepaIBAN.IsValid(aPaymt.PayeePayerAcctNo))
                {
                    m_aPayeeIBANTextComp.Text = aPaymt.PayeePayerAcctNo;
                }
                else
                {
                    string sIBAN;
                    string sBIC;
                    Model.DetermineIBAN("DE", aPaymt.PayeePayerBankCode, aPaymt.PayeePayerAcctNo, out sIBAN, out sBIC);
                    m_aPayeeIBANTextComp.Text = sIBAN;
                }
            }

            // The BIC comes from the stored bank code if that is a valid BIC, else from a valid
            // IBAN, else it is left empty. An empty field may still be filled from the IBAN field
            // by the _AutoBankInfo call at the end.
            if (m_aPayeeBICTextComp != null)
            {
                if (SepaBIC.IsValid(aPaymt.PayeePayerBankCode))
                {
                    m_aPayeeBICTextComp.Text = aPaymt.PayeePayerBankCode;
                }
                else if (SepaIBAN.IsValid(aPaymt.PayeePayerAcctNo))
                {
                    m_aPayeeBICTextComp.Text = Model.DetermineBIC(aPaymt.PayeePayerAcctNo);
                }
                else
                {
                    m_aPayeeBICTextComp.Text = null;
                }
            }

            if (m_aPayeeBankCodeTextComp != null)
            {
                m_aPayeeBankCodeTextComp.Text = aPaymt.PayeePayerBankCode;
            }

            if (m_aPayeeBankNameTextComp != null)
            {
                m_aPayeeBankNameTextComp.Text = aPaymt.PayeePayerBankName;
            }

            //----------------------------

            if (m_aAmountCalcPadComp != null)
            {
                m_aAmountCalcPadComp.Debit = aPaymt.Debit;
                m_aAmountCalcPadComp.Amount = aPaymt.Amount;
                m_aAmountCalcPadComp.Decimals = aPaymt.CurrencyDecimals;

                // For SepaModifyStandingOrder the currency symbol is left as it is.
                if (m_nOrderType != OutboxOrderType.SepaModifyStandingOrder)
                {
                    m_aAmountCalcPadComp.CurrencySymbol = ModelRegionInfo.GetCurrencySymbol(aPaymt.CurrencyCode);
                }

                // Needs the account selector and FormObject, so it runs after the account has been
                // settled above.
                _SetBalanceText();
            }

            if (m_aPaymtHeaderComp != null)
            {
                m_aPaymtHeaderComp.Value = aPaymt.DecValue;
                m_aPaymtHeaderComp.Currency = aPaymt.CurrencyCode;
            }

            if (m_aDateDateComp != null)
            {
                m_aDateDateComp.Date = aPaymt.ScheduledDate.ToDateTime();
            }

            if (m_aPaymtHeaderComp != null)
            {
                m_aPaymtHeaderComp.Date = aPaymt.Date.ToDateTime();
            }

            if (m_aPaymtHeaderComp != null)
            {
                // When both the ultimate and the payee name are set, the payee name becomes the
                // first header line ahead of the purpose lines. For example, ultimate name "A",
                // payee name "B" and purpose lines "x", "y" give header lines B, x, y, while the
                // header name shows A.
                List<string> vPaymtPurpose = new List<string>();

                if (aPaymt.UltimatePayeePayerName != null && aPaymt.PayeePayerName != null)
                    vPaymtPurpose.Add(aPaymt.PayeePayerName); // Informational creditor to debitor name

                vPaymtPurpose.AddRange(aPaymt.PaymtPurpose.ToArray());

                m_aPaymtHeaderComp.TextLines = vPaymtPurpose.ToArray();
            }

            if (m_aEndToEndTextComp != null)
            {
                m_aEndToEndTextComp.Text = aPaymt.EndToEndId;
            }

            if (m_aPaymtPurposeTextComp != null)
            {
                // With a one-line limit the purpose lines are joined with spaces, so "Invoice" and
                // "42" become "Invoice 42". Otherwise the lines are shown through ToString.
                if (m_aLimits.MaxPurposeLines == 1)
                {
                    m_aPaymtPurposeTextComp.Text = aPaymt.PaymtPurpose.Join(" ");
                }
                else
                {
                    m_aPaymtPurposeTextComp.Text = aPaymt.PaymtPurpose.ToString();
                }
            }

            if (m_aPurposeCodeSelectorComp != null)
            {
                string sPurposeCode = aPaymt.PurposeCode;

                // A stored code that the current limits do not list is added with the code as its
                // own description. The selection below can then still show it instead of losing
                // it.
                if (!string.IsNullOrEmpty(sPurposeCode) && m_aPurposeCodeSelectorComp.FindObject(sPurposeCode) < 0)
                {
                    m_aPurposeCodeSelectorComp.AddItem(sPurposeCode, sPurposeCode);
                }

                m_aPurposeCodeSelectorComp.SelectedObject = sPurposeCode;
            }

            if (m_aCategoryComp != null)
            {
                string sUserCategory = aPaymt.UserCategory;
				string sCategoryHint = null;

				// Always show EasyCash, to cover pseudocategory redirection
				PseudoCategories nPseudoCategories = PseudoCategories.Omit;

				// Statement entries may suggest a category. When one does, the Auto pseudocategory
				// is included along with the hint so the list can offer it.
				if (aEntry != null)
				{
					sCategoryHint = aEntry.SuggestCategory();
                        
					if (sCategoryHint != null)
					{
						nPseudoCategories |= PseudoCategories.Auto;
					}
				}

                // If Model.Categories is null, the category list is set to null and only the text
                // is filled.
                m_aCategoryComp.Categories = Model.Categories?.GetCategories(nPseudoCategories, sCategoryHint, false);
                m_aCategoryComp.Text = sUserCategory;
            }

            // A stored creditor ID wins. Without one, an enabled field on a non-statement payment
            // with an account takes the ID from the account currently selected in the selector,
            // not from aPaymt.Acct. Without a selector, nothing is filled.
            if (m_aCreditorIDTextComp != null)
            {
                if (aPaymt.CreditorId != null)
                {
                    m_aCreditorIDTextComp.Text = aPaymt.CreditorId;
                }
                else if (m_aCreditorIDTextComp.Enabled && aPaymt.Type != PaymtType.StatementEntry && aPaymt.Acct != null)
                {
                    // Creditor ID is required in order to send out SCT, so fill it in

                    Acct aAcct = m_aAcctSelectorComp?.SelectedAcct;

                    if (aAcct != null)
                    {
                        m_aCreditorIDTextComp.Text = aAcct.CreditorID;
                    }
                }
            }

            if (m_aMandateIDTextComp != null)
            {
                m_aMandateIDTextComp.Text = aPaymt.MandateId;
            }

            if (m_aDateOfSignatureDateComp != null)
            {
                m_aDateOfSignatureDateComp.Date = aPaymt.MandateDateOfSignature.ToDateTime();
            }

            if (m_aSequenceTypeSelectorComp != null)
            {
                // Index 0 is selected first so the selector does not stay empty when the payment
                // has no sequence type.
                m_aSequenceTypeSelectorComp.SelectedIndex = 0;

                if (aPaymt.SequenceType != null)
                {
                    m_aSequenceTypeSelectorComp.SelectedObject = aPaymt.SequenceType;
                }
            }

            if (m_aLocalInstrumentSelectorComp != null)
            {
                // "CORE" is the selection when the payment has no local instrument code;
                // _SelectPayee uses the same default.
                m_aLocalInstrumentSelectorComp.SelectedObject = aPaymt.LocalInstrumentCode ?? "CORE";
            }

            if (m_aPayeeAddressTextComp != null)
            {
                m_aPayeeAddressTextComp.Text = aPaymt.PayeePayerAddress;
            }

            if (m_aPayeeCountrySelectorComp != null)
            {
                m_aPayeeCountrySelectorComp.SelectedObject = ModelRegionInfo.FindCountry(aPaymt.PayeePayerCountryCode);
            }

            if (m_aPayeeBankAddressTextComp != null)
            {
                m_aPayeeBankAddressTextComp.Text = aPaymt.PayeePayerBankAddress;
            }

            if (m_aCurrencySelectorComp != null)
            {
                m_aCurrencySelectorComp.SelectedObject = ModelRegionInfo.FindCurrency(aPaymt.CurrencyCode);
            }

            if (m_aCostBearerSelectorComp != null)
            {
                m_aCostBearerSelectorComp.SelectedObject = aPaymt.CostBearerCode;
            }

            if (m_aIntRemittMethodSelectorComp != null)
            {
                m_aIntRemittMethodSelectorComp.SelectedObject = aPaymt.IntRemittMethod;
            }

            if (m_aIntRemittInstructionCodeSelectorComp != null)
            {
                // The instruction-code selector shows the payment's PurposeCode, the same property
                // the purpose-code selector uses, and read-out writes back to it the same way.
                m_aIntRemittInstructionCodeSelectorComp.SelectedObject = aPaymt.PurposeCode;
            }

            if (m_aIntRemittInstructionTextComp != null)
            {
                m_aIntRemittInstructionTextComp.Text = aPaymt.IntRemittInstruction;
            }

            if (m_aPmtInfIdTextComp != null)
            {
                m_aPmtInfIdTextComp.Text = aPaymt.PmtInfId;
            }

            if (aEntry != null)
            {
                if (m_aEntryDateDateComp != null)
                {
                    m_aEntryDateDateComp.Date = aEntry.EntryDate.ToDateTime();
                }

                if (m_aValueDateDateComp != null)
                {
                    m_aValueDateDateComp.Date = aEntry.ValueDate.ToDateTime();
                }

                // Transaction and analysis dates are assigned directly, without the SwiftDate
                // conversion used for the entry and value dates.
                if (m_aTransactionDateDateComp != null)
                {
                    m_aTransactionDateDateComp.Date = aEntry.TransactionDate;
                }

                if (m_aAnalysisDateComp != null)
                {
                    m_aAnalysisDateComp.Date = aEntry.AnalysisDate;
                }

                // When the entry text is empty, the transaction text is used instead. The result
                // both labels the entry-text subheader and fills the entry-text field.
                string sTransactionText = aEntry.EntryText;

                if (string.IsNullOrEmpty(sTransactionText))
                {
                    sTransactionText = aEntry.TransactionText;
                }

                if (m_aEntryTextHeaderComp != null)
                {
                    m_aEntryTextHeaderComp.Label = sTransactionText;
                }

                if (m_aEntryTextTextComp != null)
                {
                    m_aEntryTextTextComp.Text = sTransactionText;
                }

                if (m_aPrimanotaTextComp != null)
                {
                    m_aPrimanotaTextComp.Text = aEntry.Primanota;
                }

                if (m_aBankRefTextComp != null)
                {
                    m_aBankRefTextComp.Text = aEntry.BankRef;
                }

				if (m_aFlagSelectorComp != null)
				{
					m_aFlagSelectorComp.SelectedFlag = aEntry.Flag;
				}

                if (m_aNotesTextComp != null)
                {
                    m_aNotesTextComp.Text = aEntry.Notes;
                }

                // Entry loses 'unread' status after user reads it

                aEntry.BeginUpdate();
                // Opening the entry in the form marks it read, inside BeginUpdate/EndUpdate, even
                // if the form is later cancelled.
                aEntry.ReadStatus = true;
                aEntry.EndUpdate();
            }

            // Auto flags fill BIC and bank name only when they are still empty after the steps
            // above, so stored values are kept.
            _AutoBankInfo(AutoBankInfoFlags.AutoBIC | AutoBankInfoFlags.AutoBankName);
            _UpdateAdvancedVisibility();
            _UpdateLimits();
        }

        /// <summary>
        /// Checks enabled components one at a time and returns the first error, prefixed with the
        /// component's label or name, or null when everything passes. Each later check runs only
        /// while sError is still null, so at most one message comes back. Most checks delegate to
        /// m_aLimits, whose ErrorText supplies the message when a Validate method returns false.
        /// </summary>
        protected override string OnFormValidate(object aObject)
        {
            string sError = null;
            bool bValid;

            //----------------------------

            if (m_aPayeeComp != null && m_aPayeeComp.Enabled)
            {
                if (! (bValid = m_aLimits.ValidatePayeeName(m_aPayeeComp.Text, m_aPayeeComp.Mandatory)))
                {
                    sError = _ErrorWithLabel(m_aPayeeComp, m_aLimits.ErrorText);
                }
            }

            if (sError == null && m_aPayeeAcctNoTextComp != null && m_aPayeeAcctNoTextComp.Enabled)
            {
                if (! (bValid = m_aLimits.ValidateAcctNo(m_aPayeeAcctNoTextComp.Text, m_aPayeeAcctNoTextComp.Mandatory)))
                {
                    sError = _ErrorWithLabel(m_aPayeeAcctNoTextComp, m_aLimits.ErrorText);
                }
            }

            if (sError == null && m_aPayeeIBANTextComp != null && m_aPayeeIBANTextComp.Enabled)
            {
                if (! (bValid = m_aLimits.ValidateIBAN(m_aPayeeIBANTextComp.Text, m_aPayeeIBANTextComp.Mandatory)))
                {
                    sError = _ErrorWithLabel(m_aPayeeIBANTextComp, m_aLimits.ErrorText);
                }
            }
            
            if (sError == null && m_aPayeeBICTextComp != null && m_aPayeeBICTextComp.Enabled)
            {
                if (! (bValid = m_aLimits.ValidateBIC(m_aPayeeBICTextComp.Text, m_aPayeeBICTextComp.Mandatory)))
                {
                    sError = _ErrorWithLabel(m_aPayeeBICTextComp, m_aLimits.ErrorText);
                }
            }

            if (sError == null && m_aPayeeBankCodeTextComp != null && m_aPayeeBankCodeTextComp.Enabled)
            {
                if (! (bValid = m_aLimits.ValidateBankCode(m_aPayeeBankCodeTextComp.Text, m_aPayeeBankCodeTextComp.Mandatory)))
                {
                    sError = _ErrorWithLabel(m_aPayeeBankCodeTextComp, m_aLimits.ErrorText);
                }
            }
            
            if (sError == null && m_aAmountCalcPadComp != null && m_aAmountCalcPadComp.Enabled)
            {
                decimal nAmount = m_aAmountCalcPadComp.Amount;
                string sCurrencyCode = _GetCurrencyCode();

				// The currency used for the decimals check comes from _GetCurrencyCode: the
				// currency selector first, then the selected account, then the regional default.
				// For example, with a two-decimal currency, ValidateAmount receives the amount
				// together with 2.
				if (! (bValid = m_aLimits.ValidateAmount(nAmount, ModelRegionInfo.GetCurrencyDecimals(sCurrencyCode))))
				{
					sError = _ErrorWithLabel(m_aAmountCalcPadComp, m_aLimits.ErrorText);
				}
			}
			
            if (sError == null && m_aPaymtPurposeTextComp != null && m_aPaymtPurposeTextComp.Enabled)
            {
                if (! (bValid = m_aLimits.ValidatePurpose(m_aPaymtPurposeTextComp.Text)))
                {
                    sError = _ErrorWithLabel(m_aPaymtPurposeTextComp, m_aLimits.ErrorText);
                }
            }

            if (sError == null && m_aCreditorIDTextComp != null && m_aCreditorIDTextComp.Enabled)
            {
                // Capture normalises the text first. A null result skips the check, so an empty
                // creditor ID is not reported here.
                string sCreditorID = SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);

                if (sCreditorID != null)
                {
                    if (! (bValid = SepaCreditorID.IsValid(sCreditorID)))
                    {
                        sError = _ErrorWithLabel(m_aCreditorIDTextComp, Txt.Get("PaymtSchemaPanelBase_BadCreditorID"));
                    }
                }
            }

            if (sError == null && m_aMandateIDTextComp != null && m_aMandateIDTextComp.Enabled)
            {
                // The mandate ID is squeezed first and checked only if something is left.
                string sMandateID = Model.Squeeze(m_aMandateIDTextComp.Text);

                if (sMandateID != null)
                {
                    if (! (bValid = SepaUtil.CheckCharset(sMandateID)))
                    {
                        sError = _ErrorWithLabel(m_aMandateIDTextComp, Txt.Get("PaymtSchemaPanelBase_BadMandateIDCharset"));
                    }
                }
            }

            if (sError == null && m_aDateDateComp != null)
            {
                DateTime dScheduledDate = m_aDateDateComp.Date;

                // A date equal to DateTime.MinValue counts as not set and is skipped. The local
                // instrument and sequence type are passed as the selected code strings, or as null
                // when those selectors do not exist, so the limits can take them into account.
                // Unlike most checks here, this one does not look at Enabled.
                if (dScheduledDate > DateTime.MinValue)
                {
                    sError = m_aLimits.ValidateSepaScheduleDate(dScheduledDate, (string)m_aLocalInstrumentSelectorComp?.SelectedObject, (string)m_aSequenceTypeSelectorComp?.SelectedObject);

                    if (sError != null)
                    {
                        sError = _ErrorWithLabel(m_aDateDateComp, sError);
                    }
                }
            }

            // The payee address is checked first; the bank address is checked only when the payee
            // address check did not fail.
            if (sError == null && m_aPayeeAddressTextComp != null && m_aPayeeAddressTextComp.Enabled && ! m_aLimits.ValidateAddress(m_aPayeeAddressTextComp.Text))
            {
                sError = _ErrorWithLabel(m_aPayeeAddressTextComp, m_aLimits.ErrorText);
            }
            else if (sError == null && m_aPayeeBankAddressTextComp != null && m_aPayeeBankAddressTextComp.Enabled && ! m_aLimits.ValidateAddress(m_aPayeeBankAddressTextComp.Text))
            {
                sError = _ErrorWithLabel(m_aPayeeBankAddressTextComp, m_aLimits.ErrorText);
            }

            return sError;
        }

        /// <summary>
        /// Writes enabled components back into the Paymt inside one BeginUpdate/EndUpdate pair.
        /// Disabled components, including read-only schema fields, leave their properties
        /// unchanged. After EndUpdate it persists the show-all setting and, if the box is ticked,
        /// saves the payee.
        /// </summary>
        protected override void OnFormReadOut(object aObject)
        {
            Paymt aPaymt = (Paymt)aObject;

            aPaymt.BeginUpdate();

            //----------------------------
            // Re-assign orphaned payment to selected account

            if (m_aAcctSelectorComp != null)
            {
                Acct aAcct = m_aAcctSelectorComp.SelectedAcct;

                // A payment that is already in a collection is moved: it is removed from its
                // current parent, given the new account, and added to that account's collection
                // for its type. A payment with no parent just gets the new account.
                if (aPaymt.Acct != aAcct)
                {
                    if (aPaymt.Parent != null)
                    {
                        aPaymt.Remove();
                        aPaymt.Acct = aAcct;

                        PaymtsCollection aCollection = aAcct.GetPaymtsCollection(aPaymt.Type);
                        aCollection.Add(aPaymt);
                    }
                    else
                    {
                        aPaymt.Acct = aAcct;
                    }
                }
            }

            //----------------------------

            if (m_aPayeeComp != null && m_aPayeeComp.Enabled)
            {
                aPaymt.PayeePayerName = m_aPayeeComp.Text;
            }

            if (m_aPayeeAddressTextComp != null && m_aPayeeAddressTextComp.Enabled)
            {
                aPaymt.PayeePayerAddress = m_aLimits.FormatAddress(m_aPayeeAddressTextComp.Text);
            }

            if (m_aUltimatePayeePayerNameTextComp != null && m_aUltimatePayeePayerNameTextComp.Enabled)
            {
                aPaymt.UltimatePayeePayerName = m_aUltimatePayeePayerNameTextComp.Text;
            }

            // The country code assignments below run in a fixed order, and each overwrites the
            // previous one. The account number and bank code set "DE", a valid IBAN or BIC sets
            // its own country, and an enabled country selector has the last word. For example, an
            // enabled bank-code field written after a valid IBAN sets the country back to "DE".
            if (m_aPayeeAcctNoTextComp != null && m_aPayeeAcctNoTextComp.Enabled)
            {
                aPaymt.PayeePayerAcctNo = m_aPayeeAcctNoTextComp.Text;
                aPaymt.PayeePayerCountryCode = "DE";
            }

            // The IBAN goes through Capture and is stored in the same PayeePayerAcctNo property as
            // the plain account number. If both components are enabled, the IBAN wins because it
            // is written second.
            if (m_aPayeeIBANTextComp != null && m_aPayeeIBANTextComp.Enabled)
            {
                string sIBAN = SepaIBAN.Capture(m_aPayeeIBANTextComp.Text);

                aPaymt.PayeePayerAcctNo = sIBAN;

                if (SepaIBAN.IsValid(sIBAN))
                {
                    aPaymt.PayeePayerCountryCode = SepaIBAN.GetCountryCode(sIBAN);
                }
            }

            if (m_aPayeeBankCodeTextComp != null && m_aPayeeBankCodeTextComp.Enabled)
            {
                aPaymt.PayeePayerBankCode = m_aPayeeBankCodeTextComp.Text;
                aPaymt.PayeePayerCountryCode = "DE";
            }

            // In the same way, the BIC goes into PayeePayerBankCode and overwrites a plain bank
            // code written just above.
            if (m_aPayeeBICTextComp != null && m_aPayeeBICTextComp.Enabled)
            {
                string sBIC = SepaBIC.Capture(m_aPayeeBICTextComp.Text);

                aPaymt.PayeePayerBankCode = sBIC;

                if (SepaBIC.IsValid(sBIC))
                {
                    aPaymt.PayeePayerCountryCode = SepaBIC.GetCountryCode(sBIC);
                }
            }

            if (m_aPayeeBankNameTextComp != null && m_aPayeeBankNameTextComp.Enabled)
            {
                aPaymt.PayeePayerBankName = m_aPayeeBankNameTextComp.Text;
            }

            //----------------------------

            if (m_aAmountCalcPadComp != null && m_aAmountCalcPadComp.Enabled)
            {
                aPaymt.Debit = m_aAmountCalcPadComp.Debit;
                aPaymt.Amount = m_aAmountCalcPadComp.Amount;

                // Without a currency selector, plain payments take the selected account's currency
                // and SepaModifyStandingOrder takes the amount component's label text. Other order
                // types keep their currency. PayeeAcctNoESR_TextChanged is one place that writes
                // currency codes into that label.
                if (m_aCurrencySelectorComp == null)
                {
                    switch (m_nOrderType)
                    {
                        case OutboxOrderType.None:
                            if (m_aAcctSelectorComp != null && m_aAcctSelectorComp.SelectedAcct != null)
                            {
                                aPaymt.CurrencyCode = m_aAcctSelectorComp.SelectedAcct.CurrencyCode;
                            }
                            break;

                        case OutboxOrderType.SepaModifyStandingOrder:
                            aPaymt.CurrencyCode = m_aAmountCalcPadComp.Label;
                            break;
                    }
                }
            }

            if (m_aDateDateComp != null && m_aDateDateComp.Enabled)
            {
                // The scheduled date is written even when it is DateTime.MinValue, which
                // validation treats as not set.
                aPaymt.ScheduledDate = new SwiftDate(m_aDateDateComp.Date);
            }

            if (m_aEndToEndTextComp != null && m_aEndToEndTextComp.Enabled)
            {
                aPaymt.EndToEndId = m_aEndToEndTextComp.Text;
            }

            if (m_aPaymtPurposeTextComp != null && m_aPaymtPurposeTextComp.Enabled)
            {
                // Stored in the shape FormatPurpose produces under the current limits, which is
                // the same shape Purpose_LostFocus shows.
                aPaymt.PaymtPurpose = m_aLimits.FormatPurpose(m_aPaymtPurposeTextComp.Text);
            }
            
            if (m_aPurposeCodeSelectorComp != null && m_aPurposeCodeSelectorComp.Enabled)
            {
                aPaymt.PurposeCode = (string) m_aPurposeCodeSelectorComp.SelectedObject;
            }

            if (m_aCategoryComp != null && m_aCategoryComp.Enabled)
            {
                aPaymt.UserCategory = m_aCategoryComp.Text;
            }

            if (m_aCreditorIDTextComp != null && m_aCreditorIDTextComp.Enabled)
            {
                string sCreditorID = SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);

                aPaymt.CreditorId = sCreditorID;

                // A non-empty creditor ID is also written onto the selected account, where fill-in
                // and the account-change handler read it to prefill the field.
                if (!string.IsNullOrEmpty(sCreditorID) && m_aAcctSelectorComp != null && m_aAcctSelectorComp.SelectedAcct != null)
                {
                    m_aAcctSelectorComp.SelectedAcct.BeginUpdate();
                    m_aAcctSelectorComp.SelectedAcct.CreditorID = sCreditorID;
                    m_aAcctSelectorComp.SelectedAcct.EndUpdate();
                }
            }

            if (m_aMandateIDTextComp != null && m_aMandateIDTextComp.Enabled)
            {
                aPaymt.MandateId = m_aMandateIDTextComp.Text;
            }

            if (m_aDateOfSignatureDateComp != null && m_aDateOfSignatureDateComp.Enabled)
            {
                aPaymt.MandateDateOfSignature = new SwiftDate(m_aDateOfSignatureDateComp.Date);
            }

            if (m_aSequenceTypeSelectorComp != null && m_aSequenceTypeSelectorComp.Enabled)
            {
                // Selectors built from converter code arrays store the selected code string
                // directly.
                aPaymt.SequenceType = (string) m_aSequenceTypeSelectorComp.SelectedObject;
            }

            if (m_aLocalInstrumentSelectorComp != null && m_aLocalInstrumentSelectorComp.Enabled)
            {
                aPaymt.LocalInstrumentCode = (string) m_aLocalInstrumentSelectorComp.SelectedObject;
            }

            if (m_aPayeeCountrySelectorComp != null && m_aPayeeCountrySelectorComp.Enabled)
            {
                AcctCountryInfo aCountry = (AcctCountryInfo) m_aPayeeCountrySelectorComp.SelectedObject;
                aPaymt.PayeePayerCountryCode = aCountry.Code;
            }
            
            if (m_aPayeeBankAddressTextComp != null && m_aPayeeBankAddressTextComp.Enabled)
            {
                aPaymt.PayeePayerBankAddress = m_aLimits.FormatAddress(m_aPayeeBankAddressTextComp.Text);
            }

            // Runs after the amount block, so a selected currency overrides the account currency
            // set there.
            if (m_aCurrencySelectorComp != null && m_aCurrencySelectorComp.Enabled)
            {
                AcctCurrencyInfo aCurrency = (AcctCurrencyInfo) m_aCurrencySelectorComp.SelectedObject;
                aPaymt.CurrencyCode = aCurrency.Code;
            }

            if (m_aCostBearerSelectorComp != null && m_aCostBearerSelectorComp.Enabled)
            {
                string sCostBearerCode = (string) m_aCostBearerSelectorComp.SelectedObject;
                aPaymt.CostBearerCode = sCostBearerCode;
            }

            if (m_aIntRemittMethodSelectorComp != null && m_aIntRemittMethodSelectorComp.Enabled)
            {
                aPaymt.IntRemittMethod = (string) m_aIntRemittMethodSelectorComp.SelectedObject;
            }
            
            if (m_aIntRemittInstructionCodeSelectorComp != null && m_aIntRemittInstructionCodeSelectorComp.Enabled)
            {
                // Written after the purpose-code selector, so with both enabled the instruction
                // code is what remains in PurposeCode.
                aPaymt.PurposeCode = (string) m_aIntRemittInstructionCodeSelectorComp.SelectedObject;
            }

            if (m_aIntRemittInstructionTextComp != null && m_aIntRemittInstructionTextComp.Enabled)
            {
                aPaymt.IntRemittInstruction = m_aIntRemittInstructionTextComp.Text;
            }
            
            if (m_aPmtInfIdTextComp != null && m_aPmtInfIdTextComp.Enabled)
            {
                aPaymt.PmtInfId = m_aPmtInfIdTextComp.Text;
            }

            AcctStmtEntry aEntry = aPaymt as AcctStmtEntry;

            if (aEntry != null)
            {
                if (m_aEntryDateDateComp != null && m_aEntryDateDateComp.Enabled)
                {
                    aEntry.EntryDate = new SwiftDate(m_aEntryDateDateComp.Date);
                }

                if (m_aValueDateDateComp != null && m_aValueDateDateComp.Enabled)
                {
                    aEntry.ValueDate = new SwiftDate(m_aValueDateDateComp.Date);
                }

                if (m_aTransactionDateDateComp != null && m_aTransactionDateDateComp.Enabled)
                {
                    aEntry.TransactionDate = m_aTransactionDateDateComp.Date;
                }

                if (m_aAnalysisDateComp != null && m_aAnalysisDateComp.Enabled)
                {
                    aEntry.AnalysisDate = m_aAnalysisDateComp.Date;
                }
                
                if (m_aEntryTextTextComp != null && m_aEntryTextTextComp.Enabled)
                {
                    aEntry.EntryText = m_aEntryTextTextComp.Text;
                }

                if (m_aPrimanotaTextComp != null && m_aPrimanotaTextComp.Enabled)
                {
                    aEntry.Primanota = m_aPrimanotaTextComp.Text;
                }

                if (m_aBankRefTextComp != null && m_aBankRefTextComp.Enabled)
                {
                    aEntry.BankRef = m_aBankRefTextComp.Text;
                }

				if (m_aFlagSelectorComp != null && m_aFlagSelectorComp.Enabled)
				{
					aEntry.Flag = m_aFlagSelectorComp.SelectedFlag;
				}

                if (m_aNotesTextComp != null && m_aNotesTextComp.Enabled)
                {
                    aEntry.Notes = m_aNotesTextComp.Text;
                }
            }

            aPaymt.EndUpdate();

            //----------------------------
            // Persist settings

            if (m_aShowAllFieldsCheckBox != null)
            {
                // Stored only when the checkbox exists, which means on order forms that have
                // advanced fields.
                m_aSettings.SetBoolValue(SETTING_SHOWADVANCEDFIELDS, m_aShowAllFieldsCheckBox.Checked);
            }

            //----------------------------

            if (m_aSavePayeeCheckBox != null && m_aSavePayeeCheckBox.Checked)
            {
                // The payee type follows the order type: transfer-like orders save a payee, direct
                // debits save a payer, and every other order type saves with PayeeTypes.None. The
                // save uses the payment after all fields have been written.
                PayeeTypes nPayeeType = PayeeTypes.None;

                switch (m_nOrderType)
                {
                    case OutboxOrderType.SepaSingRemitt:
                    case OutboxOrderType.SepaSetupStandingOrder:
                    case OutboxOrderType.IntRemitt:
                        nPayeeType = PayeeTypes.Payee;
                        break;

                    case OutboxOrderType.SepaSetupStandingDirDeb:
                    case OutboxOrderType.SepaSingDirDeb:
                        nPayeeType = PayeeTypes.Payer;
                        break;
                }

                Model.Payees?.AddPayeeFromPaymt(aPaymt, nPayeeType, true);
            }
        }

        /// <summary>
        /// Drops the form's references to components and schema fields and empties the advanced
        /// list before the base class tears down the form.
        /// </summary>
        protected override void OnFormDestroy()
        {
            m_vAdvancedComponents.Clear();

            m_aEntryTextHeaderComp = null;

            m_aPaymtPurposeHeaderField = null;
            m_aPaymtPurposeField = null;

            m_aAcctSelectorComp = null;

            m_aPayeeComp = null;
            m_aUltimatePayeePayerNameTextComp = null;
            m_aPayeeAcctNoTextComp = null;
            m_aPayeeIBANTextComp = null;
            m_aPayeeBICTextComp = null;
            m_aPayeeBankCodeTextComp = null;
            m_aPayeeBankNameTextComp = null;
            m_aAmountCalcPadComp = null;

            m_aPaymtPurposeHeaderComp = null;
            m_aEndToEndTextComp = null;
            m_aPaymtPurposeTextComp = null;
            m_aPurposeCodeSelectorComp = null;

            m_aDateHeaderComp = null;
            m_aDateDateComp = null;
            m_aCreditorIDTextComp = null;
            m_aMandateIDTextComp = null;
            m_aDateOfSignatureDateComp = null;
            m_aSequenceTypeSelectorComp = null;
            m_aLocalInstrumentSelectorComp = null;
            m_aPayeeAddressTextComp = null;
            m_aPayeeCountrySelectorComp = null;
            m_aPayeeBankAddressTextComp = null;
            m_aCurrencySelectorComp = null;
            m_aCostBearerSelectorComp = null;
            m_aIntRemittMethodSelectorComp = null;
            m_aIntRemittInstructionCodeSelectorComp = null;
            m_aIntRemittInstructionTextComp = null;

            m_aEntryDateDateComp = null;
            m_aValueDateDateComp = null;
            m_aTransactionDateDateComp = null;
            m_aAnalysisDateComp = null;
            m_aEntryTextTextComp = null;
            m_aPrimanotaTextComp = null;
            m_aPmtInfIdTextComp = null;
            m_aBankRefTextComp = null;
            m_aFlagSelectorComp = null;
            m_aNotesTextComp = null;

            m_aSavePayeeCheckBox = null;
            m_aCategoryComp = null;
            m_aShowAllFieldsCheckBox = null;

            base.OnFormDestroy();
        }
        
        /// <summary>
        /// Maps the schema charset and case to an input mode. A charset of exactly "0123456789"
        /// gives Digits regardless of case. Otherwise the case decides, and a case value outside
        /// the three listed ones leaves Any.
        /// </summary>
        private static FormTextInputMode _DeriveInputMode(PaymtSchemaField aField)
        {
            FormTextInputMode nMode = FormTextInputMode.Any;

            if (aField.Charset == "0123456789")
            {
                nMode = FormTextInputMode.Digits;
            }
            else
            {
                switch (aField.Case)
                {
                    case PaymtSchemaFieldCase.LowerCase:
                        nMode = FormTextInputMode.LowerCase;
                        break;

                    case PaymtSchemaFieldCase.UpperCase:
                        nMode = FormTextInputMode.UpperCase;
                        break;

                    case PaymtSchemaFieldCase.Normal:
                        nMode = FormTextInputMode.AnyCase;
                        break;
                }
            }

            return nMode;
        }

        /// <summary>
        /// Common setup for any text-based component. The schema field is stored in Tag, and
        /// read-only fields are disabled, which keeps them out of read-out and most validation
        /// checks.
        /// </summary>
        private static void _SetupTextBaseComponent(FormTextBaseComponent aTextComp, PaymtSchemaField aField)
        {
            aTextComp.Tag = aField;
            aTextComp.Enabled = !aField.ReadOnly;
            aTextComp.MinLength = aField.MinLength;
            aTextComp.MaxLength = aField.MaxLength;
            aTextComp.Mandatory = aField.Mandatory;
        }

        /// <summary>
        /// Text components also get the schema charset and whitespace squeezing; only NoTrim turns
        /// squeezing off.
        /// </summary>
        private static void _SetupTextComponent(FormTextComponent aTextComp, PaymtSchemaField aField)
        {
            _SetupTextBaseComponent(aTextComp, aField);
            aTextComp.Charset = aField.Charset;
            aTextComp.Squeeze = aField.FieldTrim != PaymtSchemaFieldTrim.NoTrim; // Squeeze interior whitespace
        }

        /// <summary>
        /// On order forms, a new account means new limits, which are applied at once. On plain
        /// payment forms, the amount pad takes the account's decimals and currency code instead.
        /// Both paths then refresh the balance line. On non-statement forms with an enabled
        /// creditor ID field, that field is then overwritten with the account's creditor ID.
        /// </summary>
        private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
        {
            Acct aAcct = m_aAcctSelectorComp.SelectedAcct;

            if (m_nOrderType != OutboxOrderType.None)
            {
                m_aLimits = new PaymtLimits(aAcct, m_nOrderType);
                _UpdateLimits();
            }
            else
            {
                if (m_aAmountCalcPadComp != null && aAcct != null)
                {
                    m_aAmountCalcPadComp.Decimals = aAcct.CurrencyDecimals;
                    m_aAmountCalcPadComp.CurrencySymbol = aAcct.CurrencyCode;
                }
            }

            _SetBalanceText();

            if (m_aCreditorIDTextComp != null && m_aCreditorIDTextComp.Enabled && m_nPaymtType != PaymtType.StatementEntry)
            {
                m_aCreditorIDTextComp.Text = aAcct.CreditorID;
            }

            OnSelectedAcctChanged();
        }

        /// <summary>
        /// A single "*" is expanded to a fixed creditor ID string. The text is then replaced by its
        /// Capture form when Capture returns one; otherwise it stays as typed.
        /// </summary>
        private void CreditorId_LostFocus(object sender, EventArgs e)
        {
            if (m_aCreditorIDTextComp.Text == "*")
            {
                m_aCreditorIDTextComp.Text = "DE98ZZZ09999999999";
            }

            string sCreditorID = SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);

            if (sCreditorID != null)
            {
                m_aCreditorIDTextComp.Text = sCreditorID ;
            }
        }

        /// <summary>
        /// Typing a payee name ticks save-payee, but not while FormFillingIn is set. _SelectPayee
        /// brackets its changes with FormBeginFillingIn and FormEndFillingIn.
        /// </summary>
        private void PayeeComp_TextChanged(object sender, EventArgs e)
        {
            if (m_aSavePayeeCheckBox != null && ! FormFillingIn)
            {
                m_aSavePayeeCheckBox.Checked = true; // Save is default if user changed anything
            }
        }

        /// <summary>
        /// A null payee in the event is ignored.
        /// </summary>
        private void PayeeComp_PayeeSelected(object sender, PayeeEventArgs e)
        {
            Payee aPayee = e.Payee;

            if (aPayee != null)
            {
                _SelectPayee(aPayee);
            }
        }

        private void PayeeAcctNoESR_TextChanged(object sender, EventArgs e)
        {
            string sAcctNo = m_aPayeeAcctNoTextComp.Text;

            // The label switches with every change: for example, "0312" gives EUR, while an empty
            // or null text gives CHF.
            if (sAcctNo != null && sAcctNo.StartsWith("03"))
            {
                // ESR changed to euro account
                m_aAmountCalcPadComp.Label = "EUR";
            }
            else
            {
                // ESR changed to Swiss account
                m_aAmountCalcPadComp.Label = "CHF";
            }
        }

        /// <summary>
        /// Force flags overwrite BIC and bank name on every IBAN change. When the lookup finds
        /// nothing, both are set to null.
        /// </summary>
        private void PayeeIBAN_TextChanged(object sender, EventArgs e)
        {
            _AutoBankInfo(AutoBankInfoFlags.ForceBIC | AutoBankInfoFlags.ForceBankName);
        }

        /// <summary>
        /// Only components that exist are filled, each with whatever the helper object carries,
        /// including null values.
        /// </summary>
        private void PayeeIBAN_IbanHelperSelection(object sender, IbanHelperEventArgs e)
        {
            IbanHelperObject aObject = e.IbanHelperObject;

            if (aObject != null)
            {
                if (m_aPayeeCountrySelectorComp != null)
                {
                    m_aPayeeCountrySelectorComp.SelectedObject = ModelRegionInfo.FindCountry(aObject.CountryCode);
                }

                if (m_aPayeeBankNameTextComp != null)
                {
                    m_aPayeeBankNameTextComp.Text = aObject.BankName;
                }

                if (m_aPayeeBICTextComp != null)
                {
                    m_aPayeeBICTextComp.Text = aObject.BIC;
                }

                if (m_aPayeeAcctNoTextComp != null)
                {
                    m_aPayeeAcctNoTextComp.Text = aObject.AcctNo;
                }

                if (m_aPayeeBankCodeTextComp != null)
                {
                    m_aPayeeBankCodeTextComp.Text = aObject.BankCode;
                }
            }
        }

        private void PayeeBankNameTextComp_LostFocus(object sender, EventArgs e)
        {
            // Fill empty bank name field from IBAN
            _AutoBankInfo(AutoBankInfoFlags.AutoBankName);
        }

        private void PayeeBIC_LostFocus(object sender, EventArgs e)
        {
            // Fill empty BIC field from IBAN
            _AutoBankInfo(AutoBankInfoFlags.AutoBIC);
        }

        /// <summary>
        /// Shows the purpose as FormatPurpose reshapes it under the current limits, matching what
        /// read-out will store.
        /// </summary>
        private void Purpose_LostFocus(object sender, EventArgs e)
        {
            SwiftTextLines aPurpose = m_aLimits.FormatPurpose(m_aPaymtPurposeTextComp.Text);
            m_aPaymtPurposeTextComp.Text = aPurpose.ToString();
        }

        private void PaymtPurposeESR_LostFocus(object sender, EventArgs e)
        {
        }

        private void PayeeAddress_LostFocus(object sender, EventArgs e)
        {
            m_aPayeeAddressTextComp.Text = m_aLimits.FormatAddress(m_aPayeeAddressTextComp.Text);
        }

        /// <summary>
        /// Choosing a country preselects that country's currency, but not during fill-in, so a
        /// loaded payment keeps its own currency.
        /// </summary>
        private void PayeeCountry_ItemSelected(object sender, EventArgs e)
        {
            if (! FormFillingIn)
            {
                //------------------------

                AcctCountryInfo aCountry = (AcctCountryInfo)m_aPayeeCountrySelectorComp.SelectedObject;

                if (aCountry != null && m_aCurrencySelectorComp != null)
                {
                    m_aCurrencySelectorComp.SelectedObject = ModelRegionInfo.FindCurrency(aCountry.CurrencyCode);
                }
            }
        }

        private void PayeeBankAddress_LostFocus(object sender, EventArgs e)
        {
            m_aPayeeBankAddressTextComp.Text = m_aLimits.FormatAddress(m_aPayeeBankAddressTextComp.Text);
        }

        /// <summary>
        /// Keeps the amount pad's decimal places and symbol in step with the chosen currency; a
        /// null selection changes nothing.
        /// </summary>
        private void Currency_ItemSelected(object sender, EventArgs e)
        {
            AcctCurrencyInfo aCurrency = (AcctCurrencyInfo) m_aCurrencySelectorComp.SelectedObject;

            if (aCurrency != null)
            {
                m_aAmountCalcPadComp.Decimals = aCurrency.Decimals;
                m_aAmountCalcPadComp.CurrencySymbol = aCurrency.SymbolOrCode;
            }
        }

        /// <summary>
        /// Reapplies visibility at once; the setting itself is saved on read-out.
        /// </summary>
        private void ShowAllFieldsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _UpdateAdvancedVisibility();
        }
        
        /// <summary>
        /// A positive MultilineHeight gives a multiline component. Anything else gives a
        /// single-line one whose input mode comes from the charset and case, with a null label
        /// replaced by an empty string. Both kinds then get the full text setup from the schema.
        /// </summary>
        private FormTextComponent _AddTextComponent(PaymtSchemaField aField, FormAccessory nAccessory = default(FormAccessory))
        {
            FormTextComponent aTextComp;

            if (aField.MultilineHeight > 0)
            {
                aTextComp = AddMultilineTextComponent(aField.Label);
            }
            else
            {
                aTextComp = AddTextComponent(aField.Label ?? string.Empty, _DeriveInputMode(aField), nAccessory);
            }

            _SetupTextComponent(aTextComp, aField);

            return aTextComp;
        }
        
        /// <summary>
        /// Date components take only mandatory and read-only from the schema; they have no length
        /// or charset settings.
        /// </summary>
        private FormDateComponent _AddDateComponent(PaymtSchemaField aField)
        {
            FormDateComponent aDateComp = AddDatePickerComponent(aField.Label);
            aDateComp.Mandatory = aField.Mandatory;
            aDateComp.Enabled = !aField.ReadOnly;
            return aDateComp;
        }

        /// <summary>
        /// Selector components are set up the same way as date components; their items are filled
        /// by the caller.
        /// </summary>
        private FormSelectorComponent _AddSelectorComponent(PaymtSchemaField aField)
        {
            FormSelectorComponent aSelectorComp = AddSelectorComponent(aField.Label);
            aSelectorComp.Mandatory = aField.Mandatory;
            aSelectorComp.Enabled = !aField.ReadOnly;
            return aSelectorComp;
        }

        // Synchronizes the purpose code selector with current limits.

        private void _SetPurpCdItems()
        {
            // Rebuilds the purpose-code list from the codes the current limits support, with
            // descriptions from the SEPA purpose-code converter.
            var aDescList = new List<string>();
            var aValueList = new List<string>();

            //----------------------------

            foreach (string sCode in m_aLimits.SupportedPurposeCodes)
            {
                aDescList.Add(SepaPurposeCodeConverter.GetDescription(sCode));
                aValueList.Add(sCode);
            }

            //----------------------------

            object oPurpCd = m_aPurposeCodeSelectorComp.SelectedObject;
            // The selection is saved before SetItems and restored after, so a code that is still
            // listed stays selected when the limits change.
            m_aPurposeCodeSelectorComp.SetItems(aDescList.ToArray(), aValueList.ToArray());
            m_aPurposeCodeSelectorComp.SelectedObject = oPurpCd;
        }

        /// <summary>
        /// Shows the selected account's available balance under the amount, for the listed order
        /// types only. The balance appears only when the payment has no parent and an account is
        /// selected; otherwise it is cleared. Other order types and plain payments leave the
        /// balance text untouched. The text is the balance label, a space, then the amount
        /// formatted in the account's currency.
        /// </summary>
        private void _SetBalanceText()
        {
            if (m_aAmountCalcPadComp != null)
            {
                switch (m_nOrderType)
                {
                    case OutboxOrderType.SepaSingRemitt:
                    case OutboxOrderType.SepaSetupStandingOrder:
                    case OutboxOrderType.SepaModifyStandingOrder:
                    case OutboxOrderType.IntRemitt:
                    case OutboxOrderType.SwissCH01:
                    case OutboxOrderType.InstPaymt:
                        {
                            Paymt aPaymt = (Paymt) FormObject;

                            if (aPaymt.Parent == null && m_aAcctSelectorComp != null && m_aAcctSelectorComp.SelectedAcct != null)
                            {
                                m_aAmountCalcPadComp.Balance = Txt.Get("PaymtSchemaPanelBase_Balance") + " "
                                    + ModelAmount.FormatCurrency(m_aAcctSelectorComp.SelectedAcct.AvailableBalance(), m_aAcctSelectorComp.SelectedAcct.CurrencyCode);
                            }
                            else
                            {
                                m_aAmountCalcPadComp.Balance = null;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the current m_aLimits to the components that depend on them, which are the
        /// purpose-code list and the payee name length. Disabled components are left as they are.
        /// </summary>
        private void _UpdateLimits()
        {
            if (m_aPurposeCodeSelectorComp != null && m_aPurposeCodeSelectorComp.Enabled)
            {
                _SetPurpCdItems();
            }

            if (m_aPayeeComp != null && m_aPayeeComp.Enabled)
            {
                m_aPayeeComp.MaxLength = m_aLimits.MaxPayeeNameLength;
            }
        }

        /// <summary>
        /// Prefixes an error with the component's label, or with its name when the label is empty.
        /// For example, label "IBAN" and text "invalid" give "IBAN: invalid". With neither a label
        /// nor a name, the text is returned unchanged.
        /// </summary>
        private static string _ErrorWithLabel(FormComponent aComponent, string sErrorText)
        {
            if (!string.IsNullOrEmpty(aComponent.Label))
            {
                sErrorText = aComponent.Label + ": " + sErrorText;
            }
            else if (!string.IsNullOrEmpty(aComponent.Name))
            {
                sErrorText = aComponent.Name + ": " + sErrorText;
            }

            return sErrorText;
        }

        /// <summary>
        /// Looks up bank data for the text in the IBAN field, or for null when there is no IBAN
        /// field, and fills the BIC and bank name according to the flags.
        /// </summary>
        private void _AutoBankInfo(AutoBankInfoFlags nFlags)
        {
            SepaBankInfo aBankInfo = GetBankInfo(m_aPayeeIBANTextComp?.Text);

            //----------------------------

            if (m_aPayeeBICTextComp != null)
            {
                // && binds tighter than ||, so the test reads: Force, or Auto and an empty field.
                // For example, with AutoBIC and a BIC field holding "ABC", nothing is written;
                // with ForceBIC the field is overwritten.
                if (nFlags.HasFlag(AutoBankInfoFlags.ForceBIC) || nFlags.HasFlag(AutoBankInfoFlags.AutoBIC) && m_aPayeeBICTextComp.TextLength == 0)
                {
                    m_aPayeeBICTextComp.Text = aBankInfo?.BIC.BIC;
                }
            }

            if (m_aPayeeBankNameTextComp != null)
            {
                if (nFlags.HasFlag(AutoBankInfoFlags.ForceBankName) || nFlags.HasFlag(AutoBankInfoFlags.AutoBankName) && m_aPayeeBankNameTextComp.TextLength == 0)
                {
                    m_aPayeeBankNameTextComp.Text = aBankInfo?.BankName;
                }
            }
        }

        /// <summary>
        /// Each source replaces the previous one only when it is non-null: first the regional
        /// default, then the selected account, then the currency selector.
        /// </summary>
        private string _GetCurrencyCode()
        {
            string sCurrencyCode = ModelRegionInfo.DefaultCurrencyCode;

            if (m_aAcctSelectorComp != null && m_aAcctSelectorComp.SelectedAcct != null)
            {
                sCurrencyCode = m_aAcctSelectorComp.SelectedAcct.CurrencyCode;
            }

            if (m_aCurrencySelectorComp != null)
            {
                AcctCurrencyInfo aCurrency = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedObject;

                if (aCurrency != null)
                {
                    sCurrencyCode = aCurrency.Code;
                }
            }

            return sCurrencyCode;
        }

        /// <summary>
        /// Copies a stored payee into the form. Identity and bank fields are always set, except BIC
        /// and bank name, which are set only when the payee has them. Other fields are soft: they
        /// are replaced only when empty or still equal to the value from m_aPayeeSelected, so user
        /// edits survive a second pick. All changes run between FormBeginFillingIn and
        /// FormEndFillingIn, which the payee-name and country handlers check before acting.
        /// </summary>
        private void _SelectPayee(Payee aPayee)
        {
            FormBeginFillingIn();

            //----------------------------

            m_aPayeeComp.Text = aPayee.Name;

            // A payee without a plain account number fills this field with its IBAN. The bank-code
            // field below falls back to the BIC in the same way.
            if (m_aPayeeAcctNoTextComp != null)
            {
                m_aPayeeAcctNoTextComp.Text = aPayee.AcctNo ?? aPayee.IBAN;
            }

            if (m_aPayeeIBANTextComp != null)
            {
                m_aPayeeIBANTextComp.Text = aPayee.IBAN;
            }

            if (m_aPayeeBankCodeTextComp != null)
            {
                m_aPayeeBankCodeTextComp.Text = aPayee.BankCode ?? aPayee.BIC;
            }

            // BIC and bank name are set after the IBAN. If setting the IBAN text raises its change
            // handler, that handler has already overwritten both fields from the IBAN lookup, and
            // these lines restore the payee's own values when it has any.
            if (m_aPayeeBICTextComp != null && !string.IsNullOrEmpty(aPayee.BIC))
            {
                m_aPayeeBICTextComp.Text = aPayee.BIC;
            }

            if (m_aPayeeBankNameTextComp != null && !string.IsNullOrEmpty(aPayee.BankName))
            {
                m_aPayeeBankNameTextComp.Text = aPayee.BankName;
            }

            //----------------------------
            // Replace fields with "soft" changes

            if (m_aPayeeSelected == null)
            {
                // On the first pick after fill-in, the loaded payment itself serves as the
                // reference, so its values count as unchanged defaults.
                m_aPayeeSelected = (IPaymtTemplate) FormObject;
            }

            if (m_aCategoryComp != null && m_aCategoryComp.Enabled)
            {
                m_aCategoryComp.Text = aPayee.UserCategory;
            }

            if (m_aEndToEndTextComp != null && m_aEndToEndTextComp.Enabled)
            {
                if (string.IsNullOrEmpty(m_aEndToEndTextComp.Text) || m_aEndToEndTextComp.Text == ((Paymt)m_aPayeeSelected).EndToEndId)
                {
                    m_aEndToEndTextComp.Text = aPayee.CustomerNumber;
                }
            }

            if (m_aPaymtPurposeTextComp != null && m_aPaymtPurposeTextComp.Enabled)
            {
                string sPaymtPurpose = Util.ReplacePlaceholders(m_aPayeeSelected.PaymtPurpose.ToString()); // Use concat here, not join!!!
                string sTempPurpose = Util.ReplacePlaceholders(aPayee.PurposeText);

                // For example, with reference purpose "Rent", an empty field or the text "Rent" is
                // replaced by the new payee's purpose, while "Rent May" typed by the user is kept.
                // Placeholders are replaced in both texts before the comparison.
                if (string.IsNullOrEmpty(m_aPaymtPurposeTextComp.Text) || m_aPaymtPurposeTextComp.Text == sPaymtPurpose)
                {
                    m_aPaymtPurposeTextComp.Text = sTempPurpose;
                }
            }

            if (m_aAmountCalcPadComp != null && m_aAmountCalcPadComp.Enabled)
            {
                // Don't replace if user entered amount already, for instance

                if (m_aAmountCalcPadComp.Amount == decimal.Zero || m_aAmountCalcPadComp.Amount == m_aPayeeSelected.Amount)
                {
                    // For example, with a previous amount of 50, an amount of 0 or 50 becomes the
                    // new payee's amount, while 60 entered by hand is kept.
                    m_aAmountCalcPadComp.Amount = aPayee.Amount;
                }
            }

            if (m_aMandateIDTextComp != null && m_aMandateIDTextComp.Enabled)
            {
                if (string.IsNullOrEmpty(m_aMandateIDTextComp.Text) || m_aMandateIDTextComp.Text == m_aPayeeSelected.MandateId)
                {
                    m_aMandateIDTextComp.Text = aPayee.MandateId;
                }
            }

            if (m_aDateOfSignatureDateComp != null && m_aDateOfSignatureDateComp.Enabled)
            {
                // DateTime.MinValue counts as an empty date.
                if (m_aDateOfSignatureDateComp.Date == DateTime.MinValue || m_aDateOfSignatureDateComp.Date == m_aPayeeSelected.MandateDateOfSignature.ToDateTime())
                {
                    m_aDateOfSignatureDateComp.Date = aPayee.MandateDateOfSignature.ToDateTime();
                }
            }

            // Treat previously assigned value as soft, always replace

            if (m_aSequenceTypeSelectorComp != null && m_aSequenceTypeSelectorComp.Enabled)
            {
                // Set to "RCUR" regardless of the payee or the current value.
                m_aSequenceTypeSelectorComp.SelectedObject = "RCUR";
            }

            if (m_aLocalInstrumentSelectorComp != null && m_aLocalInstrumentSelectorComp.Enabled)
            {
                m_aLocalInstrumentSelectorComp.SelectedObject = aPayee.LocalInstrumentCode ?? "CORE";
            }

            if (m_aPayeeAddressTextComp != null && m_aPayeeAddressTextComp.Enabled)
            {
                if (string.IsNullOrEmpty(m_aPayeeAddressTextComp.Text) || m_aPayeeAddressTextComp.Text == m_aPayeeSelected.Address)
                {
                    m_aPayeeAddressTextComp.Text = aPayee.Address;
                }
            }
            
            if (m_aPayeeCountrySelectorComp != null && m_aPayeeCountrySelectorComp.Enabled)
            {
                AcctCountryInfo aCountrySelected = ModelRegionInfo.FindCountry(m_aPayeeSelected.CountryCode);
                AcctCountryInfo aCountry = ModelRegionInfo.FindCountry(aPayee.CountryCode);

                // The selected object is compared with the info object found for the reference's
                // code, so a null selection or the reference's own country counts as unchanged.
                // The currency selector below works the same way.
                if (m_aPayeeCountrySelectorComp.SelectedObject == null || m_aPayeeCountrySelectorComp.SelectedObject == aCountrySelected)
                {
                    m_aPayeeCountrySelectorComp.SelectedObject = aCountry;
                }
            }

            if (m_aPayeeBankAddressTextComp != null && m_aPayeeBankAddressTextComp.Enabled)
            {
                if (string.IsNullOrEmpty(m_aPayeeBankAddressTextComp.Text) || m_aPayeeBankAddressTextComp.Text == m_aPayeeSelected.BankAddress)
                {
                    m_aPayeeBankAddressTextComp.Text = aPayee.BankAddress;
                }
            }
            
            if (m_aCurrencySelectorComp != null && m_aCurrencySelectorComp.Enabled)
            {
                AcctCurrencyInfo aCurrencySelected = ModelRegionInfo.FindCurrency(m_aPayeeSelected.CurrencyCode);
                AcctCurrencyInfo aCurrency = ModelRegionInfo.FindCurrency(aPayee.CurrencyCode);

                if (m_aCurrencySelectorComp.SelectedObject == null || m_aCurrencySelectorComp.SelectedObject == aCurrencySelected)
                {
                    m_aCurrencySelectorComp.SelectedObject = aCurrency;
                }
            }

            //----------------------------
            // Transfer changes completed, do not save

            if (m_aSavePayeeCheckBox != null)
            {
                // Values that came from a stored payee are not saved again unless the user changes
                // the name afterwards.
                m_aSavePayeeCheckBox.Checked = false;
            }

            // From now on, the picked payee is the reference for the next pick.
            m_aPayeeSelected = aPayee;

            //----------------------------

            FormEndFillingIn();
        }

        /// <summary>
        /// Does nothing unless the show-all checkbox exists. Each advanced component is visible
        /// when the box is ticked, or when it is a text, date or selector component whose Text is
        /// not empty, so filled fields are never hidden. The purpose and date headers are then
        /// adjusted to match.
        /// </summary>
        private void _UpdateAdvancedVisibility()
        {
            if (m_aShowAllFieldsCheckBox != null)
            {
                bool bShowAdvanced = m_aShowAllFieldsCheckBox.Checked;

                foreach (FormComponent aComp in m_vAdvancedComponents)
                {
                    bool bShowBecauseFilled = false;

                    // Other component kinds, such as checkboxes or the account selector, never
                    // count as filled, so only the checkbox controls their visibility.
                    if (aComp is FormTextBaseComponent || aComp is FormDateComponent || aComp is FormSelectorComponent)
                    {
                        bShowBecauseFilled = !string.IsNullOrEmpty(aComp.Text);
                    }

                    aComp.Visible = bShowAdvanced || bShowBecauseFilled;
                }

                if (m_aPaymtPurposeHeaderComp != null && m_aPaymtPurposeTextComp != null)
                {
                    bool bEndToEndVisible = m_aEndToEndTextComp != null && m_aEndToEndTextComp.Visible;
                    bool bPurposeCodeVisible = m_aPurposeCodeSelectorComp != null && m_aPurposeCodeSelectorComp.Visible;

                    // When neither the end-to-end ID nor the purpose code is visible, the header
                    // takes the purpose field's label and the purpose box gets none. Otherwise the
                    // header shows the subheader label and the box shows its own label.
                    bool bHiddenMinimal = !bEndToEndVisible && !bPurposeCodeVisible;

                    m_aPaymtPurposeHeaderComp.Label = bHiddenMinimal ? m_aPaymtPurposeField.Label : m_aPaymtPurposeHeaderField.Label;
                    m_aPaymtPurposeTextComp.Label = bHiddenMinimal ? string.Empty : m_aPaymtPurposeField.Label;
                }

                if (m_aDateHeaderComp != null && m_aDateDateComp != null)
                {
                    // The date subheader follows the visibility of the date field.
                    m_aDateHeaderComp.Visible = m_aDateDateComp.Visible;
                }
            }
        }
    }
}
