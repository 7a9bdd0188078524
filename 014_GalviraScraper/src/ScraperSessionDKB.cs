/*
 * Drives a screen-scraping session against a bank's web banking pages, turning its HTML forms into
 * login challenges, credit card balances and CSV statements. OnLogin fetches the login page, posts
 * the credentials and walks the returned forms until it hits an error, a challenge or a query for
 * the user. The user's answer then arrives through OnContinueLogin, or through a second OnLogin
 * call carrying the TAN medium choice. Between those calls the pending form URL, its inputs, the
 * next login step and the logout URL survive through OnSave and OnLoad. After login, _AfterLogin
 * fills a card cache keyed by masked card number, which OnDownloadBalances and OnDownloadStatement
 * read, so both depend on a login in the same object.
 */
using Galvira.FinTS;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Galvira.Scraper
{
	///<summary>
	/// This is the Scraper implementation for DKB (Deutsche Kreditbank AG)
	/// online banking, see www.dkb.de
	///</summary>
	internal class ScraperSessionDKB : ScraperSession
	{
		/// <summary>
		/// Credential key for the chosen TAN medium index; the query in OnLogin sets it and
		/// _LoginChooseTanAlias reads the answer back under the same key.
		/// </summary>
		private const string CREDENTIAL_TANMEDIAINDEX = "TanMediaIndex";

		// private state variables, serialized by OnLoad() and OnSave()

		private string m_sLogoutUrl;
		/// <summary>
		/// Action URL of the pending login form; set whenever a form is scraped and cleared once
		/// posted, and OnContinueLogin refuses to run while it is null.
		/// </summary>
		private string m_sLoginNextUrl;
		/// <summary>
		/// Decides what the next OnLogin call does; ChooseTanAlias makes it post the TAN medium
		/// choice instead of starting a new login.
		/// </summary>
		private NextLoginStep m_nLoginNextStep;
		/// <summary>
		/// Inputs scraped from the pending login form, posted back unchanged later, with the TAN
		/// added when one is entered.
		/// </summary>
		private UrlQueryParams m_vLoginParams;

		///<summary>
		/// Restores this Scraper object from a state object that was saved
		/// in an earlier session.
		///</summary>
		public override void OnLoad(JsonObject js)
		{
			m_sLogoutUrl = js.GetIfNotEmpty(nameof(m_sLogoutUrl));
			m_sLoginNextUrl = js.GetIfNotEmpty(nameof(m_sLoginNextUrl));
			// OnSave writes the step as an int; None is passed as the fallback for an absent or
			// non-numeric value.
			m_nLoginNextStep = js.GetIfNotNaN(nameof(m_nLoginNextStep), NextLoginStep.None);

			// The parameters are stored as a string and rebuilt here; an empty or missing value
			// leaves m_vLoginParams as it was.
			string s = js.GetIfNotEmpty(nameof(m_vLoginParams));

			if (!string.IsNullOrEmpty(s))
			{
				m_vLoginParams = new UrlQueryParams(s);
			}

			return;
		}

		///<summary>
		/// Saves the internal state of this Scraper object.
		/// Returns a serialized state object that can be later be passed to
		/// OnLoad() in another session.
		///</summary>
		public override void OnSave(JsonObject js)
		{
			js.SetIfNotEmpty(nameof(m_sLogoutUrl), m_sLogoutUrl);
			js.SetIfNotEmpty(nameof(m_sLoginNextUrl), m_sLoginNextUrl);
			// Written even when None, as the numeric value that OnLoad reads back.
			js[nameof(m_nLoginNextStep)] = (int)m_nLoginNextStep;
			// Stored in string form so OnLoad can rebuild it with the UrlQueryParams string
			// constructor.
			js.SetIfNotEmpty(nameof(m_vLoginParams), m_vLoginParams != null ? m_vLoginParams.ToString() : null);
		}

		///<summary>
		/// Performs the login and gets the list of available accounts.
		///</summary>
		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;

			// Both credentials are required on every call, including the one that carries the TAN
			// medium choice.
			string sUserID = (string)jsCredential["UserID"];
			string sPin = (string)jsCredential["Password"];

			if (string.IsNullOrEmpty(sUserID) || string.IsNullOrEmpty(sPin))
			{
				return ScraperResult.Failure;
			}

			// Second pass of a two-step login: the previous call asked for a TAN medium and the
			// answer is now in jsCredential.
			if (m_nLoginNextStep == NextLoginStep.ChooseTanAlias)
			{
				return _LoginChooseTanAlias(jsCredential);
			}

			ScraperResult vResult;

			string sHtmlLoginPage;
			// Meta refresh redirects are followed before the login form is searched for.
			vResult = _HttpGetAndRefresh("https://www.dkb.de/banking/", out sHtmlLoginPage);

			if (!vResult.IsSuccess)
			{
				return vResult;
			}

			// The login form is found by its name attribute; without it the page layout is
			// unknown, and the HTML is returned with the failure.
			string sLoginAction = ScraperHelper.ScrapeFormAction(sHtmlLoginPage, "login", "name");

			if (string.IsNullOrEmpty(sLoginAction))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, null, sHtmlLoginPage);
			}

			UrlQueryParams aPostData = new UrlQueryParams();
			aPostData.Add("j_username", sUserID);
			aPostData.Add("j_password", sPin);

			// Fields the form expects besides the credentials are copied from the login page by
			// input name.
			string[] vsInputNames = new string[] {
				"browserName", "browserVersion", "screenWidth", "screenHeight", "jsEnabled", "osName", "$sID$", "token", "$$event_login", "$$$event_login"
			};

			_CopyFormData(sHtmlLoginPage, vsInputNames, aPostData);

			string sLogin1;
			sLogin1 = HttpPostQuery(sLoginAction, aPostData);

			ScraperPage aLoginPage = new ScraperPage(sLogin1);

			// Bounded to ten pages so a chain of intermediate forms cannot loop forever; leaving
			// the loop with a success result means the login went through and the account list is
			// loaded next.
			for (int i = 0; i < 10; ++i)
			{
				// Besides spotting error boxes, this refreshes m_sLogoutUrl from each page;
				// breaking on a failure keeps that result and skips _AfterLogin.
				vResult = _GetErrorMessage(aLoginPage);

				if (!vResult.IsSuccess)
				{
					break;
				}

				// Check that the requested TAN procedure is supported by us.
				vResult = _AssertTanProc(aLoginPage);

				if (!vResult.IsSuccess)
				{
					return vResult;
				}

				// The login page contains a form with one or more buttons
				// or input fields that are linked to URLs which will
				// allow us to proceed with the login.

				// Scrape the content of the login form block.
				ScraperRange aLoginForm = aLoginPage.ScrapeElementByClassname("div", "applicationForm", ScraperElementPart.InnerHtml);
				// ScrapeForm narrows the range to the named form and writes its action into
				// m_sLoginNextUrl, which is kept for OnContinueLogin or the next loop pass.
				aLoginForm = aLoginForm.ScrapeForm(out m_sLoginNextUrl, null, "name");

				if (!aLoginForm.IsNull)
				{
					// Scrape the input fields that we need to pass
					// along without change if we want to proceed.

					m_vLoginParams = new UrlQueryParams();
					aLoginForm.AddAllInputs(m_vLoginParams);

					// The end of the form action URL tells which step comes next: confirmation in
					// the app, choice of TAN medium, or else a TAN entry or a plain next page.
					if (m_sLoginNextUrl.EndsWith("/confirmLogin.xhtml"))
					{
						ScraperRange aConfirmLogin = aLoginForm.ScrapeElement("div", "style", "align-items: center", ScraperElementPart.InnerHtml);

						if (aConfirmLogin.IsNull)
						{
							return ScraperResult.Failure; // page structure not as expected
						}

						string sDeviceName = null;

						// Takes the paragraph that starts with the device label; for text "Gerät:
						// Phone" the part after its six characters, trimmed, gives "Phone".
						// sDeviceName stays null when no such paragraph exists.
						foreach (ScraperRange aElement in aConfirmLogin.ScrapeAllElements("p", null, null, int.MaxValue, ScraperElementPart.InnerHtml))
						{
							string sText = aElement.HtmlText;

							if (sText.StartsWith("Gerät:")) // param1: device name
							{
								sDeviceName = sText.Substring(6).Trim();
								break;
							}
						}

						// Return an ScraperResult prompting the user to confirm the login inside their banking app.

						string sPrompt = Txt.Format("ScraperSessionDKB_ConfirmLogin", sDeviceName);

						// A NoTAN challenge: the user confirms in the app, and OnContinueLogin,
						// called with an empty response, then polls the confirmation page.
						// Breaking keeps the form URL and inputs for that call.
						vResult = new ScraperResult(ScraperResultChallengeType.NoTAN, string.Join(Environment.NewLine, sPrompt), (byte[])null);
						break;
					}
					else if (m_sLoginNextUrl.EndsWith("/chooseTanAlias.xhtml"))
					{
						// Each radio label becomes one choice whose value is its zero-based
						// position, so the second label gives "1"; _LoginChooseTanAlias posts that
						// index as slDeviceNames.
						ScraperRange[] vsTanAliasChoices = aLoginForm.ScrapeAllElements("label", "class", "radio", int.MaxValue, ScraperElementPart.InnerHtml);

						vResult = new ScraperResult(ScraperResultCode.QueryResponseNeeded, null, null);

						List<ScraperResultQueryChoice> aChoices = new List<ScraperResultQueryChoice>();

						for (int n = 0; n < vsTanAliasChoices.Length; n++)
						{
							string sValue = n.ToString();
							ScraperRange r = vsTanAliasChoices[n];
							ScraperResultQueryChoice aChoice = new ScraperResultQueryChoice(sValue, r.HtmlText, false);
							aChoices.Add(aChoice);
						}

						vResult.SetQuery(CREDENTIAL_TANMEDIAINDEX, Txt.Get("ScraperSessionDKB_SelectTanMediaHeading"), Txt.Get("ScraperSessionDKB_SelectTanMediaPrompt"), null, aChoices.ToArray());
						// The next OnLogin call continues with the chosen medium instead of
						// restarting.
						m_nLoginNextStep = NextLoginStep.ChooseTanAlias;
						return vResult;
					}

					// An eight-digit start code in bold means chipTAN; the code goes into the user
					// prompt and, after a fixed prefix, into the ASCII challenge data sent with
					// the given media type.
					string sTan = aLoginForm.ScrapeValue(@"<b>Startcode (\d{8})<\/b>");

					if (sTan != null)
					{
						string sPrompt = Txt.Format("ScraperSessionDKB_ChipTanPrompt", sTan);
						vResult = new ScraperResult(ScraperResultChallengeType.ChipTAN, sPrompt, Encoding.ASCII.GetBytes("1008" + sTan), "application/x-hhd13");
						break;
					}
					else if (!aLoginForm.ScrapeElement("input", "name", "tan", ScraperElementPart.InnerHtml).IsNull)
					{
						vResult = new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Get("ScraperSessionDKB_LoginWithTan2Go"), (byte[])null);
						break;
					}

					// Follow next link or redirect in order to proceed with
					// the login.

					sLogin1 = HttpPostQuery(m_sLoginNextUrl, m_vLoginParams);
					aLoginPage = new ScraperPage(sLogin1);
				}
			}

			// If login was successul, download the account list.
			if (vResult.IsSuccess)
			{
				vResult = _AfterLogin(out vAccts);
			}

			return vResult;
		}

		//<summary>
		// Called from OnLogin() after OnLogin() has returned
		// QueryResponseNeeded or ChallengeResponseNeeded and the response to
		// the query or challenge can be found in the JSON object jsCredential.
		//</summary>
		public override ScraperResult OnContinueLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			// Needs a pending form left by OnLogin or _LoginChooseTanAlias.
			if (m_sLoginNextUrl == null || m_vLoginParams == null)
			{
				throw new InvalidOperationException();
			}

			vAccts = null;

			// A non-empty response is taken as a TAN; an empty one means the login was confirmed
			// in the app.
			string sTanResponse = ScraperUtil.Squeeze(jsCredential.GetIfNotEmpty("ChallengeResponse"));

			if (!string.IsNullOrEmpty(sTanResponse))
			{
				// Only six-digit numeric TANs are accepted; "12345" or "12a456" end the session
				// here instead of being posted.
				if (sTanResponse.Length != 6 || !SepaUtil.IsNumeric(sTanResponse))
				{
					// If not enough characters were found to form a TAN challenge response, then
					// return an error message. Users might get confused when they are prompted
					// for a TAN and then dont't get anywhere after responding.
					m_sLoginNextUrl = null;
					m_vLoginParams = null;
					_Logout();
					return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionDKB_MalformedTan"), null);
				}

				// The TAN goes into the saved form inputs under the field name tan.
				m_vLoginParams.Set("tan", sTanResponse);
			}
			else  // tan 2go
			{
				// login has been requested in the banking app before this
				// code was called, we poll it once to get a
				// successful result or an error

				UrlQueryParams vParams = new UrlQueryParams();
				vParams.Add("$event", "pollingVerification");

				// A single poll whose reply is JSON; only the guiState MAP_TO_EXIT goes on to post
				// the form, and every other state logs out and fails with the raw reply attached.
				string haPage = HttpGet("/DkbTransactionBanking/content/LoginWithBoundDevice/LoginWithBoundDeviceProcess/confirmLogin.xhtml", vParams);
				JsonObject js = JsonObject.Parse(haPage);
				string sValue = js.GetIfNotEmpty("guiState");

				switch (sValue)
				{
					case "MAP_TO_EXIT":
						break;

					case "WAITING":
						_Logout();
						return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionDKB_LoginNotConfirmed"), haPage);

					case "EXPIRED":
						_Logout();
						return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionDKB_LoginExpired"), haPage);

					case "CONCURRENT_LOGIN":
						_Logout();
						return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Get("ScraperSessionDKB_LoginConcurrent"), haPage);

					default:
						// unknown gui state in reply
						_Logout();
						return new ScraperResult(ScraperResultCode.LoginFailure, Txt.Format("ScraperSessionDKB_LoginUnknownGuiState", sValue), haPage);
				}
			}

			// Pending state is cleared right after the post, so a retry has to start a new login.
			string sLogin2 = HttpPostQuery(m_sLoginNextUrl, m_vLoginParams);
			m_sLoginNextUrl = null;
			m_vLoginParams = null;

			ScraperPage aLoginPage = new ScraperPage(sLogin2);
			ScraperResult vResult = _GetErrorMessage(aLoginPage);

			if (vResult.IsSuccess)
			{
				vResult = _AfterLogin(out vAccts);
			}

			// Any failure after the post, including one while loading the card list, ends the
			// session.
			if (!vResult.IsSuccess)
			{
				_Logout();
			}

			return vResult;
		}

		/// <summary>
		/// Looks for a visible error box and returns LoginFailure with its text, else Success. It
		/// also records the page's logout link, falling back to a fixed path, so later _Logout
		/// calls have a URL. Boxes whose style contains "display: none;" are skipped, the first
		/// visible one wins, and an empty text is replaced by a generic message.
		/// </summary>
		private ScraperResult _GetErrorMessage(ScraperRange aHtmlResponse)
		{
			ScraperResult vResult = ScraperResult.Success;

			m_sLogoutUrl = aHtmlResponse.ScrapeLink("logout", "id");
			if (m_sLogoutUrl == null) m_sLogoutUrl = "/dkb/DkbTransactionBanking/banner.xhtml?$event=logout";

			foreach (ScraperRange aItem in aHtmlResponse.ScrapeAllElements("div", "class", "errorMessage", int.MaxValue, ScraperElementPart.OuterHtml))
			{
				string sStyle = aItem.ScrapeAttribute("div", "style");

				if (string.IsNullOrEmpty(sStyle) || !sStyle.Contains("display: none;"))
				{
					string sError = aItem.HtmlText;

					if (string.IsNullOrEmpty(sError))
					{
						sError = Txt.Get("ScraperSessionDKB_ErrorLogin");
					}

					vResult = new ScraperResult(ScraperResultCode.LoginFailure, sError, aHtmlResponse.HtmlRange);
					break;
				}
			}

			return vResult;
		}

		/// <summary>
		/// Posts the TAN medium index chosen in the query built by OnLogin, then scrapes the
		/// follow-up form and asks for the TAN as a SimpleTAN challenge. An empty choice, an error
		/// page or a missing form logs out.
		/// </summary>
		private ScraperResult _LoginChooseTanAlias(JsonObject jsCredential)
		{
			string sTanChoice = jsCredential.GetIfNotEmpty(CREDENTIAL_TANMEDIAINDEX);

			if (string.IsNullOrEmpty(sTanChoice))
			{
				_Logout();
				return ScraperResult.Failure;
			}

			UrlQueryParams haPostData = new UrlQueryParams();
			haPostData.Add("slDeviceNames", sTanChoice);
			haPostData.Add("$event", "next");

			// Posted to the URL kept from the choice page; the URL is cleared and then replaced by
			// the new form's action below.
			ScraperPage aTanMethodForm = new ScraperPage(HttpPostQuery(m_sLoginNextUrl, haPostData));
			m_sLoginNextUrl = null;

			ScraperResult r;
			r = _GetErrorMessage(aTanMethodForm);

			if (!r.IsSuccess)
			{
				_Logout();
				return r;
			}

			// Scrape the content of the login form block.
			ScraperRange aLoginForm = aTanMethodForm.ScrapeElementByClassname("div", "applicationForm", ScraperElementPart.InnerHtml);

			aLoginForm = aLoginForm.ScrapeForm(out m_sLoginNextUrl, null, "name");

			if (aLoginForm.IsNull)
			{
				_Logout();
				return ScraperResult.Failure;
			}

			// Scrape the input fields that we need to pass
			// along without change if we want to proceed.

			m_vLoginParams = new UrlQueryParams();
			// These inputs are what OnContinueLogin posts, with the TAN added.
			aLoginForm.AddAllInputs(m_vLoginParams);

			return new ScraperResult(ScraperResultChallengeType.SimpleTAN, Txt.Get("ScraperSessionDKB_LoginWithTan2Go"), (byte[])null);
		}

		/// <summary>
		/// Loads the financial status page and adds a cache entry for every table row whose IBAN
		/// cell holds a masked card number. Several tables can be on the page: each pass searches
		/// from the end offset of the previous one and stops when none is left, failing only if the
		/// cache is still empty at that point.
		/// </summary>
		private ScraperResult _AfterLogin(out SepaAccount[] vAccts)
		{
			vAccts = null;

			//Account list

			string sPage = HttpGet("/DkbTransactionBanking/content/banking/financialstatus/FinancialComposite/FinancialStatus.xhtml");
			ScraperPage aFinancialStatusPage = new ScraperPage(sPage);

			ScraperResult vResult;
			vResult = _GetErrorMessage(aFinancialStatusPage);

			if (!vResult.IsSuccess)
			{
				return vResult;
			}

			int nOffset = 0;

			// At most 100 tables with at most 100 rows each are scanned.
			for (int page = 0; page < 100; ++page)
			{
				// Scrape the table body block which hold the creditcard data.
				ScraperRange aTableBodyRange = aFinancialStatusPage.SubRange(nOffset).ScrapeElementByClassname("table", "financialStatusTable", ScraperElementPart.InnerHtml);

				if (aTableBodyRange.IsNull)
				{
					if (m_aCreditCardData.Count == 0)
					{
						return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionDKB_ErrorNoStatusTableFound"), sPage);
					}

					// Ok, reached the end of the list.
					break;
				}

				// Moves past this table so the next search finds the following one.
				nOffset = aTableBodyRange.EndOffset;
				// Matches four digits, eight asterisks and four digits, such as
				// "1234********5678", the same shape _MaskedCreditCardNumber produces, so the
				// match serves as the cache key.
				Regex lastFourRegex = new Regex(@"\d{4}\*{8}\d{4}");

				// Scrape the table rows block to find out which table rows hold creditcard data.
				for (int row = 1; row <= 100; ++row)
				{
					ScraperRange aTableRowRange = aTableBodyRange.ScrapeElementByPosition("tr", row, ScraperElementPart.InnerHtml);

					if (aTableRowRange.IsNull)
					{
						// Ok, reached the end of the list.
						break;
					}

					string sIban = aTableRowRange.ScrapeElementByClassname("div", "iban", ScraperElementPart.InnerHtml).HtmlText;

					if (sIban != null)
					{
						Match rMatch = lastFourRegex.Match(sIban);

						if (rMatch.Success)
						{
							string sCardNumberMasked = rMatch.Groups[0].Value;
							string sBookingDate = aTableRowRange.ScrapeElementByClassname("td", "bookingDate", ScraperElementPart.InnerHtml).HtmlText;
							string sAmount = aTableRowRange.ScrapeElementByClassname("td", "amount", ScraperElementPart.InnerHtml).HtmlText;
							string aActionsRange = aTableRowRange.ScrapeElementByClassname("td", "actions", ScraperElementPart.InnerHtml).HtmlRange;

							CreditCardData aCreditCardData = new CreditCardData();
							// A later row with the same masked number replaces the earlier entry.
							m_aCreditCardData[sCardNumberMasked] = aCreditCardData;

							// A balance is set only when both date and amount cells have text; a
							// parse error leaves Balance null, which OnDownloadBalances reports as
							// NotSupported.
							if (!string.IsNullOrEmpty(sBookingDate) && !string.IsNullOrEmpty(sAmount))
							{
								try
								{
									DateTime tDate = ScraperUtil.ParseDate(sBookingDate, "DMY");
									decimal mAmount = ScraperUtil.ParseValue(sAmount, false);
									aCreditCardData.Balance = new SepaBalance(mAmount, "EUR", tDate, SepaBalanceType.Booked);
								}
								catch
								{
								}
							}

							if (aActionsRange != null)
							{
								// The actions cell links are told apart by their link text.
								aCreditCardData.TransactionsUrl = ScraperHelper.ScrapeLinkContaining(aActionsRange, "Umsätze");
								aCreditCardData.DetailsUrl = ScraperHelper.ScrapeLinkContaining(aActionsRange, "Details");

								// The details page is fetched only for cards with a balance, since
								// the credit limit is written into that balance.
								if (aCreditCardData.Balance != null && aCreditCardData.DetailsUrl != null)
								{
									ScraperPage aDetailsPage = new ScraperPage(HttpGet(aCreditCardData.DetailsUrl));

									ScraperRange aValueBlock;
									string sCardOwnerName = null;

									// The limit block is identified by its label span.
									aValueBlock = aDetailsPage.ScrapeElementByPosition("p", "class", "clearfix formBox", 3, ScraperElementPart.InnerHtml);
									if (aValueBlock.ScrapeElement("span", ScraperElementPart.InnerHtml).HtmlText == "Kartenlimit")
									{
										// Scrape the value block inner html, but exclude the title text.
										aValueBlock = aValueBlock.ScrapeElement("strong", ScraperElementPart.InnerHtml);

										// EXAMPLE: '5.000,00 EUR'
										string sCreditCardLimit = aValueBlock.HtmlText;

										if (!string.IsNullOrEmpty(sCreditCardLimit) && sCreditCardLimit.EndsWith(" EUR"))
										{
											// "5.000,00 EUR" loses its four-character " EUR"
											// suffix, leaving "5.000,00" for ParseValue.
											decimal mCreditCardLimit = ScraperUtil.ParseValue(sCreditCardLimit.Substring(0, sCreditCardLimit.Length - 4), false);
											aCreditCardData.Balance.CreditLineAmount.Amount = mCreditCardLimit;
											aCreditCardData.Balance.CreditLineAmount.Currency = "EUR";
										}
									}

									aValueBlock = aFinancialStatusPage.ScrapeElementByPosition("p", "class", "clearfix formBox", 0, ScraperElementPart.InnerHtml);

									// The holder block is identified by its label span; without it
									// sCardOwnerName stays null.
									if (aValueBlock.ScrapeElement("span", ScraperElementPart.InnerHtml).HtmlText == "Kreditkarteninhaber")
									{
										// Scrape the value block inner html, but exclude the title text.
										aValueBlock = aValueBlock.ScrapeElement("strong", ScraperElementPart.InnerHtml);
										sCardOwnerName = aValueBlock.HtmlText;
									}

									AddCardDetails(sCardOwnerName, sCardNumberMasked);
								}
							}
						}
					}
				}
			}

			return ScraperResult.Success;
		}

		///<summary>
		/// Gets the balances for the given account.
		///</summary>
		public override ScraperResult OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			vaBalances = null;

			CreditCardData aCreditCardData = null;
			ScraperResult vResult;
			// A failed lookup is returned unchanged.
			vResult = _GetCreditcardData(aAcct.OtherId, out aCreditCardData);

			if (vResult.IsSuccess && aCreditCardData != null)
			{
				// A card without a parsed balance gives NotSupported instead of an empty array.
				if (aCreditCardData.Balance != null)
				{
					vaBalances = new SepaBalance[1];
					vaBalances[0] = aCreditCardData.Balance;
					vResult = ScraperResult.Success;
				}
				else
				{
					vaBalances = null;
					vResult = ScraperResult.NotSupported;
				}
			}

			return vResult;
		}

		/// <summary>
		/// Gets the statement for the given account.
		/// </summary>
		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct, DateTime tFromDate)
		{
			aStmt = null;

			ScraperResult vResult;
			string sPage = null;
			// OtherId must be a 16-character card number, or the masked lookup below fails.
			string sCardNumberMasked = aAcct.OtherId;

			if (string.IsNullOrEmpty(sCardNumberMasked))
			{
				throw new ArgumentException();
			}

			CreditCardData aCreditCardData;
			vResult = _GetCreditcardData(sCardNumberMasked, out aCreditCardData);

			if (!vResult.IsSuccess || aCreditCardData == null)
			{
				return vResult;
			}

			// Creditcard table.

			sPage = HttpGet(aCreditCardData.TransactionsUrl);

			// We need to select an account from a select drop-down box inside
			// the form. First get the body of the form.
			string sForm = ScraperHelper.ScrapeElementByClassname(sPage, "form", "form", true);

			if (sForm == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionDKB_ErrorNoForm"), sPage);
			}

			// Get the content of the form, that is, the content of the
			// select box with all creditcard accounts.

			string sSelectAllCreditCards = ScraperHelper.ScrapeElement(sForm, "select", "name", "slAllAccounts");

			if (sSelectAllCreditCards == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionDKB_ErrorNoSelect"), sPage);
			}

			string sAccountNumberValue;
			// The card's option in the account drop-down gives the value posted as slAllAccounts.
			vResult = _FindOptionValue(sSelectAllCreditCards, sCardNumberMasked, out sAccountNumberValue);

			if (!vResult.IsSuccess)
			{
				return vResult;
			}

			ScraperHelper.ScrapeElement(sForm, "select", "name", "slTransactionStatus");

			ScraperCsvDkbVisa aConverter = new ScraperCsvDkbVisa();
			// Searches from tFromDate up to today and downloads the CSV export of the result.
			byte[] cCsv = _DownloadCSV(sForm, sAccountNumberValue, tFromDate, false);

			if (cCsv == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionDKB_ErrorNoData"), null);
			}

			// The converter reads the whole byte array; the requested account is then attached to
			// the statement.
			vResult = aConverter.Convert(out aStmt, cCsv, 0, cCsv.Length);

			if (aStmt != null)
			{
				aStmt.Account = aAcct;
			}

			return vResult;
		}

		///<summary>
		/// Logs out from the bank.
		///</summary>
		public override void OnLogout()
		{
			_Logout();
		}

		/// <summary>
		/// Clears the login state before the logout request, so the object is reset even when the
		/// request fails. Every exception is swallowed so this can run from any failure path; the
		/// logout URL is cleared only after the request returns.
		/// </summary>
		private void _Logout()
		{
			try
			{
				// Reset state variables.
				m_sLoginNextUrl = null;
				m_vLoginParams = null;
				m_nLoginNextStep = NextLoginStep.None;

				// Logout from session.
				if (!string.IsNullOrEmpty(m_sLogoutUrl))
				{
					HttpGet(m_sLogoutUrl);
				}

				m_sLogoutUrl = null;
			}
			catch
			{
				// IGNORE ALL ERRORS
			}
		}

		/// <summary>
		/// GET with up to five hops of meta refresh. The target comes from the Refresh property
		/// first, else from a meta http-equiv tag; the text after "url=" is the next URL, so "0;
		/// url=/next" gives "/next". It stops with no refresh, no "url=" part, or a target equal to
		/// the current URL. Only the last page decides: a status of 400 or above, or no page, is a
		/// failure.
		/// </summary>
		private ScraperResult _HttpGetAndRefresh(string sUrl, out string sHtmlPage)
		{
			sHtmlPage = null;
			int nHttpStatus = 0;

			for (int i = 0; i <= 4; i++) // max 5 tries
			{
				sHtmlPage = HttpGet(sUrl, out nHttpStatus);

				string sAttrRefresh = Refresh;

				if (sAttrRefresh == null)
				{
					sAttrRefresh = ScraperHelper.ScrapeAttribute(sHtmlPage, "meta", "refresh", "http-equiv", "content");
				}

				if (sAttrRefresh == null)
				{
					break;
				}

				int nIndex = sAttrRefresh.IndexOf("url=", StringComparison.OrdinalIgnoreCase);

				if (nIndex < 0)
				{
					break;
				}

				string sUrlNext = sAttrRefresh.Substring(nIndex + 4);

				if (sUrl == sUrlNext)
				{
					break;
				}

				sUrl = sUrlNext;
			}

			if (nHttpStatus >= 400 || sHtmlPage == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionDKB_ErrorNotFound", nHttpStatus), sHtmlPage);
			}

			return ScraperResult.Success;
		}

		/// <summary>
		/// Adds each named input's value attribute to the post data in the given order; an input
		/// missing from the page still adds its name with whatever value the lookup gave.
		/// </summary>
		private void _CopyFormData(string sHtmlResponse, string[] vsInputNames, UrlQueryParams aPostData)
		{
			foreach (string sName in vsInputNames)
			{
				string sValue = ScraperHelper.ScrapeAttribute(sHtmlResponse, "input", sName, "name", "value");
				aPostData.Add(sName, sValue);
			}

			return;
		}

		/// <summary>
		/// Walks the option elements by position from 0 until one contains the masked number; its
		/// value attribute, or else its text with tags stripped, is the result. Running out of
		/// options fails with the masked number in the message.
		/// </summary>
		private ScraperResult _FindOptionValue(string sSelectHtml, string sCreditcardNumber, out string sOptionValue)
		{
			sOptionValue = null;
			string sCardNumberMasked = _MaskedCreditCardNumber(sCreditcardNumber);

			for (int i = 0; true; ++i)
			{
				string sOption = ScraperHelper.ScrapeElementByPosition(sSelectHtml, "option", i, true);

				if (sOption == null)
				{
					return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionDKB_ErrorCardNotFound", sCardNumberMasked), sSelectHtml);
				}

				if (sOption.Contains(sCardNumberMasked))
				{
					sOptionValue = ScraperHelper.ScrapeAttribute(sOption, "option", "value");

					if (sOptionValue != null)
					{
						break;
					}

					sOptionValue = HtmlUtil.StripHtmlTags(sOption);
					break;
				}
			}

			return ScraperResult.Success;
		}

		/// <summary>
		/// Masks the 16-character number and looks it up in the cache filled by _AfterLogin; a
		/// wrong length or an unknown card gives ScraperFailure.
		/// </summary>
		private ScraperResult _GetCreditcardData(string sCreditCardNumber, out CreditCardData aCreditCardData)
		{
			aCreditCardData = null;

			string sCardNumberMasked = _MaskedCreditCardNumber(sCreditCardNumber);

			if (sCardNumberMasked == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionDKB_ErrorNoCreditCardNumber"), null);
			}

			if (!m_aCreditCardData.TryGetValue(sCardNumberMasked, out aCreditCardData))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Format("ScraperSessionDKB_ErrorCardNotFound", sCardNumberMasked), null);
			}

			return ScraperResult.Success;
		}

		/// <summary>
		/// DateTime.MinValue gives an empty string; other dates come out as two-digit day and month
		/// and four-digit year separated by dots.
		/// </summary>
		private static string _FormatDate(DateTime tDate)
		{
			if (tDate == DateTime.MinValue)
			{
				return string.Empty;
			}

			var segs = tDate.ToString("dd.MM.yyyy");
			return segs;
		}

		/// <summary>
		/// Keeps the first and last four characters with eight asterisks between, so
		/// "1234567890123456" becomes "1234********3456"; any length other than 16 gives null.
		/// </summary>
		private static string _MaskedCreditCardNumber(string sCreditCardNumber)
		{
			if (sCreditCardNumber == null || sCreditCardNumber.Length != 16)
			{
				return null;
			}

			return sCreditCardNumber.Substring(0, 4) + new string('*', 8) + sCreditCardNumber.Substring(12, 4);
		}

		/// <summary>
		/// Posts the search form to its own action URL, finds the CSV export link in the result
		/// page and returns the raw bytes, or null when the download gives none. With fAdvised
		/// false the range runs from tFromDate, converted to German time, to today.
		/// </summary>
		private byte[] _DownloadCSV(string sForm, string sAllAccountsValue, DateTime tFromDate, bool fAdvised)
		{
			UrlQueryParams aPostData = new UrlQueryParams();

			aPostData.Add("$event", "search");
			aPostData.Add("slAllAccounts", sAllAccountsValue);

			if (fAdvised)
			{
				aPostData.Add("slTransactionStatus", "1");
				aPostData.Add("slSearchPeriod", "0");
				aPostData.Add("filterType", "PERIOD");
				aPostData.Add("postingDate", "");
				aPostData.Add("toPostingDate", "");
			}
			else
			{
				aPostData.Add("slTransactionStatus", "0");
				aPostData.Add("slSearchPeriod", "0");
				aPostData.Add("filterType", "DATE_RANGE");
				aPostData.Add("postingDate", _FormatDate(FinUtil.ConvertToGermanTime(tFromDate)));
				aPostData.Add("toPostingDate", _FormatDate(FinUtil.Today));
			}

			//-
			string sFormAction = ScraperHelper.ScrapeAttribute(sForm, "form", "action");
			string sSearchResult = HttpPostQuery(sFormAction, aPostData);

			//-
			string sCsvExport = ScraperHelper.ScrapeElementByClassname(sSearchResult, "a", "evt-csvExport", true);
			string sUrl = ScraperHelper.ScrapeAttribute(sCsvExport, "a", "href");

			byte[] cData = HttpGetRaw(sUrl);

			if (cData == null)
			{
				return null;
			}

			TraceLine("---- Download");
			// The bytes are decoded as Windows-1252 and their line ends widened only for the trace
			// output; the returned bytes are the unchanged download.
			string sCsvData = Encoding.GetEncoding(1252).GetString(cData);
			sCsvData = sCsvData.Replace("\n", "\r\n");
			TraceLine(sCsvData);

			return cData;
		}

		/// <summary>
		/// When the generic notice form carries the heading offering an alternative TAN procedure,
		/// every paragraph of the form "Anmeldename chipTAN: name" or "Anmeldename TAN2go: name"
		/// becomes a choice keyed by that 7 to 15 character name. The query is asked under the
		/// UserID key and the logout URL is called, so the login restarts with the chosen name.
		/// Otherwise the result is Success.
		/// </summary>
		private ScraperResult _AssertTanProc(ScraperRange aPage)
		{
			ScraperResult vResult = ScraperResult.Success;

			string sForm;
			aPage = aPage.ScrapeForm(out sForm, "genericNoticeForm", "name");

			// Check whether the block offering an alternative TAN procedure is present.
			ScraperRange aH4Range = aPage.ScrapeElement("h4", ScraperElementPart.InnerHtml);
			if (aH4Range.HtmlText == "Alternatives TAN-Verfahren verwenden")
			{
				Regex rxFindTanProc = new Regex("Anmeldename (chipTAN|TAN2go): (.{7,15})");

				List<ScraperResultQueryChoice> aChoices = new List<ScraperResultQueryChoice>();

				foreach (ScraperRange aPTag in aPage.ScrapeAllElements("p", null, null, int.MaxValue, ScraperElementPart.InnerHtml))
				{
					Match aMatch = rxFindTanProc.Match(aPTag.HtmlText);

					if (aMatch.Success)
					{
						string sTanProc = aMatch.Groups[1].Value;
						string sTanAliasName = aMatch.Groups[2].Value;

						if (!string.IsNullOrEmpty(sTanAliasName))
						{
							ScraperResultQueryChoice aChoice = new ScraperResultQueryChoice(sTanAliasName, Txt.Format("ScraperSessionDKB_TanProcChoice", sTanProc, sTanAliasName), false);
							aChoices.Add(aChoice);
						}
					}
				}

				vResult = new ScraperResult(ScraperResultCode.QueryResponseNeeded, null, null);
				vResult.SetQuery("UserID", Txt.Get("ScraperSessionDKB_ChooseTanProcHeading"), Txt.Get("ScraperSessionDKB_ChooseTanProcPrompt"), null, aChoices.ToArray());

				if (m_sLogoutUrl != null)
				{
					HttpGet(m_sLogoutUrl);
				}
			}

			return vResult;
		}

		///<summary>
		/// Retrieved data for CC
		///</summary>
		private class CreditCardData
		{
			public string TransactionsUrl { get; set; }
			public string DetailsUrl { get; set; }
			public SepaBalance Balance { get; set; }
		}

		// private cached data
		private IDictionary<string, CreditCardData> m_aCreditCardData = new Dictionary<string, CreditCardData>();

		/// <summary>
		/// For storing state between log in steps.
		/// </summary>
		private enum NextLoginStep
		{
			/// <summary>
			/// The default for a new object and the fallback OnLoad uses when no step is stored.
			/// </summary>
			None = 0,
			ChooseTanAlias = 1,
			ConfirmWithApp = 2,
		}
	}
}
