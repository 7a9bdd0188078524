/*
 * Builds and drives an account-editing form whose fields depend on the account type's bit masks,
 * so each component field stays null when its mask is absent. The form framework calls
 * OnFormCreate first, then OnFormFillIn to copy an Acct into the fields, OnFormValidate to check
 * input and OnFormReadOut to write fields back. While the user edits account number, bank code or
 * country, handlers recompute IBAN and BIC through the model. The two auto flags keep that from
 * overwriting values the user typed.
 */
using System;
using System.Collections.Generic;

using Galvira.Crypto;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;
using Galvira.Util;

namespace Galvira.Banking {

	/// <summary>
	/// The Acct handled in fill-in, validate and read-out is the same object, cast from the
	/// framework's object argument.
	/// </summary>
	public class AcctDetailsPanel:FormPanelImpl {

		private Model m_aModel;
		private AcctTypes m_nAcctType;
		private AcctCurrencyInfo[] m_vCurrencies;
		private AcctCountryInfo[] m_vCountries;
		/// <summary>
		/// True while the IBAN field is empty or was last filled automatically, so _AutoIBAN may
		/// overwrite it; typing a non-empty IBAN turns it off.
		/// </summary>
		private bool m_fAutoIBAN;
		/// <summary>
		/// Same rule as m_fAutoIBAN, for the BIC field and _AutoBIC.
		/// </summary>
		private bool m_fAutoBIC;

		private FormTextComponent m_aAcctNameTextComp;
		private FormTextComponent m_aAcctDescriptionTextComp;
		private FormTextComponent m_aAcctNoTextComp;
		private FormTextComponent m_aBankCodeTextComp;
		private FormSelectorComponent m_aCurrencySelectorComp;
		private FormSelectorComponent m_aCountrySelectorComp;
		private FormTextComponent m_aSubAcctTextComp;
		private FormTextComponent m_aIbanTextComp;
		private FormTextComponent m_aBicTextComp;
		private FormTextComponent m_aCreditorIDTextComp;
		private FormTextComponent m_aAcctHolderNameTextComp;
		private FormTextComponent m_aAcctHolderAddressTextComp;
		private FormSelectorComponent m_aRefAcctIbanSelectorComp;

		public AcctDetailsPanel(Model aModel,
				AcctTypes nAcctType) {
			m_nAcctType = nAcctType;
			m_aModel = aModel;
			// Only currencies of type Active are offered in the selector, so an account whose
			// stored currency is not among them may fill in with no match selected.
			m_vCurrencies = aModel.RegionInfo.GetCurrencies(
				AcctCurrencyTypes.Active);
			m_vCountries = aModel.RegionInfo.GetCountries();
			m_fAutoIBAN = true;
			m_fAutoBIC = true;
		}

