using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Galvira.Interweb;

namespace Galvira.EBICS
{
	/// <summary>
	/// The EBICS exchanges of a contact with its host (schemas H003 and H004): sending the
	/// user's public keys (INI, HIA), fetching the host's (HPB), downloading and uploading order
	/// data. Requests are authenticated with the user's X002 key, what the host sends is
	/// enciphered for the user's E002 key (a new AES-128 key each transaction), orders are signed
	/// with A006.
	/// </summary>
	public sealed class EbicsClient
	{
		private const string DS = "http://www.w3.org/2000/09/xmldsig#";
		private const string S001 = "http://www.ebics.org/S001";
		private const string SHA256URI = "http://www.w3.org/2001/04/xmlenc#sha256";
		private const string C14NURI = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
		private const string RSASHA256URI = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
		private const int SEGMENTSIZE = 1024 * 1024;

		public EbicsClient(EbicsContact aContact, EbicsUserKeys aKeys)
		{
			m_aContact = aContact;
			m_aKeys = aKeys;
		}

		/// <summary>
		/// The name of the program, sent with the requests.
		/// </summary>
		public string Product { get; set; }

		/// <summary>
		/// Gets each request and answer, for the trace.
		/// </summary>
		public Action<string> Trace { get; set; }

		/// <summary>
		/// The user's signature key (INI).
		/// </summary>
		public EbicsReturnCode SendINI()
		{
			XmlDocument aOrderData = new XmlDocument();
			XmlElement xRoot = _Add(aOrderData, "SignaturePubKeyOrderData", S001);
			XmlElement xInfo = _Add(xRoot, "SignaturePubKeyInfo", S001);
			_AddPubKeyValue(xInfo, m_aKeys.SignatureKey, S001);
			_Add(xInfo, "SignatureVersion", S001, "A006");
			_Add(xRoot, "PartnerID", S001, m_aContact.PartnerID);
			_Add(xRoot, "UserID", S001, m_aContact.UserID);
			return _SendUnsecured("INI", aOrderData);
		}

		/// <summary>
		/// The user's authentication and encryption keys (HIA).
		/// </summary>
		public EbicsReturnCode SendHIA()
		{
			string sNS = _Namespace;
			XmlDocument aOrderData = new XmlDocument();
			XmlElement xRoot = _Add(aOrderData, "HIARequestOrderData", sNS);
			XmlElement xAuthentication = _Add(xRoot, "AuthenticationPubKeyInfo", sNS);
			_AddPubKeyValue(xAuthentication, m_aKeys.AuthenticationKey, sNS);
			_Add(xAuthentication, "AuthenticationVersion", sNS, "X002");
			XmlElement xEncryption = _Add(xRoot, "EncryptionPubKeyInfo", sNS);
			_AddPubKeyValue(xEncryption, m_aKeys.EncryptionKey, sNS);
			_Add(xEncryption, "EncryptionVersion", sNS, "E002");
			_Add(xRoot, "PartnerID", sNS, m_aContact.PartnerID);
			_Add(xRoot, "UserID", sNS, m_aContact.UserID);
			return _SendUnsecured("HIA", aOrderData);
		}

		/// <summary>
		/// Fetches the host's public keys (HPB) and keeps them with the contact.
		/// </summary>
		public EbicsReturnCode DownloadHPB()
		{
			XmlDocument aRequest = _NewRequest("ebicsNoPubKeyDigestsRequest");
			XmlElement xStatic = _AddStatic(aRequest, "HPB", "DZHNN", false);
			_Add(xStatic, "SecurityMedium", _Namespace, "0000");
			_Add(_Header(aRequest), "mutable", _Namespace);
			_Add(aRequest.DocumentElement, "AuthSignature", _Namespace);
			_Add(aRequest.DocumentElement, "body", _Namespace);
			XmlDocument aAnswer = _Send(aRequest);
			EbicsReturnCode aCode = _GetReturnCode(aAnswer);
			if (!aCode.IsSuccess)
				return aCode;

			XmlDocument aOrderData = _ReadXml(_Decrypt(_Text(aAnswer, "//e:body/e:DataTransfer/e:DataEncryptionInfo/e:TransactionKey"),
				new byte[][] { Convert.FromBase64String(_Text(aAnswer, "//e:body/e:DataTransfer/e:OrderData")) }));
			m_aContact.SetBankKeys(_ReadPubKey(aOrderData, "AuthenticationPubKeyInfo"), _ReadPubKey(aOrderData, "EncryptionPubKeyInfo"));
			return aCode;
		}

