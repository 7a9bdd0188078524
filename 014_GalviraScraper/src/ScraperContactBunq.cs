/*
 * Contact for an API-key bank scraper that, besides the shared fields, keeps login material
 * between runs: an installation token, a client RSA key, the server's RSA public key and the last
 * login time. OnLoad and OnSave map these to extra JSON keys, storing the keys as base64 text. The
 * internal setters let the session update them and mark the contact dirty, so the caller knows to
 * save it again.
 */
using System;
using System.Security.Cryptography;

using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactBunq : ScraperContact
	{
		//===================================================================
		// Bunq Scraper
		//
		public ScraperContactBunq() : base(ScraperBunq.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.APIKey, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement)
		{
			ProductName = Txt.Get("ScraperContactBunq_DisplayName");
			LoginURL = "https://api.bunq.com/v1/";
			//
			BankCode = "BUNQ";
		}

		public override void OnLoad(Json.JsonObject js)
		{
			m_sInstallationToken = js.GetIfNotEmpty("m_sInstallationToken");
			string sClientRSA = js.GetIfNotEmpty("m_aClientRSA");
			// When the key is absent from the JSON, the field keeps its current value instead of
			// being reset.
			if (sClientRSA != null)
			{
				m_aClientRSA = RSA.Create();
				// The client key is stored as a base64 PKCS#8 private key, the same form OnSave
				// exports, so the private part survives the round trip.
				m_aClientRSA.ImportPkcs8PrivateKey(Convert.FromBase64String(sClientRSA), out _);
			}
			string sServerRSA = js.GetIfNotEmpty("m_aServerRSA");
			if (sServerRSA != null)
			{
				m_aServerRSA = RSA.Create();
				// Only the public part of the server key is kept, in SubjectPublicKeyInfo form.
				m_aServerRSA.ImportSubjectPublicKeyInfo(Convert.FromBase64String(sServerRSA), out _);
			}
			double dtLastLogin = js.GetIfNotNaN<double>("m_dtLastLogin", 0d);
			if (!Double.IsNaN(dtLastLogin)) m_dtLastLogin = Json.JsonDate.SetTime(dtLastLogin);
		}

		public override void OnSave(Json.JsonObject js)
		{
			js.SetIfNotEmpty("m_sInstallationToken", m_sInstallationToken);
			if (m_aClientRSA != null)
			{
				byte[] aClientKey = m_aClientRSA.ExportPkcs8PrivateKey();
				js["m_aClientRSA"] = Convert.ToBase64String(aClientKey);
			}
			if (m_aServerRSA != null)
			{
				byte[] aServerKey = m_aServerRSA.ExportSubjectPublicKeyInfo();
				js["m_aServerRSA"] = Convert.ToBase64String(aServerKey);
			}
			// A DateTime still at its default is not written, so a contact that has never logged
			// in has no m_dtLastLogin key.
			if (m_dtLastLogin > DateTime.MinValue) js["m_dtLastLogin"] = Json.JsonDate.GetTime(m_dtLastLogin);
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "AdviceText", Txt.Get("ScraperContactBunq_AdviceText") },
					{ "APIKeyLabel", Txt.Get("ScraperContactBunq_APIKeyLabel") }
				};
			}
		}

		internal string InstallationToken { 
			get { return m_sInstallationToken; }
			set {
				if (value != m_sInstallationToken)
				{
					m_sInstallationToken = value;
					SetDirty();
				}
			}
		}

		internal RSA ClientKey { 
			get { return m_aClientRSA; }
			set {
				// RSA objects are compared by reference, so only assigning a different instance
				// marks the contact dirty, not changing the key material in place.
				if (value != m_aClientRSA)
				{
					m_aClientRSA = value;
					SetDirty();
				}
			}
		}

		internal RSA ServerKey { 
			get { return m_aServerRSA; }
			set {
				if (value != m_aServerRSA)
				{
					m_aServerRSA = value;
					SetDirty();
				}
			}
		}

		internal DateTime LastLogin { 
			get { return m_dtLastLogin; }
			set {
				if (value != m_dtLastLogin)
				{
					m_dtLastLogin = value;
					SetDirty();
				}
			}
		}

		public override ScraperSession OnCreateSession()
		{
			return new ScraperSessionBunq() { }; 
		}

		//
		// Data members
		//
		string m_sInstallationToken;
		RSA m_aClientRSA;
		RSA m_aServerRSA;
		DateTime m_dtLastLogin;
	}
}
