/*
 * Runs the EBICS initialization for the contact gathered by the wizard and shows its progress.
 * Fill-in builds an OnlineContactEbics from the wizard's EbicsContact. The INI button starts an
 * OnlineInitializeScript through Banking, and the Banking.DocketClosed handler, subscribed in
 * OnFormCreate and removed in OnFormDestroy, records whether that script succeeded. On success the
 * contact is added to the model and saved, and the left wizard button disappears.
 * _UpdateActionButtons derives the panel's look from the key state of the EbicsContact. Once both
 * user and bank keys exist, it switches the wizard's post action to syncing the new contact.
 */
using System;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.EBICS;

namespace Galvira.BankingForms
{
    // Wizard panel that finishes a contact wizard process.
    //
    internal  class NewEbicsFinishPanel : BankingPanelImpl
    {
        /// <summary>
        /// Outcome of the INI script started from this panel: None before any completed run, then
        /// Successful or Failed after its docket closes.
        /// </summary>
        private enum IniAttempt { None, Successful, Failed }

        // Constructor
        //
        // The constructor for NewEbicsFinishPanel.
        //
        // Parameters:
        // 	aModel						The model associated with the panel.
        //
        public NewEbicsFinishPanel(Model aModel) : base (aModel)
        {
            return;
        }
        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("NewEbicsFinishPanel_Heading"));
            m_aBodyTextComponent = AddSmallText(Txt.Get("NewEbicsFinishPanel_BodyText"));
            m_aIniButton = AddActionButtonComponent();
            m_aIniButton.IconName = "ic_info";
            m_aIniButton.PrimaryText = Txt.Get("NewEbicsFinishPanel_IniButton");
            m_aIniButton.Click += IniButton_Click;
            m_aIniLetterButton = AddActionButtonComponent();
            m_aIniLetterButton.Style = AppThemeMessageStyle.Subtle;
            m_aIniLetterButton.IconName = "ic_info";
            m_aIniLetterButton.PrimaryText = Txt.Get("NewEbicsFinishPanel_IniLetterButton");
            m_aIniLetterButton.SecondaryText = Txt.Get("NewEbicsFinishPanel_IniLetterBodyText");
            m_aIniLetterButton.Click += IniLetterButton_Click;
            Banking.DocketClosed += Banking_DocketClosed;
            return;
        }
        protected override void OnFormFillIn(object aObject)
        {
            NewWizard aWizard = (NewWizard)aObject;
            aWizard.ClearPanelHistory();

            m_aEbicsContact = aWizard.EbicsContact;
            m_aContact = Model.Contacts.FactoryEBICS.NewContact(m_aEbicsContact);
            _UpdateActionButtons();
            return;
        }
        protected override bool OnFormAcceptable()
        {
            // The panel can be accepted only once the contact has left the New status.
            return m_aContact.Status != OnlineContactStatus.New;
        }
        protected override void OnFormReadOut(object aObject)
        {
            NewWizard aWizard = (NewWizard)aObject;
            aWizard.NewContact = m_aContact;
            return;
        }
        protected override void OnFormDestroy()
        {
            Banking.DocketClosed -= Banking_DocketClosed;
            base.OnFormDestroy();
        }
        public override FormWizardButton FormWizardLeftButton
        {
            get
            {
                // After a successful initialization the left wizard button is removed, so the user
                // cannot go back from this panel.
                return  (m_nIniAttempt == IniAttempt.Successful) ? FormWizardButton.None
                    : base.FormWizardLeftButton;
            }
        }
        private void IniButton_Click(object sender, EventArgs e)
        {
            // A non-null script means a run is still pending, so a second click starts nothing.
            if (m_aIniScript == null)
            {
                m_aIniScript = new OnlineInitializeScript(Model, m_aContact);
                Banking.RunScript(m_aIniScript);
                // The panel is refreshed at once so the INI button is disabled while the script
                // runs, following the Enabled rule in _UpdateActionButtons.
                FormRevalidateComponents();
                _UpdateActionButtons();
            }
            return;
        }
        private void IniLetterButton_Click(object sender, EventArgs e)
        {
            if (m_aContact.CanCreateIniLetter)
            {
                Banking.ShowIniLetter(m_aContact);
            }
            return;
        }
        private void Banking_DocketClosed(Object sender, EventArgs e)
        {
            // DocketClosed is handled for any docket, but a result is recorded only when this
            // panel's script is pending. Clearing the reference lets the button be enabled again
            // after a failure.
            if (m_aIniScript != null)
            {
                m_nIniAttempt = m_aIniScript.Success ? IniAttempt.Successful : IniAttempt.Failed;
                m_aIniScript = null;
                if (m_nIniAttempt == IniAttempt.Successful)
                {
                    // Only a successful INI adds the contact to the model and persists it.
                    Model.Contacts.AddContact(m_aContact);
                    m_aContact.Save();
                }
            }
            FormRevalidateComponents();
            _UpdateActionButtons();
            return;
        }
        private void _UpdateActionButtons()
        {
            // Three states are checked in order: no user keys yet, user keys but no bank keys, or
            // both key sets present.
            if (!m_aEbicsContact.HaveUserKeys)
            {
                m_aIniButton.Style = AppThemeMessageStyle.Subtle;
                m_aIniButton.IconName = "ic_bullet";
                m_aIniButton.PrimaryText = Txt.Get("NewEbicsFinishPanel_IniButton");
                m_aIniButton.SecondaryText = Txt.Get("NewEbicsFinishPanel_IniButtonStatusNew");
                m_aIniButton.Visible = true;
                m_aIniLetterButton.Visible = false;
            }
            else if (!m_aEbicsContact.HaveBankKeys)
            {
                switch (m_nIniAttempt)
                {
                    // When user keys exist but no attempt was recorded in this panel, the success
                    // look is shown as well.
                    case IniAttempt.None:
                    case IniAttempt.Successful:
                        m_aIniButton.Style = AppThemeMessageStyle.Success;
                        m_aIniButton.IconName = "ic_success";
                        m_aIniButton.PrimaryText = Txt.Get("NewEbicsFinishPanel_IniButtonSuccess");
                        m_aIniButton.SecondaryText = Txt.Get("NewEbicsFinishPanel_IniButtonStatusSuccess");
                        break;
                    case IniAttempt.Failed:
                        m_aIniButton.Style = AppThemeMessageStyle.Notice;
                        m_aIniButton.IconName = "ic_fail";
                        m_aIniButton.PrimaryText = Txt.Get("NewEbicsFinishPanel_IniButtonFailed");
                        m_aIniButton.SecondaryText = Txt.Get("NewEbicsFinishPanel_IniButtonStatusFailed");
                        break;
                }
                m_aIniButton.Visible = true;
                m_aIniLetterButton.Visible = true;
            }
            else
            {
                // With both key sets present, the INI buttons are hidden and the wizard is told to
                // sync the new contact afterwards.
                m_aBodyTextComponent.Label = Txt.Get("NewEbicsFinishPanel_BodyTextSyncNeeded");
                m_aIniButton.Visible = false;
                m_aIniLetterButton.Visible = false;
                NewWizard aWizard = (NewWizard)FormObject;
                aWizard.PostAction = NewWizardPostAction.SyncNewContact;
            }
            // The INI button is disabled while a script runs and after a success. A failed attempt
            // leaves it enabled for a retry.
            m_aIniButton.Enabled = (m_aIniScript == null && m_nIniAttempt != IniAttempt.Successful);
            m_aIniLetterButton.Enabled = m_aContact.CanCreateIniLetter;
            return;
        }

        private FormComponent m_aBodyTextComponent;
        private FormActionButtonComponent m_aIniButton;
        private FormActionButtonComponent m_aIniLetterButton;

        private EbicsContact m_aEbicsContact;
        private OnlineContactEbics m_aContact;
        private OnlineInitializeScript m_aIniScript;
        private IniAttempt m_nIniAttempt;
    }
}
