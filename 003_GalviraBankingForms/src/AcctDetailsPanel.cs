/*
 * Builds and runs an account-details form for one account type. OnFormCreate adds only the fields
 * that the type mask and the ModelOEM switches allow, and the optional ones stay null, so later
 * code checks them before use. OnFormFillIn copies an Acct into the fields, OnFormValidate returns
 * the first error text or null, and OnFormReadOut writes the fields back between BeginUpdate and
 * EndUpdate. Edits to IBAN, account number, bank code, country and holder name refresh the
 * description field's hint, and IBAN edits also fill in the bank fields. m_nAcctFlags is copied in
 * on fill-in, can be changed from the description accessory menu, and is written back on read-out.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	public class AcctDetailsPanel : BankingPanelImpl
	{
		// Constructors.
		/// <summary>
		/// Initializes a new instance of the <see cref="Galvira.BankingForms.AcctDetailsPanel"/> class.
		/// </summary>
		/// <param name="aModel">A model.</param>
		/// <param name="nAcctType">The account type.</param>
		public AcctDetailsPanel( Model aModel, AcctTypes nAcctType )
			: base( aModel )
		{
			// Kept for the life of the panel: OnFormCreate picks the fields from it, and
			// _UpdateAcctDescriptionHint picks the hint format from it.
			m_nAcctType = nAcctType;
		}

		// Overridden methods.

		protected override void	OnFormCreate()
		{
			this.FormTitle = Txt.Get( "AcctDetailsPanel_FormTitle" );

			this.AddHeader( AcctType.GetName( m_nAcctType ) );

			string	sDescr = Txt.Get( "AcctDetailsPanel_AcctDescriptionInfo" );
			// This is an exact comparison, so only the plain Giro type gets the extra IBAN
			// sentence. A value that merely contains the Giro bit does not.
			if ( m_nAcctType == AcctTypes.Giro )
				sDescr += " " + Txt.Get( "AcctDetailsPanel_AcctDescriptionIbanInfo" );
			AddSmallText( sDescr );

			m_aAcctNameTextComp		= AddTextComponent( Txt.Get("AcctDetailsPanel_AcctNameLabel"), FormTextInputMode.CapSentences, FormAccessory.None );
			m_aAcctNameTextComp.Mandatory = true;
			m_aAcctNameTextComp.MaxLength = 140;

			FormAccessory	nDescrAcc = FormAccessory.None;
			// Payment account types get a hint accessory on the description field. Clicking it
			// opens the menu in AcctDescriptionTextComp_AccessoryClick.
			if ( (m_nAcctType & AcctTypes.AnyPaymentAcct) != AcctTypes.None )
				nDescrAcc = FormAccessory.HintLight;
			m_aAcctDescriptionTextComp = AddTextComponent( Txt.Get("AcctDetailsPanel_AcctDescriptionLabel"), FormTextInputMode.CapWords, nDescrAcc );
			m_aAcctDescriptionTextComp.AccessoryClick += AcctDescriptionTextComp_AccessoryClick;
			m_aAcctDescriptionTextComp.SelectAllWhenFocused = true;
			m_aAcctDescriptionTextComp.MaxLength = 140;

			AddHeader( Txt.Get("AcctDetailsPanel_AcctCodes") );

			// The IBAN field exists only for types in the WithIban mask. Its handlers fill the
			// account number, bank code, BIC and country from the IBAN.
			if ( (m_nAcctType & AcctTypes.WithIban) != AcctTypes.None )
			{
				m_aIbanComp = AddIbanComponent( Txt.Get("AcctDetailsPanel_IbanLabel") );
				m_aIbanComp.TextChanged += IbanComp_TextChanged;
				m_aIbanComp.IbanHelperSelection += IbanComp_IbanHelperSelection;
			}

			m_aAcctNoTextComp = AddTextComponent( Txt.Get("AcctDetailsPanel_AcctNoLabel"), FormTextInputMode.NoCaps, FormAccessory.None );
			m_aAcctNoTextComp.MaxLength = 34;
			m_aAcctNoTextComp.Squeeze = true;
			m_aAcctNoTextComp.TextChanged += AcctNoTextComp_TextChanged;

			if ( (m_nAcctType & AcctTypes.AnyPaymentAcct) != 0 )
			{
				m_aBankCodeTextComp	= AddTextComponent( Txt.Get("AcctDetailsPanel_BankCodeLabel"), FormTextInputMode.NoCaps, FormAccessory.None );
				m_aBankCodeTextComp.MaxLength = 30;
				m_aBankCodeTextComp.Squeeze = true;
				m_aBankCodeTextComp.TextChanged += BankCodeTextComp_TextChanged;

				m_aBicTextComp = AddTextComponent( Txt.Get("AcctDetailsPanel_BicLabel"), FormTextInputMode.NoCaps, FormAccessory.None );
				m_aBicTextComp.Squeeze = true;
				m_aBicTextComp.LostFocus += BicTextComp_LostFocus;
			}

			m_aCurrencySelectorComp = AddSelectorComponent( Txt.Get("AcctDetailsPanel_CurrencyLabel") );
            // Currency is mandatory (optional only for savings accounts, which the model lacks).
            m_aCurrencySelectorComp.Mandatory = true;
			
			if ( (m_nAcctType & AcctTypes.AnyPaymentAcct) != 0 )
			{
				m_aCountrySelectorComp = AddSelectorComponent( Txt.Get("AcctDetailsPanel_CountryLabel") );
				m_aCountrySelectorComp.Mandatory = true;
				m_aCountrySelectorComp.SetItems( GetCountryItems( null ) );
				m_aCountrySelectorComp.ItemSelected += CountrySelectorComp_ItemSelected;
			}

			// The HBCI IDs are shown as disabled, info-only fields. OnFormReadOut never reads them
			// back.
			if ( !ModelOEM.NoFinTS && (m_nAcctType & AcctTypes.AnyPaymentAcct) != 0 )
			{
				m_aHbciAcctSubIDTextComp = AddTextComponent( Txt.Get("AcctDetailsPanel_HbciAcctSubIDLabel"), FormTextInputMode.InfoOnly, FormAccessory.None );
				m_aHbciAcctSubIDTextComp.Enabled = false;
				m_aHbciCustIDTextComp = AddTextComponent( Txt.Get("AcctDetailsPanel_HbciCustIDLabel"), FormTextInputMode.InfoOnly, FormAccessory.None );
				m_aHbciCustIDTextComp.Enabled = false;
			}

			m_aAcctOIDTextComp = AddTextComponent( Txt.Get("AcctDetailsPanel_AcctOIDLabel"), FormTextInputMode.InfoOnly, FormAccessory.None );
			m_aAcctOIDTextComp.Enabled = false;

			// The SEPA section needs the exact Giro type. The reference-account section further
			// down uses a bitwise test, so any type that contains the Giro bit qualifies there.
			if ( !ModelOEM.NoOrders && !ModelOEM.PayCheck && m_nAcctType == AcctTypes.Giro )
			{
				AddHeader( Txt.Get("AcctDetailsPanel_SepaSubHeader") );

				if ( !ModelOEM.NoDirDeb )
				{
					m_aCreditorIDTextComp = AddTextComponent( Txt.Get("AcctDetailsPanel_CreditorIDLabel"), FormTextInputMode.NoCaps, FormAccessory.None );
					m_aCreditorIDTextComp.LostFocus += CreditorIDTextComp_LostFocus;
				}

				m_aAcctOriginatorNameTextComp = AddTextComponent( Txt.Get("AcctDetailsPanel_AcctOriginatorNameLabel"), FormTextInputMode.CapSentences, FormAccessory.None );
				m_aAcctOriginatorNameTextComp.MaxLength = 70;
			}

			if ( (m_nAcctType & AcctTypes.AnyPaymentAcct) != 0 )
			{
				AddHeader( Txt.Get("AcctDetailsPanel_AcctHolderSubHeader") );

				m_aAcctHolderNameTextComp = AddTextComponent( Txt.Get("AcctDetailsPanel_AcctHolderNameLabel"), FormTextInputMode.CapSentences, FormAccessory.None );
				m_aAcctHolderNameTextComp.MaxLength = 70;
				m_aAcctHolderNameTextComp.TextChanged += (a,e) => {
						_UpdateAcctDescriptionHint();
				};

				m_aAcctHolderAddressTextComp = AddMultilineTextComponent( Txt.Get("AcctDetailsPanel_AcctHolderAddressLabel") );
				m_aAcctHolderAddressTextComp.MinMultipleLines = 2;
			}

			if ( !ModelOEM.NoOrders && !ModelOEM.PayCheck && (m_nAcctType & AcctTypes.Giro) != 0 )
			{
				AddHeader( Txt.Get("AcctDetailsPanel_RefAcctSubHeader") );

				m_aRefAcctIbanSelectorComp = AddSelectorComponent( Txt.Get("AcctDetailsPanel_RefAcctIBANLabel") );
			}

			// OpeningDateAcctTypes is a bit mask. Any type that shares a bit with it gets the
			// opening-date picker.
			if ( (m_nAcctType & OpeningDateAcctTypes) != 0 )
			{
				AddHeader( Txt.Get("AcctDetailsPanel_AcctDateHeader") );

				m_aAcctOpeningDate = AddDatePickerComponent( Txt.Get("AcctDetailsPanel_AcctOpeningDateLabel") );
			}
		}

		protected override void	OnFormFillIn( object aObject )
		{
			Acct	aAcct = (Acct) aObject;

			// The flags are held in a field so the accessory menu can change them before the form
			// is saved. OnFormReadOut writes this copy back to the account.
			m_nAcctFlags = aAcct.Flags;

			m_aAcctNameTextComp.Text = aAcct.AcctName;
			
			if ( m_aAcctNoTextComp != null )
				m_aAcctNoTextComp.Text = aAcct.AcctNo;
	
			if ( m_aBankCodeTextComp != null )
				m_aBankCodeTextComp.Text = aAcct.BankCode;
			
			// The currency list is limited to the currency types allowed for this account type.
			// The selector can be changed only while the account has no statement or an empty one.
			m_aCurrencySelectorComp.SetItems( GetCurrencyItems( AcctType.GetCurrencyTypes(m_nAcctType) ) );
			m_aCurrencySelectorComp.SelectedObject = ModelRegionInfo.FindCurrency(aAcct.CurrencyCode);
			m_aCurrencySelectorComp.Enabled = (aAcct.Stmt == null || aAcct.Stmt.IsEmpty);

			if ( m_aCountrySelectorComp != null )
				m_aCountrySelectorComp.SelectedObject = ModelRegionInfo.FindCountry(aAcct.CountryCode);

			if ( m_aHbciAcctSubIDTextComp != null )
				m_aHbciAcctSubIDTextComp.Text = aAcct.HbciAcctSubID;

			if ( m_aHbciCustIDTextComp != null )
				m_aHbciCustIDTextComp.Text = aAcct.HbciCustID;

			if ( m_aAcctOIDTextComp != null )
				m_aAcctOIDTextComp.Text = aAcct.OID.ToString();

			if ( m_aIbanComp != null )
				m_aIbanComp.Text = aAcct.IBAN;

			if ( m_aBicTextComp != null )
				m_aBicTextComp.Text = aAcct.BIC;
				
			if ( m_aCreditorIDTextComp != null )
				m_aCreditorIDTextComp.Text = SepaCreditorID.Format( aAcct.CreditorID );

			if ( m_aAcctOriginatorNameTextComp != null )
				m_aAcctOriginatorNameTextComp.Text = aAcct.AcctOriginatorName;

			if ( m_aAcctDescriptionTextComp != null )
				m_aAcctDescriptionTextComp.Text = aAcct.AcctDescription;

			if ( m_aAcctHolderNameTextComp != null ) {
				m_aAcctHolderNameTextComp.Text = aAcct.AcctHolderName;
				// For this OEM name, the holder name can be edited only on offline accounts.
				// OnFormReadOut skips the field while it is disabled.
				if ( ModelOEM.OEMName == "GARDANIX" )
					m_aAcctHolderNameTextComp.Enabled = aAcct.IsOfflineAccount;
			}

			if ( m_aAcctHolderAddressTextComp != null )
				m_aAcctHolderAddressTextComp.Text = aAcct.AcctHolderAddress;

			if ( m_aRefAcctIbanSelectorComp != null )
			{
				List<string>	aIbanList = new List<string>();
				// The choices are the IBANs of every other account that has a non-null IBAN; the
				// edited account is left out and duplicates are kept. Example: accounts A
				// (edited), B with an IBAN, and C without one give a one-entry list holding B's
				// IBAN.
				foreach ( Acct aAcctOther in (ModelCollection) Model.Accts )
				{
					if ( aAcctOther != aAcct && aAcctOther.IBAN != null )
						aIbanList.Add( aAcctOther.IBAN );
				}
				m_aRefAcctIbanSelectorComp.SetStrings( aIbanList.ToArray() );
				
				m_aRefAcctIbanSelectorComp.Text = aAcct.RefAcctIBAN;
			}

			if ( m_aAcctOpeningDate != null )
				m_aAcctOpeningDate.Date = aAcct.OpeningDate;

			// The stored default display string is set last, as the starting hint.
			// _UpdateAcctDescriptionHint does nothing while FormFillingIn is set, so it does not
			// overwrite this hint then.
			if ( m_aAcctDescriptionTextComp != null )
				m_aAcctDescriptionTextComp.Hint = aAcct.DefaultAcctInfoDisplayString;
		}

		protected override void	OnFormReadOut( object aObject  )
		{
			Acct	aAcct = (Acct) aObject;

			// All writes are grouped between BeginUpdate and EndUpdate. Any new write-back belongs
			// inside this pair.
			aAcct.BeginUpdate();

			aAcct.Flags = m_nAcctFlags;

			aAcct.AcctName = m_aAcctNameTextComp.Text;

			if ( m_aAcctNoTextComp != null )
				aAcct.AcctNo = m_aAcctNoTextComp.Text;

			if ( m_aBankCodeTextComp != null )
				aAcct.BankCode = m_aBankCodeTextComp.Text;
			
			// A disabled currency selector, meaning the account has statement data, leaves the
			// stored currency unchanged. An empty selection clears the code to null.
			if ( m_aCurrencySelectorComp.Enabled )
			{
				AcctCurrencyInfo	aCurrencyInfo = (AcctCurrencyInfo) m_aCurrencySelectorComp.SelectedObject;
				aAcct.CurrencyCode = ( aCurrencyInfo != null ? aCurrencyInfo.Code : null );
			}
			
			if ( m_aCountrySelectorComp != null )
				aAcct.CountryCode = _GetSelectedCountryCode();
	
			if ( m_aIbanComp != null )
				aAcct.IBAN = m_aIbanComp.Text;

			if ( m_aBicTextComp != null )
				aAcct.BIC = SepaBIC.Capture( m_aBicTextComp.Text );

			if ( m_aCreditorIDTextComp != null )
				aAcct.CreditorID = SepaCreditorID.Capture( m_aCreditorIDTextComp.Text );

			if ( m_aAcctOriginatorNameTextComp != null )
				aAcct.AcctOriginatorName = m_aAcctOriginatorNameTextComp.Text;

			if ( m_aAcctDescriptionTextComp != null )
				aAcct.AcctDescription = m_aAcctDescriptionTextComp.Text;

			// The holder name is read back only when its field is enabled. For the "GARDANIX" OEM
			// the field is disabled on accounts that are not offline, and the stored name then
			// stays untouched.
			if ( m_aAcctHolderNameTextComp != null && m_aAcctHolderNameTextComp.Enabled )
				aAcct.AcctHolderName = m_aAcctHolderNameTextComp.Text;

			if ( m_aAcctHolderAddressTextComp != null )
				aAcct.AcctHolderAddress = m_aAcctHolderAddressTextComp.Text;

			if ( m_aRefAcctIbanSelectorComp != null )
				aAcct.RefAcctIBAN = SepaIBAN.Capture( m_aRefAcctIbanSelectorComp.Text );

			if ( m_aAcctOpeningDate != null )
				aAcct.OpeningDate = m_aAcctOpeningDate.Date;

			aAcct.EndUpdate();
		}

		/// <summary>
		/// The checks run in a fixed order: name, BIC, creditor ID, address, then opening date. The
		/// first failure's message is returned, and null means the form is valid.
		/// </summary>
		protected override string OnFormValidate( object aObject )
		{
			Acct	aAcct = (Acct) aObject;

			// A name that Model.Trim turns into null fails as missing.
			string	sAcctName = Model.Trim(m_aAcctNameTextComp.Text);
			if ( sAcctName == null )
				return Txt.Get("AcctDetailsPanel_AcctNameRequired");

			if ( m_aBicTextComp != null )
			{
				string	sBIC = SepaBIC.Capture( m_aBicTextComp.Text );
				// The BIC is optional: a capture of null passes. Only a non-null value that
				// SepaBIC.IsValid rejects is an error.
				if ( sBIC != null && !SepaBIC.IsValid(sBIC) )
					return Txt.Get("AcctDetailsPanel_ValidOptionalBicRequired");
			}

			if ( m_aCreditorIDTextComp != null )
			{
				string	sCreditorID = SepaCreditorID.Capture( m_aCreditorIDTextComp.Text );				
				if ( !string.IsNullOrEmpty(sCreditorID) && !SepaCreditorID.IsValid(sCreditorID) )
					return Txt.Get("AcctDetailsPanel_ValidOptionalCreditorIDRequired");
			}

			if ( m_aAcctHolderAddressTextComp != null )
			{
				string	sAddress = m_aAcctHolderAddressTextComp.Text;
				// The address may have at most 2 lines of at most 35 characters each. Example:
				// three short lines pass the length check and then fail the line-count check.
				if ( Model.IsAddressLineTooLong( sAddress, 35 ) )
					return Txt.Format("AcctDetailsPanel_AddressLineTooLong", 35 );
				if ( Model.GetAddressLinesCount( sAddress ) > 2 )
					return Txt.Format("AcctDetailsPanel_AddressTooManyLines", 2 );
			}

			if ( m_aAcctOpeningDate != null ) {
				DateTime	dtDate = m_aAcctOpeningDate.Date;
				// The picked date is compared with midnight today, so today's date at midnight
				// passes and any later value is rejected.
				if ( dtDate > DateTime.Today )
					return Txt.Get( "AcctDetailsPanel_OpeningDateFuture" );
			}

			return null;
		}

		// Private methods.
		private void	AcctDescriptionTextComp_AccessoryClick( object sender, EventArgs e )
		{
			// Item 0 means the account-number hint and item 1 means the account-holder hint. The
			// callback relies on this order.
			FormSelectorItem[] 	aItems = new FormSelectorItem[] {
				new FormSelectorItem( Txt.Get("AcctDetailsPanel_AcctDescriptionAcctNo"), null, null, null, null, FormSelectorItemFlags.Default | FormSelectorItemFlags.LoosingHighlight ),
				new FormSelectorItem( Txt.Get("AcctDetailsPanel_AcctDescriptionAcctHolder"), null, null, null, null, FormSelectorItemFlags.Default | FormSelectorItemFlags.LoosingHighlight ),
			};
			
			ShowSelection( null, aItems, m_aAcctDescriptionTextComp, (nIndex) =>
				{
					// Only index 1 sets NameWithAcctDescr; any other index clears it. The text is
					// then cleared so that the refreshed hint is what the user sees.
					if ( nIndex == 1 )
						m_nAcctFlags |= AcctFlags.NameWithAcctDescr;
					else
						m_nAcctFlags &= ~AcctFlags.NameWithAcctDescr;
					m_aAcctDescriptionTextComp.Text = null;
					_UpdateAcctDescriptionHint();
				}
			);
		}

		private void AcctNoTextComp_TextChanged( object sender, EventArgs e )
		{
			// Changes made while the form is being filled in are ignored, so they do not replace
			// the stored hint.
			if ( !FormFillingIn )
				_UpdateAcctDescriptionHint();
		}

		private void BankCodeTextComp_TextChanged( object sender, EventArgs e )
		{
			if ( !FormFillingIn )
				_UpdateAcctDescriptionHint();
		}

		private void CountrySelectorComp_ItemSelected( object sender, EventArgs e )
		{
			if ( !FormFillingIn )
				_UpdateAcctDescriptionHint();
		}

		private void	CreditorIDTextComp_LostFocus( object sender, EventArgs e )
		{
			// The field is reformatted only when the capture gives a non-empty ID. Otherwise the
			// typed text stays as it is.
			string	sCreditorID = SepaCreditorID.Capture( m_aCreditorIDTextComp.Text );
			if ( !string.IsNullOrEmpty( sCreditorID ) )
				m_aCreditorIDTextComp.Text = SepaCreditorID.Format( sCreditorID );
		}

		private void	IbanComp_TextChanged( object sender, EventArgs e )
		{
			if ( !FormFillingIn ) {
				// Bank fields are filled first so the hint below uses the updated bank code and
				// account number.
				_AutoBankInfo( m_aIbanComp.Text );
				_UpdateAcctDescriptionHint();
			}
		}

		private void	IbanComp_IbanHelperSelection( object sender, IbanHelperEventArgs e )
		{
			// A helper pick copies BIC, account number, bank code and country, then refreshes the
			// hint. The IBAN field is not changed here.
			IbanHelperObject	aSelObj = e.IbanHelperObject;
			if ( aSelObj != null )
			{
                if ( m_aBicTextComp != null )
					m_aBicTextComp.Text = aSelObj.BIC;
				if ( m_aAcctNoTextComp != null )
					m_aAcctNoTextComp.Text = aSelObj.AcctNo;
				if ( m_aBankCodeTextComp != null )
					m_aBankCodeTextComp.Text = aSelObj.BankCode;
				if ( m_aCountrySelectorComp != null )
					m_aCountrySelectorComp.SelectedObject = ModelRegionInfo.FindCountry( aSelObj.CountryCode );
				_UpdateAcctDescriptionHint();
			}
		}

		private void	BicTextComp_LostFocus( object sender, EventArgs e )
		{
			// On losing focus, the BIC field is replaced with its captured form unless the capture
			// is empty.
			string	sBIC = SepaBIC.Capture( m_aBicTextComp.Text );
			if ( !string.IsNullOrEmpty( sBIC ) )
				m_aBicTextComp.Text = sBIC;
		}

		private void	_AutoBankInfo( string sIBAN )
		{
			// Nothing changes unless the text captures as an IBAN. When it does, the account
			// number and bank code are overwritten, and the BIC is cleared if no bank info is
			// found.
			SepaIBAN	aIBAN = SepaIBAN.TryCapture(sIBAN);
			if ( !aIBAN.IsNull )
			{
				if ( m_aAcctNoTextComp != null )
					m_aAcctNoTextComp.Text = aIBAN.AcctNo;
				if ( m_aBankCodeTextComp != null )
					m_aBankCodeTextComp.Text = aIBAN.BankCode;
				SepaBankInfo	aBankInfo = GetBankInfo( sIBAN );
				if ( m_aBicTextComp != null )
					m_aBicTextComp.Text = ( aBankInfo != null ? aBankInfo.BIC.BIC : null );
				if ( m_aCountrySelectorComp != null ) {
					// The country comes from the bank info's BIC when that is available, and from
					// the IBAN's own country code otherwise.
					string	sCountryCode = ( aBankInfo != null ? aBankInfo.BIC.CountryCode : null )
						?? aIBAN.CountryCode;
					m_aCountrySelectorComp.SelectedObject = ModelRegionInfo.FindCountry( sCountryCode );
				}
			}
		}

		/// <summary>
		/// The hint is the holder name when NameWithAcctDescr is set, the type is a payment type
		/// and the name is not empty. Otherwise the exact type picks the format: Giro uses
		/// FormatAcctNo, CreditCard uses FormatCreditCardNo, and any other type gets a null hint,
		/// which clears it.
		/// </summary>
		private void	_UpdateAcctDescriptionHint()
		{
			if ( !FormFillingIn )
			{
				string	sHint = null;

				string	sAcctHolderName = m_aAcctHolderNameTextComp?.Text;
				if ( (m_nAcctFlags & AcctFlags.NameWithAcctDescr) != 0 && (m_nAcctType & AcctTypes.AnyPaymentAcct) != 0
					 && !string.IsNullOrEmpty( sAcctHolderName ) )
				{
					sHint = sAcctHolderName;
				}
				else
				{
					string	sCountryCode = _GetSelectedCountryCode();
					string	sBankCode = m_aBankCodeTextComp?.Text;
					string	sAcctNo = m_aAcctNoTextComp?.Text;
					string	sIBAN = m_aIbanComp?.Text;
					switch ( m_nAcctType )
					{
						case AcctTypes.Giro: {
							sHint = Acct.FormatAcctNo( sCountryCode, sBankCode, sAcctNo, sIBAN );
						}	break;
						case AcctTypes.CreditCard: {
							sHint = Acct.FormatCreditCardNo( sAcctNo, true );
						}	break;
					}
				}

				m_aAcctDescriptionTextComp.Hint = sHint;
			}
		}

		private	string	_GetSelectedCountryCode()
		{
			// Falls back to the model's default country when there is no country selector or
			// nothing is selected.
			string	sCountryCode = ModelRegionInfo.DefaultCountryCode;
			if ( m_aCountrySelectorComp != null )
			{
				AcctCountryInfo	aCountryInfo = (AcctCountryInfo) m_aCountrySelectorComp.SelectedObject;
				if ( aCountryInfo != null )
					sCountryCode = aCountryInfo.Code;
			}
			return sCountryCode;
		}

		/// <summary>
		/// Mask of the account types that show an opening date; OnFormCreate tests it with a
		/// bitwise AND.
		/// </summary>
		private const AcctTypes				OpeningDateAcctTypes = (AcctTypes) 0x67;

		private AcctTypes					m_nAcctType;
		/// <summary>
		/// Working copy of the account's flags, loaded in OnFormFillIn and saved in OnFormReadOut.
		/// </summary>
		private AcctFlags					m_nAcctFlags;
		private FormTextComponent			m_aAcctNameTextComp;
		private FormTextComponent			m_aAcctDescriptionTextComp;
		private IbanComponent				m_aIbanComp;
		private FormTextComponent			m_aAcctNoTextComp;
		private FormTextComponent			m_aBankCodeTextComp;
		private FormTextComponent			m_aBicTextComp;
		private FormSelectorComponent		m_aCurrencySelectorComp;
		private FormSelectorComponent		m_aCountrySelectorComp;
		private FormTextComponent			m_aHbciAcctSubIDTextComp;
		private FormTextComponent			m_aHbciCustIDTextComp;
		private FormTextComponent			m_aAcctOIDTextComp;
		private FormTextComponent			m_aCreditorIDTextComp;
		private FormTextComponent			m_aAcctOriginatorNameTextComp;
		private FormTextComponent			m_aAcctHolderNameTextComp;
		private FormTextComponent			m_aAcctHolderAddressTextComp;
		private FormSelectorComponent		m_aRefAcctIbanSelectorComp;
		private FormDateComponent			m_aAcctOpeningDate;
	}
}
