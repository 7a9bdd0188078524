/*
 * Logs in to a bank's web banking by replaying its HTML forms, then reads one account, its balance
 * and a CSV statement from the pages. Login takes two OnLogin calls: the first posts the user ID
 * with an XOR-encoded password and returns the challenge question as a query, and the second posts
 * the encoded answer and walks the menu frames to the account overview page. The challenge page,
 * the bank session id and that overview page are held in fields and saved and restored through
 * OnSave and OnLoad. The download methods read the account parameters back from the stored
 * overview page, so they need a completed login. OnLogout ends the bank session and clears all
 * three fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// Scraper login session for Bank of Scotland.
	/// </summary>
	public class ScraperSessionBankOfScotland : ScraperSession
	{
		public ScraperSessionBankOfScotland()
		{
		}

		/// <summary>
		/// Reads back the three keys OnSave writes, so a restored session keeps the challenge page
		/// the second OnLogin call needs and the overview page the download methods parse.
		/// </summary>
		public override void OnLoad(JsonObject js)
		{
			m_sChallengeHtmlPage = (string)js["m_sChallengeHtmlPage"];
			m_sFldSessionId = (string)js["m_sFldSessionId"];
			m_sAcctOverviewPage = (string)js["m_sAcctOverviewPage"];
		}

		/// <summary>
		/// Key names match the field names, so OnLoad reads each value back from the same entry.
		/// </summary>
		public override void OnSave(JsonObject js)
		{
			js["m_sChallengeHtmlPage"] = m_sChallengeHtmlPage;
			js["m_sFldSessionId"] = m_sFldSessionId;
			js["m_sAcctOverviewPage"] = m_sAcctOverviewPage;
		}

		/// <summary>
		/// Dispatches on state. When the credential carries an answer under INPUTFIELDNAME and a
		/// challenge page is stored, it runs the second stage. Otherwise it starts a fresh login,
		/// discarding any old challenge page, and returns QueryResponseNeeded with the scraped
		/// question instead of accounts.
		/// </summary>
		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;
			// Session id and overview page are cleared up front, so a failed login leaves no stale
			// session for the download methods.
			m_sFldSessionId = null;
			m_sAcctOverviewPage = null;

			string sUserID = (string)jsCredential["UserID"];
			string sPassword = (string)jsCredential["Password"];
			if (!string.IsNullOrEmpty((string)jsCredential[INPUTFIELDNAME]) && !string.IsNullOrEmpty(m_sChallengeHtmlPage))
			{
				// Response from challenge query
				return _LoginChallengeResponse(out vAccts, jsCredential);
			}

			// Clearing here means an answer supplied without a stored challenge page falls through
			// to a full login with user ID and password.
			m_sChallengeHtmlPage = null;
			if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPassword))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorMissingCredentials"), "Missing credentials!");
			}

			const string sUrlLogon = "https://banking.bankofscotland.de/netbankingde/RetailLoginHome.jsp";
			HttpGet(sUrlLogon);

			// Keeps everything up to and including the last slash of the logon URL, so relative
			// page names such as ENVLogin.jsp can be appended.
			string sBaseUri = sUrlLogon.Substring(0, sUrlLogon.LastIndexOf("/") + 1);
			string sUri = sBaseUri + "ENVLogin.jsp";
			string sResponse = HttpGet(sUri);

			string sAction = null;
			// The frmtoken form from the ENVLogin page is posted first; its response carries the
			// encryption key and reference inside script.
			var urp = ScraperHelper.ScrapeFormParams(out sAction, sResponse, "frmtoken", "name");
			if (string.IsNullOrEmpty(sAction))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorActionNotFound"), "Can't scrape frmtoken action from ENVLogin page:\n" + sResponse);
			}

			string sRes = HttpPostQuery(sAction, urp);

			// Scrape reference
			string sRef = _ScrapeValue(sRes, @"(?<=fldEncrReference\.value\s*=\s*')[^']*");
			// The lookbehind patterns make each match only the quoted value after the assignment.
			// _ScrapeValue returns null when a value is absent, and only the key is required.
			string sEncrKey = _ScrapeValue(sRes, @"(?<=fldEncrKey\.value\s*=\s*')[^']*");
			if (string.IsNullOrEmpty(sEncrKey))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorParamsNotFound"), "Can't get encryption key from ResponseRRLGN00:\n" + sRes);
			}

			// The logon form is scraped from the ENVLogin page fetched earlier, not from the
			// frmtoken response, and sAction is reused for its own target.
			urp = ScraperHelper.ScrapeFormParams(out sAction, sResponse, "frmLogon", "name");
			if (string.IsNullOrEmpty(sAction))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorActionNotFound"), "Can't scrape frmLogon action from ENVLogin page:\n" + sResponse);
			}

			// Encrypt password
			string sEncrPwd = _Encrypt(sPassword, sEncrKey);

			urp.Set("fldLoginUserId", sUserID);
			urp.Set("fldPassword", sEncrPwd);
			urp.Set("fldEncrKey", sEncrKey);
			urp.Set("fldEncrReference", sRef);

			// The response is kept in the field because the second stage scrapes its form, script
			// key and question from this page.
			m_sChallengeHtmlPage = HttpPostQuery(sAction, urp);

			// Scrape question
			string sQuestion = ScraperHelper.ScrapeInputValue(m_sChallengeHtmlPage, INPUTFIELDNAME);
			if (string.IsNullOrEmpty(sQuestion))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorQuestionNotFound"), "Can't scrape question from challenge page:\n" + m_sChallengeHtmlPage);
			}

			// The second OnLogin call reaches _LoginChallengeResponse only if the answer is put
			// under INPUTFIELDNAME in the credential.
			var crq = new ScraperResult(ScraperResultCode.QueryResponseNeeded);
			crq.SetQuery(INPUTFIELDNAME, ScraperBankOfScotland.NAME, sQuestion);
			return crq;
		}

		/// <summary>
		/// Second login stage: answers the challenge, then follows the chain RRLGN08, top frame,
		/// MYFORM1, frmLMenu (RRMNU02) and frmTxn (RRASM01) to the account overview, each step
		/// posting the form scraped from the previous response. It yields one account built from
		/// the overview's getaccountlist arguments and IBAN cell.
		/// </summary>
		private ScraperResult _LoginChallengeResponse(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;

			string sChallengeResponse = (string)jsCredential[INPUTFIELDNAME];

			string sAction = null;
			var urp = ScraperHelper.ScrapeFormParams(out sAction, m_sChallengeHtmlPage, "frmmain", "name");
			if (urp == null || string.IsNullOrEmpty(sAction))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorParamsNotFound"), "Can't scrape params from challenge page:\n" + m_sChallengeHtmlPage);
			}

			// The key and encoded reference are read only from text after the go() function
			// header, so earlier assignments matching the same patterns elsewhere in the page are
			// skipped.
			var rxgo = new Regex(@"function\s+go\s+\(\)\s*{");
			var mgo = rxgo.Match(m_sChallengeHtmlPage);
			if (!mgo.Success)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorParamsNotFound"), "Can't scrape function go from challenge page:\n" + m_sChallengeHtmlPage);
			}

			// Scrape params
			int iParamsFunc = mgo.Index + mgo.Value.Length;
			string sParams = m_sChallengeHtmlPage.Substring(iParamsFunc);

			string sEncrKey = _ScrapeValue(sParams, @"(?<=var\s+encrKey\s*=\s*')[^']*");
			string sEncr = _ScrapeValue(sParams, @"(?<=\.fldEncrQuesRefAnswer\.value\s*=\s*')[^']*");

			string sAnswer1 = "";

			string sQuestion = urp.GetValue(INPUTFIELDNAME);

			// The question's parentheses become start and end markers, for example a question
			// value '(Q1)' becomes '^Q1$'. The answer hash is then '^Q1$~' plus the encoded answer
			// plus '#'.
			sQuestion = sQuestion.Replace("(", "^");
			sQuestion = sQuestion.Replace(")", "$");

			string sEncrPwd = _Encrypt(sChallengeResponse, sEncrKey);
			string sEncrAnswerHash = sQuestion + "~" + sEncrPwd + "#";

			// Set new params
			urp.Set("fldanswer1", sAnswer1);
			urp.Set("fldEncrQuesRefAnswer", sEncr);
			urp.Set("fldRequestId", "RRLGN08");
			urp.Set("fldqsanswer", sEncrAnswerHash);
			urp.Set("fldqsanswerflag", "1");

			// The challenge page is cleared before posting, so the same page can't be answered
			// twice; any retry has to start over with user ID and password.
			m_sChallengeHtmlPage = null;
			string sResponse08 = HttpPostQuery(sAction, urp);

			// A non-empty err_message string in the response's script is treated as a rejected
			// answer and returned as the user message.
			string sError = _ScrapeValue(sResponse08, @"(?<=err_message\s*=\s*\x22)[^\x22]*");
			if (!string.IsNullOrEmpty(sError))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, sError, "Error in response RRLGN08:\n" + sResponse08);
			}

			string sDataId = ScraperHelper.ScrapeInputValue(sResponse08, "fldDataId");
			// The session id is stored because the statement request and OnLogout post it directly
			// without scraping it again.
			m_sFldSessionId = ScraperHelper.ScrapeInputValue(sResponse08, "fldSessionId");

			urp = ScraperHelper.ScrapeFormParams(out sAction, sResponse08, "frmmain", "name");
			if (string.IsNullOrEmpty(sAction))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorActionNotFound"), "Can't scrape action from RRLGN08 page:\n" + sResponse08);
			}

			string sRespTop = HttpPostQuery(sAction, urp);
			// The frame_top src is relative and is resolved against the same directory as the
			// logon URL.
			string sFrameUri = ScraperHelper.ScrapeAttribute(sRespTop, "frame", "frame_top", "name", "src");

			const string sUrlLogon = "https://banking.bankofscotland.de/netbankingde/RetailLoginHome.jsp";
			string sBaseUri = sUrlLogon.Substring(0, sUrlLogon.LastIndexOf("/") + 1);
			string sRespMyform = HttpGet(sBaseUri + sFrameUri);

			urp = ScraperHelper.ScrapeFormParams(out sAction, sRespMyform, "MYFORM1", "name");
			if (urp == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorParamsNotFound"), "Can't scrape params from frame:\n" + sRespMyform);
			}

			urp.Set("fldSessionId", m_sFldSessionId);
			urp.Set("fldDataId", sDataId);

			string sResponseMyform = HttpPostQuery(sAction, urp);

			urp = ScraperHelper.ScrapeFormParams(out sAction, sResponseMyform, "frmLMenu", "name");
			if (urp == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorParamsNotFound"), "Can't scrape params from RRMNU05 page:\n" + sResponseMyform);
			}

			urp.Set("fldDefTxnId", "ASM");
			urp.Set("fldRequestId", "RRMNU02");
			urp.Set("fldDataId", sDataId);

			string sResponseMNU02 = HttpPostQuery(sAction, urp);

			urp = ScraperHelper.ScrapeFormParams(out sAction, sResponseMNU02, "frmTxn", "name");
			if (urp == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorParamsNotFound"), "Can't scrape params from RRMNU02 page:\n" + sResponseMNU02);
			}

			urp.Set("fldServiceType", "ASM");
			urp.Set("fldRequestId", "RRASM01");
			urp.Set("fldDataId", sDataId);

			// RRASM01 Get account list
			m_sAcctOverviewPage = HttpPostQuery(sAction, urp);

			// The overview page stays in the field for later balance and statement downloads,
			// which parse the same getaccountlist arguments again.
			string[] arrStrReturn = _ScrapeGetaccountlistParams(m_sAcctOverviewPage);
			if (arrStrReturn == null || string.IsNullOrEmpty(arrStrReturn[0]))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorAcctOverviewNotFound"), "Can't scrape getaccountlist from AcctOverviewPage:\n" + m_sAcctOverviewPage);
			}

			// Indices 0, 5 and 8 are the positions AcctParam names p_acct, p_curr and p_prodname,
			// so OtherId holds the account number and Name the product name.
			const int z_iOtherID = 0;
			const int z_iCurrency = 5;
			const int z_iName = 8;
			string sOtherID = arrStrReturn[z_iOtherID];
			string sCurrency = arrStrReturn[z_iCurrency];
			string sAcctName = arrStrReturn[z_iName];

			// Find IBAN in the table graphtable
			const string z_sTableId = "table";
			const string z_sAttrId = "id";
			const string z_sTableGraph = "graphtable";
			const string z_sElementCol = "td";
			const int z_iColIndex = 8;

			// Takes the graphtable's inner HTML, then the td at position 8 within it, and lets
			// SepaIBAN.Capture pull an IBAN out of that cell's text; an invalid or missing result
			// fails the login.
			string sIBAN = SepaIBAN.Capture(new ScraperRange(m_sAcctOverviewPage)
				.ScrapeElement(z_sTableId, z_sAttrId, z_sTableGraph, ScraperElementPart.InnerHtml)
				.ScrapeElementByPosition(z_sElementCol, z_iColIndex, ScraperElementPart.InnerHtml).HtmlText
			);
			
			if (!SepaIBAN.IsValid(sIBAN))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorIBANNotFound"), "Can't scrape valid IBAN from AcctOverviewPage:\n" + m_sAcctOverviewPage);
			}

			var acct = new SepaAccount();
			acct.OtherId = sOtherID;
			acct.Currency = sCurrency;
			acct.Name = sAcctName;
			acct.IBAN = new SepaIBAN(sIBAN);

			// Only a single account is reported, built from the one parsed link and IBAN cell on
			// the overview.
			vAccts = new[] { acct };

			return ScraperResult.Success;
		}

		/// <summary>
		/// Re-parses the overview page kept from login rather than requesting a new page, so the
		/// balance is the one shown at login time; it is dated today as a forward balance.
		/// </summary>
		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			vaBalances = null;

			// Null before a completed login and after OnLogout.
			if (m_sAcctOverviewPage == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorAcctOverviewNotFound"), "Empty AcctOverviewPage");
			}

			string[] arrStrReturn = _ScrapeGetaccountlistParams(m_sAcctOverviewPage);
			if (arrStrReturn == null || string.IsNullOrEmpty(arrStrReturn[(int)AcctParam.p_acct]))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorParamsNotFound"), "Can't scrape params from AcctOverviewPage:\n" + m_sAcctOverviewPage);
			}

			const int z_iAccountNo = (int)AcctParam.p_acct;
			const int z_iCurrency = (int)AcctParam.p_curr;
			const int z_iBalance = (int)AcctParam.p_bal;
			string sAccountNo = arrStrReturn[z_iAccountNo];
			string sCurrency = arrStrReturn[z_iCurrency];
			// Trailing zeros are stripped before parsing, for example '1234.500' becomes '1234.5'.
			string sBalance = arrStrReturn[z_iBalance].TrimEnd('0');

			string sGermanAcctNo = aAcct.GermanAcctNo;
			if (string.IsNullOrEmpty(sGermanAcctNo))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorAccountNotFound"), "OnDownloadBalances no account number: " + aAcct.IBAN.IBAN);
			}

			// Only the single account on the overview is checked; a requested account with another
			// number fails instead of being searched for.
			if (!ScraperUtil.AcctNoCompare(sAccountNo, sGermanAcctNo))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorAccountNotFound"), "Can't find account number " + sGermanAcctNo + ":\n" + m_sAcctOverviewPage);
			}

			// Parse balance
			decimal dBalance = ScraperUtil.ParseValue(sBalance, true);
			var bal = new SepaBalance(dBalance, sCurrency, DateTime.Today, SepaBalanceType.Forward);
			vaBalances = new[] { bal };

			return ScraperResult.Success;
		}

		/// <summary>
		/// Selects the account with an RRADT02 post, then requests the RRAAC05 CSV export for the
		/// clamped date range and converts it to a statement. When conversion fails, a statement
		/// holding only the overview's balance is returned as a success instead.
		/// </summary>
		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			aStmt = null;

			if (m_sAcctOverviewPage == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorAcctOverviewNotFound"), "Empty AcctOverviewPage");
			}

			var arrStrReturn = _ScrapeGetaccountlistParams(m_sAcctOverviewPage);
			if (arrStrReturn == null || string.IsNullOrEmpty(arrStrReturn[(int)AcctParam.p_acct]))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorParamsNotFound"), "Can't scrape getaccountlist from AcctOverviewPage:\n" + m_sAcctOverviewPage);
			}

			const int z_iAccountNo = (int)AcctParam.p_acct;
			string sAccountNo = arrStrReturn[z_iAccountNo];

			string sGermanAcctNo = aAcct.GermanAcctNo;
			if (string.IsNullOrEmpty(sGermanAcctNo))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorAccountNotFound"), "OnDownloadStatement no account number: " + aAcct.IBAN.IBAN);
			}

			if (!ScraperUtil.AcctNoCompare(sAccountNo, sGermanAcctNo))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorAccountNotFound"), "Can't find account number " + sGermanAcctNo + ":\n" + m_sAcctOverviewPage);
			}

			// Clamps the start date. If MaxStatementDays were 90, a from-date 200 days back
			// becomes today minus 90 days; later dates are kept as given.
			DateTime tFirstDate = DateTime.Today.AddDays(-MaxStatementDays);
			if (tFromDate < tFirstDate)
			{
				tFromDate = tFirstDate;
			}

			DateTime tUntilDate = DateTime.Today;

			const int z_iBranchId = (int)AcctParam.p_branch;
			const int z_iCustomerId = (int)AcctParam.p_cust;
			const int z_iIsosbAccount = (int)AcctParam.p_isosbacct;
			const int z_iCurrency = (int)AcctParam.p_curr;
			const int z_iAcctype = (int)AcctParam.p_accty;
			const int z_iProductName = (int)AcctParam.p_prodname;

			// RRADT02 Select account
			string sAction = null;
			// The frmmain form of the overview page supplies the base fields, and the scraped
			// account arguments are laid over it.
			var urp = ScraperHelper.ScrapeFormParams(out sAction, m_sAcctOverviewPage, "frmmain", "name");
			if (urp == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorParamsNotFound"), "Can't scrape params from AcctOverviewPage:\n" + m_sAcctOverviewPage);
			}

			urp.Set("fldbranch1", arrStrReturn[z_iBranchId]);
			urp.Set("fldcustid", arrStrReturn[z_iCustomerId]);
			urp.Set("fldccydesc", arrStrReturn[z_iCurrency]);
			urp.Set("fldisosbacct", arrStrReturn[z_iIsosbAccount]);
			urp.Set("fldServiceType", "ADT");
			urp.Set("fldacctno1", arrStrReturn[z_iAccountNo]);
			urp.Set("fldacctno", arrStrReturn[z_iAccountNo]);
			urp.Set("fldprodname", arrStrReturn[z_iProductName]);
			urp.Set("fldacctype1", arrStrReturn[z_iAcctype]);

			urp.Set("fldRequestId", "RRADT02");
			urp.Set("fldRequestId", "RRADT02");
			urp.Set("fldSessionId", m_sFldSessionId);
			// The response is discarded; only the request itself matters before the CSV request
			// that follows.
			HttpPostQuery("internet", urp);

			urp = new UrlQueryParams();
			// The account field joins number, type and branch with '~', for example arguments
			// '123', 'G' and '001' give '123~G~001'.
			sAccountNo = arrStrReturn[z_iAccountNo] + '~' + arrStrReturn[z_iAcctype] + '~' + arrStrReturn[z_iBranchId];
			urp.Add("fldacctno", sAccountNo);
			urp.Add("fldsearch1", "3");
			urp.Add("fldtranstype", "0");
			// Each date is sent twice, once as dd.MM.yyyy and once as dd-MM-yyyy.
			urp.Add("fldfromdate", tFromDate.ToString("dd.MM.yyyy"));
			urp.Add("fldtodate", tUntilDate.ToString("dd.MM.yyyy"));
			urp.Add("fldignoredate", "0");
			urp.Add("fldPageNo", "0");
			urp.Add("fldRequestId", "RRAAC05");
			urp.Add("fldSessionId", m_sFldSessionId);
			urp.Add("fldSectionId", "RRAAC01");
			urp.Add("fldServiceType", "AAC");
			urp.Add("fldacctactinquireflg", "testflag");
			urp.Add("fldfromdate1", tFromDate.ToString("dd-MM-yyyy"));
			urp.Add("fldtodate1", tUntilDate.ToString("dd-MM-yyyy"));
			urp.Add("fldsearch", "3");
			urp.Add("fldidlang", "ger");
			urp.Add("fldcurr1", "EUR");
			urp.Add("fldcustid", arrStrReturn[z_iCustomerId]);

			// CSV file is ANSI encoded
			var enc = Encoding.GetEncoding(1252);
			// The previous content encoding is put back right after the download, so later
			// requests decode with it again.
			Encoding encOld = ContentEncoding;
			ContentEncoding = enc;

			// RRAAC05 Download CSV
			string sResponseRRAAC05 = HttpPostQuery("internet", urp);

			ContentEncoding = encOld;

			if (string.IsNullOrEmpty(sResponseRRAAC05))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorCsvNotFound"), "---- Download CSV file failed");
			}

			// A body starting with '<' is HTML, not the expected CSV, and is reported as a data
			// failure.
			if (sResponseRRAAC05.StartsWith("<"))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionBankOfScotland_ErrorCsvData"), "No CSV file:\n" + sResponseRRAAC05);
			}

			// Discard empty leading line.
			sResponseRRAAC05 = sResponseRRAAC05.TrimStart('\n');
			// The text decoded as Windows-1252 is re-encoded as UTF-8 bytes for the CSV converter,
			// which takes a byte buffer with an offset and a length.
			var baData = Encoding.UTF8.GetBytes(sResponseRRAAC05);
			TraceLine("---- Import");
			TraceLine(Encoding.UTF8.GetString(baData));

			// Import CSV file into SEPA statement
			var csv = new ScraperCsvBankOfScotland();
			ScraperResult imp = csv.Convert(out aStmt, baData, 0, baData.Length);

			// Fallback: the balance comes from the overview arguments, with trailing zeros
			// stripped as in OnDownloadBalances, and the result is forced to success.
			if (!imp.IsSuccess)
			{
				decimal dBalance = ScraperUtil.ParseValue(arrStrReturn[(int)AcctParam.p_bal].TrimEnd('0'), true);
				aStmt = new SepaStatement("Rpt");
				var bal = new SepaBalance(dBalance, arrStrReturn[z_iCurrency], DateTime.Today, SepaBalanceType.Forward);
				aStmt.Balances.Add(bal);
				imp = ScraperResult.Success;
			}

			if (imp.IsSuccess)
			{
				aStmt.Account = aAcct;
			}

			return imp;
		}

		/// <summary>
		/// Posts the RRLGF01 logoff request with the stored session id. If the response sets a
		/// frmmain action in script, it posts the scraped idsequence there. The three session
		/// fields are cleared whether or not either step matched.
		/// </summary>
		public override void OnLogout()
		{
			var urp = new UrlQueryParams();
			urp.Add("fldSessionId", m_sFldSessionId);
			urp.Add("fldRequestId", "RRLGF01");
			urp.Add("fldSectionId", "RRLGN08");
			string sResponseLGF01 = HttpPostQuery("internet", urp);

			string sIdSequence = ScraperHelper.ScrapeInputValue(sResponseLGF01, "idsequence");

			const string sActionPattern = @"(?<=document\.frmmain\.action\s*=\s*\x22)[^\x22]*";
			var rx = new Regex(sActionPattern);
			Match m = rx.Match(sResponseLGF01);
			if (m.Success)
			{
				urp = new UrlQueryParams();
				urp.Add("idsequence", sIdSequence);
				HttpPostQuery(m.Value, urp);
			}

			m_sChallengeHtmlPage = null;
			m_sFldSessionId = null;
			m_sAcctOverviewPage = null;
		}

		/// <summary>
		/// Returns the whole regex match, or null when nothing matches. Callers use lookbehind and
		/// lookahead, so the match is just the wanted value.
		/// </summary>
		private string _ScrapeValue(string sInput, string sRegex)
		{
			var rx = new Regex(sRegex);
			Match m = rx.Match(sInput);
			string sValue = null;
			if (m.Success)
			{
				sValue = m.Value;
			}

			return sValue;
		}

		/// <summary>
		/// XORs each password character with the key character at the same position and writes the
		/// codes as decimal numbers joined by 'a'. Positions past the key's end use a tab (9) as
		/// the key character. Within the key's length, output stops at the end of the password or
		/// at a newline in it.
		/// </summary>
		private string _Encrypt(string sPassword, string sKey)
		{
			char indval, indmod;
			int maxlen;
			int iLen = 0;
			if (sPassword.Length > sKey.Length)
			{
				maxlen = sPassword.Length;
			}
			else
			{
				maxlen = sKey.Length;
			}

			char tmppwd;
			var sbEncrPwd = new StringBuilder("");
			// Example: password 'ab' with key 'xyz' gives 97^120 = 25, then 98^121 = 27, then
			// stops at i = 2, returning '25a27'.
			for (int i = 0; i < maxlen; ++i)
			{
				iLen++;
				if (i >= sPassword.Length)
					indval = '\n';
				else
					indval = sPassword[i];

				if (i >= sKey.Length)
					indmod = '\t';
				else
					indmod = sKey[i];

				if (indmod == '\t')
				{
					tmppwd = indmod;
				}
				else if (indval == '\n')
				{
					--iLen;
					break;
				}

				tmppwd = (char)(indval ^ indmod);

				// The first code has no separator, so every later one is prefixed with 'a'.
				if (i == 0)
				{
					sbEncrPwd.Append(Convert.ToUInt16(tmppwd).ToString("D"));
				}
				else
				{
					sbEncrPwd.Append("a" + Convert.ToUInt16(tmppwd).ToString("D"));
				}
			}

			var sEncrPasswd = sbEncrPwd.ToString();
			return sEncrPasswd;
		}

		/// <summary>
		/// Finds an a element's onclick inside the graphtable and returns the quoted arguments of
		/// its getaccountlist call, or null when either is missing. The regex takes everything
		/// between "('" and the last "')", then splits on "','" or "', '": "return getaccountlist
		/// ('123','G', '0')" yields 123, G and 0.
		/// </summary>
		private string[] _ScrapeGetaccountlistParams(string sHtml)
		{
			var rx = new ScraperRange(sHtml);
			string getAccountListParams = rx.ScrapeElement("table", "id", "graphtable", ScraperElementPart.InnerHtml).ScrapeAttribute("a", "onclick");

			if (string.IsNullOrEmpty(getAccountListParams))
			{
				return null;
			}

			const string sRegEx01 = @"(?<=return\sgetaccountlist\s\(\').*(?=\'\))";
			var rx01 = new Regex(sRegEx01);
			Match m = rx01.Match(getAccountListParams);
			if (!m.Success)
			{
				return null;
			}

			string sMatch = m.Value;
			string[] arrStrReturn = sMatch.Split(new[] { @"','", @"', '" }, StringSplitOptions.None);

			return arrStrReturn;
		}

		/// <summary>
		/// Member order mirrors the argument positions of the getaccountlist call, since each value
		/// is cast to int and used as an array index; reordering breaks every lookup.
		/// </summary>
		private enum AcctParam
		{
			p_acct,
			p_accty,
			p_isosbacct,
			p_cust,
			p_branch,
			p_curr,
			p_bal,
			p_prod,
			p_prodname,
			p_matdate
		}

		/// <summary>
		/// Serves as the name of the challenge input on the bank page, the credential key carrying
		/// the user's answer and the query id returned to the caller.
		/// </summary>
		private const string INPUTFIELDNAME = "fldquestion1";

		private string m_sChallengeHtmlPage; // this page contains the challenge question
		private string m_sFldSessionId; // session id of bank of scotland from HTML login response
		private string m_sAcctOverviewPage; // account overview before going to statement page
    }
}
