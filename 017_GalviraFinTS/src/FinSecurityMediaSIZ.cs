using System;
using System.IO;
using System.Text;
using Galvira.Swift;
using Galvira.Crypto;

namespace Galvira.FinTS
{
  // @ns=Galvira.FinTS
  // @class=FinSecurityMediaSIZ
  /// <summary>Represents an SIZ key file.</summary>
  // @access=public
  public class FinSecurityMediaSIZ : FinSecurityMediaKeyFile
  {
    // @cat=Construction
    /// <summary>Creates a new instance of this class.</summary>
    /// <remarks>
    /// <para>This class can only be used to load SIZ key files. To create new key sets, use FinSecurityMediaRDH2 instead.</para>
    /// </remarks>
    // @access=public
    public FinSecurityMediaSIZ()
    {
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
      // Read whole file.
      m_vbFileContent = _ReadFile(sFileName);
      // A null content means the header was missing or the file is too short.
      if(m_vbFileContent == null)
      {
        return FinAuthenticateResult.WrongSecurityMedia;
      }

      // Make sure this is a valid SIZ key file by locating the F2 object.
      int nOffsetF2 = _FindObject((byte)0xF2, 0, 2);
      // The offset plus 3 skips the tag and the 16-bit length, so the check reads the first
      // content bytes.
      if((nOffsetF2 < 0) || (m_vbFileContent[nOffsetF2 + 3] != 0x01) || (m_vbFileContent[nOffsetF2 + 4] != 0x02))
      {
        return FinAuthenticateResult.WrongSecurityMedia;
      }

      return FinAuthenticateResult.Success;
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
      int nOffsetF4 = 0;
      while(true)
      {
        // Find contact object.
        nOffsetF4 = _FindObject((byte)0xF4, nOffsetF4, 125);
        if(nOffsetF4 < 0)
        {
          break;
        }

        // Process item found.
        FinAuthenticateResult nFinRes = _AddContact(nOffsetF4, sPassphrase);
        // The first contact that fails, for example through a wrong passphrase, stops the load.
        // Contacts added before it stay added.
        if(nFinRes != FinAuthenticateResult.Success)
        {
          return nFinRes;
        }

        // Skip object processed.
        int nObjectSize = _ExtractWord(nOffsetF4 + 1);
        nOffsetF4 += 3 + nObjectSize;
      }

      int nOffsetF5 = 0;
      while(true)
      {
        // Find bank key object.
        nOffsetF5 = _FindObject((byte)0xF5, nOffsetF5, 300);
        if(nOffsetF5 < 0)
        {
          break;
        }

        // Process item found.
        _AddBankKey(nOffsetF5);

        // Skip object processed.
        int nObjectSize = _ExtractWord(nOffsetF5 + 1);
        nOffsetF5 += 3 + nObjectSize;
      }

      return FinAuthenticateResult.Success;
    }

    // @cat=Overrides
    // @type=void
    /// <summary>Called to perform custom disposal code when objects are released.</summary>
    /// <remarks>Do not overload OnDispose() which performs disposal internally.</remarks>
    // @access=protected
    // @meta=virtual|override
    protected override void OnRelease()
    {
      // Discard file content.
      m_vbFileContent = null;
    }

    // @cat=Implementation
    // @type=byte[]|byte|array
    /// <summary>Reads a file's content, or returns null if it is not a valid key file.</summary>
    // @access=private
    private byte[] _ReadFile(string sFilename)
    {
      byte[] vb = null;

      // The header is F1, then a big-endian 16-bit length. Only that many bytes are read, and
      // anything after them is ignored. The buffer excludes the 3 header bytes, so all offsets are
      // relative to the start of the content.
      using(FileStream aStream = File.OpenRead(sFilename))
      {
        // The first byte must be F1.
        int b0 = aStream.ReadByte();
        if(b0 != 0xF1)
        {
          return null;
        }

        // Read object length.
        int b1 = aStream.ReadByte();
        int b2 = aStream.ReadByte();

        if(b1 < 0 || b2 < 0)
        {
          return null;
        }

        // The maximum is 65535 bytes. For example, length bytes 01 2C give 300.
        int nFileLength = (b1 << 8) + b2;

        // Create buffer and load content.
        vb = new byte[nFileLength];
        // A single Read that returns fewer bytes, even when the file is long enough, is treated as
        // an invalid file.
        int nRead = aStream.Read(vb, 0, nFileLength);
        if(nRead != nFileLength)
        {
          return null;
        }
      }

      return vb;
    }

