/*
 * Growable byte buffer used to assemble and hold binary message data: a window of m_nLength live
 * bytes starting at m_nOffset inside m_vbBytes, with m_nCapacity bytes usable from that offset.
 * Every append calls _Ensure first, and _Ensure calls _Realloc only when the needed length exceeds
 * the capacity. _Realloc copies the live bytes to a fresh array at offset 0 with m_nReserve bytes
 * of headroom. Buffers built from an existing array share that array until the first reallocation.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.FinTS
{
  public class FinByteBuffer
  {
    /// <summary>
    /// Usable bytes counted from m_nOffset, not from the array start; the wrapping constructors set
    /// it to the wrapped length, so any growth past that reallocates.
    /// </summary>
    int m_nCapacity;
    byte[] m_vbBytes;

    int m_nOffset;
    int m_nLength;

    public byte[] Bytes
    {
      get { return m_vbBytes; }
    }

    public byte this[int i]
    {
      get
      {
        // Indexes are relative to the window: index 0 is m_vbBytes[m_nOffset], and only the
        // m_nLength live bytes are reachable, never spare capacity.
        if (i < 0 || i >= m_nLength)
          throw new ArgumentOutOfRangeException();
        return m_vbBytes[m_nOffset + i];
      }
      set
      {
        if (i < 0 || i >= m_nLength)
          throw new ArgumentOutOfRangeException();
        m_vbBytes[m_nOffset + i] = value;
      }
    }

    public int Offset
    {
      get { return m_nOffset; }
    }

    public int Length
    {
      get { return m_nLength; }
      // Growing zero-fills the new bytes, reallocating first if needed; shrinking only lowers the
      // length and keeps both the bytes and the capacity.
      set
      {
        if (value < 0)
          throw new ArgumentOutOfRangeException();
        if (value > m_nLength)
        {
          _Ensure(value);
          for (int i = m_nLength; i < value; i++)
            m_vbBytes[m_nOffset + i] = 0;
        }
        m_nLength = value;
      }
    }

    public int Capacity
    {
      get { return m_nCapacity; }
      // Capacity can only grow: a value at or below the current capacity does nothing.
      set
      {
        if (value < 0)
          throw new ArgumentOutOfRangeException();
        _Ensure(value);
      }
    }

    /// <summary>
    /// Headroom added on each reallocation, and also the initial capacity of the parameterless
    /// constructor; it must stay positive.
    /// </summary>
    int m_nReserve = 512;

    public int Reserve
    {
      get { return m_nReserve; }
      set
      {
        if (value <= 0)
          throw new ArgumentOutOfRangeException();
        m_nReserve = value;
      }
    }

    public FinByteBuffer()
    {
      m_nCapacity = m_nReserve;
      m_vbBytes = new byte[m_nCapacity];
    }

    public FinByteBuffer(int nInitialCapacity)
    {
      if (nInitialCapacity < 0)
        throw new ArgumentOutOfRangeException();
      m_nCapacity = nInitialCapacity;
      if (m_nCapacity > 0)
        m_vbBytes = new byte[m_nCapacity];
    }

    /// <summary>
    /// Wraps the caller's array without copying, so appends and indexer writes land in that array
    /// until growth forces a reallocation.
    /// </summary>
    public FinByteBuffer(byte[] vbBytes, int nOffset, int nLength)
    {
      if (vbBytes == null)
        throw new ArgumentNullException();
      if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbBytes.Length)
        throw new ArgumentOutOfRangeException();
      m_vbBytes = vbBytes;
      m_nOffset = nOffset;
      m_nLength = nLength;
      m_nCapacity = nLength;
    }

    public FinByteBuffer(byte[] vbBytes)
    {
      if (vbBytes == null)
        throw new ArgumentNullException();
      m_vbBytes = vbBytes;
      m_nOffset = 0;
      m_nLength = vbBytes.Length;
      m_nCapacity = m_nLength;
    }

    public void AppendByte(byte b)
    {
      _Ensure(m_nLength + 1);
      m_vbBytes[m_nOffset + m_nLength++] = b;
    }

    public void AppendBytes(byte b, int nCount)
    {
      if (nCount < 0)
        throw new ArgumentOutOfRangeException();
      _Ensure(m_nLength + nCount);
      for (; nCount > 0; nCount--)
        m_vbBytes[m_nOffset + m_nLength++] = b;
    }

    public void AppendByteArray(byte[] vbBytes, int nOffset, int nLength)
    {
      if (vbBytes == null)
        throw new ArgumentNullException();
      if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbBytes.Length)
        throw new ArgumentOutOfRangeException();
      _Ensure(m_nLength + nLength);
      Buffer.BlockCopy(vbBytes, nOffset, m_vbBytes, m_nOffset + m_nLength, nLength);
      m_nLength += nLength;
    }

    public void AppendByteArray(byte[] vbBytes)
    {
      AppendByteArray(vbBytes, 0, vbBytes.Length);
    }

    public void AppendByteBuffer(FinByteBuffer aByteBuffer)
    {
      if (aByteBuffer == null)
        throw new ArgumentNullException();
      _Ensure(m_nLength + aByteBuffer.m_nLength);
      Buffer.BlockCopy(aByteBuffer.m_vbBytes, aByteBuffer.m_nOffset,
        m_vbBytes, m_nOffset + m_nLength, aByteBuffer.m_nLength);
      m_nLength += aByteBuffer.m_nLength;
    }

    public void AppendString(string s)
    {
      if (s == null)
        throw new ArgumentNullException();
      _Ensure(m_nLength + s.Length);
      // Each char keeps only its low 8 bits, so characters above U+00FF are not preserved.
      for (int i = 0; i < s.Length; i++)
        m_vbBytes[m_nOffset + m_nLength++] = (byte)s[i];
    }

    /// <summary>
    /// Writes nLength bytes, low byte first; e.g. i = 0x1234 with nLength 3 appends 34 12 00, and
    /// bits beyond nLength bytes are dropped.
    /// </summary>
    public void AppendInteger(int i, int nLength)
    {
      if (nLength < 0)
        throw new ArgumentOutOfRangeException();
      _Ensure(m_nLength + nLength);
      for (; nLength > 0; nLength--)
      {
        m_vbBytes[m_nOffset + m_nLength++] = (byte)(i & 255);
        i >>= 8;
      }
    }

    /// <summary>
    /// Reads until nLength bytes arrive or Read returns 0 at end of stream, and returns how many
    /// were read, which may be fewer than nLength. Room for all nLength bytes is reserved up front.
    /// </summary>
    public int AppendByteStream(Stream aStream, int nLength)
    {
      if (aStream == null)
        throw new ArgumentNullException();
      if (nLength < 0 || nLength == int.MaxValue)
        throw new ArgumentOutOfRangeException();
      _Ensure(m_nLength + nLength);
      int nCountDown = nLength;
      while (nCountDown > 0)
      {
        int nReadCount = aStream.Read(m_vbBytes, m_nOffset + m_nLength, nCountDown);
        if (nReadCount == 0)
          break;
        m_nLength += nReadCount;
        nCountDown -= nReadCount;
      }
      return (nLength - nCountDown);
    }

    public byte[] ToArray()
    {
      byte[] vbBytes = new byte[m_nLength];
      if (m_nLength > 0)
        Buffer.BlockCopy(m_vbBytes, m_nOffset, vbBytes, 0, m_nLength);
      return vbBytes;
    }

    /// <summary>
    /// Maps each byte to the char with the same code, the inverse of AppendString for characters up
    /// to U+00FF.
    /// </summary>
    public override string ToString()
    {
      StringBuilder aBuilder = new StringBuilder(m_nLength);
      for (int i = 0; i < m_nLength; i++)
        aBuilder.Append((char)m_vbBytes[m_nOffset + i]);
      return aBuilder.ToString();
    }

    public string ToString(Encoding aEncoding)
    {
      return aEncoding.GetString(m_vbBytes, m_nOffset, m_nLength);
    }

    /// <summary>
    /// Copies the live bytes into a new array, so the clone shares no storage with this buffer.
    /// </summary>
    public FinByteBuffer Clone()
    {
      byte[] vb = ToArray();
      return new FinByteBuffer(vb);
    }

    void _Ensure(int nCapacity)
    {
      if (nCapacity > m_nCapacity)
        _Realloc(nCapacity);
    }

    /// <summary>
    /// New capacity is the request plus m_nReserve, capped at int.MaxValue; e.g. 510 bytes in a
    /// 512-byte buffer plus 10 appended asks for 520 and gets 1032. Only live bytes are copied and
    /// the offset resets to 0, so a wrapped caller array is no longer written.
    /// </summary>
    void _Realloc(int nCapacity)
    {
      int nNewCapacity;

      if (nCapacity >= int.MaxValue - m_nReserve)
        nNewCapacity = int.MaxValue;
      else
        nNewCapacity = nCapacity + m_nReserve;
      byte[] vbNewBytes = new byte[nNewCapacity];
      if (m_nLength > 0)
        Buffer.BlockCopy(m_vbBytes, m_nOffset, vbNewBytes, 0, m_nLength);
      m_nCapacity = nNewCapacity;
      m_vbBytes = vbNewBytes;
      m_nOffset = 0;
    }
  }
}
