using System;
using System.Numerics;

namespace Galvira.Crypto
{
	/// <summary>
	/// Small helpers: hex strings, byte comparison, GUIDs, bit counts.
	/// </summary>
	public static class CryUtil
	{
		/// <summary>
		/// Upper-case hex digits, two per byte, e.g. { 0x0a, 0xff } gives "0AFF".
		/// </summary>
		public static string HexFromByteArray(byte[] vbData)
		{
			return Convert.ToHexString(vbData);
		}

		/// <summary>
		/// The bytes of a hex string of either case.
		/// </summary>
		public static byte[] HexToByteArray(string sHex)
		{
			return Convert.FromHexString(sHex);
		}

		/// <summary>
		/// True if both arrays hold the same bytes.
		/// </summary>
		public static bool CompareBytes(byte[] vbData1, byte[] vbData2)
		{
			return new ReadOnlySpan<byte>(vbData1).SequenceEqual(vbData2);
		}

		public static Guid GenerateGuid()
		{
			return Guid.NewGuid();
		}

		/// <summary>
		/// Number of bits set.
		/// </summary>
		public static int PopCount(int nValue)
		{
			return BitOperations.PopCount((uint)nValue);
		}
	}

	/// <summary>
	/// Random bytes from the system's cryptographic generator.
	/// </summary>
	public static class CryRandom
	{
		public static void FillRandomBytes(byte[] vbData, int nOffset, int nLength)
		{
			System.Security.Cryptography.RandomNumberGenerator.Fill(new Span<byte>(vbData, nOffset, nLength));
		}
	}
}
