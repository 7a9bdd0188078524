/*
 * Collects a password twice and builds a new FinTS contact whose void security medium is protected
 * by that password. OnFormAcceptable compares lengths and OnFormValidate compares the full texts.
 * OnFormReadOut then creates the contact, fixes it up against the wizard's bank info, and marks it
 * for initialization.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.FinTS;

namespace Galvira.BankingForms {

internal sealed class NewFinKeysPanel : BankingPanelImpl {

	private FormPasswordComponent m_aPasswordTextComp;
	private FormPasswordComponent m_aPasswordRepeatTextComp;

	public NewFinKeysPanel(Model aModel)
		: base(aModel) {
	}

	public override FormWizardButton FormWizardRightButton => FormWizardButton.Finish;

	protected override void OnFormCreate() {
		AddHeader(Txt.Get("NewFinKeysPanel_Heading"));
		AddSmallText(Txt.Get("NewFinKeysPanel_BodyText"));
		m_aPasswordTextComp = AddPasswordComponent(Txt.Get("NewFinKeysPanel_PasswordLabel"));
		m_aPasswordTextComp.Mandatory = true;
		m_aPasswordTextComp.MinLength = 6;
		m_aPasswordRepeatTextComp = AddPasswordComponent(Txt.Get("NewFinKeysPanel_PasswordRepeatLabel"));
		m_aPasswordRepeatTextComp.Mandatory = true;
		m_aPasswordRepeatTextComp.MinLength = 6;
	}

	protected override void OnFormFillIn(Object aObject) {
	}

	protected override Boolean OnFormAcceptable() {
		// Length only; different passwords of equal length are caught in OnFormValidate.
		return m_aPasswordTextComp.TextLength == m_aPasswordRepeatTextComp.TextLength;
	}

	protected override String OnFormValidate(Object aObject) {
		String sPassword1 = m_aPasswordTextComp.Text;
		String sPassword2 = m_aPasswordRepeatTextComp.Text;
		if (sPassword1 != sPassword2) {
			// On a mismatch, both fields are cleared and focus goes back to the first one.
			m_aPasswordTextComp.Text = null;
			m_aPasswordRepeatTextComp.Text = null;
			m_aPasswordTextComp.Select();
			return Txt.Get("NewFinKeysPanel_ErrorPasswordMismatch");
		}
		return null;
	}

	protected override void OnFormReadOut(Object aObject) {
		NewWizard aWiz = (NewWizard)aObject;
		String sPassword = m_aPasswordTextComp.Text ?? String.Empty;
		// The contact is built with a null medium, and its SecurityMedia is then cast to
		// FinSecurityMediaVoid. That cast throws InvalidCastException if the medium has any other
		// type.
		FinContact aContact = new FinContact((IFinSecurityMedia)null);
		FinSecurityMediaVoid aSecMedia = (FinSecurityMediaVoid)aContact.SecurityMedia;
		aSecMedia.Create(null, null, sPassword);
		// FixupContact receives the medium before Release. The post action is
		// InitializeNewContact, unlike the SyncNewContact used by the key file and onboarding
		// panels.
		Model.Contacts.FactoryFinTS.FixupContact(aContact, aWiz.BankInfo, aSecMedia);
		aSecMedia.Release();
		aWiz.FinContact = aContact;
		aWiz.PostAction = NewWizardPostAction.InitializeNewContact;
	}

}

}
