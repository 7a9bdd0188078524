/*
 * Drives a credit card web portal through its GWT-RPC service: login scrapes two 32-character
 * tokens from the portal's JavaScript, stores them in two fields, and then posts a sendLogin call
 * and a getCustomerInfo call. Every later call sends the same module-base and permutation headers
 * and a pipe-delimited body that carries the policy token and names one CreditService method. Each
 * reply is checked for the "//OK[" prefix and split by _ParseResponse into a value array and a
 * string table; the code reads fields by fixed offsets from the end of the value array. The two
 * tokens persist through OnSave and OnLoad while the session is pooled, and _ClearState wipes them
 * on logout or failed login, so download calls must follow a successful login or load.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Galvira.Interweb;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
     /// <summary>
     /// Session subclass whose state is only the two tokens below; every download method returns
     /// Failure while either of them is null or empty.
     /// </summary>
     public class ScraperSessionAdvanzia : ScraperSession
     {
        /// <summary>
        /// 32-character hex token read from the nocache script; it picks the cache script to fetch
        /// and is sent as the X-GWT-Permutation header on every RPC post.
        /// </summary>
        private string m_sPermutation;
        /// <summary>
        /// 32-character token read from the cache script after the 'creditService' name; it is
        /// embedded as the second field of every RPC body.
        /// </summary>
        private string m_sCreditPolicy;

     #region Sub_class Overrides
        /// <summary>
        /// This is called after an existing session is obtained from the pool.
        /// Right after the default properties from 'WebSessionProperties' are loaded.
        /// </summary>
        public override void OnLoad(JsonObject js)
        {
            // The key names here must match those written in OnSave, or a pooled session comes
            // back without its tokens and every download fails its guard.
            m_sPermutation = js.GetIfNotEmpty("m_sPermutation");
            m_sCreditPolicy = js.GetIfNotEmpty("m_sCreditPolicy");
        }

        /// <summary>
        /// This is called before the session is placed back into the pool.
        /// Right before the default properties from 'WebSessionProperties' are saved.
        /// </summary>
        public override void OnSave(JsonObject js)
        {
            js.SetIfNotEmpty("m_sPermutation", m_sPermutation);
            js.SetIfNotEmpty("m_sCreditPolicy", m_sCreditPolicy);
        }

        /// <summary>
        /// This is called to log into the web server, if not already.
        /// It returns the list of accounts accessible to the authorized user.
        /// </summary>
        /// <param name="vAccts">(out) The list of accounts accessible to the authorized user.</param>
        /// <param name="jsCredential">The JSON containing user credential properties.</param>
        /// <returns>The error number if error.</returns>
        public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
        {
            vAccts = null; // no accounts available before login

            string sUserID = (string)jsCredential["UserID"];
            string sPassword = (string)jsCredential["Password"];
            if ((string.IsNullOrEmpty(sUserID)) || (string.IsNullOrEmpty(sPassword)))
                return ScraperResult.Failure;

            // The permutation must be known first, because it forms the file name of the cache
            // script that holds the policy token.
            string sPermutation = _GetPermutation(HttpGet("https://mein.advanzia.com/advanzia-credit/credit/credit.nocache.js"));
            if (sPermutation == null) return ScraperResult.Failure;
            string sCreditPolicy = _GetPolicy(HttpGet("https://mein.advanzia.com/advanzia-credit/credit/" + sPermutation + ".cache.js"), "'creditService'");
            if (sCreditPolicy == null) return ScraperResult.Failure;

            // The tokens are stored before the login post because the headers and body below are
            // built from the fields.
            m_sPermutation = sPermutation;
            m_sCreditPolicy = sCreditPolicy;

            HttpHeader[] vHeaders = new HttpHeader[2];
            vHeaders[0] = new HttpHeader("X-GWT-Module-Base", "https://mein.advanzia.com/advanzia-credit/credit/");
            vHeaders[1] = new HttpHeader("X-GWT-Permutation", m_sPermutation);
            // The user ID and password are placed as raw pipe-delimited fields in the sendLogin
            // body, between the service and type names and the trailing numeric fields.
            string sBody = "7|0|8|https://mein.advanzia.com/advanzia-credit/credit/|" + m_sCreditPolicy + "|ict.advanzia.client.credit.rpc.CreditService|sendLogin|ict.advanzia.shared.credit.Login/224220426|" + sUserID + "||" + sPassword + "|1|2|3|4|1|5|5|0|0|0|0|6|0|0|7|0|A|0|0|8|0|";
            string sResponse = HttpPost("https://mein.advanzia.com/advanzia-credit/credit/creditService", "text/x-gwt-rpc", sBody, "UTF-8", vHeaders);

            TraceLine("---Login---");

            // The customer info request goes out before either reply is checked; both replies are
            // validated together below.
            sBody = "7|0|4|https://mein.advanzia.com/advanzia-credit/credit/|" + m_sCreditPolicy + "|ict.advanzia.client.credit.rpc.CreditService|getCustomerInfo|1|2|3|4|0|";
            string sResponseAccNr = HttpPost("https://mein.advanzia.com/advanzia-credit/credit/creditService", "text/x-gwt-rpc", sBody, "UTF-8", vHeaders);

            TraceLine("---CustomerInfo---");
            TraceLine(sResponseAccNr);

            if (!_IsOK(sResponse) || !_IsOK(sResponseAccNr))
            {
                // Clearing the tokens here means a rejected login leaves no stale state for OnSave
                // to persist.
                _ClearState();
                return ScraperResult.Failure;
            }

            string sAccMask = null;
            string sMaskedCardNumber = null;

            string[] vResultValues;
            string[] vStringsValues;
            _ParseResponse(sResponse, out vResultValues, out vStringsValues);

            if (vResultValues == null || vStringsValues == null)
                return ScraperResult.Failure;
            if (vResultValues.Length < 7)
                return ScraperResult.Failure;
            // The value 7 places from the end is a 1-based index into the string table; 0 or less
            // leaves sAccMask null. For example, a value of 3 selects vStringsValues[2].
            int nNameIndex = System.Convert.ToInt32(vResultValues[vResultValues.Length - 7]);
            if (nNameIndex > 0)
                sAccMask = vStringsValues[nNameIndex - 1];

            string[] vResultValues2;
            string[] vStringsValues2;
            _ParseResponse(sResponseAccNr, out vResultValues2, out vStringsValues2);

            if (vResultValues2 == null || vStringsValues2 == null)
                return ScraperResult.Failure;
            if (vResultValues2.Length < 6)
                return ScraperResult.Failure;
            // Same 1-based lookup as above, but in the customer info reply the index sits 6 places
            // from the end.
            int nNameIndex2 = System.Convert.ToInt32(vResultValues2[vResultValues2.Length - 6]);
            if (nNameIndex2 > 0)
                sMaskedCardNumber = vStringsValues2[nNameIndex2 - 1];

            this.AddCardDetails(sMaskedCardNumber, sAccMask);

            return ScraperResult.Success;
        }

        /// <summary>
        /// Downloads current balance for the account.
        /// </summary>
        /// <param name="vaBalances">(out) array of balances.</param>
        /// <param name="aAcct">The account to download for.</param>
        /// <returns>The error number if error.</returns>
        public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
        {
            vaBalances = null;

            // Guards against use before login, after logout or after a failed login, all of which
            // leave a token empty.
            if ((string.IsNullOrEmpty(m_sPermutation)) || (string.IsNullOrEmpty(m_sCreditPolicy)))
                return ScraperResult.Failure;

            HttpHeader[] vHeaders = new HttpHeader[2];
            vHeaders[0] = new HttpHeader("X-GWT-Module-Base", "https://mein.advanzia.com/advanzia-credit/credit/");
            vHeaders[1] = new HttpHeader("X-GWT-Permutation", m_sPermutation);
            // requestTransactionList returns both the balance and the transactions;
            // OnDownloadStatement sends the same call and reads the same offsets.
            string sBody = "7|0|4|https://mein.advanzia.com/advanzia-credit/credit/|" + m_sCreditPolicy + "|ict.advanzia.client.credit.rpc.CreditService|requestTransactionList|1|2|3|4|0|";
            string sResponse = HttpPost("https://mein.advanzia.com/advanzia-credit/credit/creditService", "text/x-gwt-rpc", sBody, "UTF-8", vHeaders);

            TraceLine("---DownloadBalances---");
            TraceLine(sResponse);

            if (!_IsOK(sResponse))
                return ScraperResult.Failure;

            string[] vResultValues;
            string[] vStringsValues;
            _ParseResponse(sResponse, out vResultValues, out vStringsValues);

            if (vResultValues == null || vStringsValues == null)
                return ScraperResult.Failure;
            if (vResultValues.Length < 10)
                return ScraperResult.Failure;

            SepaBalance aBalance = null;
            // The value 8 from the end is a 1-based string index for the balance text. When it is
            // 0 or less, the balance comes from the newest invoice instead, which costs one more
            // RPC post.
            int nCreditLimitIndex = System.Convert.ToInt32(vResultValues[vResultValues.Length - 8]);
            if (nCreditLimitIndex > 0)
                aBalance = _GetBalance(vStringsValues[nCreditLimitIndex - 1],false);
            else
                aBalance = _GetLastInvoiceValue();

            // On success the array always has exactly one entry; the balance itself is never null
            // here, since _GetLastInvoiceValue falls back to a zero EUR balance.
            vaBalances = new SepaBalance[1];
            vaBalances[0] = aBalance;
            return ScraperResult.Success;
        }

        /// <summary>
        /// DownloadStatement when available, otherwise generated new from credit entries.
        /// </summary>
        /// <param name="aStmt">(out) the downloaded statement.</param>
        /// <param name="aAcct">The account to download for.</param>
        /// <param name="tFromDate">From the specified date.</param>
        /// <returns>The error number if error.</returns>
        public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
        {
            aStmt = null;

            if ((string.IsNullOrEmpty(m_sPermutation)) || (string.IsNullOrEmpty(m_sCreditPolicy)))
                return ScraperResult.Failure;

            HttpHeader[] vHeaders = new HttpHeader[2];
            vHeaders[0] = new HttpHeader("X-GWT-Module-Base", "https://mein.advanzia.com/advanzia-credit/credit/");
            vHeaders[1] = new HttpHeader("X-GWT-Permutation", m_sPermutation);
            string sBody = "7|0|4|https://mein.advanzia.com/advanzia-credit/credit/|" + m_sCreditPolicy + "|ict.advanzia.client.credit.rpc.CreditService|requestTransactionList|1|2|3|4|0|";
            string sResponse = HttpPost("https://mein.advanzia.com/advanzia-credit/credit/creditService", "text/x-gwt-rpc", sBody, "UTF-8", vHeaders);

            TraceLine("---DownloadStatement---");
            TraceLine(sResponse);

            if (!_IsOK(sResponse))
                return ScraperResult.Failure;

            string[] vResultValues;
            string[] vStringsValues;
            _ParseResponse(sResponse, out vResultValues, out vStringsValues);

            if (vResultValues == null || vStringsValues == null)
                return ScraperResult.Failure;
            if (vResultValues.Length < 10)
                return ScraperResult.Failure;

            SepaBalance aBalance = null;
            // Same balance lookup as OnDownloadBalances, so both methods report the same figure
            // for the same reply.
            int nCreditLimitIndex = System.Convert.ToInt32(vResultValues[vResultValues.Length - 8]);
            if (nCreditLimitIndex > 0)
                aBalance = _GetBalance(vStringsValues[nCreditLimitIndex - 1],false);
            else
                aBalance = _GetLastInvoiceValue();

            // The transaction count sits 10 places from the end; the loop below trusts it to index
            // backwards into the value array.
            int nTransactionCount = System.Convert.ToInt32(vResultValues[vResultValues.Length - 10]);

            //credit report
            aStmt = new SepaStatement("Rpt");
            aStmt.Account = aAcct;
            aStmt.Balances.Add(aBalance);

            for (int n = 0; n < nTransactionCount; n++)
            {
                // Each transaction takes 7 values, walking backwards from 11 before the end. With
                // 30 values, transaction 0 has nIndex 19: the amount is at [18], the description
                // index at [17], the value date at [15] and the booking date at [13]. Transaction
                // 1 has nIndex 12: [11], [10], [8], [6].
                int nIndex = vResultValues.Length - 11 - n * 7;
                string sValue = vResultValues[nIndex - 1];
                // The description is another 1-based lookup into the string table.
                string sDescription = vStringsValues[System.Convert.ToInt32(vResultValues[nIndex - 2]) - 1];
                string sValueDate = vResultValues[nIndex - 4];
                string sBookingDate = vResultValues[nIndex - 6];

                SepaTransactionDetails aDetails = new SepaTransactionDetails();
                SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aDetails);
                aEntry.ValueDate = _GetDateTime(sValueDate);
                aEntry.BookingDate = _GetDateTime(sBookingDate);
                aEntry.Status = "BOOK";
                // The parsed amount is negated, with true passed as ParseValue's flag, the same
                // sign change _GetEURSepaAmount applies to balances.
                aEntry.Amount.SetValue(-1 * ScraperUtil.ParseValue(sValue, true));
                aEntry.Amount.Currency = "EUR";
                // The remittance text is passed through ScraperUtil.Trim with a limit of 140.
                aDetails.RemittanceInformation = ScraperUtil.Trim(sDescription, 140);

                aStmt.Entries.InsertEntry(aEntry, true);
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Returns the amount of the invoice with the greatest year and month. Any failed or short
        /// reply gives a zero EUR balance instead of null, so callers always get a value.
        /// </summary>
        protected SepaBalance _GetLastInvoiceValue()
        {
            SepaBalance aBalance = _GetEmptySepaBalance();

            HttpHeader[] vHeaders = new HttpHeader[2];
            vHeaders[0] = new HttpHeader("X-GWT-Module-Base", "https://mein.advanzia.com/advanzia-credit/credit/");
            vHeaders[1] = new HttpHeader("X-GWT-Permutation", m_sPermutation);
            string sBody = "7|0|4|https://mein.advanzia.com/advanzia-credit/credit/|" + m_sCreditPolicy + "|ict.advanzia.client.credit.rpc.CreditService|requestInvoiceList|1|2|3|4|0|";
            string sResponse = HttpPost("https://mein.advanzia.com/advanzia-credit/credit/creditService", "text/x-gwt-rpc", sBody, "UTF-8", vHeaders);

            TraceLine("---LastInvoice---");
            TraceLine(sResponse);

            if (!_IsOK(sResponse))
                return aBalance;

            string[] vResultValues;
            string[] vStringsValues;
            _ParseResponse(sResponse, out vResultValues, out vStringsValues);

            if (vResultValues == null || vStringsValues == null)
                return aBalance;
            if (vResultValues.Length < 6)
                return aBalance;

            bool fbNotFirst = false;
            string sRecMaturityDate = null;
            int nYear = 0;
            int nMonth = 0;

            // Integer division fixes how many 16-value invoice records fit after 14 values of
            // overhead: 46 values give 2 invoices, while 20 values give 0 and fall through to the
            // zero balance.
            int nInvoiceCount = (vResultValues.Length - 14) / 16;
            if (nInvoiceCount > 0)
            {
                for (int n = 0; n < nInvoiceCount; n++)
                {
                    // Invoice n occupies the 16 values ending at Length - 13 - 16n. The raw value
                    // at nIndex-1 (held in sRecMaturityDate) is later parsed as the amount, the
                    // year is at nIndex-15 and the month at nIndex-11.
                    int nIndex = vResultValues.Length - 13 - n * 16;
                    string sRecOutstndngBlncTyp = vResultValues[nIndex - 1];
                    int anRecOutstndngBlncYr = System.Convert.ToInt32(vResultValues[nIndex - 15]);
                    int anRecOutstndngBlncMnth = System.Convert.ToInt32(vResultValues[nIndex - 11]);

                    if (fbNotFirst)
                    {
                        // The comparisons are strict, so on an equal year and month the earlier
                        // record wins. (Y, 12) followed by (Y+1, 1) picks the second record,
                        // because the year is compared before the month.
                        if (anRecOutstndngBlncYr > nYear)
                        {
                            sRecMaturityDate = sRecOutstndngBlncTyp;
                            nYear = anRecOutstndngBlncYr;
                            nMonth = anRecOutstndngBlncMnth;
                        }
                        else if (anRecOutstndngBlncYr == nYear)
                        {
                            if (anRecOutstndngBlncMnth > nMonth)
                            {
                                sRecMaturityDate = sRecOutstndngBlncTyp;
                                nYear = anRecOutstndngBlncYr;
                                nMonth = anRecOutstndngBlncMnth;
                            }
                        }
                    }
                    else
                    {
                        sRecMaturityDate = sRecOutstndngBlncTyp;
                        nYear = anRecOutstndngBlncYr;
                        nMonth = anRecOutstndngBlncMnth;
                        fbNotFirst = true;
                    }
                }
            }

            if (fbNotFirst)
                aBalance = _GetBalance(sRecMaturityDate, true);

            return aBalance;
        }

        /// <summary>
        /// Downloads the list of 
        /// generally PDF documents. 
        /// </summary>
        /// <param name="jsDocList">(out) The JSON response containing document list.</param>
        /// <param name="aAcct">The account to download for.</param>
        /// <param name="tFromDate">From the specified date.</param>
        /// <returns>The error number if error.</returns>
        public override ScraperResult OnDownloadDocumentList(out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
        {
            jsDocList = null;

            if ((string.IsNullOrEmpty(m_sPermutation)) || (string.IsNullOrEmpty(m_sCreditPolicy)))
                return ScraperResult.Failure;

            HttpHeader[] vHeaders = new HttpHeader[2];
            vHeaders[0] = new HttpHeader("X-GWT-Module-Base", "https://mein.advanzia.com/advanzia-credit/credit/");
            vHeaders[1] = new HttpHeader("X-GWT-Permutation", m_sPermutation);
            string sBody = "7|0|4|https://mein.advanzia.com/advanzia-credit/credit/|" + m_sCreditPolicy + "|ict.advanzia.client.credit.rpc.CreditService|requestInvoiceList|1|2|3|4|0|";
            string sResponse = HttpPost("https://mein.advanzia.com/advanzia-credit/credit/creditService", "text/x-gwt-rpc", sBody, "UTF-8", vHeaders);

            TraceLine("---DownloadDocumentList---");
            TraceLine(sResponse);

            if (!_IsOK(sResponse))
                return ScraperResult.Failure;

            string[] vResultValues;
            string[] vStringsValues;
            _ParseResponse(sResponse, out vResultValues, out vStringsValues);

            if (vResultValues == null || vStringsValues == null)
                return ScraperResult.Failure;
            if (vResultValues.Length < 6)
                return ScraperResult.Failure;

            // Uses the same 16-value invoice layout and count as _GetLastInvoiceValue;
            // OnDownloadDocument must keep reading identical offsets to find what this method
            // lists.
            int nInvoiceCount = (vResultValues.Length - 14) / 16;
            if (nInvoiceCount > 0)
            {
                // With no invoice records, jsDocList stays null even though the method returns
                // Success.
                jsDocList = new JsonArray();

                for (int n = 0; n < nInvoiceCount; n++)
                {
                    int nIndex = vResultValues.Length - 13 - n * 16;
                    // The record type is a 1-based string table index at nIndex-5; only records
                    // whose type is "Rechnung" become documents.
                    string sType = vStringsValues[System.Convert.ToInt32(vResultValues[nIndex - 5]) - 1];

                    if (sType.Equals("Rechnung"))
                    {
                        JsonObject js = new JsonObject();
                        js["FileTp"] = "SPDF";
                        DateTime dt = _GetDateTime(vResultValues[nIndex - 7]);
                        // The creation date is the decoded date at nIndex-7 moved back 17 days.
                        js["CreDt"] = JsonDate.ToDateString(dt.AddDays(-17));//Rechnungsstellung
                        // The month at nIndex-11 must be 1 or more, since it indexes MONTHS_NAMES
                        // at month minus 1. The title is that name, a space and the raw year
                        // value.
                        js["FileTtl"] = ScraperAdvanzia.MONTHS_NAMES[System.Convert.ToInt32(vResultValues[nIndex - 11]) - 1] + " " + vResultValues[nIndex - 15];
                        // The year and month stored here are the keys OnDownloadDocument matches
                        // against when it fetches the file.
                        js["ElctrncStmtYr"] = System.Convert.ToInt32(vResultValues[nIndex - 15]);
                        js["ElctrncSeqNb"] = System.Convert.ToInt32(vResultValues[nIndex - 11]);

                        jsDocList.Add(js);
                    }
                }
            }

            return ScraperResult.Success;
        }

        /// <summary>
        /// Downloads the specified document as PDF.
        /// </summary>
        /// <param name="vbPDF">(out) The downloaded PDF buffer.</param>
        /// <param name="aAcct">The account to download for.</param>
        /// <param name="jsDoc">The JSON containing specific document identifiers.</param>
        /// <returns>The error number if error.</returns>
        public override ScraperResult OnDownloadDocument(out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
        {
            vbPDF = null;

            // A missing descriptor is a caller error and throws, while a descriptor missing its
            // keys or holding zero values only returns Failure.
            if (jsDoc == null)
                throw new ArgumentNullException();
            if (!jsDoc.HasOwnProperty("ElctrncStmtYr") || !jsDoc.HasOwnProperty("ElctrncSeqNb"))
                return ScraperResult.Failure;
            int nYear = (int)jsDoc["ElctrncStmtYr"];
            int nMonth = (int)jsDoc["ElctrncSeqNb"];
            if (nYear == 0 || nMonth == 0)
                return ScraperResult.Failure;

            if ((string.IsNullOrEmpty(m_sPermutation)) || (string.IsNullOrEmpty(m_sCreditPolicy)))
                return ScraperResult.Failure;

            HttpHeader[] vHeaders = new HttpHeader[2];
            vHeaders[0] = new HttpHeader("X-GWT-Module-Base", "https://mein.advanzia.com/advanzia-credit/credit/");
            vHeaders[1] = new HttpHeader("X-GWT-Permutation", m_sPermutation);
            // The invoice list is fetched again because the descriptor holds only year and month,
            // not the server-side id needed for the PDF request.
            string sBody = "7|0|4|https://mein.advanzia.com/advanzia-credit/credit/|" + m_sCreditPolicy + "|ict.advanzia.client.credit.rpc.CreditService|requestInvoiceList|1|2|3|4|0|";
            string sResponse = HttpPost("https://mein.advanzia.com/advanzia-credit/credit/creditService", "text/x-gwt-rpc", sBody, "UTF-8", vHeaders);

            TraceLine("---DownloadDocument---");
            TraceLine(sResponse);

            if (!_IsOK(sResponse))
                return ScraperResult.Failure;

            string[] vResultValues;
            string[] vStringsValues;
            _ParseResponse(sResponse, out vResultValues, out vStringsValues);

            if (vResultValues == null || vStringsValues == null)
                return ScraperResult.Failure;
            if (vResultValues.Length < 6)
                return ScraperResult.Failure;

            int nInvoiceCount = (vResultValues.Length - 14) / 16;
            string sId = null;
            if (nInvoiceCount > 0)
            {
                for (int n = 0; n < nInvoiceCount; n++)
                {
                    int nIndex = vResultValues.Length - 13 - n * 16;
                    string sType = vStringsValues[System.Convert.ToInt32(vResultValues[nIndex - 5]) - 1];

                    if (sType.Equals("Rechnung"))
                    {
                        int nInvoiceYear = System.Convert.ToInt32(vResultValues[nIndex - 15]);
                        int nInvoiceMonth = System.Convert.ToInt32(vResultValues[nIndex - 11]);
                        if (nInvoiceYear == nYear && nInvoiceMonth == nMonth)
                        {
                            // The id is the string table entry whose 1-based index is at
                            // nIndex-12; the first "Rechnung" record with a matching year and
                            // month wins.
                            sId = vStringsValues[System.Convert.ToInt32(vResultValues[nIndex - 12]) - 1];
                            break;
                        }
                    }
                }
            }

            if (sId == null)
                return ScraperResult.Failure;

            string sUrl = "https://mein.advanzia.com/advanzia-credit/creditServlet?action=openAsPdf&id=" + sId;
            // vbPDF is whatever HttpGetRaw returns for the servlet URL; the id is appended to it
            // as read from the string table.
            vbPDF = HttpGetRaw(sUrl);

            return ScraperResult.Success;
        }

        /// <summary>
        /// Log out.
        /// </summary>
        public override void OnLogout()
        {
            // Without both tokens no logout request is sent and the state is left as it is.
            if ((!string.IsNullOrEmpty(m_sPermutation)) && (!string.IsNullOrEmpty(m_sCreditPolicy)))
            {
                HttpHeader[] vHeaders = new HttpHeader[2];
                vHeaders[0] = new HttpHeader("X-GWT-Module-Base", "https://mein.advanzia.com/advanzia-credit/credit/");
                vHeaders[1] = new HttpHeader("X-GWT-Permutation", m_sPermutation);
                string sBody = "7|0|4|https://mein.advanzia.com/advanzia-credit/credit/|" + m_sCreditPolicy + "|ict.advanzia.client.credit.rpc.CreditService|logout|1|2|3|4|0|";
                string sResponse = HttpPost("https://mein.advanzia.com/advanzia-credit/credit/creditService", "text/x-gwt-rpc", sBody, "UTF-8", vHeaders);

                TraceLine("---Logout---");
                TraceLine(sResponse);

                // The reply is checked but the result is ignored, so the tokens are cleared even
                // when the server rejects the logout.
                _IsOK(sResponse);

                _ClearState();
            }
        }
     #endregion

     #region General_Methods
        /// <summary>
        /// Emptying either token is enough to make every download guard and OnLogout skip their
        /// work until the next login.
        /// </summary>
        private void _ClearState()
        {
            m_sPermutation = null;
            m_sCreditPolicy = null;
        }

        /// <summary>
        /// Splits a reply such as //OK[5,0,["a"],0,7] into values and strings. The text between the
        /// first '[' and the second '[' is split on commas, giving {"5","0",""}; the trailing empty
        /// entry counts in the Length-based offsets used by callers. The strings stay null when a
        /// ']' does not follow the second '[', and both outputs stay null when either '[' is
        /// missing.
        /// </summary>
        private static void _ParseResponse(string sResponse, out string[] vResultValues, out string[] vStringsValues)
        {
            vResultValues = null;
            vStringsValues = null;

            int nStartIndex = sResponse.IndexOf('[');
            if (nStartIndex == -1)
                return;
            int nStopIndex = sResponse.IndexOf('[', nStartIndex + 1);
            if (nStopIndex == -1)
                return;
            string sResults = sResponse.Substring(nStartIndex + 1, nStopIndex - nStartIndex - 1);
            vResultValues = sResults.Split(',');

            if (sResponse.IndexOf(']', nStopIndex + 1) == -1)
                return;
            string sStrings = sResponse.Substring(nStopIndex + 1);
            vStringsValues = _GetStrings(sStrings);
        }

        /// <summary>
        /// Collects every double-quoted string in order with a small state machine. Text outside
        /// quotes, such as the commas and the closing ],0,7], is skipped. Inside quotes, a
        /// backslash escapes the next character: \r and \n become CR and LF, an escaped quote is
        /// kept, and any other escaped character is kept as itself. A final string with no closing
        /// quote is dropped.
        /// </summary>
        private static string[] _GetStrings(string sStringsData)
        {
            bool fbEscape = false;
            StringBuilder sbValue = null;

            List<string> vsStrings = new List<string>();
            for (int n = 0; n < sStringsData.Length; n++)
            {
                char ch = sStringsData[n];
                if (sbValue != null)
                {
                    if (ch == '"')
                    {
                        if (fbEscape)
                        {
                            fbEscape = false;
                            sbValue.Append(ch);
                        }
                        else
                        {
                            vsStrings.Add(sbValue.ToString());
                            sbValue = null;
                        }
                    }
                    else
                    {
                        if (fbEscape)
                        {
                            fbEscape = false;
                            if (ch == 'r')
                                ch = '\r';
                            else if (ch == 'n')
                                ch = '\n';
                            sbValue.Append(ch);
                        }
                        else if (ch == '\\')
                            fbEscape = true;
                        else
                            sbValue.Append(ch);
                    }
                }
                else if (ch == '"')
                    sbValue = new StringBuilder();
            }
            return vsStrings.ToArray();
        }

        private static bool _IsOK(string sResponse)
        {
            // A reply that does not start with this exact prefix, including one with leading
            // whitespace, counts as a failure.
            return sResponse.StartsWith("//OK[");
        }

        /// <summary>
        /// Reads a balance from markup: the text between "Saldo:" and the next "&lt;br", then the
        /// credit limit between "Kreditlimit :" and the next "&lt;/p". The offsets 6 and 13 are the
        /// marker lengths. Each piece must be "number currency"; a missing marker returns null.
        /// </summary>
        private static SepaBalance _GetBalanceFromHtml(string sDiv)
        {
            int nIndex = sDiv.IndexOf("Saldo:");
            if (nIndex == -1)
                return null;
            int nStop = sDiv.IndexOf("<br", nIndex);
            if (nStop == -1)
                return null;
            string sBalanceHtml = sDiv.Substring(nIndex + 6, nStop - nIndex - 6);
            int mStart = sDiv.IndexOf("Kreditlimit :", nStop);
            if (mStart == -1)
                return null;
            int mStop = sDiv.IndexOf("</p", mStart);
            if (mStop == -1)
                return null;
            string sCreditLimitHtml = sDiv.Substring(mStart + 13, mStop - mStart - 13);

            SepaAmount aSepaAmount = _GetSepaAmount(sBalanceHtml, true);
            // The balance is negated but the credit limit keeps its sign.
            SepaAmount aSepaCreditLineAmount = _GetSepaAmount(sCreditLimitHtml, false);
            return _GetSepaBalance(aSepaAmount, SepaBalanceType.ClosingAvailable, aSepaCreditLineAmount);
        }

        private static SepaBalance _GetBalance(string sValue, bool fUS)
        {
            return _GetSepaBalance(_GetEURSepaAmount(sValue, fUS), SepaBalanceType.ClosingAvailable, null);
        }

        /// <summary>
        /// Tries each entry of ScraperAdvanzia.CREDIT_NOCACHE_NAMES in order and stops at the first
        /// that yields an all-hex value. Because this is a do-while loop, the array needs at least
        /// one entry.
        /// </summary>
        private static string _GetPermutation(string sCreditNocache)
        {
            string retval = null;

            int i = 0;
            do
            {
                retval = _GetPermutation(sCreditNocache, ScraperAdvanzia.CREDIT_NOCACHE_NAMES[i]);
                i++;
            } while (i < ScraperAdvanzia.CREDIT_NOCACHE_NAMES.Length && (retval == null || !_StringIsHex(retval)));

            return retval;
        }

        private static bool _StringIsHex(string sValue)
        {
            // \A and \Z require the whole string to be hex digits, so an extracted value with
            // other characters makes the loop try the next name.
            return System.Text.RegularExpressions.Regex.IsMatch(sValue, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        private static string _GetPermutation(string sCreditNocache, string sName)
        {
            string retval = null;
            int iIndex = sCreditNocache.IndexOf(sName);
            if (iIndex != -1)
            {
                // Takes the 32 characters that start 6 characters after the start of the match,
                // whatever the name's length. Substring throws if fewer than 32 characters remain.
                retval = sCreditNocache.Substring(iIndex + 6, 32);
            }
            return retval;
        }

        private static string _GetPolicy(string sPolicies, string sName)
        {
            string retval = null;
            int iIndex = sPolicies.IndexOf(sName);
            if (iIndex != -1)
            {
                // Skips the name plus two more characters and takes the next 32. For
                // 'creditService', which is 15 characters long including its quotes, the token
                // starts 17 characters after the match.
                retval = sPolicies.Substring(iIndex + sName.Length + 2, 32);
            }
            return retval;
        }

        private static SepaBalance _GetSepaBalance(SepaAmount aSepaAmount, SepaBalanceType nBalanceType, SepaAmount aCreditLineAmount)
        {
            // The balance is stamped with the local current time rather than any time taken from
            // the reply.
            SepaBalance aBalance = new SepaBalance(aSepaAmount.Value, aSepaAmount.Currency, DateTime.Now, nBalanceType);
            if (aCreditLineAmount != null)
            {
                aBalance.CreditLineAmount.Amount = aCreditLineAmount.Amount;
                aBalance.CreditLineAmount.Currency = aCreditLineAmount.Currency;
            }
            return aBalance;
        }
        /// <summary>
        /// Used as the fallback when the invoice list gives no usable amount.
        /// </summary>
        private static SepaBalance _GetEmptySepaBalance()
        {
            return new SepaBalance(0, "EUR", DateTime.Now, SepaBalanceType.ClosingAvailable);
        }

        private static SepaAmount _GetEURSepaAmount(string sInput, bool fUS)
        {
            // The parsed value is always negated and the currency is fixed to EUR; fUS is passed
            // straight through to ScraperUtil.ParseValue.
            decimal dAmount = -1 * ScraperUtil.ParseValue(sInput, fUS);
            string sCurrency = "EUR";
            SepaAmount aSepaAmount = new SepaAmount("Amt", true);
            aSepaAmount.SetValue(dAmount);
            aSepaAmount.Currency = sCurrency;
            return aSepaAmount;
        }

        private static SepaAmount _GetSepaAmount(string sInput, bool bNegate)
        {
            sInput = sInput.Trim();
            // The input must contain a space after trimming: the text before the first space is
            // the number and the rest is the currency. With no space the index is -1 and Substring
            // throws.
            int xIndex = sInput.IndexOf(" ");
            decimal dAmount = ScraperUtil.ParseValue(sInput.Substring(0, xIndex), false);
            string sCurrency = sInput.Substring(xIndex + 1);

            SepaAmount aSepaAmount = new SepaAmount("Amt", true);
            if (bNegate)
                dAmount *= -1;
            aSepaAmount.SetValue(dAmount);
            aSepaAmount.Currency = sCurrency;

            return aSepaAmount;
        }

        private static DateTime _GetDateTime(string value)
        {
            // Drops the first and last character, so an encoded value must be at least 3
            // characters long: the digits sit between one leading and one trailing delimiter.
            value = value.Substring(1, value.Length - 2);
            return JsonDate.SetTime(_GetLongDate(value));
        }

        /// <summary>
        /// Reads the digits as a big-endian base-64 number, 6 bits per character. "BB" gives 1,
        /// then 1 shifted left 6 OR 1, which is 65. The string must be non-empty.
        /// </summary>
        private static long _GetLongDate(string value)
        {
            int index = 0;
            long rawValue = _Base64Value(value[index++]);
            int len = value.Length;
            while (index < len)
            {
                // Scootch over a little.
                rawValue <<= 6;
                rawValue |= _Base64Value(value[index++]);
            }

            return rawValue;
        }

        private static int _Base64Value(char digit)
        {
            // Maps A-Z to 0-25, characters from 'a' upward to 26 and above (so a-z give 26-51),
            // digits to 52-61, '$' to 62, and any other character to 63.
            if (digit >= 'A' && digit <= 'Z')
                return digit - 'A';

            if (digit >= 'a')
                return digit - 'a' + 26;

            if (digit >= '0' && digit <= '9')
                return digit - '0' + 52;

            return (digit == '$') ? 62 : 63;
        }

	 #endregion
    }
}
