/*
 * Base for the account and contact setup wizards. It holds the state that all panels read and
 * write, builds each panel from its number, and commits the result on OK. Subclasses choose the
 * start panel and the order of panels, while the fields here carry the bank code, bank info,
 * security media choices and the new account or contact between panels. WizardOK adds the new
 * account unless a matching one exists, adds and saves the new contact, and links the two by
 * contact name.
 */
using Galvira.Forms;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Scraper;
using Galvira.Sepa;
using Galvira.EBICS;

namespace Galvira.BankingForms
{
	public abstract class NewWizard : FormWizard
	{
		private Model m_aModel;
		/// <summary>
		/// Passed on to the bank search panel.
		/// </summary>
		private BankSearchMode m_nSearchMode;
		private EbicsContact m_aEbicsContact;

		/// <summary>
		/// Panels write these fields in their read-out and read them in their fill-in, as
		/// NewFinStartPanel does.
		/// </summary>
		internal string CountryCode;
		internal string BankCode;
		internal SepaBankInfo BankInfo;
		internal string BankSearchText;
		internal string OEMBankCode;
		internal bool OEMBankCodeLocked;
		internal bool OEMBankCodeUsed;
		internal FinSecurityMediaType FinSecMediaType;
		internal FinContact FinContact;
		internal bool ExpertMode;
		internal EbicsSecurityMediumType EbicsSecMediaType;
		public NewWizardPostAction PostAction;
		public Acct NewAcct;
		public OnlineContact NewContact;

		/// <summary>
		/// These values are the panel numbers used by OnCreatePanel and OnWizardNext. _Finish (-1)
		/// ends the wizard, and _Count is one above the highest panel number.
		/// </summary>
		protected enum PanelNumber
		{
			AcctType = 0,
			BankAcct = 1,
			CashAcct = 2,
            CreditCardAcct = 3,
            PortfolioAcct = 4,
            AssetAcct = 5,
            PayPalAcct = 6,
            CryptoAcct = 7,
			NewBankPanel = 8,
			PayPalNVP = 9,
			Scraper = 10,
			SpoolerFolder = 11,
			FinStart = 12,
			FinKeys = 13,
			FinKeyFile = 14,
			FinSmartCard = 15,
			FinContactPanel = 16,
			EbicsSecMediaPanel = 17,
			EbicsKeysPanel = 18,
			EbicsKeyFilePanel = 19,
			EbicsSmartCardPanel = 20,
			EbicsContactPanel = 21,
			EbicsHostPanel = 22,
			EbicsUserPanel = 23,
			EbicsFinishPanel = 24,
			FinOnboarding = 25,

			_Count = 26,
			_Finish = -1,
		}

		/// <summary>
		/// Created on first access with the country and bank code current at that moment. Later
		/// changes to these fields do not reach a contact that already exists.
		/// </summary>
		internal EbicsContact EbicsContact
		{
			get
			{
				if (m_aEbicsContact == null)
				{
					m_aEbicsContact = new EbicsContact(EbicsVersion.V25);
					m_aEbicsContact.CountryCode = CountryCode;
					m_aEbicsContact.Parameters["BankCode"] = BankCode;
				}

				return m_aEbicsContact;
			}
		}

		public NewWizard(Model aModel, BankSearchMode nSearchMode)
		{
			m_aModel = aModel;
			m_nSearchMode = nSearchMode;
			OEMBankCode = ModelOEM.OEMSingleBankCode;
			OEMBankCodeLocked = aModel.IsBankCodeLocked;
			OEMBankCodeUsed = aModel.IsOEMBankCodeUsed;
			CountryCode = ModelRegionInfo.DefaultCountryCode;
			// The OEM single bank code is preset only while the model reports it as not yet used;
			// otherwise the user starts with no bank code.
			BankCode = aModel.IsOEMBankCodeUsed ? null : ModelOEM.OEMSingleBankCode;
			// TAN is the default media type until a panel changes it.
			FinSecMediaType = FinSecurityMediaType.TanProcedure;
			EbicsSecMediaType = EbicsSecurityMediumType.Undefined;
		}

		protected Model Model
		{
			get { return m_aModel; }
		}

