/*
 * Edits the EBICS user ID and partner ID of the wizard's EbicsContact. OnFormFillIn loads both
 * values, and OnFormReadOut writes both back.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.EBICS;

namespace Galvira.BankingForms {

#pragma warning disable CA1506

internal class NewEbicsUserPanel
	: BankingPanelImpl {

	private FormTextComponent m_aUserIDComp;
	private FormTextComponent m_aPartnerIDComp;

	public NewEbicsUserPanel(Model aModel)
		: base(aModel) {
	}

	public override FormWizardButton FormWizardRightButton => FormWizardButton.Finish;

	protected override void OnFormCreate() {
		AddHeader(Txt.Get("NewEbicsUserPanel_UserHeader"));
		m_aUserIDComp = AddTextComponent(Txt.Get("NewEbicsUserPanel_UserIDLabel"), FormTextInputMode.AlNum);
		// Both IDs are required and take alphanumeric input of up to 35 characters.
		m_aUserIDComp.MaxLength = 35;
		m_aUserIDComp.Mandatory = true;
		m_aPartnerIDComp = AddTextComponent(Txt.Get("NewEbicsUserPanel_PartnerIDLabel"), FormTextInputMode.AlNum);
		m_aPartnerIDComp.MaxLength = 35;
		// Pressing Enter in the last field submits the panel.
		m_aPartnerIDComp.SubmitOnEnter = true;
		m_aPartnerIDComp.Mandatory = true;
	}

	protected override void OnFormFillIn(Object aObject) {
		NewWizard aWiz = (NewWizard)aObject;
		EbicsContact aContact = aWiz.EbicsContact;
		m_aUserIDComp.Text = aContact.UserID;
		m_aPartnerIDComp.Text = aContact.PartnerID;
	}

	protected override void OnFormReadOut(Object aObject) {
		NewWizard aWiz = (NewWizard)aObject;
		EbicsContact aContact = aWiz.EbicsContact;
		// Both IDs are written between BeginUpdate and EndUpdate, the same pairing this code uses
		// wherever it changes a contact.
		aContact.BeginUpdate();
		aContact.UserID = m_aUserIDComp.Text;
		aContact.PartnerID = m_aPartnerIDComp.Text;
		aContact.EndUpdate();
	}

}

}
