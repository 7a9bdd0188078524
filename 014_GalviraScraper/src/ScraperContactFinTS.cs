/*
 * Contact for the generic FinTS scraper, whose bank-specific details come from a FinBanksInfo
 * record instead of constants. Init copies the server's bank code, address and form labels into
 * the contact and builds a FinContact that points back to this object as its contact folder.
 * OnLoad and OnSave persist the labels and the FinContact, the latter as base64 of its binary
 * stream. When the FinContact reports an update through the folder interface, the contact marks
 * itself dirty, and each new session is initialised with that FinContact.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Galvira.FinTS;
using Galvira.FinTS.Banks;

using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactFinTS : ScraperContact, Galvira.FinTS.IFinContactFolder, IEnumerable
	{
		//===================================================================
		// FinTS Scraper
		//
		public ScraperContactFinTS() : base(ScraperFinTS.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement)
		{
		}

		public FinContact FinContact { 
			get { return m_aFinContact; }
		}

		internal void Init(FinBanksInfo aBanksInfo)
		{
			FinBanksServer aServer = aBanksInfo.Server;
			// A bank code given by the server entry overrides the one in the bank list.
			string sBankCode = aServer.UseBankCode ?? aBanksInfo.BankCode;
			string sLoginURL = aServer.HttpCommAddress;
			// The bank name and scraper name are joined with a space; for a bank named A the
			// product name becomes "A " followed by ScraperFinTS.NAME.
			ProductName = aBanksInfo.BankName + " " + ScraperFinTS.NAME;
			BankCode = sBankCode;
			LoginURL = sLoginURL;
			m_sUserIDLabel = aServer.UserLabel;
			m_sCustIDLabel = aServer.CustLabel;
			m_sAdviceText = aServer.Advice;
			//
			m_aFinContact = new FinContact();
			m_aFinContact.SetCommService(FinCommService.Https, sLoginURL, null);
			m_aFinContact.SetFilterFunction("MIM");
			m_aFinContact.CountryCode = "280";
			m_aFinContact.BankCode = sBankCode;
			m_aFinContact.FinTSVersion = aServer.Version;
			// Setting the folder routes the FinContact's Update calls back to this object, which
			// then marks itself dirty.
			m_aFinContact.ContactFolder = this;
		}

		public override void OnLoad(Json.JsonObject js)
		{
			m_sUserIDLabel = js.GetIfNotEmpty("m_sUserIDLabel");
			m_sCustIDLabel = js.GetIfNotEmpty("m_sCustIDLabel");
			m_sAdviceText = js.GetIfNotEmpty("m_sAdviceText");
			if (js.HasOwnProperty("m_aFinContact"))
			{
				MemoryStream strm = new MemoryStream(Convert.FromBase64String((string)js["m_aFinContact"]));
				m_aFinContact = new FinContact();
				m_aFinContact.Read(strm);
			}
			// A FinContact read from JSON is a new object with no folder, and one kept from Init
			// is relinked as well, so updates reach SetDirty in both cases.
			if (m_aFinContact != null) m_aFinContact.ContactFolder = this;
		}

		public override void OnSave(Json.JsonObject js)
		{
			js.SetIfNotEmpty("m_sUserIDLabel", m_sUserIDLabel);
			js.SetIfNotEmpty("m_sCustIDLabel", m_sCustIDLabel);
			js.SetIfNotEmpty("m_sAdviceText", m_sAdviceText);
			if (m_aFinContact != null)
			{
				MemoryStream strm = new MemoryStream();
				m_aFinContact.Write(strm);
				// The whole binary stream is base64-encoded into one string key, the form OnLoad
				// decodes.
				js["m_aFinContact"] = Convert.ToBase64String(strm.ToArray());
			}
		}

		public override Json.JsonObject Profile{ get {
				var aProfile = new Json.JsonObject{
					{ "UserIDLabel", m_sUserIDLabel ?? Txt.Get("ScraperContactFinTS_DefaultUserLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactFinTS_PasswordLabel") },
				};
				// The customer ID label and advice text appear in the profile only when the server
				// entry supplied them.
				aProfile.SetIfNotEmpty("CustIDLabel", m_sCustIDLabel);
				aProfile.SetIfNotEmpty("AdviceText", m_sAdviceText);
				return aProfile;
			}
		}

		public override ScraperSession OnCreateSession()
		{
			ScraperSessionFinTS aSession = new ScraperSessionFinTS();
			// The session is built on this contact's FinContact, which is null until Init runs or
			// Load restores one.
			aSession.Init(m_aFinContact);
			return aSession;
		}

		//
		// IFinContactFolder Interface members
		//
		void IFinContactFolder.Add(FinContact aContact)
		{
			throw new NotImplementedException();
		}

		void IFinContactFolder.Update(FinContact aContact)
		{
			// Update marks the contact dirty, so the changed FinContact is written on the next
			// Save.
			SetDirty();
		}

		void IFinContactFolder.Remove(FinContact aContact)
		{
			throw new NotImplementedException();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			throw new NotImplementedException();
		}

		FinContact m_aFinContact;
		string m_sUserIDLabel;
		string m_sCustIDLabel;
		string m_sAdviceText;
	}
}
