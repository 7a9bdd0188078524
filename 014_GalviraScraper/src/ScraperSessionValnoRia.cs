/*
 * Logs into one bank portal by filling its HTML login form, then scrapes the customer's identity,
 * customer number, advisor contact details and three working links from the pages that follow. The
 * stored mailbox link doubles as the "logged in" marker: OnLoad/OnSave persist it, and the
 * document methods throw when it is empty. OnDownloadDocumentList walks the paged mailbox once,
 * opening each message's detail page, caches the results, and turns each cached entry into a JSON
 * record for the requested account. OnDownloadDocument cannot address a message directly, so it
 * re-runs a one-day search and reopens detail pages until a file ID matches. SendMessage fills the
 * new-mail form, optionally after a multipart attachment upload that replaces the form page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    public class ScraperSessionValnoRia : ScraperSession
    {
        public ScraperSessionValnoRia()
        {
        }

        /// <summary>
        /// When true, _ConvertDocument drops every document that cannot be tied to an account
        /// through its PDF file name, instead of keeping it as a generic document.
        /// </summary>
        public bool AcctDocumentsOnly
        {
            get { return m_fAcctDocumentsOnly; }
            set { m_fAcctDocumentsOnly = value; }
        }

        /// <summary>
        /// Filled during OnLogin from the login-information page; null or empty until that page was
        /// found and had a matching label. _ConvertDocument compares it with the requested account
        /// number.
        /// </summary>
        public string Kundennummer
        {
            get { return GetUserDetails(USERDETAILS_KUNDENNUMMER); }
        }

        /// <summary>
        /// The advisor contact properties below are read from user details that OnLogin sets from
        /// itemprop markup on the last page it fetched.
        /// </summary>
        public string CSName
        {
            get { return GetUserDetails(USERDETAILS_CSNAME); }
        }

        public string CSJobTitle
        {
            get { return GetUserDetails(USERDETAILS_CSJOBTITLE); }
        }

        public string CSTelephone
        {
            get { return GetUserDetails(USERDETAILS_CSTELEPHONE); }
        }

        public string CSTelephoneURL
        {
            get { return GetUserDetails(USERDETAILS_CSTELEPHONEURL); }
        }

        /// <summary>
        /// Only the three links are restored; the document cache is not, so the first list request
        /// after a reload scrapes the mailbox again.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            m_sPostkorbLink = js.GetIfNotEmpty("m_sPostkorbLink");
            m_sSearchLink   = js.GetIfNotEmpty("m_sSearchLink");
            m_sNewMailLink  = js.GetIfNotEmpty("m_sNewMailLink");
        }

        public override void OnSave(JsonObject js)
        {
            js.SetIfNotEmpty("m_sPostkorbLink", m_sPostkorbLink);
            js.SetIfNotEmpty("m_sSearchLink",   m_sSearchLink);
            js.SetIfNotEmpty("m_sNewMailLink",  m_sNewMailLink);
        }

        /// <summary>
        /// All links and the document cache are cleared first, so a failed or partial login never
        /// leaves links from an earlier session behind.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;

            m_sPostkorbLink = null;
            m_sSearchLink   = null;
            m_sNewMailLink  = null;

            m_vDocuments    = null;

            string sUserId = (string)jsCredential["UserID"];
            string sPW     = (string)jsCredential["Password"];

            if(string.IsNullOrEmpty(sUserId) || string.IsNullOrEmpty(sPW))
            {
                return ScraperResult.Failure;
            }

            string sPage = HttpGet("https://www.valnoria.de/ptlweb/WebPortal?bankid=8008");
            if(string.IsNullOrEmpty(sPage))
            {
                return ScraperResult.Failure;
            }

            string          sPostLink;
            // The form is read with its hidden fields and post target; fewer than two parameters
            // is taken to mean the login form was not on the page.
            UrlQueryParams  vLoginParams1 = ScraperHelper.ScrapeFormParams(out sPostLink, sPage, "form1", "name");
            if(vLoginParams1 == null || vLoginParams1.Count < 2)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorLoginNotFound"), sPage);
            }

            vLoginParams1.Set("pruefenPIN_V01_VO.strVrKennungOderAlias", sUserId);
            vLoginParams1.Set("pruefenPIN_V01_VO.txtKkdPwTrp", sPW);
            vLoginParams1.Set("event___login", "Login");

            // The entered user ID and password are added to the scraped hidden fields, and the
            // login button's event name is posted with them.
            sPage = HttpPostQuery(sPostLink, vLoginParams1);

            // Fetch and handle a login error.
            //
            int iError = sPage.IndexOf("gad-errorIcon");
            // The error icon's text is taken from the first gad-text span after the icon, and tags
            // are stripped so the user sees plain text.
            if(iError > 0)
            {
                string sError = ScraperHelper.ScrapeElementByClassname(sPage.Substring(iError), "span", "gad-text",
                    ignoreLineBreaks:false);
                sError = HtmlUtil.StripHtmlTags(sError);
                return new ScraperResult(ScraperResultCode.LoginFailure, sError);
            }

            // Look for links to pages we could fetch.
            //
            m_sPostkorbLink = ScraperHelper.ScrapeLinkContaining(sPage, "Postkorb");
            // Without this link the session has nothing to scrape documents from, so login is
            // reported as a scraper failure even though the credentials were accepted.
            if(string.IsNullOrEmpty(m_sPostkorbLink))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorPostkorbLinkNotFound"), sPage);
            }

            // The identification page is optional. When it is fetched, sPage is replaced, so every
            // later lookup below runs on that page rather than on the post-login page.
            string sIdLink = ScraperHelper.ScrapeLinkContaining(sPage, "tellalixKennung");
            if(!string.IsNullOrEmpty(sIdLink))
            {
                sPage = HttpGet(sIdLink);

                ScraperPage aScrapeIdPage = new ScraperPage(sPage);

                ScraperRange aIdForm = aScrapeIdPage.ScrapeElement("div", "aria-label", "Formular",
                    ScraperElementPart.InnerHtml);
                aIdForm = aIdForm.ScrapeElementByClassname("span", "gad-text", ScraperElementPart.InnerHtml);

                // NullTrim with int.MaxValue keeps the full trimmed text; an empty result becomes
                // null as the function name implies.
                UserIdentification = ScraperUtil.NullTrim(aIdForm.HtmlText, int.MaxValue);
            }

            // Searched in whichever page was fetched last. Each gad-block div inside the form
            // holds one label/value pair; only the "Name" and "Kundennummer" labels are used, and
            // others are ignored.
            sIdLink = ScraperHelper.ScrapeLinkContaining(sPage, "Login-Informationen");
            if(!string.IsNullOrEmpty(sIdLink))
            {
                sPage = HttpGet(sIdLink);

                ScraperPage aScrapeInfoPage = new ScraperPage(sPage);

                ScraperRange aInfoForm   = aScrapeInfoPage.ScrapeElement("div", "aria-label", "Formular",
                    ScraperElementPart.InnerHtml);
                ScraperRange[] aScrapeInfo = aInfoForm.ScrapeAllElements("div", "class", "gad-block", int.MaxValue,
                    ScraperElementPart.InnerHtml);

                foreach(ScraperRange aInfoDiv in aScrapeInfo)
                {
                    ScraperRange aInfoLabel = aInfoDiv.ScrapeElement("label", ScraperElementPart.InnerHtml);
                    ScraperRange aInfoText  = aInfoDiv.ScrapeElement("span", "class", "gad-text",
                        ScraperElementPart.InnerHtml);

                    switch(aInfoLabel.HtmlText)
                    {
                    case "Name":
                        UserName = aInfoText.HtmlText;
                        break;
                    case "Kundennummer":
                        SetUserDetails(USERDETAILS_KUNDENNUMMER, aInfoText.HtmlText);
                        break;
                    }

                }
            }

            // The new-mail link is found by its title attribute; when missing, SendMessage later
            // returns NotSupported.
            m_sNewMailLink = ScraperHelper.ScrapeLink(sPage, "Schreiben Sie uns", "title");

            // Scrape the CS's name (stupidly, it's in the HTML itemprop).
            //
            string sCSName = ScraperHelper.ScrapeElement(sPage, "span", "itemprop", "name");
            // CoalesceSpaces collapses the runs of whitespace the markup puts inside the name.
            SetUserDetails(USERDETAILS_CSNAME, ScraperUtil.CoalesceSpaces(sCSName));

            // Scrape the CS's job title.
            //
            string sCSJobTitle = ScraperHelper.ScrapeElement(sPage, "span", "itemprop", "jobTitle");
            SetUserDetails(USERDETAILS_CSJOBTITLE, ScraperUtil.CoalesceSpaces(sCSJobTitle));

            // Scrape the CS's telephone link (also in itemprop).
            //
            SetUserDetails(USERDETAILS_CSTELEPHONEURL, ScraperHelper.ScrapeLink(sPage, "telephone", "itemprop"));
            // The URL comes from the link's href, while the visible number comes from the same
            // anchor's text.
            SetUserDetails(USERDETAILS_CSTELEPHONE, ScraperHelper.ScrapeElement(sPage, "a", "itemprop", "telephone"));

            // Return success.
            //
            return ScraperResult.Success;
        }

        /// <summary>
        /// The first call fills the cache from tFromDate; later calls reuse it unchanged, whatever
        /// account or date they pass, until OnLogin or OnLogout clears it.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct,
            DateTime tFromDate)
        {
            // The German account number is preferred; OtherId is the fallback for accounts without
            // one.
            string sAcctNo = aAcct.GermanAcctNo ?? aAcct.OtherId;
            if(string.IsNullOrEmpty(sAcctNo))
            {
                throw new ArgumentException();
            }

            // Have we logged in yet?
            //
            if(string.IsNullOrEmpty(m_sPostkorbLink))
            {
                throw new InvalidOperationException();
            }

            if(m_vDocuments == null)
            {
                // On failure the partly filled list is dropped, so the next call retries the whole
                // scrape instead of using a short list.
                ScraperResult aResult = _ScrapeDocuments(tFromDate);
                if(!aResult.IsSuccess)
                {
                    m_vDocuments = null;
                    jsDocList = null;
                    return aResult;
                }
            }

            jsDocList = new JsonArray();
            // Each cached document is checked against this account; _ConvertDocument returns null
            // for documents belonging elsewhere, and those are left out.
            foreach(ScraperValnoRiaDocument aDoc in m_vDocuments)
            {
                JsonObject jsDoc = _ConvertDocument(sAcctNo, aDoc);
                if(jsDoc != null)
                {
                    jsDocList.Add(jsDoc);
                }
            }

            // Return success.
            //
            return ScraperResult.Success;
        }

        /// <summary>
        /// jsDoc must be one of the records built by _ConvertDocument, since only its file ID and
        /// creation date are used to find the document again.
        /// </summary>
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;

            if(jsDoc == null)
            {
                throw new ArgumentNullException();
            }

            // Have we logged in yet?
            //
            if(string.IsNullOrEmpty(m_sPostkorbLink))
            {
                throw new InvalidOperationException();
            }

            string sDocFileID = jsDoc.GetIfNotEmpty("ElctrncStmtId");
            string sDocDate   = jsDoc.GetIfNotEmpty("CreDt");
            if(string.IsNullOrEmpty(sDocFileID) || string.IsNullOrEmpty(sDocDate))
            {
                throw new InvalidOperationException();
            }

            // A MinValue result is treated as an unparsable date.
            DateTime tDocDate = JsonDate.Parse(sDocDate);
            if(tDocDate == DateTime.MinValue)
            {
                throw new InvalidOperationException();
            }

            //
            // Unfortunately, the ValnoRia's inane system doesn't provide any persistent link or
            // unique ID to retrieve a single specific document.  So that we have to search it out
            // and match the date and file ID.
            //
            ScraperResult aResult;
            // The search is limited to the document's creation day, which keeps the number of
            // detail pages that must be opened small. On failure sPage is null and the loop is
            // skipped.
            string sPage = _SearchDocuments(tDocDate, out aResult);
            while(!string.IsNullOrEmpty(sPage))
            {
                // Each results page has one gad-overview-group tbody; its rows are read by
                // position until no row is left.
                string sTable = ScraperHelper.ScrapeElementByClassname(sPage, "tbody", "gad-overview-group",
                    ignoreLineBreaks:false);
                if(string.IsNullOrEmpty(sTable))
                {
                    break;
                }

                for(int ct = 0; ; ct++)
                {
                    string sRow = ScraperHelper.ScrapeElementByPosition(sTable, "tr", ct, ignoreLineBreaks:false);
                    if(string.IsNullOrEmpty(sRow))
                    {
                        break;
                    }

                    string sLink = ScraperHelper.ScrapeLink(sRow, "Lesen", "title");
                    // Rows whose "Lesen" link points into the sentmails action are skipped, so
                    // only received messages are compared.
                    if(!string.IsNullOrEmpty(sLink) &&
                        !sLink.Contains("actiondo=%2Fsentmails%2F"))
                    {
                        ScraperValnoRiaDocument aScrapeDoc;
                        // Opening the detail page is needed both to read the file ID and because
                        // the download link only works after that page was fetched.
                        _ScrapeDocumentDetails(sLink, out aScrapeDoc);

                        if(aScrapeDoc != null &&
                            aScrapeDoc.DownloadLink != null &&
                            aScrapeDoc.FileID == sDocFileID)
                        {
                            // The first row whose file ID matches wins; the raw bytes of the
                            // attachment are returned unparsed.
                            vbPDF = HttpGetRaw(aScrapeDoc.DownloadLink);
                            return ScraperResult.Success;
                        }
                    }
                }

                // Look for a Next: link.
                //
                string sNextLink = ScraperHelper.ScrapeLink(sPage, "gad-paginationLinkNext", "class");
                if(string.IsNullOrEmpty(sNextLink))
                {
                    break;
                }

                sPage = HttpGet(sNextLink);
            }

            // Reached when no row matched, including when the search itself failed; the document
            // record is attached for diagnosis.
            return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorDocNotFound"), jsDoc.ToString());
        }

        /// <summary>
        /// The message goes to the first receiver in the form's list, since index 0 is always
        /// posted.
        /// </summary>
        public ScraperResult SendMessage(string sSubject, string sPlainTextMsg, string sAddressee,
            string sAttachmentPath)
        {
            if(string.IsNullOrEmpty(m_sNewMailLink))
            {
                return ScraperResult.NotSupported;
            }

            int iHttpStatus;
            string sPage = HttpGet(m_sNewMailLink, out iHttpStatus);

            // With an attachment, sPage becomes the mail form returned after the upload, so the
            // post link below is taken from that page.
            ScraperResult aResult = _UploadAttachment(ref sPage, sAttachmentPath);
            if(!aResult.IsSuccess)
            {
                return aResult;
            }

            // Look for submitMailForm query params.
            //
            string sPostLink     = ScraperHelper.ScrapeFormAction(sPage, "submitMailForm", "name");
            if(string.IsNullOrEmpty(sPostLink))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorNewMailFormNotFound"),
                    "SendMessage: Can't find submitMailForm:\n" + sPage);
            }

            UrlQueryParams aMailQueryParams = new UrlQueryParams();
            aMailQueryParams.Set("sessionFacade.newMailWebBean.sendMessage.selectedMessageReceiverItemIndex", "0");
            // An empty subject is replaced by the localized default text before posting.
            if(string.IsNullOrEmpty(sSubject))
            {
                sSubject = Txt.Get("ScraperSessionValnoRia_DefaultSubject");
            }
            aMailQueryParams.Set("sessionFacade.newMailWebBean.sendMessage.messageSubject", sSubject);
            aMailQueryParams.Set("sessionFacade.newMailWebBean.sendMessage.messageText", sPlainTextMsg);
            aMailQueryParams.Set("navFormBean.submitButton", "Senden");

            sPage = HttpPostQuery(sPostLink, aMailQueryParams);

            // Any gad-error marker on the result page counts as a failure; the span with both
            // error classes supplies the message.
            if(sPage.Contains("gad-error"))
            {
                string sError = ScraperHelper.ScrapeElement(sPage, "span", "class", "gad-text gad-error");
                sError = HtmlUtil.StripHtmlTags(sError);
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSendMail"),
                    "SendMessage: Error on sending mail: " + sError + "\n" + sPage);
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Local state is cleared before the logout request, so the session counts as logged out
        /// even if that request fails.
        /// </summary>
        public override void OnLogout()
        {
            m_sPostkorbLink = null;
            m_sSearchLink   = null;
            m_sNewMailLink  = null;

            m_vDocuments    = null;

            HttpGet("https://www.valnoria.de/ptlweb/WebPortal?timeout=8008&applId=wpauth&wpevent=logout&frame=content");
        }

        /// <summary>
        /// Returns null to leave a document out of this account's list. Leading zeros are trimmed
        /// only after the customer-number comparison, so both sides of the file-name check below
        /// are zero-free, e.g. "000123" and "123" then match.
        /// </summary>
        private JsonObject _ConvertDocument(string sAcctNo, ScraperValnoRiaDocument aDoc)
        {
            bool fIsMyAcct =
                ScraperUtil.AcctNoCompare(Kundennummer, sAcctNo);

            sAcctNo = sAcctNo.TrimStart('0');

            bool fHasFileName = !string.IsNullOrEmpty(aDoc.FileName);
            // Only attachments whose name ends in ".pdf", in any case, are treated as
            // downloadable; other attachments fall through to the text-document branch.
            bool fIsPDF = fHasFileName && aDoc.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);

            JsonObject jsDoc = new JsonObject();

            jsDoc["CreDt"]        = JsonDate.ToDateString(aDoc.CreateDate);
            jsDoc["CreDtTm"]      = JsonDate.ToDateTimeString(aDoc.CreateDate);

            jsDoc["FileTtl"]      = aDoc.Subject;
            jsDoc["ElctrncStmtId"] = aDoc.FileID;

            if(fIsPDF)
            {
                jsDoc["FileNm"] = aDoc.FileName;
                jsDoc["AddtlInf"] = aDoc.AdditionalText;

                // Strips the four characters of ".pdf" so the patterns can anchor on the name's
                // end.
                string sBaseFileName = aDoc.FileName.Substring(0, aDoc.FileName.Length-4);

                // Match {AZG|KKA}{00987654321}_{234}_{23487263} or {XXX}9_{XXX}_{00987654321}_{23487263}
                // This only works if the doc is an account Z doc (statement).
                //
                Match aFileMatch = new Regex(@"^([A-Z]{3})(\d+)_(...)_(\d{8})$").Match(sBaseFileName);
                if(!aFileMatch.Success)
                {
                    // Second layout: group 1 is the type and group 2 the account, with an
                    // eight-digit group at the end.
                    aFileMatch = new Regex(@"^([A-Z]{3})._..._(\d+)_(\d{8})$").Match(sBaseFileName);
                }

                if(aFileMatch.Success)
                {
                    string sFileType = aFileMatch.Groups[1].Value;
                    // With either pattern, group 2 is the account part; it is zero-trimmed like
                    // sAcctNo so padding differences do not matter.
                    string sAccountId = aFileMatch.Groups[2].Value.TrimStart('0');

                    if(sAccountId != sAcctNo)
                    {
                        // Some other account.
                        //
                        TraceLine("Not this account \"" + aDoc.FileName + "\"");
                        return null;
                    }

                    if(sFileType == "AZG" || sFileType == "KKA")
                    {
                        // It is a statement, PDF or MT-940.
                        //
                        jsDoc["FileTp"] = "SPDF";

                        // With the first pattern, group 3 is the sequence and the first four
                        // digits of the eight-digit group give the year, e.g. "005" and "12345678"
                        // give sequence 5 and year 1234.
                        string sCtliSeqNb   = aFileMatch.Groups[3].Value;
                        string sCtliStmtYr  = aFileMatch.Groups[4].Value.Substring(0, 4);

                        int iCtliSeqNb  = int.Parse(sCtliSeqNb);
                        int iCtliStmtYr = int.Parse(sCtliStmtYr);

                        jsDoc["ElctrncStmtYr"] = iCtliStmtYr;
                        jsDoc["ElctrncSeqNb"]  = iCtliSeqNb;
                        return jsDoc;
                    }

                    // Otherwise it's just a generic PDF document of this account.
                    //
                    jsDoc["FileTp"] = "IPDF";
                    return jsDoc;
                }

                // A PDF whose name fits neither pattern is kept only when the requested account is
                // the customer number and the account-only filter is off.
                if(fIsMyAcct && !m_fAcctDocumentsOnly)
                {
                    // Keep generic info doc.
                    //
                    jsDoc["FileTp"] = "IPDF";
                    return jsDoc;
                }

                TraceLine("Ignoring Document \"" + aDoc.FileName + "\"");
                return null;
            }

            // Messages without a PDF attachment are kept as empty-type documents under the same
            // condition as unmatched PDFs.
            if(fIsMyAcct && !m_fAcctDocumentsOnly)
            {
                // Keep generic text document.
                //
                jsDoc["FileTp"] = "MPTY";

                if(fHasFileName)
                {
                    // A non-PDF attachment cannot be offered, so a localized notice is put before
                    // the message text.
                    jsDoc["AddtlInf"] = Txt.Get("ScraperSessionValnoRia_UnableDownloadAttachment") + "\r\n" +
                        "\r\n" + aDoc.AdditionalText;
                }
                else
                {
                    jsDoc["AddtlInf"] = aDoc.AdditionalText;
                }

                return jsDoc;
            }

            TraceLine("Ignoring Document \"" + aDoc.Subject + "\"");
            return null;
        }

        /// <summary>
        /// Fills m_vDocuments from the mailbox's first page onward, newest first, until a row is
        /// older than the cut-off date or no next page exists.
        /// </summary>
        private ScraperResult _ScrapeDocuments(DateTime tFromDate)
        {
            // The list is created before any request. An early failure therefore still leaves a
            // non-null, possibly partial list, which OnDownloadDocumentList discards on failure.
            m_vDocuments = new List<ScraperValnoRiaDocument>();

            // First, fetch Postkorb page.
            //
            string sPage = HttpGet(m_sPostkorbLink);
            if(string.IsNullOrEmpty(sPage))
            {
                // The list is left empty here.
                return ScraperResult.Failure;
            }

            // Is there anything to fetch?
            //
            if(sPage.Contains("Es wurden keine Daten gefunden."))
            {
                return ScraperResult.Success;
            }

            // Look for search link.
            //
            m_sSearchLink = ScraperHelper.ScrapeLinkContaining(sPage, "Suche");
            if(string.IsNullOrEmpty(m_sSearchLink))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSearchLinkNotFound"), sPage);
            }

            // The cut-off is the later of tFromDate and today minus MAXNUMBEROFDAYS, e.g. a
            // tFromDate only thirty days back wins over the long default.
            DateTime tMaxDate = DateTime.Today.AddDays(-(MAXNUMBEROFDAYS));
            if(tMaxDate < tFromDate)
            {
                tMaxDate = tFromDate;
            }

            bool fQuit = false;
            while(!fQuit)
            {
                // Find the message table.
                //
                string sDocTable = ScraperHelper.ScrapeElementByClassname(sPage, "table", "gad-table",
                    ignoreLineBreaks:false);
                if(string.IsNullOrEmpty(sDocTable))
                {
                    break;
                }

                string sTbody = ScraperHelper.ScrapeElement(sDocTable, "tbody");
                if(string.IsNullOrEmpty(sTbody))
                {
                    // Empty.
                    //
                    break;
                }

                for(int ct = 0; ; ct++)
                {
                    string sRow = ScraperHelper.ScrapeElementByPosition(sTbody, "tr", ct, ignoreLineBreaks:false);
                    if(string.IsNullOrEmpty(sRow))
                    {
                        break;
                    }

                    // A row without a date, or with a date not in "dd.MM.yyyy HH:mm" form, fails
                    // the whole scrape instead of being skipped.
                    string sCreateDate = ScraperHelper.ScrapeElementByClassname(sRow, "td", "gad-dateColumn",
                        ignoreLineBreaks:false);

                    DateTime tFileDate;
                    if(string.IsNullOrWhiteSpace(sCreateDate))
                    {
                        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorNoDateFound"), sPage);
                    }
                    else if(!DateTime.TryParseExact(sCreateDate.Trim(), "dd.MM.yyyy HH:mm", null, DateTimeStyles.None, out tFileDate))
                    {
                        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorBadDateFormat"), sPage);
                    }

                    // Rows are newest first, so the first row before the cut-off ends both the row
                    // loop and the paging loop.
                    if(tFileDate < tMaxDate)
                    {
                        fQuit = true;
                        break;
                    }

                    // Find the link.
                    //
                    string sLinkElem = ScraperHelper.ScrapeElementByClassname(sRow, "a", "gad-textLink",
                        ignoreLineBreaks:true);
                    if(!string.IsNullOrEmpty(sLinkElem))
                    {
                        string sLink = ScraperHelper.ScrapeAttribute(sLinkElem, "a", "href");
                        if(!string.IsNullOrEmpty(sLink))
                        {
                            ScraperValnoRiaDocument aDoc;
                            // A failing detail page fails the whole list, and the documents
                            // gathered so far are discarded by the caller.
                            ScraperResult aResult = _ScrapeDocumentDetails(sLink, out aDoc);
                            if(!aResult.IsSuccess)
                            {
                                return aResult;
                            }

                            if(aDoc != null)
                            {
                                m_vDocuments.Add(aDoc);
                            }
                        }
                    }
                }

                // Look for a Next: link.
                //
                string sNextLink = ScraperHelper.ScrapeLink(sPage, "gad-paginationLinkNext", "class");
                if(string.IsNullOrEmpty(sNextLink))
                {
                    break;
                }

                sPage = HttpGet(sNextLink);
            }

            // Return success.
            //
            return ScraperResult.Success;
        }

        /// <summary>
        /// aDoc is null on every failure path; on success it carries subject and date, with text,
        /// file name and link possibly empty.
        /// </summary>
        private ScraperResult _ScrapeDocumentDetails(string sLink, out ScraperValnoRiaDocument aDoc)
        {
            if(string.IsNullOrEmpty(sLink))
            {
                throw new ArgumentNullException();
            }

            string sPage = HttpGet(sLink);
            if(string.IsNullOrEmpty(sPage))
            {
                aDoc = null;
                return ScraperResult.Failure;
            }

            //
            // Download links won't work unless we fetch the details page first.
            //
            ScraperPage aScrapePage = new ScraperPage(sPage);

            // The details box is reached by narrowing form, then the gad_form_box div, then its
            // gad-boxContent div; a missing level gives a null range, caught by the IsNull check
            // below.
            ScraperRange aForm      = aScrapePage.ScrapeElement("form", ScraperElementPart.InnerHtml);
            ScraperRange aBox       = aForm.ScrapeElement("div", "id", "gad_form_box", ScraperElementPart.InnerHtml);
            ScraperRange aDetails   = aBox.ScrapeElementByClassname("div", "gad-boxContent", ScraperElementPart.InnerHtml);
            if(aDetails.IsNull)
            {
                aDoc = null;
                return new ScraperResult(ScraperResultCode.Failure, Txt.Get("ScraperSessionValnoRia_ErrorNoDetailsTable"), sPage);
            }

            aDoc = new ScraperValnoRiaDocument();

            // At most ten label/value pairs are read; each value is the first span after its
            // label's end.
            for(int ct = 0; ct < 10; ct++)
            {
                ScraperRange aLabel = aDetails.ScrapeElementByPosition("label", ct, ScraperElementPart.InnerHtml);
                if(aLabel.IsNull)
                {
                    break;
                }

                ScraperRange aText = aDetails.SubRange(aLabel.EndOffset).ScrapeElement("span", 
                    ScraperElementPart.InnerHtml);

                switch(aLabel.HtmlText)
                {
                case "Betreff":
                    aDoc.Subject = aText.HtmlText;
                    break;

                case "Eingang":
                    DateTime tGermanDate;
                    // A failed parse leaves MinValue, which the check below rejects.
                    DateTime.TryParseExact(aText.HtmlText, "dd.MM.yyyy HH:mm", null, DateTimeStyles.None, out tGermanDate);
                    aDoc.CreateDate = tGermanDate;
                    break;
                }
            }

            // Subject and receive date are required; without either the page is treated as not a
            // detail page.
            if(string.IsNullOrEmpty(aDoc.Subject) || aDoc.CreateDate == DateTime.MinValue)
            {
                aDoc = null;
                return new ScraperResult(ScraperResultCode.Failure, Txt.Get("ScraperSessionValnoRia_ErrorNoDetailsTable"), sPage);
            }

            ScraperRange aInfo = aBox.ScrapeElement("span", "id", "text", ScraperElementPart.InnerHtml);
            aDoc.AdditionalText = aInfo.HtmlText;

            // The attachment anchor's text is the file name and its href the download link; both
            // are empty or null for messages without attachment.
            ScraperRange aFileName = aBox.ScrapeElement("a", "title", "Anhang öffnen", ScraperElementPart.InnerHtml);
            aDoc.FileName  = aFileName.HtmlText;

            // Get download link.
            //
            aDoc.DownloadLink = aBox.ScrapeLink("Anhang öffnen", "title");

            // Return success.
            //
            return ScraperResult.Success;
        }

        /// <summary>
        /// Returns the first results page for a single day, or null with aScraperResult set to the
        /// reason.
        /// </summary>
        private string _SearchDocuments(DateTime tFileDate, out ScraperResult aScraperResult)
        {
            aScraperResult = ScraperResult.Success;

            // The search link may be missing after OnLoad or when no list was scraped in this
            // session, so it is looked up again on the mailbox page.
            if(string.IsNullOrEmpty(m_sSearchLink))
            {
                string sPage = HttpGet(m_sPostkorbLink);

                m_sSearchLink = ScraperHelper.ScrapeLinkContaining(sPage, "Suche");
                if(string.IsNullOrEmpty(m_sSearchLink))
                {
                    aScraperResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSearchLinkNotFound"), sPage);
                    return null;
                }
            }

            int iHttpStatus;
            string sSearchPg = HttpGet(m_sSearchLink, out iHttpStatus);

            // Look for newSeachMessage query params.
            //
            string sPostLink;
            UrlQueryParams vSearchQueryParams = ScraperHelper.ScrapeFormParams(out sPostLink, sSearchPg,
                "newSearchMessage", "name");
            if(vSearchQueryParams == null || vSearchQueryParams.Count == 0)
            {
                aScraperResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSearchFormNotFound"),
                    sSearchPg);
                return null;
            }

            // Invariant culture keeps the "dd.MM.yyyy" text the portal expects, whatever the
            // machine's culture.
            string sSearchDate = tFileDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

            // From and till are the same date, so only messages received on that day are returned.
            vSearchQueryParams.Set("sessionFacade.searchWebBean.messageCreateDateFrom", sSearchDate);
            vSearchQueryParams.Set("sessionFacade.searchWebBean.messageCreateDateTill", sSearchDate);

            sSearchPg = HttpPostQuery(sPostLink, vSearchQueryParams);

            // An empty response or the no-data text both mean the document's day has no messages.
            if(string.IsNullOrEmpty(sSearchPg) ||
                sSearchPg.Contains("Es wurden keine Daten gefunden."))
            {
                aScraperResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionValnoRia_ErrorDocDateNotFound", tFileDate),
                    sSearchPg);
                sSearchPg = null;
            }

            return sSearchPg;
        }

        /// <summary>
        /// On success sHtmlPage holds the mail form returned after the upload, which the caller
        /// then submits.
        /// </summary>
        private ScraperResult _UploadAttachment(ref string sHtmlPage, string sFilePath)
        {
            // Caller can specify null as a "no attachment" meaning.
            //
            if(sFilePath == null)
            {
                return ScraperResult.Success;
            }

            if(string.IsNullOrEmpty(sHtmlPage))
            {
                return ScraperResult.Failure;
            }

            // Look for the submitMailForm.
            //
            string sPostLink = ScraperHelper.ScrapeFormAction(sHtmlPage, "submitMailForm", "name");
            if(string.IsNullOrEmpty(sPostLink))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorLinkNotFound"),
                    "_UploadAttachment: Form action submitMailForm not found:\n" + sHtmlPage);
            }

            // Submit "Add Attachment" submit.
            //
            UrlQueryParams aAttachQueryParams = new UrlQueryParams();
            // Pressing the add-attachment button first leads to the upload form; the receiver
            // index is sent with it as in the final send.
            aAttachQueryParams.Set("sessionFacade.newMailWebBean.sendMessage.selectedMessageReceiverItemIndex", "0");
            aAttachQueryParams.Set("navFormBean.addAttachmentButton", "Anhang+hinzufügen");
            sHtmlPage = HttpPostQuery(sPostLink, aAttachQueryParams);

            // Look for the uploadMailAttachment form action.
            //
            sPostLink = ScraperHelper.ScrapeFormAction(sHtmlPage, "uploadMailAttachment", "name");
            if(string.IsNullOrEmpty(sPostLink))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorLinkNotFound"),
                    "_UploadAttachment: Form action uploadMailAttachment not found:\n" + sHtmlPage);
            }

            HttpMultipartFormData aFileUpload = new HttpMultipartFormData();

            // The whole file is read into memory and sent with its bare file name and a generic
            // binary content type.
            byte[] vbFile = File.ReadAllBytes(sFilePath);
            string sFileName = Path.GetFileName(sFilePath);

            aFileUpload.Add("sessionFacade.newMailWebBean.sendMessage.uploadFile",
                sFileName, "application/octet-stream", vbFile);

            // The continue button returns to the mail form, now with the attachment listed.
            aFileUpload.Add("navFormBean.submitButton", "Weiter");

            // And replace the query with the mail page result.
            //
            sHtmlPage = HttpPostMultipartFormData(sPostLink, aFileUpload);
            if(string.IsNullOrEmpty(sHtmlPage))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionValnoRia_ErrorSendMail"),
                    "_UploadAttachment: PostMultipartFormData failed!");
            }

            // Success!
            //
            return ScraperResult.Success;
        }

        
        /// <summary>
        /// Set by OnLogin and OnLoad; its emptiness is what the document methods use to tell that
        /// no login happened.
        /// </summary>
        private string  m_sPostkorbLink;
        private string  m_sSearchLink;
        private string  m_sNewMailLink;
        private bool    m_fAcctDocumentsOnly;

        private const string USERDETAILS_KUNDENNUMMER = "_Kundennummer";
        private const string USERDETAILS_CSNAME = "_CSName";
        private const string USERDETAILS_CSJOBTITLE = "_CSJobTitle";
        private const string USERDETAILS_CSTELEPHONE = "_CSTelephone";
        private const string USERDETAILS_CSTELEPHONEURL = "_CSTelephoneURL";

        /// <summary>
        /// Cache shared by OnDownloadDocumentList calls; null means not scraped yet, while an empty
        /// list means the mailbox held nothing in range.
        /// </summary>
        private List<ScraperValnoRiaDocument>    m_vDocuments;

        private const int MAXNUMBEROFDAYS = 4015; // 11 years
    }
}
