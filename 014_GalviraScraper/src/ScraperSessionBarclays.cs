using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Galvira.Scraper
{
    /// <summary>
    /// Implements the ScraperSession hooks for this bank; all server-side state kept between calls
    /// lives in the six instance fields below, and the static helpers walk the nested
    /// Item/Response/Result objects of the API replies.
    /// </summary>
    public class ScraperSessionBarclays : ScraperSession
    {
        #region Private Instance Code

        /// <summary>
        /// Transactions requested per GetTransactions page; also multiplied by the page index to
        /// get the skip offset, so page 0 skips 0, page 1 skips 50 and page 2 skips 100.
        /// </summary>
        private const int PAGE_SIZE = 50;

        /// <summary>
        /// Day window for transactions: GetTransactions always asks for today minus 90 days through
        /// today, and OnDownloadStatement raises any earlier start date to the same bound so both
        /// use one range.
        /// </summary>
        private const int MAX_STATEMENT_DAYS = 90;

        /// <summary>
        /// Accounts from the landing response's account list; set by OnLogin and read by every
        /// download method to find the account object that is sent back to the server in later
        /// requests.
        /// </summary>
        private JsonArray m_jsAccountList = null;

        /// <summary>
        /// Session key taken from the first-level login response; sent as the uniquekey header on
        /// later calls and as the UniqueKey query parameter of the PDF download.
        /// </summary>
        private string m_sUniqueKey = null;

        /// <summary>
        /// Maps an account Number to the JSON array of all its fetched transactions; an existing
        /// entry makes GetAllAccountsTransactions skip that account, so each account is fetched at
        /// most once per login.
        /// </summary>
        private JsonObject m_jsAccountsTransactions = null;

        /// <summary>
        /// Maps an account Number to the distinct masked card numbers seen in its transactions; the
        /// download methods use it to match a 16-digit OtherId back to its account.
        /// </summary>
        private JsonObject m_jsAccountsMaskedCardNumbers = null;

        /// <summary>
        /// Statement list from the last GetStatementsTransaction call; filled by
        /// OnDownloadDocumentList and reused by OnDownloadDocument so a PDF can be fetched without
        /// requesting the list again.
        /// </summary>
        private JsonArray m_jsStatementList = null;

        /// <summary>
        /// Number of the account whose transaction request ended in a one-time-password challenge;
        /// OnContinueLogin refuses to run without it and retries that account first.
        /// </summary>
        private string m_sPendingAccountNumber = null;

        #endregion

        #region Constructors

        public ScraperSessionBarclays()
        {
        }

        #endregion

        #region ScraperSession overrides

        /// <summary>
        /// Restores the six cached fields; each key has the same name as its field, and any key
        /// that is absent resets that field to null, so a partial save never leaves values from the
        /// current instance in place.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            if (js.HasOwnProperty("m_jsAccountList"))
            {
                // The as-cast gives null if the stored value is not an array, which later lookups
                // treat like a missing list.
                m_jsAccountList = js["m_jsAccountList"] as JsonArray;
            }
            else
            {
                m_jsAccountList = null;
            }
            
            if (js.HasOwnProperty("m_sUniqueKey"))
            {
                m_sUniqueKey = js["m_sUniqueKey"].ValueAsString;
            }
            else
            {
                m_sUniqueKey = null;
            }

            if (js.HasOwnProperty("m_jsAccountsTransactions"))
            {
                m_jsAccountsTransactions = js["m_jsAccountsTransactions"] as JsonObject;
            }
            else
            {
                m_jsAccountsTransactions = null;
            }

            if (js.HasOwnProperty("m_jsAccountsMaskedCardNumbers"))
            {
                m_jsAccountsMaskedCardNumbers = js["m_jsAccountsMaskedCardNumbers"] as JsonObject;
            }
            else
            {
                m_jsAccountsMaskedCardNumbers = null;
            }

            if (js.HasOwnProperty("m_sPendingAccountNumber"))
            {
                m_sPendingAccountNumber = js["m_sPendingAccountNumber"].ValueAsString;
            }
            else
            {
                m_sPendingAccountNumber = null;
            }

            if (js.HasOwnProperty("m_jsStatementList"))
            {
                m_jsStatementList = js["m_jsStatementList"] as JsonArray;
            }
            else
            {
                m_jsStatementList = null;
            }
        }

        /// <summary>
        /// Writes all six fields, null ones included, under the keys OnLoad reads, so a save
        /// followed by a load reproduces the session, including a pending one-time-password
        /// challenge.
        /// </summary>
        public override void OnSave(JsonObject js)
        {
            js["m_jsAccountList"] = m_jsAccountList;
            js["m_sUniqueKey"] = m_sUniqueKey;
            js["m_jsAccountsTransactions"] = m_jsAccountsTransactions;
            js["m_jsAccountsMaskedCardNumbers"] = m_jsAccountsMaskedCardNumbers;
            js["m_sPendingAccountNumber"] = m_sPendingAccountNumber;
            js["m_jsStatementList"] = m_jsStatementList;
        }

        /// <summary>
        /// Runs the login sequence step by step and returns at the first failed check; only a
        /// first-level reply whose next flow item is SuccessfulAuthentication continues, and the
        /// cached fields are replaced only when the transaction download ends in Success or
        /// ChallengeResponseNeeded.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;

            string sUserName = (string)jsCredential["UserID"];
            string sPassword = (string)jsCredential["Password"];

            // Empty or missing credentials fail before any network request is made.
            if (string.IsNullOrEmpty(sUserName) || string.IsNullOrEmpty(sPassword))
            {
                return ScraperResult.Failure;
            }

            // The initial page fetch checks that the site serves its normal page; a reply without
            // the content div is reported as login page not found, with the raw reply attached for
            // diagnosis.
            string sResponse = HttpGet("https://banking.barclaycard.de");

            if (string.IsNullOrEmpty(ScraperHelper.ScrapeElement(sResponse, "div", "id", "content")))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_ErrorLoginNotFound"), sResponse);
            }

            // Accept header shared by the login calls; once the key is known the uniquekey header
            // is appended to this same list, so the Accept header stays first.
            List<HttpHeader> hdrsHeaders = new List<HttpHeader>();
            hdrsHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));

            string sUrlLoginTransaction = "https://banking.barclaycard.de/services/flow/LoginTransaction";

            // Opens the login transaction with an empty JSON body; this has to come before the
            // first-level post, which continues the same server-side flow.
            string sResponseLoginTransaction = HttpPost(sUrlLoginTransaction, "text/plain;charset=UTF-8", "{}", "UTF-8", hdrsHeaders.ToArray());

            TraceLine(sResponseLoginTransaction);

            // Two checks follow each post: GetFailureResultIfAny catches empty replies and error
            // blocks embedded in non-JSON pages, then _GetErrorIfAny reads the Result.IsSuccess
            // flag of the parsed JSON.
            ScraperResult aErrorResult = GetFailureResultIfAny(sResponseLoginTransaction);

            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            aErrorResult = _GetErrorIfAny(JsonObject.Parse(sResponseLoginTransaction));

            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            // The typed user name and password go into plain fields of the first-level body; the
            // reply tells which step comes next and carries the data needed by AfterLogin.
            JsonObject jsFirstLevelPostBody = _FirstLevelPost(sUserName, sPassword);

            string sUrlFirstLevel = "https://banking.barclaycard.de/services/flow/logintransaction/firstlevel/next";

            string sResponseLoginFirstLevel = HttpPost(sUrlFirstLevel, "text/plain;charset=UTF-8", jsFirstLevelPostBody.ToString(), "UTF-8", hdrsHeaders.ToArray());

            TraceLine(sResponseLoginFirstLevel);

            ScraperResult aErrorResultFirstLevel = GetFailureResultIfAny(sResponseLoginFirstLevel);

            if (aErrorResultFirstLevel != null)
            {
                return aErrorResultFirstLevel;
            }

            JsonObject jsResponseLoginFirstLevel = JsonObject.Parse(sResponseLoginFirstLevel);

            aErrorResult = _GetErrorIfAny(jsResponseLoginFirstLevel);

            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            // A missing Item.Response.NextFlowItemType means the reply does not have the expected
            // layout, which is reported as a field-not-found failure rather than a credential
            // error.
            string sNextFlowItemType = _GetNextFlowItemType(jsResponseLoginFirstLevel);

            if (sNextFlowItemType == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
            }

            // Exact, case-sensitive comparison; any other next step, for example an additional
            // verification the site wants, is not handled here and ends in the message asking the
            // user to sign in once on the website.
            if (string.Equals(sNextFlowItemType, "SuccessfulAuthentication"))
            {
                // The AfterLogin body uses the user name and password object echoed back by the
                // server in Item.Request, not the password the user typed.
                string sResponseUserName = _GetUserName(jsResponseLoginFirstLevel);

                if (sResponseUserName == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                JsonObject jsResponsePassword = _GetPassword(jsResponseLoginFirstLevel);

                if (jsResponsePassword == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                // Without the unique key none of the later calls can be made, so its absence stops
                // the login with a field-not-found failure.
                string sResponseUniqueKey = _GetUniqueKey(jsResponseLoginFirstLevel);

                if (sResponseUniqueKey == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                hdrsHeaders.Add(new HttpHeader("uniquekey", sResponseUniqueKey));

                JsonObject jsAfterLoginPostBody = _AfterLoginPost(sResponseUserName, jsResponsePassword);

                string sUrlAfterLogin = "https://banking.barclaycard.de/call/flow/Login/AfterLogin";

                // Unlike the other flow calls, AfterLogin is posted with an application/json
                // content type.
                string sResponseAfterLogin = HttpPost(sUrlAfterLogin, "application/json", jsAfterLoginPostBody.ToString(), "UTF-8", hdrsHeaders.ToArray());

                TraceLine(sResponseAfterLogin);

                ScraperResult aErrorResultAfterLogin = GetFailureResultIfAny(sResponseAfterLogin);

                if (aErrorResultAfterLogin != null)
                {
                    return aErrorResultAfterLogin;
                }

                aErrorResult = _GetErrorIfAny(JsonObject.Parse(sResponseAfterLogin));

                if (aErrorResult != null)
                {
                    return aErrorResult;
                }

                string sUrlRetailLanding = "https://banking.barclaycard.de/services/flow/RetailLanding";

                // The landing reply lists the calls the landing page makes, among them the account
                // list; RetailLanding repeats this same post between accounts later on.
                string sResponseRetailLanding = HttpPost(sUrlRetailLanding, "text/plain;charset=UTF-8", "{}", "UTF-8", hdrsHeaders.ToArray());

                TraceLine(sResponseRetailLanding);

                ScraperResult aErrorResultRetailLanding = GetFailureResultIfAny(sResponseRetailLanding);

                if (aErrorResultRetailLanding != null)
                {
                    return aErrorResultRetailLanding;
                }

                JsonObject jsResponseRetailLanding = JsonObject.Parse(sResponseRetailLanding);

                aErrorResult = _GetErrorIfAny(jsResponseRetailLanding);

                if (aErrorResult != null)
                {
                    return aErrorResult;
                }

                // Each entry of Item.InitialCallResponses has its own Result; any failed inner
                // call aborts the login even when the outer reply reported success.
                aErrorResult = _GetErrorInInitialCallResponsesIfAny(jsResponseRetailLanding);

                if (aErrorResult != null)
                {
                    return aErrorResult;
                }

                // Customer details come from the first-level reply, not the landing reply; when
                // Customer is missing SetUserDetails clears all user fields.
                JsonObject jsCustomer = _GetCustomer(jsResponseLoginFirstLevel);

                ScraperResult aError;

                // A missing account list or a malformed initial-call entry comes back through
                // aError; the array itself may still be empty, in which case no transactions are
                // fetched and no accounts are returned.
                JsonArray jsAccountList = _GetAccountList(jsResponseRetailLanding, out aError);

                if (aError != null)
                {
                    return aError;
                }

                // Fresh maps for this login; GetAllAccountsTransactions fills them in place, so
                // the results gathered before a challenge are kept for OnContinueLogin.
                JsonObject jsAccountsTransactions = new JsonObject();
                JsonObject jsAccountsMaskedCardNumbers = new JsonObject();
                string sPendingAccountNumber;

                ScraperResult aScraperResult = GetAllAccountsTransactions(jsAccountList, sResponseUniqueKey, null, jsAccountsTransactions, jsAccountsMaskedCardNumbers, null, out sPendingAccountNumber);

                // A challenge is treated like success here so that accounts and partial caches are
                // stored and returned; the caller still sees the ChallengeResponseNeeded code and
                // can answer through OnContinueLogin.
                if (aScraperResult.Code != ScraperResultCode.ChallengeResponseNeeded && aScraperResult.Code != ScraperResultCode.Success)
                {
                    return aScraperResult;
                }

                // User details are set only once transactions were fetched or paused at a
                // challenge, so a failed download leaves the previous user details unchanged.
                SetUserDetails(jsCustomer);

                m_jsAccountList = jsAccountList;
                m_sUniqueKey = sResponseUniqueKey;
                m_jsAccountsTransactions = jsAccountsTransactions;
                m_jsAccountsMaskedCardNumbers = jsAccountsMaskedCardNumbers;
                m_sPendingAccountNumber = sPendingAccountNumber;

                // Accounts are built from the same list that is cached, so the OtherId values
                // later passed to the download methods are the account Numbers from this list.
                vAccts = _GetSepaAccounts(jsAccountList);

                return aScraperResult;
            }
            else
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, "Bitte melden Sie sich einmalig über die Webseiten der Barclaycard an.");
            }
        }

        /// <summary>
        /// Resumes after a one-time-password challenge: the user's answer is wrapped as the
        /// TwoFactorAuthentication object and used only for the retry of the pending account;
        /// accounts after it are fetched without it and may raise a new challenge, which stores a
        /// new pending number.
        /// </summary>
        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;

            string sChallengeResponse = (string)jsCredential["ChallengeResponse"];

            // Without a stored pending account there is nothing to resume, so the call fails even
            // with a non-empty answer.
            if (string.IsNullOrEmpty(sChallengeResponse) || string.IsNullOrEmpty(m_sPendingAccountNumber))
            {
                return ScraperResult.Failure;
            }

            JsonObject jsTwoFactorAuthentication = _GetTwoFactorAuthentication(sChallengeResponse);
            string sPendingAccountNumber;

            // The cached maps are passed and updated in place; accounts fetched before the
            // challenge already have entries and are skipped.
            ScraperResult aScraperResult = GetAllAccountsTransactions(m_jsAccountList, m_sUniqueKey, jsTwoFactorAuthentication, m_jsAccountsTransactions, m_jsAccountsMaskedCardNumbers, m_sPendingAccountNumber, out sPendingAccountNumber);

            if (aScraperResult.Code != ScraperResultCode.ChallengeResponseNeeded && aScraperResult.Code != ScraperResultCode.Success)
            {
                return aScraperResult;
            }

            // Reached only on Success or a new challenge; on Success the pending number becomes
            // null, on a challenge it names the account now waiting for an answer.
            m_sPendingAccountNumber = sPendingAccountNumber;

            vAccts = _GetSepaAccounts(m_jsAccountList);

            return aScraperResult;
        }

		/// <summary>
		/// Builds two balances from the cached account object without a request: booked from
		/// DashboardCurrentBalance, available from OTBBalance, each carrying TotalCreditLimit as
		/// credit line when that field is present.
		/// </summary>
		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
			vaBalances = null;

            string sNumber = aAcct.OtherId;

            // OtherId must be exactly 16 digits; a 15-digit value, or one containing spaces, fails
            // before any lookup.
            if (string.IsNullOrEmpty(sNumber) || sNumber.Length != 16 || !SepaUtil.IsNumeric(sNumber))
            {
                return ScraperResult.Failure;
            }

            // The 16-digit number is compared with the masked card numbers collected from each
            // account's transactions; if none matches and the session has exactly one account,
            // that account is used instead.
            JsonObject jsAccount = _GetAccount(m_jsAccountList, m_jsAccountsMaskedCardNumbers, sNumber);

            if (jsAccount == null)
            {
                jsAccount = _GetDefaultAccount(m_jsAccountList);
            }

            if (jsAccount == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_ErrorProductNotFound"));
            }

            SepaAmount aAvailableAmount = _GetSepaAmount(jsAccount, "OTBBalance");

            SepaAmount aBookedAmount = _GetSepaAmount(jsAccount, "DashboardCurrentBalance");

            SepaAmount aCreditLineAmount = _GetSepaAmount(jsAccount, "TotalCreditLimit");

            // Index 0 always holds the booked balance and index 1 the available balance.
            vaBalances = new SepaBalance[2];

            // The booked balance is marked as not including the credit line, while the available
            // balance below is marked as including it.
            vaBalances[0] = _GetSepaBalance(aBookedAmount, SepaBalanceType.Booked, aCreditLineAmount, false);

            vaBalances[1] = _GetSepaBalance(aAvailableAmount, SepaBalanceType.Available, aCreditLineAmount, true);

            return ScraperResult.Success;
		}
		
		/// <summary>
		/// Builds a statement from the transactions cached at login, with no transaction request:
		/// the start date is clamped to the 90-day window, booked and available balances are added,
		/// then the cached transactions passing the date filter are inserted as entries.
		/// </summary>
		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
			aStmt = null;

            string sNumber = aAcct.OtherId;

            if (string.IsNullOrEmpty(sNumber) || sNumber.Length != 16 || !SepaUtil.IsNumeric(sNumber))
            {
                return ScraperResult.Failure;
            }

            JsonObject jsAccount = _GetAccount(m_jsAccountList, m_jsAccountsMaskedCardNumbers, sNumber);

            if (jsAccount == null)
            {
                jsAccount = _GetDefaultAccount(m_jsAccountList);
            }

            if (jsAccount == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_ErrorProductNotFound"));
            }

            // Example: a request for 120 days back is raised to 90 days back, matching the range
            // GetTransactions asked for; a start date within the window is kept as is.
            DateTime tStartDate = DateTime.Today.AddDays(-MAX_STATEMENT_DAYS);

            if (tFromDate < tStartDate)
            {
                tFromDate = tStartDate;
            }

            // Null when the account has no cached entry, for example an account that is not a
            // card; the loop below then adds no entries.
            JsonArray jsTransactions = _GetTransactions(m_jsAccountsTransactions, jsAccount);

            aStmt = new SepaStatement("Rpt");

            aStmt.Account = aAcct;

            SepaAmount aAvailableAmount = _GetSepaAmount(jsAccount, "OTBBalance");

            SepaAmount aBookedAmount = _GetSepaAmount(jsAccount, "DashboardCurrentBalance");

            SepaAmount aCreditLineAmount = _GetSepaAmount(jsAccount, "TotalCreditLimit");

            SepaBalance aBookedBalance = _GetSepaBalance(aBookedAmount, SepaBalanceType.Booked, aCreditLineAmount, false);

            aStmt.Balances.Add(aBookedBalance);

            // Here the available balance is added with CreditLineIncluded true, as in
            // OnDownloadBalances for the same value.
            SepaBalance aAvailableBalance = _GetSepaBalance(aAvailableAmount, SepaBalanceType.Available, aCreditLineAmount, true);

            aStmt.Balances.Add(aAvailableBalance);

            // The empty array stands in for null so an account without cached transactions still
            // yields a statement with its two balances.
            foreach (JsonObject jsTransaction in jsTransactions ?? new JsonArray())
            {
                DateTime tBookingDate = _GetTransactionBookingDate(jsTransaction);

                // Keeps entries posted on or after the start date, and also any entry whose
                // posting date lies before the EPOCH constant, whatever the start date.
                if (tBookingDate >= tFromDate || tBookingDate < EPOCH)
                {
                    aStmt.Entries.InsertEntry(_GetSepaStatementEntry(jsTransaction), true);
                }
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Drives the transaction downloads: when a pending number is given it first retries that
        /// account with the two-factor object, then walks the account list in order and, for each
        /// card account without cached transactions, opens its history view, pages its transactions
        /// and posts the landing flow again; the first non-success result ends the walk.
        /// </summary>
        protected ScraperResult GetAllAccountsTransactions(JsonArray jsAccountList, string sUniqueKey, JsonObject jsTwoFactorAuthentication, JsonObject jsAccountsTransactions, JsonObject jsAccountsMaskedCardNumbers, string sCurrentPendingAccountNumber, out string sPendingAccountNumber)
        {
            sPendingAccountNumber = null;

            // On a first login the pending number is null and the retry is skipped.
            if (sCurrentPendingAccountNumber != null)
            {
                JsonObject jsAccount = _GetAccount(jsAccountList, sCurrentPendingAccountNumber);

                if (jsAccount == null)
                {
                    // A pending number that is no longer in the list gives code Failure with that
                    // number as its message.
                    return new ScraperResult(ScraperResultCode.Failure, sCurrentPendingAccountNumber);
                }

                ScraperResult aResultGetTransactionsCurrentPendingAccount = GetTransactions(jsAccount, sCurrentPendingAccountNumber, sUniqueKey, jsTwoFactorAuthentication, jsAccountsTransactions, jsAccountsMaskedCardNumbers);

                // Reference comparison against the shared Success instance. Any other result,
                // including a new challenge, stops here. A new challenge keeps the same account
                // pending so OnContinueLogin can retry it.
                if (aResultGetTransactionsCurrentPendingAccount != ScraperResult.Success)
                {
                    if (aResultGetTransactionsCurrentPendingAccount.Code == ScraperResultCode.ChallengeResponseNeeded)
                    {
                        sPendingAccountNumber = sCurrentPendingAccountNumber;
                    }

                    return aResultGetTransactionsCurrentPendingAccount;
                }
            }

            // Accounts of other types are skipped; an account without AccountType, or a card
            // without Number, aborts the walk with the account's JSON as message.
            if (jsAccountList != null && jsAccountList.Count > 0)
            {
                foreach (JsonObject jsAccount in jsAccountList)
                {
                    if (!jsAccount.HasOwnProperty("AccountType"))
                    {
                        return new ScraperResult(ScraperResultCode.ScraperFailure, jsAccount.ToString());
                    }

                    if (string.Equals(jsAccount["AccountType"].ValueAsString, "Card"))
                    {
                        if (!jsAccount.HasOwnProperty("Number"))
                        {
                            return new ScraperResult(ScraperResultCode.ScraperFailure, jsAccount.ToString());
                        }

                        string sAccountNumber = jsAccount["Number"].ValueAsString;

                        // An account already in the map, including the pending one just retried,
                        // is not fetched again; this is what lets a resumed login continue where
                        // it stopped.
                        if (jsAccountsTransactions[sAccountNumber] == null)
                        {
                            // The account's history view is opened before its transactions are
                            // paged; a failure here stops the walk before any transactions are
                            // requested for that account.
                            ScraperResult aAccountTransactionHistoryResult = AccountTransactionHistory(jsAccount, sUniqueKey);

                            if (aAccountTransactionHistoryResult != ScraperResult.Success)
                            {
                                return aAccountTransactionHistoryResult;
                            }

                            // The two-factor object is passed only to the retry of the pending
                            // account; here it is null.
                            ScraperResult aResultGetTransactions = GetTransactions(jsAccount, sAccountNumber, sUniqueKey, null, jsAccountsTransactions, jsAccountsMaskedCardNumbers);

                            // Recorded before the success test so that the challenge result is
                            // returned with this account named as pending.
                            if (aResultGetTransactions.Code == ScraperResultCode.ChallengeResponseNeeded)
                            {
                                sPendingAccountNumber = sAccountNumber;
                            }

                            if (aResultGetTransactions != ScraperResult.Success)
                            {
                                return aResultGetTransactions;
                            }

                            // Posts the landing flow after each card account, before the next
                            // account's history view is opened.
                            ScraperResult aRetailLandingResult = RetailLanding(sUniqueKey);

                            if (aRetailLandingResult != ScraperResult.Success)
                            {
                                return aRetailLandingResult;
                            }
                        }
                    }
                }
            }

            // Also reached with a null or empty account list, giving Success without any request.
            return ScraperResult.Success;
        }

        /// <summary>
        /// Posts the account object to the transaction history flow and checks the reply, its outer
        /// Result and each initial call's Result; only when all pass does it return the shared
        /// Success instance, which callers test by reference.
        /// </summary>
        protected ScraperResult AccountTransactionHistory(JsonObject jsAccount, string sUniqueKey)
        {
            List<HttpHeader> hdrsHeaders = new List<HttpHeader>();
            hdrsHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
            hdrsHeaders.Add(new HttpHeader("uniquekey", sUniqueKey));

            JsonObject jsHttpPostBody = new JsonObject();
            jsHttpPostBody.SetIfNotEmpty("Account", jsAccount);

            string sUrlAccountTransactionHistory = "https://banking.barclaycard.de/services/flow/AccountTransactionHistory";

            string sResponseAccountTransactionHistory = HttpPost(sUrlAccountTransactionHistory, "text/plain;charset=UTF-8", jsHttpPostBody.ToString(), "UTF-8", hdrsHeaders.ToArray());

            TraceLine(sResponseAccountTransactionHistory);

            ScraperResult aErrorResult = GetFailureResultIfAny(sResponseAccountTransactionHistory);

            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            JsonObject jsResponseAccountTransactionHistory = JsonObject.Parse(sResponseAccountTransactionHistory);

            aErrorResult = _GetErrorIfAny(jsResponseAccountTransactionHistory);

            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            aErrorResult = _GetErrorInInitialCallResponsesIfAny(jsResponseAccountTransactionHistory);

            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Requests the statement list for one account; the out list stays null unless every check
        /// passes and the list is found, in which case the shared Success instance is returned.
        /// </summary>
        protected ScraperResult GetStatementsTransaction(JsonObject jsAccount, string sUniqueKey, out JsonArray jsStatementList)
        {
            jsStatementList = null;

            List<HttpHeader> hdrsHeaders = new List<HttpHeader>();
            hdrsHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
            hdrsHeaders.Add(new HttpHeader("uniquekey", sUniqueKey));

            JsonObject jsHttpPostBody = _GetStatementsTransactionPost(jsAccount);

            string sUrlStatementsTransaction = "https://banking.barclaycard.de/services/flow/GetStatementsTransaction";

            string sResponseStatementsTransaction = HttpPost(sUrlStatementsTransaction, "text/plain;charset=UTF-8", jsHttpPostBody.ToString(), "UTF-8", hdrsHeaders.ToArray());

            TraceLine(sResponseStatementsTransaction);

            ScraperResult aErrorResultResponse = GetFailureResultIfAny(sResponseStatementsTransaction);

            if (aErrorResultResponse != null)
            {
                return aErrorResultResponse;
            }

            JsonObject jsResponse = JsonObject.Parse(sResponseStatementsTransaction);

            ScraperResult aErrorResult = _GetErrorIfAny(jsResponse);

            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            aErrorResult = _GetErrorInInitialCallResponsesIfAny(jsResponse);

            if (aErrorResult != null)
            {
                return aErrorResult;
            }

            ScraperResult aError;

            // Picks the initial call whose Config.Url contains GetAccountStatementList and returns
            // its Response.Item array.
            JsonArray jsAccountStatementList = _GetStatementList(jsResponse, out aError);

            if (aError != null)
            {
                return aError;
            }

            jsStatementList = jsAccountStatementList;

            return ScraperResult.Success;
        }

        /// <summary>
        /// Pages through the account's transactions for the last 90 days, 50 per request, gathering
        /// all pages into one array; if the server reports OTPRequired it sends a one-time password
        /// and returns a challenge instead, and only after the last page are the transactions and
        /// masked card numbers stored under sNumber.
        /// </summary>
        protected ScraperResult GetTransactions(JsonObject jsAccount, string sNumber, string sUniqueKey, JsonObject jsTwoFactorAuthentication, JsonObject jsAccountsTransactions, JsonObject jsAccountsMaskedCardNumbers)
        {
            List<HttpHeader> hdrsHeaders = new List<HttpHeader>();
            hdrsHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
            hdrsHeaders.Add(new HttpHeader("uniquekey", sUniqueKey));

            // Today comes from the local clock, so the range covers 90 days back through today.
            DateTime tStartDate = DateTime.Today.AddDays(-MAX_STATEMENT_DAYS);
            DateTime tEndDate = DateTime.Today;

            string sUrlGetTransactions = "https://banking.barclaycard.de/call/directive/TransactionViewDirective/GetTransactions";

            int nPageIndex = 0;

            JsonArray jsTransactions = new JsonArray();

            JsonArray jsItemTransactions;

            while (true)
            {
                // Page index and skip advance together, so page 2 asks for items 100 to 149; the
                // two-factor object, when present, is sent with every page.
                JsonObject jsHttpPostBody = _GetTransactionsPost(jsAccount, tStartDate, tEndDate, nPageIndex, nPageIndex * PAGE_SIZE, jsTwoFactorAuthentication);

                string sResponseOTPRequired = HttpPost(sUrlGetTransactions, "application/json", jsHttpPostBody.ToString(), "UTF-8", hdrsHeaders.ToArray());

                TraceLine(sResponseOTPRequired);

                ScraperResult aErrorResultResponse = GetFailureResultIfAny(sResponseOTPRequired);

                if (aErrorResultResponse != null)
                {
                    return aErrorResultResponse;
                }

                JsonObject jsResponseOTPRequired = JsonObject.Parse(sResponseOTPRequired);

                ScraperResult aErrorResult = _GetErrorIfAny(jsResponseOTPRequired);

                if (aErrorResult != null)
                {
                    return aErrorResult;
                }

                bool bOTPRequired;

                // A reply without Item.OTPRequired is treated as an unexpected layout, not as
                // meaning that no password is needed.
                if (!_IsOTPRequired(jsResponseOTPRequired, out bOTPRequired))
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                // A challenge on a later page drops the pages gathered so far, since nothing is
                // stored before the loop ends; the retry through OnContinueLogin starts again at
                // page 0.
                if (bOTPRequired)
                {
                    string sUrlSendOTP = "https://banking.barclaycard.de/call/directive/VbOtpboxDirective/SendOTP";

                    // Posted with an empty body; the reply's Item.Reference identifies the
                    // one-time password that was sent to the user.
                    string sResponseSendOTP = HttpPost(sUrlSendOTP, "application/json; charset=utf-8", "", "UTF-8", hdrsHeaders.ToArray());

                    TraceLine(sResponseSendOTP);

                    ScraperResult aErrorResultSendOTP = GetFailureResultIfAny(sResponseSendOTP);

                    if (aErrorResultSendOTP != null)
                    {
                        return aErrorResultSendOTP;
                    }

                    JsonObject jsResponseSendOTP = JsonObject.Parse(sResponseSendOTP);

                    aErrorResult = _GetErrorIfAny(jsResponseSendOTP);

                    if (aErrorResult != null)
                    {
                        return aErrorResult;
                    }

                    string sReference = _GetReference(jsResponseSendOTP);

                    if (sReference == null)
                    {
                        return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                    }

                    // The challenge text shown to the user includes that reference so it can be
                    // matched to the message received; the answer comes back through
                    // OnContinueLogin.
                    return new ScraperResult(ScraperResultChallengeType.SimpleTAN, "mTAN-Referenznummer: " + sReference + ", für die Funktion Zwei-Faktor-Authentifizierung.");
                }

                jsItemTransactions = _GetTransactions(jsResponseOTPRequired);

                // A page without Item.Transactions adds nothing, but paging still follows HasMore.
                if (jsItemTransactions != null)
                {
                    _AddAll(jsTransactions, jsItemTransactions);
                }

                // HasMore is required on every page; when it is missing the method fails even
                // though the page's transactions were read.
                JsonValue jsHasMore = _GetHasMore(jsResponseOTPRequired);

                if (jsHasMore == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                if (!jsHasMore.ValueAsBoolean)
                {
                    break;
                }

                nPageIndex++;
            }

            // Computed over all pages; for each new masked number it also reports the card holder
            // name through AddCardDetails.
            JsonArray jsMaskedCardNumbers = _GetMaskedCardNumbers(jsTransactions);

            // Overwrites any earlier entry for this number in the caller's maps, which are either
            // the session fields or the new objects created by OnLogin.
            jsAccountsTransactions[sNumber] = jsTransactions;
            jsAccountsMaskedCardNumbers[sNumber] = jsMaskedCardNumbers;

            return ScraperResult.Success;
        }

        /// <summary>
        /// Posts an empty body to the landing flow with the session key and traces the reply;
        /// GetAllAccountsTransactions calls it after each card account.
        /// </summary>
        protected ScraperResult RetailLanding(string sUniqueKey)
        {
            List<HttpHeader> hdrsHeaders = new List<HttpHeader>();
            hdrsHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
            hdrsHeaders.Add(new HttpHeader("uniquekey", sUniqueKey));

            string sUrlRetailLanding = "https://banking.barclaycard.de/services/flow/RetailLanding";

            string sResponseRetailLanding = HttpPost(sUrlRetailLanding, "text/plain;charset=UTF-8", "{}", "UTF-8", hdrsHeaders.ToArray());

            TraceLine(sResponseRetailLanding);

            return ScraperResult.Success;
        }

        /// <summary>
        /// Requests the statement list for the account, caches it for OnDownloadDocument, and turns
        /// each statement into a document descriptor with file type SPDF, a creation date and a
        /// title built from the statement date.
        /// </summary>
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = null;

            string sNumber = aAcct.OtherId;

            if (string.IsNullOrEmpty(sNumber) || sNumber.Length != 16 || !SepaUtil.IsNumeric(sNumber))
            {
                return ScraperResult.Failure;
            }

            JsonObject jsAccount = _GetAccount(m_jsAccountList, m_jsAccountsMaskedCardNumbers, sNumber);

            if (jsAccount == null)
            {
                jsAccount = _GetDefaultAccount(m_jsAccountList);
            }

            if (jsAccount == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_ErrorProductNotFound"));
            }

            JsonArray jsStatementList;

            // Always requested anew here; only OnDownloadDocument reads the cached list.
            ScraperResult aScraperResult = GetStatementsTransaction(jsAccount, m_sUniqueKey, out jsStatementList);

            if (aScraperResult != ScraperResult.Success)
            {
                return aScraperResult;
            }

            m_jsStatementList = jsStatementList;

            jsDocList = new JsonArray();

            foreach (JsonObject jsStatement in jsStatementList)
            {
                JsonObject jsDoc = new JsonObject();
                jsDoc["FileTp"] = "SPDF";
                string sDocumentID = jsStatement["DocumentID"].ValueAsString;
                string sMimeType = jsStatement["MimeType"].ValueAsString;
                // The statement date is parsed with its offset dropped, and CreDt is written from
                // it so OnDownloadDocument can parse it back and find the same statement.
                DateTime dtStatementDate = _GetDateTime((string)jsStatement["StatementDate"]);
                jsDoc["CreDt"] = JsonDate.ToDateString(dtStatementDate);
                // The title is the two-digit day, the full month name and the four-digit year as
                // formatted by the current culture; a statement on the 5th of a month gets a title
                // starting with "05".
                jsDoc["FileTtl"] = string.Format("{0} {1} {2}", dtStatementDate.ToString("dd"), dtStatementDate.ToString("MMMM"), dtStatementDate.ToString("yyyy"));
                jsDocList.Add(jsDoc);
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Downloads one statement PDF: finds the account like the other download methods, locates
        /// the statement by CreDt in the cached or freshly requested statement list, and posts a
        /// query with the export options and session key, returning the reply bytes.
        /// </summary>
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;

            string sNumber = aAcct.OtherId;

            if (string.IsNullOrEmpty(sNumber) || sNumber.Length != 16 || !SepaUtil.IsNumeric(sNumber))
            {
                return ScraperResult.Failure;
            }

            JsonObject jsAccount = _GetAccount(m_jsAccountList, m_jsAccountsMaskedCardNumbers, sNumber);

            if (jsAccount == null)
            {
                jsAccount = _GetDefaultAccount(m_jsAccountList);
            }

            if (jsAccount == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_ErrorProductNotFound"));
            }

            // CreDt is expected to be the value written by OnDownloadDocumentList; only its
            // calendar date is used to find the statement.
            DateTime dtStatementDate = JsonDate.Parse((string)jsDoc["CreDt"]);

            // The list is requested only when no earlier call or saved session provided one, and
            // is then cached for later documents.
            if (m_jsStatementList == null)
            {
                JsonArray jsStatementList;

                ScraperResult aScraperResult = GetStatementsTransaction(jsAccount, m_sUniqueKey, out jsStatementList);

                if (aScraperResult != ScraperResult.Success)
                {
                    return aScraperResult;
                }

                m_jsStatementList = jsStatementList;
            }

            // The first statement on the same calendar day is used; when none matches a plain
            // Failure is returned.
            JsonObject jsStatement = _GetStatement(m_jsStatementList, dtStatementDate);

            if (jsStatement == null)
            {
                return new ScraperResult(ScraperResultCode.Failure);
            }

            UrlQueryParams urlQueryParams = new UrlQueryParams();
            urlQueryParams.Add("fileName", "Statement.pdf");
            urlQueryParams.Add("receivers", "");
            // The options parameter carries the export request JSON with the account and the
            // statement's document fields.
            urlQueryParams.Add("options", _GetDownloadStatementOptionsPost(jsAccount, jsStatement).ToString());
            urlQueryParams.Add("UniqueKey", m_sUniqueKey);
            urlQueryParams.Add("pcid", "");

            string sUrlDownloadStatement = "https://banking.barclaycard.de/call/flow/GetStatementsTransaction/DownloadStatement";

            // The bytes are returned as received and the method reports Success.
            vbPDF = HttpPostQueryRaw(sUrlDownloadStatement, urlQueryParams);

            return ScraperResult.Success;
        }

        /// <summary>
        /// Posts the logout flow with the session key only when the base state says the session is
        /// logged in; the reply is traced.
        /// </summary>
        public override void OnLogout()
        {
            if (State == ScraperSessionState.LoggedIn)
            {
                List<HttpHeader> hdrsHeaders = new List<HttpHeader>();
                hdrsHeaders.Add(new HttpHeader("Accept", "application/json, text/plain, */*"));
                hdrsHeaders.Add(new HttpHeader("uniquekey", m_sUniqueKey));

                string sUrlLogoutTransaction = "https://banking.barclaycard.de/services/flow/LogoutTransaction";

                string sResponseLogoutTransaction = HttpPost(sUrlLogoutTransaction, "text/plain;charset=UTF-8", "{}", "UTF-8", hdrsHeaders.ToArray());

                TraceLine(sResponseLogoutTransaction);
            }
        }
        #endregion

        #region Private Instance Methods

        /// <summary>
        /// Copies customer fields into the base user properties: FullName to UserName, UserName to
        /// UserIdentification, and one-element arrays for Email and MobilPhoneNumber; each field
        /// missing from the JSON, or all of them when jsCustomer is null, is set to null.
        /// </summary>
        private void SetUserDetails(JsonObject jsCustomer)
        {
            string sUserName = null;
            string sUserIdentification = null;
            string[] asEMailAddresses = null;
            string[] asPhoneNumbers = null;
            string[] asAddresses = null;

            if (jsCustomer != null)
            {
                if (jsCustomer.HasOwnProperty("FullName"))
                {
                    sUserName = jsCustomer["FullName"].ValueAsString;
                }

                if (jsCustomer.HasOwnProperty("UserName"))
                {
                    sUserIdentification = jsCustomer["UserName"].ValueAsString;
                }

                if (jsCustomer.HasOwnProperty("Email"))
                {
                    string sEmail = jsCustomer["Email"].ValueAsString;
                    asEMailAddresses = new string[] { sEmail };
                }

                if (jsCustomer.HasOwnProperty("MobilPhoneNumber"))
                {
                    string sPhone = jsCustomer["MobilPhoneNumber"].ValueAsString;
                    asPhoneNumbers = new string[] { sPhone };
                }

                // Addresses that format to nothing are left out, so the array can be shorter than
                // CustomerAddresses or empty.
                if (jsCustomer.HasOwnProperty("CustomerAddresses"))
                {
                    List<string> liAddresses = new List<string>();
                    JsonArray jsCustomerAddresses = jsCustomer["CustomerAddresses"] as JsonArray;

                    foreach (JsonObject jsCustomerAddress in jsCustomerAddresses)
                    {
                        string sAddress = _GetCustomerAddress(jsCustomerAddress);

                        if (sAddress != null)
                        {
                            liAddresses.Add(sAddress);
                        }
                    }

                    asAddresses = liAddresses.ToArray();
                }
            }

            UserName = sUserName;
            UserIdentification = sUserIdentification;
            UserEMailAddresses = asEMailAddresses;
            UserPhoneNumbers = asPhoneNumbers;
            UserAddresses = asAddresses;
        }
        #endregion

        #region Private Static Methods

        /// <summary>
        /// A null list gives null; otherwise the result has one SepaAccount per list entry in list
        /// order, since _GetSepaAccount returns null only for a null entry.
        /// </summary>
        private static SepaAccount[] _GetSepaAccounts(JsonArray jsAccountList)
        {
            SepaAccount[] vAccts = null;

            if (jsAccountList != null)
            {
                List<SepaAccount> liSepaAccounts = new List<SepaAccount>();

                foreach (JsonObject jAccount in jsAccountList)
                {
                    SepaAccount aSepaAccount = _GetSepaAccount(jAccount);

                    if (aSepaAccount != null)
                    {
                        liSepaAccounts.Add(aSepaAccount);
                    }
                }

                vAccts = liSepaAccounts.ToArray();
            }

            return vAccts;
        }

        /// <summary>
        /// Statement filtering uses PostingDate, the same value that becomes the entry's
        /// BookingDate.
        /// </summary>
        private static DateTime _GetTransactionBookingDate(JsonObject jsTransaction)
        {
            return _GetDateTime((string)jsTransaction["PostingDate"]);
        }

        /// <summary>
        /// Maps one transaction to a statement entry: the amount is negated unless
        /// TransactionNature is exactly Credit, the status is Pending only for TransactionType
        /// Pending, the value, booking and transaction dates are parsed with offsets dropped, and
        /// Description becomes remittance text.
        /// </summary>
        private static SepaStatementEntry _GetSepaStatementEntry(JsonObject jsTransaction)
        {
            string sDescription = (string)jsTransaction["Description"];
            string sTransactionDate = (string)jsTransaction["TransactionDate"];
            string sValueDate = (string)jsTransaction["ValueDate"];
            string sPostingDate = (string)jsTransaction["PostingDate"];
            string sTransactionNature = (string)jsTransaction["TransactionNature"];
            string sTransactionType = (string)jsTransaction["TransactionType"];

            bool bDebitFlag = true;

            // Case-sensitive: a nature of "credit" or a missing nature counts as a debit. Example:
            // Value 25.50 with nature Debit becomes -25.50, with nature Credit it stays 25.50.
            if (string.Equals(sTransactionNature, "Credit"))
            {
                bDebitFlag = false;
            }

            SepaAmount aSepaAmount = _GetSepaAmount(jsTransaction["LocalCurrencyAmount"] as JsonObject, true, bDebitFlag);

            SepaTransactionDetails txDetails = new SepaTransactionDetails();

            SepaStatementEntry aSepaStatementEntry = SepaStatementEntry.CreateEntry(txDetails);

            DateTime tValueDate = _GetDateTime(sValueDate);

            aSepaStatementEntry.ValueDate = tValueDate;

            DateTime tPostingDate = _GetDateTime(sPostingDate);

            aSepaStatementEntry.BookingDate = tPostingDate;

            aSepaStatementEntry.Amount.SetValue(aSepaAmount.Value);

            aSepaStatementEntry.Amount.Currency = aSepaAmount.Currency;

            // Any type other than exactly Pending, including a missing one, gives a booked entry.
            if (string.Equals(sTransactionType, "Pending"))
            {
                aSepaStatementEntry.StatusCode = SepaStatementEntryStatus.Pending;
            }
            else
            {
                aSepaStatementEntry.StatusCode = SepaStatementEntryStatus.Booked;
            }

            DateTime tTransactionDate = _GetDateTime(sTransactionDate);

            txDetails.TransactionDateTime = tTransactionDate;

            string sRemittanceInformation = sDescription;

            // The description is cut to at most 140 characters by ScraperUtil.Trim before it is
            // used as remittance information.
            txDetails.RemittanceInformation = ScraperUtil.Trim(sRemittanceInformation, 140);

            return aSepaStatementEntry;
        }

        private static JsonObject _GetAccount(JsonArray jsAccountList, SepaIBAN aSepaIBAN, string sOtherId)
        {
            string sIBAN = null;

            sIBAN = aSepaIBAN.IBAN;

            if (sIBAN == null && sOtherId == null)
            {
                return null;
            }

            if (jsAccountList != null)
            {
                foreach (JsonObject jsAccount in jsAccountList)
                {
                    string jsAccountIBAN = (string)jsAccount["IBAN"];
                    string jsAccountNumber = (string)jsAccount["Number"];

                    bool bEquals = true;

                    if (sIBAN != null && jsAccountIBAN != sIBAN)
                    {
                        bEquals = false;
                    }

                    if (sOtherId != null && jsAccountNumber != sOtherId)
                    {
                        bEquals = false;
                    }

                    if (bEquals)
                    {
                        return jsAccount;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Turns a raw reply into a failure or null: null when _IsValidResponse accepts it,
        /// otherwise a ScraperFailure carrying the server message if one was extracted, else the
        /// generic field-not-found text.
        /// </summary>
        private ScraperResult GetFailureResultIfAny(string sResponse)
        {
            string sError;

            // ContentType is the session's content type property, passed so that JSON replies skip
            // the scan for an embedded error block.
            if (_IsValidResponse(sResponse, ContentType, out sError))
            {
                return null;
            }

            ScraperResult aFailure;

            if (!string.IsNullOrWhiteSpace(sError))
            {
                aFailure = new ScraperResult(ScraperResultCode.ScraperFailure, sError);
            }
            else
            {
                aFailure = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
            }

            return aFailure;
        }

        /// <summary>
        /// Returns false for an empty reply, or when a non-JSON page embeds a last-result object
        /// whose Error has both Code and DisplayMessage; every other case, including an exception
        /// while parsing, counts as valid.
        /// </summary>
        private static bool _IsValidResponse(string sResponse, string sContetType, out string sErrorMessage)
        {
            sErrorMessage = null;

            try
            {
                if (string.IsNullOrWhiteSpace(sResponse))
                {
                    return false;
                }

                if (IsJsonMime(sContetType))
                {
                    return true;
                }

                // In non-JSON pages the server state is embedded as script text, and this key
                // marks where the last-result object begins.
                int nErrorKeyIndex = sResponse.IndexOf("VeriBranch.Config.LastResult");

                if (nErrorKeyIndex == -1)
                {
                    return true;
                }

                int nStartErrorIndex = sResponse.IndexOf("{", nErrorKeyIndex);

                if (nStartErrorIndex == -1)
                {
                    return true;
                }

                // The substring taken below runs from the first brace after the key up to, but not
                // including, the first "');" after the key.
                string sJs = "');";
                int nEndErrorIndex = sResponse.IndexOf(sJs, nErrorKeyIndex);

                if (nEndErrorIndex == -1)
                {
                    return true;
                }

                // An end marker found at or before the brace would give an empty or negative
                // length, so the reply is accepted instead.
                if (nEndErrorIndex <= nStartErrorIndex)
                {
                    return true;
                }

                JsonObject jsLastResult = JsonObject.Parse(sResponse.Substring(nStartErrorIndex, nEndErrorIndex - nStartErrorIndex));

                if (!jsLastResult.HasOwnProperty("Error"))
                {
                    return true;
                }

                JsonObject jsError = jsLastResult["Error"] as JsonObject;

                if (!jsError.HasOwnProperty("Code"))
                {
                    return true;
                }

                string sCode = jsError["Code"].ValueAsString;

                if (!jsError.HasOwnProperty("DisplayMessage"))
                {
                    return true;
                }

                string sDisplayMessage = jsError["DisplayMessage"].ValueAsString;

                // Tabs and line breaks are removed so the message stays on one line; for example
                // "A\tB" becomes "AB".
                string sReplacedSDisplayMessage = Regex.Replace(sDisplayMessage, @"\t|\n|\r", "");

                sErrorMessage = "Nachricht von Barclaycard: [" + sCode + "] [" + sReplacedSDisplayMessage + "]";

                return false;
            }
            catch (Exception)
            {
                // Any exception while locating or parsing the embedded object makes the reply
                // count as valid.
                return true;
            }
        }

        /// <summary>
        /// Fallback used by the download methods when the card number matches no account: only a
        /// list with exactly one entry yields an account; zero or several entries yield null.
        /// </summary>
        private static JsonObject _GetDefaultAccount(JsonArray jsAccountList)
        {
            if (jsAccountList != null && jsAccountList.Count == 1)
            {
                return jsAccountList[0] as JsonObject;
            }
     
            return null;
        }

        /// <summary>
        /// Decides by its Config.Url whether an initial-call entry is the statement list call; a
        /// missing Config or Url also sets a failure, which makes _GetStatementList stop scanning.
        /// </summary>
        private static bool _IsGetStatementsTransactionResponse(JsonObject jsResponse, out ScraperResult aErrorResult)
        {
            aErrorResult = null;

            JsonObject jsConfig = _GetJsonObjectByName(jsResponse, "Config");

            if (jsConfig == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return false;
            }

            if (!jsConfig.HasOwnProperty("Url"))
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return false;
            }

            // string.Contains is an ordinal, case-sensitive substring test, so the Url must
            // contain the name with exactly this casing.
            if (!jsConfig["Url"].ValueAsString.Contains("GetAccountStatementList"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same test as above for the account list call, which _GetAccountList uses to pick its
        /// entry.
        /// </summary>
        private static bool _IsGetAccountListResponse(JsonObject jsResponse, out ScraperResult aErrorResult)
        {
            aErrorResult = null;

            JsonObject jsConfig = _GetJsonObjectByName(jsResponse, "Config");

            if (jsConfig == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return false;
            }

            if (!jsConfig.HasOwnProperty("Url"))
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return false;
            }

            if (!jsConfig["Url"].ValueAsString.Contains("GetAccountList"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads Result.IsSuccess: no Result means no error and gives null; a Result without
        /// IsSuccess, or a failed Result whose Error lacks Code or DisplayMessage, gives the
        /// generic failure; a failed Result with both gives a message with code and display text in
        /// brackets.
        /// </summary>
        private static ScraperResult _GetErrorIfAny(JsonObject jsResponse)
        {
            JsonObject jsResult = _GetJsonObjectByName(jsResponse, "Result");

            if (jsResult == null)
            {
                return null;
            }

            if (!jsResult.HasOwnProperty("IsSuccess"))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
            }

            if (!jsResult["IsSuccess"].ValueAsBoolean)
            {
                JsonObject jsError = _GetJsonObjectByName(jsResult, "Error");

                if (jsError == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                if (!jsError.HasOwnProperty("Code"))
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                string sCode = jsError["Code"].ValueAsString;

                if (!jsError.HasOwnProperty("DisplayMessage"))
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                string sDisplayMessage = jsError["DisplayMessage"].ValueAsString;

                // Unlike _IsValidResponse, line breaks in the display text are kept here.
                string sReplacedSDisplayMessage = "Nachricht von Barclaycard: [" + sCode + "] [" + sDisplayMessage + "]";

                return new ScraperResult(ScraperResultCode.ScraperFailure, sReplacedSDisplayMessage);
            }

            return null;
        }

        private static bool _IsSuccess(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Result"))
            {
                return false;
            }

            JsonObject jsResult = (JsonObject)jsResponse["Result"];

            if (!jsResult.HasOwnProperty("IsSuccess"))
            {
                return false;
            }

            if (!jsResult["IsSuccess"].ValueAsBoolean)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when Item or Item.OTPRequired is missing; otherwise it returns true
        /// and hands over the flag through the out parameter.
        /// </summary>
        private static bool _IsOTPRequired(JsonObject jsResponse, out bool bOTPRequired)
        {
            bOTPRequired = false;

            if (!jsResponse.HasOwnProperty("Item"))
            {
                return false;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("OTPRequired"))
            {
                return false;
            }

            bOTPRequired = jsItem["OTPRequired"].ValueAsBoolean;

            return true;
        }

        /// <summary>
        /// Appends each element of jsElements to jsDst by reference; nothing happens for a null or
        /// empty source, and a null destination throws only when there is something to add.
        /// </summary>
        private static void _AddAll(JsonArray jsDst, JsonArray jsElements)
        {
            if (jsElements != null && jsElements.Count > 0)
            {
                if (jsDst == null)
                {
                    throw new ArgumentNullException();
                }

                foreach (JsonObject jsTransaction in jsElements)
                {
                    jsDst.Add(jsTransaction);
                }
            }
        }

        /// <summary>
        /// Returns the raw HasMore value, or null when Item or HasMore is absent; GetTransactions
        /// reads it as a boolean to decide whether to request another page.
        /// </summary>
        private static JsonValue _GetHasMore(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("HasMore"))
            {
                return null;
            }

            JsonValue jsValue = jsItem["HasMore"];

            return jsValue;
        }

        /// <summary>
        /// Transactions of one page from Item.Transactions; null when either level is missing or
        /// the value is not an array.
        /// </summary>
        private static JsonArray _GetTransactions(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("Transactions"))
            {
                return null;
            }

            JsonArray jsTransactions = jsItem["Transactions"] as JsonArray;

            return jsTransactions;
        }

        /// <summary>
        /// Collects the distinct MaskedCardNumber values in first-seen order; for each new number
        /// whose first transaction has CardHoldersName, the pair is reported to AddCardDetails, so
        /// a holder name on a later transaction with the same number is not reported.
        /// </summary>
        private JsonArray _GetMaskedCardNumbers(JsonArray jsTransactions)
        {
            List<string> liMaskedCardNumbers = new List<string>();
            JsonArray jsMaskedCardNumbers = new JsonArray();

            foreach (JsonObject jsTransaction in jsTransactions)
            {
                if (!jsTransaction.HasOwnProperty("MaskedCardNumber"))
                {
                    continue;
                }

                string sMaskedCardNumber = jsTransaction["MaskedCardNumber"].ValueAsString;

                // The list does the duplicate check and the JSON array mirrors it as the stored
                // result; numbers A, B, A yield [A, B].
                if (!liMaskedCardNumbers.Contains(sMaskedCardNumber))
                {
                    liMaskedCardNumbers.Add(sMaskedCardNumber);
                    jsMaskedCardNumbers.Add(sMaskedCardNumber);

                    if (jsTransaction.HasOwnProperty("CardHoldersName"))
                    {
                        string sName = jsTransaction["CardHoldersName"].ValueAsString;

                        AddCardDetails(sName, sMaskedCardNumber);
                    }
                }
            }

            return jsMaskedCardNumbers;
        }

        /// <summary>
        /// Reads Item.Response.NextFlowItemType from the first-level reply; null when any level is
        /// missing.
        /// </summary>
        private static string _GetNextFlowItemType(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("Response"))
            {
                return null;
            }

            JsonObject jsResponseItem = jsItem["Response"] as JsonObject;

            if (!jsResponseItem.HasOwnProperty("NextFlowItemType"))
            {
                return null;
            }

            string NextFlowItemType = jsResponseItem["NextFlowItemType"].ValueAsString;

            return NextFlowItemType;
        }

        private static string _GetErrorMessage(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("StepConfig"))
            {
                return null;
            }

            JsonObject jsStepConfig = jsItem["StepConfig"] as JsonObject;

            if (!jsStepConfig.HasOwnProperty("ValidationConfig"))
            {
                return null;
            }

            JsonObject jsValidationConfig = jsStepConfig["ValidationConfig"] as JsonObject;

            if (!jsValidationConfig.HasOwnProperty("ControlList"))
            {
                return null;
            }

            JsonArray jsControlList = jsValidationConfig["ControlList"] as JsonArray;

            if (jsControlList == null || jsControlList.Count == 0)
            {
                return null;
            }

            JsonArray jsValidatorList = (jsControlList[0] as JsonObject)["ValidatorList"] as JsonArray;

            if (jsValidatorList == null || jsValidatorList.Count == 0)
            {
                return null;
            }

            JsonObject jsValidator = jsValidatorList[0] as JsonObject;

            if (!jsValidator.HasOwnProperty("ErrorMessage"))
            {
                return null;
            }

            string sErrorMessage = jsValidator["ErrorMessage"].ValueAsString;

            return sErrorMessage;
        }

        /// <summary>
        /// Reads Item.Request.UserName from the first-level reply, the user name as echoed by the
        /// server for the AfterLogin body.
        /// </summary>
        private static string _GetUserName(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("Request"))
            {
                return null;
            }

            JsonObject jsRequest = jsItem["Request"] as JsonObject;

            if (!jsRequest.HasOwnProperty("UserName"))
            {
                return null;
            }

            string UserName = jsRequest["UserName"].ValueAsString;

            return UserName;
        }

        /// <summary>
        /// Reads Item.Request.Password as an object, which is passed unchanged into the AfterLogin
        /// body.
        /// </summary>
        private static JsonObject _GetPassword(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("Request"))
            {
                return null;
            }

            JsonObject jsRequest = jsItem["Request"] as JsonObject;

            if (!jsRequest.HasOwnProperty("Password"))
            {
                return null;
            }

            JsonObject jsPassword = jsRequest["Password"] as JsonObject;

            return jsPassword;
        }

        /// <summary>
        /// Joins AddressLine1, Postal, City and County into one line; "Street 1", "12345", "Town"
        /// and "Region" give "Street 1, 12345 Town, Region", and an address with all four blank
        /// gives null.
        /// </summary>
        private static string _GetCustomerAddress(JsonObject jsCustomerAddress)
        {
            string sAddressLine1 = null;
            string sCity = null;
            string sCounty = null;
            string sPostal = null;

            if (jsCustomerAddress.HasOwnProperty("AddressLine1"))
            {
                sAddressLine1 = jsCustomerAddress["AddressLine1"].ValueAsString;
            }

            if (jsCustomerAddress.HasOwnProperty("City"))
            {
                sCity = jsCustomerAddress["City"].ValueAsString;
            }

            if (jsCustomerAddress.HasOwnProperty("County"))
            {
                sCounty = jsCustomerAddress["County"].ValueAsString;
            }

            if (jsCustomerAddress.HasOwnProperty("Postal"))
            {
                sPostal = jsCustomerAddress["Postal"].ValueAsString;
            }

            string sCustomerAddress = null;

            StringBuilder sbCustomerAddress = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(sAddressLine1))
            {
                sbCustomerAddress.Append(sAddressLine1);
            }

            // Each separator is added whenever something has already been written, so it depends
            // on the parts before it, not on whether the next part exists.
            if (sbCustomerAddress.Length > 0)
            {
                sbCustomerAddress.Append(", ");
            }

            if (!string.IsNullOrWhiteSpace(sPostal))
            {
                sbCustomerAddress.Append(sPostal);
            }

            if (sbCustomerAddress.Length > 0)
            {
                sbCustomerAddress.Append(" ");
            }

            if (!string.IsNullOrWhiteSpace(sCity))
            {
                sbCustomerAddress.Append(sCity);
            }

            if (sbCustomerAddress.Length > 0)
            {
                sbCustomerAddress.Append(", ");
            }

            if (!string.IsNullOrWhiteSpace(sCounty))
            {
                sbCustomerAddress.Append(sCounty);
            }

            if (sbCustomerAddress.Length > 0)
            {
                sCustomerAddress = sbCustomerAddress.ToString();
            }

            return sCustomerAddress;
        }

        /// <summary>
        /// Reads Item.Response.Customer from the first-level reply; null when any level is missing.
        /// </summary>
        private static JsonObject _GetCustomer(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("Response"))
            {
                return null;
            }

            JsonObject jsResponseItem = jsItem["Response"] as JsonObject;

            if (!jsResponseItem.HasOwnProperty("Customer"))
            {
                return null;
            }

            JsonObject jsCustomer = jsResponseItem["Customer"] as JsonObject;

            return jsCustomer;
        }

        /// <summary>
        /// Reads a named amount object of the account, such as OTBBalance, without sign handling;
        /// null when the property is absent or lacks Value or Currency.Code.
        /// </summary>
        private static SepaAmount _GetSepaAmount(JsonObject jsAccount, string sName)
        {
            SepaAmount aSepaAmount = null;

            if (jsAccount.HasOwnProperty(sName))
            {
                aSepaAmount = _GetSepaAmount(jsAccount[sName] as JsonObject, false, false);
            }

            return aSepaAmount;
        }

        /// <summary>
        /// Reads Item.Response.UniqueKey, the session key used by every later call.
        /// </summary>
        private static string _GetUniqueKey(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("Response"))
            {
                return null;
            }

            JsonObject jsResponseItem = jsItem["Response"] as JsonObject;

            if (!jsResponseItem.HasOwnProperty("UniqueKey"))
            {
                return null;
            }

            string sUniqueKey = jsResponseItem["UniqueKey"].ValueAsString;

            return sUniqueKey;
        }

        /// <summary>
        /// Reads Item.Reference from the SendOTP reply; null when either level is missing.
        /// </summary>
        private static string _GetReference(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("Reference"))
            {
                return null;
            }

            string sReference = jsItem["Reference"].ValueAsString;

            return sReference;
        }

        /// <summary>
        /// Looks up the cached transaction array by the account's Number; null when either argument
        /// is null, the account has no Number, or nothing was cached under it.
        /// </summary>
        private static JsonArray _GetTransactions(JsonObject jsAccountsTransactions, JsonObject jsAccount)
        {
            if (jsAccountsTransactions == null || jsAccount == null)
            {
                return null;
            }

            if (jsAccount.HasOwnProperty("Number"))
            {
                string sNumber = jsAccount["Number"].ValueAsString;

                if (jsAccountsTransactions.HasOwnProperty(sNumber))
                {
                    return jsAccountsTransactions[sNumber] as JsonArray;
                }
            }

            return null;
        }

        /// <summary>
        /// First account whose Number equals sNumber exactly; used to find the pending account by
        /// number.
        /// </summary>
        private static JsonObject _GetAccount(JsonArray jsAccountList, string sNumber)
        {
            if (jsAccountList == null || jsAccountList.Count == 0 || sNumber == null)
            {
                return null;
            }

            foreach (JsonObject jsStaticJsonCustomer in jsAccountList)
            {
                if (jsStaticJsonCustomer.HasOwnProperty("Number") && jsStaticJsonCustomer["Number"].ValueAsString == sNumber)
                {
                    return jsStaticJsonCustomer;
                }
            }

            return null;
        }

        /// <summary>
        /// First account for which any of its collected masked card numbers matches sCardNumber;
        /// null when the list is empty or no masked numbers were ever collected.
        /// </summary>
        private static JsonObject _GetAccount(JsonArray jsAccountList, JsonObject jsAccountsMaskedCardNumbers, string sCardNumber)
        {
            if (jsAccountList == null || jsAccountList.Count == 0 || jsAccountsMaskedCardNumbers == null)
            {
                return null;
            }

            foreach (JsonObject jsAccount in jsAccountList)
            {
                if (_IsCardInAccount(jsAccount, jsAccountsMaskedCardNumbers, sCardNumber))
                {
                    return jsAccount;
                }
            }

            return null;
        }

        /// <summary>
        /// False when the account has no Number or no masked numbers were collected under it.
        /// </summary>
        private static bool _IsCardInAccount(JsonObject jsAccount, JsonObject jsAccountsMaskedCardNumbers, string sCardNumber)
        {
            if (jsAccount.HasOwnProperty("Number"))
            {
                string sAccountNumber = jsAccount["Number"].ValueAsString;

                if (jsAccountsMaskedCardNumbers.HasOwnProperty(sAccountNumber))
                {
                    foreach (JsonValue maskedCardNumber in jsAccountsMaskedCardNumbers[sAccountNumber] as JsonArray)
                    {
                        if (_IsCardEquals(sCardNumber, maskedCardNumber.ValueAsString))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compares position by position, with '*' in the masked number matching any character, and
        /// requires equal length. Example: "12**" matches "1234" and "1299" but not "1334" or
        /// "123".
        /// </summary>
        private static bool _IsCardEquals(string sCardNumber, string sMaskedCardNumber)
        {
            if (sCardNumber == null || sMaskedCardNumber == null || sCardNumber.Length != sMaskedCardNumber.Length)
            {
                return false;
            }

            for (int i = 0; i < sCardNumber.Length; i++)
            {
                if (sMaskedCardNumber[i] != '*' && sCardNumber[i] != sMaskedCardNumber[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the account list in the landing reply: scans Item.InitialCallResponses in order
        /// for the first entry whose Config.Url contains GetAccountList, then follows
        /// Response.Item.AccountListResponse.AccountList; any missing level sets a field-not-found
        /// failure and returns null.
        /// </summary>
        private static JsonArray _GetAccountList(JsonObject jsResponse, out ScraperResult aErrorResult)
        {
            aErrorResult = null;

            JsonArray jsInitialCallResponses = _GetInitialCallResponses(jsResponse);

            if (jsInitialCallResponses == null || jsInitialCallResponses.Count == 0)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            JsonObject[] jsInitialCallResponseObjects = jsInitialCallResponses.ToArray<JsonObject>();

            JsonObject jsConfig = null;

            foreach (JsonObject jsInitialCallResponse in jsInitialCallResponseObjects)
            {
                // An entry without Config or Url stops the scan with a failure, even if a later
                // entry would have matched.
                bool result = _IsGetAccountListResponse(jsInitialCallResponse, out aErrorResult);

                if (aErrorResult != null)
                {
                    return null;
                }

                if (result)
                {
                    jsConfig = jsInitialCallResponse;
                    break;
                }
            }

            if (jsConfig == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            JsonObject jsResponseObject = _GetJsonObjectByName(jsConfig, "Response");

            if (jsResponseObject == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            JsonObject jsItem = _GetJsonObjectByName(jsResponseObject, "Item");

            if (jsItem == null)
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            if (!jsItem.HasOwnProperty("AccountListResponse"))
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            JsonObject jsAccountListResponse = jsItem["AccountListResponse"] as JsonObject;
            if (!jsAccountListResponse.HasOwnProperty("AccountList"))
            {
                aErrorResult = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            return jsAccountListResponse["AccountList"] as JsonArray;
        }

        /// <summary>
        /// Same scan as _GetAccountList but for the statement list call, returning its
        /// Response.Item as an array.
        /// </summary>
        private static JsonArray _GetStatementList(JsonObject jsResponse, out ScraperResult aError)
        {
            aError = null;

            JsonArray jsInitialCallResponses = _GetInitialCallResponses(jsResponse);

            if (jsInitialCallResponses == null || jsInitialCallResponses.Count == 0)
            {
                aError = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            JsonObject[] jsInitialCallResponseObjects = jsInitialCallResponses.ToArray<JsonObject>();

            JsonObject jsConfig = null;

            foreach (JsonObject jsInitialCallResponse in jsInitialCallResponseObjects)
            {
                ScraperResult aHasErrorResult;

                bool result = _IsGetStatementsTransactionResponse(jsInitialCallResponse, out aHasErrorResult);

                if (aHasErrorResult != null)
                {
                    aError = aHasErrorResult;
                    return null;
                }

                if (result)
                {
                    jsConfig = jsInitialCallResponse;
                    break;
                }
            }

            if (jsConfig == null)
            {
                aError = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            JsonObject jsResponseObject = _GetJsonObjectByName(jsConfig, "Response");

            if (jsResponseObject == null)
            {
                aError = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            if (!jsResponseObject.HasOwnProperty("Item"))
            {
                aError = new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                return null;
            }

            return jsResponseObject["Item"] as JsonArray;
        }

        /// <summary>
        /// Linear search by calendar date; when several statements share a day the first one in
        /// list order wins.
        /// </summary>
        private static JsonObject _GetStatement(JsonArray jsStatementList, DateTime tStatementDate)
        {
            JsonObject jsStatementObject = null;

            foreach (JsonObject jsStatement in jsStatementList)
            {
                if (_IsStatementDateEquals(jsStatement, tStatementDate))
                {
                    jsStatementObject = jsStatement;
                    break;
                }
            }

            return jsStatementObject;
        }

        /// <summary>
        /// Parses StatementDate with its offset dropped and compares date parts only, so the time
        /// of day is ignored.
        /// </summary>
        private static bool _IsStatementDateEquals(JsonObject jsStatement, DateTime tDate)
        {
            DateTime tStatementDate = DateTimeOffset.Parse((string)jsStatement["StatementDate"]).DateTime;

            if (tStatementDate.Date == tDate.Date)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a SepaAccount from the IBAN, AccountName and Number fields; the currency is fixed
        /// to EUR and the type code to CRDC whatever the account data says.
        /// </summary>
        private static SepaAccount _GetSepaAccount(JsonObject aBCAccount)
        {
            if (aBCAccount == null)
            {
                return null;
            }

            SepaAccount aSepaAccount = new SepaAccount
            {
                IBAN = new SepaIBAN((string)aBCAccount["IBAN"]),
                Currency = "EUR",
                Name = (string)aBCAccount["AccountName"],
                OtherId = (string)aBCAccount["Number"],
                TypeCode = "CRDC"
            };

            return aSepaAccount;
        }

        /// <summary>
        /// Reads Item.InitialCallResponses; null when either level is missing.
        /// </summary>
        private static JsonArray _GetInitialCallResponses(JsonObject jsResponse)
        {
            if (!jsResponse.HasOwnProperty("Item"))
            {
                return null;
            }

            JsonObject jsItem = (JsonObject)jsResponse["Item"];

            if (!jsItem.HasOwnProperty("InitialCallResponses"))
            {
                return null;
            }

            JsonArray jsInitialCallResponses = jsItem["InitialCallResponses"] as JsonArray;

            return jsInitialCallResponses;
        }

        /// <summary>
        /// Returns the named child only when it is an object; an absent or non-object value gives
        /// null.
        /// </summary>
        private static JsonObject _GetJsonObjectByName(JsonObject jsParent, string sName)
        {
            if (!jsParent.HasOwnProperty(sName))
            {
                return null;
            }

            return jsParent[sName] as JsonObject;
        }

        /// <summary>
        /// Checks the Result of each initial call: missing InitialCallResponses, or an entry
        /// without Response, gives the generic failure, the first failed call's error is returned,
        /// and an empty list passes.
        /// </summary>
        private static ScraperResult _GetErrorInInitialCallResponsesIfAny(JsonObject jsResponse)
        {
            JsonArray jsInitialCallResponses = _GetInitialCallResponses(jsResponse);

            if (jsInitialCallResponses == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
            }

            foreach (JsonObject jsInitialCallResponse in jsInitialCallResponses)
            {
                JsonObject jsInitialCallResponseItem = _GetJsonObjectByName(jsInitialCallResponse, "Response");

                if (jsInitialCallResponseItem == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBarclays_FieldNotFound"));
                }

                ScraperResult aErrorResult = _GetErrorIfAny(jsInitialCallResponseItem);

                if (aErrorResult != null)
                {
                    return aErrorResult;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the options JSON for the PDF download: exportRequest holds the account and a
        /// StatementDocument with the statement's DocumentID, MimeType and StatementDate, next to
        /// fixed layout and file name values.
        /// </summary>
        private static JsonObject _GetDownloadStatementOptionsPost(JsonObject jsAccount, JsonObject jsStatement)
        {
            string sDocumentID = jsStatement["DocumentID"].ValueAsString;
            string sMimeType = jsStatement["MimeType"].ValueAsString;
            string sStatementDate = jsStatement["StatementDate"].ValueAsString;

            JsonObject jsPayload = new JsonObject();

            JsonObject jsExportRequest = new JsonObject();
            jsPayload.SetIfNotEmpty("exportRequest", jsExportRequest);

            jsExportRequest.SetIfNotEmpty("Account", jsAccount);

            JsonObject jsStatementDocument = new JsonObject();
            jsExportRequest.SetIfNotEmpty("StatementDocument", jsStatementDocument);

            jsStatementDocument.SetIfNotEmpty("DocumentID", sDocumentID);
            jsStatementDocument.SetIfNotEmpty("MimeType", sMimeType);
            jsStatementDocument.SetIfNotEmpty("StatementDate", sStatementDate);
            jsStatementDocument.SetIfNotEmpty("$$hashKey", "object:668");

            jsPayload.SetIfNotEmpty("isLandscape", false);
            jsPayload.SetIfNotEmpty("fileName", "Statement.pdf");
            jsPayload.SetIfNotEmpty("uniqueID", 1569932381411);

            return jsPayload;
        }

        /// <summary>
        /// Body of the statements flow: fixed approval and case flags plus the account object.
        /// </summary>
        private static JsonObject _GetStatementsTransactionPost(JsonObject jsAccount)
        {
            JsonObject jsPayload = new JsonObject();
            jsPayload.SetIfNotEmpty("SelectedApprovalRule", 0);
            jsPayload.SetIfNotEmpty("SelectedApprovalSubRule", 0);
            jsPayload.SetIfNotEmpty("DisableNonStp", false);
            jsPayload.SetIfNotEmpty("IsSourceFutureDated", false);
            jsPayload.SetIfNotEmpty("OpenCaseAndExecuteTransaction", false);
            jsPayload.SetIfNotEmpty("OpenConditionalCase", false);
            jsPayload.SetIfNotEmpty("OpenCaseAndNotExecute", false);
            jsPayload.SetIfNotEmpty("Account", jsAccount);

            return jsPayload;
        }

        /// <summary>
        /// First-level login body: fixed flow flags plus the typed user name and password.
        /// </summary>
        private static JsonObject _FirstLevelPost(string sUserName, string sPassword)
        {
            JsonObject jsRequest = new JsonObject();
            jsRequest.SetIfNotEmpty("SkipAuthenticationItem", false);
            jsRequest.SetIfNotEmpty("IsNotLoginTransaction", false);
            jsRequest.SetIfNotEmpty("SelectedApprovalRule", 0);
            jsRequest.SetIfNotEmpty("SelectedApprovalSubRule", 0);
            jsRequest.SetIfNotEmpty("DisableNonStp", false);
            jsRequest.SetIfNotEmpty("IsSourceFutureDated", false);
            jsRequest.SetIfNotEmpty("OpenCaseAndExecuteTransaction", false);
            jsRequest.SetIfNotEmpty("OpenConditionalCase", false);
            jsRequest.SetIfNotEmpty("OpenCaseAndNotExecute", false);
            jsRequest.SetIfNotEmpty("IsCaptchaRequired", true);
            jsRequest.SetIfNotEmpty("DefineLater", false);
            jsRequest.SetIfNotEmpty("UserName", sUserName);
            jsRequest.SetIfNotEmpty("Password", sPassword);

            return jsRequest;
        }

        /// <summary>
        /// AfterLogin body: the same flags as the first-level body plus the server-echoed user name
        /// and password object and fixed fields for customer type and landing page.
        /// </summary>
        private static JsonObject _AfterLoginPost(string sUserName, JsonObject jsPassword)
        {
            JsonObject jsRequest = new JsonObject();
            jsRequest.SetIfNotEmpty("SkipAuthenticationItem", false);
            jsRequest.SetIfNotEmpty("IsNotLoginTransaction", false);
            jsRequest.SetIfNotEmpty("SelectedApprovalRule", 0);
            jsRequest.SetIfNotEmpty("SelectedApprovalSubRule", 0);
            jsRequest.SetIfNotEmpty("DisableNonStp", false);
            jsRequest.SetIfNotEmpty("IsSourceFutureDated", false);
            jsRequest.SetIfNotEmpty("OpenCaseAndExecuteTransaction", false);
            jsRequest.SetIfNotEmpty("OpenConditionalCase", false);
            jsRequest.SetIfNotEmpty("OpenCaseAndNotExecute", false);
            jsRequest.SetIfNotEmpty("IsCaptchaRequired", true);
            jsRequest.SetIfNotEmpty("DefineLater", false);
            jsRequest.SetIfNotEmpty("UserName", sUserName);
            jsRequest.SetIfNotEmpty("Password", jsPassword);
            jsRequest.SetIfNotEmpty("DiscardPasswordHashCheck", false);
            jsRequest.SetIfNotEmpty("CustomerType", "Retail");
            jsRequest.SetIfNotEmpty("UserID", 0);
            jsRequest.SetIfNotEmpty("NeedCaptcha", false);
            jsRequest.SetIfNotEmpty("LandingPage", "Dashboard");

            return jsRequest;
        }

        /// <summary>
        /// One page request: the account, the date range, page index with matching Take and Skip of
        /// 50 per page, ascending order, and the two-factor object only when one is given.
        /// </summary>
        private static JsonObject _GetTransactionsPost(JsonObject jsAccount, DateTime aStartDate, DateTime aEndDate, int nPageIndex, int nSkip, JsonObject jsTwoFactorAuthentication)
        {
            JsonObject jsPayload = new JsonObject();

            jsPayload.SetIfNotEmpty("SelectedApprovalRule", 0);
            jsPayload.SetIfNotEmpty("SelectedApprovalSubRule", 0);
            jsPayload.SetIfNotEmpty("DisableNonStp", false);
            jsPayload.SetIfNotEmpty("IsSourceFutureDated", false);
            jsPayload.SetIfNotEmpty("OpenCaseAndExecuteTransaction", false);
            jsPayload.SetIfNotEmpty("OpenConditionalCase", false);
            jsPayload.SetIfNotEmpty("OpenCaseAndNotExecute", false);
            jsPayload.SetIfNotEmpty("Account", jsAccount);

            jsPayload.SetIfNotEmpty("FetchAll", false);
            jsPayload.SetIfNotEmpty("HasFilters", false);
            jsPayload.SetIfNotEmpty("HasSorting", false);
            // DateTime.Today has kind Local, so the round-trip "o" format writes the local UTC
            // offset along with the date and time.
            jsPayload.SetIfNotEmpty("StartDate", aStartDate.ToString("o"));
            jsPayload.SetIfNotEmpty("EndDate", aEndDate.ToString("o"));

            jsPayload.SetIfNotEmpty("HasStartAmountValue", false);
            jsPayload.SetIfNotEmpty("HasEndAmountValue", false);
            jsPayload.SetIfNotEmpty("TransactionFlag", "All");
            jsPayload.SetIfNotEmpty("TransactionTypeIndicator", "All");
            jsPayload.SetIfNotEmpty("Status", "ALL");
            jsPayload.SetIfNotEmpty("OTPAlreadyChecked", false);

            jsPayload.SetIfNotEmpty("IsExporting", false);
            jsPayload.SetIfNotEmpty("hasOptionDetail", false);
            jsPayload.SetIfNotEmpty("CardNetwork", "Undefined");

            jsPayload.SetIfNotEmpty("PageSize", PAGE_SIZE);
            jsPayload.SetIfNotEmpty("PageIndex", nPageIndex);
            jsPayload.SetIfNotEmpty("SortingOrder", "Ascending");
            jsPayload.SetIfNotEmpty("IncludeTotalCount", false);
            jsPayload.SetIfNotEmpty("Take", PAGE_SIZE);
            jsPayload.SetIfNotEmpty("Skip", nSkip);

            jsPayload.SetIfNotEmpty("Currency", "EUR");
            jsPayload.SetIfNotEmpty("Description", "");
            if (jsTwoFactorAuthentication != null)
            {
                jsPayload.SetIfNotEmpty("TwoFactorAuthentication", jsTwoFactorAuthentication);
            }

            return jsPayload;
        }

        /// <summary>
        /// Wraps the user's challenge answer as a Password property, the shape sent as
        /// TwoFactorAuthentication.
        /// </summary>
        private static JsonObject _GetTwoFactorAuthentication(string sPassword)
        {
            JsonObject jsPayload = new JsonObject();
            jsPayload.SetIfNotEmpty("Password", sPassword);

            return jsPayload;
        }

        /// <summary>
        /// Parses a timestamp with offset and keeps its clock time while dropping the offset, so a
        /// value at 10:00 with +02:00 gives 10:00 of unspecified kind; a null or unparsable string
        /// throws.
        /// </summary>
        private static DateTime _GetDateTime(string sDateTimeOffset)
        {
            return DateTimeOffset.Parse(sDateTimeOffset).DateTime;
        }

        /// <summary>
        /// Converts an object with Value and Currency.Code into a SepaAmount; with
        /// bConsiderDebitFlag and bDebit both true the value is negated, and a missing object,
        /// Value, Currency or Code gives null.
        /// </summary>
        private static SepaAmount _GetSepaAmount(JsonObject jsBCAmount, bool bConsiderDebitFlag, bool bDebit)
        {
            if (jsBCAmount == null)
            {
                return null;
            }

            if (!jsBCAmount.HasOwnProperty("Value") || !jsBCAmount.HasOwnProperty("Currency"))
            {
                return null;
            }

            double dblValue = jsBCAmount["Value"].ValueAsNumber;

            if (bConsiderDebitFlag)
            {
                if (bDebit)
                {
                    dblValue = -1 * dblValue;
                }
            }

            JsonObject jsCurrency = jsBCAmount["Currency"] as JsonObject;

            if (!jsCurrency.HasOwnProperty("Code"))
            {
                return null;
            }

            SepaAmount aSepaAmount = new SepaAmount("Amt", true);
            // The JSON number arrives as a double and is converted to decimal for the amount.
            aSepaAmount.SetValue(Convert.ToDecimal(dblValue));
            aSepaAmount.Currency = jsCurrency["Code"].ValueAsString;

            return aSepaAmount;
        }

        /// <summary>
        /// Stamped with the local current time; the credit line amount and the included flag are
        /// set only when a credit line amount is given.
        /// </summary>
        private static SepaBalance _GetSepaBalance(SepaAmount aSepaAmount, SepaBalanceType nBalanceType, SepaAmount aCreditLineAmount, bool bCreditLineIncluded)
        {
            SepaBalance aSepaBalance = new SepaBalance(aSepaAmount.Value, aSepaAmount.Currency, DateTime.Now, nBalanceType);

            if (aCreditLineAmount != null)
            {
                aSepaBalance.CreditLineAmount.Amount = aCreditLineAmount.Amount;
                aSepaBalance.CreditLineAmount.Currency = aCreditLineAmount.Currency;
                aSepaBalance.CreditLineIncluded = bCreditLineIncluded;
            }

            return aSepaBalance;
        }

        /// <summary>
        /// Cutoff used by OnDownloadStatement: transactions posted before it pass the date filter
        /// regardless of the requested start date.
        /// </summary>
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // https://stackoverflow.com/questions/30699243/check-if-content-type-is-a-json-mime-type/47380878#47380878
        private static bool IsJsonMime(String mime)
        {
            // Case-insensitive: matches application/json or any type/subtype ending in +json,
            // optionally followed by parameters after a semicolon; "application/json;
            // charset=utf-8" and "application/vnd.api+json" match, "text/html" does not, and null
            // gives false.
            Regex jsonMime = new Regex("(?i)^(application/json|[^;/ \t]+/[^;/ \t]+[+]json)[ \t]*(;.*)?$");
            return mime != null && (jsonMime.IsMatch(mime) || mime.Equals("application/json-patch+json"));
        }
        #endregion
    }
}
