using System.IO;
using System.Collections.Generic;
using Galvira.Swift;
using Galvira.Crypto;

namespace Galvira.FinTS
{
  // @ns=Galvira.FinTS
  // @class=FinSecurityMediaRDH2
  /// <summary>Represents an RDH-2 key file.</summary>
  // @access=public
  public class FinSecurityMediaRDH2 : FinSecurityMediaKeyFile
  {
    // @cat=Construction
    /// <summary>Creates a new instance of this class.</summary>
    // @access=public
    public FinSecurityMediaRDH2()
    {
      // Only the passphrase can be changed. No other passphrase behaviour is enabled for this
      // media.
      SetPassphraseFlags(FinSecurityMediaPassphraseFlags.CanChange);
      SetCapabilities(FinSecurityMediaCaps.CanCreate | FinSecurityMediaCaps.CanStoreContact |
                      FinSecurityMediaCaps.CanStoreBankKeys | FinSecurityMediaCaps.CanGenerateUserKeys |
                      FinSecurityMediaCaps.CanUpdateUserKeys | FinSecurityMediaCaps.CanChangeUserKeys | 
                      FinSecurityMediaCaps.CanVerifyEncrypt);
    }

    // @cat=Construction
    /// <summary>Creates a new instance of this class.</summary>
    /// <param name="nDefaultFormat">Specifies the authentication method and key length to use for newly created key files.</param>
    // @access=public
    public FinSecurityMediaRDH2(FinSecurityMediaKeyFileFormat nDefaultFormat)
      : this()
    {
      // An unlisted format value leaves the field initializer's default of RDH10 in place.
      switch(nDefaultFormat)
      {
      case FinSecurityMediaKeyFileFormat.RDH2:
        m_nDefaultFormat = CryKeyFileFormat.RDH2;
        break;
      case FinSecurityMediaKeyFileFormat.RDH10:
        m_nDefaultFormat = CryKeyFileFormat.RDH10;
        break;
      case FinSecurityMediaKeyFileFormat.RAH10:
        m_nDefaultFormat = CryKeyFileFormat.RAH10;
        break;
      }
    }

    // @cat=Construction
    /// <summary>Creates a new instance of this class.</summary>
    /// <param name="aProfile">The profile to use for newly created key files.</param>
    /// <remarks>
    /// <para>The profile is used to set the authentication method and key length only. Other properties specified in it, such 
    /// as dialog ID, system ID and FinTS version have no effect.</para>
    /// </remarks>
    // @access=public
    public FinSecurityMediaRDH2(FinSecurityProfile aProfile)
      : this()
    {
      // Only the procedure code and version are read. RDH versions up to 2 map to the RDH2 file
      // format, and anything higher maps to RDH10. Any other code keeps the RDH10 default.
      if(aProfile.SecurityProcCode == "RDH")
      {
        m_nDefaultFormat = aProfile.SecurityProcVersion <= 2 ? CryKeyFileFormat.RDH2 : CryKeyFileFormat.RDH10;
      }
      else if(aProfile.SecurityProcCode == "RAH")
      {
        m_nDefaultFormat = CryKeyFileFormat.RAH10;
      }
    }

    // @cat=Overrides
    // @type=int|integer
    /// <summary>Returns the maximum key length in bytes supported.</summary>
    /// <returns>The maximum length in bytes for an RSA key stored in this security media as a signed integer.</returns>
    /// <remarks>The effective value should be returned, which may depend on the installed key machinery.</remarks>
    // @access=protected
    // @meta=virtual|override
    protected override int OnGetMaxKeyLength()
    {
      // This is a fixed cap, and it does not depend on the file format that was loaded.
      return 512;
    }

