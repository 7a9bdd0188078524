/*
 * Imports a Bank of Scotland CSV statement. ReadCsvHeader scans the preamble lines for account
 * number, currency, balance and a balance date until the row whose first field is the value-date
 * column name, and registers that row as the header. ReadCsvValues turns each row into an entry
 * with separate debit and credit columns and moves the balance date forward. ReadCsvFinish adds a
 * closing balance when both a date and a balance value are known. ResetCsv clears the shared
 * fields.
 */
using System;
using Galvira.Csv;
using Sepa = Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperCsvBankOfScotland : ScraperCsvConverter
    {
        private static string NAME = Txt.Get("ScraperCsvBankOfScotland_Name");
        private static string SUFFIX = "CSV";

        /// <summary>
        /// State shared by the three read steps: filled from the preamble, m_tBalanceDate also
        /// raised per row, and currency plus balance fields consumed when entries and the closing
        /// balance are built.
        /// </summary>
        private string m_sAcctNo;
        private string m_sCurrency;
        private string m_sBalanceValue;
        private DateTime m_tBalanceDate;

        /// <summary>
        /// Column names of the transaction table; COL_VALUEDATE also marks the row where the
        /// preamble ends.
        /// </summary>
        private const string COL_VALUEDATE = "Wertstellung";
        private const string COL_ENTRYTEXT = "Verwendungszweck";
        private const string COL_DEBITVALUE = "Soll";
        private const string COL_CREDITVALUE = "Haben";


        public ScraperCsvBankOfScotland()
            : base(NAME, SUFFIX)
        { }


        /// <summary>
        /// Returning the fields to null and MinValue keeps values from an earlier read out of the
        /// balance that ReadCsvFinish builds.
        /// </summary>
        protected override void ResetCsv()
        {
            m_sAcctNo = null;
            m_sCurrency = null;
            m_sBalanceValue = null;
            m_tBalanceDate = DateTime.MinValue;
        }


        protected override ScraperResult ReadCsvHeader(Sepa.SepaStatement aStmt, CsvFile aCsvFile)
        {
            bool fFoundHeaderRecord = false;

            // Reads line by line until the header row is found or the file ends (ReadLine returns
            // null); blank lines are skipped, and unknown keys fall to the default case.
            while (!fFoundHeaderRecord)
            {
                CsvValues aLine = aCsvFile.ReadLine();

                if (aLine == null)
                {
                    break;
                }

                if (aLine.IsEmpty)
                {
                    continue;
                }

                string sKey = ScraperUtil.Trim(aLine[0], int.MaxValue);
                string sValue = ScraperUtil.Trim(aLine[1], int.MaxValue);

                switch(sKey)
                {
                    case "Kontonummer:":
                        m_sAcctNo = sValue;
                        break;

                    case "Kontowährung:":
                        m_sCurrency = sValue;
                        break;

                    case "Guthaben:":
                        m_sBalanceValue = sValue;
                        break;

                    case COL_VALUEDATE:
                        aCsvFile.SetHeader(aLine);
                        fFoundHeaderRecord = true;
                        break;

                    default:
                        // A key ending in ")" is taken to carry the balance date in its last 11
                        // characters: a ten-character DMY date such as dd.mm.yyyy followed by the
                        // closing parenthesis, parsed as DMY.
                        if (sKey.EndsWith(")"))
                        {
                            int iIndex = sKey.Length - 11;
                            m_tBalanceDate = ScraperUtil.ParseDate(sKey.Substring(iIndex), "DMY");
                        }
                        break;
                }
            }

            // Finding the header row is not enough: the file is rejected unless the value-date
            // column exists and at least one of the debit or credit columns does.
            if (aCsvFile.IndexOf(COL_VALUEDATE) < 0 || (aCsvFile.IndexOf(COL_DEBITVALUE) < 0 && aCsvFile.IndexOf(COL_CREDITVALUE) < 0))
            {
                fFoundHeaderRecord = false;
            }

            // The EUR default is applied before the failure check, so the currency is set even
            // when the header step fails.
            if (string.IsNullOrEmpty(m_sCurrency))
            {
                m_sCurrency = "EUR";
            }

            if (!fFoundHeaderRecord)
            {
                return ScraperResult.Failure;
            }

            return ScraperResult.Success;
        }



        protected override ScraperResult ReadCsvValues(Sepa.SepaStatement aStmt, CsvValues aCsv)
        {
            string sEntryText = aCsv[COL_ENTRYTEXT];
            string sValueDate = aCsv[COL_VALUEDATE];
            string sDebitValue = aCsv[COL_DEBITVALUE];
            string sCreditValue = aCsv[COL_CREDITVALUE];

            decimal fCreditValue = 0;
            decimal fDebitValue = 0;
            if (!string.IsNullOrEmpty(sCreditValue))
            {
                fCreditValue = ScraperUtil.ParseValue(sCreditValue, false);
            }
            if (!string.IsNullOrEmpty(sDebitValue))
            {
                fDebitValue = ScraperUtil.ParseValue(sDebitValue, false);
            }

            DateTime tDate = ScraperUtil.ParseDate(sValueDate, "DMY");

            // A row needs a parsable date and exactly one positive side. Debit 12,50 with an empty
            // credit passes, while both empty (0 and 0) or both filled with positive values fail
            // with InvalidCsvData carrying the row text.
            if (tDate == DateTime.MinValue || fCreditValue > 0.0m == fDebitValue > 0.0m)
            {
                return new ScraperResult(ScraperResultCode.InvalidCsvData, null, aCsv.ToString());
            }

            Sepa.SepaTransactionDetails  txDtls = new Sepa.SepaTransactionDetails();
            Sepa.SepaStatementEntry stmtEntry = Sepa.SepaStatementEntry.CreateEntry(txDtls);

            stmtEntry.ValueDate = stmtEntry.BookingDate = tDate;

            // The balance date ends up as the latest of the preamble date and all entry dates, and
            // that date is used for the closing balance.
            if (tDate > m_tBalanceDate)
            {
                m_tBalanceDate = tDate;
            }

            // The amount is stored unsigned; the direction comes only from the credit/debit
            // indicator.
            if (fCreditValue > 0.0m)
            {
                stmtEntry.Amount.Amount = fCreditValue;
                stmtEntry.Amount.CreditDebitIndicator = Sepa.SepaCreditDebitIndicator.CRDT;
            }
            else
            {
                stmtEntry.Amount.Amount = fDebitValue;
                stmtEntry.Amount.CreditDebitIndicator = Sepa.SepaCreditDebitIndicator.DBIT;
            }

            stmtEntry.Amount.Currency = m_sCurrency;

            if (!string.IsNullOrEmpty(sEntryText))
            {
                // Colons in the purpose text become line breaks before the 140-character limit is
                // applied, and each line break counts toward that limit.
                sEntryText = sEntryText.Replace(":", Environment.NewLine);
                txDtls.RemittanceInformation = ScraperUtil.Trim(sEntryText, 140);
            }

            aStmt.Entries.InsertEntry(stmtEntry);

            return ScraperResult.Success;
        }


        protected override ScraperResult ReadCsvFinish(Sepa.SepaStatement aStmt)
        {
            // Account balance statement
            //
            if (m_tBalanceDate != DateTime.MinValue && !string.IsNullOrEmpty(m_sBalanceValue))
            {
                // Unlike the row values, the balance uses the one-argument ParseValue overload.
                Sepa.SepaBalance SepaBalance = new Sepa.SepaBalance(
                    ScraperUtil.ParseValue(m_sBalanceValue), 
                    m_sCurrency, 
                    m_tBalanceDate,
                    Sepa.SepaBalanceType.Closing);
                aStmt.Balances.Add(SepaBalance);
            }

            return ScraperResult.Success;
        }
    }

} // Galvira.Scraper
