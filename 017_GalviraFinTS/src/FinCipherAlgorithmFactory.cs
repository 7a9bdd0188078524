/*
 * Maps a FinCipher value to a new cipher algorithm instance, triple DES or AES-256, and returns
 * null for any other value.
 */
using Galvira.FinTS.Online;

namespace Galvira.FinTS
{
  public sealed class FinCipherAlgorithmFactory
  {
    public static IFinCipherAlgorithm CreateCipherAlgorithm(FinCipher nCipher)
    {
      switch (nCipher)
      {
        case FinCipher.TwoKeyTripleDES:
          return new FinCipherTrippleDES();
        case FinCipher.AES256:
          return new FinCipherAES256();
      }
      return null;
    }
  }
}
