namespace Galvira.Scraper
{
	/// <summary>
	/// The Galvira XS2A API licence that every scraper login needs (see ScraperSession.Login).
	/// </summary>
	/// <remarks>
	/// The licence token is issued by the maker's licence service, which is not part of this
	/// program, and nothing here issues or stores one: without a token there is no valid licence.
	/// </remarks>
	public static class ScraperLicense
	{
		/// <summary>
		/// True only when a valid licence token is present; none is.
		/// </summary>
		public static bool HaveValidLicense
		{
			get { return false; }
		}
	}
}
