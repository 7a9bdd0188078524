using System.Security.Cryptography;
using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>
	/// Creates the hash algorithm for a FinTS hash code.
	/// </summary>
	public sealed class FinHashAlgorithmFactory
	{
		/// <summary>
		/// Returns null for a hash without a case, so callers must check the result.
		/// </summary>
		public static IFinHashAlgorithm CreateHashAlgorithm(FinHash nHash)
		{
			switch (nHash)
			{
				case FinHash.Sha1:
					return new FinHashAlgorithm(HashAlgorithmName.SHA1, false);
				case FinHash.Sha256:
					return new FinHashAlgorithm(HashAlgorithmName.SHA256, false);
				case FinHash.Sha384:
					return new FinHashAlgorithm(HashAlgorithmName.SHA384, false);
				case FinHash.Sha512:
					return new FinHashAlgorithm(HashAlgorithmName.SHA512, false);
				case FinHash.Sha256Sha256:
					return new FinHashAlgorithm(HashAlgorithmName.SHA256, true);
				case FinHash.RipeMD160:
					return new FinHashRipeMD160();
			}
			return null;
		}

		/// <summary>
		/// SHA family; with fTwice the hash is hashed once more (SHA-256/SHA-256).
		/// </summary>
		private sealed class FinHashAlgorithm : IFinHashAlgorithm
		{
			public FinHashAlgorithm(HashAlgorithmName nName, bool fTwice)
			{
				m_nName = nName;
				m_fTwice = fTwice;
			}

			public void Initialise()
			{
				m_aHash = IncrementalHash.CreateHash(m_nName);
			}

			public void Hash(FinByteBuffer aDataBuffer)
			{
				m_aHash.AppendData(aDataBuffer.Bytes, aDataBuffer.Offset, aDataBuffer.Length);
			}

			public byte[] Finalise()
			{
				byte[] vbHash = m_aHash.GetHashAndReset();
				if (m_fTwice)
				{
					m_aHash.AppendData(vbHash);
					vbHash = m_aHash.GetHashAndReset();
				}
				return vbHash;
			}

			private HashAlgorithmName m_nName;
			private bool m_fTwice;
			private IncrementalHash m_aHash;
		}

		private sealed class FinHashRipeMD160 : IFinHashAlgorithm
		{
			public void Initialise()
			{
				m_aDigest = new CryRipeMD160();
				m_aDigest.Initialize();
			}

			public void Hash(FinByteBuffer aDataBuffer)
			{
				m_aDigest.HashCore(aDataBuffer.Bytes, aDataBuffer.Offset, aDataBuffer.Length);
			}

			public byte[] Finalise()
			{
				return m_aDigest.HashFinal();
			}

			private CryRipeMD160 m_aDigest;
		}
	}
}
