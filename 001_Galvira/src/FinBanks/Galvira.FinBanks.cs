/*
 * Reads a binary bank directory into memory and answers lookups by bank code or BIC, and
 * separately fetches one bank's data as XML from a web service. Read checks a 22-byte ASCII
 * preamble that carries the file version and keeps the rest as a flat run of records, each
 * starting with a big-endian tag word whose type and length bits are split by masks; nothing more
 * is parsed until a lookup. Lookups walk the records from the start, build a FinBanksInfo from a
 * bank record and resolve its name and server by ID through further walks, caching banks, strings
 * and servers in fields that Read clears. FinBanksRequest wraps WebClient, turns an XML reply into
 * the same FinBanksInfo shape and hands it to RequestCompleted through FinBanksRequestEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;

namespace Galvira.FinBanks {
	/// <summary>
	/// FINBANKS FILE
	/// </summary>
	public class FinBanksFile {
		/// <summary>
		/// Both preambles are 22 ASCII characters including the CR LF, matching PREAMBLE_LENGTH;
		/// Read compares the first 22 bytes with each and sets the file version from the one that
		/// matches.
		/// </summary>
		private const string PREAMBLE_V1 = "Galvira.FinBanks.dat\r\n";
		private const string PREAMBLE_V2 = "Galvira.FinBanks.002\r\n";
		private const int PREAMBLE_LENGTH = 22;
		
		/// <summary>
		/// Version 2 server records store their valid-from day as a day count added to this base;
		/// version 1 records get the base itself.
		/// </summary>
		static readonly DateTime BASEDATE = new DateTime(2000, 1, 1);
		/// <summary>
		/// Decodes the bytes of string records; bank BICs and the preamble are read as ASCII
		/// instead.
		/// </summary>
		static Encoding g_aEncoding = CodePagesEncodingProvider.Instance.GetEncoding(1252);

		/// <summary>
		/// Record bytes after the preamble; null until a successful Read, and every lookup returns
		/// null or nothing while it is null.
		/// </summary>
		byte[] m_vFileContent;
		int m_nFileVersion;
		/// <summary>
		/// Banks already built by FindBank or FindBankByBIC, searched linearly before any record
		/// walk; GetAllBanks neither reads nor fills it.
		/// </summary>
		List<FinBanksInfo> m_vBanksCache = new List<FinBanksInfo>();
		/// <summary>
		/// Keyed by record ID; a missing ID is stored as null too, so a failed lookup is not walked
		/// again.
		/// </summary>
		Dictionary<int, string> m_vStrings = new Dictionary<int, string>();
		Dictionary<int, FinBanksServer> m_vServers = new Dictionary<int, FinBanksServer>();

		public void Load(string sFilename) {
			if (null == sFilename)
				throw new ArgumentNullException();
			if (sFilename == "")
				throw new ArgumentException();

			// The stream is disposed when Read returns or throws.
			using (FileStream aFileStream = File.OpenRead(sFilename)) {
				Read(aFileStream);
			}
		}

		/// <summary>
		/// Reads the whole stream into one buffer, then keeps only the bytes after a recognised
		/// preamble; the stream stays open and owned by the caller.
		/// </summary>
		public void Read(Stream aStream) {
			if (null == aStream)
				throw new ArgumentNullException();

			// Clearing first keeps objects decoded from an earlier file from being returned for
			// the new one; if Read then throws, no content is left and lookups return null.
			m_vBanksCache.Clear();
			m_vStrings.Clear();
			m_vServers.Clear();
			m_vFileContent = null;
			m_nFileVersion = 0;

			// The buffer doubles as a size limit: a stream that fills all 256000 bytes is
			// rejected, so the largest accepted file is 255999 bytes.
			byte[] vFileBytes = new byte[256000];	// large enough for file containing M1..Max bank data sets
			int nBytes = 0;
			while (true) {
				int nRead = aStream.Read(vFileBytes, nBytes, vFileBytes.Length - nBytes);
				if (nRead <= 0) {
					break;
				}
				nBytes += nRead;
				// Checked after each read because a full buffer would make the next Read ask for
				// zero bytes and get 0, which would look like the end of the stream.
				if (nBytes == vFileBytes.Length) {
					throw new ApplicationException("FinBanks file too large!");
				}
			}

			if (nBytes < PREAMBLE_LENGTH) {
				throw new ApplicationException("FinBanks file too small!");
			}

			string sPreamble = Encoding.ASCII.GetString(vFileBytes, 0, PREAMBLE_LENGTH);
			switch (sPreamble) {
				case PREAMBLE_V1: m_nFileVersion = 1; break;
				case PREAMBLE_V2: m_nFileVersion = 2; break;
				default: throw new ApplicationException("Invalid FinBanks file.");
			}

			// Only the content is kept, so every offset used by the lookups counts from the first
			// record, not from the start of the file.
			int nContentLength = (nBytes - PREAMBLE_LENGTH);
			m_vFileContent = new byte[nContentLength];
			Buffer.BlockCopy(vFileBytes, PREAMBLE_LENGTH, m_vFileContent, 0, nContentLength);
		}

		/// <summary>
		/// Returns null for a null or empty code or before Read; otherwise serves from the cache,
		/// or walks the records and caches a found bank. The code must parse as an int, so a
		/// non-numeric code throws from int.Parse.
		/// </summary>
		public FinBanksInfo FindBank(string sBankCode) {
			if (null == sBankCode || sBankCode == "")
				return null;

			if (null == m_vFileContent)
				return null;

			foreach (FinBanksInfo aBankInfo in m_vBanksCache) {
				if (aBankInfo.BankCode == sBankCode)
					return aBankInfo;
			}

			FinBanksInfo aInfo = _ExtractBankByBankCode(sBankCode);
			if (null != aInfo) {
				m_vBanksCache.Add(aInfo);
			}

			return aInfo;
		}

		/// <summary>
		/// Matches cached banks first, then walks the records; a found bank goes into the same
		/// cache that FindBank searches.
		/// </summary>
		public FinBanksInfo FindBankByBIC(string sBIC) {
			if (null == sBIC || sBIC == "")
				return null;

			if (null == m_vFileContent)
				return null;

			// Padding to 11 with 'X' lets an 8-character BIC match its 11-character form:
			// "ABCDDEFF" and "ABCDDEFFXXX" both compare as "ABCDDEFFXXX".
			sBIC = sBIC.PadRight(11, 'X');

			foreach (FinBanksInfo aBankInfo in m_vBanksCache) {
				string sBICBank = aBankInfo.BIC;
				if (null != sBICBank && sBICBank.PadRight(11, 'X') == sBIC)
					return aBankInfo;
			}

			FinBanksInfo aInfo = _ExtractBankByBIC(sBIC);
			if (null != aInfo) {
				m_vBanksCache.Add(aInfo);
			}

			return aInfo;
		}

		/// <summary>
		/// Every bank of the file, in the order of its records.
		/// </summary>
		public IEnumerable<FinBanksInfo> GetAllBanks() {
			// Runs lazily as the caller enumerates, building a new FinBanksInfo for each bank
			// record without using or filling the bank cache.
			if (null == m_vFileContent)
				yield break;

			int index = 0;
			while (index < m_vFileContent.Length) {
				FinBanksRecordTag nTag = (FinBanksRecordTag)_DecodeWord(m_vFileContent, index);
				int nLength = (int)(nTag & FinBanksRecordTag.LengthMask);
				// A zero length would keep the index from moving, so the walk stops there; it also
				// ends when the index reaches the content length.
				if (nLength == 0)
					yield break;
				if ((nTag & FinBanksRecordTag.TypeMask) == FinBanksRecordTag.Bank)
					yield return _ExtractBankInfo(index, nLength);
				index += nLength;
			}
		}

		/// <summary>
		/// Goes through FindBank, so the same rules and caching apply; null when the bank is
		/// unknown or its record has server ID 0.
		/// </summary>
		public FinBanksServer FindServer(string sBankCode) {
			FinBanksInfo aInfo = FindBank(sBankCode);
			if (null == aInfo)
				return null;

			return aInfo.Server;
		}

		private FinBanksInfo _ExtractBankByBankCode(string sBankCode) {
			FinBanksInfo aInfo = null;

			// The bank record holds the code as a 4-byte integer, so the string is compared as a
			// number: "0123" finds the same record as "123".
			int nBankCode = int.Parse(sBankCode);
			int nOffset;
			int nLength;

			if (_FindTagID(FinBanksRecordTag.Bank, nBankCode, out nOffset, out nLength)) {
				aInfo = _ExtractBankInfo(nOffset, nLength);
			}
			return aInfo;
		}

		private FinBanksInfo _ExtractBankByBIC(string sBIC) {
			sBIC = sBIC.PadRight(11, 'X');
			int index = 0;
			// This cannot use _FindTagID because the BIC is not at the ID position; it compares
			// the ASCII tail after offset 10 of each bank record.
			while (index < m_vFileContent.Length) {
				FinBanksRecordTag nTag = (FinBanksRecordTag)_DecodeWord(m_vFileContent, index);
				int nLength = (int)(nTag & FinBanksRecordTag.LengthMask);
				
				// Bank records of 10 bytes or fewer carry no BIC and are skipped.
				if ((nTag & FinBanksRecordTag.TypeMask) == FinBanksRecordTag.Bank && nLength > 10) {
					string sBICBank = Encoding.ASCII.GetString(m_vFileContent, index + 10, nLength - 10);
					if (sBIC == sBICBank.PadRight(11, 'X')) {
						return _ExtractBankInfo(index, nLength);
					}
				}

				index += nLength;
			}

			return null;
		}

		/// <summary>
		/// Bank record layout from nOffset: tag word at 0, 4-byte bank code at 2, name string ID at
		/// 6, server ID at 8, and the BIC as ASCII from 10 to the record's end. The code string is
		/// rebuilt from the integer, so leading zeros are lost.
		/// </summary>
		private FinBanksInfo _ExtractBankInfo(int nOffset, int nLength) {
			string sBankCode = _DecodeBankCode(m_vFileContent, nOffset + 2).ToString();
			FinBanksInfo aInfo = new FinBanksInfo(sBankCode);
			aInfo.Source = FinBanksInfoSource.FinBanksFile;
			aInfo.BankName = _GetString(_DecodeWord(m_vFileContent, nOffset + 6));
			aInfo.Server = _GetServerInfo(_DecodeWord(m_vFileContent, nOffset + 8));
			if (nLength > 10) {
				aInfo.BIC = Encoding.ASCII.GetString(m_vFileContent, nOffset + 10, nLength - 10);
			}
			return aInfo;
		}

		/// <summary>
		/// ID 0 means no server. Found and not-found results are both cached, so each server ID is
		/// walked for at most once per Read.
		/// </summary>
		private FinBanksServer _GetServerInfo(int nServerID) {
			if (nServerID == 0)
				return null;

			FinBanksServer aInfo = null;
			if (!m_vServers.TryGetValue(nServerID, out aInfo)) {
				aInfo = _ExtractServerInfo(nServerID);
				m_vServers[nServerID] = aInfo;
			}
			return aInfo;
		}

		/// <summary>
		/// Server record layout after the 2-byte tag and 2-byte ID: words for flags, version and
		/// RDH version set, six string IDs, and in version 2 files a valid-from day count. Returns
		/// null if no server record has the ID.
		/// </summary>
		private FinBanksServer _ExtractServerInfo(int nServerID) {
			FinBanksServer aInfo = null;

			int nOffset;
			int nLength;

			if (_FindTagID(FinBanksRecordTag.Server, nServerID, out nOffset, out nLength)) {
				aInfo = new FinBanksServer();
				nOffset += 4;	// skip tag and serverID

				aInfo.Flags = (FinBanksServerFlags)_DecodeWord(m_vFileContent, nOffset);
				nOffset += 2;

				// The Version setter throws ArgumentOutOfRangeException for words above 999, and
				// the exception leaves this method and the lookup that called it.
				aInfo.Version = _DecodeWord(m_vFileContent, nOffset);
				nOffset += 2;

				// The setter accepts only 0 to 0x3FF, so a larger stored word throws here as well.
				aInfo.RdhVersionSet = (FinBanksRdhVersionSet)_DecodeWord(m_vFileContent, nOffset);
				nOffset += 2;

				int nTcpCommAddressID = _DecodeWord(m_vFileContent, nOffset);
				aInfo.TcpCommAddress = _GetString(nTcpCommAddressID);
				nOffset += 2;

				int nHttpCommAddressID = _DecodeWord(m_vFileContent, nOffset);
				aInfo.HttpCommAddress = _GetString(nHttpCommAddressID);
				nOffset += 2;

				int nUserLabelID = _DecodeWord(m_vFileContent, nOffset);
				aInfo.UserLabel = _GetString(nUserLabelID);
				nOffset += 2;

				int nCustLabelID = _DecodeWord(m_vFileContent, nOffset);
				aInfo.CustLabel = _GetString(nCustLabelID);
				nOffset += 2;

				int nAdviceID = _DecodeWord(m_vFileContent, nOffset);
				aInfo.Advice = _GetString(nAdviceID);
				nOffset += 2;

				int nUseBankCodeID = _DecodeWord(m_vFileContent, nOffset);
				aInfo.UseBankCode = _GetString(nUseBankCodeID);
				nOffset += 2;

				if (m_nFileVersion > 1) {
					int nValidFromOffset = _DecodeWord(m_vFileContent, nOffset);
					// Example: a stored word of 10 gives the base date plus ten days.
					aInfo.ValidFrom = BASEDATE.AddDays(nValidFromOffset);
					nOffset += 2;
				} else {
					aInfo.ValidFrom = BASEDATE;
				}
			}
			return aInfo;
		}

		/// <summary>
		/// String ID 0 stands for no string and yields null without a walk; other IDs are cached
		/// like servers.
		/// </summary>
		private string _GetString(int nStringID) {
			if (nStringID == 0)
				return null;

			string sString = null;

			if (!m_vStrings.TryGetValue(nStringID, out sString)) {
				sString = _ExtractString(nStringID);
				m_vStrings[nStringID] = sString;
			}
			return sString;
		}

		private string _ExtractString(int nStringID) {
			int nOffset;
			int nLength;
                                     
			if (_FindTagID(FinBanksRecordTag.String, nStringID, out nOffset, out nLength)) {
				// The text runs from after the tag and ID words to the record's end; a record of
				// length 4 gives an empty string.
				return g_aEncoding.GetString(m_vFileContent, nOffset + 4, nLength - 4);
			} 
			return null;
		}

		/// <summary>
		/// Walks records from the first, comparing type bits with nTagType and the ID at offset 2;
		/// bank records hold a 4-byte ID, other types a 2-byte word. Returns the first match's
		/// offset and full length, tag included; each call scans from the start of the content.
		/// </summary>
		private bool _FindTagID(FinBanksRecordTag nTagType, int nID, out int nOffset, out int nLength) {
			int index = 0;
			while (index < m_vFileContent.Length) {
				FinBanksRecordTag nTag = (FinBanksRecordTag)_DecodeWord(m_vFileContent, index);
				int nTagLength = (int)(nTag & FinBanksRecordTag.LengthMask);
				if ((nTag & FinBanksRecordTag.TypeMask) == nTagType) {
					int nTagID = (nTagType == FinBanksRecordTag.Bank) ? _DecodeBankCode(m_vFileContent, index + 2) : _DecodeWord(m_vFileContent, index + 2);
					if (nTagID == nID) {
						nOffset = index;
						nLength = nTagLength;
						return true;
					}
				}
				index += nTagLength;
			}

			nOffset = 0;
			nLength = 0;
			return false;
		}

		/// <summary>
		/// Big-endian unsigned 16-bit read: bytes 0x01, 0x2C give 300.
		/// </summary>
		private static int _DecodeWord(byte[] vb, int nOffset) {
			return (vb[nOffset] << 8) + vb[nOffset + 1];
		}

		/// <summary>
		/// Big-endian 32-bit read; a first byte of 0x80 or above gives a negative int.
		/// </summary>
		private static int _DecodeBankCode(byte[] vb, int nOffset) {
			return (vb[nOffset] << 24) + (vb[nOffset + 1] << 16) + (vb[nOffset + 2] << 8) + vb[nOffset + 3];
		}
	}


	///<summary>
	///FINBANKS INFO
	///</summary>
	public class FinBanksInfo {
		private FinBanksInfoSource	m_nSource;
		private string				m_sBankCode;
		private string				m_sBIC;
		private string				m_sBankName;
		private FinBanksServer		m_aServer;

		/// <summary>
		/// Only the bank code is required here; the other setters are internal, so outside this
		/// assembly the object is read-only once the file reader or the web request has filled it.
		/// </summary>
		public FinBanksInfo(string sBankCode) {
			if (null == sBankCode)
				throw new ArgumentNullException();
			if (sBankCode == "")
				throw new ArgumentException();

			m_sBankCode = sBankCode;
		}

		public FinBanksInfoSource Source {
			get { return m_nSource; }
			internal set { m_nSource = value; }
		}

		public string BankCode {
			get { return m_sBankCode; }
		}

		public string BIC {
			get { return m_sBIC; }
			internal set { m_sBIC = value; }
		}

		public string BankName {
			get { return m_sBankName; }
			internal set { m_sBankName = value; }
		}

		public FinBanksServer Server {
			get { return m_aServer; }
			internal set { m_aServer = value; }
		}
	}


	/// <summary>
	/// FINBANKS REQUEST
	/// </summary>
	public class FinBanksRequestEventArgs {
		private string m_sBankCode;
		private bool m_fCancelled;
		private string m_sErrorMessage;

		private FinBanksInfo m_aBanksInfo;

		/// <summary>
		/// Built by FinBanksRequest for each completed download; setters are internal, so handlers
		/// only read Cancelled, ErrorMessage or BanksInfo, which stays null when the reply had no
		/// bank name.
		/// </summary>
		internal FinBanksRequestEventArgs(string sBankCode) {
			m_sBankCode = sBankCode;
		}

		public string BankCode {
			get { return m_sBankCode; }
		}

		public bool Cancelled {
			get { return m_fCancelled; }
		}

		internal void SetCancelled(bool fCancelled) {
			m_fCancelled = fCancelled;
		}

		public string ErrorMessage {
			get { return m_sErrorMessage; }
		}

		internal void SetErrorMessage(string sErrorMessage) {
			m_sErrorMessage = sErrorMessage;
		}

		public FinBanksInfo BanksInfo {
			get { return m_aBanksInfo; }
		}

		internal void SetBanksInfo(FinBanksInfo aBanksInfo) {
			m_aBanksInfo = aBanksInfo;
		}
	}

	/// <summary>
	/// One download runs at a time: starting another request or changing the URL cancels the
	/// outstanding one through CancelAsync.
	/// </summary>
	public class FinBanksRequest : WebClient {
		private string m_sURL = "https://galvira.com/finbanks/query.php";
		private string m_sBankCode;

		public FinBanksRequest() {
			// DownloadStringAsync decodes the reply with this encoding.
			this.Encoding = Encoding.UTF8;
		}

		public event FinBanksRequestEventHandler RequestCompleted;

		/// <summary>
		/// The URL used to request bank data over the Internet.
		/// </summary>
		public string URL {
			get { return m_sURL; }
			set {
				if (value != m_sURL) {
					m_sURL = value;
					// Changing the URL cancels any download begun against the old one; assigning
					// the same value does nothing.
					CancelAsync();
				}
			}
		}

		/// <summary>
		/// The bank code specified in the call to BeginRequest()
		/// </summary>
		public string BankCode {
			get { return m_sBankCode; }
		}

		/// <summary>
		/// Asynchronously request bank data over the Internet.
		/// </summary>
		/// <param name="sBankCode">The bank identification code to request data for.</param>
		public void BeginRequest(string sBankCode) {
			if (null == sBankCode)
				throw new ArgumentNullException();
			if (sBankCode == "")
				throw new ArgumentException();

			// The previous download is cancelled before the bank code is replaced, so the stored
			// code matches the newest request.
			CancelAsync();

			m_sBankCode = sBankCode;

			// form the web request from the base URL and the bank code
			UriBuilder xUriBuilder = new UriBuilder(m_sURL);
			// Any query already in m_sURL is replaced, not extended.
			xUriBuilder.Query = "bankCode=" + sBankCode + "&format=XML";
			DownloadStringAsync(xUriBuilder.Uri);
		}

		/// <summary>
		/// Cancel the outstanding bank data request.
		/// </summary>
		public void CancelRequest() {
			CancelAsync();
			// Cleared so a completion arriving after this call reports a null BankCode.
			m_sBankCode = null;
		}

		#region WebClient overrides

		/// <summary>
		/// Turns the WebClient completion into one RequestCompleted call, checked in order:
		/// cancelled, transport error, then parsed XML. Any exception while parsing, such as a
		/// malformed document or a non-numeric hbciVersion, becomes the error message instead of
		/// escaping.
		/// </summary>
		protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs aArgs) {
			FinBanksRequestEventArgs xRequestEventArgs = new FinBanksRequestEventArgs(m_sBankCode);

			if (aArgs.Cancelled) {
				xRequestEventArgs.SetCancelled(true);
			} else if (null != aArgs.Error) {
				xRequestEventArgs.SetErrorMessage(aArgs.Error.Message);
			} else {
				try {
					XmlDocument xDoc = new XmlDocument();
					// With no resolver the parser does not fetch DTDs or external entities named
					// in the reply.
					xDoc.XmlResolver = null;
					xDoc.LoadXml(aArgs.Result);

					FinBanksInfo aInfo = new FinBanksInfo(m_sBankCode);
					aInfo.Source = FinBanksInfoSource.FinBanksRequest;

					XmlElement xRootElement = xDoc.DocumentElement;
					aInfo.BankName = _GetElementString(xRootElement, "bankName");
					aInfo.BIC = _GetElementString(xRootElement, "bic");

					string sTcpCommAddress = _GetElementString(xRootElement, "hostName");
					string sHttpCommAddress = _GetElementString(xRootElement, "url");

					// A server object is built only when the reply names a host or a URL;
					// otherwise Server stays null.
					if (null != sTcpCommAddress || null != sHttpCommAddress) {
						FinBanksServer aInfoServer = new FinBanksServer();
						aInfo.Server = aInfoServer;

						string sAltBankCode = _GetElementString(xRootElement, "bankCode");
						// UseBankCode is set only when the reply's bankCode differs: a request for
						// "100" answered with "200" sets "200".
						if (null != sAltBankCode && sAltBankCode != m_sBankCode) {
							aInfoServer.UseBankCode = sAltBankCode;
						}

						aInfoServer.TcpCommAddress = sTcpCommAddress;
						aInfoServer.HttpCommAddress = sHttpCommAddress;

						string sVersion = _GetElementString(xRootElement, "hbciVersion");
						if (sVersion != null) {
							
							// int.Parse throws on non-numeric text and the Version setter throws
							// outside 0 to 999; both land in the catch below.
							aInfoServer.Version = int.Parse(sVersion);
						}
						aInfoServer.UserLabel = _GetElementString(xRootElement, "userLabel");
						aInfoServer.CustLabel = _GetElementString(xRootElement, "custLabel");
						aInfoServer.Advice = _GetElementString(xRootElement, "adviceText");
					}

					// A reply without a bank name counts as not found: BanksInfo is null and no
					// error message is set.
					if (null == aInfo.BankName || aInfo.BankName == "") {
						aInfo = null;
					}

					xRequestEventArgs.SetBanksInfo(aInfo);
				} catch (Exception ex) {
					xRequestEventArgs.SetErrorMessage(ex.Message);
				}
			}

			OnRequestCompleted(xRequestEventArgs);
			// Cleared after the handlers run, so they still see the requested code in the event
			// args and in BankCode.
			m_sBankCode = null;
		}

		protected virtual void OnRequestCompleted(FinBanksRequestEventArgs e) {
			if (null != RequestCompleted) {
				RequestCompleted(this, e);
			}
		}

		#endregion WebClient overrides

		/// <summary>
		/// Reads the first direct child element with that name; missing, empty or whitespace-only
		/// content returns null, other text comes back trimmed.
		/// </summary>
		private static string _GetElementString(XmlElement xmlParent, string sTag) {
			XmlElement xmlElement = xmlParent[sTag];
			if (null == xmlElement)
				return null;

			string sString = xmlElement.InnerText.Trim();
			if (sString == "")
				return null;

			return sString;
		}
	}

	/// <summary>
	/// FINBANKS SERVER
	/// </summary>
	public class FinBanksServer {
		FinBanksServerFlags m_nFlags;
		FinBanksRdhVersionSet m_nRdhVersionSet;
		int m_nVersion;
		string m_sTcpCommAddress;
		string m_sHttpCommAddress;
		string m_sUserLabel;
		string m_sCustLabel;
		string m_sAdvice;
		string m_sUseBankCode;
		DateTime m_tValidFrom;

		public FinBanksServerFlags Flags {
			get { return m_nFlags; }
			set { m_nFlags = value; }
		}

		public FinBanksRdhVersionSet RdhVersionSet {
			get { return m_nRdhVersionSet; }
			set {
				// Only 0 to 0x3FF are accepted; the file reader assigns a 16-bit word here, so
				// larger words throw.
				if ((int)value < 0 || (int)value > 0x3FF)
					throw new ArgumentOutOfRangeException();

				m_nRdhVersionSet = value;
			}
		}

		public int Version {
			get { return m_nVersion; }
			set {
				// Both the file reader and the web reply go through this 0 to 999 check.
				if (value < 0 || value > 999)
					throw new ArgumentOutOfRangeException();

				m_nVersion = value;
			}
		}

		public string TcpCommAddress {
			get { return m_sTcpCommAddress; }
			set { m_sTcpCommAddress = value; }
		}

		public string HttpCommAddress {
			get { return m_sHttpCommAddress; }
			set { m_sHttpCommAddress = value; }
		}

		public string UserLabel {
			get { return m_sUserLabel; }
			set { m_sUserLabel = value; }
		}

		public string CustLabel {
			get { return m_sCustLabel; }
			set { m_sCustLabel = value; }
		}

		public string Advice {
			get { return m_sAdvice; }
			set { m_sAdvice = value; }
		}

		public string UseBankCode {
			get { return m_sUseBankCode; }
			set { m_sUseBankCode = value; }
		}

		public DateTime ValidFrom {
			get { return m_tValidFrom; }
			set { m_tValidFrom = value; }
		}
	}
}