		/// <summary>
		/// Downloads the order data of an order type (e.g. STA, C53, HAC) for a period (dates
		/// may be null), and acknowledges it. No data at the host gives null data and its return
		/// code.
		/// </summary>
		public EbicsReturnCode Download(string sOrderType, DateTime? tStart, DateTime? tEnd, out byte[] vbData)
		{
			vbData = null;
			XmlDocument aRequest = _NewRequest("ebicsRequest");
			XmlElement xStatic = _AddStatic(aRequest, sOrderType, "DZHNN", true);
			XmlElement xParams = _Add((XmlElement)xStatic.LastChild, "StandardOrderParams", _Namespace);
			if (tStart.HasValue && tEnd.HasValue) {
				XmlElement xRange = _Add(xParams, "DateRange", _Namespace);
				_Add(xRange, "Start", _Namespace, tStart.Value.ToString("yyyy-MM-dd"));
				_Add(xRange, "End", _Namespace, tEnd.Value.ToString("yyyy-MM-dd"));
			}
			_AddBankPubKeyDigests(xStatic);
			_Add(xStatic, "SecurityMedium", _Namespace, "0000");
			_AddPhase(aRequest, "Initialisation", 0, false);
			_Add(aRequest.DocumentElement, "AuthSignature", _Namespace);
			_Add(aRequest.DocumentElement, "body", _Namespace);

			XmlDocument aAnswer = _Send(aRequest);
			EbicsReturnCode aCode = _GetReturnCode(aAnswer);
			if (!aCode.IsSuccess)
				return aCode;

			string sTransactionID = _Text(aAnswer, "//e:header/e:static/e:TransactionID");
			int nSegments = int.Parse(_Text(aAnswer, "//e:header/e:static/e:NumSegments") ?? "1");
			string sTransactionKey = _Text(aAnswer, "//e:body/e:DataTransfer/e:DataEncryptionInfo/e:TransactionKey");
			List<byte[]> vSegments = new List<byte[]>();
			vSegments.Add(Convert.FromBase64String(_Text(aAnswer, "//e:body/e:DataTransfer/e:OrderData")));
			for (int nSegment = 2; nSegment <= nSegments; nSegment++) {
				aRequest = _NewTransactionRequest(sTransactionID, "Transfer", nSegment, nSegment == nSegments);
				_Add(aRequest.DocumentElement, "body", _Namespace);
				aAnswer = _Send(aRequest);
				aCode = _GetReturnCode(aAnswer);
				if (!aCode.IsSuccess)
					return aCode;
				vSegments.Add(Convert.FromBase64String(_Text(aAnswer, "//e:body/e:DataTransfer/e:OrderData")));
			}
			vbData = _Decrypt(sTransactionKey, vSegments.ToArray());

			// receipt
			aRequest = _NewTransactionRequest(sTransactionID, "Receipt", 0, false);
			XmlElement xReceipt = _Add(_Add(aRequest.DocumentElement, "body", _Namespace), "TransferReceipt", _Namespace);
			xReceipt.SetAttribute("authenticate", "true");
			_Add(xReceipt, "ReceiptCode", _Namespace, "0");
			aAnswer = _Send(aRequest);
			return _GetReturnCode(aAnswer);
		}

