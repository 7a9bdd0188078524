using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Galvira.FinTS;
using Galvira.Interweb;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;
using Galvira.Tests.FinTS;
using Xunit;

namespace Galvira.Tests.Scraper
{
	public class ScraperServiceTests
	{
		[Fact]
		public void ScraperIsFoundByBankCodeOrCardNumber()
		{
			// A Moneyou account by its bank code
			var jsAcct = new JsonObject { { "AcctTpCd", "CACC" }, { "AcctNo", "1234567890" }, { "AcctBankCode", "50324040" } };
			Assert.Equal("Moneyou", ScraperService.FindScraper(jsAcct).ClassName);
			Assert.Contains(ScraperService.FindScrapers(jsAcct), p => p.ScraperClassName == "Moneyou");

			// An Amazon card of LBB by its card number, and the contact named after the card
			var jsCard = new JsonObject { { "AcctTpCd", "CRDC" }, { "AcctNo", "4344123412341234" } };
			Assert.Equal("LbbCreditCard", ScraperService.FindScraper(jsCard).ClassName);
			IScraperContact aContact = ScraperService.CreateContact(jsCard);
			Assert.Equal(ScraperAccountServiceTypes.CreditCard, aContact.AccountServiceTypes);
			Assert.NotEqual(new ScraperContactLbbCreditCard().ProductName, aContact.ProductName);

			// An unknown card number and an unknown bank code find none
			Assert.Null(ScraperService.FindScraper(new JsonObject { { "AcctTpCd", "CRDC" }, { "AcctNo", "1111222233334444" } }));
			Assert.Empty(ScraperService.FindScrapers(new JsonObject { { "AcctNo", "1234567890" }, { "AcctBankCode", "10000000" } }));
		}

		[Fact]
		public void DummyScraperDeliversAccountsAndStatement()
		{
			ScraperService.FindScraper("N26");
			ScraperService.RegisterDummyScraper();
			var jsAcct = new JsonObject { { "AcctTpCd", "CACC" }, { "AcctNo", "9999999999" }, { "AcctBankCode", "99000354" }, { "AcctCcy", "EUR" } };
			Assert.Equal("Dummy", ScraperService.FindScraper(jsAcct).ClassName);
			var aSession = (ScraperSession)ScraperService.CreateContact(jsAcct).CreateSession();

			// Behind the licence check: the session's own login steps
			SepaAccount[] vAccts;
			ScraperResult tRes = aSession.OnLogin(out vAccts, new JsonObject { { "Password", "000000" } });
			Assert.Equal(ScraperResultCode.WrongCredentials, tRes.Code);
			Assert.Contains("123456", tRes.DisplayText);
			tRes = aSession.OnLogin(out vAccts, new JsonObject { { "Password", "123456" } });
			Assert.True(tRes.IsSuccess);
			Assert.Equal(new[] { "CACC", "CRDC" }, Array.ConvertAll(vAccts, a => a.TypeCode));

			SepaBalance[] vBalances;
			Assert.True(aSession.OnDownloadBalances(out vBalances, vAccts[0]).IsSuccess);
			Assert.Equal(SepaBalanceType.Expected, vBalances[0].Type);
			SepaStatement aStmt;
			Assert.True(aSession.OnDownloadStatement(out aStmt, vAccts[0], DateTime.Today.AddDays(-30)).IsSuccess);
			Assert.NotEmpty(aStmt.Entries);
			Assert.All(aStmt.Entries, e => Assert.True(e.BookingDate >= DateTime.Today.AddDays(-30)));
		}

		static ScraperSessionFinTS _FinTSSession(string sUrl, string sBPD, string sUPD)
		{
			FinContact aFinContact = new FinContact(sUrl, 300, null, "12345678", "user1");
			if (sBPD != null)
				aFinContact.BPD = FinBankParamData.Read(new MemoryStream(Encoding.Latin1.GetBytes(sBPD)));
			if (sUPD != null)
				aFinContact.UPD = FinUserParamData.Read(new MemoryStream(Encoding.Latin1.GetBytes(sUPD)));
			aFinContact.CustSysID = "SYS1";
			var aSession = new ScraperSessionFinTS();
			aSession.Init(aFinContact);
			return aSession;
		}

