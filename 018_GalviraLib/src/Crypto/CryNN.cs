using System;
using System.Numerics;

namespace Galvira.Crypto
{
	/// <summary>
	/// A big natural number, as RSA keys are made of; read from and written to unsigned big-endian
	/// bytes.
	/// </summary>
	public class CryNN
	{
		private BigInteger m_nValue;

		public CryNN(BigInteger nValue)
		{
			m_nValue = nValue;
		}

		public BigInteger Value
		{
			get { return m_nValue; }
		}

		/// <summary>
		/// The number held in nLength bytes of vbData from nOffset, most significant byte first.
		/// </summary>
		public static CryNN Decode(byte[] vbData, int nOffset, int nLength)
		{
			return new CryNN(new BigInteger(new ReadOnlySpan<byte>(vbData, nOffset, nLength), true, true));
		}

		/// <summary>
		/// The number in as few bytes as it needs, most significant byte first.
		/// </summary>
		public byte[] Encode()
		{
			return m_nValue.ToByteArray(true, true);
		}
	}
}
