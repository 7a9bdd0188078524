/*
 * Adapts the generic online contact to a FinTS bank contact: account, PIN and TAN settings are
 * read from and written to a FinContact record, and each banking task becomes one or more FinTS
 * orders. Order builders are created lazily from the contact's bank parameters, cached under
 * three-letter keys in m_vBuilders, and checked against the user parameters of each account before
 * use. Each session starts in CreateBanking, which wires the dialog forms and the docket into a
 * FinOnlineBanking object held in m_aBanking, and ends in _DisposeBanking, which aborts any open
 * dialog and releases the contact. Initialise, synchronise and key tasks open and close that
 * object within one call, whereas OnConnect leaves it open so that OnSendOrder and the download
 * methods can run orders through _ExecuteOrder until OnDisconnect. Downloaded statements,
 * balances, standing orders, remittances, files and holdings are turned into the application's
 * model objects.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using Galvira.Swift;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.AppBase;
using Galvira.Crypto;
using Galvira.Sepa;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	/// FinTS implementation of OnlineContact. Properties without a field of their own read and
	/// write straight through m_aFinContact, so a change made through them sits in that record
	/// until OnSave hands it to the contact folder.
	/// </summary>
	public sealed class OnlineContactFinTS : OnlineContact
	{
		/// <summary>
		/// Status threshold set on orders sent with a TAN; _ExecuteOrder gives every other order
		/// DOWNLOADSTATUSTHRESHOLD instead. Both values are copied unchanged into
		/// FinOrder.StatusThreshold.
		/// </summary>
		private const  int       ORDERSTATUSTHRESHOLD    = 0000;
		private const  int       DOWNLOADSTATUSTHRESHOLD = 9000;

		/// <summary>
		/// Store for the contact record: OnSave adds to it or updates it, OnDelete removes from it,
		/// and ChangePassword updates it after a new passphrase has been set.
		/// </summary>
		private        IFinContactFolder	    m_aFinContactFolder;
		private        FinContact               m_aFinContact;
		/// <summary>
		/// Banking session; null outside a session. It is set by _InvokeCreateBanking or
		/// _CreateBankingEventHandler and cleared by _DisposeBanking, so _ExecuteOrder, and with it
		/// every download and send method, may only run while a session opened by OnConnect is
		/// alive.
		/// </summary>
		private        FinOnlineBanking         m_aBanking;
		/// <summary>
		/// Outbox order being sent right now. OnSendOrder sets it just before _ExecuteOrder and
		/// resets it to null straight after, so it is non-null only for the length of that one
		/// call.
		/// </summary>
		internal       OutboxOrder              Order;

        /// <summary>
        /// Cache of order builders keyed by the three-letter codes used in _GetBuilder. Only
        /// builders whose IsSupported is true are stored. OnSynchronise clears it, because a sync
        /// can bring new bank parameters that change which builders are supported.
        /// </summary>
        private        Dictionary<string, FinOrderBuilder>  m_vBuilders;

		/// <summary>
		/// Delegate subscribed to the global FinMonitor trace event by _StartTrace; it is kept so
		/// that _StopTrace can remove exactly the same instance again.
		/// </summary>
		private        FinMonitorTraceEventHandler	        m_aTraceEventHandler;

		/// <summary>
		/// Builds the display name of a TAN procedure as "name (technical id)". A ZKA name of
		/// "HHD", or a technical id of "HHD" followed only by digits and dots, gives the manual
		/// chipTAN label; "HHDOPT1", or such an id ending in "OPT", gives the optical label.
		/// Example: technical id "HHD1.4" yields "chipTAN manuell (HHD1.4)", "HHD1.4OPT" yields
		/// "chipTAN optisch/bluetooth (HHD1.4OPT)", and any other id keeps the procedure's own
		/// name.
		/// </summary>
		internal static string GetTanProcName(       FinTanProcessParameters aTanProc)
		{
			string sName     = aTanProc.Name;
			string sTechID   = aTanProc.TechnicalIdentification;
			// Both patterns are anchored, so an id such as "HHD1.4X" matches neither and keeps the
			// bank-supplied name.
			Regex  aHHD32Exp = new Regex("^HHD[0-9.]*$");
			Regex  aHHD32Opt = new Regex("^HHD[0-9.]*OPT$");

            if (aTanProc.ZkaTanProc=="HHD" || aHHD32Exp.IsMatch(sTechID)) 
				sName = "chipTAN manuell";
            else if (aTanProc.ZkaTanProc=="HHDOPT1" || aHHD32Opt.IsMatch(sTechID)) 
				sName = "chipTAN optisch/bluetooth";

			return sName + " (" + sTechID + ")";
		}

		/// <summary>
		/// Only stores the references; nothing is loaded or checked here, and the builder cache
		/// starts empty, so the first _GetBuilder call for each code builds a fresh builder.
		/// </summary>
		internal OnlineContactFinTS(             Model                   aModel, 
												 IFinContactFolder       aFinContactFolder, 
                                                 FinContact              aFinContact) : base(aModel)
		{
			m_aFinContactFolder = aFinContactFolder;
			m_aFinContact       = aFinContact;
            m_vBuilders = new Dictionary<string, FinOrderBuilder>();
		}

		public FinContact FinContact
		{
			get	{ return m_aFinContact; }
		}

		/// <summary>
		/// The identity setters below trim their input before storing it in the contact record;
		/// BankCode goes through Model.Squeeze instead of Trim.
		/// </summary>
		public override string ContactName 
		{
			get {	return m_aFinContact.ContactName; }

			set {	string sValue = Model.Trim(value);
				m_aFinContact.ContactName = sValue; }
		}

		public override string BankCode        
		{
			get { return m_aFinContact.BankCode; }

			set	{	string sValue = Model.Squeeze(value);
				m_aFinContact.BankCode = sValue; }
		}

		public override string UserID        
		{
			get	{ return m_aFinContact.UserID; }

			set	{	string sValue = Model.Trim(value);
				m_aFinContact.UserID = sValue; }
		}

		public override string CustomerID        
		{
			get { return m_aFinContact.DefaultCustID; }

			set { string sValue = Model.Trim(value);
				m_aFinContact.DefaultCustID = sValue; }
		}

		/// <summary>
		/// Boolean flags are kept as the strings "true" and "false" under underscore-prefixed keys
		/// of the contact record; a missing key or any other stored text reads as false.
		/// </summary>
		public bool WasSynchronised
		{
			get { string  sValue = m_aFinContact["_WasSynchronised"];
				  return sValue == "true"; }

			set	{ string sValue = value ? "true" : "false"; 
				  m_aFinContact["_WasSynchronised"] = sValue; }
		}

		/// <summary>
		/// Read by OnDownloadEntries: when true, the MT940 statement order (KAZ) is tried before
		/// the CAMT order (CAZ); otherwise CAZ comes first.
		/// </summary>
		public bool PreferMT940
		{
			get { string  sValue =m_aFinContact["_PreferMT940"];
				  return sValue == "true"; }

			set	{ string sValue = value ? "true" : "false"; 
				  m_aFinContact["_PreferMT940"] = sValue; }
		}

		/// <summary>
		/// Orders go to the bank as distributed orders (signed by several persons).
		/// </summary>
		public bool HvbDistOrder
		{
			get { return m_aFinContact["_HvbDistOrder"] == "true"; }
			set { m_aFinContact["_HvbDistOrder"] = value ? "true" : "false"; }
		}

		/// <summary>
		/// Read by OnDownloadFiles and OnDownloadFile: when true, the EKA statement builder is
		/// tried before the EKP PDF builder; otherwise EKP comes first.
		/// </summary>
		public bool PreferHKEKA 
		{
			get { string sValue = m_aFinContact["_PreferHKEKA"];
				  return sValue == "true"; }

			set	{ string sValue = value ? "true" : "false"; 
				  m_aFinContact["_PreferHKEKA"] = sValue; }
		}

		/// <summary>
		/// The PIN lives in the contact record under "_PIN"; the setter trims and writes only when
		/// the value really differs, so assigning the same PIN again leaves the record untouched.
		/// </summary>
		protected override string Pin        
		{
			get { return m_aFinContact["_PIN"]; }

			set {	string sValue = Model.Trim(value);
				if (sValue != m_aFinContact["_PIN"]) m_aFinContact["_PIN"] = sValue; }
		}

		/// <summary>
		/// Stored as the integer value of the enum in text form and parsed back with
		/// Model.ParseInt; the setter compares with the current state first and writes only on
		/// change.
		/// </summary>
		protected override OnlineContactPinState PinState        
		{
			get { return (OnlineContactPinState) Model.ParseInt(m_aFinContact["_PINState"]); }

			set {	OnlineContactPinState nValue = this.PinState;
				if (value != nValue) m_aFinContact["_PINState"] =((int) value).ToString(); }
		}

		/// <summary>
		/// Setting the address also picks the transport: a PIN/TAN contact gets an HTTPS service
		/// with the "MIM" filter function, any other contact a TCP/IP service with no filter.
		/// IsPinTan must therefore be settled before this setter runs.
		/// </summary>
		public override string Internet        
		{
			get	{ return m_aFinContact.CommAddress; }

			set	{	string sValue = Model.Trim(value);
					if (m_aFinContact.IsPinTan) 
					{
						m_aFinContact.SetCommService(FinCommService.Https, sValue, null);
						m_aFinContact.SetFilterFunction("MIM");
					}
					else 
					{
						m_aFinContact.SetCommService(FinCommService.TcpIp, sValue, null);
						m_aFinContact.SetFilterFunction(null);
					}
                }
		}

		/// <summary>
		/// Always reports FinTS; the protocol is fixed by the class, not stored in the record.
		/// </summary>
		public override OnlineContactProtocol Protocol        
		{
			get	{ return OnlineContactProtocol.FinTS; }
		}

		public override Int32 Version        
		{
			get	{ return m_aFinContact.FinTSVersion; }
			set	{ m_aFinContact.FinTSVersion = value; }
		}

		public override string TanProcedure        
		{
			get	{ return m_aFinContact.TanProcedure; }

			set	{	string sValue = Model.Trim(value);
				m_aFinContact.TanProcedure = sValue; }
		}

		/// <summary>
		/// FinTS contacts stand alone, so there is never a parent contact.
		/// </summary>
		public sealed override OnlineContact ParentContact 
		{
			get	{ return null; }
		}

		protected override bool LikelyNumericPIN
		{
			get	{ string sValue = m_aFinContact["_NumericPIN"];
				return sValue == "true"; }

			set	{ string sValue = value ? "true" : "false"; 
				  m_aFinContact["_NumericPIN"] = sValue; }
		}

		/// <summary>
		/// Three-state setting: a stored "true" or "false" wins; with no value, or any other text,
		/// the base class decides. Once the setter has run, the base class is never asked again for
		/// this contact.
		/// </summary>
		public override bool ForceAlphaPIN 
		{
			get	{ string sValue = m_aFinContact["_ForceAlphaPIN"];
				  switch (sValue) {
				  case "true" : return true;
				  case "false": return false; }
				return base.ForceAlphaPIN; }

			set	{ string sValue = value ? "true" : "false"; 
				  m_aFinContact["_ForceAlphaPIN"] = sValue; }
		}

		/// <summary>
		/// Same three-state rule as ForceAlphaPIN, stored under its own key.
		/// </summary>
		public override bool ForceAlphaTAN 
		{
			get	{ string sValue = m_aFinContact["_ForceAlphaTAN"];
				  switch (sValue) {
				  case "true" : return true;
				  case "false": return false; }
				return base.ForceAlphaTAN; }

			set	{ string sValue = value ? "true" : "false"; 
				  m_aFinContact["_ForceAlphaTAN"] = sValue; }
		}

		/// <summary>
		/// Maps the record's medium type to the generic one: None becomes TanList, Void becomes
		/// None, KeyFile and SmartCard keep their names, and any other value falls back to TanList.
		/// </summary>
		public override OnlineContactSecurityMediaType SecurityMediaType 
		{
			get {
				switch (m_aFinContact.SecurityMediaType) {
				case FinSecurityMediaType.None      : return OnlineContactSecurityMediaType.TanList;
				case FinSecurityMediaType.KeyFile   : return OnlineContactSecurityMediaType.KeyFile;
				case FinSecurityMediaType.SmartCard : return OnlineContactSecurityMediaType.SmartCard;
				case FinSecurityMediaType.Void	    : return OnlineContactSecurityMediaType.None; }

				return OnlineContactSecurityMediaType.TanList; }
		}

		/// <summary>
		/// PIN/TAN contacts keep the selected TAN medium name under "TanMediaName"; other contacts
		/// use the record's SecurityMediaID. The setter trims and writes to the same place the
		/// getter reads, and only on change.
		/// </summary>
		public override string SecurityMediaID 
		{
			get {
                return (m_aFinContact.IsPinTan ? m_aFinContact["TanMediaName"] : m_aFinContact.SecurityMediaID); }

			set {
				string sValue = Model.Trim(value);
                if (m_aFinContact.IsPinTan) { if (sValue != m_aFinContact["TanMediaName"]) m_aFinContact["TanMediaName"] = sValue; }
                else if (sValue != m_aFinContact.SecurityMediaID) m_aFinContact.SecurityMediaID = sValue; }
		}

		/// <summary>
		/// True if either the balance builder (SAL) or the credit card balance builder (KKS) passes
		/// _SupportsOrder for the account; OnDownloadBalance tries them in the same order.
		/// </summary>
		public override bool SupportsBalance(       Acct aAcct)
		{
			if (_SupportsOrder(aAcct, _GetBuilder("SAL"))) return true;
			if (_SupportsOrder(aAcct, _GetBuilder("KKS"))) return true;

			return false;
		}

		/// <summary>
		/// A statement can come from CAZ, KAZ or KKU alone; the BKU and BUM pair counts only when
		/// both pass, because _OnDownloadEntriesDKBUM needs the contract list and the movements
		/// order together.
		/// </summary>
		public override bool SupportsStatement(     Acct aAcct)
		{
			if (_SupportsOrder(aAcct, _GetBuilder("CAZ"))) return true;
			if (_SupportsOrder(aAcct, _GetBuilder("KAZ"))) return true;
			if (_SupportsOrder(aAcct, _GetBuilder("KKU"))) return true;

			if (_SupportsOrder(aAcct, _GetBuilder("BKU")) &&
				_SupportsOrder(aAcct, _GetBuilder("BUM"))) return true;

			return false;
		}

		/// <summary>
		/// This and the next capability checks return true as soon as any one of the listed
		/// builders passes _SupportsOrder for the account.
		/// </summary>
		public override bool SupportsStandingOrders(Acct aAcct)
		{
			return _SupportsOrder(aAcct, _GetBuilder("DAB"))
					|| _SupportsOrder(aAcct, _GetBuilder("CDB"));
		}

		public override bool SupportsPostdatedRemitts(Acct aAcct)
		{
			return _SupportsOrder(aAcct, _GetBuilder("TUB"))
					|| _SupportsOrder(aAcct, _GetBuilder("CSB"))
					|| _SupportsOrder(aAcct, _GetBuilder("DBS"))
					|| _SupportsOrder(aAcct, _GetBuilder("BBS"));
		}

		public override bool SupportsPortfolio(     Acct aAcct)
		{
			return _SupportsOrder(aAcct, _GetBuilder("WPD"))
					|| _SupportsOrder(aAcct, _GetBuilder("FAF"));
		}

		public override bool SupportsAssets(        Acct aAcct)
		{
			return _SupportsOrder(aAcct, _GetBuilder("FGB"));
		}

		/// <summary>
		/// Files come from EKP or EKA directly; the credit card route needs both the statement list
		/// (KAU) and the statement order (KKA), and only counts when the statement builder delivers
		/// PDF.
		/// </summary>
		public override bool SupportsFiles(         Acct aAcct)
		{
			if (_SupportsOrder(aAcct, _GetBuilder("EKP"))) return true;
			if (_SupportsOrder(aAcct, _GetBuilder("EKA"))) return true;

			// Both casts run before any check; a builder that is not supported arrives here as
			// null and then fails _SupportsOrder.
			FinCreditCardStmtBuilder	aCrdStmtBuilder = (FinCreditCardStmtBuilder)	 _GetBuilder("KKA");
			FinCreditCardStmtListBuilder	aCrdListBuilder = (FinCreditCardStmtListBuilder) _GetBuilder("KAU");

			if (_SupportsOrder(aAcct, aCrdStmtBuilder) && 
                _SupportsOrder(aAcct, aCrdListBuilder) &&
                aCrdStmtBuilder.StmtFormat==FinAcctStmtFormat.PDF) return true;

			return false;
		}

		public override bool SupportsAcctInfo(Acct aAcct)
		{
			return _SupportsOrder(aAcct, _GetBuilder("CUB"));
		}

		/// <summary>
		/// Without a usable KAZ builder the answer is a fixed 30; otherwise it is the cutoff the
		/// bank states for account movements.
		/// </summary>
		public override int MaxStatementHistory 
		{
			get	{
				FinAcctMvmtsSpecifiedPeriodBuilder aAcctMvmtsBuilder = (FinAcctMvmtsSpecifiedPeriodBuilder) _GetBuilder("KAZ");
				if (aAcctMvmtsBuilder == null) 
					return 30;
				else
					return aAcctMvmtsBuilder.AcctMvmtDataCutoff; }
		}

		/// <summary>
		/// An order type counts as supported when _GetSupportedOrderBuilder finds a builder that
		/// passes _SupportsOrder for this account.
		/// </summary>
		public override bool SupportsOrder(Acct aAcct, OutboxOrderType nOrderType)
		{
			FinOrderBuilder	aOrderBuilder = _GetSupportedOrderBuilder(aAcct, nOrderType);
			return aOrderBuilder != null;
		}

		/// <summary>
		/// Fills the two lists in parallel, so index i of vTanProcIDs and vTanProcNames describe
		/// the same procedure, and returns how many were added. Contacts that are not PIN/TAN get
		/// nothing and 0.
		/// </summary>
		public override int GetSupportedTanProcedures(IList	vTanProcIDs, IList vTanProcNames)
		{
			if (m_aFinContact.IsPinTan == false)
				return 0;

			FinTanProcInfo[] vTanProcs = FinTanProcInfo.GetAllowedTanProcs(m_aFinContact);

			foreach (FinTanProcInfo aTanProc in vTanProcs) 
			{
				vTanProcIDs  .Add(aTanProc.TechnicalIdentification);
				vTanProcNames.Add(aTanProc.ToString());
			}

			return vTanProcs.Length;
		}

		/// <summary>
		/// Dispatches a parameter request to the helper for the order type. Each helper returns
		/// null when its builder is missing or the tag is unknown, so callers must treat null as
		/// "no limit known".
		/// </summary>
		public override string GetOrderParameter(OutboxOrderType nOrderType, string sParameterTag)
		{
		    switch (nOrderType) {
		    case OutboxOrderType.Reclassification:
		        return _GetReclassificationParam   (sParameterTag);
		    case OutboxOrderType.SepaSingRemitt:
		        return _GetSepaSingRemittParam     (sParameterTag);
		    case OutboxOrderType.SepaSingDirDeb:
		        return _GetSepaSingDirDebParam     (sParameterTag);
		    case OutboxOrderType.SepaMultRemitt:
		        return _GetSepaMultRemittParam     (sParameterTag);
		    case OutboxOrderType.SepaMultDirDeb:
		        return _GetSepaMultDirDebParam     (sParameterTag);
		    // These three order types have no parameters to offer.
		    case OutboxOrderType.CancelPostdatedSingRemitt:
		        return null;
		    case OutboxOrderType.CancelStandingOrder:
		        return null;
		    case OutboxOrderType.IntRemitt:
		        return null;
		    case OutboxOrderType.PrepaidLoad:
		        return _GetPrepaidLoadOrderParam   (sParameterTag);
		    case OutboxOrderType.CustMsg:
		        return _GetCustMsgOrderParam       (sParameterTag);
		    
		    // SEPA cancellations and reclassification answer only the generic SEPA tags of their
		    // own builder; the cast is safe for a null builder, which then yields null.
		    case OutboxOrderType.SepaCancelPostdatedSingRemitt:
		        return _GetSepaPaymtParam		(sParameterTag, (FinSepaOrderBuilder)_GetBuilder("CSL"));
		    case OutboxOrderType.SepaCancelPostdatedSingDirDeb:	
		        return _GetSepaPaymtParam		(sParameterTag, (FinSepaOrderBuilder)_GetBuilder("DSL"));
		    case OutboxOrderType.SepaSetupStandingOrder: 
		        return _GetSepaSetupStandingOrderParam	(sParameterTag);
		    case OutboxOrderType.SepaModifyStandingOrder:
		        return _GetSepaModifyStandingOrderParam	(sParameterTag);
		    case OutboxOrderType.SepaCancelStandingOrder:	
		        return _GetSepaPaymtParam		(sParameterTag, (FinSepaOrderBuilder)_GetBuilder("CDL"));
		    case OutboxOrderType.SepaReclassification:	
		        return _GetSepaPaymtParam		(sParameterTag, (FinSepaOrderBuilder)_GetBuilder("CUM"));
		    }

		    return null;
		}

		/// <summary>
		/// Keys kept in the wallet or in a key file have a password of their own.
		/// </summary>
		public override bool CanChangePassword
		{
			get {
				if (m_aFinContact.IsPinTan)
					return false;
				IFinSecurityMedia aSecurityMedium = null;
				// Reading SecurityMedia may throw; any exception is swallowed and treated as no
				// medium, so the property simply returns false.
				try { aSecurityMedium = m_aFinContact.SecurityMedia; } catch {}
				return aSecurityMedium != null && m_aFinContact.SecurityMediaType != FinSecurityMediaType.SmartCard &&
					(aSecurityMedium.PassphraseFlags & FinSecurityMediaPassphraseFlags.CanChange) != 0;
			}
		}

		/// <summary>
		/// Sequence: select the medium if it is not yet usable, change the passphrase under the
		/// record's "UserName", release the contact, then save. The folder is updated only on
		/// success; on failure sMessage gets a text for the result and the medium type.
		/// </summary>
		public override bool ChangePassword(string sOldPassword, string sNewPassword, out string sMessage)
		{
			IFinSecurityMedia aSecurityMedium = m_aFinContact.SecurityMedia;
			FinAuthenticateResult nResult = FinAuthenticateResult.Success;
			// A medium in state None or Error has to be selected by its ID first; if that
			// selection fails, the change is not tried and its result becomes the error reported.
			if (aSecurityMedium.State == FinSecurityMediaState.None || aSecurityMedium.State == FinSecurityMediaState.Error)
				nResult = aSecurityMedium.Select(m_aFinContact.SecurityMediaID);
			if (nResult == FinAuthenticateResult.Success)
				nResult = aSecurityMedium.ChangePassphrase(m_aFinContact["UserName"], sOldPassword, sNewPassword);
			// Release runs on every path, before the result is looked at, so the medium is let go
			// whether or not the change worked.
			m_aFinContact.Release();
			if (nResult != FinAuthenticateResult.Success)
			{
				sMessage = FinUtil.GetAuthenticateResultMessage(nResult, m_aFinContact.SecurityMediaType);
				return false;
			}
			m_aFinContactFolder.Update(m_aFinContact);
			sMessage = null;
			return true;
		}

		/// <summary>
		/// Returns the label for a PIN or passphrase change, or null when none is possible. PIN/TAN
		/// needs bank parameters and a supported change-PIN order; other contacts need a medium
		/// whose passphrase can change, and the label depends on the medium type.
		/// </summary>
		public override string PinChangeText
		{
			get	{
				string	sPinChangeText = null;

				if (m_aFinContact.IsPinTan) 
				{	
					if (m_aFinContact.BPD != null) 
					{
						// Built directly rather than through _GetBuilder, so this check neither
						// fills nor reads the builder cache.
						FinChangePinBuilder	aChangePinBuilder = new FinChangePinBuilder(m_aFinContact);
						if (aChangePinBuilder.IsSupported)
							sPinChangeText = Txt.Get("OnlineContactFinTS_ChangePin");
					}
				}
				else 
				{
					IFinSecurityMedia aSecurityMedium = null;
					// As in CanChangePassword, a throw while opening the medium just means no
					// label.
					try { aSecurityMedium = m_aFinContact.SecurityMedia; } catch {}
					if (aSecurityMedium != null && (aSecurityMedium.PassphraseFlags & FinSecurityMediaPassphraseFlags.CanChange) != 0)
					{
						switch (m_aFinContact.SecurityMediaType) {
						case FinSecurityMediaType.Void	   : sPinChangeText = Txt.Get("OnlineContactFinTS_ChangePinVoid");		break;
						case FinSecurityMediaType.KeyFile  : sPinChangeText = Txt.Get("OnlineContactFinTS_ChangePinKeyFile");	break;
						case FinSecurityMediaType.SmartCard: sPinChangeText = Txt.Get("OnlineContactFinTS_ChangePinSmartCard");	break; }
					}
				}

				return sPinChangeText; }
		}
		
		/// <summary>
		/// A record that belongs to no folder yet is new and gets added; otherwise the stored copy
		/// is updated.
		/// </summary>
		protected override void OnSave()
		{
			if (m_aFinContact.ContactFolder == null)
				m_aFinContactFolder.Add(m_aFinContact);
			else
				m_aFinContactFolder.Update(m_aFinContact);
		}

		protected override void OnDelete()
		{
			m_aFinContactFolder.Remove(m_aFinContact);
		}

		/// <summary>
		/// Derived from the record on each read, so a successful OnSynchronise turns it false at
		/// once.
		/// </summary>
		public override bool NeedSynchronisation 
		{
			get	{ return !m_aFinContact.IsSynchronised; }
		}

		public override bool NeedInitialisation
		{
			get	{ string  sValue = m_aFinContact["_NeedInitialisation"];
				  return sValue == "true"; }
		}

		internal void SetNeedInitialisation(bool fNeedInitialisation)
		{
			string sValue = fNeedInitialisation ? "true" : "false";
			m_aFinContact["_NeedInitialisation"] = sValue;
		}

		/// <summary>
		/// Runs key setup in one session: fetch bank keys, show the bank key fingerprint for the
		/// user to check, then send user keys. Only when both steps succeed is the initialisation
		/// flag cleared and the contact added to the model. The session and trace are always torn
		/// down in finally.
		/// </summary>
		protected override bool OnInitialize()
		{
			_StartTrace();

			FinOnlineBankingResult  nBankingResult    = FinOnlineBankingResult.Failed;
				
			try {
				_InvokeCreateBanking();
				
				Docket.Append(OnlineDocketIcon.Progress, Txt.Get("OnlineContactFinTS_InitBankKeys"));

				nBankingResult = m_aBanking.InitBankKeys(m_aFinContact);
				if (nBankingResult == FinOnlineBankingResult.Success) 
				{
					String sBankFingerprint;

					// A null fingerprint just skips the three info lines; the user key step
					// follows in any case.
					sBankFingerprint = OnlineContactFactoryFinTS.GetBankKeyFingerprint(this);
					if (sBankFingerprint != null) 
					{
					     Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineContactFinTS_Fingerprint"));
					     Docket.Append(OnlineDocketIcon.Info, sBankFingerprint);
					     Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineContactFinTS_PleaseCheckFingerprint"));
					}

					Docket.Append(OnlineDocketIcon.Progress, Txt.Get("OnlineContactFinTS_InitUserKeys"));

					nBankingResult = FinOnlineBankingResult.Failed;
					nBankingResult = m_aBanking.InitUserKeys(m_aFinContact);
					if (nBankingResult == FinOnlineBankingResult.Success) 
					{
						// The contact is added to the model's contact list only if no contact with
						// the same name is known yet, so initialising an already listed contact
						// adds no duplicate.
						SetNeedInitialisation(false);
						OnlineContacts	aContacts = Model.Contacts;
						if (aContacts.FindContact(ContactName) == null)
							aContacts.FactoryFinTS.AddContact(this);
					}
				}

				// Reached for a cancel in either step, because a cancelled bank key step leaves
				// the result Cancelled and skips the user key block.
				if (nBankingResult == FinOnlineBankingResult.Cancelled) 
					DocketCancel();
			}
			finally {
				_DisposeBanking();
				_StopTrace(); 
			}

			return FinOnlineBankingResult.Success == nBankingResult;
		}

		/// <summary>
		/// The bank offers to synchronise a chipTAN generator with a synchronised PIN/TAN contact.
		/// </summary>
		public override bool CanCreateIniLetter
		{
			// True only for a contact whose IsRDH flag is set; a null record gives false.
			get { return m_aFinContact != null && m_aFinContact.IsRDH; }
		}

		/// <summary>
		/// Needs a synchronised PIN/TAN contact whose bank parameters offer the generator sync
		/// order; the builder is built fresh on each read and not cached.
		/// </summary>
		public bool SupportsTanGeneratorSync
		{
			get {
				return m_aFinContact != null && m_aFinContact.IsSynchronised && m_aFinContact.IsPinTan &&
					new FinTanGeneratorSyncBuilder(m_aFinContact).IsSupported;
			}
		}

		/// <summary>
		/// The docket is set first, so it is in place when _RunBanking creates the session that the
		/// sync runs in.
		/// </summary>
		public OnlineContactResult TanGeneratorSync(IOnlineDocket aDocket)
		{
			SetDocket(aDocket);
			return _RunBanking(() => m_aBanking.TanGeneratorSync(m_aFinContact));
		}

		/// <summary>
		/// FinTS changes the keys of an RDH contact; it has no key block or upgrade here.
		/// </summary>
		protected override OnlineContactResult OnKeyManagement(OnlineKeyManagementAction nAction)
		{
			// Only a key change on an RSA contact is handled here; every other action, and any key
			// change on a non-RSA contact, goes to the base class.
			if (nAction != OnlineKeyManagementAction.KeyChange || !m_aFinContact.IsRSA)
				return base.OnKeyManagement(nAction);
			return _RunBanking(() => m_aBanking.KeyChange(m_aFinContact));
		}

		/// <summary>
		/// Runs one banking call in a session of its own: start trace, create the session, call,
		/// and on a cancel mark the docket. The session and trace are torn down in finally even if
		/// the call throws. Success maps to Success, Cancelled to Cancel, anything else to Error.
		/// </summary>
		private OnlineContactResult _RunBanking(Func<FinOnlineBankingResult> fnBanking)
		{
			_StartTrace();
			FinOnlineBankingResult nBankingResult = FinOnlineBankingResult.Failed;
			try {
				_InvokeCreateBanking();
				nBankingResult = fnBanking();
				if (nBankingResult == FinOnlineBankingResult.Cancelled)
					DocketCancel();
			}
			finally {
				_DisposeBanking();
				_StopTrace(); }
			switch (nBankingResult) {
			case FinOnlineBankingResult.Success: return OnlineContactResult.Success;
			case FinOnlineBankingResult.Cancelled: return OnlineContactResult.Cancel; }
			return OnlineContactResult.Error;
		}

		/// <summary>
		/// Refreshes the contact's bank and user parameters and, when asked, lists the TAN media.
		/// The return value is the record's IsSynchronised flag, not the banking result, so a
		/// failed TAN media request after a good sync still returns true.
		/// </summary>
		protected override bool OnSynchronise(IList<Acct> vAcctList, IList<string> vTanMediaList)
		{
			// Cached builders came from the old bank parameters; clearing them first makes every
			// later _GetBuilder call use whatever the sync brings.
			m_vBuilders.Clear();
			_StartTrace();

			FinOnlineBankingResult nBankingResult = FinOnlineBankingResult.Failed;

			try {
			    _InvokeCreateBanking();
				nBankingResult = m_aBanking.SyncContact(m_aFinContact);
				if (nBankingResult == FinOnlineBankingResult.Cancelled)
					DocketCancel();
				else if (vTanMediaList != null && m_aFinContact.IsSynchronised && m_aFinContact.IsPinTan && 
						 m_aBanking.TanMediaListSupported(m_aFinContact)) 
				{
					FinTanMedia[] vaTanMedia;
					nBankingResult = m_aBanking.TanMediaList(m_aFinContact, out vaTanMedia);
					// Names are appended to the caller's list; on failure or with no media the
					// list stays as it was.
					if (nBankingResult == FinOnlineBankingResult.Success && vaTanMedia != null)
						for (int i = 0; i < vaTanMedia.Length; i++)
			    		vTanMediaList.Add(vaTanMedia[i].TanMediaName);
				}
			}
			finally {
				_DisposeBanking(); 
			    _StopTrace(); }

			// Accounts are read from the record's user parameters after the session is gone; no
			// further bank access is needed for this step.
			if (vAcctList != null) _GetAcctsFromUPD(vAcctList);
			// Once a sync has worked, WasSynchronised stays true; a later failed sync does not
			// reset it.
			if (m_aFinContact.IsSynchronised) WasSynchronised = true;
			return m_aFinContact.IsSynchronised;
		}

		/// <summary>
		/// Opens a dialog for the current customer ID and fills vAcctList from the user parameters.
		/// On success the session and trace stay open for OnSendOrder, the download methods and
		/// finally OnDisconnect; on any other result they are torn down here.
		/// </summary>
		protected override bool OnConnect(IList<Acct> vAcctList)
		{
			_StartTrace();

			FinOnlineBankingResult nBankingResult = FinOnlineBankingResult.Failed;

			try {
				try {
					_InvokeCreateBanking();
					nBankingResult = m_aBanking.BeginDialog(m_aFinContact, CustomerID, false);
					_GetAcctsFromUPD(vAcctList); }
				catch { nBankingResult = FinOnlineBankingResult.Failed; }
			} finally {
				// Cleanup only on failure; a successful connect leaves m_aBanking open for later
				// calls.
				if (nBankingResult != FinOnlineBankingResult.Success) {
					if (nBankingResult == FinOnlineBankingResult.Cancelled) DocketCancel();
					_DisposeBanking();
					_StopTrace(); } }

			return nBankingResult == FinOnlineBankingResult.Success;
		}

		/// <summary>
		/// Builds the FinTS order, runs it in the open session and writes the outcome back into the
		/// outbox order under the model lock. Requires a successful OnConnect before the call,
		/// because _ExecuteOrder uses m_aBanking.
		/// </summary>
		protected override OnlineContactResult OnSendOrder(OnlineScript aScript, Acct aAcct, OutboxOrder aOrder)
		{
			bool		fNeedTan;
			FinOrder	aFinOrder = _BuildOrder(aAcct, aOrder, out fNeedTan);
			// An order type or account the bank does not support marks the outbox order Failed at
			// once, without contacting the bank.
			if (aFinOrder == null) {
				Docket.Append(OnlineDocketIcon.Fatal, Txt.Get("OnlineContactFinTS_OrderNotSupported"));
				aScript.LockModel();
				aOrder.BeginUpdate();
				aOrder.SetState(OutboxOrderState.Failed);
				aOrder.EndUpdate();
				aScript.UnlockModel();
				return OnlineContactResult.Error; }

			Order = aOrder;
			OnlineContactResult nResult = _ExecuteOrder(aFinOrder, fNeedTan);
			Order = null;

			aScript.LockModel();
			aOrder.BeginUpdate();

			// A cancelled order goes back to Active, and no execution time, ID or reference is
			// written.
			if (nResult == OnlineContactResult.Cancel) {
				DocketCancel();
				aOrder.SetState(OutboxOrderState.Active); }
			else {
				aOrder.SetExecutedDateTime(DateTime.Now);
				aOrder.OrderID = aFinOrder.OrderID;
				// The reference joins dialog ID, message number and segment number with slashes; a
				// dialog "D7", message 3 and segment 4 give "D7/3/4".
				aOrder.OrderReference = aFinOrder.DialogID + "/" + aFinOrder.MsgNo + "/" + aFinOrder.OrderSegNo;
				FinStatusSegment aStatusSegment = aFinOrder.StatusSegment;
				// Each status entry becomes a response text. The state is Succeeded,
				// SucceededWarning when the segment also carries warnings, or Failed when it does
				// not report success.
				if (aStatusSegment != null) {
					foreach (FinStatus aFinStatus in aStatusSegment) {
						string sText = aFinStatus.ToString();
						aOrder.AddResponseText(sText); }

					if (aStatusSegment.Success) {
						if (aStatusSegment.Warnings)
							aOrder.SetState(OutboxOrderState.SucceededWarning);
						else
							aOrder.SetState(OutboxOrderState.Succeeded); }
					else
						aOrder.SetState(OutboxOrderState.Failed); }
				else {
					// With no status segment the outcome cannot be judged, so the order is marked
					// as succeeded with a warning and a note is added.
					aOrder.AddResponseText(Txt.Get("OnlineContactFinTS_NoHIRMS"));
					aOrder.SetState(OutboxOrderState.SucceededWarning); } }
			
			aOrder.EndUpdate();
			aScript.UnlockModel();
			return nResult;
		}

		/// <summary>
		/// Picks the statement route for the account. PreferMT940 decides whether KAZ or CAZ is
		/// tried first; only when neither passes _SupportsOrder does it fall back to credit card
		/// movements (KKU), then building savings (BKU with BUM). With no route the result stays
		/// Error and the lists stay empty.
		/// </summary>
		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate,
															     IList vBookedEntries, IList vInterimEntries, 
																 out SwiftBalance aBookedBalance)
		{	
			OnlineContactResult nResult = OnlineContactResult.Error;
			aBookedBalance = null;

			FinCamtStatementBuilder				aCamtStatementBuilder  = (FinCamtStatementBuilder)		_GetBuilder("CAZ");
			FinAcctMvmtsSpecifiedPeriodBuilder	aAcctMvmtsBuilder	   = (FinAcctMvmtsSpecifiedPeriodBuilder) _GetBuilder("KAZ");
			FinCreditCardMvmtsBuilder			aCreditCardMvmtsBuilder= (FinCreditCardMvmtsBuilder)			  _GetBuilder("KKU");
			FinBuildingSavingsInfosBuilder		aBuildingSavingsInfosBuilder  = (FinBuildingSavingsInfosBuilder)  _GetBuilder("BKU");
			FinBuildingSavingsMvmtsBuilder		aBuildingSavingsMvmtsBuilder  = (FinBuildingSavingsMvmtsBuilder)  _GetBuilder("BUM");

			if (PreferMT940) 
			{
				if (_SupportsOrder(aAcct, aAcctMvmtsBuilder)) 
					nResult = _OnDownloadEntriesHKKAZ(aAcctMvmtsBuilder, aAcct, tFromDate, vBookedEntries, vInterimEntries, out aBookedBalance);
				else if (_SupportsOrder(aAcct, aCamtStatementBuilder)) 
					nResult = _OnDownloadEntriesHKCAZ(aCamtStatementBuilder, aAcct, tFromDate, vBookedEntries, vInterimEntries, out aBookedBalance);
			}
			else {
				if (_SupportsOrder(aAcct, aCamtStatementBuilder))		
					nResult = _OnDownloadEntriesHKCAZ(aCamtStatementBuilder, aAcct, tFromDate, vBookedEntries, vInterimEntries, out aBookedBalance);
				else if (_SupportsOrder(aAcct, aAcctMvmtsBuilder))		
					nResult = _OnDownloadEntriesHKKAZ(aAcctMvmtsBuilder, aAcct, tFromDate, vBookedEntries, vInterimEntries, out aBookedBalance);
			}

			// This check repeats the support tests on purpose: the card and building savings
			// routes are only for accounts that have no regular statement order at all.
			if (!_SupportsOrder(aAcct, aCamtStatementBuilder) && !_SupportsOrder(aAcct, aAcctMvmtsBuilder))
			{
				if (_SupportsOrder(aAcct, aCreditCardMvmtsBuilder))			
					nResult = _OnDownloadEntriesDKKKU   (aCreditCardMvmtsBuilder, aAcct, tFromDate, vBookedEntries, vInterimEntries, out aBookedBalance);
				else if (_SupportsOrder(aAcct, aBuildingSavingsInfosBuilder) &&
						 _SupportsOrder(aAcct, aBuildingSavingsMvmtsBuilder))	
					nResult = _OnDownloadEntriesDKBUM	(aBuildingSavingsInfosBuilder, aBuildingSavingsMvmtsBuilder, 
														 aAcct, tFromDate, vBookedEntries, vInterimEntries, out aBookedBalance);
			}
			return nResult;
		}


		/// <summary>
		/// Fetches CAMT statements from tFromDate to an open end date and converts them. Booked
		/// buffers go to vBookedEntries and non-booked buffers to vInterimEntries; nothing is
		/// converted unless the order succeeded.
		/// </summary>
		private OnlineContactResult _OnDownloadEntriesHKCAZ(FinCamtStatementBuilder aCamtStatementBuilder,
														    Acct aAcct, SwiftDate tFromDate,
															IList vBookedEntries, IList vInterimEntries,
															out SwiftBalance aBookedBalance)
		{
			OnlineContactResult nResult = OnlineContactResult.Error;
			aBookedBalance = null;
			

			FinAcct aFinAcct = _GetFinAcct(aAcct);
			FinCamtStatement aStmt = aCamtStatementBuilder.Build(aFinAcct, tFromDate, SwiftDate.NullDate);
			nResult = _ExecuteOrder(aStmt, false);
			if (nResult == OnlineContactResult.Success) 
			{
			    // Each booked buffer overwrites aBookedBalance, so the balance returned is the one
			    // from the last booked statement in the response.
			    foreach (FinByteBuffer aBookedBuf in aStmt.BookedTransBuffers) {
					aBookedBalance = _ParseCamtStatement (aAcct, aBookedBuf, vBookedEntries); }

			    foreach (FinByteBuffer aNonbookedBuf in aStmt.NonbookedTransBuffers) {
					_ParseCamtStatement	(aAcct, aNonbookedBuf, vInterimEntries); }
			}

			return nResult;
		}

		/// <summary>
		/// Parses one CAMT buffer into a SEPA document and lets the model convert its statement,
		/// appending entries to vAcctNtries and returning the statement's booked balance.
		/// </summary>
		private SwiftBalance _ParseCamtStatement(Acct aAcct, FinByteBuffer aCamtBuffer, IList vAcctNtries)
		{
			// Parse CAMT container into SEPA document

			MemoryStream	aMemStream = new MemoryStream(aCamtBuffer.Bytes, aCamtBuffer.Offset, aCamtBuffer.Length, false);
			SepaDocument	aCamt      = SepaDocument.NewDocument(aMemStream);
			aMemStream.Close();

			// The cast assumes the buffer holds a bank-to-customer message; any other message type
			// throws here.
			SepaBankToCustomerMessage	aBTCMsg = (SepaBankToCustomerMessage) aCamt.Message;
			SepaStatement				aStmt   = aBTCMsg.Statement;

			// Convert each SEPA statement entry into an AcctStmtEntry

			return Model.ConvertCamtStmt(aAcct, aStmt, vAcctNtries);
		}

		/// <summary>
		/// Fetches MT940 booked and MT942 interim data from tFromDate to an open end date and
		/// converts both together. A broken MT940 part fails the whole download; a broken MT942
		/// part is only logged and the interim list stays empty.
		/// </summary>
		private OnlineContactResult _OnDownloadEntriesHKKAZ(FinAcctMvmtsSpecifiedPeriodBuilder aAcctMvmtsBuilder,
														    Acct aAcct, SwiftDate tFromDate,
															IList vBookedEntries, IList vInterimEntries,
															out SwiftBalance aBookedBalance)
		{
			OnlineContactResult	nResult = OnlineContactResult.Error;
			aBookedBalance = null;

			FinAcct aFinAcct = _GetFinAcct(aAcct);
			FinAcctMvmtsSpecifiedPeriod aAcctMvmts = aAcctMvmtsBuilder.Build (aFinAcct, false, tFromDate, SwiftDate.NullDate, 0, null);
			nResult = _ExecuteOrder(aAcctMvmts, false);
			if (nResult == OnlineContactResult.Success) 
			{
				SwiftStatement		aBookedStmt	 = null;
				try {
					SwiftStatementReader aReader = aAcctMvmts.BookedTrans;
					if (aReader != null)
						aBookedStmt = SwiftStatement.ReadMT940(aReader, true); }
				catch (SwiftException aExcep) {
					App.Singleton.Logging.Exception(aExcep, "OnDownloadStatement");
					Docket.Append(OnlineDocketIcon.Fatal, Txt.Get("OnlineContactFinTS_BadMt940"));
					aBookedStmt	 = null; nResult = OnlineContactResult.Error; }

				SwiftInterimTransRept	aNonbookedStmt	= null;
				// The interim part is only read when the booked part parsed; a null reader on
				// either side simply passes null to the conversion.
				if (nResult == OnlineContactResult.Success) {
					try {
						SwiftStatementReader aReader = aAcctMvmts.NonbookedTrans;
						if (aReader != null)
							aNonbookedStmt = SwiftInterimTransRept.ReadMT942(aReader, true); }
					catch (SwiftException aExcep) {
						App.Singleton.Logging.Exception(aExcep, "OnDownloadStatement");
						aNonbookedStmt = null; }

					ConvertStatementToEntries(aAcct, aBookedStmt, aNonbookedStmt,
											  vBookedEntries, vInterimEntries, out aBookedBalance); }
			}

			return nResult;
		}

		/// <summary>
		/// Credit card movements are fetched with the account number used as card ID and turned
		/// into booked entries one by one; there are no interim entries on this route.
		/// </summary>
		private OnlineContactResult _OnDownloadEntriesDKKKU(FinCreditCardMvmtsBuilder aCreditCardMvmtsBuilder,
															Acct aAcct,  SwiftDate tFromDate,
															IList vBookedEntries, IList vInterimEntries,
															out SwiftBalance aBookedBalance)
		{
			OnlineContactResult	nResult = OnlineContactResult.Error;
			aBookedBalance = null;

			FinAcct aFinAcct = _GetFinAcct(aAcct);
			string sCardID = aAcct.AcctNo;
			FinCreditCardMvmts aCredCardMvmts = aCreditCardMvmtsBuilder.Build (aFinAcct, sCardID, tFromDate, SwiftDate.NullDate, 0, null);
			nResult = _ExecuteOrder(aCredCardMvmts, false);
			if (nResult == OnlineContactResult.Success) 
			{
				foreach (FinCreditCardMvmt aTrans in aCredCardMvmts.CreditCardMvmts) 
				{
					AcctStmtEntry aEntry = new AcctStmtEntry(Model);
					aEntry.EntryDate   = aTrans.BookingDate;
					// When the bank sends no value date, the receipt date stands in for it.
					aEntry.ValueDate   = aTrans.ValueDate.IsNull ? aTrans.ReceiptDate : aTrans.ValueDate;
					aEntry.DecValue    = aTrans.BookedAmount.Value; 
					aEntry.CurrencyCode= aTrans.BookedAmount.Currency; 
					SwiftTextLines aTransText = new SwiftTextLines(aTrans.TransactionText);
					// A line with the original amount is added only when it differs from the
					// booked amount, for example a foreign currency purchase booked in euros.
					if (aTrans.OriginalAmount != aTrans.BookedAmount)
						aTransText.AddLine(Txt.Format("OnlineContactFinTS_OriginalAmount", aTrans.OriginalAmount.Currency, aTrans.OriginalAmount.Value));
					aTransText.AddLine(aTrans.CashChargeInfo);
					aTransText.AddLine(aTrans.ForeignChargeInfo);
					aEntry.PaymtPurpose = aTransText;
					vBookedEntries.Add(aEntry); }

				// The balance is taken from the card response only after a successful order.
				aBookedBalance = aCredCardMvmts.Balance; }

			return nResult;
		}

		/// <summary>
		/// First lists the building savings contracts, then fetches movements for each contract
		/// whose status is not Null. The returned result is that of the last movements order, and
		/// aBookedBalance holds the closing balance of the last contract that answered.
		/// </summary>
		private OnlineContactResult _OnDownloadEntriesDKBUM(FinBuildingSavingsInfosBuilder aBuildingSavingsInfosBuilder,
															FinBuildingSavingsMvmtsBuilder aBuildingSavingsMvmtsBuilder,
															Acct aAcct,  SwiftDate tFromDate,
															IList vBookedEntries, IList vInterimEntries,
															out SwiftBalance aBookedBalance)
		{
			OnlineContactResult	nResult = OnlineContactResult.Error;
			aBookedBalance = null;

			FinAcct aFinAcct = _GetFinAcct(aAcct);
			FinBuildingSavingsInfos aInfos = aBuildingSavingsInfosBuilder.Build (aFinAcct, 0, null);
			nResult = _ExecuteOrder(aInfos, false);
			if (nResult != OnlineContactResult.Success)
				return nResult;

			foreach (FinBuildingSavingsInfo aInfo in aInfos.BuildingSavingsInfos) 
			{
				// Contracts with a Null status are skipped and cost no further order.
				if (aInfo.ContractStatus != BuildingSavingsContractStatus.Null) 
				{
					// The contract's account type selects which contract the movements order asks
					// for.
					FinBuildingSavingsMvmts aMvmts = aBuildingSavingsMvmtsBuilder.Build(aFinAcct, aInfo.AcctType, 0, null);
					nResult = _ExecuteOrder(aMvmts, false);
					if (nResult == OnlineContactResult.Success) 
					{
						FinBuildingSavingsMvmt[] aaMvmt = aMvmts.BuildingSavingsMvmts;
						foreach (FinBuildingSavingsMvmt aMvmt in aaMvmt)
						{
							AcctStmtEntry aEntry = new AcctStmtEntry(Model);
							aEntry.EntryDate = aMvmt.EntryDate;
							aEntry.ValueDate = aMvmt.ValueDate; 
							aEntry.DecValue = aMvmt.EntryAmount.Value; 
							aEntry.CurrencyCode = aMvmt.EntryAmount.Currency;
							aEntry.AppendPaymtPurpose(aMvmt.EntryText);
							vBookedEntries.Add(aEntry); 
						}

						aBookedBalance = aMvmts.ClosingBalance;
					}
				}
			}

			return nResult;
		}

		/// <summary>
		/// Uses the account balance order (SAL) when supported, else the card balance order (KKS).
		/// If neither passes, the result is Error and both outputs stay at their null values.
		/// </summary>
		protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance, out SwiftAmt tOverdraftLimit)
		{
			aBalance = null;
			tOverdraftLimit = SwiftAmt.NullAmt;

			OnlineContactResult nResult = OnlineContactResult.Error;
			FinAcct aFinAcct = this._GetFinAcct(aAcct);

			FinAcctBalBuilder		aAcctBalBuilder   = (FinAcctBalBuilder)		  _GetBuilder("SAL");
			FinCreditCardBalBuilder aCardBalBuilder = (FinCreditCardBalBuilder) _GetBuilder("KKS");

			if (this._SupportsOrder(aAcct, aAcctBalBuilder))
			{
				FinAcctBal aBal = aAcctBalBuilder.Build(aFinAcct, false);
				nResult = this._ExecuteOrder(aBal, false);

				if (nResult == OnlineContactResult.Success)
				{
					FinAcctBalResp[] vBals = aBal.AcctBals;
					// Exactly one balance response is expected for a single account; none or
					// several leave aBalance null and put an error in the docket, while the result
					// stays Success.
					if (vBals != null && vBals.Length == 1) {
						FinAcctBalResp aResp = vBals[0];
						aBalance = aResp.CurrentBal;
						tOverdraftLimit = aResp.OverdraftLim; }
					else 
						Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactFinTS_NoBalance"));
				}
			}
			else if (this._SupportsOrder(aAcct, aCardBalBuilder))
			{
				// The card balance order uses the account number as card ID, as the card movements
				// order does.
				string sCardID = aAcct.AcctNo;
				FinCreditCardBal aCBal = aCardBalBuilder.Build(aFinAcct, sCardID);
				nResult = this._ExecuteOrder(aCBal, false);
				if (nResult == OnlineContactResult.Success) 
				{
					aBalance		= aCBal.Balance;
					tOverdraftLimit = aCBal.LimitAmt; 
				}
			}

			return nResult;
		}

		/// <summary>
		/// Lists fixed-term deposits and turns each one into an asset. On success with no deposits,
		/// vAssets stays null rather than becoming an empty array.
		/// </summary>
		protected override OnlineContactResult OnDownloadAsset(Acct aAcct, out AcctAsset[] vAssets)
		{
			vAssets = null;

			FinAcct	aFinAcct                         = this._GetFinAcct(aAcct);
			FinFixedtermDepositInventoryBuilder	aAcctAssetBuilder = (FinFixedtermDepositInventoryBuilder) _GetBuilder("FGB");
			FinFixedtermDepositInventory        aAcctAsset        = aAcctAssetBuilder.Build (aFinAcct, null, false, 0, null);

			OnlineContactResult nResult = _ExecuteOrder(aAcctAsset, false);
			if (nResult == OnlineContactResult.Success) {
				FinFixedtermDepositInventoryResp[] vGuts = aAcctAsset.FixedtermDeposits; 
				if (vGuts != null) {
					vAssets = new AcctAsset[vGuts.Length];
					for (int i = 0; i < vGuts.Length; i++) {
						FinFixedtermDepositInventoryResp aGut = vGuts[i];
						AcctAsset aAsset     = new AcctAsset(aAcct.Model);
						aAsset.Acct          = aAcct;
						aAsset.AssetID       = aGut.ContractRef;
						aAsset.Amount        = aGut.DepositAmt.Value;
						aAsset.CurrencyCode  = aGut.DepositAmt.Currency;
						aAsset.DepositDate   = aGut.Terms.DepositDate;
						aAsset.ExpiryDate    = aGut.Terms.ExpireDate;
						aAsset.InterestRate  = aGut.Terms.IntRate;
						aAsset.InterestMethod= aGut.Terms.IntMethod;
						vAssets[i]           = aAsset; } } }

			return nResult;
		}

		/// <summary>
		/// Collects statement files into vNewFiles. PreferHKEKA orders EKA and EKP; the credit card
		/// PDF route runs only when neither is supported. vFiles is always set, as an empty array
		/// when nothing was found, and the result stays Success when no route applies.
		/// </summary>
		protected override OnlineContactResult OnDownloadFiles(Acct aAcct, out AcctFile[] vFiles)
		{
			OnlineContactResult		nResult     = OnlineContactResult.Success;
			List<AcctFile>	vNewFiles	= new List<AcctFile>();

			vFiles = null;

			FinAcctStmtPdfBuilder	aPdfBuilder		= (FinAcctStmtPdfBuilder)	 _GetBuilder("EKP");
			FinAcctStmtBuilder		aStmtBuilder	= (FinAcctStmtBuilder)		 _GetBuilder("EKA");
			FinCreditCardStmtListBuilder	aCrdListBuilder	= (FinCreditCardStmtListBuilder) _GetBuilder("KAU");
			FinCreditCardStmtBuilder	aCrdBuilder		= (FinCreditCardStmtBuilder)	 _GetBuilder("KKA");

			if (PreferHKEKA) 
			{
				if      (_SupportsOrder(aAcct, aStmtBuilder)) nResult = _OnDownloadFilesHKEKA(aStmtBuilder, aAcct, vNewFiles);
				else if (_SupportsOrder(aAcct, aPdfBuilder))  nResult = _OnDownloadFilesHKEKP(aPdfBuilder,  aAcct, vNewFiles);
			}
			else
			{
				if      (_SupportsOrder(aAcct, aPdfBuilder))  nResult = _OnDownloadFilesHKEKP(aPdfBuilder,  aAcct, vNewFiles);
				else if (_SupportsOrder(aAcct, aStmtBuilder)) nResult = _OnDownloadFilesHKEKA(aStmtBuilder, aAcct, vNewFiles);
			}

			// The card route needs the statement list (KAU) and the statement order (KKA), with
			// PDF as the statement format, matching SupportsFiles.
			if (!_SupportsOrder(aAcct, aStmtBuilder) && !_SupportsOrder(aAcct, aPdfBuilder) &&
				_SupportsOrder(aAcct, aCrdBuilder) &&
                _SupportsOrder(aAcct, aCrdListBuilder) && 
                aCrdBuilder.StmtFormat==FinAcctStmtFormat.PDF) nResult = _OnDownloadFilesDKKKA(aCrdListBuilder, aCrdBuilder, aAcct, vNewFiles);

			vFiles = vNewFiles.ToArray();
			return nResult;
		}

		/// <summary>
		/// Asks for PDF when the bank lists PDF among the statement formats, else leaves the format
		/// unspecified for the bank to choose; number, year and further arguments are 0 or null, so
		/// no single statement is named.
		/// </summary>
		private OnlineContactResult _OnDownloadFilesHKEKA(FinAcctStmtBuilder aStmtBuilder, Acct aAcct, List<AcctFile> vNewFiles)
		{
			FinAcct aAcctForOrder = _GetFinAcct(aAcct);

			FinAcctStmtFormat nStmtFormat = FinAcctStmtFormat.NotSpecified;
			foreach (FinAcctStmtFormat nNextStmtFormat in aStmtBuilder.StmtFormats) 
				{ if (nNextStmtFormat == FinAcctStmtFormat.PDF) 
						{ nStmtFormat = FinAcctStmtFormat.PDF; break; } }

			FinAcctStmtOrder	aAcctStmt = aStmtBuilder.Build(aAcctForOrder, nStmtFormat, 0, 0, 0, null);
			return     _ExecuteStmtOrder(aAcctStmt, aAcct, vNewFiles);
		}

		/// <summary>
		/// PDF statements by EKP, again without naming a number or year.
		/// </summary>
		private OnlineContactResult _OnDownloadFilesHKEKP(FinAcctStmtPdfBuilder	aPdfBuilder, 
														  Acct aAcct, List<AcctFile> vNewFiles)
		{
			FinAcct aAcctForOrder = _GetFinAcct(aAcct);

			FinAcctStmtOrder	aPdfStmt = aPdfBuilder.Build(aAcctForOrder, 0, 0, 0, null);
			return				_ExecuteStmtOrder(aPdfStmt, aAcct, vNewFiles);
		}

		/// <summary>
		/// Fetches the list of card statements, then each statement not yet acknowledged. The loop
		/// stops at the first failing statement order, and the result is that of the last order
		/// run.
		/// </summary>
		private OnlineContactResult _OnDownloadFilesDKKKA(FinCreditCardStmtListBuilder	aCrdListBuilder, 
														  FinCreditCardStmtBuilder	aCrdBuilder, 
														  Acct aAcct, List<AcctFile> vNewFiles)
		{
			OnlineContactResult		nResult	    = OnlineContactResult.Success;
			FinAcct aAcctForOrder = _GetFinAcct(aAcct);

			string sCardID = aAcct.AcctNo;
			FinAcctStmtOrder aCrdStmt;

			FinCreditCardStmtListOrder aStmtList = aCrdListBuilder.Build (aAcctForOrder, sCardID, 0, null);
			nResult = _ExecuteOrder(aStmtList, false);
			foreach (FinCreditCardStmtInfo aStmtInfo in aStmtList.CreditCardStmtInfos) 
			{
				// Acknowledged statements are skipped, so repeated downloads do not fetch them
				// again.
				if (aStmtInfo.WasAcknowledged == false) 
				{
					aCrdStmt = aCrdBuilder.Build(aAcctForOrder, aStmtInfo);
					nResult  = _ExecuteStmtOrder(aCrdStmt, aAcct, vNewFiles);

					if (nResult != OnlineContactResult.Success)
						break;
				}
			}

			return nResult;
		}

		/// <summary>
		/// Fetches the content of one statement named by aFile and stores it into that same file
		/// object. EKA and EKP name it by number and year, the card route by DocumentID; the card
		/// route runs only when neither EKA nor EKP is supported.
		/// </summary>
		protected override OnlineContactResult OnDownloadFile(Acct aAcct, AcctFile aFile)
		{
			OnlineContactResult	nResult = OnlineContactResult.Success;
			FinAcct aAcctForOrder = _GetFinAcct (aAcct);

			FinAcctStmtPdfBuilder	aPdfBuilder	   = (FinAcctStmtPdfBuilder)		_GetBuilder("EKP");
			FinAcctStmtBuilder		aStmtBuilder   = (FinAcctStmtBuilder)		_GetBuilder("EKA");
			FinCreditCardStmtBuilder	aCreditCardStmtBuilder = (FinCreditCardStmtBuilder) _GetBuilder("KKA");

			if (PreferHKEKA) 
			{
				if (_SupportsOrder(aAcct, aStmtBuilder)) 
				{
					FinAcctStmtOrder aStmt = aStmtBuilder.Build(aAcctForOrder, FinAcctStmtFormat.PDF, aFile.StmtNumber, aFile.StmtYear, 0, null);
					nResult = _ExecuteStmtOrder(aStmt, aAcct, aFile);
				}
				else if (_SupportsOrder(aAcct, aPdfBuilder))  
				{
					FinAcctStmtOrder aPdfStmt = aPdfBuilder.Build(aAcctForOrder, aFile.StmtNumber, aFile.StmtYear, 0, null);
					nResult	  = _ExecuteStmtOrder(aPdfStmt, aAcct, aFile);
				}
			}
			else
			{
				if (_SupportsOrder(aAcct, aPdfBuilder))  
				{
					FinAcctStmtOrder aPdfStmt = aPdfBuilder.Build(aAcctForOrder, aFile.StmtNumber, aFile.StmtYear, 0, null);
					nResult = _ExecuteStmtOrder(aPdfStmt, aAcct, aFile);
				}
				else if (_SupportsOrder(aAcct, aStmtBuilder)) 
				{
					FinAcctStmtOrder aStmt = aStmtBuilder.Build(aAcctForOrder, FinAcctStmtFormat.PDF, aFile.StmtNumber, aFile.StmtYear, 0, null);
					nResult = _ExecuteStmtOrder(aStmt, aAcct, aFile);
				}
			}

			// Unlike OnDownloadFiles, this card route does not need the list builder or a PDF
			// format, since the file already names its document.
			if (!_SupportsOrder(aAcct, aStmtBuilder) && !_SupportsOrder(aAcct, aPdfBuilder) &&
				_SupportsOrder(aAcct, aCreditCardStmtBuilder)) 
			{
				string sCardID = aAcct.AcctNo;
				FinAcctStmtOrder aCrdStmt = aCreditCardStmtBuilder.Build(aAcctForOrder, sCardID, aFile.DocumentID, 0, null);
				nResult = _ExecuteStmtOrder(aCrdStmt, aAcct, aFile);
			}

			return nResult;
		}

	    /// <summary>
	    /// Asks the bank for the account list used with SEPA reclassification and returns a new
	    /// account whose RefAcctIBAN is the IBAN of the first account listed. Without a supported
	    /// CUB builder the result is Error; an empty list gives Success with aAcctInfo still null.
	    /// </summary>
	    protected override OnlineContactResult OnDownloadAcctInfo(Acct aAcct, out Acct aAcctInfo)
	    {
			aAcctInfo = null;
			FinSepaReclassAcctListBuilder	aFinSepaReclassAcctListBuilder  = (FinSepaReclassAcctListBuilder) _GetBuilder("CUB");

			if (aFinSepaReclassAcctListBuilder == null || !aFinSepaReclassAcctListBuilder.IsSupported)
				return OnlineContactResult.Error;

			FinAcct aAcctForOrder = _GetFinAcct(aAcct);
			FinSepaReclassAcctList 	aAcctList = aFinSepaReclassAcctListBuilder.Build(aAcctForOrder, 0, null);
			OnlineContactResult nResult = _ExecuteOrder(aAcctList, false);
			if (nResult == OnlineContactResult.Success)
			{
			    FinAcct[] vaNaloAccts = aAcctList.AcctList;
			    if (vaNaloAccts != null && vaNaloAccts.Length > 0)
			    {
				FinAcct aNaloAcct = vaNaloAccts[0];
				aAcctInfo = new Acct(this.Model, aAcct.AcctType);
				aAcctInfo.RefAcctIBAN = aNaloAcct.IBAN;
			    }
			}

			return nResult;
	    }

		/// <summary>
		/// Runs a statement order and turns every returned statement into a new AcctFile. The
		/// statements are read whatever the order result, so on failure the list gets whatever the
		/// order holds.
		/// </summary>
		private OnlineContactResult _ExecuteStmtOrder(FinAcctStmtOrder aStmtOrder, Acct aAcct, List<AcctFile>	vNewFiles)
		{
			OnlineContactResult nResult = _ExecuteOrder(aStmtOrder, false);
			foreach (FinAcctStmt aAcctStmt in aStmtOrder.AcctStmts) 
			{
				AcctFile aAcctFile = _ImportStmt(aAcct, aAcctStmt);
				vNewFiles.Add(aAcctFile);
			}
			return nResult;
		}

		/// <summary>
		/// Fills an existing file. The content is stored only when exactly one statement comes
		/// back; none or several leave the file as it was.
		/// </summary>
		private OnlineContactResult _ExecuteStmtOrder(FinAcctStmtOrder aStmtOrder, Acct aAcct, AcctFile aFile)
		{
			OnlineContactResult nResult = _ExecuteOrder(aStmtOrder, false);
			if (aStmtOrder.AcctStmts.Count == 1) 
			{
				FinAcctStmt aAcctStmt = (FinAcctStmt) aStmtOrder.AcctStmts[0];
				_SetStmtPrimeData(aAcctStmt, aFile);
			}
			return nResult;
		}

		/// <summary>
		/// Creates an AcctFile from a statement: type from the format, date from the end date, a
		/// title with year and number, extra text from statement and customer info, and the content
		/// when the statement already carries it. Formats other than MT940, ISO8583 and PDF keep
		/// the file's default type.
		/// </summary>
		private static  AcctFile _ImportStmt(Acct aAcct, FinAcctStmt aAcctStmt)
		{
			AcctFile	aAcctFile = new AcctFile(aAcct);

			switch (aAcctStmt.StmtFormat) {
			case FinAcctStmtFormat.MT940 : aAcctFile.FileType = AcctFileType.StmtMT940;  break;
			case FinAcctStmtFormat.ISO8583: aAcctFile.FileType = AcctFileType.StmtISO8583;break;
			case FinAcctStmtFormat.PDF   : aAcctFile.FileType = AcctFileType.StmtPDF;    break; }

			SwiftDate sToDate = aAcctStmt.ToDate;
			if (!sToDate.IsNull) aAcctFile.FileDate = aAcctStmt.ToDate.ToDateTime();
			string sTitle = Txt.Get("OnlineContactFinTS_StmtTitle");
			// Year and number are added only when non-zero, and the number is padded to five
			// digits: year Y with number 42 gives "<title> Y/00042", while year 0 with number 42
			// gives "<title>00042".
			if (aAcctStmt.StmtYear != 0) sTitle += " " + aAcctStmt.StmtYear.ToString() + "/";
			if (aAcctStmt.StmtNo   != 0) sTitle += aAcctStmt.StmtNo.ToString("D5");
			aAcctFile.FileTitle = sTitle;

			// Statement info and customer info are joined with a newline when both exist; either
			// one alone is used as it is.
			string sAdditionalInfo = aAcctStmt.StmtInfo;
			if (aAcctStmt.CustInfo != null) {
				if (sAdditionalInfo == null) 
					sAdditionalInfo = aAcctStmt.CustInfo;
				else
					sAdditionalInfo = sAdditionalInfo + Model.NEWLINE + aAcctStmt.CustInfo; }

			aAcctFile.FileAdditionalInfo = sAdditionalInfo;
			aAcctFile.StmtNumber = aAcctStmt.StmtNo;
			aAcctFile.StmtYear   = aAcctStmt.StmtYear;
			aAcctFile.DocumentID = aAcctStmt.StmtID;

			// A statement without content is only announced; the file is marked Downloadable, and
			// OnDownloadFile fetches its content later.
			FinByteBuffer aBuf = aAcctStmt.StmtBuffer;
			if (aBuf != null) {
				_SetStmtPrimeData(aAcctStmt, aAcctFile); }
			else {
				aAcctFile.Status = AcctFileStatus.Downloadable; }

			return aAcctFile;
		}

		/// <summary>
		/// Hands the statement bytes to the file together with the acknowledgement code as Base64
		/// text. OnAcknowledgeFile later decodes that text back into the token for the
		/// acknowledgement order. Without content, nothing is stored, even when an acknowledgement
		/// code exists.
		/// </summary>
		private static void _SetStmtPrimeData(FinAcctStmt aAcctStmt, AcctFile aAcctFile)
		{
			FinByteBuffer aBuf = aAcctStmt.StmtBuffer;
			FinByteBuffer aAck = aAcctStmt.AcknowledgementCode;
			string        sAck = null;
			if (aAck != null)
				sAck = Convert.ToBase64String(aAck.Bytes, aAck.Offset, aAck.Length);
			if (aBuf != null)
				aAcctFile.PrimeData(aBuf.Bytes, aBuf.Offset, aBuf.Length, sAck);
		}

		/// <summary>
		/// Decodes the Base64 token that _SetStmtPrimeData stored with the file and sends it in an
		/// acknowledgement order (QTG), asking for a TAN only when that builder requires one.
		/// </summary>
		protected override OnlineContactResult OnAcknowledgeFile(Acct aAcct, AcctFile aFile)
		{
			byte[] vToken = Convert.FromBase64String(aFile.PrimeToken);
			FinByteBuffer aToken = new FinByteBuffer(vToken);
			FinAcknowledgementBuilder aAckBuilder = (FinAcknowledgementBuilder) _GetBuilder("QTG");
			FinOrder	aAckOrder = aAckBuilder.Build(aToken);
			OnlineContactResult nResult = this._ExecuteOrder(aAckOrder, aAckBuilder.TanRequired);
			return nResult;
		}

		/// <summary>
		/// Gathers standing orders from the classic order (DAB) and the SEPA order (CDB); each
		/// found order is marked as held by the bank. The returned result is that of the last order
		/// executed, so a failing DAB followed by a working CDB reports Success.
		/// </summary>
		protected override OnlineContactResult OnDownloadStandingOrders(Acct aAcct, out AcctSto[] vaStos)
		{
			List<AcctSto>		vStoList = new List<AcctSto>();
			OnlineContactResult	nResult  = OnlineContactResult.Success;
			FinAcct aAcctForOrder = _GetFinAcct(aAcct);

			FinAllStoBuilder	aStoBuilder = (FinAllStoBuilder) _GetBuilder("DAB");
			if (aStoBuilder != null && this._SupportsOrder(aAcct, aStoBuilder)) {
				FinAllSto aAllSto = aStoBuilder.Build(aAcctForOrder, null);
				nResult = _ExecuteOrder(aAllSto, false);
				if (nResult == OnlineContactResult.Success) {
					FinSto[] vStos = aAllSto.AllStos;
					if (vStos != null) {
						for (int i = 0; i < vStos.Length; i++) {
							FinSto aFinSto = vStos[i];
							AcctSto aAcctSto = new AcctSto(aAcct.Model);
							aAcctSto.Acct = aAcct;
							aAcctSto.State = AcctStoState.Bank;
							aAcctSto.ImportFinSto(aFinSto);
							vStoList.Add(aAcctSto); } } } }
			
			FinSepaAllStoBuilder	aSepaStoBuilder;
			aSepaStoBuilder = (FinSepaAllStoBuilder) _GetBuilder("CDB");
			if (aSepaStoBuilder != null && this._SupportsOrder(aAcct, aSepaStoBuilder)) {
				FinSepaAllSto aSepaAllSto = aSepaStoBuilder.Build (aAcctForOrder, null, null, 0, null);
				nResult = this._ExecuteOrder(aSepaAllSto, false);
				if (nResult == OnlineContactResult.Success) {
					FinSepaSto[] vSepaStos = aSepaAllSto.AllSepaStos;
					if (vSepaStos != null) {
						for (int j = 0; j < vSepaStos.Length; j++) {
							FinSepaSto aSepaSto = vSepaStos[j];
							AcctSto aAcctSto = new AcctSto(aAcct.Model);
							aAcctSto.Acct = aAcct;
							aAcctSto.State = AcctStoState.Bank;
							// Only the first payment information and its first transaction are
							// imported, so each SEPA standing order document yields one entry.
							SepaDocument aCdoc = aSepaSto.SepaDocument;
							SepaPaymentInitiation aPmtInitn = (SepaPaymentInitiation) aCdoc.Message;
							SepaPaymentInformation aPmtInf = aPmtInitn.PaymentInformations[0];
							SepaTransactionInformation aTransInf = aPmtInf.TransactionInformations[0];
							aAcctSto.ImportSepa(aPmtInf, aTransInf);
							aAcctSto.OrderID = aSepaSto.OrderID;
							aAcctSto.ImportFinStoDetails(aSepaSto.Details);
							vStoList.Add(aAcctSto); } } } }

				vaStos = vStoList.ToArray();
				return nResult;
		}

		/// <summary>
		/// Gathers outstanding postdated payments from the classic order (TUB) and the three SEPA
		/// orders (CSB, DBS, BBS), all as postdated remittances. As with standing orders, the
		/// result is that of the last order run.
		/// </summary>
		protected override OnlineContactResult OnDownloadRemitts(Acct aAcct, out AcctPaymt[] vaPaymts)
		{
			List<AcctPaymt>		vPaymtsList = new List<AcctPaymt>();
			OnlineContactResult	nResult		= OnlineContactResult.Success;
			FinAcct aAcctForOrder = _GetFinAcct(aAcct);

			FinOutstandingPostdatedSingRemittBuilder	aRemittBuilder = (FinOutstandingPostdatedSingRemittBuilder) _GetBuilder("TUB");
			if (aRemittBuilder != null && this._SupportsOrder(aAcct, aRemittBuilder)) {
				FinOutstandingPostdatedSingRemitt aRemitts = aRemittBuilder.Build (aAcctForOrder, SwiftDate.NullDate, SwiftDate.NullDate, 0, null);
				nResult = this._ExecuteOrder(aRemitts, false);
				if (nResult == OnlineContactResult.Success) {
					FinRemitt[] vRemitts = aRemitts.Remitts;
					if (vRemitts != null) {
						for (int i = 0; i < vRemitts.Length; i++) {
							FinRemitt aFinRemitt = vRemitts[i];
							AcctPaymt aAcctPaymt = new AcctPaymt(aAcct.Model, AcctPaymtState.PostdatedRemitt);
							aAcctPaymt.Acct = aAcct;
							aAcctPaymt.ImportFinRemitt(aFinRemitt);
							vPaymtsList.Add(aAcctPaymt); } } } }

			FinSepaOutstandingPostdatedSingRemittBuilder	aSepaRemittBuilder;
			aSepaRemittBuilder = (FinSepaOutstandingPostdatedSingRemittBuilder) _GetBuilder("CSB");
			if (aSepaRemittBuilder != null && this._SupportsOrder(aAcct, aSepaRemittBuilder))
				nResult = this._DownloadSepaOutstandingPostdatedOrders(aSepaRemittBuilder, aAcctForOrder, aAcct, vPaymtsList);

			FinSepaOutstandingPostdatedSingDirDebBuilder	aSepaDirDebBuilder;
			aSepaDirDebBuilder = (FinSepaOutstandingPostdatedSingDirDebBuilder) _GetBuilder("DBS");
			if (aSepaDirDebBuilder != null && this._SupportsOrder(aAcct, aSepaDirDebBuilder))
				nResult = this._DownloadSepaOutstandingPostdatedOrders(aSepaDirDebBuilder, aAcctForOrder, aAcct, vPaymtsList);

			FinSepaOutstandingPostdatedBusinessSingDirDebBuilder	aSepaB2BDirDebBuilder;
			aSepaB2BDirDebBuilder = (FinSepaOutstandingPostdatedBusinessSingDirDebBuilder) _GetBuilder("BBS");
			if (aSepaB2BDirDebBuilder != null && this._SupportsOrder(aAcct, aSepaB2BDirDebBuilder))
				nResult = this._DownloadSepaOutstandingPostdatedOrders(aSepaB2BDirDebBuilder, aAcctForOrder, aAcct, vPaymtsList);

				vaPaymts = vPaymtsList.ToArray();
				return nResult;
		}

		/// <summary>
		/// Shared by the three SEPA builders: runs the order with no date limits and imports the
		/// first transaction of each returned document together with its order ID into vPaymtsList.
		/// </summary>
		private OnlineContactResult _DownloadSepaOutstandingPostdatedOrders(FinSepaOutstandingPostdatedOrderBuilder aBuilder, FinAcct aOrderAcct,
			Acct aAcct, List<AcctPaymt> vPaymtsList)
		{
			OnlineContactResult	nResult = OnlineContactResult.Success;

			FinSepaOutstandingPostdatedOrder aPostOrder = aBuilder.Build(aOrderAcct, null, SwiftDate.NullDate, SwiftDate.NullDate, 0, null);
			nResult = this._ExecuteOrder(aPostOrder, false);
			if (nResult == OnlineContactResult.Success)
			{
				FinSepaRemitt[] vRemitts = aPostOrder.Remitts;
				if (vRemitts != null)
				{
					for (int i = 0; i < vRemitts.Length; i++)
					{
						FinSepaRemitt aFinSepaRemitt = vRemitts[i];
						AcctPaymt aAcctPaymt = new AcctPaymt(aAcct.Model, AcctPaymtState.PostdatedRemitt);
						aAcctPaymt.Acct = aAcct;

						SepaDocument aSepaDoc = aFinSepaRemitt.SepaDocument;
						SepaPaymentInitiation aPmtInitn = (SepaPaymentInitiation)aSepaDoc.Message;
						SepaPaymentInformation aPmtInf = aPmtInitn.PaymentInformations[0];
						SepaTransactionInformation aTransInf = aPmtInf.TransactionInformations[0];
						aAcctPaymt.ImportSepa(aPmtInf, aTransInf);
						aAcctPaymt.OrderID = aFinSepaRemitt.OrderID;
						vPaymtsList.Add(aAcctPaymt);
					}
				}
			}

			return nResult;
		}

		/// <summary>
		/// The fund list order (FAF) is used only when it is supported and the portfolio order
		/// (WPD) is not; every other case goes to the portfolio order. vaItems stays null on
		/// failure or when the bank sends no holdings.
		/// </summary>
		protected override OnlineContactResult OnDownloadPortfolio(Acct aAcct, out AcctPortfItem[] vaItems)
		{
			vaItems = null;

			FinAcct	aFinAcct = this._GetFinAcct(aAcct);
			SwiftStatementOfHoldings    aHoldings = null;
			OnlineContactResult         nResult   = OnlineContactResult.Error;

			FinDekaFondsListBuilder		aDekaBuilder	= (FinDekaFondsListBuilder) _GetBuilder("FAF");
			FinPortfListBuilder			aPortfBuilder	= (FinPortfListBuilder) _GetBuilder("WPD");
			bool fDeka    = _SupportsOrder(aAcct, aDekaBuilder);
			bool fPortfol = _SupportsOrder(aAcct, aPortfBuilder);

			if (fDeka && !fPortfol)	{
				FinDekaFondsList aFonds = aDekaBuilder.Build(aFinAcct, 0, null);
				nResult = _ExecuteOrder(aFonds, false);
				if (nResult == OnlineContactResult.Success)
					vaItems = _ImportFondsList(aAcct, aFonds.DekaFondsList); }
			else {
				FinPortfList aPortf = aPortfBuilder.Build(aFinAcct, null, FinExchRateQuality.Undefined, 0, null);
				nResult = this._ExecuteOrder(aPortf, false);
				if (nResult == OnlineContactResult.Success) {
					aHoldings = aPortf.PortfSecuritiesList;
					if (aHoldings != null)
						vaItems = _ImportHoldings(aAcct, aHoldings); } }

			return nResult;
		}

		/// <summary>
		/// FinTS gives no order protocol here; the call succeeds with a null protocol.
		/// </summary>
		protected override OnlineContactResult OnDownloadProtocol(out OutboxOrderProtocolEntry[] vProtocol)
		{
			vProtocol = null;
			return OnlineContactResult.Success;
		}
		
		/// <summary>
		/// A normal close ends the dialog properly first; an abort skips that. In both cases the
		/// session is disposed and tracing stopped, even if TermDialog throws.
		/// </summary>
		protected override void OnDisconnect(bool fAbort)
		{
			try {
				if (!fAbort && m_aBanking != null) m_aBanking.TermDialog(); }
			finally {
				_DisposeBanking(); 
				_StopTrace(); }
		}

		/// <summary>
		/// Forwards each line of the library's trace to the docket while tracing is active.
		/// </summary>
		private void OnTrace(object aSender, FinMonitorTraceEventArgs aEventArgs)
		{
		    Docket.TraceAppendLine(aEventArgs.TraceText);
		}

		/// <summary>
		/// Both helpers store a fresh session in m_aBanking; the second one has the event handler
		/// signature.
		/// </summary>
		private void _InvokeCreateBanking()
		{
			m_aBanking = CreateBanking();
		}

		private void _CreateBankingEventHandler(object aSender, EventArgs aArgs)
		{
			m_aBanking = CreateBanking(); 
		}

		/// <summary>
		/// Builds a session object. In unattended mode no credential, TAN procedure or TAN medium
		/// forms are created, so the library gets nulls and cannot ask the user. The product ID and
		/// build number of the app are passed on to the library.
		/// </summary>
		public FinOnlineBanking CreateBanking()
		{
			IFinCredentialForm	aCredentialForm;
			IFinTanProcForm		aTanProcForm;
			IFinTanMediaForm	aTanMediaForm;
			OnlineCredentialManagerFinTS	aOnlineCredentialManager;

			if (Model.Unattended) {
				aCredentialForm = null;
				aTanProcForm  = null;
				aTanMediaForm = null; }
			else {
				aCredentialForm = new OnlineCredentialFormFinTS(Docket);
				aTanProcForm    = new OnlineTanProcFormFinTS(Docket);
				aTanMediaForm   = new OnlineTanMediaFormFinTS(Docket); }

			// Docket output goes through an adapter, and credentials through a manager that gets
			// this contact as well as the credential form.
			OnlineDocketFinTS		aOnlineDocket = new OnlineDocketFinTS(Docket);
			aOnlineCredentialManager = new OnlineCredentialManagerFinTS(aCredentialForm, this);

			FinOnlineBanking	aBankingInterface = new FinOnlineBanking(aOnlineDocket, aOnlineCredentialManager, 
                                                                                          aTanProcForm, aTanMediaForm);
			aBankingInterface.ProductName = App.Singleton.Manifest.AppProductID;
			aBankingInterface.ProductVersion = App.Singleton.AppBuildNumber.ToString();

            return aBankingInterface;
		}

		/// <summary>
		/// Aborts whatever dialog is open, drops the session and releases the contact record. Safe
		/// to call twice: a null session is skipped, and the release runs in either case.
		/// </summary>
		private void _DisposeBanking()
		{
			if (m_aBanking != null) {
				m_aBanking.AbortDialog();
				m_aBanking = null; }

			if (m_aFinContact != null) m_aFinContact.Release();
		}

		/// <summary>
		/// Sends one order in the current session. TAN orders get ORDERSTATUSTHRESHOLD, all others
		/// DOWNLOADSTATUSTHRESHOLD. Failed becomes Disconnect while the dialog is still in a
		/// non-Null state and Error otherwise; any result not listed also becomes Disconnect.
		/// </summary>
		private OnlineContactResult _ExecuteOrder(FinOrder aFinOrder, bool fNeedTan)
		{
			aFinOrder.StatusThreshold = fNeedTan ? ORDERSTATUSTHRESHOLD : DOWNLOADSTATUSTHRESHOLD;
			FinOnlineBankingResult	nBankingResult = m_aBanking.SendOrder (aFinOrder, fNeedTan);
			switch (nBankingResult) {
			case FinOnlineBankingResult.Success: return OnlineContactResult.Success;
			case FinOnlineBankingResult.Cancelled : return OnlineContactResult.Cancel;
			case FinOnlineBankingResult.Failed  : return m_aBanking.Dialog.State != FinDialogState.Null ? OnlineContactResult.Disconnect : OnlineContactResult.Error; }
			return OnlineContactResult.Disconnect;
		}

		/// <summary>
		/// Each call subscribes a new delegate and keeps only that one, so every _StartTrace has to
		/// be paired with a _StopTrace.
		/// </summary>
		private void _StartTrace()
		{
			m_aTraceEventHandler = new FinMonitorTraceEventHandler(OnTrace);
			FinMonitor.Singleton.MonitorTraceEvent += m_aTraceEventHandler;
		}

		/// <summary>
		/// Does nothing when no handler is held, so extra calls in cleanup paths do no harm.
		/// </summary>
		private void _StopTrace()
		{
			if (m_aTraceEventHandler != null) {
				FinMonitor.Singleton.MonitorTraceEvent -= m_aTraceEventHandler;
				m_aTraceEventHandler = null; }
		}

		/// <summary>
		/// Returns the cached builder for the code, or builds one from the contact. A new builder
		/// is cached only when IsSupported is true; otherwise null is returned and the next call
		/// tries again. Without bank parameters no new builder is made, so an uncached code yields
		/// null.
		/// </summary>
		private FinOrderBuilder _GetBuilder(string sBuilderType)
		{
			FinOrderBuilder aOrderBuilder = null;
			if (m_vBuilders.TryGetValue(sBuilderType, out aOrderBuilder) == false && m_aFinContact.BPD != null)
			{
					if (sBuilderType == "CAZ") aOrderBuilder = new FinCamtStatementBuilder                      (m_aFinContact);
					if (sBuilderType == "KAZ") aOrderBuilder = new FinAcctMvmtsSpecifiedPeriodBuilder           (m_aFinContact);
					if (sBuilderType == "SAL") aOrderBuilder = new FinAcctBalBuilder                            (m_aFinContact);
					if (sBuilderType == "FGB") aOrderBuilder = new FinFixedtermDepositInventoryBuilder          (m_aFinContact);
					if (sBuilderType == "DAB") aOrderBuilder = new FinAllStoBuilder                             (m_aFinContact);
					if (sBuilderType == "DAL") aOrderBuilder = new FinCancelStoBuilder                          (m_aFinContact);
					if (sBuilderType == "TUB") aOrderBuilder = new FinOutstandingPostdatedSingRemittBuilder     (m_aFinContact);
					if (sBuilderType == "CSB") aOrderBuilder = new FinSepaOutstandingPostdatedSingRemittBuilder (m_aFinContact);
					if (sBuilderType == "DBS") aOrderBuilder = new FinSepaOutstandingPostdatedSingDirDebBuilder (m_aFinContact);
					if (sBuilderType == "BBS") aOrderBuilder = new FinSepaOutstandingPostdatedBusinessSingDirDebBuilder (m_aFinContact);
					if (sBuilderType == "TUL") aOrderBuilder = new FinCancelPostdatedSingRemittBuilder          (m_aFinContact);
					if (sBuilderType == "WPD") aOrderBuilder = new FinPortfListBuilder                          (m_aFinContact);
					if (sBuilderType == "FAF") aOrderBuilder = new FinDekaFondsListBuilder                      (m_aFinContact);
					if (sBuilderType == "UMB") aOrderBuilder = new FinReclassificationBuilder                   (m_aFinContact);
					if (sBuilderType == "CCS") aOrderBuilder = new FinSepaSingRemittBuilder                     (m_aFinContact);
					if (sBuilderType == "CSE") aOrderBuilder = new FinSepaSubmitPostdatedSingRemittBuilder      (m_aFinContact);
					if (sBuilderType == "DSE") aOrderBuilder = new FinSepaSubmitPostdatedSingDirDebBuilder      (m_aFinContact);
					if (sBuilderType == "DSC") aOrderBuilder = new FinSepaSubmitPostdatedCor1SingDirDebBuilder  (m_aFinContact);
					if (sBuilderType == "BSE") aOrderBuilder = new FinSepaSubmitPostdatedBusinessSingDirDebBuilder(m_aFinContact);
					if (sBuilderType == "CUM") aOrderBuilder = new FinSepaReclassBuilder                        (m_aFinContact);
					if (sBuilderType == "CUB") aOrderBuilder = new FinSepaReclassAcctListBuilder                (m_aFinContact);
					if (sBuilderType == "CCM") aOrderBuilder = new FinSepaMultRemittBuilder                     (m_aFinContact);
					if (sBuilderType == "CME") aOrderBuilder = new FinSepaSubmitPostdatedMultRemittBuilder      (m_aFinContact);
					if (sBuilderType == "DME") aOrderBuilder = new FinSepaSubmitPostdatedMultDirDebBuilder      (m_aFinContact);
					if (sBuilderType == "DMC") aOrderBuilder = new FinSepaSubmitPostdatedCor1MultDirDebBuilder  (m_aFinContact);
					if (sBuilderType == "BME") aOrderBuilder = new FinSepaSubmitPostdatedBusinessMultDirDebBuilder(m_aFinContact);
					if (sBuilderType == "AUB") aOrderBuilder = new FinInternationalRemittBuilder                (m_aFinContact);
					if (sBuilderType == "PPD") aOrderBuilder = new FinPrepaidLoadBuilder                        (m_aFinContact);
					if (sBuilderType == "KDM") aOrderBuilder = new FinCustMsgBuilder					            (m_aFinContact);
					if (sBuilderType == "KKS") aOrderBuilder = new FinCreditCardBalBuilder				        (m_aFinContact);
					if (sBuilderType == "KKU") aOrderBuilder = new FinCreditCardMvmtsBuilder			        (m_aFinContact);
					if (sBuilderType == "EKA") aOrderBuilder = new FinAcctStmtBuilder					        (m_aFinContact);
                    if (sBuilderType == "EKP") aOrderBuilder = new FinAcctStmtPdfBuilder				        (m_aFinContact);
                    if (sBuilderType == "KAU") aOrderBuilder = new FinCreditCardStmtListBuilder			        (m_aFinContact);
                    if (sBuilderType == "KKA") aOrderBuilder = new FinCreditCardStmtBuilder                     (m_aFinContact);
					if (sBuilderType == "QTG") aOrderBuilder = new FinAcknowledgementBuilder				    (m_aFinContact);
					if (sBuilderType == "CSL") aOrderBuilder = new FinSepaCancelPostdatedSingRemittBuilder      (m_aFinContact);
					if (sBuilderType == "DSL") aOrderBuilder = new FinSepaCancelPostdatedSingDirDebBuilder      (m_aFinContact);
					if (sBuilderType == "BSL") aOrderBuilder = new FinSepaCancelPostdatedBusinessSingDirDebBuilder(m_aFinContact);
					if (sBuilderType == "CDB") aOrderBuilder = new FinSepaAllStoBuilder(m_aFinContact);
					if (sBuilderType == "CDE") aOrderBuilder = new FinSepaSetupStoBuilder(m_aFinContact);
					if (sBuilderType == "CDN") aOrderBuilder = new FinSepaModifyStoBuilder(m_aFinContact);
					if (sBuilderType == "CDL") aOrderBuilder = new FinSepaCancelStoBuilder(m_aFinContact);
					if (sBuilderType == "BKU") aOrderBuilder = new FinBuildingSavingsInfosBuilder(m_aFinContact);
					if (sBuilderType == "BUM") aOrderBuilder = new FinBuildingSavingsMvmtsBuilder(m_aFinContact);

				// An unknown code leaves aOrderBuilder null, and is treated like an unsupported
				// builder.
				if (aOrderBuilder != null && aOrderBuilder.IsSupported)
					m_vBuilders[sBuilderType] = aOrderBuilder;
				else
					aOrderBuilder = null;
			}

			return aOrderBuilder;
		}

        /// <summary>
        /// Decides whether an order may be used for an account. A missing contact, account or
        /// account number gives false. With no bank parameters, everything counts as supported.
        /// Otherwise the builder must exist and be supported, and when user parameters list this
        /// account, the order's segment type must be allowed for it.
        /// </summary>
        private bool _SupportsOrder(Acct aAcct, FinOrderBuilder aOrderBuilder)
		{
			if (m_aFinContact == null)
				return false;

		    if (aAcct == null || aAcct.AcctNo == null)
				return false;

			// Before the first sync nothing is known, so orders are allowed rather than blocked;
			// the bank then decides.
			if (m_aFinContact.BPD == null)				// no supports known
				return true;

			if (aOrderBuilder == null || !aOrderBuilder.IsSupported)
				return false;

            if (aAcct == null) 
				return true;							// we don't know the account yet, but the order is supported in the general sense

			FinUserParamData aUPD = m_aFinContact.UPD;
			if (aUPD == null) 
				return true;							// no UPD as yet

			FinAcctInfo aHIUPD = _FindAcctInfo(aAcct);
			if (aHIUPD == null)
				return true;						// the UPD holds no restrictions for that particular account

			// An account entry in the user parameters limits the orders: only the segment types it
			// allows pass.
			return aHIUPD.IsAllowed(aOrderBuilder.OrderSegmentType); 
		}

		/// <summary>
		/// Copies the account fields needed for an order into a new FinAcct; nothing is checked, so
		/// null fields pass through as they are.
		/// </summary>
		private FinAcct _GetFinAcct(Acct aAcct)
		{
			FinAcct aFinAcct = new FinAcct();
			aFinAcct.AcctNo   = aAcct.AcctNo;
			aFinAcct.BankCode = aAcct.BankCode;
			aFinAcct.CountryCode = "280"; // 280 = Germany
			aFinAcct.Currency = aAcct.Currency;
			aFinAcct.SubAcctCharacteristic = aAcct.HbciAcctSubID;
			aFinAcct.BIC       = aAcct.BIC;
			aFinAcct.IBAN	   = aAcct.IBAN;
			aFinAcct.HolderName= aAcct.AcctHolderName;
			return aFinAcct;
		}

		/// <summary>
		/// Looks up the user parameter entry for an account, by number, sub-account ID, an account
		/// class from the account type, and, for bank, asset and card accounts, also its currency.
		/// Portfolio and other types search without currency. Returns null when there are no user
		/// parameters.
		/// </summary>
		private FinAcctInfo _FindAcctInfo(Acct aAcct)
		{
			FinUserParamData aUPD = m_aFinContact.UPD;

			FinAcctInfo		aHIUPD = null;
			if (aUPD != null)
			{
				FinAcctTypeClass          nAcctTypeClass;
			    string			  sAcctCurrency = null;

			    switch (aAcct.AcctType) {
			    case AcctTypes.Bank		: nAcctTypeClass = FinAcctTypeClass.Giro;	sAcctCurrency = aAcct.Currency; break;
			    case AcctTypes.Asset	: nAcctTypeClass = FinAcctTypeClass.FixedtermDeposit; sAcctCurrency = aAcct.Currency;	break;
			    case AcctTypes.CreditCard	: nAcctTypeClass = FinAcctTypeClass.CreditCard;	     sAcctCurrency = aAcct.Currency;	break;
			    case AcctTypes.Portfolio: nAcctTypeClass = FinAcctTypeClass.Portfolio;    sAcctCurrency = null;		break;
			    default			: nAcctTypeClass = FinAcctTypeClass.Giro;	sAcctCurrency = null;	break; }

			    aHIUPD = aUPD.FindAccount(null, aAcct.AcctNo, sAcctCurrency, aAcct.HbciAcctSubID, nAcctTypeClass);
			}

			return aHIUPD;
		}

		/// <summary>
		/// Turns each user parameter entry into an account for the caller's list. Entries lacking a
		/// bank code or number, entries for another customer ID, and entries whose type maps to
		/// None are skipped. A null list or missing user parameters leave the list untouched.
		/// </summary>
		private void _GetAcctsFromUPD(IList<Acct> vaAcctList)
		{
			if (vaAcctList == null)
				return;

			FinUserParamData aUPD = m_aFinContact.UPD;

			if (aUPD == null)
				return;

		    foreach (FinAcctInfo aHIUPD in aUPD) 
			{
				FinAcct aFinAcct = aHIUPD.Acct;
				if (aFinAcct != null && aFinAcct.BankCode != null && aFinAcct.AcctNo != null) 
				{
					string sUPDCustID = aHIUPD.CustID;
					string sDefCustID = CustomerID;
					// An entry is skipped only when both IDs are set, the entry's is not "0", and
					// Model.SameAcctNo finds them different; a "0" or missing ID on either side
					// keeps the entry.
					if (sUPDCustID != null && sUPDCustID != "0" &&  sDefCustID != null && !Model.SameAcctNo(sUPDCustID, sDefCustID))
						continue;

					AcctTypes nAcctType = _GetAcctType(aHIUPD);
				    if (nAcctType != AcctTypes.None) 
					{
						Acct aAcct = new Acct(Model, nAcctType);
						aAcct.CountryCode = "DE";
						aAcct.BankCode = aFinAcct.BankCode;
						aAcct.AcctNo = aFinAcct.AcctNo;
						aAcct.Currency = aFinAcct.Currency;
						aAcct.HbciAcctSubID = aFinAcct.SubAcctCharacteristic;
						aAcct.AcctName = aHIUPD.AcctName;			    		   
						aAcct.ContactName = ContactName;

						// IBAN and BIC are taken only when they pass validation; invalid values
						// leave the account's fields as they were.
						if (SepaIBAN.IsValid(aFinAcct.IBAN)) aAcct.IBAN = aFinAcct.IBAN;
						if (SepaBIC.IsValid(aFinAcct.BIC))   aAcct.BIC = aFinAcct.BIC;
						aAcct.AcctHolderName = aFinAcct.HolderName;

						// An entry without currency defaults to "EUR".
						if (aAcct.Currency == null) aAcct.Currency = "EUR";

						vaAcctList.Add(aAcct);

						// A bank account whose name contains "Depot" and whose entry allows HKWPD
						// also gets a portfolio account with the same bank code and number, no
						// currency, sub-ID or IBAN, and the generic portfolio name.
						if (nAcctType == AcctTypes.Bank && aHIUPD.AcctName.Contains("Depot") && aHIUPD.IsAllowed("HKWPD")) {
							Acct aAcct2 = new Acct(Model, AcctTypes.Portfolio);
							aAcct2.CountryCode = "DE";
							aAcct2.BankCode = aAcct.BankCode;
							aAcct2.AcctNo = aAcct.AcctNo;
							aAcct2.Currency = null;
							aAcct2.HbciAcctSubID = null;
							aAcct2.AcctName = AcctType.GetName(AcctTypes.Portfolio);			    		   
							aAcct2.ContactName = aAcct.ContactName;
							aAcct2.IBAN = null;
							aAcct2.BIC = aAcct.BIC;
							aAcct2.AcctHolderName = aAcct.AcctHolderName;
							vaAcctList.Add(aAcct2); } } } } }

		/// <summary>
		/// Maps an entry's account class to an account type, and for some classes also looks at the
		/// allowed orders. Example: a fixed-term deposit entry without HKFGB but with HKSAL becomes
		/// Bank; without HKSAL or HKKAZ it becomes None and _GetAcctsFromUPD skips it.
		/// </summary>
		private static AcctTypes _GetAcctType      (      FinAcctInfo aHIUPD)
		{
			AcctTypes  nAcctType   = AcctTypes.Bank;

			bool       fBalance	   = aHIUPD.IsAllowed("HKSAL");
			bool       fStatement  = aHIUPD.IsAllowed("HKKAZ");
			bool	   fBuildingSav= aHIUPD.IsAllowed("DKBUM");
			bool	   fFGB		   = aHIUPD.IsAllowed("HKFGB");
			bool       fDKKKU      = aHIUPD.IsAllowed("DKKKU");

			switch (aHIUPD.AcctTypeClass) {
			case FinAcctTypeClass.Giro          : nAcctType = AcctTypes.Bank; break;
			case FinAcctTypeClass.Savings          : nAcctType = AcctTypes.Bank; break;
			case FinAcctTypeClass.Portfolio        : nAcctType = AcctTypes.Portfolio; break;
			case FinAcctTypeClass.FixedtermDeposit        : nAcctType = fFGB ? AcctTypes.Asset : (fBalance || fStatement ? AcctTypes.Bank : AcctTypes.None); break;
			case FinAcctTypeClass.CreditCard              : nAcctType = AcctTypes.CreditCard; break;
			case FinAcctTypeClass.FondsPortfolio           : nAcctType = AcctTypes.Portfolio; break;
			// Building savings and unknown classes become Bank when balance, statement or DKBUM is
			// allowed, else CreditCard when DKKKU is allowed, else None.
			case FinAcctTypeClass.BuildingSaving  : nAcctType = (fBalance || fStatement || fBuildingSav) ? AcctTypes.Bank : (fDKKKU ? AcctTypes.CreditCard : AcctTypes.None); break;
			default						  : nAcctType = (fBalance || fStatement || fBuildingSav) ? AcctTypes.Bank : (fDKKKU ? AcctTypes.CreditCard : AcctTypes.None); break; }

				return nAcctType;
		}

		/// <summary>
		/// Maps an outbox order type to its builder and returns it only if it passes _SupportsOrder
		/// for the account. For single and multiple direct debits the first supported of core, COR1
		/// and B2B is returned, tried in that order.
		/// </summary>
		private FinOrderBuilder  _GetSupportedOrderBuilder(Acct aAcct, OutboxOrderType nOrderType)
		{
			FinOrderBuilder		aFinOrderBuilder = null;
			switch (nOrderType) {
			case OutboxOrderType.Reclassification       : aFinOrderBuilder = _GetBuilder("UMB");		break;
			case OutboxOrderType.SepaSingRemitt         : aFinOrderBuilder = _GetBuilder("CCS");		break;
			// The direct debit cases return at once, so the common check at the end is not run
			// twice for them.
			case OutboxOrderType.SepaSingDirDeb         :
					aFinOrderBuilder = _GetBuilder("DSE");
					if (this._SupportsOrder(aAcct, aFinOrderBuilder))
						return aFinOrderBuilder;
					aFinOrderBuilder = _GetBuilder("DSC");
					if (this._SupportsOrder(aAcct, aFinOrderBuilder))
						return aFinOrderBuilder;
					aFinOrderBuilder = _GetBuilder("BSE");
					if (this._SupportsOrder(aAcct, aFinOrderBuilder))
						return aFinOrderBuilder;

					return null;

			case OutboxOrderType.SepaReclassification   : aFinOrderBuilder = _GetBuilder("CUM");		break;
			case OutboxOrderType.SepaMultRemitt         : aFinOrderBuilder = _GetBuilder("CCM");		break;
			case OutboxOrderType.SepaMultDirDeb         :
					aFinOrderBuilder = _GetBuilder("DME");
					if (this._SupportsOrder(aAcct, aFinOrderBuilder))
						return aFinOrderBuilder;
					aFinOrderBuilder = _GetBuilder("DMC");
					if (this._SupportsOrder(aAcct, aFinOrderBuilder))
						return aFinOrderBuilder;
					aFinOrderBuilder = _GetBuilder("BME");
					if (this._SupportsOrder(aAcct, aFinOrderBuilder))
						return aFinOrderBuilder;

					return null;

			case OutboxOrderType.CancelPostdatedSingRemitt		: aFinOrderBuilder = _GetBuilder("TUL");		break;
			case OutboxOrderType.CancelStandingOrder			: aFinOrderBuilder = _GetBuilder("DAL");		break;
			case OutboxOrderType.IntRemitt						: aFinOrderBuilder = _GetBuilder("AUB");		break;
			case OutboxOrderType.PrepaidLoad					: aFinOrderBuilder = _GetBuilder("PPD");		break;
			case OutboxOrderType.CustMsg						: aFinOrderBuilder = _GetBuilder("KDM");		break;
			case OutboxOrderType.SepaCancelPostdatedSingRemitt	: aFinOrderBuilder = _GetBuilder("CSL");		break;
			case OutboxOrderType.SepaCancelPostdatedSingDirDeb	: aFinOrderBuilder = _GetBuilder("DSL");		break;
			case OutboxOrderType.SepaSetupStandingOrder			: aFinOrderBuilder = _GetBuilder("CDE");		break;
			case OutboxOrderType.SepaModifyStandingOrder		: aFinOrderBuilder = _GetBuilder("CDN");		break;
			case OutboxOrderType.SepaCancelStandingOrder		: aFinOrderBuilder = _GetBuilder("CDL");		break; }

			// Order types not listed leave the builder null, which _SupportsOrder rejects unless
			// no bank parameters are known; in that case null is returned as well.
			if (!this._SupportsOrder(aAcct, aFinOrderBuilder)) return null;
			return aFinOrderBuilder;
		}

		/// <summary>
		/// Reclassification allows a fixed 27 characters per purpose line; the number of lines
		/// comes from the builder.
		/// </summary>
		private string  _GetReclassificationParam     (string sParameterTag)
		{
			FinSingOrderBuilder aBuilder = (FinSingOrderBuilder)_GetBuilder("UMB");
			if (aBuilder == null)
				return null;

			switch (sParameterTag) {
			case "MaxNo_PaymtPurposeChars": { int iMaxNo = 27; return iMaxNo.ToString(); }
			case "MaxNo_PaymtPurposeLines": return aBuilder.MaxNoPaymtPurposeLines.ToString(); }

			return null;
		}

		/// <summary>
		/// Single SEPA transfers can run today, so the minimum lead time is "0"; the maximum comes
		/// from the postdated builder (CSE) and is "0" when that is not supported. Other tags go to
		/// the generic SEPA parameters of CCS.
		/// </summary>
		private string  _GetSepaSingRemittParam       (string sParameterTag)
		{
			FinSepaSingRemittBuilder			aFinSepaSingRemittBuilder		= (FinSepaSingRemittBuilder)				_GetBuilder("CCS");
			if (aFinSepaSingRemittBuilder == null)
				return null;

			FinSepaSubmitPostdatedSingRemittBuilder	aSepaSubmitPostdatedSingRemittBuilder	= (FinSepaSubmitPostdatedSingRemittBuilder) _GetBuilder("CSE");

			switch (sParameterTag) {
			case "Min_LeadTime": return "0";
			case "Max_LeadTime": if (aSepaSubmitPostdatedSingRemittBuilder != null) return aSepaSubmitPostdatedSingRemittBuilder.MaxLeadTime.ToString();
								 else return "0";
			default: break; }

			return _GetSepaPaymtParam(sParameterTag, aFinSepaSingRemittBuilder);
		}

		/// <summary>
		/// Lead times and formats for single SEPA direct debits. Fixed defaults stand in where a
		/// builder is missing: 2 days for COR1 and B2B, 3 for core recurring, 6 for core first
		/// debits, and 2 for the general minimum. Returns null when none of the three builders is
		/// supported.
		/// </summary>
		private string  _GetSepaSingDirDebParam       (string sParameterTag)
		{
			FinSepaSubmitPostdatedSingDirDebBuilder				aCoreBuilder = (FinSepaSubmitPostdatedSingDirDebBuilder)			_GetBuilder("DSE");
			FinSepaSubmitPostdatedCor1SingDirDebBuilder			aCOR1Builder = (FinSepaSubmitPostdatedCor1SingDirDebBuilder)		_GetBuilder("DSC");
			FinSepaSubmitPostdatedBusinessSingDirDebBuilder		aB2BBuilder  = (FinSepaSubmitPostdatedBusinessSingDirDebBuilder)	_GetBuilder("BSE");

			if (aCoreBuilder == null && aCOR1Builder == null && aB2BBuilder == null)
				return null;

			// The maximum lead time and the generic tags come from the first supported builder,
			// tried as core, COR1, B2B.
			FinSepaSubmitPostdatedDirDebBuilder aPostdatedDirDebBuilder = aCoreBuilder;
			if (aPostdatedDirDebBuilder == null) aPostdatedDirDebBuilder = aCOR1Builder;
			if (aPostdatedDirDebBuilder == null) aPostdatedDirDebBuilder = aB2BBuilder;

			// -1 marks "no lead time tag"; only values of zero or more are returned as lead times.
			int iLeadTimeInDays = -1;
			switch (sParameterTag) {
			case "Max_LeadTime"           : iLeadTimeInDays = aPostdatedDirDebBuilder.MaxLeadTimeOOFF; break;
			case "Min_LeadTime"           : iLeadTimeInDays =  2; break;
			case "Min_LeadTime_COR1"      : iLeadTimeInDays = aCOR1Builder != null ? aCOR1Builder.MinLeadTimeRCUR : 2; break;
			case "Min_LeadTime_B2B"       : iLeadTimeInDays = aB2BBuilder  != null ? aB2BBuilder.MinLeadTimeRCUR : 2; break;
			case "Min_LeadTime_CORE_RCUR" : iLeadTimeInDays = aCoreBuilder != null ? aCoreBuilder.MinLeadTimeRCUR : 3; break;
			case "Min_LeadTime_CORE_FRST" : iLeadTimeInDays = aCoreBuilder != null ? aCoreBuilder.MinLeadTimeFRST : 6; break;

			case "Supported_PainFormats_CORE":
					if (aCoreBuilder == null || !aCoreBuilder.IsSupported)
						return null;
					return String.Join(":", aCoreBuilder.SupportedPainFormats);

			case "Supported_PainFormats_COR1":
					if (aCOR1Builder == null || !aCOR1Builder.IsSupported)
						return null;
					return String.Join(":", aCOR1Builder.SupportedPainFormats);

			case "Supported_PainFormats_B2B":
					if (aB2BBuilder == null || !aB2BBuilder.IsSupported)
						return null;
					return String.Join(":", aB2BBuilder.SupportedPainFormats);

			// Builds a colon-separated list of the supported schemes. With core and B2B supported,
			// ":CORE:B2B" becomes "CORE:B2B" after Substring(1). At least one builder exists here,
			// so the string is never empty.
			case "Supported_LclInstrmCodes":
					string sSupportedLclInstrmCodes = "";
					if (aCoreBuilder != null) sSupportedLclInstrmCodes += ":" + "CORE";
					if (aCOR1Builder != null) sSupportedLclInstrmCodes += ":" + "COR1";
					if (aB2BBuilder  != null) sSupportedLclInstrmCodes += ":" + "B2B";
					return sSupportedLclInstrmCodes.Substring(1); }

			if (iLeadTimeInDays >= 0)
				return iLeadTimeInDays.ToString();

			return _GetSepaPaymtParam(sParameterTag, aPostdatedDirDebBuilder);
		}

		/// <summary>
		/// Same rules as single SEPA transfers, using CCM and, for postdated orders, CME.
		/// </summary>
		private string  _GetSepaMultRemittParam       (string sParameterTag)
		{
			FinSepaMultRemittBuilder					aFinSepaMultRemittBuilder				= (FinSepaMultRemittBuilder)				_GetBuilder("CCM");
			if (aFinSepaMultRemittBuilder == null)
				return null;

			FinSepaSubmitPostdatedMultRemittBuilder		aSepaSubmitPostdatedMultRemittBuilder	= (FinSepaSubmitPostdatedMultRemittBuilder) _GetBuilder("CME");

			switch (sParameterTag) {
			case "Min_LeadTime": return "0";
			case "Max_LeadTime": if (aSepaSubmitPostdatedMultRemittBuilder != null) return aSepaSubmitPostdatedMultRemittBuilder.MaxLeadTime.ToString();
								 return "0";
			default: break; }

			return _GetSepaPaymtParam(sParameterTag, aFinSepaMultRemittBuilder);
		}

		/// <summary>
		/// Same rules and defaults as single SEPA direct debits, using DME, DMC and BME.
		/// </summary>
		private string  _GetSepaMultDirDebParam    (string sParameterTag)
		{
			FinSepaSubmitPostdatedMultDirDebBuilder				aCoreBuilder = (FinSepaSubmitPostdatedMultDirDebBuilder)		_GetBuilder("DME");
			FinSepaSubmitPostdatedCor1MultDirDebBuilder			aCOR1Builder = (FinSepaSubmitPostdatedCor1MultDirDebBuilder)	_GetBuilder("DMC");
			FinSepaSubmitPostdatedBusinessMultDirDebBuilder		aB2BBuilder  = (FinSepaSubmitPostdatedBusinessMultDirDebBuilder)_GetBuilder("BME");

			if (aCoreBuilder == null && aCOR1Builder == null && aB2BBuilder == null)
				return null;

			FinSepaSubmitPostdatedDirDebBuilder aPostdatedDirDebBuilder = aCoreBuilder;
			if (aPostdatedDirDebBuilder == null) aPostdatedDirDebBuilder = aCOR1Builder;
			if (aPostdatedDirDebBuilder == null) aPostdatedDirDebBuilder = aB2BBuilder;

			int iLeadTimeInDays = -1;

			switch (sParameterTag) {
			case "Max_LeadTime"           : iLeadTimeInDays = aPostdatedDirDebBuilder.MaxLeadTimeOOFF; break;
			case "Min_LeadTime"           : iLeadTimeInDays =  2; break; 
			case "Min_LeadTime_COR1"      : iLeadTimeInDays = aCOR1Builder != null ? aCOR1Builder.MinLeadTimeRCUR : 2; break; 
			case "Min_LeadTime_B2B"       : iLeadTimeInDays = aB2BBuilder  != null ? aB2BBuilder.MinLeadTimeRCUR : 2; break; 
			case "Min_LeadTime_CORE_RCUR" : iLeadTimeInDays = aCoreBuilder != null ? aCoreBuilder.MinLeadTimeRCUR : 3; break; 
			case "Min_LeadTime_CORE_FRST" : iLeadTimeInDays = aCoreBuilder != null ? aCoreBuilder.MinLeadTimeFRST : 6; break; 

			case "Supported_PainFormats_CORE":
					if (aCoreBuilder == null || !aCoreBuilder.IsSupported)
						return null;
					return String.Join(":", aCoreBuilder.SupportedPainFormats);

			case "Supported_PainFormats_COR1":
					if (aCOR1Builder == null || !aCOR1Builder.IsSupported)
						return null;
					return String.Join(":", aCOR1Builder.SupportedPainFormats);

			case "Supported_PainFormats_B2B":
					if (aB2BBuilder == null || !aB2BBuilder.IsSupported)
						return null;
					return String.Join(":", aB2BBuilder.SupportedPainFormats);

			case "Supported_LclInstrmCodes":
					string sSupportedLclInstrmCodes = "";
					if (aCoreBuilder != null) sSupportedLclInstrmCodes += ":" + "CORE";
					if (aCOR1Builder != null) sSupportedLclInstrmCodes += ":" + "COR1";
					if (aB2BBuilder  != null) sSupportedLclInstrmCodes += ":" + "B2B";
					return sSupportedLclInstrmCodes.Substring(1); }

			if (iLeadTimeInDays >= 0)
				return iLeadTimeInDays.ToString();

			return _GetSepaPaymtParam(sParameterTag, aPostdatedDirDebBuilder);
		}

		/// <summary>
		/// Parameters common to all SEPA orders: 140 purpose characters in one line, and the pain
		/// formats and purpose codes the builder reports, joined by colons. Returns null for a
		/// missing builder or an unknown tag.
		/// </summary>
		private string  _GetSepaPaymtParam(string sParameterTag, FinSepaOrderBuilder aBuilder)
		{
			if (aBuilder == null)
				return null;

			switch (sParameterTag) {
			case "MaxNo_PaymtPurposeChars": return (140).ToString();
			case "MaxNo_PaymtPurposeLines": return (1).ToString();
			
			case "Supported_PainFormats": 
					return String.Join(":", aBuilder.SupportedPainFormats);

			case "Supported_PurposeCodes": 
					string[] vPurpCodes = aBuilder.SupportedPurposeCodes;
					// When the bank lists no purpose codes, the full known set is offered, unless
					// the first pain format is "pain.001.001.02"; in that case, or with no
					// formats, the answer is an empty string.
					if (vPurpCodes == null || vPurpCodes.Length == 0)		// some banks don't return purpose codes, even though they support them
					{
						string[] vPainFormats = aBuilder.SupportedPainFormats;
						if (vPainFormats != null && vPainFormats.Length > 0 && vPainFormats[0] != "pain.001.001.02")
							vPurpCodes = SepaPurposeCodeConverter.GetAllCodes();
					}

					return String.Join(":", vPurpCodes ?? new string[0]); }

			return null;
		}

		/// <summary>
		/// Describes each prepaid provider in the parameter form of PrepaidProvider and joins the
		/// descriptions with newlines, whatever tag was asked for. Returns null without a builder
		/// or without providers.
		/// </summary>
		private string _GetPrepaidLoadOrderParam      (string sParameterTag)
		{
			FinPrepaidLoadBuilder	aPrepaidLoadBuilder = (FinPrepaidLoadBuilder) _GetBuilder("PPD");
			if (aPrepaidLoadBuilder == null)
				return null;

			FinPrepaidProvider[] vaProviders = aPrepaidLoadBuilder.PrepaidProviders;
			if (vaProviders == null)
				return null;

			StringBuilder aParamsBuilder = new StringBuilder();

			for (int i = 0; i < vaProviders.Length; i++) 
			{
				FinPrepaidProvider aProvider = vaProviders[i];
				PrepaidProvider aPrepaidProvider = new PrepaidProvider();
				aPrepaidProvider.ProviderID = aProvider.ProviderNum;
				aPrepaidProvider.ProviderName = aProvider.ProviderName;
				aPrepaidProvider.ProductName = aProvider.ProductName;
				aPrepaidProvider.ArbitraryAmountAllowed = aProvider.ArbitraryAmountAllowed;
				aPrepaidProvider.MinLoadAmount = aProvider.MinLoadAmount;
				aPrepaidProvider.MaxLoadAmount = aProvider.MaxLoadAmount;

				int[] vFixedLoadAmounts = aProvider.FixedLoadAmounts;
				if (vFixedLoadAmounts != null)
				{
					// Fixed load amounts arrive as integers and are copied into a decimal array,
					// one value for each.
					decimal[] vFixedLoadAmounts2 = new decimal[vFixedLoadAmounts.Length];
					aPrepaidProvider.FixedLoadAmounts = vFixedLoadAmounts2;
					for (int j = 0; j < vFixedLoadAmounts.Length; j++)
						vFixedLoadAmounts2[j] = vFixedLoadAmounts[j];
				}

				// The newline goes before every description but the first, so there is no trailing
				// newline.
				if (i > 0)
					aParamsBuilder.Append('\n');
				aParamsBuilder.Append(aPrepaidProvider.ToParams());
			}

			return aParamsBuilder.ToString();
		}

		/// <summary>
		/// Standing order setup reports its own lead times and available month days; other tags
		/// fall back to the generic SEPA parameters of CDE.
		/// </summary>
		private string _GetSepaSetupStandingOrderParam(string sParameterTag)
		{
			FinSepaSetupStoBuilder	aSetupBuilder = (FinSepaSetupStoBuilder)_GetBuilder("CDE");
			if (aSetupBuilder == null)
				return null;

			switch (sParameterTag) {
			case "Min_LeadTime": { int iMinLeadTime = aSetupBuilder.MinLeadTime; return iMinLeadTime.ToString(); }
			case "Max_LeadTime": return aSetupBuilder.MaxLeadTime.ToString();
			case "Month_Days_Available": return aSetupBuilder.MonthDaysAvailable;
			}

			return _GetSepaPaymtParam(sParameterTag, aSetupBuilder);
		}

		/// <summary>
		/// Same as the setup case, for the modify builder (CDN).
		/// </summary>
		private string _GetSepaModifyStandingOrderParam(string sParameterTag)
		{
			FinSepaModifyStoBuilder				aFinSepaModifyStoBuilder = (FinSepaModifyStoBuilder)_GetBuilder("CDN");
			if (aFinSepaModifyStoBuilder == null)
				return null;

			switch (sParameterTag) {
			case "Min_LeadTime": { int iMinLeadTime = aFinSepaModifyStoBuilder.MinLeadTime; return iMinLeadTime.ToString(); }
			case "Max_LeadTime": return aFinSepaModifyStoBuilder.MaxLeadTime.ToString();
			case "Month_Days_Available": return aFinSepaModifyStoBuilder.MonthDaysAvailable;
			}

			return _GetSepaPaymtParam(sParameterTag, aFinSepaModifyStoBuilder);
		}

		/// <summary>
		/// Only "Max_Len" is known; it is the longest message the bank accepts.
		/// </summary>
		private string _GetCustMsgOrderParam(string sParameterTag)
		{
			FinCustMsgBuilder aFinCustMsgBuilder = (FinCustMsgBuilder)_GetBuilder("KDM");
			if (aFinCustMsgBuilder == null)
				return null;

			switch (sParameterTag) {
			case "Max_Len": return aFinCustMsgBuilder.MaxLen.ToString(); }

			return null;
		}

		/// <summary>
		/// Picks the supported builder for the order type and the account and builds the FinTS
		/// order from the outbox order's XML. Returns null when no supported builder exists. A TAN
		/// is needed only for PIN/TAN contacts whose builder requires one.
		/// </summary>
		private FinOrder  _BuildOrder(Acct aAcct, OutboxOrder aOrder, out bool fTanRequired)
		{
			OutboxOrderType   nOrderType = aOrder.OrderType;
			FinOrder		  aFinOrder  = null;
			fTanRequired				 = false;

			FinOrderBuilder	aOrderBuilder = this._GetSupportedOrderBuilder(aAcct, nOrderType);
			if (aOrderBuilder == null) return null;
			fTanRequired = m_aFinContact.IsPinTan && aOrderBuilder.TanRequired;

			// Single and multiple SEPA orders may swap the builder again inside their helper,
			// based on the execution date or the local instrument code.
			switch (nOrderType) {
			case OutboxOrderType.Reclassification				: 
			case OutboxOrderType.CancelPostdatedSingRemitt		: aFinOrder = _BuildSingOrder			(aOrderBuilder, aOrder, aAcct); break;
			case OutboxOrderType.CancelStandingOrder			: aFinOrder = _BuildStoOrder			(aOrderBuilder, aOrder, aAcct); break;
			case OutboxOrderType.SepaSingRemitt					: 
			case OutboxOrderType.SepaReclassification			: aFinOrder = _BuildSepaSingRemittOrder (aOrderBuilder as FinSepaOrderBuilder, aOrder, aAcct); break;
			case OutboxOrderType.SepaSingDirDeb					: aFinOrder = _BuildSepaSingDirDebOrder (aOrderBuilder as FinSepaOrderBuilder, aOrder, aAcct); break;
			case OutboxOrderType.SepaMultRemitt					: aFinOrder = _BuildSepaMultRemittOrder (aOrderBuilder as FinSepaOrderBuilder, aOrder, aAcct); break;
			case OutboxOrderType.SepaMultDirDeb					: aFinOrder = _BuildSepaMultDirDebOrder (aOrderBuilder as FinSepaOrderBuilder, aOrder, aAcct); break;
			case OutboxOrderType.IntRemitt						: aFinOrder = _BuildIntRemittOrder		(aOrderBuilder as FinInternationalRemittBuilder, aOrder, aAcct); break;
			case OutboxOrderType.PrepaidLoad					: aFinOrder = _BuildPrepaidLoadOrder	(aOrderBuilder as FinPrepaidLoadBuilder, aOrder, aAcct); break;
			case OutboxOrderType.CustMsg					    : aFinOrder = _BuildCustMsgOrder		(aOrderBuilder as FinCustMsgBuilder, aOrder, aAcct); break;
			case OutboxOrderType.SepaCancelPostdatedSingRemitt					: 
			case OutboxOrderType.SepaCancelPostdatedSingDirDeb					: aFinOrder = _BuildSepaCancelPostdatedSingOrder(aOrderBuilder as FinSepaCancelPostdatedOrderBuilder, aOrder, aAcct); break;

			case OutboxOrderType.SepaSetupStandingOrder:
			case OutboxOrderType.SepaModifyStandingOrder:
			case OutboxOrderType.SepaCancelStandingOrder: aFinOrder = _BuildSepaStoOrder		(aOrderBuilder, aOrder, aAcct); break; }

			return aFinOrder;
		}

		/// <summary>
		/// Reads a classic remittance from the order XML, which must start with the order's tag and
		/// wrap the remittance data. Missing currency is taken from the account, and a missing text
		/// key becomes "51".
		/// </summary>
		private FinOrder _BuildSingOrder(FinOrderBuilder aOrderBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			FinSingOrderBuilder	aSingOrderBuilder = (FinSingOrderBuilder) aOrderBuilder;

			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			FinRemitt aRemitt = new FinRemitt();
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			((FinPersist) aRemitt).ReadXml(aOrderDataReader);
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			// fill in the blanks!

			if (aRemitt.OrderingCustAcct.Currency == null)
				aRemitt.OrderingCustAcct.Currency = aAcct.Currency;

			if (aRemitt.TextKey == null)	// Transfer
				aRemitt.TextKey = "51";

			return aSingOrderBuilder.Build(aRemitt);
		}

		/// <summary>
		/// Same XML reading as a single order, but into a standing order; a missing text key
		/// becomes "52". The scheduled date is cleared before the order is built.
		/// </summary>
		private FinOrder _BuildStoOrder(FinOrderBuilder aOrderBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			FinStoBuilder aStoBuilder = (FinStoBuilder)aOrderBuilder;

			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			FinSto aFinSto = new FinSto();
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			((FinPersist) aFinSto).ReadXml(aOrderDataReader);
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			// fill in the blanks!

			if (((FinRemitt)aFinSto).OrderingCustAcct.Currency == null)
				((FinRemitt)aFinSto).OrderingCustAcct.Currency = aAcct.Currency;

			if (((FinRemitt)aFinSto).TextKey == null)	// Transfer
				((FinRemitt)aFinSto).TextKey = "52";

			((FinRemitt)aFinSto).ScheduledDate = SwiftDate.NullDate;

			return ((FinSingOrderBuilder)aStoBuilder).Build((FinRemitt)aFinSto);
		}

		/// <summary>
		/// Reads the SEPA document from the order XML. A requested execution date after today
		/// switches to the postdated builder (CSE). The end-to-end adjustment is applied before the
		/// order is built.
		/// </summary>
		private FinOrder _BuildSepaSingRemittOrder(FinSepaOrderBuilder aSepaBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			SepaDocument aSepaDoc = SepaDocument.NewDocumentXml(aOrderDataReader);
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			SepaCreditTransferPaymentInitiation aPmtInitn = (SepaCreditTransferPaymentInitiation)aSepaDoc.Message;
			SepaCreditTransferPaymentInformation aPmtInf = (SepaCreditTransferPaymentInformation)aPmtInitn.PaymentInformations[ 0 ];
			// The date check uses the first payment information only; a document with several is
			// judged by its first.
			if (aPmtInf.RequestedExecutionDate > DateTime.Today)
				aSepaBuilder = (FinSepaOrderBuilder)_GetBuilder("CSE");

			_HackEndToEndId(aPmtInf);
			FinAcct aAcctForOrder = _GetFinAcct(aAcct);
			return aSepaBuilder.Build(aAcctForOrder, aSepaDoc);
		}

		/// <summary>
		/// The local instrument code of the first payment information picks the builder: CORE uses
		/// DSE, COR1 DSC, B2B BSE. Any other code keeps the builder the caller passed.
		/// </summary>
		private FinOrder _BuildSepaSingDirDebOrder(FinSepaOrderBuilder aSepaBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			SepaDocument aSepaDoc = SepaDocument.NewDocumentXml(aOrderDataReader);
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			SepaDirectDebitPaymentInitiation aPmtInitn = (SepaDirectDebitPaymentInitiation)aSepaDoc.Message;
			SepaDirectDebitPaymentInformation aPmtInf = (SepaDirectDebitPaymentInformation) aPmtInitn.PaymentInformations[ 0 ];

			switch (aPmtInf.LocalInstrumentCode) {
			case "CORE": aSepaBuilder = (FinSepaOrderBuilder)_GetBuilder("DSE"); break;
			case "COR1": aSepaBuilder = (FinSepaOrderBuilder)_GetBuilder("DSC"); break;
			case "B2B" : aSepaBuilder = (FinSepaOrderBuilder)_GetBuilder("BSE"); break; }

			FinAcct aAcctForOrder = _GetFinAcct(aAcct);
			return aSepaBuilder.Build(aAcctForOrder, aSepaDoc);
		}

		/// <summary>
		/// Like single transfers, with the postdated multiple builder (CME), but without the
		/// end-to-end adjustment.
		/// </summary>
		private FinOrder _BuildSepaMultRemittOrder (FinSepaOrderBuilder aSepaBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			SepaDocument aSepaDoc = SepaDocument.NewDocumentXml(aOrderDataReader);
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			SepaCreditTransferPaymentInitiation aPmtInitn = (SepaCreditTransferPaymentInitiation)aSepaDoc.Message;
			SepaCreditTransferPaymentInformation aPmtInf = (SepaCreditTransferPaymentInformation)aPmtInitn.PaymentInformations[ 0 ];
			if (aPmtInf.RequestedExecutionDate > DateTime.Today)
				aSepaBuilder = (FinSepaOrderBuilder)_GetBuilder("CME");

			FinAcct aAcctForOrder = _GetFinAcct(aAcct);
			return aSepaBuilder.Build(aAcctForOrder, aSepaDoc);
		}

		/// <summary>
		/// Like single direct debits, with DME, DMC and BME.
		/// </summary>
		private FinOrder _BuildSepaMultDirDebOrder  (FinSepaOrderBuilder aSepaBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			SepaDocument aSepaDoc = SepaDocument.NewDocumentXml(aOrderDataReader);
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			SepaDirectDebitPaymentInitiation aPmtInitn = (SepaDirectDebitPaymentInitiation)aSepaDoc.Message;
			SepaDirectDebitPaymentInformation aPmtInf = (SepaDirectDebitPaymentInformation) aPmtInitn.PaymentInformations[ 0 ];

			switch (aPmtInf.LocalInstrumentCode) {
			case "CORE": aSepaBuilder = (FinSepaOrderBuilder)_GetBuilder("DME"); break;
			case "COR1": aSepaBuilder = (FinSepaOrderBuilder)_GetBuilder("DMC"); break;
			case "B2B" : aSepaBuilder = (FinSepaOrderBuilder)_GetBuilder("BME"); break; }

			FinAcct aAcctForOrder = _GetFinAcct(aAcct);
			return aSepaBuilder.Build(aAcctForOrder, aSepaDoc);
		}

		/// <summary>
		/// The order XML holds, in this order, an OrderingCustAcct element, an optional PayeeAcctID
		/// and the data record as Base64 under DTAZV_DataRec. The reader steps through them in
		/// sequence, so the elements must appear in that order.
		/// </summary>
		private FinOrder _BuildIntRemittOrder(FinInternationalRemittBuilder aOrderBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			FinAcct		aAcctForOrder = _GetFinAcct(aAcct);

			FinAcct		aOrderingCustAcct = new FinAcct();

			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			aOrderDataReader.ReadStartElement("OrderingCustAcct");
			((FinPersist)aOrderingCustAcct).ReadXml(aOrderDataReader);
			aOrderDataReader.ReadEndElement();
			string sPayeeAcctID = null;
			if (aOrderDataReader.IsStartElement("PayeeAcctID"))
				sPayeeAcctID = aOrderDataReader.ReadElementString();
			string sBuffer      = aOrderDataReader.ReadElementString("DTAZV_DataRec");
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			// The data record is decoded from Base64 and handed to the builder as raw bytes.
			FinByteBuffer	aDTAZVBuffer = new FinByteBuffer(Convert.FromBase64String(sBuffer));

			return aOrderBuilder.Build(aAcctForOrder, aDTAZVBuffer, sPayeeAcctID);
		}

		/// <summary>
		/// Reads, in this order, the card account, ProviderID as an integer, PhoneNumber and an
		/// Amount element with Value and Currency. A ProviderID that is not a number throws in
		/// int.Parse.
		/// </summary>
		private FinOrder _BuildPrepaidLoadOrder(FinPrepaidLoadBuilder aOrderBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			FinAcct		aAcctForOrder = _GetFinAcct(aAcct);

			FinAcct		aCardAcct = new FinAcct();

			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			aOrderDataReader.ReadStartElement("OrderingCustAcct");
			((FinPersist)aCardAcct).ReadXml(aOrderDataReader);
			aOrderDataReader.ReadEndElement();
			int iProviderID=int.Parse(aOrderDataReader.ReadElementString("ProviderID"));
			string sPhoneNumber = aOrderDataReader.ReadElementString("PhoneNumber");
			aOrderDataReader.ReadStartElement("Amount");
			string sValue = aOrderDataReader.ReadElementString("Value");
			string sCurrency = aOrderDataReader.ReadElementString("Currency");
			SwiftAmt loadValue = new SwiftAmt(sValue, sCurrency);
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			return aOrderBuilder.Build(aAcctForOrder, iProviderID, sPhoneNumber, loadValue);
		}

		/// <summary>
		/// PlainTextMsg is required; Subject and PayeeAddr are optional but, when present, must
		/// follow in that order, since the reader only moves forward.
		/// </summary>
		private FinOrder _BuildCustMsgOrder(FinCustMsgBuilder aOrderBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			FinAcct aAcctForOrder = _GetFinAcct(aAcct);

			FinAcct	aOrderingCustAcct	= new FinAcct();
			string	sPlainTextMsg		= null;
			string	sSubject			= null;
			string	sPayeeAddr			= null;

			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			aOrderDataReader.ReadStartElement("OrderingCustAcct");
			((FinPersist)aOrderingCustAcct).ReadXml(aOrderDataReader);
			aOrderDataReader.ReadEndElement();
			sPlainTextMsg = aOrderDataReader.ReadElementString("PlainTextMsg");
			if (aOrderDataReader.IsStartElement("Subject"))
				sSubject = aOrderDataReader.ReadElementString();
			if (aOrderDataReader.IsStartElement("PayeeAddr"))
				sPayeeAddr = aOrderDataReader.ReadElementString();
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			return aOrderBuilder.Build(aAcctForOrder, sPlainTextMsg, sSubject, sPayeeAddr);
		}

		/// <summary>
		/// Reads the SEPA document and the order ID of the postdated order to cancel. Direct debits
		/// switch builders by local instrument: B2B uses BSL and every other code uses DSL;
		/// transfers keep the builder passed in.
		/// </summary>
		private FinOrder _BuildSepaCancelPostdatedSingOrder(FinSepaCancelPostdatedOrderBuilder aOrderBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			SepaDocument aSepaDoc = SepaDocument.NewDocumentXml(aOrderDataReader);
			string sOrderID = aOrderDataReader.ReadElementString("OrderID");
			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			FinAcct aAcctForOrder = _GetFinAcct(aAcct);

			// direct debits are cancelled with the builder matching their local instrument
			if (aSepaDoc.MessageType == SepaMessageType.pain_008) 
			{
				SepaDirectDebitPaymentInitiation	aPmtInitn = (SepaDirectDebitPaymentInitiation) aSepaDoc.Message;
				SepaDirectDebitPaymentInformation	 aPmtInf = (SepaDirectDebitPaymentInformation)  aPmtInitn.PaymentInformations[ 0 ];

			    switch (aPmtInf.LocalInstrumentCode) {
				case "B2B" : aOrderBuilder = (FinSepaCancelPostdatedOrderBuilder)_GetBuilder("BSL"); break;
				default    : aOrderBuilder = (FinSepaCancelPostdatedOrderBuilder)_GetBuilder("DSL"); break;
				}
			}

			return aOrderBuilder.Build(aAcctForOrder, aSepaDoc, sOrderID);
		}

		/// <summary>
		/// Reads the SEPA document, an optional OrderID and optional standing order details, then
		/// wraps them in a standing order with no schedule date. Setup, modify and cancel all go
		/// through here and differ only in the builder passed.
		/// </summary>
		private FinOrder _BuildSepaStoOrder(FinOrderBuilder aOrderBuilder, OutboxOrder aOrder, Acct aAcct)
		{
			FinSepaStoBuilder		aSepaStoBuilder = (FinSepaStoBuilder)aOrderBuilder;

			string					sOrderID		= null;
			FinStoDetails			aDetails		= null;

			XmlNodeReader	aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			SepaDocument aSepaDoc  = SepaDocument.NewDocumentXml(aOrderDataReader);

			// A setup has no order ID yet; modify and cancel carry the ID the bank gave when the
			// orders were downloaded.
			if (aOrderDataReader.IsStartElement("OrderID"))
				sOrderID = aOrderDataReader.ReadElementString();

			if (aOrderDataReader.IsStartElement("StandingOrder_Details")) 
			{
				aOrderDataReader.ReadStartElement();

				aDetails = new FinStoDetails();
				((FinPersist)aDetails).ReadXml(aOrderDataReader);

				aOrderDataReader.ReadEndElement();
			}

			aOrderDataReader.ReadEndElement();
			aOrderDataReader.Close();

			FinAcct aAcctForOrder = _GetFinAcct(aAcct);
			FinSepaSto aSepaSto = new FinSepaSto(aAcctForOrder, aSepaDoc);
			aSepaSto.ScheduleDate = SwiftDate.NullDate;
			aSepaSto.OrderID = sOrderID;
			aSepaSto.Details = aDetails;

			return aSepaStoBuilder.Build(aSepaSto);
		}

		/// <summary>
		/// Converts each instrument of the holdings statement into a portfolio item. Both the
		/// security ID and the price type depend on what the bank sends.
		/// </summary>
		private AcctPortfItem[] _ImportHoldings(Acct aAcct, SwiftStatementOfHoldings aHoldings)
		{
			int				nItems = aHoldings.NumberOfFinancialInstruments;
			AcctPortfItem[] vItems = new AcctPortfItem[nItems];

			for (int i = 0; i < nItems; i++) 
			{
				SwiftStatementOfHoldingsFinancialInstrument aFinInstr = aHoldings[i];

				AcctPortfItem aPortfItem = new AcctPortfItem(aAcct);
				// Without an ISIN, the WKN gets the prefix "/DE/" and is stored in the ISIN field.
				if (aFinInstr.ISIN == null)
					aPortfItem.ISIN = "/DE/" + aFinInstr.WKN;
				else
					aPortfItem.ISIN = aFinInstr.ISIN;
				aPortfItem.Name = aFinInstr.SecurityName;
				aPortfItem.MaturityDate = aFinInstr.MaturityDate;
				aPortfItem.InterestRate = aFinInstr.InterestRate;
				// A portfolio key is set only when there is exactly one sub-balance; with several,
				// it stays unset.
				if (aFinInstr.NumberOfSubBalances == 1) 
					aPortfItem.PortfolioKey = aFinInstr.GetSubBalance(0).PortfolioKey;
				aPortfItem.Quantity = aFinInstr.Quantity;
				aPortfItem.QuantityCurrency = aFinInstr.QuantityCurrency;
				aPortfItem.QuantityType = aFinInstr.QuantityType;
				// When the bank gives no price type or an advised price, the quantity type
				// decides: a nominal currency amount means a percentage rate with no price
				// currency, and units mean a price per unit in the instrument's currency.
				if (aFinInstr.PriceType == SwiftPriceType.AdvisedPrice || aFinInstr.PriceType == SwiftPriceType.None) {
					if (aFinInstr.QuantityType == SwiftQuantityType.Currency) {
						// nominal quantity, so the price is a percent rate
						aPortfItem.PriceType = SwiftPriceType.Rate;
						aPortfItem.PriceCurrency = null; }
					else {
						// price per unit
						aPortfItem.PriceType = SwiftPriceType.AdvisedPrice;
						aPortfItem.PriceCurrency = aFinInstr.PriceCurrency;
					}
				}
				else {
					aPortfItem.PriceType = aFinInstr.PriceType;
					aPortfItem.PriceCurrency = aFinInstr.PriceCurrency; }

				// From DK docs: "u.U. ist zusätzlich in den Rechenregeln eine Division durch 100 einzubauen, 
				//               da eine Angabe in 'Prozent' von den Kreditinstituten statt in Absolutbeträgen gewählt worden ist."

				decimal tCostPriceRate = aFinInstr.CostPriceRate;
				// For this bank code only, the cost price is divided by the quantity. Units:
				// quantity 10 and cost 500 give 50 per unit. Currency: nominal 2000 and cost 1980
				// give 1980 / 2000 * 100 = 99 percent. A zero quantity keeps the value unchanged.
				if (aAcct.BankCode == "28020050" && aPortfItem.Quantity > 0)
				{
					switch (aPortfItem.QuantityType) {
					case SwiftQuantityType.Units   : tCostPriceRate /= aPortfItem.Quantity; break;
					case SwiftQuantityType.Currency: tCostPriceRate = tCostPriceRate / aPortfItem.Quantity * 100 ; break;
					}

				}

				aPortfItem.PriceInvest = tCostPriceRate;
				aPortfItem.PriceInvestDate = aFinInstr.BuyingDate;
				aPortfItem.PriceCurrent = aFinInstr.Price;
				// Without a quotation date, today is used and no time is set; otherwise both date
				// and time come from the bank.
				if (aFinInstr.QuotationDateOfPrice.IsNull) {
					aPortfItem.PriceCurrentDate = SwiftDate.Now; }
				else {
					aPortfItem.PriceCurrentDate = aFinInstr.QuotationDateOfPrice;
					aPortfItem.PriceCurrentTime = aFinInstr.QuotationTimeOfPrice; }

				vItems[i] = aPortfItem; }

			return vItems;
		}

		/// <summary>
		/// Converts each entry of the fund list into a portfolio item counted in units. When the
		/// entry has no redemption price, the price comes from the total value; when it has no
		/// price date, today is used.
		/// </summary>
		private AcctPortfItem[] _ImportFondsList(Acct aAcct, IList aFondsList)
		{
			SwiftDate		tNow   = SwiftDate.Now;
			int				nItems = aFondsList.Count;
			AcctPortfItem[] vItems = new AcctPortfItem[nItems];

			for (int i = 0; i < nItems; i++) 
			{
				FinDekaFondsListEntry aDekaEntry = (FinDekaFondsListEntry) aFondsList[i];
				AcctPortfItem aPortfItem = new AcctPortfItem(aAcct);

				string sFondSecurityID = aDekaEntry.FondSecurityID;
				if (!string.IsNullOrEmpty(sFondSecurityID))
				{
					// A six-character security ID is stored with the prefix "/DE/"; any other
					// non-empty ID is stored as it is.
					if (sFondSecurityID.Length == 6)
						aPortfItem.ISIN = "/DE/" + sFondSecurityID;
					else
						aPortfItem.ISIN = sFondSecurityID;
				}

				if (aDekaEntry.FondSecurityName != null)
					aPortfItem.Name = new SwiftTextLines(aDekaEntry.FondSecurityName);
				if (aDekaEntry.PortfolioKey != null) 
					aPortfItem.PortfolioKey = aDekaEntry.PortfolioKey;
				aPortfItem.Quantity = aDekaEntry.Shares;
				aPortfItem.QuantityType = SwiftQuantityType.Units;

				SwiftAmt  tPrice      = aDekaEntry.RedemptionPrice;
				SwiftDate tPriceDate  = aDekaEntry.PriceDate;
				// The unit price is the total value divided by the number of shares: a total of
				// 1500 EUR over 12 shares gives 125 EUR.
				if (tPrice.IsNull) {
					SwiftAmt tPortfValue = aDekaEntry.TotalValue;															// compute the unit price from the total value
					tPrice = new SwiftAmt(tPortfValue.Value / aDekaEntry.Shares, tPortfValue.Currency); }
				if (tPriceDate.IsNull) tPriceDate = tNow;

				aPortfItem.PriceType		= SwiftPriceType.AdvisedPrice;
				aPortfItem.PriceCurrent		= tPrice.Value;
				aPortfItem.PriceCurrency	= tPrice.Currency;
				aPortfItem.PriceCurrentDate	= tPriceDate;

				vItems[i] = aPortfItem; }

			return vItems;
		}

		/// <summary>
		/// For a fixed set of contacts, each non-empty EndToEndId is put in front of its
		/// transaction's remittance text, with a space between them, and the result is cut to 140
		/// characters. Called only for single SEPA transfers.
		/// </summary>
		private void _HackEndToEndId(SepaPaymentInformation aPmtInf)
		{
			// for these banks, prepend the EndToEndId to the remittance information
			string sCommAddress = m_aFinContact.CommAddress;
			// Decided by exact comparison of the contact's communication address with each listed
			// address; for any other contact the document is left as it is.
			if (sCommAddress == "https://hbci.postbank.de/banking/hbci.do" || sCommAddress == "https://fints.bankingonline.de/fints/FinTs30PinTanHttpGate" ||
				sCommAddress == "https://fints.netbank-money.de/fints/FinTs30PinTanHttpGate" || sCommAddress == "https://fints.ing-diba.de/fints/" ||
				sCommAddress == "https://fints.comdirect.de/fints" || sCommAddress == "https://brokerage-hbci.consors.de/hbci")
			{
				foreach (SepaTransactionInformation aTranInf in aPmtInf.TransactionInformations) 
				{
					if (aTranInf.EndToEndId != null && aTranInf.EndToEndId.Length > 0)
					{
						string theRemittanceInfo = aTranInf.EndToEndId + " " + aTranInf.RemittanceInformation;
						// Example: a 20-character ID, a space and a 130-character text give 151
						// characters, cut to the first 140, so the end of the original text is
						// lost.
						if (theRemittanceInfo.Length > 140)
								theRemittanceInfo = theRemittanceInfo.Substring(0, 140);
						aTranInf.RemittanceInformation = theRemittanceInfo;
					}
				}
			}
		}
	}
}
