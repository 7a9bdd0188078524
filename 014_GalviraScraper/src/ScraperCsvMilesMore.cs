using System;
using Galvira.Csv;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Converts a CSV file from MilesMore into a <see cref="SepaStatement"/>.
    /// </summary>
    public class ScraperCsvMilesMore : ScraperCsvConverter
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScraperCsvMilesMore()
            : base(NAME, SUFFIX, System.Text.Encoding.GetEncoding("iso-8859-1"))
        { }

        #region Private members
        private static string NAME = Txt.Get("ScraperCsvMilesMore_Name");
        private static string SUFFIX = "csv";

        private decimal m_nBalanceValue;
        private DateTime m_tBalanceDate;
        #endregion

        #region ScraperCsvConverter overrides
        protected override void ResetCsv()
        {
            m_nBalanceValue = 0;
            m_tBalanceDate = DateTime.MinValue;
        }
        protected override ScraperResult ReadCsvHeader(SepaStatement aStmt, CsvFile aCsvFile)
        {
            // Use "Export als CSV-Datei" link on the "Kreditkartenabrechnung" page.

            // The CSV file contains information that can be used to initialize
            //  the balance but must be encoded the following way:
            //
            //  ; Saldo:; 3.567,89 EUR             ; oder ; Saldo:; EUR
            //  ; Datum:; 4.  Juli 2013             ;        ; Datum:; Label

            // Read header lines:
            ScraperResult aResult = ScraperResult.Failure;
            // Reads until the "Belegdatum" title row; Saldo and Datum lines before it set the
            // starting balance.
            while (!aResult.IsSuccess)
            {
                // Read the next line:
                CsvValues aCsvValues = aCsvFile.ReadLine();
                if (aCsvValues == null)
                {
                    // This shouldn't happen:
                    return new ScraperResult(
                        ScraperResultCode.InvalidCsvData,
                        Txt.Get("ScraperCsvMilesMore_NoData")
                        );
                }

                // Parse field:
                string sName = ScraperUtil.Trim(aCsvValues[0]);
                string sValue = ScraperUtil.Trim(aCsvValues[1]);
                if (sName == "Saldo:")
                    m_nBalanceValue = ScraperUtil.ParseValue(sValue);
                else if (sName == "Datum:")
                    m_tBalanceDate = ScraperUtil.ParseDate(sValue, "DMY");

                // Continue until header found:
                else if (sName == "Belegdatum")
                {
                    aCsvFile.SetHeader(aCsvValues);
                    aResult = ScraperResult.Success;
                }
            }

            // Done:
            return aResult;
        }
        protected override ScraperResult ReadCsvValues(SepaStatement aStmt, CsvValues aCsv)
        {
            // Extract fields:
            string sDateA = ScraperUtil.Trim(aCsv["Belegdatum"]);
            string sDateB = ScraperUtil.Trim(aCsv["Wertstellung"]);
            string sDescription = ScraperUtil.Trim(aCsv["Beschreibung"]);
            string sAmount = ScraperUtil.Trim(aCsv["Betrag (EUR)"]);
            string sForeignAmount = ScraperUtil.Trim(
                aCsv["Ursprünglicher Betrag"]
                );
            if (String.IsNullOrEmpty(sDateB) || String.IsNullOrEmpty(sDateA)
                || String.IsNullOrEmpty(sAmount))
            {
                return ScraperResult.Success;
            }
            // Balancing and carried-over rows are skipped so they do not show up as transactions.
            if (sDescription == "Ausgleichsbuchung")
            {
                return ScraperResult.Success;
            }
            if (sDescription == "Saldovortrag")
            {
                return ScraperResult.Success;
            }

            // Parse fields:
            SepaTransactionDetails aTxDtls
                = new SepaTransactionDetails();
            SepaStatementEntry aStmtEntry
                = SepaStatementEntry.CreateEntry(aTxDtls);
            decimal nTransactionValue = ScraperUtil.ParseValue(sAmount);
            aStmtEntry.Amount.SetValue(nTransactionValue);
            aStmtEntry.Amount.Currency = "EUR";

            string sDetails = null;
            // Is booking date absent/pending?
            if (sDateB != "vorgemerkt" && sDateA != "vorgemerkt")
            {
                DateTime aDateB = ScraperUtil.ParseDate(sDateB, "DMY");
                DateTime aDateA = ScraperUtil.ParseDate(sDateA, "DMY");
                aStmtEntry.StatusCode = SepaStatementEntryStatus.Booked;
                aStmtEntry.BookingDate = aDateB;
                aStmtEntry.ValueDate = aDateB;
                aTxDtls.TransactionDateTime = aDateA;
            }
            else
            {
                // This balance is for all entries of all types,
                //  so the pending amount can be subtracted here:
                m_nBalanceValue -= nTransactionValue;
                // Mark pending transactions:
                aStmtEntry.StatusCode = SepaStatementEntryStatus.AccountOwnerPending;
            }

            // The party name is cut to 70 characters, and the sign decides whether it is the
            // creditor or the debtor.
            sDetails = ScraperUtil.Trim(sDescription, 70);
            // Transaktion ist "negativ" Umsatz also Zahlung an ...?...
            if (nTransactionValue < 0)
            {
                aTxDtls.Creditor.Name = sDetails;
            }
            // Transaktion ist "positiv" Umsatz u.a. eigene Eingang (Überweisung)...
            else
            {
                aTxDtls.Debtor.Name = sDetails;

            }
            // evtl. original Betrag abgespaltet?...
            if (!string.IsNullOrEmpty(sForeignAmount))
            {
                // The foreign amount text is kept as remittance info, not parsed into an amount.
                aTxDtls.RemittanceInformation = ScraperUtil.Trim(
                    sForeignAmount, 140
                    );
            }

            // Merge this statement line:
            aStmt.Entries.InsertEntry(aStmtEntry, /*merge*/false);

            // Done:
            return ScraperResult.Success;
        }
        protected override ScraperResult ReadCsvFinish(SepaStatement aStmt)
        {
            // Add balance header balance:
            if (m_tBalanceDate != DateTime.MinValue)
            {
                SepaBalance aBalance = new SepaBalance(
                    m_nBalanceValue, "EUR", m_tBalanceDate, SepaBalanceType.ClosingAvailable);
                aStmt.Balances.Add(aBalance);
            }

            // Done:
            return ScraperResult.Success;
        }
        #endregion
    }
}
