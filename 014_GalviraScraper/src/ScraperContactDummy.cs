/*
 * Contact for a test system, flagged IsTestSystem, that offers payments as well as balance and
 * statements. It can carry an initial SepaAccount. That account is written to and read from the
 * contact JSON through SupaConverter and handed to each new ScraperSessionDummy.
 */
using Galvira.Sepa;

using Json = Galvira.Json;

namespace Galvira.Scraper
{
	public class ScraperContactDummy : ScraperContact
	{
		//===================================================================
		// Dummy Scraper
		//
		public ScraperContactDummy() : base(ScraperDummy.NAME, ScraperAccountServiceTypes.Bank, ScraperAuthentication.UserPassword, ScraperCapabilities.ImplementsBalance|ScraperCapabilities.ImplementsStatement|ScraperCapabilities.ImplementsPayments|ScraperCapabilities.IsTestSystem)
		{
			ProductName = Txt.Get("ScraperContactDummy_DisplayName");
		}

		public override void OnLoad(Json.JsonObject js)
		{
			// The key exists only when OnSave had an account to write; without it, m_aInitAcct
			// keeps its current value.
			if (js.HasOwnProperty("m_aInitAcct")) m_aInitAcct = Supa.SupaConverter.ProduceAccount((Json.JsonObject)js["m_aInitAcct"]);
		}

		public override void OnSave(Json.JsonObject js)
		{
			if (m_aInitAcct != null) js["m_aInitAcct"] = Supa.SupaConverter.ProduceJson(m_aInitAcct);
		}

		public override Json.JsonObject Profile{ get {
				return new Json.JsonObject{
					{ "AdviceText", Txt.Get("ScraperContactDummy_AdviceText") },
					{ "UserIDLabel", Txt.Get("ScraperContactDummy_UserIDLabel") },
					{ "PasswordLabel", Txt.Get("ScraperContactDummy_PasswordLabel") },
				};
			}
		}

		public SepaAccount InitAcct { 
			get { return m_aInitAcct; }
			set { m_aInitAcct = value; }
		}

		public override ScraperSession OnCreateSession()
		{
			// The account set at the time of this call goes to the session; assigning InitAcct
			// later does not change sessions that already exist.
			return new ScraperSessionDummy() { InitAcct = m_aInitAcct };
		}

		SepaAccount m_aInitAcct;
	}
}
