using System;
using Galvira.Json;
using Galvira.Scraper;
using Galvira.Sepa;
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
	}
}
