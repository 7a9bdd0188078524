#region Using directives

using System;
using System.Collections.Generic;
using System.Collections;

using Galvira.AppBase;
using Galvira.Util;
using Galvira.Swift;

using FinTs = Galvira.FinTS;

#endregion

namespace Galvira.FinModel
{
	/// <summary>
	/// Child contact that reuses the credentials of a FinTS parent contact and reaches credit card
	/// accounts by screen scraping. Most setters are empty on purpose: their values come from the
	/// parent or are fixed.
	/// </summary>
	public sealed class OnlineContactDkb : OnlineContact
	{
		// ----- Fields -----
		//
		public const string DKB_BANKCODE = "12030000";

		#region Implementation
		// ----- Fields -----
		private readonly OnlineContactFinTS m_aParentContact;
		private OnlineContactDkbSession m_aSession;

		/// <summary>
		/// True for credit card accounts with DKB_BANKCODE that either are already bound to a child
		/// contact or belong to a FinTS contact using a TAN list.
		/// </summary>
		internal static bool IsSuitableContactTypeForAcct(Acct aAcct)
		{
			if (aAcct.BankCode != DKB_BANKCODE || aAcct.AcctType != AcctTypes.CreditCard)
			{
				return false;
			}

			// Either this account is assigned to a child contact already,
			// or the parent contact is FinTS HBCI with no chip tan.
			if (aAcct.ContactName != null && aAcct.ContactName.StartsWith("» "))
			{
				return true;
			}

			OnlineContactFinTS aFinTSContact = aAcct.Contact as OnlineContactFinTS;
			return (aFinTSContact != null && aFinTSContact.Protocol == OnlineContactProtocol.FinTS && aFinTSContact.SecurityMediaType == OnlineContactSecurityMediaType.TanList);
		}

		/// <summary>
		/// Binds the account to the child contact of a matching parent, creating and registering
		/// the child on first use. When no parent qualifies, it returns null and leaves the account
		/// untouched.
		/// </summary>
		internal static OnlineContact AssignContact(Model aModel, Acct aAcct)
		{
			OnlineContactDkb aContact = null;

			// Find suitable parent contact.
			OnlineContactFinTS aParentContact = _FindParentContact(aModel.Contacts, aAcct);
			if (aParentContact != null)
			{
				// Find or create child contact.
				aContact = _FindChildContact(aParentContact);
				if (aContact == null)
				{
					aContact = new OnlineContactDkb(aParentContact);
					aModel.Contacts.AddContact(aContact);
				}
			}
			if (aContact != null)
			{
				// Storing the child's name lets IsSuitableContactTypeForAcct accept the account
				// through its "» " check next time.
				aAcct.ContactName = aContact.ContactName;
			}
			return aContact;
		}

		/// <summary>
		/// A parent qualifies only if it is a FinTS TAN-list contact with DKB_BANKCODE and its user
		/// parameter data lists the account number.
		/// </summary>
		private static OnlineContactFinTS _FindParentContact(OnlineContacts aContacts, Acct aAcct)
		{
			OnlineContactFinTS aParentContact = null;
			foreach (OnlineContact aContact in aContacts)
			{
				if (aContact.Protocol == OnlineContactProtocol.FinTS &&
					aContact.SecurityMediaType == OnlineContactSecurityMediaType.TanList &&
					aContact.BankCode == DKB_BANKCODE)
				{
					OnlineContactFinTS aFinTSParentContact = (OnlineContactFinTS)aContact;
					FinTs.FinContact aFinContact = aFinTSParentContact.FinContact;
					FinTs.FinUserParamData aPartnerData = (aFinContact != null) ? aFinContact.UPD : null;
					if (aPartnerData != null && aPartnerData.FindAccount(aAcct.AcctNo) != null)
					{
						if (aParentContact != null)
						{
							if (aAcct.ContactName == aFinTSParentContact.ContactName)
							{
								aParentContact = aFinTSParentContact;
							}
							break;
						}
						else
						{
							aParentContact = aFinTSParentContact;
							break;
						}
					}
				}
			}
			return aParentContact;
		}

		/// <summary>
		/// Returns the first child of type OnlineContactDkb, so a parent has at most one such child
		/// in use.
		/// </summary>
		private static OnlineContactDkb _FindChildContact(OnlineContactFinTS aParentContact)
		{
			OnlineContactDkb aChildContact = null;
			foreach (OnlineContact aContact in aParentContact.ChildContacts)
			{
				OnlineContactDkb aDkbContact = aContact as OnlineContactDkb;
				if (aDkbContact != null)
				{
					aChildContact = aDkbContact;
					break;
				}
			}
			return aChildContact;
		}

		/// <summary>
		/// Constructor of OnlineContactDkb.
		/// </summary>
		/// <param name="aParentContact">The FinTS contact this contact belongs to.</param>
		internal OnlineContactDkb(OnlineContactFinTS aParentContact) : base(aParentContact.Model)
		{
			m_aParentContact = aParentContact;
		}

