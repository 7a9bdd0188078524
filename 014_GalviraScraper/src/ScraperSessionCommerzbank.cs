/*
 * Logs into a bank's web portal by scraping HTML pages and posting JSON approval requests, then
 * reads account balances and CSV statements from it. OnLogin submits the credentials, keeps the
 * pToken and process context id, and returns a TAN challenge. OnContinueLogin posts the user's
 * answer, fetches the overview page and builds the cached account records that every download
 * looks up by IBAN. Once the pToken is set, HttpSendRequest adds it to each request. OnSave and
 * OnLoad persist the token, context id and overview HTML, so a restored session can rebuild its
 * accounts without logging in again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Galvira.Csv;
using Galvira.FinTS;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper {
  public class ScraperSessionCommerzbank: ScraperSession {

    /// <summary>
    /// Restores the state written by OnSave under the same keys. If no overview page was stored
    /// because the login never finished, m_vAccts stays null, and every later _FindAcct call finds
    /// nothing.
    /// </summary>
    public override void OnLoad(JsonObject js) {
      m_sPToken = js.GetIfNotEmpty("m_sPToken");
      m_sProcessContextId = js.GetIfNotEmpty("m_sProcessContextId");
      m_sOverviewHtmlPage = js.GetIfNotEmpty("m_sOverviewHtmlPage");
      // The account list is scraped again from the saved overview page.
      m_vAccts = null;
      if (m_sOverviewHtmlPage != null) {
        // The returned array is ignored here; the call matters only because it fills m_vAccts.
        _ScrapeAccts();
      }
    }

    /// <summary>
    /// Any key renamed here must also be renamed in OnLoad, since the two methods share the field
    /// names as JSON keys.
    /// </summary>
    public override void OnSave(JsonObject js) {
      js.SetIfNotEmpty("m_sPToken", m_sPToken);
      js.SetIfNotEmpty("m_sProcessContextId", m_sProcessContextId);
      js.SetIfNotEmpty("m_sOverviewHtmlPage", m_sOverviewHtmlPage);
    }

    /// <summary>
    /// First step of the two-step login; vAccts is always null here because accounts are only known
    /// after OnContinueLogin.
    /// </summary>
    public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential) {
      vAccts = null;

      // Get and verify the credentials
      string sUserID = (string)jsCredential["UserID"];
      string sPassword = (string)jsCredential["Password"];
      if (String.IsNullOrEmpty(sUserID) || String.IsNullOrEmpty(sPassword)) {
        return ScraperResult.Failure; // missing credentials
      }

      // Download the login page
      string sLoginPage = HttpGet("https://kunden.commerzbank.de/lp/login/");
      ScraperPage oPage = new ScraperPage(sLoginPage);

      // Find the login form
      string sLoginUrl;
      // The form is found by its class attribute, and its action URL comes back through sLoginUrl;
      // when either is missing, the raw page is returned for diagnosis.
      ScraperRange oForm = oPage.ScrapeForm(out sLoginUrl, "loginFormCss", "class");
      if (oForm.IsNull || String.IsNullOrEmpty(sLoginUrl)) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, sLoginPage);
      }

      // Store the security token
      m_sPToken = oForm.ScrapeInputValue("pToken");

      // Get query params for the form
      UrlQueryParams oParams = new UrlQueryParams();
      // The form's own inputs are copied first, and the Set calls below then supply the user
      // fields. Because m_sPToken is now set, HttpSendRequest also sends it as a header on this
      // post and every later request.
      oForm.AddAllInputs(oParams);

      // Populate the form data
      oParams.Set("userid", sUserID);
      oParams.Set("pin", sPassword);
      oParams.Set("startSite", "/banking/financeoverview");

      // Submit the login page and store the response
      string sHtmlPage = HttpPostQuery(sLoginUrl, oParams);
      oPage = new ScraperPage(sHtmlPage);

      // Check for an error message
      ScraperRange oError = oPage.ScrapeElementByClassname("div", "type-error", ScraperElementPart.InnerHtml);
      // A visible error box, such as a wrong PIN, is reported as LoginFailure with its HTML text.
      if (!oError.IsNull) {
        return new ScraperResult(ScraperResultCode.LoginFailure, oError.HtmlText, sHtmlPage);
      }

      // Check the current location
      if (CurrentLocation.EndsWith("/tan-management")) {
        return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionCommerzbank_TanManagement"), sHtmlPage);
      }

      // Scrape the authentication method and related meta data
      string sAuthenticationMethod = oPage.ScrapeValue(@"""authenticationMethod""\s*:\s*""([A-Z_]+)""");
      // Both values come from JSON embedded in the page script. The metaData pattern stops at the
      // first closing brace, so it captures only a flat object such as {"processContextId":"abc"};
      // nested objects would be cut short.
      string sMetaData = oPage.ScrapeValue(@"""metaData""\s*:\s*({[^}]*})");
      if (sAuthenticationMethod == null || sMetaData == null) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, sHtmlPage);
      }
      JsonObject jsMetaData = JsonObject.Parse(sMetaData);
      // OnContinueLogin refuses to run while this id is null, so a page without it lets the login
      // start but not finish.
      m_sProcessContextId = jsMetaData.GetIfNotEmpty("processContextId");

      // Prepare the approval process
      JsonObject jsApproval = new JsonObject();
      JsonObject jsApprovalData = new JsonObject();
      jsApprovalData["requestedApprovalMethod"] = sAuthenticationMethod;
      jsApproval["data"] = jsApprovalData;
      JsonObject jsProcessContext = new JsonObject();
      jsProcessContext["processContextId"] = m_sProcessContextId;
      // Builds a body of the form
      // {"data":{"requestedApprovalMethod":"SMS_TAN"},"metaData":{"processContextId":"..."}}.
      jsApproval["metaData"] = jsProcessContext;

      // Post the approval request
      string sPrepareApproval = HttpPost("/lp/approval/v1/prepareApproval", "application/json", jsApproval.ToString());
      JsonObject jsPrepare = JsonObject.Parse(sPrepareApproval);
      // Dotted paths read nested fields of the response; only the field that matches the chosen
      // method is used below.
      string sMobileNumber = jsPrepare.GetIfNotEmpty("result.data.mobileNumber");
      string sImageBase64 = jsPrepare.GetIfNotEmpty("result.data.imageBase64");

      // Return a challenge to the user
      switch (sAuthenticationMethod) {
        // SMS shows the target phone number and photoTAN sends the decoded image bytes. Push
        // approval needs no typed TAN, so the caller calls OnContinueLogin with an empty response.
        // Any other method ends as ScraperFailure with the prepare response attached.
        case "SMS_TAN":
          return new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Format("ScraperSessionCommerzbank_PromptMobileTan", sMobileNumber), null);
        case "PHOTO_TAN":
          return new ScraperResult(ScraperResultChallengeType.Image, Txt.Get("ScraperSessionCommerzbank_PromptPhotoTan"), Convert.FromBase64String(sImageBase64));
        case "PUSH_PHOTO_TAN":
          return new ScraperResult(ScraperResultChallengeType.NoTAN, Txt.Get("ScraperSessionCommerzbank_PromptPushTan"), null);
        default:
          return new ScraperResult(ScraperResultCode.ScraperFailure, null, sPrepareApproval);
      }
    }

    /// <summary>
    /// Requires the state from OnLogin, either kept in memory or restored through OnLoad; without
    /// it, an InvalidOperationException is thrown.
    /// </summary>
    public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential) {
      if (m_sPToken == null || m_sProcessContextId == null) {
        throw new InvalidOperationException();
      }
      vAccts = null;

      // Prepare the approval process
      string sTAN = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty("ChallengeResponse"));
      // An empty response, as in the push case, is sent as a JSON null, for example
      // {"data":{"verificationNumber":null},"metaData":{...}}; otherwise the squeezed TAN string
      // is sent.
      JsonObject jsApproval = new JsonObject();
      JsonObject jsApprovalData = new JsonObject();
      if (String.IsNullOrEmpty(sTAN)) {
        jsApprovalData["verificationNumber"] = JsonValue.Null;
      } else {
        jsApprovalData["verificationNumber"] = sTAN;
      }
      jsApproval["data"] = jsApprovalData;
      JsonObject jsProcessContext = new JsonObject();
      jsProcessContext["processContextId"] = m_sProcessContextId;
      jsApproval["metaData"] = jsProcessContext;

      // Post the approval request
      string sApproveResult = HttpPost("/lp/approval/v1/approve", "application/json", jsApproval.ToString());
      JsonObject jsApproveResult = JsonObject.Parse(sApproveResult);
      // Only the first entry of error.errors decides the outcome. Known message ids map to
      // localized texts, and any other id is returned raw as the message; the id is null when that
      // entry is not an object.
      JsonObject jsError = jsApproveResult["error"] as JsonObject;
      JsonArray jaErrors = (jsError == null) ? null : jsError["errors"] as JsonArray;
      if (jaErrors != null && jaErrors.Count > 0) {
        string sMessageId = (jaErrors[0] as JsonObject)?.GetIfNotEmpty("messageId");
        switch (sMessageId) {
          case "tan.message.push.expired":
            return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionCommerzbank_PushExpired"), sApproveResult);
          // No state changes on this path, so calling OnContinueLogin again resends the same
          // process context id.
          case "tan.message.push.still.pending":
            return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionCommerzbank_PushStillPending"), sApproveResult);
          case "ccb.validationexception":
            return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionCommerzbank_ValidationException"), sApproveResult);
          default:
            return new ScraperResult(ScraperResultCode.LoginFailure, sMessageId, sApproveResult);
        }
      }

      // Finish the login process
      m_sOverviewHtmlPage = HttpGet("/lp/approval/v1/finish-2fa-web-login");

      // Scrape the accounts from the overview page
      vAccts = _ScrapeAccts();

      // The overview page is kept in m_sOverviewHtmlPage for OnSave. Success is returned even when
      // no account could be scraped, in which case vAccts is empty or null.
      return ScraperResult.Success;
    }

    /// <summary>
    /// Sends no request: the balance is the value scraped from the overview page, dated today as a
    /// closing balance.
    /// </summary>
    public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct) {
      vaBalances = null;

      // Get the account data
      string sIBAN = aAcct.IBAN.IBAN;
      string sCurrency = aAcct.Currency;

      // Find our account record
      ScraperCommerzbankAcct oAcctRec = _FindAcct(aAcct);
      if (oAcctRec == null) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionCommerzbank_IBANNotFound", sIBAN), m_sOverviewHtmlPage);
      }
      if (String.IsNullOrEmpty(oAcctRec.CurrencyCode)) { // not supported for non-current accounts
        return ScraperResult.NotSupported;
      }

      // Create a SepaBalance based on our account record
      SepaBalance oBalance = new SepaBalance(oAcctRec.Value, oAcctRec.CurrencyCode, DateTime.Today, SepaBalanceType.Closing);
      vaBalances = new SepaBalance[] { oBalance };

      return ScraperResult.Success;
    }

    /// <summary>
    /// Unlike balances, statements need live requests: the account's detail page, a filter post,
    /// then the CSV download.
    /// </summary>
    public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate) {
      aStmt = null;

      // Get the account data
      string sIBAN = aAcct.IBAN.IBAN;
      string sCurrency = aAcct.Currency;

      // Min date is limited, for performance
      DateTime tMinDate = DateTime.Today.AddDays(-MaxStatementDays);
      // The start date is the later of tFromDate and today minus MaxStatementDays. A tFromDate
      // inside the window is kept, and an older one is clamped to the window start.
      if (tFromDate > tMinDate) {
        tMinDate = tFromDate;
      }
      // Today is both the end of the requested range and the date of the balance added to the
      // statement.
      DateTime tUtcStatement = DateTime.Today;

      // Find our account record
      ScraperCommerzbankAcct oAcctRec = _FindAcct(aAcct);
      if (oAcctRec == null) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionCommerzbank_IBANNotFound", sIBAN), m_sOverviewHtmlPage);
      }

      // Download the account detail page
      string sDetailPage = HttpGet(oAcctRec.Link);

      // Scrape the balance value
      string sCurrentAccountArea = ScraperUtil.Trim(ScraperHelper.ScrapeElement(sDetailPage, "div", "id", "currentAccountArea"));
      // The heading inside currentAccountArea must end with the account's currency code. For
      // example, "1.234,56 EUR" with currency "EUR" is trimmed to "1.234,56" before parsing; any
      // other shape returns ScraperFailure with the detail page.
      if (String.IsNullOrEmpty(sCurrentAccountArea)) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCommerzbank_BalanceNotFound"), sDetailPage);
      }
      string sBalorig = ScraperUtil.Trim(ScraperHelper.ScrapeElement(sCurrentAccountArea, "h3"));
      if (String.IsNullOrEmpty(sBalorig) || sCurrency == null || !sBalorig.EndsWith(sCurrency)) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCommerzbank_BalanceNotFound"), sDetailPage);
      }
      sBalorig = ScraperUtil.Trim(sBalorig.Substring(0, sBalorig.Length - sCurrency.Length));
      if (String.IsNullOrEmpty(sBalorig)) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCommerzbank_BalanceNotFound"), sDetailPage);
      }

      // Create a SepaBalance based on the first value, and store it in the statement
      SepaBalance oBalance = new SepaBalance(ScraperUtil.ParseValue(sBalorig), sCurrency, tUtcStatement, SepaBalanceType.Closing);

      // Find the action for the CSV export form
      string sSpecificProductSearchPanel = ScraperHelper.ScrapeFormAction(sDetailPage, "filters", "class");
      // Everything from the IFormSubmitListener marker on is dropped and the fixed listener path
      // is appended. If the marker is missing, the page layout is unexpected and the detail page
      // is returned with ScraperFailure.
      int iNti = sSpecificProductSearchPanel.IndexOf(@"IFormSubmitListener");
      if (iNti < 0) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, sDetailPage);
      }
      // Replace the actions for the subsequent HTTP POST, because it doesn't seem to work with any others
      sSpecificProductSearchPanel = sSpecificProductSearchPanel.Substring(0, iNti)
        + @"IBehaviorListener.0-umsatzePanel-specificProductSearchPanel-form-dateRangePanel-radioGroup-fromDateContainer-fromDate";

      // Find the filter form
      string sFilter = ScraperHelper.ScrapeElement(sDetailPage, "form", "class", "filters");
      if (String.IsNullOrEmpty(sFilter)) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, null, sDetailPage);
      }

      // Find the security token
      string sPToken = ScraperHelper.ScrapeInputValue(sFilter, "pToken");

      // Format the dates
      string sMinDate = tMinDate.ToString("dd.MM.yyyy");
      // Both dates use a day-first, dot-separated format with a four-digit year.
      string sMaxDate = tUtcStatement.ToString("dd.MM.yyyy");

      // Populate the filter form
      UrlQueryParams oParams = new UrlQueryParams();
      // The form's own pToken goes in the body, separately from the header one. The selector
      // values are fixed constants used as they stand, and only the two dates vary.
      oParams.Add("pToken", sPToken);
      oParams.Add("dateRangePanel:radioGroup:periodSelector", "1944358284");
      oParams.Add("dateRangePanel:radioGroup", "radio37");
      oParams.Add("dateRangePanel:radioGroup:fromDateContainer:fromDate", sMinDate);
      oParams.Add("dateRangePanel:radioGroup:toDateContainer:toDate", sMaxDate);

      // Submit the filter form
      string sCsvPage = HttpPostQuery(sSpecificProductSearchPanel, oParams);

      // Scrape the download URL for the CSV file
      string sCsvUrl = ScraperHelper.ScrapeLink(sCsvPage, "csvButton", "data-sel-id");
      // The post's response holds the export button; its link, found by the data-sel-id attribute,
      // is the CSV download URL.
      if (String.IsNullOrEmpty(sCsvUrl)) {
        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionCommerzbank_CSVNotFound"), sCsvPage);
      }

      // Download the CSV file
      byte[] abCsv = HttpGetRaw(sCsvUrl);
      if (abCsv != null) {
        Trace.WriteLine("---- Import");
        Trace.WriteLine(Encoding.ASCII.GetString(abCsv));

        // Parse the CSV file
        ScraperCsvCommerzbank oCsv = new ScraperCsvCommerzbank();
        // The whole buffer is parsed. On success, the statement gets the account and the balance
        // from the detail page; on failure, the parser's result is returned unchanged.
        ScraperResult aResult = oCsv.Convert(out aStmt, abCsv, 0, abCsv.Length);
        if (aResult.IsSuccess) {
          aStmt.Account = aAcct;
          aStmt.Balances.Add(oBalance);
        }

        return aResult;
      }

      // Nothing to return in this case
      aStmt = null;
      // Reached only when HttpGetRaw returned null.
      return ScraperResult.Failure;
    }

    /// <summary>
    /// Only tells the server to end the session; the token, context id and cached pages stay in the
    /// fields.
    /// </summary>
    public override void OnLogout() {
      HttpGet("/lp/logout");
    }

    /// <summary>
    /// Every HTTP request of this session passes through here, which is how the token reaches the
    /// login post, the approval calls and the downloads.
    /// </summary>
    public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError) {
      // Attach the pToken to all outgoing requests if it is not null
      if (m_sPToken != null) {
        aRequest.AddRequestHeader("pToken", m_sPToken);
      }

      // Call the default method
      base.HttpSendRequest(aRequest, fThrowOnHttpError);
    }


    // Yields all relevant accts found on the balance page
    private SepaAccount[] _ScrapeAccts() {
      // Each accordionHeader block on the overview page is one account candidate. Blocks that
      // yield null or throw are skipped, so one malformed entry does not lose the others. If no
      // block is found, null is returned and m_vAccts keeps its previous value.
      List<ScraperCommerzbankAcct> roAccts = new List<ScraperCommerzbankAcct>();

      ScraperPage page = new ScraperPage(m_sOverviewHtmlPage);
      ScraperRange[] arrAccts = page.ScrapeAllElements("div", "class", "accordionHeader", Int32.MaxValue, ScraperElementPart.InnerHtml);
      if (arrAccts == null) {
        return null;
      }
      foreach (ScraperRange oRangeAcct in arrAccts) {
        try {
          ScraperCommerzbankAcct oAcct = _ScrapeAcct(oRangeAcct);
          if (oAcct != null) {
            roAccts.Add(oAcct);
          }
        } catch {
          continue;
        }
      }

      // Save the list of supported accounts to the member variable
      m_vAccts = roAccts.ToArray();

      // Convert to SepaAccounts and return
      SepaAccount[] vAccts = new SepaAccount[m_vAccts.Length];
      // The output keeps the order of m_vAccts; Currency is null for accounts whose value had no
      // currency code.
      for (int i = 0; i < m_vAccts.Length; i++) {
        ScraperCommerzbankAcct a = m_vAccts[i];
        SepaAccount b = new SepaAccount();
        b.Currency = a.CurrencyCode;
        b.IBAN = a.IBAN;
        b.Name = a.ProductName;
        b.Owner.Name = a.CustomerName;
        vAccts[i] = b;
      }

      return vAccts;
    }

    /// <summary>
    /// Returns null when the name block or a valid IBAN is missing, and that block is then dropped.
    /// The name text must split on '|' into exactly two parts, as in "Product | Holder"; any other
    /// count leaves both names null but keeps the account.
    /// </summary>
    private ScraperCommerzbankAcct _ScrapeAcct(ScraperRange aRange) {
      string sProductName = null;
      string sCustomerName = null;

      // Find the customer name and product name
      ScraperRange nameRange = aRange.ScrapeElementByClassname("div", "customerelipse", ScraperElementPart.InnerHtml);
      if (nameRange.IsNull) {
        return null;
      }
      string[] arrCustomerNames = nameRange.HtmlText.Split('|');
      if (arrCustomerNames.Length == 2) {
        sProductName = ScraperUtil.NullTrim(arrCustomerNames[0]);
        sCustomerName = ScraperUtil.NullTrim(arrCustomerNames[1]);
      }

      // Find the IBAN
      SepaIBAN xIBAN = SepaIBAN.TryCapture(aRange.ScrapeElementByClassname("span", "fue-info", ScraperElementPart.InnerHtml).HtmlText);
      if (xIBAN.IsNull) {
        return null;
      }

      // Find the value and the currency code
      string sValue = aRange.ScrapeElementByClassname("span", "fue-value", ScraperElementPart.InnerHtml).HtmlText;
      int iValueLen = (sValue != null) ? sValue.Length : 0;
      string sCurrencyCode = null;
      // A value needs more than three characters ending in a valid currency code. For example,
      // "1.234,56 EUR" gives code "EUR" and value "1.234,56", while a bare "EUR" is not split and
      // leaves CurrencyCode null.
      if (iValueLen > 3 && SepaUtil.IsValidCurrencyCode(sValue.Substring(iValueLen - 3))) {
        sCurrencyCode = sValue.Substring(iValueLen - 3);
        sValue = ScraperUtil.Trim(sValue.Substring(0, iValueLen - 3));
      }

      // Find the statement site URI
      string sTransactionLink = aRange.ScrapeLinkContaining("Umsatzübersicht");

      // Assemble our account record
      ScraperCommerzbankAcct aAcct = new ScraperCommerzbankAcct();
      aAcct.ProductName = sProductName;
      aAcct.CustomerName = sCustomerName;
      aAcct.IBAN = xIBAN;
      if (!String.IsNullOrEmpty(sValue)) {
        aAcct.Value = ScraperUtil.ParseValue(sValue);
      }
      aAcct.CurrencyCode = sCurrencyCode;
      // The statement link is resolved against the URL of the current page, so the stored Link is
      // absolute.
      Uri uriLink = new Uri(new Uri(CurrentLocation), sTransactionLink);
      aAcct.Link = uriLink.AbsoluteUri;

      return aAcct;
    }


    /// <summary>
    /// Returns the first cached record whose IBAN compares equal with ==. It is null when m_vAccts
    /// was never built or nothing matches, and both callers then report ScraperFailure.
    /// </summary>
    private ScraperCommerzbankAcct _FindAcct(SepaAccount aAcct) {
      ScraperCommerzbankAcct oFoundAcct = null;
      if (m_vAccts != null) {
        foreach (ScraperCommerzbankAcct oCmpAcct in m_vAccts) {
          if (oCmpAcct.IBAN == aAcct.IBAN) {
            oFoundAcct = oCmpAcct;
            break;
          }
        }
      }
      return oFoundAcct;
    }

    // Data members
    private string m_sPToken;
    /// <summary>
    /// Taken from the login page metadata and needed by both approval posts.
    /// </summary>
    private string m_sProcessContextId;
    /// <summary>
    /// Persisted so the account records can be rebuilt after OnLoad.
    /// </summary>
    private string m_sOverviewHtmlPage;
    /// <summary>
    /// Not persisted; it is rebuilt from m_sOverviewHtmlPage.
    /// </summary>
    private ScraperCommerzbankAcct[] m_vAccts;

  }
}
