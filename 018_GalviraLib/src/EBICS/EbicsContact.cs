using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace Galvira.EBICS
{
	/// <summary>
	/// The access of a user to an EBICS host: host, partner and user IDs, the protocol version,
	/// further parameters of the bank (bank code, BIC …), the user's keys (with the contact, or in
	/// a key file) and the host's public keys once they were downloaded (HPB). Changes between
	/// BeginUpdate and EndUpdate raise Changed once; Save and Load keep it as XML.
	/// </summary>
	public class EbicsContact
	{
		public EbicsContact(EbicsVersion nVersion)
		{
			m_nVersion = nVersion;
		}

		public event EventHandler Changed;

		public EbicsVersion Version			{ get { return m_nVersion; } set { _Set(ref m_nVersion, value); } }
		public string HostID				{ get { return m_sHostID; } set { _Set(ref m_sHostID, value); } }
		public string HostURL				{ get { return m_sHostURL; } set { _Set(ref m_sHostURL, value); } }
		public string PartnerID				{ get { return m_sPartnerID; } set { _Set(ref m_sPartnerID, value); } }
		public string UserID				{ get { return m_sUserID; } set { _Set(ref m_sUserID, value); } }
		public string CountryCode			{ get { return m_sCountryCode; } set { _Set(ref m_sCountryCode, value); } }

		/// <summary>
		/// Further values of the bank, such as "BankCode" and "BIC".
		/// </summary>
		public IDictionary<string, string> Parameters
		{
			get { return m_vParameters; }
		}

		public EbicsSecurityMediumType SecurityMediumType
		{
			get { return m_nSecurityMediumType; }
		}

		/// <summary>
		/// The key file of a contact whose keys are in a file.
		/// </summary>
		public string KeyFilePath
		{
			get { return m_sKeyFilePath; }
		}

		public bool HaveUserKeys
		{
			get { return _GetProtectedKeys() != null; }
		}

		public bool HaveBankKeys
		{
			get { return m_aBankAuthenticationKey != null && m_aBankEncryptionKey != null; }
		}

		/// <summary>
		/// The user's public keys were sent (INI and HIA).
		/// </summary>
		public bool UserKeysSent
		{
			get { return m_fUserKeysSent; }
			set { _Set(ref m_fUserKeysSent, value); }
		}

		public RSAParameters BankAuthenticationKey	{ get { return m_aBankAuthenticationKey.Value; } }
		public RSAParameters BankEncryptionKey		{ get { return m_aBankEncryptionKey.Value; } }

		public void SetBankKeys(RSAParameters aAuthenticationKey, RSAParameters aEncryptionKey)
		{
			BeginUpdate();
			m_aBankAuthenticationKey = aAuthenticationKey;
			m_aBankEncryptionKey = aEncryptionKey;
			m_fChanged = true;
			EndUpdate();
		}

		public void BeginUpdate()
		{
			m_nUpdateCount++;
		}

		public void EndUpdate()
		{
			if (--m_nUpdateCount == 0 && m_fChanged) {
				m_fChanged = false;
				if (Changed != null)
					Changed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Takes over the keys of a medium: they are kept with the contact, protected by the
		/// medium's password. New keys must be sent to the host again.
		/// </summary>
		public void AdoptSecurityMedium(EbicsSecurityMedium aMedium)
		{
			BeginUpdate();
			m_nSecurityMediumType = aMedium.MediumType;
			m_sUserKeys = aMedium.Keys.Protect(aMedium.Password);
			m_sKeyFilePath = null;
			m_fUserKeysSent = false;
			m_fChanged = true;
			EndUpdate();
		}

		/// <summary>
		/// Takes over the keys of a key file (as Save writes them) after checking the password;
		/// fInternalize keeps them with the contact, else the contact reads the file each time.
		/// False, with the reason in sMessage, when the file cannot be read or the password is
		/// wrong.
		/// </summary>
		public bool AdoptSecurityKeyFile(string sPath, string sPassword, bool fCheckPassword, bool fInternalize, out string sMessage)
		{
			sMessage = null;
			string sKeys;
			try {
				sKeys = File.ReadAllText(sPath);
				if (fCheckPassword)
					EbicsUserKeys.Unprotect(sKeys, sPassword).Dispose();
			}
			catch (Exception ex) {
				sMessage = ex.Message;
				return false;
			}
			BeginUpdate();
			m_nSecurityMediumType = fInternalize ? EbicsSecurityMediumType.Void : EbicsSecurityMediumType.File;
			m_sUserKeys = fInternalize ? sKeys : null;
			m_sKeyFilePath = fInternalize ? null : sPath;
			m_fChanged = true;
			EndUpdate();
			return true;
		}

		/// <summary>
		/// Writes the user's keys (opened with sPassword) to a key file, protected by
		/// sFilePassword; a wrong password throws a CryptographicException.
		/// </summary>
		public void ExportKeyFile(string sPath, string sPassword, string sFilePassword)
		{
			using (EbicsUserKeys aKeys = OpenUserKeys(sPassword))
				File.WriteAllText(sPath, aKeys.Protect(sFilePassword));
		}

		/// <summary>
		/// Opens the user's keys with their password; a wrong one throws a CryptographicException.
		/// </summary>
		public EbicsUserKeys OpenUserKeys(string sPassword)
		{
			return EbicsUserKeys.Unprotect(_GetProtectedKeys(), sPassword);
		}

		/// <summary>
		/// A public key of the user ("A006", "X002", "E002"), which needs no password.
		/// </summary>
		public RSAParameters GetUserPublicKey(string sVersion)
		{
			return EbicsUserKeys.GetPublicKey(_GetProtectedKeys(), sVersion);
		}

		public string Save()
		{
			XmlDocument aDoc = new XmlDocument();
			XmlElement xRoot = aDoc.CreateElement("EbicsContact");
			aDoc.AppendChild(xRoot);
			xRoot.SetAttribute("Version", EbicsVersionConverter.ToString(m_nVersion) ?? "");
			_SetAttribute(xRoot, "HostID", m_sHostID);
			_SetAttribute(xRoot, "HostURL", m_sHostURL);
			_SetAttribute(xRoot, "PartnerID", m_sPartnerID);
			_SetAttribute(xRoot, "UserID", m_sUserID);
			_SetAttribute(xRoot, "CountryCode", m_sCountryCode);
			xRoot.SetAttribute("SecurityMedium", ((int)m_nSecurityMediumType).ToString());
			_SetAttribute(xRoot, "KeyFile", m_sKeyFilePath);
			xRoot.SetAttribute("UserKeysSent", m_fUserKeysSent ? "1" : "0");
			foreach (KeyValuePair<string, string> aParameter in m_vParameters) {
				XmlElement xParameter = aDoc.CreateElement("Parameter");
				xParameter.SetAttribute("Name", aParameter.Key);
				xParameter.SetAttribute("Value", aParameter.Value ?? "");
				xRoot.AppendChild(xParameter);
			}
			if (m_sUserKeys != null) {
				XmlDocumentFragment xKeys = aDoc.CreateDocumentFragment();
				xKeys.InnerXml = m_sUserKeys;
				xRoot.AppendChild(xKeys);
			}
			if (HaveBankKeys) {
				_AppendBankKey(xRoot, "X002", m_aBankAuthenticationKey.Value);
				_AppendBankKey(xRoot, "E002", m_aBankEncryptionKey.Value);
			}
			return aDoc.OuterXml;
		}

		public static EbicsContact Load(string sXml)
		{
			XmlDocument aDoc = new XmlDocument();
			aDoc.LoadXml(sXml);
			XmlElement xRoot = aDoc.DocumentElement;
			EbicsContact aContact = new EbicsContact(EbicsVersionConverter.FromString(xRoot.GetAttribute("Version")));
			aContact.m_sHostID = _GetAttribute(xRoot, "HostID");
			aContact.m_sHostURL = _GetAttribute(xRoot, "HostURL");
			aContact.m_sPartnerID = _GetAttribute(xRoot, "PartnerID");
			aContact.m_sUserID = _GetAttribute(xRoot, "UserID");
			aContact.m_sCountryCode = _GetAttribute(xRoot, "CountryCode");
			aContact.m_nSecurityMediumType = (EbicsSecurityMediumType)int.Parse(xRoot.GetAttribute("SecurityMedium"));
			aContact.m_sKeyFilePath = _GetAttribute(xRoot, "KeyFile");
			aContact.m_fUserKeysSent = xRoot.GetAttribute("UserKeysSent") == "1";
			foreach (XmlElement xParameter in xRoot.SelectNodes("Parameter"))
				aContact.m_vParameters[xParameter.GetAttribute("Name")] = xParameter.GetAttribute("Value");
			XmlElement xKeys = (XmlElement)xRoot.SelectSingleNode("EbicsUserKeys");
			if (xKeys != null)
				aContact.m_sUserKeys = xKeys.OuterXml;
			XmlElement xAuthentication = (XmlElement)xRoot.SelectSingleNode("BankKey[@Version='X002']");
			XmlElement xEncryption = (XmlElement)xRoot.SelectSingleNode("BankKey[@Version='E002']");
			if (xAuthentication != null && xEncryption != null) {
				aContact.m_aBankAuthenticationKey = _ReadBankKey(xAuthentication);
				aContact.m_aBankEncryptionKey = _ReadBankKey(xEncryption);
			}
			return aContact;
		}

		// Private ===============================================================

		private string _GetProtectedKeys()
		{
			if (m_sUserKeys != null)
				return m_sUserKeys;
			if (m_sKeyFilePath != null && File.Exists(m_sKeyFilePath))
				return File.ReadAllText(m_sKeyFilePath);
			return null;
		}

		private void _Set<T>(ref T aField, T aValue)
		{
			if (!EqualityComparer<T>.Default.Equals(aField, aValue)) {
				BeginUpdate();
				aField = aValue;
				m_fChanged = true;
				EndUpdate();
			}
		}

		private static void _SetAttribute(XmlElement xElement, string sName, string sValue)
		{
			if (sValue != null)
				xElement.SetAttribute(sName, sValue);
		}

		private static string _GetAttribute(XmlElement xElement, string sName)
		{
			return xElement.HasAttribute(sName) ? xElement.GetAttribute(sName) : null;
		}

		private static void _AppendBankKey(XmlElement xRoot, string sVersion, RSAParameters aKey)
		{
			XmlElement xKey = xRoot.OwnerDocument.CreateElement("BankKey");
			xKey.SetAttribute("Version", sVersion);
			xKey.SetAttribute("Modulus", Convert.ToBase64String(aKey.Modulus));
			xKey.SetAttribute("Exponent", Convert.ToBase64String(aKey.Exponent));
			xRoot.AppendChild(xKey);
		}

		private static RSAParameters _ReadBankKey(XmlElement xKey)
		{
			RSAParameters aKey = new RSAParameters();
			aKey.Modulus = Convert.FromBase64String(xKey.GetAttribute("Modulus"));
			aKey.Exponent = Convert.FromBase64String(xKey.GetAttribute("Exponent"));
			return aKey;
		}

		private EbicsVersion m_nVersion;
		private string m_sHostID;
		private string m_sHostURL;
		private string m_sPartnerID;
		private string m_sUserID;
		private string m_sCountryCode;
		private Dictionary<string, string> m_vParameters = new Dictionary<string, string>();
		private EbicsSecurityMediumType m_nSecurityMediumType = EbicsSecurityMediumType.Undefined;
		private string m_sUserKeys;
		private string m_sKeyFilePath;
		private bool m_fUserKeysSent;
		private RSAParameters? m_aBankAuthenticationKey;
		private RSAParameters? m_aBankEncryptionKey;
		private int m_nUpdateCount;
		private bool m_fChanged;
	}
}
