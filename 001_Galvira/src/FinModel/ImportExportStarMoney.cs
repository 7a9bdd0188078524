/*
 * Converts account statement entries and payees to and from StarMoney (Windows) CSV rows whose
 * columns carry German header names. Reading looks up each column by its header text, so column
 * order in the input does not matter. Writing instead places values by the position enums, so the
 * header written by each Begin method and the rows that follow always line up. Statements share
 * the m_aBalance field: on import it ends up holding the balance of the last row that carried one,
 * and on export it starts from the opening balance and moves with each entry.
 * GetFinalClosingBalance reports that field, and StmtEntryToCsv needs BeginWriteStmtCsv to have
 * set it first.
 */
using System;
using System.IO;
using Galvira.Csv;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
   /// <summary>
   /// Import / export StarMoney (Windows) CSV References.
   /// </summary>
   public class ImportExportStarMoney : ImportExportCsv
   {
      /// <summary>
      /// Column positions for exported payee rows, where _NumValues gives the column count (23).
      /// Import does not use this enum, because CsvToPayee reads columns by header name.
      /// </summary>
      private enum CsvPayeeIndex
      {
         PartnerId,
         AcctNo,
         BankCode,
         BankName,
         Title,
         Salutation,
         FamilyName,
         FirstName,
         Company,
         Department,
         Street,
         ZipCode,
         City,
         Country,
         Customer,
         Member,
         Comment,
         PrivatePhone,
         BusinessPhone,
         PrivateFax,
         BusinessFax,
         Homepage,
         EMail,
         _NumValues
      }

      /// <summary>
      /// Column positions for exported statement rows, where _NumValues gives the column count
      /// (47). Import locates columns by header name, except for the purpose lines.
      /// </summary>
      private enum CsvStmtIndex
      {
         Balance,
         BalanceCurrency,
         PayeeBankCode,
         PayeeAcctNo,
         PayeeName1,
         Reversal,
         OrigAmount,
         Amount,
         Currency,
         OcmtAmount,
         OcmtCurrency,
         TextKey,
         /// <summary>
         /// PaymtPurpose1 to PaymtPurpose14 must stay consecutive, because StmtEntryToCsv writes
         /// purpose line n to PaymtPurpose1 + n.
         /// </summary>
         PaymtPurpose1,
         PaymtPurpose2,
         PaymtPurpose3,
         PaymtPurpose4,
         PaymtPurpose5,
         PaymtPurpose6,
         PaymtPurpose7,
         PaymtPurpose8,
         PaymtPurpose9,
         PaymtPurpose10,
         PaymtPurpose11,
         PaymtPurpose12,
         PaymtPurpose13,
         PaymtPurpose14,
         EntryDate,
         ValueDate,
         Primanota,
         Category,
         SubCategory,
         CostCenter,
         EntryText,
         New1,
         New2,
         New3,
         New4,
         New5,
         New6,
         SeqNo,
         ID,
         Tax,
         TaxCurrency,
         TaxAmount,
         TaxAmountCurrency,
         FibuID,
         Comment,
         _NumValues
      }

      /// <summary>
      /// Running balance shared across one statement import or export. It is null after
      /// BeginReadStmtCsv until a row supplies both a balance and its currency.
      /// </summary>
      private SwiftBalance m_aBalance = null;
      /// <summary>
      /// Sequence number written as PartnerId. BeginWritePayeeCsv resets it to 1 and each
      /// PayeeToCsv call advances it by one.
      /// </summary>
      private int m_nPartnerId;

      /// <summary>
      /// Contructs a new ImportExportStarMoney.
      /// </summary>
      public ImportExportStarMoney()
      {
         // Both statements and payees are supported in both directions.
         Supports = ImportExportSupports.ImportStmt |
                    ImportExportSupports.ExportStmt |
                    ImportExportSupports.ImportPayees |
                    ImportExportSupports.ExportPayees;

         FilterName = "StarMoney CSV (Windows)";
         FilterSuffix = "txt";
      }

      /// <summary>
      /// Creates a CsvFile object for statements.
      /// </summary>
      /// <returns>The CsvFile object.</returns>
      protected override CsvFile CreateStmtCsv()
      {
         CsvFile aCsvFile = new CsvFile();
         aCsvFile.AlwaysUseQuotes = true;

         return aCsvFile;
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
             aCsvFile.IndexOf("BuchDatum") < 0)
         {
            // The two columns checked here are the only ones CsvToStmtEntry treats as mandatory.
            // Every other column may be absent or empty.
            return false;
         }

         return true;
      }

      /// <summary>
      /// Begins writing statements to a CsvFile.
      /// </summary>
      /// <param name="aCsvFile">The CsvFile to write.</param>
      /// <param name="aOpeningBalance">The opening balance.</param>
      protected override void BeginWriteStmtCsv(CsvFile aCsvFile,
                                                SwiftBalance aOpeningBalance)
      {
         // Use the opening balance as a starting point.
         m_aBalance = aOpeningBalance.Clone();

         // Create CsvValues to write header.
         CsvValues aCsvValues = aCsvFile.CreateValues((int)CsvStmtIndex._NumValues);

         // These header texts are the same names CsvToStmtEntry looks up (Saldo, SdoWaehr, Betrag,
         // BuchDatum and so on), so a file written here can be read back by this class.
         aCsvValues[(int)CsvStmtIndex.Balance] = "Saldo";
         aCsvValues[(int)CsvStmtIndex.BalanceCurrency] = "SdoWaehr";
         aCsvValues[(int)CsvStmtIndex.PayeeBankCode] = "AgBlz";
         aCsvValues[(int)CsvStmtIndex.PayeeAcctNo] = "AgKto";
         aCsvValues[(int)CsvStmtIndex.PayeeName1] = "AgName1";
         aCsvValues[(int)CsvStmtIndex.Reversal] = "Storno";
         aCsvValues[(int)CsvStmtIndex.OrigAmount] = "OrigBtg";
         aCsvValues[(int)CsvStmtIndex.Amount] = "Betrag";
         aCsvValues[(int)CsvStmtIndex.Currency] = "BtgWaehr";
         aCsvValues[(int)CsvStmtIndex.OcmtAmount] = "OCMTBetr";
         aCsvValues[(int)CsvStmtIndex.OcmtCurrency] = "OCMTWaehr";
         aCsvValues[(int)CsvStmtIndex.TextKey] = "Textschl";

         // VWZ1 to VWZ14 are written side by side. On import only VWZ1 is found by name, and the
         // following thirteen columns are read by position.
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose1] = "VWZ1";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose2] = "VWZ2";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose3] = "VWZ3";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose4] = "VWZ4";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose5] = "VWZ5";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose6] = "VWZ6";

         aCsvValues[(int)CsvStmtIndex.PaymtPurpose7] = "VWZ7";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose8] = "VWZ8";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose9] = "VWZ9";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose10] = "VWZ10";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose11] = "VWZ11";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose12] = "VWZ12";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose13] = "VWZ13";
         aCsvValues[(int)CsvStmtIndex.PaymtPurpose14] = "VWZ14";

         aCsvValues[(int)CsvStmtIndex.EntryDate] = "BuchDatum";
         aCsvValues[(int)CsvStmtIndex.ValueDate] = "WertDatum";
         aCsvValues[(int)CsvStmtIndex.Primanota] = "Primanota";
         aCsvValues[(int)CsvStmtIndex.Category] = "Kategorie";
         aCsvValues[(int)CsvStmtIndex.SubCategory] = "Unterkat";
         aCsvValues[(int)CsvStmtIndex.CostCenter] = "Kostenst";

         aCsvValues[(int)CsvStmtIndex.EntryText] = "BuchText";

         // StmtEntryToCsv never fills the split booking columns, nor the cost center, sequence
         // number, ID, tax and Fibu columns. They keep whatever CreateValues put in them.
         aCsvValues[(int)CsvStmtIndex.New1] = "Splittbuchung - Auftraggeber / Name";
         aCsvValues[(int)CsvStmtIndex.New2] = "Splittbuchung - Verwendungszweckzeile 1";
         aCsvValues[(int)CsvStmtIndex.New3] = "Splittbuchung - Kategorie";
         aCsvValues[(int)CsvStmtIndex.New4] = "Splittbuchung - Unterkategorie";
         aCsvValues[(int)CsvStmtIndex.New5] = "Splittbuchung - Kostenstelle";
         aCsvValues[(int)CsvStmtIndex.New6] = "Splittbuchung - Orginal Betrag";

         aCsvValues[(int)CsvStmtIndex.SeqNo] = "Lfd.Nr";
         aCsvValues[(int)CsvStmtIndex.ID] = "ID";

         aCsvValues[(int)CsvStmtIndex.Tax] = "Steuersatz";
         aCsvValues[(int)CsvStmtIndex.TaxCurrency] = "SteuersatzWaehr";
         aCsvValues[(int)CsvStmtIndex.TaxAmount] = "Steuerbetrag";
         aCsvValues[(int)CsvStmtIndex.TaxAmountCurrency] = "SteuerbetragWaehr";
         aCsvValues[(int)CsvStmtIndex.FibuID] = "Fibu-Nr.";
         aCsvValues[(int)CsvStmtIndex.Comment] = "Kommentar";

         aCsvFile.WriteHeader(aCsvValues);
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
         // Throughout this method a null result from Model.Trim means the field is missing, and
         // the field is skipped or a fallback is used.
         string sEntryDate = Model.Trim(aCsv["BuchDatum"]);
         string sAmount = Model.Trim(aCsv["Betrag"]);

         if (sEntryDate == null ||
             sAmount == null)
         {
            // A row without an entry date or an amount is rejected as a whole.
            return ImportExportErrorCode.Error;
         }

         // Dates are read in day-month-year order, the same order as the d.M.yyyy format used on
         // export.
         SwiftDate aEntryDate = ParseDate(sEntryDate, "DMY");
         decimal   dValue = ParseValue(sAmount, false);

         // Also update m_aBalance?
         string sBalance = Model.Trim(aCsv["Saldo"]);
         string sCurrency = Model.Trim(aCsv["SdoWaehr"]);

         if (sBalance != null &&
             sCurrency != null)
         {
            // Every row that has both Saldo and SdoWaehr replaces the balance and dates it with
            // that row's entry date. After the last row the field holds the balance of the last
            // such row, or stays null if no row had one.
            m_aBalance = new SwiftBalance();
            m_aBalance.DecValue = ParseValue(sBalance, false);
            m_aBalance.Currency = sCurrency;
            m_aBalance.Date = aEntryDate;
         }

         string sValueDate = Model.Trim(aCsv["WertDatum"]);
         // When WertDatum is missing or empty, the value date falls back to the entry date.
         SwiftDate aValueDate = (sValueDate != null) ? ParseDate(sValueDate, "DMY") : aEntryDate;

         string sCategory = Model.Trim(aCsv["Kategorie"]);
         string sSubCategory = Model.Trim(aCsv["Unterkat"]);

         if (sCategory != null && sSubCategory != null)
         {
            // Category and subcategory are joined with a colon, so "Auto" and "Benzin" become
            // "Auto:Benzin". A category on its own is kept as is, but a subcategory without a
            // category is dropped.
            sCategory = sCategory + ":" + sSubCategory;
         }

         // Payment purpose lines.
         string[] paymtPurpose = null;
         int lineIndex;

         // Only VWZ1 is found by name, so the fourteen purpose columns must be adjacent in the
         // input header.
         int index = aCsv.File.IndexOf("VWZ1");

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
               // Values are copied untrimmed and inner empty lines are kept, so in the example
               // above VWZ2 stays as an empty second line between the other two.
               paymtPurpose[lineIndex] = aCsv[index + lineIndex];
            }
         }

         string sTextKey = Model.Trim(aCsv["Textschl"]);

         // Right-justify to 3 digits.
         if (sTextKey != null)
         {
            // Short keys get leading zeros, so "5" becomes "005" and "51" becomes "051". PadLeft
            // never shortens a key that is already three characters or longer.
            sTextKey = sTextKey.PadLeft(3, '0');
         }

         // Fill in the known fields.
         aStmtEntry.EntryDate = aEntryDate;
         aStmtEntry.ValueDate = aValueDate;

         // Set value and debit.
         if (dValue < 0)
         {
            // The CSV amount is signed, while the entry stores its size plus a debit flag. A
            // parsed value of -12.50 becomes Amount 12.50 with Debit true, and zero counts as a
            // credit.
            aStmtEntry.Amount = -dValue;
            aStmtEntry.Debit = true;
         }
         else
         {
            aStmtEntry.Amount = dValue;
            aStmtEntry.Debit = false;
         }

         aStmtEntry.PayeePayerBankCode = Model.Trim(aCsv["AgBlz"]);
         aStmtEntry.PayeePayerAcctNo = Model.Trim(aCsv["AgKto"]);
         aStmtEntry.PayeePayerName = Model.Trim(aCsv["AgName1"]);
         aStmtEntry.UserCategory = sCategory;
         aStmtEntry.PaymtPurpose = new SwiftTextLines(paymtPurpose);

         aStmtEntry.Primanota = Model.Trim(aCsv["Primanota"]);
         // The padded text key is turned into the transaction code. When the Textschl column is
         // empty, null is passed in.
         aStmtEntry.TransactionCode = AcctStmtEntryHelper.GetTranCodeFromZkaTranCode(sTextKey);
         aStmtEntry.EntryText = Model.Trim(aCsv["BuchText"]);

         string sNotes = Model.Trim(aCsv["Kommentar"]);
         if (sNotes != null)
         {
            // Undoes the export encoding: each "<BR>" marker in the comment becomes a CRLF line
            // break.
            sNotes = sNotes.Replace("<BR>", "\r\n");
         }

         aStmtEntry.Notes = sNotes;

         return ImportExportErrorCode.OK;
      }

      /// <summary>
      /// Converts a statement entry to a CsvValues.
      /// </summary>
      /// <param name="aStmtEntry">The statement entry.</param>
      /// <param name="aCsv">The CsvValues object.</param>
      /// <returns>true, if successful.</returns>
      protected override bool StmtEntryToCsv(AcctStmtEntry aStmtEntry,
                                             CsvValues aCsv)
      {
         // Update balance.
         m_aBalance.Add(aStmtEntry.DecValue);

         // The entry value is formatted with a comma decimal separator and two decimals. The same
         // string fills the original amount, amount and OCMT amount columns.
         string sValue = SwiftAmt.Format(aStmtEntry.DecValue, ',', 2);

         // The balance was advanced by this entry just before, so this column shows the balance
         // after the entry. An opening balance of 100.00 with an entry DecValue of -30.00 writes
         // "70,00" here.
         aCsv[(int)CsvStmtIndex.Balance] = SwiftAmt.Format(m_aBalance.DecValue, ',', 2);
         aCsv[(int)CsvStmtIndex.BalanceCurrency] = m_aBalance.Currency;
         aCsv[(int)CsvStmtIndex.PayeeBankCode] = aStmtEntry.PayeePayerBankCode;
         aCsv[(int)CsvStmtIndex.PayeeAcctNo] = aStmtEntry.PayeePayerAcctNo;
         aCsv[(int)CsvStmtIndex.PayeeName1] = aStmtEntry.PayeePayerName;
         // Exported entries are always marked as not reversed.
         aCsv[(int)CsvStmtIndex.Reversal] = "0";
         aCsv[(int)CsvStmtIndex.OrigAmount] = sValue;
         aCsv[(int)CsvStmtIndex.Amount] = sValue;
         // The currency columns use the balance currency, not a currency taken from the entry.
         aCsv[(int)CsvStmtIndex.Currency] = m_aBalance.Currency;
         aCsv[(int)CsvStmtIndex.OcmtAmount] = sValue;
         aCsv[(int)CsvStmtIndex.OcmtCurrency] = m_aBalance.Currency;

         for (int lineIndex = 0; lineIndex < 14; lineIndex++)
         {
            // Writes all fourteen purpose columns from the entry's purpose lines, indexed from 0
            // to 13.
            aCsv[(int)CsvStmtIndex.PaymtPurpose1 + lineIndex] = aStmtEntry.PaymtPurpose[lineIndex];
         }

         // The format d.M.yyyy has no leading zeros and uses a literal dot, which ParseDate with
         // "DMY" reads back on import.
         aCsv[(int)CsvStmtIndex.EntryDate] = aStmtEntry.EntryDate.ToDateTime().ToString("d.M.yyyy");
         aCsv[(int)CsvStmtIndex.ValueDate] = aStmtEntry.ValueDate.ToDateTime().ToString("d.M.yyyy");

         aCsv[(int)CsvStmtIndex.Primanota] = aStmtEntry.Primanota;
         // The automatic category is split at colons, so "A:B" writes "A" and "B". Any part after
         // the second is dropped, so "A:B:C" also writes only "A" and "B".
         string sCategory = aStmtEntry.AutoCategory;
         if (sCategory != null)
         {
            string[] aCategories = sCategory.Split(':');
            aCsv[(int)CsvStmtIndex.Category] = aCategories[0];

            if (aCategories.Length > 1)
            {
               aCsv[(int)CsvStmtIndex.SubCategory] = aCategories[1];
            }
         }

         aCsv[(int)CsvStmtIndex.EntryText] = aStmtEntry.EntryText;

         string sNotes = aStmtEntry.Notes;
         if (sNotes != null)
         {
            // CRLF is replaced first so that it becomes one marker rather than two. Lone CR and LF
            // characters are then replaced, so "x\r\ny" becomes "x<BR>y".
            sNotes = sNotes.Replace("\r\n", "<BR>");
            sNotes = sNotes.Replace("\r", "<BR>");
            sNotes = sNotes.Replace("\n", "<BR>");
         }

         aCsv[(int)CsvStmtIndex.Comment] = sNotes;

         return true;
      }

      /// <summary>
      /// Returns the "final" closing balance.
      /// </summary>
      /// <returns>The closing balance.</returns>
      protected override SwiftBalance GetFinalClosingBalance()
      {
         // Return our current balance.
         return m_aBalance;
      }

      /// <summary>
      /// Creates a CsvFile object for payees.
      /// </summary>
      /// <returns>The CsvFile object.</returns>
      protected override CsvFile CreatePayeeCsv()
      {
         CsvFile aCsvFile = new CsvFile();
         aCsvFile.AlwaysUseQuotes = true;

         return aCsvFile;
      }

      /// <summary>
      /// Begins reading payees from a CsvFile.
      /// </summary>
      /// <param name="aCsvFile">The CsvFile from which to read.</param>
      /// <returns>true, if successful.</returns>
      protected override bool BeginReadPayeeCsv(CsvFile aCsvFile)
      {
         // Load CSV column names.
         aCsvFile.ReadHeader();

         // Check if it has the fields we expect.
         if (aCsvFile.IndexOf("Nachname") < 0 ||
             aCsvFile.IndexOf("Vorname") < 0)
         {
            // A payee file must have both the Nachname and the Vorname headers. Every other payee
            // column is optional.
            return false;
         }

         return true;
      }

      /// <summary>
      /// Begins writing payees to a CsvFile.
      /// </summary>
      /// <param name="aCsvFile">The CsvFile to write.</param>
      protected override void BeginWritePayeeCsv(CsvFile aCsvFile)
      {
         // Partner numbering restarts at 1 for every payee export.
         m_nPartnerId = 1;

         // Create CsvValues to write header.
         CsvValues aCsvValues = aCsvFile.CreateValues((int)CsvPayeeIndex._NumValues);

         // These header texts are the names CsvToPayee reads, so exported payees can be imported
         // again.
         aCsvValues[(int)CsvPayeeIndex.PartnerId] = "PartnerId";
         aCsvValues[(int)CsvPayeeIndex.AcctNo] = "KtoNummer";
         aCsvValues[(int)CsvPayeeIndex.BankCode] = "BLZ";
         aCsvValues[(int)CsvPayeeIndex.BankName] = "Institut";
         aCsvValues[(int)CsvPayeeIndex.Title] = "Titel";
         aCsvValues[(int)CsvPayeeIndex.Salutation] = "Anrede";
         aCsvValues[(int)CsvPayeeIndex.FamilyName] = "Nachname";
         aCsvValues[(int)CsvPayeeIndex.FirstName] = "Vorname";
         aCsvValues[(int)CsvPayeeIndex.Company] = "Firma";
         aCsvValues[(int)CsvPayeeIndex.Department] = "Abteilung";
         aCsvValues[(int)CsvPayeeIndex.Street] = "Strasse";
         aCsvValues[(int)CsvPayeeIndex.ZipCode] = "PLZ";
         aCsvValues[(int)CsvPayeeIndex.City] = "Ort";
         aCsvValues[(int)CsvPayeeIndex.Country] = "Land";
         aCsvValues[(int)CsvPayeeIndex.Customer] = "Kunden-Nr.";
         aCsvValues[(int)CsvPayeeIndex.Member] = "Mitglied-Nr.";
         aCsvValues[(int)CsvPayeeIndex.Comment] = "Kommentar";
         aCsvValues[(int)CsvPayeeIndex.PrivatePhone] = "Tel. priv.";
         aCsvValues[(int)CsvPayeeIndex.BusinessPhone] = "Tel. berufl.";
         aCsvValues[(int)CsvPayeeIndex.PrivateFax] = "FAX priv.";
         aCsvValues[(int)CsvPayeeIndex.BusinessFax] = "FAX berufl.";
         aCsvValues[(int)CsvPayeeIndex.Homepage] = "Homepage";
         aCsvValues[(int)CsvPayeeIndex.EMail] = "E-Mail";

         aCsvFile.WriteHeader(aCsvValues);
      }

      /// <summary>
      /// Converts a CsvValues to a payee.
      /// </summary>
      /// <param name="aCsv">The CsvValues object.</param>
      /// <param name="aPayee">The payee.</param>
      /// <returns>The error code, or OK.</returns>
      protected override ImportExportErrorCode CsvToPayee(CsvValues aCsv,
                                                          Payee aPayee)
      {
         string accountNumber = Model.Trim(aCsv["KtoNummer"]);
         string bankCode = Model.Trim(aCsv["BLZ"]);
         string bankName = Model.Trim(aCsv["Institut"]);

         string familyName = Model.Trim(aCsv["Nachname"]);
         string firstName = Model.Trim(aCsv["Vorname"]);
         string company = Model.Trim(aCsv["Firma"]);
         string customer = Model.Trim(aCsv["Kunden-Nr."]);

         string street = Model.Trim(aCsv["Strasse"]);
         string zipCode = Model.Trim(aCsv["PLZ"]);
         string city = Model.Trim(aCsv["Ort"]);

         // Street, zip code and city are combined into a single address string.
         string address = Util.BuildAddressStringFromSubfields(street,
                                                               zipCode,
                                                               city,
                                                               70);

         // A row that yields no company, first name or family name is rejected with Error.
         string name = _FindName(company, firstName, familyName);
         if (name == null)
         {
            return ImportExportErrorCode.Error;
         }

         aPayee.Name = name;
         aPayee.AcctNo = accountNumber;
         aPayee.BankCode = bankCode;
         aPayee.BankName = bankName;
         // The customer number becomes the payee's payment purpose. PayeeToCsv writes the purpose
         // lines back, joined, into Kunden-Nr.
         aPayee.PaymtPurpose = new SwiftTextLines(customer);
         aPayee.Address = address;

         aPayee.SepaConvert();

         return ImportExportErrorCode.OK;
      }

      /// <summary>
      /// Converts a payee to a CsvValues.
      /// </summary>
      /// <param name="aPayee">The payee.</param>
      /// <param name="aCsv">The CsvValues object.</param>
      /// <returns>true, if successful.</returns>
      protected override bool PayeeToCsv(Payee aPayee, CsvValues aCsv)
      {
         string name = aPayee.Name;
         string firstName = null;
         string familyName = null;

         // Split name into first and family names.
         int blankIndex = name.IndexOf(' ');
         // Only the first blank splits the name: "Anna Maria Berg" gives first name "Anna" and
         // family name "Maria Berg". Testing for greater than 0 means a name that starts with a
         // blank, or has no blank at all, goes whole into the family name.
         if (blankIndex > 0)
         {
            firstName = name.Substring(0, blankIndex);
            familyName = name.Substring(blankIndex + 1);
         }
         else
         {
            familyName = name;
         }

         // The current sequence number is written, then advanced below for the next payee.
         aCsv[(int)CsvPayeeIndex.PartnerId] = m_nPartnerId.ToString();
         aCsv[(int)CsvPayeeIndex.AcctNo] = aPayee.AcctNo;
         aCsv[(int)CsvPayeeIndex.BankCode] = aPayee.BankCode;
         aCsv[(int)CsvPayeeIndex.FamilyName] = familyName;
         aCsv[(int)CsvPayeeIndex.FirstName] = firstName;
         aCsv[(int)CsvPayeeIndex.BankName] = aPayee.BankName;
         // Purpose lines are joined with no separator, so two lines "12" and "34" become "1234".
         aCsv[(int)CsvPayeeIndex.Customer] = aPayee.PaymtPurpose.Join("");

         m_nPartnerId++;

         return true;
      }

      /// <summary>
      /// Finds a name from company, first name, and family name.
      /// </summary>
      /// <param name="sCompany">The company.</param>
      /// <param name="sFirstName">The first name.</param>
      /// <param name="sFamiliyName">The family name.</param>
      /// <returns>The name, or null to fail.</returns>
      private string _FindName(string sCompany,
                               string sFirstName,
                               string sFamiliyName)
      {
         // The company wins over personal names. Otherwise first and family name are joined with a
         // blank, so "Anna" and "Berg" give "Anna Berg", or whichever of the two exists is used
         // alone.
         string sName = null;

         if (sCompany != null)
         {
            sName = sCompany;
         }
         else if (sFirstName != null)
         {
            if (sFamiliyName != null)
            {
               sName = sFirstName + " " + sFamiliyName;
            }
            else
            {
               sName = sFirstName;
            }
         }
         else if (sFamiliyName != null)
         {
            sName = sFamiliyName;
         }

         if (sName == null)
         {
            return null;
         }

         // The result is cut to at most 54 characters. For example, a 60-character company name
         // keeps only its first 54 characters.
         if (sName.Length > 54)
         {
            sName = sName.Substring(0, 54);
         }

         return sName;
      }
   }
}
