using System;
using System.Security.Cryptography;

namespace Galvira.Util
{
	/// <summary>
	/// Running message digest (SHA-256): data is fed in with HashCore, and HashFinal ends the
	/// digest and returns it. AppXmlReader seals Manifest.xml with it.
	/// </summary>
	internal sealed class Hash
	{
		private IncrementalHash m_aHash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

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
