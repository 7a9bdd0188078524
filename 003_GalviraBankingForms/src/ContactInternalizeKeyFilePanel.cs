/*
 * Asks for a password and has an online contact internalize its key file with it.
 * InternalizeKeyFile opens the panel in New mode only for a non-null contact that reports it can
 * internalize. On submit, the password is passed to the contact, with an empty string when the
 * field holds null. The form closes when the returned error string is null or empty; otherwise the
 * error is shown in an alert and the form stays open.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;


namespace Galvira.BankingForms
{
    /// <summary>
    /// Form panel to internalize the key file of a contact
    /// </summary>
    public sealed class ContactInternalizeKeyFilePanel : BankingPanelImpl
    {
        #region Shared

        /// <summary>
        /// The form caption
        /// </summary>
        public static string Caption => Txt.Get("ContactInternalizeKeyFilePanel_Caption");


        /// <summary>
        /// Shows the form that internalizes the keys of a contact
        /// </summary>
        /// <param name="aFormHost">The form host to show the form in</param>
        /// <param name="aContact">The FinTS contact</param>
        public static void InternalizeKeyFile(IFormHost aFormHost, OnlineContact aContact)
        {
            // A null contact, or one that cannot internalize, makes this call do nothing, with no
            // message.
            if (aContact != null && aContact.CanInternalizeKeyFile)
            {
                ContactInternalizeKeyFilePanel aForm = new ContactInternalizeKeyFilePanel(aContact.Model);

                aFormHost.ShowForm(aForm, aContact, FormMode.New);
            }
        }

        #endregion Shared

        #region Constructors 

        public ContactInternalizeKeyFilePanel(Model aModel) : base(aModel)
        {
            FormTitle = Caption;
        }


        #endregion Constructors


        #region Override - BankingPanelImpl

        protected override void OnFormCreate()
        {
            AddHeader(Txt.Get("ContactInternalizeKeyFilePanel_Heading"));

            AddSmallText(Txt.Get("ContactInternalizeKeyFilePanel_InfoText"));

            m_aPasswordTextBox = AddPasswordComponent(Txt.Get("ContactInternalizeKeyFilePanel_PasswordLabel"));
        }

        /// <summary>
        /// Nothing is loaded into the form; the password field starts blank.
        /// </summary>
        protected override void OnFormFillIn(object aObject)
        {
            // Do nothing
        }

        public override string FormSubmitButtonText => Txt.Get("ContactInternalizeKeyFilePanel_Button");

        protected override void OnFormSubmit(object aObject, bool fAddObject, Action fnCloseForm)
        {
            // The form is read out before the password is taken from its component.
            FormReadOut(fAddObject);

            OnlineContact aContact = (OnlineContact)aObject;

            string aPassword = m_aPasswordTextBox.Text ?? string.Empty;

            string sError = aContact.InternalizeKeyFile(aPassword);

            if (string.IsNullOrEmpty(sError))
            {
                fnCloseForm();
            }
            else
            {
                // The form stays open on failure, so the user can try another password.
                ShowAlert(FormTitle, sError, null);
            }
        }

        #endregion Override - BankingPanelImpl

        #region Widgets 

        /// <summary>
        /// Assigned in OnFormCreate; OnFormSubmit relies on that having run.
        /// </summary>
        FormPasswordComponent m_aPasswordTextBox;

        #endregion Widgets 
    }
}
