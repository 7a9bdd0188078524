/*
 * Imports a Barclays credit card CSV. ReadCsvHeader collects current balance, available credit and
 * credit line from the preamble until the booking-date header row. ReadCsvValues creates signed
 * EUR entries with booking date, optional receipt date and description. ReadCsvFinish turns the
 * preamble texts, each holding a currency and an amount, into closing, available and credit-line
 * balances. It does this only after at least one row has set m_tBalanceDate. The balances carry
 * the current time as their date, not m_tBalanceDate.
 */
using System;
using Galvira.Csv;
using Sepa = Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperCsvBarclays : ScraperCsvConverter
    {
        private static string NAME = Txt.Get("ScraperCsvBarclays_Name");
        private static string SUFFIX = "csv";

        /// <summary>
        /// Preamble texts in the form "&lt;currency&gt; &lt;amount&gt;", parsed only in
        /// ReadCsvFinish; m_tBalanceDate is raised by each row and gates the balance output.
        /// </summary>
        private string m_sBalanceValue;
        private string m_sAvailableValue;
        private string m_sCreditAmount;
        private DateTime m_tBalanceDate;

        /// <summary>
        /// Column names of the transaction table; COL_ENTRYDATE also identifies the header row that
        /// ends the preamble.
        /// </summary>
        private const string COL_ENTRYDATE = "Buchung/ Valuta";
        private const string COL_RECEIPTDATE = "Belegdatum";
        private const string COL_ENTRYTEXT = "Beschreibung";
        private const string COL_CARD = "Karte";
        private const string COL_CARDHOLDER = "Karteninhaber";
        private const string COL_VALUE = "Betrag(EUR)";


        public ScraperCsvBarclays()
            : base(NAME, SUFFIX)
        { }


        protected override void ResetCsv()
        {
            m_sBalanceValue = null;
            m_sAvailableValue = null;
            m_sCreditAmount = null;
            m_tBalanceDate = DateTime.MinValue;
        }


        protected override ScraperResult ReadCsvHeader(Sepa.SepaStatement aStmt, CsvFile aCsvFile)
        {
            bool fFoundHeaderRecord = false;

            // Unlike the Bank of Scotland reader, no blank-line check is made: every line up to
            // the header row is split into key and value, and unknown keys are ignored.
            while (!fFoundHeaderRecord)
            {
                CsvValues aLine = aCsvFile.ReadLine();

                if (aLine == null)
                {
                    break;
                }

                string sKey = ScraperUtil.Trim(aLine[0], int.MaxValue);
                string sValue = ScraperUtil.Trim(aLine[1], int.MaxValue);

                switch (sKey)
                {
                    case "Aktueller Saldo":
                        m_sBalanceValue = sValue;
                        break;

                    case "Verfügbarer Kredit":
                        m_sAvailableValue = sValue;
                        break;

                    case "Kreditrahmen":
                        m_sCreditAmount = sValue;
                        break;

                    case COL_ENTRYDATE:
                        aCsvFile.SetHeader(aLine);
                        fFoundHeaderRecord = true;
                        break;

                    default:
                        break;
                }
            }

            if (!fFoundHeaderRecord)
            {
                return ScraperResult.Failure;
            }

            return ScraperResult.Success;
        }



        protected override ScraperResult ReadCsvValues(Sepa.SepaStatement aStmt, CsvValues aCsv)
        {
            string sEntryDate = ScraperUtil.Trim(aCsv[COL_ENTRYDATE], int.MaxValue);
            string sValue = ScraperUtil.Trim(aCsv[COL_VALUE], int.MaxValue);

            // Rows without a booking date or amount are rejected with InvalidCsvData and the row
            // text, before any entry is created.
            if (string.IsNullOrEmpty(sEntryDate) || string.IsNullOrEmpty(sValue))
            {
                return new ScraperResult(ScraperResultCode.InvalidCsvData, null, aCsv.ToString());
            }

            Sepa.SepaTransactionDetails txDtls = new Sepa.SepaTransactionDetails();
            Sepa.SepaStatementEntry stmtEntry = Sepa.SepaStatementEntry.CreateEntry(txDtls);

            DateTime tDate = ScraperUtil.ParseDate(sEntryDate, "DMY");
            stmtEntry.BookingDate = tDate;

            // The amount keeps its sign from the CSV and goes through SetValue, while the currency
            // is fixed to EUR regardless of the preamble currencies.
            decimal fValue = ScraperUtil.ParseValue(sValue);
            stmtEntry.Amount.SetValue(fValue);
            stmtEntry.Amount.Currency = "EUR";

            // Transaction date
            //
            string sReceipt = ScraperUtil.Trim(aCsv[COL_RECEIPTDATE], int.MaxValue);
            // The receipt date is optional and becomes the transaction date only when present.
            if (!string.IsNullOrEmpty(sReceipt))
            {
                DateTime tTxDate = ScraperUtil.ParseDate(sReceipt, "DMY");
                txDtls.TransactionDateTime = tTxDate;
            }

            // Other transaction attributes
            //
            string sEntry = aCsv[COL_ENTRYTEXT];
            txDtls.RemittanceInformation = ScraperUtil.Trim(sEntry, 140);

            // This is the only place m_tBalanceDate is set, so a file without accepted rows
            // produces no balances in ReadCsvFinish.
            if (tDate > m_tBalanceDate)
            {
                m_tBalanceDate = tDate;
            }

            aStmt.Entries.InsertEntry(stmtEntry);

            return ScraperResult.Success;
        }


        protected override ScraperResult ReadCsvFinish(Sepa.SepaStatement aStmt)
        {
            // Balance statement
            //
            if (m_tBalanceDate != DateTime.MinValue)
            {
                // Current balance
                //
                Sepa.SepaAmount aBalanceAmount = null;
                // Each balance text is parsed only if present; a missing one leaves its amount
                // null and skips the balance built from it.
                if (!string.IsNullOrEmpty(m_sBalanceValue))
                {
                    aBalanceAmount = _GetSepaAmount(m_sBalanceValue);
                }

                // Available balance
                //
                Sepa.SepaAmount aEntitlementAmount = null;
                if (!string.IsNullOrEmpty(m_sAvailableValue))
                {
                    aEntitlementAmount = _GetSepaAmount(m_sAvailableValue);
                }

                // Credit amount
                //
                Sepa.SepaAmount aCreditLineAmount = null;
                if (!string.IsNullOrEmpty(m_sCreditAmount))
                {
                    aCreditLineAmount = _GetSepaAmount(m_sCreditAmount);
                }

                Sepa.SepaAmount aCreditLimitAmount = null;
                if (aEntitlementAmount != null && aCreditLineAmount != null)
                {
                    aCreditLimitAmount = new Sepa.SepaAmount("Amt", true);
                    aCreditLimitAmount.SetValue(aEntitlementAmount.Value - aCreditLineAmount.Value);
                    aCreditLimitAmount.Currency = aCreditLineAmount.Currency;
                }

                // Account balance
                //
                if (aBalanceAmount != null)
                {
                    // The current balance is reported as Closing with the credit line attached but
                    // marked as not included.
                    Sepa.SepaBalance b = _GetSepaBalance(aBalanceAmount, Sepa.SepaBalanceType.Closing, aCreditLineAmount, false);
                    aStmt.Balances.Add(b);
                }

                // Account entitlement
                //
                if (aEntitlementAmount != null)
                {
                    // The available amount is the only balance flagged as including the credit
                    // line.
                    Sepa.SepaBalance b = _GetSepaBalance(aEntitlementAmount, Sepa.SepaBalanceType.Available, aCreditLineAmount, true);
                    aStmt.Balances.Add(b);
                }

                // Total credit limit
                //
                if (aCreditLimitAmount != null)
                {
                    Sepa.SepaBalance b = _GetSepaBalance(aCreditLimitAmount, Sepa.SepaBalanceType.CreditLine, aCreditLineAmount, false);
                    aStmt.Balances.Add(b);
                }
            }

            return ScraperResult.Success;
        }


        private static Sepa.SepaAmount _GetSepaAmount(string sValue)
        {
            // The text must contain a space, or Substring(0, -1) throws. "EUR -50" splits into
            // currency "EUR" and amount "-50"; the minus is noted, "50" is parsed and then negated
            // to -50.
            int iIdx = sValue.IndexOf(" ");
            string sCcy = sValue.Substring(0, iIdx);
            string sAmount = sValue.Substring(iIdx + 1);
            // Characters before the first digit are dropped; a leading minus is applied afterwards.
            bool fNegative = sAmount.TrimStart().StartsWith("-");
            sAmount = _RemoveExcessSign(sAmount);
            decimal fValue = ScraperUtil.ParseValue(sAmount, false);
            if (fNegative)
            {
                fValue = -fValue;
            }

            Sepa.SepaAmount aSepaAmount = new Sepa.SepaAmount("Amt", true);
            aSepaAmount.SetValue(fValue);
            aSepaAmount.Currency = sCcy;
            return aSepaAmount;
        }


        /// <summary>
        /// Returns the text from its first digit onward: "- 50" becomes "50", a text starting with
        /// a digit is returned unchanged, and a text without digits becomes an empty string.
        /// </summary>
        private static string _RemoveExcessSign(string input)
        {
            int iIdx = 0;
            for (; iIdx < input.Length; iIdx++)
            {
                if (Sepa.SepaUtil.IsNumeric(input[iIdx]))
                {
                    break;
                }
            }
            if (iIdx > 0)
            {
                return input.Substring(iIdx);
            }

            return input;
        }


        private static Sepa.SepaBalance _GetSepaBalance(
            Sepa.SepaAmount aSepaAmount, Sepa.SepaBalanceType nBalanceType,
            Sepa.SepaAmount aCreditLineAmount, bool bCreditLineIncluded)
        {
            // The balance date is the current time at conversion, not a date from the file.
            Sepa.SepaBalance SepaBalance = new Sepa.SepaBalance(
                aSepaAmount.Value,
                aSepaAmount.Currency,
                DateTime.Now,
                nBalanceType);

            // Amount and currency of the credit line are copied onto the balance together with the
            // caller's inclusion flag; without a credit line those fields stay as the constructor
            // left them.
            if (aCreditLineAmount != null)
            {
                SepaBalance.CreditLineAmount.Amount = aCreditLineAmount.Amount;
                SepaBalance.CreditLineAmount.Currency = aCreditLineAmount.Currency;
                SepaBalance.CreditLineIncluded = bCreditLineIncluded;
            }

            return SepaBalance;
        }


        private static Sepa.SepaBalance _GetSepaBalance(string sValue, DateTime tBalanceDate, Sepa.SepaBalanceType nBalanceType)
        {
            int iIdx = sValue.IndexOf(" ");
            string sCcy = sValue.Substring(0, iIdx);
            decimal fValue = ScraperUtil.ParseValue(sValue.Substring(iIdx + 1), false);

            Sepa.SepaBalance SepaBalance = new Sepa.SepaBalance(
                fValue,
                sCcy,
                tBalanceDate,
                nBalanceType);

            return SepaBalance;
        }
    } // ScraperCsvBarclays
} // Galvira.Scraper
