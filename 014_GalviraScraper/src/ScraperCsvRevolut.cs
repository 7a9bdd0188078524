/*
 * Turns a Revolut CSV export into a SEPA statement. ReadCsvHeader finds the row beginning with
 * "Completed Date" and reads the account currency from its balance column. From that currency it
 * builds the column names that ReadCsvValues uses to read the amounts and balance of each row.
 * Each row needs exactly one of a paid-out or paid-in value, which decides whether the entry is a
 * debit or a credit, and exchange rows add an instructed amount in the other currency. The latest
 * booking date and its balance cell are tracked per row, while ReadCsvFinish adds no balance.
 */
using System;
using Galvira.Csv;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Converts a CSV file from Revolut into a <see cref="SepaStatement"/>.
    /// </summary>
    public class ScraperCsvRevolut : ScraperCsvConverter
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScraperCsvRevolut()
            : base(NAME, SUFFIX, null)
        { }
        /// <summary>
        /// Balance cell text of the row with the latest booking date seen so far.
        /// </summary>
        private string m_sBalanceValue;
        /// <summary>
        /// Latest booking date seen so far. It starts at DateTime.MinValue, so the first row always
        /// replaces it.
        /// </summary>
        private DateTime m_tBalanceDate;

        /// <summary>
        /// Account currency taken from the header's balance column, for example "EUR" from "Balance
        /// (EUR)".
        /// </summary>
        private string m_sCurrency;

        #region Private members
        private static string NAME = Txt.Get("ScraperCsvRevolut_Name");
        private static string SUFFIX = "csv";

        // Column names:
        private const string COL_BOOKINGDATE    = "Completed Date";
        private const string COL_DESCRIPTION    = "Description";
        /// <summary>
        /// These are prefixes only. ReadCsvHeader appends the currency code and ")", so "Paid Out
        /// (" becomes "Paid Out (EUR)".
        /// </summary>
        private const string COL_DEBITVALUE     = "Paid Out (";
        private const string COL_CREDITVALUE    = "Paid In (";
        private const string COL_EXCHANGEOUT    = "Exchange Out";
        private const string COL_EXCHANGEIN     = "Exchange In";
        private const string COL_BALANCE        = "Balance (";
        private const string COL_CATEGORY       = "Category";
        private const string COL_NOTES          = "Notes";
        
        /// <summary>
        /// Full column names built from the prefixes above. They stay null when no valid currency
        /// is found, and ReadCsvHeader then fails, so no row is read with them.
        /// </summary>
        private string m_sColDebitValue;
        private string m_sColCreditValue;
        private string m_sColBalance;
        #endregion

        #region ScraperCsvConverter overrides
        /// <summary>
        /// Clears the per-file state so that the currency and column names of an earlier export do
        /// not carry over.
        /// </summary>
        protected override void ResetCsv()
        {
            m_sBalanceValue = null;
            m_tBalanceDate = DateTime.MinValue;
            m_sCurrency = null;
            m_sColDebitValue = null;
            m_sColCreditValue = null;
            m_sColBalance = null;
        }
        protected override ScraperResult ReadCsvHeader(SepaStatement aStmt, CsvFile aCsvFile)
        {
            var bFound = false;
            m_sCurrency = null;
            // Read header lines:
            while (!bFound)
            {
                // Read the next line:
                CsvValues aCsvValues = aCsvFile.ReadLine();
                // Running out of lines leaves m_sCurrency null, and the currency check below turns
                // that into Failure.
                if (aCsvValues == null)
                {
                    break;
                }

                if (ScraperUtil.Trim(aCsvValues[0]) == COL_BOOKINGDATE)
                {
                    aCsvFile.SetHeader(aCsvValues);
                    // Get the currency from the columns
                    for (var nColumn = aCsvValues.ActualValues - 1; nColumn >= 0; nColumn--)
                    {
                        var sColumn = ScraperUtil.Trim(aCsvValues[nColumn]);
                        // Columns are scanned from the last to the first, and the loop stops at
                        // the first match. So the rightmost column starting with "Balance ("
                        // supplies the currency.
                        if (sColumn.StartsWith(COL_BALANCE))
                        {
                            // The code is the text between '(' and ')'. For "Balance (EUR)" the
                            // start is 9 and the end is 12, so Substring(9, 3) yields "EUR".
                            var nCurStart = sColumn.IndexOf('(')+1;
                            var nCurEnd = sColumn.IndexOf(')');
                            m_sCurrency = sColumn.Substring(nCurStart, nCurEnd-nCurStart);
                            break;
                        }
                    }
                    break;
                }
            }

            // Build the column names with currency
            if (SepaUtil.IsValidCurrencyCode(m_sCurrency))
            {
                // With "EUR" these become "Paid Out (EUR)", "Paid In (EUR)" and "Balance (EUR)".
                m_sColDebitValue = COL_DEBITVALUE + m_sCurrency + ")";
                m_sColCreditValue = COL_CREDITVALUE + m_sCurrency + ")";
                m_sColBalance = COL_BALANCE + m_sCurrency + ")";
                bFound = true;
            }
            else
            {
                m_sCurrency = null;
            }

            if (!bFound)
            {
                // Failure here ends Convert before ReadCsvValues runs, so the row reader never
                // sees the null column names.
                return ScraperResult.Failure;
            }

            // Done:
            return ScraperResult.Success;
        }
        protected override ScraperResult ReadCsvValues(SepaStatement aStmt, CsvValues aCsv)
        {

            // Extract fields:
            string sBookingDate = aCsv[COL_BOOKINGDATE];
            string sDescription = aCsv[COL_DESCRIPTION];
            string sDebitValue = aCsv[m_sColDebitValue];
            string sCreditValue = aCsv[m_sColCreditValue];
            string sExchangeOut = aCsv[COL_EXCHANGEOUT];
            string sExchangeIn = aCsv[COL_EXCHANGEIN];
            string sBalance = aCsv[m_sColBalance];
            string sCategory = aCsv[COL_CATEGORY];
            string sNotes = aCsv[COL_NOTES];
            var sExchangeDesc = (string)null;
            // Both values empty or both filled make the two IsNullOrEmpty results equal. Such a
            // row is reported as InvalidCsvData with the row text, which stops the conversion.
            if (string.IsNullOrEmpty(sBookingDate)
                || (String.IsNullOrEmpty(sDebitValue) == String.IsNullOrEmpty(sCreditValue)))
            {
                return new ScraperResult(
                    ScraperResultCode.InvalidCsvData,
                    null,
                    aCsv.ToString());
            }

            // Parse fields:
            SepaTransactionDetails aTxDtls = new SepaTransactionDetails();
            SepaStatementEntry aEntry
                = SepaStatementEntry.CreateEntry(aTxDtls);
            DateTime tBookingDate = ScraperUtil.ParseDate(sBookingDate, "DMY");
            aEntry.BookingDate = tBookingDate;
            // Paid In gives a credit and Paid Out a debit, with the amount parsed from whichever
            // cell is filled. For credits the description is kept for the remittance text.
            if (!string.IsNullOrEmpty(sCreditValue))
            {
                aEntry.Amount.Amount = ScraperUtil.ParseValue(sCreditValue);
                aEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.CRDT;
                sExchangeDesc = sDescription;
            }
            else
            {
                aEntry.Amount.Amount = ScraperUtil.ParseValue(sDebitValue);
                aEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.DBIT;
            }
            aEntry.Amount.Currency = m_sCurrency;

            // evtl. original Betrag
            if (!string.IsNullOrEmpty(sExchangeOut))
            {
                // Split() breaks on whitespace, with the currency first and the amount second. A
                // value such as "USD 12.50" gives an instructed amount of 12.50 USD with the
                // entry's own indicator. Values of any other shape are ignored.
                string[] parts = sExchangeOut.Split();
                if (parts.Length == 2)
                {
                    aTxDtls.InstructedAmount.Amount = ScraperUtil.ParseValue(parts[1]);
                    aTxDtls.InstructedAmount.Currency = parts[0];
                    aTxDtls.InstructedAmount.CreditDebitIndicator = aEntry.Amount.CreditDebitIndicator;
                    // The description then goes into the remittance text and no longer serves as
                    // the creditor name.
                    sExchangeDesc = sDescription;
                    sDescription = null;
                }
            }
            // For debits the description, if still present, becomes the creditor name with a
            // leading "To " removed. For example, "To Shop" gives "Shop".
            if (aEntry.Amount.IsDebit)
            {
                var str = sDescription;
                sDescription = null;
                if (!string.IsNullOrEmpty(str))
                    if (str.StartsWith("To "))
                        str = str.Substring(3);
                aTxDtls.Creditor.Name = str;
            }
            // The remittance text is the kept description and the notes, each passed through
            // ScraperUtil.Trim with a limit of 140 and joined by a line break.
            sExchangeDesc = ScraperUtil.Trim(sExchangeDesc, 140);
            sExchangeDesc += Environment.NewLine + ScraperUtil.Trim(sNotes, 140);
            aTxDtls.RemittanceInformation = sExchangeDesc;

            // Merge this statement line:
            aStmt.Entries.InsertEntry(aEntry, /*merge*/true);

            // Only a strictly later date replaces the stored one. Among rows with the same latest
            // date, the first row's balance cell is kept.
            if (tBookingDate > m_tBalanceDate)
            {
                m_tBalanceDate = tBookingDate;
                m_sBalanceValue = sBalance;
            }

            // Done:
            return ScraperResult.Success;
        }
        protected override ScraperResult ReadCsvFinish(SepaStatement aStmt)
        {
            // The CSV balance column is not used for the statement balance.

            // Done:
            return ScraperResult.Success;
        }
        #endregion
    }
}
