using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Galvira.Crypto
{
	/// <summary>
	/// Security procedure a key file is made for.
	/// </summary>
	public enum CryKeyFileFormat
	{
		Unknown = 0,
		RDH2,
		RDH10,
		RAH10,
	}

	/// <summary>
	/// Result of CryKeyFile.Load and CryKeyFile.Authenticate.
	/// </summary>
	public enum CryKeyFileResult
	{
		Success = 0,
		FileNotFound,
		NoKeyMaterial,
		CorruptFile,
		WrongPassword,
	}

	/// <summary>
	/// One RSA key in a key file: type (0 authentication, 1 ciphering), number, version, name and
	/// the institute it belongs to.
	/// </summary>
	public class CryKeyFileKeyInfo
	{
		public int KeyType { get; set; }
		public int KeyNumber { get; set; }
		public int KeyVersion { get; set; }
		public string KeyName { get; set; }
		public string CountryCode { get; set; }
		public string BankCode { get; set; }
		public CryRSA KeyRSA { get; set; }
	}

	/// <summary>
	/// One user in a key file: the bank access and the user's own keys.
	/// </summary>
	public class CryKeyFileUserData
	{
		private List<CryKeyFileKeyInfo> m_vUserKeys = new List<CryKeyFileKeyInfo>();

		public string CountryCode { get; set; }
		public string BankCode { get; set; }
		public string BankName { get; set; }
		public string UserID { get; set; }
		public string CustID { get; set; }
		public byte CommService { get; set; }
		public string CommAddress { get; set; }
		public byte KeyStatus { get; set; }

		public List<CryKeyFileKeyInfo> UserKeys
		{
			get { return m_vUserKeys; }
		}
	}

	/// <summary>
	/// Key file of the RDH/RAH procedures: the users with their keys and the bank keys, protected
	/// by a passphrase.
	/// </summary>
	/// <remarks>
	/// The file is the four bytes "GKEY", one byte CryKeyFileFormat, then the content sealed with
	/// the passphrase as CrySimpleCrypt does it. The content is a BinaryWriter stream: the users
	/// (count, then each user's fields and keys), then the bank keys (count, then each key).
	/// </remarks>
	public class CryKeyFile : IDisposable
	{
		private static readonly byte[] MAGIC = Encoding.ASCII.GetBytes("GKEY");

		private CryKeyFileFormat m_nFormat = CryKeyFileFormat.Unknown;
		private string m_sPassword;
		private byte[] m_vbSealed;
		private List<CryKeyFileUserData> m_vUserDatas = new List<CryKeyFileUserData>();
		private List<CryKeyFileKeyInfo> m_vBankKeys = new List<CryKeyFileKeyInfo>();

		public CryKeyFileFormat Format
		{
			get { return m_nFormat; }
		}

		public List<CryKeyFileUserData> UserDatas
		{
			get { return m_vUserDatas; }
		}

		public List<CryKeyFileKeyInfo> BankKeys
		{
			get { return m_vBankKeys; }
		}

		/// <summary>
		/// Starts a new, empty key file.
		/// </summary>
		public void Create(CryKeyFileFormat nFormat, string sPassword)
		{
			m_nFormat = nFormat;
			m_sPassword = sPassword;
			m_vbSealed = null;
			m_vUserDatas.Clear();
			m_vBankKeys.Clear();
		}

		/// <summary>
		/// Reads the file and its format; the keys need Authenticate.
		/// </summary>
		public CryKeyFileResult Load(string sFileName)
		{
			if (!File.Exists(sFileName))
				return CryKeyFileResult.FileNotFound;
			byte[] vbFile = File.ReadAllBytes(sFileName);
			if (vbFile.Length == 0)
				return CryKeyFileResult.NoKeyMaterial;
			if (vbFile.Length <= MAGIC.Length + 1 || !new ReadOnlySpan<byte>(vbFile, 0, MAGIC.Length).SequenceEqual(MAGIC)
				|| !Enum.IsDefined(typeof(CryKeyFileFormat), (int)vbFile[MAGIC.Length]))
				return CryKeyFileResult.CorruptFile;

			m_nFormat = (CryKeyFileFormat)vbFile[MAGIC.Length];
			m_vbSealed = new byte[vbFile.Length - MAGIC.Length - 1];
			Buffer.BlockCopy(vbFile, MAGIC.Length + 1, m_vbSealed, 0, m_vbSealed.Length);
			return CryKeyFileResult.Success;
		}

		/// <summary>
		/// Opens the loaded file with the passphrase and reads users and bank keys.
		/// </summary>
		public CryKeyFileResult Authenticate(string sPassword)
		{
			if (m_vbSealed == null)
				return CryKeyFileResult.NoKeyMaterial;
			byte[] vbContent;
			try
			{
				vbContent = CrySimpleCrypt.Open(m_vbSealed, sPassword ?? "");
			}
			catch (CryptographicException)
			{
				return CryKeyFileResult.WrongPassword;
			}

			try
			{
				using (BinaryReader aReader = new BinaryReader(new MemoryStream(vbContent), Encoding.UTF8))
				{
					m_vUserDatas.Clear();
					m_vBankKeys.Clear();
					int nUserCount = aReader.ReadInt32();
					for (int n = 0; n < nUserCount; n++)
					{
						CryKeyFileUserData aUserData = new CryKeyFileUserData();
						aUserData.CountryCode = _ReadString(aReader);
						aUserData.BankCode = _ReadString(aReader);
						aUserData.BankName = _ReadString(aReader);
						aUserData.UserID = _ReadString(aReader);
						aUserData.CustID = _ReadString(aReader);
						aUserData.CommService = aReader.ReadByte();
						aUserData.CommAddress = _ReadString(aReader);
						aUserData.KeyStatus = aReader.ReadByte();
						_ReadKeys(aReader, aUserData.UserKeys);
						m_vUserDatas.Add(aUserData);
					}
					_ReadKeys(aReader, m_vBankKeys);
				}
			}
			catch (EndOfStreamException)
			{
				return CryKeyFileResult.CorruptFile;
			}
			m_sPassword = sPassword;
			return CryKeyFileResult.Success;
		}

		/// <summary>
		/// The passphrase that the next Save uses.
		/// </summary>
		public void ChangePassword(string sPassword)
		{
			m_sPassword = sPassword;
		}

		public void Save(string sFileName)
		{
			MemoryStream aContent = new MemoryStream();
			using (BinaryWriter aWriter = new BinaryWriter(aContent, Encoding.UTF8, true))
			{
				aWriter.Write(m_vUserDatas.Count);
				foreach (CryKeyFileUserData aUserData in m_vUserDatas)
				{
					_WriteString(aWriter, aUserData.CountryCode);
					_WriteString(aWriter, aUserData.BankCode);
					_WriteString(aWriter, aUserData.BankName);
					_WriteString(aWriter, aUserData.UserID);
					_WriteString(aWriter, aUserData.CustID);
					aWriter.Write(aUserData.CommService);
					_WriteString(aWriter, aUserData.CommAddress);
					aWriter.Write(aUserData.KeyStatus);
					_WriteKeys(aWriter, aUserData.UserKeys);
				}
				_WriteKeys(aWriter, m_vBankKeys);
			}

			m_vbSealed = CrySimpleCrypt.Seal(aContent.ToArray(), m_sPassword ?? "");
			using (FileStream aFile = File.Create(sFileName))
			{
				aFile.Write(MAGIC, 0, MAGIC.Length);
				aFile.WriteByte((byte)m_nFormat);
				aFile.Write(m_vbSealed, 0, m_vbSealed.Length);
			}
		}

		/// <summary>
		/// Forgets the passphrase and the keys.
		/// </summary>
		public void Dispose()
		{
			m_sPassword = null;
			m_vbSealed = null;
			m_vUserDatas.Clear();
			m_vBankKeys.Clear();
		}

		private static void _ReadKeys(BinaryReader aReader, List<CryKeyFileKeyInfo> vKeys)
		{
			int nCount = aReader.ReadInt32();
			for (int n = 0; n < nCount; n++)
			{
				CryKeyFileKeyInfo aKeyInfo = new CryKeyFileKeyInfo();
				aKeyInfo.KeyType = aReader.ReadInt32();
				aKeyInfo.KeyNumber = aReader.ReadInt32();
				aKeyInfo.KeyVersion = aReader.ReadInt32();
				aKeyInfo.KeyName = _ReadString(aReader);
				aKeyInfo.CountryCode = _ReadString(aReader);
				aKeyInfo.BankCode = _ReadString(aReader);
				if (aReader.ReadBoolean())
				{
					aKeyInfo.KeyRSA = new CryRSA(_ReadNumber(aReader), _ReadNumber(aReader), _ReadNumber(aReader), _ReadNumber(aReader), null);
				}
				vKeys.Add(aKeyInfo);
			}
		}

		private static void _WriteKeys(BinaryWriter aWriter, List<CryKeyFileKeyInfo> vKeys)
		{
			aWriter.Write(vKeys.Count);
			foreach (CryKeyFileKeyInfo aKeyInfo in vKeys)
			{
				aWriter.Write(aKeyInfo.KeyType);
				aWriter.Write(aKeyInfo.KeyNumber);
				aWriter.Write(aKeyInfo.KeyVersion);
				_WriteString(aWriter, aKeyInfo.KeyName);
				_WriteString(aWriter, aKeyInfo.CountryCode);
				_WriteString(aWriter, aKeyInfo.BankCode);
				CryRSA aRSA = aKeyInfo.KeyRSA;
				aWriter.Write(aRSA != null);
				if (aRSA != null)
				{
					_WriteNumber(aWriter, aRSA.PublicExponent);
					_WriteNumber(aWriter, aRSA.PrivateExponent);
					_WriteNumber(aWriter, aRSA.PublicModulus);
					_WriteNumber(aWriter, aRSA.PrivateModulus);
				}
			}
		}

		// A string or a number is preceded by a flag that tells whether it is there (not null).

		private static string _ReadString(BinaryReader aReader)
		{
			return aReader.ReadBoolean() ? aReader.ReadString() : null;
		}

		private static void _WriteString(BinaryWriter aWriter, string s)
		{
			aWriter.Write(s != null);
			if (s != null)
				aWriter.Write(s);
		}

		private static CryNN _ReadNumber(BinaryReader aReader)
		{
			if (!aReader.ReadBoolean())
				return null;
			byte[] vbNumber = aReader.ReadBytes(aReader.ReadInt32());
			return CryNN.Decode(vbNumber, 0, vbNumber.Length);
		}

		private static void _WriteNumber(BinaryWriter aWriter, CryNN aNumber)
		{
			aWriter.Write(aNumber != null);
			if (aNumber != null)
			{
				byte[] vbNumber = aNumber.Encode();
				aWriter.Write(vbNumber.Length);
				aWriter.Write(vbNumber);
			}
		}
	}
}
