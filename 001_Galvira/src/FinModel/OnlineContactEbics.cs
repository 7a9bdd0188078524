using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Galvira.AppBase;
using Galvira.EBICS;
using Galvira.Printing;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineContactEbicsContainerType

	/// <summary>
	/// How the orders of a contact are packed: each on its own, or for a service centre (SRZ).
	/// </summary>
	public enum OnlineContactEbicsContainerType
	{
		None = 0,
		Srz = 1
	}

	public static class OnlineContactEbicsContainerTypeConverter
	{
		public static string[] GetAllDescriptions()
		{
			return new string[] {
				Txt.Get("OnlineContactEbicsContainerType_None"),
				Txt.Get("OnlineContactEbicsContainerType_Srz") };
		}

		public static object[] GetAllObjects()
		{
			return new object[] { OnlineContactEbicsContainerType.None, OnlineContactEbicsContainerType.Srz };
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineContactEbics

	/// <summary>
	/// A contact that reaches its bank by EBICS (Galvira.EBICS). The EBICS contact (host,
	/// partner and user, keys) is kept with the contact data as XML; the PIN of the contact is the
	/// password of the user's keys. Initialising sends the user's keys (INI, HIA), synchronising
	/// fetches the host's keys (HPB) and the accounts (HTD); statements come as MT940 (STA) or
	/// camt.053 (C53), orders go as pain documents (CCT, CDD).
	/// </summary>
	public class OnlineContactEbics : OnlineContact
	{
		internal const string CONTACTSFOLDERNAME = "ContactsEBICS";
		private const string EBICSCONTACTKEY = "EbicsContact";

		internal OnlineContactEbics(Model aModel, OnlineContactData aContactData, EbicsContact aEbicsContact) : base(aModel)
		{
			m_aContactData = aContactData;
			m_aEbicsContact = aEbicsContact;
			m_aEbicsContact.Changed += EbicsContact_Changed;
		}

		/// <summary>
		/// A contact read from the wallet; null when its data holds no EBICS contact.
		/// </summary>
		internal static OnlineContactEbics Load(Model aModel, OnlineContactData aContactData)
		{
			string sEbicsContact = aContactData.GetAttribute(EBICSCONTACTKEY);
			if (sEbicsContact == null)
				return null;
			return new OnlineContactEbics(aModel, aContactData, EbicsContact.Load(sEbicsContact));
		}

		public EbicsContact EbicsContact
		{
			get { return m_aEbicsContact; }
		}

		/// <summary>
		/// Writes the contact data (a new contact gets its file).
		/// </summary>
		public new void Save()
		{
			m_aContactData.SetAttribute(EBICSCONTACTKEY, m_aEbicsContact.Save());
			if (String.IsNullOrEmpty(m_aContactData.Filename))
				m_aContactData.SaveAs(CONTACTSFOLDERNAME + Path.DirectorySeparatorChar + Util.GenerateGuid().ToString());
			else
				m_aContactData.Save();
		}

		#region Identity

		public override string ContactName		{ get { return m_aContactData.ContactName; } set { m_aContactData.ContactName = value; } }
		public override string UserID			{ get { return m_aEbicsContact.UserID; } set { m_aEbicsContact.UserID = value; } }
		public override string CustomerID		{ get { return m_aEbicsContact.PartnerID; } set { m_aEbicsContact.PartnerID = value; } }
		public override string Internet			{ get { return m_aEbicsContact.HostURL; } set { m_aEbicsContact.HostURL = value; } }
		public override string TanProcedure		{ get { return null; } set { } }
		public override OnlineContactProtocol Protocol		{ get { return OnlineContactProtocol.EBICS; } }
		public override OnlineContact ParentContact			{ get { return null; } }

		public string HostID
		{
			get { return m_aEbicsContact.HostID; }
			set { m_aEbicsContact.HostID = value; }
		}

		public override string BankCode
		{
			get {
				string sBankCode;
				return m_aEbicsContact.Parameters.TryGetValue("BankCode", out sBankCode) ? sBankCode : null;
			}
			set { m_aEbicsContact.Parameters["BankCode"] = value; }
		}

		public override int Version
		{
			get { return (int)m_aEbicsContact.Version; }
			set { m_aEbicsContact.Version = (EbicsVersion)value; }
		}

		public override OnlineContactSecurityMediaType SecurityMediaType
		{
			get {
				switch (m_aEbicsContact.SecurityMediumType) {
					case EbicsSecurityMediumType.File:		return OnlineContactSecurityMediaType.KeyFile;
					case EbicsSecurityMediumType.SmartCard:	return OnlineContactSecurityMediaType.SmartCard;
				}
				return OnlineContactSecurityMediaType.None;
			}
		}

		/// <summary>
		/// The key file of a contact whose keys are in a file; setting it points the contact at
		/// another key file.
		/// </summary>
		public override string SecurityMediaID
		{
			get { return m_aEbicsContact.KeyFilePath; }
			set {
				string sMessage;
				if (value != null && value != m_aEbicsContact.KeyFilePath)
					m_aEbicsContact.AdoptSecurityKeyFile(value, null, false, false, out sMessage);
			}
		}

		protected override string Pin			{ get { return m_aContactData.Pin; } set { m_aContactData.Pin = value; } }

		protected override OnlineContactPinState PinState
		{
			get {
				string sState = m_aContactData.GetAttribute("PinState");
				return (sState != null) ? (OnlineContactPinState)int.Parse(sState) : OnlineContactPinState.Null;
			}
			set { m_aContactData.SetAttribute("PinState", ((int)value).ToString()); }
		}

		public override OnlineContactStatus Status
		{
			get {
				if (!m_aEbicsContact.UserKeysSent)
					return OnlineContactStatus.New;
				return m_aEbicsContact.HaveBankKeys ? OnlineContactStatus.Success : OnlineContactStatus.Pending;
			}
		}

		/// <summary>
		/// The accounts of the wallet that use this contact.
		/// </summary>
		public IEnumerable<Acct> Accts
		{
			get {
				List<Acct> vAccts = new List<Acct>();
				foreach (Acct aAcct in Model.Accts)
					if (aAcct.ContactName == ContactName)
						vAccts.Add(aAcct);
				return vAccts;
			}
		}

		#endregion
		#region Settings

		public EbicsAuthorisationLevel AuthorisationLevel
		{
			get { return (EbicsAuthorisationLevel)_GetInt("AuthorisationLevel"); }
			set { m_aContactData.SetAttribute("AuthorisationLevel", ((int)value).ToString()); }
		}

		public OnlineContactEbicsContainerType ContainerType
		{
			get { return (OnlineContactEbicsContainerType)_GetInt("ContainerType"); }
			set { m_aContactData.SetAttribute("ContainerType", ((int)value).ToString()); }
		}

		public string ServiceCenterId			{ get { return _GetString("ServiceCenterId", null); } set { m_aContactData.SetAttribute("ServiceCenterId", value); } }
		public string SepaRemittOrderType		{ get { return _GetString("SepaRemittOrderType", "CCT"); } set { m_aContactData.SetAttribute("SepaRemittOrderType", value); } }
		public string SepaInstPaymtOrderType	{ get { return _GetString("SepaInstPaymtOrderType", "CIP"); } set { m_aContactData.SetAttribute("SepaInstPaymtOrderType", value); } }
		public string StatementOrderType		{ get { return _GetString("StatementOrderType", "STA"); } set { m_aContactData.SetAttribute("StatementOrderType", value); } }
		public string ReportOrderType			{ get { return _GetString("ReportOrderType", "C52"); } set { m_aContactData.SetAttribute("ReportOrderType", value); } }
		public string ProtocolOrderType			{ get { return _GetString("ProtocolOrderType", "HAC"); } set { m_aContactData.SetAttribute("ProtocolOrderType", value); } }
		public bool InterimTransactionReports	{ get { return _GetInt("InterimTransactionReports") != 0; } set { m_aContactData.SetAttribute("InterimTransactionReports", value ? "1" : "0"); } }
		public bool ProtocolDownloads			{ get { return _GetInt("ProtocolDownloads") != 0; } set { m_aContactData.SetAttribute("ProtocolDownloads", value ? "1" : "0"); } }
		public bool PushNotifications			{ get { return _GetInt("PushNotifications") != 0; } set { m_aContactData.SetAttribute("PushNotifications", value ? "1" : "0"); } }

		#endregion
		#region Capabilities

		public override bool NeedInitialisation
		{
			get { return !m_aEbicsContact.UserKeysSent; }
		}

		public override bool NeedSynchronisation
		{
			get { return m_aEbicsContact.UserKeysSent && !m_aEbicsContact.HaveBankKeys; }
		}

		public override bool CanCreateIniLetter
		{
			get { return m_aEbicsContact.HaveUserKeys; }
		}

		public override bool CanExternalizeKeyFile
		{
			get { return m_aEbicsContact.HaveUserKeys; }
		}

		public override bool CanInternalizeKeyFile
		{
			get { return m_aEbicsContact.SecurityMediumType == EbicsSecurityMediumType.File; }
		}

		public override string ExternalizeKeyFile(string sFilePath, string sPassword, string sFilePassword, bool fAdoptKeyFile)
		{
			string sMessage;
			try {
				m_aEbicsContact.ExportKeyFile(sFilePath, sPassword, sFilePassword);
			}
			catch (CryptographicException) {
				return Txt.Get("OnlineContactEbics_WrongPassword");
			}
			catch (Exception ex) {
				return ex.Message;
			}
			if (fAdoptKeyFile && !m_aEbicsContact.AdoptSecurityKeyFile(sFilePath, sFilePassword, false, false, out sMessage))
				return sMessage;
			return null;
		}

		public override string InternalizeKeyFile(string sPassword)
		{
			string sMessage;
			return m_aEbicsContact.AdoptSecurityKeyFile(m_aEbicsContact.KeyFilePath, sPassword, true, true, out sMessage) ? null : sMessage;
		}

		public override bool SupportsStatement(Acct aAcct)
		{
			return aAcct != null && aAcct.ContactName == ContactName;
		}

		public override bool SupportsOrder(Acct aAcct, OutboxOrderType nOrderType)
		{
			return aAcct != null && aAcct.ContactName == ContactName && _GetOrderType(nOrderType) != null;
		}

		#endregion
		#region Operations

		/// <summary>
		/// Sends the user's keys (INI, HIA); the contact then waits for the bank to activate them
		/// after the INI letter.
		/// </summary>
		protected override bool OnInitialize()
		{
			if (!_OpenClient())
				return false;
			try {
				Docket.Append(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_SendINI"));
				if (!_Check(() => m_aClient.SendINI()))
					return false;
				Docket.Append(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_SendHIA"));
				if (!_Check(() => m_aClient.SendHIA()))
					return false;
				m_aEbicsContact.UserKeysSent = true;
				Docket.Append(OnlineDocketIcon.Success, Txt.Get("OnlineContactEbics_IniLetterNeeded"));
				if (Model.Contacts.FindContact(ContactName) == null)
					Model.Contacts.AddContact(this);
				Save();
				return true;
			}
			finally {
				_CloseClient();
			}
		}

		/// <summary>
		/// Fetches the host's keys (HPB) and the accounts of the partner (HTD); a contact that got
		/// them is added to the wallet.
		/// </summary>
		protected override bool OnSynchronise(IList<Acct> vAcctList, IList<string> vTanMediaList)
		{
			if (!OnConnect(vAcctList))
				return false;
			OnDisconnect(false);
			if (Model.Contacts.FindContact(ContactName) == null)
				Model.Contacts.AddContact(this);
			Save();
			return true;
		}

		protected override bool OnConnect(IList<Acct> vAcctList)
		{
			if (!_OpenClient())
				return false;
			bool fConnected = false;
			try {
				if (!m_aEbicsContact.HaveBankKeys) {
					Docket.Append(OnlineDocketIcon.Progress, Txt.Get("OnlineContactEbics_DownloadHPB"));
					if (!_Check(() => m_aClient.DownloadHPB()))
						return false;
					Save();
				}
				if (vAcctList != null)
					_DownloadAccts(vAcctList);
				fConnected = true;
				return true;
			}
			finally {
				if (!fConnected)
					_CloseClient();
			}
		}

		protected override void OnDisconnect(bool fAbort)
		{
			_CloseClient();
		}

		protected override void OnSave()
		{
			Save();
		}

		protected override void OnDelete()
		{
			m_aContactData.Delete();
		}

		/// <summary>
		/// MT940 statements (STA) or a zip of camt.053 documents (C53), from the first date to
		/// today; the statements of the account are converted.
		/// </summary>
		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance)
		{
			aBookedBalance = null;
			string sOrderType = StatementOrderType;
			byte[] vbData = null;
			Docket.Append(OnlineDocketIcon.SendRecv, sOrderType);
			if (!_Check(() => m_aClient.Download(sOrderType, tFromDate.IsNull ? (DateTime?)null : tFromDate.ToDateTime(), DateTime.Today, out vbData)))
				return OnlineContactResult.Error;
			if (vbData == null)
				return OnlineContactResult.Success;

			if (sOrderType == "STA") {
				SwiftStatementReader aReader = new SwiftStatementReader(new SwiftReader(new MemoryStream(vbData)), 940);
				for (SwiftStatement aStmt = SwiftStatement.ReadMT940(aReader, false); aStmt != null; aStmt = SwiftStatement.ReadMT940(aReader, false)) {
					SwiftBalance aClosing = aStmt.ClosingBalance;
					if (aAcct.MatchSwiftField25(aStmt.AccountIdentification, aClosing != null ? aClosing.Currency : null))
						aBookedBalance = Model.ConvertSwiftStmt(aAcct, aStmt, vBookedEntries) ?? aBookedBalance;
				}
			}
			else {
				using (ZipArchive aZip = new ZipArchive(new MemoryStream(vbData), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry aEntry in aZip.Entries)
						using (Stream aStream = aEntry.Open()) {
							SepaStatement aStmt = ((SepaBankToCustomerMessage)SepaDocument.NewDocument(aStream).Message).Statement;
							if (aStmt != null && aAcct.IBAN != null && aStmt.Account.IBAN == aAcct.IBAN)
								aBookedBalance = Model.ConvertCamtStmt(aAcct, aStmt, vBookedEntries) ?? aBookedBalance;
						}
			}
			return OnlineContactResult.Success;
		}

		/// <summary>
		/// Uploads the pain document of a SEPA order, signed by the user.
		/// </summary>
		protected override OnlineContactResult OnSendOrder(OnlineScript aScript, Acct aAcct, OutboxOrder aOrder)
		{
			string sOrderType = _GetOrderType(aOrder.OrderType);
			if (sOrderType == null) {
				Docket.Append(OnlineDocketIcon.Fatal, Txt.Get("OnlineContactEbics_OrderNotSupported"));
				return OnlineContactResult.Error;
			}
			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			SepaDocument aSepaDoc = SepaDocument.NewDocumentXml(aOrderDataReader);
			aOrderDataReader.Close();
			MemoryStream aPain = new MemoryStream();
			aSepaDoc.WriteDocument(aPain);

			Docket.Append(OnlineDocketIcon.SendRecv, sOrderType);
			bool fSent = _Check(() => m_aClient.Upload(sOrderType, aPain.ToArray()));
			aScript.LockModel();
			aOrder.SetState(fSent ? OutboxOrderState.Succeeded : OutboxOrderState.Failed);
			aScript.UnlockModel();
			return fSent ? OnlineContactResult.Success : OnlineContactResult.Error;
		}

		/// <summary>
		/// EBICS blocks the user's keys at the host (SPR); a key change or upgrade goes through
		/// new keys and INI.
		/// </summary>
		protected override OnlineContactResult OnKeyManagement(OnlineKeyManagementAction nAction)
		{
			if (nAction != OnlineKeyManagementAction.KeyBlock)
				return base.OnKeyManagement(nAction);
			if (!OnConnect(null))
				return OnlineContactResult.Error;
			try {
				Docket.Append(OnlineDocketIcon.SendRecv, "SPR");
				return _Check(() => m_aClient.Upload("SPR", new byte[] { (byte)' ' })) ? OnlineContactResult.Success : OnlineContactResult.Error;
			}
			finally {
				_CloseClient();
			}
		}

		#endregion
		#region INI letter

		/// <summary>
		/// The letter with which the user confirms the keys sent to the bank: the IDs, and per key
		/// its exponent, modulus and hash.
		/// </summary>
		public ReportDocument CreateIniLetter()
		{
			if (!m_aEbicsContact.HaveUserKeys)
				return null;
			ReportDocument aDoc = new ReportDocument();
			aDoc.DefaultFont = new ReportFont(ReportFontFamily.Serif, 10, ReportFontStyle.Regular);
			aDoc.FooterText = App.Singleton.Manifest.AppFullName + " " + App.Singleton.Manifest.AppVersion + "\t\t" + DateTime.Now.ToString();

			ReportTextBlock aHeader = new ReportTextBlock();
			aHeader.Font = new ReportFont(ReportFontFamily.Serif, 16, ReportFontStyle.Bold);
			aHeader.Text = Txt.Get("OnlineContactEbics_IniLetterHeader");
			aDoc.AddSnippet(aHeader);

			ReportDictionary aDict = new ReportDictionary();
			aDict.TopMargin = 20;
			aDict.TermWidth = 150;
			aDict.AddItem(Txt.Get("OnlineContactEbics_IniLetterHostID"), HostID);
			aDict.AddItem(Txt.Get("OnlineContactEbics_IniLetterPartnerID"), CustomerID);
			aDict.AddItem(Txt.Get("OnlineContactEbics_IniLetterUserID"), UserID);
			aDoc.AddSnippet(aDict);

			foreach (string sVersion in new string[] { "A006", "X002", "E002" }) {
				RSAParameters aKey = m_aEbicsContact.GetUserPublicKey(sVersion);
				ReportTextBlock aKeyHeader = new ReportTextBlock();
				aKeyHeader.TopMargin = 20;
				aKeyHeader.Font = new ReportFont(ReportFontFamily.Serif, 14, ReportFontStyle.Bold);
				aKeyHeader.Text = Txt.Format("OnlineContactEbics_IniLetterKey", sVersion);
				aDoc.AddSnippet(aKeyHeader);
				ReportTextBlock aKeyText = new ReportTextBlock();
				aKeyText.Font = new ReportFont(ReportFontFamily.Monospace, 8, ReportFontStyle.Regular);
				aKeyText.Text = Txt.Get("OnlineContactEbics_IniLetterExponent") + Model.CRLF + _ToHex(aKey.Exponent) + Model.CRLF +
					Txt.Get("OnlineContactEbics_IniLetterModulus") + Model.CRLF + _ToHex(aKey.Modulus) + Model.CRLF +
					Txt.Get("OnlineContactEbics_IniLetterHash") + Model.CRLF + _ToHex(EbicsClient.GetPubKeyDigest(aKey));
				aDoc.AddSnippet(aKeyText);
			}
			return aDoc;
		}

		private static string _ToHex(byte[] vb)
		{
			System.Text.StringBuilder aText = new System.Text.StringBuilder();
			for (int i = 0; i < vb.Length; i++) {
				if (i > 0)
					aText.Append((i % 16 == 0) ? Model.CRLF : " ");
				aText.Append(vb[i].ToString("X2"));
			}
			return aText.ToString();
		}

		#endregion
		#region Private

		/// <summary>
		/// Opens the user's keys with the contact's PIN (asked in the docket when unknown); keys
		/// made without a password open without one. A wrong PIN is dropped.
		/// </summary>
		private bool _OpenClient()
		{
			if (!m_aEbicsContact.HaveUserKeys) {
				Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactEbics_NoKeys"));
				return false;
			}
			if (GetPin() == null) {
				try {
					m_aKeys = m_aEbicsContact.OpenUserKeys(String.Empty);
				}
				catch (CryptographicException) {
					m_aKeys = null;
				}
			}
			if (m_aKeys == null) {
				string sPassword = GetPinForContact(0);
				if (sPassword == null) {
					DocketCancel();
					return false;
				}
				try {
					m_aKeys = m_aEbicsContact.OpenUserKeys(sPassword);
				}
				catch (CryptographicException) {
					Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactEbics_WrongPassword"));
					DisputePin();
					return false;
				}
				ApprovePin();
			}
			m_aClient = new EbicsClient(m_aEbicsContact, m_aKeys);
			m_aClient.Product = App.Singleton.Manifest.AppProductID;
			m_aClient.Trace = sText => Docket.TraceAppendLine(sText);
			return true;
		}

		private void _CloseClient()
		{
			m_aClient = null;
			if (m_aKeys != null) {
				m_aKeys.Dispose();
				m_aKeys = null;
			}
		}

		/// <summary>
		/// A return code that is no success is reported in the docket; a host that cannot be
		/// reached throws, which is reported the same way.
		/// </summary>
		private bool _Check(Func<EbicsReturnCode> fnCall)
		{
			EbicsReturnCode aCode;
			try {
				aCode = fnCall();
			}
			catch (Exception ex) {
				Docket.Append(OnlineDocketIcon.Error, ex.Message);
				return false;
			}
			return _Check(aCode);
		}

		private bool _Check(EbicsReturnCode aCode)
		{
			if (aCode.IsSuccess)
				return true;
			Docket.Append(aCode.ErrorClass == EbicsErrorClass.Warning ? OnlineDocketIcon.Info : OnlineDocketIcon.Error, aCode.ToString());
			return false;
		}

		/// <summary>
		/// The accounts of the partner (HTD): IBAN, BIC, currency, holder.
		/// </summary>
		private void _DownloadAccts(IList<Acct> vAcctList)
		{
			byte[] vbData;
			EbicsReturnCode aCode;
			try {
				aCode = m_aClient.Download("HTD", null, null, out vbData);
			}
			catch (Exception ex) {
				Docket.Append(OnlineDocketIcon.Info, ex.Message);
				return;
			}
			if (!aCode.IsSuccess || vbData == null)
				return;
			XmlDocument aDoc = new XmlDocument();
			aDoc.XmlResolver = null;
			aDoc.Load(new MemoryStream(vbData));
			foreach (XmlElement xInfo in aDoc.SelectNodes("//*[local-name()='AccountInfo']")) {
				Acct aAcct = new Acct(Model, AcctTypes.Bank);
				aAcct.Currency = xInfo.GetAttribute("Currency");
				if (aAcct.Currency == "")
					aAcct.Currency = "EUR";
				aAcct.AcctName = xInfo.GetAttribute("Description");
				foreach (XmlElement xChild in xInfo.ChildNodes.OfType<XmlElement>()) {
					bool fInternational = xChild.GetAttribute("international") == "true";
					switch (xChild.LocalName) {
						case "AccountNumber":
							if (fInternational && SepaIBAN.IsValid(xChild.InnerText)) aAcct.IBAN = xChild.InnerText;
							else if (!fInternational) aAcct.AcctNo = xChild.InnerText;
							break;
						case "BankCode":
							if (fInternational) aAcct.BIC = xChild.InnerText;
							else aAcct.BankCode = xChild.InnerText;
							break;
						case "AccountHolder":
							aAcct.AcctHolderName = xChild.InnerText;
							break;
					}
				}
				if (aAcct.IBAN != null) {
					aAcct.CountryCode = SepaIBAN.GetCountryCode(aAcct.IBAN);
					if (aAcct.CountryCode == "DE") {
						aAcct.BankCode = aAcct.BankCode ?? SepaIBAN.GetGermanBankCode(aAcct.IBAN);
						aAcct.AcctNo = aAcct.AcctNo ?? SepaIBAN.GetGermanAcctNo(aAcct.IBAN);
					}
				}
				aAcct.ContactName = ContactName;
				vAcctList.Add(aAcct);
			}
		}

		private string _GetOrderType(OutboxOrderType nOrderType)
		{
			switch (nOrderType) {
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaReclassification:
					return SepaRemittOrderType;
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaMultDirDeb:
					return "CDD";
			}
			return null;
		}

		private int _GetInt(string sName)
		{
			string sValue = m_aContactData.GetAttribute(sName);
			return (sValue != null) ? int.Parse(sValue) : 0;
		}

		private string _GetString(string sName, string sDefault)
		{
			return m_aContactData.GetAttribute(sName) ?? sDefault;
		}

		private void EbicsContact_Changed(object aSender, EventArgs e)
		{
			m_aContactData.SetAttribute(EBICSCONTACTKEY, m_aEbicsContact.Save());
		}

		private OnlineContactData m_aContactData;
		private EbicsContact m_aEbicsContact;
		private EbicsUserKeys m_aKeys;
		private EbicsClient m_aClient;

		#endregion
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineEbicsPingScript

	/// <summary>
	/// Asks the host of a ping which EBICS versions it offers.
	/// </summary>
	public class OnlineEbicsPingScript : OnlineScript
	{
		public OnlineEbicsPingScript(Model aModel, EbicsPing aPing) : base(aModel)
		{
			m_aPing = aPing;
		}

		protected override void Run()
		{
			Docket.Append(OnlineDocketIcon.Heading1, m_aPing.HostID);
			try {
				m_aPing.Ping();
			}
			catch (Exception ex) {
				Docket.Append(OnlineDocketIcon.Error, ex.Message);
				return;
			}
			EbicsReturnCode aCode = m_aPing.SystemReturnCode;
			Docket.Append(aCode.IsSuccess ? OnlineDocketIcon.Success : OnlineDocketIcon.Error, aCode.ToString());
			foreach (EbicsVersionInfo aVersion in m_aPing.Versions)
				Docket.Append(OnlineDocketIcon.Info, EbicsVersionConverter.GetDescription(aVersion.ProtocolVersion) ?? aVersion.ToString());
		}

		private EbicsPing m_aPing;
	}
}
