using System;
using Org.BouncyCastle.Crypto.Digests;

namespace Galvira.Crypto
{
	/// <summary>
	/// RIPEMD-160 hash (20 bytes), as FinTS RDH signatures and key files use it. .NET has none,
	/// so the digest of BouncyCastle does the work.
	/// </summary>
	public class CryRipeMD160 : CryDigest
	{
		private RipeMD160Digest m_aDigest = new RipeMD160Digest();

		public override void Initialize()
		{
			m_aDigest.Reset();
		}

		public override void HashCore(byte[] vbData, int nOffset, int nLength)
		{
			m_aDigest.BlockUpdate(vbData, nOffset, nLength);
		}

		public override byte[] HashFinal()
		{
			byte[] vbHash = new byte[m_aDigest.GetDigestSize()];
			// DoFinal also resets the digest.
			m_aDigest.DoFinal(vbHash, 0);
			return vbHash;
		}
	}
}
