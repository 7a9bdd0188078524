using System;
using Galvira.Csv;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Converts a CSV file from an LBB credit card account
    ///  into a <see cref="SepaStatement"/>.
    /// </summary>
    public class ScraperCsvLbbCreditCard : ScraperCsvConverter
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScraperCsvLbbCreditCard()
            : base(NAME, SUFFIX, null)
        { }

        #region Private members
        private static string NAME = Txt.Get("ScraperCsvLbbCreditCard_Name");
        private static string SUFFIX = "csv";
        #endregion

        #region ScraperCsvConverter overrides
        protected override ScraperResult ReadCsvHeader(SepaStatement aStmt, CsvFile aCsvFile)
        {

            // The CSV file contains no balance information.
            // Balance will have to be calculated from the transactions.

            // Done:
            return ScraperResult.Success;
        }

        protected override ScraperResult ReadCsvValues(SepaStatement aStmt, CsvValues aCsv)
        {

            // Extract fields:
            string strCardNo = ScraperUtil.Trim(aCsv[0] /*Konto-/Kartennummer */);
            string strPerDate = aCsv[1];
            string strValueDate = aCsv[2];
            string strDescription1 = ScraperUtil.Trim(aCsv[3]); // Beschreibung1
            string strDescription2 = ScraperUtil.Trim(aCsv[4]); // Beschreibung2
            // not relevant: aCsv[5] /*Umsatzart*/
            string strAmount = ScraperUtil.Trim(aCsv[6]); // Amount
            // empty coloumn: aCsv[7]

            // Skip entries that are not booked:
            if (string.IsNullOrEmpty(strCardNo) || (strCardNo == "Konto-/Kartennummer"
                || string.IsNullOrEmpty(strPerDate) || string.IsNullOrEmpty(strValueDate)))
            {
                return ScraperResult.Success;
            }

            // Parse fields:
            DateTime tValutaDate = ScraperUtil.ParseDate(strValueDate, "DMY");
            DateTime tPerformanceDate = ScraperUtil.ParseDate(strPerDate, "DMY");
            // A date that fails to parse comes back as DateTime.MinValue, which ends the whole
            // file as a failure.
            if (tValutaDate == DateTime.MinValue || tPerformanceDate == DateTime.MinValue)
                return ScraperResult.Failure;

            // An empty amount becomes zero instead of failing the row.
            decimal nAmount = string.IsNullOrEmpty(strAmount) ? decimal.Zero: ScraperUtil.ParseValue(strAmount);

            SepaTransactionDetails aTxDtls = new SepaTransactionDetails();
            SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aTxDtls);
            aEntry.BookingDate = tValutaDate;
            aTxDtls.TransactionDateTime = tPerformanceDate;
            aEntry.Amount.SetValue(nAmount);
            aEntry.Amount.Currency = "EUR";
            // Merge the two description entries:
            var strDescription = strDescription1;
            if (!string.IsNullOrEmpty(strDescription2))
                strDescription += Environment.NewLine + strDescription2;
            aTxDtls.RemittanceInformation = ScraperUtil.Trim(strDescription, 140);

            // Merge this statement line:
            aStmt.Entries.InsertEntry(aEntry, /*merge*/false);

            // Done:
            return ScraperResult.Success;
        }
        #endregion
    }
}
