/*
 * Collects an EBICS spooler folder, host ID, partner ID and an optional spooler user, checks that
 * the matching folder exists, and writes the values into a spooler folder contact on the wizard.
 * Fill-in shows an existing contact's values, or the configured default folder when there is none.
 * Read-out creates the contact on its first pass and overwrites its fields on every pass.
 */
using System.IO;

using Galvira.Forms;
using Galvira.Sepa;
using Galvira.FinModel;
using Galvira.EBICS;

using FormStaticComponent = Galvira.Forms.FormStaticComponent;

namespace Galvira.BankingForms
{
    internal sealed class NewSpoolerFolderPanel : BankingPanelImpl
	{
		private FormFolderPickerComponent m_aSpoolerFolderPicker;
		private FormTextComponent m_aHostIDTextBox;
		private FormTextComponent m_aPartnerIDTextBox;
		private FormTextComponent m_aSpoolerUserNameTextBox;

		public NewSpoolerFolderPanel(Model aModel) : base(aModel)
		{
		}

		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("NewSpoolerFolderPanel_FolderHeader"));
			AddSmallText(Txt.Get("NewSpoolerFolderPanel_FolderInfo"));

			m_aSpoolerFolderPicker = AddFolderPickerComponent(Txt.Get("NewSpoolerFolderPanel_FolderLabel"));
			m_aSpoolerFolderPicker.Mandatory = true;

			m_aHostIDTextBox = AddTextComponent(Txt.Get("NewSpoolerFolderPanel_HostIDLabel"), FormTextInputMode.Default, FormAccessory.None);
			// Both IDs are limited to 35 characters.
			m_aHostIDTextBox.MaxLength = 35;
			m_aHostIDTextBox.Mandatory = true;

			m_aPartnerIDTextBox = AddTextComponent(Txt.Get("NewSpoolerFolderPanel_PartnerIDLabel"), FormTextInputMode.Default, FormAccessory.None);
			m_aPartnerIDTextBox.MaxLength = 35;
			m_aPartnerIDTextBox.Mandatory = true;

			AddHeader(Txt.Get("NewSpoolerFolderPanel_SpoolerUserHeader"));
			AddSmallText(Txt.Get("NewSpoolerFolderPanel_SpoolerUserInfo"));

			m_aSpoolerUserNameTextBox = AddTextComponent(Txt.Get("NewSpoolerFolderPanel_SpoolerUserLabel"), FormTextInputMode.Send, FormAccessory.None);
		}

		protected override void OnFormFillIn(object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;
			// NewContact is cast, so it must be null or a spooler folder contact whenever this
			// panel is used.
			OnlineContactSpoolerFolder aContact = (OnlineContactSpoolerFolder)aWizard.NewContact;

			if (aContact != null)
			{
				m_aSpoolerFolderPicker.FolderPath = aContact.SpoolerFolderPath;
				m_aHostIDTextBox.Text = aContact.HostID;
				m_aPartnerIDTextBox.Text = aContact.CustomerID;
				m_aSpoolerUserNameTextBox.Text = aContact.UserID;
			}
			else
			{
				m_aSpoolerFolderPicker.FolderPath = EbicsConfig.SpoolerFolderPath;
			}
		}

		/// <summary>
		/// The checks run in order and the message of the first one that fails is returned; null
		/// means the input is valid.
		/// </summary>
		protected override string OnFormValidate(object aObject)
		{
            string sSpoolerFolder = m_aSpoolerFolderPicker.FolderPath;

            if (!System.IO.Directory.Exists(sSpoolerFolder))
            {
                return Txt.Get("NewSpoolerFolderPanel_FolderNotFound");
            }

			string sHostID = m_aHostIDTextBox.Text;

			if (!EbicsUtil.IsValidHostID(sHostID))
			{
				return Txt.Get("NewSpoolerFolderPanel_InvalidHostID");
			}

			string sPartnerID = m_aPartnerIDTextBox.Text;

			if (!EbicsUtil.IsValidID(sPartnerID))
			{
				return Txt.Get("NewSpoolerFolderPanel_InvalidPartnerID");
			}

            // The host and partner IDs must name existing subfolders. For example, folder C:\Spool
            // with host ABC and partner P1 requires C:\Spool\ABC\P1 to exist.
            string sLocalFolder = Path.Combine(sSpoolerFolder, sHostID, sPartnerID);
            if (!System.IO.Directory.Exists(sLocalFolder))
            {
                return Txt.Get("NewSpoolerFolderPanel_FolderNotFound");
            }

			return null;
		}

		protected override void OnFormReadOut(object aObject)
		{
            NewWizard aWizard = (NewWizard)aObject;
			OnlineContactSpoolerFolder aContact = (OnlineContactSpoolerFolder)aWizard.NewContact;

			string sSpoolerFolder = m_aSpoolerFolderPicker.FolderPath;
			string sHostID = m_aHostIDTextBox.Text;
			string sPartnerID = m_aPartnerIDTextBox.Text;
			string sSpoolerUser = m_aSpoolerUserNameTextBox.Text;

            // The first read-out creates the contact, named from host and partner ID made unique
            // by the contact list (for example 'ABC P1'), and sets the post action to sync the new
            // contact.
            if (aContact == null)
			{
				aContact = new OnlineContactSpoolerFolder(Model);
				aContact.ContactName = Model.Contacts.GetUniqueContactName(sHostID + " " + sPartnerID);
				aWizard.NewContact = aContact;
				aWizard.PostAction = NewWizardPostAction.SyncNewContact;
			}

			// Later passes, such as after going back to this panel, only update the existing
			// contact.
			aContact.SpoolerFolderPath = sSpoolerFolder;
			aContact.HostID = sHostID;
			aContact.CustomerID = sPartnerID;
			aContact.UserID = sSpoolerUser;
		}
	}
}
