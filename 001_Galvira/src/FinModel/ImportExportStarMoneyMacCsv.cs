using System;
using System.IO;
using System.Text;
using Galvira.Csv;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
   /// <summary>
   /// Import / export StarMoney (Mac) CSV References.
   /// </summary>
   public class ImportExportStarMoneyMacCsv : ImportExportCsv
   {
      private SwiftBalance m_aBalance = null;

      /// <summary>
      /// Contructs a new ImportExportStarMoneyMacCsv.
      /// </summary>
      public ImportExportStarMoneyMacCsv()
      {
         // This format only imports statements; nothing is written.
         Supports = ImportExportSupports.ImportStmt;

         FilterName = "StarMoney CSV (Mac)";
         FilterSuffix = "txt";
      }

      /// <summary>
      /// Begins reading statements from a CsvFile.
      /// </summary>
      /// <param name="aCsvFile">The CsvFile from which to read.</param>
      /// <returns>true, if successful.</returns>
      protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
      {
         // Invalidate balance.
         m_aBalance = null;

         // Load CSV column names.
         aCsvFile.ReadHeader();

         // Check if it has the fields we expect.
         if (aCsvFile.IndexOf("Betrag") < 0 ||
             aCsvFile.IndexOf("Buchungsdatum") < 0)
         {
            return false;
         }

         return true;
      }

      /// <summary>
      /// Creates a CsvFile object for statements.
      /// </summary>
      /// <returns>The CsvFile object.</returns>
      protected override CsvFile CreateStmtCsv()
      {
         CsvFile aCsvFile = new CsvFile();
         // The file is read as UTF-8, which the umlauts in the header names need.
         aCsvFile.Encoding = Encoding.UTF8;

         return aCsvFile;
      }

      /// <summary>
      /// Converts a CsvValues to a statment entry.
      /// </summary>
      /// <param name="aCsv">The CsvValues object.</param>
      /// <param name="aStmtEntry">The statement entry.</param>
      /// <returns>The error code, or OK.</returns>
      protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv,
                                                              AcctStmtEntry aStmtEntry)
      {
         string sEntryDate = Model.Trim(aCsv["Buchungsdatum"]);
         string sAmount = Model.Trim(aCsv["Betrag"]);

         if (sEntryDate == null ||
             sAmount == null)
         {
            return ImportExportErrorCode.Error;
         }

         // Dates here are year-month-day, unlike the day-month-year of the desktop format.
         SwiftDate aEntryDate = ParseDate(sEntryDate, "YMD");
         decimal   dValue = _ParseValue(sAmount);

         // Also update m_aBalance?
         string sBalance = Model.Trim(aCsv["Laufender Saldo"]);
         string sCurrency = Model.Trim(aCsv["Währung"]);

         if (sBalance != null &&
             sCurrency != null)
         {
            m_aBalance = new SwiftBalance();
            m_aBalance.DecValue = _ParseValue(sBalance);
            m_aBalance.Currency = sCurrency;
            m_aBalance.Date = aEntryDate;
         }

         string sValueDate = Model.Trim(aCsv["Wertstellungsdatum"]);
         SwiftDate aValueDate = (sValueDate != null) ? ParseDate(sValueDate, "YMD") : aEntryDate;

         string sCategory = Model.Trim(aCsv["Kategorie"]);
         string sSubCategory = Model.Trim(aCsv["Unterkategorie"]);

         if (sCategory != null &&
             sSubCategory != null)
         {
            sCategory = sCategory + ":" + sSubCategory;
         }

         // Payment purpose lines.
         string[] paymtPurpose = null;
         int lineIndex;

         // Purpose columns are found by position from "VWZ 1", with a blank, and must lie next to
         // each other.
         int index = aCsv.File.IndexOf("VWZ 1");

         for (lineIndex = 14; lineIndex > 0; lineIndex--)
         {
            if (Model.Trim(aCsv[index + lineIndex - 1]) != null)
            {
               break;
            }
         }

         if (lineIndex > 0)
         {
            paymtPurpose = new string[lineIndex];

            for (lineIndex = 0; lineIndex < paymtPurpose.Length; lineIndex++)
            {
               paymtPurpose[lineIndex] = aCsv[index + lineIndex];
            }
         }

         string sTextKey = Model.Trim(aCsv["Textschlüssel"]);

         // Right-justify to 3 digits.
         if (sTextKey != null)
         {
            sTextKey = sTextKey.PadLeft(3, '0');
         }

         // Fill in the known fields.
         aStmtEntry.EntryDate = aEntryDate;
         aStmtEntry.ValueDate = aValueDate;

         // Set value and debit.
         if (dValue < 0)
         {
            aStmtEntry.Amount = -dValue;
            aStmtEntry.Debit = true;
         }
         else
         {
            aStmtEntry.Amount = dValue;
            aStmtEntry.Debit = false;
         }

         // Takes the currency from the row's own currency column, which may be null when that
         // column is blank.
         aStmtEntry.CurrencyCode = sCurrency;

         aStmtEntry.PayeePayerBankCode = Model.Trim(aCsv["BLZ/BIC"]);
         aStmtEntry.PayeePayerAcctNo = Model.Trim(aCsv["Kontonummer/IBAN"]);
         aStmtEntry.PayeePayerName = Model.Trim(aCsv["Empfänger/Absender"]);
         aStmtEntry.UserCategory = sCategory;
         aStmtEntry.PaymtPurpose = new SwiftTextLines(paymtPurpose);

         aStmtEntry.Primanota = Model.Trim(aCsv["Primanota"]);
         aStmtEntry.BankRef = Model.Trim(aCsv["Bankreferenz"]);
         aStmtEntry.TransactionCode = AcctStmtEntryHelper.GetTranCodeFromZkaTranCode(sTextKey);
         aStmtEntry.EntryText = Model.Trim(aCsv["Buchungstext"]);

         string sNotes = Model.Trim(aCsv["Kommentar"]);
         if (sNotes != null)
         {
            // In this format notes use "|" as the line separator.
            aStmtEntry.Notes = sNotes.Replace("|", "\r\n");
         }

         return ImportExportErrorCode.OK;
      }

      /// <summary>
      /// Parses a value string.
      /// </summary>
      /// <param name="sValue">The value string.</param>
      /// <returns>The value.</returns>
      private decimal _ParseValue(string sValue)
      {
         int nValue;
         // Amounts are whole numbers of cents: "-1234" gives -12.34. Any other form sets the error
         // text and throws.
         if (!int.TryParse(sValue, out nValue))
         {
            SetErrorText(Txt.Format("ImportExportStarMoneyMacCsv_BadValue", sValue));
            throw new FormatException();
         }

         return (decimal)nValue / 100;
      }
   }
}
