/*
 * Turns a VW Bank CSV export into a SEPA statement. ReadCsvHeader scans the lead-in lines for the
 * balance and the statement period, then stops at the row starting with "Nr." and makes it the
 * column header; without that row the conversion fails. ReadCsvValues reads each row by column
 * name and requires exactly one of Soll or Haben, which picks the debit or credit indicator. It
 * also fills the SEPA reference fields and raises the tracked balance date to the latest booking
 * date. ReadCsvFinish adds no balance.
 */
using System;
using Galvira.Csv;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Converts a CSV file from VW Bank account into a <see cref="SepaStatement"/>.
    /// </summary>
    public class ScraperCsvVW : ScraperCsvConverter
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScraperCsvVW()
            : base(NAME, SUFFIX, null)
        { }
        /// <summary>
        /// Text of the "Saldo (EUR)" lead-in line, kept as read.
        /// </summary>
        private string m_sBalanceValue;
        /// <summary>
        /// Starts as the end date of the "Zeitraum" period, and later booking dates in
        /// ReadCsvValues can raise it.
        /// </summary>
        private DateTime m_tBalanceDate;

        #region Private members
        private static string NAME = Txt.Get("ScraperCsvVW_Name");
        private static string SUFFIX = "csv";

        // Column names:
        private const string COL_NO             = "Nr.";
        /// <summary>
        /// Header cell texts used to look up each row's values.
        /// </summary>
        private const string COL_ENTRYDATE      = "Buchungsdatum";
        private const string COL_ENTRYINFO      = "Umsatzart";
        private const string COL_ENTRYTEXT      = "Umsatzinformation";
        private const string COL_UCI            = "UCI";
        private const string COL_MANDATEID      = "Mandat ID";
        private const string COL_ULTMTDBTR      = "Abweichender Debitor";
        private const string COL_ULTMTCDTR      = "Abweichender Kreditor";
        private const string COL_ENDTOENDID     = "Referenznummer";
        private const string COL_VALUEDATE      = "Wertstellung";
        private const string COL_DEBITVALUE     = "Soll (EUR)";
        private const string COL_CREDITVALUE    = "Haben (EUR)";
        #endregion

        #region ScraperCsvConverter overrides
        /// <summary>
        /// Clears the per-file balance state before each conversion.
        /// </summary>
        protected override void ResetCsv()
        {
            m_sBalanceValue = null;
            m_tBalanceDate = DateTime.MinValue;
        }
        protected override ScraperResult ReadCsvHeader(SepaStatement aStmt, CsvFile aCsvFile)
        {
            var bFound = false;
            // Read header lines:
            while (!bFound)
            {
                // Read the next line:
                CsvValues aCsvValues = aCsvFile.ReadLine();
                if (aCsvValues == null)
                {
                    // Reaching the end of the data before a "Nr." row leaves bFound false, and the
                    // check below returns Failure.
                    break;
                }

                // Parse field:
                string sName = ScraperUtil.Trim(aCsvValues[0]);
                string sValue = ScraperUtil.Trim(aCsvValues[1]);
                if (sName == "Saldo (EUR)")
                {
                    m_sBalanceValue = sValue;
                }
                else if (sName == "Zeitraum")
                {
                    // Takes the text after " - " as the period end. For a value shaped "start -
                    // end", only "end" is parsed as a DMY date.
                    int nStart = sValue.IndexOf(" - ") + 3;
                    m_tBalanceDate = ScraperUtil.ParseDate(sValue.Substring(nStart), "DMY");
                }

                // Continue until header found:
                else if (sName == COL_NO)
                {
                    aCsvFile.SetHeader(aCsvValues);
                    // Setting bFound ends the loop right after the header row, so the base loop's
                    // next ReadLine returns the first data row.
                    bFound = true;
                }
            }

            if (!bFound)
            {
                return ScraperResult.Failure;
            }

            // Done:
            return ScraperResult.Success;
        }
        protected override ScraperResult ReadCsvValues(SepaStatement aStmt, CsvValues aCsv)
        {

            // Extract fields:
            string sEntryDate   = aCsv[COL_ENTRYDATE];
            string sEntryInfo   = aCsv[COL_ENTRYINFO];
            string sEntryText   = aCsv[COL_ENTRYTEXT];
            string sMandateId   = aCsv[COL_MANDATEID];
            string sUltmtDbtr   = aCsv[COL_ULTMTDBTR];
            string sUltmtCdtr   = aCsv[COL_ULTMTCDTR];
            string sEndToEndId  = aCsv[COL_ENDTOENDID];
            string sValueDate   = aCsv[COL_VALUEDATE];
            string sDebitValue  = aCsv[COL_DEBITVALUE];
            string sCreditValue = aCsv[COL_CREDITVALUE];

            // A row needs a booking date and exactly one of Soll and Haben. Both empty or both
            // filled make the IsNullOrEmpty results equal and yield InvalidCsvData with the row
            // text, which stops the conversion.
            if (String.IsNullOrEmpty(sEntryDate)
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
            DateTime tBookingDate = ScraperUtil.ParseDate(sEntryDate, "DMY");
            aEntry.BookingDate = tBookingDate;
            // Haben gives a credit and Soll a debit. The amount comes from the filled cell, and
            // the indicator carries the direction.
            if (!string.IsNullOrEmpty(sCreditValue))
            {
                aEntry.Amount.Amount = ScraperUtil.ParseValue(sCreditValue);
                aEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.CRDT;
            }
            else
            {
                aEntry.Amount.Amount = ScraperUtil.ParseValue(sDebitValue);
                aEntry.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.DBIT;
            }
            aEntry.Amount.Currency = "EUR";
            // Wertstellung is optional, and an empty cell leaves ValueDate unset.
            if (!String.IsNullOrEmpty(sValueDate))
            {
                DateTime tValueDate = ScraperUtil.ParseDate(sValueDate, "DMY");
                aEntry.ValueDate = tValueDate;
            }
            // Each field goes through ScraperUtil.Trim with its own limit: 70 for the ultimate
            // party names, 35 for the mandate and reference IDs, 500 for the entry info and 140
            // for the remittance text.
            aTxDtls.UltimateCreditor.Name = ScraperUtil.Trim(sUltmtCdtr, 70);
            aTxDtls.UltimateDebtor.Name = ScraperUtil.Trim(sUltmtDbtr, 70);
            aEntry.AdditionalEntryInformation = ScraperUtil.Trim(sEntryInfo, 500);
            aTxDtls.RemittanceInformation = ScraperUtil.Trim(sEntryText, 140);
            aTxDtls.MandateIdentification = ScraperUtil.Trim(sMandateId,35);
            aTxDtls.EndToEndId = ScraperUtil.Trim(sEndToEndId,35);

            // Keeps the latest date seen. A period end that is earlier than a row's booking date
            // is replaced by that booking date.
            if (tBookingDate > m_tBalanceDate)
            {
                m_tBalanceDate = tBookingDate;
            }
            // Merge this statement line:
            aStmt.Entries.InsertEntry(aEntry, /*merge*/true);

            // Done:
            return ScraperResult.Success;
        }
        protected override ScraperResult ReadCsvFinish(SepaStatement aStmt)
        {

            // balance from statement lines: => VW balance-column contains only the sum of the specific lines

            // Done:
            return ScraperResult.Success;
        }
        #endregion
    }
}
