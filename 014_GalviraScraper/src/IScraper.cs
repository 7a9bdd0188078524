using Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// A scraper: tells which accounts it can handle and creates their contacts.
	/// Registered with <see cref="ScraperService"/>.
	/// </summary>
	public interface IScraper
	{
		string ClassName { get; }
		string Name { get; }
		int Priority { get; }

		string GetIconName(JsonObject jsAcct);
		bool CanScrape(JsonObject jsAcct);
		IScraperContact CreateContact(JsonObject jsAcct);
	}
}
