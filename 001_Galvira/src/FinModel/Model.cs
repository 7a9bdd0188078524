/*
 * Holds one open wallet: its sub-file store, a set of option flags mirrored from the application
 * settings, and collections (accounts, contacts, payees, outbox and more) that are built on first
 * access. Several of those collections forward their Changed events to the model's own Changed
 * event, and Close drops the references so the next access builds them again. Account setup,
 * batching and SEPA import bracket their edits in BeginUpdate/EndUpdate pairs. German bank data
 * flows from a bundled banks asset through BanksFile into the bank lookups and the IBAN/BIC
 * calculation. A large group of static helpers parses, formats and checks amounts, dates, bank
 * codes, account numbers and card numbers.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Galvira.Util;
using Galvira.AppBase;
using Galvira.SubFileSystem;
using Galvira.Printing;
using Galvira.FinTS;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.FinBanks;
using Galvira.FinModelClient;

namespace Galvira.FinModel {
	// ============= Model ===============

	public class Model {
		// Create this Model from a wallet file. Does not attempt to
		// open/allocate anything else at this time, just stores the Model.
		public Model(SubFile aSubFile)
		{
			// The wallet file must be stored first, because HasPassword and every file helper read
			// it.
			m_aSubFile = aSubFile;
			// Directory and display name are taken from the wallet path once; for example, a
			// wallet at "x/Home.ext" gives the directory "x" and the display name "Home".
			m_sWalletDir = Path.GetDirectoryName(aSubFile.Filename);
			m_sWalletDisplayName = Path.GetFileNameWithoutExtension(aSubFile.Filename);

			// This runs before the settings are read. When the wallet has no password, it already
			// creates and loads the contacts and the TAN lists.
			EraseAllUnsafePinsAndTans();

            m_aSettings = App.Singleton.Settings;
			m_fRundrufOnStart = m_aSettings.GetBoolValue("RundrufOnStart");
			// The "...Disabled" keys store the inverse of the flag, so a missing key (read as
			// false) leaves the flag on. AutoCaps is the only flag read with a default of true.
			m_fFlagExpectedEntriesAsOK =
				(m_aSettings.GetBoolValue("FlagExpectedEntriesAsOKDisabled") == false);
			m_fFlagUnknownDebitsInRed =
				(m_aSettings.GetBoolValue("FlagUnknownDebitsInRedDisabled") == false);
			m_fFlagUnknownCreditsInGreen =
				m_aSettings.GetBoolValue("FlagUnknownCreditsInGreen");
			m_fDoNotAutoAddAccts = m_aSettings.GetBoolValue("DoNotAutoAddAccts");
			m_fDoNotAutoAddPayees = m_aSettings.GetBoolValue("DoNotAutoAddPayees");
			m_fAutoCaps = m_aSettings.GetBoolValue("AutoCaps", true);
			m_fAutoCloseDocket = m_aSettings.GetBoolValue("OnlineDocketForm_AutoClose");

			// One IBAN calculator is kept per model and reused by every DetermineIBAN call.
			m_aSepaGermanIBAN = new SepaGermanIBAN();

			// Statement entries marked read from a notification while the wallet was closed.
			ModelDisclosures.ApplyMarksAsRead(this);
		}

		// Create this Model from a wallet file whose biometric key has the given name.
		public Model(SubFile aSubFile, string sTouchKeyName) : this(aSubFile)
		{
			// This is chained after the base constructor, so the key name is set only after the
			// wallet setup above has run.
			m_sTouchKeyName = sTouchKeyName;
		}

		// Create this Model for a user (fInteractive), or for a run with nobody there to answer
		// (the background refresh).
		public Model(SubFile aSubFile, string sTouchKeyName, bool fInteractive) : this(aSubFile, sTouchKeyName)
		{
			// A non-interactive model never adds new accounts in AutoSetupAccts.
			m_fUnattended = !fInteractive;
		}

		// The name of the wallet's biometric key.
		public string TouchKeyName {
			// Stays null unless one of the constructors taking a key name was used.
			get { return m_sTouchKeyName; }
		}

		// Close this wallet (i.e. model).
		public void Close(bool fExpunge)
		{
			// Release everything in it, for good order.
			if( m_aAccts != null ) {
				// Each account is hibernated before the list is dropped.
				foreach( Acct aAcct in m_aAccts )
					aAcct.Hibernate();
				m_aAccts = null;
			}

			// Clearing these references makes each lazy property build, and where it loads, reload
			// its object on the next access.
			m_aContacts = null;
			m_vTraces = null;
			m_aPayees = null;
			m_aCategories = null;
			m_aGroups = null;
			m_aNotifications = null;
			m_aInvoices = null;
			m_aMandates = null;
			m_aAvatars = null;
			m_aOutbox = null;
			m_aTanLists = null;
			m_aRegionInfo = null;
			m_aPaymtSchemas = null;
			m_vExchangeRates = null;
			m_vFilters = null;
			m_aBanksFile = null;
		}

		// Internal references to main important aggregated values.
		internal SubFile WalletFile {
			get { return m_aSubFile; }
		}

		public string WalletFileName {
			get { return m_aSubFile.Filename; }
		}

		public string WalletDir {
			get { return m_sWalletDir; }
		}

		public string WalletDisplayName {
			get { return m_sWalletDisplayName; }
		}

		public DateTime CreationDate {
			get { return SubUtil.ConvertTimeStamp(m_aSubFile.CreateTimeStamp); }
		}

		public bool HasPassword {
			// A wallet with the empty password counts as having no password.
			get { return !m_aSubFile.HasEmptyPassword; }
		}

		public bool Unattended {
			get { return m_fUnattended; }
			set { m_fUnattended = value; }
		}

		// Object ID generation.
		public int GenerateOID()
		{
			// IDs come from the current timestamp but are forced to rise strictly. If the
			// timestamp is 500 and the last ID was 500, this returns 501; a further call in the
			// same tick returns 502.
			int nOID = SubUtil.GetTimeStamp();
			if( nOID <= m_nLastOID )
				nOID = m_nLastOID + 1;
			m_nLastOID = nOID;
			return nOID;
		}

		internal void BumpLastOID(int nKnownOID)
		{
			// Fed with IDs read from stored objects so that GenerateOID does not hand out one
			// already in use. INVALIDOID and values not above the current mark are ignored.
			if( nKnownOID != INVALIDOID && nKnownOID > m_nLastOID )
				m_nLastOID = nKnownOID;
		}

		// Helpers to convert fixed-size 32-bit ticks integer to a DateTime.
		public static int ConvertDateTimeToOID(DateTime tTimeStamp) { return SubUtil.ConvertDateTime(tTimeStamp); }
		public static DateTime ConvertOIDToDateTime(int nOID) { return SubUtil.ConvertTimeStamp(nOID); }

		// Helper to obtain an update stamp for aggregated change-tracking.
		public static int GetUpdateStamp() { return SubUtil.GetTimeStamp(); }

		// Quirks detection.
		public static bool KeyFilesNotSupported(string sTcpCommAddress)
		{
			// Returns true for one exact host, for any host under one fixed domain, or for a host
			// that ends in a fixed prefix, two arbitrary characters and a fixed ending. The match
			// ignores case, and a null address gives false.
			bool fKeyFilesNotSupported = false;
			if( sTcpCommAddress != null ) {
				string s = sTcpCommAddress.ToLower();
				if( s == "sec.santanderbank.de" ) {
					fKeyFilesNotSupported = true;
				} else if( s.EndsWith(".s-hbci.de") ) {
					fKeyFilesNotSupported = true;
				} else {
					// Length of the tail to test: 9 for the prefix, 2 for the variable part and 3
					// for the ending, so 14. Shorter host names cannot match.
					int nSubLenCheck = ".s-fints-".Length + 2 + ".de".Length;
					int nLen = s.Length;
					if( nLen >= nSubLenCheck ) {
						string s2 = s.Substring(nLen - nSubLenCheck, nSubLenCheck);
						if( s2.StartsWith(".s-fints-") && s2.EndsWith(".de") )
							fKeyFilesNotSupported = true;
					}
				}
			}
			return fKeyFilesNotSupported;
		}

		// Internal file I/O based on subfs.
		internal Stream OpenFile(string sFileName) {
			// Only the part before the first directory separator selects a sub-directory, which
			// _GetDir creates if it is missing. The entry itself is looked up by the last path
			// segment.
			SubDir aDir = _GetDir(sFileName);
			return aDir.OpenRead(Path.GetFileName(sFileName));
		}

		internal Stream CreateFile(string sFileName, bool fEncrypt) {
			SubDir aDir = _GetDir(sFileName);
			return aDir.OpenWrite(Path.GetFileName(sFileName), fEncrypt);
		}

		internal void DeleteFile(string sFileName) {
			SubDir aDir = _GetDir(sFileName);
			// Deleting a file that does not exist does nothing.
			if( aDir == null ) return;
			SubDirEntry aEntry = aDir.GetEntry(Path.GetFileName(sFileName));
			if( aEntry == null ) return;
			aEntry.Delete();
		}

		internal bool ExistsFile(string sFileName) {
			SubDir aDir = _GetDir(sFileName);
			// A missing entry gives false rather than an exception.
			SubDirEntry aEntry = aDir.GetEntry(Path.GetFileName(sFileName));
			return (aEntry != null);
		}

		internal string[] GetFiles(string sDirName) {
			SubDir aRootDir = m_aSubFile.RootDir;
			// The directory is created if it does not exist, so an unknown name gives an empty
			// array.
			SubDir aDir = aRootDir.GetSubDir(sDirName, true);
			IList v = aDir.GetEntries();
			int nCount = v.Count;
			string[] vFiles = new string[nCount];
			for( int i = 0; i < nCount; i++ )
				vFiles[i] = ((SubDirEntry)v[i]).Name;
			return vFiles;
		}

		// Search across all accts, paymts, booked and interim entries.
		public void Search(string sWhat, ModelObjectList vResult)
		{
			// An empty query returns and leaves the result list untouched.
			if( sWhat == null || sWhat == "" )
				return;
			// The query is also tried as an amount (comma for decimals, dot for groups), and its
			// absolute value is searched, so "-12,50" and "12,50" find the same entries. The
			// MinValue test comes first because the not-an-amount marker is itself negative.
			decimal d = ParseAmount(sWhat);
			if( d != decimal.MinValue && d < 0 )
				d = -d;
			foreach( Acct aAcct in this.Accts ) {
				aAcct.Search(sWhat, vResult);
				if( d != decimal.MinValue )
					aAcct.Search(d, vResult);
			}
			// Results from all accounts are sorted once, at the end.
			vResult.Sort();
		}

		// Hierarchical modules.
		public Accts Accts {
			get {
				if( m_aAccts == null ) {
					// Account changes are forwarded to the model's Changed event. Contacts, groups
					// and notifications are wired the same way.
					m_aAccts = new Accts(this);
					m_aAccts.Changed += delegate { OnChanged(EventArgs.Empty); };
				}
				return m_aAccts;
			}
		}

		public bool HaveOfflineAccts(AcctTypes nAcctTypes)
		{
			foreach( Acct aAcct in Accts ) {
				// AcctTypes is a flag set, so passing several types matches an account of any of
				// them.
				if( (aAcct.AcctType & nAcctTypes) != 0 && aAcct.IsOfflineAccount )
					return true;
			}
			return false;
		}

		public bool HaveOnlineAccts(AcctTypes nAcctTypes)
		{
			foreach( Acct aAcct in Accts ) {
				if( (aAcct.AcctType & nAcctTypes) != 0 && aAcct.IsOnlineAccount )
					return true;
			}
			return false;
		}

		public bool HaveAccts(AcctTypes nAcctTypes)
		{
			foreach( Acct aAcct in Accts ) {
				if( (aAcct.AcctType & nAcctTypes) != 0 )
					return true;
			}
			return false;
		}

		public OnlineContacts Contacts {
			get {
				if( m_aContacts == null ) {
					m_aContacts = new OnlineContacts(this);
					// Contacts are refreshed once on creation, before the change handler is
					// attached, so the first load raises no model change.
					m_aContacts.Refresh();
					m_aContacts.Changed += delegate { OnChanged(EventArgs.Empty); };
				}
				return m_aContacts;
			}
		}

		public OnlineTraces Traces {
			get {
				if( m_vTraces == null )
					m_vTraces = new OnlineTraces(this);
				return m_vTraces;
			}
		}

		public Payees Payees {
			get {
				if( m_aPayees == null ) {
					m_aPayees = new Payees(this);
					// Loaded from the "Payees" file in the wallet on first access. Categories,
					// Outbox, ExchangeRates, Filters and Settings follow the same pattern with
					// their own file names.
					m_aPayees.Load("Payees");
				}
				return m_aPayees;
			}
		}

		public Categories Categories {
			get {
				if( m_aCategories == null ) {
					m_aCategories = new Categories(this);
					m_aCategories.Load("Categories");
					// Runs after loading, so the reclassification category exists even in a wallet
					// saved without it.
					m_aCategories.AutoAddReclassCategory();
				}
				return m_aCategories;
			}
		}

		public AcctGroups Groups {
			get {
				if( m_aGroups == null ) {
					m_aGroups = new AcctGroups(this);
					m_aGroups.Changed += delegate { OnChanged(EventArgs.Empty); };
				}
				return m_aGroups;
			}
		}

		public ModelNotifications Notifications {
			get {
				if( m_aNotifications == null ) {
					m_aNotifications = new ModelNotifications();
					m_aNotifications.Changed += delegate { OnChanged(EventArgs.Empty); };
				}
				return m_aNotifications;
			}
		}

		public Invoices Invoices {
			get {
				if( m_aInvoices == null )
					m_aInvoices = new Invoices(this);
				return m_aInvoices;
			}
		}

		public Mandates Mandates {
			get {
				if( m_aMandates == null )
					m_aMandates = new Mandates(this);
				return m_aMandates;
			}
		}

		// The pictures of the payees.
		public ModelAvatars Avatars {
			get {
				if( m_aAvatars == null )
					m_aAvatars = new ModelAvatars(this);
				return m_aAvatars;
			}
		}

		// The online accounts that the background fetch (Replenish) updates.
		public Acct[] GetReplenishAccts()
		{
			// The result keeps the order of the account list.
			List<Acct> vAccts = new List<Acct>();
			foreach( Acct aAcct in Accts ) {
				if( aAcct.IsReplenishAcct )
					vAccts.Add(aAcct);
			}
			return vAccts.ToArray();
		}

		// The service for the prices of securities; none can be reached in this build.
		public IStockInfoService GetStockInfoService()
		{
			// Always null, so HaveStockInfoService is always false.
			return null;
		}

		public bool HaveStockInfoService {
			get { return GetStockInfoService() != null; }
		}

		// The client of the maker's server, set by the application at start.
		public static FimService FinModelServer { get; set; }

		// Raised when the accounts, groups, contacts or notifications of the model change.
		public event EventHandler Changed;

		protected virtual void OnChanged(EventArgs aArgs)
		{
			// The handler is copied to a local first, so a handler removed between the check and
			// the call cannot lead to a call on null.
			EventHandler aChanged = Changed;
			if( aChanged != null )
				aChanged(this, aArgs);
		}

		// Unread statement entries and files of all accounts.
		public int UnreadCount {
			get {
				int nCount = 0;
				foreach( Acct aAcct in Accts ) {
					// Accounts without a statement or file list add nothing.
					if( aAcct.Stmt != null )
						nCount += aAcct.Stmt.UnreadCount;
					if( aAcct.Files != null )
						nCount += aAcct.Files.UnreadCount;
				}
				return nCount;
			}
		}

		// Makes every suggested category the user category of its entry.
		public void CategorizeAll()
		{
			foreach( Acct aAcct in Accts ) {
				AcctStmt aStmt = aAcct.Stmt;
				if( aStmt == null )
					continue;
				// Each statement gets one update bracket. Only entries without a user category
				// take the suggestion, so categories the user already chose are kept.
				aStmt.BeginUpdate();
				foreach( AcctStmtEntry aEntry in aStmt ) {
					if( aEntry.UserCategory == null && aEntry.SuggestedCategory != null )
						aEntry.UserCategory = aEntry.SuggestedCategory;
				}
				aStmt.EndUpdate();
			}
		}

		// Runs an action on a pool thread, outside the screen's thread.
		public void RunOnModelThread(System.Threading.WaitCallback fnAction, object aState)
		{
			// Queues on the .NET thread pool and returns at once; the action runs later on a pool
			// thread, not on the caller's thread.
			System.Threading.ThreadPool.QueueUserWorkItem(fnAction, aState);
		}

		// Whether a contact of the OEM bank exists; always false without OEM bank.
		public bool IsOEMBankCodeUsed {
			get {
				// Reading Contacts here creates and loads the contact list if it was not yet
				// loaded.
				foreach( string sBankCode in ModelOEM.OEMBankCodes ) {
					if( Contacts.ContainsReadyBankCode(sBankCode) )
						return true;
				}
				return false;
			}
		}

		// Whether new contacts are bound to the one OEM bank code.
		public bool IsBankCodeLocked {
			// Locked whenever a single OEM bank code is configured.
			get { return ModelOEM.OEMSingleBankCode != null; }
		}

		public bool BankCodeLock {
			get { return IsBankCodeLocked; }
		}

		public Outbox Outbox {
			get {
				if( m_aOutbox == null ) {
					m_aOutbox = new Outbox(this);
					m_aOutbox.Load("Outbox");
				}
				return m_aOutbox;
			}
		}

		public TanLists TanLists {
			get {
				if( m_aTanLists == null )
					m_aTanLists = new TanLists(this);
				return m_aTanLists;
			}
		}

		public AcctRegionInfo	RegionInfo {
			get {
				if( m_aRegionInfo == null )
					m_aRegionInfo = new AcctRegionInfo();
				return m_aRegionInfo;
			}
		}

		public PaymtSchemas	PaymtSchemas {
			get {
				if( m_aPaymtSchemas == null )
					m_aPaymtSchemas = new PaymtSchemas(this);
				return m_aPaymtSchemas;
			}
		}

		public ExchangeRates ExchangeRates {
			get {
				if( m_vExchangeRates == null ) {
					m_vExchangeRates = new ExchangeRates(this);
					m_vExchangeRates.Load("ExchangeRatesBIN");
				}
				return m_vExchangeRates;
			}
		}

		public AcctStmtFilters Filters {
			get {
				if( m_vFilters == null ) {
					m_vFilters = new AcctStmtFilters(this);
					m_vFilters.Load("AcctStmtFilters");
				}
				return m_vFilters;
			}
		}

		// Outbox routing.
		public void OutboxNotify(OutboxOrder aOrder)
		{
			// Notify all accts, each will take care of sorting their jobs only.
			foreach( Acct aAcct in Accts )
				aAcct.OutboxNotify(aOrder);
		}

		public void OutboxDelete(int nOutboxOID)
		{
			// Notify all accts, each will take care of handling the OID only.
			foreach( Acct aAcct in Accts )
				aAcct.OutboxDelete(nOutboxOID);
		}

		// Pin and tan erasure.
		public void EraseAllUnsafePinsAndTans()
		{
			// If the wallet has a password (other than the empty password),
			// it is safe to keep the pin(s) and/or tan(s) in memory. We clear
			// them only if they are not protected by a wallet password.
			if( !HasPassword ) {
				// Erase all pins.
				foreach( OnlineContact aContact in Contacts ) {
					// A pin is cleared only where one is set.
					if( aContact.GetPin() != null )
						aContact.ClearPin();
				}
				// Erase all tans.
				foreach( TanList aList in TanLists ) {
					// Only available TANs are deleted; TANs in other states stay.
					aList.Tans.DeleteTans(TanStatus.Available);
				}
			}
		}

		// Mass-operation that updates all contact-name references in all accts.
		public void RenameContact(string sOldContactName, string sNewContactName)
		{
			Accts aAccts = this.Accts;
			// All account renames happen in one update bracket. TAN lists are renamed afterwards,
			// outside it.
			aAccts.BeginUpdate();

			foreach( Acct aAcct in aAccts ) {
				// The contact reference and the order contact reference are checked and renamed
				// independently.
				if( aAcct.ContactName == sOldContactName )
					aAcct.ContactName = sNewContactName;
				if( aAcct.OrderContactName == sOldContactName )
					aAcct.OrderContactName = sNewContactName;
			}

			aAccts.EndUpdate();

			foreach( TanList aList in TanLists ) {
				if( aList.ContactName == sOldContactName )
					aList.ContactName = sNewContactName;
			}
		}

		// Setup workflows.

		internal Acct[] AutoSetupAccts(IOnlineDocket aDocket, IList<Acct> vNewAccts, bool fSynchronisation)
		{
			// vUniqueAccts collects stored accounts that matched an incoming one. vResultAccts
			// collects incoming accounts with no match, which may be added below.
			List<Acct> vUniqueAccts = new List<Acct>(vNewAccts.Count);
			List<Acct> vResultAccts = new List<Acct>(vNewAccts.Count);

			Accts aAccts = this.Accts;
			aAccts.BeginUpdate();

			foreach( Acct aNewAcct in vNewAccts ) {
				// Make autosure both IBAN and BIC are included, since we might get just one of them.
				string sIBAN = aNewAcct.IBAN;
				string sBIC = aNewAcct.BIC;
				// A German EUR bank account that arrives with a valid bank code and account number
				// but no IBAN gets both IBAN and BIC computed. If the calculation finds nothing,
				// both are written back as null.
				if( ((aNewAcct.AcctType & AcctTypes.Bank) != 0) && sIBAN == null &&
					aNewAcct.CountryCode == "DE" && aNewAcct.Currency == "EUR" &&
					IsValidGermanBankCode(aNewAcct.BankCode) && IsValidGermanAcctNo(aNewAcct.AcctNo) )
				{
					DetermineIBAN("DE", aNewAcct.BankCode, aNewAcct.AcctNo, out sIBAN, out sBIC);
					aNewAcct.IBAN = sIBAN;
					aNewAcct.BIC = sBIC;
				}
				// A German IBAN that still has no BIC gets one derived from the IBAN's bank code
				// and account number.
				if( sBIC == null && SepaIBAN.IsValid(sIBAN) && SepaIBAN.GetCountryCode(sIBAN) == "DE" ) {
					sBIC = DetermineBIC("DE",
						SepaGermanIBAN.GetBankCode(sIBAN),
						SepaGermanIBAN.GetAcctNo(sIBAN));
					aNewAcct.BIC = sBIC;
				}

				// Any of these three identifies an acct already.
				AcctTypes nAcctTypes = aNewAcct.AcctType;
				// Bank and credit card types are matched as one group, so a card reported as a
				// bank account, or the reverse, still finds the stored account.
				if( (nAcctTypes & (AcctTypes.Bank | AcctTypes.CreditCard)) != 0 ) {
					nAcctTypes = AcctTypes.Bank | AcctTypes.CreditCard;
				}
				Acct aOldAcct = aAccts.FindAcct(
					aNewAcct.CountryCode,
					aNewAcct.AcctNo,
					aNewAcct.BankCode,
					aNewAcct.Currency,
					aNewAcct.HbciAcctSubID,
					nAcctTypes);

				if( aOldAcct != null ) {
					// Both for Transaction and Synchronisation, just make sure
					// that we pick up AcctName if we didn't have one, but do
					// NOT update the ContactName, unless Synchronisation.
					if( aOldAcct.HasAcctName == false )
						aOldAcct.AcctName = aNewAcct.AcctName;
					// The stored account takes over a differing IBAN or BIC only when the incoming
					// value is not null. Account number and sub-ID are copied whenever they
					// differ.
					if( sIBAN != null && sIBAN != aOldAcct.IBAN )
						aOldAcct.IBAN = sIBAN;
					if( sBIC != null && sBIC != aOldAcct.BIC )
						aOldAcct.BIC = sBIC;
					if( aNewAcct.AcctNo != aOldAcct.AcctNo )
						aOldAcct.AcctNo = aNewAcct.AcctNo;
					if( aNewAcct.HbciAcctSubID != aOldAcct.HbciAcctSubID )
						aOldAcct.HbciAcctSubID = aNewAcct.HbciAcctSubID;
					if( fSynchronisation ) {
							// Contact names are replaced only during a synchronisation; otherwise
							// the stored ones stay.
							aOldAcct.ContactName = aNewAcct.ContactName;
							aOldAcct.OrderContactName = aNewAcct.OrderContactName;

						// Unfortunately, pretty much all banks cloak most of the
						// names we need in a set of data, so we must be robust
						// in obtaining the non-cloaked ones instead of worrying
						// about whether we can decifer the meaning of these. If
						// we use the StartupInfo, we get all HKSPA informations
						// back in a very reliable format, which is what we parse
						// back into the AcctDescription() and AcctHolderName().
						// Note that we're very generous with the setting here,
						// better set the value than ignore the opportunity only
						// because it wasn't cloaked by the particular bank. For
						// example, the BHF description and holdername were NOT
						// cloaked by the Bank while CC accts were cloaked.
						if( aNewAcct.AcctDescription != null && aOldAcct.AcctDescription == null )
							aOldAcct.AcctDescription = aNewAcct.AcctDescription;
						if( aNewAcct.AcctHolderName != null && aOldAcct.AcctHolderName == null )
							aOldAcct.AcctHolderName = aNewAcct.AcctHolderName;
					}
					// The stored account is returned in place of the incoming duplicate.
					vUniqueAccts.Add(aOldAcct);
				} else {
					vResultAccts.Add(aNewAcct);
				}
			}

			if( vResultAccts.Count > 0 ) {
				// New accounts are added only when a user is present, and then always during a
				// synchronisation and otherwise only if auto-adding is allowed. When they are not
				// added, they are not returned either.
				if( !m_fUnattended && (fSynchronisation || ! m_fDoNotAutoAddAccts )) {
					aAccts.AddAccts(vResultAccts);

					vUniqueAccts.AddRange(vResultAccts);

					// Create silent payee for DKB cards.
					foreach( Acct aResultAcct in vResultAccts )
					{
						// For a new credit card account with one fixed bank code, a payee for that
						// bank's loading account is created, with the card number as the payment
						// purpose.
						if( aResultAcct.AcctType == AcctTypes.CreditCard && aResultAcct.BankCode == "12030000" )
						{
							Payee aPayee = new Payee(this);
							aPayee.Name = aPayee.BankName = Txt.Get("Model_DkbVisaLoadingAccountOwnerName");
							aPayee.NameSupplemental = Txt.Get("Model_DkbVisaLoadingAccountDescription");
							aPayee.AcctNo = "1999333";
							aPayee.BankCode = "12030000";
							aPayee.CountryCode = "DE";
							aPayee.PaymtPurpose = new SwiftTextLines(aResultAcct.AcctNo);
							Payees.Add(aPayee);
						}
					}
				}
			}

			// Closes the bracket around all adds and edits above; dependent contacts are then
			// refreshed against the new account set.
			aAccts.EndUpdate();

			Contacts.RefreshDependentContacts();

			// Matched stored accounts come first, followed by the newly added ones.
			return vUniqueAccts.ToArray();
		}

		// Batching.
		public static bool CanCreateBatch(IList vPaymts, PaymtClass nPaymtClass)
		{
			// Null or empty lists cannot be batched.
			if( vPaymts == null || vPaymts.Count == 0 )
				return false;
			// The first payment fixes the account and direction all others must share. Each
			// payment must also be local and able to create an order of the class.
			AcctPaymt aMasterPaymt = (AcctPaymt)vPaymts[0];
			foreach( AcctPaymt aPaymt in vPaymts ) {
				if( aPaymt.State != AcctPaymtState.Local )
					return false;
				if( aMasterPaymt.Acct != aPaymt.Acct )
					return false;
				if( aMasterPaymt.Debit != aPaymt.Debit )
					return false;
				if( !aPaymt.CanCreateOrder(nPaymtClass) )
					return false;
			}
			return true;
		}

		public static AcctPaymt ObtainBatch(ModelObjectList vPaymts, PaymtClass nPaymtClass, bool fDoNotBatchSinglePaymt = false)
		{
			// With exactly one payment, a batch master of the right class is returned as it is.
			// With fDoNotBatchSinglePaymt, an unbatched payment that can create the order is also
			// returned unwrapped.
			if( vPaymts.Count == 1 ) {
				// Return a single paymt if it either is already a batch paymt.
				AcctPaymt aPaymt = (AcctPaymt)vPaymts[0];
				if( (aPaymt.State & AcctPaymtState.BatchMaster) != 0 && aPaymt.Class == nPaymtClass )
						return aPaymt;
				// Or if we DON'T want to batch a single paymt, either.
				if( fDoNotBatchSinglePaymt && (aPaymt.State & AcctPaymtState.BatchFlags) == 0 &&
					aPaymt.Class == nPaymtClass && aPaymt.CanCreateOrder(nPaymtClass) )
						return aPaymt;
			}
			// Otherwise attempt to create a batch from the list.
			if( CanCreateBatch(vPaymts, nPaymtClass) ) {
				// Building the batch is left to the first payment's payment list. A null result
				// means no batch could be made.
				AcctPaymt aPaymt = (AcctPaymt)vPaymts[0];
				return aPaymt.Paymts.MakeBatch(vPaymts, nPaymtClass);
			}
			return null;
		}

		public ModelObjectList MakeBatches(IEnumerable vPaymts, bool fWithPmtInfIdOnly = false)
		{
			// Groups local SEPA payments under new batch masters, one per account, direction,
			// scheduled date and PmtInfId; non-debit payments must also share creditor, local
			// instrument code and sequence type. For example, two debit payments of 10 and 20 on
			// one account and date, both without PmtInfId, give one master of 30 with two slaves.
			// vPaymts is enumerated several times, so it must be re-enumerable.
			ModelObjectList vResult = new ModelObjectList();

			// NOTE: We could optimise this by keeping track whether we're in update,
			// but it would require making sure that we always close the update before
			// closing the model, which seems too error-prone. So we take the cost.
			foreach( AcctPaymt aPaymt in vPaymts )
				aPaymt.BeginUpdate();

			// Every payment is in update mode before any is changed, and all leave it together at
			// the end.
			foreach( AcctPaymt aPaymt in vPaymts ) {
				if( aPaymt.State == AcctPaymtState.Local &&
					aPaymt.Class == PaymtClass.SEPA &&
					aPaymt.CanCreateSepa(false, null) )
				{
					// If we do fWithPmtInfIdOnly==TRUE, do NOT include slaves that do not have a PmtInfId.
					if( (fWithPmtInfIdOnly==false) || (aPaymt.PmtInfId!=null) ) {
						AcctPaymt aBatchPaymt = null;
						// A linear search over the masters built so far; the first one that meets
						// every condition is used.
						foreach( AcctPaymt aBatch in vResult ) {
							if( aBatch.Acct == aPaymt.Acct && aBatch.Debit == aPaymt.Debit &&
								aBatch.ScheduledDate == aPaymt.ScheduledDate && aBatch.PmtInfId == aPaymt.PmtInfId )
							{
								// For Credit payments, creditor, localinstrumentcode and
								// sequencetype must be the same to be batched together.
								if( aPaymt.Debit ||
									( SepaCreditorID.SameCreditor(aBatch.CreditorId, aPaymt.CreditorId) &&
									aBatch.LocalInstrumentCode == aPaymt.LocalInstrumentCode &&
									aBatch.SequenceType == aPaymt.SequenceType ) )
								{
									aBatchPaymt = aBatch;
									break;
								}
							}
						}

						if( aBatchPaymt == null ) {
							// The master copies the grouping keys from its first slave and gets a
							// fresh OID that links it to its slaves.
							aBatchPaymt = new AcctPaymt(aPaymt.Acct, aPaymt.Debit);
							aBatchPaymt.Class = aPaymt.Class;
							aBatchPaymt.State |= AcctPaymtState.BatchMaster;
							aBatchPaymt.BatchOID = GenerateOID();
							aBatchPaymt.ScheduledDate = aPaymt.ScheduledDate;
							aBatchPaymt.PmtInfId = aPaymt.PmtInfId;
							if( aPaymt.Debit == false ) {
								aBatchPaymt.CreditorId = aPaymt.CreditorId;
								aBatchPaymt.LocalInstrumentCode = aPaymt.LocalInstrumentCode;
								aBatchPaymt.SequenceType = aPaymt.SequenceType;
							}
							vResult.Add(aBatchPaymt);
						}

						// Each slave amount is converted into the master's currency before it is
						// added.
						aBatchPaymt.Amount += ExchangeRates.Convert(
							aPaymt.CurrencyCode, aBatchPaymt.CurrencyCode, aPaymt.Amount);
						// The slave flag and the shared BatchOID tie this payment to its master.
						aPaymt.State |= AcctPaymtState.BatchSlave;
						aPaymt.BatchOID = aBatchPaymt.BatchOID;
					}
				}
			}

			foreach( AcctPaymt aBatchPaymt in vResult ) {
				// Slaves are counted by BatchOID, among the given payments only.
				int nNumSlaves = 0;
				foreach( AcctPaymt aPaymt in vPaymts ) {
					if( aBatchPaymt.BatchOID == aPaymt.BatchOID )
						++nNumSlaves;
				}
				// The purpose text depends on the slave count, so the master is stored in its
				// account's payments only after it is set.
				aBatchPaymt.UpdateBatchPaymtPurpose(nNumSlaves);

				// Save the batch to DB.
				aBatchPaymt.Acct.Paymts.Add(aBatchPaymt);
			}

			foreach( AcctPaymt aPaymt in vPaymts ) {
				aPaymt.EndUpdate();
			}

			return vResult;
		}

		// Banks file logic.
		public FinBanksFile BanksFile {
			get {
				if( m_aBanksFile == null ) {
					m_aBanksFile = new FinBanksFile();
					// The banks table comes from a bundled asset and is read once per model. If
					// the asset is missing, or reading throws (which is logged), the possibly
					// empty table is still kept and returned, and it is not read again.
					Stream aStream = App.Singleton.OpenAsset("FinBanks.dat");
					if( aStream != null ) {
						try {
							m_aBanksFile.Read(aStream);
						}
						catch( Exception x ) {
							App.Singleton.Logging.Exception(x, "BanksFile");
						}
						finally {
							// The stream is closed whether or not reading succeeded.
							aStream.Close();
						}
					}
				}
				return m_aBanksFile;
			}
		}

		/// <summary>
		/// The bank directory (of the banks file).
		/// </summary>
		public BankInfoService BankInfoService {
			get {
				// Built over BanksFile, which is loaded first if needed.
				if( m_aBankInfoService == null )
					m_aBankInfoService = new BankInfoService(BanksFile);
				return m_aBankInfoService;
			}
		}
		private BankInfoService m_aBankInfoService;

		public FinBanksInfo FindBankInfo(string sBankCode)
		{
			FinBanksInfo aResult = null;
			// Whitespace is removed first, so "1234 5678" is looked up as "12345678". Anything
			// that is not exactly 8 digits returns null without touching the banks table.
			sBankCode = Squeeze(sBankCode);
			if( IsValidGermanBankCode(sBankCode) ) {
				FinBanksFile aBanksFile = BanksFile;
				if( aBanksFile != null ) {
					aResult = aBanksFile.FindBank(sBankCode);
				}
			}
			return aResult;
		}

		public FinBanksInfo FindBankInfoByBIC(string sBIC)
		{
			FinBanksInfo aResult = null;
			sBIC = Squeeze(sBIC);
			// Only valid BICs of country DE are looked up; all others give null.
			if( SepaBIC.IsValid(sBIC) && SepaBIC.GetCountryCode(sBIC) == "DE" )
			{
				FinBanksFile aBanksFile = BanksFile;
				if( aBanksFile != null ) {
					aResult = aBanksFile.FindBankByBIC(sBIC);
				}
			}
			return aResult;
		}

		public FinBanksServer FindBankServer(string sBankCode)
		{
			// Null when the bank code is invalid or unknown.
			FinBanksInfo aInfo = FindBankInfo(sBankCode);
			if( aInfo == null )
				return null;
			return aInfo.Server;
		}

		public string FindBankName(string sBankCode, bool fNullIfNotKnown = false)
		{
			sBankCode = Squeeze(sBankCode);
			// Three outcomes: an invalid code gives null; a valid but unknown code gives the
			// localized unknown-bank text, or null with fNullIfNotKnown; a known code gives the
			// bank name.
			if( IsValidGermanBankCode(sBankCode) ) {
				FinBanksInfo aInfo = FindBankInfo(sBankCode);
				if( aInfo != null )
					return aInfo.BankName;
				return (fNullIfNotKnown ? null : Txt.Get("Model_UnknownBank"));
			}
			return null;
		}

		public string FindBankNameByIBAN(string sIBAN, bool fNullIfNotKnown = false)
		{
			// The IBAN is normalized first. A German IBAN gives the bank name for its embedded
			// bank code. Other countries give the country name from RegionInfo, or null with
			// fNullIfNotKnown. An invalid IBAN gives null.
			sIBAN = SepaIBAN.Capture(sIBAN);
			string sBankName = null;
			if( SepaIBAN.IsValid(sIBAN) ) {
				string sCountryCode = SepaIBAN.GetCountryCode(sIBAN);
				if( sCountryCode == "DE" ) {
					sBankName = FindBankName(SepaGermanIBAN.GetBankCode(sIBAN), fNullIfNotKnown);
				} else if( !fNullIfNotKnown ) {
					AcctCountryInfo aCountryInfo = this.RegionInfo.FindCountry(sCountryCode);
					sBankName = (aCountryInfo == null ? null : aCountryInfo.Name);
				}
			}
			return sBankName;
		}

		// SEPA payment file import.
		public ModelObjectList ImportSepaFile(string sFileName)
		{
			ModelObjectList vNewPaymts = new ModelObjectList();
			SepaDocument aDoc = SepaDocument.NewDocument(sFileName);
			// Only payment initiation messages are imported; any other SEPA message gives an empty
			// list.
			SepaPaymentInitiation aPaymtInit = aDoc.Message as SepaPaymentInitiation;
			if( aPaymtInit != null ) {
				foreach( SepaPaymentInformation aPaymtInfo in aPaymtInit.PaymentInformations ) {
					Acct aAcct = null;
					// The local account is the debtor for credit transfers and the creditor for
					// direct debits. Payment blocks whose IBAN matches no payment account are
					// skipped.
					if( aPaymtInfo is SepaCreditTransferPaymentInformation ) {
						SepaCreditTransferPaymentInformation aCreditInfo = (SepaCreditTransferPaymentInformation)aPaymtInfo;
						aAcct = this.Accts.FindGermanAcct(aCreditInfo.DebtorAccountIBAN.IBAN, AcctTypes.Paymts);
					} else if( aPaymtInfo is SepaDirectDebitPaymentInformation ) {
						SepaDirectDebitPaymentInformation aDebitInfo = (SepaDirectDebitPaymentInformation)aPaymtInfo;
						aAcct = this.Accts.FindGermanAcct(aDebitInfo.CreditorAccountIBAN.IBAN, AcctTypes.Paymts);
					}
					if( aAcct != null ) {
						AcctPaymts aPaymts = aAcct.Paymts;
						if( aPaymts != null ) {
							aPaymts.BeginUpdate();
							foreach( SepaTransactionInformation aTransInfo in aPaymtInfo.TransactionInformations ) {
								// Each transaction becomes its own payment, created with Debit
								// true, and carries the block's initiator name, batch booking flag
								// and PmtInfId.
								AcctPaymt aPaymt = new AcctPaymt(aAcct, true);
								aPaymt.InitiatorName = aPaymtInit.InitiatingParty.Name;
								aPaymt.BatchBooking = aPaymtInfo.BatchBooking;
								aPaymt.PmtInfId = aPaymtInfo.PaymentInformationIdentification;
								aPaymt.ImportSepa(aPaymtInfo, aTransInfo);
								// A payment without a scheduled date is set to today.
								if( aPaymt.ScheduledDate.IsNull )
									aPaymt.ScheduledDate = SwiftDate.Now;
								aPaymts.Add(aPaymt);
								vNewPaymts.Add(aPaymt);
							}
							// Each block's payments are added in one update bracket. The returned
							// list holds the payments of all blocks.
							aPaymts.EndUpdate();
						}
					}
				}
			}
			return vNewPaymts;
		}

		// SEPA payment file export.
		public static SepaDocument CreateSepa(AcctPaymt aMasterPaymt, SepaMessageInfo aMessageInfo)
		{
			SepaDocument aDocument = null;
			try {
				// Builds one initiation with one payment block. A batch master contributes one
				// transaction per slave; any other payment contributes one transaction for itself.
				SepaPaymentInitiation aPaymtInit = aMasterPaymt.CreateSepaPaymentInitiation(aMessageInfo, aMasterPaymt.InitiatorName);
				SepaPaymentInformation aPaymtInfo = aMasterPaymt.CreateSepaPaymentInformation(aPaymtInit, aMasterPaymt.BatchBooking);
				aPaymtInit.PaymentInformations.Add(aPaymtInfo);
				if( (aMasterPaymt.State & AcctPaymtState.BatchMaster) != 0 ) {
					ModelObjectList vBatch = aMasterPaymt.Paymts.GetBatch(aMasterPaymt);
					foreach( AcctPaymt aSlavePaymt in vBatch ) {
						SepaTransactionInformation aTransInfo = aSlavePaymt.CreateSepaTransactionInformation(aPaymtInfo);
						aPaymtInfo.TransactionInformations.Add(aTransInfo);
					}
				} else {
					SepaTransactionInformation aTransInfo = aMasterPaymt.CreateSepaTransactionInformation(aPaymtInfo);
					aPaymtInfo.TransactionInformations.Add(aTransInfo);
				}
				// The document is created only after all parts are built. Any exception on the way
				// leaves it null.
				aDocument = new SepaDocument(aMessageInfo, aPaymtInit);
			} catch {
				// Ignore, return null below.
			}
			return aDocument;
		}

		public static bool ExportSepaFile(AcctPaymt aMasterPaymt, string sFileName, SepaMessageInfo aMessageInfo)
		{
			// Returns false without touching the file when no document can be built. Otherwise the
			// target file is created, or overwritten if it exists.
			SepaDocument aDocument = CreateSepa(aMasterPaymt, aMessageInfo);
			if( aDocument == null )
				return false;
			using( FileStream aFile = File.Create(sFileName) )
			{
				aDocument.WriteDocument(aFile);
			}
			return true;
		}

		// SWIFT.MT conversion.
		public static SwiftBalance ConvertSwiftStmt(Acct aAcct, SwiftStatement aStatement, IList vBookedEntries)
		{
			SwiftBalance aClosingBalance = null;
			// A null statement, or one without a closing balance, imports no lines and returns
			// null.
			if( aStatement != null && aStatement.ClosingBalance != null ) {
				aClosingBalance = aStatement.ClosingBalance;

				// Only a zero balance that also has no date is discarded; the statement's lines,
				// if any, are still imported below.
				if( aClosingBalance.DecValue == 0 )
					if( aClosingBalance.Date.IsNull )
						// Special case! Get rid of phantom statements generated by Volksbank
						// that contain BOTH an incorrect Balance as well as NO Statementlines.
						aClosingBalance = null;

				// Each statement line becomes one entry appended to the caller's list.
				foreach( SwiftStatementLine aStmtLine in aStatement.StatementLines ) {
					AcctStmtEntry aEntry = AcctStmtEntry.ImportStmtLine(aAcct, aStmtLine);
					vBookedEntries.Add(aEntry);
				}
			}
			return aClosingBalance;
		}

		public static void ConvertSwiftRept(Acct aAcct, SwiftInterimTransRept aInterimTransRept, IList vInterimEntries)
		{
			// A null report adds nothing.
			if( aInterimTransRept != null ) {
				foreach( SwiftStatementLine aStmtLine in aInterimTransRept.StatementLines ) {
					AcctStmtEntry aEntry = AcctStmtEntry.ImportStmtLine(aAcct, aStmtLine);
					vInterimEntries.Add(aEntry);
				}
			}
		}

		// CAMT.x conversion.
		public static SwiftBalance ConvertCamtStmt(Acct aAcct, SepaStatement aCamtStmt, IList vAcctStmtNtries) {
			if( aCamtStmt == null )
				return null;

			foreach( SepaStatementEntry aStatementEntry in aCamtStmt.Entries ) {
				// An entry with several transaction details becomes several statement entries,
				// each told it is one of many.
				bool fMultiple = ( aStatementEntry.TransactionDetails.Count > 1 );
				foreach( SepaTransactionDetails aTransDetails in aStatementEntry.TransactionDetails ) {
					AcctStmtEntry aBankEntry = AcctStmtEntry.FromCamtEntry(
						aAcct.Model, aStatementEntry, aTransDetails, fMultiple);
					vAcctStmtNtries.Add(aBankEntry);
				}
			}

			SwiftBalance aClosingBalance = null;
			foreach( SepaBalance aBal in aCamtStmt.Balances ) {
				// The first closing booked balance is used. A statement without one returns null,
				// though its entries were still added.
				if( aBal.TypeCode == "CLBD" ) { // Closing Booked.
					SepaAmount aAmount = aBal.Amount;
					DateTime tDate = aBal.Date;
					// A date after the year 2100 is replaced by today. The currency falls back to
					// the account currency when the balance has none.
					if( tDate.Year > 2100 )
						tDate = DateTime.Today;
					aClosingBalance = new SwiftBalance(
						aAmount.Value, aAmount.Currency ?? aAcct.Currency, new SwiftDate(tDate));
					break;
				}
			}
			return aClosingBalance;
		}

		// Parsing and formatting helpers.
		public static decimal ParseAmount(string sAmount)
		{
			// decimal.MinValue is the not-an-amount marker, the same value as NullVal.
			return ParseAmount(sAmount, decimal.MinValue);
		}

		public static decimal ParseAmount(string sAmount, decimal nDefaultAmount)
		{
			decimal d = nDefaultAmount;
			if( sAmount != null ) {
				// Uses the German-style format from the static constructor, so "-1.234,56" parses
				// to -1234.56. Surrounding spaces and a sign are allowed. On failure the default
				// is returned.
				if( decimal.TryParse(sAmount,
						NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
						NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
						NumberStyles.AllowThousands,
						DecimalFormatInfo, out d) == false )
					d = nDefaultAmount;
			}
			return d;
		}

		public static string FormatAmount(decimal dAmount, int nDecimals)
		{
			// For example, FormatAmount(1234.5m, 2) gives "1.234,50".
			return dAmount.ToString("N" + nDecimals, DecimalFormatInfo);
		}

		public string FormatCurrency(decimal dAmount, string sCurrencyCode)
		{
			// Decimals and symbol both come from RegionInfo per currency code. With 2 decimals,
			// 1234.5 becomes "1.234,50", then a space and the symbol.
			int nDecimals = this.RegionInfo.GetCurrencyDecimals(sCurrencyCode);
			return FormatAmount(dAmount, nDecimals) + " " + this.RegionInfo.GetCurrencySymbol(sCurrencyCode);
		}

		public static int ParseInt(string s)
		{
			// Null, empty and unparsable strings all give 0, so a result of 0 cannot be told apart
			// from a failure.
			if( s == null || s.Length == 0 ) return 0;
			try {
				return Int32.Parse(s);
			} catch {
				return 0;
			}
		}

		public static decimal ParseSwiftAmt(string s)
		{
			// Same rule as ParseInt: null, empty or unparsable SWIFT amounts give 0.
			if( s == null || s.Length == 0 ) return 0;
			try {
				return SwiftAmt.Parse(s);
			} catch {
				return 0;
			}
		}

		public static SwiftDate ParseSwiftDate(string s)
		{
			// Parsed in the short SWIFT date format. Null, empty or unparsable input gives
			// SwiftDate.NullDate.
			if( s == null || s.Length == 0 ) return SwiftDate.NullDate;
			try {
				return SwiftDate.Parse(s, SwiftDateFormat.Short);
			} catch {
				return SwiftDate.NullDate;
			}
		}

		// The smallest amount that counts as not zero.
		public const decimal MIN_POSITIVE_AMOUNT = 0.005m;

		// The value that stands for "no amount".
		public static decimal NullVal {
			get { return decimal.MinValue; }
		}

		public static string FormatDate(DateTime tDate)
		{
			// DateTime.MinValue counts as no date and shows as empty. Any other value uses the
			// current culture's short date pattern.
			return (tDate == DateTime.MinValue) ? String.Empty : tDate.ToString("d", CultureInfo.CurrentCulture);
		}

		public static string FormatDate(SwiftDate tDate)
		{
			return tDate.IsNull ? String.Empty : FormatDate(tDate.ToDateTime());
		}

		public static string FormatDateTime(DateTime tDateTime)
		{
			// Empty for MinValue. A value exactly at midnight shows as a date only; anything else
			// shows as short date plus short time.
			if( tDateTime == DateTime.MinValue )
				return String.Empty;
			// A date without time of day is shown as date only.
			if( tDateTime.TimeOfDay == TimeSpan.Zero )
				return FormatDate(tDateTime);
			return tDateTime.ToString("g", CultureInfo.CurrentCulture);
		}

		// Card numbers of 12 to 19 digits whose Luhn check sum is right.
		public static bool IsValidCreditCardNo(string sCardNo)
		{
			// Whitespace is removed first, so grouped input such as "0000 0000 0018" is accepted.
			sCardNo = Squeeze(sCardNo);
			if( sCardNo == null || sCardNo.Length < 12 || sCardNo.Length > 19 || !SwiftCharset.IsNumeric(sCardNo) )
				return false;
			int nSum = 0;
			bool fDouble = false;
			// Luhn check from the rightmost digit: every second digit is doubled, and 9 is
			// subtracted from results over 9. For "000000000018", 8 + (1×2) = 10, which divides by
			// 10, so the number is valid.
			for( int i = sCardNo.Length - 1; i >= 0; i-- ) {
				int n = sCardNo[i] - '0';
				if( fDouble ) {
					n *= 2;
					if( n > 9 )
						n -= 9;
				}
				nSum += n;
				fDouble = !fDouble;
			}
			return (nSum % 10) == 0;
		}

		public static DateTime Ultimo
		{
			get {
				// Last day of the current month at midnight; in a 30-day month that is day 30.
				DateTime d = DateTime.Today;
				return (new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)));
			}
		}

		// Null trimmer.
		public static string Trim(string s)
		{
			// Empty or whitespace-only text becomes null, so callers need to test for null only.
			if( s != null ) {
				s = s.Trim();
				if( s.Length == 0 )
					s = null;
			}
			return s;
		}

		public static string Trim(string s, int nMaxLength)
		{
			if( s != null ) {
				// The text is cut before trimming, so the result can be shorter than nMaxLength:
				// "ab  cd" with 4 becomes "ab  " and then "ab".
				if( s.Length > nMaxLength )
					s = s.Substring(0, nMaxLength);
				s = s.Trim();
				if( s.Length == 0 )
					s = null;
			}
			return s;
		}

		public static string Squeeze(string s)
		{
			if( s == null )
				return null;
			// Removes every whitespace character, not just those at the ends. Text without any
			// other character gives null.
			StringBuilder sb = new StringBuilder(s.Length);
			for( int i = 0; i < s.Length; i++ ) {
				char c = s[i];
				if( !Char.IsWhiteSpace(c) )
					sb.Append(c);
			}
			return (sb.Length == 0) ? null : sb.ToString();
		}

		// Break sText down to as-basic-as-possible, i.e. 0-9 and uppercase consonants,
		// removing any whitespaces, punctuation and vowels.
		public static string TextDigest(string sText)
		{
			if( sText == null )
				return null;

			int nLen = sText.Length;
			StringBuilder sb = new StringBuilder(nLen);

			for( int i = 0; i < nLen; i++ ) {
				// Only ASCII is handled: a-z is upper-cased, and letters outside A-Z, such as
				// accented ones, are dropped. "Main Street 12" gives "MNSTRT12", while "Au" gives
				// null.
				char c = sText[i];

				// Convert to UPPERCASE
				if( c >= 'a' && c <= 'z' )
					c = (char)(c - ('a' - 'A'));

				// Allow 0-9 and consonants B-Z.
				if( c >= '0' && c <= '9' )
					sb.Append(c);
				else if( c >= 'B' && c <= 'Z' && c != 'E' && c != 'I' && c != 'O' && c != 'U' )
					sb.Append(c);
			}

			// Don't use digest if we don't have at least 3 alpha/numeric chars.
			return (sb.Length < 3) ? null : sb.ToString();
		}

		public static bool SameAcctNo(string sAcctNo1, string sAcctNo2)
		{
			if( sAcctNo1 == null || sAcctNo2 == null )
				return false;
			// Leading zeros are ignored, so "0012345" equals "12345". Null on either side never
			// counts as equal.
			sAcctNo1 = sAcctNo1.TrimStart(new char[] { '0' });
			sAcctNo2 = sAcctNo2.TrimStart(new char[] { '0' });
			return (sAcctNo1 == sAcctNo2);
		}

		// Data verification.
		public static bool IsValidBankCode(string sBankCode)
		{
			// Valid means 1 to 30 letters or digits.
			if( String.IsNullOrEmpty(sBankCode) )
				return false;
			if( sBankCode.Length > FinModel.Model.MAXBANKCODELENGTH || !SwiftCharset.IsAlphaNumeric(sBankCode) )
				return false;
			return true;
		}

		public static bool IsValidGermanBankCode(string sBankCode)
		{
			if( String.IsNullOrEmpty(sBankCode) )
				return false;
			// Require exactly 8 digits, no more, no less.
			if( sBankCode.Length != FinModel.Model.MAXGERMANBANKCODELENGTH || !SwiftCharset.IsNumeric(sBankCode) )
				return false;
			return true;
		}

		//> WORKAROUND: We typically special-case Postbank because it has multiple BICs in GermanIBAN.
		public static bool IsPostbankBankCode(string sBankCode)
		{
			// Exactly 8 characters are required, so the substring and index stay in range. True
			// when characters 4 to 6 are "100", or for one further fixed code.
			return (sBankCode != null)
				&& sBankCode.Length == FinModel.Model.MAXGERMANBANKCODELENGTH
				&& (sBankCode.Substring(3, 3) == "100" || sBankCode == "37011000");
		}

		//> WORKAROUND: We typically special-case Commerzbank because it has multiple BICs in GermanIBAN.
		public static bool IsCommerzbankBankCode(string sBankCode)
		{
			// Only the fourth character is tested, for '4' or '8'.
			return (sBankCode != null)
				&& sBankCode.Length == FinModel.Model.MAXGERMANBANKCODELENGTH
				&& (sBankCode[3] == '4' || sBankCode[3] == '8');
		}

		public static bool IsValidAcctNo(string sAcctNo)
		{
			if( String.IsNullOrEmpty(sAcctNo) )
				return false;
			// 2 to 34 letters or digits, with leading zeros counted.
			if( (sAcctNo.Length < 2) || (sAcctNo.Length > FinModel.Model.MAXACCTNOLENGTH) || !SwiftCharset.IsAlphaNumeric(sAcctNo) )
				return false;
			return true;
		}

		public static bool IsValidGermanAcctNo(string sAcctNo)
		{
			// Leading zeros do not count: "0000000042" is valid, "0000000007" is not, and any run
			// of zeros before "42" is still valid.
			if( String.IsNullOrEmpty(sAcctNo) )
				return false;
			// Trim all leading zeroes.
			sAcctNo = sAcctNo.TrimStart(new char[] { '0' });
			// Require the actual number of digits to be 2 digits to 10 digits, inclusive.
			if( (sAcctNo.Length < 2) || (sAcctNo.Length > FinModel.Model.MAXGERMANACCTNOLENGTH) || !SwiftCharset.IsNumeric(sAcctNo) )
				return false;
			return true;
		}

		public static bool IsValidCurrencyCode(string sCurrencyCode)
		{
			// Exactly three letters; the case is not checked.
			if( sCurrencyCode == null || sCurrencyCode.Length != 3 || !SwiftCharset.IsAlpha(sCurrencyCode) )
				return false;
			return true;
		}

		public static bool IsValidCountryCode(string sCountryCode)
		{
			// Exactly two letters; the case is not checked.
			if( sCountryCode == null || sCountryCode.Length != 2 || !SwiftCharset.IsAlpha(sCountryCode) )
				return false;
			return true;
		}

		// Test BZUe (13-digit account number with check digit at 13). Returns true if valid.
		public static bool IsValidBzue(string sBzue)
		{
			// I.e. only support BZUe with 13 digits. Should comprise only digits.
			if( sBzue == null || sBzue.Length != 13 || !SwiftCharset.IsNumeric(sBzue) )
				return false;

			// Starts with weight 10. Each digit is added to the previous weight mod 11, that sum
			// is reduced mod 10 with 0 mapped to 10, and the doubled value becomes the next
			// weight. The number is valid when the value after the 13th digit is 1.
			int nWeightSum = FinModel.Model.MAXGERMANACCTNOLENGTH, nCheckDigit = 0;
			for( int i = 0; i < 13; i++ ) {
				nCheckDigit = nWeightSum % 11 + (sBzue[i] - '0');
				nCheckDigit %= FinModel.Model.MAXGERMANACCTNOLENGTH;
				if( nCheckDigit == 0 ) nCheckDigit = FinModel.Model.MAXGERMANACCTNOLENGTH;
				nWeightSum = nCheckDigit * 2;
			}
			// Return TRUE if check digit is 10 and therefore calculation remainder equals 1.
			return nCheckDigit == 1;
		}

		public static int GetAddressLinesCount(string sAddress)
		{
			// Counts lines after trimming, split at the platform newline.
			SwiftTextLines aTextLines = new SwiftTextLines(Trim(sAddress), NEWLINE);
			return aTextLines.Count;
		}

		public static bool IsAddressLineTooLong(string sAddress, int nMaxLength)
		{
			SwiftTextLines aTextLines = new SwiftTextLines(Trim(sAddress), NEWLINE);
			// True when the longest line is longer than nMaxLength.
			return (aTextLines.MaxChars > nMaxLength);
		}

		// AutoCaps implementation.
		private enum CapsState { Null = 0, Letter, WhiteSpace, Other }

		/// <summary>
		/// Applies only to text without lowercase letters; at the first lowercase letter the
		/// trimmed original is returned unchanged. Runs of whitespace become one space, each letter
		/// after a non-letter is upper-cased and the rest of the word lower-cased, so "MAIN
		/// STREET" gives "Main Street" and "2ND" gives "2Nd".
		/// </summary>
		public static string ToTitleCaps(string sText)
		{
			sText = Trim(sText);
			if( sText == null )
				return null;

			StringBuilder aBuilder = new StringBuilder(sText.Length);
			CapsState nState = CapsState.Null;
			for( int i = 0; i < sText.Length; i++ ) {
				char c = sText[i];
				if( Char.IsWhiteSpace(c) ) {
					if( nState == CapsState.WhiteSpace )
						continue;
					nState = CapsState.WhiteSpace;
					c = ' ';
				} else if( Char.IsLetter(c) ) {
					if( Char.IsLower(c) )
						return sText;
					if( nState == CapsState.Letter )
						c = Char.ToLower(c);
					else
						c = Char.ToUpper(c);
					nState = CapsState.Letter;
				} else {
					nState = CapsState.Other;
				}
				aBuilder.Append(c);
			}

			return aBuilder.ToString();
		}

		/// <summary>
		/// Same rules as ToTitleCaps, except that only a letter at the very start of the text is
		/// upper-cased. "HELLO  WORLD" gives "Hello world", while "1 MAIN" gives "1 main" because
		/// the first character is not a letter.
		/// </summary>
		public static string ToSentenceCaps(string sText)
		{
			sText = Trim(sText);
			if( sText == null )
				return null;

			StringBuilder aBuilder = new StringBuilder(sText.Length);
			CapsState nState = CapsState.Null;
			for( int i = 0; i < sText.Length; i++ ) {
				char c = sText[i];
				if( Char.IsWhiteSpace(c) ) {
					if( nState == CapsState.WhiteSpace )
						continue;
					nState = CapsState.WhiteSpace;
					c = ' ';
				} else if( Char.IsLetter(c) ) {
					if( Char.IsLower(c) )
						return sText;
					if( nState == CapsState.Null )
						c = Char.ToUpper(c);
					else
						c = Char.ToLower(c);
					nState = CapsState.Letter;
				} else {
					nState = CapsState.Other;
				}
				aBuilder.Append(c);
			}

			return aBuilder.ToString();
		}

		// IBAN determination.

		public string DetermineBIC(string sIBAN)
		{
			// Only German IBANs can yield a BIC; invalid IBANs and those of other countries give
			// null.
			sIBAN = SepaIBAN.Capture(sIBAN);
			if( sIBAN == null || !SepaIBAN.IsValid(sIBAN) )
				return null;
			if( SepaIBAN.GetCountryCode(sIBAN) == "DE" ) {
				string sAcctNo = SepaGermanIBAN.GetAcctNo(sIBAN);
				string sBankCode = SepaGermanIBAN.GetBankCode(sIBAN);
				return DetermineBIC("DE", sBankCode, sAcctNo);
			}
			return null;
		}

		public string DetermineBIC(string sCountryCode, string sBankCode, string sAcctNo)
		{
			string sIBAN;
			string sBIC;
			// The computed IBAN is discarded; only the BIC is returned.
			DetermineIBAN(sCountryCode, sBankCode, sAcctNo, out sIBAN, out sBIC);
			return sBIC;
		}

		public bool DetermineIBAN(string sCountryCode, string sBankCode, string sAcctNo, out string sIBAN, out string sBIC)
		{
			sIBAN = null;
			sBIC = null;
			if( sCountryCode == "DE" && IsValidGermanBankCode(sBankCode) && IsValidGermanAcctNo(sAcctNo) ) {
				// The rule found for the bank code chooses how the IBAN and BIC are computed.
				int nRuleID = m_aSepaGermanIBAN.DetermineRuleID(sBankCode);
				m_aSepaGermanIBAN.DetermineIBAN(sBankCode, sAcctNo, nRuleID, out sIBAN, out sBIC);
				// According to http://www.iban.de/iban-berechnung.html the IBAN algorithm
				// result always contains a valid BIC, but as backup, lookup in banks table.
				if( sBIC == null && sIBAN != null ) {
					// The fallback lookup uses the bank code inside the computed IBAN, not the one
					// passed in.
					sBankCode = SepaGermanIBAN.GetBankCode(sIBAN);
					FinBanksInfo aInfo = FindBankInfo(sBankCode);
					sBIC = (aInfo == null ? null : aInfo.BIC);
				}
			}
			// True only when both IBAN and BIC were found. A computed IBAN without a BIC gives
			// false but is still returned in sIBAN.
			return (sIBAN != null && sBIC != null);
		}

		// Properties
		public ModelSettings Settings {
			get {
				if( m_aModelSettings == null ) {
					// These settings are stored in the wallet, unlike the application-wide
					// settings in m_aSettings.
					m_aModelSettings = new ModelSettings(this);
					m_aModelSettings.Load("ModelSettings");
				}
				return m_aModelSettings;
			}
		}

		public CategoryTotalsSettings TotalsSettings {
			get {
				if( m_aTotalsSettings == null ) {
					// Built over Settings, which is loaded first if needed.
					m_aTotalsSettings = new CategoryTotalsSettings(Settings);
				}
				return m_aTotalsSettings;
			}
		}

		// Local transient properties

		public bool RundrufOnStart {
			get { return m_fRundrufOnStart; }
			set {
				// Each setter writes only on a real change, and writes through to the application
				// settings at once.
				if( value != m_fRundrufOnStart ) {
					m_fRundrufOnStart = value;
					m_aSettings.SetBoolValue("RundrufOnStart", m_fRundrufOnStart);
				}
			}
		}

		public bool FlagExpectedEntriesAsOK {
			get { return m_fFlagExpectedEntriesAsOK; }
			set {
				if( value != m_fFlagExpectedEntriesAsOK ) {
					m_fFlagExpectedEntriesAsOK = value;
					// Stored inverted under the "...Disabled" key, which matches how the
					// constructor reads it.
					m_aSettings.SetBoolValue("FlagExpectedEntriesAsOKDisabled", (m_fFlagExpectedEntriesAsOK == false));
				}
			}
		}

		public bool FlagUnknownDebitsInRed {
			get { return m_fFlagUnknownDebitsInRed; }
			set {
				if( value != m_fFlagUnknownDebitsInRed ) {
					m_fFlagUnknownDebitsInRed = value;
					m_aSettings.SetBoolValue("FlagUnknownDebitsInRedDisabled", (m_fFlagUnknownDebitsInRed == false));
				}
			}
		}

		public bool FlagUnknownCreditsInGreen {
			get { return m_fFlagUnknownCreditsInGreen; }
			set {
				if( value != m_fFlagUnknownCreditsInGreen ) {
					m_fFlagUnknownCreditsInGreen = value;
					m_aSettings.SetBoolValue("FlagUnknownCreditsInGreen", m_fFlagUnknownCreditsInGreen);
				}
			}
		}

		public bool DoNotAutoAddAccts {
			get { return m_fDoNotAutoAddAccts; }
			set {
				if (value != m_fDoNotAutoAddAccts) {
					m_fDoNotAutoAddAccts = value;
					m_aSettings.SetBoolValue("DoNotAutoAddAccts", m_fDoNotAutoAddAccts);
				}
			}
		}

		public bool DoNotAutoAddPayees {
			get { return m_fDoNotAutoAddPayees; }
			set {
				if (value != m_fDoNotAutoAddPayees) {
					m_fDoNotAutoAddPayees = value;
					m_aSettings.SetBoolValue("DoNotAutoAddPayees", m_fDoNotAutoAddPayees);
				}
			}
		}

		public bool AutoCaps {
			get { return m_fAutoCaps; }
			set {
				if( value != m_fAutoCaps ) {
					m_fAutoCaps = value;
					m_aSettings.SetBoolValue("AutoCaps", m_fAutoCaps);
				}
			}
		}

		public bool AutoCloseDocket {
			get { return m_fAutoCloseDocket; }
			set {
				if( value != m_fAutoCloseDocket ) {
					m_fAutoCloseDocket = value;
					m_aSettings.SetBoolValue("OnlineDocketForm_AutoClose", m_fAutoCloseDocket);
				}
			}
		}

		// Title caps, applied only if the AutoCaps option is enabled and the
		// text contains no lowercase letters.
		public string AutoTitleCaps(string sText)
		{
			// With AutoCaps off, the text is returned unchanged, not even trimmed.
			if( !m_fAutoCaps )
				return sText;
			return ToTitleCaps(sText);
		}

		// Sentence caps, applied only if the AutoCaps option is enabled and the
		// text contains no lowercase letters.
		public string AutoSentenceCaps(string sText)
		{
			if( !m_fAutoCaps )
				return sText;
			return ToSentenceCaps(sText);
		}

		// Rundruf
		public bool DoRundrufOnStart()
		{
			if( m_fRundrufOnStart == false )
				return false;

			// True if the option is on and any online account that is not excluded from general
			// send/receive, and has some send/receive flags set, was last synchronized more than
			// 15 minutes ago.
			DateTime tMax = DateTime.Now.AddMinutes(-15);
			foreach( Acct aAcct in this.Accts ) {
				if( aAcct.IsOnlineAccount ) {
					if( (aAcct.Flags & AcctFlags.ExcludeFromGeneralSendRecv) == 0 )
						if( aAcct.SendRecvFlags != OnlineSendReceiveFlags.None )
							if( aAcct.SendRecvDateTime < tMax )
								return true;
				}
			}

			return false;
		}

		// Factories.
		public ModelDocument CreateReportDocument(ViewID nViewID, Acct aAcct)
		{
			ModelDocument aDocument = new ModelDocument(this);

			String sViewName = ViewName.GetViewDisplayName(nViewID);
			aDocument.DocumentName = sViewName;

			// Set up the header text. For common registers only, show which acct we're in.
			if( (nViewID & ViewID.AllAcctViews) != 0 ) {
				// For account register views, the header shows the account name (or the
				// all-accounts text when no account is given), then tabs and the view name. Other
				// views show only the tabs and the view name.
				String sCurrentAcctName = ( aAcct != null ) ? aAcct.AcctDisplayName : Txt.Get("Model_ReportHeaderAllAccts");
				aDocument.HeaderText = sCurrentAcctName + "\t\t" + sViewName;
			} else {
				aDocument.HeaderText = "\t\t" + sViewName;
			}

			aDocument.FooterText = Txt.Get("Model_ReportFooter");

			return aDocument;
		}

		public ReportSnippet CreateDefaultReportSnippet(ViewID nViewID, Acct aAcct, ModelObjectList vMobs)
		{
			// Without an account, the layout covers all account types.
			TableLayout aTableLayout = new TableLayout(nViewID, ( aAcct != null ) ? aAcct.AcctType : AcctTypes.All);
			ReportSnippet aReportSnippet = aTableLayout.CreateReportSnippet(Settings, vMobs.ToArray());
			return aReportSnippet;
		}

		public ReportPageFormat GetTablePageFormat()
		{
			// Landscape or portrait A4 follows a wallet setting; forms use a separate setting
			// below.
			return (Settings.PrintingTableLandscape
				? ReportPageFormat.DefaultLandscapeA4
				: ReportPageFormat.DefaultPortraitA4
			);
		}

		public ReportPageFormat GetFormsPageFormat()
		{
			return (Settings.PrintingFormsLandscape
				? ReportPageFormat.DefaultLandscapeA4
				: ReportPageFormat.DefaultPortraitA4
			);
		}

		public String GetStarterInfoText()
		{
			String sInfo = null;
			// Null when either the multi-bank or the business purchase is present; otherwise a
			// hint with or without the starter bank code.
			if( (InAppPurchases.HasMultiBank == false) && (InAppPurchases.HasBusiness == false) ) {
				string sBankCode = InAppPurchases.StarterBankCode;
				if( String.IsNullOrEmpty(sBankCode) )
					sInfo = Txt.Get("Model_StarterWithoutBankCode");
				else
					sInfo = Txt.Format("Model_StarterWithBankCode", sBankCode);
			}
			return sInfo;
		}

		// Private helpers.
		private SubDir _GetDir(string sFileName) {
			SubDir aRootDir = m_aSubFile.RootDir;
			// "a/b.dat" selects sub-directory "a", created if missing. A name without a separator
			// uses the root.
			int nSeparator = sFileName.IndexOf(Path.DirectorySeparatorChar);
			if( nSeparator < 0 )
				return aRootDir;
			string sSubDir = sFileName.Substring(0, nSeparator);
			return aRootDir.GetSubDir(sSubDir, true);
		}

		// ============= Private fields ===============
		private SubFile					m_aSubFile;
		private string					m_sWalletDir;
		private string					m_sWalletDisplayName;
		private bool					m_fUnattended;
		/// <summary>
		/// Highest OID handed out or reported through BumpLastOID; it starts at 0.
		/// </summary>
		private int						m_nLastOID;
		private ModelSettings			m_aModelSettings;
		private CategoryTotalsSettings	m_aTotalsSettings;
		// Application settings
		private AppSettings				m_aSettings;
		/// <summary>
		/// Cached copies of application settings, read in the constructor and written back by the
		/// property setters.
		/// </summary>
		private bool					m_fRundrufOnStart;
		private bool					m_fFlagExpectedEntriesAsOK;
		private bool					m_fFlagUnknownDebitsInRed;
		private bool					m_fFlagUnknownCreditsInGreen;
		private bool					m_fDoNotAutoAddAccts;
		private bool					m_fDoNotAutoAddPayees;
		private bool					m_fAutoCaps;
		private bool					m_fAutoCloseDocket;
		// Hierarchical modules
		private Accts					m_aAccts;
		/// <summary>
		/// These and the account list are created by their properties on first use; they are null
		/// before that and again after Close.
		/// </summary>
		private OnlineContacts			m_aContacts;
		private OnlineTraces			m_vTraces;
		private Payees					m_aPayees;
		private Categories				m_aCategories;
		private string					m_sTouchKeyName;
		private AcctGroups				m_aGroups;
		private ModelNotifications		m_aNotifications;
		private Invoices				m_aInvoices;
		private Mandates				m_aMandates;
		private ModelAvatars			m_aAvatars;
		private Outbox					m_aOutbox;
		private TanLists				m_aTanLists;
		private AcctRegionInfo			m_aRegionInfo;
		private PaymtSchemas			m_aPaymtSchemas;
		private ExchangeRates			m_vExchangeRates;
		private AcctStmtFilters			m_vFilters;
		// Banks file
		private FinBanksFile			m_aBanksFile;
		/// <summary>
		/// Created in the constructor and never reset, not even by Close.
		/// </summary>
		private SepaGermanIBAN			m_aSepaGermanIBAN;

		// Global initialisation
		internal static NumberFormatInfo DecimalFormatInfo;
		/// <summary>
		/// Platform newline used to split address lines. CRLF is fixed, whatever the platform.
		/// </summary>
		public static readonly string NEWLINE = Environment.NewLine;
		public static readonly string CRLF = "\r\n";
		/// <summary>
		/// Marker for "no OID"; BumpLastOID ignores it.
		/// </summary>
		public const int INVALIDOID = -1;
		public const int INVALIDUPDATESTAMP = -1;
		public const int ALLACCTOID = 0;
		public const int MAXBANKCODELENGTH = 30;
		public const int MAXGERMANBANKCODELENGTH = 8;	// Includes ALL valid German bank codes, incl. Postbank.
		public const int MAXACCTNOLENGTH = 34;
		/// <summary>
		/// Also serves as the start value and modulus in IsValidBzue.
		/// </summary>
		public const int MAXGERMANACCTNOLENGTH = 10;
		static Model()
		{
			// Sets the German-style number format used by ParseAmount and FormatAmount: comma
			// decimals and dot groups of three, so 1234567.8 with two decimals formats as
			// "1.234.567,80".
			DecimalFormatInfo = new NumberFormatInfo();
			DecimalFormatInfo.NumberDecimalSeparator = ",";
			DecimalFormatInfo.NumberGroupSeparator = ".";
			DecimalFormatInfo.NumberGroupSizes = new int[] { 3 };
			DecimalFormatInfo.NegativeSign = "-";
			DecimalFormatInfo.PositiveSign = "+";
		}
	}

} // Galvira.FinModel
