/*
 * Base class for scraper contacts. It holds four fixed values given to the constructor (scraper
 * name, account service type, authentication and capabilities) and three editable fields
 * (ProductName, BankCode and LoginURL), and it round-trips the editable fields through a
 * JsonObject. Load and Save handle these three keys and then call the OnLoad and OnSave hooks, so
 * each subclass adds its own keys to the same object. A dirty flag starts out true. Any setter
 * that changes a value sets it, as does SetDirty, and each Load or Save clears it at the end.
 * CreateSession asks the subclass for a session and links that session back to this contact.
 */
using System;

using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public abstract class ScraperContact : IScraperContact, IScraperPersist
	{
		//===================================================================
		// Contsructor
		//
		public ScraperContact(string sScraperName, ScraperAccountServiceTypes nAccountType, ScraperAuthentication nAuthentication, ScraperCapabilities nCapabilities)
		{
			// Null is tested first so that it raises ArgumentNullException; the next check would
			// also catch null, but only as a plain ArgumentException.
			if (sScraperName == null) throw new ArgumentNullException();
			// An empty name is rejected, and so is a zero value in any of the three settings, so
			// every contact has a name and a non-zero value for each.
			if (String.IsNullOrEmpty(sScraperName) || nAccountType == 0 || nAuthentication == 0 || nCapabilities == 0) throw new ArgumentException();
			//
			m_sScraperName = sScraperName;
			m_nAccountType = nAccountType;
			m_nAuthentication = nAuthentication;
			m_nCapabilities = nCapabilities;
			//
			m_fIsDirty = true;
		}

		public void Load(Json.JsonObject js)
		{
			ProductName = js.GetIfNotEmpty("ProductName");
			BankCode = js.GetIfNotEmpty("BankCode");
			LoginURL = js.GetIfNotEmpty("LoginURL");
			// The hook runs after the shared keys are read, so a subclass already sees
			// ProductName, BankCode and LoginURL set.
			OnLoad(js);
			// This is cleared last because the setters above, and any in OnLoad, mark the contact
			// dirty when stored values replace the constructor defaults; a freshly loaded contact
			// must report IsDirty false.
			m_fIsDirty = false;
		}

		public Json.JsonObject Save()
		{
			var ob = new Json.JsonObject();
			ob.SetIfNotEmpty("ProductName", ProductName);
			ob.SetIfNotEmpty("BankCode", BankCode);
			ob.SetIfNotEmpty("LoginURL", LoginURL);
			OnSave(ob);
			// Producing the JSON counts as persisting, so IsDirty stays false until the next real
			// change.
			m_fIsDirty = false;
			return ob;
		}

		//===================================================================
		// Public: Properties
		//
		public bool IsDirty { 
			get { return m_fIsDirty; }
		}

		public string ScraperName{ get{ return m_sScraperName; } }

		public ScraperAccountServiceTypes AccountServiceTypes{ get{ return m_nAccountType; } }
		public ScraperAuthentication Authentication{ get{ return m_nAuthentication; } }
		public ScraperCapabilities Capabilities{ get{ return m_nCapabilities; } }

		public virtual string ProductName{
			get{ return m_sProductName; }
			set {
				// Strings compare by content here, so assigning an equal value leaves IsDirty as
				// it was.
				if (value != m_sProductName)
				{ m_sProductName = value; m_fIsDirty = true; }
			}
		}

		public virtual string BankCode {
			get{ return m_sBankCode; }
			set {
				if (value != m_sBankCode)
				{ m_sBankCode = value; m_fIsDirty = true; }
			}
		}

		public virtual string LoginURL{
			get{ return m_sLoginURL; }
			set {
				if (value != m_sLoginURL)
				{ m_sLoginURL = value; m_fIsDirty = true; }
			}
		}

		public abstract Json.JsonObject Profile{ get; }

		public virtual string BuildOAuthUrl(string sRedirectionEndpoint)
		{
			throw new NotImplementedException();
		}

		//===================================================================
		// Public: Methods
		//
		public IScraperSession CreateSession()
		{
			var aSession = OnCreateSession();
			// If the subclass returns null, null is passed back to the caller without any linking.
			if (aSession != null) aSession.SetContact(this);
			return aSession;
		}

		//===================================================================
		// Protected: Methods
		//
		protected void SetDirty()
		{
			m_fIsDirty = true;
		}

		//===================================================================
		// Public: Methods
		//
		public abstract ScraperSession OnCreateSession();
		public virtual void OnLoad(Json.JsonObject js)
		{}
		public virtual void OnSave(Json.JsonObject js)
		{}

		//===================================================================
		// Data members
		//
		string m_sScraperName;
		ScraperAccountServiceTypes m_nAccountType;
		ScraperAuthentication m_nAuthentication;
		ScraperCapabilities m_nCapabilities;

		string m_sProductName;
		string m_sBankCode;
		string m_sLoginURL;

		bool m_fIsDirty;
	}
}
