/*
 * Logs in to a bank's web banking by posting its HTML login form, then scrapes the card summary
 * page returned after login. The results go into m_aCreditCardData, keyed by masked card number,
 * holding each card's detail link and balance. OnDownloadBalance answers from that cache.
 * OnDownloadEntries follows the cached link, selects the card in the search form, posts a search
 * from the requested date and fetches the results as CSV for the importer. Page fetches go through
 * _HttpGetAndRefresh, which follows meta-refresh redirects. OnLogin must succeed before the
 * downloads, since they rely only on the cache it fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using Galvira.AppBase;
using Galvira.FinTS;
using Galvira.Util;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// This class knows how to screen-scrape the online banking for DKB as a bank and DKB Visa as a card.
	/// </summary>
	internal sealed class OnlineContactDkbSession : OnlineContactScreenScrapingSession
	{
		#region Private Implementation
		/// <summary>
		/// Per-card result of the summary page: Url is the row's first link, Balance is null when
		/// no date or amount was found in the row.
		/// </summary>
		private sealed class CreditcardData
		{
			internal string Url { get; set; }

			internal SwiftBalance Balance { get; set; }
		}
		#endregion

		private OnlineContactDkb m_aContact = null;
		internal const string DKB_LOGINURL = "https://banking.dkb.de/";
		/// <summary>
		/// Keyed by the masked number as shown on the summary page, four leading digits, eight
		/// asterisks and four trailing digits.
		/// </summary>
		private IDictionary<string, CreditcardData> m_aCreditCardData = new Dictionary<string, CreditcardData>();
		/// <summary>
		/// Null when the page after login had no link with id logout; OnLogout then uses a fixed
		/// path.
		/// </summary>
		private string m_sLogoutUrl = null;

		public OnlineContactDkbSession(OnlineContactDkb aContact, IOnlineDocket aDocket) : base(aDocket)
		{
			m_aContact = aContact;
		}

		#region OnConnect

		/// <returns>True if successful, otherwise false.</returns>
		protected override bool OnLogin(IList<Acct> vAcctList)
		{
			// Cleared so a repeated login does not keep cards from an earlier session;
			// Dictionary.Add below would also throw on a number already present.
			m_aCreditCardData.Clear();

			// First, ask user action to enter PIN.
			string sPin = m_aContact.GetPinForContact(99);
			if (sPin == null)
			{
				Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineContactDkb_Cancelled"));
				return false;
			}

			// Open login page.
			string sHtmlResponse;
			// A null result means the redirect chain failed and was already reported.
			sHtmlResponse = _HttpGetAndRefresh(DKB_LOGINURL);
			if (sHtmlResponse == null)
			{
				// Docket.Append already done by _HttpGetAndRefresh(...).
				return false;
			}
			// Assert: the server has send us a page with the login form.

			// Ok is "old" login form?
			string sActionUrl1 = ScraperHelper.ScrapeFormAction(sHtmlResponse, "login", "name");
			// Two login page layouts are handled: a form named login, or one whose class is
			// anmeldung.
			if (!string.IsNullOrEmpty(sActionUrl1))
			{
				// Assert: "old" login page detected, submit login form.
				UrlQueryParams aPostData = new UrlQueryParams();
				aPostData.Add("j_username", m_aContact.UserID);
				aPostData.Add("j_password", sPin);
				// Adds the page's hidden form fields so the post carries the same state the
				// browser form would send.
				_ExatractLoginData(sHtmlResponse, aPostData);
				sHtmlResponse = HttpPostQuery(sActionUrl1, aPostData);
			}
			else
			{
				// No, not the "old" login. Assert: new login form.
				string sActionUrl2 = ScraperHelper.ScrapeFormAction(sHtmlResponse, "anmeldung", "class");
				if (string.IsNullOrEmpty(sActionUrl2))
				{
					Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactDkb_ErrorFormNotFound"));
					Docket.TraceAppendLine(sHtmlResponse);
					return false;
				}
				// Assert: "new" login page detected, submit login form.
				string sTagName = ScraperHelper.ScrapeAttribute(sHtmlResponse, "input", "16", "maxlength", "name");
				string sPinName = ScraperHelper.ScrapeAttribute(sHtmlResponse, "input", "5", "maxlength", "name");
				string sPreName = ScraperHelper.ScrapeAttribute(sHtmlResponse, "input", "hidden", "type", "name");
				string sPreValue = ScraperHelper.ScrapeAttribute(sHtmlResponse, "input", "hidden", "type", "value");
				string sLoginName = ScraperHelper.ScrapeAttribute(sHtmlResponse, "input", "Anmelden", "value", "name");
				UrlQueryParams aPostData = new UrlQueryParams();
				aPostData.Add(sTagName, m_aContact.UserID);
				aPostData.Add(sPinName, sPin);
				aPostData.Add(sPreName, sPreValue);
				aPostData.Add(sLoginName, "Anmelden");
				sHtmlResponse = HttpPostQuery(sActionUrl2, aPostData);
			}

			// Keep a string for Logout. Note that this is not clearly a logout URL, but whatever is found in <a id="logout"/>
			m_sLogoutUrl = ScraperHelper.ScrapeLink(sHtmlResponse, "logout", "id");

			// Verify successful login and check for error messages.
			string sResponseCode = ScraperHelper.ScrapeElement(sHtmlResponse, "div", "class", "clearfix module text errorMessage");
			// Two error box layouts are checked; a non-empty match in either means the login was
			// rejected.
			if (string.IsNullOrEmpty(sResponseCode))
			{
				sResponseCode = ScraperHelper.ScrapeElement(sHtmlResponse, "div", "class", "msgerror");
			}
			if (!string.IsNullOrEmpty(sResponseCode))
			{
				// Tags are replaced with spaces so the box's text remains. If only markup was
				// present, the trimmed text is empty and a generic login error is shown.
				string sErrorMessage = Regex.Replace(sResponseCode, "<.*?>", " ");
				if (!string.IsNullOrEmpty(sErrorMessage))
				{
					sErrorMessage = sErrorMessage.Trim();
				}
				if (string.IsNullOrEmpty(sErrorMessage))
				{
					sErrorMessage = Txt.Get("OnlineContactDkb_ErrorLogin");
				}
				Docket.Append(OnlineDocketIcon.Error, sErrorMessage);
				return false;
			}

			// Assert: Server has send us the credit card summary page. We fill m_aCreditCardData.
			Regex aCurrentAccountNoRegex = new Regex(@"4\d{3}\*\*\*\*\*\*\*\*\d{4}");
			MatchCollection aCurrentAccountNoMatch = aCurrentAccountNoRegex.Matches(sHtmlResponse);
			foreach (Match aMatch in aCurrentAccountNoMatch)
			{
				//
				// Example of a row in the credit card summary:
				//
				// <tr class=" summaryRow sumUp" onclick="javascript:;" ...>
				//		<td class="brandImg">
				//				<img src="/dkb/img/brand_logo_dkb_electron.gif" alt="VISA Electron"/>
				//		</td>
				//		<td>
				//				VISA Electron
				//		</td>
				//		<td class="mailpinContainer">
				//				4023********0000
				//		</td>
				//		<td class="saldo">
				//				777,62 CR
				//		</td>
				//		<td class="date">
				//				03.03.2010
				//		</td>
				//		<td class="date">
				//				03.03.2010
				//		</td>
				// </tr>
				//
				GroupCollection aMatchedGroups = aMatch.Groups;
				int nGroupCount = aMatchedGroups.Count;
				// The pattern has no capture groups, so Groups holds only the whole match.
				if (nGroupCount == 1)
				{
					// Card number found.
					Group aCardNoGroup = aMatchedGroups[0];
					string sCardNo = aCardNoGroup.Value;
					
					// Find start of <tr>...</tr>
					string sTrEnd = "</tr>";
					// The row is cut from the last "<tr" before the number to the first "</tr>"
					// after it, including that end tag. The link, date and amount are then
					// searched only within that row.
					int nTrStart = sHtmlResponse.Substring(0, aCardNoGroup.Index).LastIndexOf("<tr");
					int nTrEnd = sHtmlResponse.IndexOf(sTrEnd, aCardNoGroup.Index + aCardNoGroup.Length);
					if (nTrStart >= 0 && nTrEnd >= 0)
					{
						string sTrHtml = sHtmlResponse.Substring(nTrStart, nTrEnd - nTrStart + sTrEnd.Length);
						string sUrl = ScraperHelper.ScrapeAttribute(sTrHtml, "a", "href");

						CreditcardData aData = new CreditcardData();
						aData.Url = sUrl;

						// Scrape expiry date.
						string sExpiryDate = null;
						// Takes the first dd.MM.yyyy value standing alone between tags in the row.
						// The balance is dated with it.
						Regex aExpiryDateRegex = new Regex(@">\s*(\d{2}\.\d{2}\.\d{4})\s*<");
						Match aExpiryDateMatch = aExpiryDateRegex.Match(sTrHtml);
						if (aExpiryDateMatch.Success)
						{
							GroupCollection aMatchGroups = aExpiryDateMatch.Groups;
							if (aMatchGroups != null && aMatchGroups.Count > 1)
							{
								Group aExpiryDateGroup = aMatchGroups[1];
								sExpiryDate = aExpiryDateGroup.Value;
							}
						}

						// Scrape balance.
						string sBalance = null;
						// Captures a number standing alone between tags, with optional sign,
						// dot-separated thousands and two comma decimals. For example,
						// ">1.234,56<" yields "1.234,56".
						Regex aBalanceRegex = new Regex(@">\s*([+-]?\d{1,3}(?:\.|\d{3})*(?:,\d{2})?)\s*<");
						Match aBalanceMatch = aBalanceRegex.Match(sTrHtml);
						if (aBalanceMatch.Success)
						{
							GroupCollection aMatchGroups = aBalanceMatch.Groups;
							if (aMatchGroups != null && aMatchGroups.Count > 1)
							{
								Group aBalanceGroup = aMatchGroups[1];
								sBalance = aBalanceGroup.Value;
							}
						}

						// Convert balance.
						SwiftBalance tBalance = null;
						// The balance is built only when both parts were found; the currency is
						// always EUR.
						if (sExpiryDate != null && sBalance != null)
						{
							DateTime tValutaDate = DateTime.ParseExact(sExpiryDate, "dd.MM.yyyy", null);
							decimal tValuta = Model.ParseAmount(sBalance, 0m);
							tBalance = new SwiftBalance(tValuta, "EUR", new SwiftDate(tValutaDate));
						}

						aData.Balance = tBalance;
						// A number appearing twice on the page makes Add throw, which the base
						// Login catches and turns into a failed login.
						m_aCreditCardData.Add(sCardNo, aData);
					}
				}
			}

			return true;
		}
		#endregion

		#region Downloads

		protected override void OnLogout()
		{
			string sActionUrl = m_sLogoutUrl ?? "/dkb/-?$part=DkbTransactionBanking.infobar.logout-button&$event=logout";

			HttpGet(sActionUrl);
		}

		protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance)
		{
			// The account number is the full card number; _GetCreditcardData masks it to find the
			// cached row.
			string sCreditcardNumber = aAcct.AcctNo;
			CreditcardData aData = _GetCreditcardData(sCreditcardNumber);

			SwiftBalance tBalance = (aData != null) ? aData.Balance : null;
			aBalance = (tBalance != null) ? tBalance.Clone() : null;
			// Error covers both a card missing from the summary page and a row where no date or
			// amount was scraped.
			if (aBalance == null)
			{
				return OnlineContactResult.Error;
			}
			return OnlineContactResult.Success;
		}

		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, out SwiftBalance aBookedBalance)
		{
			aBookedBalance = null;

			string sCreditcardNumber = aAcct.AcctNo;
			string sHtmlResponse = null;

			CreditcardData aData = _GetCreditcardData(sCreditcardNumber);
			if (aData == null)
			{
				return OnlineContactResult.Error;
			}

			// Opens the card's page from the summary link, which contains the search form with the
			// card selector.
			sHtmlResponse = _HttpGetAndRefresh(aData.Url);
			if (sHtmlResponse == null)
			{
				// Docket.Append already done by _HttpGetAndRefresh(...).
				return OnlineContactResult.Error;
			}
			// Assert: the server has send us the credit card account history search page.

			string sSearchParam = _FindCreditcardIndex(sHtmlResponse, sCreditcardNumber);
			if (sSearchParam == null)
			{
				return OnlineContactResult.Error;
			}
			UrlQueryParams aSearchData = new UrlQueryParams();
			aSearchData.Add("slCreditCard", sSearchParam);
			aSearchData.Add("searchPeriod", "0");		// always starts at 90 days.
			// A null start date is sent as an empty field.
			string sFromDate = (tFromDate.IsNull) ? string.Empty : _FormatDate(tFromDate.ToDateTime());
			aSearchData.Add("postingDate", sFromDate);
			aSearchData.Add("toPostingDate", string.Empty);
			aSearchData.Add("$part", "DkbTransactionBanking.content.creditcard.CreditcardTransactionSearch");
			aSearchData.Add("$event", "search");

			// The search establishes the result set on the server; the export request below then
			// asks for it as CSV.
			sHtmlResponse = HttpPostQuery(string.Empty, aSearchData);

			// Get list of entries as CSV.
			HttpWebRequest aRequest = CreateRequest(string.Empty, "POST");
			UrlQueryParams aCsvExportData = new UrlQueryParams();
			aCsvExportData.Add("$part", "DkbTransactionBanking.content.creditcard.CreditcardTransactionSearch");
			aCsvExportData.Add("$event", "csvExport");
			SetQueryData(aRequest, aCsvExportData);
			string sMimeType;
			byte[] vCsvData = GetResponse(aRequest, out sMimeType);
			if (vCsvData == null)
			{
				// Bank returns "200 OK" without CSV file, if no entries have been found.
				Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactDkb_NoStmtEntries"));
				aBookedBalance = null; // There are no booked entries.
				return OnlineContactResult.Error;
			}
			Docket.TraceAppendLine("---- Download");
			Docket.TraceAppendLine(Encoding.ASCII.GetString(vCsvData));

			ImportExportDKB aImport = new ImportExportDKB();
			// The importer appends booked entries to vBookedEntries and sets the booked balance.
			// Interim entries are not collected by this session.
			ImportExportResult eResult = aImport.InternalImportStmt(vCsvData, 0, vCsvData.Length, aAcct, vBookedEntries, out aBookedBalance);
			if (eResult != ImportExportResult.Success)
			{
				string strErrorText = aImport.ErrorText ?? Txt.Get("OnlineContactDkb_ErrorImport");
				Docket.Append(OnlineDocketIcon.Error, strErrorText);
			}
			return (eResult == ImportExportResult.Success) ? OnlineContactResult.Success : OnlineContactResult.Error;
		}
		#endregion

		private void _ExatractLoginData(string sHtmlResponse, UrlQueryParams aPostData)
		{
			// Each name is looked up as an input's name attribute and its value copied into the
			// post.
			string[] aKeys = new string[]
			{
				"browserName", "browserVersion", "screenWidth", "screenHeight", 
				"jsEnabled", "osName", "$sID$", "token", "$part", "$event"
			};
			foreach (string sKey in aKeys)
			{
				string sValue = ScraperHelper.ScrapeAttribute(sHtmlResponse, "input", sKey, "name", "value");
				aPostData.Add(sKey, sValue);
			}
			aPostData.Add("hiddenSubmit", null); // Do not know what this is, but we add it anyway. Also hidden.
		}

		private string _FindCreditcardIndex(string sHtmlResponse, string sCreditcardNumber)
		{
			// <option value="1dW3">4023********0000 ...</option>
			string sCardNumberPattern = sCreditcardNumber.Substring(0, 4) + @"\*\*\*\*\*\*\*\*" + sCreditcardNumber.Substring(12);
			string sOptionTextPattern = @"<option\s([^>]*)>\s*" + sCardNumberPattern;
			string sOptionValuePattern = @"\svalue\s*=\s*[""']([^""']*)[""']\s";

			Match aOptionTextMatch = Regex.Match(sHtmlResponse, sOptionTextPattern);
			if (!aOptionTextMatch.Success)
			{
				Docket.Append(OnlineDocketIcon.Error, Txt.Format("OnlineContactDkb_ErrorCardNotFound", sCreditcardNumber));
				Docket.TraceAppendLine(sHtmlResponse);
				return null;
			}
			Group aOptionTextGroup = aOptionTextMatch.Groups[1];
			// Spaces are added on both sides so the value pattern's leading and trailing \s also
			// match when value is the first or last attribute. For example, value="1dW3" becomes "
			// value="1dW3" " and "1dW3" is returned.
			string sOptionTextPart = " " + aOptionTextGroup.Value.Trim() + " ";

			Match aOptionValueMatch = Regex.Match(sOptionTextPart, sOptionValuePattern);
			if (!aOptionValueMatch.Success)
			{
				Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactDkb_ErrorNoCardValueFound"));
				Docket.TraceAppendLine(sHtmlResponse);
				return null;
			}
			return aOptionValueMatch.Groups[1].Value;
		}

		private CreditcardData _GetCreditcardData(string sCreditcardNumber)
		{
			// Masks the full number to the cache key format. For example, 4023123456780000 becomes
			// 4023********0000.
			string sObfuscatedNo = sCreditcardNumber.Substring(0, 4) + new string('*', 8) + sCreditcardNumber.Substring(12, 4);

			CreditcardData aData = null;
			m_aCreditCardData.TryGetValue(sObfuscatedNo, out aData);
			return aData;
		}

		private string _HttpGetAndRefresh(string sURL)
		{
			// Bounds the meta-refresh chain to twelve page fetches.
			int nMaxRedirections = 12;
			string sResponseData = null;
			for (int i = 0; i < nMaxRedirections; i++)
			{
				sResponseData = HttpGet(sURL);
				// Both upper-case and lower-case attribute spellings are tried; a page with
				// neither is the final page and is returned.
				string sMetaRefresh = ScraperHelper.ScrapeAttribute(sResponseData, "meta", "REFRESH", "HTTP-EQUIV", "content");
				if (string.IsNullOrEmpty(sMetaRefresh))
				{
					sMetaRefresh = ScraperHelper.ScrapeAttribute(sResponseData, "meta", "refresh", "http-equiv", "content");
					if (string.IsNullOrEmpty(sMetaRefresh))
					{
						return sResponseData;
					}
				}
				int nUrlStart = sMetaRefresh.IndexOf("URL=", StringComparison.OrdinalIgnoreCase);
				if (nUrlStart < 0)
				{
					Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactDkb_ErrorNoRedirectURL"));
					Docket.TraceAppendLine(sResponseData);
					return null;
				}
				// Everything after "URL=" is taken as the target. For example, "0; URL=/next"
				// gives "/next".
				sURL = sMetaRefresh.Substring(nUrlStart + 4);
				if (string.IsNullOrEmpty(sURL) || !Uri.IsWellFormedUriString(sURL, UriKind.RelativeOrAbsolute))
				{
					Docket.Append(OnlineDocketIcon.Error, Txt.Format("OnlineContactDkb_ErrorNoWellFormedRedirectURL", sURL));
					Docket.TraceAppendLine(sResponseData);
					return null;
				}
			}
			// After twelve refreshes the last page is still returned, not null, so callers go on
			// with it after the error entry.
			Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactDkb_MaxNumberOfRedirectsExceeded"));
			return sResponseData;
		}

		private static string _FormatDate(DateTime tDate)
		{
			// DateTime.MinValue produces an empty field rather than a formatted date. Any other
			// date is written as two-digit day and month and four-digit year, separated by dots.
			if (tDate == DateTime.MinValue)
			{
				return "";
			}
			else
			{
				return tDate.ToString("dd.MM.yyyy");
			}
		}
	}
}
