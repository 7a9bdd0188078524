namespace Galvira.Scraper
{
	/// <summary>
	/// State of a <see cref="ScraperSession"/>, kept with the session when it is saved.
	/// </summary>
	public enum ScraperSessionState
	{
		Null,
		ContinueLogin,
		LoggedIn,
		ContinuePayment
	}
}
