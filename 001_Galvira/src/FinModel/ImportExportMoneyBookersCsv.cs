/*
 * Imports MoneyBookers CSV statements, which are comma-separated with double-quoted fields.
 * BeginReadStmtCsv accepts the file only when the first header column is "ID". CsvToStmtEntry then
 * reads cells by the fixed positions in CsvStmtIndex. Each row that has a balance replaces
 * m_aBalance, so GetFinalClosingBalance returns the EUR balance of the last such row.
 */
using System;
using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Import/Export for MoneyBookers-CSV.
    /// </summary>
    public class ImportExportMoneyBookersCsv: ImportExportCsv
    {
        /// <summary>
        /// MoneyBookers Statement CSV indexes.
        /// </summary>
        private enum CsvStmtIndex
        {
            BankID = 0,
            EntryDate = 1,
            EntryText = 2,
            Purpose1 = 3,
            ValueOut = 4,
            ValueIn = 5,
            Status = 6,
            Balance = 7,
            Ref = 8,
            ValueSend = 9,
            CurrencySend = 10,
            Purpose2 = 11,
            IDTrans = 12,
            /// <summary>
            /// Number of columns, one past the last index.
            /// </summary>
            _NumValues = 13
        }
        
        public ImportExportMoneyBookersCsv()
        {
            Supports = ImportExportSupports.ImportStmt;
            FilterName = "MoneyBookers CSV";
        }

        /// <summary>
        /// Create a CSV file object.
        /// </summary>
        protected override CsvFile CreateStmtCsv()
        {
            return new CsvFile(',', '"');
        }
        
        protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
        {
            m_aBalance = null;
            aCsvFile.ReadHeader();
            // IndexOf must return exactly 0, so a file with "ID" in another column, or with no
            // "ID" column, is rejected.
            if (aCsvFile.IndexOf("ID") != 0)
                return false;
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
            string sDate = Model.Trim(aCsv[(int)CsvStmtIndex.EntryDate]);
            string sText = Model.Trim(aCsv[(int)CsvStmtIndex.EntryText]);
            string sDebitAmount = Model.Trim(aCsv[(int)CsvStmtIndex.ValueOut]);
            string sCreditAmount = Model.Trim(aCsv[(int)CsvStmtIndex.ValueIn]);
            string sBalance = Model.Trim(aCsv[(int)CsvStmtIndex.Balance]);
            
            if (sDate == null)
                return ImportExportErrorCode.Error;
            
            decimal nDebitAmount = ParseValue(sDebitAmount, true);
            decimal nCreditAmount = ParseValue(sCreditAmount, true);
            
            // A row with both an outgoing and an incoming amount is an Error, because one entry
            // holds only one direction.
            if (nCreditAmount != 0 && nDebitAmount != 0)
                return ImportExportErrorCode.Error;

            // Dates go through DateTime.Parse with the current culture instead of ParseDate, so an
            // unreadable date throws an exception rather than returning an error code.
            SwiftDate dDate = new SwiftDate(DateTime.Parse(sDate));
            
            // Overwritten on every row that has a balance, so the last one is kept.
            if (sBalance != null)
                m_aBalance = new SwiftBalance(ParseValue(sBalance, true), "EUR", dDate);
            
            aStmtEntry.EntryText = sText;
            aStmtEntry.EntryDate = dDate;
            aStmtEntry.ValueDate = dDate;

            // The outgoing amount takes precedence: a nonzero ValueOut makes a debit, and
            // otherwise ValueIn is booked as a credit, even when both are 0.
            if (nDebitAmount != 0)
            {
                aStmtEntry.Amount = nDebitAmount;
                aStmtEntry.Debit = true;
            }
            else
            {
                aStmtEntry.Amount = nCreditAmount;
                aStmtEntry.Debit = false;
            }

            aStmtEntry.CurrencyCode = "EUR";
            
            string sPaymtPurpose = Model.Trim(aCsv[(int)CsvStmtIndex.Purpose1]);
            
            if (sPaymtPurpose != null)
                aStmtEntry.PaymtPurpose = new SwiftTextLines(sPaymtPurpose);
            
            // The second purpose is appended as an extra line after the first.
            string sAdditionalPurpose = Model.Trim(aCsv[(int)CsvStmtIndex.Purpose2]);
            
            if (sAdditionalPurpose != null)
                aStmtEntry.PaymtPurpose.AddLine(sAdditionalPurpose);

            // The "ID" column, at position 0, becomes the bank reference.
            string sBankRef = Model.Trim(aCsv["ID"]);
			if (sBankRef != null)
				aStmtEntry.BankRef = sBankRef;
            
            return ImportExportErrorCode.OK;
        }
        
        protected override SwiftBalance GetFinalClosingBalance()
        {
            return m_aBalance;
        }
        
        SwiftBalance m_aBalance;
    }
}
