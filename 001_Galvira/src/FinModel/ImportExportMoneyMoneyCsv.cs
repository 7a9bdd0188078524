/*
 * Imports and exports MoneyMoney CSV statements in UTF-8. For export, BeginWriteStmtCsv writes a
 * header of nine German column names and StmtEntryToCsv writes one row per entry. Import reads the
 * same column names by name, so an exported file can be read back in. Categories are translated
 * between the two notations: MoneyMoney separates levels with a backslash, and this model uses a
 * colon.
 */
using System;
using System.Text;
using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Import/Export for MoneyMoney CSV.
    /// </summary>
    public class ImportExportMoneyMoneyCsv: ImportExportCsv
    {
        /// <summary>
        /// Level separator in MoneyMoney category paths; it is swapped with ':' in both
        /// conversions.
        /// </summary>
        private const char MoneyMoneyCategorySeparatorChar = '\\';
        private const char MoneyMoneyEscapeChar = '"';
        
        private enum CsvStmtIndex
        {
            EntryDate = 0,
            ValueDate = 1,
            Category = 2,
            PayeeName = 3,
            Purpose = 4,
            PayeeAcctNo = 5,
            PayeeBankCode = 6,
            Value = 7,
            Currency = 8,
            _NumValues = 9
        }
        
        public ImportExportMoneyMoneyCsv()
        {
            Supports = ImportExportSupports.ImportStmt | ImportExportSupports.ExportStmt;
            FilterName = "MoneyMoney CSV";
        }
 
        /// <summary>
        /// MoneyMoney uses UTF-8.
        /// </summary>
        protected override CsvFile CreateStmtCsv()
        {
            var aCsvFile = new CsvFile();
            aCsvFile.Encoding = Encoding.UTF8;
            return aCsvFile;
        }
 
        /// <summary>
        /// Write the MoneyMoney statement header.
        /// </summary>
        protected override void BeginWriteStmtCsv(CsvFile aCsvFile, SwiftBalance aOpeningBalance)
        {
			// Header cells are placed by CsvStmtIndex so they line up with the values
			// StmtEntryToCsv writes.
			CsvValues aHeader = aCsvFile.CreateValues((int)CsvStmtIndex._NumValues);
			aHeader[(int)CsvStmtIndex.EntryDate] = "Datum";
			aHeader[(int)CsvStmtIndex.ValueDate] = "Wertstellung";
			aHeader[(int)CsvStmtIndex.Category] = "Kategorie";
			aHeader[(int)CsvStmtIndex.PayeeName] = "Name";
			aHeader[(int)CsvStmtIndex.Purpose] = "Verwendungszweck";
			aHeader[(int)CsvStmtIndex.PayeeAcctNo] = "Konto";
			aHeader[(int)CsvStmtIndex.PayeeBankCode] = "Bank";
			aHeader[(int)CsvStmtIndex.Value] = "Betrag";
			aHeader[(int)CsvStmtIndex.Currency] = "Währung";
			aCsvFile.WriteHeader(aHeader);
        }

        /// <summary>
        /// Convert a single line of the CSV-file into a statement entry line.
        /// </summary>
        /// <param name="aCsv">CSV values of the line.</param>
        /// <param name="aStmtEntry">Destination to store the data in.</param>
        /// <returns>Error code (OK, Continue, Error).</returns>
        protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
        {
            string sDate = Model.Trim(aCsv["Datum"]);
            string sAmount = Model.Trim(aCsv["Betrag"]);
            
            // Date and amount are required; a missing value date falls back to the entry date.
            if (sDate == null || sAmount == null)
                return ImportExportErrorCode.Error;

            string sValueDate = Model.Trim(aCsv["Wertstellung"]);
            string sCurrency = Model.Trim(aCsv["Währung"]);

            SwiftDate dEntryDate = ParseDate(sDate, "DMY");
            SwiftDate dValueDate = sValueDate != null ? ParseDate(sValueDate, "DMY") : dEntryDate;

            aStmtEntry.EntryDate = dEntryDate;
            aStmtEntry.ValueDate = dValueDate;
            aStmtEntry.CurrencyCode = sCurrency;

            decimal decAmount = ParseValue(sAmount, false);
            // Negative amounts are debits: -25.00 gives Amount 25.00 with Debit true.
            if (decAmount < 0)
            {
                aStmtEntry.Amount = -decAmount;
                aStmtEntry.Debit = true;
            }
            else
            {
                aStmtEntry.Amount = decAmount;
                aStmtEntry.Debit = false;
            }
            
            string sPayeeName = Model.Trim(aCsv["Name"]);
            aStmtEntry.PayeePayerName = sPayeeName;

            string sBankCode = Model.Trim(aCsv["Bank"]);
            aStmtEntry.PayeePayerBankCode = sBankCode;

            string sAcctNo = Model.Trim(aCsv["Konto"]);
            aStmtEntry.PayeePayerAcctNo = sAcctNo;
 
            string sCategory = Model.Trim(aCsv["Kategorie"]);
            // Imported categories are stored in UserCategory.
            sCategory = GalviraCategoryFromMoneyMoneyCategory(sCategory);
            aStmtEntry.UserCategory = sCategory;
            
            string sPurpose = Model.Trim(aCsv["Verwendungszweck"]);
            aStmtEntry.PaymtPurpose = new SwiftTextLines(sPurpose);
            
            return ImportExportErrorCode.OK;
        }

        /// <summary>
        /// Get a MoneyMoney form of the entry.
        /// </summary>
        protected override bool StmtEntryToCsv(AcctStmtEntry aStmtEntry, CsvValues aCsv)
        {
            // Dates are written as dd.MM.yyyy, the same day-month-year order that import parses.
            aCsv[(int)CsvStmtIndex.EntryDate] = aStmtEntry.EntryDate.ToDateTime().ToString("dd.MM.yyyy");
            aCsv[(int)CsvStmtIndex.ValueDate] = aStmtEntry.ValueDate.ToDateTime().ToString("dd.MM.yyyy");

            // Export takes AutoCategory, while import fills UserCategory.
            string sCategory = MoneyMoneyCategoryFromGalviraCategory(aStmtEntry.AutoCategory);
            aCsv[(int)CsvStmtIndex.Category] = sCategory;

            aCsv[(int)CsvStmtIndex.PayeeName] = aStmtEntry.PayeePayerName;

            // Purpose lines are joined with no separator into a single cell.
            string sPurpose = aStmtEntry.PaymtPurpose.Join("");
            aCsv[(int)CsvStmtIndex.Purpose] = sPurpose;

            aCsv[(int)CsvStmtIndex.PayeeAcctNo] = aStmtEntry.PayeePayerAcctNo;
            aCsv[(int)CsvStmtIndex.PayeeBankCode] = aStmtEntry.PayeePayerBankCode;

            // The signed DecValue is written with ',' as the decimal separator and 2 decimals; on
            // import, that sign becomes Debit again.
            aCsv[(int)CsvStmtIndex.Value] = SwiftAmt.Format(aStmtEntry.DecValue, ',', 2);
			aCsv[(int)CsvStmtIndex.Currency] = aStmtEntry.CurrencyCode;
			
            return true;
        }

        private static string GalviraCategoryFromMoneyMoneyCategory(string sCategory)
        {
            // Example: "Auto\Tank:Diesel" becomes "Auto:Tank Diesel". A colon inside a name turns
            // into a space so it is not read as a level separator.
            if (!string.IsNullOrEmpty(sCategory))
            {
                // convert ':' into ' ' and '\' into ':'
                sCategory = sCategory.Replace(':', ' ');
                // Two backslashes in a row first become "::" and then ":?:", so an empty level
                // gets a placeholder name.
                sCategory = sCategory.Replace(MoneyMoneyCategorySeparatorChar, ':');
                // convert '::' into ':?:'
                sCategory = sCategory.Replace(new string(':', 2), ":?:");
            }
            return sCategory;
        }
        
        private static string MoneyMoneyCategoryFromGalviraCategory(string sCategory)
        {
            // Reverse mapping: backslashes inside names become spaces, then ':' becomes '\', so
            // "Auto:Tank" is written as "Auto\Tank". A null or empty category is returned
            // unchanged.
            if (!string.IsNullOrEmpty(sCategory))
            {
                sCategory = sCategory.Replace(MoneyMoneyCategorySeparatorChar, ' ');
                sCategory = sCategory.Replace(':', MoneyMoneyCategorySeparatorChar);
            }
            return sCategory;
        }
    }
}
