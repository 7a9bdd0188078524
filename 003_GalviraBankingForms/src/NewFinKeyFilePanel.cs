/*
 * Creates a FinTS contact from a key file the user chooses, with an optional passphrase and a
 * choice to internalize the file. This panel overrides OnFormSubmit, and the factory's result
 * decides between showing an error and closing the form with the contact queued for sync.
 */
using System;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.FinTS;

namespace Galvira.BankingForms {

internal sealed class NewFinKeyFilePanel : BankingPanelImpl {

	private FormFilePickerComponent m_aKeyFilePicker;
	private FormCheckBoxComponent m_aInternalizeKeyFileCheckBox;
	private FormPasswordComponent m_aPassphraseTextBox;

	public NewFinKeyFilePanel(Model aModel)
		: base(aModel) {
	}

	public override FormWizardButton FormWizardRightButton => FormWizardButton.Finish;

	protected override void OnFormCreate() {
		AddHeader(Txt.Get("NewFinKeyFilePanel_Heading"));
		AddSmallText(Txt.Get("NewFinKeyFilePanel_BodyText"));
		m_aKeyFilePicker = AddFilePickerComponent(Txt.Get("NewFinKeyFilePanel_KeyFileLabel"));
		m_aKeyFilePicker.Mandatory = true;
		m_aInternalizeKeyFileCheckBox = AddCheckBoxComponent(String.Empty, Txt.Get("NewFinKeyFilePanel_InternalizeKeyFileCheckBox"));
		AddSmallText(Txt.Get("NewFinKeyFilePanel_PasswordText"));
		m_aPassphraseTextBox = AddPasswordComponent(Txt.Get("NewFinKeyFilePanel_PasswordLabel"));
	}

	protected override void OnFormFillIn(Object aObject) {
		// The checkbox starts checked in both branches; in a sandboxed app it is also disabled, so
		// it cannot be unchecked.
		if (App.Singleton.AppSandboxed) {
			m_aInternalizeKeyFileCheckBox.Enabled = false;
			m_aInternalizeKeyFileCheckBox.Checked = true;
		}
		else {
			m_aInternalizeKeyFileCheckBox.Enabled = true;
			m_aInternalizeKeyFileCheckBox.Checked = true;
		}
	}

	protected override void OnFormSubmit(Object aObject, Boolean fAddObject, Action fnCloseForm) {
		NewWizard aWiz = (NewWizard)aObject;
		String sError = null;
		// A null passphrase is passed as an empty string, and the factory reports its error text
		// through the ref argument sError.
		FinContact aContact = Model.Contacts.FactoryFinTS.GetContactFromKeyFile(aWiz.BankInfo,
			m_aKeyFilePicker.FilePath, m_aPassphraseTextBox.Text ?? String.Empty, FinSecurityMediaType.File,
			m_aInternalizeKeyFileCheckBox.Checked, ref sError);
		// On failure, the alert shows sError and the form stays open, so the user can correct the
		// file or passphrase.
		if (aContact == null) {
			ShowAlert(FormTitle, sError, null);
			return;
		}
		aWiz.FinContact = aContact;
		aWiz.PostAction = NewWizardPostAction.SyncNewContact;
		// The form closes only after the wizard holds the contact and its post action.
		fnCloseForm();
	}
}

}
