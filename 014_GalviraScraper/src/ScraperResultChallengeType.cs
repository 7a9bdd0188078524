namespace Galvira.Scraper
{
	/// <summary>
	/// Kind of challenge of a <see cref="ScraperResult"/> with code ChallengeResponseNeeded.
	/// </summary>
	public enum ScraperResultChallengeType
	{
		None,
		NoTAN,
		SimpleTAN,
		ChipTAN,
		Image
	}
}