    // @cat=Overrides
    // @type=FinSecurityProfile[]
    /// <summary>Returns the security profiles supported.</summary>
    /// <returns>A value of type FinSecurityProfile[] which specifies the supported security profiles, allowing to compute 
    /// the FinTS network protocol version, authentication method, message authentication code procedure and key length.</returns>
    /// <remarks>The effective value should be returned, which may depend on the key material found in the security media as well 
    /// as the installed key machinery.</remarks>
    // @access=protected
    // @meta=virtual|override
    protected override FinSecurityProfile[] OnGetSecurityProfiles()
    {
      FinSecurityProfile[] vaProfiles = new FinSecurityProfile[] { };

      // With a loaded file, only the procedures its format can carry are offered, newest first. An
      // RDH10 file also serves RDH-2 and RDH-1, but an RAH10 file serves only RAH-10. Without a
      // loaded file, every procedure this class can create is offered.
      if(m_aKeyFile != null && m_aKeyFile.Format != CryKeyFileFormat.Unknown)
      {
        switch(m_aKeyFile.Format)
        {
        case CryKeyFileFormat.RDH2:
          vaProfiles = new FinSecurityProfile[] {
            new FinSecurityProfile("RDH", 2),
            new FinSecurityProfile("RDH", 1)
          };
          break;

        case CryKeyFileFormat.RDH10:
          vaProfiles = new FinSecurityProfile[] {
            new FinSecurityProfile("RDH", 10),
            new FinSecurityProfile("RDH", 2),
            new FinSecurityProfile("RDH", 1)
          };
          break;

        case CryKeyFileFormat.RAH10:
          vaProfiles = new FinSecurityProfile[] {
            new FinSecurityProfile("RAH", 10)
          };
          break;
        }
      }
      else
      {
        // No file has been selected yet, so every procedure a new file could be created with is
        // listed.
        vaProfiles = new FinSecurityProfile[] {
          new FinSecurityProfile("RAH", 10),
          new FinSecurityProfile("RDH", 10),
          new FinSecurityProfile("RDH", 2),
          new FinSecurityProfile("RDH", 1)
        };
      }

      return vaProfiles;
    }

    // @cat=Overrides
    // @type=FinAuthenticateResult
    /// <summary>Selects a specific file containing the keys.</summary>
    /// <param name="sFileName">The name of the file to access.</param>
    /// <returns>A value of type FinAuthenticateResult indicating the result of the operation.</returns>
    // @access=protected
    // @meta=virtual|override
    protected override FinAuthenticateResult OnSelectKeyFile(string sFileName)
    {
      // The file is loaded into a local first. This way a failed load leaves any previously
      // selected file in m_aKeyFile untouched.
      CryKeyFile aKeyFile = new CryKeyFile();

      CryKeyFileResult nRes = aKeyFile.Load(sFileName);

      FinAuthenticateResult nFinRes = _GetAuthRes(nRes);
      if(nFinRes == FinAuthenticateResult.Success)
      {
        m_aKeyFile = aKeyFile;
      }
      return nFinRes;
    }

    // @cat=Overrides
    // @type=FinAuthenticateResult
    /// <summary>Loads the user's key material.</summary>
    /// <param name="sUserName">The user name, or null to load the first key set found.</param>
    /// <param name="sPassphrase">The passphrase required to authenticate the operation.</param>
    /// <returns>A value of type FinAuthenticateResult indicating the result of the operation.</returns>
    // @access=protected
    // @meta=virtual|override
    protected override FinAuthenticateResult OnLoadKeyFile(string sUserName, string sPassphrase)
    {
      // OnSelectKeyFile must have succeeded before this runs, because m_aKeyFile is dereferenced
      // without a check.
      CryKeyFileResult nRes = m_aKeyFile.Authenticate(sPassphrase);

      FinAuthenticateResult nFinRes = _GetAuthRes(nRes);
      if(nFinRes == FinAuthenticateResult.Success)
      {
        // User data goes in before bank keys. Each user entry adds its own contact and that
        // contact's user keys.
        foreach(CryKeyFileUserData aUserData in m_aKeyFile.UserDatas)
        {
          _LoadUserData(aUserData);
        }

        foreach(CryKeyFileKeyInfo aKeyFileBankKey in m_aKeyFile.BankKeys)
        {
          _LoadBankKey(aKeyFileBankKey);
        }

        // Create a default contact if there is none.
        int nContactCount = m_aKeyFile.UserDatas.Count;
        // This keeps the rule that an opened file always has at least one contact. That matters
        // even for a file that holds only bank keys.
        if(nContactCount == 0)
        {
          FinContact aContact = CreateContact();
          AddContact(aContact);
        }
      }

      return nFinRes;
    }

