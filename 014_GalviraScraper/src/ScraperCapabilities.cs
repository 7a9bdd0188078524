using System;

namespace Galvira.Scraper
{
	/// <summary>
	/// What a scraper contact implements. A contact declares at least one capability.
	/// </summary>
	[Flags]
	public enum ScraperCapabilities
	{
		ImplementsBalance = 0x01,
		ImplementsStatement = 0x02,
		ImplementsPayments = 0x04,
		ImplementsDocuments = 0x08,
		IsTestSystem = 0x100
	}
}