		[Fact]
		public void FinTSLoginAfterAWrongPinSendsTheNewPin()
		{
			string sPinError = FinTSTests._BankMessage("D1", 1, "HIRMG:2:2+9931::PIN falsch.'");
			string sEnd = FinTSTests._BankMessage("D1", 2, "HIRMG:2:2+0100::Dialog beendet.'");
			using (FinTestBank aBank = new FinTestBank(sPinError, sEnd, sPinError, sEnd))
			{
				ScraperSessionFinTS aSession = _FinTSSession(aBank.Url, null, null);
				SepaAccount[] vAccts;
				Assert.Equal(ScraperResultCode.WrongCredentials, aSession.OnLogin(out vAccts, new JsonObject { { "Password", "Pin1st" } }).Code);
				int nFirst = aBank.Requests.Count;
				aSession.OnLogin(out vAccts, new JsonObject { { "Password", "Pin2nd" } });
				Assert.Contains("Pin2nd", Encoding.Latin1.GetString(aBank.Requests[nFirst]));
			}
		}

		/// <summary>A camt.052 report of the test account with an opening and a closing balance.</summary>
		static string _Camt052(string sOpening, string sClosing)
		{
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
				"<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.052.001.02\"><BkToCstmrAcctRpt>" +
				"<GrpHdr><MsgId>M" + sClosing + "</MsgId><CreDtTm>2024-03-05T08:00:00</CreDtTm></GrpHdr>" +
				"<Rpt><Id>R" + sClosing + "</Id><CreDtTm>2024-03-05T08:00:00</CreDtTm>" +
				"<Acct><Id><IBAN>DE89370400440532013000</IBAN></Id><Ccy>EUR</Ccy></Acct>" +
				"<Bal><Tp><CdOrPrtry><Cd>PRCD</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">10.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>" + sOpening + "</Dt></Dt></Bal>" +
				"<Bal><Tp><CdOrPrtry><Cd>CLBD</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">20.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>" + sClosing + "</Dt></Dt></Bal>" +
				"</Rpt></BkToCstmrAcctRpt></Document>";
		}

		[Fact]
		public void FinTSCamtReportsGiveOneOpeningAndOneClosingBalance()
		{
			const string BPD =
				"HIBPA:5:3:4+12+280:12345678+Testbank+3+1+300+0'" +
				"HICAZS:6:1:4+1+1+0+90:N:N:urn?:iso?:std?:iso?:20022?:tech?:xsd?:camt.052.001.02'" +
				"HIPINS:7:1:4+1+1+0+5:20:6:Benutzerkennung::HKCAZ:N'";
			const string UPD =
				"HIUPA:8:4:4+user1+3+0'" +
				"HIUPD:9:6:4+532013000::280:12345678+DE89370400440532013000+user1+1+EUR+Erika Muster++Girokonto++HKCAZ:1'";
			const string OK = "HIRMG:2:2+0010::Nachricht entgegengenommen.'";
			// the later report comes first
			string sLater = _Camt052("2024-03-03", "2024-03-04"), sEarlier = _Camt052("2024-03-01", "2024-03-02");
			using (FinTestBank aBank = new FinTestBank(
				FinTSTests._BankMessage("D1", 1, OK + "HIRMS:3:2:4+0020::Auftrag ausgefuehrt.'" + BPD + UPD),
				FinTSTests._BankMessage("D1", 2, OK + "HIRMS:3:2:3+0020::Umsaetze.'HICAZ:4:1:3+DE89370400440532013000+urn?:iso?:std?:iso?:20022?:tech?:xsd?:camt.052.001.02+@" +
					sLater.Length + "@" + sLater + ":@" + sEarlier.Length + "@" + sEarlier + "'")))
			{
				ScraperSessionFinTS aSession = _FinTSSession(aBank.Url, BPD, UPD);
				SepaAccount[] vAccts;
				Assert.True(aSession.OnLogin(out vAccts, new JsonObject { { "Password", "1234" } }).IsSuccess);
				SepaStatement aStmt;
				Assert.True(aSession.OnDownloadStatement(out aStmt, vAccts[0], new DateTime(2024, 3, 1)).IsSuccess);
				Assert.Equal(new[] { "CLBD 2024-03-04", "PRCD 2024-03-01" },
					Array.ConvertAll(aStmt.Balances.ToArray(), b => b.TypeCode + " " + b.Date.ToString("yyyy-MM-dd")));
			}
		}

