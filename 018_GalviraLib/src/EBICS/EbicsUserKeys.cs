using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Galvira.EBICS
{
	/// <summary>
	/// The RSA keys of a user: for the signature of orders (A006), the authentication of
	/// requests (X002) and the encryption of what the bank sends (E002). Kept protected by a
	/// password: each private key as encrypted PKCS#8 (AES-256, PBKDF2 with SHA-256).
	/// </summary>
	public sealed class EbicsUserKeys : IDisposable
	{
		private const int KEYSIZE = 2048;
		private const int PBKDF2ITERATIONS = 100000;

		private EbicsUserKeys(RSA aSignatureKey, RSA aAuthenticationKey, RSA aEncryptionKey, DateTime tCreated)
		{
			SignatureKey = aSignatureKey;
			AuthenticationKey = aAuthenticationKey;
			EncryptionKey = aEncryptionKey;
			Created = tCreated;
		}

		public RSA SignatureKey { get; }
		public RSA AuthenticationKey { get; }
		public RSA EncryptionKey { get; }
		public DateTime Created { get; }

		public static EbicsUserKeys Create()
		{
			return new EbicsUserKeys(RSA.Create(KEYSIZE), RSA.Create(KEYSIZE), RSA.Create(KEYSIZE), DateTime.UtcNow);
		}

		/// <summary>
		/// The keys as XML, the private keys enciphered with sPassword; the public keys stay
		/// readable (for the INI letter).
		/// </summary>
		public string Protect(string sPassword)
		{
			PbeParameters aPbe = new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, PBKDF2ITERATIONS);
			StringBuilder aXml = new StringBuilder();
			aXml.Append("<EbicsUserKeys Created=\"" + Created.ToString("o", CultureInfo.InvariantCulture) + "\">");
			_AppendKey(aXml, "A006", SignatureKey, sPassword, aPbe);
			_AppendKey(aXml, "X002", AuthenticationKey, sPassword, aPbe);
			_AppendKey(aXml, "E002", EncryptionKey, sPassword, aPbe);
			aXml.Append("</EbicsUserKeys>");
			return aXml.ToString();
		}

		/// <summary>
		/// The keys of Protect; a wrong password throws a CryptographicException.
		/// </summary>
		public static EbicsUserKeys Unprotect(string sProtected, string sPassword)
		{
			XmlDocument aDoc = new XmlDocument();
			aDoc.LoadXml(sProtected);
			XmlElement xRoot = aDoc.DocumentElement;
			DateTime tCreated = DateTime.Parse(xRoot.GetAttribute("Created"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			return new EbicsUserKeys(_ReadKey(xRoot, "A006", sPassword), _ReadKey(xRoot, "X002", sPassword),
				_ReadKey(xRoot, "E002", sPassword), tCreated);
		}

		/// <summary>
		/// The public part of a key of Protect's XML (version "A006", "X002" or "E002").
		/// </summary>
		public static RSAParameters GetPublicKey(string sProtected, string sVersion)
		{
			XmlDocument aDoc = new XmlDocument();
			aDoc.LoadXml(sProtected);
			XmlElement xKey = (XmlElement)aDoc.DocumentElement.SelectSingleNode("Key[@Version='" + sVersion + "']");
			RSAParameters aParams = new RSAParameters();
			aParams.Modulus = Convert.FromBase64String(xKey.GetAttribute("Modulus"));
			aParams.Exponent = Convert.FromBase64String(xKey.GetAttribute("Exponent"));
			return aParams;
		}

		public void Dispose()
		{
			SignatureKey.Dispose();
			AuthenticationKey.Dispose();
			EncryptionKey.Dispose();
		}

		private static void _AppendKey(StringBuilder aXml, string sVersion, RSA aKey, string sPassword, PbeParameters aPbe)
		{
			RSAParameters aPublic = aKey.ExportParameters(false);
			aXml.Append("<Key Version=\"" + sVersion + "\" Modulus=\"" + Convert.ToBase64String(aPublic.Modulus) +
				"\" Exponent=\"" + Convert.ToBase64String(aPublic.Exponent) + "\">");
			aXml.Append(Convert.ToBase64String(aKey.ExportEncryptedPkcs8PrivateKey(sPassword ?? "", aPbe)));
			aXml.Append("</Key>");
		}

		private static RSA _ReadKey(XmlElement xRoot, string sVersion, string sPassword)
		{
			XmlElement xKey = (XmlElement)xRoot.SelectSingleNode("Key[@Version='" + sVersion + "']");
			RSA aKey = RSA.Create();
			int nRead;
			aKey.ImportEncryptedPkcs8PrivateKey(sPassword ?? "", Convert.FromBase64String(xKey.InnerText), out nRead);
			return aKey;
		}
	}
}
