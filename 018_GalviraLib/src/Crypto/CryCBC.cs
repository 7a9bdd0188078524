using System;

namespace Galvira.Crypto
{
	/// <summary>
	/// Cipher block chaining over another block cipher, starting from a zero initialization vector
	/// at each Initialize.
	/// </summary>
	public class CryCBC : CryBlockCipher
	{
		private CryBlockCipher m_aCipher;
		private bool m_fEncrypt;
		private byte[] m_vbChain;

		public CryCBC(CryBlockCipher aCipher)
		{
			m_aCipher = aCipher;
		}

		public override int BlockSize
		{
			get { return m_aCipher.BlockSize; }
		}

		public override int KeySize
		{
			get { return m_aCipher.KeySize; }
		}

		public override byte[] GenerateKey()
		{
			return m_aCipher.GenerateKey();
		}

		public override void Initialize(byte[] vbKey, bool fEncrypt)
		{
			m_aCipher.Initialize(vbKey, fEncrypt);
			m_fEncrypt = fEncrypt;
			m_vbChain = new byte[m_aCipher.BlockSize];
		}

		public override void CryptBlock(byte[] vbInput, int nInputOffset, byte[] vbOutput, int nOutputOffset)
		{
			int nBlockSize = m_vbChain.Length;
			byte[] vbBlock = new byte[nBlockSize];
			Buffer.BlockCopy(vbInput, nInputOffset, vbBlock, 0, nBlockSize);
			if (m_fEncrypt)
			{
				// The plain block is mixed with the previous cipher block before encrypting.
				for (int i = 0; i < nBlockSize; i++)
					vbBlock[i] ^= m_vbChain[i];
				m_aCipher.CryptBlock(vbBlock, 0, vbOutput, nOutputOffset);
				Buffer.BlockCopy(vbOutput, nOutputOffset, m_vbChain, 0, nBlockSize);
			}
			else
			{
				m_aCipher.CryptBlock(vbBlock, 0, vbOutput, nOutputOffset);
				for (int i = 0; i < nBlockSize; i++)
					vbOutput[nOutputOffset + i] ^= m_vbChain[i];
				m_vbChain = vbBlock;
			}
		}
	}
}
