/*
 * Imports an existing EBICS key file into the wizard's EbicsContact. The user picks the file,
 * enters its password and chooses whether to internalize it. On submit, AdoptSecurityKeyFile
 * receives these values. The panel closes only if that call succeeds; otherwise its message is
 * shown and the form stays open.
 */
using System;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.EBICS;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    // Wizard panel that examines an EBICS key file.
    //
    internal  sealed  class NewEbicsKeyFilePanel : BankingPanelImpl
    {
        // Constructor
        //
        // The constructor for NewEbicsKeyFilePanel.
        //
        // Parameters:
        // 	aModel						The model associated with the panel.
        //
        public NewEbicsKeyFilePanel(Model aModel) : base (aModel)
        {
            return;
        }
        public override FormWizardButton FormWizardRightButton
        {
            get
            {
                return FormWizardButton.Help;
            }
        }
        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("NewEbicsKeyFilePanel_Heading"));
            AddSmallText(Txt.Get("NewEbicsKeyFilePanel_BodyText"));
            m_aKeyFilePickerComp = AddFilePickerComponent(Txt.Get("NewEbicsKeyFilePanel_KeyFileLabel"));
            m_aKeyFilePickerComp.Mandatory = true;
            m_aInternalizeKeyFileCheckBoxComp = AddCheckBoxComponent(string.Empty, Txt.Get("NewEbicsKeyFilePanel_InternalizeKeyFileCheckBox"));
            AddSmallText(Txt.Get("NewEbicsKeyFilePanel_PasswordText"));
            m_aPasswordTextComp = AddPasswordComponent(Txt.Get("NewEbicsKeyFilePanel_PasswordLabel"));
            // The key file and the password are both mandatory.
            m_aPasswordTextComp.Mandatory = true;
        }
        protected override void OnFormFillIn(object aObject)
        {
            // In a sandboxed app the internalize option is forced on and locked. Otherwise it
            // starts checked but can be cleared.
            if (App.Singleton.AppSandboxed)
            {
                m_aInternalizeKeyFileCheckBoxComp.Enabled = false;
                m_aInternalizeKeyFileCheckBoxComp.Checked = true;
            }
            else
            {
                m_aInternalizeKeyFileCheckBoxComp.Enabled = true;
                m_aInternalizeKeyFileCheckBoxComp.Checked = true;
            }
            return;
        }
        protected override void OnFormSubmit(object aObject, bool fAddObject, Action fnCloseForm)
        {
            NewWizard aWizard = (NewWizard)aObject;
            EbicsContact aEbicsContact = aWizard.EbicsContact;
            string sMessage;
            // On failure fnCloseForm is not called, so the user can correct the file or password
            // and submit again.
            if (! aEbicsContact.AdoptSecurityKeyFile(m_aKeyFilePickerComp.FilePath, m_aPasswordTextComp.Text, true,
                m_aInternalizeKeyFileCheckBoxComp.Checked, out sMessage))
            {
                ShowAlert(FormTitle, sMessage, null);
                return;
            }
            fnCloseForm();
            return;
        }
        private FormFilePickerComponent m_aKeyFilePickerComp;
        private FormCheckBoxComponent m_aInternalizeKeyFileCheckBoxComp;
        private FormPasswordComponent m_aPasswordTextComp;
    }
}
