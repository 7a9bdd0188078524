/*
 * Collects a PayPal online contact: the contact name and password through the ContactPanel
 * helpers, a login e-mail, and an API user name, password and signature together with a check box.
 * Fill-in and read-out first let the base class handle the shared fields, then map the
 * PayPal-specific ones. The check box is stored inverted as UseScreenScraping, and every text
 * field is passed through Model.Trim on read-out.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Crypto;
using Galvira.Banking;
using Galvira.Util;

namespace Galvira.Banking
{
    class ContactPayPalPanel : ContactPanel
    {
        /// <summary>
        /// Holds the login e-mail, which is stored as the contact's UserID.
        /// </summary>
        private FormTextComponent m_aPayPalEMailEditText;

        private FormCheckBoxComponent m_aPayPalCheckBox;
        private FormTextComponent m_aPayPalApiUsernameEditText;
        private FormPasswordComponent m_aPayPalApiPasswordEditText;
        private FormTextComponent m_aPayPalApiSignatureEditText;
       

        public ContactPayPalPanel(Model aModel) : base(aModel)
        { }



        protected override void OnFormCreate()
        {
            // Sections in order: title, contact name, password, e-mail, then the API block with
            // its info text and check box.
            AddHeader(Txt.Get("ContactPayPalPanel_Title"));

            // Contact name from Super-Frag.
            AddContactNameComponent();

            AddHeader(Txt.Get("ContactPayPalPanel_PasswordSubtitle"));

            // Password from Super-Frag.
            AddContactPasswordComponent();

            AddHeader(Txt.Get("ContactPayPalPanel_CSVSubtitle"));

            m_aPayPalEMailEditText = AddTextComponent(Txt.Get("ContactPayPalPanel_EmailLabel"),
                FormTextInputMode.EMail, FormAccessory.None);

            AddHeader(Txt.Get("ContactPayPalPanel_ApiSubtitle"));

            AddSmallText(Txt.Get("ContactPayPalPanel_ApiInfo"));

            // Has no label of its own; its text is passed as the second argument.
            m_aPayPalCheckBox = AddCheckBoxComponent(null, 
                Txt.Get("ContactPayPalPanel_ApiCheckBox"));

            m_aPayPalApiUsernameEditText = AddTextComponent(Txt.Get("ContactPayPalPanel_ApiUserLabel"),
                FormTextInputMode.Text, FormAccessory.None);

            m_aPayPalApiPasswordEditText = AddPasswordComponent(Txt.Get("ContactPayPalPanel_ApiPasswordLabel"));

            m_aPayPalApiSignatureEditText = AddTextComponent(Txt.Get("ContactPayPalPanel_ApiSignatureLabel"),
                FormTextInputMode.Text, FormAccessory.None);
        }






        /// <summary>
        /// Called when UI is filled with underlying Object.
        /// </summary>
        protected override void OnFormFillIn(object aObject)
        {
            base.OnFormFillIn(aObject);

            OnlineContactPayPal aContact = (OnlineContactPayPal)aObject;

            m_aPayPalEMailEditText.Text = aContact.UserID;

            // Checked means the API credentials are used; an unchecked box sets UseScreenScraping
            // to true on read-out.
            m_aPayPalCheckBox.Checked = !aContact.UseScreenScraping;
            m_aPayPalApiUsernameEditText.Text = aContact.PayPalApiUsername;
            m_aPayPalApiPasswordEditText.Text = aContact.PayPalApiPassword;
            m_aPayPalApiSignatureEditText.Text = aContact.PayPalApiSignature;
        }


        /// <summary>
        /// Called when UI is read out to underlying Object.
        /// </summary>
        protected override void OnFormReadOut(object aObject)
        {
            // The base class reads out the shared name and password before the PayPal fields are
            // written.
            base.OnFormReadOut(aObject);

            OnlineContactPayPal aContact = (OnlineContactPayPal)aObject;

            aContact.UserID = Model.Trim(m_aPayPalEMailEditText.Text);

            // Inverse of the fill-in mapping, so an unchanged box round-trips to the same
            // UseScreenScraping value.
            aContact.UseScreenScraping = !m_aPayPalCheckBox.Checked;
            aContact.PayPalApiUsername = Model.Trim(m_aPayPalApiUsernameEditText.Text);
            aContact.PayPalApiPassword = Model.Trim(m_aPayPalApiPasswordEditText.Text);
            aContact.PayPalApiSignature = Model.Trim(m_aPayPalApiSignatureEditText.Text);
        }
    }
}
