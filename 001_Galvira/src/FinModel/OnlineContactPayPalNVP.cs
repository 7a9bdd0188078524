/*
 * Fetches PayPal balances and transactions through the NVP API, a name-value query string sent by
 * HTTP GET. It never opens a session of its own. Every request carries the API credentials stored
 * on the contact, which GetApiCredentials in the CSV session fills. OnLogin calls GetBalance and
 * caches one balance per currency, and both download methods pick the balance matching the
 * account's currency from that cache. OnDownloadEntries pages through TransactionSearch, removes
 * duplicate transaction IDs, and turns each kept transaction into a statement entry. It adds a
 * separate fee entry for any transaction with a non-zero fee, and calls GetTransactionDetails to
 * fill in purpose lines for some types.
 */
using System;
using System.Net;
using System.Text;
using System.Globalization;
using System.Xml.Schema;
using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	/// PayPal NVP Session.
	/// </summary>
	internal sealed class OnlineContactPayPalNVP : OnlineContactScreenScrapingSession
	{
		#region Constants

		private const string PAYPAL_NVPURL = "https://api-3t.paypal.com/nvp";

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs an <see cref="OnlineContactPayPalNVP"/>.
		/// </summary>
		/// <param name="aPayPalContact">The <see cref="OnlineContactPayPal"/>.</param>
		/// <param name="aDocket">The <see cref="IOnlineDocket"/>.</param>
		public OnlineContactPayPalNVP(OnlineContactPayPal aPayPalContact, IOnlineDocket aDocket) : base(aDocket)
		{
			m_aPayPalContact = aPayPalContact;
			// Replies are decoded as UTF-8.
			ContentEncoding = Encoding.UTF8;
		}

		#endregion

		#region OnlineContactScreenScrapingSession Members

		/// <see cref="OnlineContactScreenScrapingSession.OnLogin"/>
		protected override bool OnLogin(System.Collections.Generic.IList<Acct> vAcctList)
		{
			// This first GetBalance call both checks the credentials and fills the per-currency
			// balance cache that the download methods read later.
			m_vBalances = new System.Collections.Generic.List<SwiftBalance>();
			UrlQueryParams aRequest = _CreateQueryParams("GetBalance");
			aRequest.Add("RETURNALLCURRENCIES", "1");

			UrlQueryParams aQueryResponse = _HttpGetResponse(aRequest);
			string sAck       = aQueryResponse.GetValue("ACK");
			string sTimeStamp = aQueryResponse.GetValue("TIMESTAMP");
			if (sAck == "Success")
			{
				// Balances are read as L_AMT0/L_CURRENCYCODE0, L_AMT1/L_CURRENCYCODE1 and so on,
				// stopping at the first missing or empty amount. Every balance is dated with the
				// reply's TIMESTAMP.
				for (int i = 0; i < 999999; i++)
				{
					string sAmt  = aQueryResponse.GetValue("L_AMT" + i);
					string sCode = aQueryResponse.GetValue("L_CURRENCYCODE" + i);
					if (sAmt == null || sAmt == "") break;
					SwiftBalance aBalance = new SwiftBalance(
						_ParseValue(sAmt), 
						sCode,
						new SwiftDate(_ParseDate(sTimeStamp)));
					m_vBalances.Add(aBalance);
				}
				return true;
			}
			else
			{
				_AppendError(OnlineDocketIcon.Error, aQueryResponse);
				return false;
			}
		}

		/// <see cref="OnlineContactScreenScrapingSession.OnLogout"/>
		protected override void OnLogout()
		{
			// Clearing the cache makes Balances return null until the next login.
			m_vBalances = null;
		}

		/// <see cref="OnlineContactScreenScrapingSession.OnDownloadBalance"/>
		protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance)
		{
			// The result is null when no cached balance has the account's currency; no docket
			// message is added in that case.
			aBalance = _GetBalance(aAcct);
			return (aBalance == null) ? OnlineContactResult.Error : OnlineContactResult.Success;
		}

		/// <see cref="OnlineContactScreenScrapingSession.OnDownloadEntries"/>
		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, System.Collections.IList vBookedEntries, out SwiftBalance aBookedBalance)
		{
			OnlineContactResult nResult = OnlineContactResult.Success;

			aBookedBalance = _GetBalance(aAcct);
			if (aBookedBalance == null) return OnlineContactResult.Error;

			DateTime tFrom = tFromDate.ToDateTime();
			// The end date is tomorrow so that transactions from all of today fall inside the
			// range.
			DateTime tTo   = DateTime.Today.AddDays(1);

			System.Collections.ArrayList aTxns = new System.Collections.ArrayList();
			for (;;)
			{
				// Cancellation is checked before each page request, and a cancel discards
				// everything collected so far.
				if (Docket.CancelFlag) return OnlineContactResult.Cancel;

				UrlQueryParams aRequest = _CreateQueryParams("TransactionSearch");
				string sFromDate = _FormatDate(tFrom);
				string sToDate   = _FormatDate(tTo);
				aRequest.Add("STARTDATE", sFromDate);
				aRequest.Add("ENDDATE",   sToDate);

				UrlQueryParams aQueryResponse = _HttpGetResponse(aRequest);
				string sAck = aQueryResponse.GetValue("ACK");
				// SuccessWithWarning is accepted because it still carries results; any other ACK
				// ends the download with the server's message.
				if (sAck != "Success" && sAck != "SuccessWithWarning")
				{
					_AppendError(OnlineDocketIcon.Error, aQueryResponse);
					return OnlineContactResult.Error;
				}

				Docket.TraceAppendLine("---- TransactionSearch");
				for (int i = 0; i < 999999; i++)
				{
					PayPalTxn aTxn = PayPalTxn.FromQuery(aQueryResponse, i);
					if (aTxn == null) break;
					Docket.TraceAppendLine(aTxn.ToString());
					// Successive pages can overlap. PayPalTxn.Equals compares transaction IDs, so
					// Contains keeps a single copy of each transaction.
					if (!aTxns.Contains(aTxn)) aTxns.Add(aTxn);
				}

				// A plain Success means the result was complete and no further page is needed.
				if (sAck == "Success") break;

				string sErrorCode = aQueryResponse.GetValue("L_ERRORCODE0");
				// Only warning code 11002 leads to another page. Any other warning is reported as
				// info, and the transactions collected so far are kept.
				if (sErrorCode != "11002")
				{
					_AppendError(OnlineDocketIcon.Info, aQueryResponse);
					break;
				}
				// The next page ends at the timestamp of the last transaction collected, so the
				// search continues further back. The boundary transaction returns in that page and
				// is dropped as a duplicate.
				PayPalTxn aOldest = (PayPalTxn)aTxns[aTxns.Count-1];
				tTo = aOldest.TimeStamp;
			}

			// Reversing the list puts the transaction taken as oldest above at the front, so
			// entries are added in the opposite order to how they were collected.
			aTxns.Reverse();

			foreach (PayPalTxn aTxn in aTxns)
			{
				if (Docket.CancelFlag) return OnlineContactResult.Cancel;
				string sTxnType = aTxn.Type;
				string sTxnStatus = aTxn.Status;
				// Skipped types and statuses create no entry and leave only a trace line; a
				// recurring payment with status Created is skipped without any trace.
				if (
					sTxnType == "Fee Reversal" ||
					sTxnType == "Authorization" ||
					sTxnType == "Bill" ||
					sTxnType == "Order")
				{
					Docket.TraceAppendLine("Ignoring Transaction Type " + sTxnType);
					continue;
				}
				if (
					sTxnStatus == "Canceled" ||
					sTxnStatus == "Denied")
				{
					Docket.TraceAppendLine("Ignoring Transaction Status " + sTxnStatus);
					continue;
				}
				if (sTxnType == "Recurring Payment" && sTxnStatus == "Created")
				{
					continue;
				}
				AcctStmtEntry aStmtEntry = _CreateStmtEntry(aAcct, aTxn);
				if (
					sTxnType == "Payment" ||
					sTxnType == "Recurring Payment" ||
					sTxnType == "Refund" ||
					sTxnType == "Donation")
				{
					// Only these types get a GetTransactionDetails request, one extra round trip
					// per entry.
					_GetTransactionDetails(aStmtEntry);
				}
				vBookedEntries.Add(aStmtEntry);

				// A non-zero fee becomes a separate charges entry, added right after the main
				// entry and sharing its bank reference.
				if (aTxn.FeeAmt != 0)
				{
					AcctStmtEntry aFeeStmtEntry = _CreateFeeStmtEntry(aAcct, aTxn);
					vBookedEntries.Add(aFeeStmtEntry);
				}
			}

			return nResult;
		}

		/// <summary>
		/// Returns a copy of the balances cached at login, or null when not logged in.
		/// </summary>
		internal SwiftBalance[] Balances
		{
			get
			{
				if (m_vBalances == null)
				{
					return null;
				}
				else
				{
					return m_vBalances.ToArray();
				}
			}
		}

		#endregion

		#region Implementation

		private AcctStmtEntry _CreateStmtEntry(Acct aAcct, PayPalTxn aTxn)
		{
			AcctStmtEntry aStmtEntry = new AcctStmtEntry(aAcct.Model);
			aStmtEntry.EntryDate       = new SwiftDate(aTxn.TimeStamp);
			aStmtEntry.ValueDate       = new SwiftDate(aTxn.TimeStamp);
			aStmtEntry.BankRef         = aTxn.TransactionID;
			// Primanota holds the transaction's status text.
			aStmtEntry.Primanota       = aTxn.Status;
			aStmtEntry.PayeePayerName  = aTxn.Name;
			_SetValue(aAcct, aStmtEntry, aTxn.CurrencyCode, aTxn.Amt);
			String sTxnType = aTxn.Type;
			if (!String.IsNullOrEmpty(sTxnType))
			{
				// Type texts are mapped to transaction codes, and unknown types fall back to
				// Other. EntryText is set only when a type is present.
				switch (sTxnType)
				{
					case "Transfer":
					case "Transfer (credit)":
					case "Transfer (debit)":
						aStmtEntry.TransactionCode = AcctStmtEntryTranCode.CashManagement;
						break;
					case "Payment":
					case "Refund":
						aStmtEntry.TransactionCode = AcctStmtEntryTranCode.Remittance;
						break;
					case "Recurring Payment":
						aStmtEntry.TransactionCode = AcctStmtEntryTranCode.StandingOrder;
						break;
					case "Reversal":
						aStmtEntry.TransactionCode = AcctStmtEntryTranCode.Reversal;
						break;
					default:
						aStmtEntry.TransactionCode = AcctStmtEntryTranCode.Other;
						break;
				}
				aStmtEntry.EntryText       = sTxnType;
			}
			SwiftTextLines vLines = aStmtEntry.PaymtPurpose;
			// The payer's e-mail, when present, becomes the first purpose line; detail lines
			// follow it.
			if (aTxn.Email != null)
			{
				vLines.AddLine(aTxn.Email);
			}
			return aStmtEntry;
		}

		private AcctStmtEntry _CreateFeeStmtEntry(Acct aAcct, PayPalTxn aTxn)
		{
			AcctStmtEntry aFeeStmtEntry = new AcctStmtEntry(aAcct.Model);
			aFeeStmtEntry.EntryDate           = new SwiftDate(aTxn.TimeStamp);
			aFeeStmtEntry.ValueDate           = new SwiftDate(aTxn.TimeStamp);
			aFeeStmtEntry.BankRef             = aTxn.TransactionID;
			aFeeStmtEntry.TransactionCode     = AcctStmtEntryTranCode.Charges;
			aFeeStmtEntry.PayeePayerName      = Txt.Get("OnlineContactPayPalNVP_PayPal");
			aFeeStmtEntry.EntryText           = Txt.Get("OnlineContactPayPalNVP_Fee");
			aFeeStmtEntry.Primanota           = aTxn.Status;
			_SetValue(aAcct, aFeeStmtEntry, aTxn.CurrencyCode, aTxn.FeeAmt);
			return aFeeStmtEntry;
		}

		private SwiftBalance _GetBalance(Acct aAcct)
		{
			// Returns the first cached balance whose currency matches the account's, in the order
			// of the GetBalance indices.
			foreach(SwiftBalance aBalance in m_vBalances)
			{
				if (aBalance.Currency == aAcct.Currency) return aBalance;
			}
			return null;
		}

		private void _GetTransactionDetails(AcctStmtEntry aStmtEntry)
		{
			UrlQueryParams aRequest = _CreateQueryParams("GetTransactionDetails");
			aRequest.Add("TRANSACTIONID", aStmtEntry.BankRef);

			UrlQueryParams aQueryResponse = _HttpGetResponse(aRequest);
			string sAck = aQueryResponse.GetValue("ACK");
			if (sAck == "Success")
			{
				string sCustom  = aQueryResponse.GetValue("CUSTOM");
				string sNote    = aQueryResponse.GetValue("NOTE");
				string sInvNum  = aQueryResponse.GetValue("INVNUM");
				// Line items are read as pairs L_NAME i and L_DESC i. Empty values add no line,
				// and the loop stops at the first index where both are missing.
				for (int i = 0; i < 99999; i++)
				{
					string sName = aQueryResponse.GetValue("L_NAME" + i);
					if (sName != null && sName != "")
					{
						aStmtEntry.PaymtPurpose.AddLine(_PackString(sName));
					}
					string sDesc = aQueryResponse.GetValue("L_DESC" + i);
					if (sDesc != null && sDesc != "")
					{
						aStmtEntry.PaymtPurpose.AddLine(_PackString(sDesc));
					}
					if (sName == null && sDesc == null) break;
				}

				if (sCustom != null && sCustom != "")
				{
					aStmtEntry.PaymtPurpose.AddLine(_PackString(sCustom));
				}

				if (sNote != null && sNote != "")
				{
					aStmtEntry.PaymtPurpose.AddLine(_PackString(sNote));
				}

				// The invoice number is checked only for null, so an empty value still adds the
				// formatted line.
				if (sInvNum != null)
				{
					aStmtEntry.PaymtPurpose.AddLine(Txt.Format("OnlineContactPayPalNVP_InvoiceNumber", sInvNum));
				}
			}
			else
			{
				_AppendError(OnlineDocketIcon.Info, aQueryResponse);
			}
		}

		/// <summary>
		/// Every request carries the contact's API username, password and signature, the fixed API
		/// version 104.0, and the method name.
		/// </summary>
		private UrlQueryParams _CreateQueryParams(string sMethod)
		{
			UrlQueryParams aQueryParams = new UrlQueryParams();

			aQueryParams.Add("USER",      m_aPayPalContact.PayPalApiUsername);
			aQueryParams.Add("PWD",       m_aPayPalContact.PayPalApiPassword);
			aQueryParams.Add("SIGNATURE", m_aPayPalContact.PayPalApiSignature);
			aQueryParams.Add("VERSION",   "104.0");
			aQueryParams.Add("METHOD",    sMethod);

			return aQueryParams;
		}

		private UrlQueryParams _HttpGetResponse(UrlQueryParams aQuery)
		{
			UriBuilder aUri = new UriBuilder(PAYPAL_NVPURL);
			// The whole request travels as the URL query of a GET. The reply is itself a
			// name-value string, which is parsed into UrlQueryParams.
			aUri.Query = aQuery.ToString();
			string sResult = HttpGet(aUri.ToString());
			Docket.TraceAppendLine(sResult);
			Docket.TraceAppendLine("");
			UrlQueryParams aQueryResponse = new UrlQueryParams(sResult);
			return aQueryResponse;
		}

		private static decimal _ParseValue(string sValue)
		{
			return Amount.ParseAmount(sValue, (decimal)0, true);
		}

		private static DateTime _ParseDate(string sDate)
		{
			// A value that Model.Trim turns into null yields DateTime.MinValue. Any other text
			// must match the pattern exactly, or ParseExact throws.
			sDate = Model.Trim(sDate);
			if (sDate == null) return DateTime.MinValue;

			DateTime tDate = DateTime.ParseExact(sDate, "yyyy-MM-ddTHH:mm:ssZ", DateTimeFormatInfo.InvariantInfo);
			// PayPal uses UTC, no conversion to local time here
			return tDate;
		}

		private static string _FormatDate(DateTime tDate)
		{
			// DateTime.MinValue, as produced by _ParseDate for a missing date, is replaced by a
			// fixed start date before formatting.
			if (tDate == DateTime.MinValue) tDate = new DateTime(2000, 01, 01);
			string sDate = tDate.ToString("yyyy-MM-ddTHH:mm:ssZ", DateTimeFormatInfo.InvariantInfo);
			return sDate;
		}

		private static void _SetValue(Acct aAcct, AcctStmtEntry aStmtEntry, string sCurrencyCode, decimal nValue)
		{
			aStmtEntry.CurrencyCode   = sCurrencyCode;
			// The sign becomes the debit flag: -12.50 gives Debit true and Amount 12.50, and zero
			// counts as a credit.
			if (nValue < (decimal)0)
			{
				aStmtEntry.Debit  = true;
				aStmtEntry.Amount = (-nValue);
			}
			else
			{
				aStmtEntry.Debit  = false;
				aStmtEntry.Amount = nValue;
			}
		}

		private void _AppendError(OnlineDocketIcon nIcon, UrlQueryParams aQueryResponse)
		{
			// Only the first error's long message is shown; if it is missing, a generic
			// invalid-response text is used.
			string sError = aQueryResponse.GetValue("L_LONGMESSAGE0");
			if (sError == null || sError == "") sError = Txt.Get("OnlineContactPayPalNVP_ErrorInvalidResponse");
			Docket.Append(nIcon, sError);
		}

		private static string _PackString(string s)
		{
			// CRLF is replaced first so that it yields one space rather than two: "a\r\nb" becomes
			// "a b", LF becomes a space, and a lone CR is removed.
			s = s.Replace("\r\n", " ");
			s = s.Replace('\n',   ' ');
			s = s.Replace("\r",   "");
			return s;
		}

		#endregion

		#region Fields

		OnlineContactPayPal m_aPayPalContact;
		System.Collections.Generic.List<SwiftBalance> m_vBalances;
		#endregion

		#region PayPalTxn

		private class PayPalTxn
		{
			public DateTime TimeStamp;
			public string   Type;
			public string   Email;
			public string   Name;
			public string   TransactionID;
			public string   Status;
			public decimal  Amt;
			public decimal  FeeAmt;
			public decimal  NetAmt;
			public string   CurrencyCode;

			/// <summary>
			/// Returns null once index i has no transaction ID, which ends the reading loop in
			/// OnDownloadEntries.
			/// </summary>
			public static PayPalTxn FromQuery(UrlQueryParams aQueryResponse, int i)
			{
				string index = i.ToString();
				string sTransactionID = aQueryResponse.GetValue("L_TRANSACTIONID" + index);
				if (sTransactionID == null || sTransactionID == "") return null;
				PayPalTxn aTxn = new PayPalTxn();
				aTxn.TimeStamp      = OnlineContactPayPalNVP._ParseDate(aQueryResponse.GetValue("L_TIMESTAMP"   + index));
				aTxn.Type           =                                   aQueryResponse.GetValue("L_TYPE"        + index);
				aTxn.Email          =                                   aQueryResponse.GetValue("L_EMAIL"       + index);
				aTxn.Name           =                                   aQueryResponse.GetValue("L_NAME"        + index);
				aTxn.TransactionID  = sTransactionID;
				aTxn.Status         =                                   aQueryResponse.GetValue("L_STATUS"      + index);
				aTxn.Amt            = OnlineContactPayPalNVP._ParseValue(aQueryResponse.GetValue("L_AMT"         + index));
				aTxn.FeeAmt         = OnlineContactPayPalNVP._ParseValue(aQueryResponse.GetValue("L_FEEAMT"      + index));
				aTxn.NetAmt         = OnlineContactPayPalNVP._ParseValue(aQueryResponse.GetValue("L_NETAMT"      + index));
				aTxn.CurrencyCode   =                                   aQueryResponse.GetValue("L_CURRENCYCODE"+ index);
				return aTxn;
			}
	
			/// <summary>
			/// Equality rests on the transaction ID alone, matching GetHashCode, so the list lookup
			/// in OnDownloadEntries spots the same transaction on overlapping pages.
			/// </summary>
			public override bool Equals(object aObject)
			{
				PayPalTxn aTxn = (aObject as PayPalTxn);
				string sTransactionID = (aTxn != null) ? aTxn.TransactionID : aObject.ToString();
				return (TransactionID == sTransactionID);
			}

			public override int GetHashCode()
			{
				return (TransactionID == null) ? 0 : TransactionID.GetHashCode();
			}

			public override string ToString()
			{
				// A semicolon-separated line of every field, used only for trace output.
				return TimeStamp + ";" + Type + ";" + Email + ";" + Name + ";" + TransactionID + ";" + Status + ";" + Amt + ";" + FeeAmt + ";" + NetAmt + ";" + CurrencyCode;
			}
		}

		#endregion
	}
}
