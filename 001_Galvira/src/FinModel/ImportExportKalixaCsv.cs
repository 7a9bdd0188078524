using System;
using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Import/Export for Kalixa-CSV.
    /// 
    /// This prepaid MasterCard company provides statements in the "Kontoumsätze"
    /// section of the web user interface.
    /// Since they don't provide statements in MT940 format (yet), we have to
    /// implement this kludge.
    /// </summary>
    public class ImportExportKalixaCsv: ImportExportCsv
    {
        /// <summary>
        /// Kalixa Statement CSV indexes.
        /// </summary>
        private enum CsvStmtIndex
        {
            EntryDate = 0,
            Typ = 1,
            Details = 2,
            ValueIn = 3,
            ValueOut = 4,
            Balance = 5,
            _NumValues = 6
        }
        
        public ImportExportKalixaCsv()
        {
            Supports = ImportExportSupports.ImportStmt;
            FilterName = "Kalixa CSV";
        }
        
        /// <summary>
        /// Requires the date column and the three euro-denominated columns (paid in, paid out,
        /// balance), otherwise the file is rejected.
        /// </summary>
        protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
        {
            m_aBalance = null;
            aCsvFile.ReadHeader();
            if (
                (aCsvFile.IndexOf("Datum") < 0)
                || (aCsvFile.IndexOf("Eingezahlt (€)") < 0)
                || (aCsvFile.IndexOf("Ausgezahlt (€)") < 0)
                || (aCsvFile.IndexOf("Kontostand (€)") < 0)
                )
                return false;
            return true;
        }

        /// <summary>
        /// Convert a single line of the CSV-file into a statement entry.
        /// </summary>
        /// <param name="aCsv">CSV values of the line.</param>
        /// <param name="aStmtEntry">Destination</param>
        /// <returns>Error code (OK, Continue, Error).</returns>
        protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
        {
            string sDate = Model.Trim(aCsv["Datum"]);
            string sText = Model.Trim(aCsv["Typ"]);
            // The variable names are swapped relative to the column meaning: "Eingezahlt" feeds
            // sDebitAmount but is booked as a credit (Debit = false), and "Ausgezahlt" is booked
            // as a debit.
            string sDebitAmount = Model.Trim(aCsv["Eingezahlt (€)"]);
            string sCreditAmount = Model.Trim(aCsv["Ausgezahlt (€)"]);
            string sBalance = Model.Trim(aCsv["Kontostand (€)"]);
            
            if (sDate == null)
                return ImportExportErrorCode.Error;
            
            decimal nDebitAmount = ParseValue(sDebitAmount, false);
            decimal nCreditAmount = ParseValue(sCreditAmount, false);

            // A row with amounts in both columns is an Error, because the booking direction would
            // be ambiguous.
            if (nDebitAmount != 0 && nCreditAmount != 0)
                return ImportExportErrorCode.Error;

            SwiftDate dDate = ParseDate(sDate, "DMY");
            
            // Only the balance of the first data row is kept, so the first row is taken as the
            // final closing balance.
            if (m_aBalance == null)
                m_aBalance = new SwiftBalance(ParseValue(sBalance, false), "EUR", dDate);
            
            aStmtEntry.EntryText = sText;
            aStmtEntry.EntryDate = dDate;
            aStmtEntry.ValueDate = dDate;

            if (nCreditAmount != 0)
            {
                aStmtEntry.Amount = nCreditAmount;
                aStmtEntry.Debit = true;
            }
            else
            {
                aStmtEntry.Amount = nDebitAmount;
                aStmtEntry.Debit = false;
            }

            // Currency is fixed to EUR because the required columns are euro columns.
            aStmtEntry.CurrencyCode = "EUR";
            
            string sDetails = Model.Trim(aCsv["Details"]);
            
            if (sDetails != null)
                aStmtEntry.PaymtPurpose = new SwiftTextLines(sDetails);
            
            return ImportExportErrorCode.OK;
        }
        
        protected override SwiftBalance GetFinalClosingBalance()
        {
            return m_aBalance;
        }
        
        SwiftBalance m_aBalance;
    }
}
