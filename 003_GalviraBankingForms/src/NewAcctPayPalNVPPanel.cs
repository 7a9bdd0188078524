/*
 * Collects the API username, password and signature plus an opening date for a new online contact
 * and hands that contact to the wizard. Fill-in only presets the date. Read-out builds an
 * OnlineContactPayPal named after the username, stores it as the wizard's NewContact with
 * SyncNewContact as the post action, and copies the opening date onto the new account. None of the
 * three form hooks calls its base implementation.
 */
using System;
using Galvira.Forms;
using Galvira.Json;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Page to add or update PayPal contact.
	/// </summary>
	internal sealed class NewAcctPayPalNVPPanel : BankingPanelImpl
	{
		public NewAcctPayPalNVPPanel(Model aModel)
			: base(aModel)
		{}


		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("NewAcctPayPalPanel_Title");
			AddSmallText(Txt.Get("NewAcctPayPalPanel_Advice"));
			m_aPayPalApiUsernameEditText = AddTextComponent(Txt.Get("NewAcctPayPalPanel_ApiUserLabel"));
			m_aPayPalApiUsernameEditText.Mandatory = true;
			m_aPayPalApiPasswordEditText = AddPasswordComponent(Txt.Get("NewAcctPayPalPanel_ApiPasswordLabel"));
			m_aPayPalApiPasswordEditText.Mandatory = true;
			m_aPayPalApiSignatureEditText = AddTextComponent(Txt.Get("NewAcctPayPalPanel_ApiSignatureLabel"));
			m_aPayPalApiSignatureEditText.Mandatory = true;
			AddSmallText(Txt.Get("NewAcctPayPalPanel_OpeningDateAdvice"));
			m_aOpeningDateComp = AddDatePickerComponent(Txt.Get("NewAcctPayPalPanel_OpeningDateLabel"));
			m_aOpeningDateComp.Mandatory = true;
		}


		protected override void OnFormFillIn(object aObject)
		{
			// The default opening date is 90 days before the current day.
			m_aOpeningDateComp.Date = DateTime.Today.AddDays(-90.0);
		}


		protected override void OnFormReadOut(object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;
			string sApiUsername = m_aPayPalApiUsernameEditText.Text;
			string sApiPassword = m_aPayPalApiPasswordEditText.Text;
			string sApiSignature = m_aPayPalApiSignatureEditText.Text;

			// The contact name is derived from the username through GetUniqueContactName so that a
			// second contact with the same username gets a distinct name.
			string sContactName = Model.Contacts.GetUniqueContactName(sApiUsername);
			OnlineContactPayPal aContact = new OnlineContactPayPal(Model);
			aContact.ContactName = sContactName;
			// The API username also serves as the contact's user ID.
			aContact.UserID = sApiUsername;
			aContact.PayPalApiUsername = sApiUsername;
			aContact.PayPalApiPassword = sApiPassword;
			aContact.PayPalApiSignature = sApiSignature;
			aContact.OpeningDate = m_aOpeningDateComp.Date;
			aWizard.NewContact = aContact;
			aWizard.PostAction = NewWizardPostAction.SyncNewContact;
			// The account gets the same opening date as the contact, converted back with
			// ToDateTime.
			aWizard.NewAcct.OpeningDate = aContact.OpeningDate.ToDateTime();
		}


		private FormTextComponent m_aPayPalApiUsernameEditText;

		private FormPasswordComponent m_aPayPalApiPasswordEditText;

		private FormTextComponent m_aPayPalApiSignatureEditText;

		private FormDateComponent m_aOpeningDateComp;
	}
}
