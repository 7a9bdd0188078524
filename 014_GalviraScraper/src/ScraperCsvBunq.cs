/*
 * Converts a Bunq CSV export into SEPA entries, looking columns up by their header names. Each row
 * needs an amount and at least one of three date columns. The Date column, if filled, sets both
 * booking and value date; otherwise Payment Date and Interest Date are used. The amount's sign
 * decides whether the counterparty is stored as creditor or debtor, with its account as an IBAN
 * when valid and otherwise as a plain identifier.
 */
using System;
using Galvira.Csv;
using JS = Galvira.Json;
using Sepa = Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Converts a CSV bank statement of Bunq Bank into statement entries.
    /// </summary>
    public class ScraperCsvBunq : ScraperCsvConverter
    {
        private static string NAME = Txt.Get("ScraperCsvBunq_Name");
        private static string SUFFIX = "csv";

        private enum CsvStmtIndex
        {
            Date = 0,
            Amount,
            Account,
            Counterparty,
            Name,
            Description
        }

        /// <summary>
        /// Header names used to look up each value; rows are read by name, not position.
        /// </summary>
        const string COL_DATE = "Date";
        const string COL_PAYMENT_DATE = "Payment Date";
        const string COL_INTEREST_DATE = "Interest Date";
        const string COL_AMOUNT = "Amount";
        const string COL_ACCOUNT = "Account";
        const string COL_COUNTERPARTY = "Counterparty";
        const string COL_NAME = "Name";
        const string COL_DESCRIPTION = "Description";


        public ScraperCsvBunq()
            : base(NAME, SUFFIX)
        { }


        protected override ScraperResult ReadCsvValues(Sepa.SepaStatement aStmt, CsvValues aCsv)
        {
            string sDate = ScraperUtil.Trim(aCsv[COL_DATE], int.MaxValue);
            string sPaymentDate = ScraperUtil.Trim(aCsv[COL_PAYMENT_DATE], int.MaxValue);
            string sInterestDate = ScraperUtil.Trim(aCsv[COL_INTEREST_DATE], int.MaxValue);
            string sAmount = ScraperUtil.Trim(aCsv[COL_AMOUNT], int.MaxValue);

            // && binds tighter than ||, so a row is rejected when all three dates are empty or
            // when the amount is empty, whichever applies.
            if (string.IsNullOrEmpty(sDate) && string.IsNullOrEmpty(sInterestDate) && string.IsNullOrEmpty(sPaymentDate) || string.IsNullOrEmpty(sAmount))
            {
                return new ScraperResult(ScraperResultCode.InvalidCsvData, null, aCsv.ToString());
            }

            Sepa.SepaTransactionDetails txDtls = new Sepa.SepaTransactionDetails();
            Sepa.SepaStatementEntry stmtEntry = Sepa.SepaStatementEntry.CreateEntry(txDtls);

            // Without Date, booking and value dates come from two different columns and can
            // differ; with Date, both are the same day.
            if (string.IsNullOrEmpty(sDate))
            {
                DateTime tPaymentDate = ScraperUtil.ParseDate(sPaymentDate, "DMY");
                DateTime tInterestDate = ScraperUtil.ParseDate(sInterestDate, "DMY");

                stmtEntry.BookingDate = tPaymentDate;
                stmtEntry.ValueDate = tInterestDate;
            }
            else
            {
                DateTime tDate = ScraperUtil.ParseDate(sDate, "DMY");
                stmtEntry.BookingDate = tDate;
                stmtEntry.ValueDate = stmtEntry.BookingDate;

            }

            // The amount keeps its CSV sign, and the currency is always set to EUR.
            decimal fAmount = ScraperUtil.ParseValue(sAmount, false);
            stmtEntry.Amount.SetValue(fAmount);
            stmtEntry.Amount.Currency = "EUR";

            string sDescription = aCsv[COL_DESCRIPTION];
            txDtls.RemittanceInformation = ScraperUtil.Trim(sDescription, 140);

            // Other account
            //
            string sCounterparty = ScraperUtil.Trim(aCsv[COL_COUNTERPARTY], 34);
            // The counterparty is cut to 34 characters, the maximum IBAN length, and the name to
            // 70 before either is assigned.
            string sName = ScraperUtil.Trim(aCsv[COL_NAME], 70);

            // Money going out (negative) makes the counterparty the creditor; zero and positive
            // amounts make it the debtor.
            if (fAmount < 0.0m)
            {
                txDtls.Creditor.Name = sName;
                // A string that fails IBAN validation is still kept, as OtherId, so the
                // counterparty account is not lost.
                if (Sepa.SepaIBAN.IsValid(sCounterparty))
                {
                    txDtls.CreditorAccount.IBAN = new Sepa.SepaIBAN(sCounterparty);
                }
                else
                {
                    txDtls.CreditorAccount.OtherId = sCounterparty;
                }
            }
            else
            {
                txDtls.Debtor.Name = sName;
                if (Sepa.SepaIBAN.IsValid(sCounterparty))
                {
                    txDtls.DebtorAccount.IBAN = new Sepa.SepaIBAN(sCounterparty);
                }
                else
                {
                    txDtls.DebtorAccount.OtherId = sCounterparty;
                }
            }

            aStmt.Entries.InsertEntry(stmtEntry);

            return ScraperResult.Success;
        }
    }

} // Galvira.Scraper
