/*
 * Logs a user into a banking REST API with a password grant and a second factor, then reads the
 * account, the balance, transactions and PDF statements, and maps them onto SEPA account, balance
 * and statement objects. Login spans three calls: OnLogin without an MFA token asks the user to
 * choose app or SMS, OnLogin again sends the chosen challenge, and OnContinueLogin trades the
 * token and any TAN for a bearer access token. The access token, MFA token, host, user id and
 * challenge are kept in fields between those calls, and the later download methods rely on the
 * access token and cached balance set at login.
 */
using System;
using System.Collections.Generic;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Supa;


namespace Galvira.Scraper
{
	public class ScraperSessionN26 : ScraperSession
	{
		/// <summary>
		/// Restores only the access token and the cached balance; MFA state is not persisted, so a
		/// login interrupted between calls cannot resume after a reload.
		/// </summary>
		public override void OnLoad (JsonObject js)
		{
			m_sAccessToken = (string)js["m_sAccessToken"];
			m_aBalance = SupaConverter.ProduceBalance ((JsonObject)js["m_aBalance"]);
		}

		/// <summary>
		/// Mirrors OnLoad, writing the same two keys.
		/// </summary>
		public override void OnSave (JsonObject js)
		{
			js["m_sAccessToken"] = m_sAccessToken;
			js["m_aBalance"] = SupaConverter.ProduceJson (m_aBalance);
		}

		//------------------------

		public override ScraperResult OnLogin (out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			// Clearing these first means a failed login never leaves a previous session's token or
			// balance behind.
			vAccts = null;
			m_sAccessToken = null;
			m_aBalance = null;

			SetCredentials ("YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET");

			string r = null;
			JsonObject jsResp = null;
			UrlQueryParams q;

			// Login?

			if (String.IsNullOrEmpty (m_sMfaToken))
			{
				string sUsername = (string)jsCredential["UserID"];
				string sPassword = (string)jsCredential["Password"];

				q = new UrlQueryParams ();
				q.Add ("username", sUsername);
				q.Add ("password", sPassword);
				q.Add ("grant_type", "password");

				// Error responses are turned off as exceptions so their JSON body can be read and
				// reported as a LoginFailure; the flag is restored right after.
				ThrowOnHttpError = false;
				r = HttpPostQuery ("https://api.tech26.de/oauth2/token", q);
				ThrowOnHttpError = true;

				jsResp = JsonObject.Parse (r);

				// A successful password grant is expected to return an MFA token, host and user
				// id; a missing token is the only failure test, and the stored token also decides
				// which branch the next OnLogin call takes.
				m_sMfaToken = (string)jsResp["mfaToken"];
				m_sHostUrl = (string)jsResp["hostUrl"];
				m_sUserId = (string)jsResp["userId"];

				if (String.IsNullOrEmpty (m_sMfaToken))
				{
					string sError = (string)jsResp["error"];
					string sErrorDesc = (string)jsResp["error_description"];
					return new ScraperResult (ScraperResultCode.LoginFailure, sErrorDesc, r);
				}

				// The choice codes offered here come back in jsCredential under TANPROCCODE on the
				// next OnLogin call and are sent unchanged as the challenge type.
				var list = new List <ScraperResultQueryChoice> ();
				list.AddRange (
					new ScraperResultQueryChoice[]
					{
						new ScraperResultQueryChoice (TANPROCCODE_APP, Txt.Get ("ScraperSessionN26_TanMediaApp"), false),
						new ScraperResultQueryChoice (TANPROCCODE_SMS, Txt.Get ("ScraperSessionN26_TanMediaSMS"), false)
					}
				);

				var aResult = new ScraperResult (ScraperResultCode.QueryResponseNeeded, null, null);
				aResult.SetQuery (TANPROCCODE, Txt.Get ("ScraperSessionN26_SelectTanMediaHeading"), Txt.Get ("ScraperSessionN26_SelectTanMediaPrompt"), null, list.ToArray ());
				return aResult;
			}

			// Challenge?

			string sChallengeType = jsCredential.GetIfNotEmpty (TANPROCCODE);

			// The challenge body is JSON posted to the host returned by the password grant, unlike
			// the form-encoded token requests.
			var jsChallenge = new JsonObject ();
			jsChallenge["mfaToken"] = m_sMfaToken;
			jsChallenge["userId"] = m_sUserId;
			jsChallenge["client_id"] = m_sUserId;
			jsChallenge["challengeType"] = sChallengeType;

			var aHttpReq = new HttpRequest (m_sHostUrl + "/api/mfa/challenge", "POST", null);
			aHttpReq.SetPostData (jsChallenge.ToByteArray (), "application/json; charset=utf-8", null);
			ThrowOnHttpError = false;
			HttpSendRequest (aHttpReq, false);

			if (aHttpReq.ResponseData != null)
			{
				// The body is decoded only when one arrived.
				r = ContentEncoding.GetString (aHttpReq.ResponseData);
			}
			ThrowOnHttpError = true;

			jsResp = JsonObject.Parse (r);

			m_sChallengeType = (string)jsResp["challengeType"];
			if (String.IsNullOrEmpty (m_sChallengeType))
			{
				// Dropping the MFA token sends the next OnLogin call back to the password step.
				m_sMfaToken = null;
				string sError = (string)jsResp["error"];
				string sErrorDesc = (string)jsResp["error_description"];
				return new ScraperResult (ScraperResultCode.LoginFailure, sErrorDesc, r);
			}

			// The comparison ignores case; "oob" (app approval) needs no typed TAN, and any other
			// type is treated as a code the user must enter.
			if (String.Compare (m_sChallengeType, TANPROCCODE_APP, true) == 0)
			{
				m_aChallengeTan = new ScraperResult (ScraperResultChallengeType.NoTAN, Txt.Get ("ScraperSessionN26_AppTanPrompt"), (byte[])null);
			}
			else
			{
				m_aChallengeTan = new ScraperResult (ScraperResultChallengeType.SimpleTAN, Txt.Get ("ScraperSessionN26_AppSMSPrompt"), (byte[])null);
			}

			// The stored result is reused by OnContinueLogin to know whether a TAN must be sent.
			return m_aChallengeTan;
		}

