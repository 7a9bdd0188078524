/*
 * Collects the EBICS host ID, host URL, user ID and partner ID for a new contact inside the
 * NewWizard. Fill-in seeds the fields from the wizard's EbicsContact and falls back to attributes
 * of the wizard's bank info for the host values. It then focuses the first empty host field.
 * Validation checks only the host ID and URL formats. Read-out writes all four values back inside
 * one BeginUpdate/EndUpdate pair and builds the wizard's NewContact from the updated EbicsContact.
 * Editing the host ID fills the URL from the known-host table when one matches.
 */
using System;
using Galvira.Forms;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Scraper;
using Galvira.Sepa;
using Galvira.EBICS;

namespace Galvira.BankingForms
{
    // Wizard panel that enters information about an EBICS contact.
    //
    internal  sealed  class NewEbicsContactPanel : BankingPanelImpl
    {
        // Constructor
        //
        // The constructor for NewEbicsContactPanel.
        //
        // Parameters:
        // 	aModel						The model associated with the panel.
        //
        public NewEbicsContactPanel(Model aModel) : base (aModel)
        {
            return;
        }
        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("NewEbicsContactPanel_HostHeader"));
            m_aHostIDComp = AddTextComponent(Txt.Get("NewEbicsContactPanel_HostIDLabel"), FormTextInputMode.Text);
            // Host, user and partner IDs are each capped at 35 characters.
            m_aHostIDComp.MaxLength = 35;
            m_aHostIDComp.Mandatory = true;
            m_aHostIDComp.TextChanged += HostIDComp_TextChanged;
            m_aHostURLComp = AddTextComponent(Txt.Get("NewEbicsContactPanel_HostURLLabel"), FormTextInputMode.Email);
            m_aHostURLComp.Mandatory = true;

            AddHeader(Txt.Get("NewEbicsContactPanel_UserHeader"));
            m_aUserIDComp = AddTextComponent(Txt.Get("NewEbicsContactPanel_UserIDLabel"), FormTextInputMode.Text);
            m_aUserIDComp.MaxLength = 35;
            m_aUserIDComp.Mandatory = true;
            m_aPartnerIDComp = AddTextComponent(Txt.Get("NewEbicsContactPanel_PartnerIDLabel"), FormTextInputMode.Text);
            m_aPartnerIDComp.MaxLength = 35;
            m_aPartnerIDComp.Mandatory = true;
            return;
        }
        protected override void OnFormFillIn(object aObject)
        {
            NewWizard aWizard = (NewWizard)aObject;
            aWizard.ClearPanelHistory();

            EbicsContact aEbicsContact = aWizard.EbicsContact;

            SepaBankInfo aBankInfo = aWizard.BankInfo;
            // Values already on the contact win. The bank info attribute is used only when the
            // contact's value is null, and a null BankInfo yields null through the ?. operator.
            m_aHostIDComp.Text = aEbicsContact.HostID ?? aBankInfo?.GetAttribute("EbicsHostID");
            m_aHostURLComp.Text = aEbicsContact.HostURL ?? aBankInfo?.GetAttribute("EbicsHostURL");
            m_aUserIDComp.Text = aEbicsContact.UserID;
            m_aPartnerIDComp.Text = aEbicsContact.PartnerID;
            // When neither source supplied a URL, it is derived from the host ID. An unknown or
            // empty ID leaves the field empty.
            if (string.IsNullOrEmpty(m_aHostURLComp.Text)) _UpdateHostURL();

            // Focus goes to the first empty host field, else to the user ID. For example, a filled
            // host ID with an empty URL focuses the URL field.
            if (m_aHostIDComp.TextLength == 0) { SetDefaultComponent(m_aHostIDComp); return; }
            if (m_aHostURLComp.TextLength == 0) { SetDefaultComponent(m_aHostURLComp); return; }
            SetDefaultComponent(m_aUserIDComp);
            return;
        }
        protected override string OnFormValidate(object aObject)
        {
            // User and partner IDs are checked only through their mandatory flags. Here only the
            // host ID and URL formats are tested, and returning null means the form is valid.
            string sHostID = m_aHostIDComp.Text;
            if (!EbicsUtil.IsValidHostID(sHostID))
            {
                return Txt.Get("NewEbicsHostPanel_InvalidHostID");
            }
            string sHostURL = m_aHostURLComp.Text;
            if (!EbicsUtil.IsValidHostURL(sHostURL))
            {
                return Txt.Get("NewEbicsContactPanel_InvalidHostURL");
            }
            return null;
        }
        protected override void OnFormReadOut(object aObject)
        {
            NewWizard aWizard = (NewWizard)aObject;

            EbicsContact aEbicsContact = aWizard.EbicsContact;
            // The four assignments are bracketed in one BeginUpdate/EndUpdate pair on the contact.
            aEbicsContact.BeginUpdate();
            aEbicsContact.HostID = m_aHostIDComp.Text;
            aEbicsContact.HostURL = m_aHostURLComp.Text;
            aEbicsContact.UserID = m_aUserIDComp.Text;
            aEbicsContact.PartnerID = m_aPartnerIDComp.Text;
            aEbicsContact.EndUpdate();

            // This runs after EndUpdate so the factory builds the contact from all four new
            // values.
            aWizard.NewContact = Model.Contacts.FactoryEBICS.NewContact(aEbicsContact);
            return;
        }
        private void HostIDComp_TextChanged(Object sender, EventArgs e)
        {
            _UpdateHostURL();
            return;
        }
        /// <summary>
        /// The URL is overwritten only when the host ID is non-empty and maps to a known URL;
        /// otherwise a URL the user typed stays.
        /// </summary>
        private void _UpdateHostURL()
        {
            string sHostID = m_aHostIDComp.Text;
            if (!string.IsNullOrEmpty(sHostID))
            {
                string sHostURL = EbicsUtil.GetKnownHostURL(sHostID);
                if (!string.IsNullOrEmpty(sHostURL))
                {
                    m_aHostURLComp.Text = sHostURL;
                }
            }
            return;
        }

        private FormTextComponent m_aHostIDComp;
        private FormTextComponent m_aHostURLComp;
        private FormTextComponent m_aUserIDComp;
        private FormTextComponent m_aPartnerIDComp;
    }
}
