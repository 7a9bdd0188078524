using System;
using Galvira.Crypto;

namespace Galvira.FinTS
{
  /// <summary>
  /// Abstract class defining the common interface for FinTS
  /// cipher algorithms.
  /// </summary>
  public abstract class FinCipherBase : IFinCipherAlgorithm
  {
    /// <summary>
    /// Encrypt and Decrypt both re-initialize this one cipher object, so calls on one instance must
    /// not overlap.
    /// </summary>
    CryBlockCipher m_aBlockCipher;

    internal FinCipherBase(CryBlockCipher aBlockCipher)
    {
      if (aBlockCipher == null)
        throw new ArgumentNullException();
      m_aBlockCipher = aBlockCipher;
    }

    /// <summary>
    /// Generates a random session key that can be used with this algorithm.
    /// <para>The buffer length may be zero if the FinTS message is not
    /// to be encrypted.</para>
    /// </summary>
    /// <returns>Random session key value. May be of zero length.</returns>
    public byte[] GenerateSessionKey()
    {
      return m_aBlockCipher.GenerateKey();
    }

    /// <summary>
    /// Computes the length required for the encrypted message if
    /// encryption is to be applied to a message text with the given length.
    /// </summary>
    public int PaddedLength(int nLength)
    {
      if (nLength < 0)
        throw new ArgumentOutOfRangeException();

      // Rounds up to the next multiple of the block size and always adds at least one byte. The
      // mask needs a power-of-two block size. With 16-byte blocks, 30 becomes 32 and 32 becomes
      // 48.
      return (nLength + m_aBlockCipher.BlockSize) & ~(m_aBlockCipher.BlockSize - 1);
    }

    /// <summary>
    /// Decrypts the contents of the buffer with the given length at the given offset.
    /// The decryption is done in place. It returns the length of the resulting
    /// decrypted data, which is to be used from offset 0 afterwards.
    /// <para>This method is normally called by client message processing code to
    /// decrypt the received FinTS message.</para>
    /// </summary>
    /// <param name="vbSessionKey">Custom session key generated with
    /// <see cref="IFinCipherAlgorithm.GenerateSessionKey"/>. If no session key
    /// has been determined, is this method must not be called.
    /// <para>Please note that even though the buffer may be of zero length,
    /// the session key must not be null. Use zero buffer size for session key
    /// to signal an unencrypted FinTS message.</para></param>
    /// <param name="vbData">Buffer containing the message contents to be
    /// decrypted. The decryption is done in place.</param>
    /// <param name="nOffset">Offset to decrypt in the buffer.</param>
    /// <param name="nLength">Number of bytes to decrypt.</param>
    /// <returns>Length of the resulting decrypted data.</returns>
    public int Decrypt(byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength)
    {
      if (vbSessionKey == null || vbData == null)
        throw new ArgumentNullException();
      if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbData.Length)
        throw new ArgumentOutOfRangeException();

      // Input that is not whole blocks is refused before the key is touched.
      if ((nLength & (m_aBlockCipher.BlockSize - 1)) != 0)
        throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure);

      byte[] vbKeyBuffer = UnwrapSessionKey(vbSessionKey);

      m_aBlockCipher.Initialize(vbKeyBuffer, false);
      // The cipher is initialized once, then blocks are processed in order, in place.
      for (int i = 0; i < nLength; i += m_aBlockCipher.BlockSize)
        m_aBlockCipher.CryptBlock(vbData, nOffset + i, vbData, nOffset + i);

      // Calculate length of message w/out padding
      int nPadAmount = GetPadAmount(vbData, nOffset, nLength);
      // When the subclass finds no padding, or more than one block of it, the last block is
      // searched backwards for a 0x27 byte. Only the bytes after that byte are dropped; if none is
      // found, a whole block is dropped.
      if (nPadAmount == 0 || nPadAmount > m_aBlockCipher.BlockSize)
      {
        nPadAmount = 0;
        for (; nPadAmount < m_aBlockCipher.BlockSize; nPadAmount++)
        {
          if (vbData[nOffset + nLength - nPadAmount - 1] == 0x27)
          {
            break;
          }
        }		
      }
      return nLength - nPadAmount;
    }

    /// <summary>
    /// Encrypts the contents of the buffer with the given length at the given offset.
    /// The encryption is done in place. It returns the length of the resulting
    /// encrypted data, which is to be used from the same offset afterwards.
    /// <para>This method is normally called by client message processing code to
    /// encrypt the prepared FinTS message.</para>
    /// </summary>
    /// <param name="vbSessionKey">Custom session key generated with
    /// <see cref="IFinCipherAlgorithm.GenerateSessionKey"/>. If no session key
    /// has been determined, is this method must not be called.
    /// <para>Please note that even though the buffer may be of zero length,
    /// the session key must not be null. Use zero buffer size for session key
    /// to signal an unencrypted FinTS message.</para></param>
    /// <param name="vbData">Buffer containing the message contents to be
    /// encrypted. The encryption is done in place.
    /// The buffer must have enough room for the padded length of the message.</param>
    /// <param name="nOffset">Offset to encrypt in the buffer.</param>
    /// <param name="nLength">Number of bytes to encrypt.</param>
    /// <returns>Length of the resulting encrypted data.</returns>
    public int Encrypt(byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength)
    {
      if (vbSessionKey == null || vbData == null)
        throw new ArgumentNullException();
      if (nOffset < 0 || nLength < 0)
        throw new ArgumentOutOfRangeException();

      int nPaddedLength = PaddedLength(nLength);
      // The padded length is checked against the buffer before the padding writes anything.
      if (nOffset + nPaddedLength > vbData.Length)
        throw new ArgumentOutOfRangeException();

      // Insert padding before encrypting
      InsertPadding(vbData, nOffset, nLength);

      byte[] vbKeyBuffer = UnwrapSessionKey(vbSessionKey);

      m_aBlockCipher.Initialize(vbKeyBuffer, true);
      for (int i = 0; i < nPaddedLength; i += m_aBlockCipher.BlockSize)
        m_aBlockCipher.CryptBlock(vbData, nOffset + i, vbData, nOffset + i);
      return nPaddedLength;
    }

    protected abstract int GetPadAmount(byte[] vbData, int nOffset, int nLength);

    protected abstract void InsertPadding(byte[] vbData, int nOffset, int nLength);

    /// <summary>
    /// A key longer than KeySize is accepted only if the extra leading bytes are zero, and those
    /// bytes are dropped. A shorter key is right-aligned and zero-filled in front. The result is
    /// always a new array.
    /// </summary>
    protected virtual byte[] UnwrapSessionKey(byte[] vbSessionKey)
    {
      for (int i = 0; i < vbSessionKey.Length - m_aBlockCipher.KeySize; i++)
      {
        if (vbSessionKey[i] != 0)
          throw new FinSecurityException(FinSecurityExceptionCode.BadSessionKey);
      }
      byte[] vbSessionKeyFull = new byte[m_aBlockCipher.KeySize];
      int nLengthCopy = Math.Min(vbSessionKey.Length, m_aBlockCipher.KeySize);
      Buffer.BlockCopy(vbSessionKey, vbSessionKey.Length - nLengthCopy, vbSessionKeyFull, m_aBlockCipher.KeySize - nLengthCopy, nLengthCopy);
      return vbSessionKeyFull;
    }
  }
}
