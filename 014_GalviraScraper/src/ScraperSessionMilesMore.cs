/*
 * Scrapes a credit-card web portal. It logs in with a user ID and password, then reads card
 * details and balances from the home page it captured. It also downloads transaction CSVs and
 * statement PDFs from a document mailbox. Three cached HTML pages are the shared state: the home
 * page from login, the most recently fetched page and the account detail page, and OnSave and
 * OnLoad persist them as Base64-encoded UTF-8 text in a JSON object. OnLogin has to succeed first,
 * because the balance, statement and document calls find the card inside the cached home page and
 * reach its detail page through _NavigateToAcct.
 */
using System;
using System.Text;

using Galvira.Csv;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper 
{
  public class ScraperSessionMilesMore : ScraperSession
  {
    /// <summary>
    /// Most recently fetched page; failure results carry it as their diagnostic content.
    /// </summary>
    string      m_sLastHtmlPage;
    /// <summary>
    /// Account detail page loaded by _NavigateToAcct; OnDownloadStatement reads the transaction
    /// search form from it.
    /// </summary>
    string      m_sAcctHtmlPage;
    /// <summary>
    /// Home page captured after a successful login; card lookups and the logout link are scraped
    /// from it, and OnLogout treats null as not logged in.
    /// </summary>
    string      m_sHomeHtmlPage;

    //============================================================================
    public override void OnLoad(JsonObject js)
    {
      // Clearing all three first means a property missing from the JSON leaves its field null
      // instead of keeping an earlier value.
      m_sLastHtmlPage = null;
      m_sAcctHtmlPage = null;
      m_sHomeHtmlPage = null;

      // Reverses OnSave: Base64 text back to bytes, then decoded as UTF-8.
      if (js.HasOwnProperty("m_sLastHtmlPage"))
        m_sLastHtmlPage = Encoding.UTF8.GetString(Convert.FromBase64String((string) js["m_sLastHtmlPage"]));
      if (js.HasOwnProperty("m_sAcctHtmlPage"))
        m_sAcctHtmlPage = Encoding.UTF8.GetString(Convert.FromBase64String((string) js["m_sAcctHtmlPage"]));
      if (js.HasOwnProperty("m_sHomeHtmlPage"))
        m_sHomeHtmlPage = Encoding.UTF8.GetString(Convert.FromBase64String((string) js["m_sHomeHtmlPage"]));
    }

    public override void OnSave(JsonObject js)
    {
      // Null pages are left out instead of being written, so OnLoad later sees them as absent and
      // keeps them null.
      if (m_sLastHtmlPage != null)
        js["m_sLastHtmlPage"] = (JsonValue) Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sLastHtmlPage));
      if (m_sAcctHtmlPage != null)
        js["m_sAcctHtmlPage"] = (JsonValue) Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sAcctHtmlPage));
      if (m_sHomeHtmlPage != null)
        js["m_sHomeHtmlPage"] = (JsonValue) Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sHomeHtmlPage));
    }

    public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      // The home page is reset before the attempt, so a failed login leaves OnLogout nothing to
      // follow.
      m_sLastHtmlPage = null;
      m_sHomeHtmlPage = null;
      vAccts = null;
      string sUserID   = (string) jsCredential["UserID"];
      string sPassword = (string) jsCredential["Password"];

      // Missing or empty credentials fail at once, before any request is sent.
      if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPassword))
        return ScraperResult.Failure;

      //
      // Login
      //
      // Note: We must use the function "ScrapeFormParams" to create the correct login
      // POST request, otherwise we will receive a JSF error page saying that the
      // "ViewState" is not valid.
      //
      m_sLastHtmlPage = HttpGet("https://www.miles-and-more.kartenabrechnung.de/mam/Home/content/FinancialStatus.xhtml");
      string sAction;
      UrlQueryParams qs = ScraperHelper.ScrapeFormParams(out sAction, m_sLastHtmlPage, "login", "name");
      // An empty action means no form named "login" was found on the fetched page.
      if (string.IsNullOrEmpty(sAction))
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorLoginFormNotFound"), m_sLastHtmlPage);

      // The credentials and the event name are set on top of the scraped form fields before
      // posting to the form's action.
      qs.Set("j_username", sUserID);
      qs.Set("j_password", sPassword);
      qs.Set("$event"    , "login");
      m_sLastHtmlPage = HttpPostQuery(sAction, qs);

      ScraperRange rPage = new ScraperRange(m_sLastHtmlPage);
      string sMessage;
      ScraperRange rTmp;
      // Only the first h3's inner text is checked, and only an exact match with the blocked-access
      // text counts as a locked account; that text becomes the failure message.
      rTmp = rPage.ScrapeElement("h3", ScraperElementPart.InnerHtml);
      if (rTmp.HtmlText == "Zugang gesperrt")
      {
        sMessage = rTmp.HtmlText;
        return new ScraperResult(ScraperResultCode.LoginFailure, sMessage, m_sLastHtmlPage);
      }
      rTmp = rPage.ScrapeElementByClassname("span", "aspect-error", ScraperElementPart.InnerHtml);
      // An error span that is present but empty is ignored, and the login is treated as
      // successful.
      if (!rTmp.IsNull)
      {
        sMessage = rTmp.HtmlText;
        if (! string.IsNullOrEmpty(sMessage))
        {
          return new ScraperResult(ScraperResultCode.LoginFailure, sMessage, m_sLastHtmlPage);
        }
      }

      //
      // Login successful
      //
      sAction = ScraperHelper.ScrapeLink(m_sLastHtmlPage, "Umsätze anzeigen", "title");
      // If this link is missing, the returned page is not taken as a logged-in page and a scraper
      // failure is returned.
      if (string.IsNullOrEmpty(sAction))
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, m_sLastHtmlPage);

      //
      // Get account information
      //
      ScraperPage page = new ScraperPage(m_sLastHtmlPage);
      // Narrows step by step (header-wrapper div, then lastLoginHint div, then its first span);
      // UserName is set only when the final span is found.
      rTmp = page.ScrapeElement("div", "id", "header-wrapper", ScraperElementPart.InnerHtml);
      rTmp = rTmp.ScrapeElementByClassname("div", "lastLoginHint", ScraperElementPart.InnerHtml);
      rTmp = rTmp.ScrapeElement("span", ScraperElementPart.InnerHtml);
      if (! rTmp.IsNull)
        UserName = rTmp.HtmlText;

      rTmp = page.ScrapeElementByClassname("div", "finStatHead", ScraperElementPart.TagOnly);
      // Card data comes from the data-abx-card attribute of the finStatHead div tag and is passed
      // to AddCardDetails only when non-empty.
      string sCard = rTmp.ScrapeAttribute("div", "data-abx-card");
      if (! string.IsNullOrEmpty(sCard))
      {
        AddCardDetails(null, sCard);
      }

      // Save home page for later navigation
      m_sHomeHtmlPage = m_sLastHtmlPage;

      return ScraperResult.Success;
    }
  
    public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
    {
      vaBalances = null;
      string sCardNo   = aAcct.OtherId;
      string sCurrency = aAcct.Currency;
      if (string.IsNullOrEmpty(sCardNo))
        throw new ArgumentException();

      // Find the HTML block of this card
      string sSearchKey = " / *" + sCardNo.Substring(sCardNo.Length - 4);
      // The card is located by " / *" plus the last four characters of its number; for example, a
      // number ending in 1234 gives " / *1234", and the first match in the home page is used.
      int iPos = m_sHomeHtmlPage.IndexOf(sSearchKey);
      if (iPos < 0)
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionMilesMore_CardNotFound", sSearchKey), m_sHomeHtmlPage);
      // The range starts at the card marker, so the following scrapes pick the first matching
      // element after this card.
      ScraperRange rCard = new ScraperRange(m_sHomeHtmlPage, iPos);

      // Scrape card balance
      string[] vsBalance;
      string sTmp = rCard.ScrapeElementByClassname("h3", "creditCard", ScraperElementPart.InnerHtml).HtmlText;
      if (string.IsNullOrEmpty(sTmp))
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, m_sHomeHtmlPage);
      // The h3 text is expected to hold amount and currency separated by one space; for example,
      // "123,45 EUR" gives the amount token "123,45" and the currency "EUR", which overrides the
      // account's currency.
      vsBalance = sTmp.Split(' ');
      decimal dAmount = ScraperUtil.ParseValue(vsBalance[0]);
      sCurrency = vsBalance[1];

      // Scrape credit limit
      sSearchKey = @"Aktuell verfügbar:\s*([0-9.,]+)";
      // The regex captures the run of digits, dots and commas after "Aktuell verfügbar:"; if
      // nothing matches, the available amount becomes 0.
      sTmp = rCard.ScrapeValue(sSearchKey);
      decimal dLimit = string.IsNullOrEmpty(sTmp) ? 0 : ScraperUtil.ParseValue(sTmp);

      // Scrape date
      sSearchKey = "Saldo vom: ";
      iPos = rCard.ToString().IndexOf(sSearchKey);
      if (iPos < 0)
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, m_sHomeHtmlPage);
      // Takes exactly the ten characters after the marker and parses them as dd.MM.yyyy;
      // ParseExact throws if they do not fit that format.
      DateTime tBalance = DateTime.ParseExact(rCard.ToString().Substring(iPos + sSearchKey.Length, 10), "dd.MM.yyyy", null);

      vaBalances    = new SepaBalance[1];
      vaBalances[0] = new SepaBalance(dAmount, sCurrency, tBalance, SepaBalanceType.Balance);
      // sTmp now holds the available-amount text, so a credit line is set only when that text was
      // found; it is available minus balance, so 800 available with a 200 balance gives 600.
      if (!string.IsNullOrEmpty(sTmp))
      {
        vaBalances[0].CreditLineAmount.Amount   = dLimit - dAmount;
        vaBalances[0].CreditLineAmount.Currency = sCurrency;
      }

      return ScraperResult.Success;
    }

    public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
    {
      aStmt = null;
      string sCardNo = aAcct.OtherId;
      if (string.IsNullOrEmpty(sCardNo))
        throw new ArgumentException();

      // Navigate to the statement page for this card
      ScraperResult exec = _NavigateToAcct(sCardNo);
      if (! exec.IsSuccess)
        return exec;

      //
      // Post query to get statement page
      //
      string sAction;
      UrlQueryParams qs = ScraperHelper.ScrapeFormParams(out sAction, m_sAcctHtmlPage, "transactionSearchForm", "name");
      if (string.IsNullOrEmpty(sAction))
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorTransactionSearchFormNotFound"), m_sAcctHtmlPage);

      // Clamps the start date so it is no earlier than today minus MaxStatementDays; with 90 days
      // allowed and a request reaching back 200 days, the search starts 90 days ago.
      DateTime tFromDt = DateTime.Today.AddDays(-MaxStatementDays);
      if (tFromDate > tFromDt)
        tFromDt = tFromDate;
      qs.Set("postingDate",   tFromDt.ToString("dd.MM.yyyy"));
      qs.Set("toPostingDate", DateTime.Today.ToString("dd.MM.yyyy"));
      m_sLastHtmlPage = HttpPostQuery(sAction, qs);

      //
      // Scrape statement download link
      //
      sAction = ScraperHelper.ScrapeLink(m_sLastHtmlPage, "csvExport", "data-abx-jsevent");
      // With no CSV link, a page stating that no transactions exist returns success with aStmt
      // still null; any other page is a failure.
      if (string.IsNullOrEmpty(sAction))
      {
        if (!string.IsNullOrEmpty(ScraperHelper.ScrapeValue(m_sLastHtmlPage, "(.*keine Umsätze vorhanden\\.)")))
          return ScraperResult.Success; // No transaction available in this timeframe

        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorCsvExportNotFound"), m_sLastHtmlPage);
      }

      //
      // Download statement CSV
      //
      byte[] abCsv = HttpGetRaw(sAction);
      // A null download is reported the same way as a missing export link.
      if (abCsv == null)
      {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorCsvExportNotFound"), m_sLastHtmlPage);
      }

      ScraperCsvMilesMore csverter = new ScraperCsvMilesMore();

      TraceLine("---- Import");
      // Traces the CSV as text, decoded with the encoding the converter detects for these bytes.
      TraceLine(csverter.GetEncoding(abCsv).GetString(abCsv));

      ScraperResult conv = csverter.Convert(out aStmt, abCsv, 0, abCsv.Length);
      // The account is attached only when the conversion succeeded and produced a statement.
      if (conv.IsSuccess && aStmt != null)
      {
        aStmt.Account = aAcct;
      }
      return conv;
    }

    public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
    {
      jsDocList = null;
      string sCardNo = aAcct.OtherId;
      if (string.IsNullOrEmpty(sCardNo))
        throw new ArgumentException();
      ScraperResult exec;

      // Navigate to the statement page for this card
      exec = _NavigateToAcct(sCardNo);
      if (! exec.IsSuccess)
        return exec;

      //
      // Go to the statement documents (Postsafe) page
      //
      string sDetailsLink = ScraperHelper.ScrapeLink(m_sLastHtmlPage, "mailboxCreditCard", "data-abx-jsevent");
      // The mailbox link is scraped from the account page that _NavigateToAcct just loaded.
      if (string.IsNullOrEmpty(sDetailsLink))
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorMailboxNotFound"), m_sLastHtmlPage);

      // Load document list page
      m_sLastHtmlPage = HttpGet(sDetailsLink);

      jsDocList = new JsonArray();

      // Scrape document table
      string sTableHtml = ScraperHelper.ScrapeElement(m_sLastHtmlPage, "table", "data-abx-widget", "table");
      sTableHtml = ScraperHelper.ScrapeElement(sTableHtml, "tbody");
      // The table body is taken from the first table whose data-abx-widget attribute is "table";
      // if none is found, the call fails.
      if (string.IsNullOrEmpty(sTableHtml))
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, m_sLastHtmlPage);

      // Scans at most 13 rows (indexes 0 to 12) and stops at the first missing row; position 1
      // holds the title and position 2 the date.
      for (int jRow = 0; jRow <= 12; jRow++)
      {
        string sRowHtml = ScraperHelper.ScrapeElementByPosition(sTableHtml, "tr", jRow);
        if (sRowHtml == null)
          break;
        string sDate  = ScraperUtil.Trim(ScraperHelper.ScrapeElementByPosition(sRowHtml, "td", 2));
        string sTitle = ScraperUtil.Trim(ScraperHelper.ScrapeElementByPosition(sRowHtml, "td", 1));
        string sDocUrl = ScraperHelper.ScrapeLink(sRowHtml, "downloadMessage", "data-abx-jsevent");
        // Rows without a download link are skipped; a title that is empty after its HTML is
        // stripped gets a default text.
        if (sDocUrl != null)
        {
          if (sTitle != null)
            sTitle = HtmlUtil.StripHtmlTags(sTitle).Trim();
          if (string.IsNullOrEmpty(sTitle))
            sTitle = Txt.Get("ScraperSessionMilesMore_FileTitle");

          JsonObject jsDoc = new JsonObject();
          // Entries store type, creation date and title but no URL; OnDownloadDocument later finds
          // the row again by its creation date.
          jsDoc["FileTp"] = "SPDF";
          jsDoc["CreDt"]  = JsonDate.ToDateString(ScraperUtil.ParseDate(sDate, "DMY"));
          jsDoc["FileTtl"]= sTitle;
          jsDocList.Add(jsDoc);
        }
      }

      return ScraperResult.Success;
    }

    public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc) 
    {
      vbPDF = null;
      string  sCardNo  = aAcct.OtherId;
      if (string.IsNullOrEmpty(sCardNo))
        throw new ArgumentException();

      // Go to the statement documents (Postsafe) page
      ScraperResult exec = _NavigateToAcct(sCardNo);
      if (!exec.IsSuccess)
        return exec;

      string sCallLink = ScraperHelper.ScrapeLink(m_sLastHtmlPage, "mailboxCreditCard", "data-abx-jsevent");
      if (string.IsNullOrEmpty(sCallLink))
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorMailboxNotFound"), m_sLastHtmlPage);
      m_sLastHtmlPage = HttpGet(sCallLink);

      // The document is identified only by its creation date, so when two rows share a date, the
      // first one is chosen.
      DateTime tCreDt = JsonDate.Parse((string) jsDoc["CreDt"]);
      string   sDocLink = null;

      // Scrape  document table
      string sTableHtml = ScraperHelper.ScrapeElement(m_sLastHtmlPage, "table", "data-abx-widget", "table");
      sTableHtml = ScraperHelper.ScrapeElement(sTableHtml, "tbody");
      if (string.IsNullOrEmpty(sTableHtml))
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, m_sLastHtmlPage);
      for (int iRow = 0; iRow <= 12; iRow++)
      {
        string sRowHtml = ScraperHelper.ScrapeElementByPosition(sTableHtml, "tr", iRow);
        if (sRowHtml == null)
          break;
        string sDate = ScraperUtil.Trim(ScraperHelper.ScrapeElementByPosition(sRowHtml, "td", 2));
        string sDocUrl = ScraperHelper.ScrapeLink(sRowHtml, "downloadMessage", "data-abx-jsevent");
        // A matching row without a download link leaves sDocLink null, which ends in the not-found
        // failure below.
        if (tCreDt == ScraperUtil.ParseDate(sDate, "DMY"))
        {
          sDocLink = sDocUrl;
          break;
        }
      }
      if (sDocLink == null)
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorDocumentNotFound"), m_sLastHtmlPage);
  
      // Download document
      vbPDF = HttpGetRaw(sDocLink);
      return ScraperResult.Success;
    }

    public override void OnLogout()
    {
      // Does nothing unless a home page is cached, meaning a login succeeded.
      if (m_sHomeHtmlPage != null)
      {
        string sAction = ScraperHelper.ScrapeLink(m_sHomeHtmlPage, "Abmelden", "title");
        // If the logout link is missing, no request is sent, but the cached pages are still
        // cleared.
        if (sAction != null)
          HttpGet(sAction);
        m_sLastHtmlPage = null;
        m_sHomeHtmlPage = null;
      }
    }
    
    //============================================================================
    ScraperResult _NavigateToAcct(string sCardNo)
    {
      // Find the account header div
      string sSearchKey = " / *" + sCardNo.Substring(sCardNo.Length - 4);
      // Uses the same last-four-characters key as OnDownloadBalances, so both find the same card
      // block.
      int iPos = m_sHomeHtmlPage.IndexOf(sSearchKey);
      if (iPos < 0)
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionMilesMore_CardNotFound", sSearchKey), m_sHomeHtmlPage);
      ScraperRange rAcct = new ScraperRange(m_sHomeHtmlPage, iPos);

      // Scrape 'Alle Umsätze' link
      string sDetailsLink = rAcct.ScrapeLinkContaining("alle Umsätze");
      // The link is matched by its "alle Umsätze" text, searched from the card marker onward.
      if (string.IsNullOrEmpty(sDetailsLink))
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMilesMore_ErrorTransactionsLinkNotFound"), m_sHomeHtmlPage);

      // Load account details page
      m_sAcctHtmlPage = m_sLastHtmlPage = HttpGet(sDetailsLink);
      // An empty detail page counts as a failure, and the link is returned as the detail instead
      // of page content.
      if (string.IsNullOrEmpty(m_sLastHtmlPage))
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, sDetailsLink);

      return ScraperResult.Success;
    }
  }
}