    // @cat=Implementation
    // @type=byte[]|byte|array
    /// <summary>Calculates the user key to decrypt objects.</summary>
    // @access=private
    private byte[] _DeriveKey(string sPassphrase, string sUsername)
    {
      // The key is the MDC-2 hash of the passphrase followed by the user name, both in Latin-1.
      // Odd parity is then set on each byte so the result is a valid Triple-DES key.
      CryMDC2 aMDC = new CryMDC2(CryHashPadType.MNextRightShiftedLeftIterated);
      byte[] vbPassphrase = g_aEncoding.GetBytes(sPassphrase);
      byte[] vbUsername = g_aEncoding.GetBytes(sUsername);

      aMDC.Initialize();
      aMDC.HashCore(vbPassphrase);
      aMDC.HashCore(vbUsername);

      // Compute hash.
      byte[] vbUserKey = aMDC.HashFinal();

      // Force odd DES parity.
      CryTrippleDES.MakeOddParity(vbUserKey);

      return vbUserKey;
    }

    // @cat=Implementation
    // @type=void
    /// <summary>Decrypts a part of the file content into a buffer.</summary>
    // @access=private
    private void _Decrypt(byte[] vbKey, int nFileOffset, byte[] vbBuffer, int nLength)
    {
      CryTrippleDES aDecryptor = new CryTrippleDES(vbKey.Length);
      aDecryptor.Initialize(vbKey, false);

      // Data is decrypted in 8-byte blocks. The caller must size nLength and the buffer as a
      // multiple of 8, or the last block reads and writes past the range.
      for(int n = 0; n < nLength; n += 8)
      {
        aDecryptor.CryptBlock(m_vbFileContent, nFileOffset + n, vbBuffer, n);
      }
    }

    // @cat=Implementation
    // @type=FinSecureKey
    /// <summary>Creates a FinSecureKey object from the content of a F6 object.</summary>
    // @access=private
    private FinSecureKey _CreateSecureKey(int nOffsetKeyData, byte[] vbFileKey)
    {
      // Key data layout: the key type sits at byte 14, and the RSA block starts at 15. Within that
      // block, the private modulus is at +8 and the public modulus at +136, each 128 bytes. The
      // encrypted length word is at +264, and the ciphertext starts at +272.
      int nOffsetRSA = nOffsetKeyData + 15;

      CryNN aPrivN = CryNN.Decode(m_vbFileContent, nOffsetRSA + 8, 128);
      CryNN aPublicN = CryNN.Decode(m_vbFileContent, nOffsetRSA + 136, 128);

      int nOffsetEncryptedKey = nOffsetRSA + 272;
      // The stored length leaves out 16 bytes. For example, a stored 600 means 616 bytes are
      // decrypted.
      int nEncryptedKeyLen = _ExtractWord(nOffsetRSA + 264) + 16;
      byte[] vbKey = new byte[nEncryptedKeyLen];

      _Decrypt(vbFileKey, nOffsetEncryptedKey, vbKey, nEncryptedKeyLen);
      // These fixed marker bytes only appear after a correct decryption, so a mismatch is reported
      // as a wrong passphrase.
      if(vbKey[10] != 0x01 || vbKey[11] != 0x03 || vbKey[12] != 0x00 || vbKey[13] != 0x28)
      {
        return null;
      }

      // The exponent lengths are stored in bits and rounded up to bytes. For example, 17 bits
      // gives 3 bytes.
      int nOffsetPublicExponent = _ExtractWord(vbKey, 16);
      int nLengthPublicExponent = (_ExtractWord(vbKey, 18) + 7) / 8;
      int nOffsetPrivateExponent = _ExtractWord(vbKey, 20);
      int nLengthPrivateExponent = (_ExtractWord(vbKey, 22) + 7) / 8;

      CryNN aPublicE = CryNN.Decode(vbKey, nOffsetPublicExponent, nLengthPublicExponent);
      CryNN aPrivE = CryNN.Decode(vbKey, nOffsetPrivateExponent, nLengthPrivateExponent);

      CryRSA aRSA = new CryRSA(aPublicE, aPrivE, aPublicN, aPrivN, null);

      // Create secure key.
      FinSecureKey aKey = new FinSecureKey(aRSA);
      {
        aKey.KeyType = (m_vbFileContent[nOffsetKeyData + 14] == 0x00) ? FinSecureKeyType.UserAuthenticationKey : FinSecureKeyType.UserCipheringKey;
      }

      return aKey;
    }

