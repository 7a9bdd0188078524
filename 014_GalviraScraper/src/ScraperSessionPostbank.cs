/*
 * Logs into the bank's JSON banking API with a user ID and password, walks through a second-factor
 * step, and then reads accounts, balances and bookings into the Sepa model. OnLogin posts the
 * credentials, lists the TAN devices, may ask the user to pick one, then promotes the session and
 * requests a challenge that it keeps in m_sChallengeJson. OnContinueLogin answers or polls that
 * challenge, confirms the user and loads the accounts into m_vPBAccounts. OnDownloadBalances and
 * OnDownloadStatement look accounts up in that dictionary, so they need a finished login or OnLoad
 * first. OnSave and OnLoad carry the links and the account dictionary between sessions, with the
 * link strings stored Base64-encoded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Galvira.Crypto;
using Galvira.Json;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Builds on ScraperSession's HTTP helpers (HttpGet, HttpSendRequest, GetQueryData,
    /// ContentEncoding) and overrides its login, download, save and logout hooks. Login is split
    /// over several calls, and the later calls depend on fields that earlier calls filled in this
    /// same object.
    /// </summary>
    public class ScraperSessionPostbank : ScraperSession
    {
        // constants

        private const string API_URL = "https://bankapi-public.postbank.de/bankapi-public/prod/v1/";
        /// <summary>
        /// Every request builder below sends this same value twice, once as the api-key header and
        /// once as the device-signature header.
        /// </summary>
        private const string API_KEY = "API_KEY_PLACEHOLDER";

        /// <summary>
        /// Page requested at the end of every OnLogout, whether or not an API logout link is known.
        /// </summary>
        private const string LOGOUT_URL = "https://www.postbank.de/privatkunden/banking-logout.html";

        /// <summary>
        /// Used twice: as the query id when the user is asked to pick a TAN device, and as the
        /// credential field OnLogin reads on the next call, so the chosen list index comes back
        /// under this name.
        /// </summary>
        private const string TANMEDIASELECTIONINDEX = "VerificationMethod";
        /// <summary>
        /// These three are both the keys of the authorizations response that GetTanMethods reads
        /// device lists from and the values of "authorizationDevice.method" that choose the
        /// challenge type in OnLogin and the answer format in OnContinueLogin; all comparisons with
        /// them ignore case.
        /// </summary>
        private const string POSTBANK_TANMETHOD_MOBILETAN = "mobileTan";
        private const string POSTBANK_TANMETHOD_BESTSIGN = "bestSign";
        private const string POSTBANK_TANMETHOD_CHIPTAN = "chipTan";

// data

        private string m_sLogoutUrl;
        /// <summary>
        /// Cleared by OnLogin and OnLoad and carried through OnSave and OnLoad.
        /// </summary>
        private string m_sTransactionsLink;
        private string m_sOverviewLink;
        /// <summary>
        /// Self link of the login response; OnContinueLogin fetches it to check
        /// postbankidAuthenticated. OnSave does not write it, so it must come from an OnLogin call
        /// on this same object.
        /// </summary>
        private string m_sUserUrl;

        /// <summary>
        /// Last legitimation response, holding the chosen authorizationDevice and the self link
        /// that the answer is sent to. OnContinueLogin takes it and sets it to null at once.
        /// </summary>
        private JsonObject m_sChallengeJson; 
        /// <summary>
        /// Challenge result handed back to the caller at the end of OnLogin.
        /// </summary>
        private ScraperResult m_aChallengeTan = null;

        /// <summary>
        /// One account's data from the financial status call, kept in m_vPBAccounts under its IBAN
        /// or account number.
        /// </summary>
        private struct PBAccount
        {
            internal decimal sAmount; // if positive, then in credit,
                                      // if negative, then in overdraft
            internal string sCurrency;
            internal string sProductType; // if productType is "kreditkarte", then one account for
                                          // both accountNumber and creditcardnumber, use creditcardnumber
                                          // for all transactions
            internal string sLinkTransactions;
        }

        /// <summary>
        /// Keyed by IBAN, or by account number where the API gives no IBAN; Add throws on a
        /// repeated key. Filled by OnContinueLogin or rebuilt by OnLoad, and the download methods
        /// index it directly.
        /// </summary>
        private IDictionary<string, PBAccount> m_vPBAccounts;

        /// <summary>
        /// Device list from the last OnLogin. The index the user picks in the query refers to
        /// positions in this list, so the list must stay unchanged between the query and the next
        /// OnLogin call.
        /// </summary>
        private List<PBTanMethod> m_vTanSelection = new List<PBTanMethod>();

        /// <summary>
        /// Session promotion link from the login response. It is used after a device is chosen and
        /// is kept across the two OnLogin calls.
        /// </summary>
        private string m_sPromoteUrl;

        /// <summary>
        /// Link listing the TAN devices available for this user.
        /// </summary>
        private string m_sTanDeviceTypesUrl;

// methods

        public override void OnLoad(JsonObject js)
        {
            // Restores what OnSave wrote. The three links are cleared first, so a key missing from
            // js leaves its link null instead of keeping an older value, and each key that is
            // present is Base64-decoded to UTF-8 text.
            m_sLogoutUrl = null;
            m_sTransactionsLink = null;
            m_sOverviewLink = null;

            if (js.HasOwnProperty("m_sLogoutUrl"))
            {
                m_sLogoutUrl = Encoding.UTF8.GetString(System.Convert.FromBase64String((string) js["m_sLogoutUrl"]));
            }

            if (js.HasOwnProperty("m_sTransactionsLink"))
            {
                m_sTransactionsLink = Encoding.UTF8.GetString(System.Convert.FromBase64String((string)js["m_sTransactionsLink"]));
            }

            if (js.HasOwnProperty("m_sOverviewLink"))
            {
                m_sOverviewLink = Encoding.UTF8.GetString(System.Convert.FromBase64String((string)js["m_sOverviewLink"]));
            }

            // m_vPBAccounts is replaced only when the array exists; without the array the
            // dictionary keeps whatever it held before.
            var jsonaryAccts = js["m_vPBAccounts"] as JsonArray;
            if (jsonaryAccts != null)
            {
                m_vPBAccounts = new Dictionary<string, PBAccount>();

                foreach (JsonObject jsonIBAN in jsonaryAccts)
                {
                    var aIBAN = (string)jsonIBAN["IBAN"];
                    PBAccount aPBAccount;
                    // Amount was written by decimal.ToString, and decimal.Parse reads it back
                    // using the current culture, so the round trip needs save and load to run with
                    // the same culture settings.
                    aPBAccount.sAmount = decimal.Parse((string)jsonIBAN["Amount"]);
                    aPBAccount.sCurrency = (string)jsonIBAN["Currency"];
                    aPBAccount.sProductType = (string)jsonIBAN["ProductType"];
                    aPBAccount.sLinkTransactions = (string)jsonIBAN["LinkTransactions"];

                    // A repeated IBAN in the saved array makes Add throw.
                    m_vPBAccounts.Add(aIBAN, aPBAccount);
                }
            }
        }

        /// <summary>
        /// Mirror image of OnLoad: each non-null link is Base64-encoded, and the account dictionary
        /// becomes an array of objects with IBAN, Amount as text, Currency, ProductType and
        /// LinkTransactions. m_sUserUrl, m_sChallengeJson and the TAN list are not written.
        /// </summary>
        public override void OnSave(JsonObject js)
        {
            if (m_sLogoutUrl != null)
            {
                js["m_sLogoutUrl"] = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sLogoutUrl));
            }

            if (m_sTransactionsLink != null)
            {
                js["m_sTransactionsLink"] = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sTransactionsLink));
            }

            if (m_sOverviewLink != null)
            {
                js["m_sOverviewLink"] = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(m_sOverviewLink));
            }

            if (m_vPBAccounts != null)
            {
                var jsonaryAccts = new JsonArray();
            
                foreach (var aIBAN in m_vPBAccounts.Keys)
                {
                    var aPBAccount = m_vPBAccounts[aIBAN];
                    var jsonIBAN = new JsonObject();

                    jsonIBAN["IBAN"] = aIBAN;
                    // decimal.ToString follows the current culture, so 12.50 may come out as
                    // "12,50"; OnLoad parses it back under the same rules.
                    jsonIBAN["Amount"] = aPBAccount.sAmount.ToString();
                    jsonIBAN["Currency"] = aPBAccount.sCurrency;
                    jsonIBAN["ProductType"] = aPBAccount.sProductType;
                    jsonIBAN["LinkTransactions"] = aPBAccount.sLinkTransactions;

                    jsonaryAccts.Add(jsonIBAN);
                }

                js["m_vPBAccounts"] = jsonaryAccts;
            }
        }

        /// <summary>
        /// Runs in one of two modes. Without a VerificationMethod value it posts the credentials
        /// and reads the device list; if there is more than one device it stops and returns a
        /// query. The caller then calls again with the chosen index, which skips the password post
        /// and goes straight to promotion with the device taken from m_vTanSelection. With exactly
        /// one device it continues at once, and in every case that gets through it returns a
        /// challenge for OnContinueLogin.
        /// </summary>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        { 
            // Every call, the second one after the device query included, starts with a fresh,
            // empty account dictionary for OnContinueLogin to fill.
            m_vPBAccounts = new Dictionary<string, PBAccount>();

            vAccts = null;

            var sUserID   = (string) jsCredential["UserID"];
            var sPassword = (string) jsCredential["Password"];
            var sMediaTanSelectionIndex = jsCredential.GetIfNotEmpty(TANMEDIASELECTIONINDEX);

            PBTanMethod tanSelection = null;
            // get TAN Selection index, if it exists
            if (!string.IsNullOrEmpty(sMediaTanSelectionIndex))
            {
                // int.TryParse leaves 0 when the text is not a number, so a value like "x" picks
                // the first device, while "2" picks m_vTanSelection[2] from the list built by the
                // previous call.
                int iMediaTanSelectionIndex = -1;
                int.TryParse(sMediaTanSelectionIndex, out iMediaTanSelectionIndex);
                if (iMediaTanSelectionIndex > -1)
                {
                    tanSelection = m_vTanSelection[iMediaTanSelectionIndex];
                }
            }

            // The credentials are checked on both calls, so the second call needs them too even
            // though it does not post them.
            if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPassword))
            {
                return new ScraperResult(ScraperResultCode.LoginFailure,
                                       Txt.Get("ScraperSessionPostbank_ErrorMissingCredentials"),
                                       "Missing credentials");
            }

            // Both links are cleared on every call, including the second one after the device
            // query.
            m_sLogoutUrl = null;
            m_sTransactionsLink = null;
            HttpGet("https://meine.postbank.de");

            byte[] vbResponseData;
            string sStatus;
            JsonObject jsonResponse;
            HttpRequest httpRequest;

            // Only a call without a chosen device sends the password and reads the devices; a call
            // with a chosen device starts at promotion below.
            if (tanSelection == null)
            {
                HttpGet("https://meine.postbank.de");


                UrlQueryParams vQueryParams = new UrlQueryParams();
        vQueryParams.Add("dummy", "value"); // sending empty -> HttpBadRequest
                vQueryParams.Add("username", sUserID);
                vQueryParams.Add("password", sPassword);

                // Form-encoded login post with the shared API headers.
                var  aRequest = new HttpRequest("https://bankapi-public.postbank.de/bankapi-public/prod/v1/authentication/login", "POST");
                var  vData = GetQueryData(vQueryParams);

                aRequest.SetPostData(vData, "application/x-www-form-urlencoded");
                aRequest.SetRequestHeader("Accept", "application/hal+json");
                aRequest.SetRequestHeader("api-key", API_KEY);
                aRequest.SetRequestHeader("device-signature", API_KEY);
                aRequest.SetRequestHeader("origin", "https://meine.postbank.de");

                HttpSendRequest(aRequest, false);

                vbResponseData = aRequest.ResponseData;
                sStatus = aRequest.HttpStatus.ToString();

                // A missing body is reported with the HTTP status text, such as 401, appended to
                // the localized message.
                if (vbResponseData == null)
                {
                    return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionPostbank_ErrorLogin") + sStatus,
                                             "login failed, HTTP status = " + sStatus);
                }

                jsonResponse = _ByteToJson(vbResponseData);
                var jsonMessages = jsonResponse["messages"] as JsonArray;
                // Any entry in messages counts as a failed login, and the first entry's message
                // text is shown to the user.
                if (jsonMessages.Count > 0)
                {
                    sStatus = (jsonMessages[0] as JsonObject).GetIfNotEmpty("message");
                    return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionPostbank_ErrorLogin") + sStatus, 
                                             "login failed, response message = " + sStatus);
                }

                // An empty link leaves m_sLogoutUrl null, as it was set above.
                var sLogoutUrl = jsonResponse.GetIfNotEmpty("_links.logout.href");
                if (!string.IsNullOrEmpty(sLogoutUrl))
                {
                    m_sLogoutUrl = sLogoutUrl;
                }

                // An already authenticated session needs no second factor: it goes straight to
                // the user check and the account download of OnContinueLogin.
                var jsonAuthenticated = jsonResponse["postbankidAuthenticated"];
                if (jsonAuthenticated != null && jsonAuthenticated.ValueAsBoolean)
                {
                    m_sUserUrl = jsonResponse.GetIfNotEmpty("_links.self.href");
                    return OnContinueLogin(out vAccts, jsCredential);
                }
              
                // The promotion and authorizations links stay in fields so that the second OnLogin
                // call, made after the device choice, can still use them.
                m_sUserUrl = jsonResponse.GetIfNotEmpty("_links.self.href");
                m_sPromoteUrl = jsonResponse.GetIfNotEmpty("_links.promote_session.href");
                m_sTanDeviceTypesUrl = jsonResponse.GetIfNotEmpty("_links.authorizations.href");

                // GET on the authorizations link; the reply holds one section per TAN method.
                httpRequest = _ApiGetRequest(m_sTanDeviceTypesUrl);
                HttpSendRequest(httpRequest, false);
                var responseData = httpRequest.ResponseData;

                var jsResponseAuthorisationsTypes = _ByteToJson(responseData);

                // GetTanMethods puts preferred devices first, which sets both the order of the
                // choices and the device used when only one exists.
                m_vTanSelection = GetTanMethods(jsResponseAuthorisationsTypes);

                // No device at all ends the login with ScraperFailure.
                if (m_vTanSelection.Count < 1)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure,
                                             Txt.Get("ScraperSessionPostBank_NoDevices"),
                                             "No Media Types availabe");
                }
                else if (m_vTanSelection.Count > 1) // More than one ChallengeResponse available
                {
                    // ask user to choose challenge response methods
                    List<ScraperResultQueryChoice> vChoice = new List<ScraperResultQueryChoice>();
                    // Choice ids are the list positions as text, "0", "1" and so on; the chosen id
                    // comes back in the VerificationMethod credential.
                    for (int i = 0; i < m_vTanSelection.Count; i++)
                    {
                        var tanMethod = m_vTanSelection[i];
                        ScraperResultQueryChoice aChoice = new ScraperResultQueryChoice(i.ToString(),
                            tanMethod.AliasName, false);
                        vChoice.Add(aChoice);
                    }
                    // QueryResponseNeeded carries no message. The caller shows the query and calls
                    // OnLogin again with the answer.
                    ScraperResult aQueryResult = new ScraperResult(ScraperResultCode.QueryResponseNeeded, null, null);
                    aQueryResult.SetQuery(TANMEDIASELECTIONINDEX,
                        Txt.Get("ScraperSessionPostBank_SelectTanMediaHeading"),
                        Txt.Get("ScraperSessionPostBank_SelectTanMediaPrompt"),
                        null,
                        vChoice.ToArray());
                    return aQueryResult;
                }
                else
                {
                    // Initialize with TanMedia found.
                    tanSelection = m_vTanSelection[0];
                }
            }

            // Session promotion: GET the promotion resource, then post its body back to that
            // resource's own self link.
            httpRequest = _ApiGetRequest(m_sPromoteUrl);
            HttpSendRequest(httpRequest, false);
            vbResponseData = httpRequest.ResponseData;
            sStatus = httpRequest.HttpStatus.ToString();
            if (vbResponseData == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorLogin") + sStatus,
                                         "login failed, HTTP status = " + sStatus);
            }

            jsonResponse = JsonObject.Parse(ContentEncoding.GetString(vbResponseData));
            var sUrlStrong = jsonResponse.GetIfNotEmpty("_links.self.href");
            var vbData = vbResponseData;            
            // The body sent is exactly the bytes just received, not a re-serialized object.
            httpRequest = _SendJSONPost(sUrlStrong, vbData);
            vbResponseData = httpRequest.ResponseData;
            sStatus = httpRequest.HttpStatus.ToString();
            if (vbResponseData == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorLogin") + sStatus,
                                         "login failed, HTTP status = " + sStatus);
            }

            jsonResponse = JsonObject.Parse(ContentEncoding.GetString(vbResponseData));
            // The promotion reply names the legitimation link. The chosen device's stored JSON
            // replaces the reply's authorizationDevice, and the whole object is then posted to
            // that link.
            var sLegitimation = jsonResponse.GetIfNotEmpty("_links.legitimation.href");
            jsonResponse["authorizationDevice"] = JsonObject.Parse(tanSelection.Json);

            vbData = jsonResponse.ToByteArray();
            httpRequest = _SendJSONPost(sLegitimation, vbData);
            vbResponseData = httpRequest.ResponseData;
            sStatus = httpRequest.HttpStatus.ToString();
            if (vbResponseData == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorLogin") + sStatus,
                                         "login failed, HTTP status = " + sStatus);
            }
            {
                // The reply is kept whole in m_sChallengeJson because OnContinueLogin edits it and
                // sends it back to its self link.
                jsonResponse = JsonObject.Parse(ContentEncoding.GetString(vbResponseData));

                var authorizationDeviceMethod = jsonResponse.GetIfNotEmpty("authorizationDevice.method");

                m_sChallengeJson = jsonResponse;

                // chipTan gives a ChipTAN challenge with fixed bytes and an HHD MIME type.
                // bestSign needs no typed answer, so it is NoTAN. Any other method, mobileTan
                // included, asks for a plain TAN.
                if (string.Compare(authorizationDeviceMethod, POSTBANK_TANMETHOD_CHIPTAN, true) == 0)
                {
                    string sTANPrompt = Txt.Get("ScraperSessionPostBank_ChipTanPrompt");
                    m_aChallengeTan = new ScraperResult(ScraperResultChallengeType.ChipTAN, sTANPrompt, Encoding.ASCII.GetBytes("0078301100"), "application/x-hhd14");
                }
                else if (string.Compare(authorizationDeviceMethod, POSTBANK_TANMETHOD_BESTSIGN, true) == 0)
                {
                    m_aChallengeTan = new ScraperResult(ScraperResultChallengeType.NoTAN, Txt.Get("ScraperSessionPostBank_BestSignPrompt"), (byte[])null);
                }
                else // SimpleTAN 
                {
                    m_aChallengeTan = new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Get("ScraperSessionPostBank_SimpleTanPrompt"), (byte[])null);
                }
            }
            return m_aChallengeTan;
        }

        /// <summary>
        /// Finishes a login. A pending challenge is answered first, or for bestSign polled; a login
        /// that needed no second factor arrives here with m_sChallengeJson null and skips that
        /// part. After that the user link is checked and the financial status is loaded into
        /// m_vPBAccounts.
        /// </summary>
        public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null;
            if (m_sChallengeJson != null)
            {
                JsonObject jsResponse = m_sChallengeJson;
                // Cleared before any request, so after a wrong answer a repeated call skips the
                // TAN step and goes straight to the user check.
                m_sChallengeJson = null;

                var sAuthorizationDeviceMethod = jsResponse.GetIfNotEmpty("authorizationDevice.method");

                if (string.Compare(sAuthorizationDeviceMethod, POSTBANK_TANMETHOD_BESTSIGN, true) == 0)
                {
                    // this is a kind of polling URL so we need to wait for success
                    var sStatusUrl = jsResponse.GetIfNotEmpty("_links.self.href");
                    // The same request object is sent on every pass of the loop.
                    var httpRequest = _ApiGetRequest(sStatusUrl);
                    JsonObject jsStatus = null;
                    bool fSuccess = false;
                    // Up to ten GETs in a row with no pause between them, stopping at the first
                    // 200 reply whose state is "DONE". After ten misses, the first message of the
                    // last reply is appended to the error.
                    for (int i = 0; i < 10; i++)
                    {
                        HttpSendRequest(httpRequest, false);
                        jsStatus = _ByteToJson(httpRequest.ResponseData);
                        // == is an ordinal, case-sensitive comparison, so only "DONE" in capitals
                        // counts.
                        fSuccess = httpRequest.HttpStatus == 200 && jsStatus.GetIfNotEmpty("state") == "DONE";
                        if (fSuccess)
                        {
                            break;
                        }
                    }
                    if (!fSuccess)
                    {
                        string sError = Txt.Get("ScraperSessionPostbank_ErrorLogin");
                        if (jsStatus != null)
                        {
                            var jsMessages = jsStatus["messages"] as JsonArray;
                            if (jsMessages != null && jsMessages.Count > 0)
                            {
                                var jsMess = jsMessages[0] as JsonObject;
                                sError += " " + jsMess.GetIfNotEmpty("message");
                            }
                        }
                        return new ScraperResult(ScraperResultCode.WrongChallengeResponse, sError);
                    }
                }
                else if (string.Compare(sAuthorizationDeviceMethod, POSTBANK_TANMETHOD_CHIPTAN, true) == 0)
                {
                    // Status on update of TAN login request
                    jsResponse["state"] = "AUTHORIZATION";

                    // The answer comes from the ChallengeResponse credential; an empty answer
                    // throws ArgumentException instead of returning a result.
                    string sChallengeResponse = jsCredential.GetIfNotEmpty("ChallengeResponse");
                    if (string.IsNullOrEmpty(sChallengeResponse))
                    {
                        throw new ArgumentException();
                    }
                    // The chipTan answer goes inside the existing payload object under the key
                    // "chipTan", with inputMethod set to OPTICAL. The device state becomes
                    // IN_PROGRESS and the top-level state AUTHORIZATION, and the edited object is
                    // PUT back to its self link.
                    JsonObject jsAuthDevice = jsResponse["authorizationDevice"] as JsonObject;
                    jsAuthDevice["authorizationState"] = "IN_PROGRESS";
                    JsonObject jsPayload = jsAuthDevice["payload"] as JsonObject;
                    jsPayload[POSTBANK_TANMETHOD_CHIPTAN] = sChallengeResponse;
                    jsPayload["inputMethod"] = "OPTICAL";
                    jsAuthDevice["payload"] = jsPayload;
                    jsResponse["authorizationDevice"] = jsAuthDevice;

                    var sUrlStrong = jsResponse.GetIfNotEmpty("_links.self.href");
                    var vbData = jsResponse.ToByteArray();
                    var httpRequest = _SendJSONPost(sUrlStrong, vbData, "PUT");

                    var jsUpd = _ByteToJson(httpRequest.ResponseData);

                    // Success needs both HTTP 200 and state "DONE" in the reply; anything else
                    // gives WrongChallengeResponse with the first message text, if there is one.
                    if (!(httpRequest.HttpStatus == 200 && jsUpd.GetIfNotEmpty("state") == "DONE"))
                    {
                        var jsMessages = jsUpd["messages"] as JsonArray;
                        string sError = Txt.Get("ScraperSessionPostbank_ErrorLogin");
                        if (jsMessages != null && jsMessages.Count > 0)
                        {
                            var jsMess = jsMessages[0] as JsonObject;
                            sError += " " + jsMess.GetIfNotEmpty("message");
                        }
                        return new ScraperResult(ScraperResultCode.WrongChallengeResponse, sError);
                    }
                }
                else
                {
                    // Initialize with mobileTan or other
                    // Status on update of TAN login request
                    jsResponse["state"] = "AUTHORIZATION";
                    // For mobileTan and other methods the payload is replaced by the bare answer
                    // string, whereas the chipTan branch keeps the payload as an object.
                    string sChallengeResponse = jsCredential.GetIfNotEmpty("ChallengeResponse");
                    if (string.IsNullOrEmpty(sChallengeResponse))
                    {
                        throw new ArgumentException();
                    }
                    JsonObject jsAuthDevice = jsResponse["authorizationDevice"] as JsonObject;
                    jsAuthDevice["authorizationState"] = "IN_PROGRESS";
                    jsAuthDevice["payload"] = sChallengeResponse;
                    jsResponse["authorizationDevice"] = jsAuthDevice;

                    var sUrlStrong = jsResponse.GetIfNotEmpty("_links.self.href");
                    var vbData = jsResponse.ToByteArray();
                    // Same PUT and same success test as in the chipTan branch.
                    var httpRequest = _SendJSONPost(sUrlStrong, vbData, "PUT");

                    var jsUpd = _ByteToJson(httpRequest.ResponseData);

                    if (!(httpRequest.HttpStatus == 200 && jsUpd.GetIfNotEmpty("state") == "DONE"))
                    {
                        var jsMessages = jsUpd["messages"] as JsonArray;
                        string sError = Txt.Get("ScraperSessionPostbank_ErrorLogin");
                        if (jsMessages != null && jsMessages.Count > 0)
                        {
                            var jsMess = jsMessages[0] as JsonObject;
                            sError += " " + jsMess.GetIfNotEmpty("message");
                        }
                        return new ScraperResult(ScraperResultCode.WrongChallengeResponse, sError);
                    }
                }
            }

            // Check user
            var loginRequest = _ApiGetRequest(m_sUserUrl);
            // The login counts as failed only when postbankidAuthenticated is present and false; a
            // reply without the field passes.
            HttpSendRequest(loginRequest, false);
            var jsonLoginResponse = _ByteToJson(loginRequest.ResponseData);
            var jsonLoginResult = jsonLoginResponse["postbankidAuthenticated"];
            if (jsonLoginResult != null && jsonLoginResult.ValueAsBoolean == false)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorLogin"));
            }

            // The financial status lists business partners, each with its own accounts array.
            var finRequest = _ApiGetRequest("https://bankapi-public.postbank.de/bankapi-public/prod/v1/banking/financialstatus");
            HttpSendRequest(finRequest, false);
            byte[] vbResponseData = finRequest.ResponseData;
            string sStatus = finRequest.HttpStatus.ToString();

            if (vbResponseData == null)
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionPostbank_ErrorLogin") + sStatus,
                                         "login financialstatus failed, HTTP status = " + sStatus);
            }

            JsonObject jsonResponse = JsonObject.Parse(ContentEncoding.GetString(vbResponseData));

            var jsonBusinessPartners = jsonResponse["businesspartners"] as JsonArray;
            if (jsonBusinessPartners != null && jsonBusinessPartners.Count > 0)
            {
                foreach (var jsonBusiness in jsonBusinessPartners)
                {
                    var jsonAccounts = ((JsonObject)jsonBusiness)["accounts"] as JsonArray;
                    foreach (JsonObject jsonAccount in jsonAccounts)
                    {
                        // Accounts without an IBAN use accountNumber as the key, and accounts with
                        // neither are skipped. A key seen twice, even across different partners,
                        // makes Add throw.
                        var iban = jsonAccount.GetIfNotEmpty("iban") ?? jsonAccount.GetIfNotEmpty("accountNumber");

                        if (!string.IsNullOrEmpty(iban))
                        {
                            PBAccount aPbAcct;
                            // Parsed with ScraperUtil.ParseValue and true as the second argument,
                            // the same call used for transaction amounts.
                            aPbAcct.sAmount = ScraperUtil.ParseValue((string) jsonAccount["amount"], true);
                            aPbAcct.sCurrency = (string) jsonAccount["currency"];
                            aPbAcct.sProductType = (string) jsonAccount["productType"];
                            // Per-account transactions link. _DownloadTransactions appends query
                            // parameters to it, and _DownloadCreditCardTransactions rewrites it to
                            // reach the invoice dates.
                            aPbAcct.sLinkTransactions = (string) jsonAccount["_links.transactions.href"];

                            m_vPBAccounts.Add(iban, aPbAcct);
                        }
                    }
                }
            }
            else
            {
                // A missing or empty partners list leaves the dictionary empty, and sStatus then
                // names the missing part for the message below.
                sStatus = @"JSON businesspartners";
            }

            if (m_vPBAccounts == null)
            {
                return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionPostbank_ErrorLogin") + sStatus,
                                         "login failed to get financialstatus: " + sStatus);
            }

            // vAccts stays null. The balance and statement downloads look accounts up by the
            // caller's own IBAN or OtherId.
            return ScraperResult.Success;
        }

        /// <summary>
        /// Builds, sends and returns a request with a UTF-8 JSON body and the shared API headers.
        /// sMethod defaults to POST, and OnContinueLogin passes PUT. Nothing is checked here; the
        /// caller reads ResponseData and HttpStatus from the returned object.
        /// </summary>
        private HttpRequest _SendJSONPost(string sUrl, byte[] vbPostData, string sMethod = "POST")
        {
            var aRequest = new HttpRequest(sUrl, sMethod);

            aRequest.SetPostData(vbPostData, "application/json; charset=utf-8");

            aRequest.SetRequestHeader("Accept", "application/hal+json");
            aRequest.SetRequestHeader("api-key", API_KEY);
            aRequest.SetRequestHeader("device-signature", API_KEY);
            aRequest.SetRequestHeader("origin", "https://meine.postbank.de");

            HttpSendRequest(aRequest, false);

            return aRequest;
        }

        /// <summary>
        /// Decodes the bytes with the session's ContentEncoding and parses them; every API body in
        /// this class goes through this step or the same two calls written inline.
        /// </summary>
        private JsonObject _ByteToJson(byte[] vbAuthResponse)
        {
            return JsonObject.Parse(ContentEncoding.GetString(vbAuthResponse));
        }

        /// <summary>
        /// Collects devices from the mobileTan, bestSign and chipTan sections, in that order,
        /// skipping any section that is absent. Non-preferred devices are appended and preferred
        /// ones inserted at the front, so among several preferred devices the last one read comes
        /// first. Example: mobileTan A preferred, bestSign B, chipTan C preferred gives [C, A, B],
        /// and the user's choice "1" then means A.
        /// </summary>
        private List<PBTanMethod> GetTanMethods(JsonObject jsResponseAuthorisationsTypes)
        {
            // Preferred devices are put first.
            List<PBTanMethod> vPBTanMethod = new List<PBTanMethod>();
            void __AddChoice(string sIdentifier, string sAliasName, string sJson, bool fPreferred)
            {
                if (fPreferred)
                {
                    vPBTanMethod.Insert(0, new PBTanMethod() { AliasName = sAliasName, Identifier = sIdentifier, Json = sJson });
                }
                else
                {
                    vPBTanMethod.Add(new PBTanMethod() { AliasName = sAliasName, Identifier = sIdentifier, Json = sJson });
                }
            }

            // MobileTan
            var jsonMobileTan = jsResponseAuthorisationsTypes[POSTBANK_TANMETHOD_MOBILETAN] as JsonObject;
            if (jsonMobileTan != null)
            {
                var jsonDevices = jsonMobileTan["devices"] as JsonArray;
                foreach (JsonObject jsonDevice in jsonDevices)
                {
                    var sId = (string)jsonDevice["identifier"];
                    var sName = (string)jsonDevice["aliasName"];
                    var sMobileNumber = (string)jsonDevice["mobilenumber"];
                    // Example: alias "Phone" and number "123" give the label "Mobile TAN Phone
                    // 123".
                    var sAliasName = "Mobile TAN " + sName + " " + sMobileNumber;
                    // The value is read as text and compared with "True" ignoring case, so "true"
                    // and "TRUE" both count and any other text does not.
                    var fPreferred = string.Compare((string)jsonDevice["preferred"], "True", true) == 0;
                    // The device's full JSON text is kept so that OnLogin can put it back
                    // unchanged as authorizationDevice.
                    __AddChoice(sId, sAliasName, jsonDevice.ToString(), fPreferred);
                }
            }

            // BestSign
            var jsonBestSign = jsResponseAuthorisationsTypes[POSTBANK_TANMETHOD_BESTSIGN] as JsonObject;
            if (jsonBestSign != null)
            {
                var jsonDevices = jsonBestSign["devices"] as JsonArray;
                foreach (JsonObject jsonDevice in jsonDevices)
                {
                    var sId = (string)jsonDevice["identifier"];
                    var sName = (string)jsonDevice["aliasName"];
                    var sAliasName = "BestSign " + sName;
                    var fPreferred = string.Compare((string)jsonDevice["preferred"], "True", true) == 0;
                    __AddChoice(sId, sAliasName, jsonDevice.ToString(), fPreferred);
                }
            }

            // ChipTAN
            var jsonChipTan = jsResponseAuthorisationsTypes[POSTBANK_TANMETHOD_CHIPTAN] as JsonObject;
            if (jsonChipTan != null)
            {
                var jsonDevices = jsonChipTan["devices"] as JsonArray;
                foreach (JsonObject jsonDevice in jsonDevices)
                {
                    var sId = (string)jsonDevice["identifier"];
                    var sName = (string)jsonDevice["aliasName"];
                    var sAliasName = "ChipTan " + sName;
                    var fPreferred = string.Compare((string)jsonDevice["preferred"], "True", true) == 0;
                    __AddChoice(sId, sAliasName, jsonDevice.ToString(), fPreferred);
                }
            }

            return vPBTanMethod;
        }

        /// <summary>
        /// One selectable device: AliasName is the label shown in the choice query, and Json is the
        /// device object sent with the legitimation request.
        /// </summary>
        private class PBTanMethod
        {
            public string Identifier;
            public string AliasName;
            public string Json;
        }

        /// <summary>
        /// Returns one balance built from the amount and currency read at login, dated today with
        /// type ITBD; no request is sent. m_vPBAccounts must already be set by OnContinueLogin or
        /// OnLoad.
        /// </summary>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;
            if (aAcct == null)
            {
                throw new ArgumentNullException();
            }

            // The first key is the IBAN, or OtherId when the account has no IBAN. If that key is
            // absent, the OtherId rewritten by _CreditCardIDStripper is tried as a second key.
            var sIBAN = aAcct.IBAN.IBAN ?? aAcct.OtherId;
            var sCreditCard = _CreditCardIDStripper(aAcct.OtherId);
            if (!string.IsNullOrEmpty(sIBAN))
            {
                if (m_vPBAccounts.ContainsKey(sIBAN) || (sCreditCard != null && m_vPBAccounts.ContainsKey(sCreditCard)))
                {
                    if (!m_vPBAccounts.ContainsKey(sIBAN))
                    {
                        // The code switches to the second key only when the first is absent, so
                        // when both exist the first one wins.
                        sIBAN = sCreditCard;
                    }
                    SepaBalance aBalance = new SepaBalance(m_vPBAccounts[sIBAN].sAmount, m_vPBAccounts[sIBAN].sCurrency,
                                                           DateTime.Today, SepaBalanceType.ITBD);
                    vaBalances = new[] { aBalance };
                    return ScraperResult.Success;
                }
            }

            // The message names the first key tried.
            return new ScraperResult(ScraperResultCode.ScraperFailure,
                                     Txt.Get("ScraperSessionPostbank_AccountNumberNotFound") + " " + sIBAN,
                                     "OnDownloadBalances acct number not found: " + sIBAN);  
        }

        /// <summary>
        /// Picks the same lookup key as OnDownloadBalances, reads bookings from the later of
        /// tFromDate and MaxStatementDays before today, and on success appends the stored balance.
        /// Accounts with product type "kreditkarte", in any letter case, use the invoice-based card
        /// download; all others use the paged booking list.
        /// </summary>
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            var aResult = new ScraperResult(ScraperResultCode.Failure);
            aStmt = null;
            if (aAcct == null)
            {
                throw new ArgumentNullException();
            }

            var sIBAN = aAcct.IBAN.IBAN ?? aAcct.OtherId;
            var sCreditCard = _CreditCardIDStripper(aAcct.OtherId);

            if (string.IsNullOrEmpty(sIBAN) || (!m_vPBAccounts.ContainsKey(sIBAN) && (sCreditCard == null || !m_vPBAccounts.ContainsKey(sCreditCard))))
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure,
                                         Txt.Get("ScraperSessionPostbank_AccountNotFound"),
                                         "OnDownloadStatement: Account not found:" + aAcct.Name);
            }

            if (!m_vPBAccounts.ContainsKey(sIBAN))
            {
                sIBAN = sCreditCard;
            }

            // Example: with MaxStatementDays at 90 and tFromDate a year back, reading starts 90
            // days ago; with tFromDate last week, it starts last week.
            var tEarlyDate = DateTime.Today.AddDays(-MaxStatementDays);
            if (tFromDate > tEarlyDate)
            {
                tEarlyDate = tFromDate;
            }

            if (string.Compare(m_vPBAccounts[sIBAN].sProductType, @"kreditkarte", true) == 0)
            {
                // CreditCard account
                aResult = _DownloadCreditCardTransactions(sIBAN, tEarlyDate, out aStmt);
            }
            else
            {
                aResult = _DownloadTransactions(sIBAN, tEarlyDate, out aStmt);
            }
            if (aStmt != null && aResult.IsSuccess)
            {
                // The statement is tied to the caller's account object, not to the dictionary key.
                aStmt.Account = aAcct;

                SepaBalance[] vaBalances;
                // A statement read in full takes the balance result; a failed page keeps its
                // failure.
                aResult = OnDownloadBalances(out vaBalances, aAcct);
                if (aResult.IsSuccess)
                {
                    // On success vaBalances holds exactly one balance, as OnDownloadBalances
                    // builds it.
                    aStmt.Balances.Add(vaBalances[0]);
                }
            }
            return aResult;
        }

        /// <summary>
        /// Calls the API logout link from the login reply when one is known, then requests the web
        /// logout page in every case; neither reply is checked.
        /// </summary>
        public override void OnLogout()
        {
            if (!string.IsNullOrEmpty(m_sLogoutUrl))
            {
                var httpRequest = _ApiGetRequest(m_sLogoutUrl);
                HttpSendRequest(httpRequest, false);
            }

            HttpGet(LOGOUT_URL);
        }

        /// <summary>
        /// Requests the account's booking list from tFromDate through today and follows each
        /// "_links.next.href" until a page has none. The first page's statement becomes aStmt, and
        /// entries from later pages are inserted into it. A page without a body ends with a failure
        /// result, and aStmt keeps the pages read so far.
        /// </summary>
        private ScraperResult _DownloadTransactions(string sAcctNo, DateTime tFromDate, 
                                                    out SepaStatement aStmt)
        {
            var aResult = ScraperResult.Success;

            aStmt = null;

            // A "?" is added and then the query text, which string concatenation obtains from
            // UrlQueryParams.ToString; both dates are written as yyyy-MM-dd.
            var sUrl = m_vPBAccounts[sAcctNo].sLinkTransactions + "?";
            var vQueryParams = new UrlQueryParams();
            vQueryParams.Add("bookingDateFilterFrom", tFromDate.ToString("yyyy-MM-dd"));
            vQueryParams.Add("bookingDateFilterTo", DateTime.Today.ToString("yyyy-MM-dd"));

            sUrl += vQueryParams;

            while (!string.IsNullOrEmpty(sUrl))
            {
                HttpRequest httpRequest = _ApiGetRequest(sUrl);
                HttpSendRequest(httpRequest, false);

                byte[] vbResponseData = httpRequest.ResponseData;
                string sStatus = httpRequest.HttpStatus.ToString();
                if (vbResponseData == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorImport") + sStatus,
                                             "_DownloadTransactions failed, HTTP status = " + sStatus);
                }
                string sResponse = ContentEncoding.GetString(vbResponseData);
                JsonObject jsonResponse = new JsonObject();
                jsonResponse = JsonObject.Parse(sResponse);

                SepaStatement aNewStmt;
                // Each page is parsed into its own statement; a page without the transaction list
                // gives an empty one.
                _ReadJsonValues(out aNewStmt, jsonResponse);

                if (aStmt == null)
                {
                    aStmt = aNewStmt;
                }
                else
                {
                    _InsertAllEntries(aStmt, aNewStmt.Entries);
                }

                sUrl = jsonResponse.GetIfNotEmpty("_links.next.href");
            }

            return aResult;
        }

        /// <summary>
        /// Turns one page of the booking list into a new "Rpt" statement, skipping entries without
        /// an amount. The sign of the amount decides the side: below zero the "reference" party
        /// becomes the creditor, otherwise the debtor. That party's account is set as an IBAN when
        /// one is given, and otherwise as OtherId from the account number.
        /// </summary>
        private void _ReadJsonValues(out SepaStatement aStmt, JsonObject jsTransactions)
        {
            if (jsTransactions == null)
            {
                throw new ArgumentNullException();
            }
            
            aStmt = new SepaStatement("Rpt");

            var jsTransactionsList = jsTransactions["_embedded.transactionDTOList"] as JsonArray;
            if (jsTransactionsList == null)
            {
                return;
            }

            foreach (JsonObject jsTran in jsTransactionsList)
            {
                var sAmount = jsTran.GetIfNotEmpty("amount");

                if (!string.IsNullOrEmpty(sAmount))
                {
                    Decimal vValue = ScraperUtil.ParseValue(sAmount, true);

                    string sBookingDate = jsTran.GetIfNotEmpty("bookingDate");
                    string sValutaDate = jsTran.GetIfNotEmpty("valutaDate");

                    // Both dates go through ScraperUtil.ParseDate with the "DMY" hint.
                    DateTime tBookingDate = ScraperUtil.ParseDate(sBookingDate, "DMY");
                    DateTime tValutaDate = ScraperUtil.ParseDate(sValutaDate, "DMY");

                    var jsPurpose = jsTran["purpose"] as JsonArray;
                    // Only the first purpose line is used, and it is cut to 140 characters below;
                    // an empty array gives an empty text.
                    var sRemittanceInfo = jsPurpose.Count > 0 ? ((JsonValue)jsPurpose[0]).ValueAsString : string.Empty;
                                                                  
                    // Trim with int.MaxValue keeps the full length.
                    var sTransactionType = ScraperUtil.Trim((string)jsTran["transactionType"], int.MaxValue);
                    var sRefAcctHolder = ScraperUtil.Trim((string)jsTran["reference.accountHolder"], int.MaxValue);
                    var sRefBic = jsTran.GetIfNotEmpty("reference.bic");
                    // SepaBIC.NullBIC is used when reference.bic is empty, so the agent field is
                    // set in every case.
                    SepaBIC aRefBic = SepaBIC.NullBIC;
                    if (!string.IsNullOrEmpty(sRefBic))
                    {
                        aRefBic = new SepaBIC(sRefBic);
                    }
                    var sRefIBAN = jsTran.GetIfNotEmpty("reference.iban");
                    var sRefAcctNo = jsTran.GetIfNotEmpty("reference.accountNumber");

                    SepaTransactionDetails aDetails = new SepaTransactionDetails();
                    SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aDetails);
                    aEntry.BookingDate = tBookingDate;
                    aEntry.ValueDate = tValutaDate;
                    // The transaction time is the booking date; the value date goes to ValueDate
                    // only.
                    aDetails.TransactionDateTime = tBookingDate;
                    aEntry.AdditionalEntryInformation = ScraperUtil.Trim(sTransactionType, 500);
                    aEntry.Amount.SetValue(vValue);
                    aEntry.Amount.Currency = (string)jsTran["currency"];

                    // Example: -25.00 makes the reference party the creditor, while 25.00 or 0
                    // makes it the debtor.
                    if (vValue < 0)
                    {
                        aDetails.Creditor.Name = sRefAcctHolder;
                        aDetails.CreditorAgent.BIC = aRefBic;
                        if (string.IsNullOrEmpty(sRefIBAN))
                        {
                            aDetails.CreditorAccount.OtherId = sRefAcctNo;
                        }
                        else
                        {
                            aDetails.CreditorAccount.IBAN = new SepaIBAN(sRefIBAN);
                        }
                    }
                    else
                    {
                        aDetails.Debtor.Name = sRefAcctHolder;
                        aDetails.DebtorAgent.BIC = aRefBic;
                        if (string.IsNullOrEmpty(sRefIBAN))
                        {
                            aDetails.DebtorAccount.OtherId = sRefAcctNo;
                        }
                        else
                        {
                            aDetails.DebtorAccount.IBAN = new SepaIBAN(sRefIBAN);
                        }
                    }

                    aDetails.RemittanceInformation = ScraperUtil.Trim(sRemittanceInfo, 140);

                    // Same InsertEntry call with true that is used when later pages are merged.
                    aStmt.Entries.InsertEntry(aEntry, true);
                }
            }
        }

        /// <summary>
        /// Reads the card's transactions link first and starts aStmt from it. It then swaps
        /// "transactions" for "invoicedates" in that link, reads the invoice dates, and for each
        /// date in the list fetches that invoice's transactions and merges them. It stops at the
        /// first invoice date earlier than tFromDate, so any dates after it in the list are not
        /// read.
        /// </summary>
        private ScraperResult _DownloadCreditCardTransactions(string sAcctNo, DateTime tFromDate,
                                                              out SepaStatement aStmt)
        {
            var aResult = ScraperResult.Success;

            aStmt = null;

            var sUrl = m_vPBAccounts[sAcctNo].sLinkTransactions;

            var httpRequest = _ApiGetRequest(sUrl);
            HttpSendRequest(httpRequest, false);

            byte[] vbResponseData = httpRequest.ResponseData;
            string sStatus = httpRequest.HttpStatus.ToString();
            if (vbResponseData == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorImport") + sStatus,
                                         "_DownloadCreditCardTransactions failed, HTTP status = " + sStatus);
            }
            string sResponse = ContentEncoding.GetString(vbResponseData);
            JsonObject jsonResponse = new JsonObject();
            jsonResponse = JsonObject.Parse(sResponse);

            SepaStatement aNewStmt;
            _ReadCreditCardJsonValues(out aNewStmt, jsonResponse);

            aStmt = aNewStmt;

            // new approach
            sUrl = sUrl.Replace(@"transactions", @"invoicedates");

            httpRequest = _ApiGetRequest(sUrl);
            HttpSendRequest(httpRequest, false);

            vbResponseData = httpRequest.ResponseData;
            sStatus = httpRequest.HttpStatus.ToString();
            if (vbResponseData == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorImport") + sStatus,
                                         "_DownloadCreditCardTransactions failed to get invoicedates from " + sUrl);
            }
            sResponse = ContentEncoding.GetString(vbResponseData);
            jsonResponse = new JsonObject();
            jsonResponse = JsonObject.Parse(sResponse);

            // Without the invoice date list the download fails even though the first page was
            // already read, and the raw reply goes into the log text.
            var jsInvDates = jsonResponse["_embedded.invoiceDateDTOList"] as JsonArray;
            if (jsInvDates == null)
            {
                return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorImport") + sStatus,
                    "_DownloadCreditCardTransactions failed to get invoiceDateDTOList\n" + sResponse);
            }

            foreach (JsonObject jsInvDate in jsInvDates)
            {
                // invoiceDate "2018-04-13" -> 2018-04-13
                DateTime tInvDate = ScraperUtil.ParseDate(jsInvDate.GetIfNotEmpty(@"invoiceDate"), "DMY");

                // Example: tFromDate in March and an invoice date in February end the loop at that
                // entry.
                if (tFromDate > tInvDate)
                {
                    break;
                }

                sUrl = jsInvDate.GetIfNotEmpty(@"_links.transactions.href");
                // Each invoice date must carry its own transactions link; a single missing link
                // fails the whole download.
                if (string.IsNullOrEmpty(sUrl))
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorImport"),
                        "_DownloadCreditCardTransactions failed to get link to transactions\n" + sResponse);
                }

                httpRequest = _ApiGetRequest(sUrl);
                HttpSendRequest(httpRequest, false);

                vbResponseData = httpRequest.ResponseData;
                sStatus = httpRequest.HttpStatus.ToString();
                if (vbResponseData == null)
                {
                    return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionPostbank_ErrorImport") + sStatus,
                                             "_DownloadCreditCardTransactions failed, HTTP status = " + sStatus);
                }
                sResponse = ContentEncoding.GetString(vbResponseData);
                jsonResponse = new JsonObject();
                jsonResponse = JsonObject.Parse(sResponse);

                _ReadCreditCardJsonValues(out aNewStmt, jsonResponse);

                _InsertAllEntries(aStmt, aNewStmt.Entries);
            }

            return aResult;
        }

        /// <summary>
        /// Turns one card transaction list into a new "Rpt" statement, skipping entries without an
        /// amount. The booking date goes to BookingDate and the value date to TransactionDateTime,
        /// while ValueDate is left unset. When both transactionAmount and transactionCurrency are
        /// given, the original-currency amount becomes InstructedAmount as a positive number with a
        /// credit or debit flag.
        /// </summary>
        private void _ReadCreditCardJsonValues(out SepaStatement aStmt, JsonObject jsTransactions)
        {
            if (jsTransactions == null)
            {
                throw new ArgumentNullException();
            }
            
            aStmt = new SepaStatement("Rpt");

            JsonArray jsonTransactions = jsTransactions["_embedded.creditcardTransactionDTOList"] as JsonArray;
            if (jsonTransactions == null)
            {
                return;
            }

            foreach (JsonObject jsTran in jsonTransactions)
            {
                var sAmount = jsTran.GetIfNotEmpty("amount");

                if (!string.IsNullOrEmpty(sAmount))
                {
                    Decimal vValue = ScraperUtil.ParseValue(sAmount, true);

                    string sBookingDate = jsTran.GetIfNotEmpty("bookingDate");
                    string sValutaDate = jsTran.GetIfNotEmpty("valutaDate");
                    string sBillingDate = jsTran.GetIfNotEmpty("billingDate");

                    DateTime tBookingDate = ScraperUtil.ParseDate(sBookingDate, "DMY");
                    DateTime tValutaDate = ScraperUtil.ParseDate(sValutaDate, "DMY");
                    ScraperUtil.ParseDate(sBillingDate, "DMY");

                    var sLocation =  jsTran.GetIfNotEmpty("location");
                    var sTransactionType = ScraperUtil.Trim(jsTran.GetIfNotEmpty("transactionType"), int.MaxValue);
                    var sName = ScraperUtil.Trim(jsTran.GetIfNotEmpty("name"), int.MaxValue);
                    ScraperUtil.Trim(jsTran.GetIfNotEmpty("referenceInitials"), int.MaxValue);
                    var sRefAcctNo = jsTran.GetIfNotEmpty("identifier");

                    SepaTransactionDetails aDetails = new SepaTransactionDetails();
                    SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aDetails);
                    aEntry.BookingDate = tBookingDate;
                    aDetails.TransactionDateTime = tValutaDate;

                    var sTransactionCurrency = jsTran.GetIfNotEmpty("transactionCurrency");
                    var sTransactionAmount = jsTran.GetIfNotEmpty("transactionAmount");
                    if (!string.IsNullOrEmpty(sTransactionAmount) && !string.IsNullOrEmpty(sTransactionCurrency))
                    {
                        Decimal value = ScraperUtil.ParseValue(sTransactionAmount, true);
                        // Example: -12.30 gives 12.30 with DBIT, 12.30 gives CRDT, and 0 falls to
                        // the DBIT branch with 0.
                        if (value > 0)
                        {
                            aDetails.InstructedAmount.Amount = value;
                            aDetails.InstructedAmount.Currency = sTransactionCurrency;
                            aDetails.InstructedAmount.CreditDebitIndicator = SepaCreditDebitIndicator.CRDT; 

                        }
                        else
                        {
                            aDetails.InstructedAmount.Amount = -value;
                            aDetails.InstructedAmount.Currency = sTransactionCurrency;
                            aDetails.InstructedAmount.CreditDebitIndicator = SepaCreditDebitIndicator.DBIT;
                        }
                    }

                    var sExchangeRate = jsTran.GetIfNotEmpty("exchangeRate");
                    // A given exchange rate is shown through a localized format text and cut to
                    // 500 characters.
                    if (!string.IsNullOrEmpty(sExchangeRate))
                    {
                        var sAdditional = Txt.Format("ScraperSessionPostbank_FormatExchangeRate", sExchangeRate);
                        aDetails.AdditionalTransactionInformation = ScraperUtil.Trim(sAdditional, 500);
                    }

                    aEntry.AdditionalEntryInformation = ScraperUtil.Trim(sTransactionType, 500);
                    aEntry.Amount.SetValue(vValue);
                    aEntry.Amount.Currency = (string)jsTran["currency"];

                    // Negative entries put the card identifier on the creditor account and the
                    // name on the debtor. Other entries do the reverse: identifier on the debtor
                    // account, name on the creditor.
                    if (vValue < 0)
                    {
                        aDetails.CreditorAccount.OtherId = sRefAcctNo;
                        aDetails.Debtor.Name = sName;
                    }
                    else
                    {
                        aDetails.DebtorAccount.OtherId = sRefAcctNo;
                        aDetails.Creditor.Name = sName;
                    }

                    // The location text serves as remittance information, cut to 140 characters.
                    aDetails.RemittanceInformation = ScraperUtil.Trim(sLocation, 140);

                    aStmt.Entries.InsertEntry(aEntry, true);
                }
            }
        }

        /// <summary>
        /// DateTime.MinValue gives an empty string; any other date gives yyyy-MM-dd.
        /// </summary>
        private static string _FormatDate(DateTime tDate)
        {
            return tDate == DateTime.MinValue ? "" : tDate.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Builds, but does not send, a GET with the shared headers. Callers pass it to
        /// HttpSendRequest and read the result from the same object. It can be static because it
        /// uses only constants.
        /// </summary>
        private static HttpRequest _ApiGetRequest(string sURL)
        {
            var aRequest = new HttpRequest(sURL, "GET");
            aRequest.SetRequestHeader("Accept", "application/hal+json");
            aRequest.SetRequestHeader("api-key", API_KEY);
            aRequest.SetRequestHeader("device-signature", API_KEY);
            aRequest.SetRequestHeader("origin", "https://meine.postbank.de");
            return aRequest;
        }

        /// <summary>
        /// Adds each entry of aStmtEntries to aStmt with InsertEntry and true, the same way the
        /// readers add their own entries.
        /// </summary>
        private static void _InsertAllEntries(SepaStatement aStmt, SepaStatementEntries aStmtEntries)
        {
            foreach (var aEntry in aStmtEntries)
            {
                aStmt.Entries.InsertEntry(aEntry, true);
            }
        }

        /// <summary>
        /// Replaces the last three characters of the id with zeros and keeps its length:
        /// "1234567890123456" becomes "1234567890123000". Null or fewer than five characters gives
        /// null, so callers skip the second lookup.
        /// </summary>
        private static string _CreditCardIDStripper(string sPostBankCreditCard)
        {
            if (sPostBankCreditCard == null || sPostBankCreditCard.Length < 5) // minimum XYZvvvv
            {
                return null;
            }
            int len = sPostBankCreditCard.Length;
            return sPostBankCreditCard.Substring(0, len - 3).PadRight(len, '0');
        }

    }
}
