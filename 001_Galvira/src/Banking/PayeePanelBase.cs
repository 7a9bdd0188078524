using System;
using System.Linq;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Swift;
using Galvira.Util;
using Galvira.Sepa;

namespace Galvira.Banking
{
	/// <summary>
	/// Base class for Edit Payee panels.
	/// </summary>
	public abstract class PayeePanelBase : FormPanelImpl
	{
		//-----------------------------------------------------------
		//- Constructors
		//-----------------------------------------------------------

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aModel">Data Model.</param>
        public PayeePanelBase(Model aModel)
		{
            // The four auto flags start true so that a valid IBAN may fill bank name, BIC, account
            // number and bank code until the user types into those fields.
            m_aModel = aModel;
			m_fAutoBankName = true;
			m_fAutoBIC      = true;
			m_fAutoAcctNo   = true;
			m_fAutoBankCode = true;
		}

		/// <summary>
		/// See base class.
		/// </summary>
		protected override void OnFormCreate()
		{
			// Name
			m_aPayeeNameTextComp = AddTextComponent(Txt.Get("PayeePanel_NameLabel"), FormTextInputMode.TextTitleCase, FormAccessory.None);
			// A payee cannot be saved without a name.
			m_aPayeeNameTextComp.Mandatory = true;
			m_aPayeeNameTextComp.MaxLength = 70;
			// Notes
			m_aPayeeNotesTextComp = AddTextComponent(Txt.Get("PayeePanel_NotesLabel"), FormTextInputMode.TextSentenceCase, FormAccessory.None);
			m_aPayeeNotesTextComp.MaxLength = 70;
			// IBAN
			m_aIbanTextComp = AddTextComponent(Txt.Get("PayeePanel_IBANLabel"), FormTextInputMode.TextUpperCase, FormAccessory.Info);
			m_aIbanTextComp.AccessoryClick += IbanTextComp_AccessoryClick;
			// Every IBAN keystroke retries the auto-fill; it does nothing until the captured IBAN
			// passes validation.
			m_aIbanTextComp.TextChanged    += (s,e)=>{ _AutoFill(); };
			// On leaving the field the IBAN is replaced by its captured form, which also triggers
			// another auto-fill through TextChanged.
			m_aIbanTextComp.LostFocus      += (s,e)=>{ m_aIbanTextComp.Text = SepaIBAN.Capture(m_aIbanTextComp.Text); };
			// BIC
			m_aBicTextComp = AddTextComponent(Txt.Get("PayeePanel_BICLabel"), FormTextInputMode.TextUpperCase, FormAccessory.None);
			// Auto-fill of the BIC stays on only while the field captures to null; typing a
			// capturable BIC stops the IBAN from overwriting it.
			m_aBicTextComp.TextChanged += (s,e)=>{ m_fAutoBIC = SepaBIC.Capture(m_aBicTextComp.Text) == null; };
			// Setting the captured BIC raises TextChanged first, so the flag is recomputed before
			// the auto-fill runs.
			m_aBicTextComp.LostFocus   += (s,e)=>{ m_aBicTextComp.Text = SepaBIC.Capture(m_aBicTextComp.Text); _AutoFill(); };
			// Bank name
			m_aBankNameTextComp = AddTextComponent(Txt.Get("PayeePanel_BankNameLabel"), FormTextInputMode.Text, FormAccessory.None);
			m_aBankNameTextComp.MaxLength = 70;
			// Clearing the bank name re-enables auto-fill; any non-blank text keeps the user's
			// entry.
			m_aBankNameTextComp.TextChanged += (s,e)=>{ m_fAutoBankName = Model.Trim(m_aBankNameTextComp.Text) == null; };
			m_aBankNameTextComp.LostFocus   += (s,e)=>{ _AutoFill(); };
			
			// Order data
			AddHeader(Txt.Get("PayeePanel_OrderHeading"));
			// Purpose
			m_aPurposeTextComp = AddTextComponent(Txt.Get("PayeePanel_PurposeLabel"), FormTextInputMode.Text, FormAccessory.None);
			m_aPurposeTextComp.MaxLength = 140;
			// Category
			m_aCategoryTextComp = AddTextComponent(Txt.Get("PayeePanel_CategoryLabel"), FormTextInputMode.TextSentenceCase, FormAccessory.Info);
			m_aCategoryTextComp.AccessoryClick += (s,e)=>{ ShowCategoryHelper(m_aCategoryTextComp, m_aModel); };
			// Currency
			m_aCurrencySelectorComp = AddSelectorComponent(Txt.Get("PayeePanel_CurrencyLabel"));
            // Only active currencies are offered, so a stored code outside that set shows no
            // selection.
            m_aCurrencySelectorComp.SetItems(m_aModel.RegionInfo.GetCurrencies(AcctCurrencyTypes.Active));
			m_aCurrencySelectorComp.ItemSelected += CurrencySelectorComp_ItemSelected;
			// Amount
			m_aAmountCalcPadComp = AddCalcPadComponent(Txt.Get("PayeePanel_AmountLabel"));

			// Address data
			AddHeader(Txt.Get("PayeePanel_AddressHeading"));
			// Address
			m_aAddressTextComp = AddMultilineTextComponent(Txt.Get("PayeePanel_AddressLabel"));
			// Bank address
			m_aBankAddressTextComp = AddMultilineTextComponent(Txt.Get("PayeePanel_BankAddressLabel"));

			// Country
			AddHeader(Txt.Get("PayeePanel_NationalHeading"));
			m_aCountrySelectorComp = AddSelectorComponent(Txt.Get("PayeePanel_CountryLabel"));
            m_aCountrySelectorComp.SetItems(m_aModel.RegionInfo.GetCountries());
			// The country is mandatory; the readout casts the selected item without a null check.
			m_aCountrySelectorComp.Mandatory = true;
			// Account #
			m_aAcctNoTextComp = AddTextComponent(Txt.Get("PayeePanel_AcctNoLabel"), FormTextInputMode.TextUpperCase, FormAccessory.None);
			m_aAcctNoTextComp.MaxLength = 34;
			m_aAcctNoTextComp.Squeeze = true;
			// An account number that squeezes to null lets German IBANs fill it in again.
			m_aAcctNoTextComp.TextChanged += (s,e)=>{ m_fAutoAcctNo = Model.Squeeze(m_aAcctNoTextComp.Text) == null; };
			m_aAcctNoTextComp.LostFocus   += (s,e)=>{ _AutoFill(); };
			// Bank Code
			m_aBankCodeTextComp = AddTextComponent(Txt.Get("PayeePanel_BankCodeLabel"), FormTextInputMode.TextUpperCase, FormAccessory.None);
			m_aBankCodeTextComp.MaxLength = 30;
			m_aBankCodeTextComp.Squeeze = true;
			// An empty bank code re-enables derivation from a German IBAN.
			m_aBankCodeTextComp.TextChanged += (s,e)=>{ m_fAutoBankCode = Model.Squeeze(m_aBankCodeTextComp.Text) == null; };
			m_aBankCodeTextComp.LostFocus   += (s,e)=>{ _AutoFill(); };

			// SEPA Direct Debit Mandate data
			AddHeader(Txt.Get("PayeePanel_SepaHeading"));
			// Mandate ID
			m_aMandateIdTextComp = AddTextComponent(Txt.Get("PayeePanel_MandateIdLabel"), FormTextInputMode.Text, FormAccessory.None);
			m_aMandateIdTextComp.Squeeze = true;
			// Mandate Date of Signature
			m_aMandateDatePickerComp = AddDatePickerComponent(Txt.Get("PayeePanel_MandateDateLabel"));
		}

