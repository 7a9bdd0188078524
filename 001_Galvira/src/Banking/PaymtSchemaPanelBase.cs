/*
 * Builds a payment or order entry form from a PaymtSchema and moves data between it and a Paymt
 * object. OnFormCreate walks the schema and creates one component for each tag it recognises, then
 * wires change and focus handlers to it. OnFormFillIn copies a Paymt, or an AcctStmtEntry, into
 * the components. OnFormValidate checks the enabled components against the current PaymtLimits and
 * returns the first error. OnFormReadOut writes them back inside BeginUpdate/EndUpdate. m_aLimits
 * is shared by validation, formatting and selector contents, and is rebuilt when the order account
 * changes. Subclasses open helper dialogs and return their results through UpdateIban and
 * SelectPayee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Galvira.Crypto;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;
using ZXing;

namespace Galvira.Banking
{
	/// <summary>
	/// Subclasses implement the three helper methods and may add the save-payee checkbox. All other
	/// form behaviour comes from the schema and the base OrderPanelBase hooks overridden here.
	/// </summary>
	public abstract class PaymtSchemaPanelBase : OrderPanelBase
	{
		/// <summary>
		/// Which constructor ran decides the mode: the payment constructor sets only m_nPaymtType,
		/// the order constructor only m_nOrderType. The other field keeps its default, and
		/// OnFormFillIn branches on m_nOrderType being other than None.
		/// </summary>
		private Model m_aModel;
		private PaymtSchema m_aSchema;
		private PaymtType m_nPaymtType;
		private OutboxOrderType m_nOrderType;
		/// <summary>
		/// Replaced in OnFormFillIn and, in order mode, in OnOrderAcctChanged. Every validation,
		/// purpose and address formatting call, and the purpose-code and local-instrument lists,
		/// read the current instance.
		/// </summary>
		private PaymtLimits m_aLimits;
		/// <summary>
		/// True while the BIC text was last written by _AutoBIC. Any BIC text change clears it, so
		/// a BIC the user typed is not overwritten on later IBAN edits.
		/// </summary>
		private bool m_fAutoBIC;

		// Form Components
		private FormTextComponent m_aPayeeNameTextComp;
		/// <summary>
		/// Each component field stays null unless the schema contains the matching tag, so most
		/// code below checks for null before touching a component.
		/// </summary>
		private FormTextComponent m_aPayeeAcctNoTextComp;
		private FormTextComponent m_aPayeeIBANTextComp;
		private FormTextComponent m_aPayeeBankCodeTextComp;
		private FormTextComponent m_aPayeeBankNameTextComp;
		private FormTextComponent m_aPayeeBICTextComp;
		/// <summary>
		/// Shared by the "Value" and "Amount" tags; if a schema had both, the later field would
		/// replace the earlier reference.
		/// </summary>
		private FormCalcPadComponent m_aAmountCalcPadComp;
		private FormDateComponent m_aDateDateComp;
		private FormTextComponent m_aEndToEndTextComp;
		private FormTextComponent m_aPaymtPurposeTextComp;
		private FormSelectorComponent m_aPurposeCodeSelectorComp;
		private FormTextComponent m_aCategoryTextComp;
		private FormTextComponent m_aCreditorIDTextComp;
		private FormTextComponent m_aMandateIDTextComp;
		private FormDateComponent m_aDateOfSignatureDateComp;
		private FormSelectorComponent m_aSequenceTypeSelectorComp;
		private FormSelectorComponent m_aLocalInstrumentSelectorComp;
		private FormTextComponent m_aPayeeAddressTextComp;
		private FormSelectorComponent m_aPayeeCountrySelectorComp;
		private FormTextComponent m_aPayeeBankAddressTextComp;
		private FormSelectorComponent m_aCurrencySelectorComp;
		private FormSelectorComponent m_aCostBearerSelectorComp;
		private FormSelectorComponent m_aIntRemittMethodSelectorComp;
		private FormDateComponent m_aEntryDateDateComp;
		private FormDateComponent m_aValueDateDateComp;
		private FormTextComponent m_aEntryTextTextComp;
		private FormTextComponent m_aPrimanotaTextComp;
		private FormTextComponent m_aPmtInfIdTextComp;
		private FormTextComponent m_aBankRefTextComp;
		private FormSelectorComponent m_aFlagSelectorComp;
		private FormTextComponent m_aNotesTextComp;

		/// <summary>
		/// Created only through AddSavePayeeCheckBox; null otherwise, which disables all save-payee
		/// behaviour.
		/// </summary>
		private FormCheckBoxComponent m_aSavePayeeCheckBox;


		
		// Methods implemented in subclass:

		protected abstract void ShowIbanHelper(FormTextComponent aFormTextComponent, IbanHelperObject aIbanHelperObject);
		/// <summary>
		/// UpdateIban and SelectPayee are the protected entry points for writing helper results
		/// back into the form.
		/// </summary>
		protected abstract void ShowCategoryHelper(FormTextComponent aCategoryTextComp, Model aModel, Paymt aPaymt);
		protected abstract void ShowPayeeHelper(FormTextComponent aPayeeNameTextComp, Model aModel);


		/// <summary>
		/// Constructor that takes account(s) and a payment schema.
		/// </summary>
		protected PaymtSchemaPanelBase(Model aModel, PaymtSchema aSchema, Acct[] vOrderAccts, PaymtType nPaymtType)
			: base(vOrderAccts)
		{
			// Payment mode: limits depend on the payment type and schema class, not on an account.
			m_aModel = aModel;
			m_aSchema = aSchema;
			m_nPaymtType = nPaymtType;
			m_aLimits = new PaymtLimits(nPaymtType, aSchema.Class);
		}

		/// <summary>
		/// Constructor for order only.
		/// </summary>
		protected PaymtSchemaPanelBase(Model aModel, PaymtSchema aSchema, Acct[] vOrderAccts, OutboxOrderType nOrderType)
			: base(vOrderAccts)
		{
			m_aModel = aModel;
			m_aSchema = aSchema;
			m_nOrderType = nOrderType;
			// Order mode starts with limits for no account; OnFormFillIn rebuilds them once an
			// account has been chosen.
			m_aLimits = new PaymtLimits(null, nOrderType);
		}

		internal Model Model
		{
			get
			{
				return m_aModel;
			}
		}

		/// <summary>
		/// The returned object is replaced on fill-in and on order-account change, so a reference
		/// held across those calls goes stale.
		/// </summary>
		internal PaymtLimits Limits
		{
			get
			{
				return m_aLimits;
			}
		}

		/// <summary>
		/// Puts a divider and a checkbox at the current end of the form. Typing a payee name ticks
		/// it, SelectPayee unticks it, and OnFormReadOut saves the payee when it is ticked.
		/// </summary>
		protected void AddSavePayeeCheckBox()
		{
			FormAddDivider();
			m_aSavePayeeCheckBox = AddCheckBoxComponent(null, Txt.Get("PaymtSchemaPanelBase_SavePayeeCheckbox"));
		}

		#region OnFormCreate/OnFormFillIn/OnFormValidate/OnFormReadOut

		/// <summary>
		/// The base form is built first, then components are appended in schema order.
		/// </summary>
		protected override void OnFormCreate()
		{
			base.OnFormCreate();
			foreach (PaymtSchemaField aField in m_aSchema)
			{
				string tTag = aField.Tag;
				string tLabel = aField.Label;
				// Sub-header fields only add a heading with their label and create no component.
				if (tTag.EndsWith("SubHeader"))
				{
					AddHeader(tLabel);
					continue;
				}
				// Tags not listed here are skipped silently, leaving their component field null.
				switch (tTag)
				{
					case "PayeePayerName":
						// The drop-down accessory opens the subclass payee helper.
						m_aPayeeNameTextComp = _AddTextComponent(aField, FormAccessory.DropDown);
						m_aPayeeNameTextComp.TextChanged += PayeeName_TextChanged;
						m_aPayeeNameTextComp.AccessoryClick += PayeeName_AccessoryClick;
						break;
					case "PayeePayerAcctNo":
						m_aPayeeAcctNoTextComp = _AddTextComponent(aField, FormAccessory.None);
						break;
					case "PayeePayerIBAN":
						// The info accessory opens the IBAN helper. Text changes drive bank-name
						// lookup and automatic BIC, and losing focus normalises the text.
						m_aPayeeIBANTextComp = _AddTextComponent(aField, FormAccessory.Info);
						m_aPayeeIBANTextComp.TextChanged += PayeeIBAN_TextChanged;
						m_aPayeeIBANTextComp.LostFocus += PayeeIBAN_LostFocus;
						m_aPayeeIBANTextComp.AccessoryClick += PayeeIBAN_AccessoryClick;
						break;
					case "PayeePayerBankCode":
						// Its Tag holds the schema field, which PayeeCountry_ItemSelected uses to
						// restore the label.
						m_aPayeeBankCodeTextComp = _AddTextComponent(aField);
						m_aPayeeBankCodeTextComp.TextChanged += PayeeBankCode_TextChanged;
						m_aPayeeBankCodeTextComp.LostFocus += PayeeBankCode_LostFocus;
						break;
					case "PayeePayerBankName":
						m_aPayeeBankNameTextComp = _AddTextComponent(aField);
						break;
					case "PayeePayerBIC":
						m_aPayeeBICTextComp = _AddTextComponent(aField);
						m_aPayeeBICTextComp.TextChanged += PayeeBIC_TextChanged;
						m_aPayeeBICTextComp.LostFocus += PayeeBIC_LostFocus;
						break;
					// Debit/credit pad for "Value", plain pad for "Amount". Zero amounts are
					// rejected only when the schema has an order type.
					case "Value":
						m_aAmountCalcPadComp = AddDebitCreditCalcPadComponent(aField.Label);
						m_aAmountCalcPadComp.Mandatory = aField.Mandatory;
						m_aAmountCalcPadComp.Enabled = !aField.ReadOnly;
						m_aAmountCalcPadComp.NonZero = (m_aSchema.OrderType != OutboxOrderType.None);
						break;
					case "Amount":
						m_aAmountCalcPadComp = AddCalcPadComponent(aField.Label);
						m_aAmountCalcPadComp.Mandatory = aField.Mandatory;
						m_aAmountCalcPadComp.Enabled = !aField.ReadOnly;
						m_aAmountCalcPadComp.NonZero = (m_aSchema.OrderType != OutboxOrderType.None);
						break;
					case "Date":
						m_aDateDateComp = _AddDateComponent(aField);
						break;
					case "EndToEndId":
						m_aEndToEndTextComp = _AddTextComponent(aField);
						break;
					case "PaymtPurpose":
						m_aPaymtPurposeTextComp = _AddTextComponent(aField);
						m_aPaymtPurposeTextComp.LostFocus += Purpose_LostFocus;
						break;
					case "PurposeCode":
						m_aPurposeCodeSelectorComp = _AddSelectorComponent(aField);
						// Filled from the limits built by the constructor; order mode refreshes it
						// when the account changes.
						_SetPurpCdItems();
						break;
					case "Category":
						m_aCategoryTextComp = _AddTextComponent(aField, FormAccessory.DropDown);
						m_aCategoryTextComp.AccessoryClick += Category_AccessoryClick;
						break;
					case "CreditorId":
						m_aCreditorIDTextComp = _AddTextComponent(aField);
						m_aCreditorIDTextComp.LostFocus += CreditorId_LostFocus;
						break;
					case "MandateId":
						m_aMandateIDTextComp = _AddTextComponent(aField);
						break;
					case "MandateDateOfSignature":
						m_aDateOfSignatureDateComp = _AddDateComponent(aField);
						break;
					case "SeqTp":
						m_aSequenceTypeSelectorComp = _AddSelectorComponent(aField);
						// Descriptions are shown while codes are the selected items, which is why
						// fill-in and read-out use code strings.
						m_aSequenceTypeSelectorComp.SetItems(SepaSequenceTypeConverter.GetAllDescriptions(), SepaSequenceTypeConverter.GetAllCodes());
						break;
					case "LclInstrmCd":
						m_aLocalInstrumentSelectorComp = _AddSelectorComponent(aField);
						_SetLclInstrmItems();
						break;
					case "PayeePayerAddress":
						m_aPayeeAddressTextComp = _AddTextComponent(aField);
						m_aPayeeAddressTextComp.LostFocus += PayeeAddress_LostFocus;
						break;
					case "PayeePayerCountryCode":
						m_aPayeeCountrySelectorComp = _AddSelectorComponent(aField);
						// Changing the country also switches the currency and may relabel the bank
						// code field.
						m_aPayeeCountrySelectorComp.SetItems(m_aModel.RegionInfo.GetCountries());
						m_aPayeeCountrySelectorComp.ItemSelected += PayeeCountry_ItemSelected;
						break;
					case "PayeePayerBankAddress":
						m_aPayeeBankAddressTextComp = _AddTextComponent(aField);
						m_aPayeeBankAddressTextComp.LostFocus += PayeeBankAddress_LostFocus;
						break;
					case "CurrencyCode":
						m_aCurrencySelectorComp = _AddSelectorComponent(aField);
						// Only active currencies are offered. A selection updates the amount pad's
						// decimals and symbol.
						m_aCurrencySelectorComp.SetItems(m_aModel.RegionInfo.GetCurrencies(AcctCurrencyTypes.Active));
						m_aCurrencySelectorComp.ItemSelected += Currency_ItemSelected;
						break;
					case "CostBearer":
						m_aCostBearerSelectorComp = _AddSelectorComponent(aField);
						m_aCostBearerSelectorComp.SetItems(IntRemittCostBearerConverter.GetAllDescriptions(), IntRemittCostBearerConverter.GetAllCodes());
						break;
					case "IntRemittMethod":
						m_aIntRemittMethodSelectorComp = _AddSelectorComponent(aField);
						m_aIntRemittMethodSelectorComp.SetItems(IntRemittPaymtMethodConverter.GetAllDescriptions(), IntRemittPaymtMethodConverter.GetAllCodes());
						break;
					case "EntryDate":
						m_aEntryDateDateComp = _AddDateComponent(aField);
						// A new entry date is copied into the value date when that component is
						// enabled.
						m_aEntryDateDateComp.DateChanged += EntryDateDateComp_DateChanged;
						break;
					case "ValueDate":
						m_aValueDateDateComp = _AddDateComponent(aField);
						break;
					case "EntryText":
						m_aEntryTextTextComp = _AddTextComponent(aField);
						break;
					case "Primanota":
						m_aPrimanotaTextComp = _AddTextComponent(aField);
						break;
					case "OriginatorId":
						m_aPmtInfIdTextComp = _AddTextComponent(aField);
						break;
					case "BankRef":
						m_aBankRefTextComp = _AddTextComponent(aField);
						break;
					case "Flag":
						m_aFlagSelectorComp = _AddSelectorComponent(aField);
						m_aFlagSelectorComp.SetItems(AcctStmtEntryFlagConverter.GetAllDescriptions());
						break;
					case "Notes":
						m_aNotesTextComp = _AddTextComponent(aField);
						break;
				}
			}
		}

		/// <summary>
		/// Choosing a default account when none is set means the limits, balance text and creditor
		/// ID below always see an account, provided the chooser returns one. In order mode the
		/// limits are built from that account.
		/// </summary>
		protected override void OnFormFillIn(object aObject)
		{
			Paymt tPaymt = (Paymt)aObject;
			if (m_nOrderType != OutboxOrderType.None)
			{
				if (tPaymt.Acct == null)
				{
					tPaymt.Acct = m_aModel.Accts.ChooseDefaultOrderAcct(m_nOrderType);
				}
				m_aLimits = new PaymtLimits(tPaymt.Acct, m_nOrderType);
			}
			else
			{
				if (tPaymt.Acct == null)
				{
					tPaymt.Acct = m_aModel.Accts.ChooseDefaultPaymtAcct(m_nPaymtType);
				}
				m_aLimits = new PaymtLimits(m_nPaymtType, m_aSchema.Class);
			}
			// Must run before _SetBalanceText and the creditor ID fallback, which read OrderAcct.
			FillInOrderAcct(tPaymt.Acct);
			if (m_aPayeeNameTextComp != null)
			{
				m_aPayeeNameTextComp.Text = tPaymt.PayeePayerName;
			}
			if (m_aPayeeAcctNoTextComp != null)
			{
				m_aPayeeAcctNoTextComp.Text = tPaymt.PayeePayerAcctNo;
			}
			// Account number and IBAN share PayeePayerAcctNo; the IBAN field shows it only when it
			// is a valid IBAN, otherwise it stays empty.
			if ((m_aPayeeIBANTextComp != null) && SepaIBAN.IsValid(tPaymt.PayeePayerAcctNo))
			{
				m_aPayeeIBANTextComp.Text = tPaymt.PayeePayerAcctNo;
			}
			if (m_aPayeeBankCodeTextComp != null)
			{
				m_aPayeeBankCodeTextComp.Text = tPaymt.PayeePayerBankCode;
			}
			// Bank code and BIC share PayeePayerBankCode, with the same validity test for the BIC
			// field.
			if ((m_aPayeeBICTextComp != null) && SepaBIC.IsValid(tPaymt.PayeePayerBankCode))
			{
				m_aPayeeBICTextComp.Text = tPaymt.PayeePayerBankCode;
			}
			if (m_aAmountCalcPadComp != null)
			{
				m_aAmountCalcPadComp.Debit = tPaymt.Debit;
				m_aAmountCalcPadComp.Amount = tPaymt.Amount;
				// Decimals and symbol follow the payment currency, not the account currency.
				m_aAmountCalcPadComp.Decimals = tPaymt.CurrencyDecimals;
				m_aAmountCalcPadComp.CurrencySymbol = m_aModel.RegionInfo.GetCurrencySymbol(tPaymt.CurrencyCode);
				_SetBalanceText();
			}
			if (m_aDateDateComp != null)
			{
				m_aDateDateComp.Date = tPaymt.ScheduledDate.ToDateTime();
			}
			if (m_aEndToEndTextComp != null)
			{
				m_aEndToEndTextComp.Text = tPaymt.EndToEndId;
			}
			if (m_aPaymtPurposeTextComp != null)
			{
				// A single purpose line is shown as one space-joined string; otherwise the
				// multi-line text form is used.
				if (m_aLimits.MaxPurposeLines == 1)
				{
					m_aPaymtPurposeTextComp.Text = tPaymt.PaymtPurpose.Join(" ");
				}
				else
				{
					m_aPaymtPurposeTextComp.Text = tPaymt.PaymtPurpose.ToString();
				}
			}
			if (m_aPurposeCodeSelectorComp != null)
			{
				m_aPurposeCodeSelectorComp.SelectedItem = tPaymt.PurposeCode;
			}
			if (m_aCategoryTextComp != null)
			{
				string tUserCategory = tPaymt.UserCategory;
				// An empty string is shown as the "omit category" name. The hint shows the
				// suggested category or the auto-category name.
				m_aCategoryTextComp.Text = (tUserCategory == "") ? Categories.OmitCategoryFullName : tUserCategory;
				m_aCategoryTextComp.Hint = tPaymt.SuggestedCategory ?? Categories.AutoCategoryFullName;
			}
			if (m_aCreditorIDTextComp != null)
			{
				// A stored creditor ID wins. Otherwise the account's ID is offered, but only for
				// an editable field, a non-statement payment and a known account.
				if (tPaymt.CreditorId != null)
				{
					m_aCreditorIDTextComp.Text = tPaymt.CreditorId;
				}
				else if (m_aCreditorIDTextComp.Enabled && tPaymt.Type != PaymtType.StatementEntry && tPaymt.Acct != null)
				{
					m_aCreditorIDTextComp.Text = OrderAcct.CreditorID;
				}
			}
			if (m_aMandateIDTextComp != null)
			{
				m_aMandateIDTextComp.Text = tPaymt.MandateId;
			}
			if (m_aDateOfSignatureDateComp != null)
			{
				m_aDateOfSignatureDateComp.Date = tPaymt.MandateDateOfSignature.ToDateTime();
			}
			if (m_aSequenceTypeSelectorComp != null)
			{
				// Missing SEPA codes default to OOFF and CORE, the same defaults
				// _ValidateScheduleLimits uses.
				m_aSequenceTypeSelectorComp.SelectedItem = tPaymt.SequenceType ?? "OOFF";
			}
			if (m_aLocalInstrumentSelectorComp != null)
			{
				m_aLocalInstrumentSelectorComp.SelectedItem = tPaymt.LocalInstrumentCode ?? "CORE";
			}
			if (m_aPayeeAddressTextComp != null)
			{
				m_aPayeeAddressTextComp.Text = tPaymt.PayeePayerAddress;
			}
			if (m_aPayeeCountrySelectorComp != null)
			{
				m_aPayeeCountrySelectorComp.SelectedItem = m_aModel.RegionInfo.FindCountry(tPaymt.PayeePayerCountryCode);
			}
			if (m_aPayeeBankAddressTextComp != null)
			{
				m_aPayeeBankAddressTextComp.Text = tPaymt.PayeePayerBankAddress;
			}
			if (m_aCurrencySelectorComp != null)
			{
				m_aCurrencySelectorComp.SelectedItem = m_aModel.RegionInfo.FindCurrency(tPaymt.CurrencyCode);
			}
			if (m_aCostBearerSelectorComp != null)
			{
				m_aCostBearerSelectorComp.SelectedItem = tPaymt.CostBearerCode;
			}
			if (m_aIntRemittMethodSelectorComp != null)
			{
				m_aIntRemittMethodSelectorComp.SelectedItem = tPaymt.IntRemittMethod;
			}
			if (m_aPmtInfIdTextComp != null)
			{
				m_aPmtInfIdTextComp.Text = tPaymt.PmtInfId;
			}
			if (tPaymt is AcctStmtEntry tAcctStmtEntry)
			{
				if (m_aEntryDateDateComp != null)
				{
					m_aEntryDateDateComp.Date = tAcctStmtEntry.EntryDate.ToDateTime();
				}
				if (m_aValueDateDateComp != null)
				{
					// A null value date is shown as the entry date.
					SwiftDate aValueDate = tAcctStmtEntry.ValueDate.IsNull ? tAcctStmtEntry.EntryDate : tAcctStmtEntry.ValueDate;
					m_aValueDateDateComp.Date = aValueDate.ToDateTime();
				}
				if (m_aEntryTextTextComp != null)
				{
					string tEntryText = tAcctStmtEntry.EntryText;
					// Falls back to the transaction text when the entry text is null or empty.
					if (string.IsNullOrEmpty(tEntryText))
					{
						tEntryText = tAcctStmtEntry.TransactionText;
					}
					m_aEntryTextTextComp.Text = tEntryText;
				}
				if (m_aPrimanotaTextComp != null)
				{
					m_aPrimanotaTextComp.Text = tAcctStmtEntry.Primanota;
				}
				if (m_aBankRefTextComp != null)
				{
					m_aBankRefTextComp.Text = tAcctStmtEntry.BankRef;
				}
				if (m_aFlagSelectorComp != null)
				{
					// The flag enum value is used directly as the selector index, so the
					// description order must match the enum values.
					m_aFlagSelectorComp.SelectedIndex = (int)tAcctStmtEntry.Flag;
				}
				if (m_aNotesTextComp != null)
				{
					m_aNotesTextComp.Text = tAcctStmtEntry.Notes;
				}
				// Opening a statement entry marks it read, even if the form is later cancelled.
				tAcctStmtEntry.BeginUpdate();
				tAcctStmtEntry.ReadStatus = true;
				tAcctStmtEntry.EndUpdate();
			}
		}

		/// <summary>
		/// Checks run in a fixed order and return at the first failure, so the user sees one
		/// message at a time. Disabled or absent components are skipped. Returns null when
		/// everything passes.
		/// </summary>
		protected override string OnFormValidate(object aObject)
		{
			string tError = null;
			bool fGoodPaymt;
			if ((m_aPayeeNameTextComp != null) && m_aPayeeNameTextComp.Enabled)
			{
				fGoodPaymt = m_aLimits.ValidatePayeeName(m_aPayeeNameTextComp.Text, m_aPayeeNameTextComp.Mandatory);
				if (!fGoodPaymt)
				{
					// ErrorText is read straight after the failed call, which is what filled it.
					tError = m_aLimits.ErrorText;
					return tError;
				}
			}
			if ((m_aPayeeAcctNoTextComp != null) && m_aPayeeAcctNoTextComp.Enabled)
			{
				fGoodPaymt = m_aLimits.ValidateAcctNo(m_aPayeeAcctNoTextComp.Text, m_aPayeeAcctNoTextComp.Mandatory);
				if (!fGoodPaymt)
				{
					tError = m_aLimits.ErrorText;
					return tError;
				}
			}
			if ((m_aPayeeIBANTextComp != null) && m_aPayeeIBANTextComp.Enabled)
			{
				fGoodPaymt = m_aLimits.ValidateIBAN(m_aPayeeIBANTextComp.Text, m_aPayeeIBANTextComp.Mandatory);
				if (!fGoodPaymt)
				{
					tError = m_aLimits.ErrorText;
					return tError;
				}
			}
			if ((m_aPayeeBankCodeTextComp != null) && m_aPayeeBankCodeTextComp.Enabled)
			{
				fGoodPaymt = m_aLimits.ValidateBankCode(m_aPayeeBankCodeTextComp.Text, m_aPayeeBankCodeTextComp.Mandatory);
				if (!fGoodPaymt)
				{
					tError = m_aLimits.ErrorText;
					return tError;
				}
			}
			if ((m_aPayeeBICTextComp != null) && m_aPayeeBICTextComp.Enabled)
			{
				fGoodPaymt = m_aLimits.ValidateBIC(m_aPayeeBICTextComp.Text, m_aPayeeBICTextComp.Mandatory);
				if (!fGoodPaymt)
				{
					tError = m_aLimits.ErrorText;
					return tError;
				}
			}
			if ((m_aAmountCalcPadComp != null) && m_aAmountCalcPadComp.Enabled)
			{
				decimal nAmount = m_aAmountCalcPadComp.Amount;
				string tCurrencyCode = _GetCurrencyCode();
				// Decimals come from the effective currency, as chosen by _GetCurrencyCode.
				fGoodPaymt = m_aLimits.ValidateAmount(nAmount, Model.RegionInfo.GetCurrencyDecimals(tCurrencyCode));
				if (!fGoodPaymt)
				{
					tError = m_aLimits.ErrorText;
					return tError;
				}
			}
			if ((m_aPaymtPurposeTextComp != null) && m_aPaymtPurposeTextComp.Enabled)
			{
				fGoodPaymt = m_aLimits.ValidatePurpose(m_aPaymtPurposeTextComp.Text);
				if (!fGoodPaymt)
				{
					tError = m_aLimits.ErrorText;
					return tError;
				}
			}
			if ((m_aCreditorIDTextComp != null) && m_aCreditorIDTextComp.Enabled)
			{
				// Capture returning null means nothing to check, so an empty creditor ID passes
				// here.
				string tCreditorId = SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);
				if (tCreditorId != null)
				{
					if (!SepaCreditorID.IsValid(tCreditorId))
					{
						tError = Txt.Get("PaymtSchemaPanelBase_BadCreditorID");
						return tError;
					}
				}
			}
			if ((m_aMandateIDTextComp != null) && m_aMandateIDTextComp.Enabled)
			{
				// Squeezed before the charset check; a null result skips the check.
				string tMandateId = Model.Squeeze(m_aMandateIDTextComp.Text);
				if (tMandateId != null)
				{
					if (!SepaUtil.CheckCharset(tMandateId))
					{
						tError = Txt.Get("PaymtSchemaPanelBase_BadMandateIDCharset");
						return tError;
					}
				}
			}
			// Checked even when the date component is disabled. DateTime.MinValue counts as unset
			// and is not range-checked.
			if (m_aDateDateComp != null)
			{
				DateTime tScheduledDate = m_aDateDateComp.Date;
				if (tScheduledDate > DateTime.MinValue)
				{
					tError = _ValidateScheduleLimits(tScheduledDate);
					if (tError != null)
					{
						return tError;
					}
				}
			}
			// Only one address error is reported; the bank address is checked only when the payee
			// address passes or is absent.
			if ((m_aPayeeAddressTextComp != null) && m_aPayeeAddressTextComp.Enabled && !m_aLimits.ValidateAddress(m_aPayeeAddressTextComp.Text))
			{
				tError = m_aLimits.ErrorText;
			}
			else if ((m_aPayeeBankAddressTextComp != null) && m_aPayeeBankAddressTextComp.Enabled && !m_aLimits.ValidateAddress(m_aPayeeBankAddressTextComp.Text))
			{
				tError = m_aLimits.ErrorText;
			}
			return tError;
		}

		/// <summary>
		/// All writes are batched between BeginUpdate and EndUpdate. Write order matters:
		/// PayeePayerCountryCode is set to "DE" by the domestic account and bank-code fields,
		/// overwritten by a valid IBAN or BIC, and finally by the country selector if present.
		/// </summary>
		protected override void OnFormReadOut(object aObject)
		{
			Paymt tPaymt = (Paymt)aObject;
			tPaymt.BeginUpdate();
			// The account is always taken from the order-account picker, even when no other
			// component is enabled.
			tPaymt.Acct = OrderAcct;
			if ((m_aPayeeNameTextComp != null) && m_aPayeeNameTextComp.Enabled)
			{
				tPaymt.PayeePayerName = m_aPayeeNameTextComp.Text;
			}
			if ((m_aPayeeAcctNoTextComp != null) && m_aPayeeAcctNoTextComp.Enabled)
			{
				tPaymt.PayeePayerAcctNo = m_aPayeeAcctNoTextComp.Text;
				tPaymt.PayeePayerCountryCode = "DE";
			}
			if ((m_aPayeeIBANTextComp != null) && m_aPayeeIBANTextComp.Enabled)
			{
				string tIBAN = SepaIBAN.Capture(m_aPayeeIBANTextComp.Text);
				// The captured IBAN is stored even when invalid (validation is separate); the
				// country is derived only from a valid one.
				tPaymt.PayeePayerAcctNo = tIBAN;
				if (SepaIBAN.IsValid(tIBAN))
				{
					tPaymt.PayeePayerCountryCode = SepaIBAN.GetCountryCode(tIBAN);
				}
			}
			if ((m_aPayeeBankCodeTextComp != null) && m_aPayeeBankCodeTextComp.Enabled)
			{
				tPaymt.PayeePayerBankCode = m_aPayeeBankCodeTextComp.Text;
				tPaymt.PayeePayerCountryCode = "DE";
			}
			if ((m_aPayeeBICTextComp != null) && m_aPayeeBICTextComp.Enabled)
			{
				string tBIC = SepaBIC.Capture(m_aPayeeBICTextComp.Text);
				tPaymt.PayeePayerBankCode = tBIC;
				if (SepaBIC.IsValid(tBIC))
				{
					tPaymt.PayeePayerCountryCode = SepaBIC.GetCountryCode(tBIC);
				}
			}
			if ((m_aPayeeBankNameTextComp != null) && m_aPayeeBankNameTextComp.Enabled)
			{
				tPaymt.PayeePayerBankName = m_aPayeeBankNameTextComp.Text;
			}
			if ((m_aAmountCalcPadComp != null) && m_aAmountCalcPadComp.Enabled)
			{
				tPaymt.Debit = m_aAmountCalcPadComp.Debit;
				tPaymt.Amount = m_aAmountCalcPadComp.Amount;
				// Without a currency selector, a payment takes the order account's currency. Order
				// mode leaves the stored currency unchanged.
				if ((m_aCurrencySelectorComp == null) && (m_nOrderType == OutboxOrderType.None))
				{
					tPaymt.CurrencyCode = OrderAcct.Currency;
				}
			}
			if ((m_aDateDateComp != null) && m_aDateDateComp.Enabled)
			{
				tPaymt.ScheduledDate = new SwiftDate(m_aDateDateComp.Date);
			}
			if ((m_aEndToEndTextComp != null) && m_aEndToEndTextComp.Enabled)
			{
				tPaymt.EndToEndId = m_aEndToEndTextComp.Text;
			}
			if ((m_aPaymtPurposeTextComp != null) && m_aPaymtPurposeTextComp.Enabled)
			{
				// Purpose text is split and formatted according to the current limits before
				// storing.
				tPaymt.PaymtPurpose = m_aLimits.FormatPurpose(m_aPaymtPurposeTextComp.Text);
			}
			if ((m_aPurposeCodeSelectorComp != null) && m_aPurposeCodeSelectorComp.Enabled)
			{
				tPaymt.PurposeCode = (string)m_aPurposeCodeSelectorComp.SelectedItem;
			}
			if ((m_aCategoryTextComp != null) && m_aCategoryTextComp.Enabled)
			{
				tPaymt.UserCategory = Model.Trim(m_aCategoryTextComp.Text);
			}
			if ((m_aCreditorIDTextComp != null) && m_aCreditorIDTextComp.Enabled)
			{
				string tCreditorId = SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);
				tPaymt.CreditorId = tCreditorId;
				// A non-empty creditor ID is also saved on the order account, so later payments
				// from that account can prefill it.
				if (!string.IsNullOrEmpty(tCreditorId))
				{
					OrderAcct.BeginUpdate();
					OrderAcct.CreditorID = tCreditorId;
					OrderAcct.EndUpdate();
				}
			}
			if ((m_aMandateIDTextComp != null) && m_aMandateIDTextComp.Enabled)
			{
				tPaymt.MandateId = m_aMandateIDTextComp.Text;
			}
			if ((m_aDateOfSignatureDateComp != null) && m_aDateOfSignatureDateComp.Enabled)
			{
				tPaymt.MandateDateOfSignature = new SwiftDate(m_aDateOfSignatureDateComp.Date);
			}
			if ((m_aSequenceTypeSelectorComp != null) && m_aSequenceTypeSelectorComp.Enabled)
			{
				tPaymt.SequenceType = (string)m_aSequenceTypeSelectorComp.SelectedItem;
			}
			if ((m_aLocalInstrumentSelectorComp != null) && m_aLocalInstrumentSelectorComp.Enabled)
			{
				tPaymt.LocalInstrumentCode = (string)m_aLocalInstrumentSelectorComp.SelectedItem;
			}
			if ((m_aPayeeAddressTextComp != null) && m_aPayeeAddressTextComp.Enabled)
			{
				tPaymt.PayeePayerAddress = m_aLimits.FormatAddress(m_aPayeeAddressTextComp.Text);
			}
			if ((m_aPayeeCountrySelectorComp != null) && m_aPayeeCountrySelectorComp.Enabled)
			{
				// Stores the code of the selected country object; the selector holds
				// AcctCountryInfo items, not strings.
				AcctCountryInfo aCountryInfo = (AcctCountryInfo)m_aPayeeCountrySelectorComp.SelectedItem;
				tPaymt.PayeePayerCountryCode = aCountryInfo.Code;
			}
			if ((m_aPayeeBankAddressTextComp != null) && m_aPayeeBankAddressTextComp.Enabled)
			{
				tPaymt.PayeePayerBankAddress = m_aLimits.FormatAddress(m_aPayeeBankAddressTextComp.Text);
			}
			if ((m_aCurrencySelectorComp != null) && m_aCurrencySelectorComp.Enabled)
			{
				AcctCurrencyInfo aCurrencyInfo = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedItem;
				tPaymt.CurrencyCode = aCurrencyInfo.Code;
			}
			if ((m_aCostBearerSelectorComp != null) && m_aCostBearerSelectorComp.Enabled)
			{
				string tCostBearerCode = (string)m_aCostBearerSelectorComp.SelectedItem;
				tPaymt.CostBearerCode = tCostBearerCode;
			}
			if ((m_aIntRemittMethodSelectorComp != null) && m_aIntRemittMethodSelectorComp.Enabled)
			{
				string tIntRemittMethod = (string)m_aIntRemittMethodSelectorComp.SelectedItem;
				tPaymt.IntRemittMethod = tIntRemittMethod;
			}
			if ((m_aPmtInfIdTextComp != null) && m_aPmtInfIdTextComp.Enabled)
			{
				tPaymt.PmtInfId = m_aPmtInfIdTextComp.Text;
			}
			if (tPaymt is AcctStmtEntry tAcctStmtEntry)
			{
				if ((m_aEntryDateDateComp != null) && m_aEntryDateDateComp.Enabled)
				{
					tAcctStmtEntry.EntryDate = new SwiftDate(m_aEntryDateDateComp.Date);
					// The value date first follows the entry date; an enabled value date component
					// then overrides it.
					tAcctStmtEntry.ValueDate = tAcctStmtEntry.EntryDate;
				}
				if ((m_aValueDateDateComp != null) && m_aValueDateDateComp.Enabled)
				{
					tAcctStmtEntry.ValueDate = new SwiftDate(m_aValueDateDateComp.Date);
				}
				if ((m_aEntryTextTextComp != null) && m_aEntryTextTextComp.Enabled)
				{
					tAcctStmtEntry.EntryText = m_aEntryTextTextComp.Text;
				}
				if ((m_aPrimanotaTextComp != null) && m_aPrimanotaTextComp.Enabled)
				{
					tAcctStmtEntry.Primanota = m_aPrimanotaTextComp.Text;
				}
				if ((m_aBankRefTextComp != null) && m_aBankRefTextComp.Enabled)
				{
					tAcctStmtEntry.BankRef = m_aBankRefTextComp.Text;
				}
				if ((m_aFlagSelectorComp != null) && m_aFlagSelectorComp.Enabled)
				{
					// Reverse of the index mapping in OnFormFillIn.
					tAcctStmtEntry.Flag = (AcctStmtEntryFlag)m_aFlagSelectorComp.SelectedIndex;
				}
				if ((m_aNotesTextComp != null) && m_aNotesTextComp.Enabled)
				{
					tAcctStmtEntry.Notes = m_aNotesTextComp.Text;
				}
			}
			tPaymt.EndUpdate();
			// Runs after EndUpdate so the saved payee is built from the final field values.
			if ((m_aSavePayeeCheckBox != null) && m_aSavePayeeCheckBox.Checked)
			{
				m_aModel.Payees.AddPayeeFromPaymt(tPaymt);
			}
		}

		#endregion


		#region Selection Handlers

		/// <summary>
		/// Only order mode rebuilds limits from the new account and refreshes the account-dependent
		/// selectors. Both modes refresh the balance text.
		/// </summary>
		protected override void OnOrderAcctChanged(EventArgs e)
		{
			if (m_aSchema.OrderType != OutboxOrderType.None)
			{
				m_aLimits = new PaymtLimits(OrderAcct, m_aSchema.OrderType);
				if (m_aLocalInstrumentSelectorComp != null)
				{
					_SetLclInstrmItems();
				}
				if (m_aPurposeCodeSelectorComp != null)
				{
					_SetPurpCdItems();
				}
			}
			_SetBalanceText();
			if ((m_aCreditorIDTextComp != null) && m_aCreditorIDTextComp.Enabled && (m_nPaymtType != PaymtType.StatementEntry))
			{
				// Overwrites whatever creditor ID was typed with the new account's ID. The test
				// uses m_nPaymtType, which only the payment constructor sets.
				m_aCreditorIDTextComp.Text = OrderAcct.CreditorID;
			}
		}

		#endregion


		#region Form Component Events

		/// <summary>
		/// Normalises the text on leaving the field; a null capture leaves the user's text
		/// unchanged.
		/// </summary>
		private void CreditorId_LostFocus(object sender, EventArgs e)
		{
			string tCreditorId = SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);
			if (tCreditorId != null)
			{
				m_aCreditorIDTextComp.Text = tCreditorId;
			}
		}

		private void PayeeName_TextChanged(object sender, EventArgs e)
		{
			// FormFillingIn keeps OnFormFillIn from ticking the box while it loads an existing
			// payee name.
			if ((m_aSavePayeeCheckBox != null) && !FormFillingIn)
			{
				m_aSavePayeeCheckBox.Checked = true;
			}
		}

		private void PayeeName_AccessoryClick(object sender, EventArgs e)
		{
			ShowPayeeHelper(m_aPayeeNameTextComp, m_aModel);
		}

		/// <summary>
		/// The bank name is looked up only when its field is disabled, meaning it is a derived,
		/// read-only field; an editable bank name is never overwritten.
		/// </summary>
		private void PayeeIBAN_TextChanged(object sender, EventArgs e)
		{
			string s = SepaIBAN.Capture(m_aPayeeIBANTextComp.Text);
			if ((m_aPayeeBankNameTextComp != null) && !m_aPayeeBankNameTextComp.Enabled)
			{
				m_aPayeeBankNameTextComp.Text = m_aModel.FindBankNameByIBAN(s, false);
			}
			// Runs on every change, so a BIC the code filled in follows the IBAN as it is typed.
			_AutoBIC();
		}

		private void PayeeIBAN_LostFocus(object sender, EventArgs e)
		{
			m_aPayeeIBANTextComp.Text = SepaIBAN.Capture(m_aPayeeIBANTextComp.Text);
		}

		/// <summary>
		/// The helper receives the raw field text; UpdateIban writes its results back.
		/// </summary>
		private void PayeeIBAN_AccessoryClick(object sender, EventArgs e)
		{
			IbanHelperObject aIbanHelperObject = new IbanHelperObject(m_aPayeeIBANTextComp.Text);
			ShowIbanHelper(m_aPayeeIBANTextComp, aIbanHelperObject);
		}

		private void PayeeBankCode_TextChanged(object sender, EventArgs e)
		{
			if ((m_aPayeeBankNameTextComp != null) && !m_aPayeeBankNameTextComp.Enabled)
			{
				// Whitespace is removed before the lookup, so a formatted code such as one with
				// spaces still matches.
				string tBankCode = Model.Squeeze(m_aPayeeBankCodeTextComp.Text);
				m_aPayeeBankNameTextComp.Text = m_aModel.FindBankName(tBankCode, false);
			}
		}

		private void PayeeBankCode_LostFocus(object sender, EventArgs e)
		{
			m_aPayeeBankCodeTextComp.Text = Galvira.FinModel.Util.FormatBankCode(m_aPayeeBankCodeTextComp.Text);
		}

		/// <summary>
		/// Clears the flag for every change, including the one caused by _AutoBIC's own assignment;
		/// _AutoBIC therefore sets the flag after writing the text.
		/// </summary>
		private void PayeeBIC_TextChanged(object sender, EventArgs e)
		{
			m_fAutoBIC = false;
		}

		/// <summary>
		/// Normalising first and then calling _AutoBIC refills the BIC when capture has left the
		/// field empty.
		/// </summary>
		private void PayeeBIC_LostFocus(object sender, EventArgs e)
		{
			m_aPayeeBICTextComp.Text = SepaBIC.Capture(m_aPayeeBICTextComp.Text);
			_AutoBIC();
		}

		private void Purpose_LostFocus(object sender, EventArgs e)
		{
			// Shows the purpose as the limits would store it, so line splitting is visible before
			// saving.
			SwiftTextLines aPaymtPurpose = m_aLimits.FormatPurpose(m_aPaymtPurposeTextComp.Text);
			m_aPaymtPurposeTextComp.Text = aPaymtPurpose.ToString();
		}

		private void Category_AccessoryClick(object sender, EventArgs e)
		{
			ShowCategoryHelper();
		}

		/// <summary>
		/// Passes the current form object so the helper can use the payment's own data, for example
		/// its suggested category.
		/// </summary>
		protected void ShowCategoryHelper()
		{
			Paymt tPaymt = (Paymt)FormObject;
			ShowCategoryHelper(m_aCategoryTextComp, m_aModel, tPaymt);
		}

		private void PayeeAddress_LostFocus(object sender, EventArgs e)
		{
			m_aPayeeAddressTextComp.Text = m_aLimits.FormatAddress(m_aPayeeAddressTextComp.Text);
		}

		private void PayeeCountry_ItemSelected(object sender, EventArgs e)
		{
			AcctCountryInfo aItem = (AcctCountryInfo)m_aPayeeCountrySelectorComp.SelectedItem;
			// US payees get a routing-number label. Any other country restores the schema label
			// from the Tag set in _SetupTextComponent.
			if ((m_aPayeeBankCodeTextComp != null) && (aItem != null) && (aItem.Code == "US"))
			{
				m_aPayeeBankCodeTextComp.Label = Txt.Get("PaymtSchemaPanelBase_PayeeRoutingLabel");
			}
			else if (m_aPayeeBankCodeTextComp != null)
			{
				m_aPayeeBankCodeTextComp.Label = ((PaymtSchemaField)m_aPayeeBankCodeTextComp.Tag).Label;
			}
			// Selecting a country also selects that country's currency, which in turn updates the
			// amount pad through Currency_ItemSelected if the selector raises its event for this
			// assignment.
			if ((aItem != null) && (m_aCurrencySelectorComp != null))
			{
				m_aCurrencySelectorComp.SelectedItem = m_aModel.RegionInfo.FindCurrency(aItem.CurrencyCode);
			}
		}

		private void PayeeBankAddress_LostFocus(object sender, EventArgs e)
		{
			m_aPayeeBankAddressTextComp.Text = m_aLimits.FormatAddress(m_aPayeeBankAddressTextComp.Text);
		}

		private void Currency_ItemSelected(object sender, EventArgs e)
		{
			// A null selection leaves the amount pad unchanged. The amount pad is used without a
			// null check here.
			AcctCurrencyInfo aItem = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedItem;
			if (aItem != null)
			{
				m_aAmountCalcPadComp.Decimals = aItem.Decimals;
				m_aAmountCalcPadComp.CurrencySymbol = aItem.SymbolOrCode;
			}
		}

		private void EntryDateDateComp_DateChanged(object sender, EventArgs e)
		{
			if ((m_aValueDateDateComp != null) && m_aValueDateDateComp.Enabled)
			{
				m_aValueDateDateComp.Date = m_aEntryDateDateComp.Date;
			}
		}

		#endregion


		#region Form Component Creation

		/// <summary>
		/// A positive MultilineHeight gives a multi-line component, which ignores the input mode
		/// and the accessory; single-line fields get both.
		/// </summary>
		private FormTextComponent _AddTextComponent(PaymtSchemaField aField, FormAccessory nAccessory = FormAccessory.None)
		{
			FormTextComponent aTextComp;
			if (aField.MultilineHeight > 0)
			{
				aTextComp = AddMultilineTextComponent(aField.Label);
			}
			else
			{
				aTextComp = AddTextComponent(aField.Label, _DeriveInputMode(aField), nAccessory);
			}
			_SetupTextComponent(aTextComp, aField);
			return aTextComp;
		}

		private static FormTextInputMode _DeriveInputMode(PaymtSchemaField aField)
		{
			// Digit-only input is chosen only for a charset exactly equal to the digit string; any
			// other charset falls back to the case setting, and unlisted cases stay plain text.
			FormTextInputMode nInputMode = FormTextInputMode.Text;
			if (aField.Charset == "0123456789")
			{
				nInputMode = FormTextInputMode.Digits;
			}
			else
			{
				switch (aField.Case)
				{
					case PaymtSchemaFieldCase.SentenceCase:
						nInputMode = FormTextInputMode.TextSentenceCase;
						break;

					case PaymtSchemaFieldCase.TitleCase:
						nInputMode = FormTextInputMode.TextTitleCase;
						break;

					case PaymtSchemaFieldCase.UpperCase:
						nInputMode = FormTextInputMode.TextUpperCase;
						break;
				}
			}
			return nInputMode;
		}

		private static void _SetupTextComponent(FormTextComponent aTextComp, PaymtSchemaField aField)
		{
			// Keeping the schema field in Tag lets handlers recover per-field data such as the
			// original label.
			aTextComp.Tag = aField;
			aTextComp.Enabled = !aField.ReadOnly;
			aTextComp.MinLength = aField.MinLength;
			aTextComp.MaxLength = aField.MaxLength;
			aTextComp.Mandatory = aField.Mandatory;
			aTextComp.Charset = aField.Charset;
			aTextComp.Squeeze = aField.Squeeze;
			aTextComp.Hint = aField.Placeholder;
		}

		private FormDateComponent _AddDateComponent(PaymtSchemaField aField)
		{
			FormDateComponent aDateComp = AddDatePickerComponent(aField.Label);
			aDateComp.Mandatory = aField.Mandatory;
			aDateComp.Enabled = !aField.ReadOnly;
			return aDateComp;
		}

		private FormSelectorComponent _AddSelectorComponent(PaymtSchemaField aField)
		{
			FormSelectorComponent aSelectorComp = AddSelectorComponent(aField.Label);
			aSelectorComp.Mandatory = aField.Mandatory;
			aSelectorComp.Enabled = !aField.ReadOnly;
			return aSelectorComp;
		}

		/// <summary>
		/// Builds parallel description and code arrays from the current limits; an empty
		/// SupportedPurposeCodes gives an empty selector.
		/// </summary>
		private void _SetPurpCdItems()
		{
			List<string> tDescriptions = new List<string>();
			List<string> tPurpCodes = new List<string>();
			foreach (string tPurpCode in m_aLimits.SupportedPurposeCodes)
			{
				tDescriptions.Add(SepaPurposeCodeConverter.GetDescription(tPurpCode));
				tPurpCodes.Add(tPurpCode);
			}
			m_aPurposeCodeSelectorComp.SetItems(tDescriptions.ToArray(), tPurpCodes.ToArray());
		}

		private void _SetLclInstrmItems()
		{
			List<string> tDescriptions = new List<string>();
			List<string> tLclInstrmCodes = new List<string>();
			foreach (string tLclInstrmCode in m_aLimits.LocalInstrumentCodes)
			{
				tDescriptions.Add(SepaLocalInstrumentCodeConverter.GetDescription(tLclInstrmCode));
				tLclInstrmCodes.Add(tLclInstrmCode);
			}
			m_aLocalInstrumentSelectorComp.SetItems(tDescriptions.ToArray(), tLclInstrmCodes.ToArray());
		}

		/// <summary>
		/// Reads OrderAcct, so it runs only after an account is set; fill-in calls it after
		/// FillInOrderAcct.
		/// </summary>
		private void _SetBalanceText()
		{
			if (m_aAmountCalcPadComp != null)
			{
				m_aAmountCalcPadComp.Balance = Txt.Get("PaymtSchemaPanelBase_Balance") + " " + m_aModel.FormatCurrency(OrderAcct.AvailableBalance(), OrderAcct.Currency);
			}
		}

		/// <summary>
		/// Returns null when the date lies within the range, else a message naming both bounds.
		/// When either SEPA debit selector exists, the minimum is replaced by the debit-specific
		/// minimum for the selected local instrument and sequence type, with a missing selector
		/// counting as CORE or OOFF; the maximum always comes from the limits.
		/// </summary>
		private string _ValidateScheduleLimits(DateTime tScheduledDate)
		{
			string tError = null;
			DateTime tMinScheduleDate = m_aLimits.MinScheduleDate;
			DateTime tMaxScheduleDate = m_aLimits.MaxScheduleDate;
			if ((m_aLocalInstrumentSelectorComp != null) || (m_aSequenceTypeSelectorComp != null))
			{
				string tLclInstrmCode = (m_aLocalInstrumentSelectorComp != null) ? (string)m_aLocalInstrumentSelectorComp.SelectedItem : "CORE";
				string tSequenceType = (m_aSequenceTypeSelectorComp != null) ? (string)m_aSequenceTypeSelectorComp.SelectedItem : "OOFF";
				tMinScheduleDate = m_aLimits.GetSepaDebitScheduleMinDate(tLclInstrmCode, tSequenceType);
			}
			if ((tScheduledDate < tMinScheduleDate) || (tScheduledDate > tMaxScheduleDate))
			{
				tError = Txt.Format("PaymtSchemaPanelBase_BadScheduleDate", tMinScheduleDate.ToShortDateString(), tMaxScheduleDate.ToShortDateString());
			}
			return tError;
		}

		private void _AutoBIC()
		{
			if ((m_aPayeeIBANTextComp != null) && (m_aPayeeBICTextComp != null))
			{
				// Fills the BIC only when the BIC was auto-filled before or is empty. Example:
				// with an empty BIC, entering an IBAN fills it and sets the flag, and later IBAN
				// edits update it. Once the user types a BIC, the flag clears and IBAN edits leave
				// it alone until the BIC is emptied.
				if (m_fAutoBIC || (m_aPayeeBICTextComp.Text.Length == 0))
				{
					string tIBAN = SepaIBAN.Capture(m_aPayeeIBANTextComp.Text);
					string tBIC = m_aModel.DetermineBIC(tIBAN);
					// A null lookup keeps the current BIC and flag.
					if (tBIC != null)
					{
						m_aPayeeBICTextComp.Text = tBIC;
						m_fAutoBIC = true;
					};
				}
			}
		}

		private string _GetCurrencyCode()
		{
			// Later sources win: "EUR" if there is no account, then the account currency, then any
			// selected currency.
			string tCurrencyCode = "EUR";
			if (OrderAcct != null)
			{
				tCurrencyCode = OrderAcct.Currency;
			}
			if (m_aCurrencySelectorComp != null)
			{
				AcctCurrencyInfo aCurrencyInfo = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedItem;
				if (aCurrencyInfo != null)
				{
					tCurrencyCode = aCurrencyInfo.Code;
				}
			}
			return tCurrencyCode;
		}

		protected void UpdateIban(IbanHelperObject aIbanHelperObject)
		{
			// user specified the payee IBAN and the BIC and Bankname has been
			// derived. Now show the results back in the view.

			if (m_aPayeeIBANTextComp != null)
			{
				m_aPayeeIBANTextComp.Text = aIbanHelperObject.IBAN; 
			}

			if (m_aPayeeBankNameTextComp != null)
			{
				m_aPayeeBankNameTextComp.Text = aIbanHelperObject.BankName;
			}

			if (m_aPayeeBICTextComp != null)
			{
				m_aPayeeBICTextComp.Text = aIbanHelperObject.BIC;
				// The helper's BIC is treated like a user entry, so later IBAN edits do not
				// replace it.
				m_fAutoBIC = false;
			}
		}

		protected void SelectPayee(Payee aPayee)
		{
			// The name component is used without a null check, so this needs a schema with the
			// payee name field.
			m_aPayeeNameTextComp.Text = aPayee.Name;
			if ((m_aPayeeAcctNoTextComp != null) && m_aPayeeAcctNoTextComp.Enabled)
			{
				// Domestic fields fall back to the international values: the account number to the
				// IBAN, and below, the bank code to the BIC.
				m_aPayeeAcctNoTextComp.Text = aPayee.AcctNo ?? aPayee.IBAN;
			}
			if ((m_aPayeeIBANTextComp != null) && m_aPayeeIBANTextComp.Enabled)
			{
				m_aPayeeIBANTextComp.Text = aPayee.IBAN;
			}
			if ((m_aPayeeBankCodeTextComp != null) && m_aPayeeBankCodeTextComp.Enabled)
			{
				m_aPayeeBankCodeTextComp.Text = aPayee.BankCode ?? aPayee.BIC;
			}
			if ((m_aPayeeBICTextComp != null) && m_aPayeeBICTextComp.Enabled)
			{
				m_aPayeeBICTextComp.Text = aPayee.BIC;
			}
			if ((m_aPayeeBankNameTextComp != null) && m_aPayeeBankNameTextComp.Enabled)
			{
				m_aPayeeBankNameTextComp.Text = aPayee.BankName;
			}
			// Purpose, category and amount are copied only when the payee has a non-empty,
			// non-null or positive value, so existing input is not cleared.
			if ((m_aPaymtPurposeTextComp != null) && m_aPaymtPurposeTextComp.Enabled && !aPayee.PaymtPurpose.IsEmpty())
			{
				m_aPaymtPurposeTextComp.Text = aPayee.PaymtPurpose.ToString();
			}
			if ((m_aCategoryTextComp != null) && m_aCategoryTextComp.Enabled && (aPayee.UserCategory != null))
			{
				m_aCategoryTextComp.Text = aPayee.UserCategory;
			}
			if ((m_aAmountCalcPadComp != null) && m_aAmountCalcPadComp.Enabled && (aPayee.Amount > 0))
			{
				m_aAmountCalcPadComp.Amount = aPayee.Amount;
			}
			if ((m_aMandateIDTextComp != null) && m_aMandateIDTextComp.Enabled)
			{
				m_aMandateIDTextComp.Text = aPayee.MandateId;
			}
			if ((m_aDateOfSignatureDateComp != null) && m_aDateOfSignatureDateComp.Enabled)
			{
				m_aDateOfSignatureDateComp.Date = aPayee.MandateDateOfSignature.ToDateTime();
			}
			if ((m_aPayeeAddressTextComp != null) && m_aPayeeAddressTextComp.Enabled)
			{
				m_aPayeeAddressTextComp.Text = aPayee.Address;
			}
			if ((m_aPayeeCountrySelectorComp != null) && m_aPayeeCountrySelectorComp.Enabled)
			{
				m_aPayeeCountrySelectorComp.SelectedItem = m_aModel.RegionInfo.FindCountry(aPayee.CountryCode);
			}
			if ((m_aPayeeBankAddressTextComp != null) && m_aPayeeBankAddressTextComp.Enabled)
			{
				m_aPayeeBankAddressTextComp.Text = aPayee.BankAddress;
			}
			if ((m_aCurrencySelectorComp != null) && m_aCurrencySelectorComp.Enabled)
			{
				m_aCurrencySelectorComp.SelectedItem = m_aModel.RegionInfo.FindCurrency(aPayee.CurrencyCode);
			}
			// Done last, because setting the name above may have ticked the box via
			// PayeeName_TextChanged; a payee taken from the list needs no saving.
			if (m_aSavePayeeCheckBox != null)
			{
				m_aSavePayeeCheckBox.Checked = false;
			}
		}

		#endregion

	}
}