		/// <summary>
		/// Must follow a successful challenge step of OnLogin, since it reads the MFA token,
		/// challenge type and stored challenge result set there.
		/// </summary>
		public override ScraperResult OnContinueLogin (out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;

			JsonObject jsResp = null;

			// Login continuation?

			UrlQueryParams q = new UrlQueryParams ();
			q.Add ("mfaToken", m_sMfaToken);
			// The grant type joins a prefix and the challenge type, so "oob" gives "mfa_oob" and
			// "otp" gives "mfa_otp".
			q.Add ("grant_type", "mfa_" + m_sChallengeType);

			if (m_aChallengeTan.ChallengeType != ScraperResultChallengeType.NoTAN)
			{
				string sChallengeResponse = jsCredential.GetIfNotEmpty ("ChallengeResponse");
				if (String.IsNullOrEmpty (sChallengeResponse))
					throw new ArgumentException ();

				// The TAN goes in a parameter named after the challenge type, e.g. "otp" with the
				// code the user typed.
				q.Add (m_sChallengeType, sChallengeResponse);
			}

			ThrowOnHttpError = false;
			string r = HttpPostQuery ("https://api.tech26.de/oauth2/token", q);
			ThrowOnHttpError = true;
			// The MFA token is single-use here: it is cleared whatever the outcome, so a failed
			// attempt needs a fresh OnLogin.
			m_sMfaToken = null;

			jsResp = JsonObject.Parse (r);

			m_sAccessToken = (string)jsResp["access_token"];
			if (String.IsNullOrEmpty (m_sAccessToken))
			{
				string sError = (string)jsResp["error"];
				string sErrorDesc = (string)jsResp["error_description"];
				return new ScraperResult (ScraperResultCode.LoginFailure, sErrorDesc, r);
			}

			// Get Acct Data with access token

			SetBearerAuthentication (m_sAccessToken);

			r = HttpGet ("https://api.tech26.de/api/me");
			TraceLine (r);

			// The owner's name is joined from first and last name and becomes the account holder
			// name.
			var jsMe = JsonObject.Parse (r);
			string sFirstName = (string)jsMe["firstName"];
			string sLastName = (string)jsMe["lastName"];

			r = HttpGet ("https://api.tech26.de/api/accounts");
			TraceLine (r);
			var jsAcct = JsonObject.Parse (r);
			var list = new List <SepaAccount> ();
			// Only one account is built, from the single object the accounts endpoint returns.
			list.Add (_CreateAccount (jsAcct, sFirstName + " " + sLastName));
			vAccts = list.ToArray ();

			// The balance is cached with today's date so OnDownloadBalances can answer without
			// another request.
			double nBalance = (double)jsAcct["availableBalance"];
			if (!double.IsNaN (nBalance))
			{
				m_aBalance = new SepaBalance ((decimal)nBalance, "EUR", DateTime.Today, SepaBalanceType.ClosingAvailable);
			}

			return ScraperResult.Success;
		}