		/// <summary>
		/// Implemented per platform; the result comes back through UpdateIban.
		/// </summary>
		protected abstract void ShowIbanHelper(FormTextComponent aFormTextComponent, IbanHelperObject aIbanHelperObject);

		/// <summary>
		/// See base class.
		/// </summary>
		protected override void OnFormFillIn(object aObject)
		{
			// Object --> Form
			Payee aPayee = (Payee)aObject;
			// Name
			m_aPayeeNameTextComp.Text = aPayee.Name;
			// Notes
			m_aPayeeNotesTextComp.Text = aPayee.NameSupplemental;
			// IBAN
			m_aIbanTextComp.Text = aPayee.IBAN;
			// BIC
			m_aBicTextComp.Text = aPayee.BIC;
			// Bank name
			m_aBankNameTextComp.Text = aPayee.BankName;
			// Purpose
			m_aPurposeTextComp.Text = aPayee.PaymtPurpose.Join("");
			// Category
			m_aCategoryTextComp.Text = aPayee.UserCategory;
			// Currency
			m_aAmountCalcPadComp.Amount = aPayee.Amount;
			// An unknown or null currency code yields no currency info, which the fallback below
			// handles.
			AcctCurrencyInfo aCurInf = m_aModel.RegionInfo.FindCurrency(aPayee.CurrencyCode);
			if (aCurInf != null)
			{
				m_aAmountCalcPadComp.CurrencySymbol = aCurInf.SymbolOrCode;
				m_aAmountCalcPadComp.Decimals =	    aCurInf.Decimals;
			}
			else	// no currency found
			{
				m_aAmountCalcPadComp.CurrencySymbol = null;
				// Without a currency the amount pad falls back to two decimals and no symbol.
				m_aAmountCalcPadComp.Decimals =	       2;
			}
			// A null currency info clears the selection, and the readout then stores a null
			// currency code.
			m_aCurrencySelectorComp.SelectedItem = aCurInf;

			// Address
			m_aAddressTextComp.Text = aPayee.Address;
			// Bank Address
			m_aBankAddressTextComp.Text = aPayee.BankAddress;
			// Country
			_SetCountry(aPayee.CountryCode ?? "DE");
			// Account #
			m_aAcctNoTextComp.Text = aPayee.AcctNo;
			// Bank Code
			m_aBankCodeTextComp.Text = aPayee.BankCode;

			// SEPA Direct Debit Mandate
			m_aMandateIdTextComp.Text = aPayee.MandateId;
			// The mandate date passes through SwiftDate in both directions, on fill-in and
			// readout.
			m_aMandateDatePickerComp.Date = aPayee.MandateDateOfSignature.ToDateTime();
		}

