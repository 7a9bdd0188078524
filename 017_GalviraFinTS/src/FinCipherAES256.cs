/*
 * AES-256 cipher in CBC mode whose padding is a 0x80 byte followed by zeros up to the next 16-byte
 * boundary, so at least one byte is always added.
 */
namespace Galvira.FinTS
{
  /// <summary>
  /// AES-256 (Rijndael) cipher algorithm implementation.
  /// </summary>
  public class FinCipherAES256 : FinCipherBase
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public FinCipherAES256()
      : base(new Galvira.Crypto.CryCBC(new Galvira.Crypto.CryAES(32)))
    {
    }

    /// <summary>
    /// Scans back over zeros to the 0x80 marker and returns the count including it; any other
    /// non-zero byte, or no marker within nLength - 1 bytes, returns 0.
    /// </summary>
    protected override int GetPadAmount(byte[] vbData, int nOffset, int nLength)
    {
      for (int nPadAmount = 1; nPadAmount < nLength; nPadAmount++)
      {
        byte b = vbData[nOffset + nLength - nPadAmount];
        if (b == 0x80)
          return nPadAmount;
        if (b != 0)
          return 0;
      }
      return 0;
    }

    protected override void InsertPadding(byte[] vbData, int nOffset, int nLength)
    {
      // E.g. 30 bytes get 0x80 at 30 and a zero at 31; 32 bytes get a whole extra 16-byte block.
      vbData[nOffset + nLength++] = 0x80;
      while ((nLength & 15) != 0)
        vbData[nOffset + nLength++] = 0x00;
    }
  }
}
