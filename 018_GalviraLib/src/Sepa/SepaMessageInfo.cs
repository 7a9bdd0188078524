using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Galvira.Sepa
{
	/// <summary>
	/// Kind of an ISO 20022 message. The pain kinds have the number of their message family
	/// (pain.001, pain.008), the camt kinds theirs (camt.052, camt.053).
	/// </summary>
	public enum SepaMessageType
	{
		Undefined = 0,
		CreditTransfer = 1,						// pain.001
		SingleCreditTransfer = 1,
		CustomerCreditTransferInitiation = 1,
		pain_001_001_05 = 1,
		DirectDebit = 8,						// pain.008
		SingleDirectDebit = 8,
		CustomerDirectDebitInitiation = 8,
		pain_008 = 8,
		Camt052 = 52,							// camt.052 account report
		CAMT052 = 52,
		Camt053 = 53							// camt.053 statement
	}

	/// <summary>
	/// Yes, no or not given, e.g. for the batch booking flag (BtchBookg).
	/// </summary>
	public enum SepaTriState
	{
		Default = 0,
		Unspecified = 0,
		True = 1,
		False = 2,
		No = 2
	}

	/// <summary>
	/// The message formats this library reads and writes; higher values are newer formats. The
	/// ZKA (DK) formats are those of the German banking industry, the AT ones those of the Austrian
	/// Stuzza rulebooks.
	/// </summary>
	public enum SepaWellKnownMessageInfos
	{
		Undefined = 0,
		Pain00100202,					// pain.001.001.02
		Pain00100102ZKA_BdbOeV2,		// pain.001.001.02 DK 2.3
		Pain00100203AT_StuzzaV5Ext,		// pain.001.001.02 AT rulebook 3.2
		Pain00100103ZKA_BdbOeV2,		// pain.001.002.02 DK 2.4
		Pain00100102ZKA_BdbOeV23,		// pain.001.002.03 DK 2.5
		Pain_001_002_03 = Pain00100102ZKA_BdbOeV23,
		Pain00100109ZKA_BdbOeV23,		// pain.001.003.03 DK 2.7
		Pain00100203AT_StuzzaV4Ext,		// pain.001.001.03 AT rulebook 4.0
		Pain00100203AT_StuzzaV32,		// pain.001.001.03 AT rulebook 5.0
		Pain00100203AT_StuzzaV3Ext,		// pain.001.001.03 AT rulebook 6.0
		Pain00100303,					// pain.001.001.03
		Pain00800101,					// pain.008.001.01
		Pain00800101ZKA_BdbOeV2,		// pain.008.001.01 DK 2.3
		Pain00800102AT_StuzzaV5Ext,		// pain.008.001.01 AT rulebook 3.2
		Pain00800202ZKA_BdbOeV2,		// pain.008.002.01 DK 2.4
		Pain00800202ZKA_BdbOeV23,		// pain.008.002.02 DK 2.5
		Pain_008_002_02 = Pain00800202ZKA_BdbOeV23,
		Pain00800303ZKA_BdbOeV23,		// pain.008.003.02 DK 2.7
		Pain00800102AT_StuzzaV4Ext,		// pain.008.001.02 AT rulebook 4.0
		Pain00800102AT_StuzzaV32,		// pain.008.001.02 AT rulebook 5.0
		Pain00800102AT_StuzzaV3Ext,		// pain.008.001.02 AT rulebook 6.0
		Pain00800202,					// pain.008.001.02
		camt052,						// camt.052.001.02
		camt053,						// camt.053.001.02
		Camt053d4						// camt.053.001.04
	}

	/// <summary>
	/// The identity of a message format: its identifier (e.g. "pain.001.003.03"), XML namespace
	/// and kind. Creates the empty message of its kind.
	/// </summary>
	public class SepaMessageInfo
	{
		private SepaMessageInfo(SepaWellKnownMessageInfos nWellKnown, string sIdentifier, string sNamespace)
		{
			m_nWellKnown = nWellKnown;
			m_sIdentifier = sIdentifier;
			m_sNamespace = sNamespace ?? (ISONAMESPACE + sIdentifier);
			m_nMessageType = _GetMessageType(sIdentifier);
		}

		public static SepaMessageInfo Create(SepaWellKnownMessageInfos nWellKnown)
		{
			foreach (SepaMessageInfo aInfo in g_vWellKnown) {
				if (aInfo.m_nWellKnown == nWellKnown) return aInfo;
			}
			throw new ArgumentException("Unknown SEPA message format " + nWellKnown);
		}

		/// <summary>The well-known formats of a message kind.</summary>
		public static SepaMessageInfo[] GetAllWellKnownMessageInfos(SepaMessageType nMessageType)
		{
			List<SepaMessageInfo> vInfos = new List<SepaMessageInfo>();
			foreach (SepaMessageInfo aInfo in g_vWellKnown) {
				if (aInfo.m_nMessageType == nMessageType) vInfos.Add(aInfo);
			}
			return vInfos.ToArray();
		}

		/// <summary>
		/// The DK format of a format name such as "urn:iso:std:iso:20022:tech:xsd:pain.001.003.03"
		/// or "sepade.pain.001.001.02.xsd"; Undefined when there is none.
		/// </summary>
		public static SepaWellKnownMessageInfos GetZkaWellKnownMessageInfo(string sFormat)
		{
			string sIdentifier = ExtractIdentifier(sFormat);
			if (sIdentifier == null) return SepaWellKnownMessageInfos.Undefined;
			foreach (SepaMessageInfo aInfo in g_vWellKnown) {
				if (aInfo.m_sIdentifier == sIdentifier && aInfo.m_nWellKnown.ToString().Contains("ZKA")) {
					return aInfo.m_nWellKnown;
				}
			}
			// formats without a DK variant, e.g. pain.001.001.03
			foreach (SepaMessageInfo aInfo in g_vWellKnown) {
				if (aInfo.m_sIdentifier == sIdentifier && !aInfo.m_nWellKnown.ToString().Contains("AT_")) {
					return aInfo.m_nWellKnown;
				}
			}
			return SepaWellKnownMessageInfos.Undefined;
		}

		/// <summary>The format of a document read with the given namespace or identifier.</summary>
		internal static SepaMessageInfo FindOrCreate(string sNamespace)
		{
			string sIdentifier = ExtractIdentifier(sNamespace);
			if (sIdentifier == null) {
				throw new SepaException(SepaExceptionCode.InvalidDocument, "Unknown SEPA message format " + sNamespace);
			}
			SepaWellKnownMessageInfos nWellKnown = GetZkaWellKnownMessageInfo(sIdentifier);
			if (nWellKnown != SepaWellKnownMessageInfos.Undefined && Create(nWellKnown).m_sNamespace == sNamespace) {
				return Create(nWellKnown);
			}
			foreach (SepaMessageInfo aInfo in g_vWellKnown) {
				if (aInfo.m_sNamespace == sNamespace) return aInfo;
			}
			return new SepaMessageInfo(SepaWellKnownMessageInfos.Undefined, sIdentifier, sNamespace);
		}

		internal static string ExtractIdentifier(string sFormat)
		{
			if (sFormat == null) return null;
			Match aMatch = g_aIdentifierRegex.Match(sFormat);
			return aMatch.Success ? aMatch.Value : null;
		}

		/// <summary>The format identifier, e.g. "pain.001.003.03" or "camt.053.001.02".</summary>
		public string PainIdentifier
		{
			get { return m_sIdentifier; }
		}

		internal string Namespace
		{
			get { return m_sNamespace; }
		}

		internal SepaMessageType MessageType
		{
			get { return m_nMessageType; }
		}

		/// <summary>
		/// The old pain formats (pain.001.001.02, pain.001.002.02, pain.008.001.01,
		/// pain.008.002.01) name the root element after the format and group the payments.
		/// </summary>
		internal bool IsOldPain
		{
			get {
				return m_sIdentifier.EndsWith(".02") && m_sIdentifier.StartsWith("pain.001")
					|| m_sIdentifier.EndsWith(".01") && m_sIdentifier.StartsWith("pain.008");
			}
		}

		/// <summary>
		/// The element name of BICs: "BICFI" in the ISO versions from 2013 on (pain.001.001.04,
		/// pain.008.001.03, camt.05x.001.04), else "BIC".
		/// </summary>
		internal string BicTagName
		{
			get {
				int nVersion = Int32.Parse(m_sIdentifier.Substring(13, 2));
				bool fIso = m_sIdentifier.Substring(9, 3) == "001";
				int nFirst = m_sIdentifier.StartsWith("pain.008") ? 3 : 4;
				return (fIso && nVersion >= nFirst) ? "BICFI" : "BIC";
			}
		}

		/// <summary>A new empty message of this format's kind.</summary>
		public SepaMessage NewMessage()
		{
			switch (m_nMessageType) {
				case SepaMessageType.CreditTransfer:
					return new SepaCreditTransferPaymentInitiation();
				case SepaMessageType.DirectDebit:
					return new SepaDirectDebitPaymentInitiation();
				case SepaMessageType.Camt052:
					return new SepaBankToCustomerAccountReport("BkToCstmrAcctRpt");
				case SepaMessageType.Camt053:
					return new SepaBankToCustomerStatement("BkToCstmrStmt");
				default:
					throw new SepaException(SepaExceptionCode.InvalidDocument, "Unsupported SEPA message " + m_sIdentifier);
			}
		}

		private static SepaMessageType _GetMessageType(string sIdentifier)
		{
			switch (sIdentifier.Substring(0, 8)) {
				case "pain.001": return SepaMessageType.CreditTransfer;
				case "pain.008": return SepaMessageType.DirectDebit;
				case "camt.052": return SepaMessageType.Camt052;
				case "camt.053": return SepaMessageType.Camt053;
				default: return SepaMessageType.Undefined;
			}
		}

		private const string ISONAMESPACE = "urn:iso:std:iso:20022:tech:xsd:";

		private static readonly Regex g_aIdentifierRegex = new Regex(@"(pain|camt)\.\d{3}\.\d{3}\.\d{2}");

		private static readonly SepaMessageInfo[] g_vWellKnown = {
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100202, "pain.001.001.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100102ZKA_BdbOeV2, "pain.001.001.02", "urn:sepade:xsd:pain.001.001.02"),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV5Ext, "pain.001.001.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100103ZKA_BdbOeV2, "pain.001.002.02", "urn:swift:xsd:$pain.001.002.02"),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100102ZKA_BdbOeV23, "pain.001.002.03", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100109ZKA_BdbOeV23, "pain.001.003.03", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV4Ext, "pain.001.001.03", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV32, "pain.001.001.03", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100203AT_StuzzaV3Ext, "pain.001.001.03", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00100303, "pain.001.001.03", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800101, "pain.008.001.01", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800101ZKA_BdbOeV2, "pain.008.001.01", "urn:sepade:xsd:pain.008.001.01"),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV5Ext, "pain.008.001.01", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800202ZKA_BdbOeV2, "pain.008.002.01", "urn:swift:xsd:$pain.008.002.01"),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800202ZKA_BdbOeV23, "pain.008.002.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800303ZKA_BdbOeV23, "pain.008.003.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV4Ext, "pain.008.001.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV32, "pain.008.001.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800102AT_StuzzaV3Ext, "pain.008.001.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Pain00800202, "pain.008.001.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.camt052, "camt.052.001.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.camt053, "camt.053.001.02", null),
			new SepaMessageInfo(SepaWellKnownMessageInfos.Camt053d4, "camt.053.001.04", null)
		};

		private readonly SepaWellKnownMessageInfos m_nWellKnown;
		private readonly string m_sIdentifier;
		private readonly string m_sNamespace;
		private readonly SepaMessageType m_nMessageType;
	}
}
