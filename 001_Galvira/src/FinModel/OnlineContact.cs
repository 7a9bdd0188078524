using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineContact

	/// <summary>
	/// The access to one bank (FinTS, PayPal, screen scraping …). The scripts call the public
	/// operations with the docket of the run; each one hands on to the On* method that the kind of
	/// contact implements. The PIN is kept by the subclass (Pin, PinState): a PIN entered by the
	/// user is Tentative until the bank accepted it (ApprovePin) and is dropped if the bank
	/// refused it (DisputePin).
	/// </summary>
	public abstract class OnlineContact : ModelObject
	{
		private Model m_aModel;
		private IOnlineDocket m_aDocket;
		private bool m_fConnected;
		private OutboxOrder m_aOrder;
		// A PIN the user entered without saving it lives only for the session.
		private string m_sSessionPin;

		protected OnlineContact(Model aModel) : base(aModel)
		{
			m_aModel = aModel;
		}

		public Model Model
		{
			get { return m_aModel; }
		}

		#region Identity (kept by the subclass)

		public abstract string ContactName { get; set; }
		public abstract string BankCode { get; set; }
		public abstract string UserID { get; set; }
		public abstract string CustomerID { get; set; }
		public abstract string Internet { get; set; }
		public abstract string TanProcedure { get; set; }
		public abstract OnlineContactProtocol Protocol { get; }
		public abstract int Version { get; set; }
		public abstract OnlineContact ParentContact { get; }
		public abstract OnlineContactSecurityMediaType SecurityMediaType { get; }
		public abstract string SecurityMediaID { get; set; }
		protected abstract string Pin { get; set; }
		protected abstract OnlineContactPinState PinState { get; set; }

		protected virtual bool LikelyNumericPIN
		{
			get { return false; }
			set { }
		}

		public virtual bool ForceAlphaPIN
		{
			get { return false; }
			set { }
		}

		public virtual bool ForceAlphaTAN
		{
			get { return false; }
			set { }
		}

		public override string Caption
		{
			get { return ContactName; }
		}

		/// <summary>
		/// Contacts are listed by name.
		/// </summary>
		public override int CompareTo(object aObject)
		{
			return String.Compare(ContactName, (aObject as OnlineContact)?.ContactName, StringComparison.CurrentCulture);
		}

		/// <summary>
		/// The contacts that use this one as their parent (e.g. the card contact of a bank).
		/// </summary>
		public OnlineContact[] ChildContacts
		{
			get { return m_aModel.Contacts.GetContactsByParentContact(this); }
		}

		public bool HaveCredentials
		{
			get { return UserID != null; }
		}

		public string PinLabel
		{
			get { return Txt.Get(LikelyNumericPIN ? "OnlineContact_PinLabel" : "OnlineContact_PasswordLabel"); }
		}

		/// <summary>
		/// Why a contact name is not acceptable (empty, or taken), or null when it is.
		/// </summary>
		public static string CheckContactName(string sContactName)
		{
			if (String.IsNullOrEmpty(Model.Trim(sContactName)))
				return Txt.Get("OnlineContact_ContactNameEmpty");
			return null;
		}

		/// <summary>
		/// The kind of TAN procedure by its name and code.
		/// </summary>
		public static OnlineContactTanProcType GetTanProcType(string sTanProcName, string sTanProcCode)
		{
			string s = ((sTanProcName ?? "") + " " + (sTanProcCode ?? "")).ToLowerInvariant();
			if (s.Contains("mobile") || s.Contains("sms"))
				return OnlineContactTanProcType.MobileTan;
			if (s.Contains("chip") || s.Contains("hhd") || s.Contains("optic"))
				return OnlineContactTanProcType.ChipTan;
			if (s.Contains("bestsign"))
				return OnlineContactTanProcType.BestSign;
			return OnlineContactTanProcType.Default;
		}

		#endregion
		#region Capabilities

		public virtual bool SupportsBalance(Acct aAcct)				{ return false; }
		public virtual bool SupportsStatement(Acct aAcct)			{ return false; }
		public virtual bool SupportsStandingOrders(Acct aAcct)		{ return false; }
		public virtual bool SupportsPostdatedRemitts(Acct aAcct)	{ return false; }
		public virtual bool SupportsPortfolio(Acct aAcct)			{ return false; }
		public virtual bool SupportsAssets(Acct aAcct)				{ return false; }
		public virtual bool SupportsFiles(Acct aAcct)				{ return false; }
		public virtual bool SupportsAcctInfo(Acct aAcct)			{ return false; }
		public virtual bool SupportsPayChecks(Acct aAcct)			{ return false; }
		public virtual bool SupportsOrder(Acct aAcct, OutboxOrderType nOrderType)	{ return false; }

		/// <summary>
		/// How many days of statement the bank gives; 0 when it does not say.
		/// </summary>
		public virtual int MaxStatementHistory						{ get { return 0; } }

		public virtual int GetSupportedTanProcedures(IList vTanProcIDs, IList vTanProcNames)		{ return 0; }
		public virtual string GetOrderParameter(OutboxOrderType nOrderType, string sParameterTag)	{ return null; }
		public virtual string PinChangeText							{ get { return null; } }
		public virtual bool NeedSynchronisation						{ get { return false; } }
		public virtual bool NeedInitialisation						{ get { return false; } }

		/// <summary>
		/// Set up (Success), waiting for its bank (Pending), or still to be set up (New).
		/// </summary>
		public virtual OnlineContactStatus Status
		{
			get {
				if (NeedInitialisation)
					return OnlineContactStatus.New;
				return NeedSynchronisation ? OnlineContactStatus.Pending : OnlineContactStatus.Success;
			}
		}

		/// <summary>
		/// The icon of the contact's security medium (for a PIN/TAN contact, of its TAN procedure).
		/// </summary>
		public virtual OnlineContactIcon SecurityMediaIcon
		{
			get {
				switch (SecurityMediaType) {
					case OnlineContactSecurityMediaType.KeyFile:	return OnlineContactIcon.KeyFile;
					case OnlineContactSecurityMediaType.SmartCard:	return OnlineContactIcon.SmartCard;
					case OnlineContactSecurityMediaType.TanList:
						switch (GetTanProcType(TanProcedure, null)) {
							case OnlineContactTanProcType.MobileTan:	return OnlineContactIcon.MobileTan;
							case OnlineContactTanProcType.ChipTan:		return OnlineContactIcon.ChipTan;
						}
						return OnlineContactIcon.TanList;
				}
				return (Protocol == OnlineContactProtocol.PayPal) ? OnlineContactIcon.PayPal : OnlineContactIcon.Default;
			}
		}

		/// <summary>
		/// The name of SecurityMediaIcon in the security image library ("SecurityKeyFile" …).
		/// </summary>
		public string SecurityMediaIconName
		{
			get { return OnlineContactIconName.GetIconName(SecurityMediaIcon); }
		}

		/// <summary>
		/// The contact's keys can be written to a key file (ExternalizeKeyFile), or taken into
		/// the wallet from its key file (InternalizeKeyFile).
		/// </summary>
		public virtual bool CanExternalizeKeyFile						{ get { return false; } }
		public virtual bool CanInternalizeKeyFile						{ get { return false; } }

		/// <summary>
		/// Writes the keys (opened with sPassword) to sFilePath, protected by sFilePassword;
		/// fAdoptKeyFile: the contact uses the file from then on. Null on success, else why not.
		/// </summary>
		public virtual string ExternalizeKeyFile(string sFilePath, string sPassword, string sFilePassword, bool fAdoptKeyFile)
		{
			return Txt.Get("OnlineContact_KeyFileNotSupported");
		}

		/// <summary>
		/// Takes the keys of the contact's key file (opened with sPassword) into the wallet. Null
		/// on success, else why not.
		/// </summary>
		public virtual string InternalizeKeyFile(string sPassword)
		{
			return Txt.Get("OnlineContact_KeyFileNotSupported");
		}

		/// <summary>
		/// Writes the keys (opened with sPassword) to a key file of the same password, which the
		/// contact does not adopt.
		/// </summary>
		public string ExportKeyFile(string sFilePath, string sPassword)
		{
			return ExternalizeKeyFile(sFilePath, sPassword, sPassword, false);
		}

		/// <summary>
		/// The password of the contact's keys can be changed here (ChangePassword).
		/// </summary>
		public virtual bool CanChangePassword							{ get { return false; } }

		/// <summary>
		/// Gives the contact's keys a new password; sMessage tells why not.
		/// </summary>
		public virtual bool ChangePassword(string sOldPassword, string sNewPassword, out string sMessage)
		{
			sMessage = Txt.Get("OnlineContact_KeyFileNotSupported");
			return false;
		}

		/// <summary>
		/// The contact has keys whose INI letter can be printed (OnlineBanking.ShowIniLetter).
		/// </summary>
		public virtual bool CanCreateIniLetter						{ get { return false; } }

		#endregion
		#region PIN and TAN

		/// <summary>
		/// The PIN known for this contact, saved or entered in this session; null if none.
		/// </summary>
		public string GetPin()
		{
			return Pin ?? m_sSessionPin;
		}

		public string GetStoredPin()
		{
			return Pin;
		}

		/// <summary>
		/// Saves a PIN with the contact; it is tentative until the bank accepts it.
		/// </summary>
		public void StorePin(string sPin)
		{
			Pin = sPin;
			PinState = (sPin == null) ? OnlineContactPinState.Null : OnlineContactPinState.Tentative;
		}

		public void ClearPin()
		{
			m_sSessionPin = null;
			Pin = null;
			PinState = OnlineContactPinState.Null;
		}

		/// <summary>
		/// The bank accepted the PIN.
		/// </summary>
		internal protected void ApprovePin()
		{
			if (Pin != null)
				PinState = OnlineContactPinState.Proven;
		}

		/// <summary>
		/// The bank refused the PIN: it is dropped, so the user is asked again.
		/// </summary>
		internal protected void DisputePin()
		{
			ClearPin();
		}

		/// <summary>
		/// The PIN for a login: the known one, else the one the user enters in the docket (saved
		/// with the contact if the user asks so). Null when the user gives none.
		/// </summary>
		public string GetPinForContact(int nMaxLength)
		{
			string sPin = GetPin();
			if (sPin != null)
				return sPin;
			if (m_aDocket == null)
				return null;
			OnlineCredential aCredential = new OnlineCredential();
			aCredential.Flags = OnlineCredentialFlags.SaveOption;
			if (LikelyNumericPIN && !ForceAlphaPIN)
				aCredential.Flags |= OnlineCredentialFlags.NumericInput;
			aCredential.Caption = ContactName;
			aCredential.Prompt = Txt.Format("OnlineContact_PinPrompt", ContactName);
			aCredential.SecretLabel = PinLabel;
			aCredential.SaveOption = Txt.Get("OnlineContact_PinSaveOption");
			aCredential.SecretMaxLength = nMaxLength;
			if (!m_aDocket.GetCredential(aCredential) || String.IsNullOrEmpty(aCredential.SecretValue))
				return null;
			if (aCredential.SaveSecretValue)
				StorePin(aCredential.SecretValue);
			else
				m_sSessionPin = aCredential.SecretValue;
			return aCredential.SecretValue;
		}

		/// <summary>
		/// Asks the user in the docket for the TAN of an order; null when the user gives none.
		/// </summary>
		public string GetTan(OutboxOrder aOrder, OnlineCredential aCredential, string sPrompt)
		{
			if (m_aDocket == null)
				return null;
			aCredential.Prompt = sPrompt;
			if (!m_aDocket.GetCredential(aCredential) || String.IsNullOrEmpty(aCredential.SecretValue))
				return null;
			return aCredential.SecretValue;
		}

		#endregion
		#region Session

		/// <summary>
		/// The docket of the run the contact works in; set by the operation that started it.
		/// </summary>
		protected IOnlineDocket Docket
		{
			get { return m_aDocket; }
		}

		protected void DocketCancel()
		{
			if (m_aDocket != null)
				m_aDocket.Cancel();
		}

		public bool Connected
		{
			get { return m_fConnected; }
		}

		/// <summary>
		/// The order being sent, while SendOrder runs.
		/// </summary>
		public OutboxOrder Order
		{
			get { return m_aOrder; }
		}

		/// <summary>
		/// Sets the docket of an operation that a kind of contact adds.
		/// </summary>
		protected void SetDocket(IOnlineDocket aDocket)
		{
			m_aDocket = aDocket;
		}

		/// <summary>
		/// Blocks, changes or upgrades the contact's keys at the bank.
		/// </summary>
		public OnlineContactResult KeyManagement(IOnlineDocket aDocket, OnlineKeyManagementAction nAction)
		{
			m_aDocket = aDocket;
			return OnKeyManagement(nAction);
		}

		public void Initialize(IOnlineDocket aDocket)
		{
			m_aDocket = aDocket;
			OnInitialize();
		}

		public bool Synchronise(IOnlineDocket aDocket, IList<Acct> vAcctList, IList<string> vTanMediaList)
		{
			m_aDocket = aDocket;
			return OnSynchronise(vAcctList, vTanMediaList);
		}

		public bool Connect(IOnlineDocket aDocket, IList<Acct> vAcctList)
		{
			m_aDocket = aDocket;
			m_fConnected = OnConnect(vAcctList);
			return m_fConnected;
		}

		public void Disconnect(bool fAbort)
		{
			OnDisconnect(fAbort);
			m_fConnected = false;
		}

		public OnlineContactResult SendOrder(OnlineScript aScript, Acct aAcct, OutboxOrder aOrder)
		{
			m_aOrder = aOrder;
			try {
				return OnSendOrder(aScript, aAcct, aOrder);
			}
			finally {
				m_aOrder = null;
			}
		}

		public OnlineContactResult DownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance)
		{
			return OnDownloadEntries(aAcct, tFromDate, vBookedEntries, vInterimEntries, out aBookedBalance);
		}

		public OnlineContactResult DownloadBalance(Acct aAcct, out SwiftBalance aBalance, out SwiftAmt tOverdraftLimit)
		{
			return OnDownloadBalance(aAcct, out aBalance, out tOverdraftLimit);
		}

		public OnlineContactResult DownloadStandingOrders(Acct aAcct, out AcctSto[] vaStos)		{ return OnDownloadStandingOrders(aAcct, out vaStos); }
		public OnlineContactResult DownloadRemitts(Acct aAcct, out AcctPaymt[] vaPaymts)		{ return OnDownloadRemitts(aAcct, out vaPaymts); }
		public OnlineContactResult DownloadPortfolio(Acct aAcct, out AcctPortfItem[] vaItems)	{ return OnDownloadPortfolio(aAcct, out vaItems); }
		public OnlineContactResult DownloadAssets(Acct aAcct, out AcctAsset[] vAssets)			{ return OnDownloadAsset(aAcct, out vAssets); }
		public OnlineContactResult DownloadFiles(Acct aAcct, out AcctFile[] vFiles)				{ return OnDownloadFiles(aAcct, out vFiles); }
		public OnlineContactResult DownloadFile(Acct aAcct, AcctFile aFile)						{ return OnDownloadFile(aAcct, aFile); }
		public OnlineContactResult AcknowledgeFile(Acct aAcct, AcctFile aFile)					{ return OnAcknowledgeFile(aAcct, aFile); }
		public OnlineContactResult DownloadAcctInfo(Acct aAcct, out Acct aAcctInfo)				{ return OnDownloadAcctInfo(aAcct, out aAcctInfo); }
		public OnlineContactResult DownloadProtocol(out OutboxOrderProtocolEntry[] vProtocol)	{ return OnDownloadProtocol(out vProtocol); }

		/// <summary>
		/// Deletes what the contact keeps in the wallet.
		/// </summary>
		public void Delete()
		{
			OnDelete();
		}

		/// <summary>
		/// Turns the statements of the bank (booked and not yet booked) into statement entries.
		/// </summary>
		protected void ConvertStatementToEntries(Acct aAcct, SwiftStatement aBookedStmt, SwiftInterimTransRept aInterimRept,
			IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance)
		{
			aBookedBalance = Model.ConvertSwiftStmt(aAcct, aBookedStmt, vBookedEntries);
			Model.ConvertSwiftRept(aAcct, aInterimRept, vInterimEntries);
		}

		#endregion
		#region Operations of the kinds of contact

		protected virtual bool OnInitialize()											{ return true; }
		protected virtual bool OnSynchronise(IList<Acct> vAcctList, IList<string> vTanMediaList)	{ return true; }
		protected abstract bool OnConnect(IList<Acct> vAcctList);
		protected abstract void OnDisconnect(bool fAbort);
		protected abstract void OnDelete();

		/// <summary>
		/// Writes the contact's data; a new contact gets its place in the wallet. Each kind of
		/// contact keeps its data its own way (OnSave).
		/// </summary>
		public void Save()
		{
			OnSave();
		}

		/// <summary>
		/// Contacts that depend on another keep no data of their own.
		/// </summary>
		protected virtual void OnSave()
		{
		}

		/// <summary>
		/// A kind of contact without key management says so in the docket.
		/// </summary>
		protected virtual OnlineContactResult OnKeyManagement(OnlineKeyManagementAction nAction)
		{
			m_aDocket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContact_KeyManagementNotSupported"));
			return OnlineContactResult.Error;
		}

		protected virtual OnlineContactResult OnSendOrder(OnlineScript aScript, Acct aAcct, OutboxOrder aOrder)
		{
			return OnlineContactResult.Error;
		}

		protected virtual OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance)
		{
			aBookedBalance = null;
			return OnlineContactResult.Error;
		}

		protected virtual OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance, out SwiftAmt tOverdraftLimit)
		{
			aBalance = null;
			tOverdraftLimit = SwiftAmt.NullAmt;
			return OnlineContactResult.Error;
		}

		protected virtual OnlineContactResult OnDownloadStandingOrders(Acct aAcct, out AcctSto[] vaStos)		{ vaStos = null; return OnlineContactResult.Error; }
		protected virtual OnlineContactResult OnDownloadRemitts(Acct aAcct, out AcctPaymt[] vaPaymts)		{ vaPaymts = null; return OnlineContactResult.Error; }
		protected virtual OnlineContactResult OnDownloadPortfolio(Acct aAcct, out AcctPortfItem[] vaItems)	{ vaItems = null; return OnlineContactResult.Error; }
		protected virtual OnlineContactResult OnDownloadAsset(Acct aAcct, out AcctAsset[] vAssets)			{ vAssets = null; return OnlineContactResult.Error; }
		protected virtual OnlineContactResult OnDownloadFiles(Acct aAcct, out AcctFile[] vFiles)			{ vFiles = null; return OnlineContactResult.Error; }
		protected virtual OnlineContactResult OnDownloadFile(Acct aAcct, AcctFile aFile)					{ return OnlineContactResult.Error; }
		protected virtual OnlineContactResult OnAcknowledgeFile(Acct aAcct, AcctFile aFile)				{ return OnlineContactResult.Error; }
		protected virtual OnlineContactResult OnDownloadAcctInfo(Acct aAcct, out Acct aAcctInfo)			{ aAcctInfo = null; return OnlineContactResult.Error; }
		protected virtual OnlineContactResult OnDownloadProtocol(out OutboxOrderProtocolEntry[] vProtocol)	{ vProtocol = null; return OnlineContactResult.Error; }

		#endregion
	}
}