		protected override void OnFormCreate() {
			AddHeader(AcctType.GetName(m_nAcctType));
			m_aAcctNameTextComp = AddTextComponent(
				Txt.Get("AcctDetailsPanel_AcctNameLabel"),
				FormTextInputMode.TextTitleCase,
				FormAccessory.None);
			m_aAcctNameTextComp.Mandatory = true;
			m_aAcctNameTextComp.MaxLength = 140;
			m_aAcctDescriptionTextComp = AddTextComponent(
				Txt.Get("AcctDetailsPanel_AcctDescriptionLabel"),
				FormTextInputMode.TextSentenceCase,
				FormAccessory.None);
			m_aAcctDescriptionTextComp.MaxLength = 140;
			m_aAcctNoTextComp = AddTextComponent(
				Txt.Get("AcctDetailsPanel_AcctNoLabel"),
				FormTextInputMode.TextUpperCase,
				FormAccessory.None);
			m_aAcctNoTextComp.MaxLength = 34;
			m_aAcctNoTextComp.TextChanged +=
				new EventHandler(AcctNoTextComp_TextChanged);
			// Fields outside the account type's masks are never created, which is why later
			// methods test each component for null before use.
			if ((m_nAcctType & AcctTypes.SepaMasks) != AcctTypes.None) {
				m_aBankCodeTextComp = AddTextComponent(
					Txt.Get("AcctDetailsPanel_BankCodeLabel"),
					FormTextInputMode.TextUpperCase,
					FormAccessory.None);
				m_aBankCodeTextComp.MaxLength = 30;
				m_aBankCodeTextComp.TextChanged +=
					new EventHandler(BankCodeTextComp_TextChanged);
			}
			if ((m_nAcctType & AcctTypes.MoneyMasks) != AcctTypes.None) {
				m_aCurrencySelectorComp = AddSelectorComponent(
					Txt.Get("AcctDetailsPanel_CurrencyLabel"));
				m_aCurrencySelectorComp.Mandatory = true;
				m_aCurrencySelectorComp.SetItems(m_vCurrencies);
			}
			if ((m_nAcctType & AcctTypes.SepaMasks) != AcctTypes.None) {
				m_aCountrySelectorComp = AddSelectorComponent(
					Txt.Get("AcctDetailsPanel_CountryLabel"));
				m_aCountrySelectorComp.Mandatory = true;
				m_aCountrySelectorComp.SetItems(m_vCountries);
				m_aCountrySelectorComp.ItemSelected +=
					new EventHandler(CountrySelectorComp_ItemSelected);
			}
			if ((m_nAcctType & AcctTypes.SepaMasks) != AcctTypes.None) {
				m_aSubAcctTextComp = AddTextComponent(
					Txt.Get("AcctDetailsPanel_SubAcctLabel"),
					FormTextInputMode.Text,
					FormAccessory.None);
				// Shown read-only; it only displays HbciAcctSubID and is never read back in
				// OnFormReadOut.
				m_aSubAcctTextComp.Enabled = false;
			}
			if ((m_nAcctType & AcctTypes.IBanMasks) != AcctTypes.None) {
				AddHeader(Txt.Get("AcctDetailsPanel_SepaSubHeader"));
				m_aIbanTextComp = AddTextComponent(
					Txt.Get("AcctDetailsPanel_IbanLabel"),
					FormTextInputMode.TextUpperCase,
					FormAccessory.None);
				m_aIbanTextComp.TextChanged +=
					new EventHandler(IbanTextComp_TextChanged);
				m_aIbanTextComp.LostFocus +=
					new EventHandler(IbanTextComp_LostFocus);
				m_aBicTextComp = AddTextComponent(
					Txt.Get("AcctDetailsPanel_BicLabel"),
					FormTextInputMode.TextUpperCase,
					FormAccessory.None);
				m_aBicTextComp.TextChanged +=
					new EventHandler(BicTextComp_TextChanged);
				m_aBicTextComp.LostFocus +=
					new EventHandler(BicTextComp_LostFocus);
				m_aCreditorIDTextComp = AddTextComponent(
					Txt.Get("AcctDetailsPanel_CreditorIDLabel"),
					FormTextInputMode.TextUpperCase,
					FormAccessory.None);
				m_aCreditorIDTextComp.LostFocus +=
					new EventHandler(CreditorIDTextComp_LostFocus);
			}
			if ((m_nAcctType & AcctTypes.SepaMasks) != AcctTypes.None) {
				AddHeader(Txt.Get("AcctDetailsPanel_AcctHolderSubHeader"));
				m_aAcctHolderNameTextComp = AddTextComponent(
					Txt.Get("AcctDetailsPanel_AcctHolderNameLabel"),
					FormTextInputMode.TextTitleCase,
					FormAccessory.None);
				m_aAcctHolderNameTextComp.MaxLength = 70;
				m_aAcctHolderAddressTextComp = AddMultilineTextComponent(
					Txt.Get("AcctDetailsPanel_AcctHolderAddressLabel"));
				// Only sets the minimum visible lines; the limit of 2 lines and 35 characters per
				// line is enforced in OnFormValidate.
				m_aAcctHolderAddressTextComp.MinMultipleLines = 2;
			}
			if ((m_nAcctType & AcctTypes.IBanMasks) != AcctTypes.None) {
				AddHeader(Txt.Get("AcctDetailsPanel_RefAcctSubHeader"));
				m_aRefAcctIbanSelectorComp = AddSelectorComponent(
					Txt.Get("AcctDetailsPanel_RefAcctIBANLabel"));
			}
		}