		/// <summary>
		/// Returns the balance cached at login, or NotSupported when none was captured.
		/// </summary>
		public override ScraperResult OnDownloadBalances (out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			if (m_aBalance != null)
			{
				vaBalances = new SepaBalance [1];
				vaBalances [0] = m_aBalance;
				return ScraperResult.Success;
			}

			vaBalances = null;
			return ScraperResult.NotSupported;
		}

		public override ScraperResult OnDownloadStatement (out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			aStmt = new SepaStatement ("Rpt");
			aStmt.Account = aAcct;
			// The balance cached at login is attached as the statement's only balance.
			aStmt.Balances.Add (m_aBalance);

			SetBearerAuthentication (m_sAccessToken);

			UrlQueryParams q = new UrlQueryParams ();
			q.Add ("limit", "1000");

			// The date range is added only for a positive time value, so a start date at or before
			// the epoch fetches the latest 1000 entries unfiltered up to now.
			double from = JsonDate.GetTime (tFromDate);
			if (from > 0)
			{
				q.Add ("from", ((long)from).ToString ());
				q.Add ("to", ((long)JsonDate.GetTime (DateTime.Now)).ToString ());
			}

			string r = HttpGet ("https://api.tech26.de/api/smrt/transactions?" + q.ToString ());
			TraceLine (r);

			var jsStmt = JsonArray.Parse (r);
			_InsertTransactions (aStmt, jsStmt);

			// Pending transactions are fetched in a second call and merged into the same
			// statement.
			r = HttpGet ("https://api.tech26.de/api/smrt/transactions?pending=true");
			TraceLine (r);

			jsStmt = JsonArray.Parse (r);
			_InsertTransactions (aStmt, jsStmt);

			return ScraperResult.Success;
		}

		public override ScraperResult OnDownloadDocumentList (out JsonArray jsDocList, SepaAccount aAcct, DateTime tFromDate)
		{
			jsDocList = new JsonArray ();
			SetBearerAuthentication (m_sAccessToken);

			string r = HttpGet ("https://api.tech26.de/api/statements");
			TraceLine (r);

			var jsStmts = JsonArray.Parse (r);

			// Statements become listable only once their month has passed: anything whose visible
			// time falls on or after midnight of the first of the current month is skipped.
			DateTime t1st = DateTime.Today;
			t1st = new DateTime (t1st.Year, t1st.Month, 1);
			foreach (JsonObject js in jsStmts)
			{
				DateTime tGenDate = JsonDate.SetTime ((double)js["visibleTS"]);
				if (tGenDate < t1st)
				{
					var jsDoc = new JsonObject ();
					jsDoc["FileTp"] = "SPDF";
					// The year, month and id map onto the statement-year, sequence and id fields;
					// the id is what OnDownloadDocument later reads back.
					jsDoc["CreDt"] = JsonDate.ToDateString (tGenDate); // generation date
					jsDoc["FileTtl"] = Txt.Get ("ScraperSessionN26_FileTitle");
					jsDoc["ElctrncStmtYr"] = js["year"];
					jsDoc["ElctrncSeqNb"] = js["month"];
					jsDoc["ElctrncStmtId"] = js["id"];
					jsDocList.Add (jsDoc);
				}
			}

			return ScraperResult.Success;
		}