    // @cat=Overrides
    // @type=void
    /// <summary>Stores the full key material in a user specified file.</summary>
    /// <param name="sFileName">The name of the file to save.</param>
    // @access=protected
    // @meta=virtual|override
    protected override void OnSaveKeyFile(string sFileName)
    {
      // A save rebuilds the file's user and bank lists from scratch out of the current contacts
      // and keys. Entries that are no longer present are therefore dropped.
      m_aKeyFile.UserDatas.Clear();
      m_aKeyFile.BankKeys.Clear();

      // Prepare list of all bank keys recovered.
      List<FinSecureKey> vBankKeys = new List<FinSecureKey>();

      // ContactCapacity is used here and not a contact count. ObtainContact can therefore return
      // null for unused slots, and those slots are skipped.
      int nContactCount = ContactCapacity;
      for(int n = 0; n < nContactCount; n++)
      {
        FinContact aContact = ObtainContact(n);
        // A contact without country code, bank code and user ID cannot be stored. Its keys,
        // including its bank keys, are left out of the file.
        if(aContact == null || aContact.CountryCode == null || aContact.BankCode == null || aContact.UserID == null)
        {
          continue;
        }

        // This call also appends the contact's bank keys to vBankKeys. Those keys are written to
        // the shared bank key list after the loop.
        CryKeyFileUserData aUserData = _CreateUserData(aContact, vBankKeys);

        m_aKeyFile.UserDatas.Add(aUserData);
      }

      foreach(FinSecureKey aBankKey in vBankKeys)
      {
        CryKeyFileKeyInfo aKeyFileBankKey = _CreateKeyFileKeyInfo(aBankKey);

        m_aKeyFile.BankKeys.Add(aKeyFileBankKey);
      }

      m_aKeyFile.Save(sFileName);
    }

    // @cat=Overrides
    // @type=void
    /// <summary>Creates a new key set.</summary>
    /// <param name="sUserName">The user name.</param>
    /// <param name="sPassphrase">The passphrase to use.</param>
    // @access=protected
    // @meta=virtual|override
    protected override void OnCreateKeyFile(string sUserName, string sPassphrase)
    {
      // Any previous m_aKeyFile is replaced here without being disposed.
      m_aKeyFile = new CryKeyFile();
      m_aKeyFile.Create(m_nDefaultFormat, sPassphrase);

      // Setup at least one contact data instance
      FinContact aContact = CreateContact();
      // A new file starts with exactly one empty contact, which matches the rule enforced on load.
      AddContact(aContact);
    }

    // @cat=Overrides
    // @type=FinAuthenticateResult|integer
    /// <summary>Changes the passphrase required to access the key material.</summary>
    /// <param name="sNewPassphrase">The new passphrase.</param>
    /// <returns>A value of type FinAuthenticateResult indicating the result of the operation.</returns>
    // @access=protected
    // @meta=virtual|override
    protected override FinAuthenticateResult OnChangePassphrase(string sNewPassphrase)
    {
      // Success is always reported here. Any failure in ChangePassword can only surface as an
      // exception.
      m_aKeyFile.ChangePassword(sNewPassphrase);

      return FinAuthenticateResult.Success;
    }

    // @cat=Overrides
    // @type=void
    /// <summary>Cancels a reset of the security media.</summary>
    // @access=protected
    // @meta=virtual|override
    protected override void OnCancel()
    {
      if(m_aKeyFile != null)
      {
        m_aKeyFile.Dispose();
        m_aKeyFile = null;
      }
    }

