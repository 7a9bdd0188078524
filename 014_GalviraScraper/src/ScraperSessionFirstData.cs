/*
 * Logs in to a credit card web portal, reads its card list into a dictionary, and answers balance
 * and statement requests from that dictionary. OnLogin posts user ID and password to the form
 * found at m_sLoginURL. If the reply holds a form, it is treated as a TAN challenge, and
 * OnContinueLogin must be called to post the response. Both paths end in _ScrapeAllCardData, which
 * fills m_vCreditCardData. The download methods turn a 16-digit account number into the masked key
 * with _MaskedCreditCardNumber and look it up there. OnSave and OnLoad carry the card dictionary
 * and login URL across sessions as JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Supa;

namespace Galvira.Scraper {
/// <summary>
/// ScraperSession for the First Data web application.
/// </summary>
public class ScraperSessionFirstData : ScraperSession {

  // INITIALIZE:

  public ScraperSessionFirstData() {
  }

  // PUBLIC INTERNAL PROPERTIES:

  internal string LoginURL {
    // There is only a setter. OnLogin requests this URL, so it must be set here or by OnLoad
    // before login.
    set { m_sLoginURL = value; }
  }

  /// <summary>
  /// Keyed by the masked card number as it appears in column 1 of the card table, e.g. "1234 56XX
  /// XXXX 3456". Filled by _ScrapeAllCardData and replaced by a new empty dictionary at each
  /// OnLogin.
  /// </summary>
  private IDictionary<string,CreditCardData> m_vCreditCardData;
  private string m_sLoginURL;
  /// <summary>
  /// Set only when OnLogin finds a TAN form. OnContinueLogin requires this and m_vTanFormParams,
  /// and clears both after posting.
  /// </summary>
  private string m_sTanFormAction;
  private UrlQueryParams m_vTanFormParams;

  // OVERRIDE ScraperSession:

  public override void OnLoad(JsonObject js) {
    // Both fields are cleared first, so a key missing from the JSON leaves them null rather than
    // keeping older values.
    m_vCreditCardData = null;
    m_sLoginURL = null;
    JsonArray jsaCards = (js["m_vCreditCardData"] as JsonArray);
    if (jsaCards != null) {
      m_vCreditCardData = new Dictionary<string,CreditCardData>();
      // Dictionary.Add throws if two saved cards share the same "Card" value.
      foreach (JsonObject jsCard in jsaCards) {
        string sCard = (string)jsCard["Card"];
        CreditCardData aData = new CreditCardData();
        aData.Balance = SupaConverter.ProduceBalance(jsCard["Balance"] as JsonObject);
        aData.CardID  = (string)jsCard["CardID"];
        m_vCreditCardData.Add(sCard,aData);
      }
    }

    m_sLoginURL = js.GetIfNotEmpty("m_sLoginURL");
  }
  public override void OnSave(JsonObject js) {
    // With no card data the key is not written, so a later OnLoad finds no array and leaves the
    // dictionary null.
    if (m_vCreditCardData != null) {
      JsonArray jsaCards = new JsonArray();
      foreach (string sCard in m_vCreditCardData.Keys) {
        CreditCardData aData = m_vCreditCardData[sCard];
        JsonObject jsCard = new JsonObject();
        jsCard["Card"]      = sCard;
        jsCard["Balance"]   = SupaConverter.ProduceJson(aData.Balance);
        jsCard["CardID"]    = aData.CardID;
        jsaCards.Add(jsCard);
      }
      js["m_vCreditCardData"] = jsaCards;
    }

    js.SetIfNotEmpty("m_sLoginURL",m_sLoginURL);
  }

  /// <summary>
  /// Missing credentials fail before any request is made.
  /// </summary>
  public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential) {
    vAccts = null;

    string sUserID = (string)jsCredential["UserID"];
    string sPassword = (string)jsCredential["Password"];
    if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPassword)) {
      return ScraperResult.Failure;
    }

    // A fresh dictionary keeps a repeated login from hitting duplicate keys in the Add inside
    // _ScrapeAllCardData.
    m_vCreditCardData = new Dictionary<string,CreditCardData>();

    // Request our login page.
    string sHtml =
      HttpGet(m_sLoginURL);

    // If no form action is found, the page layout is not recognised, and the page HTML is returned
    // with the failure.
    string sActionLink = ScraperHelper.ScrapeFormAction(sHtml,"form","name");
    if (sActionLink == null) {
      return new ScraperResult(ScraperResultCode.ScraperFailure,Txt.Get("ScraperSessionFirstData_LoginFormNotFound"),sHtml);
    }

    // Populate our login form.
    UrlQueryParams vParams = new UrlQueryParams();
    vParams.Add("loginUserID",sUserID);
    vParams.Add("LoginPassword",sPassword);

    sHtml = HttpPostQuery(sActionLink,vParams);

    // Check for login failure message.

    ScraperPage aPage = new ScraperPage(sHtml);
    string sFailure =
      aPage.ScrapeElementByClassname("td","bad",ScraperElementPart.InnerHtml).HtmlText;
    // A "bad" cell with more than 10 characters is taken as the portal's login error and passed on
    // as the message. Shorter text is ignored.
    if (sFailure != null && sFailure.Length > 10) {
      return new ScraperResult(ScraperResultCode.LoginFailure,sFailure,sHtml);
    }

    // Check for TAN form.

    string sName;
    // Any form on the page after login counts as the TAN form. With no form, login is taken to
    // have succeeded.
    ScraperRange aForm = aPage.ScrapeForm(out sName,"form","name");
    if (!aForm.IsNull) {

      // Found a TAN form.  Solve the challenge.
      m_sTanFormAction = aPage.ScrapeValue("document.form.action\\s*=\\s*\"([^\"]+)\"");
      m_vTanFormParams = new UrlQueryParams();
      // All inputs are copied, including hidden ones, so OnContinueLogin can repost them with only
      // mTan changed.
      aForm.AddAllInputs(m_vTanFormParams);
      // Returns a SimpleTAN challenge with a prompt text. Login finishes in OnContinueLogin.
      return new ScraperResult(ScraperResultChallengeType.SimpleTAN,Txt.Get("ScraperSessionFirstData_PromptTan"),(byte[])null);

    } else {

      // Success.
      return _ScrapeAllCardData();
    }
  }

  public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential) {

    // Reached when no TAN challenge is pending, for example on a second call after the state was
    // cleared.
    if (m_sTanFormAction == null || m_vTanFormParams == null) {
      throw new InvalidOperationException();
    }

    vAccts = null;

    // Populate our challenge form.

    string sTAN = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty("ChallengeResponse"));
    m_vTanFormParams.Set("mTan",sTAN);

    // Post our challenge response form.

    HttpPostQuery(m_sTanFormAction,m_vTanFormParams);
    // The reply to the TAN post is not checked. Success is judged by whether the card list can
    // then be scraped.
    m_sTanFormAction = null;
    m_vTanFormParams = null;

    return _ScrapeAllCardData();
  }

  public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct) {

    string sCreditCardNumber = aAcct.OtherId;
    // Only 16 numeric digits are accepted, because the masking relies on fixed character
    // positions.
    if (sCreditCardNumber == null || sCreditCardNumber.Length != 16 || !SepaUtil.IsNumeric(sCreditCardNumber)) {
      vaBalances = null;
      return ScraperResult.Failure;
    }

    CreditCardData aCreditCardData = null;
    // No request is made here. The balance comes from the card data cached at login, and
    // vaBalances stays null when the card was not found.
    ScraperResult aResult = _GetCreditcardData(sCreditCardNumber,out aCreditCardData);
    if (aCreditCardData != null) {
      vaBalances = new SepaBalance[1];
      vaBalances[0] = aCreditCardData.Balance;
    } else {
      vaBalances = null;
    }
    return aResult;
  }

  public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate) {

    string sCreditCardNumber = aAcct.OtherId;
    if (sCreditCardNumber == null || sCreditCardNumber.Length != 16 || !SepaUtil.IsNumeric(sCreditCardNumber)) {
      aStmt = null;
      return ScraperResult.Failure;
    }

    CreditCardData aCreditCardData = null;
    ScraperResult aResult = _GetCreditcardData(sCreditCardNumber,out aCreditCardData);
    // A bad number or unknown card stops the statement before any navigation.
    if (!aResult.IsSuccess) {
      aStmt = null;
      return aResult;
    }

    // Navigate to Transactions - Simple Search

    string sHtml = HttpGet("/TRX-Alle");
            // The two pages are fetched in order before the search post, and their HTML is not
            // used.
            sHtml = HttpGet("/TRX-Suche");

    DateTime tToDate = DateTime.Today;
    // MinValue means no start date was given, so the window reaches MaxStatementDays back from
    // today.
    if (tFromDate == DateTime.MinValue) {
      tFromDate = tToDate.AddDays(-MaxStatementDays);
    }

    UrlQueryParams vParams = new UrlQueryParams();
    vParams.Add("searchMode","Undefined");
    vParams.Add("dateType","Entry");
    // Each date is sent twice: as yyyyMMdd and in the yyyy-MM-dd display form.
    vParams.Add("fromDate",tFromDate.ToString("yyyyMMdd"));
    vParams.Add("fromDateDisplay",tFromDate.ToString("yyyy-MM-dd"));
    vParams.Add("toDate",tToDate.ToString("yyyyMMdd"));
    vParams.Add("toDateDisplay",tToDate.ToString("yyyy-MM-dd"));
    vParams.Add("sort","Date");
    // The search selects the card by the ID taken from the HTML comment in the card list, not by
    // its number.
    vParams.Add("cardID",aCreditCardData.CardID);
    vParams.Add("AmountFrom",string.Empty);
    vParams.Add("AmountFromDisplay",string.Empty);
    vParams.Add("AmountTo",string.Empty);
    vParams.Add("AmountToDisplay",string.Empty);
    vParams.Add("descriptionText",string.Empty);
    vParams.Add("windowsize",1000.ToString());

    sHtml = HttpPostQuery("/TRX-Liste",vParams);

    if (sHtml == null) {
      aStmt = null;
      return new ScraperResult(ScraperResultCode.ScraperFailure,Txt.Get("ScraperSessionFirstData_SearchFailed"),(string)null);
    }

    // Scrape the transaction list.

    aStmt = new SepaStatement("Rpt");
    aStmt.Account  = aAcct;
    // The statement carries the balance cached at login, not one read from this page.
    aStmt.Balances.Add(aCreditCardData.Balance);

    ScraperPage aPage = new ScraperPage(sHtml);

    ScraperResult aTransResult = ScraperResult.Success;
    SepaStatementEntry aEntry = null;

    int iOffset = 0;
    // Reads at most 500 rows. Each pass finds the next tr of class "dataE dataO" after iOffset.
    for (int iEntry = 0; iEntry < 500; ++iEntry) {

      ScraperRange aTR = aPage.SubRange(iOffset).ScrapeElementByClassname("tr","dataE dataO",ScraperElementPart.InnerHtml);
      if (aTR.IsNull) {
        break;
      }

      // Parse the individual entry.

      aTransResult = _ScrapeEntry(out aEntry,aEntry,aTR.HtmlRange);
      // A bad row ends the loop, and its failure is returned together with the entries gathered so
      // far in aStmt.
      if (!aTransResult.IsSuccess) {
        break;
      }

      // Insert the entry into the statement's entry list.

      aStmt.Entries.InsertEntry(aEntry,true);

      // Moves the search start past this row so the next pass finds the following one.
      iOffset = aTR.EndOffset;
    }

    // Success when there are no rows or every row parsed.
    return aTransResult;
  }

  public override void OnLogout() {
    // The logout reply is ignored.
    string sHtml = HttpGet("/Welcome?sessionAction=logout");
  }

  // PRIVATE METHODS:

  private ScraperResult _ScrapeAllCardData() {
    // The header row is found by its "Karte" cell, and the cells after it decide which optional
    // columns exist. The body is cut at "</table>", and cells are read by position for each row.
    string sHtml = HttpGet("/Karten-Liste");

    string sTable = sHtml;

    // Determine whether we have a "Verfügung" column and a "Verfügbar" column.

    int iStartH = sTable.IndexOf("<th nowrap>Karte</th>");
    // Without the Karte header the table cannot be located, so the page HTML is returned with the
    // failure.
    if (iStartH < 0) {
      return new ScraperResult(ScraperResultCode.ScraperFailure,Txt.Get("ScraperSessionFirstData_BadCardDataTable"),sHtml);
    }
    int iEndH = sTable.IndexOf("</tr>",iStartH);
    string sHeaders = sTable.Substring(iStartH,iEndH - iStartH);
    // sHeaders starts with the Karte cell, so a match cannot sit at index 0, and a test of > 0 is
    // enough.
    bool bHasDispoDate     = (sHeaders.IndexOf("Verfügung") > 0);
    bool bHasAccustomForex = (sHeaders.IndexOf("Verfügbar") > 0);

    // Isolate the data table body.

    sTable = sTable.Substring(iEndH + 5);
    // iEndH + 5 skips the five characters of "</tr>" so the body starts after the header row.
    int iEndT = sTable.IndexOf("</table>");
    sTable = sTable.Substring(0,iEndT);

    // Determine the columns of the balance and the billing date.
    int iColTotal = 3;
    // Traced: with neither extra column, total is 3 and text is 9. With only "Verfügbar", they are
    // 3 and 12. With both, they are 6 and 15.
    int iColText  = 9;
    if (bHasDispoDate) {
      // The "Verfügung" columns come before the balance, so both positions move by 3. In that
      // layout the credit line is read from cell 4.
      iColTotal += 3;
      iColText  += 3;
    }
    if (bHasAccustomForex) {
      iColText  += 3;
    }

    // Walk through each row of our credit card table.

    for (int iRow = 0; iRow < 99; ++iRow) {

      // Rows are read by index until none is left, at most 99.
      string sRow = ScraperHelper.ScrapeElementByPosition(sTable,"tr",iRow,false);
      if (sRow == null) {
        break;
      }

      string sMaskedCardNumber = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sRow,"td",1,false));
      string sCurrency    = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sRow,"td",iColTotal,false));
      string sAmount      = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sRow,"td",iColTotal + 1,false));
      string sBillingDate = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sRow,"td",iColText,false));

      string sCreditCardID = null;
      string sCreditLine = null;
      if (bHasDispoDate) {
        sCreditLine = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sRow,"td",4,false));
      }

      // The card ID is read from an HTML comment inside the row, not from a visible cell.
      Match vCreditCardID = new Regex(@"<!--\s*IssuersOwnerCardID\s*=\s*(\S+)",RegexOptions.IgnoreCase).Match(sRow);
      if (vCreditCardID.Success) {
        sCreditCardID = _TrimCrap(vCreditCardID.Groups[1].Value);
      }

      // One incomplete row fails the whole scrape. Rows added before it stay in the dictionary.
      if (string.IsNullOrEmpty(sMaskedCardNumber) || string.IsNullOrEmpty(sCurrency) || string.IsNullOrEmpty(sAmount) || string.IsNullOrEmpty(sBillingDate) || string.IsNullOrEmpty(sCreditCardID)) {
        return new ScraperResult(ScraperResultCode.ScraperFailure,Txt.Get("ScraperSessionFirstData_BadCardDataTable"),sHtml);
      }

      try {
        decimal nValue = ScraperUtil.ParseValue(sAmount,false);
        DateTime tDate = ScraperUtil.ParseDate(sBillingDate,"DMY");
        // The amount is negated, so 120.50 shown on the page becomes an invoice balance of
        // -120.50.
        SepaBalance aBalance = new SepaBalance(-nValue,sCurrency,tDate,SepaBalanceType.Invoice);
        if (!string.IsNullOrEmpty(sCreditLine)) {
          aBalance.CreditLineAmount.Amount = ScraperUtil.ParseValue(sCreditLine,false);
          aBalance.CreditLineAmount.Currency = sCurrency;
        }

        CreditCardData aData = new CreditCardData();
        aData.Balance = aBalance;
        aData.CardID = sCreditCardID;

        // A duplicate masked number makes Add throw. The catch below turns that, like any parse
        // error, into a failure result.
        m_vCreditCardData.Add(sMaskedCardNumber,aData);
      } catch (Exception x) {
        return new ScraperResult(x);
      }
    }

    return ScraperResult.Success;
  }

  private ScraperResult _GetCreditcardData(string sCreditCardNumber, out CreditCardData aCreditCardData) {

    aCreditCardData = null;

    // Translate full credit card number into masked credit card number.

    string sMaskedCardNumber = _MaskedCreditCardNumber(sCreditCardNumber);
    // Null here means the number was not 16 characters long.
    if (sMaskedCardNumber == null) {
      return new ScraperResult(ScraperResultCode.ScraperFailure,Txt.Get("ScraperSessionFirstData_BadCreditCardNumber"),(string)null);
    }

    // Find requested credit card in our parsed list of credit cards.

    if (!m_vCreditCardData.TryGetValue(sMaskedCardNumber,out aCreditCardData)) {
      return new ScraperResult(ScraperResultCode.ScraperFailure,Txt.Format("ScraperSessionFirstData_ErrorCardNotFound",sMaskedCardNumber),(string)null);
    }
    return ScraperResult.Success;
  }

  /// <summary>
  /// Fields are read from fixed cell positions. Transaction and booking dates that are empty are
  /// taken from the preceding entry.
  /// </summary>
  private ScraperResult _ScrapeEntry(out SepaStatementEntry aEntry, SepaStatementEntry aPreceedingEntry, string sTR) {
    aEntry = null;

    string sTransactionDate      = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR,"td",1,false));
    string sBookingDate          = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR,"td",3,false));
    string sPurpose              = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR,"td",7,false));
    string sInstructedCurrency   = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR,"td",9,false));
    string sInstructedAmount     = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR,"td",11,false));
    string sChargeCurrency       = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR,"td",15,false));
    string sChargeAmount         = _TrimCrap(ScraperHelper.ScrapeElementByPosition(sTR,"td",17,false));

    // The charge amount is the only required cell. Currencies and purpose may be empty.
    if (string.IsNullOrEmpty(sChargeAmount)) {
      return new ScraperResult(ScraperResultCode.ScraperFailure,Txt.Get("ScraperSessionFirstData_BadEntryDataTable"),sTR);
    }

    decimal nChargeAmount = ScraperUtil.ParseValue(sChargeAmount,false);
    DateTime tTransactionDate = DateTime.MinValue;
    DateTime tBookingDate = DateTime.MinValue;
    if (!string.IsNullOrEmpty(sTransactionDate)) {
      tTransactionDate = ScraperUtil.ParseDate(sTransactionDate,"DMY");
    } else if (aPreceedingEntry != null) {
      // Entries built by this method always get one details object, so index 0 exists.
      tTransactionDate = aPreceedingEntry.TransactionDetails[0].TransactionDateTime;
    }
    if (!string.IsNullOrEmpty(sBookingDate)) {
      tBookingDate = ScraperUtil.ParseDate(sBookingDate,"DMY");
    } else if (aPreceedingEntry != null) {
      tBookingDate = aPreceedingEntry.BookingDate;
    }

    // A first row with an empty date cell has no predecessor to inherit from, so it fails here.
    if (tTransactionDate == DateTime.MinValue || tBookingDate == DateTime.MinValue) {
      return new ScraperResult(ScraperResultCode.ScraperFailure,Txt.Get("ScraperSessionFirstData_BadEntryDataTable"),sTR);
    }

    SepaTransactionDetails aTD = new SepaTransactionDetails();
    aEntry = SepaStatementEntry.CreateEntry(aTD);
    // The sign is flipped, the same as for card balances.
    aEntry.Amount.SetValue(-nChargeAmount);
    aEntry.Amount.Currency     = sChargeCurrency;
    aEntry.BookingDate         = tBookingDate;
    aTD.TransactionDateTime    = tTransactionDate;
    aTD.RemittanceInformation  = ScraperUtil.Trim(sPurpose,140);
    if (!string.IsNullOrEmpty(sInstructedCurrency) && !string.IsNullOrEmpty(sInstructedAmount)) {
      decimal nInstructedAmount = ScraperUtil.ParseValue(sInstructedAmount,false);
      // The instructed amount is stored unsigned. The direction is kept only in Amount.
      aTD.InstructedAmount.Amount   = Math.Abs(nInstructedAmount);
      aTD.InstructedAmount.Currency = sInstructedCurrency;
    }

    return ScraperResult.Success;
  }

  private static string _MaskedCreditCardNumber(string sCreditCardNumber) {
    if (sCreditCardNumber == null || sCreditCardNumber.Length != 16) {
      return null;
    }
    // Digits 7 to 12 are masked: "1234567890123456" becomes "1234 56XX XXXX 3456".
    return sCreditCardNumber.Substring(0,4) + " " + sCreditCardNumber.Substring(4,2) + "XX XXXX " + sCreditCardNumber.Substring(12,4);
  }

  private static string _TrimCrap(string sContent) {
    // int.MaxValue puts no length limit on the trim.
    sContent = ScraperUtil.Trim(sContent,int.MaxValue);
    // The literal "&nbsp" marks an empty cell and becomes null, so the IsNullOrEmpty checks treat
    // it as missing.
    if (sContent == "&nbsp") {
      sContent = null;
    }
    return sContent;
  }

  // INTERNAL CLASSES:

  private class CreditCardData {
    /// <summary>
    /// Pairs the balance scraped at login with the portal's card ID, which is needed for the
    /// statement search.
    /// </summary>
    public SepaBalance Balance { get; set; }
    public string      CardID;
  }
}

}
