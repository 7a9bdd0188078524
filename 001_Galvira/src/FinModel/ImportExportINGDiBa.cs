/*
 * Imports ING DiBa account statement CSV files; no export is offered. BeginReadStmtCsv walks the
 * preamble rows until it reaches the column header row. Along the way it picks up the account
 * balance, its currency and the period end date, and stores them as a closing balance in
 * m_aBalance. CsvToStmtEntry then turns each data row, read by fixed column position, into a
 * statement entry. GetFinalClosingBalance hands back the balance gathered from the preamble, so it
 * only has a value after the header has been read.
 */
using System;
using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Import/Export for Giro-CSV.
    /// </summary>
    public class ImportExportINGDiBa: ImportExportCsv
    {
        /// <summary>
        /// ING DiBa Statement CSV Parameters 
        /// </summary>
        public ImportExportINGDiBa()
        {
            Supports = ImportExportSupports.ImportStmt;
            FilterName = "ING DiBa Umsatzdaten CSV";
        }
        
        protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
        {
            // Reset so that a balance from an earlier import does not carry over into this one.
            m_aBalance = null;
            
            string sAmount = null;
            string sCurrency = null;
            string sDate = null;
            
            bool bHeader = true;
            // The method returns false if the file ends before a row whose first cell is
            // "Buchung", so a file without that header row is rejected.
            while (bHeader)
            {
                CsvValues aRow = aCsvFile.ReadLine();
                if (aRow == null)
                    return false;
                
                string sKey = Model.Trim(aRow[0]);
				
				switch (sKey)
				{
				case "Kontosaldo":
                    sAmount = Model.Trim(aRow[1]);
                    sCurrency = Model.Trim(aRow[2]);
					break;
				case "Buchung": 
                    // Header found
                    aCsvFile.SetHeader(aRow);
                    bHeader = false;
					break;
				default:
					// Look for the date period "Zeitraum:    01.08.2012-29.08.2012"
					if (sKey != null && sKey.StartsWith("Zeitraum:") && sKey.Length >= 10) 
                    {
						// The period cell holds a start-end date range, so its last ten characters
						// are the end date in dd.mm.yyyy form, and that date becomes the balance
						// date.
						sDate = sKey.Substring(sKey.Length-10);
					}
					break;
					
				}
            }
            
            // The balance is only built when the balance row and a period row were both found;
            // otherwise m_aBalance stays null.
            if (sAmount != null && sCurrency != null && sDate != null) {
	        	decimal nClosingBalValue = ParseValue(sAmount, false);
	            SwiftDate dClosingBalDate = ParseDate(sDate, "DMY");
				m_aBalance = new SwiftBalance(nClosingBalValue, sCurrency, dClosingBalDate);            	
			}
			
            return true;
        }

        protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
        {
            string sBookingDate = aCsv[0];
            string sValueDate = aCsv[1];
            // Columns are read by position: 0 booking date, 1 value date, 2 payee, 3 entry text, 4
            // purpose, 5 amount, 6 currency. Rows missing a date or the currency get Continue, not
            // Error.
            string sCurrency = Model.Trim(aCsv[6]);
            
            // ING DiBa Giro-CSV files have a lot of garbage 
            // check if line is valid...
            if (string.IsNullOrEmpty(sBookingDate)
                || string.IsNullOrEmpty(sValueDate)
                || string.IsNullOrEmpty(sCurrency))
                return ImportExportErrorCode.Continue;
            
            SwiftDate dEntryDate = ParseDate(aCsv[0], "DMY");
            SwiftDate dValueDate = ParseDate(aCsv[1], "DMY");

            string sPayee = Model.Trim(aCsv[2]);
            string sEntryText = Model.Trim(aCsv[3]);
            string sPaymtPurpose = Model.Trim(aCsv[4]);
            
            // Dates that parse to NullDate make the row an Error, unlike the empty-cell case
            // above.
            if (dEntryDate == SwiftDate.NullDate
                || dValueDate == SwiftDate.NullDate)
                return ImportExportErrorCode.Error;
            
            aStmtEntry.EntryDate = dEntryDate;
            aStmtEntry.ValueDate = dValueDate;
            
            aStmtEntry.PayeePayerName = sPayee;
            aStmtEntry.EntryText = sEntryText;
            SwiftTextLines aPaymtPurpose = new SwiftTextLines();
            aPaymtPurpose.AddLine(sPaymtPurpose, int.MaxValue, true);
            aStmtEntry.PaymtPurpose = aPaymtPurpose;
            
            string sAmount = aCsv[5];
            if (string.IsNullOrEmpty(sAmount))
                return ImportExportErrorCode.Error;
            
            // The sign carries the direction: a parsed value of -12.50 gives Amount 12.50 with
            // Debit true, and 12.50 gives Debit false.
            decimal nValue = ParseValue(sAmount, false);
            
            aStmtEntry.Amount = Math.Abs(nValue);
            aStmtEntry.Debit = (nValue < 0);
            
            aStmtEntry.CurrencyCode = sCurrency;

            return ImportExportErrorCode.OK;
        }
        
        /// <summary>
        /// Ignore the opening balance.
        /// </summary>
        protected override SwiftBalance GetFinalClosingBalance()
        {
            // Returns the balance read from the preamble, or null when that preamble was
            // incomplete.
            return m_aBalance;
        }

        SwiftBalance m_aBalance;
    }
}
