using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using Galvira.Crypto;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace Galvira.FinTS
{
	/// <summary>
	/// An RSA key of the RDH/RAH security procedures: the key itself, its name (country code,
	/// bank code, user ID, type, number, version) and its state. Signs, verifies, encrypts and
	/// decrypts with the operation modes of FinTS; the padding schemes come from BouncyCastle.
	/// </summary>
	public class FinSecureKey
	{
		/// <summary>
		/// Creates a key from its modulus and, for a private key, its private exponent; the
		/// public exponent is 65537.
		/// </summary>
		public FinSecureKey(byte[] vbModulus, byte[] vbPrivateExponent)
			: this(new CryRSA(new CryNN(PUBLICEXPONENT), (vbPrivateExponent != null) ? CryNN.Decode(vbPrivateExponent, 0, vbPrivateExponent.Length) : null,
				CryNN.Decode(vbModulus, 0, vbModulus.Length), null, null))
		{
		}

		public FinSecureKey(CryRSA aRSA)
		{
			m_aRSA = aRSA;
		}

		#region Key name and state

		public FinSecureKeyType KeyType
		{
			get { return m_nKeyType; }
			set { m_nKeyType = value; }
		}

		public FinSecureKeyState KeyState
		{
			get { return m_nKeyState; }
			set { m_nKeyState = value; }
		}

		public int KeyNumber
		{
			get { return m_nKeyNumber; }
			set { m_nKeyNumber = value; }
		}

		public int KeyVersion
		{
			get { return m_nKeyVersion; }
			set { m_nKeyVersion = value; }
		}

		public int KeyID
		{
			get { return m_nKeyID; }
			set { m_nKeyID = value; }
		}

		public string CountryCode
		{
			get { return m_sCountryCode; }
			set { m_sCountryCode = value; }
		}

		public string BankCode
		{
			get { return m_sBankCode; }
			set { m_sBankCode = value; }
		}

		public string UserID
		{
			get { return m_sUserID; }
			set { m_sUserID = value; }
		}

		/// <summary>
		/// The key type as written in the key name: "S" signing (authentication), "D" digital
		/// signature, "V" ciphering.
		/// </summary>
		public string KeyTypeLetter
		{
			get
			{
				switch (m_nKeyType)
				{
					case FinSecureKeyType.UserSignatureKey:
						return "D";
					case FinSecureKeyType.UserCipheringKey:
					case FinSecureKeyType.BankCipheringKey:
						return "V";
					default:
						return "S";
				}
			}
		}

		/// <summary>
		/// Card ID of a chip card key; key files have none.
		/// </summary>
		public byte[] CID
		{
			get { return null; }
		}

		/// <summary>
		/// Signature counter of a chip card key, -1 for key files (the contact counts).
		/// </summary>
		public long SignatureID
		{
			get { return -1; }
		}

		public int CertificateType
		{
			get { return m_nCertificateType; }
		}

		public byte[] Certificate
		{
			get { return m_vbCertificate; }
		}

		#endregion
		#region RSA

		public CryRSA RSA
		{
			get { return m_aRSA; }
		}

		public bool IsRSA
		{
			get { return m_aRSA != null; }
		}

		public bool IsPrivateRSA
		{
			get { return m_aRSA.IsPrivate; }
		}

		/// <summary>
		/// Length of the modulus in bytes.
		/// </summary>
		public int KeyLength
		{
			get { return GetPublicModulus().Length; }
		}

		public byte[] GetPublicModulus()
		{
			return m_aRSA.PublicModulus.Encode();
		}

		public byte[] GetPublicExponent()
		{
			return m_aRSA.PublicExponent.Encode();
		}

		/// <summary>
		/// Hash of the public key as printed on the INI letter: exponent and modulus, each
		/// left-padded with zeros to the key length (at least 128 bytes).
		/// </summary>
		public byte[] ComputeFingerprint(FinHash nHash)
		{
			int nLength = Math.Max(KeyLength, 128);
			IFinHashAlgorithm aHash = FinHashAlgorithmFactory.CreateHashAlgorithm(nHash);
			aHash.Initialise();
			aHash.Hash(new FinByteBuffer(_Pad(GetPublicExponent(), nLength)));
			aHash.Hash(new FinByteBuffer(_Pad(GetPublicModulus(), nLength)));
			return aHash.Finalise();
		}

		/// <summary>
		/// Signs a hash: ISO 9796-1, PKCS #1 v1.5 or PSS (SHA-256, salt of 32 bytes).
		/// </summary>
		public byte[] SignHash(FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			switch (nOpMode)
			{
				case FinOperationMode.ISO9796_1:
					return _Process(new ISO9796d1Encoding(new RsaEngine()), true, true, vbHash);
				case FinOperationMode.PKCS1:
					return _Process(new Pkcs1Encoding(new RsaEngine()), true, true, _DigestInfo(nHash, vbHash));
				case FinOperationMode.PSS:
				{
					ISigner aSigner = PssSigner.CreateRawSigner(new RsaEngine(), new Sha256Digest());
					aSigner.Init(true, _KeyParameters(true));
					aSigner.BlockUpdate(vbHash, 0, vbHash.Length);
					return aSigner.GenerateSignature();
				}
			}
			throw new NotSupportedException("Signature operation mode " + nOpMode + " is not supported.");
		}

		public bool Verify(FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature)
		{
			try
			{
				switch (nOpMode)
				{
					case FinOperationMode.ISO9796_1:
						return CryUtil.CompareBytes(_Process(new ISO9796d1Encoding(new RsaEngine()), false, false, vbSignature), vbHash);
					case FinOperationMode.PKCS1:
						return CryUtil.CompareBytes(_Process(new Pkcs1Encoding(new RsaEngine()), false, false, vbSignature), _DigestInfo(nHash, vbHash));
					case FinOperationMode.PSS:
					{
						ISigner aSigner = PssSigner.CreateRawSigner(new RsaEngine(), new Sha256Digest());
						aSigner.Init(false, _KeyParameters(false));
						aSigner.BlockUpdate(vbHash, 0, vbHash.Length);
						return aSigner.VerifySignature(vbSignature);
					}
				}
			}
			catch (InvalidCipherTextException)
			{
				return false;
			}
			throw new NotSupportedException("Signature operation mode " + nOpMode + " is not supported.");
		}

		/// <summary>
		/// Encrypts (a session key) with the public key: zeros to the left (ZeroPad) or PKCS #1.
		/// </summary>
		public byte[] Encrypt(FinOperationMode nOpMode, byte[] vbData)
		{
			if (nOpMode == FinOperationMode.PKCS1)
				return _Process(new Pkcs1Encoding(new RsaEngine()), true, false, vbData);
			return m_aRSA.PublicCrypt(_Pad(vbData, KeyLength));
		}

		public byte[] Decrypt(FinOperationMode nOpMode, byte[] vbData)
		{
			if (nOpMode == FinOperationMode.PKCS1)
				return _Process(new Pkcs1Encoding(new RsaEngine()), false, true, vbData);
			return m_aRSA.PrivateCrypt(vbData);
		}

		#endregion
		#region Key exchange segments and storage

		/// <summary>
		/// Reads a bank key from HIISA (public key of the bank): key name, public key and the
		/// optional certificate. Returns null if the key is incomplete.
		/// </summary>
		public static FinSecureKey ParseHIISA(FinSegment aHIISA)
		{
			int p = (aHIISA.Version >= 3) ? 5 : 4;
			FinByteBuffer aModulus = aHIISA.GetBinaryElement(p + 1, 4);
			FinByteBuffer aExponent = aHIISA.GetBinaryElement(p + 1, 6);
			if (aModulus == null || aExponent == null)
				return null;
			FinSecureKey aKey = _FromPublicKey(aModulus.ToArray(), aExponent.ToArray());
			aKey._ReadKeyName(aHIISA, p);
			string sLetter = aHIISA.GetStringElement(p, 4);
			if (sLetter == "V")
				aKey.KeyType = FinSecureKeyType.BankCipheringKey;
			else if (sLetter == "S" || sLetter == "D")
				aKey.KeyType = FinSecureKeyType.BankAuthenticationKey;
			else
				return null;
			FinByteBuffer aCertificate = aHIISA.GetBinaryElement(p + 2, 2);
			if (aCertificate != null)
			{
				aKey.m_nCertificateType = aHIISA.GetIntegerElement(p + 2, 1);
				aKey.m_vbCertificate = aCertificate.ToArray();
			}
			return aKey;
		}

		/// <summary>
		/// Writes the public key with its name, type and state as an INKEY segment, the form in
		/// which a contact stores bank keys.
		/// </summary>
		public FinSegment GenerateINKEY(FinOperationMode nOpMode)
		{
			FinSegment aINKEY = new FinSegment("INKEY", 1);
			aINKEY.SetStringElement(2, 1, m_sCountryCode);
			aINKEY.SetStringElement(2, 2, m_sBankCode);
			aINKEY.SetStringElement(2, 3, m_sUserID);
			aINKEY.SetStringElement(2, 4, KeyTypeLetter);
			aINKEY.SetIntegerElement(2, 5, m_nKeyNumber);
			aINKEY.SetIntegerElement(2, 6, m_nKeyVersion);
			aINKEY.SetIntegerElement(3, 1, (int)m_nKeyType);
			aINKEY.SetIntegerElement(3, 2, (int)m_nKeyState);
			aINKEY.SetIntegerElement(4, 1, (int)nOpMode);
			aINKEY.SetBinaryElement(4, 2, GetPublicModulus());
			aINKEY.SetBinaryElement(4, 3, GetPublicExponent());
			if (m_vbCertificate != null)
			{
				aINKEY.SetIntegerElement(5, 1, m_nCertificateType);
				aINKEY.SetBinaryElement(5, 2, m_vbCertificate);
			}
			return aINKEY;
		}

		public static FinSecureKey ParseINKEY(FinSegment aINKEY)
		{
			FinSecureKey aKey = _FromPublicKey(aINKEY.GetBinaryElement(4, 2).ToArray(), aINKEY.GetBinaryElement(4, 3).ToArray());
			aKey._ReadKeyName(aINKEY, 2);
			aKey.m_nKeyType = (FinSecureKeyType)aINKEY.GetIntegerElement(3, 1);
			aKey.m_nKeyState = (FinSecureKeyState)aINKEY.GetIntegerElement(3, 2);
			FinByteBuffer aCertificate = aINKEY.GetBinaryElement(5, 2);
			if (aCertificate != null)
			{
				aKey.m_nCertificateType = aINKEY.GetIntegerElement(5, 1);
				aKey.m_vbCertificate = aCertificate.ToArray();
			}
			return aKey;
		}

		/// <summary>
		/// Generates a new private key with a modulus of nKeyLength bytes.
		/// </summary>
		public static FinSecureKey Generate(int nKeyLength)
		{
			using (System.Security.Cryptography.RSA aRSA = System.Security.Cryptography.RSA.Create(nKeyLength * 8))
			{
				RSAParameters aParams = aRSA.ExportParameters(true);
				return new FinSecureKey(new CryRSA(_NN(aParams.Exponent), _NN(aParams.D), _NN(aParams.Modulus), null,
					new CryNN[] { _NN(aParams.P), _NN(aParams.Q) }));
			}
		}

		/// <summary>
		/// All of the key, private part included, as bytes; the length is a multiple of 16 so
		/// that the blob can be enciphered block by block.
		/// </summary>
		public byte[] ExportKeyBlob()
		{
			MemoryStream aStream = new MemoryStream();
			BinaryWriter aWriter = new BinaryWriter(aStream);
			aWriter.Write((int)m_nKeyType);
			aWriter.Write((int)m_nKeyState);
			aWriter.Write(m_nKeyNumber);
			aWriter.Write(m_nKeyVersion);
			aWriter.Write(m_nKeyID);
			aWriter.Write(m_sCountryCode ?? "");
			aWriter.Write(m_sBankCode ?? "");
			aWriter.Write(m_sUserID ?? "");
			_WriteBytes(aWriter, GetPublicExponent());
			_WriteBytes(aWriter, GetPublicModulus());
			_WriteBytes(aWriter, m_aRSA.IsPrivate ? m_aRSA.PrivateExponent.Encode() : null);
			aWriter.Flush();
			aStream.SetLength((aStream.Length + 15) & ~15L);
			return aStream.ToArray();
		}

		public static FinSecureKey ImportKeyBlob(byte[] vbBlob)
		{
			BinaryReader aReader = new BinaryReader(new MemoryStream(vbBlob));
			FinSecureKeyType nKeyType = (FinSecureKeyType)aReader.ReadInt32();
			FinSecureKeyState nKeyState = (FinSecureKeyState)aReader.ReadInt32();
			int nKeyNumber = aReader.ReadInt32();
			int nKeyVersion = aReader.ReadInt32();
			int nKeyID = aReader.ReadInt32();
			string sCountryCode = aReader.ReadString();
			string sBankCode = aReader.ReadString();
			string sUserID = aReader.ReadString();
			byte[] vbExponent = _ReadBytes(aReader);
			byte[] vbModulus = _ReadBytes(aReader);
			byte[] vbPrivateExponent = _ReadBytes(aReader);
			FinSecureKey aKey = new FinSecureKey(new CryRSA(_NN(vbExponent), _NN(vbPrivateExponent), _NN(vbModulus), null, null));
			aKey.m_nKeyType = nKeyType;
			aKey.m_nKeyState = nKeyState;
			aKey.m_nKeyNumber = nKeyNumber;
			aKey.m_nKeyVersion = nKeyVersion;
			aKey.m_nKeyID = nKeyID;
			aKey.m_sCountryCode = (sCountryCode == "") ? null : sCountryCode;
			aKey.m_sBankCode = (sBankCode == "") ? null : sBankCode;
			aKey.m_sUserID = (sUserID == "") ? null : sUserID;
			return aKey;
		}

		#endregion
		#region Implementation

		private static FinSecureKey _FromPublicKey(byte[] vbModulus, byte[] vbExponent)
		{
			return new FinSecureKey(new CryRSA(_NN(vbExponent), null, _NN(vbModulus), null, null));
		}

		private void _ReadKeyName(FinSegment aSegment, int nDEG)
		{
			m_sCountryCode = aSegment.GetStringElement(nDEG, 1);
			m_sBankCode = aSegment.GetStringElement(nDEG, 2);
			m_sUserID = aSegment.GetStringElement(nDEG, 3);
			m_nKeyNumber = aSegment.GetIntegerElement(nDEG, 5);
			m_nKeyVersion = aSegment.GetIntegerElement(nDEG, 6);
		}

		private static CryNN _NN(byte[] vb)
		{
			return (vb == null) ? null : CryNN.Decode(vb, 0, vb.Length);
		}

		private static void _WriteBytes(BinaryWriter aWriter, byte[] vb)
		{
			aWriter.Write((vb == null) ? -1 : vb.Length);
			if (vb != null)
				aWriter.Write(vb);
		}

		private static byte[] _ReadBytes(BinaryReader aReader)
		{
			int nLength = aReader.ReadInt32();
			return (nLength < 0) ? null : aReader.ReadBytes(nLength);
		}

		private static byte[] _Pad(byte[] vb, int nLength)
		{
			if (vb.Length >= nLength)
				return vb;
			byte[] vbPadded = new byte[nLength];
			Buffer.BlockCopy(vb, 0, vbPadded, nLength - vb.Length, vb.Length);
			return vbPadded;
		}

		private RsaKeyParameters _KeyParameters(bool fPrivate)
		{
			CryNN aExponent = fPrivate ? m_aRSA.PrivateExponent : m_aRSA.PublicExponent;
			CryNN aModulus = fPrivate ? m_aRSA.PrivateModulus : m_aRSA.PublicModulus;
			return new RsaKeyParameters(fPrivate, new Org.BouncyCastle.Math.BigInteger(1, aModulus.Encode()),
				new Org.BouncyCastle.Math.BigInteger(1, aExponent.Encode()));
		}

		private byte[] _Process(IAsymmetricBlockCipher aCipher, bool fEncrypt, bool fPrivate, byte[] vbData)
		{
			aCipher.Init(fEncrypt, _KeyParameters(fPrivate));
			return aCipher.ProcessBlock(vbData, 0, vbData.Length);
		}

		/// <summary>
		/// DER encoded DigestInfo of a hash, as signed with PKCS #1 v1.5.
		/// </summary>
		private static byte[] _DigestInfo(FinHash nHash, byte[] vbHash)
		{
			string sOid;
			switch (nHash)
			{
				case FinHash.Sha1:       sOid = "1.3.14.3.2.26"; break;
				case FinHash.RipeMD160:  sOid = "1.3.36.3.2.1"; break;
				case FinHash.Sha384:     sOid = "2.16.840.1.101.3.4.2.2"; break;
				case FinHash.Sha512:     sOid = "2.16.840.1.101.3.4.2.3"; break;
				default:                 sOid = "2.16.840.1.101.3.4.2.1"; break;
			}
			return new DigestInfo(new AlgorithmIdentifier(new DerObjectIdentifier(sOid), DerNull.Instance), vbHash).GetDerEncoded();
		}

		private static readonly BigInteger PUBLICEXPONENT = 65537;

		private CryRSA m_aRSA;
		private FinSecureKeyType m_nKeyType;
		private FinSecureKeyState m_nKeyState;
		private int m_nKeyNumber;
		private int m_nKeyVersion;
		private int m_nKeyID;
		private string m_sCountryCode;
		private string m_sBankCode;
		private string m_sUserID;
		private int m_nCertificateType;
		private byte[] m_vbCertificate;

		#endregion
	}
}
