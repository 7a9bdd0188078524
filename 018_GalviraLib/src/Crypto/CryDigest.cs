using System;

namespace Galvira.Crypto
{
	/// <summary>
	/// Common base of the hash classes: Initialize, then HashCore as often as needed, then HashFinal.
	/// A new instance is already initialized.
	/// </summary>
	public abstract class CryDigest
	{
		/// <summary>
		/// Starts a new hash; what was hashed before is dropped.
		/// </summary>
		public abstract void Initialize();

		/// <summary>
		/// Adds nLength bytes of vbData from nOffset to the hash.
		/// </summary>
		public abstract void HashCore(byte[] vbData, int nOffset, int nLength);

		/// <summary>
		/// Finishes the hash and returns it; the instance then starts a new hash.
		/// </summary>
		public abstract byte[] HashFinal();

		public void HashCore(byte[] vbData)
		{
			HashCore(vbData, 0, vbData.Length);
		}

		/// <summary>
		/// Hash of vbData alone.
		/// </summary>
		public byte[] Hash(byte[] vbData)
		{
			Initialize();
			HashCore(vbData);
			return HashFinal();
		}
	}
}
