namespace Galvira.Scraper
{
	/// <summary>
	/// Which part of a scraped HTML element a <see cref="ScraperRange"/> covers.
	/// </summary>
	public enum ScraperElementPart
	{
		/// <summary>The content between the opening and the closing tag.</summary>
		InnerHtml,
		/// <summary>The element including its opening and closing tag.</summary>
		OuterHtml,
		/// <summary>The opening tag only.</summary>
		TagOnly
	}
}
