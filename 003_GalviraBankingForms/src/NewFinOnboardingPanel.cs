/*
 * Runs the single-bank onboarding step. It fixes the wizard to the OEM-configured bank code with
 * PIN/TAN and asks only for the user ID. On read-out it creates the new contact and queues it for
 * sync.
 */
using System;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinTS;

namespace Galvira.BankingForms {

#pragma warning disable CA1506

internal class NewFinOnboardingPanel
	: BankingPanelImpl {

	private readonly String m_sBankName;
	private readonly String m_sBankCode;
	private FormStaticComponent m_aBankNameStaticComp;
	private FormTextComponent m_aUserIDTextComp;

	public NewFinOnboardingPanel(Model aModel)
		: base(aModel) {
		AppManifest aManifest = App.Singleton.Manifest;
		// Falls back to the manifest's publisher when no OEM_BankName parameter is set.
		m_sBankName = aManifest.GetAppParameter("OEM_BankName") ?? aManifest.AppPublisher;
		m_sBankCode = ModelOEM.OEMSingleBankCode;
	}

	protected override void OnFormCreate() {
		// Falls back to the checking-account icon when no bank icon exists for this code.
		String sIconName = AcctIcon.GetBankIconName("DE", m_sBankCode)
			?? AcctIcon.GetAcctTypeIconName(AcctTypes.Checking);
		FormTitle = Txt.Get("NewFinOnboardingPanel_Title");
		m_aBankNameStaticComp = AddStaticComponent(null, Txt.Get("NewFinOnboardingPanel_Header"));
		m_aBankNameStaticComp.IconName = ICONNAME_ACCTICONPREFIX + sIconName;
		AddSmallText(Txt.Format("NewFinOnboardingPanel_BodyText", m_sBankName));
		m_aUserIDTextComp = AddTextComponent(String.Empty, FormTextInputMode.Default);
		m_aUserIDTextComp.Mandatory = true;
		m_aUserIDTextComp.MaxLength = 30;
	}

	protected override void OnFormFillIn(Object aObject) {
		NewFinWizard aWiz = (NewFinWizard)aObject;
		aWiz.CountryCode = "DE";
		aWiz.BankCode = m_sBankCode;
		aWiz.BankInfo = Model.BankInfoService.FindBankInfo("DE", m_sBankCode);
		aWiz.FinSecMediaType = FinSecurityMediaType.PinTan;
		// The user ID field was created with an empty label, so its label comes from the bank's
		// FinUserLabel attribute.
		m_aUserIDTextComp.Label = aWiz.BankInfo.GetAttribute("FinUserLabel");
	}

	protected override void OnFormReadOut(Object aObject) {
		NewFinWizard aWiz = (NewFinWizard)aObject;
		FinContact aContact = aWiz.CreateFinContact();
		aContact.UserID = Model.Trim(m_aUserIDTextComp.Text);
		// The panel never asks for a customer ID, so none is stored.
		aContact.DefaultCustID = null;
		aWiz.FinContact = aContact;
		aWiz.NewContact = Model.Contacts.FactoryFinTS.NewContact(aContact);
		aWiz.PostAction = NewWizardPostAction.SyncNewContact;
	}

}

}
