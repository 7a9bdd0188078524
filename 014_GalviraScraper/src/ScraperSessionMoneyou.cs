/*
 * Logs into the Moneyou online banking site with a user ID and password, scrapes the account
 * overview page for accounts, IBANs and balances, and later downloads transactions through the
 * site's filter and paging endpoints. OnLogin fills two pieces of shared state: the raw overview
 * page HTML and an IBAN-to-balance dictionary. OnDownloadBalances answers only from that
 * dictionary. OnDownloadStatement searches the stored overview page for each account's details
 * link, so both depend on OnLogin or OnLoad having run first. OnSave and OnLoad persist that state
 * as JSON, and OnLogout clears it and calls the site's logout endpoint.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Galvira.Interweb;
using Galvira.Util;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Scraper
{
	/// <summary>
	/// A ScraperSession for Moneyou banking.
	/// Credential:
	///  UserID:        User ID
	///  Password:      Online banking password
	/// </summary>
	public class ScraperSessionMoneyou : ScraperSession
	{
		// Bank balance data
		private IDictionary<string, decimal> m_vValues; // maps IBAN -> balance
		/// <summary>
		/// Overview HTML returned by the login post. OnDownloadStatement searches it for IBANs and
		/// details links, and OnLogout treats null or empty as not logged in.
		/// </summary>
		private string m_sAcctOverviewPage;
		/// <summary>
		/// Site root without a trailing slash, derived in the constructor and prefixed to the
		/// logout path.
		/// </summary>
		private string m_sBaseURL;

		private enum AcctParam
		{
			p_acct, p_accty, p_isosbacct, p_cust, p_branch, p_curr, p_bal, p_prod, p_prodname, p_matdate,
		}

		//----------------------------------------------------------------------
		public ScraperSessionMoneyou()
		{
			const string  sLoginUrl = "https://www.moneyou.de/PersoenlicheSeite/Login";
			m_sBaseURL = sLoginUrl.Substring(0, sLoginUrl.LastIndexOf(".de/") + 3);
		}

		//----------------------------------------------------------------------
		#region Session members

		public override void	OnLoad(JsonObject js)
		{
			m_sAcctOverviewPage = (string) js["m_sAcctOverviewPage"];

			// A missing or non-array entry leaves m_vValues as it was. Each value is read back
			// with decimal.Parse under the current culture, matching the ToString call in OnSave,
			// and a repeated IBAN would make Add throw.
			JsonArray jsBalances = js["m_vValues"] as JsonArray;
			if (jsBalances != null)
			{
				m_vValues = new Dictionary<string, decimal>();
				foreach (JsonObject jsBalance in jsBalances)
				{
					string   sAcctIban = (string) jsBalance["IBAN"];
					decimal  vValue    = decimal.Parse((string) jsBalance["Value"]);
					m_vValues.Add(sAcctIban, vValue);
				}
			}
		}

		//----------------------------------------------------------------------
		public override void	OnSave(JsonObject js)
		{
			// Written even when null, so a saved logged-out session restores as logged out.
			js["m_sAcctOverviewPage"] = m_sAcctOverviewPage;
			if (m_vValues != null)
			{
				JsonArray   jsBalances = new JsonArray();
				foreach (string sAcctIban in m_vValues.Keys)
				{
					decimal    vValue    = m_vValues[sAcctIban];
					JsonObject jsBalance = new JsonObject();
					jsBalance["IBAN"]    = sAcctIban;
					jsBalance["Value"]   = vValue.ToString();
					jsBalances.Add(jsBalance);
				}
				js["m_vValues"] = jsBalances;
			}
		}

		//----------------------------------------------------------------------
		public override ScraperResult OnLogin(out SepaAccount[] vAccts, JsonObject jsCredential)
		{
			vAccts = null;

			List<SepaAccount>  vAccts1   = new List<SepaAccount>();
			m_sAcctOverviewPage          = null;
			// State is reset before any request, so a failed login leaves no accounts or balances
			// from an earlier session.
			m_vValues                    = new Dictionary<string, decimal>();

			string  sUserId = (string) jsCredential["UserID"];
			string  sPass   = (string) jsCredential["Password"];
			if (String.IsNullOrEmpty(sUserId) || String.IsNullOrEmpty(sPass))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure,
					Txt.Get("ScraperSessionMoneyou_ErrorMissingCredentials"), "Missing credentials!");
			}

			// Note: we need to use UTF8 encoding *without* preamble
			ContentEncoding = new UTF8Encoding(false);    // UTF8, but don't emit the preamble (ef bb bf)!

			ScraperPage    aPage;
			ScraperRange   aFrom, aFrom1;

			//------------------------------------------------------------------
			string  sPage0 = HttpGet("https://www.moneyou.de/PersoenlicheSeite/Login");

			// The login form is found by its class attribute. Fewer than two scraped fields is
			// treated as not being the login form, which happens when the site shows a busy notice
			// instead.
			UrlQueryParams		vParams = ScraperHelper.ScrapeFormParams(out string sFormAction, sPage0, "possiblewaiterform", "class");
			if (vParams == null || vParams.Count < 2)
			{
				aPage = new ScraperPage(sPage0);
				String  sMsg = _BusyMessage(aPage);
				if (String.IsNullOrEmpty(sMsg))
				{
					sMsg = Txt.Get("ScraperSessionMoneyou_ErrorParamsNotFound");
				}

				return new ScraperResult(ScraperResultCode.ScraperFailure,
					sMsg, "Can't scrape input parameters from Login page:\n" + sPage0);
			}
			vParams.Set("UserId", sUserId);
			vParams.Set("Password", sPass);
			vParams.Set("RememberMe", "false");
			// The response to the login post is the overview page itself and is kept for the
			// statement download.
			m_sAcctOverviewPage = HttpPostQuery("https://www.moneyou.de/PersoenlicheSeite/Login", vParams);

			aPage = new ScraperPage(m_sAcctOverviewPage);
			// The text "Letzter Login:" marks a successful login. Otherwise the message is taken
			// from the validation summary, then from the busy box, then from a generic text.
			if (!m_sAcctOverviewPage.Contains("Letzter Login:"))
			{
				// check for login error message
				aFrom = aPage.ScrapeElementByClassname("div", "validation-summary-errors",
					ScraperElementPart.InnerHtml);
				string  sMsg = aFrom.HtmlText;
				if (!String.IsNullOrEmpty(sMsg))
				{
					sMsg = Txt.Get("ScraperSessionMoneyou_ErrorLoginFailed") + sMsg;
				}
				else
				{
					// check if system is busy
					sMsg = _BusyMessage(aPage);

					if (String.IsNullOrEmpty(sMsg))
					{
						sMsg = Txt.Get("ScraperSessionMoneyou_ErrorLoginFailed");
					}
				}

				return new ScraperResult(ScraperResultCode.LoginFailure,
					sMsg, "Login error:\n" + m_sAcctOverviewPage);
			}
			// Scraping starts after the savings account link and narrows to the first div with
			// class "row" that follows it, which holds all account tiles.
			aFrom = aPage.ScrapeElement("a", "id", "lnkSavingsAccount", ScraperElementPart.InnerHtml);
			aFrom = _RemainingRange(aFrom);
			aFrom = aFrom.ScrapeElement("div", "class", "row", ScraperElementPart.InnerHtml);

			if (aFrom.IsNull)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure,
					Txt.Get("ScraperSessionMoneyou_ErrorAccountNotFound"),
					"OnLogin: Can't find myDashboardPanelcontainerdiv in overview page:\n" + m_sAcctOverviewPage);
			}

			// Accounts are walked by position index until no further "mytype" div exists. The
			// balance is read from the "myEm" div at the same index, so title and amount pair up
			// by order alone.
			int  nAcctPos = 0;
			aFrom1 = aFrom.ScrapeElementByPosition("div", "class", "mytype",
					nAcctPos, ScraperElementPart.InnerHtml);
			while (!aFrom1.IsNull)
			{
				SepaAccount  aAcct = new SepaAccount();
				aAcct.Name = aFrom1.ScrapeElementByClassname("div", "mytitle", ScraperElementPart.InnerHtml).HtmlText;
				string  sIBAN = SepaIBAN.Capture(aFrom1.ScrapeElementByClassname("div", "mysubtitle",
					ScraperElementPart.InnerHtml).HtmlText);

				// The money text is split on spaces and line breaks, so "1.234,56 EUR" gives the
				// amount "1.234,56" and the currency "EUR". Any other token count, or an invalid
				// IBAN, skips the account, but the index still advances.
				string[]  vValues = aFrom.ScrapeElementByPosition("div", "class", "myEm",
					nAcctPos, ScraperElementPart.InnerHtml).ScrapeElementByClassname("div", "mymoney",
					ScraperElementPart.InnerHtml).HtmlText.Trim().Split(new char[] { ' ', '\r', '\n' },
					StringSplitOptions.RemoveEmptyEntries);
				if (vValues.Length == 2 && SepaIBAN.IsValid(sIBAN))
				{
					aAcct.IBAN = new SepaIBAN(sIBAN);
					aAcct.Currency = vValues[1];
					decimal  vValue = ScraperUtil.ParseValue(vValues[0], false);
					// Add throws if the same IBAN appears twice on the page.
					m_vValues.Add(sIBAN, vValue);
					vAccts1.Add(aAcct);
				}

				nAcctPos++;
				aFrom1 = aFrom.ScrapeElementByPosition("div", "class", "mytype",
						nAcctPos, ScraperElementPart.InnerHtml);
			}

			// Success requires at least one usable account. Otherwise vAccts stays null.
			if (vAccts1.Count > 0)
			{
				vAccts = vAccts1.ToArray();
				return ScraperResult.Success;
			}
			return new ScraperResult(ScraperResultCode.ScraperFailure,
				Txt.Get("ScraperSessionMoneyou_ErrorAccountNotFound"), "OnLogin: No accounts found!\n"
				+ m_sAcctOverviewPage);
		}

		//----------------------------------------------------------------------
		public override ScraperResult	OnDownloadBalances(out SepaBalance[] vaBalances, SepaAccount aAcct)
		{
			vaBalances = null;

			if (aAcct == null) { throw new ArgumentNullException(); }

			// The lookup uses the account's IBAN string as the key and relies on it matching the
			// string stored by OnLogin.
			string   sIBann = aAcct.IBAN.IBAN;
			if (!String.IsNullOrEmpty(sIBann) && m_vValues.ContainsKey(sIBann))
			{
				decimal        vValue   = m_vValues[sIBann];
				// Only the balance captured at login is returned, dated today and typed
				// interimBooked, with the currency taken from the account.
				SepaBalance    aBal     = new SepaBalance(vValue, aAcct.Currency, DateTime.Today,
					SepaBalanceType.interimBooked);
				vaBalances = new SepaBalance[1];
				vaBalances[0] = aBal;
				return ScraperResult.Success;
			}
			return new ScraperResult(ScraperResultCode.ScraperFailure,
				Txt.Get("ScraperSessionMoneyou_ErrorAccountNotFound"), "OnDownloadBalances: Account not found:"
				+ aAcct.Name);
		}

		//----------------------------------------------------------------------
		public override ScraperResult OnDownloadStatement(out SepaStatement aStmt, SepaAccount aAcct,
			DateTime tFromDate)
		{
			const string   sDateFormat = "dd.MM.yyyy";

			aStmt         = new SepaStatement("Rpt");
			aStmt.Account = aAcct;


			if (m_sAcctOverviewPage == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure, Txt.Get("ScraperSessionMoneyou_ErrorAcctOverviewNotFound"),
					"OnDownloadStatement: Empty m_sAcctOverviewPage");
			}

			DateTime  tFromDateMin = DateTime.Today.AddDays(-MaxStatementDays);
			// A start date older than MaxStatementDays before today is moved forward to that
			// limit. A later start date is kept.
			if (tFromDate < tFromDateMin) { tFromDate = tFromDateMin; }
			DateTime  tTodayDate = DateTime.Today;

			// The formatted IBAN is compared with the exact text of each subtitle div, so the
			// formatting must match the page.
			String  sIBann = SepaIBAN.Format(aAcct.IBAN.IBAN);

			ScraperPage       aPage = new ScraperPage(m_sAcctOverviewPage);
			ScraperRange      aFrom;
			string            sLink;
			bool              bFound;

			int  nPos = 0;
			bFound = true;
			// Subtitle divs are scanned in order until one's text equals the IBAN. bFound turns
			// false only when the list runs out.
			do
			{
				aFrom = aPage.ScrapeElementByPosition("div", "class", "mysubtitle h4",
					nPos, ScraperElementPart.InnerHtml);
				if (aFrom.IsNull)
				{
					bFound = false;
					break;
				}
				nPos++;
			} while (aFrom.HtmlText != sIBann);

			if (!bFound)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure,
					Txt.Get("ScraperSessionMoneyou_ErrorAccountNotFound"),
					"OnDownloadStatement: Can't find IBAN in overview page: " + sIBann
					+ "\n" + m_sAcctOverviewPage);
			}

			// The search continues after the matched subtitle, so the first "Details" link found
			// is the one for this account.
			aFrom  = _RemainingRange(aFrom);
			sLink = aFrom.ScrapeLinkContaining("Details");
			if (String.IsNullOrEmpty(sLink))
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure,
					Txt.Get("ScraperSessionMoneyou_ErrorAccountNotFound"),
					"OnDownloadStatement: Can't find details link for account: " + sIBann
					+ "\n" + m_sAcctOverviewPage);
			}

			String  sPage2 = HttpGet(sLink);
			aPage = new ScraperPage(sPage2);

			UrlQueryParams  aParams;
			// The hidden fields of form0 on the details page are reused, and only the period
			// bounds are overwritten in the dd.MM.yyyy format.
			aParams = ScraperHelper.ScrapeFormParams(out String sFormAction, sPage2, "form0", "id");
			if (aParams == null)
			{
				return new ScraperResult(ScraperResultCode.ScraperFailure,
					Txt.Get("ScraperSessionMoneyou_ErrorParamsNotFound"),
					"OnDownloadStatement: Can't find form0 filter form:\n" + sPage2);
			}
			sLink = "/personalpage/api/savingsaccount/filter";
			aParams.Set("FilterPeriodMin", tFromDate.ToString(sDateFormat));
			aParams.Set("FilterPeriodMax", tTodayDate.ToString(sDateFormat));

			string  sImport = HttpPostQuery(sLink, aParams);

			// On redirect to an error page, the text from "Entschuldigung!" up to the next anchor
			// tag is extracted, stripped of tags and shown to the user.
			if (sImport.Contains("/errorpage/"))
			{
				int  nFrom = sImport.IndexOf("Entschuldigung!");
				int  nTo   = sImport.Substring(nFrom).IndexOf("<a ");
				string sError = sImport.Substring(nFrom, nTo);
				sError = HtmlUtil.StripHtmlTags(sError);

				return new ScraperResult(ScraperResultCode.ScraperFailure,
					Txt.Get("ScraperSessionMoneyou_Error") + ":\n" + sError,
					"OnDownloadStatement: Can't get filter page:\n"  + sImport);
			}

			// The fields of form1 are posted unchanged to the "next" endpoint for every further
			// page of results.
			aParams = ScraperHelper.ScrapeFormParams(out String sFormAction2, sPage2, "form1", "id");
			sLink = "/personalpage/api/savingsaccount/next";

			JsonObject jsResult;
			// Each response must start with "{" after optional whitespace and carry Success
			// "true". Its transfers are appended, and the loop posts again while LastResult is
			// "false".
			do
			{
				TraceLine("---- Import");
				TraceLine(sImport);
				if (_ScrapeValue(sImport, @"^\s*{") == null)
				{
					return new ScraperResult(ScraperResultCode.ScraperFailure,
						Txt.Get("ScraperSessionMoneyou_ErrorJsonData"),
						"OnDownloadStatement: Import data is no json format!");
				}
				jsResult = JsonObject.Parse(sImport);
				if (((string) jsResult["Success"]) != "true")
				{
					return new ScraperResult(ScraperResultCode.ScraperFailure,
						Txt.Get("ScraperSessionMoneyou_ErrorJsonData"),
						"OnDownloadStatement: Failed to import json data successfully!");
				}

				JsonArray  jsTrans = (JsonArray) jsResult["transfers"];
				_AddEntries(aStmt, jsTrans);


				// finally, we have to repeat this if the last result is not flagged
				if (((string) jsResult["LastResult"]) == "false")
				{
					if (String.IsNullOrEmpty(sLink))
					{
						return new ScraperResult(ScraperResultCode.ScraperFailure,
							Txt.Get("ScraperSessionMoneyou_ErrorParamsNotFound"),
							"OnDownloadStatement: Can't scrape next input parameters from details page:\n"
							+ sPage2);
					}

					sImport = HttpPostQuery(sLink, aParams);
				}
			} while (((string) jsResult["LastResult"]) == "false");

			SepaBalance[]  vaBalances;
			// The final balance comes from the values captured at login, not from the downloaded
			// entries. Its result becomes the method's result, so a missing balance reports
			// failure even after entries were added.
			ScraperResult  aResult = OnDownloadBalances(out vaBalances, aAcct);
			if (aResult.IsSuccess)
			{
				aStmt.Balances.Add(vaBalances[0]);      // just the actual final balance found in statement, no booking, no end-of-day
			}

			return aResult;
		}

		//----------------------------------------------------------------------
		public override void	OnLogout()
		{
			// Balances are dropped on every call, and the logout request is sent only when an
			// overview page exists.
			m_vValues = null;
			if (String.IsNullOrEmpty(m_sAcctOverviewPage)) { return; }               // not logged in

			m_sAcctOverviewPage = null;
			HttpGet(m_sBaseURL + "/personalpage/api/security/logout");
		}

		#endregion Session members


		//----------------------------------------------------------------------
		private string  _ScrapeValue(string sInput, string sRegex)
		{
			// Returns the matched text, or null when the pattern does not match.
			System.Text.RegularExpressions.Regex   aRx = new System.Text.RegularExpressions.Regex(sRegex);
			System.Text.RegularExpressions.Match   aM  = aRx.Match(sInput);
			string     sValue = null;
			if (aM.Success)  { sValue = aM.Value; }
			return sValue;
		}

		//----------------------------------------------------------------------
		private ScraperRange	_RemainingRange(ScraperRange aRange)
		{
			// The new range starts at the end offset of aRange in the same page, so later scrapes
			// only look past that element.
			ScraperRange  aRange1 = new ScraperRange(aRange.HtmlPage, aRange.EndOffset);
			return aRange1;
		}

		//----------------------------------------------------------------------
		private void	_AddEntries(SepaStatement aStmt, JsonArray jsArray)
		{
			foreach (JsonObject jsObj in jsArray)
			{
				SepaTransactionDetails  aDetails = new SepaTransactionDetails();
				// The entry is created around aDetails first, and both are filled in afterwards.
				SepaStatementEntry      aEntry   = SepaStatementEntry.CreateEntry(aDetails);

				aEntry.Amount.SetValue(ScraperUtil.ParseValue((string) jsObj["Amount"], false));
				aEntry.Amount.Currency  =   (string) jsObj["Currency"];
				// Booking and value dates are parsed in day-month-year order.
				aEntry.BookingDate      = ScraperUtil.ParseDate((string) jsObj["BookDate"], "DMY");
				aEntry.ValueDate        = ScraperUtil.ParseDate((string) jsObj["InterestDate"], "DMY");
				// Free-text fields are cut to fixed lengths, 500 characters here and 140 for names
				// and remittance text.
				aEntry.AdditionalEntryInformation = ScraperUtil.Trim((string) jsObj["TransferType"], 500);

				aDetails.Creditor.Name = ScraperUtil.Trim((string) jsObj["ToTitle"], 140);
				aDetails.Debtor.Name   = ScraperUtil.Trim((string) jsObj["FromTitle"], 140);

				// A counterpart identifier that is not a valid IBAN is kept as OtherId rather than
				// dropped.
				string   sValue = SepaIBAN.Capture((string) jsObj["ToIban"]);
				if (SepaIBAN.IsValid(sValue))
				{ aDetails.CreditorAccount.IBAN = new SepaIBAN(sValue); }
				else
				{ aDetails.CreditorAccount.OtherId = sValue; }

				sValue = SepaIBAN.Capture((string) jsObj["FromIban"]);
				if (SepaIBAN.IsValid(sValue))
				{ aDetails.DebtorAccount.IBAN = new SepaIBAN(sValue); }
				else
				{ aDetails.DebtorAccount.OtherId = sValue; }

				aDetails.RemittanceInformation     = ScraperUtil.Trim((string) jsObj["ListComment"], 140);

				aStmt.Entries.InsertEntry(aEntry, true);
			}
		}

		//----------------------------------------------------------------------
		private string	_BusyMessage(ScraperPage aPage)
		{
			// Returns the inner text of the content box that the site uses for notices, which may
			// be empty when the box is absent.
			ScraperRange aFrom = aPage.ScrapeElement("div", "class", "component content-box ", ScraperElementPart.InnerHtml);
			return aFrom.HtmlText;
		}

	} // class ScraperSessionMoneyou

} // namespace
