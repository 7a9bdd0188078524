using Galvira.Json;

namespace Galvira.Scraper
{
	/// <summary>
	/// A scraper object whose state is saved as JSON (see <see cref="ScraperService.SaveObject"/>).
	/// </summary>
	public interface IScraperPersist
	{
		bool IsDirty { get; }

		void Load(JsonObject js);
		JsonObject Save();
	}
}
