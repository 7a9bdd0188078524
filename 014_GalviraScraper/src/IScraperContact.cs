using Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// The bank or card contact of a scraper: its fixed type data, its settings, and the
	/// sessions it creates.
	/// </summary>
	public interface IScraperContact : IScraperPersist
	{
		string ScraperName { get; }
		ScraperAccountServiceTypes AccountServiceTypes { get; }
		ScraperAuthentication Authentication { get; }
		ScraperCapabilities Capabilities { get; }

		string ProductName { get; set; }
		string BankCode { get; set; }
		string LoginURL { get; set; }

		/// <summary>
		/// Labels and advice of the login form.
		/// </summary>
		JsonObject Profile { get; }

		string BuildOAuthUrl(string sRedirectionEndpoint);

		IScraperSession CreateSession();
	}
}