		/// <summary>
		/// Uploads order data of an order type (e.g. CCT, CDD, SPR), signed with the user's A006
		/// key.
		/// </summary>
		public EbicsReturnCode Upload(string sOrderType, byte[] vbData)
		{
			byte[] vbTransactionKey = RandomNumberGenerator.GetBytes(16);
			byte[] vbOrderData = _Encrypt(vbTransactionKey, _Deflate(vbData));
			int nSegments = Math.Max(1, (vbOrderData.Length + SEGMENTSIZE - 1) / SEGMENTSIZE);

			XmlDocument aRequest = _NewRequest("ebicsRequest");
			XmlElement xStatic = _AddStatic(aRequest, sOrderType, "OZHNN", true);
			_Add((XmlElement)xStatic.LastChild, "StandardOrderParams", _Namespace);
			_AddBankPubKeyDigests(xStatic);
			_Add(xStatic, "SecurityMedium", _Namespace, "0000");
			_Add(xStatic, "NumSegments", _Namespace, nSegments.ToString());
			_AddPhase(aRequest, "Initialisation", 0, false);
			_Add(aRequest.DocumentElement, "AuthSignature", _Namespace);
			XmlElement xTransfer = _Add(_Add(aRequest.DocumentElement, "body", _Namespace), "DataTransfer", _Namespace);
			XmlElement xEncryptionInfo = _Add(xTransfer, "DataEncryptionInfo", _Namespace);
			xEncryptionInfo.SetAttribute("authenticate", "true");
			XmlElement xDigest = _Add(xEncryptionInfo, "EncryptionPubKeyDigest", _Namespace, Convert.ToBase64String(GetPubKeyDigest(m_aContact.BankEncryptionKey)));
			xDigest.SetAttribute("Version", "E002");
			xDigest.SetAttribute("Algorithm", SHA256URI);
			_Add(xEncryptionInfo, "TransactionKey", _Namespace, Convert.ToBase64String(_EncryptTransactionKey(vbTransactionKey)));
			XmlElement xSignature = _Add(xTransfer, "SignatureData", _Namespace,
				Convert.ToBase64String(_Encrypt(vbTransactionKey, _Deflate(_UserSignatureData(vbData)))));
			xSignature.SetAttribute("authenticate", "true");

			XmlDocument aAnswer = _Send(aRequest);
			EbicsReturnCode aCode = _GetReturnCode(aAnswer);
			if (!aCode.IsSuccess)
				return aCode;
			string sTransactionID = _Text(aAnswer, "//e:header/e:static/e:TransactionID");
			for (int nSegment = 1; nSegment <= nSegments; nSegment++) {
				aRequest = _NewTransactionRequest(sTransactionID, "Transfer", nSegment, nSegment == nSegments);
				int nOffset = (nSegment - 1) * SEGMENTSIZE;
				int nLength = Math.Min(SEGMENTSIZE, vbOrderData.Length - nOffset);
				XmlElement xData = _Add(_Add(aRequest.DocumentElement, "body", _Namespace), "DataTransfer", _Namespace);
				_Add(xData, "OrderData", _Namespace, Convert.ToBase64String(vbOrderData, nOffset, nLength));
				aAnswer = _Send(aRequest);
				aCode = _GetReturnCode(aAnswer);
				if (!aCode.IsSuccess)
					return aCode;
			}
			return aCode;
		}

		/// <summary>
		/// The hash of a public key as the host and the INI letter give it: SHA-256 of the
		/// exponent and the modulus in lower-case hex without leading zeros, with a blank between.
		/// </summary>
		public static byte[] GetPubKeyDigest(RSAParameters aKey)
		{
			string sKey = _Hex(aKey.Exponent) + " " + _Hex(aKey.Modulus);
			return SHA256.HashData(Encoding.ASCII.GetBytes(sKey));
		}

		/// <summary>
		/// A document as sent: UTF-8 declaration and the elements without added white space.
		/// </summary>
		public static string ToXmlText(XmlDocument aDoc)
		{
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + aDoc.DocumentElement.OuterXml;
		}

		// Requests ============================================================

		private string _Namespace
		{
			get {
				switch (m_aContact.Version) {
					case EbicsVersion.H003: return "http://www.ebics.org/H003";
					case EbicsVersion.H004: return "urn:org:ebics:H004";
				}
				throw new EbicsException("EBICS " + EbicsVersionConverter.ToString(m_aContact.Version) + " is not supported.");
			}
		}

