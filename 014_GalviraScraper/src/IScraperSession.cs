using System;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// A login session with a bank or card website.
	/// </summary>
	public interface IScraperSession : IScraperPersist
	{
		ScraperSessionState State { get; }
		IScraperContact Contact { get; }
		JsonObject UserDetails { get; }

		ScraperResult Login(JsonObject jsCredential);
		ScraperResult ContinueLogin(JsonObject jsCredential);
		void Logout();
	}

	/// <summary>
	/// Accounts, balances and statements of a logged in session.
	/// </summary>
	public interface IScraperSessionAccountInformation
	{
		JsonObject[] Accounts { get; }
		int MaxStatementDays { get; }

		ScraperResult DownloadBalances(out SepaBalance[] vaBalances, JsonObject jsAcct);
		ScraperResult DownloadStatement(out SepaDocument aCamtDoc, JsonObject jsAcct, DateTime tFromDate);
		ScraperResult ContinueDownloadStatement(out SepaDocument aCamtDoc, JsonObject jsAuthCredentials);
	}

	/// <summary>
	/// Payments of a logged in session.
	/// </summary>
	public interface IScraperSessionPayments
	{
		ScraperResult InitiatePayment(SepaDocument aPainDoc);
		ScraperResult ContinuePayment(JsonObject jsAuthCredentials);
		ScraperResult CancelPayment();
	}

	/// <summary>
	/// PDF documents of a logged in session.
	/// </summary>
	public interface IScraperSessionDocuments
	{
		ScraperResult DownloadDocumentList(out JsonArray jsDocList, JsonObject jsAcct, DateTime tFromDate);
		ScraperResult DownloadDocument(out byte[] vbPDF, JsonObject jsAcct, JsonObject jsDoc);
	}
}
