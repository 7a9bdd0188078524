namespace Galvira.Scraper
{
	/// <summary>
	/// How the user logs in to a scraper contact.
	/// </summary>
	public enum ScraperAuthentication
	{
		UserPassword = 1,
		Credentials = 2,
		APIKey = 3
	}
}
