/*
 * Turns an HHD UC challenge string into a binary transmission block. FromString checks the input
 * and picks the 1.4 layout only when the version string is exactly "1.4"; _Parse then splits the
 * string into a start code and up to three data elements, kept as text. CreateTransmissionBlock
 * encodes each element, packs digit-only ones as BCD, writes a header per element, and frames the
 * result with a length byte in front and a check byte built from a Luhn sum and an XOR of nibbles;
 * CreateBQR hex-encodes that block.
 */
using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Parses an HHD UC challenge and creates the transmission block from it.
	/// </summary>
	public class FinChallengeHHDUC
	{
		/// <summary>
		/// Selects the 1.4 layout: a three-digit total length, a hex start-code length with an
		/// optional control byte, and header flag 0x40 instead of 0x10.
		/// </summary>
		bool m_fHHD140;

		/// <summary>
		/// -1 means no control byte; _Parse sets it only for 1.4 challenges whose start-code length
		/// has bit 0x80 set.
		/// </summary>
		int m_nControlByte = -1;
		string m_sStartCode;
		string m_sDE1;
		string m_sDE2;
		string m_sDE3;

    FinChallengeHHDUC(bool fHHD140)
    {
      m_fHHD140 = fHHD140;
      m_nControlByte = -1;
    }
		
		public static FinChallengeHHDUC FromString(string sChallengeHHDUC, string sVersion)
		{
      if (sChallengeHHDUC == null)
        throw new ArgumentNullException();

      if (sChallengeHHDUC.Length < 4)
        throw new ArgumentException();

      FinChallengeHHDUC ch = new FinChallengeHHDUC(sVersion == "1.4");
      ch._Parse(sChallengeHHDUC);
      return ch;
		}

    public byte[] CreateTransmissionBlock()
    {
      if (m_sStartCode == null)
        return null;

      // Fixed 256-byte work area; byte 0 is reserved for the length, so writing starts at offset
      // 1.
      byte[] vbBlock = new byte[256];
      int nOffset = 1;
      byte[] vbStartCode = _EncodeZKA(m_sStartCode);
      byte[] vbDE1 = _EncodeZKA(m_sDE1);
      byte[] vbDE2 = _EncodeZKA(m_sDE2);
      byte[] vbDE3 = _EncodeZKA(m_sDE3);

      int nTrunc = 0;
      nTrunc += _Append(vbStartCode, vbBlock, true, ref nOffset);
      nTrunc += _Append(vbDE1, vbBlock, false, ref nOffset);
      nTrunc += _Append(vbDE2, vbBlock, false, ref nOffset);
      nTrunc += _Append(vbDE3, vbBlock, false, ref nOffset);

      // The length byte counts every byte written so far, itself included, but not the check byte
      // appended below.
      byte nLength = (byte)nOffset;
      vbBlock[0] = nLength;

      // Turns the Luhn sum into the digit that brings it to a multiple of 10: a sum of 23 gives 7,
      // a sum of 30 gives 0.
      nTrunc = 10 - (nTrunc % 10);
      if (nTrunc == 10)
        nTrunc = 0;
      byte vbCheckSum = 0;
      // XORs both nibbles of every byte, from the length byte to the last data byte, into one
      // 4-bit value.
      for (int i = 0; i < nOffset; i++)
      {
        byte b = vbBlock[i];
        vbCheckSum ^= (byte)((b & 0x0f) ^ (b >> 4 & 0x0f));
      }

      // Check byte: Luhn digit in the high nibble, XOR value in the low nibble; the block is then
      // trimmed to its used length.
      vbBlock[nOffset++] = (byte)((nTrunc << 4) + vbCheckSum);
      byte[] vb = new byte[nOffset];
      Buffer.BlockCopy(vbBlock, 0, vb, 0, nOffset);
      return vb;
    }

    /// <summary>
    /// The text of the QR code that carries the challenge: the transmission block (see
    /// CreateTransmissionBlock) in hexadecimal digits; null without a start code.
    /// </summary>
    public string CreateBQR()
    {
      byte[] vbBlock = CreateTransmissionBlock();
      return (vbBlock == null) ? null : Convert.ToHexString(vbBlock);
    }

    void _Parse(string sChallengeHHDUC)
		{
      int nOffset = 0;
      int nStartCodeLengthSize = m_fHHD140 ? 3 : 2;
      int nLength;

      // The leading digits give the length of the rest of the string and must match it exactly. In
      // the older layout "0903ABC02XY" has 9 characters after "09", start code "ABC" and DE1 "XY",
      // while DE2 and DE3 stay null because the string ends.
      nLength = int.Parse(sChallengeHHDUC.Substring(nOffset, nStartCodeLengthSize));
      if (nLength + nStartCodeLengthSize != sChallengeHHDUC.Length)
        throw new ArgumentException("LC");
      nOffset += nStartCodeLengthSize;

      if (m_fHHD140)
      {
        // In 1.4 the start-code length is two hex digits; bit 0x80 flags a control byte in the
        // next two hex digits and the low 7 bits give the length, so "8A" means a control byte
        // followed by a 10-character start code.
        int nStartCodeLength = FromHexDigit(sChallengeHHDUC[nOffset]) * 16 + FromHexDigit(sChallengeHHDUC[nOffset + 1]);
        nOffset += 2;
        if ((nStartCodeLength & 0x80) != 0)
        {
          nStartCodeLength &= 0x7f;
          m_nControlByte = FromHexDigit(sChallengeHHDUC[nOffset]) * 16 + FromHexDigit(sChallengeHHDUC[nOffset + 1]);
          nOffset += 2;
        }
        m_sStartCode = sChallengeHHDUC.Substring(nOffset, nStartCodeLength);
        nOffset += nStartCodeLength;
      }
      else
        m_sStartCode = _ParseDE(sChallengeHHDUC, ref nOffset);
      m_sDE1 = _ParseDE(sChallengeHHDUC, ref nOffset);
      m_sDE2 = _ParseDE(sChallengeHHDUC, ref nOffset);
      m_sDE3 = _ParseDE(sChallengeHHDUC, ref nOffset);
		}

    /// <summary>
    /// Characters listed in the switch get the byte shown; any other character keeps the low 8 bits
    /// of its code. Null passes through as null, which _Append treats as an absent element.
    /// </summary>
    private static byte[] _EncodeZKA(string sText)
    {
      if (sText == null)
        return null;

      byte[] vbText = new byte[sText.Length];

      for (int i = 0; i < sText.Length; i++)
      {
        char ch = sText[i];
        byte bg;

        switch (ch)
        {
          case '#': bg = 0x23; break;
          case '€': bg = 0x24; break;
          case '@': bg = 0x40; break;
          case 'Ä': bg = 0x5B; break;
          case 'Ö': bg = 0x5C; break;
          case 'Ü': bg = 0x5D; break;
          case '£': bg = 0x5E; break;
          case '`': bg = 0x60; break;
          case 'ä': bg = 0x7B; break;
          case 'ö': bg = 0x7C; break;
          case 'ü': bg = 0x7D; break;
          case 'ß': bg = 0x7E; break;
          default: bg = (byte)ch; break;
        }
        vbText[i] = bg;
      }

      return vbText;
    }

    /// <summary>
    /// Reads a two-digit decimal length and then that many characters, advancing nOffset; with
    /// fewer than two characters left it returns null and leaves nOffset unchanged, which is how
    /// trailing elements end up absent.
    /// </summary>
    private static string _ParseDE(string sChallengeHHDUC, ref int nOffset)
    {
      string sDE = null;
      if (nOffset + 2 <= sChallengeHHDUC.Length)
      {
        byte nLength = byte.Parse(sChallengeHHDUC.Substring(nOffset, 2));
        nOffset += 2;
        if (nOffset + nLength > sChallengeHHDUC.Length)
          throw new ArgumentException("FinChallengeHHDUC: Wrong length byte!");
        sDE = sChallengeHHDUC.Substring(nOffset, nLength);
        nOffset += nLength;
      }
      return sDE;
    }

    /// <summary>
    /// The header is the flag ORed with the encoded length: flag 0 after BCD packing, otherwise
    /// 0x40 in 1.4 and 0x10 before it. Only the control byte and the data bytes feed the returned
    /// Luhn sum, never headers, and a null element writes nothing and returns 0.
    /// </summary>
    private int _Append(byte[] vbDE, byte[] vbBlock, bool fStartCode, ref int nOffset)
    {
      int nLuhn = 0;

      if (vbDE != null)
      {
        bool fMayPackBCD = _MayPackBCD(vbDE);
        int nHeaderFlag = m_fHHD140 ? 0x40 : 0x10;
        if (fMayPackBCD)
        {
          vbDE = _PackBCD(vbDE);
          nHeaderFlag = 0;
        }
        int nHeader = nHeaderFlag | vbDE.Length;
        if (fStartCode && m_fHHD140 && m_nControlByte >= 0)
        {
          vbBlock[nOffset++] = (byte)(nHeader | 0x80);
          vbBlock[nOffset++] = (byte)m_nControlByte;
          nLuhn = _AddLuhn(nLuhn, (byte)m_nControlByte);
        }
        else
          vbBlock[nOffset++] = (byte)nHeader;
        for (int j = 0; j < vbDE.Length; j++)
        {
          byte b = vbDE[j];
          vbBlock[nOffset++] = b;
          nLuhn = _AddLuhn(nLuhn, b);
        }
      }
      return nLuhn;
    }

    /// <summary>
    /// Two digits per byte with the first digit in the high nibble; an odd count fills the last low
    /// nibble with 0xF, so "123" becomes 0x12 0x3F.
    /// </summary>
    static byte[] _PackBCD(byte[] vbText)
    {
      int nLength = vbText.Length;
      if (nLength == 0)
        return vbText;

      byte[] vbBCD = new byte[(nLength + 1) / 2];

      for (int i = 0; i < nLength; i++)
      {
        byte b = (byte)(vbText[i] & 15);
        if ((i & 1) == 0)
          b <<= 4;
        vbBCD[i / 2] |= b;
      }

      if ((nLength & 1) == 1)
        vbBCD[vbBCD.Length - 1] |= (byte)0x0f;

      return vbBCD;
    }

    /// <summary>
    /// Empty text returns false, so an empty element is written as a zero-length header carrying
    /// the text flag.
    /// </summary>
    static bool _MayPackBCD(byte[] vbText)
    {
      int nLength = vbText.Length;
      if (nLength == 0)
        return false;

      for (int i = 0; i < nLength; i++)
      {
        byte b = vbText[i];
        if (b < '0' || b > '9')
          return false;
      }

      return true;
    }

    /// <summary>
    /// The high nibble counts as is and the low nibble is doubled with its digits summed; byte 0x17
    /// adds 1 + (1 + 4) = 6.
    /// </summary>
    static int _AddLuhn(int nLuhn, byte b)
    {
      int nDouble = (b & 0xf) * 2;
      nLuhn += (b & 0xf0) >> 4;
      nLuhn += nDouble / 10;
      nLuhn += nDouble % 10;
      return nLuhn;
    }

    /// <summary>
    /// Accepts upper- and lower-case hex digits; any other character throws.
    /// </summary>
    static int FromHexDigit(char ch)
    {
      if (ch >= '0' && ch <= '9')
        return ch - '0';
      else if (ch >= 'a' && ch <= 'f')
        return ch - 'a' + 10;
      else if (ch >= 'A' && ch <= 'F')
        return ch - 'A' + 10;
      else
        throw new ArgumentOutOfRangeException();
    }
  }
}