		protected override void OnFormFillIn(object aObject) {
			Acct aAcct  = (Acct) aObject;
			m_aAcctNameTextComp.Text = aAcct.AcctName;
			if(m_aAcctNoTextComp != null) {
				m_aAcctNoTextComp.Text = aAcct.AcctNo;
			}
			if(m_aBankCodeTextComp != null) {
				m_aBankCodeTextComp.Text = aAcct.BankCode;
			}
			if(m_aCurrencySelectorComp != null) {
				m_aCurrencySelectorComp.SelectedItem =
					m_aModel.RegionInfo.FindCurrency(aAcct.Currency);
			}
			if(m_aCountrySelectorComp != null) {
				m_aCountrySelectorComp.SelectedItem =
					m_aModel.RegionInfo.FindCountry(aAcct.CountryCode);
			}
			if(m_aSubAcctTextComp != null) {
				m_aSubAcctTextComp.Text = aAcct.HbciAcctSubID;
			}
			if(m_aIbanTextComp != null) {
				m_aIbanTextComp.Text = aAcct.IBAN;
				// An account loaded with no IBAN keeps auto-fill on, while a stored IBAN turns it
				// off so later edits to account number or bank code leave it alone.
				m_fAutoIBAN = Model.Squeeze(m_aIbanTextComp.Text) == null;
			}
			if(m_aBicTextComp != null) {
				m_aBicTextComp.Text = aAcct.BIC;
				m_fAutoBIC = Model.Squeeze(m_aBicTextComp.Text) == null;
			}
			if(m_aCreditorIDTextComp != null) {
				m_aCreditorIDTextComp.Text = aAcct.CreditorID;
			}
			if(m_aAcctDescriptionTextComp != null) {
				m_aAcctDescriptionTextComp.Text = aAcct.AcctDescription;
			}
			if(m_aAcctHolderNameTextComp != null) {
				m_aAcctHolderNameTextComp.Text = aAcct.AcctHolderName;
			}
			if(m_aAcctHolderAddressTextComp != null) {
				m_aAcctHolderAddressTextComp.Text = aAcct.AcctHolderAddress;
			}
			if(m_aRefAcctIbanSelectorComp != null) {
				List<string> aItems = new List<string>();
				foreach(Acct aOtherAcct in m_aModel.Accts) {
					// Reference comparison skips the account being edited even if another account
					// compares equal to it; accounts without an IBAN are left out of the list.
					if((object)aOtherAcct != (object)aAcct && aOtherAcct.IBAN != null) {
						aItems.Add(aOtherAcct.IBAN);
					}
				}
				m_aRefAcctIbanSelectorComp.SetItems(aItems.ToArray());
				// Text is set rather than SelectedItem, so a stored reference IBAN still shows
				// when no other account currently carries it.
				m_aRefAcctIbanSelectorComp.Text = aAcct.RefAcctIBAN;
			}
		}

		protected override void OnFormReadOut(object aObject) {
			base.OnFormReadOut(aObject);
			Acct aAcct  = (Acct) aObject;
			// The field assignments are bracketed by BeginUpdate and EndUpdate so the account sees
			// them as one update.
			aAcct.BeginUpdate();
			aAcct.AcctName = m_aAcctNameTextComp.Text;
			if(m_aAcctNoTextComp != null) {
				aAcct.AcctNo = m_aAcctNoTextComp.Text;
			}
			if(m_aBankCodeTextComp != null) {
				aAcct.BankCode = m_aBankCodeTextComp.Text;
			}
			if(m_aCurrencySelectorComp != null) {
				AcctCurrencyInfo aCurrencyInfo = (AcctCurrencyInfo)
					m_aCurrencySelectorComp.SelectedItem;
				// An empty selector stores a null currency, as an empty country selector below
				// stores a null country code.
				aAcct.Currency = (aCurrencyInfo != null) ?
					aCurrencyInfo.Code : null;
			}
			if(m_aCountrySelectorComp != null) {
				AcctCountryInfo aCountryInfo = (AcctCountryInfo)
					m_aCountrySelectorComp.SelectedItem;
				aAcct.CountryCode = (aCountryInfo != null) ?
					aCountryInfo.Code : null;
			}
			if(m_aIbanTextComp != null) {
				// IBAN values pass through SepaIBAN.Capture and the BIC through Model.Squeeze
				// before storage, the same normalisation OnFormValidate checks against.
				aAcct.IBAN = SepaIBAN.Capture(m_aIbanTextComp.Text);
			}
			if(m_aBicTextComp != null) {
				aAcct.BIC = Model.Squeeze(m_aBicTextComp.Text);
			}
			if(m_aCreditorIDTextComp != null) {
				aAcct.CreditorID =
					SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);
			}
			if(m_aAcctDescriptionTextComp != null) {
				aAcct.AcctDescription = m_aAcctDescriptionTextComp.Text;
			}
			if(m_aAcctHolderNameTextComp != null) {
				aAcct.AcctHolderName = m_aAcctHolderNameTextComp.Text;
			}
			if(m_aAcctHolderAddressTextComp != null) {
				aAcct.AcctHolderAddress = m_aAcctHolderAddressTextComp.Text;
			}
			if(m_aRefAcctIbanSelectorComp != null) {
				aAcct.RefAcctIBAN = SepaIBAN.Capture(m_aRefAcctIbanSelectorComp.Text);
			}
			aAcct.EndUpdate();
		}

