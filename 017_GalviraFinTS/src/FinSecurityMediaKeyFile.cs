using System;
using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// Base of the key file security media (RDH-2, ALF, FST, SIZ): holds the contacts and keys
	/// read from the file while the media is authenticated. Subclasses read and write their file
	/// format in the On... methods.
	/// </summary>
	public abstract class FinSecurityMediaKeyFile : IFinSecurityMedia
	{
		protected FinSecurityMediaKeyFile()
		{
		}

		/// <summary>
		/// Opens the key file with the first key file media that recognises its format, or
		/// returns null.
		/// </summary>
		public static IFinSecurityMedia SelectKeyFile(string sFileName)
		{
			FinSecurityMediaKeyFile[] vaMedias = new FinSecurityMediaKeyFile[] {
				new FinSecurityMediaRDH2(), new FinSecurityMediaALF(), new FinSecurityMediaFST(), new FinSecurityMediaSIZ() };
			foreach (FinSecurityMediaKeyFile aMedia in vaMedias)
			{
				try
				{
					if (aMedia.Select(sFileName) == FinAuthenticateResult.Success)
						return aMedia;
				}
				catch (Exception)
				{
					// not a file of this format
				}
			}
			return null;
		}

		#region IFinSecurityMedia properties

		public FinSecurityMediaType SecurityMediaType
		{
			get { return FinSecurityMediaType.KeyFile; }
		}

		public FinSecurityProfile[] SecurityProfiles
		{
			get { return OnGetSecurityProfiles(); }
		}

		public FinSecurityMediaState State
		{
			get { return m_nState; }
		}

		public string SecurityMediaID
		{
			get { return m_sSecurityMediaID; }
		}

		public int ContactCapacity
		{
			get { return m_vContacts.Count; }
		}

		public FinSecurityMediaCaps Capabilities
		{
			get { return m_nCapabilities; }
		}

		public int PassphraseMinLength
		{
			get { return 0; }
		}

		public int PassphraseMaxLength
		{
			get { return 256; }
		}

		public FinSecurityMediaPassphraseFlags PassphraseFlags
		{
			get { return m_nPassphraseFlags; }
		}

		public int MaxKeyLength
		{
			get { return OnGetMaxKeyLength(); }
		}

		#endregion
		#region IFinSecurityMedia session

		/// <summary>
		/// Creates a new key file; it is written when the media is released.
		/// </summary>
		public void Create(string sSecurityMediaID, string sUserName, string sPassphrase)
		{
			if ((m_nCapabilities & FinSecurityMediaCaps.CanCreate) == 0)
				throw new NotSupportedException();
			_Clear();
			OnCreateKeyFile(sUserName, sPassphrase);
			m_sSecurityMediaID = sSecurityMediaID;
			m_nState = FinSecurityMediaState.Authenticated;
			m_fChanged = true;
		}

		public FinAuthenticateResult Select(string sSecurityMediaID)
		{
			FinAuthenticateResult nResult = OnSelectKeyFile(sSecurityMediaID);
			if (nResult == FinAuthenticateResult.Success)
			{
				_Clear();
				m_sSecurityMediaID = sSecurityMediaID;
				m_nState = FinSecurityMediaState.Selected;
			}
			return nResult;
		}

		public FinAuthenticateResult Authenticate(string sUserName, string sPassphrase)
		{
			if (m_nState == FinSecurityMediaState.Authenticated)
				return FinAuthenticateResult.Success;
			if (m_nState != FinSecurityMediaState.Selected)
				throw new InvalidOperationException();
			if (sPassphrase == null)
				return FinAuthenticateResult.NoPassphrase;
			if ((m_nPassphraseFlags & FinSecurityMediaPassphraseFlags.UserNameRequired) != 0 && string.IsNullOrEmpty(sUserName))
				return FinAuthenticateResult.UserNameRequired;
			FinAuthenticateResult nResult = OnLoadKeyFile(sUserName, sPassphrase);
			if (nResult == FinAuthenticateResult.Success)
				m_nState = FinSecurityMediaState.Authenticated;
			else
				_Clear();
			return nResult;
		}

		public FinAuthenticateResult AuthenticateAdmin(string sUserName, string sAdminPassphrase)
		{
			throw new NotSupportedException();
		}

		public bool CanAuthenticateSecure()
		{
			return false;
		}

		public FinAuthenticateResult AuthenticateSecure()
		{
			return FinAuthenticateResult.AuthenticateSecureNotSupported;
		}

		public FinAuthenticateResult InitPassphrase(string sUserName, string sPassphrase)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Changes the passphrase of the key file and writes the file.
		/// </summary>
		public FinAuthenticateResult ChangePassphrase(string sUserName, string sOldPassphrase, string sNewPassphrase)
		{
			if ((m_nPassphraseFlags & FinSecurityMediaPassphraseFlags.CanChange) == 0)
				throw new NotSupportedException();
			if (string.IsNullOrEmpty(sNewPassphrase))
				return FinAuthenticateResult.BadPassphrase;
			FinAuthenticateResult nResult = Authenticate(sUserName, sOldPassphrase);
			if (nResult != FinAuthenticateResult.Success)
				return nResult;
			nResult = OnChangePassphrase(sNewPassphrase);
			if (nResult == FinAuthenticateResult.Success)
				OnSaveKeyFile(m_sSecurityMediaID);
			return nResult;
		}

		public bool CanChangePassphraseSecure()
		{
			return false;
		}

		public FinAuthenticateResult ChangePassphraseSecure()
		{
			return FinAuthenticateResult.AuthenticateSecureNotSupported;
		}

		/// <summary>
		/// Drops the keys read and any changes not yet written.
		/// </summary>
		public void Cancel()
		{
			OnCancel();
			_Clear();
			m_fChanged = false;
			m_nState = FinSecurityMediaState.Null;
		}

		/// <summary>
		/// Writes a changed key file and ends the session.
		/// </summary>
		public void Release()
		{
			if (m_nState == FinSecurityMediaState.Authenticated && m_fChanged)
				OnSaveKeyFile(m_sSecurityMediaID);
			m_fChanged = false;
			OnRelease();
			_Clear();
			m_nState = FinSecurityMediaState.Null;
		}

		#endregion
		#region IFinSecurityMedia contacts and keys

		public FinContact CreateContact()
		{
			return new FinContact(this);
		}

		public FinContact ObtainContact(int nContactIndex)
		{
			return (nContactIndex >= 0 && nContactIndex < m_vContacts.Count) ? m_vContacts[nContactIndex] : null;
		}

		public void StoreContact(int nContactIndex, FinContact aContact)
		{
			if ((m_nCapabilities & FinSecurityMediaCaps.CanStoreContact) == 0)
				throw new NotSupportedException();
			if (nContactIndex < m_vContacts.Count)
				m_vContacts[nContactIndex] = aContact;
			else
				m_vContacts.Add(aContact);
			m_fChanged = true;
		}

		public void EraseContact(int nContactIndex)
		{
			if (nContactIndex >= 0 && nContactIndex < m_vContacts.Count)
			{
				m_vContacts.RemoveAt(nContactIndex);
				m_fChanged = true;
			}
		}

		/// <summary>
		/// Returns the key of the given type that belongs to the contact's bank (and, for user
		/// keys, to the user); 999 as number or version takes the highest one.
		/// </summary>
		public FinSecureKey ObtainKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
		{
			_CheckAuthenticated();
			FinSecureKey aFound = null;
			foreach (FinSecureKey aKey in m_vKeys)
			{
				if (aKey.KeyType != nKeyType || !_BelongsTo(aKey, aContact))
					continue;
				if ((nKeyNumber != 999 && aKey.KeyNumber != nKeyNumber) || (nKeyVersion != 999 && aKey.KeyVersion != nKeyVersion))
					continue;
				if (aFound == null || aKey.KeyNumber > aFound.KeyNumber
					|| (aKey.KeyNumber == aFound.KeyNumber && aKey.KeyVersion > aFound.KeyVersion))
					aFound = aKey;
			}
			return aFound;
		}

		/// <summary>
		/// Stores a key for the contact, replacing a key of the same type, number and version.
		/// </summary>
		public void StoreKey(FinContact aContact, FinSecureKey aKey)
		{
			_CheckAuthenticated();
			bool fBankKey = aKey.KeyType == FinSecureKeyType.BankAuthenticationKey || aKey.KeyType == FinSecureKeyType.BankCipheringKey;
			if ((m_nCapabilities & (fBankKey ? FinSecurityMediaCaps.CanStoreBankKeys : FinSecurityMediaCaps.CanUpdateUserKeys)) == 0)
				throw new NotSupportedException();
			if (aKey.CountryCode == null)
				aKey.CountryCode = aContact.CountryCode;
			if (aKey.BankCode == null)
				aKey.BankCode = aContact.BankCode;
			if (aKey.UserID == null && !fBankKey)
				aKey.UserID = aContact.UserID;
			FinSecureKey aOld = ObtainKey(aContact, aKey.KeyType, aKey.KeyNumber, aKey.KeyVersion);
			if (aOld != null)
				m_vKeys.Remove(aOld);
			m_vKeys.Add(aKey);
			m_fChanged = true;
		}

		public FinSecureKey GenerateKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyLength, int nKeyNumber, int nKeyVersion)
		{
			_CheckAuthenticated();
			if ((m_nCapabilities & FinSecurityMediaCaps.CanGenerateUserKeys) == 0)
				throw new NotSupportedException();
			if (nKeyType != FinSecureKeyType.UserAuthenticationKey && nKeyType != FinSecureKeyType.UserCipheringKey
				&& nKeyType != FinSecureKeyType.UserSignatureKey)
				throw new ArgumentException();
			FinSecureKey aKey = FinSecureKey.Generate(nKeyLength);
			aKey.KeyType = nKeyType;
			aKey.KeyState = FinSecureKeyState.New;
			aKey.KeyNumber = nKeyNumber;
			aKey.KeyVersion = nKeyVersion;
			aKey.CountryCode = aContact.CountryCode;
			aKey.BankCode = aContact.BankCode;
			aKey.UserID = aContact.UserID;
			m_vKeys.Add(aKey);
			m_fChanged = true;
			return aKey;
		}

		public void EraseKey(FinContact aContact, FinSecureKey aKey)
		{
			_CheckAuthenticated();
			if (m_vKeys.Remove(aKey))
				m_fChanged = true;
		}

		/// <summary>
		/// Raises the state of a key; a state is never lowered.
		/// </summary>
		public void ElevateKey(FinContact aContact, FinSecureKey aKey, FinSecureKeyState nNewKeyState)
		{
			_CheckAuthenticated();
			if (nNewKeyState < aKey.KeyState)
				throw new InvalidOperationException();
			if (aKey.KeyState != nNewKeyState)
			{
				aKey.KeyState = nNewKeyState;
				m_fChanged = true;
			}
		}

		public void ResetKey(FinContact aContact, FinSecureKey aKey)
		{
			_CheckAuthenticated();
			if (aKey.KeyState != FinSecureKeyState.New)
			{
				aKey.KeyState = FinSecureKeyState.New;
				m_fChanged = true;
			}
		}

		public byte[] SignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			_CheckAuthenticated();
			return aKey.SignHash(nOpMode, nHash, vbHash);
		}

		public bool Verify(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature)
		{
			return aKey.Verify(nOpMode, nHash, vbHash, vbSignature);
		}

		public byte[] Encrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbData)
		{
			return aKey.Encrypt(nOpMode, vbData);
		}

		public byte[] Decrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbCrypt)
		{
			_CheckAuthenticated();
			return aKey.Decrypt(nOpMode, vbCrypt);
		}

		#endregion
		#region For subclasses

		/// <summary>
		/// Adds a key read from the file.
		/// </summary>
		protected void AddKey(FinSecureKey aKey)
		{
			m_vKeys.Add(aKey);
		}

		/// <summary>
		/// Adds a contact read from the file.
		/// </summary>
		protected void AddContact(FinContact aContact)
		{
			m_vContacts.Add(aContact);
		}

		protected void SetCapabilities(FinSecurityMediaCaps nCapabilities)
		{
			m_nCapabilities = nCapabilities;
		}

		protected void SetPassphraseFlags(FinSecurityMediaPassphraseFlags nPassphraseFlags)
		{
			m_nPassphraseFlags = nPassphraseFlags;
		}

		/// <summary>Checks that the file has the format of the subclass.</summary>
		protected abstract FinAuthenticateResult OnSelectKeyFile(string sFileName);

		/// <summary>Reads contacts and keys with the passphrase (AddContact, AddKey).</summary>
		protected abstract FinAuthenticateResult OnLoadKeyFile(string sUserName, string sPassphrase);

		/// <summary>Frees what the subclass holds of the file.</summary>
		protected abstract void OnRelease();

		/// <summary>Maximum key length in bytes.</summary>
		protected virtual int OnGetMaxKeyLength()
		{
			return 96;
		}

		protected virtual FinSecurityProfile[] OnGetSecurityProfiles()
		{
			return new FinSecurityProfile[] { new FinSecurityProfile("RDH", 2), new FinSecurityProfile("RDH", 1) };
		}

		/// <summary>Writes contacts and keys to the file; only media that can create files write.</summary>
		protected virtual void OnSaveKeyFile(string sFileName)
		{
		}

		protected virtual void OnCreateKeyFile(string sUserName, string sPassphrase)
		{
			throw new NotSupportedException();
		}

		protected virtual FinAuthenticateResult OnChangePassphrase(string sNewPassphrase)
		{
			throw new NotSupportedException();
		}

		protected virtual void OnCancel()
		{
		}

		#endregion
		#region Implementation

		private void _CheckAuthenticated()
		{
			if (m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();
		}

		/// <summary>
		/// Bank keys belong to the contact's bank, user keys also to its user.
		/// </summary>
		private static bool _BelongsTo(FinSecureKey aKey, FinContact aContact)
		{
			if (aKey.BankCode != aContact.BankCode)
				return false;
			if (aKey.KeyType == FinSecureKeyType.BankAuthenticationKey || aKey.KeyType == FinSecureKeyType.BankCipheringKey)
				return true;
			return aKey.UserID == aContact.UserID;
		}

		private void _Clear()
		{
			m_vContacts.Clear();
			m_vKeys.Clear();
		}

		private FinSecurityMediaState m_nState;
		private string m_sSecurityMediaID;
		private FinSecurityMediaCaps m_nCapabilities;
		private FinSecurityMediaPassphraseFlags m_nPassphraseFlags;
		private bool m_fChanged;
		private List<FinContact> m_vContacts = new List<FinContact>();
		private List<FinSecureKey> m_vKeys = new List<FinSecureKey>();

		#endregion
	}
}
