/*
 * Drives a bank's web API through a login, optional photoTAN step, account list, balances,
 * cash-flow statements and archived PDF documents, mapping its JSON replies onto Sepa types.
 * OnLogin posts the credentials and, when a second factor is required, returns an image challenge
 * whose key OnContinueLogin later sends back before it loads the account list. That list, the
 * pending challenge and the bearer token are the shared state: OnSave and OnLoad persist them, and
 * OnLogout clears them. Every request through HttpSendRequest carries the current bearer token and
 * picks up a newer one from the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Net;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// ScraperSessionVWBank implements the VW Bank scraper.
    /// </summary>
	public class ScraperSessionVWBank : ScraperSession
	{
        /// <summary>
        /// Base address that _PostJson prefixes to each relative service path.
        /// </summary>
        internal const string BANKING_URL = @"https://banking.vwfs.de/";
        internal const string ACCOUNTLIST_URL = @"https://banking.vwfs.de/PboDe.AccountListService.V2/accountlistservice/accountlist";
        internal const string LOGOUT_URL = @"https://banking.vwfs.de/PboDe.AuthenticationService.V2/logout";
        internal const string CASHFLOWLIST_URL = @"https://banking.vwfs.de/PboDe.CashFlowService.V2/cashflow/list";
        internal const string DOCUMENTLIST_URL = @"https://banking.vwfs.de/PboDe.MailboxService.V2/archivedocumentinfos";
        internal const string GETDOCUMENT_URL= @"https://banking.vwfs.de/PboDe.MailboxService.V2/archivedocument";


        /// <summary>
        /// Accounts array from the account-list reply, filled by OnContinueLogin and searched by
        /// OnDownloadBalances.
        /// </summary>
        private JsonArray m_jsAccountArray;
        /// <summary>
        /// Token taken from the last Authorization response header and attached to each later
        /// request.
        /// </summary>
        private string m_sBearerAuthentication;
        /// <summary>
        /// Challenge from the photoTAN createdata reply; OnContinueLogin refuses to run while it is
        /// null.
        /// </summary>
        private string m_sAuthorizationChallenge;

        /// <summary>
        /// Restores the three fields under the same keys OnSave writes, so the state survives a
        /// save and load between calls.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            m_jsAccountArray = js["m_jsAccountArray"] as JsonArray;
            m_sBearerAuthentication = js["m_sBearerAuthentication"];
            m_sAuthorizationChallenge = js["m_sAuthorizationChallenge"];
        }
        public override void OnSave(JsonObject js)
        {
            js["m_jsAccountArray"] = m_jsAccountArray;
            js["m_sBearerAuthentication"] = m_sBearerAuthentication;
            js["m_sAuthorizationChallenge"] = m_sAuthorizationChallenge;
        }

        /// <summary>
        /// All session state is cleared first so nothing from an earlier login leaks into this one.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null; m_jsAccountArray = null; m_sBearerAuthentication = null; m_sAuthorizationChallenge = null;
            string sUN = jsCredential["UserID"]; string sPW = jsCredential["Password"];
            // Missing user name or password fails at once without contacting the server.
            if (string.IsNullOrEmpty(sUN) || string.IsNullOrEmpty(sPW)) { return ScraperResult.Failure; }

            string sStatus; JsonObject jsResponse;

            JsonObject jsRequest = new JsonObject();
            jsRequest["UserName"] = sUN; jsRequest["Password"] = sPW;
            jsResponse = _PostJson("PboDe.AuthenticationService.V2/authenticate", jsRequest, out sStatus);

            // Only this status leads to the photoTAN step; any other status, including Success,
            // goes straight to _BuildResult, so a login without a second factor returns no
            // accounts and loads no account list.
            if (sStatus == "SecondFactorAuthenticationRequired") {   // PhotoTAN
                jsRequest = new JsonObject();
                jsRequest["Payload"] = "LOGIN " + sUN;
                // The createdata call's reply replaces the authenticate reply, so if its status is
                // not Success, _BuildResult reports the createdata failure.
                jsResponse = _PostJson("PboDe.PhotoTanService.V2/authorization/createdata", jsRequest, out sStatus);
                if (sStatus == "Success") {
                    JsonObject jsAuthorization = jsResponse["AuthorizationImage"] as JsonObject;
                    if (jsAuthorization == null) {
                        return new ScraperResult(ScraperResultCode.ScraperFailure, null, jsResponse.ToString());
                    }

                    // The stored challenge is what OnContinueLogin pairs with the user's TAN.
                    m_sAuthorizationChallenge = jsAuthorization.GetIfNotEmpty("Challenge");
                    string sContent = jsAuthorization.GetIfNotEmpty("Content");

                    // The image content arrives base64-encoded and is decoded to raw bytes for the
                    // prompt.
                    return new ScraperResult(ScraperResultChallengeType.Image, Txt.Get("ScraperSessionVWBank_PhotoTanPrompt"), Convert.FromBase64String(sContent));
                }
            }

            return _BuildResult(jsResponse);
        }
        /// <summary>
        /// Second half of the photoTAN login; it needs the challenge stored by OnLogin and the
        /// user's answer in ChallengeResponse.
        /// </summary>
        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            if (m_sAuthorizationChallenge == null) { throw new InvalidOperationException(); }
            vAccts = null;
            string sPhotoTan = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty("ChallengeResponse"));
            if (string.IsNullOrEmpty(sPhotoTan)) { throw new ArgumentException(); }

            JsonObject jsRequest = new JsonObject();
            jsRequest["AuthorizationChallenge"] = m_sAuthorizationChallenge;
            jsRequest["AuthorizationKey"] = sPhotoTan;
            // Asks the server to keep the authorization in the session, so the following
            // account-list request is accepted.
            jsRequest["StoreAuthorizedInfoInSession"] = true;

            string sStatus; JsonObject jsResponse;
            jsResponse = _PostJson("PboDe.PhotoTanService.V2/authorization/validate", jsRequest, out sStatus);

            // A failed validation is mapped by _BuildResult, e.g. WrongCredentials becomes that
            // result code.
            if (sStatus != "Success") {
                return _BuildResult(jsResponse);
            }

            // The parsed Accounts array is kept in the field because OnDownloadBalances reads
            // balances from it rather than making a new request.
            JsonObject jsAccounts = JsonObject.Parse(HttpGet(ACCOUNTLIST_URL));
            m_jsAccountArray = jsAccounts["Accounts"] as JsonArray;

            List<SepaAccount> lAccts = new List<SepaAccount>();
            foreach (JsonObject jsAcct in m_jsAccountArray) { _AddAcctToList(jsAcct, lAccts); }
            vAccts = lAccts.ToArray();

            return ScraperResult.Success;
        }
        /// <summary>
        /// Reads the balance from the account list cached at login, so no request is made and the
        /// value is as of that login.
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;
            ScraperResult result = ScraperResult.Failure;

            // Without a loaded account list, as after a login that skipped the photoTAN step, no
            // balance can be found.
            if (m_jsAccountArray == null || m_jsAccountArray.Count <= 0) {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionVWBank_ErrorOverviewNotFound"), "OnDownloadBalances: Account array is empty!");
            }

            string sIBAN = aAcct.IBAN.IBAN;
            if (string.IsNullOrEmpty(sIBAN)) { throw new ArgumentException(); }
            foreach (JsonObject jsAcct in m_jsAccountArray) {
                string sOverviewAcctIBAN = jsAcct.GetIfNotEmpty("Iban");
                // Plain string equality, so the IBAN must match the server's spelling exactly; the
                // first matching account wins.
                if (sIBAN == sOverviewAcctIBAN) {
                    string sCurr = jsAcct["Currency"];
                    decimal uBalance = ScraperUtil.ParseValue(jsAcct["Balance"], true);
                    DateTime tBalance = ScraperUtil.ParseDate(jsAcct["DateOfAccountBalance"], "YMD");

                    SepaBalance stmtBalance = new SepaBalance(uBalance, sCurr, tBalance, SepaBalanceType.ClosingAvailable);
                    vaBalances = new SepaBalance[] { stmtBalance };
                    result = ScraperResult.Success;
                    break;
                }
            }
            // Reached when no account's Iban matched; the cached list is attached for diagnosis.
            if (vaBalances == null || vaBalances.Length < 1) {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionVWBank_ErrorBalanceNotFound"), "OnDownloadBalances: balance not found!\n" + m_jsAccountArray.ToString());
            }

            return result;
        }
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            aStmt = null;
            // The cash-flow query is keyed by the German account number, not the IBAN.
            if (aAcct == null || string.IsNullOrEmpty(aAcct.GermanAcctNo)) {
                throw new ArgumentException();
            }

            // The start date is clamped to at most MaxStatementDays before today; an earlier
            // request is silently shortened.
            DateTime tFirstDate = DateTime.Today.AddDays(-MaxStatementDays);
            if (tFromDate < tFirstDate) { tFromDate = tFirstDate; }

            UrlQueryParams qryParams = new UrlQueryParams();
            string accountNumber = aAcct.GermanAcctNo;
            // Both bounds are sent as a date followed by a literal Z.
            string dateFrom = tFromDate.ToString("yyyy-MM-dd") + "Z";   // 2021-09-06Z
            // The window ends seven days after today, so entries dated up to a week ahead fall
            // inside it.
            string dateTo = DateTime.Today.AddDays(7).ToString("yyyy-MM-dd") + "Z";

            qryParams.Add("accountNumber", accountNumber);
            qryParams.Add("dateFrom", dateFrom);
            qryParams.Add("dateTo", dateTo);

            string s = HttpGet(CASHFLOWLIST_URL, qryParams);
            TraceLine(s);
            if (string.IsNullOrEmpty(s)) {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionVWBank_ErrorCashFlowEmptyResponse"), null);
            }
            // A reply that is not a JSON object is handed back unparsed as diagnostic data instead
            // of being parsed.
            if (!s.StartsWith("{")) {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionVWBank_ErrorCashFlowResponse"), s);
            }
            JsonObject js = JsonObject.Parse(s);

            string sStatus = js.GetIfNotEmpty("Status");
            if (sStatus != "Success") {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionVWBank_ErrorCashFlowStatus", sStatus), s);
            }

            aStmt = new SepaStatement("Rpt");
            aStmt.Account = aAcct;
            JsonArray jsAccountCashFlows = js["CashflowList"] as JsonArray;
            if (jsAccountCashFlows != null) {
                // Transactions for which _ProduceEntry returns null are left out of the statement.
                foreach (JsonObject jsTransaction in jsAccountCashFlows) {
                    SepaStatementEntry aEntr = _ProduceEntry(jsTransaction);
                    if (aEntr != null) {
                        aStmt.Entries.InsertEntry(aEntr, true);
                    }
                }
            }

            // The closing balance comes from the reply itself, dated by its DateToday field read
            // as local time.
            string sCurr = js["BalanceCurrency"];
            decimal uBalance = ScraperUtil.ParseValue(js["EndBalance"], true);
            DateTime tBalance = XmlConvert.ToDateTime(js["DateToday"], XmlDateTimeSerializationMode.Local);
            SepaBalance aBal = new SepaBalance(uBalance, sCurr, tBalance, SepaBalanceType.ClosingAvailable);
            aStmt.Balances.Add(aBal);

            return ScraperResult.Success;
        }
        /// <summary>
        /// Lists archived documents for one account as objects that OnDownloadDocument accepts;
        /// tFromDate is not used to filter.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = new JsonArray();

            string sAcctNo = aAcct.GermanAcctNo;
            if (string.IsNullOrEmpty(sAcctNo)) {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionVWBank_ErrorAccountNotFound"), "OnDownloadDocumentList: no account number!");
            }

            string s; int nHttpStatus;
            // The whole archive list is fetched and filtered locally by account number below.
            s = HttpGet(DOCUMENTLIST_URL, out nHttpStatus);
            // An empty body reports the HTTP status code both to the user and in the diagnostic
            // text.
            if (string.IsNullOrEmpty(s)) {
                string sHttpStatus = nHttpStatus.ToString();
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionVWBank_ErrorDocListNotFound") + " " + sHttpStatus, "OnDownloadDocumentList: Get document list failed, HTTP status = " + sHttpStatus);
            }
            if (!s.StartsWith("{")) {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionVWBank_ErrorDocListNotFound"), "OnDownloadDocumentList: Get document list failed:\n" + s);
            }
            JsonObject js = JsonObject.Parse(s);
            if (js.GetIfNotEmpty("Status") != "Success" || !js.HasOwnProperty("ArchiveDocumentInfos")) {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionVWBank_ErrorDocListNotFound"), "OnDownloadDocumentList: No document list found!\n" + s);
            }
            JsonArray jsDocArr = js["ArchiveDocumentInfos"] as JsonArray;
            foreach (JsonObject jsDoc in jsDocArr) {
                string sDocAcctNo = jsDoc["RelatedAccountNumber"].ValueAsString;
                // Documents not tied to an account carry a contract number instead; the text
                // "null" counts as missing too.
                if (string.IsNullOrEmpty(sDocAcctNo) || sDocAcctNo == "null") {
                    sDocAcctNo = jsDoc["RelatedContractNumber"];
                }
                if (ScraperUtil.AcctNoCompare(sDocAcctNo, sAcctNo)) {
                    string sFileTtl = jsDoc["Subject"];
                    string sStmtYr = jsDoc["AccountStatementYear"];
                    string sStmtNo = jsDoc["AccountStatementNumber"];
                    // Keeps the first ten characters of the creation timestamp, the yyyy-MM-dd
                    // part.
                    string sCreDt = jsDoc["CreationDate"].ValueAsString.Substring(0, 10);
                   

                    JsonObject jsFile = new JsonObject();
                    jsFile["FileTp"] = "SPDF";
                    jsFile["CreDt"] = sCreDt;
                    jsFile["FileTtl"] = sFileTtl;
                    jsFile["AddtlInf"] = jsDoc["Type"];
                    // OnDownloadDocument reads this key back to request the file.
                    jsFile["ElctrncStmtId"] = jsDoc["Id"];
                    // Year and sequence number are only set when the document has real values, so
                    // general letters omit them.
                    if (!string.IsNullOrEmpty(sStmtYr) && sStmtYr != "null") {
                        jsFile["ElctrncStmtYr"] = sStmtYr;
                    }
                    if (!string.IsNullOrEmpty(sStmtNo) && sStmtNo != "null") {
                        jsFile["ElctrncSeqNb"] = sStmtNo;
                    }
                    jsDocList.Add(jsFile);
                }
            }

            return ScraperResult.Success;
        }
        /// <summary>
        /// Fetches one archived document by the id stored under ElctrncStmtId in the list entry.
        /// </summary>
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;
            if (jsDoc == null) { throw new ArgumentNullException(); }

            string sDocumentId = jsDoc["ElctrncStmtId"];
            if (string.IsNullOrEmpty(sDocumentId)) { throw new InvalidOperationException(); }

            UrlQueryParams qryParams = new UrlQueryParams();
            qryParams.Add("documentId", sDocumentId);
            // The read flag is explicitly not set, so downloading leaves the document's status on
            // the server as it was.
            qryParams.Add("setReadFlag", "false");

            UriBuilder uri = new UriBuilder(GETDOCUMENT_URL);
            uri.Query = qryParams.ToString();

            string sGetDocumentUrl = uri.Uri.ToString();

            vbPDF = HttpGetRaw(sGetDocumentUrl);
            // Success is returned whatever bytes came back; errors surface only if HttpGetRaw
            // throws.
            return ScraperResult.Success;
        }

        public override void OnLogout()
        {
            // Local state is cleared before the logout request is posted.
            m_jsAccountArray = null; m_sBearerAuthentication = null; m_sAuthorizationChallenge = null;
            HttpPost(LOGOUT_URL, "application/json", string.Empty);
        }

        /// <summary>
        /// Adds the bearer token and a JSON Accept header to outgoing requests, then harvests any
        /// refreshed token from the reply.
        /// </summary>
        public override void HttpSendRequest(HttpRequest aRequest, bool fThrowOnHttpError)
        {
            if (m_sBearerAuthentication != null) {
                SetBearerAuthentication(m_sBearerAuthentication);
            }
            if (aRequest.PostContentType == "application/json") {
                aRequest.SetRequestHeader("Accept", "application/json");
            }

            base.HttpSendRequest(aRequest, fThrowOnHttpError);

            string sBearer = aRequest.GetResponseHeaderValue("Authorization");
            if (sBearer != null) {
                // Split with no arguments splits on whitespace: "Bearer abc" gives ["Bearer",
                // "abc"] and keeps "abc"; a value with no space is kept whole.
                string[] asBearer = sBearer.Split();
                string sAuthTkn = asBearer.Length > 1 ? asBearer[1] : asBearer[0];   // skips "Bearer"
                // An empty token never overwrites the one already stored.
                if (!string.IsNullOrEmpty(sAuthTkn)) {
                    m_sBearerAuthentication = sAuthTkn;
                }
            }

        }

        //
        // Helpers
        //
        private void _AddAcctToList(JsonObject jsAccount, List<SepaAccount> vAcctsList)
        {
            // Maps one account-list entry to a SepaAccount and appends it to the list.
            SepaAccount aAcct = new SepaAccount();

            string sAcctName;
            // The holder name is the first owner's first and last name joined by a space; accounts
            // without owners use their Description.
            if (jsAccount.HasOwnProperty("Owners")) {
                JsonObject jsAcctOwner = (jsAccount["Owners"] as JsonArray)[0] as JsonObject;
                sAcctName = jsAcctOwner.GetIfNotEmpty("FirstName") + " " + jsAcctOwner.GetIfNotEmpty("LastName");
            } else {
                sAcctName = jsAccount.GetIfNotEmpty("Description");
            }

            aAcct.TypeCode = "CACC";
            aAcct.Owner.Name = sAcctName;
            aAcct.Name = jsAccount["ProductName"];
            aAcct.IBAN = new SepaIBAN(jsAccount["Iban"]);
            aAcct.Currency = jsAccount["Currency"];
            aAcct.Servicer.BIC = new SepaBIC(jsAccount["Bic"]);
            aAcct.Servicer.Name = jsAccount["BankName"];

            vAcctsList.Add(aAcct);
        }

        /// <summary>
        /// Converts one cash-flow item to a statement entry; returns null only when a counterparty
        /// is present but neither amount is.
        /// </summary>
        static private SepaStatementEntry _ProduceEntry(JsonObject jsTransaction)
        {
            string sCreditAmount = jsTransaction.GetIfNotEmpty("CreditAmount");
            string sDebitAmount = jsTransaction.GetIfNotEmpty("DebitAmount");
            string sCurrency = jsTransaction.GetIfNotEmpty("Currency");

            SepaTransactionDetails aDetails = new SepaTransactionDetails();

            SepaStatementEntry aEntr = SepaStatementEntry.CreateEntry(aDetails);

            JsonObject jsCp;
            jsCp = jsTransaction["ReferenceAccount"] as JsonObject;
            if (jsCp != null) {
                string sCpName = ScraperUtil.NullTrim(jsCp.GetIfNotEmpty("AccountHolder"), 70);
                SepaIBAN aCpIBAN = SepaIBAN.TryCapture(jsCp.GetIfNotEmpty("Iban"));
                SepaBIC aCpBIC = SepaBIC.TryCapture(jsCp.GetIfNotEmpty("Bic"));

                // Credit is checked first, so an item with both amounts is treated as a credit.
                if (!string.IsNullOrEmpty(sCreditAmount)) {
                    aEntr.Amount.Amount = ScraperUtil.ParseValue(sCreditAmount, true);
                    aEntr.Amount.Currency = sCurrency;
                    aEntr.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.CreditTransaction;

                    // On a credit the counterparty paid in, so it becomes the debtor; on a debit
                    // it becomes the creditor below.
                    aDetails.Debtor.Name = sCpName;
                    aDetails.DebtorAccount.IBAN = aCpIBAN;
                    aDetails.DebtorAgent.BIC = aCpBIC;
                } else if (!string.IsNullOrEmpty(sDebitAmount)) {
                    aEntr.Amount.Amount = ScraperUtil.ParseValue(sDebitAmount, true);
                    aEntr.Amount.Currency = sCurrency;
                    aEntr.Amount.CreditDebitIndicator = SepaCreditDebitIndicator.DebitTransaction;

                    aDetails.Creditor.Name = sCpName;
                    aDetails.CreditorAccount.IBAN = aCpIBAN;
                    aDetails.CreditorAgent.BIC = aCpBIC;

                    // Mandate and creditor identifiers only apply to debits, being direct-debit
                    // data, and are cut to 35 characters.
                    string sMandateId = jsTransaction.GetIfNotEmpty("MandateId");
                    string sCreditorId = jsTransaction.GetIfNotEmpty("UniqueCreditorId");
                    aDetails.MandateIdentification = ScraperUtil.NullTrim(sMandateId, 35);
                    aDetails.Creditor.CreditorSchemeIdentification = ScraperUtil.NullTrim(sCreditorId, 35);
                } else {
                    return null;
                }
            } else if (!string.IsNullOrEmpty(sCreditAmount) || !string.IsNullOrEmpty(sDebitAmount)) {
                bool fCredit = !string.IsNullOrEmpty(sCreditAmount);
                aEntr.Amount.Amount = ScraperUtil.ParseValue(fCredit ? sCreditAmount : sDebitAmount, true);
                aEntr.Amount.Currency = sCurrency;
                aEntr.Amount.CreditDebitIndicator = fCredit ? SepaCreditDebitIndicator.CreditTransaction : SepaCreditDebitIndicator.DebitTransaction;
            }

            string sPostingDate = jsTransaction.GetIfNotEmpty("PostingDate");
            if (!string.IsNullOrEmpty(sPostingDate)) {
                // Posting and value dates are ISO timestamps read as local time; missing ones
                // leave the entry's dates unset.
                aEntr.BookingDate = XmlConvert.ToDateTime(sPostingDate, XmlDateTimeSerializationMode.Local);
            }
            string sValueDate = jsTransaction.GetIfNotEmpty("ValueDate");
            if (!string.IsNullOrEmpty(sValueDate)) {
                aEntr.ValueDate = XmlConvert.ToDateTime(sValueDate, XmlDateTimeSerializationMode.Local);
            }

            JsonArray jsNotes = jsTransaction["PaymentNotes"] as JsonArray;
            List<string> lsRemi = new List<string>();
            if (jsNotes != null) {
                foreach (JsonObject line in jsNotes) {
                    string linetext = line.GetIfNotEmpty("Text");
                    if (!string.IsNullOrEmpty(linetext)) {
                        // A note typed EndToEndReference becomes the end-to-end id, capped at 35
                        // characters; a later one of that type overwrites an earlier one.
                        if (line.GetIfNotEmpty("Type") == "EndToEndReference") {
                            aDetails.EndToEndId = ScraperUtil.Trim(linetext, 35);
                        } else {
                            // Other notes become remittance lines of at most 140 characters each,
                            // joined with newlines below.
                            lsRemi.Add(ScraperUtil.Trim(linetext, 140));
                        }
                    }
                }
            }
            aDetails.RemittanceInformation = string.Join(Environment.NewLine, lsRemi.ToArray());

            string sTypeDesc = jsTransaction.GetIfNotEmpty("TransactionTypeDescription");
            aEntr.AdditionalEntryInformation = ScraperUtil.NullTrim(sTypeDesc, 500);

            return aEntr;
        }

        /// <summary>
        /// Posts the request as JSON to the base address plus the relative path and returns the
        /// parsed reply together with its Status field.
        /// </summary>
        private JsonObject _PostJson(string sPath, JsonObject jsRequest, out string sStatus)
        {
            JsonObject jsResponse = JsonObject.Parse(HttpPost(BANKING_URL + sPath, "application/json", jsRequest.ToString()));
            sStatus = jsResponse.GetIfNotEmpty("Status");
            return jsResponse;
        }

        /// <summary>
        /// Maps a reply's Status to a result: Success and WrongCredentials map directly, anything
        /// else becomes a scraper failure.
        /// </summary>
        private ScraperResult _BuildResult(JsonObject jsResponse)
        {
            ScraperResult result;
            switch (jsResponse.GetIfNotEmpty("Status")) {
                case "Success":
                    result = ScraperResult.Success;
                    break;
                case "WrongCredentials":
                    result = new ScraperResult(ScraperResultCode.WrongCredentials, null, null);
                    break;
                default:
                    string sError = jsResponse.GetIfNotEmpty("StatusDescription");
                    // When the server gives no description, the message is built from the raw
                    // status value instead.
                    if (string.IsNullOrEmpty(sError)) {
                        sError = Txt.Format("ScraperSessionVWBank_LoginFailureWithStatus", jsResponse.GetIfNotEmpty("Status"));
                    }
                    result = new ScraperResult(ScraperResultCode.ScraperFailure, sError, jsResponse.ToString());
                    break;
            }
            return result;
        }

    }

}
