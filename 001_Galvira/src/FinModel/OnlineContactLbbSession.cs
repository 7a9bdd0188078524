/*
 * Runs a scripted web session against a credit card banking site and turns its pages into a
 * balance, booked entries and statement PDFs. OnLogin has to succeed first: it walks a pre-logon
 * form, a credential post and a ticket handoff, then keeps the session URL and the scraped balance
 * in fields. Every later request is built from that session URL. OnDownloadEntries and
 * OnDownloadFiles share a statement list that is fetched once per login. Each statement is
 * selected by a post before its CSV or PDF export is requested.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Galvira.Util;
using Galvira.Swift;
using Galvira.FinTS;
using Txt= Galvira.Util.Txt;

namespace Galvira.FinModel {
internal sealed class OnlineContactLbbSession: OnlineContactScreenScrapingSession {

    // Fields

    OnlineContactLbb m_aContact;
    /// <summary>
    /// Root of every request URL; the fixed value in m_sRef is sent as the "ref" parameter on
    /// almost every request.
    /// </summary>
    string m_sBaseUrl;
    string m_sRef;
    /// <summary>
    /// Set only when login gets as far as a session ID; OnLogout and all download requests append
    /// their query to it.
    /// </summary>
    string m_sSessionUrl;
    /// <summary>
    /// Captured from the page after the ticket handoff, and returned both as the current balance
    /// and as the booked balance.
    /// </summary>
    SwiftBalance m_aBalance;
    /// <summary>
    /// Parallel arrays kept index-aligned, so entry i of each describes the same statement; null
    /// means not yet fetched in this login.
    /// </summary>
    string[] m_vsStmtDates, m_vsStmtIDs;

    // --------

    // Construction

    public OnlineContactLbbSession (OnlineContactLbb aContact, IOnlineDocket aDocket) : base (aDocket)
        {
        m_aContact= aContact;
        m_sBaseUrl= "https://kreditkarten-banking.lbb.de/lbb/";
        m_sRef= "1200_LBB";
        }

    // --------

    // Protected virtual methods

    protected override bool OnLogin (IList<Acct> vAcctList)
        {
        // Clear session state
        m_sSessionUrl= null;
        // Clearing the statement arrays forces _GetStmtList to fetch them again, because it reuses
        // any non-null arrays.
        m_aBalance= null;
        m_vsStmtDates= null;
        m_vsStmtIDs= null;

        // Get pin from user
        string sPin= m_aContact.GetPinForContact (99);
        // A null PIN is treated as the user cancelling, so it is reported as info rather than as
        // an error.
        if (sPin == null)
            {
            Docket.Append (OnlineDocketIcon.Info, Txt.Get ("OnlineContactLbb_Cancelled"));
            return false;
            }

        // Load the site start page and get the form action and the password token
        string sUrl;
        string sCookieUrl= m_sBaseUrl + "cas/";
        string sPreLogonUrl= sCookieUrl + "dispatch.do?bt_PRELON=1&ref=" + m_sRef + "&service=COS";
        // Step one: the pre-logon page supplies the form action and the hidden token that the
        // credential post needs.
        string sHtml= HttpGet (sPreLogonUrl);

        // Test for an error element
        string sError= ScraperHelper.ScrapeElement (sHtml, "td", "class", "tabError");
        // An error cell on the page is shown to the user and the raw HTML is traced; each later
        // step fails the same way.
        if (sError != null)
            {
            Docket.Append (OnlineDocketIcon.Error, sError);
            Docket.TraceAppendLine (sHtml);
            return false;
            }

        // Get the form action
        string sLoginUrl= ScraperHelper.ScrapeFormAction (sHtml, "preLogonForm", "name");
        // The action of the form named preLogonForm becomes the target of the credential post.
        if (sLoginUrl == null)
            {
            Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_ErrorPreLogonNotFound"));
            Docket.TraceAppendLine (sHtml);
            return false;
            }

        // Get the hidden token element
        string sToken= ScraperHelper.ScrapeInputValue (sHtml, "org.apache.struts.taglib.html.TOKEN");
        // The hidden token has to be echoed back unchanged in the credential post below.
        if (sToken == null)
            {
            Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_ErrorTokenNotFound"));
            Docket.TraceAppendLine (sHtml);
            return false;
            }

        // Login
        UrlQueryParams aParams= new UrlQueryParams();
        aParams.Add ("org.apache.struts.taglib.html.TOKEN", sToken);
        aParams.Add ("ref", m_sRef);
        aParams.Add ("service", "COS");
        aParams.Add ("user", m_aContact.UserID);
        aParams.Add ("password", sPin);
        aParams.Add ("intred", "bt_REG");
        aParams.Add ("intred", "PARAM_postprocess_NOT_FOUND");
        aParams.Add ("registration", "false");
        aParams.Add ("bt_LOGON", "Kreditkarten-Banking starten");
        sHtml= HttpPostQuery (sLoginUrl, aParams);

        // Test for an error element
        sError= ScraperHelper.ScrapeElement (sHtml, "td", "class", "tabError");
        // The credential post can return an error cell, for example for a wrong user ID or PIN,
        // which ends the login here.
        if (sError != null)
            {
            Docket.Append (OnlineDocketIcon.Error, sError);
            Docket.TraceAppendLine (sHtml);
            return false;
            }

        // Get the redirection action
        sUrl= ScraperHelper.ScrapeFormAction (sHtml, "service", "name");
        // The action of the form named service is the target of the ticket handoff; ticket and
        // clientCode below are carried over to it.
        if (sUrl == null)
            {
            Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_ErrorServiceNotFound"));
            Docket.TraceAppendLine (sHtml);
            return false;
            }

        // Get the hidden ticket value
        string sTicket= ScraperHelper.ScrapeInputValue (sHtml, "ticket");
        if (sTicket == null)
            {
            Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_ErrorTicketNotFound"));
            Docket.TraceAppendLine (sHtml);
            return false;
            }

        // Get the hidden ClientCode value
        string sClientCode= ScraperHelper.ScrapeInputValue (sHtml, "clientCode");
        if (sClientCode == null)
            {
            Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_ErrorClientCodeNotFound"));
            Docket.TraceAppendLine (sHtml);
            return false;
            }

        // Redirect
        aParams= new UrlQueryParams();
        aParams.Add ("ticket", sTicket);
        aParams.Add ("clientCode", sClientCode);
        aParams.Add ("ref", m_sRef);
        aParams.Add ("ref", "false");
        // The handoff response is read directly, so the session ID and the balance come from this
        // HTML.
        sHtml= HttpPostQuery (sUrl, aParams); // Not followed by a client redirect
        
        // Get the session ID from the response
        string sJSessionID= _ExtractJSessionID (sHtml);
        if (sJSessionID == null)
            {
            Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_ErrorJSessionNotFound"));
            Docket.TraceAppendLine (sHtml);
            return false;
            }
        // For a session ID "ABC" this gives base + "cos_lbb/dispatch.do;jsessionid=ABC", and later
        // requests append "?..." to it.
        m_sSessionUrl= m_sBaseUrl + "cos_lbb/dispatch.do;jsessionid=" + sJSessionID;

        // Get account balance       
        string sBalanceAmt= null;
        string sBalanceDate= null;
        // Takes the token of digits, signs, commas and dots that follows the "EUR&nbsp;" cell
        // after the "Kontostand:" label, up to the next whitespace.
        Match oAmt= Regex.Match (sHtml, "Kontostand:\\s*</td>\\s*<td[^>]*>\\s*EUR&nbsp;\\s*([0-9\\-\\+,\\.]+)\\s");
        if (oAmt.Success)
            sBalanceAmt= oAmt.Groups[1].Value;
        Match oDate= Regex.Match (sHtml, "Kontostand vom:\\s*</td>\\s*<td[^>]*>\\s*(\\d\\d\\.\\d\\d\\.\\d\\d\\d\\d)\\s*<");
        if (oDate.Success)
            sBalanceDate= oDate.Groups[1].Value;
        // Amount and date are both needed; a partial match fails the login rather than producing a
        // balance without a date.
        if (sBalanceAmt == null  ||  sBalanceDate == null)
            {
            Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_ErrorBalanceNotFound"));
            Docket.TraceAppendLine (sHtml);
            return false;
            }
        decimal nBalanceAmt= Model.ParseAmount (sBalanceAmt, 0); // e.g. "-1.943,75"
        SwiftDate tBalanceDate= _ParseDate (sBalanceDate);
        m_aBalance= new SwiftBalance (nBalanceAmt, "EUR", tBalanceDate);

        // Done logging in
        return true;
        }

    protected override void OnLogout()
        {
        string sLogoutUrl= m_sSessionUrl + "?bt_LOGOUT=do&rai=0&ref=" + m_sRef;
        HttpGet (sLogoutUrl);
        return;
        }

    protected override OnlineContactResult OnDownloadBalance (Acct aAcct, out SwiftBalance aBalance)
        {
        // No request is made here; the balance captured at login is returned.
        aBalance= m_aBalance;
        return OnlineContactResult.Success;
        }

    protected override OnlineContactResult OnDownloadEntries (Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, out SwiftBalance aBookedBalance)
        {
        // Export all current entries
        string sUrl= m_sSessionUrl + "?rai=0&bt_TXNCSV=do&ref=" + m_sRef;
        // Step one exports the current, not yet billed entries as CSV; null bytes count as an
        // error.
        byte[] vbCSV= HttpGetRaw (sUrl);
        if (vbCSV == null)
            {
            Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_NoStmtEntries"));
            aBookedBalance= null;
            return OnlineContactResult.Error;
            }

        // Import the current entries
        if (!_ImportCsv (vbCSV, aAcct, vBookedEntries))
            {
            aBookedBalance= null;
            return OnlineContactResult.Error;
            }

        // Get the list of statements
        if (!_GetStmtList())
            {
            aBookedBalance= null;
            return OnlineContactResult.Error;
            }

        // Then for each statement in chronological order
        for (int i= 0; i < m_vsStmtIDs.Length; i++)
            {
            string sStmtDate= m_vsStmtDates[i];
            string sStmtID= m_vsStmtIDs[i];
            // Statements dated on or after tFromDate are imported, earlier ones are skipped; for
            // tFromDate 01.06.2010, a statement of 30.05.2010 is skipped and one of 30.06.2010 is
            // imported.
            SwiftDate tStmtDate= _ParseDate (sStmtDate);

            // If statement is after our target date
            if (!(tStmtDate < tFromDate))
                {
                // Then we have to go back further
                _SelectStmt (i);

                // Export the selected statement
                UrlQueryParams aParams= new UrlQueryParams();
                aParams.Add ("ref", m_sRef);
                aParams.Add ("rai", "0");
                aParams.Add ("statementId", sStmtID);
                aParams.Add ("bt_STMTCSV", "do");
                string sStmtUrl= m_sSessionUrl + "?" + aParams.ToString();
                // The export carries the same statement ID that _SelectStmt has just posted.
                vbCSV= HttpGetRaw (sStmtUrl);

                // Import the selected statement
                if (vbCSV == null  ||  !_ImportCsv (vbCSV, aAcct, vBookedEntries))
                    {
                    aBookedBalance= null;
                    return OnlineContactResult.Error;
                    }
                }
            }

        aBookedBalance= m_aBalance;
        return OnlineContactResult.Success;
        }

    protected override OnlineContactResult OnDownloadFiles (Acct aAcct, out AcctFile[] vFiles)
        {
        // Clear the file list
        ArrayList vFileList= new ArrayList();

        // Get the list of statements
        if (!_GetStmtList())
            {
            vFiles= null;
            return OnlineContactResult.Error;
            }

        // For each statement in chronological order
        for (int i= 0; i < m_vsStmtIDs.Length; i++)
            {
            // Select the statement
            _SelectStmt (i);

            // Convert the selected statement to PDF
            UrlQueryParams aParams= new UrlQueryParams();
            aParams.Add ("ref", m_sRef);
            aParams.Add ("rai", "0");
            aParams.Add ("statementId", m_vsStmtIDs[i]);
            aParams.Add ("bt_STMTPDF", "do");
            string sStmtUrl= m_sSessionUrl + "?" + aParams.ToString();
            byte[] vbPDF= HttpGetRaw (sStmtUrl);
            // Only responses that start with the "%PDF" file signature are accepted; fewer than
            // four bytes also fail.
            if (vbPDF == null  ||  vbPDF.Length < 4  ||  vbPDF[0] != '%' || vbPDF[1] != 'P'  ||  vbPDF[2] != 'D'  ||  vbPDF[3] != 'F')
                {
                Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_ErrorNoPDF"));
                vFiles= null;
                return OnlineContactResult.Error;
                }

            // Store the file as new file
            AcctFile aFile= new AcctFile (aAcct);
            aFile.PrimeData (vbPDF, 0, vbPDF.Length, null);
            // The file is dated with the statement date from the list, not with the time of
            // download.
            aFile.FileDate= _ParseDate (m_vsStmtDates[i]).ToDateTime();
            aFile.FileTitle= Txt.Get ("OnlineContactLbb_FileTitle");
            aFile.FileType= AcctFileType.StmtPDF;
            vFileList.Add (aFile);
            }

        // Return the file list
        vFiles= (AcctFile[])vFileList.ToArray (typeof(AcctFile));
        return OnlineContactResult.Success;
        }

    // --------

    // Private methods

    private bool _GetStmtList()
        // Get the list of statements
        // Save in m_vsStmtDates, m_vsStmtIDs
        // Write to trace
        // Return true on success
        {
        // Fetched only once per login, so OnDownloadEntries and OnDownloadFiles in one session
        // share the same list.
        if (m_vsStmtDates == null  ||  m_vsStmtIDs == null)
            {
            string sUrl= m_sSessionUrl + "?bt_STMTLIST=do&rai=0&ref=" + m_sRef;
            string sHtml= HttpGet (sUrl);
            // Dates come from the bt_STMT inputs and IDs from the statementId inputs, and they are
            // paired by position, so different counts fail.
            m_vsStmtDates= ScraperHelper.ScrapeInputValues (sHtml, "bt_STMT");
            m_vsStmtIDs= ScraperHelper.ScrapeInputValues (sHtml, "statementId");
            if (m_vsStmtDates.Length != m_vsStmtIDs.Length)
                {
                Docket.Append (OnlineDocketIcon.Error, Txt.Get ("OnlineContactLbb_ErrorStmtList"));
                Docket.TraceAppendLine (sHtml);
                return false;
                }
            }
        return true;
        }

    private void _SelectStmt (int i)
        // Select the statement, given its date and ID
        {
        string sStmtDate= m_vsStmtDates[i];
        string sStmtID= m_vsStmtIDs[i];
        UrlQueryParams aParams= new UrlQueryParams();
        // Posts the date and ID at index i as a selection; the response is not used.
        aParams.Add ("bt_STMT", sStmtDate);
        aParams.Add ("rai", "0");
        aParams.Add ("ref", m_sRef);
        aParams.Add ("statementId", sStmtID);
        HttpPostQuery (m_sSessionUrl, aParams); // Not followed by a client redirect
        }

    private bool _ImportCsv (byte[] vbCSV, Acct aAcct, IList vBookedEntries)
        // Append trace
        // Append error message
        // Return false on error
        {
        Docket.TraceAppendLine ("---- Import");
        // ASCII decoding is only for the trace; the importer gets the raw bytes.
        Docket.TraceAppendLine (Encoding.ASCII.GetString (vbCSV)); 
        ImportExportCreditCardLbbCsv oTool= new ImportExportCreditCardLbbCsv();
        SwiftBalance aNewBalance;
        // The importer appends to vBookedEntries; the balance it reports is not used here.
        ImportExportResult eResult= oTool.InternalImportStmt (vbCSV, 0, vbCSV.Length, aAcct, vBookedEntries, out aNewBalance);
        // On success the whole list, with entries from earlier imports too, is sorted again
        // through ArrayList.Adapter, which needs comparable elements.
        if (eResult != ImportExportResult.Success)
            {
            string sError= oTool.ErrorText;
            if (sError == null)
                sError= Txt.Get ("OnlineContactLbb_ErrorImport");
            Docket.Append (OnlineDocketIcon.Error, sError);
            return false;
            }

        // Sort the new entries
        ArrayList.Adapter (vBookedEntries).Sort();
        return true;
        }

    // --------

    // Static private methods

    private static string _ExtractJSessionID (string sUrl)
        // Return null if not found
        {
        // For "...;jsessionid=ABC123?bt_X=1" the group is "ABC123"; without a "?" after the ID,
        // nothing matches and null is returned.
        Match oMatch= Regex.Match (sUrl, "jsessionid=([^\\?]+)\\?");
        if (oMatch.Success)
            return oMatch.Groups[1].Value;
        return null;
        }

    private static SwiftDate _ParseDate (string sDate)
        // sDate e.g. "30.06.2010"
        // Return null date if sDate == null
        {
        sDate= Model.Trim (sDate);
        if (sDate == null)
            return SwiftDate.NullDate;
        // Day, month and year must be exactly two, two and four digits, so ParseExact throws on
        // any other text.
        DateTime tDate= DateTime.ParseExact (sDate, "dd.MM.yyyy", null);
        return new SwiftDate (tDate);
        }

    } // class
} // namespace
