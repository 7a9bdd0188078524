/*
 * Logs into a Commerzbank business credit card portal over HTTP and reads card data from it.
 * OnLogin posts the pre-logon form and follows the start.gif link to a service form. The landing
 * page then yields the card number, owner, balance and credit line, plus links to current
 * transactions and to monthly statements. The statement list becomes StmtDispatchForm entries
 * whose stored form queries are replayed by the statement and document download methods. OnSave
 * and OnLoad persist these URLs, the balance and the list as JSON so a session can resume; the
 * download methods need OnLogin or OnLoad to have set them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

using Galvira.Json;
using Galvira.Supa;
using Galvira.Sepa;
using Galvira.Interweb;
using Galvira.Util;

namespace Galvira.Scraper
{
  /// <summary>
  /// A web scraping session directed at https://banking.cobaco.de (Commerzbank).
  /// </summary>
  public class ScraperSessionCobaBusinessCard : ScraperSession
  {
    /// <summary>
    /// One monthly statement from the statement list: its date, the dispatch form's action URL and
    /// the fields to post. Posting StmtQuery to StmtUrl reopens that statement's page.
    /// </summary>
    private class StmtDispatchForm
    {
      public DateTime StmtDate { get; set; }
      public string StmtUrl { get; set; }
      public UrlQueryParams StmtQuery { get; set; }
    }

    /// <summary>
    /// Write-only; must be set before OnLogin, whose first request goes to this URL. OnLoad
    /// overwrites it from saved state.
    /// </summary>
    internal string PreLogonUrl { set { m_sPreLogonUrl = value; } }
    private string m_sPreLogonUrl;

    /// <summary>
    /// Balance scraped at login. OnDownloadStatement adds it to the statement and _GetTransactions
    /// takes each entry's currency from it, so both need it set.
    /// </summary>
    private SepaBalance m_aBalance;
    private string m_sTxnsUrl;
    private string m_sStmtListUrl;
    /// <summary>
    /// Filled by _GetStatements during login, with at most ten entries, or restored by OnLoad. It
    /// is null only after OnLoad finds no saved array, and the download methods iterate it
    /// directly.
    /// </summary>
    private List<StmtDispatchForm> m_vStatements;
    /// <summary>
    /// Scraped after logon; OnLogout sends no request when it is empty.
    /// </summary>
    private string m_sLogoutUrl;

    /// <summary>
    /// Restores what OnSave wrote, using the field names as keys. Each saved statement is rebuilt,
    /// with its query parsed back from the string form OnSave stored.
    /// </summary>
    public override void OnLoad(JsonObject js)
    {
      m_sPreLogonUrl = js.GetIfNotEmpty("m_sPreLogonUrl");
      m_sTxnsUrl = js.GetIfNotEmpty("m_sTxnsUrl");
      m_sStmtListUrl = js.GetIfNotEmpty("m_sStmtListUrl");
      m_sLogoutUrl = js.GetIfNotEmpty("m_sLogoutUrl");
      // The as-cast gives null when the stored value is not a JSON object.
      JsonObject jsBal = js["m_aBalance"] as JsonObject;
      m_aBalance = SupaConverter.ProduceBalance(jsBal);

      JsonArray jsStmts = js["m_vStatements"] as JsonArray;
      if (jsStmts != null)
      {
        m_vStatements = new List<StmtDispatchForm>();
        foreach (JsonObject jsStmt in jsStmts)
        {
          StmtDispatchForm stmt = new StmtDispatchForm();
          stmt.StmtDate = JsonDate.Parse((string) jsStmt["StmtDate"]);
          stmt.StmtUrl = (string)jsStmt["StmtUrl"];
          stmt.StmtQuery = new UrlQueryParams((string)jsStmt["StmtQuery"]);
          m_vStatements.Add(stmt);
        }
      }
      else
      {
        // Keeps "no saved list" apart from an empty list; the download methods then cannot iterate
        // until OnLogin runs again.
        m_vStatements = null;
      }
    }

    /// <summary>
    /// Writes the keys OnLoad reads. Balance and statements are written only when present, so
    /// OnLoad later finds them absent.
    /// </summary>
    public override void OnSave(JsonObject js)
    {
      js["m_sPreLogonUrl"] = m_sPreLogonUrl;
      js["m_sTxnsUrl"] = m_sTxnsUrl;
      js["m_sStmtListUrl"] = m_sStmtListUrl;
      js["m_sLogoutUrl"] = m_sLogoutUrl;
      if (m_aBalance != null)
      {
        js["m_aBalance"] = SupaConverter.ProduceJson(m_aBalance);
      }
      if (m_vStatements != null)
      {
        JsonArray jsStmts = new JsonArray();
        foreach (StmtDispatchForm stmt in m_vStatements)
        {
          JsonObject jsStmt = new JsonObject();
          // Only the date is kept. Statement dates come from dd.MM.yyyy text and carry no time, so
          // OnDownloadDocument's equality test still matches after a save and load.
          jsStmt["StmtDate"] = JsonDate.ToDateString(stmt.StmtDate);
          jsStmt["StmtUrl"] = stmt.StmtUrl;
          jsStmt["StmtQuery"] = stmt.StmtQuery.ToString();
          jsStmts.Add(jsStmt);
        }
        js["m_vStatements"] = jsStmts;
      }
    }

    /// <summary>
    /// Clears all session state before any request, so a failed login leaves no stale URLs or
    /// balance from an earlier run. vAccts stays null unless the card number passes validation,
    /// even when the result is success.
    /// </summary>
    public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      vAccts = null;

      m_aBalance = null;
      m_sTxnsUrl = null;
      m_sStmtListUrl = null;
      // Capacity matches MAX_ITEMS in _GetStatements.
      m_vStatements = new List<StmtDispatchForm>(10);
      m_sLogoutUrl = null;

      string sUsername = (string)jsCredential["UserID"];
      string sPassword = (string)jsCredential["Password"];
      if (string.IsNullOrEmpty(sUsername) || (string.IsNullOrEmpty(sPassword)))
      {
        return ScraperResult.Failure;
      }
      // The user ID must be a 16-digit number; anything else fails before the bank is contacted.
      if ((sUsername.Length != 16) || !SepaUtil.IsNumeric(sUsername))
      {
        return ScraperResult.Failure;
      }
      string sPage = HttpGet(m_sPreLogonUrl);

      // see https://banking.cobaco.de/equello/preLogon.do?locale=de_DE&clientCode=0004
      string sPreLogonFormAction = ScraperHelper.ScrapeFormAction(
        sPage, "preLogonForm", "name");
      if (string.IsNullOrEmpty(sPreLogonFormAction))
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionCobaBusinessCard_ErrorPreLogonNotFound"),
          sPage);
      }
      // Hidden fields such as the token are copied from the page; _AddInput sends any missing one
      // with an empty value.
      UrlQueryParams aQuery = new UrlQueryParams();
      _AddInput(aQuery, sPage, "org.apache.struts.taglib.html.TOKEN");
      _AddInput(aQuery, sPage, "ref");
      _AddInput(aQuery, sPage, "service");
      aQuery.Add("user", sUsername);
      aQuery.Add("password", sPassword);
      _AddInput(aQuery, sPage, "intred");
      _AddInput(aQuery, sPage, "postprocess");
      _AddInput(aQuery, sPage, "bt_LOGON");

      string sPage2 = HttpPostQuery(sPreLogonFormAction, aQuery);

      // Search for: errormessages
      int ixErrorDiv = sPage2.IndexOf("errormessages");
      if (ixErrorDiv >= 0)
      {
        ScraperRange aErrorDiv = new ScraperRange(sPage2, ixErrorDiv);
        ScraperRange aErrorSpan = aErrorDiv.ScrapeElement(
          "span", ScraperElementPart.InnerHtml);
        string sMsg = aErrorSpan.HtmlText;
        // The message text picks the code: the known wrong card number or password text gives
        // CheckLoginKnownPassword, and any other error text gives CheckLoginPassword.
        ScraperResultCode nErr = sMsg.Contains(
          "Die Kartennummer oder das Passwort ist falsch.")
          ? ScraperResultCode.CheckLoginKnownPassword 
          : ScraperResultCode.CheckLoginPassword;
        return new ScraperResult(nErr, sMsg, sPage2);
      }
      // Search for (english version): Close
      m_sLogoutUrl = ScraperHelper.ScrapeLinkContaining(sPage2, "Beenden");

      // Search for image start.gif: https://banking.cobaco.de/start.gif
      string sGifUrl = ScraperHelper.ScrapeLinkContaining(
        sPage2, "start.gif");
      // The start.gif link leads to a page whose "service" form carries the session ticket into
      // the banking area.
      if (string.IsNullOrEmpty(sGifUrl))
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
           Txt.Get("ScraperSessionCobaBusinessCard_ErrorStartNotFound"),
           sPage2);
      }

      string sPage3 = HttpGet(sGifUrl);

      string sServiceFormAction = ScraperHelper.ScrapeFormAction(
        sPage3, "service", "name");
      if (string.IsNullOrEmpty(sServiceFormAction))
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionCobaBusinessCard_ErrorServiceNotFound"),
          sPage3);
      }
      // A fresh query, so only the service form's hidden session fields are posted.
      aQuery = new UrlQueryParams();
      _AddInput(aQuery, sPage3, "ticket");
      _AddInput(aQuery, sPage3, "keepAliveSessionId");
      _AddInput(aQuery, sPage3, "clientCode");
      _AddInput(aQuery, sPage3, "ref");

      string sPage4 = HttpPostQuery(sServiceFormAction, aQuery);

      /*
       * Get the account balance and owner name. 
       */

      ScraperPage aPage4 = new ScraperPage(sPage4);
      ScraperRange aAccountBalanceContent1 = aPage4.ScrapeElement("span",
        "id", "AccountBalanceContent", ScraperElementPart.InnerHtml);
      if (aAccountBalanceContent1.IsNull)
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionCobaBusinessCard_ErrorAccountBalanceContentNotFound"),
          sPage4);
      }
      string sAcctOwner = aAccountBalanceContent1.ScrapeElementByClassname(
        "td", "name", ScraperElementPart.InnerHtml).HtmlText;

      ScraperRange aTabName1 = aAccountBalanceContent1.ScrapeElementByClassname(
        "td", "tabName", ScraperElementPart.InnerHtml);
      if (aTabName1.IsNull)
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionCobaBusinessCard_ErrorTabNameNotFound"),
          sPage4);
      }
      // Scans up to 100 rows of the tabName table and matches each label cell exactly. Unlisted
      // labels are ignored, and a later row with the same label overwrites an earlier value.
      string sCcNo = null;
      string sBalValue = null;
      string sBalDate = null;
      string sCredLine = null;
      for (int ix = 0; ix < 100; ix++)
      {
        ScraperRange aTr = aTabName1.ScrapeElementByPosition("tr", ix,
          ScraperElementPart.InnerHtml);
        if (aTr.IsNull) { break; }

        ScraperRange aTds = aTr.ScrapeElementByClassname("td", "tabtext",
          ScraperElementPart.InnerHtml);
        ScraperRange aDta = aTr.ScrapeElementByClassname("td", "tabdata",
          ScraperElementPart.InnerHtml);
        string sTds = aTds.HtmlText;
        switch (sTds)
        {
          case "Hauptkarten-Nummer:":
            sCcNo = aDta.HtmlText;
            break;
          case "Kontostand vom:":
            sBalDate = aDta.HtmlText;
            break;
          case "Kontostand:":
            sBalValue = aDta.HtmlText;
            break;
          case "Verfügungsrahmen:":
            sCredLine = aDta.HtmlText;
            break;
          default: break;
        }
      }
      if (string.IsNullOrEmpty(sBalDate) || string.IsNullOrEmpty(sBalValue))
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionCobaBusinessCard_ErrorBalanceNotFound"),
          sPage4);
      }
      // "EUR -953,66"
      if (sBalValue.Length < 4)
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionCobaBusinessCard_ErrorBalanceValueNotFound"),
          sPage4);
      }
      // The first three characters are the currency and the rest is the amount: "EUR -953,66"
      // splits into "EUR" and "-953,66", which ParseValue reads with fUS false.
      string sCurrency = sBalValue.Substring(0, 3);
      sBalValue = sBalValue.Substring(3).Trim();
      DateTime tBalDate = ScraperUtil.ParseDate(sBalDate, "DMY");
      decimal nBalValue = ScraperUtil.ParseValue(sBalValue, fUS: false);
      m_aBalance = new SepaBalance(nBalValue, sCurrency, tBalDate,
        SepaBalanceType.Opening);

      // The credit line has the same currency prefix. Its currency replaces sCurrency, so the
      // account currency below comes from the credit line when one is shown.
      if (!string.IsNullOrEmpty(sCredLine))
      {
        sCurrency = sCredLine.Substring(0, 3);
        sCredLine = sCredLine.Substring(3).Trim();
        decimal nCredLineValue = ScraperUtil.ParseValue(sCredLine, fUS: false);
        m_aBalance.CreditLineAmount.Currency = sCurrency;
        m_aBalance.CreditLineAmount.Amount = nCredLineValue;
      }

      if (string.IsNullOrEmpty(sAcctOwner) || string.IsNullOrEmpty(sCcNo))
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionCobaBusinessCard_ErrorCardDataNotFound"), 
          sPage4);
      }
      // Squeeze runs before validation. An invalid number leaves vAccts null, but login still goes
      // on to collect links and statements.
      sCcNo = ScraperUtil.Squeeze(sCcNo);
      if (ScraperUtil.IsValidCreditCardNo(sCcNo))
      {
        SepaAccount aAcct = new SepaAccount();
        aAcct.Currency = sCurrency;
        aAcct.OtherSchemeNameCode = "CPAN";
        aAcct.OtherId = sCcNo;
        aAcct.TypeCode = "CRDC";
        aAcct.Owner.Name = sAcctOwner;
        vAccts = new SepaAccount[] { aAcct };
      }

      // Link texts vary between page layouts, so two labels are tried for each link.
      m_sTxnsUrl = ScraperHelper.ScrapeLinkContaining(sPage4, "Kartenumsätze");
      if (string.IsNullOrEmpty(m_sTxnsUrl))
      {
        m_sTxnsUrl = ScraperHelper.ScrapeLinkContaining(sPage4, "Lfd. Umsätze");
      }
      if (string.IsNullOrEmpty(m_sTxnsUrl))
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionCobaBusinessCard_ErrorTxnsLinkNotFound"),
          sPage4);
      }
      m_sStmtListUrl = ScraperHelper.ScrapeLinkContaining(sPage4, "Rechnungen");
      if (string.IsNullOrEmpty(m_sStmtListUrl))
      {
        m_sStmtListUrl = ScraperHelper.ScrapeLinkContaining(sPage4, "Abrechnungen");
      }
      if (string.IsNullOrEmpty(m_sStmtListUrl))
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionCobaBusinessCard_ErrorStmtLinkNotFound"),
          sPage4);
      }
      // The login result is the statement-list result, so a failure there fails the login after
      // the session is already open.
      return _GetStatements(m_sStmtListUrl);
    }

    /// <summary>
    /// The balance is known only from login or saved state; without it the result is NotSupported.
    /// aAcct is not used.
    /// </summary>
    public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
    {
      if (m_aBalance == null)
      {
        vaBalances = null;
        return ScraperResult.NotSupported;
      }
      vaBalances = new SepaBalance[] { m_aBalance };
      return ScraperResult.Success;
    }

    /// <summary>
    /// Collects entries from the current transactions page and from every listed statement dated on
    /// or after tFromDate into one aStmt. A failing monthly page stops the loop and its result is
    /// returned, with aStmt holding the entries read so far.
    /// </summary>
    public override ScraperResult OnDownloadStatement(out SepaStatement aStmt,
      SepaAccount aAcct, DateTime tFromDate)
    {
      aStmt = new SepaStatement("Rpt");
      aStmt.Account = aAcct;
      aStmt.Balances.Add(m_aBalance);

      string sMainStmtHtml = HttpGet(m_sTxnsUrl);
      ScraperResult nResult = _GetTransactions(sMainStmtHtml, aStmt);
      if (!nResult.IsSuccess) { return nResult; }
      foreach (StmtDispatchForm stmt in m_vStatements)
      {
        if (stmt.StmtDate >= tFromDate)
        {
          // HTTP header checks for these getting this within .do
          HttpGet(m_sStmtListUrl);

          // The statement list is fetched again before each post, and the stored form then returns
          // that month's statement page.
          string sPage = HttpPostQuery(stmt.StmtUrl, stmt.StmtQuery);
          nResult = _GetTransactions(sPage, aStmt);
          if (!nResult.IsSuccess) { break; }
        }
      }
      return nResult;
    }

    /// <summary>
    /// Lists one PDF entry per stored statement, keyed only by its date. tFromDate is not applied,
    /// so every stored month is listed.
    /// </summary>
    public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList,
      SepaAccount aAcct, DateTime tFromDate)
    {
      jsDocList = new JsonArray();
      foreach (StmtDispatchForm stmt in m_vStatements)
      {
        JsonObject jsList = new JsonObject();
        jsList["FileTp"] = "SPDF";
        jsList["CreDt"] = JsonDate.ToDateString(stmt.StmtDate);
        jsList["FileTtl"] = Txt.Get("ScraperSessionCobaBusinessCard_FileTitle");
        jsDocList.Add(jsList);
      }
      return ScraperResult.Success;
    }

    /// <summary>
    /// Finds the statement whose date equals CreDt and reopens it. The PDF fields are then read
    /// from that page's dispatch form and the bytes fetched with GET. The result is Failure when no
    /// date matches.
    /// </summary>
    public override ScraperResult OnDownloadDocument(out byte[] vbPDF,
      SepaAccount aAcct, JsonObject jsDoc)
    {
      DateTime tDocDate = JsonDate.Parse((string) jsDoc["CreDt"]);
      foreach (StmtDispatchForm stmt in m_vStatements)
      {
        if (stmt.StmtDate == tDocDate)
        {
          // HTTP header checks for these getting this within .do
          HttpGet(m_sStmtListUrl);

          string sPage = HttpPostQuery(stmt.StmtUrl, stmt.StmtQuery);
          ScraperPage aPage = new ScraperPage(sPage);
          ScraperRange aForm = aPage.ScrapeElement("form", "name", "dispatchForm",
            ScraperElementPart.OuterHtml);

          string sFormAction = aForm.ScrapeFormAction("dispatchForm", "name");
          string sHtml = aForm.HtmlRange;
          UrlQueryParams aQuery = new UrlQueryParams();
          _AddInput(aQuery, sHtml, "ref");
          _AddInput(aQuery, sHtml, "bt_STMTPDF");
          _AddInput(aQuery, sHtml, "rai");
          _AddInput(aQuery, sHtml, "statementId");
          // The form is sent as a GET by appending its fields to the action, giving
          // "action?ref=...&bt_STMTPDF=..." style URLs.
          string sPdfUrl = sFormAction + "?" + aQuery.ToString();
          vbPDF = HttpGetRaw(sPdfUrl);
          return ScraperResult.Success;
        }
      }
      vbPDF = null;
      return ScraperResult.Failure;
    }

    public override void OnLogout()
    {
      if (!string.IsNullOrEmpty(m_sLogoutUrl))
      {
        HttpGet(m_sLogoutUrl);
      }
    }

    //- Static 

    /// <summary>
    /// Adds an input element from the specified HTML.
    /// </summary>
    private static void _AddInput(UrlQueryParams aQuery, string sHtml, 
      string sInputName)
    {
      // A missing input is still sent, with an empty value, so the field name appears in the
      // query.
      string sInputVal = ScraperHelper.ScrapeInputValue(sHtml, 
        sInputName);
      aQuery.Add(sInputName, sInputVal ?? string.Empty);
    }

    /// <summary>
    /// Creates a list of months for which a statement is available.
    /// </summary>
    private ScraperResult _GetStatements(string sStmtListUrl)
    {
      // Scans dispatch forms in page order, up to MAX_ITEMS, each search starting at the previous
      // form's end. Forms whose bt_STMT value is not a dd.MM.yyyy date are skipped; the rest are
      // appended to m_vStatements.
      string sPage = HttpGet(sStmtListUrl);

      const int MAX_ITEMS = 10;  // Commerzbank
      ScraperPage aPage = new ScraperPage(sPage);
      int ixEnd = 0;
      for (int ix = 0; ix < MAX_ITEMS; ix++)
      {
        ScraperRange aForm = aPage.SubRange(ixEnd).ScrapeElement("form", "name",
          "dispatchForm", ScraperElementPart.OuterHtml);
        if (aForm.IsNull) { break; }
        // Moving past this form keeps the next search from finding the same form again.
        ixEnd = aForm.EndOffset;

        string sAllHtml = aForm.HtmlRange;
        string sMonthlyStmt = ScraperHelper.ScrapeInputValue(sAllHtml, "bt_STMT");
        DateTime tStmtMonth = _ParseDate(sMonthlyStmt);
        if (tStmtMonth != DateTime.MinValue)
        {
          string sStmtUrl = aForm.ScrapeFormAction("dispatchForm", "name");
          if (string.IsNullOrEmpty(sStmtUrl))
          {
            return new ScraperResult(ScraperResultCode.ScraperFailure,
              Txt.Get("ScraperSessionCobaBusinessCard_ErrorDispatchFormNotFound"),
              sPage);
          }
          UrlQueryParams aQuery = new UrlQueryParams();
          _AddInput(aQuery, sAllHtml, "ref");
          _AddInput(aQuery, sAllHtml, "rai");
          _AddInput(aQuery, sAllHtml, "statementId");
          // The button value is posted as a pressed submit button would be, and it is also the
          // source of the statement date.
          aQuery.Add("bt_STMT", sMonthlyStmt);
          StmtDispatchForm stmt = new StmtDispatchForm();
          stmt.StmtDate = tStmtMonth;
          stmt.StmtUrl = sStmtUrl;
          stmt.StmtQuery = aQuery;
          m_vStatements.Add(stmt);
        }
      }
      return ScraperResult.Success;
    }

    /// <summary>
    /// Gets a list of transactions from the specified statement.
    /// </summary>
    private ScraperResult _GetTransactions(string sStmtHtml, SepaStatement aStmt)
    {
      // Walks rows with class "tabdata tabdata2", at most MAX_TXN. A dated row with an amount
      // becomes a new entry. A dated row without an amount holds foreign-currency details for the
      // entry just before it. Rows without a valid date break that link, so follow-up data
      // attaches only to the row directly above.
      ScraperPage aStmtPage = new ScraperPage(sStmtHtml);

      const int MAX_TXN = 2000;
      int ixEnd = 0;
      SepaStatementEntry aEntry = null;
      for (int ix = 0; ix < MAX_TXN; ix++)
      {
        ScraperRange aTxnRow = aStmtPage.SubRange(ixEnd).ScrapeElementByClassname("tr",
          "tabdata tabdata2", ScraperElementPart.InnerHtml);
        if (aTxnRow.IsNull) { break; }

        ScraperRange aCol1 = aTxnRow.ScrapeElementByPosition("td", 0,
          ScraperElementPart.InnerHtml);
        ScraperRange aCol2 = aTxnRow.ScrapeElementByPosition("td", 1,
          ScraperElementPart.InnerHtml);
        ScraperRange aCol3 = aTxnRow.ScrapeElementByPosition("td", 2,
          ScraperElementPart.InnerHtml);
        ScraperRange aCol4 = aTxnRow.ScrapeElementByPosition("td", 3,
          ScraperElementPart.InnerHtml);
        // Searching on from this row's end moves the scan forward one row per pass.
        ixEnd = aTxnRow.EndOffset;
        DateTime tTxnDate = _ParseDate(aCol1.HtmlText);
        if (tTxnDate == DateTime.MinValue)
        {
          aEntry = null;
          continue;
        }
        string sTxnDescr = ScraperUtil.CoalesceSpaces(aCol2.HtmlText);
        string sTxnValue = aCol3.HtmlText;
        if (!string.IsNullOrWhiteSpace(sTxnValue))
        {
          decimal nValue = ScraperUtil.ParseValue(sTxnValue, fUS: false);
          // The fourth column holds the sign: exactly "-" is a debit, and anything else, including
          // empty, is a credit. The amount itself stays as parsed.
          SepaCreditDebitIndicator nIndicator = aCol4.HtmlText == "-"
            ? SepaCreditDebitIndicator.Debit
            : SepaCreditDebitIndicator.Credit;

          SepaTransactionDetails aTxn = new SepaTransactionDetails();
          aEntry = SepaStatementEntry.CreateEntry(aTxn);
          aEntry.BookingDate = tTxnDate;
          aEntry.Amount.Amount = nValue;
          aEntry.Amount.CreditDebitIndicator = nIndicator;
          // The currency comes from the login balance, so m_aBalance must be set here.
          aEntry.Amount.Currency = m_aBalance.Amount.Currency;


          // The description names the other party: the creditor for debits and the debtor for
          // credits, cut to 70 characters.
          if (nIndicator == SepaCreditDebitIndicator.Debit)
          {
            aTxn.Creditor.Name = ScraperUtil.Trim(sTxnDescr, 70);
          }
          else
          {
            aTxn.Debtor.Name = ScraperUtil.Trim(sTxnDescr, 70);
          }
          aStmt.Entries.InsertEntry(aEntry, sepaSort: false);
        }
        else if (aEntry != null)
        {
          // Forex txn info on followup line
          SepaTransactionDetails aTxn = aEntry.TransactionDetails[0];
          // On the follow-up row the date is the transaction date, and the booking date from the
          // main row is kept.
          aTxn.TransactionDateTime = tTxnDate;
          aTxn.RemittanceInformation = ScraperUtil.Trim(sTxnDescr, 140);
          // Clearing aEntry lets at most one follow-up row attach to each entry.
          aEntry = null;
        }
      }
      return ScraperResult.Success;
    }

    /// <summary>
    /// Parses the specified date which is expected to match
    /// ^\d{2}\.\d{2}\.\d{4}$
    /// </summary>
    private static DateTime _ParseDate(string sDate)
    {
      // Accepts only two digits, a dot, two digits, a dot and four digits, with nothing around
      // them.
      Regex aRx = new Regex(@"^\d{2}\.\d{2}\.\d{4}$");
      if (string.IsNullOrEmpty(sDate) || !aRx.Match(sDate).Success)
      {
        // DateTime.MinValue is the "no date" marker that _GetStatements and _GetTransactions test
        // for.
        return DateTime.MinValue;
      }
      return ScraperUtil.ParseDate(sDate, "DMY");
    }
  }
}
