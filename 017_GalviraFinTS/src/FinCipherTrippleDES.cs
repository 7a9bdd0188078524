/*
 * Triple-DES cipher with a 16-byte key whose padding is zeros ending in a byte that holds the pad
 * count, and whose keys are forced to odd parity before use.
 */
using Galvira.Crypto;

namespace Galvira.FinTS
{
  /// <summary>
  /// TrippleDES (ANSI X3/ISO) cipher algorithm implementation.
  /// </summary>
  public class FinCipherTrippleDES : FinCipherBase
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public FinCipherTrippleDES()
      : base(new CryTrippleDES(16))
    {
    }

    /// <summary>
    /// The last decrypted byte is taken as the number of pad bytes.
    /// </summary>
    protected override int GetPadAmount(byte[] vbData, int nOffset, int nLength)
    {
      int nPadLength = vbData[nOffset + nLength - 1];
      return nPadLength;
    }

    protected override void InsertPadding(byte[] vbData, int nOffset, int nLength)
    {
      int nPaddedLength = PaddedLength(nLength);
      for (int iPad = nLength; iPad < nPaddedLength; iPad++)
        vbData[nOffset + iPad] = 0x00;
      // With the 8-byte DES block, 13 bytes pad to 16 with final byte 3, and 16 bytes pad to 24
      // with final byte 8.
      vbData[nOffset + nPaddedLength - 1] = (byte)(nPaddedLength - nLength);
    }

    protected override byte[] UnwrapSessionKey(byte[] vbSessionKey)
    {
      byte[] vbKey = base.UnwrapSessionKey(vbSessionKey);      
      // The base returns a new array, so fixing parity here does not alter the caller's session
      // key.
      if (!CryTrippleDES.IsOddParity(vbKey))
        CryTrippleDES.MakeOddParity(vbKey);
      return vbKey;
    }
  }
}
