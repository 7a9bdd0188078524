using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.Util;
using Galvira.Interweb;
using Galvira.AppBase;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// Base for sessions that drive online banking over HTTP. Each public method wraps its abstract
	/// On... override: an exception is logged, shown in the docket and turned into a failure result
	/// instead of propagating.
	/// </summary>
	internal abstract class OnlineContactScreenScrapingSession : HttpClient
	{
		private IOnlineDocket m_aDocket = null;

		protected OnlineContactScreenScrapingSession(IOnlineDocket aDocket)
		{
			m_aDocket = aDocket;
		}

		public IOnlineDocket Docket
		{
			get { return m_aDocket; }
		}

		#region Abstracts

		/// <summary>
		/// Override is expected to establish connection to bank and connect to online banking.
		/// </summary>
		/// <param name="vAcctList">List of accounts to download.</param>
		/// <returns>True if login was successful.</returns>
		protected abstract bool OnLogin(IList<Acct> vAcctList);

		/// <summary>
		/// Override is expected to disconnect from online banking and disconnect from bank.
		/// </summary>
		protected abstract void OnLogout();

		/// <summary>
		/// Override is expected to satisfy interface IDownloadBalance.
		/// </summary>
		protected abstract OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance);

		/// <summary>
		/// Override is expected to downloald booked account statements and satisfy IDownloadEntries.
		/// </summary>
		protected abstract OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, out SwiftBalance aBookedBalance);

		/// <summary>
		/// Optional to implement. Override will be expected to download documents attached to account.
		/// </summary>
		/// <param name="aAcct">The account that must be processed.</param>
		/// <param name="vFiles">The list of attached document files.</param>
		protected virtual OnlineContactResult OnDownloadFiles(Acct aAcct, out AcctFile[] vFiles)
		{
			// Default for sessions without document download: no files, and Error.
			vFiles = null;
			return OnlineContactResult.Error;
		}

		#endregion

		#region Downloads

		public bool Login(IList<Acct> vAcctList)
		{
			bool fResult = false;
			try
			{
				fResult = OnLogin(vAcctList);
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "Login");
				m_aDocket.Append(OnlineDocketIcon.Error, ex.Message);
			}
			// Stays false when OnLogin throws.
			return fResult;
		}

		public void Logout()
		{
			try
			{
				OnLogout();
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "Logout");
				m_aDocket.Append(OnlineDocketIcon.Error, ex.Message);
			}
		}

		public OnlineContactResult DownloadBalance(Acct aAcct, out SwiftBalance aBalance, out SwiftAmt tOverdraftLimit)
		{
			OnlineContactResult tResult = OnlineContactResult.Error;
			// Outputs are set before the call so they are defined even if the override throws.
			aBalance = null;
			// Overrides cannot report an overdraft limit, so it is always SwiftAmt.NullAmt.
			tOverdraftLimit = SwiftAmt.NullAmt;
			try
			{
				tResult = OnDownloadBalance(aAcct, out aBalance);
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "DownloadBalance");
				m_aDocket.Append(OnlineDocketIcon.Error, ex.Message);
			}
			return tResult;
		}

		public OnlineContactResult DownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, out SwiftBalance aBookedBalance)
		{
			OnlineContactResult tResult = OnlineContactResult.Error;
			aBookedBalance = null;
			try
			{
				tResult = OnDownloadEntries(aAcct, tFromDate, vBookedEntries, out aBookedBalance);
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "DownloadEntries");
				m_aDocket.Append(OnlineDocketIcon.Error, ex.Message);
			}
			return tResult;
		}

		public OnlineContactResult DownloadFiles(Acct aAcct, out AcctFile[] vFiles)
		{
			OnlineContactResult tResult = OnlineContactResult.Error;
			vFiles = null;
			try
			{
				tResult = OnDownloadFiles(aAcct, out vFiles);
			}
			catch (Exception ex)
			{
				App.Singleton.Logging.Exception(ex, "DownloadFiles");
				m_aDocket.Append(OnlineDocketIcon.Error, ex.Message);
			}
			return tResult;
		}

		#endregion

		#region Events

		/// <summary>
		/// Routes the HTTP trace output into the docket.
		/// </summary>
		protected override void OnTraceLine(HttpClientTraceEventArgs aEventArgs)
		{
			m_aDocket.TraceAppendLine(aEventArgs.TraceText);
		}
		#endregion

	}
}