    // @cat=Overrides
    // @type=void
    /// <summary>Called to perform custom disposal code when objects are released.</summary>
    /// <remarks>Do not overload OnDispose() which performs disposal internally.</remarks>
    // @access=protected
    // @meta=virtual|override
    protected override void OnRelease()
    {
      if(m_aKeyFile != null)
      {
        m_aKeyFile.Dispose();
        m_aKeyFile = null;
      }
    }

    // @cat=Implementation
    // @type=void
    /// <summary>Loads a single user data instance.</summary>
    // @access=private
    private void _LoadUserData(CryKeyFileUserData aUserData)
    {
      FinContact aContact = CreateContact();

      aContact.CountryCode = aUserData.CountryCode;
      aContact.BankCode = aUserData.BankCode;
      aContact["BankName"] = aUserData.BankName;
      aContact.UserID = aUserData.UserID;
      aContact.DefaultCustID = aUserData.CustID;
      aContact.SetCommService(FinCommService.TcpIp, aUserData.CommAddress, null);

      foreach(CryKeyFileKeyInfo aKeyFileUserKey in aUserData.UserKeys)
      {
        FinSecureKey aUserKey = new FinSecureKey(aKeyFileUserKey.KeyRSA);
        aUserKey.CountryCode = aContact.CountryCode;
        aUserKey.BankCode = aContact.BankCode;
        aUserKey.UserID = aContact.UserID;
        aUserKey.KeyNumber = aKeyFileUserKey.KeyNumber;
        aUserKey.KeyVersion = aKeyFileUserKey.KeyVersion;

        switch(aKeyFileUserKey.KeyType)
        {
        // Only the authentication key decides the contact's procedure. The ciphering key does not
        // change it.
        case 0: // User authentication key

          aUserKey.KeyType = FinSecureKeyType.UserAuthenticationKey;

          // Obtain key number and length.
          int nKeyNumber = aUserKey.KeyNumber;
          int nKeyLength = aUserKey.KeyLength;

          // For an RDH-10 file the procedure is guessed from the key. A length of 96 or less means
          // RDH-1. Key number 2, or a length under 192, means RDH-2. Anything else means RDH-10.
          // For example, key number 1 with length 256 gives RDH-10, and key number 2 with length
          // 256 gives RDH-2.
          switch(m_aKeyFile.Format)
          {
          case CryKeyFileFormat.RAH10:
            // RAH-10 always implies FinTS version 300, whatever the key length.
            aContact.FinTSVersion = 300;
            aContact.SecurityProcCode = "RAH";
            aContact.SecurityProcVersion = 10;
            break;

          case CryKeyFileFormat.RDH10:
            aContact.SecurityProcCode = "RDH";
            // RDH-1 leaves FinTSVersion as CreateContact set it. Only the higher procedures force
            // version 300.
            if(nKeyLength <= 96)
            {
              // RDH-1 requested?
              aContact.SecurityProcVersion = 1;
            }
            else
            {
              // RDH-2 or RDH-10? Don't know, yet, assume RDH-10 per default.
              aContact.FinTSVersion = 300;
              if((nKeyNumber == 2) || (nKeyLength < 192))
              {
                // Key 2 or a small length that indicates RDH-2?
                aContact.SecurityProcVersion = 2;
              }
              else
              {
                // Key number 1, key length 192 and more? Seems like a RDH-10 key indeed.
                aContact.SecurityProcVersion = 10;
              }
            }
            break;

          case CryKeyFileFormat.RDH2:
            aContact.SecurityProcCode = "RDH";
            if(nKeyLength <= 96)
            {
              // RDH-1 requested?
              aContact.SecurityProcVersion = 1;
            }
            else
            {
              // RDH-2!
              aContact.FinTSVersion = 300;
              aContact.SecurityProcVersion = 2;
            }
            break;
          }
          break;

        case 1: // User ciphering key
          aUserKey.KeyType = FinSecureKeyType.UserCipheringKey;
          break;

        default:
          // Any type code other than 0 or 1 rejects the whole file. Contacts and keys added before
          // this point stay added.
          throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Unknown KeyType");
        }

        // Bit 0 of the status is shared by every key of this user. When it is set, all of that
        // user's keys load as New. This matches bit 0 being written when either user key is still
        // New.
        if((aUserData.KeyStatus & 1) != 0)
        {
          aUserKey.KeyState = FinSecureKeyState.New;
        }
        else
        {
          aUserKey.KeyState = FinSecureKeyState.Active;
        }

        AddKey(aUserKey);
      }

      AddContact(aContact);
    }

