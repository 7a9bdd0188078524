using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Galvira.SubFileSystem
{
	/// <summary>
	/// A password-protected container file of the program's own: a plain header (type GUID,
	/// creation stamp, security flags, key slots), then one body holding a tree of folders and
	/// files, encrypted with AES-256-CTR and authenticated with HMAC-SHA256. The body key is
	/// random and is stored wrapped, once under a key derived from the password (PBKDF2-SHA256)
	/// and once under each issued token. Select reads the header, Open unlocks the body, and Close
	/// writes the whole file again when anything changed.
	/// </summary>
	public class SubFile : IDisposable
	{
		private const int MAGIC = 0x46425553;			// "SUBF"
		private const byte VERSION = 1;
		private const int DEFAULTITERATIONS = 100000;
		private const int KEYBYTES = 64;				// AES-256 key, then HMAC-SHA256 key
		private const int IVBYTES = 16;

		private string m_sFilename;
		private bool m_fReadOnly;
		private Guid m_tFileGuid;
		private int m_nCreateTimeStamp;
		private SubFileSecurityFlags m_nSecFlags;
		private bool m_fEmptyPassword;
		private KeySlot m_aPasswordSlot;
		private List<KeySlot> m_vTokenSlots = new List<KeySlot>();
		private byte[] m_vbBodyIv;
		private byte[] m_vbBody;
		private byte[] m_vbBodyMac;

		private byte[] m_vbKey;
		private SubDir m_aRootDir;
		private bool m_fModified;
		private bool m_fBodyModified;
		private bool m_fWritten;

		public SubFile()
		{
		}

		public string Filename
		{
			get { return (m_sFilename); }
		}

		public Guid FileGuid
		{
			get { return (m_tFileGuid); }
		}

		public int CreateTimeStamp
		{
			get { return (m_nCreateTimeStamp); }
		}

		public bool HasEmptyPassword
		{
			get { return (m_fEmptyPassword); }
		}

		/// <summary>
		/// Kept outside the authenticated part, so it can be changed without the password.
		/// </summary>
		public SubFileSecurityFlags SecurityFlags
		{
			get { return (m_nSecFlags); }
			set
			{
				if (value != m_nSecFlags)
				{
					m_nSecFlags = value;
					m_fModified = true;
				}
			}
		}

		/// <summary>
		/// The root folder; null until the file is created or opened.
		/// </summary>
		public SubDir RootDir
		{
			get { return (m_aRootDir); }
		}

		/// <summary>
		/// Creates a new, empty container and writes it at once; it stays open. The whole file is
		/// written in one piece, so the block size is not used.
		/// </summary>
		public SubFileResult Create(string sFilename, int nBlockSize, string sPassword, int nIterations, Guid tFileGuid, SubFileSecurityFlags nSecFlags, SubFileCipher nCipher)
		{
			_Reset();
			if (String.IsNullOrEmpty(sFilename))
				return (SubFileResult.FILE_NOT_SPECIFIED);

			m_sFilename = sFilename;
			m_tFileGuid = tFileGuid;
			m_nCreateTimeStamp = SubUtil.GetTimeStamp();
			m_nSecFlags = nSecFlags;
			m_vbKey = RandomNumberGenerator.GetBytes(KEYBYTES);
			_SetPassword(sPassword, nIterations);
			m_aRootDir = new SubDir(this);
			m_fBodyModified = true;

			if (!_Save())
			{
				_Reset();
				return (SubFileResult.ErrorFileIo);
			}
			return (SubFileResult.SUCCESS);
		}

		/// <summary>
		/// Reads the header of an existing file; Open or OpenWithToken then unlocks it.
		/// </summary>
		public SubFileResult Select(string sFilename, bool isReadOnly = false)
		{
			_Reset();
			if (String.IsNullOrEmpty(sFilename))
				return (SubFileResult.FILE_NOT_SPECIFIED);
			if (!File.Exists(sFilename))
				return (SubFileResult.ErrorFileNotExists);

			byte[] vbFile;
			try
			{
				vbFile = File.ReadAllBytes(sFilename);
			}
			catch (Exception)
			{
				return (SubFileResult.ErrorFileIo);
			}

			try
			{
				using (BinaryReader aReader = new BinaryReader(new MemoryStream(vbFile)))
				{
					if (aReader.ReadInt32() != MAGIC || aReader.ReadByte() != VERSION || aReader.ReadByte() != (byte)SubFileCipher.AES_CTR_HMAC)
						return (_Corrupted());
					m_tFileGuid = new Guid(aReader.ReadBytes(16));
					m_nCreateTimeStamp = aReader.ReadInt32();
					m_nSecFlags = (SubFileSecurityFlags)aReader.ReadInt32();
					m_fEmptyPassword = aReader.ReadBoolean();
					m_aPasswordSlot = KeySlot.Read(aReader);
					int nTokens = aReader.ReadInt32();
					for (int i = 0; i < nTokens; i++)
						m_vTokenSlots.Add(KeySlot.Read(aReader));
					m_vbBodyIv = _ReadBytes(aReader);
					m_vbBody = _ReadBytes(aReader);
					m_vbBodyMac = _ReadBytes(aReader);
				}
			}
			catch (Exception)
			{
				return (_Corrupted());
			}

			m_sFilename = sFilename;
			m_fReadOnly = isReadOnly;
			return (SubFileResult.SUCCESS);
		}

		/// <summary>
		/// Unlocks a selected file with its password; a wrong password gives
		/// ErrorIntegrityCheckFailedNeedsPassword.
		/// </summary>
		public SubFileResult Open(string sPassword)
		{
			if (m_aPasswordSlot == null)
				return (SubFileResult.FILE_NOT_SPECIFIED);
			byte[] vbKey = m_aPasswordSlot.Unwrap(_DerivePasswordKey(sPassword, m_aPasswordSlot.Salt, m_aPasswordSlot.Iterations), m_aPasswordSlot.Salt);
			if (vbKey == null)
				return (SubFileResult.ErrorIntegrityCheckFailedNeedsPassword);
			return (_OpenBody(vbKey));
		}

		/// <summary>
		/// Unlocks a selected file with a token that IssueToken gave out for the usage ID.
		/// </summary>
		public SubFileResult OpenWithToken(byte[] vbToken, string sTokenUsageID)
		{
			KeySlot aSlot = _FindTokenSlot(sTokenUsageID);
			if (aSlot == null || vbToken == null)
				return (SubFileResult.ErrorInvalidToken);
			byte[] vbKey = aSlot.Unwrap(_DeriveTokenKey(vbToken, sTokenUsageID), Encoding.UTF8.GetBytes(sTokenUsageID));
			if (vbKey == null)
				return (SubFileResult.ErrorInvalidToken);
			return (_OpenBody(vbKey));
		}

		/// <summary>
		/// Re-keys an open file: the body key stays, and is wrapped anew under the new password.
		/// The file is written at once.
		/// </summary>
		public SubFileResult ChangePassword(string sNewPassword, int nIterations, SubFileSecurityFlags nSecFlags)
		{
			if (m_vbKey == null)
				return (SubFileResult.FILE_NOT_SPECIFIED);
			_SetPassword(sNewPassword, nIterations);
			m_nSecFlags = nSecFlags;
			m_fModified = true;
			if (!_Save())
				return (SubFileResult.ErrorFileIo);
			return (SubFileResult.SUCCESS);
		}

		/// <summary>
		/// Issues a new token for the usage ID, replacing an earlier one; null unless the file is
		/// open.
		/// </summary>
		public byte[] IssueToken(string sTokenUsageID)
		{
			if (m_vbKey == null)
				return (null);
			byte[] vbToken = RandomNumberGenerator.GetBytes(32);
			KeySlot aSlot = KeySlot.Wrap(m_vbKey, _DeriveTokenKey(vbToken, sTokenUsageID), Encoding.UTF8.GetBytes(sTokenUsageID));
			aSlot.UsageID = sTokenUsageID;
			aSlot.TokenIv = RandomNumberGenerator.GetBytes(IVBYTES);
			aSlot.Token = _AesCtr(m_vbKey, aSlot.TokenIv, vbToken);
			m_vTokenSlots.Remove(_FindTokenSlot(sTokenUsageID));
			m_vTokenSlots.Add(aSlot);
			m_fModified = true;
			return (vbToken);
		}

		/// <summary>
		/// Returns the token last issued for the usage ID; null when there is none or the file is
		/// not open.
		/// </summary>
		public byte[] RetrieveToken(string sTokenUsageID)
		{
			KeySlot aSlot = _FindTokenSlot(sTokenUsageID);
			if (m_vbKey == null || aSlot == null)
				return (null);
			return (_AesCtr(m_vbKey, aSlot.TokenIv, aSlot.Token));
		}

		public void RevokeTokens()
		{
			if (m_vbKey == null || m_vTokenSlots.Count == 0)
				return;
			m_vTokenSlots.Clear();
			m_fModified = true;
		}

		public bool HaveTokens()
		{
			return (m_vTokenSlots.Count > 0);
		}

		/// <summary>
		/// Writes the file when anything changed (unless read-only) and forgets the key.
		/// </summary>
		public SubFileCloseResult Close()
		{
			SubFileCloseResult nResult = SubFileCloseResult.NOT_MODIFIED;
			if (m_fModified && !m_fReadOnly && m_sFilename != null)
			{
				if (!_Save())
					nResult = SubFileCloseResult.WRITE_FAILED;
			}
			if (nResult == SubFileCloseResult.NOT_MODIFIED && m_fWritten)
				nResult = SubFileCloseResult.SUCCESS;
			_Reset();
			return (nResult);
		}

		public void Dispose()
		{
			if (m_sFilename != null)
				Close();
		}

		internal void SetBodyModified()
		{
			m_fBodyModified = true;
			m_fModified = true;
		}

		private SubFileResult _OpenBody(byte[] vbKey)
		{
			byte[] vbMac = _Hmac(vbKey, _BodyMacInput());
			if (m_vbBodyMac == null || !CryptographicOperations.FixedTimeEquals(vbMac, m_vbBodyMac))
				return (SubFileResult.ErrorIntegrityCheckFailed);
			SubDir aRootDir = new SubDir(this);
			try
			{
				using (BinaryReader aReader = new BinaryReader(new MemoryStream(_AesCtr(vbKey, m_vbBodyIv, m_vbBody))))
					aRootDir.Read(aReader);
			}
			catch (Exception)
			{
				return (SubFileResult.ErrorCorruptedData);
			}
			m_vbKey = vbKey;
			m_aRootDir = aRootDir;
			m_fBodyModified = false;
			return (SubFileResult.SUCCESS);
		}

		private SubFileResult _Corrupted()
		{
			_Reset();
			return (SubFileResult.ErrorCorruptedData);
		}

		private void _SetPassword(string sPassword, int nIterations)
		{
			if (nIterations <= 0)
				nIterations = DEFAULTITERATIONS;
			byte[] vbSalt = RandomNumberGenerator.GetBytes(16);
			m_aPasswordSlot = KeySlot.Wrap(m_vbKey, _DerivePasswordKey(sPassword, vbSalt, nIterations), vbSalt);
			m_aPasswordSlot.Salt = vbSalt;
			m_aPasswordSlot.Iterations = nIterations;
			m_fEmptyPassword = String.IsNullOrEmpty(sPassword);
		}

		private bool _Save()
		{
			try
			{
				if (m_fBodyModified)
				{
					MemoryStream aPlain = new MemoryStream();
					using (BinaryWriter aWriter = new BinaryWriter(aPlain, Encoding.UTF8, true))
						m_aRootDir.Write(aWriter);
					m_vbBodyIv = RandomNumberGenerator.GetBytes(IVBYTES);
					m_vbBody = _AesCtr(m_vbKey, m_vbBodyIv, aPlain.ToArray());
					m_vbBodyMac = _Hmac(m_vbKey, _BodyMacInput());
					m_fBodyModified = false;
				}

				string sTempName = m_sFilename + ".tmp";
				using (BinaryWriter aWriter = new BinaryWriter(File.Create(sTempName)))
				{
					aWriter.Write(MAGIC);
					aWriter.Write(VERSION);
					aWriter.Write((byte)SubFileCipher.AES_CTR_HMAC);
					aWriter.Write(m_tFileGuid.ToByteArray());
					aWriter.Write(m_nCreateTimeStamp);
					aWriter.Write((int)m_nSecFlags);
					aWriter.Write(m_fEmptyPassword);
					m_aPasswordSlot.Write(aWriter);
					aWriter.Write(m_vTokenSlots.Count);
					foreach (KeySlot aSlot in m_vTokenSlots)
						aSlot.Write(aWriter);
					_WriteBytes(aWriter, m_vbBodyIv);
					_WriteBytes(aWriter, m_vbBody);
					_WriteBytes(aWriter, m_vbBodyMac);
				}
				File.Move(sTempName, m_sFilename, true);
			}
			catch (Exception)
			{
				return (false);
			}
			m_fModified = false;
			m_fWritten = true;
			return (true);
		}

		private void _Reset()
		{
			if (m_vbKey != null)
				CryptographicOperations.ZeroMemory(m_vbKey);
			m_vbKey = null;
			m_sFilename = null;
			m_fReadOnly = false;
			m_tFileGuid = Guid.Empty;
			m_nCreateTimeStamp = 0;
			m_nSecFlags = SubFileSecurityFlags.NONE;
			m_fEmptyPassword = false;
			m_aPasswordSlot = null;
			m_vTokenSlots.Clear();
			m_vbBodyIv = m_vbBody = m_vbBodyMac = null;
			m_aRootDir = null;
			m_fModified = m_fBodyModified = m_fWritten = false;
		}

		private KeySlot _FindTokenSlot(string sTokenUsageID)
		{
			foreach (KeySlot aSlot in m_vTokenSlots)
				if (aSlot.UsageID == sTokenUsageID)
					return (aSlot);
			return (null);
		}

		// The body MAC also covers the type GUID and the creation stamp.
		private byte[] _BodyMacInput()
		{
			MemoryStream aStream = new MemoryStream();
			using (BinaryWriter aWriter = new BinaryWriter(aStream))
			{
				aWriter.Write(m_tFileGuid.ToByteArray());
				aWriter.Write(m_nCreateTimeStamp);
				aWriter.Write(m_vbBodyIv);
				aWriter.Write(m_vbBody);
			}
			return (aStream.ToArray());
		}

		private static byte[] _DerivePasswordKey(string sPassword, byte[] vbSalt, int nIterations)
		{
			return (Rfc2898DeriveBytes.Pbkdf2(sPassword ?? "", vbSalt, nIterations, HashAlgorithmName.SHA256, KEYBYTES));
		}

		private static byte[] _DeriveTokenKey(byte[] vbToken, string sTokenUsageID)
		{
			return (HKDF.DeriveKey(HashAlgorithmName.SHA256, vbToken, KEYBYTES, null, Encoding.UTF8.GetBytes("SubFile token " + sTokenUsageID)));
		}

		// HMAC-SHA256 with the second half of a key.
		private static byte[] _Hmac(byte[] vbKey, byte[] vbData)
		{
			return (HMACSHA256.HashData(new ReadOnlySpan<byte>(vbKey, 32, 32), vbData));
		}

		// AES-256-CTR with the first half of a key: the IV is the first counter block, counted up
		// big-endian. The same call encrypts and decrypts.
		private static byte[] _AesCtr(byte[] vbKey, byte[] vbIv, byte[] vbData)
		{
			int nBlocks = (vbData.Length + 15) / 16;
			byte[] vbCounters = new byte[nBlocks * 16];
			byte[] vbCounter = (byte[])vbIv.Clone();
			for (int i = 0; i < nBlocks; i++)
			{
				Buffer.BlockCopy(vbCounter, 0, vbCounters, i * 16, 16);
				for (int j = 15; j >= 0 && ++vbCounter[j] == 0; j--)
					;
			}
			byte[] vbStream;
			using (Aes aAes = Aes.Create())
			{
				aAes.Key = vbKey.AsSpan(0, 32).ToArray();
				vbStream = aAes.EncryptEcb(vbCounters, PaddingMode.None);
			}
			byte[] vbResult = new byte[vbData.Length];
			for (int i = 0; i < vbData.Length; i++)
				vbResult[i] = (byte)(vbData[i] ^ vbStream[i]);
			return (vbResult);
		}

		private static void _WriteBytes(BinaryWriter aWriter, byte[] vb)
		{
			aWriter.Write(vb.Length);
			aWriter.Write(vb);
		}

		private static byte[] _ReadBytes(BinaryReader aReader)
		{
			return (aReader.ReadBytes(aReader.ReadInt32()));
		}

		/// <summary>
		/// The body key wrapped under a password or token key: AES-CTR, then an HMAC over the
		/// context (salt or usage ID), IV and wrapped key. A token slot also holds the token itself,
		/// encrypted under the body key, for RetrieveToken.
		/// </summary>
		private sealed class KeySlot
		{
			public string UsageID = "";
			public byte[] Salt = new byte[0];
			public int Iterations;
			public byte[] Iv;
			public byte[] Wrapped;
			public byte[] Mac;
			public byte[] TokenIv = new byte[0];
			public byte[] Token = new byte[0];

			public static KeySlot Wrap(byte[] vbKey, byte[] vbWrapKey, byte[] vbContext)
			{
				KeySlot aSlot = new KeySlot();
				aSlot.Iv = RandomNumberGenerator.GetBytes(IVBYTES);
				aSlot.Wrapped = _AesCtr(vbWrapKey, aSlot.Iv, vbKey);
				aSlot.Mac = _Hmac(vbWrapKey, aSlot._MacInput(vbContext));
				return (aSlot);
			}

			// Returns the body key, or null when the wrap key is wrong.
			public byte[] Unwrap(byte[] vbWrapKey, byte[] vbContext)
			{
				byte[] vbMac = _Hmac(vbWrapKey, _MacInput(vbContext));
				if (!CryptographicOperations.FixedTimeEquals(vbMac, Mac))
					return (null);
				return (_AesCtr(vbWrapKey, Iv, Wrapped));
			}

			public void Write(BinaryWriter aWriter)
			{
				aWriter.Write(UsageID);
				_WriteBytes(aWriter, Salt);
				aWriter.Write(Iterations);
				_WriteBytes(aWriter, Iv);
				_WriteBytes(aWriter, Wrapped);
				_WriteBytes(aWriter, Mac);
				_WriteBytes(aWriter, TokenIv);
				_WriteBytes(aWriter, Token);
			}

			public static KeySlot Read(BinaryReader aReader)
			{
				KeySlot aSlot = new KeySlot();
				aSlot.UsageID = aReader.ReadString();
				aSlot.Salt = _ReadBytes(aReader);
				aSlot.Iterations = aReader.ReadInt32();
				aSlot.Iv = _ReadBytes(aReader);
				aSlot.Wrapped = _ReadBytes(aReader);
				aSlot.Mac = _ReadBytes(aReader);
				aSlot.TokenIv = _ReadBytes(aReader);
				aSlot.Token = _ReadBytes(aReader);
				return (aSlot);
			}

			private byte[] _MacInput(byte[] vbContext)
			{
				byte[] vb = new byte[vbContext.Length + Iv.Length + Wrapped.Length];
				vbContext.CopyTo(vb, 0);
				Iv.CopyTo(vb, vbContext.Length);
				Wrapped.CopyTo(vb, vbContext.Length + Iv.Length);
				return (vb);
			}
		}
	}
}
