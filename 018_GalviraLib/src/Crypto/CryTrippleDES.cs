using System;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	/// Triple DES in CBC mode with 8-byte blocks, the initialization vector zero unless one is
	/// given, as FinTS encrypts with two-key Triple DES.
	/// </summary>
	public class CryTrippleDES : CrySymmetricBlockCipher
	{
		/// <summary>
		/// nKeySize is the key length in bytes: 16 (two keys) or 24 (three keys).
		/// </summary>
		public CryTrippleDES(int nKeySize)
			: this(nKeySize, new byte[8])
		{
		}

		public CryTrippleDES(int nKeySize, byte[] vbIV)
			: base(TripleDES.Create(), CipherMode.CBC, nKeySize)
		{
			Algorithm.IV = vbIV;
		}

		public override byte[] GenerateKey()
		{
			byte[] vbKey = base.GenerateKey();
			MakeOddParity(vbKey);
			return vbKey;
		}

		/// <summary>
		/// True if every byte of the key has an odd number of bits set, as DES keys should.
		/// </summary>
		public static bool IsOddParity(byte[] vbKey)
		{
			foreach (byte b in vbKey)
			{
				if ((CryUtil.PopCount(b) & 1) == 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the lowest bit of each key byte so that the byte has odd parity.
		/// </summary>
		public static void MakeOddParity(byte[] vbKey)
		{
			for (int i = 0; i < vbKey.Length; i++)
			{
				if ((CryUtil.PopCount(vbKey[i] & 0xfe) & 1) == 0)
					vbKey[i] = (byte)(vbKey[i] | 1);
				else
					vbKey[i] = (byte)(vbKey[i] & 0xfe);
			}
		}
	}
}