    // @cat=Implementation
    // @type=void
    /// <summary>Loads a single bank key.</summary>
    // @access=private
    private void _LoadBankKey(CryKeyFileKeyInfo aKeyFileBankKey)
    {
      // Bank keys always load as Active. Any state they had is not kept in the file.
      FinSecureKey aKey = new FinSecureKey(aKeyFileBankKey.KeyRSA);
      { 
        aKey.KeyState = FinSecureKeyState.Active;

        aKey.CountryCode = aKeyFileBankKey.CountryCode;
        aKey.BankCode = aKeyFileBankKey.BankCode;
        // For bank keys, KeyName carries the user ID. _CreateKeyFileKeyInfo writes it back the
        // same way.
        aKey.UserID = aKeyFileBankKey.KeyName;
        aKey.KeyVersion = aKeyFileBankKey.KeyVersion;
        aKey.KeyNumber = aKeyFileBankKey.KeyNumber;

        switch(aKeyFileBankKey.KeyType)
        {
        case 0:
          aKey.KeyType = FinSecureKeyType.BankAuthenticationKey;
          break;
        case 1:
          aKey.KeyType = FinSecureKeyType.BankCipheringKey;
          break;
        default:
          throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Unknown bank key type!");
        }
      }

      AddKey(aKey);
    }

    // @cat=Implementation
    // @type=CryKeyFileUserData
    /// <summary>Creates a single user data instance.</summary>
    // @access=private
    private CryKeyFileUserData _CreateUserData(FinContact aContact, IList<FinSecureKey> vBankKeys)
    {
      // 999 is passed for both key number and version in every lookup here.
      FinSecureKey aUserAuthenticationKey = ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
      FinSecureKey aUserCipheringKey = ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
      FinSecureKey aBankAuthenticationKey = ObtainKey(aContact, FinSecureKeyType.BankAuthenticationKey, 999, 999);
      FinSecureKey aBankCipheringKey = ObtainKey(aContact, FinSecureKeyType.BankCipheringKey, 999, 999);

      byte nKeyStatus;
      // Bit 0 is set when either user key is missing or still New. On load that bit marks all of
      // this user's keys as New.
      if((aUserAuthenticationKey == null) || aUserAuthenticationKey.KeyState == FinSecureKeyState.New ||
        (aUserCipheringKey == null) || aUserCipheringKey.KeyState == FinSecureKeyState.New)
      {
        // The key exchange was not performed yet!
        nKeyStatus = 1;
      }
      else
      {
        nKeyStatus = 0;
      }

      // Bank keys valid?
      if((aBankCipheringKey != null) && (aBankCipheringKey.KeyState == FinSecureKeyState.Active) &&
        ((aBankAuthenticationKey == null) || (aBankAuthenticationKey.KeyState == FinSecureKeyState.Active)))
      {
        nKeyStatus |= 4;
      }

      if(aBankAuthenticationKey != null)
      {
        // Bank keys are gathered for the file-wide list and are not stored per user. If two
        // contacts share a bank key, it is added twice.
        vBankKeys.Add(aBankAuthenticationKey);
      }

      if(aBankCipheringKey != null)
      {
        vBankKeys.Add(aBankCipheringKey);
      }

      // Now generate user data for contact.
      CryKeyFileUserData aUserData = new CryKeyFileUserData();

      aUserData.CountryCode = aContact.CountryCode;
      aUserData.BankCode = aContact.BankCode;
      aUserData.BankName = aContact["BankName"];
      aUserData.UserID = aContact.UserID;
      aUserData.CustID = aContact.DefaultCustID;
      // The service is always written as 2, whatever service the contact uses. On load the address
      // is always restored as TcpIp.
      aUserData.CommService = (byte)2; // HTTPS
      aUserData.CommAddress = aContact.CommAddress;
      aUserData.KeyStatus = nKeyStatus;

      if(aUserAuthenticationKey != null)
      {
        CryKeyFileKeyInfo aKeyFileKeyInfo = _CreateKeyFileKeyInfo(aUserAuthenticationKey);

        // Add the item to the user keys list
        aUserData.UserKeys.Add(aKeyFileKeyInfo);
      }
      if(aUserCipheringKey != null)
      {
        CryKeyFileKeyInfo aKeyFileKeyInfo = _CreateKeyFileKeyInfo(aUserCipheringKey);

        // Add the item to the user keys list
        aUserData.UserKeys.Add(aKeyFileKeyInfo);
      }

      return aUserData;
    }

