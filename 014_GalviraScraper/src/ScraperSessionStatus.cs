/*
 * Lists the three named states a scraper session can take.
 */
namespace Galvira.Scraper
{
	internal enum ScraperSessionStatus
	{
		/// <summary>
		/// Value zero, so any default-initialized status reads as Initial.
		/// </summary>
		Initial,
		WaitForChallengeResponse,
		LoggedIn
	}
}