		/// <summary>
		/// See base class.
		/// </summary>
		protected override void OnFormReadOut(object aObject)
		{
			// Form --> Object
			Payee aPayee = (Payee)aObject; aPayee.BeginUpdate();
			// Name
			aPayee.Name = m_aPayeeNameTextComp.Text;
			// Notes
			aPayee.NameSupplemental = m_aPayeeNotesTextComp.Text;
			// IBAN
			aPayee.IBAN = SepaIBAN.Capture(m_aIbanTextComp.Text);
			// BIC
			aPayee.BIC = SepaBIC.Capture(m_aBicTextComp.Text);
			// Bank
			aPayee.BankName = m_aBankNameTextComp.Text;
			// Currency
			AcctCurrencyInfo aCurInf = ((AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedItem);
			// Purpose
			aPayee.PaymtPurpose = new SwiftTextLines(m_aPurposeTextComp.Text);
			// Category
			aPayee.UserCategory = m_aCategoryTextComp.Text;
			// Currency
			aPayee.CurrencyCode = (aCurInf != null) ? aCurInf.Code : null;
			aPayee.Amount = m_aAmountCalcPadComp.Amount;

			// Address
			aPayee.Address = Model.Trim(m_aAddressTextComp.Text);
			// Bank Address
			aPayee.BankAddress = Model.Trim(m_aBankAddressTextComp.Text);
			// Country
			aPayee.CountryCode = ((AcctCountryInfo)m_aCountrySelectorComp.SelectedItem).Code;
			// Account #
			aPayee.AcctNo = m_aAcctNoTextComp.Text;
			// Bank Code
			aPayee.BankCode = m_aBankCodeTextComp.Text;

			// SEPA Direct Debit Mandate
			aPayee.MandateId = Model.Squeeze(m_aMandateIdTextComp.Text);
			aPayee.MandateDateOfSignature = new SwiftDate(m_aMandateDatePickerComp.Date);

			// Closes the BeginUpdate started at the top; every assignment between them is one
			// batch.
			aPayee.EndUpdate();
		}
		
		/// <summary>
		/// See base class.
		/// </summary>
		protected override string OnFormValidate(object aObject)
		{
			string sError = null;
			// Check IBAN.
			string sIBAN = SepaIBAN.Capture(m_aIbanTextComp.Text);
			// An empty or blank IBAN is allowed; only a non-empty one must pass the check.
			if ((sIBAN != null) && (sIBAN != "") && (!SepaIBAN.IsValid(sIBAN)))
				sError = /*PayeePanel_InvalidIBAN*/Txt.Get("PayeePanel_InvalidIBAN");
			else
			{
				// Check BIC.
				string sBIC = SepaBIC.Capture(m_aBicTextComp.Text);
				// A BIC is checked only when it captures to non-null.
				if ((sBIC != null) && (!SepaBIC.IsValid(sBIC)))
					sError = /*PayeePanel_InvalidBIC*/Txt.Get("PayeePanel_InvalidBIC");
				else 
				{
					// Check that address lines do not exceed length limitation.
					if (Model.IsAddressLineTooLong(m_aAddressTextComp.Text, 70))
						sError = String.Format(/*PayeePanel_AddressLineTooLong*/Txt.Get("PayeePanel_AddressLineTooLong"), 70);
					// Check that address lines do not exceed max. # of lines.
					else if (Model.GetAddressLinesCount(m_aAddressTextComp.Text) > 2)
						sError = String.Format(/*PayeePanel_AddressTooManyLines*/Txt.Get("PayeePanel_AddressTooManyLines"), 2);
					else if (Model.IsAddressLineTooLong(m_aBankAddressTextComp.Text, 70))
						sError = String.Format(/*PayeePanel_BankAddressLineTooLong*/Txt.Get("PayeePanel_BankAddressLineTooLong"), 70);
					// Check that address lines do not exceed max. # of lines.
					else if (Model.GetAddressLinesCount(m_aBankAddressTextComp.Text) > 2)
						sError = String.Format(/*PayeePanel_BankAddressTooManyLines*/Txt.Get("PayeePanel_BankAddressTooManyLines"), 2);
					else
					{
						// Check SEPA Direct Debit Mandate.
						string sMandateId = Model.Squeeze(m_aMandateIdTextComp.Text);
						// A blank mandate ID is accepted; only a given one must use the allowed
						// character set.
						if (sMandateId != null)
						{
							if (!SepaUtil.CheckCharset(sMandateId))
								sError = /*PayeePanel_InvalidMandateID*/Txt.Get("PayeePanel_InvalidMandateID");
						}
					}
				}
			}
			// Checks run in order and only the first failure is reported; null means the form is
			// valid.
			return sError;
		}

		/// <summary>
		/// See base class.
		/// </summary>
		protected override void OnFormAddObject(object aObject)
		{
			// object --> parent object / model
			Payee aPayee = (aObject as Payee);
			// Only a payee with no parent is added, so an edited payee is not added to the model a
			// second time.
			if (aPayee != null)
			{
				// place Payee object in current model
				if (aPayee.Parent == null)
					m_aModel.Payees.Add(aPayee);
			}
		}

		//-----------------------------------------------------------
		//- Components
		//-----------------------------------------------------------

		/// <summary>
		/// The associated model.
		/// </summary>
		private Model	m_aModel;

		protected abstract void ShowCategoryHelper(FormTextComponent aTextComponent, Model aModel);

		//-----------------------------------------------------------
		//- IBAN Helper
		//-----------------------------------------------------------

		#region IBAN Helper
		#region Event handling
		/// <summary>
		/// Called when the IBAN HELPER button is tapped.
		/// </summary>
		private void IbanTextComp_AccessoryClick(object sender, EventArgs e)
		{
			// Show the IBAN helper dialog.
			string sIBAN = m_aIbanTextComp.Text;
			// The helper gets the raw field text, not the captured IBAN.
			IbanHelperObject aIbanHelperObject = new IbanHelperObject(sIBAN);
			ShowIbanHelper(m_aIbanTextComp, aIbanHelperObject);
		}
		#endregion
		#endregion 

		//-----------------------------------------------------------
		//- Currency & Amount
		//-----------------------------------------------------------

		#region Currency & Amount
		#region Event handling
		/// <summary>
		/// Called when the currency selection has changed.
		/// </summary>
		private void CurrencySelectorComp_ItemSelected(object sender, EventArgs e)
		{
			// Adapt amount controls to new currency.
			AcctCurrencyInfo aCurInf = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedItem;
			if (aCurInf != null)
			{
				m_aAmountCalcPadComp.CurrencySymbol = aCurInf.SymbolOrCode;
				m_aAmountCalcPadComp.Decimals =       aCurInf.Decimals;
			}
			else	// no currency found
			{
				m_aAmountCalcPadComp.CurrencySymbol = null;
				m_aAmountCalcPadComp.Decimals =	       2;
			}
		}
		#endregion
		#endregion 

		//-----------------------------------------------------------
		//- Country
		//-----------------------------------------------------------

		#region Country
		#region Helper methods
		/// <summary>
		/// Sets a new country in the country selector.
		/// </summary>
		/// <param name="sCountryCode">The new country code.</param>
		private void _SetCountry(string sCountryCode)
		{
            // If the code is not found the selector is cleared, which leaves the mandatory country
            // empty.
            m_aCountrySelectorComp.SelectedItem = m_aModel.RegionInfo.FindCountry(sCountryCode);
		}
		#endregion 
		#endregion 

		//-----------------------------------------------------------
		//- IBAN Auto Fill
		//-----------------------------------------------------------

		#region IBAN Auto Fill
		#region Helper methods
		
private void _AutoFill()
{
	string sIBAN = SepaIBAN.Capture(m_aIbanTextComp.Text);
		
	// The IBAN should be valid.
	if (!SepaIBAN.IsValid(sIBAN))
		return;

	// From the IBAN, derive the country code and set up the country selector.
	string sCountryCode = SepaIBAN.GetCountryCode(sIBAN);

	// Every valid IBAN overrides the country, whatever the user chose.
	_SetCountry(sCountryCode);

	// From the IBAN, derive the bank name.
	if (m_fAutoBankName)
	{
		// Setting the text raises TextChanged, which may clear the flag; it is set back so the
		// next IBAN change still updates this field.
		m_aBankNameTextComp.Text = m_aModel.FindBankNameByIBAN(sIBAN, false);
		m_fAutoBankName = true;
	}
	// From the IBAN, derive the BIC.
	if (m_fAutoBIC)
	{
        // As with the bank name, the flag is restored after the TextChanged handler may have
        // cleared it.
        m_aBicTextComp.Text = m_aModel.DetermineBIC(sIBAN);
		m_fAutoBIC = true;
	}

	// For German IBANs, derive the bank account number.
	if (m_fAutoAcctNo && sCountryCode == "DE")
	{
		// Account number and bank code are derived only for German IBANs; other countries leave
		// these fields alone.
		m_aAcctNoTextComp.Text = SepaGermanIBAN.GetAcctNo(sIBAN);
		m_fAutoAcctNo = true;
	}
	// For German IBANs, derive the bank code.
	if (m_fAutoBankCode && sCountryCode == "DE")
	{
		// The flag is set again because the assignment fires TextChanged, which would turn off
		// later updates.
		m_aBankCodeTextComp.Text = SepaGermanIBAN.GetBankCode(sIBAN);
		m_fAutoBankCode = true;
	}
}
#endregion 
#endregion 

		//-----------------------------------------------------------
		//- Private members
		//-----------------------------------------------------------
		#region Private members

		/// <summary>
		/// Disable auto-bank name set when modified by the user.
		/// </summary>
		private bool	m_fAutoBankName;
		/// <summary>
		/// Disable auto-BIC set when modified by the user.
		/// </summary>
		private	bool	m_fAutoBIC;
		/// <summary>
		/// Disable auto-account # set when modified by the user.
		/// </summary>
		private	bool	m_fAutoAcctNo;
		/// <summary>
		/// Disable auto-bank code set when modified by the user.
		/// </summary>
		private	bool	m_fAutoBankCode;

		/// <summary>
		/// "Name" component.
		/// </summary>
		private FormTextComponent	m_aPayeeNameTextComp;
		/// <summary>
		/// "Notes" component.
		/// </summary>
		private FormTextComponent	m_aPayeeNotesTextComp;
		/// <summary>
		/// "IBAN" component.
		/// </summary>
		private FormTextComponent	m_aIbanTextComp;
		/// <summary>
		/// "BIC" component.
		/// </summary>
		private FormTextComponent	m_aBicTextComp;
		/// <summary>
		/// "Bank Name" component.
		/// </summary>
		private FormTextComponent	m_aBankNameTextComp;
		/// <summary>
		/// "Purpose" component.
		/// </summary>
		private FormTextComponent	m_aPurposeTextComp;
		/// <summary>
		/// "Category" component.
		/// </summary>
		private FormTextComponent	m_aCategoryTextComp;
		/// <summary>
		/// "Currency" component.
		/// </summary>
		private FormSelectorComponent	m_aCurrencySelectorComp;
		/// <summary>
		/// "Amount" component.
		/// </summary>
		private FormCalcPadComponent	m_aAmountCalcPadComp;
		/// <summary>
		/// "Address" component.
		/// </summary>
		private FormTextComponent	m_aAddressTextComp;
		/// <summary>
		/// "Bank Address" component.
		/// </summary>
		private FormTextComponent	m_aBankAddressTextComp;
		/// <summary>
		/// "Country" component.
		/// </summary>
		private FormSelectorComponent	m_aCountrySelectorComp;
		/// <summary>
		/// "Account #" component.
		/// </summary>
		private FormTextComponent	m_aAcctNoTextComp;
		/// <summary>
		/// "Bank Code" component.
		/// </summary>
		private FormTextComponent	m_aBankCodeTextComp;

		/// <summary>
		/// "Mandate ID" component.
		/// </summary>
		private FormTextComponent	m_aMandateIdTextComp;
		/// <summary>
		/// "Mandate Date" component.
		/// </summary>
		private FormDateComponent	m_aMandateDatePickerComp;
		#endregion 

		protected void UpdateIban(IbanHelperObject aIbanHelperObject)
		{
			// Disable auto-fill.
			m_fAutoBankName = false;
			// Values from the IBAN helper count as user input, so auto-fill stops overwriting
			// them.
			m_fAutoBIC = false;
			m_fAutoAcctNo = false;
			m_fAutoBankCode = false;

			// The flags are cleared before assignment; the IBAN's TextChanged then runs _AutoFill
			// with every field locked.
			m_aIbanTextComp.Text = aIbanHelperObject.IBAN;
			m_aBicTextComp.Text = aIbanHelperObject.BIC;
			m_aBankNameTextComp.Text = aIbanHelperObject.BankName;
		}
	}
}
