/*
 * Two-panel wizard that creates a new account and, for online account types, its contact. Panel 0
 * (account data) and panel 1 (contact data) write into the internal fields below. WizardNext then
 * processes the panel just left. For an online bank account, panel 0 moves on to panel 1, where a
 * FinTS contact is created or the security-media contact is completed. Every other account type
 * finishes after panel 0, creating a local account and, for online credit cards and PayPal, a
 * matching contact. The results are published in NewAcct and NewContact.
 */
using System;

using Galvira.FinModel;
using Galvira.FinBanks;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.Banking
{
	public class NewAcctWizard : FormWizard
	{
		Model m_aModel;


		public NewAcctWizard(Model aModel)
			: base(2)
		{
			this.AcctType = AcctTypes.Bank;
			// Defaults: euro bank account, online, protocol 220, and an address prefilled with the
			// https scheme that the contact panel requires.
			this.AcctCurrency = "EUR";
			this.Online = true;
			this.Protocol = 220;
			this.CommAddress = "https://";
			m_aModel = aModel;

			string sBankCode;
			// A bank code from the app manifest's OEM parameter is preset and locked only if the
			// contacts do not already hold a ready contact for that code.
			if (App.Singleton.Manifest.AppParameters.TryGetValue("OEM_BankCode", out sBankCode))
			{
				if (!m_aModel.Contacts.ContainsReadyBankCode(sBankCode))
				{
					this.BankCode = sBankCode;
					this.BankCodeLock = true;
				}
			}
		}


		/// <summary>
		/// Only panel numbers 0 and 1 exist; any other number yields null.
		/// </summary>
		public override FormPanel CreatePanel(int nPanelNumber)
		{
			switch (nPanelNumber)
			{
				case 0: return new NewAcctAcctPanel(m_aModel);
				case 1: return new NewAcctContactPanel(m_aModel);
			}
			return null;
		}

		public override string GetPanelTitle(int nPanelNumber)
		{
			switch (nPanelNumber)
			{
				case 0: return Txt.Get("NewAcctWizard_NewAcctAcctPanelTitle");
				case 1: return Txt.Get("NewAcctWizard_NewAcctContactPanelTitle");
			}
			return null;
		}

		/// <summary>
		/// Returns -1 to end the wizard when processing reports completion, otherwise the next
		/// panel. For example, panel 0 with an online bank account returns 1.
		/// </summary>
		public override int WizardNext(int nPanelNumber)
		{
			bool fCompleted = false;

			switch (nPanelNumber)
			{
				case 0:
					fCompleted = _ProcessAcctData();
					break;

				case 1:
					fCompleted = _ProcessContactData();
					break;
			}

			return (fCompleted) ? -1 : (nPanelNumber + 1);
		}

		public override void WizardOK()
		{
		}

		public override void WizardCancel()
		{
			// Nothing
		}


		#region Create Acct parameters

		/// <summary>
		/// Filled by the panels' read-out and used by the processing methods below.
		/// </summary>
		internal AcctTypes AcctType;
		internal string EMail; // Used for PayPal

		internal string BankCode;
		internal string AcctNo;
		internal string AcctName;
		internal string AcctCurrency;
		internal bool Online;

		internal string ContactBankCode;
		internal string UserID;
		internal string CustID;
		internal int Protocol;
		internal string CommAddress;
		internal DateTime OpeningDate;

		internal FinBanksInfo BanksInfo;
		internal OnlineContactFinTS SecurityMediaContact; // This is the contact but not yet, since it may or may not be initialized
		internal bool BankCodeLock;

		#endregion


		#region Property NewAcct

		public Acct NewAcct;

		#endregion


		#region Property NewContact

		public OnlineContact NewContact;

		#endregion


		/// <summary>
		/// Only non-empty values are copied, so the Acct defaults stay in place for blank input.
		/// The BIC is copied only when bank info exists.
		/// </summary>
		public Acct CreateAcct(string sContactName)
		{
			Acct aAcct = new Acct(m_aModel, this.AcctType);

			if (!string.IsNullOrEmpty(this.BankCode))
			{
				aAcct.BankCode = this.BankCode;
			}
			if (!string.IsNullOrEmpty(this.AcctNo))
			{
				aAcct.AcctNo = this.AcctNo;
			}
			if (!string.IsNullOrEmpty(this.AcctName))
			{
				aAcct.AcctName = this.AcctName;
			}
			if (!string.IsNullOrEmpty(this.AcctCurrency))
			{
				aAcct.Currency = this.AcctCurrency;
			}

			if (this.BanksInfo != null)
			{
				aAcct.BIC = this.BanksInfo.BIC;
			}

			aAcct.ContactName = sContactName;

			// Need to add THE FIRST account here,
			// since on an empty database => ready states will probably all be false
			m_aModel.Accts.AddAcct(aAcct);

			// Save data for return
			this.NewAcct = aAcct;

			return aAcct;
		}

		/// <summary>
		/// Asks the LBB contact for a name first, then falls back to prefix rules: "4" gives Visa,
		/// "51" to "55" give MasterCard, "34" or "37" give American Express. For example, a number
		/// starting "5412" gives MasterCard. A null number or an unmatched prefix gives the generic
		/// credit-card name.
		/// </summary>
		internal static string GetCreditCardName(string sCreditCardNo)
		{
			string sName = OnlineContactLbb.GetCreditCardAcctName(sCreditCardNo);
			if (sName == null && sCreditCardNo != null)
			{
				if (sCreditCardNo.StartsWith("4"))
				{
					sName = Txt.Get("NewAcctWizard_NameVisa");
				}
				else if (sCreditCardNo.StartsWith("51")
					|| sCreditCardNo.StartsWith("52")
					|| sCreditCardNo.StartsWith("53")
					|| sCreditCardNo.StartsWith("54")
					|| sCreditCardNo.StartsWith("55"))
				{
					sName = Txt.Get("NewAcctWizard_NameMasterCard");
				}
				else if (sCreditCardNo.StartsWith("34") || sCreditCardNo.StartsWith("37"))
				{
					sName = Txt.Get("NewAcctWizard_NameAmericanExpress");
				}
			}
			if (sName == null)
			{
				sName = Txt.Get("NewAcctWizard_NameCreditCard");
			}
			return sName;
		}


		#region Private methods

		/// <summary>
		/// Returns false only for online bank accounts, which sends the wizard on to the contact
		/// panel. Every other type ends the wizard.
		/// </summary>
		private bool _ProcessAcctData()
		{
			Acct aAcct;
			string sContactName = null;

			switch (this.AcctType)
			{
				case AcctTypes.Bank:
					// Add local account or order synchronisation
					if (true == this.Online)
					{
						return false;
					}
					else
					{
						this.CreateAcct(null);
					}
					break;

				case AcctTypes.CreditCard:
					// Add local account and an acct contact or order recipt and synchronisation
					if (this.Online)
					{
						// Create a contact
						this.NewContact = _CreateLbbContact();
						sContactName = this.NewContact.ContactName;
						// The bank code is set before CreateAcct so that the new account receives
						// it.
						this.BankCode = "10050000";
					}

					// sContactName stays null for offline credit cards, so the account gets no
					// contact.
					aAcct = this.CreateAcct(sContactName);

					if (this.Online)
					{
						aAcct.OpeningDate = this.OpeningDate;
					}

					aAcct.AcctDescription = GetCreditCardName(this.AcctNo);
					break;

				case AcctTypes.PayPal:
					// Add local account and an acct contact or order recipt and synchronisation
					if (this.Online)
					{
						// Create a contact
						this.NewContact = _CreatePayPalContact();
						sContactName = this.NewContact.ContactName;
					}

					aAcct = this.CreateAcct(sContactName);

					if (this.Online)
					{
						aAcct.OpeningDate = this.OpeningDate;
					}

					break;

				case AcctTypes.Cash:
				case AcctTypes.Portfolio:
				case AcctTypes.Asset:
				case AcctTypes.Bitcoin:
					this.CreateAcct(null);
					break;

				// Unknown types create no account, leaving NewAcct null while the wizard still
				// ends.
				default:
					// Do Nothing
					break;
			}

			return true; // End wizard
		}


		/// <summary>
		/// A security-media contact is completed with the entered data and becomes NewContact. It
		/// is added to the FinTS factory only if it needs no further initialisation. Without a
		/// security-media contact, a new FinTS contact is created and added.
		/// </summary>
		private bool _ProcessContactData()
		{
			if (this.SecurityMediaContact != null)
			{
				this.SecurityMediaContact.BankCode = this.ContactBankCode;
				this.SecurityMediaContact.UserID = this.UserID;
				this.SecurityMediaContact.CustomerID = this.CustID;
				this.SecurityMediaContact.Version = this.Protocol;
				this.SecurityMediaContact.Internet = this.CommAddress;
				this.NewContact = this.SecurityMediaContact;
				if (!this.NewContact.NeedInitialisation)
				{
					m_aModel.Contacts.FactoryFinTS.AddContact(this.SecurityMediaContact);
				}
			}
			else
			{
				this.NewContact = _CreateContact();
			}

			return true; // = done
		}


		private OnlineContactFinTS _CreateContact()
		{
			OnlineContacts aContacts = m_aModel.Contacts;
			OnlineContactFinTS aContact = aContacts.FactoryFinTS.NewContact();

			string sBankName = (BanksInfo != null) ? BanksInfo.BankName : null;

			// The unique name is derived from the bank name, which is null when no bank info
			// exists.
			aContact.ContactName = aContacts.GetUniqueContactName(sBankName);
			aContact.BankCode = this.ContactBankCode;
			aContact.UserID = this.UserID;
			aContact.CustomerID = this.CustID;
			aContact.Version = this.Protocol;
			aContact.Internet = this.CommAddress;

			// Save the cache to database and add it to the container
			aContacts.FactoryFinTS.AddContact(aContact);

			return aContact;
		}


		/// <summary>
		/// The LBB contact uses the card number (AcctNo) as its user ID. It is saved before being
		/// added to the model's contacts.
		/// </summary>
		private OnlineContactLbb _CreateLbbContact()
		{
			string sContactName = m_aModel.Contacts.GetUniqueContactName(Txt.Get("NewAcctWizard_LBBContactName"));
			OnlineContactLbb aContact = new OnlineContactLbb(m_aModel);
			aContact.ContactName = sContactName;
			aContact.UserID = this.AcctNo;
			aContact.Save();
			m_aModel.Contacts.AddContact(aContact);
			return aContact;
		}


		/// <summary>
		/// The PayPal contact uses the e-mail address as its user ID and stores the opening date as
		/// a SwiftDate.
		/// </summary>
		private OnlineContactPayPal _CreatePayPalContact()
		{
			string sContactName = m_aModel.Contacts.GetUniqueContactName(Txt.Get("NewAcctWizard_PayPalContactName"));
			OnlineContactPayPal aContact = new OnlineContactPayPal(m_aModel);
			aContact.ContactName = sContactName;
			aContact.UserID = this.EMail;
			aContact.OpeningDate = new SwiftDate(this.OpeningDate);
			aContact.Save();
			m_aModel.Contacts.AddContact(aContact);
			return aContact;
		}

		#endregion
	}
}
