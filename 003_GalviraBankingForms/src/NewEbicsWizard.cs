/*
 * Drives the EBICS variant of the new-contact wizard, starting at the bank panel. OnWizardNext
 * maps each panel number to the next one. Leaving the bank panel first copies the chosen bank's
 * data into EbicsContact. It then goes to the keys panel, or, when the OEM option NOPASSWORD is
 * set, gives the contact a void medium with an empty password and jumps to the host panel.
 */
using System;

using Galvira.Sepa;
using Galvira.FinModel;
using Galvira.EBICS;

namespace Galvira.BankingForms {

public sealed class NewEbicsWizard : NewWizard {

	public NewEbicsWizard(Model aModel)
		: base(aModel, BankSearchMode.EBICS) {
	}

	public override String WizardTitle => Txt.Get("NewEbicsWizard_Title");

	public override Int32 StartPanel => (Int32)NewWizard.PanelNumber.NewBankPanel;

	/// <summary>
	/// The panel order is Bank, Keys (skipped under NOPASSWORD), Host, User, Finish, then close.
	/// The key file, smart card and contact panel numbers come back unchanged, as does any number
	/// not listed.
	/// </summary>
	public override Int32 OnWizardNext(Int32 nPanelNumber) {
		switch ((NewWizard.PanelNumber)nPanelNumber) {
			case NewWizard.PanelNumber.NewBankPanel:
				_ProcessBankInfo();
				if (ModelOEM.HasOEMEbicsOption("NOPASSWORD")) {
					EbicsSecurityMediumVoid aSecMedia = new EbicsSecurityMediumVoid(EbicsContact);
					aSecMedia.Create(null, String.Empty);
					EbicsContact.AdoptSecurityMedium(aSecMedia);
					aSecMedia.Release();
					nPanelNumber = (Int32)NewWizard.PanelNumber.EbicsHostPanel;
				}
				else {
					nPanelNumber = (Int32)NewWizard.PanelNumber.EbicsKeysPanel;
				}
				break;
			case NewWizard.PanelNumber.EbicsKeysPanel:
				nPanelNumber = (Int32)NewWizard.PanelNumber.EbicsHostPanel;
				break;
			case NewWizard.PanelNumber.EbicsHostPanel:
				nPanelNumber = (Int32)NewWizard.PanelNumber.EbicsUserPanel;
				break;
			case NewWizard.PanelNumber.EbicsUserPanel:
				nPanelNumber = (Int32)NewWizard.PanelNumber.EbicsFinishPanel;
				break;
			case NewWizard.PanelNumber.EbicsFinishPanel:
				nPanelNumber = -1; // close 
				break;
			case NewWizard.PanelNumber.EbicsKeyFilePanel:
			case NewWizard.PanelNumber.EbicsSmartCardPanel:
			case NewWizard.PanelNumber.EbicsContactPanel:
				break;
		}
		return nPanelNumber;
	}

	/// <summary>
	/// If bank info was found, this copies the country, bank code, BIC, and the EBICS host ID and
	/// URL attributes. Otherwise, the search text is tried as a BIC. If it parses, its country code
	/// goes to both the wizard and the contact. In either branch, the bank code and host values are
	/// cleared, and the BIC parameter becomes the parsed BIC or null.
	/// </summary>
	private void _ProcessBankInfo() {
		EbicsContact aContact = EbicsContact;
		SepaBankInfo aBankInfo = BankInfo;
		if (aBankInfo != null) {
			aContact.BeginUpdate();
			aContact.CountryCode = aBankInfo.CountryCode;
			aContact.Parameters["BankCode"] = aBankInfo.BankCode;
			aContact.Parameters["BIC"] = aBankInfo.BIC.BIC;
			aContact.HostID = aBankInfo.GetAttribute("EbicsHostID");
			aContact.HostURL = aBankInfo.GetAttribute("EbicsHostURL");
			aContact.EndUpdate();
		}
		else {
			SepaBIC aBIC = SepaBIC.TryCapture(BankSearchText);
			if (aBIC != null) {
				CountryCode = aBIC.CountryCode;
			}
			BankCode = null;
			aContact.BeginUpdate();
			if (aBIC != null) {
				aContact.CountryCode = aBIC.CountryCode;
			}
			aContact.Parameters["BankCode"] = null;
			aContact.Parameters["BIC"] = aBIC?.BIC;
			aContact.HostID = null;
			aContact.HostURL = null;
			aContact.EndUpdate();
		}
	}
}

}
