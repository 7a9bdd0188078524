namespace Galvira.Scraper
{
	/// <summary>
	/// A whole HTML page as a <see cref="ScraperRange"/>.
	/// </summary>
	public class ScraperPage : ScraperRange
	{
		public ScraperPage(string sHtml) : base(sHtml)
		{
		}
	}
}
