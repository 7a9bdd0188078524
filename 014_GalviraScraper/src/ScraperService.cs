/*
 * Keeps a process-wide registry of scrapers, ordered by priority, and runs bank sessions through
 * it. ScraperService fills the registry with built-in scrapers when a lookup finds it empty. It
 * picks a scraper for an account JSON object by asking each one in order whether it can scrape it.
 * It also offers a one-shot statement download that creates a contact, logs a session in,
 * downloads and logs out. ScraperSession is the base for sessions: its public methods check the
 * session state, call the virtual On* hooks, turn exceptions into ScraperResult values, update the
 * state and set a dirty flag. Sessions and their contacts persist to JSON through Save and Load,
 * with SaveObject and LoadObject tagging and recreating objects by type name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Galvira.Json;
using Galvira.Supa;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	// ================================================================================
	public static class ScraperService
	{
		// ----------------------------------------------------------------------------
		public static IScraper FindScraper(string sClassName)
		{
			// Null and empty names are rejected rather than just failing to match. The match below
			// is an exact, case-sensitive string comparison.
			if (sClassName == null) throw new ArgumentNullException();
			if (sClassName == String.Empty) throw new ArgumentException();

			// Every access to the shared registry runs under a lock on the list itself, so
			// registration and lookups from several threads do not interleave.
			lock (g_vScrapers)
			{
				// Built-ins are loaded only while the list is empty. If any scraper was registered
				// first, such as the dummy or FinTS scraper, this lookup adds no built-ins.
				if (g_vScrapers.Count == 0)
				{
					RegisterBuiltInScrapers();
				}

				// Linear scan: the first scraper whose ClassName equals the argument wins, and
				// null is returned below when none does.
				foreach (IScraper aScraper in g_vScrapers)
				{
					if (aScraper.ClassName == sClassName)
					{
						return aScraper;
					}
				}
			}

			// Not found
			return null;
		}

		// ----------------------------------------------------------------------------
		public static IScraper FindScraper(JsonObject jsAcct)
		{
			if (jsAcct == null) throw new ArgumentNullException();

			lock (g_vScrapers)
			{
				if (g_vScrapers.Count == 0)
				{
					RegisterBuiltInScrapers();
				}

				foreach (IScraper aScraper in g_vScrapers)
				{
					// The list is kept sorted by descending Priority, so the first scraper that
					// accepts the account is the highest-priority one. Ties go to the one
					// registered earlier.
					if (aScraper.CanScrape(jsAcct))
					{
						return aScraper;
					}
				}
			}

			// Not found
			return null;
		}

		// ----------------------------------------------------------------------------
		public static ScraperProductInfo[] FindScrapers(JsonObject jsAcct)
		{
			if (jsAcct == null) throw new ArgumentNullException();

			// The matches are collected inside the lock but returned as a new array, so callers
			// never receive the shared registry list.
			List<ScraperProductInfo> vScrapers = new List<ScraperProductInfo>();
			lock (g_vScrapers)
			{
				if (g_vScrapers.Count == 0)
				{
					RegisterBuiltInScrapers();
				}

				// Every scraper that accepts the account, highest Priority first.
				foreach (IScraper aScraper in g_vScrapers)
				{
					if (aScraper.CanScrape(jsAcct))
					{
						vScrapers.Add(new ScraperProductInfo(aScraper));
					}
				}
			}
			return vScrapers.ToArray();
		}

		// ----------------------------------------------------------------------------
		public static string GetIconName(JsonObject jsAcct)
		{
			if (jsAcct == null) throw new ArgumentNullException();

			IScraper aScraper = FindScraper(jsAcct);
			// Null when no registered scraper accepts the account; otherwise the chosen scraper
			// supplies the icon name.
			return aScraper?.GetIconName(jsAcct);
		}

		// ----------------------------------------------------------------------------
		public static IScraperContact CreateContact(JsonObject jsAcct)
		{
			if (jsAcct == null) throw new ArgumentNullException();

			IScraper aScraper = FindScraper(jsAcct);
			// Returns null when no scraper accepts the account, which DownloadStatement treats as
			// an unsupported account.
			return aScraper?.CreateContact(jsAcct);
		}

		// ----------------------------------------------------------------------------
		public static ScraperResult DownloadStatement(out SepaDocument aCamtDoc, JsonObject jsCred, JsonObject jsAcct, DateTime tFromDate)
		{
			if (jsCred == null || jsAcct == null) throw new ArgumentNullException();

			// The out parameter is cleared first so that every early return leaves it null.
			aCamtDoc = null;

			// Get Account Contact
			IScraperContact aContact = CreateContact(jsAcct);

			// Legacy Scrapers may be missing a valid Account Contact
			if (aContact == null || !aContact.Capabilities.HasFlag(ScraperCapabilities.ImplementsStatement))
			{
				// The account counts as unsupported both when no contact can be created and when
				// the contact lacks the statement capability. No session is created in either
				// case.
				return new ScraperResult(ScraperResultCode.AccountNotSupported, null, null);
			}

			// 1st: Login
			IScraperSession aSession = aContact.CreateSession();
			// Login turns scraper exceptions into a result, but it throws if the license check
			// fails.
			ScraperResult tRes = aSession.Login(jsCred);

			// The download and the logout happen only after a successful login. Any other login
			// result is returned as it is, with no logout call and aCamtDoc still null.
			if (tRes.IsSuccess)
			{
				// 2nd: Download Statement
				tRes = ((IScraperSessionAccountInformation)aSession).DownloadStatement(out aCamtDoc, jsAcct, tFromDate);

				// 3rd: Logout
				aSession.Logout();
			}

			// Return result
			return tRes;
		}

		// ----------------------------------------------------------------------------
		public static void RegisterScraper(IScraper aScraper)
		{
			lock (g_vScrapers)
			{
				// _InsertScraper keeps the priority order and ignores a scraper already in the
				// list.
				_InsertScraper(aScraper);
			}
		}

		// ----------------------------------------------------------------------------
		public static void RegisterBuiltInScrapers()
		{
			// Registration order here only decides ties, because _InsertScraper places a scraper
			// after existing ones of equal Priority.
			lock (g_vScrapers)
			{
				// Register built-in Scrapers...
				_InsertScraper(new ScraperCommerzbank());
				_InsertScraper(new ScraperN26());
				_InsertScraper(new ScraperVWBank());
				_InsertScraper(new ScraperAudiBank());
				_InsertScraper(new ScraperBankOfScotland());
				_InsertScraper(new ScraperBunq());
				_InsertScraper(new ScraperMoneyou());
				_InsertScraper(new ScraperBankomo());
				_InsertScraper(new ScraperPostbank());
				_InsertScraper(new ScraperValnoRia());
				_InsertScraper(new ScraperCobaBusinessCard());
				_InsertScraper(new ScraperLbbCreditCard());
				_InsertScraper(new ScraperMilesMore());
				_InsertScraper(new ScraperBarclays());
				_InsertScraper(new ScraperAmEx());
                _InsertScraper(new ScraperAdvanzia());
                _InsertScraper(new ScraperFirstData());
                _InsertScraper(new ScraperBoon());
                _InsertScraper(new ScraperMyCard2Go());
                _InsertScraper(new ScraperDKB());
            }
        }

		// ----------------------------------------------------------------------------
		public static void RegisterDummyScraper() // For unit testing
		{
			// Calling this before any lookup makes the registry non-empty, so the lookups will not
			// then load the built-ins on their own.
			lock (g_vScrapers)
			{
				// Register Dummy Scraper for unit testing...
				_InsertScraper(new ScraperDummy());
			}
		}

		// ----------------------------------------------------------------------------
		public static void RegisterFinTSScraper() // For compat/interop with Galvira.FinTS.Scraper
		{
			lock (g_vScrapers)
			{
				// Register FinTS Scraper...
				_InsertScraper(new ScraperFinTS());
			}
		}

		// ----------------------------------------------------------------------------
		public static int BuildNumber
		{
			get { return typeof(ScraperService).GetTypeInfo().Assembly.GetName().Version.Revision; }
		}

		// ----------------------------------------------------------------------------
		public static JsonObject SaveObject(IScraperPersist aScraperObject)
		{
			if (aScraperObject == null) throw new ArgumentNullException();

			// The object's own state comes first, and the type tag is then added to the same JSON
			// object. A Save implementation must therefore not use that key for anything else.
			JsonObject jsState = aScraperObject.Save();
			// FullName includes the namespace, which LoadObject needs to find the type again.
			jsState["ScraperService_ClassName"] = aScraperObject.GetType().FullName;
			return jsState;
		}

		// ----------------------------------------------------------------------------
		public static IScraperPersist LoadObject(JsonObject jsState)
		{
			if (jsState == null) throw new ArgumentNullException();

			// A null or empty class name is rejected with ArgumentException before any type
			// lookup.
			string sClassName = (string)jsState["ScraperService_ClassName"];
			if (string.IsNullOrEmpty(sClassName))
			{
				throw new ArgumentException();
			}

			// Types are looked up only in the assembly that holds ScraperService.
			// Assembly.CreateInstance builds them with their public parameterless constructor.
			System.Reflection.Assembly aAssembly = typeof(ScraperService).GetTypeInfo().Assembly;

			// Create Scraper object from class name string...
			IScraperPersist aScraperObject = (IScraperPersist)aAssembly.CreateInstance(sClassName);

			// Load Scraper state...
			aScraperObject.Load(jsState);

			return aScraperObject;
		}

		// ============================================================================
		#region Private Methods

		// ----------------------------------------------------------------------------
		private static void _InsertScraper(IScraper aScraper)
		{
			// Duplicates are detected with List.Contains, so registering the same instance again
			// changes nothing.
			if (!g_vScrapers.Contains(aScraper))
			{
				int nCount = g_vScrapers.Count;
				for (int i = 0; i < nCount; i++)
				{
					// Insert before the first entry with strictly lower Priority. Example: with
					// priorities [10, 5, 5], a new scraper of 7 goes to index 1. A new one of 5
					// finds no lower entry and is appended at index 3, after the existing 5s.
					if (aScraper.Priority > g_vScrapers[i].Priority)
					{
						g_vScrapers.Insert(i, aScraper);
						return;
					}
				}
				// No lower-priority entry exists, or the list is empty, so the scraper goes at the
				// end.
				g_vScrapers.Insert(nCount, aScraper);
			}
		}

		#endregion


		// ============================================================================
		#region Private Data

		private static readonly List<IScraper> g_vScrapers = new List<IScraper>();

		#endregion
	}


	// ================================================================================
	public abstract class ScraperSession : Interweb.HttpClient, IScraperSession, IScraperPersist, IScraperSessionAccountInformation, IScraperSessionPayments, IScraperSessionDocuments
	{
		// ----------------------------------------------------------------------------
		public ScraperSession()
		{
		}

		// ----------------------------------------------------------------------------
		public ScraperSession(Interweb.IHttpClientImpl aHttpClientImpl)
			: base(aHttpClientImpl)
		{
		}

		// ----------------------------------------------------------------------------
		internal void SetContact(IScraperContact aContact)
		{
			// Set when a contact creates this session. Marking the session dirty means the contact
			// is written on the next Save.
			m_aContact = aContact;
			m_fIsDirty = true;
		}
		
		// ----------------------------------------------------------------------------
		public ScraperSessionState State
		{
			get { return m_nState; }
		}

		// ----------------------------------------------------------------------------
		public string UserName
		{
			// Name and Identification are plain fields inside the same user-details JSON object
			// that also holds the arrays below.
			get { return GetUserDetails("Name"); }
			set { SetUserDetails("Name", value); }
		}

		// ----------------------------------------------------------------------------
		public string UserIdentification
		{
			get { return GetUserDetails("Identification"); }
			set { SetUserDetails("Identification", value); }
		}

		// ----------------------------------------------------------------------------
		public string[] UserEMailAddresses
		{
			get
			{
				// Getters return null rather than an empty array when there are no details or no
				// such entry.
				if (m_jsUserDetails == null) return null;

				JsonArray jsArr = m_jsUserDetails["EMailAddresses"] as JsonArray;
				return jsArr?.ToStringArray();
			}
			set
			{
				if (m_jsUserDetails == null) m_jsUserDetails = new JsonObject();

				JsonArray jsArr = null;
				// Assigning null stores a null entry instead of removing the key. Either way the
				// getter then returns null.
				if (value != null) jsArr = new JsonArray(value);

				m_jsUserDetails["EMailAddresses"] = jsArr;
				m_fIsDirty = true;
			}
		}

		// ----------------------------------------------------------------------------
		public string[] UserPhoneNumbers
		{
			get
			{
				if (m_jsUserDetails == null) return null;

				JsonArray jsArr = m_jsUserDetails["PhoneNumbers"] as JsonArray;
				return jsArr?.ToStringArray();
			}
			set
			{
				if (m_jsUserDetails == null) m_jsUserDetails = new JsonObject();

				JsonArray jsArr = null;
				if (value != null) jsArr = new JsonArray(value);

				m_jsUserDetails["PhoneNumbers"] = jsArr;
				m_fIsDirty = true;
			}
		}

		// ----------------------------------------------------------------------------
		public string[] UserAddresses
		{
			get
			{
				if (m_jsUserDetails == null) return null;

				JsonArray jsArr = m_jsUserDetails["Addresses"] as JsonArray;
				return jsArr?.ToStringArray();
			}
			set
			{
				if (m_jsUserDetails == null) m_jsUserDetails = new JsonObject();

				JsonArray jsArr = null;
				if (value != null) jsArr = new JsonArray(value);

				m_jsUserDetails["Addresses"] = jsArr;
				m_fIsDirty = true;
			}
		}

		// ----------------------------------------------------------------------------
		public JsonObject[] UserCardDetails
		{
			get
			{
				if (m_jsUserDetails == null) return null;
				
				JsonArray jsArr = m_jsUserDetails["CardDetails"] as JsonArray;
				if (jsArr != null)
					return jsArr.ToArray<JsonObject>();
				
				return null;
			}
			set
			{
				if (m_jsUserDetails == null) m_jsUserDetails = new JsonObject();

				// Unlike the string-array setters, a null value leaves any existing CardDetails
				// untouched, though the session is still marked dirty.
				if (value != null)
				{
					JsonArray jsArr = new JsonArray();
					foreach (JsonObject js in value)
					{
						jsArr.Add(js);
					}

					// The array is rebuilt from the given objects and replaces earlier card
					// details completely.
					m_jsUserDetails["CardDetails"] = jsArr;
				}

				m_fIsDirty = true;
			}
		}

		// ----------------------------------------------------------------------------
		protected JsonObject AddCardDetails(string sCardHolderName, string sMaskedCardNumber)
		{
			if (m_jsUserDetails == null) m_jsUserDetails = new JsonObject();

			JsonArray jsArr = m_jsUserDetails["CardDetails"] as JsonArray;
			if (jsArr == null)
			{
				jsArr = new JsonArray();
				m_jsUserDetails["CardDetails"] = jsArr;
			}

			JsonObject jsCard = new JsonObject();

			jsArr.Add(jsCard);

			// Holder name and masked number go through SetIfNotEmpty, the same helper
			// SetUserDetails uses.
			jsCard.SetIfNotEmpty("CardHolderName", sCardHolderName);
			jsCard.SetIfNotEmpty("MaskedCardNumber", sMaskedCardNumber);

			m_fIsDirty = true;

			// The new card object is returned so the caller can add further fields.
			return jsCard;
		}

		// ----------------------------------------------------------------------------
		protected string GetUserDetails(string sFieldName)
		{
			if (sFieldName == null) throw new ArgumentNullException();
			if (sFieldName == String.Empty) throw new ArgumentException();

			// Returns null when no user details exist yet; otherwise GetIfNotEmpty reads the
			// field.
			return m_jsUserDetails?.GetIfNotEmpty(sFieldName);
		}

		// ----------------------------------------------------------------------------
		protected void SetUserDetails(string sFieldName, string sFieldValue)
		{
			if (sFieldName == null) throw new ArgumentNullException();
			if (sFieldName == String.Empty) throw new ArgumentException();

			if (m_jsUserDetails == null) m_jsUserDetails = new JsonObject();

			// The dirty flag is set whether or not the stored value actually changed.
			m_jsUserDetails.SetIfNotEmpty(sFieldName, sFieldValue);
			m_fIsDirty = true;
		}


		// ============================================================================
		#region IScraperPersist

		// ----------------------------------------------------------------------------
		public void Load(JsonObject js)
		{
			// The fallback here is 0, while a newly constructed session starts with 90.
			m_nMaxStatementDays = js.GetIfNotNaN<int>("m_nMaxStatementDays", 0);
			m_jsUserDetails = js["m_jsUserDetails"] as JsonObject;
			m_vjsAccts = js["m_vjsAccts"] as JsonArray;
			m_nState = js.GetIfNotNaN<ScraperSessionState>("m_nState", ScraperSessionState.Null);

			// The contact is optional. When present, SaveObject wrote it with a type tag, and
			// LoadObject recreates it from that name.
			if (js.HasOwnProperty("m_aContact"))
			{
				JsonObject jsContact = (JsonObject)js["m_aContact"];
				m_aContact = (IScraperContact)ScraperService.LoadObject(jsContact);
			}

			// OnLoad runs after the base fields are restored, so a subclass can read them. The
			// dirty flag is cleared afterwards, which also discards any dirty marks set inside
			// OnLoad.
			OnLoad(js);

			// Clear dirty flag
			m_fIsDirty = false;
		}

		// ----------------------------------------------------------------------------
		public JsonObject Save()
		{
			JsonObject js = new JsonObject();
			js["m_nMaxStatementDays"] = m_nMaxStatementDays;
			js["m_jsUserDetails"] = m_jsUserDetails;
			js["m_vjsAccts"] = m_vjsAccts;
			// The state is stored as an int so that Load can read it back numerically.
			js["m_nState"] = (int)m_nState;

			if (m_aContact != null)
			{
				JsonObject jsContact = ScraperService.SaveObject(m_aContact);
				js["m_aContact"] = jsContact;
			}

			// Subclass state goes into the same object, so OnSave keys must not clash with the m_
			// keys above or with the type tag that SaveObject adds for the contact.
			OnSave(js);

			// Clear dirty flag
			m_fIsDirty = false;

			return js;
		}

		// ----------------------------------------------------------------------------
		public bool IsDirty
		{
			get { return m_fIsDirty; }
		}

		// ----------------------------------------------------------------------------
		public IScraperContact Contact
		{
			get { return m_aContact; }
		}

		// ----------------------------------------------------------------------------
		public JsonObject UserDetails
		{
			// Replacing the whole details object marks the session dirty, like the individual
			// setters do.
			get { return m_jsUserDetails; }
			protected set
			{
				m_jsUserDetails = value;
				m_fIsDirty = true;
			}
		}
		#endregion


		// ============================================================================
		#region IScraperSessionAccountInformation

		// ----------------------------------------------------------------------------
		public JsonObject[] Accounts
		{
			get
			{
				if (m_vjsAccts == null) return null;
				return m_vjsAccts.ToArray<JsonObject>();
			}
		}

		// ----------------------------------------------------------------------------
		public ScraperResult Login(JsonObject jsCredential)
		{
			if (jsCredential == null) throw new ArgumentNullException();

            // The license check throws instead of returning a result. It runs before the try
            // block, so this exception reaches the caller.
            if (!ScraperLicense.HaveValidLicense) throw new ApplicationException("No valid Galvira XS2A API license token found!");

            ScraperResult tRes;

			// Details and accounts from an earlier login are cleared first, so a failed login
			// leaves none behind.
			try
			{
				// Reset result values for new login...
				m_jsUserDetails = null;
				m_vjsAccts = null;

				// Call virtual method for implementation...
				SepaAccount[] vAccts;
				// Accounts come back as SepaAccount objects. They are stored as JSON so they
				// survive Save and Load and can be passed back to the account methods, which
				// convert them with ProduceAccount.
				tRes = OnLogin(out vAccts, jsCredential);

				// Handle result if successful...
				if (tRes.IsSuccess && vAccts != null)
				{
					// Store account info...
					m_vjsAccts = new JsonArray();
					// A success with a null account array leaves Accounts null rather than empty.
					foreach (SepaAccount aAcct in vAccts)
					{
						m_vjsAccts.Add(SupaConverter.ProduceJson(aAcct));
					}
				}
			}
			catch (Exception e)
			{
				// Any exception from the subclass becomes a result, and the state logic below then
				// handles it like any other non-success.
				tRes = new ScraperResult(e);
			}


			// Update session state based on result...
			if (tRes.Code == ScraperResultCode.ChallengeResponseNeeded)
			{
				// A challenge leaves the session half-open. ContinueLogin requires this state, and
				// the account methods still throw because the state is not LoggedIn.
				m_nState = ScraperSessionState.ContinueLogin;
			}
			else
			{
				// Any other result without IsSuccess drops back to Null, so the account methods
				// throw until a later login succeeds.
				m_nState = tRes.IsSuccess ? ScraperSessionState.LoggedIn : ScraperSessionState.Null;
			}

			// Return result
			m_fIsDirty = true;
			return tRes;
		}

		// ----------------------------------------------------------------------------
		public ScraperResult ContinueLogin(JsonObject jsCredential)
		{
			if (jsCredential == null) throw new ArgumentNullException();
			// Valid only after Login returned ChallengeResponseNeeded, or after Load restored that
			// state.
			if (m_nState != ScraperSessionState.ContinueLogin) throw new InvalidOperationException();

			ScraperResult tRes;

			try
			{
				// Reset result values for new login request...
				m_jsUserDetails = null;
				m_vjsAccts = null;

				// Call virtual method for implementation...
				SepaAccount[] vAccts;
				tRes = OnContinueLogin(out vAccts, jsCredential);

				// Handle result if successful...
				if (tRes.IsSuccess && vAccts != null)
				{
					// Store account info...
					m_vjsAccts = new JsonArray();
					foreach (SepaAccount aAcct in vAccts)
					{
						m_vjsAccts.Add(SupaConverter.ProduceJson(aAcct));
					}
				}
			}
			catch (Exception e)
			{
				tRes = new ScraperResult(e);
			}

			// Update session state based on result...
			m_nState = tRes.IsSuccess ? ScraperSessionState.LoggedIn : ScraperSessionState.Null;

			// Return result
			m_fIsDirty = true;
			// There is no ContinueLogin branch above, so any result without IsSuccess, including a
			// further challenge, leaves the session in Null.
			return tRes;
		}

		// ----------------------------------------------------------------------------
		public void Logout()
		{
			try
			{
				// Errors from the subclass logout are swallowed, so Logout always ends in the Null
				// state.
				OnLogout();
			}
			catch (Exception)
			{
			}

			m_nState = ScraperSessionState.Null;
			m_fIsDirty = true;
		}

		// ----------------------------------------------------------------------------
		public virtual ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;
			return ScraperResult.NotSupported;
		}

		// ----------------------------------------------------------------------------
		public int MaxStatementDays
		{
			get { return m_nMaxStatementDays; }
			protected set
			{
				int nVal = value;

				// The flag is set only on a real change, unlike the user-detail setters.
				if (nVal != m_nMaxStatementDays)
				{
					m_nMaxStatementDays = nVal;
					m_fIsDirty = true;
				}
			}
		}

		// ----------------------------------------------------------------------------
		public ScraperResult DownloadBalances(out SepaBalance[] vaBalances, JsonObject jsAcct)
		{
			if (jsAcct == null) throw new ArgumentNullException();
			// The account and document methods throw when the session is not LoggedIn instead of
			// returning a result.
			if (m_nState != ScraperSessionState.LoggedIn) throw new InvalidOperationException();

			ScraperResult tRes;

			try
			{
				// Convert JSON object to native SEPA Account...
				SepaAccount aAcct = SupaConverter.ProduceAccount(jsAcct);

				// Call virtual method for implementation...
				tRes = OnDownloadBalances(out vaBalances, aAcct);
			}
			catch (Exception e)
			{
				// The out parameter must also be assigned on the exception path.
				vaBalances = null;
				tRes = new ScraperResult(e);
			}

			m_fIsDirty = true;
			return tRes;
		}

		// ----------------------------------------------------------------------------
		public virtual ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			vaBalances = null;
			return ScraperResult.NotSupported;
		}

		// ----------------------------------------------------------------------------
		public ScraperResult DownloadStatement(out SepaDocument aCamtDoc, JsonObject jsAcct, DateTime tFromDate)
		{
			if (jsAcct == null) throw new ArgumentNullException();
			if (m_nState != ScraperSessionState.LoggedIn) throw new InvalidOperationException();

			// The out parameter is cleared first so that it is null on every path that does not
			// produce a document.
			aCamtDoc = null;

			ScraperResult tRes;

			try
			{
				// Convert JSON object to native SEPA Account...
				SepaAccount aAcct = SupaConverter.ProduceAccount(jsAcct);

				// Call virtual method for implementation...
				SepaStatement aStmt;
				tRes = OnDownloadStatement(out aStmt, aAcct, tFromDate);

				// Handle result if successful...
				if (tRes.IsSuccess)
				{
					// If the statement's tag is neither Rpt nor Stmt, aCamtDoc stays null while
					// the result keeps its success code, unlike in ContinueDownloadStatement.
					aCamtDoc = _WrapStatement(aStmt);
				}
			}
			catch (Exception e)
			{
				aCamtDoc = null;
				tRes = new ScraperResult(e);
			}

			m_fIsDirty = true;
			return tRes;
		}

		// ----------------------------------------------------------------------------
		public ScraperResult ContinueDownloadStatement(out SepaDocument aCamtDoc, JsonObject jsAuthCredentials)
		{
			if (jsAuthCredentials == null) throw new ArgumentNullException();
			// This also requires LoggedIn, so a statement challenge does not move the session into
			// a separate state the way payments do.
			if (m_nState != ScraperSessionState.LoggedIn) throw new InvalidOperationException();

			aCamtDoc = null;

			ScraperResult tRes;

			try
			{
				// Call virtual method for implementation...
				SepaStatement aStmt;
				tRes = OnContinueDownloadStatement(out aStmt, jsAuthCredentials);

				// Handle result if successful...
				if (tRes.IsSuccess)
				{
					aCamtDoc = _WrapStatement(aStmt);

					// A success that yields no document, from a null statement or an unknown tag,
					// is reported as Failure.
					if (aCamtDoc == null)
						tRes = ScraperResult.Failure;
				}
			}
			catch (Exception e)
			{
				aCamtDoc = null;
				tRes = new ScraperResult(e);
			}

			m_fIsDirty = true;
			return tRes;
		}

		// ----------------------------------------------------------------------------
		#region Helpers

		private static SepaDocument _WrapStatement(SepaStatement aStmt)
		{
			SepaDocument aCamtDoc = null;

			if (aStmt != null)
			{
				SepaBankToCustomerMessage aXmlMsg = null;
				SepaWellKnownMessageInfos nMsgType = 0;
				// The message type comes from the statement's XML tag: Rpt becomes a camt.052
				// account report and Stmt a camt.053 statement. Any other tag, or a null
				// statement, gives null.
				switch (aStmt.TagName)
				{
					case "Rpt":
						aXmlMsg = new SepaBankToCustomerAccountReport("BkToCstmrAcctRpt");
						nMsgType = SepaWellKnownMessageInfos.camt052;
						break;

					case "Stmt":
						aXmlMsg = new SepaBankToCustomerStatement("BkToCstmrStmt");
						nMsgType = SepaWellKnownMessageInfos.camt053;
						break;
				}

				if (aXmlMsg != null)
				{
					aXmlMsg.Statements.Add(aStmt);
					// The single statement is placed in the message, and the message info is
					// created from the matching well-known type.
					aCamtDoc = new SepaDocument(SepaMessageInfo.Create(nMsgType), aXmlMsg);
				}
			}

			return aCamtDoc;
		}
		#endregion
		#endregion


		// ============================================================================
		#region IScraperSessionPayments

		// ----------------------------------------------------------------------------
		public ScraperResult InitiatePayment(SepaDocument aPainDoc)
		{
			if (aPainDoc == null) throw new ArgumentNullException();
			if (m_nState != ScraperSessionState.LoggedIn) throw new InvalidOperationException();

			ScraperResult tRes;

			try
			{
				// Call virtual method for implementation...
				tRes = OnInitiatePayment(aPainDoc);
			}
			catch (Exception e)
			{
				tRes = new ScraperResult(e);
			}

			// Update session state based on result...
			if (tRes.Code == ScraperResultCode.ChallengeResponseNeeded)
			{
				// Payments have their own challenge state. Every other result, including a
				// failure, leaves the state unchanged, and InitiatePayment does not set the dirty
				// flag.
				m_nState = ScraperSessionState.ContinuePayment;
			}

			return tRes;
		}

		// ----------------------------------------------------------------------------
		public ScraperResult ContinuePayment(JsonObject jsAuthCredentials)
		{
			// Accepted only while a payment challenge is pending.
			if (m_nState != ScraperSessionState.ContinuePayment) throw new InvalidOperationException();

			ScraperResult tRes;

			try
			{
				// Call virtual method for implementation...
				tRes = OnContinuePayment(jsAuthCredentials);
			}
			catch (Exception e)
			{
				tRes = new ScraperResult(e);
			}

			// Reset session state...
			m_nState = ScraperSessionState.LoggedIn;

			// The session goes back to LoggedIn whatever the result, so a second ContinuePayment
			// call after this one throws.
			return tRes;
		}

		// ----------------------------------------------------------------------------
		public ScraperResult CancelPayment()
		{
			// With no pending payment there is nothing to cancel, and Success is returned without
			// calling the subclass.
			ScraperResult tRes = ScraperResult.Success;

			if (m_nState == ScraperSessionState.ContinuePayment)
			{
				try
				{
					// Call virtual method for implementation...
					tRes = OnCancelPayment();
				}
				catch (Exception e)
				{
					tRes = new ScraperResult(e);
				}

				// Reset session state...
				m_nState = ScraperSessionState.LoggedIn;
			}

			return tRes;
		}

		// ----------------------------------------------------------------------------
		public virtual ScraperResult OnInitiatePayment(SepaDocument aPainDoc)
		{
			return ScraperResult.NotSupported;
		}

		// ----------------------------------------------------------------------------
		public virtual ScraperResult OnContinuePayment(JsonObject jsAuthCredentials)
		{
			return ScraperResult.NotSupported;
		}

		// ----------------------------------------------------------------------------
		public virtual ScraperResult OnCancelPayment()
		{
			return ScraperResult.NotSupported;
		}
		#endregion


		// ============================================================================
		#region IScraperSessionDocuments

		// ----------------------------------------------------------------------------
		public ScraperResult DownloadDocumentList(out JsonArray jsDocList, JsonObject jsAcct, DateTime tFromDate)
		{
			if (jsAcct == null) throw new ArgumentNullException();
			if (m_nState != ScraperSessionState.LoggedIn) throw new InvalidOperationException();

			ScraperResult tRes;

			try
			{
				// Convert JSON object to native SEPA Account...
				SepaAccount aAcct = SupaConverter.ProduceAccount(jsAcct);

				// Call virtual method for implementation...
				tRes = OnDownloadDocumentList(out jsDocList, aAcct, tFromDate);
			}
			catch (Exception e)
			{
				jsDocList = null;
				tRes = new ScraperResult(e);
			}

			m_fIsDirty = true;
			return tRes;
		}

		// ----------------------------------------------------------------------------
		public ScraperResult DownloadDocument(out byte[] vbPDF, JsonObject jsAcct, JsonObject jsDoc)
		{
			if (jsAcct == null || jsDoc == null) throw new ArgumentNullException();
			if (m_nState != ScraperSessionState.LoggedIn) throw new InvalidOperationException();

			ScraperResult tRes;

			try
			{
				// Convert JSON object to native SEPA Account...
				SepaAccount aAcct = SupaConverter.ProduceAccount(jsAcct);

				// Call virtual method for implementation...
				tRes = OnDownloadDocument(out vbPDF, aAcct, jsDoc);

				// A null document counts as a failure even if the subclass reported success, and
				// the subclass's result is replaced.
				if (vbPDF == null)
				{
					tRes = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSession_ErrorDocumentNotFound"), null);
				}
				else if (vbPDF.Length < 4 ||
						 vbPDF[0] != '%' ||
						 vbPDF[1] != 'P' ||
						 vbPDF[2] != 'D' ||
						 vbPDF[3] != 'F')
				{
					// Data shorter than four bytes, or not starting with the %PDF signature, is
					// rejected. The raw content goes into the result as ASCII text and the out
					// array is cleared.
					tRes = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSession_ErrorNoPDF"), System.Text.Encoding.ASCII.GetString(vbPDF));
					vbPDF = null;
				}
			}
			catch (Exception e)
			{
				tRes = new ScraperResult(e);
				vbPDF = null;
			}

			m_fIsDirty = true;
			return tRes;
		}

		// ----------------------------------------------------------------------------
		public virtual ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
		{
			jsDocList = null;
			return ScraperResult.NotSupported;
		}

		// ----------------------------------------------------------------------------
		public virtual ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
		{
			vbPDF = null;
			return ScraperResult.NotSupported;
		}
		#endregion


		// ============================================================================
		#region Abstract Methods

		// ----------------------------------------------------------------------------
		public abstract void OnLoad(JsonObject js);

		// ----------------------------------------------------------------------------
		public abstract void OnSave(JsonObject js);

		// ----------------------------------------------------------------------------
		public abstract ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential);

		// ----------------------------------------------------------------------------
		public abstract void OnLogout();

		// ----------------------------------------------------------------------------
		public virtual ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			// Default for scrapers that cannot fetch statements: DownloadStatement then returns
			// NotSupported and no document.
			aStmt = null;
			return ScraperResult.NotSupported;
		}

		// ----------------------------------------------------------------------------
		public virtual ScraperResult OnContinueDownloadStatement(out SepaStatement aStmt, JsonObject jsCredential)
		{
			// Default for scrapers without a second statement step, so ContinueDownloadStatement
			// returns NotSupported.
			aStmt = null;
			return ScraperResult.NotSupported;
		}

		// ============================================================================
		#region Private Data

		private IScraperContact m_aContact;

		/// <summary>
		/// Holds the flat fields and arrays behind the User* properties. It stays null until
		/// something is set or loaded, and a new login clears it.
		/// </summary>
		private JsonObject m_jsUserDetails;
		/// <summary>
		/// Accounts as JSON produced by SupaConverter at login. Null until a successful login
		/// returns accounts.
		/// </summary>
		private JsonArray m_vjsAccts;
		/// <summary>
		/// A new session starts at 90 days, while Load falls back to 0 when the saved value is
		/// missing.
		/// </summary>
		private int m_nMaxStatementDays = 90;

		private ScraperSessionState m_nState;
		/// <summary>
		/// Starts true, so a new session counts as unsaved until Save or Load clears it.
		/// </summary>
		private bool m_fIsDirty = true;

		#endregion
		#endregion
	}
}
