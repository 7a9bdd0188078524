using System;
using System.Text.RegularExpressions;
using Galvira.Csv;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Converts a CSV file from DKB Visa Card into a <see cref="SepaStatement"/>.
    /// </summary>
    public class ScraperCsvDkbVisa : ScraperCsvConverter
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScraperCsvDkbVisa()
            : base(NAME, SUFFIX, null)
        { }

        #region Private members
        private static string NAME = Txt.Get("ScraperCsvDkbVisa_Name");
        private static string SUFFIX = "csv";
        #endregion

        #region ScraperCsvConverter overrides
        protected override void ResetCsv()
        {
            m_aBalance = null;
        }
        protected override ScraperResult ReadCsvHeader(SepaStatement aStmt, CsvFile aCsvFile)
        {
            // Use "Export als CSV-Datei" link on the "Kreditkartenabrechnung" page.

            // The CSV file contains information that can be used to initialize
            //  the balance but must be encoded the following way:
            //
            //  ; Saldo:; 3.567,89 EUR             ; oder ; Saldo:; EUR
            //  ; Datum:; 4.  Juli 2013             ;        ; Datum:; Label

            // Read header lines:
            string sBalanceValue = null;
            string sBalanceDate = null;
            // Lines are read until one of the two known header titles shows up; Saldo and Datum
            // lines before it set the balance.
            for (bool bContinue = true; bContinue == true; )
            {
                // Read the next line:
                CsvValues aCsvValues = aCsvFile.ReadLine();
                if (aCsvValues == null)
                {
                    // Running out of lines before a header row is fatal, since no column names are
                    // known.
                    return new ScraperResult(
                        ScraperResultCode.InvalidCsvData,
                        Txt.Get("ScraperCsvDkbVisa_HeaderNotFound")
                        );
                }

                // Parse field:
                string sName = aCsvValues[0];
                if (sName == "Saldo:")
                    sBalanceValue = ScraperUtil.Trim(aCsvValues[1]);
                else if (sName == "Datum:")
                    sBalanceDate = ScraperUtil.Trim(aCsvValues[1]);

                // Continue until header found:
                else if (sName == "Umsatz abgerechnet")
                {
                    aCsvFile.SetHeader(aCsvValues);
                    bContinue = false;
                }
                else if (sName == "Umsatz abgerechnet und nicht im Saldo enthalten")
                {
                    aCsvFile.SetHeader(aCsvValues);
                    bContinue = false;
                }
            }

            // Update header balance:
            if (!String.IsNullOrEmpty(sBalanceValue)
                && !String.IsNullOrEmpty(sBalanceDate))
            {
                // The balance is only built when both value and date were found; a bad format
                // gives null, which is only traced.
                m_aBalance = _ParseBalance(sBalanceValue, sBalanceDate);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("ScraperCsvDkbVisa: No balance in header!");
                // not a fatal error
            }

            // Done:
            return ScraperResult.Success;
        }
        protected override ScraperResult ReadCsvValues(SepaStatement aStmt, CsvValues aCsv)
        {
            // Extract fields:
            string sValueDate = ScraperUtil.Trim(
                aCsv["Wertstellung"]
                );
            string sBookingDate = ScraperUtil.Trim(
                aCsv["Belegdatum"]
                );
            string sCreditorName = ScraperUtil.Trim(
                aCsv["Beschreibung"]
                );
            string sAmount = ScraperUtil.Trim(
                aCsv["Betrag (EUR)"]
                );
            string sForeignAmount = ScraperUtil.Trim(
                aCsv[5] // "Ursprünglicher Betrag"
                );

            // Check fields:
            if (String.IsNullOrEmpty(sValueDate)
                || String.IsNullOrEmpty(sBookingDate)
                || String.IsNullOrEmpty(sAmount))
            {
                // Ignore, because the "summary" rows do not contain a balance.
                return ScraperResult.Success;
            }

            // Ignore the summary balance entry at the end:
            if (Regex.IsMatch(sCreditorName, "offene Ums.tze gesamt"))
                return ScraperResult.Success;

            // Parse fields:
            SepaTransactionDetails aTxDtls
                = new SepaTransactionDetails();
            SepaStatementEntry aEntry
                = SepaStatementEntry.CreateEntry(aTxDtls);
            DateTime tBookingDate = ScraperUtil.ParseDate(sBookingDate, "DMY");
            DateTime tValueDate = ScraperUtil.ParseDate(sValueDate, "DMY");
            decimal nAmount = ScraperUtil.ParseValue(sAmount);
            aEntry.BookingDate = tBookingDate;
            aEntry.ValueDate = tValueDate;
            aTxDtls.TransactionDateTime = tBookingDate;
            aEntry.Amount.SetValue(nAmount);
            aEntry.Amount.Currency = "EUR";
            aTxDtls.RemittanceInformation = ScraperUtil.Trim(sCreditorName, 140);

            // evtl. original Betrag abgespaltet?...
            if (!string.IsNullOrEmpty(sForeignAmount))
            {
                try
                {
                    // z.B. "-63,00 USD" doch bei Eintrag (Ergebniszeile ohne "Ursprünglicher Betrag")  ""
                    if (Regex.IsMatch(sForeignAmount, @"^[-0-9.,]+\s[A-Z]{3}$"))
                    {
                        var strCurrency = sForeignAmount.Substring(sForeignAmount.Length - 3);
                        // Length minus 4 cuts off the space and the three-letter code; the amount
                        // is stored without sign, so the direction comes from the EUR amount.
                        var fAmount = ScraperUtil.ParseValue(sForeignAmount.Substring(0, sForeignAmount.Length - 4));
                        aTxDtls.InstructedAmount.Amount= Math.Abs(fAmount);
                        aTxDtls.InstructedAmount.Currency = strCurrency;
                    }
                }
                catch
                {
                    // keine weitere Behandlung notwendig
                }
            }

            // Merge this statement line:
            aStmt.Entries.InsertEntry(aEntry, /*merge*/true);

            // Done:
            return ScraperResult.Success;
        }
        protected override ScraperResult ReadCsvFinish(SepaStatement aStmt)
        {
            // Add header balance?...
            if (m_aBalance != null)
                aStmt.Balances.Add(m_aBalance);

            // Done:
            return ScraperResult.Success;
        }
        #endregion

        #region Private members
        private SepaBalance m_aBalance = null;

        private SepaBalance _ParseBalance(string sBalanceValueAndCurrency, string sBalanceDate)
        {
            // Check for split error:
            string[] vsBalanceParts = sBalanceValueAndCurrency.Split();
            if (vsBalanceParts.Length != 2)
            {
                System.Diagnostics.Trace.WriteLine("ScraperCsvDkbVisa: Failed to split balance value!");
                return null;  // not fatal
            }

            // Check for empty strings:
            string sBalance = ScraperUtil.Trim(vsBalanceParts[0]);
            string sCurrency = ScraperUtil.Trim(vsBalanceParts[1]);
            if (String.IsNullOrEmpty(sBalance) || String.IsNullOrEmpty(sCurrency))
            {
                System.Diagnostics.Trace.WriteLine("ScraperCsvDkbVisa: Empty balance value or currency!");
                return null;  // not fatal
            }
            if (sCurrency.Length != 3)
            {
                System.Diagnostics.Trace.WriteLine("ScraperCsvDkbVisa: Invalid currency code in balance!");
                return null;  // not fatal
            }

            // Parse:
            decimal aValue = ScraperUtil.ParseValue(sBalance, /*bDebit*/true);
            DateTime aDate = ScraperUtil.ParseDate(sBalanceDate, "DMY");
            return new SepaBalance(aValue, sCurrency, aDate,
                SepaBalanceType.ClosingAvailable
                );
        }
        #endregion
    }
}