    // @cat=Implementation
    // @type=int
    /// <summary>Finds an object by the start offset and the minimum length.</summary>
    // @access=private
    private int _FindObject(byte bObjectTag, int nStartOffset, int nMinObjectLength)
    {
      int nOffset = nStartOffset;
      // Objects are walked in sequence from nStartOffset. A length that runs past the end of the
      // buffer means the file is broken. A matching tag that is shorter than required is also an
      // error, and it is not skipped.
      int nLength = m_vbFileContent.Length - nStartOffset;

      // 3 or fewer bytes left cannot hold another header, so the search ends there.
      while(nLength > 3)
      {
        int nObjLength = _ExtractWord(nOffset + 1);
        if(nObjLength + 3 > nLength)
        {
          throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Nested object length exceeds total length.");
        }

        if(m_vbFileContent[nOffset] == bObjectTag)
        {
          if(nObjLength < nMinObjectLength)
          {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Data object too short.");
          }

          // Matching item found!
          return nOffset;
        }

        // Continue with next object.
        nLength -= nObjLength + 3;
        nOffset += nObjLength + 3;
      }

      // Not found.
      return -1;
    }

    // @cat=Implementation
    // @type=string
    /// <summary>Extracts a string field and removes trailing spaces and zero characters.</summary>
    /// <returns>Returns the resulting string or NULL if empty.</returns>
    // @access=private
    private string _ExtractField(int nOffset, int nLength)
    {
      string sText = g_aEncoding.GetString(m_vbFileContent, nOffset, nLength);

      // Fields are padded to a fixed width with spaces or zeros. All-padding fields come back as
      // null, not as an empty string.
      sText = sText.TrimEnd(new char[] { ' ', '\x0000' });

      if(sText.Length <= 0)
      {
        return null;
      }

      return sText;
    }

    // @cat=Implementation
    // @type=int
    /// <summary>Extracts a 16-bit word at a specific offset from the internal buffer.</summary>
    // @access=private
    private int _ExtractWord(int nOffset)
    {
      return (m_vbFileContent[nOffset] << 8) + m_vbFileContent[nOffset + 1];
    }

    // @cat=Implementation
    // @type=int
    /// <summary>Extracts a 16-bit word at a specific offset from another buffer.</summary>
    // @access=private
    private int _ExtractWord(byte[] vb, int nOffset)
    {
      return (vb[nOffset] << 8) + vb[nOffset + 1];
    }

    // @cat=Implementation
    // @type=FinAuthenticateResult
    /// <summary>Adds one contact data object.</summary>
    // @access=private
    private FinAuthenticateResult _AddContact(int nOffsetF4, string sPassphrase)
    {
      // Skip tag and length.
      nOffsetF4 += 3;

      // Extract bank related information.
      string sCountryCode = _ExtractField(nOffsetF4, 3);            // Country code
      string sBankCode = _ExtractField(nOffsetF4 + 3, 8);           // Bank code
      string sBankName = _ExtractField(nOffsetF4 + 11, 20);         // Bank name

      // Extract user related information.
      string sUserID = _ExtractField(nOffsetF4 + 31, 30);           // User ID
      string sCustomerID = _ExtractField(nOffsetF4 + 61, 30);       // Customer ID
      // Passport type, customer ID and PIN are read, but they are not used.
      char chPassportType = (char)m_vbFileContent[nOffsetF4 + 93];  // Passport type
      string sPassportNumber = _ExtractField(nOffsetF4 + 94, 28);   // Passport number
      string sPIN = _ExtractField(nOffsetF4 + 122, 2);              // PIN
      byte nKeyStatus = m_vbFileContent[nOffsetF4 + 124];           // Key status LSB

      // Prepare contact data object.
      FinContact aContact = CreateContact();
      aContact["BankName"] = sBankName;
      aContact.CountryCode = sCountryCode;
      aContact.BankCode = sBankCode;
      aContact.UserID = sUserID;
      // The passport number field is used as the communication address.
      aContact.SetCommService(FinCommService.TcpIp, sPassportNumber, null);

      // Add data to the contact.
      AddContact(aContact);

      // Obtain pertinent F3 object.
      UInt16 wUserKeySetID = (UInt16)_ExtractWord(nOffsetF4 + 91);
      int nOffsetF3 = _FindUserKeySet(wUserKeySetID);
      if(nOffsetF3 < 0)
      {
        return FinAuthenticateResult.Success;
      }

      // Add keys associated with that contact.
      return _AddUserKeySet(nOffsetF3, sPassphrase, aContact, nKeyStatus);
    }

    // @cat=Implementation
    // @type=int
    /// <summary>Finds the most recent F3 object that contains the interesting user key set.</summary>
    // @access=private
    private int _FindUserKeySet(int nUserKeySetID)
    {
      int nOffset = 0;
      while(true)
      {
        // Find user key set information object first.
        nOffset = _FindObject((byte)0xF3, nOffset, 42);
        if(nOffset < 0)
        {
          break;
        }

        // Is this the object we are looking for?
        string sID = _ExtractField(nOffset + 3 + 21, 12);
        if(sID != null)
        {
          try
          {
            if(Int32.Parse(sID) == nUserKeySetID)
            {
              break;
            }
          }
          catch
          {
          }
        }

        // Skip item found.
        int nObjLength = _ExtractWord(nOffset + 1);
        nOffset += 3 + nObjLength;
      }

      return nOffset;
    }

