using System;
using System.IO;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	/// Padding of the last block for CryMDC2.
	/// </summary>
	public enum CryHashPadType
	{
		/// <summary>
		/// A last block shorter than 8 bytes is filled up with zero bytes; a message that fills its
		/// last block gets no padding.
		/// </summary>
		MNextRightShiftedLeftIterated = 0,
	}

	/// <summary>
	/// MDC-2 hash (ISO/IEC 10118-2) built on DES: 16 bytes, used to derive the key of SIZ key files.
	/// </summary>
	public class CryMDC2 : CryDigest
	{
		private MemoryStream m_aData = new MemoryStream();

		public CryMDC2(CryHashPadType nPadType)
		{
		}

		public override void Initialize()
		{
			m_aData.SetLength(0);
		}

		public override void HashCore(byte[] vbData, int nOffset, int nLength)
		{
			m_aData.Write(vbData, nOffset, nLength);
		}

		public override byte[] HashFinal()
		{
			byte[] vbData = m_aData.ToArray();
			m_aData.SetLength(0);

			// Pad the last block with zeros.
			int nLength = (vbData.Length + 7) & ~7;
			Array.Resize(ref vbData, nLength);

			byte[] vbA = { 0x52, 0x52, 0x52, 0x52, 0x52, 0x52, 0x52, 0x52 };
			byte[] vbB = { 0x25, 0x25, 0x25, 0x25, 0x25, 0x25, 0x25, 0x25 };
			using (DES aDES = DES.Create())
			{
				byte[] vbBlock = new byte[8];
				for (int nOffset = 0; nOffset < nLength; nOffset += 8)
				{
					Buffer.BlockCopy(vbData, nOffset, vbBlock, 0, 8);
					// The second and third bit of the first key byte are fixed, which keeps both
					// keys apart and off the weak DES keys.
					vbA[0] = (byte)((vbA[0] & 0x9f) | 0x40);
					vbB[0] = (byte)((vbB[0] & 0x9f) | 0x20);
					aDES.Key = vbA;
					byte[] vbV = aDES.EncryptEcb(vbBlock, PaddingMode.None);
					aDES.Key = vbB;
					byte[] vbW = aDES.EncryptEcb(vbBlock, PaddingMode.None);
					for (int i = 0; i < 8; i++)
					{
						vbV[i] ^= vbBlock[i];
						vbW[i] ^= vbBlock[i];
					}
					// The left halves stay, the right halves swap.
					Buffer.BlockCopy(vbV, 0, vbA, 0, 4);
					Buffer.BlockCopy(vbW, 4, vbA, 4, 4);
					Buffer.BlockCopy(vbW, 0, vbB, 0, 4);
					Buffer.BlockCopy(vbV, 4, vbB, 4, 4);
				}
			}

			byte[] vbHash = new byte[16];
			Buffer.BlockCopy(vbA, 0, vbHash, 0, 8);
			Buffer.BlockCopy(vbB, 0, vbHash, 8, 8);
			return vbHash;
		}
	}
}
