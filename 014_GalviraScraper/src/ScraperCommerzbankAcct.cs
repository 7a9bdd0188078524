/*
 * Holds the scraped fields of one bank account as plain public fields, with no behaviour or
 * validation of its own.
 */
using Galvira.Json;
using Galvira.Supa;
using Galvira.Sepa;
using Galvira.Interweb;

namespace Galvira.Scraper
{
  internal class ScraperCommerzbankAcct
  {
    public string ProductName;
    public string CustomerName;
    public SepaIBAN IBAN;
    public decimal Value;
    public string CurrencyCode;
    public string Link;
  }
}
