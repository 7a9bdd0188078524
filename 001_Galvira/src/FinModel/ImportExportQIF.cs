/*
 * Reads and writes bank transactions and categories in QIF through QifReader and QifWriter.
 * Statement import first collects every transaction. It then fixes one date format for all of
 * them, converts each one into an AcctStmtEntry and, for an empty account, sums a starting
 * balance. Export writes entries as bank transactions in the default date format. Subclasses set
 * the default date format and reader flags through the protected properties in their constructors.
 */
using System;
using System.Collections;
using System.IO;
using Galvira.Qif;
using Galvira.Util;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Quicken Interchange Format (QIF)
    /// </summary>
    public class ImportExportQIF: ImportExport
    {
        public ImportExportQIF()
        {
            // These defaults apply unless a subclass changes them through DefaultQifDateFormat and
            // QifReaderFlags.
            m_nDefaultQifDateFormat = Galvira.Qif.QifDateFormat.OriginalQuicken;
            m_nQifReaderFlags = Galvira.Qif.QifReaderFlags.None;
            FilterSuffix = "qif";
        }

        protected Galvira.Qif.QifDateFormat DefaultQifDateFormat
        {
            get { return m_nDefaultQifDateFormat; }
            set { m_nDefaultQifDateFormat = value; }
        }

        protected Galvira.Qif.QifReaderFlags QifReaderFlags
        {
            get { return m_nQifReaderFlags; }
            set { m_nQifReaderFlags = value; }
        }
        
        protected override ImportExportResult OnImportStmt(TextReader aReader, Acct aAcct, IList vStmtEntries, out SwiftBalance aStmtBalance)
        {
            aStmtBalance = null;

            // read all transactions
            var aTransactions = new System.Collections.Generic.List<QifTransaction>();
            QifReader aQifReader = null;
            try
            {
                aQifReader = new QifReader(aReader);
                // choose reader flags
                aQifReader.Flags = m_nQifReaderFlags;
                // Only transaction items are kept; all other item kinds are read past.
                while (aQifReader.Read() != QifReaderState.EndOfText)
                {
                    if (aQifReader.State == QifReaderState.TransactionItem)
                        aTransactions.Add((QifTransaction)aQifReader.DataItem);
                }
            }
            catch (QifException)
            {
                // A QifException fails the whole import with BadFile and no entries; the reader is
                // still disposed in the finally block.
                return ImportExportResult.BadFile;
            }
            finally
            {
                if (aQifReader != null)
                    aQifReader.Dispose();
            }
            
            // get all transactions
            if (aTransactions.Count > 0)
            {
            	// find out date format
            	QifDateFormat aQifDateFormat = m_nDefaultQifDateFormat;
            	// The first transaction whose date has a known format decides the format for all;
            	// if there is none, the default is used.
            	foreach (QifTransaction aQifTrans in aTransactions)
            	{
            		QifDate aDate = aQifTrans.Date;
            		if (aDate != null && aDate.DateFormat != QifDateFormat.Unknown)
            		{
            			aQifDateFormat = aDate.DateFormat;
            			break;
            		}
            	}

            	// initialize date format
            	foreach (QifTransaction aQifTrans in aTransactions)
            	{
            		// Applying that one format to every date makes all entries use the same
            		// interpretation, including dates whose own format was unknown.
            		QifDate aDate = aQifTrans.Date;
            		if (aDate != null)
            			aDate.DateFormat = aQifDateFormat;
            	}
            	
                // optionally keep track of balance
                SwiftBalance aBalance = null;
                // A balance is only derived when the account has no statement yet. It starts at 0
                // in the account currency, dated NullDate.
                if (aAcct.Stmt.IsEmpty)
                    aBalance = new SwiftBalance(0, aAcct.Currency, SwiftDate.NullDate);
                
                // add statement entries
                foreach (QifTransaction aQifTrans in aTransactions)
                {
                    AcctStmtEntry aStmtEntry = new AcctStmtEntry(aAcct.Model);
                    aStmtEntry.Acct = aAcct;
                    // Each entry takes the account's currency.
                    aStmtEntry.CurrencyCode = aAcct.Currency;
                    _QifTransToStmtEntry(aQifTrans, aStmtEntry);
                    vStmtEntries.Add(aStmtEntry);
                    
                    if (aBalance != null)
                    {
                        // Example: entries of +100 and -30 leave a balance of 70, dated at the
                        // latest entry date.
                        aBalance.Add(aStmtEntry.DecValue);
                        if (aStmtEntry.EntryDate > aBalance.Date)
                            aBalance.Date = aStmtEntry.EntryDate;
                    }
                }
                
                // With no transactions, aStmtBalance stays null and the result is still Success.
                aStmtBalance = aBalance;
            }
            
            return ImportExportResult.Success;
        }
        
        protected override ImportExportResult OnExportStmt(TextWriter aWriter, Acct aAcct, SwiftBalance aOpeningBalance, IList vStmtEntries)
        {
            using (var aQifWriter = new QifWriter(aWriter))
            {
                // After a single Bank type record is written, one QifTransaction is reused and
                // overwritten for every entry.
                var aQifTrans = new QifTransaction();
                aQifWriter.WriteType(QifDataType.Bank);
                foreach (AcctStmtEntry aStmtEntry in vStmtEntries)
                {
                    var aDate = aStmtEntry.EntryDate.ToDateTime();
                    aQifTrans.Date = new QifDate(aDate, m_nDefaultQifDateFormat);
                    // DecValue is signed, so debits come out as negative amounts, matching how
                    // import reads them back.
                    aQifTrans.Amount = aStmtEntry.DecValue;
                    aQifTrans.Payee = aStmtEntry.PayeePayerName;
                    aQifTrans.Memo = aStmtEntry.PaymtPurpose.Pack();
                    aQifTrans.Category = aStmtEntry.AutoCategory;
                    aQifWriter.WriteDataItem(aQifTrans);
                }
            }
            
            return ImportExportResult.Success;
        }
		
        public override ImportExportResult ImportCategories(string sFilename, Categories vCategories)
        {
            QifReader aQifReader = null;
            // The EndUpdate call in the finally block pairs with this one, so it runs both on
            // success and on BadFile.
            vCategories.BeginUpdate();
            try
            {
                aQifReader = new QifReader(sFilename);
                while (aQifReader.Read() != QifReaderState.EndOfText)
                {
                    if (aQifReader.State == QifReaderState.CategoryItem)
                    {
                        QifCategory aQifCategory = (QifCategory)aQifReader.DataItem;

                        string sFullName = aQifCategory.Name;
                        // Categories that already exist under the same full name are left alone,
                        // so duplicates are not added.
                        Category aCategory = vCategories.FindCategory(sFullName);
                        if (aCategory == null)
                        {
                            aCategory = new Category(vCategories.Model, sFullName);
                            vCategories.AddCategory(aCategory);
                        }
                    }
                }
            }
            catch (QifException)
            {
                return ImportExportResult.BadFile;
            }
            finally
            {
                if (aQifReader != null)
                    aQifReader.Dispose();
                vCategories.EndUpdate();
            }

            return ImportExportResult.Success;
        }
        
        public override ImportExportResult ExportCategories(string sFilename, Categories aCategories)
        {
            using (var aWriter = new QifWriter(sFilename))
            {
                var aQifCategory = new QifCategory();
                aWriter.WriteType(QifDataType.Cat);
                foreach (Category aCategory in aCategories)
                {
                    var sFullName = aCategory.FullName;
                    aQifCategory.Name = sFullName;
                    // Each category is written twice, once as income and once not, reusing one
                    // QifCategory object.
                    aQifCategory.Income = true;
                    aWriter.WriteDataItem(aQifCategory);
                    aQifCategory.Income = false;
                    aWriter.WriteDataItem(aQifCategory);
                }
            }
            
            return ImportExportResult.Success;
        }
        
        private void _QifTransToStmtEntry(QifTransaction aQifTrans, AcctStmtEntry aStmtEntry)
        {
            // Only one date is taken from the transaction, so the value date copies the entry date
            // and the transaction code is fixed to Other. A negative amount becomes a debit of its
            // absolute value.
            aStmtEntry.EntryDate = new SwiftDate(aQifTrans.Date.ToDateTime());
            aStmtEntry.ValueDate = aStmtEntry.EntryDate;
            aStmtEntry.TransactionCode = AcctStmtEntryTranCode.Other;
            if (aQifTrans.Amount < 0)
            {
                aStmtEntry.Debit = true;
                aStmtEntry.Amount = -aQifTrans.Amount;
            }
            else
            {
                aStmtEntry.Debit = false;
                aStmtEntry.Amount = aQifTrans.Amount;
            }
            aStmtEntry.PayeePayerName = aQifTrans.Payee;
            aStmtEntry.UserCategory = aQifTrans.Category;
            aStmtEntry.PaymtPurpose = new SwiftTextLines(aQifTrans.Memo);
        }
        
        QifDateFormat m_nDefaultQifDateFormat;
        QifReaderFlags m_nQifReaderFlags;
    }
}