		/// <summary>
		/// Answers a session's requests with the JSON of the first key found in the URL; a URL
		/// without one gets HTTP 500 and no body.
		/// </summary>
		static void _FakeReply(HttpRequest aRequest, IDictionary<string, string> vReplies)
		{
			string sReply = null;
			foreach (KeyValuePair<string, string> aReply in vReplies)
				if (sReply == null && aRequest.Url.Contains(aReply.Key))
					sReply = aReply.Value;
			typeof(HttpRequest).GetProperty("HttpStatus").SetValue(aRequest, sReply != null ? 200 : 500);
			typeof(HttpRequest).GetProperty("ResponseData").SetValue(aRequest, sReply != null ? Encoding.UTF8.GetBytes(sReply) : null);
		}

		class FakePostbankSession : ScraperSessionPostbank
		{
			public readonly Dictionary<string, string> Replies = new Dictionary<string, string>();

			public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
			{
				_FakeReply(aRequest, Replies);
			}
		}

		class FakeWirecardSession : ScraperSessionWirecard
		{
			public readonly Dictionary<string, string> Replies = new Dictionary<string, string>();

			public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
			{
				_FakeReply(aRequest, Replies);
			}
		}

		const string PB_IBAN = "DE89370400440532013000";

		[Fact]
		public void PostbankLoginOfAnAuthenticatedSessionLoadsTheAccounts()
		{
			var aSession = new FakePostbankSession();
			aSession.Replies["authentication/login"] = "{\"messages\":[],\"postbankidAuthenticated\":true,\"_links\":{\"self\":{\"href\":\"https://pb.test/user\"}}}";
			aSession.Replies["pb.test/user"] = "{\"postbankidAuthenticated\":true}";
			aSession.Replies["financialstatus"] = "{\"businesspartners\":[{\"accounts\":[{\"iban\":\"" + PB_IBAN +
				"\",\"amount\":\"12.34\",\"currency\":\"EUR\",\"productType\":\"giro\",\"_links\":{\"transactions\":{\"href\":\"https://pb.test/tx\"}}}]}]}";
			SepaAccount[] vAccts;
			Assert.True(aSession.OnLogin(out vAccts, new JsonObject { { "UserID", "u" }, { "Password", "p" } }).IsSuccess);
			SepaBalance[] vBalances;
			Assert.True(aSession.OnDownloadBalances(out vBalances, new SepaAccount { IBAN = new SepaIBAN(PB_IBAN) }).IsSuccess);
			Assert.Equal(12.34m, vBalances[0].Amount.Value);
		}

		[Fact]
		public void PostbankStatementFailsWhenALaterPageFails()
		{
			var aSession = new FakePostbankSession();
			aSession.OnLoad(new JsonObject { { "m_vPBAccounts", new JsonArray { new JsonObject { { "IBAN", PB_IBAN }, { "Amount", "0" },
				{ "Currency", "EUR" }, { "ProductType", "giro" }, { "LinkTransactions", "https://pb.test/tx" } } } } });
			// the first page links to a second one that fails
			aSession.Replies["pb.test/tx"] = "{\"_embedded\":{\"transactionDTOList\":[]},\"_links\":{\"next\":{\"href\":\"https://pb.test/page2\"}}}";
			SepaStatement aStmt;
			Assert.False(aSession.OnDownloadStatement(out aStmt, new SepaAccount { IBAN = new SepaIBAN(PB_IBAN) }, DateTime.Today).IsSuccess);
		}

		[Fact]
		public void WirecardDebitWithNegativeValueStaysADebit()
		{
			var aSession = new FakeWirecardSession();
			aSession.Replies["transactions-lite-list"] = "{\"transactions\":[{\"reference-id\":\"1\",\"reference-type\":\"REGULAR_DEBIT\"," +
				"\"booking-date\":\"2024-03-04T10:00:00.000Z\",\"amount\":{\"value\":-150,\"currency\":\"EUR\"},\"is-credit\":false}]}";
			SepaStatement aStmt;
			Assert.True(aSession.OnDownloadStatement(out aStmt, new SepaAccount(), new DateTime(2024, 3, 1)).IsSuccess);
			Assert.Equal(-150m, aStmt.Entries[0].Amount.Value);
		}
	}
}
