using System;
using System.Numerics;

namespace Galvira.Crypto
{
	/// <summary>
	/// An RSA key: the public part (exponent and modulus) and, for a private key, the private
	/// exponent and its modulus. The operations are the plain RSA ones; padding is the caller's.
	/// </summary>
	public class CryRSA
	{
		private CryNN m_aPublicExponent;
		private CryNN m_aPrivateExponent;
		private CryNN m_aPublicModulus;
		private CryNN m_aPrivateModulus;

		/// <summary>
		/// The private parts are null for a public key. vPrimes, the prime factors of the modulus,
		/// may be null: the operations need only the exponents.
		/// </summary>
		public CryRSA(CryNN aPublicExponent, CryNN aPrivateExponent, CryNN aPublicModulus, CryNN aPrivateModulus, CryNN[] vPrimes)
		{
			m_aPublicExponent = aPublicExponent;
			m_aPrivateExponent = aPrivateExponent;
			m_aPublicModulus = aPublicModulus;
			m_aPrivateModulus = aPrivateModulus ?? aPublicModulus;
		}

		public CryNN PublicExponent
		{
			get { return m_aPublicExponent; }
		}

		public CryNN PrivateExponent
		{
			get { return m_aPrivateExponent; }
		}

		public CryNN PublicModulus
		{
			get { return m_aPublicModulus; }
		}

		public CryNN PrivateModulus
		{
			get { return m_aPrivateModulus; }
		}

		public bool IsPrivate
		{
			get { return m_aPrivateExponent != null; }
		}

		/// <summary>
		/// vbData raised to the public exponent (encrypt, or verify a signature), as many bytes
		/// as the modulus has.
		/// </summary>
		public byte[] PublicCrypt(byte[] vbData)
		{
			return _Crypt(vbData, m_aPublicExponent, m_aPublicModulus);
		}

		/// <summary>
		/// vbData raised to the private exponent (decrypt, or sign).
		/// </summary>
		public byte[] PrivateCrypt(byte[] vbData)
		{
			return _Crypt(vbData, m_aPrivateExponent, m_aPrivateModulus);
		}

		private static byte[] _Crypt(byte[] vbData, CryNN aExponent, CryNN aModulus)
		{
			BigInteger nModulus = aModulus.Value;
			BigInteger nData = CryNN.Decode(vbData, 0, vbData.Length).Value;
			byte[] vbResult = BigInteger.ModPow(nData, aExponent.Value, nModulus).ToByteArray(true, true);

			// Leading zeros fill the result up to the length of the modulus.
			int nLength = (int)((nModulus.GetBitLength() + 7) / 8);
			byte[] vbOutput = new byte[nLength];
			Buffer.BlockCopy(vbResult, 0, vbOutput, nLength - vbResult.Length, vbResult.Length);
			return vbOutput;
		}
	}
}