		/// <summary>
		/// Expects a document entry produced by OnDownloadDocumentList and returns the raw PDF
		/// bytes for its statement id.
		/// </summary>
		public override ScraperResult OnDownloadDocument (out byte[] vbPDF, SepaAccount aAcct, JsonObject jsDoc)
		{
			if (jsDoc == null)
				throw new ArgumentNullException ();

			string id = (string)jsDoc["ElctrncStmtId"];
			if (String.IsNullOrEmpty (id))
				throw new InvalidOperationException ();

			SetBearerAuthentication (m_sAccessToken);
			vbPDF = HttpGetRaw ("https://api.tech26.de/api/statements/" + id);
			return ScraperResult.Success;
		}

		/// <summary>
		/// Clears all three session values so a later download would run without a token.
		/// </summary>
		public override void OnLogout ()
		{
			m_sMfaToken = null;
			m_sAccessToken = null;
			m_aBalance = null;
		}

		//--------------

		private SepaAccount _CreateAccount (JsonObject jsAccount, string sAcctHolderName)
		{
			SepaIBAN aIBAN = new SepaIBAN ((string)jsAccount["iban"]);
			SepaBIC aBIC = new SepaBIC ((string)jsAccount["bic"]);

			// Without both a usable IBAN and BIC no account is produced and null is returned.
			if (aIBAN.IsNull || aBIC.IsNull)
				return null;

			SepaAccount aAcct = new SepaAccount ();
			aAcct.IBAN = aIBAN;
			aAcct.Servicer.BIC = aBIC;
			aAcct.Currency = "EUR";
			aAcct.TypeCode = "CACC";
			aAcct.Name = Txt.Get ("ScraperSessionN26_AcctName");
			aAcct.Owner.Name = sAcctHolderName;

			// For German IBANs the bank code and account number are extracted from the IBAN and
			// stored as clearing and other id.
			if (aIBAN.CountryCode == "DE")
			{
				aAcct.Servicer.ClearingSystemMemberIdentification = SepaGermanIBAN.GetBankCode (aIBAN.IBAN);
				aAcct.OtherId = SepaGermanIBAN.GetAcctNo (aIBAN.IBAN);
			}

			return aAcct;
		}

		private void _InsertTransactions (SepaStatement aStmt, JsonArray jsTransactions)
		{
			foreach (JsonObject jsTran in jsTransactions)
			{
				var aEntry = _CreateEntry (jsTran);
				// Each transaction becomes one entry, in the order the array delivers them.
				aStmt.Entries.InsertEntry (aEntry, true);
			}
		}

