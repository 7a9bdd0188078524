namespace Galvira.Scraper
{
	/// <summary>
	/// Overall result of a scraping operation (see <see cref="ScraperResult.Code"/>).
	/// </summary>
	public enum ScraperResultCode
	{
		Success,
		Failure,
		Exception,
		NotSupported,
		AccountNotSupported,
		InvalidCsvData,
		ScraperFailure,
		LoginFailure,
		WrongCredentials,
		CheckLoginPassword,
		CheckLoginKnownPassword,
		ChallengeResponseNeeded,
		WrongChallengeResponse,
		QueryResponseNeeded
	}
}
