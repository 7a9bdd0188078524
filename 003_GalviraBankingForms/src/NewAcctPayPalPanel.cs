/*
 * Runs a form page, used as a step of a new-account wizard, that collects PayPal API credentials
 * and an opening date, then turns them into a new PayPal online contact. OnFormCreate builds the
 * input fields and marks each one mandatory. OnFormFillIn only presets the date, and OnFormReadOut
 * writes the entered values onto the wizard object it is given. The fields exist only after
 * OnFormCreate has run, so fill-in and read-out rely on it running first.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;

namespace Galvira.BankingForms
{
    sealed internal class NewAcctPayPalPanel : BankingPanelImpl
    {
        private FormTextComponent m_aPayPalApiUsernameEditText;
        private FormPasswordComponent m_aPayPalApiPasswordEditText;
        private FormTextComponent m_aPayPalApiSignatureEditText;
        /// <summary>
        /// Shared between fill-in, which presets it, and read-out, which copies it into both the
        /// contact and the wizard's new account.
        /// </summary>
        private FormDateComponent m_aOpeningDateComp;

        public NewAcctPayPalPanel(Model aModel)
            : base(aModel)
        {
        }

        protected override void OnFormCreate()
        {
            FormTitle = Txt.Get("NewAcctPayPalPanel_Title");

            // advice:
            AddSmallText(Txt.Get("NewAcctPayPalPanel_Advice"));

            m_aPayPalApiUsernameEditText = AddTextComponent(Txt.Get("NewAcctPayPalPanel_ApiUserLabel"), FormTextInputMode.SingleLine);
            m_aPayPalApiUsernameEditText.Mandatory = true;
            
            m_aPayPalApiPasswordEditText = AddPasswordComponent(Txt.Get("NewAcctPayPalPanel_ApiPasswordLabel"));
            m_aPayPalApiPasswordEditText.Mandatory = true;
            
            m_aPayPalApiSignatureEditText = AddTextComponent(Txt.Get("NewAcctPayPalPanel_ApiSignatureLabel"), FormTextInputMode.SingleLine);
            m_aPayPalApiSignatureEditText.Mandatory = true;

            AddSmallText(Txt.Get("NewAcctPayPalPanel_OpeningDateAdvice"));
            m_aOpeningDateComp = AddDatePickerComponent(Txt.Get("NewAcctPayPalPanel_OpeningDateLabel"));
            m_aOpeningDateComp.Mandatory = true;
        }

        protected override void OnFormFillIn(object aObject)
        {
            // default opening date is now - 90 days:
            m_aOpeningDateComp.Date = DateTime.Today.AddDays(-90);
        }

        protected override void OnFormReadOut(object aObject)
        {
            // Throws InvalidCastException if the object is not a NewWizard; read-out only writes
            // to the wizard.
            NewWizard aWiz = (NewWizard)aObject;
            string sApiUsername = m_aPayPalApiUsernameEditText.Text;
            string sApiPassword = m_aPayPalApiPasswordEditText.Text;
            string sApiSignature = m_aPayPalApiSignatureEditText.Text;

            // deduce the contact name:
            string sContactName = Model.Contacts.GetUniqueContactName(sApiUsername);
            
            // create a new PayPal contact for the new account:
            OnlineContactPayPal aNewContact = new OnlineContactPayPal(Model);

            aNewContact.ContactName = sContactName;
            // UserID and PayPalApiUsername both receive the same entered username.
            aNewContact.UserID = sApiUsername;
            aNewContact.PayPalApiUsername = sApiUsername;
            aNewContact.PayPalApiPassword = sApiPassword;
            aNewContact.PayPalApiSignature = sApiSignature;
            aNewContact.OpeningDate = new SwiftDate(m_aOpeningDateComp.Date);

            aWiz.NewContact = aNewContact;
            // Takes the date from the converted SwiftDate rather than the picker, so the account
            // and the contact get the same converted value.
            aWiz.NewAcct.OpeningDate = aNewContact.OpeningDate.ToDateTime();
        }
    }
}
