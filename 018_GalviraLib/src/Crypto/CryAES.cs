using System;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	/// AES, one block of 16 bytes at a time (ECB); CryCBC chains the blocks.
	/// </summary>
	public class CryAES : CrySymmetricBlockCipher
	{
		/// <summary>
		/// nKeySize is the key length in bytes: 16, 24 or 32.
		/// </summary>
		public CryAES(int nKeySize)
			: base(Aes.Create(), CipherMode.ECB, nKeySize)
		{
		}
	}
}
