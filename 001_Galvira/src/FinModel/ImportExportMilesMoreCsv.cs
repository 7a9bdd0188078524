/*
 * Imports Miles & More credit card CSV statements. BeginReadStmtCsv skips preamble rows until one
 * starts with "Rechnung" and makes that row the header, so CsvToStmtEntry can then read cells by
 * column name. Each entry's amount is the row's settled amount plus any foreign transaction fee.
 * The direction comes from an S/H marker in the unnamed column that follows the settled amount.
 */
using System;
using System.IO;
using Galvira.Csv;
using Galvira.Util;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Import/Export for Credit Card CSV.
    /// </summary>
    public class ImportExportMilesMoreCsv: ImportExportCsv
    {
        public ImportExportMilesMoreCsv()
        {
            Supports = ImportExportSupports.ImportStmt;
            FilterName = "Miles & More CSV";
        }
        
        protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
        {
            bool bFound = false;
            // Returns false when there is no "Rechnung" row, which rejects the file.
            while (!bFound)
            {
                CsvValues aRow = aCsvFile.ReadLine();
                if (aRow == null)
                    break;
                string sKey = Model.Trim(aRow[0]);
                if (sKey == "Rechnung")
                {
                    aCsvFile.SetHeader(aRow);
                    bFound = true;
                    break;
                }
            }
            
            return bFound;
        }
        
        protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
        {
            string sEntryDate = Model.Trim(aCsv["Buch.Datum"]);
            string sValueDate = Model.Trim(aCsv["Kaufdatum"]);
            string sCurrency = Model.Trim(aCsv["Abr-Währung"]);
            string sDebitCredit = Model.Trim(aCsv["Abgerechnet"]);
            // The debit/credit marker has no header of its own; it sits in the column right after
            // "Abgerechnet".
            string sDebitCredit2 = Model.Trim(aCsv[aCsv.File.IndexOf("Abgerechnet")+1]);

            // check if line is valid...
            if (string.IsNullOrEmpty(sEntryDate)
                || string.IsNullOrEmpty(sValueDate)
                || string.IsNullOrEmpty(sDebitCredit))
                return ImportExportErrorCode.Continue;

            // Rows with missing dates or amount get Continue first. After that, only S (debit) and
            // H (credit) are accepted, and any other marker is an Error.
            if (sDebitCredit2 != "S" && sDebitCredit2 != "H")
                return ImportExportErrorCode.Error;

            SwiftDate dEntryDate = ParseDate(sEntryDate, "DMY");
            SwiftDate dValueDate = ParseDate(sValueDate, "DMY");
            
            aStmtEntry.EntryDate = dEntryDate;
            aStmtEntry.ValueDate = dValueDate;
            
            string sFCurrency = Model.Trim(aCsv["Abr-Währung"]);
            string sFFee = Model.Trim(aCsv["Auslandseinsatzentgelt Wert"]);
            decimal decFFee = 0;
            // The fee is only read when both its currency and its value are present; otherwise it
            // stays 0.
            if (!string.IsNullOrEmpty(sFCurrency) && !string.IsNullOrEmpty(sFFee))
            {
                decFFee = ParseValue(sFFee, false);
            }
            
            decimal decAmount = ParseValue(sDebitCredit, false);
            
            // Example: a settled amount of 10.00 with a fee of 0.17 is booked as 10.17.
            aStmtEntry.Amount = decAmount + decFFee;
            aStmtEntry.Debit = (sDebitCredit2 == "S");
            aStmtEntry.CurrencyCode = sCurrency;

            string sPayee = Model.Trim(aCsv["Umsatzbeschreibung"]);
            
            aStmtEntry.PayeePayerName = sPayee;

            SwiftTextLines aPaymtPurpose = new SwiftTextLines();
            
			// Purpose lines are added in order: the text in the column after the description, then
			// the original purchase amount, then the fee.
			string sCategory = Model.Trim(aCsv[aCsv.File.IndexOf("Umsatzbeschreibung")+1]);
            if (!string.IsNullOrEmpty(sCategory))
				aPaymtPurpose.AddLine(sCategory);
      
            string sOriginalCurrency = Model.Trim(aCsv["VK-Währung"]);
            string sOriginalAmount = Model.Trim(aCsv["VK-Betrag"]);
            string sOriginalCredit2 = Model.Trim(aCsv[aCsv.File.IndexOf("VK-Betrag")+1]);

            if (!string.IsNullOrEmpty(sOriginalCurrency) && !string.IsNullOrEmpty(sOriginalAmount)) {
            	decimal decOrigAmount = ParseValue(sOriginalAmount, false);
            	// The purchase amount line is only added when the original amount or its S/H
            	// marker differs from the settled one.
            	if ((decAmount != decOrigAmount) || (sDebitCredit2 != sOriginalCredit2))
            		aPaymtPurpose.AddLine(Txt.Format("ImportExportMilesMoreCsv_PurchaseAmount", sOriginalCurrency, decOrigAmount));
            }
            
            if (decFFee > 0)
				aPaymtPurpose.AddLine(Txt.Format("ImportExportMilesMoreCsv_ForeignFeeAmount", sFCurrency, decFFee));

			aStmtEntry.PaymtPurpose = aPaymtPurpose;

			return ImportExportErrorCode.OK;
        }
    }
}
