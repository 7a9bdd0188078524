/*
 * Reads a legacy ALF key file in one of three fixed-size layouts, unlocks it with a passphrase and
 * registers the contact and RSA keys it holds. OnSelectKeyFile must run first, because it loads
 * the whole file into m_vbContent and sets m_nAlfVersion from the nine-character header, and every
 * later step reads both fields. OnLoadKeyFile builds a 16-byte intermediate key from a
 * version-specific prefix plus the passphrase via RIPEMD-160 and uses it to decrypt the file key.
 * It checks that key against a stored hash, then decrypts identity fields and key material at the
 * offsets of the detected layout. OnRelease zeroes and drops the buffer.
 */
using System;
using System.IO;
using System.Text;
using Galvira.Crypto;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinTS
{
    // ==========================================================
    // Class:   FinSecurityMediaALF
    // Purpose: Handling of legacy "ALF" file format.
    // ==========================================================
    public class FinSecurityMediaALF : FinSecurityMediaKeyFile
    {
        // ALFHBCI01 with 768-bit RSA keys
        // ALFHBCI02 with 2048-bit RSA keys
        // ALFHBCI10 with 4096-bit RSA keys
        private const string ALFHBCI01_HEADER = "ALFHBCI01";
        /// <summary>
        /// Byte offsets and lengths for the 870-byte first layout; the header fills bytes 0 to 8
        /// and the status byte follows at 9. Each user key slot is 6 digits of number and version
        /// plus two 96-byte values (6 + 96 + 96 = 198), and each bank key slot is 6 digits plus one
        /// 96-byte value (6 + 96 = 102).
        /// </summary>
        private const int ALFHBCI01_STATUS_OFFSET = 0x9; // 9
        private const int ALFHBCI01_RESERVED01_OFFSET = 0xa; // 10
        private const int ALFHBCI01_RESERVED01_LENGTH = 0x20; // 32
        private const int ALFHBCI01_FILEKEY_OFFSET = 0x2a; // 42
        private const int ALFHBCI01_FILEKEY_LENGTH = 0x10; // 16
        private const int ALFHBCI01_FILEKEYHASH_OFFSET = 0x3a; // 58
        private const int ALFHBCI01_FILEKEYHASH_LENGTH = 0x14; // 20
        private const int ALFHBCI01_USERID_OFFSET = 0x4e; // 78
        private const int ALFHBCI01_USERID_LENGTH = 0x20; // 32
        private const int ALFHBCI01_RESERVED02_OFFSET = 0x6e; // 110
        private const int ALFHBCI01_RESERVED02_LENGTH = 0x02; // 2
        private const int ALFHBCI01_SIGNATUREID_OFFSET = 0x70; // 112
        private const int ALFHBCI01_SIGNATUREID_LENGTH = 0x10; // 16
        private const int ALFHBCI01_USERCIPKEY_OFFSET = 0x80; // 128
        private const int ALFHBCI01_USERCIPKEY_LENGTH = 0xc6; // 198
        private const int ALFHBCI01_USERSIGKEY_OFFSET = 0x146; // 326
        private const int ALFHBCI01_USERSIGKEY_LENGTH = 0xc6; // 198
        private const int ALFHBCI01_BANKUSERID_OFFSET = 0x20c; // 524
        private const int ALFHBCI01_BANKUSERID_LENGTH = 0x1e; // 30
        private const int ALFHBCI01_BANKCIPKEY_OFFSET = 0x22a; // 554
        private const int ALFHBCI01_BANKCIPKEY_LENGTH = 0x66; // 102
        private const int ALFHBCI01_BANKSIGKEY_OFFSET = 0x290; // 656
        private const int ALFHBCI01_BANKSIGKEY_LENGTH = 0x66; // 102
        private const int ALFHBCI01_BANKCODE_OFFSET = 0x2f6; // 758
        private const int ALFHBCI01_BANKCODE_LENGTH = 0x10; // 16
        private const int ALFHBCI01_COMMADDRESS_OFFSET = 0x306; // 774
        private const int ALFHBCI01_COMMADDRESS_LENGTH = 0x60; // 96
        private const int ALFHBCI01_LENGTH = 0x366; // 870

        /// <summary>
        /// The second layout (1832 bytes) keeps status, file key, hash and user ID where the first
        /// has them but moves the other fields; user key slots hold 6 + 256 + 256 = 518 bytes and
        /// bank key slots 6 + 256 = 262.
        /// </summary>
        private const string ALFHBCI02_HEADER = "ALFHBCI02";
        private const int ALFHBCI02_STATUS_OFFSET = 0x9; // 9
        private const int ALFHBCI02_RESERVED01_OFFSET = 0xa; // 10
        private const int ALFHBCI02_RESERVED01_LENGTH = 0x20; // 32
        private const int ALFHBCI02_FILEKEY_OFFSET = 0x2a; // 42
        private const int ALFHBCI02_FILEKEY_LENGTH = 0x10; // 16
        private const int ALFHBCI02_FILEKEYHASH_OFFSET = 0x3a; // 58
        private const int ALFHBCI02_FILEKEYHASH_LENGTH = 0x14; // 20
        private const int ALFHBCI02_USERID_OFFSET = 0x4e; // 78
        private const int ALFHBCI02_USERID_LENGTH = 0x20; // 32
        private const int ALFHBCI02_BANKCODE_OFFSET = 0x6e; // 110
        private const int ALFHBCI02_BANKCODE_LENGTH = 0x10; // 16
        private const int ALFHBCI02_COMMADDRESS_OFFSET = 0x7e; // 126
        private const int ALFHBCI02_COMMADDRESS_LENGTH = 0x60; // 96
        private const int ALFHBCI02_SIGNATUREID_OFFSET = 0xde; // 222
        private const int ALFHBCI02_SIGNATUREID_LENGTH = 0x10; // 16
        private const int ALFHBCI02_BANKUSERID_OFFSET = 0xee; // 238
        private const int ALFHBCI02_BANKUSERID_LENGTH = 0x1e; // 30
        private const int ALFHBCI02_UNKNOWN01_OFFSET = 0x10c; // 268
        private const int ALFHBCI02_UNKNOWN01_LENGTH = 0x2; // 2
        private const int ALFHBCI02_UNKNOWN02_OFFSET = 0x10e; // 270
        private const int ALFHBCI02_UNKNOWN02_LENGTH = 0x2; // 2
        private const int ALFHBCI02_USERCIPKEY_OFFSET = 0x110; // 272
        private const int ALFHBCI02_USERCIPKEY_LENGTH = 0x206; // 518
        private const int ALFHBCI02_USERSIGKEY_OFFSET = 0x316; // 790
        private const int ALFHBCI02_USERSIGKEY_LENGTH = 0x206; // 518
        private const int ALFHBCI02_BANKCIPKEY_OFFSET = 0x51c; // 1308
        private const int ALFHBCI02_BANKCIPKEY_LENGTH = 0x106; // 262
        private const int ALFHBCI02_BANKSIGKEY_OFFSET = 0x622; // 1570
        private const int ALFHBCI02_BANKSIGKEY_LENGTH = 0x106; // 262
        private const int ALFHBCI02_LENGTH = 0x728; // 1832

        /// <summary>
        /// The third layout (3368 bytes) shares the second layout's offsets up to the user keys,
        /// whose slots grow to 6 + 512 + 512 = 1030 bytes; bank key slots hold 6 + 512 = 518, so
        /// 2850 + 518 ends exactly at 3368.
        /// </summary>
        private const string ALFHBCI10_HEADER = "ALFHBCI10";
        private const int ALFHBCI10_STATUS_OFFSET = 0x9; // 9
        private const int ALFHBCI10_RESERVED01_OFFSET = 0xa; // 10
        private const int ALFHBCI10_RESERVED01_LENGTH = 0x20; // 32
        private const int ALFHBCI10_FILEKEY_OFFSET = 0x2a; // 42
        private const int ALFHBCI10_FILEKEY_LENGTH = 0x10; // 16
        private const int ALFHBCI10_FILEKEYHASH_OFFSET = 0x3a; // 58
        private const int ALFHBCI10_FILEKEYHASH_LENGTH = 0x14; // 20
        private const int ALFHBCI10_USERID_OFFSET = 0x4e; // 78
        private const int ALFHBCI10_USERID_LENGTH = 0x20; // 32
        private const int ALFHBCI10_BANKCODE_OFFSET = 0x6e; // 110
        private const int ALFHBCI10_BANKCODE_LENGTH = 0x10; // 16
        private const int ALFHBCI10_COMMADDRESS_OFFSET = 0x7e; // 126
        private const int ALFHBCI10_COMMADDRESS_LENGTH = 0x60; // 96
        private const int ALFHBCI10_SIGNATUREID_OFFSET = 0xde; // 222
        private const int ALFHBCI10_SIGNATUREID_LENGTH = 0x10; // 16
        private const int ALFHBCI10_BANKUSERID_OFFSET = 0xee; // 238
        private const int ALFHBCI10_BANKUSERID_LENGTH = 0x1e; // 30
        private const int ALFHBCI10_UNKNOWN01_OFFSET = 0x10c; // 268
        private const int ALFHBCI10_UNKNOWN01_LENGTH = 0x2; // 2
        private const int ALFHBCI10_UNKNOWN02_OFFSET = 0x10e; // 270
        private const int ALFHBCI10_UNKNOWN02_LENGTH = 0x2; // 2
        private const int ALFHBCI10_USERCIPKEY_OFFSET = 0x110; // 272
        private const int ALFHBCI10_USERCIPKEY_LENGTH = 0x406; // 1030
        private const int ALFHBCI10_USERSIGKEY_OFFSET = 0x516; // 1302
        private const int ALFHBCI10_USERSIGKEY_LENGTH = 0x406; // 1030
        private const int ALFHBCI10_BANKCIPKEY_OFFSET = 0x91c; // 2332
        private const int ALFHBCI10_BANKCIPKEY_LENGTH = 0x206; // 518
        private const int ALFHBCI10_BANKSIGKEY_OFFSET = 0xb22; // 2850
        private const int ALFHBCI10_BANKSIGKEY_LENGTH = 0x206; // 518
        private const int ALFHBCI10_LENGTH = 0xd28; // 3368

        /// <summary>
        /// ISO-8859-1 maps each byte to one character, so header and text field lengths in
        /// characters equal their lengths in bytes.
        /// </summary>
        private static Encoding g_aEncoding = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Whole file content: filled by OnSelectKeyFile, read by OnLoadKeyFile and the extract
        /// helpers, zeroed and dropped by OnRelease.
        /// </summary>
        private byte[] m_vbContent;
        /// <summary>
        /// Layout version 1, 2 or 10, taken from the header; it picks offsets, key sizes, the
        /// passphrase prefix and the supported profiles. OnRelease does not reset it.
        /// </summary>
        private int m_nAlfVersion;
        

        // ------------------------------------------------------
        // Construction
        // ------------------------------------------------------

        /// <summary>
        /// Ctor.
        /// </summary>
        public FinSecurityMediaALF() {
        }


        // ------------------------------------------------------
        // From FinSecurityMediaKeyFile
        // ------------------------------------------------------

        /// <summary>
        /// Select a file to load (AKA: browse...).
        /// </summary>
        /// <param name="sFileName">File to load.</param>
        /// <returns>FinAuthenticateResult: Success, WrongSecurityMedia.</returns>
        protected override FinAuthenticateResult OnSelectKeyFile(string sFileName)
        {
            // The file length alone picks the case; any size other than 870, 1832 or 3368 bytes
            // falls through to WrongSecurityMedia without any content being read.
            using (FileStream aStream = File.OpenRead(sFileName))
            {
                int nLength = (int)aStream.Length;
                switch (nLength)
                {
                    case ALFHBCI01_LENGTH:
                        {
                            // The buffer is replaced before the header is checked, so a file
                            // rejected below still leaves its bytes in m_vbContent.
                            m_vbContent = new byte[nLength];
                            _Read(aStream, m_vbContent, 0, nLength);

                            // Only the first nine bytes are decoded. The header, not the length
                            // case, sets the version, so any of the three headers is accepted in a
                            // file of any of the three sizes.
                            string sHeader = g_aEncoding.GetString(m_vbContent, 0, ALFHBCI01_HEADER.Length);
                            switch (sHeader)
                            {
                                case ALFHBCI01_HEADER: m_nAlfVersion = 1; break;
                                case ALFHBCI02_HEADER: m_nAlfVersion = 2; break;
                                case ALFHBCI10_HEADER: m_nAlfVersion = 10; break;

                                default: return FinAuthenticateResult.WrongSecurityMedia;
                            }
                            return FinAuthenticateResult.Success;
                        }

                    // Same steps as the first case; all three header strings are nine characters
                    // long, so the decoded span is the same whichever constant supplies the
                    // length.
                    case ALFHBCI02_LENGTH:
                        {
                            m_vbContent = new byte[nLength];
                            _Read(aStream, m_vbContent, 0, nLength);

                            string sHeader = g_aEncoding.GetString(m_vbContent, 0, ALFHBCI02_HEADER.Length);
                            switch (sHeader)
                            {
                                case ALFHBCI01_HEADER: m_nAlfVersion = 1; break;
                                case ALFHBCI02_HEADER: m_nAlfVersion = 2; break;
                                case ALFHBCI10_HEADER: m_nAlfVersion = 10; break;

                                default: return FinAuthenticateResult.WrongSecurityMedia;
                            }
                            return FinAuthenticateResult.Success;
                        }

                    case ALFHBCI10_LENGTH:
                        {
                            m_vbContent = new byte[nLength];
                            _Read(aStream, m_vbContent, 0, nLength);

                            string sHeader = g_aEncoding.GetString(m_vbContent, 0, ALFHBCI10_HEADER.Length);
                            switch (sHeader)
                            {
                                case ALFHBCI01_HEADER: m_nAlfVersion = 1; break;
                                case ALFHBCI02_HEADER: m_nAlfVersion = 2; break;
                                case ALFHBCI10_HEADER: m_nAlfVersion = 10; break;

                                default: return FinAuthenticateResult.WrongSecurityMedia;
                            }
                            return FinAuthenticateResult.Success;
                        }
                }
                return FinAuthenticateResult.WrongSecurityMedia;
            }
        }

        /// <summary>
        /// Load a key file (AKA: open file...).
        /// </summary>
        /// <param name="sUserName">Contact's userid.</param>
        /// <param name="sPassphrase">PIN (decoding keyfile).</param>
        /// <returns>FinAuthenticateResult: Success, WrongPassphrase.</returns>
        protected override FinAuthenticateResult OnLoadKeyFile(string sUserName, string sPassphrase)
        {
            // Get key from passphrase
            byte[] vbIntermediateKey = _GetIntermediateKey(sPassphrase);

            // Decrypt file key with intermediate key
            byte[] vbFileKey = _GetFileKey(m_vbContent, vbIntermediateKey);

            // Check passphrase
            byte[] vbFileKeyHash = _RipeMD160(vbFileKey);
            // The first layout's hash offset and length serve all three versions because each
            // stores the 20-byte hash at byte 58. The RIPEMD-160 digest of the decrypted file key
            // is also 20 bytes, so the whole digest is compared.
            if (_Compare(vbFileKeyHash, 0, m_vbContent, ALFHBCI01_FILEKEYHASH_OFFSET, ALFHBCI01_FILEKEYHASH_LENGTH) == false)
            {
                // A mismatch means the passphrase produced the wrong intermediate key; at this
                // point nothing has been added to the contact or key lists.
                return FinAuthenticateResult.WrongPassphrase;
            }

            // Unvault rest of file
            byte[] vbOneKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // Identity fields are decrypted with the fixed key above, not the file key; their
            // lengths of 32, 16 and 96 bytes are multiples of the 8-byte step _Decrypt uses.
            byte[] vbUserID;
            byte[] vbBankCode;
            byte[] vbCommAddress;
            string sBankUserID;
            // Versions 2 and 10 share these offsets, so only version 1 needs its own set.
            if (m_nAlfVersion == 1)
            {
                vbUserID = _Decrypt(vbOneKey, m_vbContent, ALFHBCI01_USERID_OFFSET, ALFHBCI01_USERID_LENGTH);
                vbBankCode = _Decrypt(vbOneKey, m_vbContent, ALFHBCI01_BANKCODE_OFFSET, ALFHBCI01_BANKCODE_LENGTH);
                vbCommAddress = _Decrypt(vbOneKey, m_vbContent, ALFHBCI01_COMMADDRESS_OFFSET, ALFHBCI01_COMMADDRESS_LENGTH);
                // The bank user ID is stored as plain text and is not decrypted; NUL and space
                // padding is trimmed from both ends.
                sBankUserID = g_aEncoding.GetString(m_vbContent, ALFHBCI01_BANKUSERID_OFFSET, ALFHBCI01_BANKUSERID_LENGTH).Trim('\0', ' ');
            }
            else
            {
                vbUserID = _Decrypt(vbOneKey, m_vbContent, ALFHBCI02_USERID_OFFSET, ALFHBCI02_USERID_LENGTH);
                vbBankCode = _Decrypt(vbOneKey, m_vbContent, ALFHBCI02_BANKCODE_OFFSET, ALFHBCI02_BANKCODE_LENGTH);
                vbCommAddress = _Decrypt(vbOneKey, m_vbContent, ALFHBCI02_COMMADDRESS_OFFSET, ALFHBCI02_COMMADDRESS_LENGTH);
                sBankUserID = g_aEncoding.GetString(m_vbContent, ALFHBCI02_BANKUSERID_OFFSET, ALFHBCI02_BANKUSERID_LENGTH).Trim('\0', ' ');
            }
            // Decrypted fields are padded with NULs or spaces, which Trim strips from both ends;
            // for example, 32 bytes holding ABC followed by 29 NULs give ABC.
            string sUserID = g_aEncoding.GetString(vbUserID, 0, vbUserID.Length).Trim('\0', ' ');
            string sBankCode = g_aEncoding.GetString(vbBankCode, 0, vbBankCode.Length).Trim('\0', ' ');
            string sCommAddress = g_aEncoding.GetString(vbCommAddress, 0, vbCommAddress.Length).Trim('\0', ' ');

            // Add communication service
            FinContact aContact = CreateContact();
            aContact.UserID = sUserID;
            aContact.CountryCode = "280"; // ISO-3166
            aContact.BankCode = sBankCode;
            // The decrypted communication address becomes the contact's TCP/IP endpoint.
            aContact.SetCommService(FinCommService.TcpIp, sCommAddress, null);
            AddContact(aContact);

            // Determine user key state
            int nFileState = _GetFileState(m_vbContent);
            // These defaults are overwritten by every value _GetFileState can return, because it
            // throws for any status byte other than 1, 2, 3 or 9.
            FinSecureKeyState nUserKeyState = FinSecureKeyState.Null;
            FinSecureKeyState nBankKeyState = FinSecureKeyState.Null;
            switch (nFileState)
            {
                // State 1 gives New user keys and no usable bank keys, 2 adds Active bank keys, 3
                // makes the user keys Passive, and 9 makes both Active. Both user keys share one
                // state and both bank keys another.
                case 1: nUserKeyState = FinSecureKeyState.New; nBankKeyState = FinSecureKeyState.Null; break;
                case 2: nUserKeyState = FinSecureKeyState.New; nBankKeyState = FinSecureKeyState.Active; break;
                case 3: nUserKeyState = FinSecureKeyState.Passive; nBankKeyState = FinSecureKeyState.Active; break;
                case 9: nUserKeyState = FinSecureKeyState.Active; nBankKeyState = FinSecureKeyState.Active; break;
            }

            // Get user enryption+authentication keys
            int nUserCipOffset;
            int nUserSigOffset;
            // Only 1 and 2 are tested explicitly; any other value, which after OnSelectKeyFile can
            // only be 10, takes the 4096-bit offsets.
            if (m_nAlfVersion == 1)
            {
                nUserCipOffset = ALFHBCI01_USERCIPKEY_OFFSET;
                nUserSigOffset = ALFHBCI01_USERSIGKEY_OFFSET;
            }
            else if (m_nAlfVersion == 2)
            {
                nUserCipOffset = ALFHBCI02_USERCIPKEY_OFFSET;
                nUserSigOffset = ALFHBCI02_USERSIGKEY_OFFSET;
            }
            else
            {
                nUserCipOffset = ALFHBCI10_USERCIPKEY_OFFSET;
                nUserSigOffset = ALFHBCI10_USERSIGKEY_OFFSET;
            }
            // User keys are decrypted with the file key verified above; null means the slot
            // carries the 999 marker, and no key is added.
            FinSecureKey aUserCipKey = _ExtractUserKey(m_vbContent, nUserCipOffset, vbFileKey);
            if (aUserCipKey != null)
            {
                aUserCipKey.KeyType = FinSecureKeyType.UserCipheringKey;
                aUserCipKey.CountryCode = "280";
                aUserCipKey.UserID = sUserID;
                aUserCipKey.BankCode = sBankCode;
                aUserCipKey.KeyState = nUserKeyState;
                AddKey(aUserCipKey);
            }
            FinSecureKey aUserSigKey = _ExtractUserKey(m_vbContent, nUserSigOffset, vbFileKey);
            if (aUserSigKey != null)
            {
                aUserSigKey.KeyType = FinSecureKeyType.UserAuthenticationKey;
                aUserSigKey.CountryCode = "280";
                aUserSigKey.UserID = sUserID;
                aUserSigKey.BankCode = sBankCode;
                aUserSigKey.KeyState = nUserKeyState;
                AddKey(aUserSigKey);

                // Set profile version
                aContact.SecurityProcVersion = aUserSigKey.KeyNumber;
                // The contact's security procedure version comes from the signing key's number. A
                // KeyLength above 96 bytes (768 bits) also sets FinTSVersion to 300.
                if (aUserSigKey.KeyLength > 768/8)
                {
                    aContact.FinTSVersion = 300;
                }
            }

            // Get bank enryption+authentication keys
            int nBankCipOffset;
            int nBankSigOffset;
            if (m_nAlfVersion == 1)
            {
                nBankCipOffset = ALFHBCI01_BANKCIPKEY_OFFSET;
                nBankSigOffset = ALFHBCI01_BANKSIGKEY_OFFSET;
            }
            else if (m_nAlfVersion == 2)
            {
                nBankCipOffset = ALFHBCI02_BANKCIPKEY_OFFSET;
                nBankSigOffset = ALFHBCI02_BANKSIGKEY_OFFSET;
            }
            else
            {
                nBankCipOffset = ALFHBCI10_BANKCIPKEY_OFFSET;
                nBankSigOffset = ALFHBCI10_BANKSIGKEY_OFFSET;
            }
            // Bank keys are read without the file key and carry the bank user ID rather than the
            // customer's ID.
            FinSecureKey aBankCipKey = _ExtractBankKey(m_vbContent, nBankCipOffset);
            if (aBankCipKey != null)
            {
                aBankCipKey.KeyType = FinSecureKeyType.BankCipheringKey;
                aBankCipKey.CountryCode = "280";
                aBankCipKey.UserID = sBankUserID;
                aBankCipKey.BankCode = sBankCode;
                aBankCipKey.KeyState = nBankKeyState;
                AddKey(aBankCipKey);
            }
            FinSecureKey aBankSigKey = _ExtractBankKey(m_vbContent, nBankSigOffset);
            if (aBankSigKey != null)
            {
                aBankSigKey.KeyType = FinSecureKeyType.BankAuthenticationKey;
                aBankSigKey.CountryCode = "280";
                aBankSigKey.UserID = sBankUserID;
                aBankSigKey.BankCode = sBankCode;
                aBankSigKey.KeyState = nBankKeyState;
                AddKey(aBankSigKey);
            }
            // Success is returned even when some or all key slots held the 999 marker and were
            // skipped.
            return FinAuthenticateResult.Success;
        }

        /// <summary>
        /// Release resources, triggers after removal of key infos.
        /// </summary>
        protected override void OnRelease()
        {
            // The null check covers release without a selected file; zeroing first overwrites the
            // key file bytes instead of leaving them in the dropped array.
            if (m_vbContent != null)
            {
                Array.Clear(m_vbContent, 0, m_vbContent.Length);
            }
            m_vbContent = null;
        }

        /// <summary>
        /// Determine max RSA key length for all loaded keys.
        /// </summary>
        /// <returns>Length of RSA modulus in bytes.</returns>
        protected override int OnGetMaxKeyLength()
        {
            // Returns modulus bytes per layout: 4096/8 = 512 for version 10, 2048/8 = 256 for
            // version 2, and 768/8 = 96 otherwise. Before any file is selected the version is 0,
            // which also gives 96.
            if (m_nAlfVersion >= 10)
            {
                return 512;
            }
            if (m_nAlfVersion >= 2)
            {
                return 256;
            }
            return 768/8;
        }

        /// <summary>
        /// Determine supported security profiles.
        /// </summary>
        /// <returns>Supported security profiles.</returns>
        protected override FinSecurityProfile[] OnGetSecurityProfiles()
        {
            // Layouts 2 and 10 report RDH profiles 10, 2 and 1 in that order, and layout 1 reports
            // only RDH 1; an unset version of 0 takes the first branch.
            if (m_nAlfVersion != 1)
            {
                return new FinSecurityProfile[] { new FinSecurityProfile("RDH", 10), new FinSecurityProfile("RDH", 2), new FinSecurityProfile("RDH", 1) };
            }

            return new FinSecurityProfile[] { new FinSecurityProfile("RDH", 1) };
        }


        // ------------------------------------------------------
        // Private Implementation
        // ------------------------------------------------------

        /// <summary>
        /// Extract a client key.
        /// </summary>
        /// <param name="nOffset">Key offset in file.</param>
        /// <param name="vbKeys">Triple DES keys.</param>
        /// <returns>Key.</returns>
        private FinSecureKey _ExtractUserKey(byte[] vbContent, int nOffset, byte[] vbKeys)
        {
            // Check version numbers
            int nKeyNumber = _ExtractNumber(vbContent, nOffset, 3);
            // Number and version are three ASCII digits each at the start of the slot. 999 in
            // either marks an empty slot and returns null; for example, the bytes 0, 0, 2 as
            // digits give 2.
            int nKeyVersion = _ExtractNumber(vbContent, nOffset + 3, 3);
            if (nKeyNumber == 999 || nKeyVersion == 999)
                return null;

            // Decrypt public exponent and modulus
            nOffset += 6; // skip key version numbers
            int nKeyLength;
            byte[] vbPublicExponent;
            byte[] vbPublicModulus;
            // Layout 1 stores the exponent in clear and only the modulus encrypted, while layouts
            // 2 and 10 encrypt both. Each value is nKeyLength bytes, so a version 1 slot spans 6 +
            // 96 + 96 = 198 bytes.
            if (m_nAlfVersion == 1) // 768-bit
            {
                nKeyLength = 768/8;

                vbPublicExponent = new byte[nKeyLength];
                Buffer.BlockCopy(vbContent, nOffset, vbPublicExponent, 0, nKeyLength);
                vbPublicModulus = _Decrypt(vbKeys, vbContent, nOffset+nKeyLength, nKeyLength);
            }
            else if (m_nAlfVersion == 2) // 2048-bit
            {
                nKeyLength = 2048/8;

                vbPublicExponent = _Decrypt(vbKeys, vbContent, nOffset, nKeyLength);
                vbPublicModulus = _Decrypt(vbKeys, vbContent, nOffset + nKeyLength, nKeyLength);
            }
            else // 4096-bit
            {
                nKeyLength = 4096/8;

                vbPublicExponent = _Decrypt(vbKeys, vbContent, nOffset, nKeyLength);
                vbPublicModulus = _Decrypt(vbKeys, vbContent, nOffset + nKeyLength, nKeyLength);
            }

            // Create key
            FinSecureKey aKey = new FinSecureKey(vbPublicExponent, vbPublicModulus);
            // Only number and version are set here; the caller fills in type, state, country, user
            // ID and bank code.
            aKey.KeyNumber = nKeyNumber;
            aKey.KeyVersion = nKeyVersion;

            return aKey;
        }

        /// <summary>
        /// Extract a bank key.
        /// </summary>
        /// <param name="nOffset">Key offset in file.</param>
        /// <returns>Key.</returns>
        private FinSecureKey _ExtractBankKey(byte[] vbContent, int nOffset)
        {
            // Check version numbers
            int nKeyNumber = _ExtractNumber(vbContent, nOffset, 3);
            // Same 999 marker rule as for user keys: either three-digit field reading 999 means no
            // key, and null is returned.
            int nKeyVersion = _ExtractNumber(vbContent, nOffset + 3, 3);
            if (nKeyNumber == 999 || nKeyVersion == 999)
                return null;

            // Copy public modulus
            nOffset += 6; // skip key version numbers
            int nKeyLength;
            // After the digits, the slot holds a single 96-, 256- or 512-byte value that is copied
            // without decryption; for example, a layout 2 slot spans 6 + 256 = 262 bytes.
            if (m_nAlfVersion == 1) // 768-bit
            {
                nKeyLength = 768/8;
            }
            else if (m_nAlfVersion == 2) // 2048-bit
            {
                nKeyLength = 2048/8;
            }
            else // 4096-bit
            {
                nKeyLength = 4096/8;
            }
            byte[] vbPublicModulus = new byte[nKeyLength];
            Buffer.BlockCopy(vbContent, nOffset, vbPublicModulus, 0, nKeyLength);
 
            // Create key
            FinSecureKey aKey = new FinSecureKey(vbPublicModulus, null);
            aKey.KeyNumber = nKeyNumber;
            aKey.KeyVersion = nKeyVersion;

            return aKey;
        }
        
        /// <summary>
        /// Convert number text into value.
        /// </summary>
        /// <param name="vbContent">Source buffer.</param>
        /// <param name="nOffset">Source offset.</param>
        /// <param name="nLength">Source length.</param>
        /// <returns>Value.</returns>
        private static int _ExtractNumber(byte[] vbContent, int nOffset, int nLength)
        {
            // Parses up to nLength ASCII digits and stops at the first non-digit, returning what
            // it has so far. For example, 12 followed by a space gives 12, 999 gives 999, and a
            // field starting with a non-digit gives 0.
            int nValue = 0;
            for (int jj=0; jj!=nLength; jj++)
            {
                byte bByte = vbContent[nOffset + jj];
                // Using '9' + 1 as the exclusive upper bound accepts exactly the bytes 0x30 to
                // 0x39.
                if (bByte < '0' || bByte >= ('9' + 1))
                    break;

                nValue *= 10;
                nValue += bByte - '0';
            }
            return nValue;
        }

        /// <summary>
        /// Get file state.
        /// </summary>
        /// <param name="vbContent">File to load.</param>
        /// <returns>FileState: 1, 2, 3 or 9.</returns>
        private static int _GetFileState(byte[] vbContent)
        {
            // The status byte sits at offset 9 in all three layouts, so the first layout's
            // constant covers every version.
            byte bStatusByte = vbContent[ALFHBCI01_STATUS_OFFSET];
            switch (bStatusByte)
            {
                case (byte)'1':
                case (byte)'2':
                case (byte)'3':
                // Subtracting the character 0 turns the ASCII digit into its value; for example,
                // 0x39 - 0x30 = 9.
                case (byte)'9': return bStatusByte - (byte)'0';
            }
            // Any other byte, including a binary zero, aborts loading with BrokenKeyFile.
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Undefined file state.");
        }

        /// <summary>
        /// Decrypt file key from file (triple DES).
        /// </summary>
        /// <param name="vbContent">Datafile content.</param>
        /// <param name="vbIntermediateKey">Intermediate key (triple DES).</param>
        /// <returns>File Key (triple DES).</returns>
        private static byte[] _GetFileKey(byte[] vbContent, byte[] vbIntermediateKey)
        {
            // The 16 bytes at offset 42 are decrypted in two 8-byte steps with the
            // passphrase-derived key. A wrong passphrase still yields 16 bytes, which only the
            // hash comparison in OnLoadKeyFile rejects.
            byte[] vbFileKey = _Decrypt(vbIntermediateKey, vbContent, ALFHBCI01_FILEKEY_OFFSET, ALFHBCI01_FILEKEY_LENGTH);
            return vbFileKey;
        }

        /// <summary>
        /// Generate intermediate key from passphrase (using RIPE-MD160 of passphrase as half-token for triple DES key).
        /// </summary>
        /// <param name="sPassphrase">Passphrase.</param>
        /// <returns>Intermediate Key.</returns>
        private byte[] _GetIntermediateKey(String sPassphrase)
        {
            // Version 1 uses a different prefix from versions 2 and 10. Changing either string
            // changes every derived key, so existing files of that version would no longer pass
            // the hash check.
            string sStart = "ALFAG_BANCO";

            if (m_nAlfVersion == 1)
            {
                sStart = "ALF-AG_RALFN";
            }

            string sSpace = sStart + sPassphrase;

            // The prefixed passphrase is encoded as ISO-8859-1, hashed to 20 bytes and folded into
            // a 16-byte key.
            byte[] vbPass = g_aEncoding.GetBytes(sSpace);
            byte[] vbHash = _RipeMD160(vbPass);
            byte[] vbKey = _IntermediateKeyFromHash(vbHash);
            return vbKey;
        }

        /// <summary>
        /// Fold RIPE-MD160 hash into intermediate key format (hash bytes 2 to 9 and 11 to 18).
        /// </summary>
        /// <param name="vbHash">Hash to fold.</param>
        /// <returns>Triple DES key format.</returns>
        private static byte[] _IntermediateKeyFromHash(byte[] vbHash)
        {
            // Hash bytes 2 to 9 form the first 8-byte half and bytes 11 to 18 the second, skipping
            // bytes 0, 1, 10 and 19 of the 20-byte digest. A hash shorter than 19 bytes would
            // throw IndexOutOfRangeException.
            byte[] vbKey = new byte[16];
            vbKey[0] = vbHash[2];
            vbKey[1] = vbHash[3];
            vbKey[2] = vbHash[4];
            vbKey[3] = vbHash[5];
            vbKey[4] = vbHash[6];
            vbKey[5] = vbHash[7];
            vbKey[6] = vbHash[8];
            vbKey[7] = vbHash[9];
            vbKey[8] = vbHash[11];
            vbKey[9] = vbHash[12];
            vbKey[10] = vbHash[13];
            vbKey[11] = vbHash[14];
            vbKey[12] = vbHash[15];
            vbKey[13] = vbHash[16];
            vbKey[14] = vbHash[17];
            vbKey[15] = vbHash[18];
            return vbKey;
        }

        /// <summary>
        /// Ripe-MD160 hash.
        /// </summary>
        private static byte[] _RipeMD160(byte[] vbContent)
        {
            // Hashes the whole buffer by passing offset 0 and its full length to the segment
            // overload.
            return _RipeMD160(vbContent, 0, vbContent.Length);
        }

        /// <summary>
        /// Ripe-MD160 hash of segment.
        /// </summary>
        private static byte[] _RipeMD160(byte[] vbContent, int nOffset, int nLength)
        {
            // A new digest object is created for each call, so no hashing state carries over
            // between calls; Initialize, HashCore and HashFinal are called in that order on it.
            CryRipeMD160 aHash = new CryRipeMD160();
            ((CryDigest)aHash).Initialize();
            ((CryDigest)aHash).HashCore(vbContent, nOffset, nLength);
            byte[] vbHash = ((CryDigest)aHash).HashFinal();

            return vbHash;
        }

        /// <summary>
        /// Decrypt file segment.
        /// </summary>
        /// <param name="vbKeys">Triple DES decryption key, usually 16 byte.</param>
        /// <param name="vbContent">Source buffer.</param>
        /// <param name="nOffset">Source offset.</param>
        /// <param name="nLength">Source length.</param>
        /// <returns>Data block.</returns>
        private static byte[] _Decrypt(byte[] vbKeys, byte[] vbContent, int nOffset, int nLength)
        {
            // The cipher is constructed from the key length, usually 16 bytes, and initialized
            // with the given keys before any block is processed.
            CryTrippleDES aCipher = new CryTrippleDES(vbKeys.Length);
            ((CryBlockCipher)aCipher).Initialize(vbKeys, false);

            // Decode data
            byte[] vbBlock = new byte[nLength];
            // Steps through the segment 8 bytes at a time, writing each result at the same
            // relative position in the new array. A 96-byte modulus takes 12 calls and a 512-byte
            // one 64; every length passed in this class is a multiple of 8.
            for (int jj=0; jj<nLength; jj += 8)
            {
                ((CryBlockCipher)aCipher).CryptBlock(vbContent, nOffset+jj, vbBlock, jj);
            }
            return vbBlock;
        }

        // ------------------------------------------------------
        // General Purpose Helpers
        // ------------------------------------------------------

        /// <summary>
        /// Read multiple blocks.
        /// </summary>
        /// <param name="aStream">File stream.</param>
        /// <param name="vbContent">Target buffer.</param>
        /// <param name="nOffset">Target offset.</param>
        /// <param name="nLength">Target length.</param>
        private static void _Read(Stream aStream, byte[] vbContent, int nOffset, int nLength)
        {
            // Read multiple blocks
            for (; ; )
            {
                // Stream.Read may return fewer bytes than requested, so the loop repeats,
                // advancing the offset and shrinking the remaining count until the full length has
                // arrived.
                int nRead = aStream.Read(vbContent, nOffset, nLength);
                nLength -= nRead;
                if (nLength == 0)
                    break;

                nOffset += nRead;
            }
        }

        /// <summary>
        /// Compare memory content.
        /// </summary>
        /// <param name="vb1">First buffer.</param>
        /// <param name="nOffset1">First offset.</param>
        /// <param name="vb2">Second buffer.</param>
        /// <param name="nOffset2">Second offset.</param>
        /// <param name="nLength">Length to compare.</param>
        /// <returns>True if identical.</returns>
        private static bool _Compare(byte[] vb1, int nOffset1, byte[] vb2, int nOffset2, int nLength)
        {
            // Returns false at the first differing byte and true when all nLength bytes match; a
            // length of 0 returns true.
            for (int jj=0; jj!=nLength; jj++)
            {
                if (vb1[nOffset1 + jj] != vb2[nOffset2 + jj])
                    return false;
            }
            return true;
        }
    }
}
