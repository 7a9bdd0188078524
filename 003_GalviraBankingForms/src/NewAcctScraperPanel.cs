/*
 * Asks for one credential for a scraped web account. Fill-in builds a scraper contact from the
 * wizard's new account and takes the heading, advice text and field label from its product name
 * and profile. Read-out passes the entered text to the wizard as either a user ID or an API key,
 * depending on the authentication kind, and queues the new contact for sync. m_aScraperContact
 * carries the contact from fill-in to read-out, so fill-in has to run first.
 */
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Json;
using Galvira.Scraper;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Page to authenticate to web account.
	/// </summary>
	internal sealed class NewAcctScraperPanel : BankingPanelImpl
	{
		private Scraper.IScraperContact m_aScraperContact;

		private FormComponent m_aHeadingComp;

		private FormComponent m_aAdviceComp;

		private FormTextComponent m_aUsernameTextComp;


		public NewAcctScraperPanel(Model aModel)
			: base(aModel)
		{}


		protected override void OnFormCreate()
		{
			FormTitle = Txt.Get("NewAcctScraperPanel_FormTitle");
			m_aHeadingComp = AddHeader(string.Empty);
			m_aAdviceComp = AddSmallText(string.Empty);
			m_aUsernameTextComp = AddTextComponent(Txt.Get("NewAcctScraperPanel_UsernameLabel"));
			m_aUsernameTextComp.Mandatory = true;
		}


		protected override void OnFormFillIn(object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;

			m_aScraperContact = OnlineContactScraper.CreateScraperContact(aWizard.NewAcct);
			// With no scraper contact, the heading, advice and field label keep the empty texts
			// set in OnFormCreate.
			if (m_aScraperContact != null)
			{
				m_aHeadingComp.Label = m_aScraperContact.ProductName;

				JsonObject aProfile = m_aScraperContact.Profile;
				if (aProfile != null)
				{
					m_aAdviceComp.Label = (string)aProfile["AdviceText"];
					// The same text field holds either a user ID or an API key, and only the label
					// changes; other authentication kinds leave the label empty.
					switch (m_aScraperContact.Authentication)
					{
						case ScraperAuthentication.Credentials:
							m_aUsernameTextComp.Label = (string)aProfile["UserIDLabel"];
							break;

						case ScraperAuthentication.APIKey:
							m_aUsernameTextComp.Label = (string)aProfile["APIKeyLabel"];
							break;
					}
				}
			}
		}


		protected override void OnFormReadOut(object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;
			string sUserID = null;
			string sAPIKey = null;

			// Only one of sUserID and sAPIKey receives the entered text, and the other stays null.
			switch (m_aScraperContact.Authentication)
			{
				case ScraperAuthentication.Credentials:
					sUserID = m_aUsernameTextComp.Text;
					break;

				case ScraperAuthentication.APIKey:
					sAPIKey = m_aUsernameTextComp.Text;
					break;
			}

			OnlineContactScraper aNewScraperContact = aWizard.CreateScraperContact(m_aScraperContact, sUserID);
			aNewScraperContact.APIKey = sAPIKey;
			aWizard.NewContact = aNewScraperContact;
			aWizard.PostAction = NewWizardPostAction.SyncNewContact;
		}
	}
}
