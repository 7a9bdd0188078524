/*
 * Signs in to a card issuer's web service with a user ID and password, reads the member's accounts
 * into a cached card list, then fetches balances and transactions for one card through the
 * service's JSON API. OnLogin, or OnLoad with a saved list, must fill m_jsCardList first.
 * OnDownloadBalances and OnDownloadStatement look a card up in that list by the end of the
 * account's OtherId and send the card's account token as a request header. Every API request is
 * built by _ApiGetRequest and read by _GetResponse, which unzips gzip bodies. OnDownloadStatement
 * runs OnDownloadBalances first, then adds posted transactions per statement period and finally
 * pending ones.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Galvira.Crypto;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper {

	public class ScraperSessionAmEx : ScraperSession {

		private const string BASEURL        = "https://global.americanexpress.com";
		private const string LOGINURL       = BASEURL + "/myca/logon/emea/action/login";
		private const string LOGOUTURL      = BASEURL + "/myca/logon/us/action/logoff";
		private const string APIURL         = BASEURL + "/api/servicing/v1/";

		/// <summary>
		/// Card list built at login, with one flat object per main or supplementary account; null
		/// before login and after any failed login attempt.
		/// </summary>
		private JsonArray m_jsCardList;

		public ScraperSessionAmEx() : base() {
		}

		public ScraperSessionAmEx(IHttpClientImpl aHttpClientImpl) : base(aHttpClientImpl) {
		}

		public override void OnLoad(JsonObject js) {
			// Restores the card list that OnSave wrote under the same key.
			m_jsCardList = (JsonArray)js["m_jsCardList"];
		}

		public override void OnSave(JsonObject js) {
			js["m_jsCardList"] = m_jsCardList;
		}

		/// <summary>
		/// Both outputs are cleared first, so a failed login leaves no stale card list; vAccts is
		/// not filled anywhere in this method, even on success.
		/// </summary>
		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential) {
			vAccts = null;
			m_jsCardList = null;
			var sUserID = (string)jsCredential["UserID"];
			var sPassword = (string)jsCredential["Password"];
			// Missing or empty credentials fail before any network request is made.
			if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPassword)) {
				return ScraperResult.Failure;
			}
			//// Get login page to initialize some cookies.
			HttpGet(BASEURL + "/login");
			//// Sign in.
			var aTransactionGuid = CryUtil.GenerateGuid();
			// The login form carries a fresh GUID as the transaction ID and a fixed de_DE locale;
			// the reply is JSON with statusCode 0 on success.
			var aLoginParams = new UrlQueryParams();
			aLoginParams.Set("request_type", "login");
			aLoginParams.Set("Face", "de_DE");
			aLoginParams.Set("UserID", sUserID);
			aLoginParams.Set("Password", sPassword);
			aLoginParams.Set("REMEMBERME", "off");
			aLoginParams.Set("Logon", "Logon");
			aLoginParams.Set("inauth_profile_transaction_id", "USLOGON-" + aTransactionGuid.ToString());
			aLoginParams.Set("DestPage", BASEURL + "/dashboard");
			var jsLoginResult = JsonObject.Parse(HttpPostQuery(LOGINURL, aLoginParams));
			// A reply without statusCode also counts as a failed login, and its errorMessage
			// becomes the user-facing text.
			if (!jsLoginResult.HasOwnProperty("statusCode") || (int)jsLoginResult["statusCode"] != 0) {
				return new ScraperResult(ScraperResultCode.LoginFailure, (string)jsLoginResult["errorMessage"], jsLoginResult.ToString());
			}
			////
			//// Get member info with the list of accounts.
			var aMemberRequest = _ApiGetRequest(APIURL + "member");
			// With false, HTTP errors don't throw; a missing body from _GetResponse is the failure
			// signal, reported together with the HTTP status.
			HttpSendRequest(aMemberRequest, false);
			var sMemberJson = _GetResponse(aMemberRequest);
			if (sMemberJson == null) {
				var sStatus = aMemberRequest.HttpStatus.ToString();
				return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperResultCode_LoginFailure") + " " + sStatus, "login failed, HTTP status = " + sStatus);
			}
			var jsMember = JsonObject.Parse(sMemberJson);
			TraceLine(jsMember.ToString());
			// The as cast yields null when accounts is absent or not an array, which ends the
			// login as failed.
			var jsAccounts = jsMember["accounts"] as JsonArray;
			if (jsAccounts == null) {
				return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperResultCode_LoginFailure"), "login failed, can't get account info.\n" + sMemberJson);
			}
			////
			m_jsCardList = new JsonArray();
			// Supplementary cards are added to the same list right after their main account, so
			// _FindCard can match either kind.
			foreach (JsonObject jsAccount in jsAccounts) {
				_AddAcctToList(jsAccount);
				if (jsAccount.HasOwnProperty("supplementary_accounts")) {
					foreach (JsonObject jsSupplementary in jsAccount["supplementary_accounts"] as JsonArray) {
						_AddAcctToList(jsSupplementary);
					}
				}
			}
			return ScraperResult.Success;
		}

		/// <summary>
		/// Returns exactly one balance, for the card found by aAcct.OtherId; fails without any
		/// request when no card list is loaded.
		/// </summary>
		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct) {
			vaBalances = null;
			if (aAcct == null) {
				throw new ArgumentNullException();
			}
			if (m_jsCardList == null) {
				vaBalances = null;
				return ScraperResult.Failure;
			}
			var jsCard = _FindCard(aAcct.OtherId);
			if (jsCard == null) {
				vaBalances = null;
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionAmEx_ErrorCardNotFound"), "OnDownloadBalances: Can't find card in list: " + m_jsCardList.ToString());
			}
			var sAccountToken = (string)jsCard["account_token"];
			////
			var aRequest = _ApiGetRequest(APIURL + "arbitration");
			aRequest.SetRequestHeader("account_token", sAccountToken);
			HttpSendRequest(aRequest, false);
			var sResponse = _GetResponse(aRequest);
			if (string.IsNullOrEmpty(sResponse)) {
				var sStatus = aRequest.HttpStatus.ToString();
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperResultCode_ScraperFailure") + " " + sStatus, "OnDownloadBalances: Get arbitration failed, HTTP status = " + sStatus);
			}
			////
			aRequest = _ApiGetRequest(APIURL + "financials/balances");
			// The financial endpoints take the plural header account_tokens, while the arbitration
			// call takes account_token.
			aRequest.SetRequestHeader("account_tokens", sAccountToken);
			HttpSendRequest(aRequest, false);
			sResponse = _GetResponse(aRequest);
			if (string.IsNullOrEmpty(sResponse)) {
				var sStatus = aRequest.HttpStatus.ToString();
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperResultCode_ScraperFailure") + " " + sStatus, "OnDownloadBalances: Get balances failed, HTTP status = " + sStatus);
			}
			// A body not starting with "[" is not the expected array and is returned as diagnostic
			// text.
			if (!sResponse.StartsWith("[")) {
				return new ScraperResult(ScraperResultCode.ScraperFailure, null, "OnDownloadBalances: Get balances failed:\n" + sResponse);
			}
			var jsBalances = JsonArray.Parse(sResponse);
			// decimal.MinValue marks that no element carries this card's token, which makes the
			// method fail.
			var nBalanceValue = decimal.MinValue;
			foreach (JsonObject jsBalance in jsBalances) {
				if ((string)jsBalance["account_token"] == sAccountToken) {
					nBalanceValue = ScraperUtil.ParseValue((string)jsBalance["statement_balance_amount"], true);
					break;
				}
			}
			if (nBalanceValue == decimal.MinValue) {
				vaBalances = null;
				return new ScraperResult(ScraperResultCode.ScraperFailure, null, "OnDownloadBalances: Parse balances failed.\n" + jsBalances.ToString());
			}
			//// Create balance.
			vaBalances = new SepaBalance[1];
			var sCurrency = aAcct.Currency ?? "EUR";
			// The statement amount is negated, so 250.00 becomes -250.00; the currency falls back
			// to EUR and the time is the local now.
			vaBalances[0] = new SepaBalance(-nBalanceValue, sCurrency, DateTime.Now, (SepaBalanceType)6);
			return ScraperResult.Success;
		}

		/// <summary>
		/// aStmt is null on every failure returned before the statement is created.
		/// </summary>
		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate) {
			if (aAcct == null) {
				throw new ArgumentNullException();
			}
			SepaBalance[] vaAcctBalances;
			ScraperResult rResult = OnDownloadBalances(out vaAcctBalances, aAcct);
			if (!rResult.IsSuccess) {
				aStmt = null;
				return rResult;
			}
			// The statement starts with the balance from OnDownloadBalances, which also checks the
			// card list and card lookup before any transaction request.
			aStmt = new SepaStatement("Rpt");
			aStmt.Account = aAcct;
			foreach (var aBalance in vaAcctBalances) {
				aStmt.Balances.Add(aBalance);
			}
			////
			var jsCard = _FindCard(aAcct.OtherId);
			if (jsCard == null) {
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionAmEx_ErrorCardNotFound"), m_jsCardList.ToString());
			}
			var sAccountToken = (string)jsCard["account_token"];
			////
			//// Get the list of statement periods.
			var aRequest = _ApiGetRequest(APIURL + "financials/statement_periods");
			aRequest.SetRequestHeader("account_tokens", sAccountToken);
			HttpSendRequest(aRequest, false);
			var sResponse = _GetResponse(aRequest);
			// Unlike the balance calls, a non-200 status fails here even when a body arrived.
			if (string.IsNullOrEmpty(sResponse) || aRequest.HttpStatus != 200) {
				var sStatus = aRequest.HttpStatus.ToString();
				return new ScraperResult(ScraperResultCode.ScraperFailure, sStatus, null);
			}
			if (!sResponse.StartsWith("[")) {
				return new ScraperResult(ScraperResultCode.ScraperFailure, null, sResponse);
			}
			////
			//// Posted transactions per statement period, newest first.
			foreach (JsonObject jsPeriod in JsonArray.Parse(sResponse)) {
				var sStatementEndDate = (string)jsPeriod["statement_end_date"];
				var tStatementEndDate = ScraperUtil.ParseDate(sStatementEndDate, "DMY");
				if (tFromDate > tStatementEndDate) {
					break;
				}
				rResult = _GetTransactions(aStmt, tFromDate, sStatementEndDate, sAccountToken);
				if (!rResult.IsSuccess) {
					return rResult;
				}
			}
			////
			//// Pending transactions.
			_GetTransactions(aStmt, DateTime.MaxValue, null, sAccountToken);
			// rResult holds the last period's result, or the balance result when no period was
			// fetched; the pending call does not change it.
			return rResult;
		}

		/// <summary>
		/// Posts the logoff form; the reply is not checked.
		/// </summary>
		public override void OnLogout() {
			var aLogoutParams = new UrlQueryParams();
			aLogoutParams.Set("request_type", "logoff");
			aLogoutParams.Set("Face", "de_DE");
			HttpPostQuery(LOGOUTURL, aLogoutParams);
		}

		public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError) {
			base.HttpSendRequest(aRequest, fThrowOnHttpError);
		}

		/// <summary>
		/// Reads the account fields under the keys exactly as written and stores them under short
		/// flat names; account_key is copied only when present and non-empty.
		/// </summary>
		private void _AddAcctToList(JsonObject jsAccount) {
			var jsCard = new JsonObject();
			jsCard["display_account_number"] = jsAccount["account.display_account_number"];
			jsCard["description"] = jsAccount["product.description"];
			jsCard["embossed_name"] = jsAccount["profile.embossed_name"];
			jsCard["account_token"] = jsAccount["account_token"];
			jsCard.SetIfNotEmpty("account_key", (JsonValue)jsAccount.GetIfNotEmpty("account_key"));
			m_jsCardList.Add(jsCard);
		}

		/// <summary>
		/// Compares the last five characters of sCardNo with the end of each display number and
		/// returns the first match; for "9876512345" it looks for a display number ending in
		/// "12345".
		/// </summary>
		private JsonObject _FindCard(string sCardNo) {
			if (m_jsCardList == null) {
				return null;
			}
			var sCardNoEnd = sCardNo.Substring(sCardNo.Length - 5);
			foreach (JsonObject jsCard in m_jsCardList) {
				if (((string)jsCard["display_account_number"]).EndsWith(sCardNoEnd)) {
					return jsCard;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the posted transactions of the given statement period, or the
		/// pending transactions if tFromDate is DateTime.MaxValue.
		/// </summary>
		private ScraperResult _GetTransactions(SepaStatement aStmt, DateTime tFromDate, string sStatementEndDate, string sAccountToken) {
			// Posted branch: a single request for up to 1000 transactions at offset 0, filtered to
			// one statement period.
			if (tFromDate != DateTime.MaxValue) {
				var aQueryParams = new UrlQueryParams();
				aQueryParams.Add("limit", "1000");
				aQueryParams.Add("offset", "0");
				aQueryParams.Add("statement_end_date", sStatementEndDate);
				aQueryParams.Add("status", "posted");
				var aRequest = _ApiGetRequest(_BuildUri(APIURL + "financials/transactions", aQueryParams));
				aRequest.SetRequestHeader("account_tokens", sAccountToken);
				HttpSendRequest(aRequest, false);
				var sResponse = _GetResponse(aRequest);
				if (string.IsNullOrEmpty(sResponse) || aRequest.HttpStatus != 200) {
					var sStatus = aRequest.HttpStatus.ToString();
					return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperResultCode_ScraperFailure") + " " + sStatus, "_GetTransactions: Get posted transactions failed, HTTP status = " + sStatus);
				}
				foreach (JsonObject jsTransaction in (JsonArray)JsonObject.Parse(sResponse)["transactions"]) {
					var tPostDate = ScraperUtil.ParseDate(jsTransaction.GetIfNotEmpty("post_date"), "DMY");
					// Transactions without a parsable post date are kept; dated ones only from
					// tFromDate on.
					if (tPostDate == DateTime.MinValue || tPostDate >= tFromDate) {
						_AddTransactionDetails(aStmt, jsTransaction);
					}
				}
			} else {
				// Pending branch: a non-200 status or empty body adds nothing and still returns
				// success.
				var aQueryParams = new UrlQueryParams();
				aQueryParams.Add("limit", "1000");
				aQueryParams.Add("offset", "0");
				aQueryParams.Add("status", "pending");
				var aRequest = _ApiGetRequest(_BuildUri(APIURL + "financials/transactions", aQueryParams));
				aRequest.SetRequestHeader("account_tokens", sAccountToken);
				HttpSendRequest(aRequest, false);
				var sResponse = _GetResponse(aRequest);
				if (aRequest.HttpStatus == 200 && !string.IsNullOrEmpty(sResponse)) {
					foreach (JsonObject jsTransaction in (JsonArray)JsonObject.Parse(sResponse)["transactions"]) {
						_AddTransactionDetails(aStmt, jsTransaction);
					}
				}
			}
			return ScraperResult.Success;
		}

		/// <summary>
		/// Turns one API transaction into a statement entry; transactions without an amount are
		/// skipped.
		/// </summary>
		private void _AddTransactionDetails(SepaStatement aStmt, JsonObject jsTransaction) {
			var sAmount = jsTransaction.GetIfNotEmpty("amount");
			if (string.IsNullOrEmpty(sAmount)) {
				return;
			}
			var nAmount = ScraperUtil.ParseValue(sAmount, true);
			var sPostDate = jsTransaction.GetIfNotEmpty("post_date");
			var sChargeDate = jsTransaction.GetIfNotEmpty("charge_date");
			var sDescription = jsTransaction.GetIfNotEmpty("description");
			var sType = jsTransaction.GetIfNotEmpty("type");
			var sSubType = jsTransaction.GetIfNotEmpty("sub_type");
			////
			var aTxDetails = new SepaTransactionDetails();
			var aStmtEntry = SepaStatementEntry.CreateEntry(aTxDetails);
			// The amount is negated like the balance, and the currency is always EUR.
			aStmtEntry.Amount.SetValue(-nAmount);
			aStmtEntry.Amount.Currency = "EUR";
			// Booking and value date both come from post_date; a missing post date leaves
			// DateTime.MinValue, which selects the status set below.
			aStmtEntry.BookingDate = aStmtEntry.ValueDate = ScraperUtil.ParseDate(sPostDate, "DMY");
			if (aStmtEntry.BookingDate == DateTime.MinValue) {
				//// Not yet posted.
				aStmtEntry.StatusCode = (SepaStatementEntryStatus)3;
			}
			aTxDetails.TransactionDateTime = ScraperUtil.ParseDate(sChargeDate, "DMY");
			// For debits other than payments the description names the creditor, cut to 70
			// characters; otherwise it becomes remittance text, cut to 140.
			if (sType == "DEBIT" && sSubType != "payment") {
				aTxDetails.Creditor.Name = ScraperUtil.Trim(sDescription, 70);
			} else {
				aTxDetails.RemittanceInformation = ScraperUtil.Trim(sDescription, 140);
			}
			// The card holder's embossed name is the creditor on credits and the debtor on
			// everything else.
			if (sType == "CREDIT") {
				aTxDetails.Creditor.Name = jsTransaction.GetIfNotEmpty("embossed_name");
			} else {
				aTxDetails.Debtor.Name = jsTransaction.GetIfNotEmpty("embossed_name");
			}
			aStmt.Entries.InsertEntry(aStmtEntry, true);
		}

		/// <summary>
		/// Builds a GET that accepts gzip and carries the base URL as origin; callers add the token
		/// header and send it.
		/// </summary>
		private static HttpRequest _ApiGetRequest(string sURL) {
			var aRequest = new HttpRequest(sURL, "GET", null);
			aRequest.SetRequestHeader("Accept", "*/*");
			aRequest.SetRequestHeader("Accept-Encoding", "gzip");
			aRequest.SetRequestHeader("origin", BASEURL);
			return aRequest;
		}

		/// <summary>
		/// Returns null when no body was received, which callers treat as a failed request; a body
		/// is unzipped only when Content-Encoding is exactly gzip, then decoded as UTF-8.
		/// </summary>
		private string _GetResponse(HttpRequest aRequest) {
			string sResponse = null;
			var vbResponse = aRequest.ResponseData;
			if (vbResponse == null) {
				return null;
			}
			if (aRequest.GetResponseHeaderValue("Content-Encoding") == "gzip") {
				var vbUnzipped = _UnGZip(vbResponse);
				sResponse = Encoding.UTF8.GetString(vbUnzipped);
			} else {
				sResponse = Encoding.UTF8.GetString(vbResponse);
			}
			return sResponse;
		}

		/// <summary>
		/// Copies the decompressed stream in 4096-byte chunks until Read returns 0.
		/// </summary>
		private static byte[] _UnGZip(byte[] vbGZip) {
			using (var aGZipStream = new GZipStream(new MemoryStream(vbGZip), CompressionMode.Decompress)) {
				using (var aOutput = new MemoryStream()) {
					var vbBuffer = new byte[4096];
					var nRead = 0;
					while ((nRead = aGZipStream.Read(vbBuffer, 0, vbBuffer.Length)) > 0) {
						aOutput.Write(vbBuffer, 0, nRead);
					}
					return aOutput.ToArray();
				}
			}
		}

		private string _BuildUri(string sURL, UrlQueryParams aQueryParams) {
			// UriBuilder replaces any query already in sURL with the encoded parameters.
			var aUriBuilder = new UriBuilder(sURL) { Query = aQueryParams.ToString() };
			return aUriBuilder.Uri.ToString();
		}

	} //// ScraperSessionAmEx

} //// Galvira.Scraper