    // @cat=Implementation
    // @type=CryKeyFileKeyInfo
    /// <summary>Creates a single key file key info instance.</summary>
    // @access=private|static
    private static CryKeyFileKeyInfo _CreateKeyFileKeyInfo(FinSecureKey aKey)
    {
      CryKeyFileKeyInfo aKeyFileKeyInfo = new CryKeyFileKeyInfo();
      aKeyFileKeyInfo.CountryCode = aKey.CountryCode;
      aKeyFileKeyInfo.BankCode = aKey.BankCode;
      aKeyFileKeyInfo.KeyVersion = aKey.KeyVersion;
      aKeyFileKeyInfo.KeyNumber = aKey.KeyNumber;
      aKeyFileKeyInfo.KeyName = aKey.UserID;

      // Key types map to the file's codes as 0 for authentication and 1 for ciphering.
      // _LoadUserData and _LoadBankKey read these codes back.
      if((aKey.KeyType == FinSecureKeyType.UserCipheringKey) || (aKey.KeyType == FinSecureKeyType.BankCipheringKey))
      {
        aKeyFileKeyInfo.KeyType = 1; // Ciphering key
      }
      else
      {
        aKeyFileKeyInfo.KeyType = 0; // Authentication key
      }

      aKeyFileKeyInfo.KeyRSA = aKey.RSA;

      return aKeyFileKeyInfo;
    }

    // @cat=Implementation
    // @type=FinAuthenticateResult
    /// <summary>Maps CryKeyFileResult to FinAuthenticateResult.</summary>
    // @access=private|static
    private static FinAuthenticateResult _GetAuthRes(CryKeyFileResult nRes)
    {
      // Any result not listed below also falls back to WrongSecurityMedia.
      FinAuthenticateResult nFinRes = FinAuthenticateResult.WrongSecurityMedia;

      switch(nRes)
      {
        case CryKeyFileResult.Success:
        nFinRes = FinAuthenticateResult.Success;
        break;
      case CryKeyFileResult.FileNotFound:
      case CryKeyFileResult.NoKeyMaterial:
      case CryKeyFileResult.CorruptFile:
        nFinRes = FinAuthenticateResult.WrongSecurityMedia;
        break;
      case CryKeyFileResult.WrongPassword:
        nFinRes = FinAuthenticateResult.WrongPassphrase;
        break;
      }

      return nFinRes;
    }

    // @cat=Fields
    // @type=CryKeyFile|CryKeyFile
    /// <summary>Stores a reference to the key file.</summary>
    // @access=private
    private CryKeyFile m_aKeyFile;

    // @cat=Fields
    // @type=CryKeyFileFormat|int
    /// <summary>Stores the format to be used if a new key file is created.</summary>
    // @access=private
    private CryKeyFileFormat m_nDefaultFormat = CryKeyFileFormat.RDH10;
  };
};
