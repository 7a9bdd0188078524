/*
 * Runs a scraper session against a remote REST account API. OnLogin gets a bearer token using
 * basic credentials, reads the user's balance, and caches the token, alias and balances in fields.
 * The download methods then build their URLs from those fields to fetch transactions, a
 * statement-document list and individual PDF statements. Every request goes through the overridden
 * HttpSendRequest, which asks for JSON, adds the bearer token once one is held, and turns HTTP
 * errors other than 403 into exceptions. Each parsed JSON response is checked by
 * _CreateFailureResult first. OnSave and OnLoad persist the session fields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using Galvira.Json;
using Galvira.Util;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Interweb;
using Galvira.Crypto;
using Galvira.Supa;

namespace Galvira.Scraper
{
  /// <summary>
  /// Session state lives in the fields below, and OnLogin must succeed before any download method
  /// runs. Every endpoint URL is built as INTERNET_ENDPOINT, then the brand name, then the
  /// URL-encoded login alias, with the alias type sent as a query parameter.
  /// </summary>
  public class ScraperSessionWirecard : ScraperSession
  {
  #region Constants

    internal const string CLIENT_ID = "Galvira.XS2A";
    /// <summary>
    /// The transaction request asks for items 0 through 999 in a single call, and no further pages
    /// are requested.
    /// </summary>
    internal const string PAGINATION_START = "0";
    internal const string PAGINATION_END = "999";
    internal const string TRANSACTIONS_SELECT_BY = "booking_date";
    internal const string ALIAS_TYPE_EMAIL = "email";
    internal const string ALIAS_TYPE_LOADINGNUMBER = "loadingNumber";
    internal const string ALIAS_TYPE_LOGINNAME = "loginName";
    internal const string ALIAS_TYPE_MSISDN = "msisdn";

    /// <summary>
    /// INTERNET_ENDPOINT below selects which of these two base URLs every request uses.
    /// </summary>
    internal const string INTERNET_ENDPOINT_REAL = "https://sps2c.wirecard.com/rest-api";
    internal const string INTERNET_ENDPOINT_TEST = "https://issproxy-test.wirecard.com/rest-api";
    internal const string INTERNET_ENDPOINT = INTERNET_ENDPOINT_REAL;

  #endregion


  #region Fields

    /// <summary>
    /// Null until OnLogin receives a token. HttpSendRequest checks this value to decide whether to
    /// add bearer authentication and the client id header.
    /// </summary>
    private string m_sAccessToken;
    /// <summary>
    /// Built from the total amount at login and added to every statement produced by
    /// OnDownloadStatement.
    /// </summary>
    private SepaBalance m_aBookedBalance;
    /// <summary>
    /// Holds total minus reserved amount. It stays null when the login response has no reserved
    /// amount, and OnDownloadBalances then reports NotSupported.
    /// </summary>
    private SepaBalance m_aOnlineBalance;
    /// <summary>
    /// Stored exactly as it was squeezed from the credential, and URL-encoded only when it is
    /// placed into each user path.
    /// </summary>
    private string m_sLoginAlias;
    private string m_sBrandName;
    /// <summary>
    /// Sent as the aliasType query parameter on every request. OnLogin overwrites it for one brand;
    /// otherwise it keeps whatever the AliasType property set.
    /// </summary>
    private string m_sAliasType;

  #endregion


  #region Construction

    public ScraperSessionWirecard()
    {
      ThrowOnHttpError = false; // do not throw on HTTP error, because we may have a valid response body...
    }

    /// <summary>
    /// Reads back the same key names that OnSave writes, so the two methods must stay in step. The
    /// balances are rebuilt through SupaConverter.
    /// </summary>
    public override void OnLoad(JsonObject js)
    {
      m_sAccessToken = js.GetIfNotEmpty("m_sAccessToken");
      m_aBookedBalance = SupaConverter.ProduceBalance(js["m_aBookedBalance"] as JsonObject);
      m_aOnlineBalance = SupaConverter.ProduceBalance(js["m_aOnlineBalance"] as JsonObject);
      m_sLoginAlias = js.GetIfNotEmpty("m_sLoginAlias");
      m_sBrandName = js.GetIfNotEmpty("m_sBrandName");
      m_sAliasType = js.GetIfNotEmpty("m_sAliasType");
    }

    /// <summary>
    /// Writes the cached session state so that a later OnLoad can restore the token and balances
    /// without logging in again.
    /// </summary>
    public override void OnSave(JsonObject js)
    {
      js.SetIfNotEmpty("m_sAccessToken", m_sAccessToken);
      js.SetIfNotEmpty("m_aBookedBalance", SupaConverter.ProduceJson(m_aBookedBalance));
      js.SetIfNotEmpty("m_aOnlineBalance", SupaConverter.ProduceJson(m_aOnlineBalance));
      js.SetIfNotEmpty("m_sLoginAlias", m_sLoginAlias);
      js.SetIfNotEmpty("m_sBrandName", m_sBrandName);
      js.SetIfNotEmpty("m_sAliasType", m_sAliasType);
    }
    #endregion


    #region Properties

    /// <summary>
    /// Used as a URL path segment in every request, so it has to be set before OnLogin is called.
    /// </summary>
    public string BrandName
    {
      get { return m_sBrandName; }
      set { m_sBrandName = value; }
    }

    /// <summary>
    /// For the brand handled in OnLogin, this value is replaced by one derived from the login
    /// alias.
    /// </summary>
    public string AliasType
    {
      get { return m_sAliasType; }
      set { m_sAliasType = value; }
    }

    #endregion

    #region Interception

    /// <summary>
    /// The bearer header is only added after OnLogin has stored a token. This is why the token
    /// request itself goes out with only the basic credentials from SetCredentials. The base call
    /// never throws. The status is checked here instead, so a 403 body still reaches the caller's
    /// _CreateFailureResult or status check, while other statuses of 400 and above raise a plain
    /// exception.
    /// </summary>
    public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
    {
      aRequest.AddRequestHeader("Accept", "application/json");

      if (m_sAccessToken != null)
      {
        SetBearerAuthentication(m_sAccessToken);
        aRequest.AddRequestHeader("X-Authorization-Client-Id", CLIENT_ID);
      }

      base.HttpSendRequest(aRequest, false); // don't throw 

      if (aRequest.HttpStatus >= 400 && aRequest.HttpStatus != 403) // 403 is OK, meaning report not ready
      {
        throw new Exception("HTTP " + aRequest.HttpStatus);
      }
    }

    #endregion

    #region Scraping

    /// <summary>
    /// Runs two requests in order: a token request, then a user-data request. The second one needs
    /// the token stored by the first.
    /// </summary>
    public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
    {
      // Clearing the token first makes sure the token request below is sent without a stale bearer
      // header.
      vAccts = null;
      m_sAccessToken = null;
      m_aBookedBalance = null;
      m_aOnlineBalance = null;
      m_sLoginAlias = null;

      //
      // Step 1: get a token
      //
      m_sLoginAlias = ScraperUtil.Squeeze(jsCredential["UserID"]);
      string sPassword = jsCredential["Password"];

      // A missing or empty user id or password fails at once, before any request is sent.
      if (String.IsNullOrEmpty(m_sLoginAlias) || String.IsNullOrEmpty(sPassword))
      {
        return ScraperResult.Failure;
      }

      // derive alias type from login alias
      if (m_sBrandName == "mywirecard2go")
      {
        // For this brand, an all-numeric alias is sent as a loading number and any other alias as
        // a login name.
        if (SepaUtil.IsNumeric(m_sLoginAlias))
        {
          m_sAliasType = ALIAS_TYPE_LOADINGNUMBER;
        }
        else
        {
          m_sAliasType = ALIAS_TYPE_LOGINNAME;
        }
      }

      UrlQueryParams aParams;

      aParams = new UrlQueryParams();
      aParams.Add("scope", "level1");
      aParams.Add("client_id", CLIENT_ID);
      aParams.Add("aliasType", m_sAliasType);

      // let's roll ...
      SetCredentials(m_sLoginAlias, sPassword); // for BASIC auth

      // The token request carries the scope, client id and alias type as query parameters.
      string sResponse = HttpGet(INTERNET_ENDPOINT + "/" + m_sBrandName + "/token?" + aParams);

      JsonObject jsResponse = JsonObject.Parse(sResponse);
      // An error-code in the body maps to LoginFailure. A body without one returns null and login
      // goes on.
      ScraperResult aResult = _CreateFailureResult(jsResponse, ScraperResultCode.LoginFailure);

      if (aResult != null) // parse api error
      {
        return aResult;
      }

      // [{"value": "00000000-0000-0000-0000-000000000000", "type": "Bearer", "expires_in": 86400, "scope": "level1"}]
      JsonValue jsTokenList = jsResponse["token"];

      // A missing or non-array token field is reported as bad response data, together with the raw
      // response.
      if (jsTokenList == null || jsTokenList.JsonType != JsonType.Array)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionBoon_BadResponseData"),
          sResponse);
      }

      // assume first token is primary token (others fail with triple)
      JsonValue jsToken = jsTokenList[0];

      if (jsToken == null || jsToken.JsonType != JsonType.Object)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionBoon_BadResponseData"),
          sResponse);
      }

      // Once this is non-null, every later request made through HttpSendRequest carries it as a
      // bearer token.
      m_sAccessToken = jsToken["value"];

      if (m_sAccessToken == null)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionBoon_BadResponseData"),
          sResponse);
      }

      //
      // Step 2: get user account data
      //
      aParams = new UrlQueryParams();
      aParams.Add("aliasType", m_sAliasType);

      // This user-data request goes through the versioned path and is authorised by the token
      // stored above.
      sResponse = HttpGet(INTERNET_ENDPOINT + "/v11/" + m_sBrandName + "/user/" + WebUtility.UrlEncode(m_sLoginAlias) + "?" + aParams);

      jsResponse = JsonObject.Parse(sResponse);
      aResult = _CreateFailureResult(jsResponse, ScraperResultCode.LoginFailure);

      if (aResult != null) // parse api error
      {
        return aResult;
      }

      JsonObject jsAccount = jsResponse["account.balance"] as JsonObject;

      // When there is no balance object, login still succeeds, but both balances stay null.
      if (jsAccount != null)
      {
        JsonObject jsAmountTotal = jsAccount["total-amount"] as JsonObject;

        if (jsAmountTotal == null)
        {
          return new ScraperResult(
            ScraperResultCode.ScraperFailure,
            Txt.Get("ScraperSessionBoon_BadResponseData"),
            sResponse);
        }

        string sCurrency = jsAmountTotal["currency"];
        // The booked balance is the total amount, dated today. For example, a total of 200 EUR
        // with a reserved amount of 50 gives an online balance of 150 EUR.
        decimal fBooked = jsAmountTotal["value"];

        m_aBookedBalance = new SepaBalance(fBooked, sCurrency, System.DateTime.Today, SepaBalanceType.Money);

        JsonObject jsAmountReserved = jsAccount["reserved-amount"] as JsonObject;

        if (jsAmountReserved != null)
        {
          decimal fReserved = jsAmountReserved["value"];
          m_aOnlineBalance = new SepaBalance(fBooked - fReserved, sCurrency, System.DateTime.Today, SepaBalanceType.Closing);
        }
      }
      return ScraperResult.Success;
    }

    /// <summary>
    /// Reports only the online balance cached at login and sends no request.
    /// </summary>
    public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
    {
      if (m_aOnlineBalance != null)
      {
        vaBalances = new SepaBalance[] { m_aOnlineBalance };
        return ScraperResult.Success;
      }
      else
      {
        vaBalances = null;
        return ScraperResult.NotSupported;
      }
    }

    /// <summary>
    /// Return a SEPA statement.
    /// </summary>
    public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
    {
      // The booked balance cached at login goes in first, and the entries are added by
      // _InsertTransactions.
      aStmt = new SepaStatement("Rpt");
      aStmt.Account = aAcct;
      aStmt.Balances.Add(m_aBookedBalance);

      if (tFromDate == DateTime.MinValue)
      {
        // 90 days is the maximum period allowed by the API
        tFromDate = System.DateTime.Today.AddDays(-90);
      }
      // The from date is converted to UTC, and the to date is already UTC, so both go out as
      // sortable "s" timestamps without a zone suffix.
      System.DateTime tToDate = System.DateTime.UtcNow; // API requires UTC date

      UrlQueryParams aParams;

      aParams = new UrlQueryParams();
      aParams.Add("from", tFromDate.ToUniversalTime().ToString("s"));
      aParams.Add("to", tToDate.ToString("s"));
      aParams.Add("start", PAGINATION_START);
      aParams.Add("end", PAGINATION_END);
      aParams.Add("select-by", TRANSACTIONS_SELECT_BY);
      aParams.Add("aliasType", m_sAliasType);

      // The parameters select transactions by booking date within the range from and to, limited
      // by the pagination constants.
      string sEndpoint = INTERNET_ENDPOINT + "/" + m_sBrandName + "/user/" + WebUtility.UrlEncode(m_sLoginAlias) + "/transactions-lite-list?" + aParams.ToString();

      string sResponse = HttpGet(sEndpoint);

      JsonObject jsResponse = JsonObject.Parse(sResponse);
      ScraperResult aResult = _CreateFailureResult(jsResponse, ScraperResultCode.ScraperFailure);

      if (aResult != null) // parse api error
      {
        return aResult;
      }

      // A response without a transactions array still returns Success, with a statement that holds
      // only the booked balance.
      JsonArray jsTransactions = jsResponse["transactions"] as JsonArray;

      if (jsTransactions != null)
      {
        _InsertTransactions(aStmt, jsTransactions);
      }
      return ScraperResult.Success;
    }

    /// <summary>
    /// Posts a JSON filter for the period and turns each finished statement in the reply into a
    /// document descriptor. OnDownloadDocument later reads that descriptor's ElctrncStmtId.
    /// </summary>
    public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
    {
      jsDocList = new JsonArray();

      // The window reaches 90 * 4 = 360 days back from the current local time. Both ends are
      // converted to UTC below.
      TimeSpan tNinetyDays = new TimeSpan(90 * 4, 0, 0, 0);
      DateTime tFromPeriod = DateTime.Now.Subtract(tNinetyDays);
      DateTime tToPeriod = DateTime.Now;

      JsonObject jsRequestBody = new JsonObject(); // serialize to json
      // The filter asks for both read and unread statements.
      jsRequestBody.SetIfNotEmpty("unread-only", false);
      jsRequestBody.SetIfNotEmpty("from-period", tFromPeriod.ToUniversalTime().ToString("s"));
      jsRequestBody.SetIfNotEmpty("to-period", tToPeriod.ToUniversalTime().ToString("s"));

      string sRequestBody = jsRequestBody.ToString();

      UrlQueryParams aParams;

      aParams = new UrlQueryParams();
      aParams.Add("aliasType", m_sAliasType);

      string sEndpoint = INTERNET_ENDPOINT + "/" + m_sBrandName + "/user/" + WebUtility.UrlEncode(m_sLoginAlias) + "/account-statement-list?" + aParams.ToString();

      string sResponse = HttpPost(sEndpoint, @"application/json", sRequestBody);

      JsonObject jsResponse = JsonObject.Parse(sResponse);
      ScraperResult aResult = _CreateFailureResult(jsResponse, ScraperResultCode.ScraperFailure);

      if (aResult != null) // parse api error
      {
        return aResult;
      }

      // {"account-statement-details":[{"in-progress":true,"request-date":"2020-01-08T07:55:57Z"}
      // ,{"identifier":"4650265","to-period":"2019-12-01T23:59:59.999Z","from-period":"2019-12-01T00:00:00.000Z","statement-date":"2020-01-08T07:31:20.416Z"}
      // ,{"identifier":"4501873","to-period":"2019-11-01T23:59:59.999Z","from-period":"2019-11-01T00:00:00.000Z","statement-date":"2019-12-10T07:16:05.529Z"}
      // ,{"identifier":"4203311","to-period":"2019-10-01T23:59:59.999Z","from-period":"2019-10-01T00:00:00.000Z","statement-date":"2019-11-10T08:18:57.440Z"}]}

      JsonValue jsDetails = jsResponse["account-statement-details"];

      if (jsDetails == null || jsDetails.JsonType != JsonType.Array)
      {
        return new ScraperResult(
          ScraperResultCode.ScraperFailure,
          Txt.Get("ScraperSessionBoon_BadResponseData"),
          sResponse);
      }
      // Every element is cast to JsonObject. The in-progress entry with no to-period, shown above,
      // is skipped.
      foreach (JsonObject jsDetail in (JsonArray)jsDetails)
      {
        if (String.IsNullOrEmpty((string)jsDetail["to-period"]) || String.IsNullOrEmpty((string)jsDetail["identifier"]))
        {
          continue;
        }
        // The year and month of the period end become the statement year and sequence number. The
        // identifier is copied as the id that OnDownloadDocument needs.
        DateTime tToDate = Convert.ToDateTime((string)jsDetail["to-period"]); // like: "2019-11-01T23:59:59.999Z"
        JsonObject jsDoc = new JsonObject();

        jsDoc["FileTp"] = @"SPDF";                // PDF
        jsDoc["CreDt"] = JsonDate.ToDateString(tToDate);
        jsDoc["FileTtl"] = Txt.Get("ScraperSessionBoon_FileTitle");

        jsDoc["ElctrncStmtYr"] = tToDate.Year;    // REQUIRED
        jsDoc["ElctrncSeqNb"] = tToDate.Month;    // REQUIRED
        jsDoc["ElctrncStmtId"] = jsDetail["identifier"];  // REQUIRED
        jsDocList.Add(jsDoc);
      }
      return ScraperResult.Success;
    }

    /// <summary>
    /// Fetches one statement's raw bytes using the id from a descriptor made by
    /// OnDownloadDocumentList. A null descriptor or a missing id throws instead of returning a
    /// result.
    /// </summary>
    public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
    {
      vbPDF = null;

      if (jsDoc == null)
      {
        throw new ArgumentNullException();
      }
      string sStatementId = jsDoc["ElctrncStmtId"];

      if (String.IsNullOrEmpty(sStatementId))
      {
        throw new InvalidOperationException();
      }
      UrlQueryParams aParams;

      aParams = new UrlQueryParams();
      aParams.Add("aliasType", m_sAliasType);

      string sEndpoint = INTERNET_ENDPOINT + "/" + m_sBrandName + "/user/" + WebUtility.UrlEncode(m_sLoginAlias) + "/account-statement-search/" + sStatementId + "?" + aParams.ToString();

      // HttpSendRequest only lets a 403 or a status below 400 through. So reaching the branch
      // below means the body is expected to be JSON rather than a PDF.
      byte[] baResponse = HttpGetRaw(sEndpoint);

      if (LastHttpStatus != 200) // parse json error
      {
        string sResponse = Encoding.UTF8.GetString(baResponse);
        JsonObject jsResponse = JsonObject.Parse(sResponse);
        ScraperResult aResult = _CreateFailureResult(jsResponse, ScraperResultCode.ScraperFailure);

        if (aResult != null) // parse api error
        {
          return aResult;
        }
        // A non-200 body without an error-code still fails, and vbPDF stays null.
        return ScraperResult.Failure;
      }
      // With status 200, the bytes are returned exactly as received.
      vbPDF = baResponse;
      return ScraperResult.Success;
    }

    /// <summary>
    /// Close session.
    /// </summary>
    public override void OnLogout()
    {
      // Clearing the token stops later requests from sending a bearer header. The brand name and
      // alias type are kept.
      m_sAccessToken = null;
      m_aBookedBalance = null;
      m_aOnlineBalance = null;
      m_sLoginAlias = null;
    }

    #endregion


    #region Implementation

    /// <summary>
    /// Returns null when the body holds no error-code, and callers take null to mean carry on.
    /// Otherwise it wraps the error-message with the given result code and keeps the whole JSON as
    /// the detail text.
    /// </summary>
    private static ScraperResult _CreateFailureResult(JsonObject jsErrorResponse, ScraperResultCode nResultCode)
    {
      if (jsErrorResponse == null)
      {
        return null;
      }
      string sErrorCode = jsErrorResponse["error-code"];    // e.g. 403
      string sErrorKey = jsErrorResponse["error-key"];      // e.g. Forbidden
      string sErrorMessage = jsErrorResponse["error-message"]; // e.g. No Token found

      if (String.IsNullOrEmpty(sErrorCode))
      {
        return null;
      }
      return new ScraperResult(nResultCode, sErrorMessage, jsErrorResponse.ToString());
    }

    /// <summary>
    /// Sorts the parsed entries into pending and booked lists, removes duplicates, and inserts
    /// pending entries before booked ones. Entries that are neither pending nor booked are dropped.
    /// </summary>
    private void _InsertTransactions(SepaStatement aStmt, JsonArray jsTransactions)
    {
      List<SepaStatementEntry> lPendingEntries = new List<SepaStatementEntry>();
      List<SepaStatementEntry> lBookedEntries = new List<SepaStatementEntry>();

      foreach (JsonObject jsTransaction in jsTransactions)
      {
        // A null entry means the transaction was a rejected one and is left out.
        SepaStatementEntry aEntry = _CreateEntry(jsTransaction);

        if (aEntry != null)
        {
          switch (aEntry.StatusCode)
          {
            case SepaStatementEntryStatus.Pending:
              lPendingEntries.Add(aEntry);
              break;
            case SepaStatementEntryStatus.Booked:
              lBookedEntries.Add(aEntry);
              break;
          }
        }
      }

      foreach (SepaStatementEntry aEntry in lPendingEntries)
      {
        // Removes every booked entry whose first transaction timestamp equals that of any pending
        // entry, so a transaction reported both as pending and as booked appears once, as the
        // pending entry. Matching is by exact TransactionDateTime only; a pending entry without a
        // transaction date matches nothing.
        if (aEntry.TransactionDetails[0].TransactionDateTime == DateTime.MinValue)
        {
          continue;
        }
        lBookedEntries.RemoveAll(iEntry => iEntry.TransactionDetails[0].TransactionDateTime == aEntry.TransactionDetails[0].TransactionDateTime);
      }

      foreach (SepaStatementEntry aEntry in lPendingEntries)
      {
        aStmt.Entries.InsertEntry(aEntry, true);
      }

      foreach (SepaStatementEntry aEntry in lBookedEntries)
      {
        aStmt.Entries.InsertEntry(aEntry, false);
      }
    }

    /// <summary>
    /// Maps one transaction object to a statement entry. Returns null for rejected reference types;
    /// otherwise the entry always comes back, even when the details object is missing.
    /// </summary>
    private SepaStatementEntry _CreateEntry(JsonObject jsTransaction)
    {
      // {
      //   "reference-id": "36563750528",
      //   "reference-type": "PRIVATE_TO_PRIVATE_TRANSFER",
      //   "booking-date": "2020-01-08T03:28:18.734Z",
      //   "transaction-date": "2020-01-08T03:28:17.000Z",
      //   "amount": { "value": -150, "currency": "EUR" },
      //   "details": "{\"authorizationDetails\":{\"merchant\":\"MERCHANT\"},\"transactionDetails\":{\"merchant\":\"MERCHANT\"}}",
      //   "is-booked": true,
      //   "is-credit": false
      // }
      //
      // {
      //   "reference-id": "36322024448",
      //   "reference-type": "REGISTERED_INCOMING_SCT",
      //   "booking-date": "2019-12-30T23:00:00.000Z",
      //   "transaction-date": "2019-12-31T01:00:00.000Z",
      //   "amount": { "value": 200, "currency": "EUR" },
      //   "details": "{\"transactionDetails\":{\"sender\":\"SENDER\",\"iban\":\"DE12345671234567\",\"usage\":\"Ticket #30047867394                    AND #100236853554\"}}",
      //   "is-booked": false
      //   "is-credit": true,
      // }
      // 

      SepaTransactionDetails aTransaction = new SepaTransactionDetails();
      SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aTransaction);

      string sTransactionReference = jsTransaction["reference-id"];
      aTransaction.TransactionIdentification = sTransactionReference;

      string sTransactionReferenceType = jsTransaction["reference-type"];
      aEntry.AdditionalEntryInformation = sTransactionReferenceType;

      // Reference types with the REJECTED_ prefix produce no entry at all.
      if (sTransactionReferenceType.StartsWith("REJECTED_"))
      {
        return null; // OMIT
      }
      string sBookingDateTime = jsTransaction.GetIfNotEmpty("booking-date");
      DateTime tBookingDate = DateTime.Today;

      string sTransactionDateTime = jsTransaction.GetIfNotEmpty("transaction-date");
      DateTime tTransactionDateTime = DateTime.MinValue;

      // A booking date marks the entry as BOOK and sets its booking date. Without one the entry is
      // PDNG and has no booking date. The UTC timestamps are converted to local time.
      if (!String.IsNullOrEmpty(sBookingDateTime))
      {
        tBookingDate = XmlConvert.ToDateTime(sBookingDateTime, XmlDateTimeSerializationMode.Local);
        aEntry.BookingDate = tBookingDate;
        aEntry.Status = "BOOK";
      }
      else
      {
        aEntry.Status = "PDNG";
      }

      // When no transaction date is given, TransactionDateTime is not set here.
      // _InsertTransactions tests it against DateTime.MinValue.
      if (!String.IsNullOrEmpty(sTransactionDateTime))
      {
        tTransactionDateTime = XmlConvert.ToDateTime(sTransactionDateTime, XmlDateTimeSerializationMode.Local);
        aTransaction.TransactionDateTime = tTransactionDateTime;
      }

      bool fIsCredit = jsTransaction["is-credit"];

      JsonObject jsAmount = jsTransaction["amount"] as JsonObject;
      // The value is signed, e.g. -150 for a debit; it is stored without its sign, and the
      // direction comes from is-credit.
      decimal fAmount = jsAmount["value"];
      string sCurrency = jsAmount["currency"];

      aEntry.Amount.Amount = Math.Abs(fAmount);
      aEntry.Amount.CreditDebitIndicator = fIsCredit ? SepaCreditDebitIndicator.Credit : SepaCreditDebitIndicator.Debit;
      aEntry.Amount.Currency = sCurrency;

      // decode details
      string sDetails = jsTransaction["details"];

      if (sDetails != null)
      {
        JsonObject jsDetails = JsonObject.Parse(sDetails);

        JsonValue jsTransactionDetails = jsDetails["transactionDetails"];

        if (jsTransactionDetails == null) // e.g. REGULAR_CREDIT_CARD_AUTHORIZATION
        {
          jsTransactionDetails = jsDetails["authorizationDetails"];
        }

        if (jsTransactionDetails != null)
        {
          // The counterparty name is taken from merchant, then merchantName, then sender,
          // whichever is found first, and is passed to ScraperUtil.Trim with a length of 70.
          string sMerchantName = jsTransactionDetails["merchant"];

          if (sMerchantName == null)
          {
            sMerchantName = jsTransactionDetails["merchantName"];
          }
          string sMerchantCity = jsTransactionDetails["merchantCity"];
          string[] vAddressLines = null;

          if (!String.IsNullOrEmpty(sMerchantCity))
          {
            vAddressLines = new string[] { ScraperUtil.Trim(sMerchantCity, 70) };
          }

          string sMerchantCountry = jsTransactionDetails["merchantCountry"];

          // A country value that SepaUtil does not accept as a country code is dropped instead of
          // being stored.
          if (!SepaUtil.IsValidCountryCode(sMerchantCountry))
          {
            sMerchantCountry = null;
          }
          string sSender = jsTransactionDetails["sender"];
          string sMerchantName70 = ScraperUtil.Trim(sMerchantName ?? sSender, 70);

          string sIBAN = jsTransactionDetails["iban"];

          // A debit puts the counterparty on the creditor side and a credit puts it on the debtor
          // side. In both cases a valid IBAN is stored as an IBAN, and any other value is stored
          // in OtherId.
          if (!fIsCredit)
          {
            aTransaction.Creditor.Name = sMerchantName70;
            aTransaction.Creditor.PostalAddress.Country = sMerchantCountry;
            aTransaction.Creditor.PostalAddress.AddressLines = vAddressLines;

            if (SepaIBAN.IsValid(sIBAN))
            {
              aTransaction.CreditorAccount.IBAN = new SepaIBAN(sIBAN);
            }
            else
            {
              aTransaction.CreditorAccount.OtherId = sIBAN;
            }
          }
          else // is credit
          {
            aTransaction.Debtor.Name = sMerchantName70;
            aTransaction.Debtor.PostalAddress.Country = sMerchantCountry;
            aTransaction.Debtor.PostalAddress.AddressLines = vAddressLines;

            if (SepaIBAN.IsValid(sIBAN))
            {
              aTransaction.DebtorAccount.IBAN = new SepaIBAN(sIBAN);
            }
            else
            {
              aTransaction.DebtorAccount.OtherId = sIBAN;
            }
          }

          JsonObject jsOriginalAmount = jsTransactionDetails["originalAmount"] as JsonObject;

          // The original amount and currency are copied as the instructed amount only when the
          // value is nonzero.
          if (jsOriginalAmount != null)
          {
            decimal fFXAmount = jsOriginalAmount["value"];
            string sFXCurrency = jsOriginalAmount["currency"];

            if (fFXAmount != 0)
            {
              aTransaction.InstructedAmount.Amount = fFXAmount;
              aTransaction.InstructedAmount.Currency = sFXCurrency;
            }
          }

          JsonObject jsTaxableTotalFee = jsTransactionDetails["totalFee"] as JsonObject; // actually Charges.TotalTaxableBaseAmount...

          if (jsTaxableTotalFee != null)
          {
            decimal fTotalFee = jsTaxableTotalFee["value"];
            string sTotalFeeCurrency = jsTaxableTotalFee["currency"];

            // A zero fee is left unset rather than recorded as a charge.
            if (fTotalFee != 0)
            {
              aTransaction.Charges.TotalChargesAndTaxAmount.Amount = fTotalFee;
              aTransaction.Charges.TotalChargesAndTaxAmount.Currency = sTotalFeeCurrency;
            }
          }

          string sMandateId = jsTransactionDetails["mandateInfo.mandateId"];

          aTransaction.MandateIdentification = sMandateId;

          string sCdrId = jsTransactionDetails["creditorId"];

          aTransaction.Creditor.CreditorSchemeIdentification = sCdrId;

          string sAuthorizationId = jsTransactionDetails["authorizationId"];

          aTransaction.AdditionalTransactionInformation = sAuthorizationId;

          string sUsage = jsTransactionDetails["usage"];

          // The usage text becomes the remittance information, passed to ScraperUtil.Trim with a
          // length of 140.
          aTransaction.RemittanceInformation = ScraperUtil.Trim(sUsage, 140);
        }
      }
      return aEntry;
    }

    #endregion

  }
}
