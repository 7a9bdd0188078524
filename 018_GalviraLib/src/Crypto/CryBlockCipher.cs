using System;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	/// Common base of the block ciphers: Initialize with a key and the direction, then CryptBlock
	/// one block after the other.
	/// </summary>
	public abstract class CryBlockCipher
	{
		/// <summary>
		/// Block length in bytes.
		/// </summary>
		public abstract int BlockSize { get; }

		/// <summary>
		/// Key length in bytes.
		/// </summary>
		public abstract int KeySize { get; }

		/// <summary>
		/// Sets the key and the direction (true to encrypt, false to decrypt) and starts over.
		/// </summary>
		public abstract void Initialize(byte[] vbKey, bool fEncrypt);

		/// <summary>
		/// En- or decrypts one block from vbInput at nInputOffset into vbOutput at nOutputOffset;
		/// both may be the same place.
		/// </summary>
		public abstract void CryptBlock(byte[] vbInput, int nInputOffset, byte[] vbOutput, int nOutputOffset);

		/// <summary>
		/// A new random key of KeySize bytes.
		/// </summary>
		public virtual byte[] GenerateKey()
		{
			return RandomNumberGenerator.GetBytes(KeySize);
		}
	}

	/// <summary>
	/// A block cipher of .NET run block by block through its ICryptoTransform.
	/// </summary>
	public abstract class CrySymmetricBlockCipher : CryBlockCipher
	{
		private SymmetricAlgorithm m_aAlgorithm;
		private ICryptoTransform m_aTransform;
		private int m_nKeySize;

		protected CrySymmetricBlockCipher(SymmetricAlgorithm aAlgorithm, CipherMode nMode, int nKeySize)
		{
			m_aAlgorithm = aAlgorithm;
			m_aAlgorithm.Mode = nMode;
			m_aAlgorithm.Padding = PaddingMode.None;
			m_nKeySize = nKeySize;
		}

		public override int BlockSize
		{
			get { return m_aAlgorithm.BlockSize / 8; }
		}

		public override int KeySize
		{
			get { return m_nKeySize; }
		}

		protected SymmetricAlgorithm Algorithm
		{
			get { return m_aAlgorithm; }
		}

		public override void Initialize(byte[] vbKey, bool fEncrypt)
		{
			if (m_aTransform != null)
				m_aTransform.Dispose();
			m_aAlgorithm.Key = vbKey;
			m_aTransform = fEncrypt ? m_aAlgorithm.CreateEncryptor() : m_aAlgorithm.CreateDecryptor();
		}

		public override void CryptBlock(byte[] vbInput, int nInputOffset, byte[] vbOutput, int nOutputOffset)
		{
			int nBlockSize = BlockSize;
			// A copy of the input lets input and output share the buffer.
			byte[] vbBlock = new byte[nBlockSize];
			Buffer.BlockCopy(vbInput, nInputOffset, vbBlock, 0, nBlockSize);
			m_aTransform.TransformBlock(vbBlock, 0, nBlockSize, vbOutput, nOutputOffset);
		}
	}
}
