/*
 * Logs in to a bank's web banking by screen scraping and downloads an account's turnover as CSV.
 * OnLogin fetches the login page, posts the user ID and PIN to the form's action URL, and on
 * success keeps the logout and transactions links scraped from the page that follows. OnLogout and
 * OnDownloadEntries request those links, so they rely on a successful login first.
 * OnDownloadEntries fills the transactions search form using field names scraped from the page,
 * posts it, follows the CSV link and passes the raw bytes to ImportExportPostbank, which also
 * yields the booked balance. OnDownloadBalance always reports an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	/// Represents the session state of one single session of an OnlineContactPostbank.
	/// This is a one-off connection to an account; it has an active and
	/// an inactive state; logging in makes it active, logging out makes it inactive
	/// again. A server-side timeout may also make it inactive.
	///
	/// This class contains specific code for Postbank that uses screen scraping.
	/// </summary>
	internal sealed class OnlineContactPostbankSession : OnlineContactScreenScrapingSession
	{
        internal const string POSTBANK_BASEURL = "https://banking.postbank.de/rai/";

        /// <summary>
        /// Supplies the user ID and the PIN for the login form.
        /// </summary>
        private OnlineContact   m_aContact;
        /// <summary>
        /// Both links are scraped by OnLogin from the page returned after the login post and are
        /// reset to null at the start of each login attempt.
        /// </summary>
        private string          m_sLogoutLink;
        private string          m_sTransactionsLink;

        public OnlineContactPostbankSession(OnlineContact aContact, IOnlineDocket aDocket) : base(aDocket)
        {
            m_aContact     = aContact;
        }

        protected override bool OnLogin(IList<Acct> vAcctList)
        {
            string       sPIN;
			string       sBody;
            string       sErrorMessage;
            string       sTag;
            string       sUrlLogin;
            UrlQueryParams vFormParams;

		    // A null PIN ends the login as cancelled, with an info entry, before any request is
		    // sent.
		    sPIN = m_aContact.GetPinForContact(99);
            if (sPIN == null)
            {
                Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineContactPostbank_Cancelled"));
				return false;
			}
            // Cleared before any request, so a failed login cannot leave links from an earlier
            // session behind.
            m_sLogoutLink       = null;
            m_sTransactionsLink = null;

            // The login page is fetched only so that the form's action URL can be scraped from it.
            sBody = HttpGet(POSTBANK_BASEURL+"login");

            vFormParams = new UrlQueryParams();
            vFormParams.Add("id3_hf_0", "");
            vFormParams.Add("jsDisabled", "true");
            vFormParams.Add("nutzername", m_aContact.UserID);
            vFormParams.Add("kennwort", sPIN);
            vFormParams.Add("loginButton", "Anmelden");

            sUrlLogin = ScraperHelper.ScrapeFormAction(sBody, "post", "method");

            sBody = HttpPostQuery(sUrlLogin, vFormParams);

            // A wrong login shows up as a p element with class form-error; its text, trimmed and
            // with tags removed, becomes the docket error.
            sErrorMessage = ScraperHelper.ScrapeElement(sBody, "p", "class", "form-error");
            if (sErrorMessage != null)
            {
                sErrorMessage = sErrorMessage.Trim();
                // Removes anything shaped like an HTML tag, e.g. "Wrong <b>PIN</b>" becomes "Wrong
                // PIN".
                sErrorMessage = Regex.Replace(sErrorMessage, "<[a-zA-Z\\/][^>]*>", "");
                Docket.Append(OnlineDocketIcon.Error, sErrorMessage);
                return false;
            }

            // The links are the href of the anchor inside the li elements with classes logout and
            // ng-transactions.
            sTag = ScraperHelper.ScrapeElementByClassname(sBody, "li", "logout", out sErrorMessage);
            if (sTag != null)
            {
                m_sLogoutLink = ScraperHelper.ScrapeAttribute(sTag, "a", "href");
            }

            sTag = ScraperHelper.ScrapeElementByClassname(sBody, "li", "ng-transactions", out sErrorMessage);
            if (sTag != null)
            {
                m_sTransactionsLink = ScraperHelper.ScrapeAttribute(sTag, "a", "href");
            }

            // If either link is missing, the page is not the expected one, so the login fails even
            // though no form error was shown.
            if (m_sLogoutLink == null || m_sTransactionsLink == null)
            {
                Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactPostbank_ErrorScreenScraper"));
                return false;
            }

            return true;
        }
        
        protected override void OnLogout()
        {
            // Uses the link scraped at login.
            HttpGet(m_sLogoutLink);
        }

        /// <summary>
        /// The balance comes with the turnover download (OnDownloadEntries); there is no page of
        /// its own for it.
        /// </summary>
        protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance)
        {
            aBalance = null;
            return OnlineContactResult.Error;
        }

		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, out SwiftBalance aBookedBalance)
		{
            string                  sBody;
            string                  sURL;
            UrlQueryParams          vFormParams;
            string                  sTag;
            string                  sErrorMessage;
            byte[]                  vRaw;
            ImportExportResult      nResult;
            ImportExportPostbank    aImportExport;

            aBookedBalance = null;

            // With no start date the range begins 99 days before today; the end of the range is
            // always today.
            if (tFromDate.IsNull)
            {
                tFromDate = new SwiftDate(DateTime.Today.AddDays(-99));
            }

            // The transactions page carries the search form whose field names are used below.
            sBody = HttpGet(m_sTransactionsLink);

            vFormParams = new UrlQueryParams();

            // The hidden input is posted under its id with an empty value.
            string sHiddenField = ScraperHelper.ScrapeAttribute(sBody, "input", "hidden", "type", "id");
            vFormParams.Add(sHiddenField, "");

            // The account is selected by its number as formatted by Util.FormatAcctNo.
            string sAcctNo = Util.FormatAcctNo(aAcct.AcctNo);            
            vFormParams.Add("selectForm:kontoauswahl", sAcctNo);
            vFormParams.Add("selectForm:kontoauswahlButton", "");

            // from date
            sTag = ScraperHelper.ScrapeElementByClassname(sBody, "div", "fld-date-von", out sErrorMessage);
            // Field names are read from the element inside each wrapper div, so the post follows
            // whatever names the page currently uses.
            string sFieldNameFrom = ScraperHelper.ScrapeAttribute(sTag, "input", "name");
            vFormParams.Add(sFieldNameFrom, _FormatDate(tFromDate.ToDateTime()));

            // to date
            sTag = ScraperHelper.ScrapeElementByClassname(sBody, "div", "fld-date-bis", out sErrorMessage);
            string sFieldNameTo = ScraperHelper.ScrapeAttribute(sTag, "input", "name");
            vFormParams.Add(sFieldNameTo, _FormatDate(DateTime.Today));
            
            // search criteria
            sTag = ScraperHelper.ScrapeElementByClassname(sBody, "div", "fld-search-umsatz", out sErrorMessage);
            string sFieldNameSearchText = ScraperHelper.ScrapeAttribute(sTag, "input", "name");
            vFormParams.Add(sFieldNameSearchText, "");

            // number of results
            sTag = ScraperHelper.ScrapeElementByClassname(sBody, "div", "fld-select", out sErrorMessage);
            string sFieldNameResults = ScraperHelper.ScrapeAttribute(sTag, "select", "name");
            vFormParams.Add(sFieldNameResults, "0"); // ALL

            sURL = ScraperHelper.ScrapeFormAction(sBody, "post", "method");
            // The form URL and the posted parameters go only to the trace, not to the visible
            // docket entries.
            Docket.TraceAppendLine(sURL);

            string sDebug = vFormParams.ToDebug();
            Docket.TraceAppendLine(sDebug);

            // The page returned by the search holds the CSV download link.
            sBody = HttpPostQuery(sURL, vFormParams);
            
            // Look for CSV download link
            string sDownloadLink = ScraperHelper.ScrapeLink(sBody, "action-csv", "class");
            Docket.TraceAppendLine("Download Link: " + (sDownloadLink ?? "(null)"));

            // When no bytes come back the download ends with an error and no import is tried.
            vRaw = HttpGetRaw(sDownloadLink);
            if (vRaw == null)
            {
                Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactPostbank_NoCSV"));
                return OnlineContactResult.Error;
            }

            // Debug only: show as string
            Docket.TraceAppendLine(System.Text.Encoding.Default.GetString(vRaw));

            // Import now
            aImportExport = new ImportExportPostbank();
            // The whole buffer is parsed; entries are added to vBookedEntries and the balance
            // comes out through aBookedBalance.
            nResult = aImportExport.InternalImportStmt(vRaw, 0, vRaw.Length, aAcct, vBookedEntries, out aBookedBalance);
            if (nResult != ImportExportResult.Success)
            {
                // The importer's own error text is preferred; a generic text is used when it has
                // none.
                sErrorMessage = aImportExport.ErrorText;
                if (sErrorMessage == null)
                {
                    sErrorMessage = Txt.Get("OnlineContactPostbank_ErrorImport");
                }
                Docket.Append(OnlineDocketIcon.Error, sErrorMessage);
            }

            return (nResult == ImportExportResult.Success) ? OnlineContactResult.Success : OnlineContactResult.Error;
        }

        private static string _FormatDate(DateTime tDate)
        {
            // DateTime.MinValue yields an empty field; any other date gives two-digit day and
            // month and a four-digit year, separated by dots.
            if (tDate == DateTime.MinValue)
            {
                return "";
            }
            else
            {
                return tDate.ToString("dd.MM.yyyy");
            }
        }
    }
}