		/// <summary>
		/// Returns the first error message found, in field order, or null when every check passes;
		/// the IBAN, BIC and creditor ID checks only fire on non-empty input.
		/// </summary>
		protected override string OnFormValidate(object aObject) {
			Acct aAcct = (Acct) aObject;
			string sAcctName = Model.Trim(m_aAcctNameTextComp.Text);
			if(sAcctName == null) {
				return Txt.Get("AcctDetailsPanel_AcctNameRequired");
			}
			// The duplicate-name lookup runs only when the trimmed name differs from the stored
			// one, e.g. stored "Savings" and typed " Savings " trim to equal, so the account does
			// not clash with itself.
			if(sAcctName != aAcct.AcctName &&
					m_aModel.Accts.FindAcct(sAcctName) != null) {
				return Txt.Get("AcctDetailsPanel_UniqueAcctNameRequired");
			}
			if(m_aIbanTextComp != null) {
				string sIban = SepaIBAN.Capture(m_aIbanTextComp.Text);
				if (!string.IsNullOrEmpty(sIban) && !SepaIBAN.IsValid(sIban)) {
					return Txt.Get("AcctDetailsPanel_ValidOptionalIbanRequired");
				}
			}
			if(m_aBicTextComp != null) {
				string sBic = Model.Squeeze(m_aBicTextComp.Text);
				if(sBic != null && !SepaBIC.IsValid(sBic)) {
					return Txt.Get("AcctDetailsPanel_ValidOptionalBicRequired");
				}
			}
			if(m_aCreditorIDTextComp != null) {
				string sCreditorID =
					SepaCreditorID.Capture(m_aCreditorIDTextComp.Text);
				if(!string.IsNullOrEmpty(sCreditorID) &&
						!SepaCreditorID.IsValid(sCreditorID)) {
					return Txt.Get("AcctDetailsPanel_ValidOptionalCreditorIDRequired");
				}
			}
			if(m_aAcctHolderAddressTextComp != null) {
				string sPostalAddress = m_aAcctHolderAddressTextComp.Text;
				// Rejects any address line longer than 35 characters before counting lines, so an
				// over-long line is reported even if the line count is also too high.
				if(Model.IsAddressLineTooLong(sPostalAddress, 35)) {
					return Txt.Format("AcctDetailsPanel_AddressLineTooLong",
						35);
				}
				if(Model.GetAddressLinesCount(sPostalAddress) > 2) {
					return Txt.Format("AcctDetailsPanel_AddressTooManyLines",
						2);
				}
			}
			return null;
		}

		private void AcctNoTextComp_TextChanged(object sender, EventArgs e) {
			// FormFillingIn is true while OnFormFillIn assigns texts, so loading an account does
			// not trigger IBAN derivation or reset the auto flags; OnFormFillIn sets those flags
			// itself.
			if(!FormFillingIn) {
				_AutoIBAN();
			}
		}

		private void BankCodeTextComp_TextChanged(object sender, EventArgs e) {
			if(!FormFillingIn) {
				_AutoIBAN();
				_AutoBIC();
			}
		}

		private void CountrySelectorComp_ItemSelected(object sender, EventArgs e) {
			if(!FormFillingIn) {
				if(m_aCurrencySelectorComp != null) {
					AcctCountryInfo aCountryInfo = (AcctCountryInfo)
						m_aCountrySelectorComp.SelectedItem;
					// Picking a country also switches the currency to that country's CurrencyCode
					// before IBAN and BIC are derived again.
					m_aCurrencySelectorComp.SelectedItem =
						m_aModel.RegionInfo.FindCurrency(aCountryInfo.CurrencyCode);
				}
				_AutoIBAN();
				_AutoBIC();
			}
		}

