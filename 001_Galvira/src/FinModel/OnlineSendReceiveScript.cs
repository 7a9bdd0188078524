/*
 * Runs an online send/receive pass for one account or a set of accounts, then refreshes currency
 * exchange rates. Run takes the single-account path, or groups accounts by contact and connects
 * each contact once. For each account it runs the enabled download steps in a fixed order, fetches
 * the contact's protocol when no step disconnected or cancelled, and disconnects. The script flags
 * set the mode: None is a general pass driven by each account's own flags, which honours the
 * exclusion flag and stamps the send/receive time on success, while any other value forces those
 * flags on every account. Model changes are wrapped in LockModel/UnlockModel, and
 * Docket.CancelFlag is polled between steps so a cancel stops the run early.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Galvira.Util;

namespace Galvira.FinModel
	{
	//==============================
	// Class OnlineSendReceiveScript
	//==============================

	/// <summary>
	/// Class to run an online transaction.
	/// </summary>
	public class OnlineSendReceiveScript : OnlineScript
	{
	//==============
	// Constructors
	//==============

	/// <summary>
	/// Class constructor.
	/// </summary>
	internal
	OnlineSendReceiveScript(Model aModel, Acct aAcct, OnlineSendReceiveFlags nFlags) :
	base(aModel)
		{
		// The first constructor targets one account; m_vAccts stays null so Run takes the
		// single-account path.
		m_aAcct = aAcct;
		m_vAccts = null;
		m_nFlags = nFlags;
		}

	/// <summary>
	/// Class constructor.
	/// </summary>
	internal
	OnlineSendReceiveScript(Model aModel, OnlineSendReceiveFlags nFlags) :
	base(aModel)
		{
		m_aAcct = null;
		// Collects every non-offline online-banking account; with None flags, accounts marked
		// ExcludeFromGeneralSendRecv are already dropped here.
		m_vAccts = _GetAllAccts(aModel, nFlags, AcctTypes.OnlineBanking);
		m_nFlags = nFlags;
		}

	/// <summary>
	/// Class constructor.
	/// </summary>
	internal
	OnlineSendReceiveScript(Model aModel, Acct[] vaAccts, OnlineSendReceiveFlags nFlags) :
	base(aModel)
		{
		m_aAcct = null;
		// The caller's array is used as given, with no type or offline filtering; the exclusion
		// flag is only checked later in _SendReceiveAll when m_nFlags is None.
		m_vAccts = vaAccts;
		m_nFlags = nFlags;
		}


	//==================
	// Internal Methods
	//==================

	protected override void
	Run()
		{
		// A non-null m_aAcct selects the single-account path; otherwise the account list given to
		// or gathered by the constructor is processed.
		if (m_aAcct != null)
			_SendReceive(m_aAcct);
		else
			_SendReceiveAll();
		if (Docket.CancelFlag)
			return;

		// download online exchange rates
		if (_NeedExchangeRates())
			{
			// Exchange rates are refreshed once per run, after all accounts, and only when some
			// account, asset or portfolio item in the model uses a currency other than EUR and the
			// rates report that a download is due.
			ExchangeRates aRates = this.Model.ExchangeRates;
			if (aRates.ShouldDownload)
				{
				Docket.Append(OnlineDocketIcon.Heading1, Txt.Get("OnlineSendReceiveScript_ExchangeRates"));
				Docket.Append(OnlineDocketIcon.Heading2, Txt.Get("OnlineSendReceiveScript_DownloadCubeXml"));
				XmlDocument aDoc = ExchangeRates.DownloadCubeXml();
				if (aDoc == null)
					Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineSendReceiveScript_FailExchangeRates"));
				else
					{
					// The import changes the shared model, so it runs between LockModel and
					// UnlockModel; a failed download skips the import but still goes on to the
					// bitcoin step.
					LockModel();
					if (!aRates.ImportCubeXml(aDoc))
						Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineSendReceiveScript_BadExchangeRates"));
					UnlockModel();
					}
				if (Docket.CancelFlag)
					return;
				// The bitcoin rate is only fetched inside the same due-check as the main rates; a
				// failed download ends Run, while a failed import only logs a message.
				if (_NeedBitcoinExchangeRate())
					{
					Docket.Append(OnlineDocketIcon.Heading2, Txt.Get("OnlineSendReceiveScript_DownloadBitcoinJson"));
					string sJson = ExchangeRates.DownloadBitcoinJson();
					if (sJson == null)
						{
						Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineSendReceiveScript_FailBitcoinExchangeRates"));
						return;
						}
					LockModel();
					if (!aRates.ImportBitcoinJson(sJson))
						Docket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineSendReceiveScript_BadBitcoinExchangeRates"));
					UnlockModel();
					}
				}
			}
		}

	/// <summary>
	/// Handles one account on its own connection: look up its contact, connect, run the account's
	/// steps, fetch the protocol and disconnect; _GetContact has already logged a fatal entry when
	/// the contact is missing.
	/// </summary>
	private void
	_SendReceive(Acct aAcct)
		{
		if (!_AnythingToSendReceive(aAcct))
			return;
		// find contact of acct
		OnlineContact aContact = _GetContact(aAcct);
		if (aContact == null)
			return;

		// connect
		if (!Connect(aContact))
			return;
		// The result drives the final Disconnect call: true is passed only when the account steps
		// or the protocol download returned Disconnect.
		OnlineContactResult nResult = OnlineContactResult.Disconnect;
		try
			{
			// send/receive the account
			nResult = _SendReceiveAcct(aContact, aAcct, _GetSendReceiveFlags(aAcct));
			// if result is OK: download protocol
			if (nResult != OnlineContactResult.Cancel && nResult != OnlineContactResult.Disconnect && !Docket.CancelFlag)
				nResult = DownloadProtocol(aContact);
			}
		catch
			{
			// On any exception the contact is disconnected with true before the exception is
			// rethrown to the caller.
			Disconnect(aContact, true);
			throw;
			}

		// disconnect
		Disconnect(aContact, nResult == OnlineContactResult.Disconnect);
		}

	/// <summary>
	/// Groups work by contact so each contact is connected at most once per run: every matching
	/// account is processed in list order on the same connection, then the protocol is fetched and
	/// the contact disconnected.
	/// </summary>
	private void
	_SendReceiveAll()
		{
		// _GetContacts logs a fatal entry for each account with no contact name or an unknown
		// contact; accounts with no contact name never match below and are skipped.
		OnlineContact[] vContacts = _GetContacts(m_vAccts);
		foreach (OnlineContact aContact in vContacts)
			{
			// abort everything
			if (Docket.CancelFlag)
				return;

			// do accounts for the contact
			OnlineContactResult nResult = OnlineContactResult.Disconnect;
			// nResult starts at Disconnect, so a contact for which no account had anything to do
			// skips the protocol download and is disconnected with true.
			try
				{
				// for each account 
				foreach (Acct aAcct in m_vAccts)
					{
					// if it uses this contact
					if (aAcct.ContactName != null)
						if (aContact.ContactName == aAcct.ContactName)
							{
							// In a general pass (m_nFlags None), accounts marked
							// ExcludeFromGeneralSendRecv are skipped, which also covers arrays
							// given to the third constructor.
							if (m_nFlags == 0 &&
								(aAcct.Flags & AcctFlags.ExcludeFromGeneralSendRecv) != 0)
								continue;
							// if there is something to send/receive
							if (_AnythingToSendReceive(aAcct))
								{
								// connect
								if (!aContact.Connected)
									{
									// The connection opens lazily on the first account that has
									// work, so contacts whose accounts have nothing to do are
									// never connected; a failed connect abandons the remaining
									// accounts of this contact.
									if (!Connect(aContact))
										{
										nResult = OnlineContactResult.Disconnect;
										break;
										}
									}
								if (Docket.CancelFlag)
									break;

								// send/receive the account
								nResult = _SendReceiveAcct(aContact, aAcct, _GetSendReceiveFlags(aAcct));
								// Disconnect or Cancel from one account stops the rest of this
								// contact's accounts; the outer loop then moves to the next
								// contact unless the cancel flag is set.
								if (nResult == OnlineContactResult.Disconnect || nResult == OnlineContactResult.Cancel ||
									Docket.CancelFlag)
									break;
								}
							}
					}
				// if result is OK: download protocol
				if (nResult != OnlineContactResult.Cancel &&
					nResult != OnlineContactResult.Disconnect &&
					!Docket.CancelFlag)
					nResult = DownloadProtocol(aContact);
				}
			catch
				{
				Disconnect(aContact, true);
				throw;
				}

			// disconnect
			Disconnect(aContact, nResult == OnlineContactResult.Disconnect);
			}
		}

	/// <summary>
	/// Returns false only when both the script flags and the account's own flags are None, e.g. a
	/// general pass over an account whose SendRecvFlags is None does nothing for it.
	/// </summary>
	private bool
	_AnythingToSendReceive(Acct aAcct)
		{
		// if the flags don't say anything to do do nothing
		if (m_nFlags == OnlineSendReceiveFlags.None &&
			aAcct.SendRecvFlags == OnlineSendReceiveFlags.None)
			return false;

		// continue
		return true;
		}

	/// <summary>
	/// Resolves an account's contact by name in the model's contact list, logging a fatal entry and
	/// returning null when the name is missing or not found.
	/// </summary>
	private OnlineContact
	_GetContact(Acct aAcct)
		{
		// ensure that the account has a contact
		string sContactName = aAcct.ContactName;
		if (sContactName == null)
			{
			Docket.Append(OnlineDocketIcon.Fatal, Txt.Format("OnlineSendReceiveScript_NoBanking", aAcct.AcctName));
			return null;
			}

		// find contact
		OnlineContact aContact = this.Model.Contacts.FindContact(sContactName);
		if (aContact == null)
			{
			Docket.Append(OnlineDocketIcon.Fatal, Txt.Format("OnlineSendReceiveScript_NoContact", sContactName));
			return null;
			}

		// return the contact
		return aContact;
		}

	private OnlineContact[]
	_GetContacts(Acct[] vAccts)
		{
		// Each contact is added once, in the order of the first account that uses it; duplicates
		// are filtered with List.Contains.
		List<OnlineContact> vContacts = new List<OnlineContact>();
		foreach (Acct aAcct in vAccts)
			{
			OnlineContact aContact = _GetContact(aAcct);
			if (aContact != null && !vContacts.Contains(aContact))
				vContacts.Add(aContact);
			}
		return vContacts.ToArray();
		}

	/// <summary>
	/// Do all of the send/receive for this account.
	/// </summary>
	OnlineContactResult
	_SendReceiveAcct(OnlineContact aContact, Acct aAcct, OnlineSendReceiveFlags nFlags)
		{
		// Steps run in a fixed order (statement, portfolio, balance, standing orders, postdated
		// remittances, assets, files, account info), each only when its flag is set, the contact
		// supports it and, where tested, the account has the matching collection.
		OnlineContactResult nResult;
		bool bSuccess = true;
		Docket.Append(OnlineDocketIcon.Heading2, aAcct.AcctName);

		// The returned value is the last step's result, not a summary: a statement step that does
		// not return Success followed by a balance step returning Success gives Success, while
		// bSuccess records the miss; with no step enabled Success is returned.
		nResult = OnlineContactResult.Success;

		// get the statement
		if ((nFlags & OnlineSendReceiveFlags.Statements) != 0 && aAcct.Stmt != null &&
			aContact.SupportsStatement(aAcct))
			{
			// Every step checks the cancel flag first and jumps to end, skipping the remaining
			// steps and the timestamp update; a Disconnect or Cancel result does the same.
			if (Docket.CancelFlag)
				goto end;
			nResult = DownloadStatement(aContact, aAcct);
			bSuccess = bSuccess && nResult == OnlineContactResult.Success;
			if (nResult == OnlineContactResult.Disconnect || nResult == OnlineContactResult.Cancel)
				goto end;
			}

		// get the portfolio
		if ((nFlags & OnlineSendReceiveFlags.Portfolio) != 0 && aContact.SupportsPortfolio(aAcct) &&
			aAcct.Portf != null)
			{
			if (Docket.CancelFlag)
				goto end;
			nResult = DownloadPortfolio(aContact, aAcct);
			if (nResult == OnlineContactResult.Success)
				nFlags &= ~OnlineSendReceiveFlags.Files;
			bSuccess = bSuccess && nResult == OnlineContactResult.Success;
			if (nResult == OnlineContactResult.Disconnect || nResult == OnlineContactResult.Cancel)
				goto end;
			}

		// get the balance
		if ((nFlags & OnlineSendReceiveFlags.Balances) != 0 && aContact.SupportsBalance(aAcct))
			{
			if (Docket.CancelFlag)
				goto end;
			nResult = DownloadBalance(aContact, aAcct);
			bSuccess = bSuccess && nResult == OnlineContactResult.Success;
			if (nResult == OnlineContactResult.Disconnect || nResult == OnlineContactResult.Cancel)
				goto end;
			}

		// get the standing orders
		if ((nFlags & OnlineSendReceiveFlags.StandingOrders) != 0 && aContact.SupportsStandingOrders(aAcct) &&
			aAcct.Stos != null)
			{
			if (Docket.CancelFlag)
				goto end;
			nResult = DownloadStandingOrders(aContact, aAcct);
			bSuccess = bSuccess && nResult == OnlineContactResult.Success;
			if (nResult == OnlineContactResult.Disconnect || nResult == OnlineContactResult.Cancel)
				goto end;
			}

		// get the postdated remittances
		if ((nFlags & OnlineSendReceiveFlags.PostdatedRemitts) != 0 && aContact.SupportsPostdatedRemitts(aAcct) &&
			aAcct.Paymts != null)
			{
			if (Docket.CancelFlag)
				goto end;
			nResult = DownloadPostdatedRemitts(aContact, aAcct);
			bSuccess = bSuccess && nResult == OnlineContactResult.Success;
			if (nResult == OnlineContactResult.Disconnect || nResult == OnlineContactResult.Cancel)
				goto end;
			}

		// get the assets
		if ((nFlags & OnlineSendReceiveFlags.Assets) != 0 && aContact.SupportsAssets(aAcct) &&
			aAcct.Assets != null)
			{
			if (Docket.CancelFlag)
				goto end;
			nResult = DownloadAssets(aContact, aAcct);
			bSuccess = bSuccess && nResult == OnlineContactResult.Success;
			if (nResult == OnlineContactResult.Disconnect || nResult == OnlineContactResult.Cancel)
				goto end;
			}

		// download files
		if ((nFlags & OnlineSendReceiveFlags.Files) != 0 && aContact.SupportsFiles(aAcct) &&
			aAcct.Files != null)
			{
			if (Docket.CancelFlag)
				goto end;
			nResult = DownloadFiles(aContact, aAcct);
			bSuccess = bSuccess && nResult == OnlineContactResult.Success;
			if (nResult == OnlineContactResult.Disconnect || nResult == OnlineContactResult.Cancel)
				goto end;
			}

		// get account info
		if ((nFlags & OnlineSendReceiveFlags.AcctInfo) != 0 && aContact.SupportsAcctInfo(aAcct))
			{
			if (Docket.CancelFlag)
				goto end;
			nResult = DownloadAcctInfo(aContact, aAcct);
			bSuccess = bSuccess && nResult == OnlineContactResult.Success;
			if (nResult == OnlineContactResult.Disconnect || nResult == OnlineContactResult.Cancel)
				goto end;
			}

		// if successfull set the send/recv date
		// don't do this if we are not sending/receiving anything
		// selectd by normal send/recv flags settings
		if (bSuccess && m_nFlags == 0)
			{
			// The send/receive time is stamped only in a general pass and only when every step
			// that ran returned Success; BeginUpdate/EndUpdate bracket the change inside the model
			// lock.
			LockModel();
			aAcct.BeginUpdate();
			aAcct.SendRecvDateTime = DateTime.Now;
			aAcct.EndUpdate();
			UnlockModel();
			}

	// end
end:
		// return result
		return nResult;
		}

	// determine if the online account needs exchange rates
	// this is needed if the account, or any online asset, or portfolio item is not EUR
	bool
	_NeedExchangeRates()
		{
		// Scans every account in the model, not only the ones processed in this run; the first
		// non-EUR account currency, asset currency or non-empty portfolio price or quantity
		// currency returns true.
		foreach (Acct aAcct in this.Model.Accts)
			{
			// check account currenacy
			if (aAcct.Currency != "EUR")
				return true;
			// check asset currencies
			if (aAcct.AcctType == AcctTypes.Asset)
				foreach (AcctAsset aAsset in aAcct.Assets)
					if (aAsset.CurrencyCode != "EUR")
						return true;
			// check portfolio currencies
			if (aAcct.AcctType == AcctTypes.Portfolio)
				foreach (AcctPortfItem aItem in aAcct.Portf)
					if ((!string.IsNullOrEmpty(aItem.PriceCurrency) && aItem.PriceCurrency != "EUR") ||
						(!string.IsNullOrEmpty(aItem.QuantityCurrency) && aItem.QuantityCurrency != "EUR"))
						return true;
			}
		return false;
		}

	// determine if the online account needs bitcoin exchange rates
	// this is needed if the account, or any online asset, or portfolio item is XBT
	bool
	_NeedBitcoinExchangeRate()
		{
		// Same scan as _NeedExchangeRates but looking for XBT; null or empty portfolio currencies
		// simply never match.
		foreach (Acct aAcct in this.Model.Accts)
			{
			// check account currenacy
			if (aAcct.Currency == "XBT")
				return true;
			// check asset currencies
			if (aAcct.AcctType == AcctTypes.Asset)
				foreach (AcctAsset aAsset in aAcct.Assets)
					if (aAsset.CurrencyCode == "XBT")
						return true;
			// check portfolio currencies
			if (aAcct.AcctType == AcctTypes.Portfolio)
				foreach (AcctPortfItem aItem in aAcct.Portf)
					if (aItem.PriceCurrency == "XBT" || aItem.QuantityCurrency == "XBT")
						return true;
			}
		return false;
		}

	OnlineSendReceiveFlags
	_GetSendReceiveFlags(Acct aAcct)
		{
		// In a general pass each account uses its own flags with AcctInfo always added, e.g.
		// Statements|Balances becomes Statements|Balances|AcctInfo; otherwise the script flags
		// apply unchanged to every account.
		if (m_nFlags == OnlineSendReceiveFlags.None)
			{
			OnlineSendReceiveFlags nFlags = aAcct.SendRecvFlags;
			return nFlags | OnlineSendReceiveFlags.AcctInfo;
			}
		return m_nFlags;
		}
	
	private Acct[]
	_GetAllAccts(Model aModel, OnlineSendReceiveFlags nFlags, AcctTypes nAcctTypes)
		{
		List<Acct> vAccts = new List<Acct>();
		foreach (Acct aAcct in aModel.Accts)
			{
			// Keeps accounts that are not offline and whose type shares a bit with nAcctTypes;
			// with None flags, accounts marked for exclusion are dropped as well.
			if (!aAcct.IsOfflineAccount && (byte)(aAcct.AcctType & nAcctTypes) != 0)
				{
				if (nFlags == OnlineSendReceiveFlags.None &&
					(aAcct.Flags & AcctFlags.ExcludeFromGeneralSendRecv) != 0)
					continue;
				vAccts.Add(aAcct);
				}
			}
		return vAccts.ToArray();
		}


	#region Private Fields

	/// <summary>
	/// Each constructor sets m_aAcct or m_vAccts and leaves the other null.
	/// </summary>
	private Acct m_aAcct;

	private Acct[] m_vAccts;
	
	/// <summary>
	/// None marks a general pass driven by each account's own flags; any other value is applied to
	/// every account.
	/// </summary>
	private OnlineSendReceiveFlags m_nFlags;
	#endregion
	}
	}