		private XmlDocument _NewRequest(string sName)
		{
			XmlDocument aRequest = new XmlDocument();
			XmlElement xRoot = _Add(aRequest, sName, _Namespace);
			xRoot.SetAttribute("xmlns:ds", DS);
			xRoot.SetAttribute("Version", EbicsVersionConverter.ToString(m_aContact.Version));
			xRoot.SetAttribute("Revision", "1");
			XmlElement xHeader = _Add(xRoot, "header", _Namespace);
			xHeader.SetAttribute("authenticate", "true");
			return aRequest;
		}

		private static XmlElement _Header(XmlDocument aRequest)
		{
			return (XmlElement)aRequest.DocumentElement.FirstChild;
		}

		/// <summary>
		/// The static header up to the order details: host, nonce and time (for signed requests),
		/// partner, user, product.
		/// </summary>
		private XmlElement _AddStatic(XmlDocument aRequest, string sOrderType, string sOrderAttribute, bool fOrder)
		{
			string sNS = _Namespace;
			XmlElement xStatic = _Add(_Header(aRequest), "static", sNS);
			_Add(xStatic, "HostID", sNS, m_aContact.HostID);
			_Add(xStatic, "Nonce", sNS, Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
			_Add(xStatic, "Timestamp", sNS, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
			_Add(xStatic, "PartnerID", sNS, m_aContact.PartnerID);
			_Add(xStatic, "UserID", sNS, m_aContact.UserID);
			_AddProduct(xStatic);
			XmlElement xDetails = _Add(xStatic, "OrderDetails", sNS);
			_Add(xDetails, "OrderType", sNS, sOrderType);
			_Add(xDetails, "OrderAttribute", sNS, sOrderAttribute);
			return xStatic;
		}

		private void _AddProduct(XmlElement xStatic)
		{
			if (Product != null) {
				XmlElement xProduct = _Add(xStatic, "Product", _Namespace, Product);
				xProduct.SetAttribute("Language", "de");
			}
		}

		private void _AddBankPubKeyDigests(XmlElement xStatic)
		{
			if (!m_aContact.HaveBankKeys)
				throw new EbicsException("The keys of the host are missing (HPB).");
			XmlElement xDigests = _Add(xStatic, "BankPubKeyDigests", _Namespace);
			XmlElement xAuthentication = _Add(xDigests, "Authentication", _Namespace, Convert.ToBase64String(GetPubKeyDigest(m_aContact.BankAuthenticationKey)));
			xAuthentication.SetAttribute("Version", "X002");
			xAuthentication.SetAttribute("Algorithm", SHA256URI);
			XmlElement xEncryption = _Add(xDigests, "Encryption", _Namespace, Convert.ToBase64String(GetPubKeyDigest(m_aContact.BankEncryptionKey)));
			xEncryption.SetAttribute("Version", "E002");
			xEncryption.SetAttribute("Algorithm", SHA256URI);
		}

		private void _AddPhase(XmlDocument aRequest, string sPhase, int nSegment, bool fLastSegment)
		{
			XmlElement xMutable = _Add(_Header(aRequest), "mutable", _Namespace);
			_Add(xMutable, "TransactionPhase", _Namespace, sPhase);
			if (nSegment > 0) {
				XmlElement xSegment = _Add(xMutable, "SegmentNumber", _Namespace, nSegment.ToString());
				xSegment.SetAttribute("lastSegment", fLastSegment ? "true" : "false");
			}
		}

		private XmlDocument _NewTransactionRequest(string sTransactionID, string sPhase, int nSegment, bool fLastSegment)
		{
			XmlDocument aRequest = _NewRequest("ebicsRequest");
			XmlElement xStatic = _Add(_Header(aRequest), "static", _Namespace);
			_Add(xStatic, "HostID", _Namespace, m_aContact.HostID);
			_Add(xStatic, "TransactionID", _Namespace, sTransactionID);
			_AddPhase(aRequest, sPhase, nSegment, fLastSegment);
			_Add(aRequest.DocumentElement, "AuthSignature", _Namespace);
			return aRequest;
		}

		/// <summary>
		/// INI and HIA: unsigned, the order data only compressed.
		/// </summary>
		private EbicsReturnCode _SendUnsecured(string sOrderType, XmlDocument aOrderData)
		{
			string sNS = _Namespace;
			XmlDocument aRequest = _NewRequest("ebicsUnsecuredRequest");
			XmlElement xStatic = _Add(_Header(aRequest), "static", sNS);
			_Add(xStatic, "HostID", sNS, m_aContact.HostID);
			_Add(xStatic, "PartnerID", sNS, m_aContact.PartnerID);
			_Add(xStatic, "UserID", sNS, m_aContact.UserID);
			_AddProduct(xStatic);
			XmlElement xDetails = _Add(xStatic, "OrderDetails", sNS);
			_Add(xDetails, "OrderType", sNS, sOrderType);
			_Add(xDetails, "OrderAttribute", sNS, "DZNNN");
			_Add(xStatic, "SecurityMedium", sNS, "0000");
			_Add(_Header(aRequest), "mutable", sNS);
			XmlElement xTransfer = _Add(_Add(aRequest.DocumentElement, "body", sNS), "DataTransfer", sNS);
			_Add(xTransfer, "OrderData", sNS, Convert.ToBase64String(_Deflate(Encoding.UTF8.GetBytes(ToXmlText(aOrderData)))));
			return _GetReturnCode(_Send(aRequest));
		}

		private XmlDocument _Send(XmlDocument aRequest)
		{
			if (aRequest.DocumentElement.SelectSingleNode("*[local-name()='AuthSignature']") != null)
				_Authenticate(aRequest);
			string sRequest = ToXmlText(aRequest);
			if (Trace != null)
				Trace(sRequest);
			string sAnswer = new HttpClient().HttpPost(m_aContact.HostURL, "text/xml; charset=UTF-8", sRequest);
			if (Trace != null)
				Trace(sAnswer);
			XmlDocument aAnswer = new XmlDocument();
			aAnswer.LoadXml(sAnswer);
			m_aNamespaces = new XmlNamespaceManager(aAnswer.NameTable);
			m_aNamespaces.AddNamespace("e", aAnswer.DocumentElement.NamespaceURI);
			return aAnswer;
		}

		/// <summary>
		/// The technical return code of the header, and if that is good the one of the body.
		/// </summary>
		private EbicsReturnCode _GetReturnCode(XmlDocument aAnswer)
		{
			EbicsReturnCode aCode = new EbicsReturnCode(_Text(aAnswer, "//e:header/e:mutable/e:ReturnCode"),
				_Text(aAnswer, "//e:header/e:mutable/e:ReportText"));
			if (!aCode.IsSuccess)
				return aCode;
			string sBodyCode = _Text(aAnswer, "//e:body/e:ReturnCode");
			return (sBodyCode != null) ? new EbicsReturnCode(sBodyCode, aCode.ReportText) : aCode;
		}

		private string _Text(XmlDocument aAnswer, string sXPath)
		{
			return aAnswer.SelectSingleNode(sXPath, m_aNamespaces)?.InnerText;
		}

		// Authentication (X002) ===============================================

		/// <summary>
		/// Fills AuthSignature: the SHA-256 digest of the canonical elements marked
		/// authenticate="true", and the RSA signature (PKCS#1, SHA-256) of the canonical
		/// SignedInfo.
		/// </summary>
		private void _Authenticate(XmlDocument aRequest)
		{
			MemoryStream aAuthenticated = new MemoryStream();
			foreach (XmlElement xElement in aRequest.SelectNodes("//*[@authenticate='true']")) {
				byte[] vb = _Canonicalize(xElement);
				aAuthenticated.Write(vb, 0, vb.Length);
			}
			byte[] vbDigest = SHA256.HashData(aAuthenticated.ToArray());

			XmlElement xAuthSignature = (XmlElement)aRequest.DocumentElement.SelectSingleNode("*[local-name()='AuthSignature']");
			XmlElement xSignedInfo = _Add(xAuthSignature, "ds:SignedInfo", DS);
			_Add(xSignedInfo, "ds:CanonicalizationMethod", DS).SetAttribute("Algorithm", C14NURI);
			_Add(xSignedInfo, "ds:SignatureMethod", DS).SetAttribute("Algorithm", RSASHA256URI);
			XmlElement xReference = _Add(xSignedInfo, "ds:Reference", DS);
			xReference.SetAttribute("URI", "#xpointer(//*[@authenticate='true'])");
			_Add(_Add(xReference, "ds:Transforms", DS), "ds:Transform", DS).SetAttribute("Algorithm", C14NURI);
			_Add(xReference, "ds:DigestMethod", DS).SetAttribute("Algorithm", SHA256URI);
			_Add(xReference, "ds:DigestValue", DS, Convert.ToBase64String(vbDigest));
			byte[] vbSignature = m_aKeys.AuthenticationKey.SignData(_Canonicalize(xSignedInfo), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			_Add(xAuthSignature, "ds:SignatureValue", DS, Convert.ToBase64String(vbSignature));
		}

		/// <summary>
		/// Inclusive C14N of an element as part of its document: the namespaces in scope are
		/// declared on it.
		/// </summary>
		private static byte[] _Canonicalize(XmlElement xElement)
		{
			XmlDocument aDoc = new XmlDocument();
			aDoc.PreserveWhitespace = true;
			XmlElement xCopy = (XmlElement)aDoc.ImportNode(xElement, true);
			for (XmlNode xNode = xElement; xNode is XmlElement; xNode = xNode.ParentNode)
				foreach (XmlAttribute xAttribute in xNode.Attributes)
					if ((xAttribute.Prefix == "xmlns" || xAttribute.Name == "xmlns") && !xCopy.HasAttribute(xAttribute.Name))
						xCopy.SetAttributeNode(aDoc.CreateAttribute(xAttribute.Name, "http://www.w3.org/2000/xmlns/")).Value = xAttribute.Value;
			for (XmlNode xNode = xElement; xNode is XmlElement; xNode = xNode.ParentNode)
				if (xNode.NamespaceURI != "" && xNode.Prefix == "" && !xCopy.HasAttribute("xmlns"))
					xCopy.SetAttributeNode(aDoc.CreateAttribute("xmlns", "http://www.w3.org/2000/xmlns/")).Value = xNode.NamespaceURI;
			aDoc.AppendChild(xCopy);
			XmlDsigC14NTransform aTransform = new XmlDsigC14NTransform();
			aTransform.LoadInput(aDoc);
			using (Stream aStream = (Stream)aTransform.GetOutput(typeof(Stream))) {
				MemoryStream aBytes = new MemoryStream();
				aStream.CopyTo(aBytes);
				return aBytes.ToArray();
			}
		}

		// Order data ==========================================================

		/// <summary>
		/// UserSignatureData with the A006 signature (RSA-PSS over the SHA-256 hash) of the order
		/// data.
		/// </summary>
		private byte[] _UserSignatureData(byte[] vbData)
		{
			byte[] vbSignature = m_aKeys.SignatureKey.SignHash(SHA256.HashData(vbData), HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
			XmlDocument aDoc = new XmlDocument();
			XmlElement xRoot = _Add(aDoc, "UserSignatureData", S001);
			XmlElement xOrderSignature = _Add(xRoot, "OrderSignatureData", S001);
			_Add(xOrderSignature, "SignatureVersion", S001, "A006");
			_Add(xOrderSignature, "SignatureValue", S001, Convert.ToBase64String(vbSignature));
			_Add(xOrderSignature, "PartnerID", S001, m_aContact.PartnerID);
			_Add(xOrderSignature, "UserID", S001, m_aContact.UserID);
			return Encoding.UTF8.GetBytes(ToXmlText(aDoc));
		}

		private byte[] _EncryptTransactionKey(byte[] vbTransactionKey)
		{
			using (RSA aBankKey = RSA.Create(m_aContact.BankEncryptionKey))
				return aBankKey.Encrypt(vbTransactionKey, RSAEncryptionPadding.Pkcs1);
		}

		private static byte[] _Encrypt(byte[] vbKey, byte[] vbData)
		{
			using (Aes aAes = Aes.Create()) {
				aAes.Key = vbKey;
				return aAes.EncryptCbc(vbData, new byte[16], PaddingMode.ANSIX923);
			}
		}

		/// <summary>
		/// What the host sent: the transaction key opened with the user's E002 key, the segments
		/// joined, deciphered (AES-128-CBC, zero IV) and inflated.
		/// </summary>
		private byte[] _Decrypt(string sTransactionKey, byte[][] vvbSegments)
		{
			byte[] vbKey = m_aKeys.EncryptionKey.Decrypt(Convert.FromBase64String(sTransactionKey), RSAEncryptionPadding.Pkcs1);
			MemoryStream aData = new MemoryStream();
			foreach (byte[] vbSegment in vvbSegments)
				aData.Write(vbSegment, 0, vbSegment.Length);
			using (Aes aAes = Aes.Create()) {
				aAes.Key = vbKey;
				return _Inflate(aAes.DecryptCbc(aData.ToArray(), new byte[16], PaddingMode.ANSIX923));
			}
		}

		private static byte[] _Deflate(byte[] vbData)
		{
			MemoryStream aOut = new MemoryStream();
			using (ZLibStream aZip = new ZLibStream(aOut, CompressionLevel.Optimal, true))
				aZip.Write(vbData, 0, vbData.Length);
			return aOut.ToArray();
		}

		private static byte[] _Inflate(byte[] vbData)
		{
			MemoryStream aOut = new MemoryStream();
			using (ZLibStream aZip = new ZLibStream(new MemoryStream(vbData), CompressionMode.Decompress))
				aZip.CopyTo(aOut);
			return aOut.ToArray();
		}

		private static XmlDocument _ReadXml(byte[] vbXml)
		{
			XmlDocument aDoc = new XmlDocument();
			aDoc.XmlResolver = null;
			aDoc.Load(new MemoryStream(vbXml));
			return aDoc;
		}

		private static RSAParameters _ReadPubKey(XmlDocument aOrderData, string sInfo)
		{
			XmlElement xValue = (XmlElement)aOrderData.SelectSingleNode("//*[local-name()='" + sInfo + "']/*[local-name()='PubKeyValue']/*[local-name()='RSAKeyValue']");
			if (xValue == null)
				throw new EbicsException("No " + sInfo + " in HPB.");
			RSAParameters aKey = new RSAParameters();
			aKey.Modulus = Convert.FromBase64String(xValue.SelectSingleNode("*[local-name()='Modulus']").InnerText);
			aKey.Exponent = Convert.FromBase64String(xValue.SelectSingleNode("*[local-name()='Exponent']").InnerText);
			return aKey;
		}

		private static void _AddPubKeyValue(XmlElement xInfo, RSA aKey, string sNS)
		{
			RSAParameters aPublic = aKey.ExportParameters(false);
			XmlElement xValue = _Add(xInfo, "PubKeyValue", sNS);
			XmlElement xRSA = _Add(xValue, "ds:RSAKeyValue", DS);
			_Add(xRSA, "ds:Modulus", DS, Convert.ToBase64String(aPublic.Modulus));
			_Add(xRSA, "ds:Exponent", DS, Convert.ToBase64String(aPublic.Exponent));
			_Add(xValue, "TimeStamp", sNS, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
		}

		private static XmlElement _Add(XmlNode xParent, string sName, string sNS, string sText = null)
		{
			XmlDocument aDoc = (xParent as XmlDocument) ?? xParent.OwnerDocument;
			XmlElement xElement = aDoc.CreateElement(sName, sNS);
			if (sText != null)
				xElement.InnerText = sText;
			xParent.AppendChild(xElement);
			return xElement;
		}

		private static string _Hex(byte[] vb)
		{
			return Convert.ToHexString(vb).TrimStart('0').ToLowerInvariant();
		}

		private EbicsContact m_aContact;
		private EbicsUserKeys m_aKeys;
		private XmlNamespaceManager m_aNamespaces;
	}
}
