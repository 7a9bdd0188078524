/*
 * Reads a key file whose bytes after the first 20 must hash under RIPEMD-160 to those first 20
 * bytes. It splits the rest into selector/value entries, and later unlocks them with a user name
 * and passphrase. OnSelectKeyFile must run first, because it fills the entry list that
 * OnLoadKeyFile and _FindEntry search. Loading derives a key from the passphrase, entry B~1 and
 * the user name, decrypts B~3 into a file secret and checks that secret against B~2. It then
 * decrypts each RSA key entry with that secret and hands the results to AddKey and AddContact. All
 * decryption goes through _DecryptWithT, which derives a triple-DES key and IV from a 20-byte
 * digest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Galvira.Crypto;

namespace Galvira.FinTS
{
	public class FinSecurityMediaFST : FinSecurityMediaKeyFile
	{
		/// <summary>
		/// One selector/value pair from the file. Data is the whole file array, shared by all
		/// entries, and Offset and Length locate the value inside it, so decrypting a value
		/// rewrites that shared array.
		/// </summary>
		private class FstDataEntry
		{
			public string Selector;

			public byte[] Data;

			public int Offset;

			public int Length;
		}

		/// <summary>
		/// Entries in file order, appended by OnSelectKeyFile and emptied only by OnRelease.
		/// </summary>
		private List<FstDataEntry> m_vFstDataEntries;

		/// <summary>
		/// Set by OnLoadKeyFile and copied into each contact it creates.
		/// </summary>
		private string m_sUserName;

		public string UserName => m_sUserName;

		public FinSecurityMediaFST()
		{
			m_vFstDataEntries = new List<FstDataEntry>();
			// Loading needs a user name, and OnLoadKeyFile returns UserNameRequired when it gets
			// none.
			SetPassphraseFlags(FinSecurityMediaPassphraseFlags.UserNameRequired);
		}

		/// <summary>
		/// Works on the file name without its extension. A name longer than four characters that
		/// starts with HBCI, in any case, yields the rest, so HBCI1234.key gives 1234. A name equal
		/// to dialog, in any case, yields dialog. Anything else, including plain HBCI, gives null.
		/// </summary>
		public static string GuessUserName(string sFileName)
		{
			if (sFileName == null)
			{
				throw new ArgumentNullException();
			}
			sFileName = Path.GetFileNameWithoutExtension(sFileName);
			if (sFileName.Length > 4 && string.Compare(sFileName.Substring(0, 4), "HBCI", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return sFileName.Substring(4);
			}
			if (string.Compare(sFileName, "dialog", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return "dialog";
			}
			return null;
		}

		protected override FinAuthenticateResult OnSelectKeyFile(string sFileName)
		{
			byte[] vbFile = _ReadFile(sFileName);
			// 37 bytes are needed to read the five marker bytes at 32 through 36. Offset 32 is
			// where the first selector's text starts, after the 20-byte digest and that selector's
			// 12-byte length field.
			if (vbFile.Length < 37)
			{
				return FinAuthenticateResult.WrongSecurityMedia;
			}
			if (vbFile[32] != (byte)'P' || vbFile[33] != (byte)'S' || vbFile[34] != (byte)'I' || vbFile[35] != (byte)'D' || vbFile[36] != (byte)'~')
			{
				return FinAuthenticateResult.WrongSecurityMedia;
			}
			// The first 20 bytes must equal the RIPEMD-160 digest of everything after them, and a
			// mismatch reports the wrong medium rather than a broken file.
			CryRipeMD160 aDigest = new CryRipeMD160();
			aDigest.Initialize();
			aDigest.HashCore(vbFile, 20, vbFile.Length - 20);
			byte[] vbHash = aDigest.HashFinal();
			for (int i = 0; i < 20; i++)
			{
				if (vbHash[i] != vbFile[i])
				{
					return FinAuthenticateResult.WrongSecurityMedia;
				}
			}
			// Entries run back to back from offset 20 to the end, and _ParseDataEntry throws on a
			// malformed one instead of returning a result.
			int nOffset = 20;
			while (nOffset < vbFile.Length)
			{
				FstDataEntry aDataEntry = _ParseDataEntry(vbFile, ref nOffset);
				m_vFstDataEntries.Add(aDataEntry);
			}
			return FinAuthenticateResult.Success;
		}

		protected override FinAuthenticateResult OnLoadKeyFile(string sUserName, string sPassphrase)
		{
			if (sUserName == null)
			{
				return FinAuthenticateResult.UserNameRequired;
			}
			m_sUserName = sUserName;
			CryRipeMD160 aDigest = new CryRipeMD160();
			FstDataEntry aEntryB1 = _FindEntry("PSID~SSBD|B~1");
			if (aEntryB1 == null)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: B~1 not found!");
			}
			FstDataEntry aEntryB2 = _FindEntry("PSID~SSBD|B~2");
			if (aEntryB2 == null)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: B~2 not found!");
			}
			FstDataEntry aEntryB3 = _FindEntry("PSID~SSBD|B~3");
			if (aEntryB3 == null)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: B~3 not found!");
			}
			// The passphrase key is RIPEMD-160 over the passphrase, the B~1 value and the user
			// name, with text taken as ISO-8859-1. It decrypts B~3 into the file secret used for
			// every later entry.
			Encoding aEncoding = Encoding.GetEncoding("iso-8859-1");
			aDigest.Initialize();
			byte[] vbText = aEncoding.GetBytes(sPassphrase);
			aDigest.HashCore(vbText);
			aDigest.HashCore(aEntryB1.Data, aEntryB1.Offset, aEntryB1.Length);
			vbText = aEncoding.GetBytes(m_sUserName);
			aDigest.HashCore(vbText);
			byte[] vbPassphraseKey = aDigest.HashFinal();
			byte[] vbFileSC = _DecryptDataEntry(aEntryB3, vbPassphraseKey);
			// B~2 decrypted with the file secret must equal RIPEMD-160 over the B~1 value and the
			// user name. A wrong passphrase yields a different secret and fails here, before any
			// key entry is decrypted.
			aDigest.Initialize();
			aDigest.HashCore(aEntryB1.Data, aEntryB1.Offset, aEntryB1.Length);
			aDigest.HashCore(aEncoding.GetBytes(m_sUserName));
			byte[] vbExpected = aDigest.HashFinal();
			byte[] vbActual = _DecryptDataEntry(aEntryB2, vbFileSC);
			if (!FinUtil.CompareBytes(vbExpected, vbActual))
			{
				return FinAuthenticateResult.WrongPassphrase;
			}
			// Each entry whose selector starts with PSID~RSAKEY| holds one key record. After
			// decryption it is parsed as a FinSegment and passed to _AddKey.
			foreach (FstDataEntry aDataEntry in m_vFstDataEntries)
			{
				if (aDataEntry.Selector.StartsWith("PSID~RSAKEY|"))
				{
					byte[] vbPlain = _DecryptDataEntry(aDataEntry, vbFileSC);
					FinSegment aKeySegment = new FinSegment();
					aKeySegment.ParseBytes(vbPlain, 0, vbPlain.Length);
					_AddKey(aDataEntry.Selector, aKeySegment, vbFileSC);
				}
			}
			return FinAuthenticateResult.Success;
		}

		protected override void OnRelease()
		{
			m_vFstDataEntries.Clear();
			// TrimExcess releases the list's storage as well as its items.
			m_vFstDataEntries.TrimExcess();
			m_sUserName = null;
		}

		protected override int OnGetMaxKeyLength()
		{
			return 512;
		}

		protected override FinSecurityProfile[] OnGetSecurityProfiles()
		{
			return new FinSecurityProfile[]
			{
				new FinSecurityProfile("RAH", 10),
				new FinSecurityProfile("RDH", 10),
				new FinSecurityProfile("RDH", 2),
				new FinSecurityProfile("RDH", 1)
			};
		}

		/// <summary>
		/// Reads the whole file into one array whose size is the stream length cast to int. The
		/// loop repeats Read because one call may return fewer bytes than asked.
		/// </summary>
		private static byte[] _ReadFile(string sFileName)
		{
			using (FileStream aStream = File.OpenRead(sFileName))
			{
				int nLength = (int)aStream.Length;
				byte[] vbData = new byte[nLength];
				int nRead = 0;
				while (nRead < nLength)
				{
					nRead += aStream.Read(vbData, nRead, nLength - nRead);
				}
				return vbData;
			}
		}

		/// <summary>
		/// Entry layout is a length field and selector text, a plus sign, then a length field and
		/// the value. nOffset moves past the whole entry, and the value is kept by reference, not
		/// copied.
		/// </summary>
		private FstDataEntry _ParseDataEntry(byte[] vbData, ref int nOffset)
		{
			FstDataEntry aDataEntry = new FstDataEntry();
			aDataEntry.Selector = _ParseSelector(vbData, ref nOffset);
			if (nOffset >= vbData.Length)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: No value part!");
			}
			if (vbData[nOffset] != (byte)'+')
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: No plus delimiter!");
			}
			nOffset++;
			int nLength = _ParseLength(vbData, ref nOffset);
			aDataEntry.Data = vbData;
			aDataEntry.Offset = nOffset;
			aDataEntry.Length = nLength;
			nOffset += nLength;
			return aDataEntry;
		}

		private static string _ParseSelector(byte[] vbData, ref int nOffset)
		{
			int nLength = _ParseLength(vbData, ref nOffset);
			string sSelector = Encoding.ASCII.GetString(vbData, nOffset, nLength);
			nOffset += nLength;
			return sSelector;
		}

		/// <summary>
		/// A length field is 12 bytes, of which only bytes 1 to 10 are read as decimal text. A
		/// field whose middle ten bytes are 0000000013 yields 13 and moves nOffset by 12. Non-digit
		/// text makes int.Parse throw FormatException, while a length running past the array end
		/// throws FinSecurityException.
		/// </summary>
		private static int _ParseLength(byte[] vbData, ref int nOffset)
		{
			if (nOffset + 12 > vbData.Length)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Length truncated!");
			}
			string sLength = Encoding.ASCII.GetString(vbData, nOffset + 1, 10);
			nOffset += 12;
			int nLength = int.Parse(sLength);
			if (nOffset + nLength > vbData.Length)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Data truncated!");
			}
			return nLength;
		}

		/// <summary>
		/// Prefix match that returns the first hit in file order, or null.
		/// </summary>
		private FstDataEntry _FindEntry(string sSelectorStartsWith)
		{
			foreach (FstDataEntry aDataEntry in m_vFstDataEntries)
			{
				if (aDataEntry.Selector.StartsWith(sSelectorStartsWith))
				{
					return aDataEntry;
				}
			}
			return null;
		}

		private void _AddKey(string sSelector, FinSegment aKeySegment, byte[] vbFileSC)
		{
			FinSecureKeyType nKeyType;
			// Element 3,1 says whose key it is, S for bank or U for user, and element 2,4 gives
			// its use. Together they pick one of five key types, and any other pair throws.
			string sKeyType = aKeySegment.GetStringElement(2, 4);
			string sKeySource = aKeySegment.GetStringElement(3, 1);
			if (sKeySource == "S")
			{
				switch (sKeyType)
				{
				case "S":
					nKeyType = FinSecureKeyType.BankAuthenticationKey;
					break;
				case "V":
					nKeyType = FinSecureKeyType.BankCipheringKey;
					break;
				default:
					throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Bad server key type!");
				}
			}
			else if (sKeySource == "U")
			{
				switch (sKeyType)
				{
				case "D":
					nKeyType = FinSecureKeyType.UserSignatureKey;
					break;
				case "S":
					nKeyType = FinSecureKeyType.UserAuthenticationKey;
					break;
				case "V":
					nKeyType = FinSecureKeyType.UserCipheringKey;
					break;
				default:
					throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Bad user key type!");
				}
			}
			else
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Unknown key source!");
			}

			byte[] vbPublic = null;
			byte[] vbPrivate = null;
			// Each key half has its own salt. Its decryption digest is RIPEMD-160 over the file
			// secret followed by the salt, passed to _DecryptWithT as T.
			CryRipeMD160 aDigest = new CryRipeMD160();
			FinByteBuffer aPublicSalt = aKeySegment.GetBinaryElement(4, 1);
			aDigest.Initialize();
			aDigest.HashCore(vbFileSC);
			aDigest.HashCore(aPublicSalt.Bytes, aPublicSalt.Offset, aPublicSalt.Length);
			byte[] vbPublicT = aDigest.HashFinal();
			FinByteBuffer aPublicCheck = aKeySegment.GetBinaryElement(4, 2);
			FinByteBuffer aPublicData = aKeySegment.GetBinaryElement(4, 3);
			// Without a check element or public data the record is dropped: no key is added and no
			// exception is raised.
			if (aPublicCheck == null || aPublicData == null)
			{
				return;
			}
			vbPublic = _DecryptWithT(aPublicData.Bytes, aPublicData.Offset, aPublicData.Length, vbPublicT);
			// Only user keys read a private half from element group 5, so bank keys are built with
			// a null private part.
			if (sKeySource == "U")
			{
				FinByteBuffer aPrivateSalt = aKeySegment.GetBinaryElement(5, 1);
				aDigest.Initialize();
				aDigest.HashCore(vbFileSC);
				aDigest.HashCore(aPrivateSalt.Bytes, aPrivateSalt.Offset, aPrivateSalt.Length);
				byte[] vbPrivateT = aDigest.HashFinal();
				FinByteBuffer aPrivateData = aKeySegment.GetBinaryElement(5, 2);
				if (aPrivateData == null)
				{
					return;
				}
				vbPrivate = _DecryptWithT(aPrivateData.Bytes, aPrivateData.Offset, aPrivateData.Length, vbPrivateT);
			}
			FinSecureKey aKey = new FinSecureKey(vbPublic, vbPrivate);
			aKey.CountryCode = aKeySegment.GetStringElement(2, 1);
			aKey.BankCode = aKeySegment.GetStringElement(2, 2);
			aKey.UserID = aKeySegment.GetStringElement(2, 3);
			aKey.KeyType = nKeyType;
			aKey.KeyNumber = aKeySegment.GetIntegerElement(2, 5);
			aKey.KeyVersion = aKeySegment.GetIntegerElement(2, 6);
			// The last selector character gives the key state: A is active and T is passive.
			// Anything else throws before AddKey is reached.
			switch (sSelector[sSelector.Length - 1])
			{
			case 'A':
				aKey.KeyState = FinSecureKeyState.Active;
				break;
			case 'T':
				aKey.KeyState = FinSecureKeyState.Passive;
				break;
			default:
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Unknown key status!");
			}
			AddKey(aKey);
			// A user ciphering key also yields a contact with the same country, bank and user IDs
			// plus the user name given at load time.
			if (nKeyType == FinSecureKeyType.UserCipheringKey)
			{
				FinContact aContact = CreateContact();
				aContact.CountryCode = aKey.CountryCode;
				aContact.BankCode = aKey.BankCode;
				aContact.UserID = aKey.UserID;
				aContact["UserName"] = m_sUserName;
				AddContact(aContact);
			}
		}

		/// <summary>
		/// Here T is RIPEMD-160 of the secret alone. The first 20 bytes of the decrypted value are
		/// dropped, so a 48-byte plaintext returns 28 bytes and anything under 20 throws.
		/// </summary>
		private static byte[] _DecryptDataEntry(FstDataEntry aDataEntry, byte[] vbSC)
		{
			CryRipeMD160 aDigest = new CryRipeMD160();
			aDigest.Initialize();
			aDigest.HashCore(vbSC);
			byte[] vbT = aDigest.HashFinal();
			byte[] vbPlain = _DecryptWithT(aDataEntry.Data, aDataEntry.Offset, aDataEntry.Length, vbT);
			if (vbPlain.Length < 20)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Plain data too short!");
			}
			byte[] vbResult = new byte[vbPlain.Length - 20];
			Buffer.BlockCopy(vbPlain, 20, vbResult, 0, vbResult.Length);
			return vbResult;
		}

		private static byte[] _DecryptWithT(byte[] vbData, int nOffset, int nLength, byte[] vbT)
		{
			// Input must be a nonzero multiple of the 8-byte block, such as 24 or 32 bytes.
			if (nLength == 0 || (nLength & 7) != 0)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Bad encrypted length!");
			}
			// The 16-byte key takes T bytes 2 to 9, then 11 to 18. The IV, filled from index 7
			// down, interleaves T bytes 19, 0, 10 and 1 with XORs of neighbouring pairs.
			byte[] vbKey = new byte[16];
			for (int i = 0; i < 8; i++)
			{
				vbKey[i] = vbT[i + 2];
				vbKey[i + 8] = vbT[i + 11];
			}
			byte[] vbIV = new byte[8];
			vbIV[7] = vbT[19];
			vbIV[6] = (byte)(vbT[19] ^ vbT[0]);
			vbIV[5] = vbT[0];
			vbIV[4] = (byte)(vbT[0] ^ vbT[10]);
			vbIV[3] = vbT[10];
			vbIV[2] = (byte)(vbT[10] ^ vbT[1]);
			vbIV[1] = vbT[1];
			vbIV[0] = (byte)(vbT[1] ^ vbT[19]);
			CryTrippleDES aCipher = new CryTrippleDES(16, vbIV);
			aCipher.Initialize(vbKey, false);
			// Blocks are processed in place, so the source array, here the whole file buffer, ends
			// up holding the output.
			for (int i = 0; i < nLength; i += 8)
			{
				aCipher.CryptBlock(vbData, nOffset + i, vbData, nOffset + i);
			}
			// The last output byte counts as padding only when it is 1 to 8. A 24-byte result
			// ending in 3 returns 21 bytes, while one ending in 0 or 9 is returned whole.
			byte nPadding = vbData[nOffset + nLength - 1];
			if (nPadding >= 1 && nPadding <= 8 && nLength >= nPadding)
			{
				nLength -= nPadding;
			}
			byte[] vbResult = new byte[nLength];
			Buffer.BlockCopy(vbData, nOffset, vbResult, 0, nLength);
			return vbResult;
		}
	}
}
