using System.Text;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// Converts the CSV file of a bank or card website to a statement.
	/// </summary>
	public interface IScraperCsvConverter
	{
		string Name { get; }
		string FileNameSuffix { get; }

		Encoding GetEncoding(byte[] vbCsvData);
		ScraperResult Convert(out SepaStatement aStmt, byte[] vbCsvData, int nOffset, int nLength);
	}
}
