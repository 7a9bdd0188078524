/*
 * Drives a credit card banking website by scraping its HTML. OnLogin goes through a multi-step CAS
 * sign-on: a pre-logon page supplies a form action and a Struts token, and a second post sends a
 * ticket and client code. It then pulls a jsessionid into m_sSessionUrl and scrapes the owner, the
 * masked card number and the balances from the landing page. Later commands all build their
 * requests on that session URL: balances come from values cached at login, statements merge
 * several CSV downloads, and documents are statement PDFs. The statement dates and IDs are fetched
 * lazily into two parallel arrays, which OnSave and OnLoad persist together with the session URL
 * and balances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.FinTS;

namespace Galvira.Scraper
    {
    ///////////////////////////////////////////////////////////////////////////

    public class ScraperSessionLbbCreditCard : ScraperSession
        {

        ///////////////////////////////////////////////////////////////////////

        public ScraperSessionLbbCreditCard()
            {
            // Root that every request URL is built on; it ends in a slash so relative paths can be
            // appended directly.
            m_sBaseUrl = "https://kreditkarten-banking.lbb.de/lbb/";
            // Sent as the ref parameter on every request, including login, logout and all
            // statement calls.
            m_sRef = "1200_LBB";
            }

 
        ///////////////////////////////////////////////////////////////////////
        // Session state

        public override void OnLoad(JsonObject js)
            {
            // Restores what OnSave wrote, so commands after a reload build their requests on the
            // same session URL and reuse cached balances.
            m_sSessionUrl = js.GetIfNotEmpty("m_sSessionUrl");
            m_aBookedBalance = Supa.SupaConverter.ProduceBalance(js["m_aBookedBalance"] as JsonObject);
            m_aExpectedBalance = Supa.SupaConverter.ProduceBalance(js["m_aExpectedBalance"] as JsonObject);
            // Both caches are cleared first, so stored data without an ID list leaves them null
            // and _GetStmtList fetches the list again on demand.
            m_vsStmtIDs = null;
            m_vtStmtDates = null;
            JsonArray jsStmtIDs = js["m_vsStmtIDs"] as JsonArray;
            if (jsStmtIDs != null)
                {
                m_vsStmtIDs = jsStmtIDs.ToStringArray();
                // Precondition: a dates entry exists whenever an IDs entry does, because the cast
                // and ToStringArray run without a null check. Dates use the same invariant
                // yyyy-MM-dd form that OnSave writes.
                m_vtStmtDates = Array.ConvertAll(((JsonArray)js["m_vtStmtDates"]).ToStringArray(),
                                                 s => DateTime.ParseExact(s, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                }
            }

        /// <summary>
        /// The two statement arrays are written only as a pair, keyed on the IDs array, which is
        /// how OnLoad reads them back.
        /// </summary>
        public override void OnSave(JsonObject js)
            {
            js.SetIfNotEmpty("m_sSessionUrl", m_sSessionUrl);
            js.SetIfNotEmpty("m_aBookedBalance", Supa.SupaConverter.ProduceJson(m_aBookedBalance));
            js.SetIfNotEmpty("m_aExpectedBalance", Supa.SupaConverter.ProduceJson(m_aExpectedBalance));
            if (m_vsStmtIDs != null)
                {
                js["m_vsStmtIDs"] = new JsonArray(m_vsStmtIDs);
                js["m_vtStmtDates"] = new JsonArray(Array.ConvertAll(m_vtStmtDates, t => t.ToString("yyyy-MM-dd")));
                }
            }

        ///////////////////////////////////////////////////////////////////////
        // Login/logout

        public override ScraperResult OnLogin(out SepaAccount[] vAccts,
                                              JsonObject jsCredential)
            {
            // Reset per-session data for each login
            m_sSessionUrl = null;
            // Clearing at each login keeps balances or a statement list from an earlier session
            // from being returned for this one.
            m_aBookedBalance = null;
            m_aExpectedBalance = null;
            m_vtStmtDates = null;
            m_vsStmtIDs = null;

            vAccts = null;
            string sUserID = (string)jsCredential["UserID"];
            string sPassword = (string)jsCredential["Password"];

            // Missing credentials fail before any request is sent.
            if (String.IsNullOrEmpty(sUserID) || String.IsNullOrEmpty(sPassword))
                {
                return ScraperResult.Failure;
                }

            ////////////

            string sHtml;
            string sUrl;

            // CAS login page
            sUrl = m_sBaseUrl + "cas/" +
                    "dispatch.do?bt_PRELON=1&ref=" + m_sRef + "&service=COS";
            // The pre-logon page supplies both the form action and the Struts token that the
            // credential post needs.
            sHtml = HttpGet(sUrl);

            // Check for error message
            string s1 = ScraperHelper.ScrapeElement(sHtml, "td", "class", "tabError");
            // An error cell here appears before any credentials were sent, so it is reported as a
            // scraper failure rather than a login failure, with tags stripped and whitespace
            // coalesced.
            if (s1 != null)
                {
                s1 = HtmlUtil.StripHtmlTags(s1);
                s1 = ScraperUtil.CoalesceSpaces(s1);
                return new ScraperResult(ScraperResultCode.ScraperFailure, s1, sHtml);
                }

            // CAS login form URL
            string sLoginUrl = ScraperHelper.ScrapeFormAction(sHtml,
                                                             "preLogonForm",
                                                             "name");
            if (sLoginUrl == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionLbbCreditCard_ErrorPreLogonNotFound"),
                                         sHtml);
                }

            // The token from the pre-logon page is echoed back unchanged in the credential post.
            string sToken = ScraperHelper
                            .ScrapeInputValue(sHtml, "org.apache.struts.taglib.html.TOKEN");
            if (sToken == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionLbbCreditCard_ErrorTokenNotFound"),
                                         sHtml);
                }


            // The fields mirror the pre-logon form submission, down to the submit button's
            // caption.
            UrlQueryParams aQuery = new UrlQueryParams();
            aQuery.Add("org.apache.struts.taglib.html.TOKEN", sToken);
            aQuery.Add("ref", m_sRef);
            aQuery.Add("service", "COS");
            aQuery.Add("user", sUserID);
            aQuery.Add("password", sPassword);
            aQuery.Add("intred", "bt_REG");
            aQuery.Add("intred", "PARAM_postprocess_NOT_FOUND");
            aQuery.Add("registration", "false");
            aQuery.Add("bt_LOGON", "Kreditkarten-Banking starten");
            sHtml = HttpPostQuery(sLoginUrl, aQuery);

            // Check for error message
            s1 = ScraperHelper.ScrapeElement(sHtml, "td", "class", "tabError");
            // An error cell after the credential post is treated as rejected credentials, and the
            // cell's text is handed to the caller as the message.
            if (s1 != null)
                {
                ScraperRange aMsg = new ScraperRange(s1);
                s1 = aMsg.HtmlText;
                return new ScraperResult(ScraperResultCode.LoginFailure, s1, sHtml);
                }

            // After a successful logon the page carries a form named "service" whose hidden ticket
            // and clientCode inputs have to be posted on to complete the CAS handoff.
            string sPostLoginUrl = ScraperHelper.ScrapeFormAction(sHtml, "service", "name");
            if (sPostLoginUrl == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionLbbCreditCard_ErrorServiceNotFound"),
                                         sHtml);
                }

            string sTicket = ScraperHelper.ScrapeInputValue(sHtml, "ticket");
            if (sTicket == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionLbbCreditCard_ErrorTicketNotFound"),
                                         sHtml);
                }

            string sClientCode = ScraperHelper.ScrapeInputValue(sHtml, "clientCode");
            if (sClientCode == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionLbbCreditCard_ErrorClientCodeNotFound"),
                                         sHtml);
                }

            aQuery = new UrlQueryParams();
            aQuery.Add("ticket", sTicket);
            aQuery.Add("clientCode", sClientCode);
            aQuery.Add("ref", m_sRef);
            aQuery.Add("ref", "false");
            sHtml = HttpPostQuery(sPostLoginUrl, aQuery);

            // Extract session ID
            string sJSessionID = _ExtractJSessionID(sHtml);
            // Without a session ID no later command can build a URL, so login fails here.
            if (sJSessionID == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionLbbCreditCard_ErrorJSessionNotFound"),
                                         sHtml);
                }
            // The session ID is embedded as a path parameter, so every later request carries the
            // session in the URL itself.
            m_sSessionUrl = m_sBaseUrl + "cos_lbb/dispatch.do;jsessionid=" + sJSessionID;

            // Scrape account details
            ScraperPage aPage = new ScraperPage(sHtml);
            // Account data sits in tables inside a td of class "daten". The first table holds the
            // owner and the second holds the balance rows, so fewer than two tables is a failure
            // with no message.
            ScraperRange[] avTables = aPage
                                        .ScrapeElementByClassname("td", "daten", ScraperElementPart.InnerHtml)
                                        .ScrapeAllElements("table", null, null, Int32.MaxValue, ScraperElementPart.InnerHtml);
            if (avTables.Length < 2)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure, null, sHtml);
                }

            // Credit card owner
            string sOwnerName = avTables[0]
                                .ScrapeElement("h2", ScraperElementPart.InnerHtml)
                                .HtmlText;
            // UserName keeps its previous value when no owner heading is found.
            if (!String.IsNullOrEmpty(sOwnerName))
                {
                UserName = sOwnerName;
                }

            // Scrape balances
            string pAccountNo = null;
            string pBooked = null;
            string pDate = null;
            string pLimit = null;
            string pExpected = null;
            ScraperRange[] avRows = avTables[1]
                                    .ScrapeElement("table", ScraperElementPart.InnerHtml)
                                    .ScrapeAllElements("tr", null, null, Int32.MaxValue, ScraperElementPart.InnerHtml);
            // Only rows with exactly two cells are read, as label/value pairs; headings and other
            // rows are skipped.
            foreach (ScraperRange aRow in avRows)
                {
                ScraperRange[] avCells = aRow
                                            .ScrapeAllElements("td", null, null, Int32.MaxValue, ScraperElementPart.InnerHtml);
                if (avCells.Length != 2)
                    {
                    continue;
                    }

                string sKey = avCells[0].HtmlText;
                string sValue = avCells[1].HtmlText;

                // Stop at the next credit card account
                if ((sKey == "Kreditkartenkonto:") && (pAccountNo != null))
                    {
                    // Only the first card's fields are kept. If the first card number had the
                    // wrong length, pAccountNo is still null, so scanning carries on into the next
                    // card's rows.
                    break;
                    }

                switch (sKey)
                    {
                    case "Kreditkartenkonto:":
                        // After squeezing, 'x' mask characters become '*'. A value that is not 16
                        // characters long skips the row, since continue applies to the enclosing
                        // foreach. The last two characters are then masked as well; for example,
                        // 123456******7890 becomes 123456******78**.
                        sValue = ScraperUtil.Squeeze(sValue);
                        sValue = sValue.Replace('x', '*');
                        if (sValue.Length != 16)
                            {
                            continue;
                            }
                        pAccountNo = sValue.Substring(0, 14) + "**";
                        break;

                    case "Kontostand:":
                        pBooked = sValue;
                        break;

                    case "Kontostand vom:":
                        pDate = sValue;
                        break;

                    case "Verfügungsrahmen:":
                        pLimit = sValue;
                        break;

                    case "Aktuell verfügbar:":
                        pExpected = sValue;
                        break;
                    }
                }

            // Convert balances.
            if (String.IsNullOrEmpty(pBooked) || String.IsNullOrEmpty(pDate))
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionLbbCreditCard_ErrorBalanceNotFound"),
                                         sHtml);
                }
            decimal lValue = _ParseValue(pBooked);
            DateTime tDate = _ParseDate(pDate);
            // The currency is fixed to EUR; any EUR prefix on the amount is removed by
            // _ParseValue.
            m_aBookedBalance = new SepaBalance(lValue,
                                               "EUR",  // assume EUR
                                               tDate,
                                               SepaBalanceType.ClosingBooked);

            // Set credit line data
            if (!String.IsNullOrEmpty(pLimit))
                {
                decimal lLimit = _ParseValue(pLimit);
                m_aBookedBalance.CreditLineAmount.Amount = lLimit;
                m_aBookedBalance.CreditLineAmount.Currency = "EUR";

                // Compute expected amount
                if (!String.IsNullOrEmpty(pExpected))
                    {
                    decimal lAvail = _ParseValue(pExpected);
                    // The expected balance is available minus limit, so it is negative while
                    // credit is in use; for example, a limit of 2000 with 1500 available gives
                    // -500. It is set only when both the limit and the available amount were
                    // scraped.
                    m_aExpectedBalance = new SepaBalance(lAvail - lLimit,
                                                         "EUR",  // assume EUR
                                                         tDate,
                                                         SepaBalanceType.Expected);
                    }
                }

            // Supported account objects
            if (ScraperUtil.IsMaskedCreditCardNo(sUserID, pAccountNo))
                {
                SepaAccount aAcct = new SepaAccount();
                aAcct.Currency = "EUR";
                aAcct.OtherSchemeNameCode = "CPAN";
                aAcct.OtherId = sUserID;
                aAcct.TypeCode = "CRDC";
                aAcct.Owner.Name = sOwnerName;
                vAccts = new SepaAccount[] { aAcct };
                }

            return ScraperResult.Success;
            }
            

        /// <summary>
        /// Logout is a GET on the session URL, and its response is not examined.
        /// </summary>
        public override void OnLogout()
            {
            // Log out.
            string sUrl = m_sSessionUrl + "?bt_LOGOUT=do&rai=0&ref=" + m_sRef;
            HttpGet(sUrl);
            }
        

        ///////////////////////////////////////////////////////////////////////
        // Commands

        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances,
                                                         SepaAccount aAcct)
            {
            // No request is made here; the balances cached at login are returned, booked first and
            // expected second. NotSupported is returned when neither was scraped.
            if ((m_aBookedBalance != null) || (m_aExpectedBalance != null))
                {
                List<SepaBalance> aBalances = new List<SepaBalance>();
                if (m_aBookedBalance != null)
                    {
                    aBalances.Add(m_aBookedBalance);
                    }
                if (m_aExpectedBalance != null)
                    {
                    aBalances.Add(m_aExpectedBalance);
                    }
                vaBalances = aBalances.ToArray();
                return ScraperResult.Success;
                }
            vaBalances = null;
            return ScraperResult.NotSupported;
            }


        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt,
                                                          SepaAccount aAcct,
                                                          DateTime tFromDate)
            {
            aStmt = null;
            ScraperResult aResult;

            List<SepaStatementEntry> aBookedEntries = new List<SepaStatementEntry>();

            string sCardEnc = aAcct.OtherId;
            string sCurrency = aAcct.Currency;
            // The account must carry the OtherId and Currency that OnLogin sets; otherwise an
            // ArgumentException is thrown before any request.
            if (String.IsNullOrEmpty(sCardEnc) ||
                String.IsNullOrEmpty(sCurrency))
                {
                throw new ArgumentException();
                }

            // First, download booked transactions as part of the current statement.
            string sUrl = m_sSessionUrl + "?rai=0&bt_TXNCSV=do&ref=" + m_sRef;
            byte[] vbCSV = HttpGetRaw(sUrl);
            // A null body from HttpGetRaw is reported as a failure with a localized message and no
            // page content.
            if (vbCSV == null)
                {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionLbbCreditCard_NoStmtEntries"),
                                         null);
                }
            aResult = _ImportCsv(vbCSV, aBookedEntries);
            if (!aResult.IsSuccess)
                {
                return aResult;
                }

            // Get list of SPDF statements.
            aResult = _GetStmtList();
            // The loop below indexes both cached arrays, so the list must have loaded successfully
            // first.
            if (!aResult.IsSuccess)
                {
                return aResult;
                }

            // For each statement whose date is not before the start of the
            // requested period, download the statement's CSV file.
            for (int i = 0; i < m_vsStmtIDs.Length; i++)
                {
                DateTime tStmtDate = m_vtStmtDates[i];
                string sStmtID = m_vsStmtIDs[i];

                // Skip statements whose date is before requested period.
                if (tStmtDate < tFromDate)
                    {
                    continue;
                    }

                // Select the statement to download
                _SelectStmt(tStmtDate, sStmtID);

                // Download CSV
                UrlQueryParams aQuery = new UrlQueryParams();
                aQuery.Add("ref", m_sRef);
                aQuery.Add("rai", "0");
                aQuery.Add("statementId", sStmtID);
                aQuery.Add("bt_STMTCSV", "do");
                string sCsvUrl = m_sSessionUrl + "?" + aQuery.ToString();
                vbCSV = HttpGetRaw(sCsvUrl);
                if (vbCSV == null)
                    {
                    return new ScraperResult(ScraperResultCode.ScraperFailure,
                                             Txt.Get("ScraperSessionLbbCreditCard_NoStmtEntries"),
                                             null);
                    }
                // Every CSV appends to the same list, so current transactions come first, followed
                // by the statements in list order.
                aResult = _ImportCsv(vbCSV, aBookedEntries);
                if (!aResult.IsSuccess)
                    {
                    return aResult;
                    }
                }

            // Create merged statement.
            aStmt = new SepaStatement("Rpt");
            // The statement is attached to the caller's account object as passed in.
            aStmt.Account = aAcct;

            // Add balances
            if(m_aBookedBalance != null)
                {
                // Only the booked balance is attached; the expected balance is left out of
                // statements.
                aStmt.Balances.Add(m_aBookedBalance);
                }

            // Add booked entries.
            foreach (SepaStatementEntry aEntry in aBookedEntries)
                {
                // Preserve existing statement ID.
                aStmt.Entries.InsertEntry(aEntry, false);
                }

            return ScraperResult.Success;
            }


        /// <summary>
        /// Lists one SPDF entry per cached statement whatever tFromDate is, with a shared localized
        /// title. No statement ID is included, so OnDownloadDocument finds the statement again by
        /// its CreDt date.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(
                                            out JsonArray jsDocList,
                                            SepaAccount aAcct, 
                                            DateTime tFromDate)
            {
            ScraperResult aResult = _GetStmtList();
            if (!aResult.IsSuccess)
                {
                jsDocList = null;
                return aResult;
                }

            jsDocList = new JsonArray();
            for (int i = 0; i < m_vtStmtDates.Length; i++)
                {
                JsonObject jsDoc = new JsonObject();
                jsDoc["FileTp"] = "SPDF";
                jsDoc["CreDt"] = JsonDate.ToDateString(m_vtStmtDates[i]);
                jsDoc["FileTtl"] = Txt.Get("ScraperSessionLbbCreditCard_FileTitle");
                jsDocList.Add(jsDoc);
                }

            return ScraperResult.Success;
            }


        public override ScraperResult OnDownloadDocument(out byte[] vbPDF,
                                                         SepaAccount aAcct,
                                                         JsonObject jsDoc)
            {
            ScraperResult aResult = _GetStmtList();
            if (!aResult.IsSuccess)
                {
                vbPDF = null;
                return aResult;
                }

            DateTime tStmtDate = JsonDate.Parse((string)jsDoc["CreDt"]);
            // Array.IndexOf takes the first statement with an equal DateTime, so when two
            // statements share a date only the first can be downloaded. An unknown date gives a
            // plain failure.
            int i = Array.IndexOf(m_vtStmtDates, tStmtDate);
            if (i < 0)
                {
                vbPDF = null;
                return ScraperResult.Failure;
                }

            string sStmtID = m_vsStmtIDs[i];
            // As with the CSVs, the statement has to be selected before its PDF URL is requested.
            _SelectStmt(tStmtDate, sStmtID);

            // Download PDF
            UrlQueryParams aQuery = new UrlQueryParams();
            aQuery.Add("ref", m_sRef);
            aQuery.Add("rai", "0");
            aQuery.Add("statementId", sStmtID);
            aQuery.Add("bt_STMTPDF", "do");
            string sPdfUrl = m_sSessionUrl + "?" + aQuery.ToString();
            vbPDF = HttpGetRaw(sPdfUrl);

            return ScraperResult.Success;
            }


        /// <summary>
        /// Fetches the list only when either cache is null; otherwise it succeeds at once using the
        /// cached arrays. A successful fetch lasts for the session and is persisted by OnSave.
        /// </summary>
        private ScraperResult _GetStmtList()
            {
            if ((m_vtStmtDates == null) ||
                (m_vsStmtIDs == null))
                {
                // Get list of available statements. This causes the CAS server to
                // return the selected statement page, so it doesn't matter which
                // statement is currently selected.
                string sUrl = m_sSessionUrl + "?bt_STMTLIST=do&rai=0&ref=" + m_sRef;
                string sHtml = HttpGet(sUrl);

                // Get date and ID of each statement
                string[] vsDates = ScraperHelper.ScrapeInputValues(sHtml, "bt_STMT");
                string[] vsIDs = ScraperHelper.ScrapeInputValues(sHtml, "statementId");
                // Dates and IDs are paired by index, so a count mismatch fails without touching
                // the cache.
                if (vsDates.Length != vsIDs.Length)
                    {
                    return new ScraperResult(ScraperResultCode.ScraperFailure,
                                             Txt.Get("ScraperSessionLbbCreditCard_ErrorStmtList"),
                                             sHtml);
                    }

                int iCount = vsDates.Length;
                m_vtStmtDates = new DateTime[iCount];
                m_vsStmtIDs = vsIDs;
                for (int i = 0; i < iCount; i++)
                    {
                    // Each date is parsed with _ParseDate, so an empty value becomes
                    // DateTime.MinValue instead of throwing.
                    m_vtStmtDates[i] = _ParseDate(vsDates[i]);
                    }
                }

            return ScraperResult.Success;
            }


        private void _SelectStmt(DateTime tStmtDate, string sStmtID)
            {
            // Select statement to download. This needs to be done, 
            // because the PDF and CSV URLs either downloads the selected
            // statement, or an error page if no statement is selected.
            UrlQueryParams aQuery = new UrlQueryParams();
            // The date goes out in the same day.month.year form that _ParseDate reads.
            aQuery.Add("bt_STMT", tStmtDate.ToString("dd.MM.yyyy")); // EU culture
            aQuery.Add("rai", "0");
            aQuery.Add("ref", m_sRef);
            aQuery.Add("statementId", sStmtID);
            HttpPostQuery(m_sSessionUrl, aQuery);
            }


        /// <summary>
        /// Converts one CSV buffer with ScraperCsvLbbCreditCard and appends its entries to the
        /// shared list. A failure result is passed straight back, and a success with a null
        /// statement adds nothing.
        /// </summary>
        private ScraperResult _ImportCsv(byte[] vbCSV, 
                                         List<SepaStatementEntry> vBookedEntries)
            {
            Trace.WriteLine("---- Import");
            // Writes the raw CSV to the trace listeners; the ASCII decoder shows any non-ASCII
            // byte as '?'.
            Trace.WriteLine(Encoding.ASCII.GetString(vbCSV));

            ScraperCsvLbbCreditCard aCsv = new ScraperCsvLbbCreditCard();
            SepaStatement aStmt;
            ScraperResult aResult = aCsv.Convert(out aStmt, vbCSV, 0, vbCSV.Length);
            if (aResult.IsSuccess && (aStmt != null))
                {
                vBookedEntries.AddRange(aStmt.Entries);
                // The entries are copied into the caller's list before the temporary statement is
                // cleared.
                aStmt.Clear();
                }
            return aResult;
            }


        private static string _ExtractJSessionID(string sUrl)
            {
            // Takes everything after "jsessionid=" up to the first '?', and a '?' must follow; for
            // example, dispatch.do;jsessionid=ABC123?x=1 yields ABC123. The search runs over page
            // HTML, despite the parameter name.
            Match aMatch = Regex.Match(sUrl, @"jsessionid=([^\?]+)\?");
            if (aMatch.Success)
                {
                return aMatch.Groups[1].Value;
                }
            return null;
            }


        /// <summary>
        /// Trims the input, returns DateTime.MinValue for empty input, and otherwise requires
        /// exactly dd.MM.yyyy; malformed text throws a FormatException.
        /// </summary>
        private static DateTime _ParseDate(string sDate)
            {
            sDate = ScraperUtil.Trim(sDate);
            if (String.IsNullOrEmpty(sDate))
                {
                return DateTime.MinValue;
                }
            return DateTime.ParseExact(sDate, 
                                       "dd.MM.yyyy", 
                                       null);  // current culture
            }

        private static decimal _ParseValue(string sValue)
            {
            // Strips a leading EUR prefix before parsing. Every caller checks for null or empty
            // first, because StartsWith would throw on null.
            if (sValue.StartsWith("EUR"))
                {
                sValue = sValue.Substring(3);
                }
            return ScraperUtil.ParseValue(sValue, false);
            }

        ///////////////////////////////////////////////////////////////////////

        private string m_sBaseUrl;
        private string m_sRef;
        /// <summary>
        /// Null until a login succeeds or OnLoad restores it; every command and logout appends its
        /// query to this value.
        /// </summary>
        private string m_sSessionUrl;

        /// <summary>
        /// The booked balance comes from the login page; the expected balance is set only when both
        /// the limit and the available amount were found.
        /// </summary>
        private SepaBalance m_aBookedBalance;
        private SepaBalance m_aExpectedBalance;

        /// <summary>
        /// Parallel arrays, where index i in one matches index i in the other; null means the
        /// statement list has not been fetched.
        /// </summary>
        private DateTime[] m_vtStmtDates;
        private string[] m_vsStmtIDs;
        }
    }
