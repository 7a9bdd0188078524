using System;
using Galvira.Csv;
using Sepa = Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperCsvCommerzbank : ScraperCsvConverter
    {
        private static string NAME = Txt.Get("ScraperCsvCommerzbank_Name");
        private static string SUFFIX = "csv";

        private DateTime m_tLastBookingDate;
        private CsvValues m_aLastCsv;
        private bool m_fSkippingRepeatedEntries;


        public ScraperCsvCommerzbank()
            : base(NAME, SUFFIX)
        { }


        /// <summary>
        /// Only the last booking date is reset; the skipping flag and last row are not cleared
        /// here.
        /// </summary>
        protected override void ResetCsv()
        {
            m_tLastBookingDate = DateTime.MinValue;
            base.ResetCsv();
        }


        protected override ScraperResult ReadCsvValues(Sepa.SepaStatement aStmt, CsvValues aCsv)
        {
            const string fld_BookingDate = "Buchungstag";
            const string fld_Valuta = "Wertstellung";
            const string fld_Type = "Umsatzart";
            const string fld_Info = "Buchungstext";
            const string fld_Amount = "Betrag";
            const string fld_Ccy = "Währung";

            const string xtr_EndToEnd = "End-to-End-Ref.";
            const string xtr_CustId = "Kundenreferenz";
            const string xtr_MandatId = "Mandatsref";
            const string xtr_CreditorId = "Gläubiger-ID";

            string sBookingDate = ScraperUtil.Trim(aCsv[fld_BookingDate], int.MaxValue);
            string sValueDate = ScraperUtil.Trim(aCsv[fld_Valuta], int.MaxValue);
            string sUmsatzart = ScraperUtil.Trim(aCsv[fld_Type], int.MaxValue);
            string sBuchungstext = ScraperUtil.Trim(aCsv[fld_Info], int.MaxValue);
            string sBetrag = ScraperUtil.Trim(aCsv[fld_Amount], int.MaxValue);
            string sCcy = ScraperUtil.Trim(aCsv[fld_Ccy], int.MaxValue);

            // A row without an amount fails the import with a localized message.
            if (string.IsNullOrEmpty(sBetrag))
            {
                return new ScraperResult(ScraperResultCode.InvalidCsvData, Txt.Get("ScraperCsvCommerzbank_NoData"), aCsv.ToString());
            }

            if (m_fSkippingRepeatedEntries)
            {
                // Once reaching the beginning of the file, Commerzbank sometimes wrap arounds and
                // thus duplicate entries. Skip over entries until encountering records that are
                // identical to the last records that were already processed.

                if (_SameCsv(m_aLastCsv, aCsv))
                {
                    m_fSkippingRepeatedEntries = false;
                }
                // The row that ends skipping is itself dropped, since it was already imported.
                return ScraperResult.Success;
            }

            Sepa.SepaTransactionDetails txDetails = new Sepa.SepaTransactionDetails();
            Sepa.SepaStatementEntry stmtEntry = Sepa.SepaStatementEntry.CreateEntry(txDetails);
            if (!string.IsNullOrEmpty(sBookingDate))
            {
                DateTime tDate = ScraperUtil.ParseDate(sBookingDate, "DMY");
                // Rows run newest to oldest; a booking date later than the previous one means the
                // export has started over, so skipping begins.
                if (m_tLastBookingDate != DateTime.MinValue && tDate > m_tLastBookingDate)
                {
                    m_fSkippingRepeatedEntries = true;
                    return ScraperResult.Success;
                }
                // The last processed dated row is kept so that skipping can stop once that row
                // reappears.
                m_aLastCsv = aCsv;
                m_tLastBookingDate = tDate;
                stmtEntry.BookingDate = tDate;
            }
            else
            {
                // A row without a booking date is treated as not yet booked and does not take part
                // in the wrap detection.
                stmtEntry.StatusCode = Sepa.SepaStatementEntryStatus.Future;
            }

            if (!string.IsNullOrEmpty(sValueDate))
            {
                stmtEntry.ValueDate = ScraperUtil.ParseDate(sValueDate, "DMY");
            }

            stmtEntry.Amount.SetValue(ScraperUtil.ParseValue(sBetrag, false));

            stmtEntry.Amount.Currency = sCcy;

            stmtEntry.AdditionalEntryInformation = sUmsatzart;

            if (!string.IsNullOrEmpty(sBuchungstext))
            {
                // Each extraction removes its label and value from the text, so the remittance
                // keeps only the rest.
                string sValue = _Extract(xtr_EndToEnd, ref sBuchungstext);
                // The bank writes this marker when no end-to-end id exists; it is stored as null
                // instead.
                if (sValue == "NOTPROVIDED")
                {
                    sValue = null;
                }
                txDetails.EndToEndId = sValue;
                txDetails.PaymentInformationIdentification = _Extract(xtr_CustId, ref sBuchungstext);
                txDetails.MandateIdentification = _Extract(xtr_MandatId, ref sBuchungstext);
                txDetails.Creditor.CreditorSchemeIdentification = _Extract(xtr_CreditorId, ref sBuchungstext);
                txDetails.RemittanceInformation = ScraperUtil.Trim(sBuchungstext, 140);
            }

            aStmt.Entries.InsertEntry(stmtEntry);

            return ScraperResult.Success;
        }


        /// <summary>
        /// Finds " Label: value", e.g. " Mandatsref: M123 rest" yields "M123" and leaves " rest"
        /// after the text before it; the value ends at the next space or at the end.
        /// </summary>
        private string _Extract(string sLabel, ref string sTxText)
        {
            string sValue = null;

            int iIdx = sTxText.IndexOf(" " + sLabel + ": ");
            if (iIdx >= 0)
            {
                int iStart = iIdx + 1 + sLabel.Length + 2;
                int iEnd = sTxText.IndexOf(' ', iStart);
                if (iEnd < 0)
                {
                    sValue = sTxText.Substring(iStart);
                    sTxText = sTxText.Substring(0, iIdx);
                }
                else
                {
                    sValue = sTxText.Substring(iStart, iEnd - iStart);
                    sTxText = sTxText.Substring(0, iIdx) + sTxText.Substring(iEnd);
                }
            }

            return sValue;
        }


        /// <summary>
        /// Rows are equal only when they have the same count of actual values and each value
        /// matches by string content.
        /// </summary>
        private static bool _SameCsv(CsvValues aCsv1, CsvValues aCsv2)
        {
            if (aCsv1.ActualValues != aCsv2.ActualValues)
            {
                return false;
            }

            for (int iIdx = 0; iIdx < aCsv1.ActualValues; iIdx++)
            {
                if (aCsv1[iIdx] != aCsv2[iIdx])
                {
                    return false;
                }
            }

            return true;
        }
    }
} // Galvira.Scraper
