/*
 * Turns rows of an AmEx CSV export into SEPA statement entries. The header step accepts the file
 * without reading anything. Each row is then read by column position: a DMY date, an amount whose
 * sign is flipped, a payee placed on the debtor or creditor side according to the resulting sign,
 * and a memo shortened to 140 characters. The currency is fixed to EUR.
 */
using System;
using Galvira.Csv;
using Sepa = Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperCsvAmEx : ScraperCsvConverter
    {
        private static string NAME = Txt.Get("ScraperCsvAmEx_Name");
        private static string SUFFIX = "csv";

        /// <summary>
        /// Zero-based column positions used by ReadCsvValues, because no header row is registered
        /// to look columns up by name.
        /// </summary>
        private enum CsvStmtIndex
        {
            Date         = 0,
            Reference    = 1,
            Value        = 2,
            Payee        = 3,
            MemoText     = 4,
        }

        public ScraperCsvAmEx()
            : base(NAME, SUFFIX)
        { }


        /// <summary>
        /// Reads no lines and sets no header, so every row of the file reaches ReadCsvValues and is
        /// addressed by position.
        /// </summary>
        protected override ScraperResult ReadCsvHeader(Sepa.SepaStatement aStmt, CsvFile aCsvFile)
        {
            return ScraperResult.Success;
        }


        protected override ScraperResult ReadCsvValues(Sepa.SepaStatement aStmt, CsvValues aCsv)
        {
            string pstrDate = aCsv[(int)CsvStmtIndex.Date];
            string pstrValue = aCsv[(int)CsvStmtIndex.Value];
            string payee = aCsv[(int)CsvStmtIndex.Payee];
            string memo = aCsv[(int)CsvStmtIndex.MemoText];

            Sepa.SepaTransactionDetails txDtls = new Sepa.SepaTransactionDetails();
            Sepa.SepaStatementEntry stmtEntry = Sepa.SepaStatementEntry.CreateEntry(txDtls);

            DateTime tDate = ScraperUtil.ParseDate(pstrDate, "DMY");
            stmtEntry.BookingDate = tDate;

            // The sign is inverted: a CSV value of 20 becomes an entry amount of -20, and -20
            // becomes 20.
            decimal fValue = - ScraperUtil.ParseValue(pstrValue, false);
            stmtEntry.Amount.SetValue(fValue);
            stmtEntry.Amount.Currency = "EUR";

            // Only a strictly positive amount after inversion makes the payee the debtor. Zero and
            // negative amounts put the payee on the creditor side.
            if (fValue > 0.0m)
            {
                txDtls.Debtor.Name = payee;
            }
            else
            {
                txDtls.Creditor.Name = payee;
            }

            txDtls.RemittanceInformation = ScraperUtil.Trim(memo, 140);

            aStmt.Entries.InsertEntry(stmtEntry);

            return ScraperResult.Success;
        }
    }
} // Galvira.Scraper
