using System;
using System.Security.Cryptography;

namespace Galvira.Util
{
	/// <summary>
	/// The app's running digest (SHA-256): HashCore adds bytes, HashFinal ends the digest and
	/// returns it. Used to seal Manifest.xml (see AppBase.AppXmlReader).
	/// </summary>
	public sealed class Hash
	{
		private IncrementalHash m_aHash;

		public Hash()
		{
			m_aHash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
		}

		public void HashCore(byte[] vbData)
		{
			m_aHash.AppendData(vbData);
		}

		public byte[] HashFinal()
		{
			return m_aHash.GetHashAndReset();
		}
	}
}