		/// <summary>
		/// Maps each panel number to a new panel instance; numbers without a case return null.
		/// </summary>
		protected override FormPanel OnCreatePanel(int nPanelNumber)
		{
			switch ((NewWizard.PanelNumber)nPanelNumber)
			{
				case NewWizard.PanelNumber.AcctType: 
                    // One OEM product gets the button variant of the account type panel.
                    if (ModelOEM.OEMProduct == "GLSLIGHT")
                    {
                        return new NewAcctAcctTypeButtonPanel(m_aModel);
                    }
                    else
                    {
                        return new NewAcctAcctTypePanel(m_aModel);
                    }
				case NewWizard.PanelNumber.BankAcct: return new NewAcctBankAcctPanel(m_aModel);
				case NewWizard.PanelNumber.CashAcct: return new NewAcctCashAcctPanel(m_aModel);
                case NewWizard.PanelNumber.CreditCardAcct: return new NewAcctCreditCardAcctPanel(m_aModel);
                case NewWizard.PanelNumber.PortfolioAcct: return new NewAcctPortfolioAcctPanel(m_aModel);
                case NewWizard.PanelNumber.AssetAcct: return new NewAcctAssetAcctPanel(m_aModel);
                case NewWizard.PanelNumber.PayPalAcct: return new NewAcctPayPalAcctPanel(m_aModel);
                case NewWizard.PanelNumber.CryptoAcct: return new NewAcctCryptoAcctPanel(m_aModel);
                case NewWizard.PanelNumber.NewBankPanel: return new NewBankPanel(m_aModel, m_nSearchMode);
				case NewWizard.PanelNumber.PayPalNVP: return new NewAcctPayPalNVPPanel(m_aModel);
				case NewWizard.PanelNumber.Scraper: return new NewAcctScraperPanel(m_aModel);
				case NewWizard.PanelNumber.SpoolerFolder: return new NewSpoolerFolderPanel(m_aModel);
				case NewWizard.PanelNumber.FinStart: return new NewFinStartPanel(m_aModel);
				case NewWizard.PanelNumber.FinKeys: return new NewFinKeysPanel(m_aModel);
				case NewWizard.PanelNumber.FinKeyFile: return new NewFinKeyFilePanel(m_aModel);
				case NewWizard.PanelNumber.FinContactPanel: return new NewFinContactPanel(m_aModel);
				case NewWizard.PanelNumber.FinOnboarding: return new NewFinOnboardingPanel(m_aModel);
				case NewWizard.PanelNumber.EbicsSecMediaPanel: return new NewEbicsSecMediaPanel(m_aModel);
				case NewWizard.PanelNumber.EbicsKeysPanel: return new NewEbicsKeysPanel(m_aModel);
				case NewWizard.PanelNumber.EbicsKeyFilePanel: return new NewEbicsKeyFilePanel(m_aModel);
				case NewWizard.PanelNumber.EbicsContactPanel: return new NewEbicsContactPanel(m_aModel);
				case NewWizard.PanelNumber.EbicsHostPanel: return new NewEbicsHostPanel(m_aModel);
				case NewWizard.PanelNumber.EbicsUserPanel: return new NewEbicsUserPanel(m_aModel);
				case NewWizard.PanelNumber.EbicsFinishPanel: return new NewEbicsFinishPanel(m_aModel);
			}

			return null;
		}

		public override void WizardOK()
		{
			Acct aAcct = this.NewAcct;

			if (aAcct != null)
			{
				Acct aAcctFound;

                // Duplicate check. An online bank account with an IBAN is matched by IBAN and
                // currency across all account types. Other accounts are matched by country,
                // account number, bank code, currency and type.
                if (aAcct.AcctType == AcctTypes.OnlineBank && !string.IsNullOrEmpty(aAcct.IBAN))
				{
					aAcctFound = m_aModel.Accts.FindAcct(aAcct.IBAN, aAcct.CurrencyCode, null, AcctTypes.Unspecified);
				}
				else
				{
					aAcctFound = m_aModel.Accts.FindAcct(aAcct.CountryCode, aAcct.AcctNo, aAcct.BankCode, aAcct.CurrencyCode, null, aAcct.AcctType);
				}

				// An existing match is kept instead of adding the new account, and that match is
				// the account that receives the contact name below.
				if (aAcctFound == null)
				{
					m_aModel.Accts.AddAcct(aAcct);
				}
				else
				{
					aAcct = aAcctFound;
				}
			}

			// The contact is added to the model before it is saved.
			if (this.NewContact != null)
			{
				m_aModel.Contacts.AddContact(this.NewContact);
				this.NewContact.Save();
			}

			if ((aAcct != null) && (this.NewContact != null))
			{
				aAcct.ContactName = this.NewContact.ContactName;
			}
		}

		public override void WizardCancel()
		{
		}

		internal OnlineContactScraper CreateScraperContact(IScraperContact aScraperContact, string sUserID)
		{
			OnlineContactScraper aContact = OnlineContactScraper.CreateNew(this.Model, aScraperContact);
			aContact.UserID = sUserID;

			return aContact;
		}

		/// <summary>
		/// Uses the wizard's current bank code and bank info, so both should be set first, as the
		/// FinTS start panel does.
		/// </summary>
		internal FinContact CreateFinContact()
		{
			FinContact aFinContact = Model.Contacts.FactoryFinTS.CreateFinContact(this.BankCode, this.BankInfo);
			return aFinContact;
		}

		internal static bool SupportsSmartCards()
		{
            bool fSupported = false;

            return fSupported;
		}
	}
}