		private void IbanTextComp_TextChanged(object sender, EventArgs e) {
			if(!FormFillingIn) {
				// Any user edit decides the flag anew: clearing the field re-enables auto-fill,
				// typing text disables it.
				m_fAutoIBAN =
					Model.Squeeze(m_aIbanTextComp.Text) == null;
			}
		}

		private void IbanTextComp_LostFocus(object sender, EventArgs e) {
			string sIban = m_aIbanTextComp.Text;
			string sFormatted = FinModel.Util.FormatIban(sIban);
			// The field is replaced only when formatting yields a non-empty result, so input
			// FormatIban cannot handle is left as typed.
			if(!string.IsNullOrEmpty(sFormatted)) {
				m_aIbanTextComp.Text = sFormatted;
			}
		}

		private void BicTextComp_TextChanged(object sender, EventArgs e) {
			if(!FormFillingIn) {
				m_fAutoBIC =
					Model.Squeeze(m_aBicTextComp.Text) == null;
			}
		}

		private void BicTextComp_LostFocus(object sender, EventArgs e) {
			string sBic = m_aBicTextComp.Text;
			string sFormatted = FinModel.Util.FormatBic(sBic);
			if(!string.IsNullOrEmpty(sFormatted)) {
				m_aBicTextComp.Text = sFormatted;
			}
		}

		/// <summary>
		/// Unlike the IBAN and BIC handlers, this one normalises with SepaCreditorID.Capture, the
		/// same routine used by validation and read-out.
		/// </summary>
		private void CreditorIDTextComp_LostFocus(object sender, EventArgs e) {
			string sCreditorID = m_aCreditorIDTextComp.Text;
			string sCaptured = SepaCreditorID.Capture(sCreditorID);
			if(!string.IsNullOrEmpty(sCaptured)) {
				m_aCreditorIDTextComp.Text = sCaptured;
			}
		}

		private void _AutoIBAN() {
			// Derives only for an account type exactly equal to AcctTypes.Bank, not for every type
			// in the SEPA masks.
			if(m_fAutoIBAN  && m_nAcctType == AcctTypes.Bank) {
				AcctCountryInfo aCountryInfo = (AcctCountryInfo)
					m_aCountrySelectorComp.SelectedItem;
				string sCountryCode = (aCountryInfo != null) ?
					aCountryInfo.Code : "DE";
				string sAcctNo = Model.Squeeze(m_aAcctNoTextComp.Text);
				string sBankCode = Model.Squeeze(m_aBankCodeTextComp.Text);
				string sIban;
				string sBic;
				// DetermineIBAN also returns a BIC, which is discarded here; _AutoBIC obtains its
				// value through a separate DetermineBIC call.
				m_aModel.DetermineIBAN(sCountryCode, sBankCode, sAcctNo,
					out sIban, out sBic);
				m_aIbanTextComp.Text = sIban;
				// Restored to true because assigning the text can pass through
				// IbanTextComp_TextChanged, which would turn auto-fill off whenever the derived
				// IBAN is non-empty.
				m_fAutoIBAN = true;
			}
		}

		private void _AutoBIC() {
			// Uses the same Bank-only guard and "DE" fallback as _AutoIBAN, so a BIC derived here
			// always uses the same inputs as the IBAN.
			if(m_fAutoBIC  && m_nAcctType == AcctTypes.Bank) {
				AcctCountryInfo aCountryInfo = (AcctCountryInfo)
					m_aCountrySelectorComp.SelectedItem;
				string sCountryCode = (aCountryInfo != null) ?
					aCountryInfo.Code : "DE";
				string sAcctNo = Model.Squeeze(m_aAcctNoTextComp.Text);
				string sBankCode = Model.Squeeze(m_aBankCodeTextComp.Text);
				m_aBicTextComp.Text =
					m_aModel.DetermineBIC(sCountryCode, sBankCode, sAcctNo);
				// Restored for the same reason as in _AutoIBAN, since the assignment above can
				// reach BicTextComp_TextChanged.
				m_fAutoBIC = true;
			}
		}

	}

}
