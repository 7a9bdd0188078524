/*
 * Connects to PayPal by scraping its web pages, for accounts that are fetched by downloading a CSV
 * statement. OnLogin fetches the login page, posts the user ID and PIN to the scraped form action,
 * and checks the reply for a warning box. OnDownloadEntries then requests a CSV for a date range,
 * feeds it to ImportExportPayPalCsv, and keeps the resulting booked balance in m_aBalance.
 * OnDownloadBalance only returns that kept value, so it needs the entries download to run first in
 * the same session. GetApiCredentials reads the API username, password and signature from a
 * profile page and stores them on the contact, where the NVP session reads them.
 */
using System;
using System.Net;
using System.Text;
using System.Xml.Schema;
using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	/// PayPal CSV screen scraper.
	/// </summary>
	internal sealed class OnlineContactPayPalCSV : OnlineContactScreenScrapingSession
	{
		#region Constants

		private const string PAYPAL_BASEURL    = "https://www.paypal.com/de/cgi-bin/webscr";
		private const string PAYPAL_HISTORYURL = "https://history.paypal.com/de/cgi-bin/webscr";

		#endregion

		#region Fields

		private OnlineContactPayPal m_aPayPalContact;
		/// <summary>
		/// Booked balance from the last successful CSV import in this session; OnDownloadBalance
		/// uses nothing else.
		/// </summary>
		private SwiftBalance m_aBalance;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructs an <see cref="OnlineContactPayPalCSV"/>.
		/// </summary>
		/// <param name="aPayPalContact">The <see cref="OnlineContactPayPal"/>.</param>
		/// <param name="aDocket">The <see cref="IOnlineDocket"/>.</param>
		public OnlineContactPayPalCSV(OnlineContactPayPal aPayPalContact, IOnlineDocket aDocket) : base(aDocket)
		{
			m_aPayPalContact = aPayPalContact;
		}

		#endregion

		#region OnlineContactScreenScrapingSession Members

		/// <see cref="OnlineContactScreenScrapingSession.OnLogin"/>
		protected override bool OnLogin(System.Collections.Generic.IList<Acct> vAcctList)
		{
			// The balance is cleared on every login, so OnDownloadBalance reports an error until
			// OnDownloadEntries has set it from the downloaded CSV's balance column.
			m_aBalance = null;
			// A null PIN means none was supplied, so the login ends as a cancel with an info
			// message rather than an error.
			string sPin = m_aPayPalContact.GetPinForContact(99);
			if (sPin == null)
			{
				Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineContactPayPalCSV_Cancelled"));
				return false;
			}

			string sUrl = _MakeUrl("_login-run");
			string sResult = HttpGet(sUrl);

			// Stage 1
			string sActionUrl = ScraperHelper.ScrapeFormAction(sResult, "login_form", "name");
			// The credentials can only be posted to the action URL scraped from the login page; if
			// it is missing, the page is traced for diagnosis.
			if (sActionUrl == null || sActionUrl == "")
			{
				Docket.TraceAppendLine(sResult);
				Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactPayPalCSV_ErrorNoLoginActionFound"));
				return false;
			}

			UrlQueryParams aQuery = new UrlQueryParams();
			aQuery.Add("login_email",    m_aPayPalContact.UserID);
			aQuery.Add("login_password", sPin);

			string sStage2 = HttpPostQuery(sActionUrl, aQuery);
			string sClassname;
			// Success is judged only negatively: a warning div in the reply means the credentials
			// were rejected, and any other page counts as logged in.
			string sLoginError = ScraperHelper.ScrapeElementByClassname(sStage2, "div", "alert-warning", out sClassname);
			if (sLoginError != null)
			{
				Docket.TraceAppendLine(sStage2);
				Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactPayPalCSV_ErrorLogin"));
				return false;
			}

			return true;
		}

		/// <see cref="OnlineContactScreenScrapingSession.OnLogout"/>
		protected override void OnLogout()
		{
			HttpGet(_MakeUrl("_logout"));
		}

		#endregion

		#region Internal Members

		/// <summary>
		/// Gets API credentials from Website.
		/// </summary>
		public void GetApiCredentials()
		{
			string sUrl = _MakeUrl("_profile-api-signature");
			string sResult = HttpGet(sUrl);

			string sUsername  = ScraperHelper.ScrapeElement(sResult, "div", "id", "userName");
			string sPassword  = ScraperHelper.ScrapeElement(sResult, "div", "id", "password");
			string sSingature = ScraperHelper.ScrapeInputValue(sResult, "signature");

			// The contact is updated only when all three values were found, so a partly read page
			// leaves the earlier credentials in place.
			if (sSingature != null && sPassword != null && sUsername != null)
			{
				m_aPayPalContact.PayPalApiUsername   = sUsername;
				m_aPayPalContact.PayPalApiPassword   = sPassword;
				m_aPayPalContact.PayPalApiSignature  = sSingature;
			}
		}

		/// <see cref="OnlineContactScreenScrapingSession.OnDownloadBalance"/>
		protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance)
		{
			// The balance exists only after OnDownloadEntries has imported a CSV during this
			// login, so that call must come first.
			if (m_aBalance == null)
			{
				Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactPayPalCSV_ErrorBalance"));
				aBalance = null;
				return OnlineContactResult.Error;
			}

			// The CSV carries one balance currency, so an account in any other currency cannot be
			// served from it.
			if (aAcct.Currency != m_aBalance.Currency)
			{
				Docket.Append(OnlineDocketIcon.Error, Txt.Format("OnlineContactPayPalCSV_ErrorCurrency", m_aBalance.Currency));
				aBalance = null;
				return OnlineContactResult.Error;
			}

			aBalance = m_aBalance;
			return OnlineContactResult.Success;
		}

		/// <see cref="OnlineContactScreenScrapingSession.OnDownloadEntries"/>
		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, System.Collections.IList vBookedEntries, out SwiftBalance aBookedBalance)
		{
			DateTime tFrom = tFromDate.ToDateTime();
			DateTime tMinFrom = DateTime.Today.AddDays(-90);
			// The start date is clamped: a start 200 days ago becomes today minus 90 days, and a
			// later start is kept.
			if (tFrom < tMinFrom) tFrom = tMinFrom;
			byte[] aData = _DownloadCSV(tFrom);
			if (aData == null)
			{
				aBookedBalance = null;
				return OnlineContactResult.Error;
			}

			ImportExportPayPalCsv aImporter = new ImportExportPayPalCsv();
			ImportExportResult nResult = aImporter.InternalImportStmt(aData, 0, aData.Length, aAcct, vBookedEntries, out aBookedBalance);

			// Only a successful import updates m_aBalance. On failure, the importer's own error
			// text is preferred over the generic message.
			if (nResult != ImportExportResult.Success)
			{
				string sError = aImporter.ErrorText;
				if (sError == null) sError = Txt.Get("OnlineContactPayPalCSV_ErrorImport");
				Docket.Append(OnlineDocketIcon.Error, sError);
			}
			else
				m_aBalance = aBookedBalance;

			OnlineContactResult nResultCode = (nResult == ImportExportResult.Success) ? OnlineContactResult.Success : OnlineContactResult.Error;
			return nResultCode;
		}

		private byte[] _DownloadCSV(DateTime tFrom)
		{
			DateTime tTo = DateTime.Today;

			// prepare download
			string sUrl = PAYPAL_HISTORYURL + "?cmd=_history-download";
			string sResult = HttpGet(sUrl);

			// If the page links to pending downloads, that page is fetched only so it shows in the
			// trace; the action URL below is still taken from the first page.
			if (sResult.IndexOf(PAYPAL_HISTORYURL + "?cmd=_history-download-recent") >= 0)
			{
				Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineContactPayPalCSV_PendingDownloadsAvailable"));
				string sResult3 = HttpGet(PAYPAL_HISTORYURL + "?cmd=_history-download-recent");
				Docket.TraceAppendLine(sResult3);
			}

			string sActionUrl = ScraperHelper.ScrapeFormAction(sResult, "form1", "name");
			if (sActionUrl == null || sActionUrl == "")
			{
				Docket.TraceAppendLine(sResult);
				Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactPayPalCSV_ErrorNoDownloadActionFound"));
				return null;
			}

			Timeout = 300000; // 5 Minuten

			// request download
			HttpWebRequest aRequest = CreateRequest(sActionUrl, "POST");
			UrlQueryParams aQueryParams = new UrlQueryParams();
			aQueryParams.Add("cmd",                         "_history-download-submit");
			aQueryParams.Add("history_cache",               "");
			aQueryParams.Add("type",                        "custom_date_range");
			// The dates go into separate day (_b), month (_a) and year (_c) fields: day 5 becomes
			// "05", and the year is padded to four digits. The end date is always today.
			aQueryParams.Add("from_b",                      tFrom.Day.ToString("d2"));
			aQueryParams.Add("from_a",                      tFrom.Month.ToString("d2"));
			aQueryParams.Add("from_c",                      tFrom.Year.ToString("d4"));
			aQueryParams.Add("to_b",                        tTo.Day.ToString("d2"));
			aQueryParams.Add("to_a",                        tTo.Month.ToString("d2"));
			aQueryParams.Add("to_c",                        tTo.Year.ToString("d4"));
			aQueryParams.Add("custom_file_type",            "comma_balaffecting");
			aQueryParams.Add("latest_completed_file_type",  "");
			aQueryParams.Add("submit.x",                    "Kontoauszug herunterladen");
			aQueryParams.Add("form_charset",                "UTF-8");

			SetQueryData(aRequest, aQueryParams);

			// get csv
			string sContentType;
			byte[] aResult = GetResponse(aRequest, out sContentType);
			// Only the exact content type application/x-csv counts as a file. Any other reply,
			// such as an HTML page, is decoded with ContentEncoding, traced and reported, and null
			// is returned.
			if (sContentType == "application/x-csv")
			{
				Docket.TraceAppendLine("---- Herunterladen.csv");
				Docket.TraceAppendLine(Encoding.ASCII.GetString(aResult));
				return aResult;
			}
			else
			{
				string sError = ContentEncoding.GetString(aResult);
				Docket.TraceAppendLine(sError);
				Docket.Append(OnlineDocketIcon.Error, Txt.Get("OnlineContactPayPalCSV_ErrorDownloadFailed"));
				return null;
			}
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Builds a web command URL, so "_logout" yields the base URL followed by "?cmd=_logout".
		/// </summary>
		private string _MakeUrl(string sCmd)
		{
			return PAYPAL_BASEURL + "?cmd=" + sCmd;
		}

		#endregion
	}
}
