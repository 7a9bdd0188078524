// Stand-in for the Android platform: javax.crypto.Cipher (AES) done by .NET's Aes.
using System;
using System.Security.Cryptography;
using Java.Security;
using Java.Security.Spec;

namespace Javax.Crypto
{
	public interface ISecretKey : IKey { }

	public enum CipherMode { EncryptMode = 1, DecryptMode = 2 }

	public class Cipher : Java.Lang.Object
	{
		readonly System.Security.Cryptography.CipherMode m_nMode;
		readonly PaddingMode m_nPadding;
		byte[] m_vbKey;
		byte[] m_vbIV;
		CipherMode m_nOp;

		Cipher(System.Security.Cryptography.CipherMode nMode, PaddingMode nPadding) { m_nMode = nMode; m_nPadding = nPadding; }

		// "AES/CBC/NoPadding", "AES/CBC/PKCS7Padding", "AES/ECB/PKCS5Padding", ...
		public static Cipher GetInstance(string sTransformation)
		{
			string[] vs = sTransformation.Split('/');
			if (!vs[0].Equals("AES", StringComparison.OrdinalIgnoreCase))
				throw new NoSuchAlgorithmException(sTransformation);
			var nMode = vs.Length > 1 && vs[1].Equals("ECB", StringComparison.OrdinalIgnoreCase) ? System.Security.Cryptography.CipherMode.ECB : System.Security.Cryptography.CipherMode.CBC;
			var nPadding = vs.Length > 2 && vs[2].Equals("NoPadding", StringComparison.OrdinalIgnoreCase) ? PaddingMode.None : PaddingMode.PKCS7;
			return new Cipher(nMode, nPadding);
		}

		public void Init(CipherMode nOp, IKey aKey) => Init(nOp, aKey, null);

		public void Init(CipherMode nOp, IKey aKey, IAlgorithmParameterSpec aParams)
		{
			m_nOp = nOp;
			m_vbKey = aKey.GetEncoded();
			m_vbIV = (aParams as Spec.IvParameterSpec)?.GetIV();
			if (m_vbIV == null && m_nMode == System.Security.Cryptography.CipherMode.CBC)
			{
				if (nOp == CipherMode.DecryptMode)
					throw new InvalidKeyException("IV required when decrypting");
				m_vbIV = RandomNumberGenerator.GetBytes(16);
			}
		}

		public byte[] GetIV() => m_vbIV == null ? null : (byte[])m_vbIV.Clone();

		public byte[] DoFinal(byte[] vbInput)
		{
			using var aAes = Aes.Create();
			aAes.Key = m_vbKey;
			if (m_nMode == System.Security.Cryptography.CipherMode.ECB)
				return m_nOp == CipherMode.EncryptMode ? aAes.EncryptEcb(vbInput, m_nPadding) : aAes.DecryptEcb(vbInput, m_nPadding);
			return m_nOp == CipherMode.EncryptMode ? aAes.EncryptCbc(vbInput, m_vbIV, m_nPadding) : aAes.DecryptCbc(vbInput, m_vbIV, m_nPadding);
		}
	}

	public class NoSuchAlgorithmException : GeneralSecurityException
	{
		public NoSuchAlgorithmException(string sMessage) : base(sMessage) { }
	}

	public class InvalidKeyException : GeneralSecurityException
	{
		public InvalidKeyException(string sMessage) : base(sMessage) { }
	}

	namespace Spec
	{
		public class IvParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
		{
			readonly byte[] m_vbIV;
			public IvParameterSpec(byte[] vbIV) { m_vbIV = (byte[])vbIV.Clone(); }
			public byte[] GetIV() => (byte[])m_vbIV.Clone();
		}

		public class SecretKeySpec : Java.Lang.Object, ISecretKey, IKeySpec
		{
			readonly byte[] m_vbKey;
			public SecretKeySpec(byte[] vbKey, string sAlgorithm) { m_vbKey = (byte[])vbKey.Clone(); Algorithm = sAlgorithm; }
			public string Algorithm { get; }
			public byte[] GetEncoded() => (byte[])m_vbKey.Clone();
		}
	}
}
