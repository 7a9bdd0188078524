using System;
using System.IO;
using Galvira.EBICS;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineContactFactoryEbics

	/// <summary>
	/// Makes the EBICS contacts of a wallet, and reads them (and the spooler folder contacts)
	/// from its folder "ContactsEBICS".
	/// </summary>
	public class OnlineContactFactoryEbics
	{
		internal OnlineContactFactoryEbics(Model aModel)
		{
			m_aModel = aModel;
		}

		/// <summary>
		/// A new contact for an EBICS contact, named after its host and user (unique in the
		/// wallet); it is added to the wallet once its keys are sent.
		/// </summary>
		public OnlineContactEbics NewContact(EbicsContact aEbicsContact)
		{
			OnlineContactData aData = new OnlineContactData(m_aModel);
			aData.Protocol = OnlineContactProtocol.EBICS;
			OnlineContactEbics aContact = new OnlineContactEbics(m_aModel, aData, aEbicsContact);
			aContact.ContactName = m_aModel.Contacts.GetUniqueContactName(aEbicsContact.HostID + " " + aEbicsContact.UserID);
			return aContact;
		}

		internal void LoadAllContacts()
		{
			foreach (string sFile in m_aModel.GetFiles(OnlineContactEbics.CONTACTSFOLDERNAME)) {
				OnlineContactData aData = new OnlineContactData(m_aModel);
				if (!aData.Load(OnlineContactEbics.CONTACTSFOLDERNAME + Path.DirectorySeparatorChar + sFile))
					continue;
				OnlineContact aContact = (aData.Protocol == OnlineContactProtocol.SpoolerFolder) ?
					new OnlineContactSpoolerFolder(m_aModel, aData) : (OnlineContact)OnlineContactEbics.Load(m_aModel, aData);
				if (aContact != null)
					m_aModel.Contacts.AddContact(aContact);
			}
		}

		private Model m_aModel;
	}
}