    // @cat=Implementation
    // @type=FinAuthenticateResult
    /// <summary>Adds the user keys from a single F3 user key set.</summary>
    // @access=private
    private FinAuthenticateResult _AddUserKeySet(int nOffsetF3, string sPassphrase, FinContact aContact, byte bFlags)
    {
      // Skip tag and length.
      nOffsetF3 += 3;

      // Get number of user keys in this F3.
      int nUserKeyCount = _ExtractWord(nOffsetF3 + 33);
      // Exactly two keys, one for authentication and one for ciphering, are supported per set.
      if(nUserKeyCount != 2)
      {
        throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaSIZ: User key count is not 2.");
      }

      // Decrypt user keys.
      string sUsername = _ExtractField(nOffsetF3 + 13, 8);
      if(sUsername == null)
      {
        throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaSIZ: Username is missing.");
      }

      byte[] vbUserKey = _DeriveKey(sPassphrase, sUsername);

      _ExtractWord(nOffsetF3); // Total length (NB: Not used!)
      int nKeyNumber = m_vbFileContent[nOffsetF3 + 2];
      int nKeyVersionCipher = m_vbFileContent[nOffsetF3 + 3];
      int nKeyVersionAuth = m_vbFileContent[nOffsetF3 + 4];

      // The key records follow the 53-byte set header. Each record starts with its own 16-bit
      // length, and that length is used to step to the next record.
      int nOffset = nOffsetF3 + 53;
      while(nUserKeyCount > 0)
      {
        // Extract key from user key set found.
        FinSecureKey aKey = _CreateSecureKey(nOffset, vbUserKey);
        if(aKey == null)
        {
          // A failed marker check is taken as a wrong passphrase. Contacts and keys added so far
          // stay added.
          return FinAuthenticateResult.WrongPassphrase;
        }

        aKey.CountryCode = aContact.CountryCode;
        aKey.BankCode = aContact.BankCode;
        aKey.UserID = aContact.UserID;
        aKey.KeyNumber = nKeyNumber;
        if(aKey.KeyType == FinSecureKeyType.UserAuthenticationKey)
        {
          aKey.KeyVersion = nKeyVersionAuth;
        }
        else
        {
          aKey.KeyVersion = nKeyVersionCipher;
        }

        // Bit 0 means New, and it takes precedence over bit 5 (0x20), which means Passive.
        if((bFlags & 1) != 0)
        {
          aKey.KeyState = FinSecureKeyState.New;
        }
        else if((bFlags & 0x20) != 0)
        {
          aKey.KeyState = FinSecureKeyState.Passive;
        }
        else
        {
          aKey.KeyState = FinSecureKeyState.Active;
        }

        AddKey(aKey);

        nOffset += _ExtractWord(nOffset);
        --nUserKeyCount;
      }

      return FinAuthenticateResult.Success;
    }

    // @cat=Implementation
    // @type=void
    /// <summary>Adds a single bank key from an F5 object.</summary>
    // @access=private
    private void _AddBankKey(int nOffsetF5)
    {
      // Skip tag and length.
      nOffsetF5 += 3;

      // Extract bank key.
      byte[] vbModul = new byte[128];
      // The 128-byte public modulus starts at content offset 44. No exponent is read here.
      Buffer.BlockCopy(m_vbFileContent, nOffsetF5 + 44, vbModul, 0, 128);

      // Create bank key object.
      FinSecureKey aKey = new FinSecureKey(vbModul, null);

      aKey.CountryCode = _ExtractField(nOffsetF5, 3);
      aKey.BankCode = _ExtractField(nOffsetF5 + 3, 8);
      aKey.UserID = _ExtractField(nOffsetF5 + 14, 30);
      aKey.KeyVersion = m_vbFileContent[nOffsetF5 + 11];
      aKey.KeyNumber = m_vbFileContent[nOffsetF5 + 12];
      aKey.KeyType = m_vbFileContent[nOffsetF5 + 13] == 0x00 ? FinSecureKeyType.BankAuthenticationKey : 
        FinSecureKeyType.BankCipheringKey;
      aKey.KeyState = FinSecureKeyState.Active;

      AddKey(aKey);
    }

    // @cat=Static|Fields
    // @type=Encoding
    /// <summary>Defines the standard charset.</summary>
    // @access=private|static
    private static Encoding g_aEncoding = Encoding.GetEncoding("iso-8859-1");

    // @cat=Fields
    // @type=byte[]|byte|array
    /// <summary>Contains the entire file until the keys are released.</summary>
    // @access=private
    private byte[] m_vbFileContent;
  };
};
