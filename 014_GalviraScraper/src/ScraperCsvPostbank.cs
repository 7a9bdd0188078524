/*
 * Turns a Postbank CSV export into a SEPA statement through the base converter's header, row and
 * finish hooks. ReadCsvHeader scans the lead-in lines for a current-balance line, stops at the row
 * starting with "Buchungsdatum", makes that row the column header and requires the date and money
 * columns. ReadCsvValues builds one entry per row and keeps the Saldo cell of the first accepted
 * row as a balance. ReadCsvFinish adds that row balance, or the header balance when no row
 * produced one, so at most one balance reaches the statement.
 */
using System;
using Galvira.Csv;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Converts a CSV file from Postbank account into a <see cref="SepaStatement"/>.
    /// </summary>
    public class ScraperCsvPostbank : ScraperCsvConverter
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScraperCsvPostbank()
            : base(NAME, SUFFIX, null)
        { }

        #region Private members
        private static string NAME = Txt.Get("ScraperCsvPostbank_Name");
        private static string SUFFIX = "csv";
        #endregion

        #region ScraperCsvConverter overrides
        /// <summary>
        /// The base Convert calls this before each run, so balances from an earlier file do not
        /// carry into the next statement.
        /// </summary>
        protected override void ResetCsv()
        {
            m_aHeaderBalance = null;
            m_aBalance = null;
        }
        protected override ScraperResult ReadCsvHeader(SepaStatement aStmt, CsvFile aCsvFile)
        {
            // Both balances are cleared here too. ReadCsvValues only sets m_aBalance while it is
            // null, so a leftover value would block the first row's Saldo.
            m_aBalance = null;
            m_aHeaderBalance = null;

            // Read header lines:
            for (bool bContinue = true; bContinue == true; )
            {
                // Read the next line:
                CsvValues aCsvValues = aCsvFile.ReadLine();
                // Reaching the end of the data before the "Buchungsdatum" row means no header was
                // found. This result stops Convert before any row is read.
                if (aCsvValues == null)
                {
                    // This shouldn't happen:
                    return new ScraperResult(
                        ScraperResultCode.InvalidCsvData,
                        Txt.Get("ScraperCsvPostbank_NoData")
                        );
                }

                // Parse field:
                string sName = ScraperUtil.Trim(aCsvValues[0]);
                // The header balance is dated DateTime.Today because the line carries only an
                // amount. It is used only when no data row yields a Saldo.
                if (sName == "Aktueller Kontostand")
                {
                    // Set the balance in the header:
                    string sBalance = ScraperUtil.Trim(aCsvValues[1]);
                    // An empty amount cell leaves m_aHeaderBalance null instead of parsing an
                    // empty string.
                    if (!String.IsNullOrEmpty(sBalance))
                    {
                        decimal nBalance = ScraperUtil.ParseValue(sBalance);
                        m_aHeaderBalance = new SepaBalance(nBalance,
                            "EUR", DateTime.Today, SepaBalanceType.ClosingAvailable
                            );
                    }
                }
                else if (sName == "Buchungsdatum")
                {
                    aCsvFile.SetHeader(aCsvValues);
                    bContinue = false;
                    break;
                }
            }

            // Check header:
            int nIndex1 = aCsvFile.IndexOf("Buchungsdatum");
            int nIndex2 = aCsvFile.IndexOf("Wertstellung");
            int nIndex3 = aCsvFile.IndexOf("Betrag (€)");
            int nIndex4 = aCsvFile.IndexOf("Saldo (€)");
            // ReadCsvValues reads the two dates, Betrag and Saldo by column name, so all four must
            // exist. A negative IndexOf result means that column is absent.
            if (nIndex1 < 0 || nIndex2 < 0
                || nIndex3 < 0 || nIndex4 < 0)
            {
                return new ScraperResult(
                    ScraperResultCode.InvalidCsvData,
                    Txt.Get("ScraperCsvPostbank_NoData"));
            }

            // Done:
            return ScraperResult.Success;
        }
        protected override ScraperResult ReadCsvValues(SepaStatement aStmt, CsvValues aCsv)
        {

            // Extract fields:
            string sBookingDate = aCsv["Buchungsdatum"];
            string sValueDate = aCsv["Wertstellung"];
            // Rows without either date, such as blank or summary lines, are skipped with Success
            // so that the base loop keeps reading.
            if (String.IsNullOrEmpty(sBookingDate) || String.IsNullOrEmpty(sValueDate))
            {
                return ScraperResult.Success;
            }
            DateTime tBookingDate = ScraperUtil.ParseDate(sBookingDate, "DMY");
            DateTime tValueDate = ScraperUtil.ParseDate(sValueDate, "DMY");
            string sTransactionType = ScraperUtil.Trim(
                aCsv["Umsatzart"]
                );
            string sAdditionalDescription = ScraperUtil.Trim(
                aCsv["Buchungsdetails"]
                );
            string sDebtorName = ScraperUtil.Trim(
                aCsv["Auftraggeber"]
                );
            string sCreditorName = ScraperUtil.Trim(
                aCsv["Empfänger"]
                );
            string sAmount = aCsv["Betrag (€)"];
            string sBalance = aCsv["Saldo (€)"];

            // Parse fields:
            if (tBookingDate == DateTime.MinValue || tValueDate == DateTime.MinValue
                || String.IsNullOrEmpty(sAmount) || String.IsNullOrEmpty(sBalance))
            {
                // A date that parses to DateTime.MinValue, or an empty amount or Saldo, gives
                // Failure. That ends the base loop, so ReadCsvFinish is not called.
                return ScraperResult.Failure;
            }
            decimal nAmount = ScraperUtil.ParseValue(sAmount);
            decimal nBalance = ScraperUtil.ParseValue(sBalance, /*bDebit*/false);

            // Initialize balance from current mrk balance:
            if (m_aBalance == null)
            {
                // Only the first accepted row sets this balance, using its Saldo cell and booking
                // date. The null check keeps later rows from replacing it. Example: rows with
                // Saldo 500,00 and then 450,00 give a balance of 500,00.
                m_aBalance = new SepaBalance(
                    nBalance, "EUR", tBookingDate,
                    SepaBalanceType.ClosingAvailable
                    );
            }

            // Initialize entry:
            SepaTransactionDetails aTxDtls
                = new SepaTransactionDetails();
            SepaStatementEntry aEntry
                = SepaStatementEntry.CreateEntry(aTxDtls);
            aEntry.BookingDate = tBookingDate;
            aEntry.ValueDate = tValueDate;
            aTxDtls.TransactionDateTime = tBookingDate;
            // Umsatzart goes into the entry's additional information and Buchungsdetails into the
            // remittance text. Auftraggeber and Empfänger fill the debtor and creditor names as
            // read.
            aEntry.AdditionalEntryInformation = ScraperUtil.Trim(sTransactionType, 500);
            aEntry.Amount.SetValue(nAmount);
            aEntry.Amount.Currency = "EUR";
            aTxDtls.Creditor.Name = sCreditorName;
            aTxDtls.Debtor.Name = sDebtorName;
            aTxDtls.RemittanceInformation
                = ScraperUtil.Trim(sAdditionalDescription, 140);

            // Merge this statement line:
            aStmt.Entries.InsertEntry(aEntry, /*merge*/true);

            // Done:
            return ScraperResult.Success;
        }
        /// <summary>
        /// Prefers the balance taken from the rows over the header's current balance, and adds only
        /// one of the two.
        /// </summary>
        protected override ScraperResult ReadCsvFinish(SepaStatement aStmt)
        {

            // Add balance from statement lines:
            if (m_aBalance != null)
                aStmt.Balances.Add(m_aBalance);

            // otherwise add balance from header:
            else if (m_aHeaderBalance != null)
                aStmt.Balances.Add(m_aHeaderBalance);

            // Done:
            return ScraperResult.Success;
        }
        #endregion

        #region Private members
        /// <summary>
        /// Balance from the "Aktueller Kontostand" lead-in line. It is null when the file has no
        /// such line or its amount cell is empty.
        /// </summary>
        private SepaBalance m_aHeaderBalance = null;
        /// <summary>
        /// Balance from the Saldo cell of the first accepted data row. It stays null until such a
        /// row is read.
        /// </summary>
        private SepaBalance m_aBalance = null;
        #endregion
    }
}
