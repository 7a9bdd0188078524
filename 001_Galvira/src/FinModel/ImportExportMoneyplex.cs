/*
 * Imports Moneyplex CSV statements. Any file is accepted, since BeginReadStmtCsv does no header
 * check, and CsvToStmtEntry reads each row by fixed column position.
 */
using System;
using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Import/Export for Moneyplex-CSV.
    /// </summary>
    public class ImportExportMoneyplex: ImportExportCsv
    {
        public ImportExportMoneyplex()
        {
            Supports = ImportExportSupports.ImportStmt;
            FilterName = "Moneyplex CSV";
        }
        
        protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
        {
            return true;
        }

        /// <summary>
        /// Convert a single line of the CSV-file into a statement entry line.
        /// </summary>
        /// <param name="aCsv">CSV values of the line.</param>
        /// <param name="aStmtEntry">Destination to store the data in.</param>
        /// <returns>Error code (OK, Continue, Error).</returns>
        protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
        {
            // Positions: 0 date, 1 purpose, 2 amount, 3 category, 4 payee, 5 account number, 6
            // bank code.
            string sDate = Model.Trim(aCsv[0]);
            string sPurpose = Model.Trim(aCsv[1]);
            string sAmount = Model.Trim(aCsv[2]);
            string sCategory = Model.Trim(aCsv[3]);
            string sPayee = Model.Trim(aCsv[4]);
            string sAcctNo = Model.Trim(aCsv[5]);
            string sBankCode = Model.Trim(aCsv[6]);
            
            // Only date and amount are required; the other fields may be null.
            if (sDate == null || sAmount == null)
                return ImportExportErrorCode.Error;
            
            SwiftDate dDate = ParseDate(sDate, "DMY");
            decimal nValue = ParseValue(sAmount, false);
            
            aStmtEntry.EntryDate = dDate;
            // The single date column serves as both the entry date and the value date.
            aStmtEntry.ValueDate = dDate;
            
            // A negative amount is a debit, booked as its absolute value.
            if (nValue < 0)
            {
                aStmtEntry.Amount = -nValue;
                aStmtEntry.Debit = true;
            }
            else
            {
                aStmtEntry.Amount = nValue;
                aStmtEntry.Debit = false;
            }

            // Without purpose text, PaymtPurpose is left untouched.
            if (sPurpose != null)
                aStmtEntry.PaymtPurpose = new SwiftTextLines(sPurpose);

            aStmtEntry.UserCategory = sCategory;

            aStmtEntry.PayeePayerName = sPayee;
            aStmtEntry.PayeePayerAcctNo = sAcctNo;
            aStmtEntry.PayeePayerBankCode = sBankCode;

            return ImportExportErrorCode.OK;
        }
    }
}
