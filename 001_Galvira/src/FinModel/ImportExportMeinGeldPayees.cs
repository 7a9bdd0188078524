/*
 * Imports payee records from WISO Mein Geld address CSV files, which must have a "Bezeichnung"
 * column; each row becomes a payee with a name, account number and bank code.
 */
using System;
using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Import/Export von Adress-CSV-Dateien aus der Wiso Mein Geld-Software.
    /// </summary>
    public class ImportExportMeinGeldPayees: ImportExportCsv
    {
        public ImportExportMeinGeldPayees()
        {
            Supports = ImportExportSupports.ImportPayees;
            FilterName = "WISO Mein Geld CSV";
        }
        
        protected override bool BeginReadPayeeCsv(CsvFile aCsvFile)
        {
            aCsvFile.ReadHeader();
            if (aCsvFile.IndexOf("Bezeichnung") < 0)
                return false;
            return true;
        }
        
        protected override ImportExportErrorCode CsvToPayee(CsvValues aCsv, Payee aPayee)
        {
            // A row without a name is an Error. Line breaks in the name become spaces, and the
            // name is cut to 54 characters.
            string sName = aCsv["Bezeichnung"];
            if (string.IsNullOrEmpty(sName))
                return ImportExportErrorCode.Error;
            sName = sName.Replace("\r\n", " ");
            if (sName.Length > 54)
                sName = sName.Substring(0, 54);

            // Only the first bank code and account number columns are read.
            string sBankCode = aCsv["BLZ 1"];
            string sAcctNo = aCsv["Kontonummer 1"];
            
            aPayee.Name = sName;
            aPayee.AcctNo = sAcctNo;
            aPayee.BankCode = sBankCode;
            // Called last, once the name, account number and bank code are all assigned.
            aPayee.SepaConvert();

            return ImportExportErrorCode.OK;
        }
    }
}
