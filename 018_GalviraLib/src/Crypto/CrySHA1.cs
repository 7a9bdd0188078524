using System;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	/// SHA-1 hash.
	/// </summary>
	public class CrySHA1 : CryDigest
	{
		private IncrementalHash m_aHash = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);

		public override void Initialize()
		{
			// GetHashAndReset leaves the hash empty for the next use.
			m_aHash.GetHashAndReset();
		}

		public override void HashCore(byte[] vbData, int nOffset, int nLength)
		{
			m_aHash.AppendData(vbData, nOffset, nLength);
		}

		public override byte[] HashFinal()
		{
			return m_aHash.GetHashAndReset();
		}
	}
}
