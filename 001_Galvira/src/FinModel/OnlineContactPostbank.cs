/*
 * Provides a child contact that rides on an existing FinTS contact with a TAN list. It takes its
 * bank code, user, customer ID and security settings from that parent, and it reports itself as a
 * screen-scraping contact. AssignContact finds a parent whose user parameter data list the
 * account, then reuses or creates one child per parent. It stamps the child's "» "-prefixed name
 * on the account, and IsSuitableContactTypeForAcct later recognises the account by that prefix.
 * OnConnect opens an OnlineContactPostbankSession and keeps it until OnDisconnect, and entry
 * downloads go through that stored session.
 */
using System;
using Galvira.Swift;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/// <summary>
	/// Represents an <see cref="OnlineContact"/> for Postbank taking advantage of the existing FinTS connection.
	/// </summary>
	public sealed class OnlineContactPostbank : OnlineContact
	{
		#region Constructor

		/// <summary>
		/// The child shares the parent's model, and its parent stays fixed for the object's
		/// lifetime.
		/// </summary>
		internal OnlineContactPostbank(OnlineContactFinTS aParentContact) : base(aParentContact.Model)
		{
			m_aParentContact = aParentContact;
		}

		#endregion

		#region Overrides of OnlineContact

		/// <see cref="OnlineContact.ParentContact"/>
		public override OnlineContact ParentContact
		{
			get { return m_aParentContact; }
		}

		/// <see cref="OnlineContact.BankCode" />
		public override string BankCode
		{
			// The setters here and below are empty, so assignments are ignored and the values
			// always come from the parent or from constants.
			get { return m_aParentContact.BankCode; }
			set
			{
			}
		}

		/// <see cref="OnlineContact.ContactName" />
		public override string ContactName
		{
			get
			{
				// The "» " prefix marks child contacts. AssignContact copies this name to the
				// account, and IsSuitableContactTypeForAcct recognises such accounts by the
				// prefix.
				string sContactName = "» " + m_aParentContact.ContactName;
				return sContactName;
			}
			set
			{
			}
		}

		/// <see cref="OnlineContact.CustomerID" />
		public override string CustomerID
		{
			get { return m_aParentContact.CustomerID; }
			set
			{
			}
		}

		/// <see cref="OnlineContact.Internet" />
		public override string Internet
		{
			get { return "https://banking.postbank.de/rai/"; }
			set
			{
			}
		}

		/// <see cref="OnlineContact.MaxStatementHistory" />
		public override int MaxStatementHistory
		{
			get { return 99; }
		}

		/// <see cref="OnlineContact.SecurityMediaID" />
		public override string SecurityMediaID
		{
			get { return m_aParentContact.SecurityMediaID; }
			set
			{
			}
		}

		/// <see cref="OnlineContact.SecurityMediaType" />
		public override OnlineContactSecurityMediaType SecurityMediaType
		{
			get { return m_aParentContact.SecurityMediaType; }
		}

		/// <see cref="OnlineContact.TanProcedure" />
		public override string TanProcedure
		{
			get { return m_aParentContact.TanProcedure; }
			set
			{
			}
		}

		/// <see cref="OnlineContact.UserID" />
		public override string UserID
		{
			get { return m_aParentContact.UserID; }
			set
			{
			}
		}

		/// <see cref="OnlineContact.Version" />
		public override int Version
		{
			get { return 1; }
			set
			{
			}
		}

		/// <see cref="OnlineContact.Pin" />
		protected override string Pin
		{
			get { return null; }
			set
			{
			}
		}

		/// <see cref="OnlineContact.PinState" />
		protected override OnlineContactPinState PinState
		{
			get { return OnlineContactPinState.Null; }
			set
			{
			}
		}

		/// <see cref="OnlineContact.Protocol" />
		public override OnlineContactProtocol Protocol
		{
			get { return OnlineContactProtocol.ScreenScraping; }
		}

		/// <see cref="OnlineContact.SupportsStatement" />
		public override bool SupportsStatement(Acct aAcct)
		{
			return true;
		}

		#endregion

		#region Methods

		/// <see cref="OnlineContact.OnDelete"/>
		protected override void OnDelete()
		{
		}

		/// <see cref="OnlineContact.OnConnect"/>
		protected override bool OnConnect(IList<Acct> vAcctList)
		{
			// Login and stay logged in.
			OnlineContactPostbankSession aSession = new OnlineContactPostbankSession(this, Docket);
			// The session is kept only after a successful login, and it stays logged in until
			// OnDisconnect.
			bool fSuccessfulConnect = aSession.Login(vAcctList);
			if (fSuccessfulConnect)
			{
				m_aSession = aSession;
				return true;
			}
			return false;
		}

		/// <see cref="OnlineContact.OnDisconnect"/>
		protected override void OnDisconnect(bool fAbort)
		{
			if (m_aSession != null)
			{
				// On abort the logout request is skipped, but the session is dropped either way.
				if (!fAbort) m_aSession.Logout();
				m_aSession = null;
			}
		}

		/// <see cref="OnlineContact.OnDownloadEntries"/>
		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance)
		{
			// Needs a prior successful OnConnect, since it uses the stored session; interim
			// entries are not filled.
			OnlineContactResult nResult = m_aSession.DownloadEntries(aAcct, tFromDate, vBookedEntries, out aBookedBalance);
			return nResult;
		}

		#endregion

		#region Helper Methods

		internal static bool IsSuitableContactTypeForAcct(Acct aAcct)
		{
			// Only bank accounts whose bank code passes Model.IsPostbankBankCode can qualify.
			if (aAcct.AcctType != AcctTypes.Bank || !Model.IsPostbankBankCode(aAcct.BankCode)) 
				return false;

			// Accounts already assigned through AssignContact carry the "» " prefix and qualify
			// again.
			if (aAcct.ContactName?.StartsWith("» ") == true)
				return true;

			if (aAcct.BankCode == "20110011" || aAcct.BankCode == "70110088")
				return true;

			// These three codes qualify only when the account's current contact offers a balance
			// but no statement.
			if (aAcct.BankCode == "59010066" || aAcct.BankCode == "54510067" || aAcct.BankCode == "86010090")
			{
				// only assign the alternative contact if the account supports balance, but not statement
				if (aAcct.Contact != null && aAcct.Contact.SupportsBalance(aAcct) && !aAcct.Contact.SupportsStatement(aAcct))
					return true;
			}

			return false;
		}

		internal static OnlineContact AssignContact(Model aModel, Acct aAcct)
		{
			// Returns null when no suitable parent lists the account, and the account's contact
			// name is then left alone. Otherwise each parent gets at most one child, which is
			// reused across its accounts.
			OnlineContactPostbank aContact = null;
			OnlineContactFinTS aParentContact = _FindParentContact(aModel.Contacts, aAcct);
			if (aParentContact != null)
			{
				aContact = _FindChildContact(aParentContact);
				if (aContact == null)
				{
					aContact = new OnlineContactPostbank(aParentContact);
					aModel.Contacts.AddContact(aContact);
				}
			}
			if (aContact != null)
			{
				aAcct.ContactName = aContact.ContactName;
			}
			return aContact;
		}

		private static OnlineContactFinTS _FindParentContact(OnlineContacts aContacts, Acct aAcct)
		{
			OnlineContactFinTS aParentContact = null;
			foreach (OnlineContact aContact in aContacts)
			{
				// A parent must be a FinTS contact using a TAN list, with a bank code that passes
				// Model.IsPostbankBankCode, whose user parameter data contain the account number.
				// The first such contact in list order is returned.
				if (aContact.Protocol == OnlineContactProtocol.FinTS && aContact.SecurityMediaType == OnlineContactSecurityMediaType.TanList)
				{
					if (Model.IsPostbankBankCode(aContact.BankCode))
					{
						OnlineContactFinTS aFinTSContact = (OnlineContactFinTS)aContact;
						Galvira.FinTS.FinContact aFinContact = aFinTSContact.FinContact;
						Galvira.FinTS.FinUserParamData aUPD = (aFinContact == null) ? null : aFinContact.UPD;
						if (aUPD != null && aUPD.FindAccount(aAcct.AcctNo) != null)
						{
							if (aParentContact != null)
							{
								if (aAcct.ContactName == aFinTSContact.ContactName)
								{
									aParentContact = aFinTSContact;
								}
								break;
							}
							else
							{
								aParentContact = aFinTSContact;
								break;
							}
						}
					}
				}
			}
			return aParentContact;
		}

		private static OnlineContactPostbank _FindChildContact(OnlineContactFinTS aParentContact)
		{
			// The existing child is found through its ParentContact link to this parent.
			foreach (OnlineContact aOtherContact in aParentContact.Model.Contacts)
			{
				if (aOtherContact.ParentContact == aParentContact)
					return (OnlineContactPostbank)aOtherContact;
			}
			return null;
		}

		#endregion

		#region Fields

		private readonly OnlineContactFinTS m_aParentContact;
		private OnlineContactPostbankSession m_aSession;

		#endregion
	}
}
