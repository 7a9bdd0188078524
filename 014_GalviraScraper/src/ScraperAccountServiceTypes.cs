using System;

namespace Galvira.Scraper
{
	/// <summary>
	/// Kind of account a scraper contact serves.
	/// </summary>
	[Flags]
	public enum ScraperAccountServiceTypes
	{
		Bank = 0x01,
		CreditCard = 0x02
	}
}