		private SepaStatementEntry _CreateEntry (JsonObject jsTransaction)
		{
			var aXP = new SepaTransactionDetails ();
			var aEntry = SepaStatementEntry.CreateEntry (aXP);
			bool bPending = false;
			double visibleTS = (double)jsTransaction["visibleTS"];
			string cash26Status = (string)jsTransaction["cash26Status"];
			// A "PENDING" cash status forces pending and sets only a value date; otherwise the
			// pending flag comes from the JSON and the visible time serves as both booking and
			// value date.
			if (cash26Status == "PENDING")
			{
				bPending = true;
				aEntry.ValueDate = JsonDate.SetTime (visibleTS);
			}
			else
			{
				bPending = (bool)jsTransaction["pending"];
				aEntry.BookingDate = JsonDate.SetTime (visibleTS);
				aEntry.ValueDate = aEntry.BookingDate;
			}
			aEntry.Status = bPending ? "PDNG" : "BOOK";

			double nAmount = (double)jsTransaction["amount"];
			string sAmountCurr = (string)jsTransaction["currencyCode"];
			aEntry.Amount.SetValue ((decimal)nAmount);
			aEntry.Amount.Currency = sAmountCurr;

			double nOrigAmt = (double)jsTransaction["originalAmount"];
			string sOrigAmtCurr = (string)jsTransaction["originalCurrency"];
			// The original amount is recorded only when an original currency is given, and always
			// as a positive value.
			if (!String.IsNullOrEmpty (sOrigAmtCurr))
			{
				aXP.InstructedAmount.Amount = (decimal)Math.Abs (nOrigAmt);
				aXP.InstructedAmount.Currency = sOrigAmtCurr;
			}

			string sId = (string)jsTransaction["id"];
			// Hyphens are stripped from the id, so "a1-b2" becomes "a1b2".
			sId = sId.Replace ("-", "");
			aXP.TransactionIdentification = sId;

			string sRefTxt = (string)jsTransaction["referenceText"];
			// The reference text is cut to 140 characters and the merchant city below to 70.
			aXP.RemittanceInformation = ScraperUtil.Trim (sRefTxt, 140);

			string sMerchantName = (string)jsTransaction["merchantName"];
			string sMerchantCity = (string)jsTransaction["merchantCity"];
			// The partner name falls back to the merchant name when the transaction has no partner
			// name.
			string sPartnerName = (string)(jsTransaction["partnerName"] ?? (JsonValue)sMerchantName);
			string sPartnerIBAN = (string)jsTransaction["partnerIban"];
			string sPartnerBIC = (string)jsTransaction["partnerBic"];

			string [] vsAddr = null;
			if (!String.IsNullOrEmpty (sMerchantCity))
			{
				vsAddr = new string []
				{
					ScraperUtil.Trim (sMerchantCity, 70)
				};
			}

			// The sign of the amount picks the side: a negative amount fills the creditor fields,
			// zero or positive the debtor fields.
			if (nAmount < 0) // withdrawal
			{
				aXP.Creditor.Name = sPartnerName;
				aXP.Creditor.PostalAddress.AddressLines = vsAddr;

				if (SepaIBAN.IsValid (sPartnerIBAN))
				{
					aXP.CreditorAccount.IBAN = new SepaIBAN (sPartnerIBAN);
				}
				else
				{
					// A partner account number that is not a valid IBAN is still kept, as other
					// id.
					aXP.CreditorAccount.OtherId = sPartnerIBAN;
				}

				if (SepaBIC.IsValid (sPartnerBIC))
				{
					aXP.CreditorAgent.BIC = new SepaBIC (sPartnerBIC);
				}
			}
			else
			{
				aXP.Debtor.Name = sPartnerName;
				aXP.Debtor.PostalAddress.AddressLines = vsAddr;

				if (SepaIBAN.IsValid (sPartnerIBAN))
				{
					aXP.DebtorAccount.IBAN = new SepaIBAN (sPartnerIBAN);
				}
				else
				{
					aXP.DebtorAccount.OtherId = sPartnerIBAN;
				}

				if (SepaBIC.IsValid (sPartnerBIC))
				{
					aXP.DebtorAgent.BIC = new SepaBIC (sPartnerBIC);
				}
			}

			return aEntry;
		}

		//--------------

		private string m_sAccessToken;
		/// <summary>
		/// Set by OnContinueLogin and OnLoad; null until a balance was read.
		/// </summary>
		private SepaBalance m_aBalance;
		/// <summary>
		/// Holds the token between the password step and OnContinueLogin; its presence switches
		/// OnLogin to the challenge step.
		/// </summary>
		private string m_sMfaToken;
		private string m_sHostUrl;
		private string m_sUserId;
		/// <summary>
		/// The result returned for the challenge; its challenge type tells OnContinueLogin whether
		/// a TAN is required.
		/// </summary>
		private ScraperResult m_aChallengeTan;
		private string m_sChallengeType;

		/// <summary>
		/// The key used both for the method query and for reading the user's answer out of the
		/// credentials.
		/// </summary>
		private const string TANPROCCODE = "VerificationMethod";
		private const string TANPROCCODE_APP = "oob";
		private const string TANPROCCODE_SMS = "otp";
	}
}
