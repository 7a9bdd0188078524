namespace Galvira.Scraper
{
	/// <summary>
	/// A scraper offered for an account (see <see cref="ScraperService.FindScrapers"/>).
	/// </summary>
	public class ScraperProductInfo
	{
		internal ScraperProductInfo(IScraper aScraper)
		{
			m_sScraperClassName = aScraper.ClassName;
			m_sScraperDisplayName = aScraper.Name;
		}

		/// <summary>
		/// Class name of the scraper, for <see cref="ScraperService.FindScraper(string)"/>.
		/// </summary>
		public string ScraperClassName
		{
			get { return m_sScraperClassName; }
		}

		/// <summary>
		/// Display name of the scraper.
		/// </summary>
		public string ScraperDisplayName
		{
			get { return m_sScraperDisplayName; }
		}

		private string m_sScraperClassName;
		private string m_sScraperDisplayName;
	}
}
