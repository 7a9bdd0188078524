/*
 * Collects a password twice for a new EBICS contact, then creates a void security medium protected
 * by that password and gives it to the wizard's EbicsContact. OnFormAcceptable and OnFormValidate
 * run before OnFormReadOut. The first only compares lengths, and the second compares the full
 * texts.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.EBICS;

namespace Galvira.BankingForms {

internal sealed class NewEbicsKeysPanel : BankingPanelImpl {

	private FormPasswordComponent m_aPasswordTextComp;
	private FormPasswordComponent m_aPasswordRepeatTextComp;

	public NewEbicsKeysPanel(Model aModel)
		: base(aModel) {
	}

	public override FormWizardButton FormWizardRightButton => FormWizardButton.Finish;

	protected override void OnFormCreate() {
		AddHeader(Txt.Get("NewEbicsKeysPanel_Heading"));
		AddSmallText(Txt.Get("NewEbicsKeysPanel_BodyText"));
		m_aPasswordTextComp = AddPasswordComponent(Txt.Get("NewEbicsKeysPanel_PasswordLabel"));
		m_aPasswordTextComp.Mandatory = true;
		// Both fields share the same six-character minimum, so these limits alone cannot catch two
		// different passwords.
		m_aPasswordTextComp.MinLength = 6;
		m_aPasswordRepeatTextComp = AddPasswordComponent(Txt.Get("NewEbicsKeysPanel_PasswordRepeatLabel"));
		m_aPasswordRepeatTextComp.Mandatory = true;
		m_aPasswordRepeatTextComp.MinLength = 6;
	}

	protected override void OnFormFillIn(Object aObject) {
	}

	protected override bool OnFormAcceptable() {
		// Only a length check; for example, "secret1" and "secret2" pass here and are rejected
		// later in OnFormValidate.
		return m_aPasswordTextComp.TextLength == m_aPasswordRepeatTextComp.TextLength;
	}

	protected override String OnFormValidate(Object aObject) {
		String sPassword1 = m_aPasswordTextComp.Text;
		String sPassword2 = m_aPasswordRepeatTextComp.Text;
		if (sPassword1 != sPassword2) {
			// On a mismatch, both fields are cleared so the user retypes both, and focus returns
			// to the first field.
			m_aPasswordTextComp.Text = null;
			m_aPasswordRepeatTextComp.Text = null;
			m_aPasswordTextComp.Select();
			return Txt.Get("NewEbicsKeysPanel_ErrorPasswordMismatch");
		}
		return null;
	}

	protected override void OnFormReadOut(Object aObject) {
		NewWizard aWiz = (NewWizard)aObject;
		String sPassword = m_aPasswordTextComp.Text ?? String.Empty;
		EbicsContact aContact = aWiz.EbicsContact;
		EbicsSecurityMediumVoid aSecMedia = new EbicsSecurityMediumVoid(aContact);
		// The contact adopts the medium before this panel releases its own handle to it.
		aSecMedia.Create(null, sPassword);
		aContact.AdoptSecurityMedium(aSecMedia);
		aSecMedia.Release();
	}

}

}