		/// <summary>
		/// Parent contact 
		/// </summary>
		public override OnlineContact ParentContact
		{
			get { return m_aParentContact; }
		}

		/// <summary>
		/// Not impelemented. Refers to parent contact.
		/// </summary>
		public override string BankCode
		{
			get { return m_aParentContact.BankCode; }
			set { }
		}

		/// <summary>
		/// Not impelemented. Uses parent contact name instead.
		/// </summary>
		public override string ContactName
		{
			// Derived from the parent, e.g. a parent named "Giro" gives "» Giro". Renaming the
			// parent carries over.
			get { string sName = "» " + m_aParentContact.ContactName; return sName; }
			set { }
		}

		/// <summary>
		/// Not impelemented. Refers to parent contact.
		/// </summary>
		public override string CustomerID
		{
			get { return m_aParentContact.CustomerID; }
			set { }
		}

		/// <summary>
		/// Not impelemented. Always the online banking address.
		/// </summary>
		public override string Internet
		{
			get { return "https://banking.dkb.de/"; }
			set { }
		}

		/// <summary>
		/// Not impelemented. 
		/// </summary>
		public override int MaxStatementHistory
		{
			get { return 90 * 4; }
		}

		/// <summary>
		/// Not impelemented. Refers to parent contact.
		/// </summary>
		public override string SecurityMediaID
		{
			get { return m_aParentContact.SecurityMediaID; }
			set { }
		}

		/// <summary>
		/// Not impelemented. Refers to parent contact.
		/// </summary>
		public override OnlineContactSecurityMediaType SecurityMediaType
		{
			get { return m_aParentContact.SecurityMediaType; }
		}

		/// <summary>
		/// Not impelemented. Refers to parent contact.
		/// </summary>
		public override string TanProcedure
		{
			get { return m_aParentContact.TanProcedure; }
			set { }
		}

		/// <summary>
		/// Not impelemented. Refers to parent contact.
		/// </summary>
		public override string UserID
		{
			get { return m_aParentContact.UserID; }
			set { }
		}

		/// <summary>
		/// Not impelemented. 
		/// </summary>
		public override int Version
		{
			get { return 1; }
			set { }
		}

		/// <summary>
		/// Not impelemented.
		/// </summary>
		protected override string Pin
		{
			get { return null; }
			set { }
		}

		/// <summary>
		/// Not implemented.
		/// </summary>
		protected override OnlineContactPinState PinState
		{
			get { return OnlineContactPinState.Null; }
			set { }
		}

		/// <summary>
		/// The contact is implemented explicitely as screen scraper and does not use the FinTS/HBCI
		/// classes for PIN handling, hence it reports ScreenScraping.
		/// </summary>
		public override OnlineContactProtocol Protocol
		{
			// Reported as ScreenScraping even though the credentials belong to a FinTS parent.
			get { return OnlineContactProtocol.ScreenScraping; }
		}

		public override bool SupportsBalance(Acct aAcct)
		{
			return true;
		}

		public override bool SupportsStatement(Acct aAcct)
		{
			return true;
		}

		protected override void OnDelete()
		{
		}

		/// <summary>
		/// Logs in to the online banking and keeps the session for subsequent calls.
		/// </summary>
		/// <returns>True, if connection to bank can be established.</returns>
		protected override bool OnConnect(IList<Acct> vAcctList)
		{
			OnlineContactDkbSession aSession = new OnlineContactDkbSession(this, Docket);

			bool fSuccess = aSession.Login(vAcctList);
			// The session is kept only after a successful login. A failed session is discarded and
			// m_aSession stays as it was.
			if (fSuccess)
			{
				// Successfully logged in, remember connection for subsequent calls.
				m_aSession = aSession;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Override must disconnect from bank and clear all intermediate data.
		/// If flag fAbort is false, a logout is performed,
		/// otherwise the connection is just dropped.
		/// </summary>
		protected override void OnDisconnect(bool fAbort)
		{
			// The session is dropped either way; fAbort only skips the logout request to the bank.
			if (m_aSession != null)
			{
				if (!fAbort)
				{
					m_aSession.Logout();
				}
				m_aSession = null;
			}
		}

		/// <summary>
		/// Satisfies the job of IDownloadBalance.
		/// </summary>
		protected override OnlineContactResult OnDownloadBalance(Acct aAcct, out SwiftBalance aBalance, out SwiftAmt tOverdraftLimit)
		{
			return m_aSession.DownloadBalance(aAcct, out aBalance, out tOverdraftLimit);
		}

		/// <summary>
		/// Satisfies the job of IDownloadEntries.
		/// </summary>
		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance)
		{
			// vInterimEntries is not passed on, so this contact never adds interim entries.
			OnlineContactResult eResult = m_aSession.DownloadEntries(aAcct, tFromDate, vBookedEntries, out aBookedBalance);
			return eResult;
		}
		#endregion
	}
}
