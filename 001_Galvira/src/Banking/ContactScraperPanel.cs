/*
 * Edits a screen-scraping online contact: the contact name and password come from the ContactPanel
 * helpers, and one mandatory text field maps to the contact's UserID. Fill-in and read-out call
 * the base class first, and the user ID is passed through Model.Trim when read out.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Banking;
using Galvira.Util;

namespace Galvira.Banking 
{
    class ContactScraperPanel : ContactPanel
    {
        private FormTextComponent m_aUserIDTextComp;

        public ContactScraperPanel(Model aModel) : base(aModel)
        { }



        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("ContactScraperPanel_Title"));

            AddSmallText(Txt.Get("ContactScraperPanel_Info"));

            // Contact name from Super-Frag.
            AddContactNameComponent();

            // The field shown under the credit-card label is stored as the contact's UserID.
            m_aUserIDTextComp = AddTextComponent(Txt.Get("ContactScraperPanel_CreditCardLabel"),
                FormTextInputMode.Text, FormAccessory.None);
            // Mandatory, so the form requires a value here.
            m_aUserIDTextComp.Mandatory = true;

            AddHeader(Txt.Get("ContactScraperPanel_PasswordSubtitle"));

            // Password from Super-Frag.
            AddContactPasswordComponent();
        }




        /// <summary>
        /// Called when UI is filled with underlying Object.
        /// </summary>
        protected override void OnFormFillIn(object aObject)
        {
            base.OnFormFillIn(aObject);

            OnlineContactScreenScraping aContact = (OnlineContactScreenScraping)aObject;

            m_aUserIDTextComp.Text = aContact.UserID;
        }


        /// <summary>
        /// Called when UI is read out to underlying Object.
        /// </summary>
        protected override void OnFormReadOut(object aObject)
        {
            base.OnFormReadOut(aObject);

            OnlineContactScreenScraping aContact = (OnlineContactScreenScraping)aObject;

            aContact.UserID = Model.Trim(m_aUserIDTextComp.Text);
        }
    }
}
