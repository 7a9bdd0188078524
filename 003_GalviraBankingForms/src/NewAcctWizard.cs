/*
 * Runs the new-account wizard. The constructor narrows the allowed account types and banking
 * methods using OEM flags, the licence and smart card support. StartPanel skips the type page when
 * exactly one type remains. OnWizardNext routes from the type page to a per-type page, then to the
 * page for the banking method that page chose, and along the FinTS or EBICS page chains until it
 * returns -1. Static helpers supply the credit card and account type names that the panels show.
 */
using System;
using Galvira.EBICS;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Scraper;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Wizard to add new account. The user can select the account type and
	/// how the account is synchronized to the bank, or there may not be any
	/// synchronization at all.
	/// </summary>
	public sealed class NewAcctWizard : NewWizard
	{
		/// <summary>
		/// Account type that OnWizardNext reads when leaving the type page to pick the per-type
		/// page.
		/// </summary>
		internal AcctTypes AcctType;

		/// <summary>
		/// Set during the account pages' read-out, for example to Scraper or Local, and switched on
		/// by _GetBankingMethodPanel.
		/// </summary>
		internal BankingMethods BankingMethod;

		/// <summary>
		/// Bit set of banking methods that remain allowed once the constructor has applied its
		/// filters.
		/// </summary>
		internal BankingMethods AllowedBankingMethods;

		/// <summary>
		/// Bit set of account types that remain allowed, and StartPanel reads it.
		/// </summary>
		internal AcctTypes AllowedAcctTypes;


		/// <summary>
		/// Constructor.
		/// </summary>
		public NewAcctWizard(Model aModel)
			: base(aModel, BankSearchMode.BIC)
		{
			AcctTypes aAllowedAcctTypes = ModelOEM.NewAcctAcctTypes;
			BankingMethods aAllowedBankingMethods = ModelOEM.NewAcctBankingMethods;

			// The filters are applied one after another and may overlap. For example, NoRDH and
			// NoFinTS both remove FinKeyDB, and only NoFinTS also removes RDHDigiKeys.
			if (ModelOEM.NoRDH)
			{
				aAllowedBankingMethods &= ~(BankingMethods.FinKeyDB | BankingMethods.FinKeyFile | BankingMethods.FinSmartCard);
			}

			// EBICS methods are dropped when the OEM disables them or the licence lacks EBICS.
			if (ModelOEM.NoEBICS || !ModelLicense.Singleton.HasEBICS)
			{
				aAllowedBankingMethods &= ~(BankingMethods.EBICSKeyDB | BankingMethods.EBICSKeyFile | BankingMethods.EBICSSmartCard);
			}

			if (ModelOEM.NoFinTS)
			{
				aAllowedBankingMethods &= ~(BankingMethods.RDHDigiKeys | BankingMethods.FinKeyDB | BankingMethods.FinKeyFile | BankingMethods.FinSmartCard);
			}

			if (ModelOEM.NoOffline)
			{
				// Remove the purely offline cash and crypto accounts
				aAllowedAcctTypes &= ~(AcctTypes.Cash | AcctTypes.Crypto);

				// Remove local banking method
				aAllowedBankingMethods &= ~BankingMethods.Local;
			}

			// Smart card methods of both families are removed when smart cards are not supported.
			if (!SupportsSmartCards())
			{
				aAllowedBankingMethods &= ~(BankingMethods.FinSmartCard | BankingMethods.EBICSSmartCard);
			}

			AllowedAcctTypes = aAllowedAcctTypes;
			AllowedBankingMethods = aAllowedBankingMethods;
		}


		/// <summary>
		/// Panel index to start at.
		/// </summary>
		public override int StartPanel
		{
			get
			{
				NewWizard.PanelNumber nPanelNumber = NewWizard.PanelNumber.AcctType;
				// The switch matches only a single remaining type. For example, Cash|CreditCard
				// matches no case and starts on the type page, as Crypto alone also does.
				switch (AllowedAcctTypes)
				{
					case AcctTypes.Bank:
						nPanelNumber = NewWizard.PanelNumber.BankAcct;
						break;

					case AcctTypes.Cash:
						nPanelNumber = NewWizard.PanelNumber.CashAcct;
						break;

					case AcctTypes.CreditCard:
						nPanelNumber = NewWizard.PanelNumber.CreditCardAcct;
						break;

					case AcctTypes.Portfolio:
						nPanelNumber = NewWizard.PanelNumber.PortfolioAcct;
						break;

					case AcctTypes.Asset:
						nPanelNumber = NewWizard.PanelNumber.AssetAcct;
						break;

					case AcctTypes.PayPal:
						nPanelNumber = NewWizard.PanelNumber.PayPalAcct;
						break;
				}
				return (int)nPanelNumber;
			}
		}    


		/// <summary>
		/// Title of dialog
		/// </summary>
		public override string WizardTitle
		{
			get
			{
				return Txt.Get("NewAcctWizard_Title");
			}
		}        


		/// <summary>
		/// Called when user taps on Next* button.
		/// </summary>
		/// <param name="nPanelNumber">Number of next panel to show.</param>
		/// <returns>Panel number to continue on. Very useful to jump over panels
		/// depending on user selections previously made.</returns>
		public override int OnWizardNext(int nPanelNumber)
		{
			// The incoming number is treated as the page being left, and the method returns the
			// page to go to. -1 ends the wizard, and any number not listed is returned unchanged.
			switch ((NewWizard.PanelNumber)nPanelNumber)
			{
				case NewWizard.PanelNumber.AcctType:
					nPanelNumber = (int)_GetAcctTypePanel(AcctType);
					break;

				case NewWizard.PanelNumber.BankAcct:
				case NewWizard.PanelNumber.CashAcct:
				case NewWizard.PanelNumber.CreditCardAcct:
				case NewWizard.PanelNumber.PortfolioAcct:
				case NewWizard.PanelNumber.AssetAcct:
				case NewWizard.PanelNumber.PayPalAcct:
				case NewWizard.PanelNumber.CryptoAcct:
					// Each account page leads on to the page for the banking method its read-out
					// stored.
					nPanelNumber = (int)_GetBankingMethodPanel();
					break;

				case NewWizard.PanelNumber.PayPalNVP:
				case NewWizard.PanelNumber.Scraper:
					// The PayPal and scraper credential pages are the last pages of their paths.
					nPanelNumber = -1;
					break;

				case NewWizard.PanelNumber.FinKeys:
				case NewWizard.PanelNumber.FinKeyFile:
				case NewWizard.PanelNumber.FinSmartCard:
					nPanelNumber = (int)NewWizard.PanelNumber.FinContactPanel;
					break;

				case NewWizard.PanelNumber.FinContactPanel:
					// This will be the last wizard panel and continue the
					// banking transaction asynchronously.
					nPanelNumber = -1;
					break;

				case NewWizard.PanelNumber.EbicsKeysPanel:
				case NewWizard.PanelNumber.EbicsKeyFilePanel:
				case NewWizard.PanelNumber.EbicsSmartCardPanel:
					// The EBICS chain runs from a key page to the host page, then the user page,
					// then the finish page, and then ends.
					nPanelNumber = (int)NewWizard.PanelNumber.EbicsHostPanel;
					break;

				case NewWizard.PanelNumber.EbicsHostPanel:
					nPanelNumber = (int)NewWizard.PanelNumber.EbicsUserPanel;
					break;

				case NewWizard.PanelNumber.EbicsUserPanel:
					nPanelNumber = (int)NewWizard.PanelNumber.EbicsFinishPanel;
					break;

				case NewWizard.PanelNumber.EbicsFinishPanel:
					nPanelNumber = -1;
					break;
			}
			return nPanelNumber;
		}


		internal static string GetCreditCardName(string sCreditCardNo)
		{
			string sName = null;

			// A null number or one shorter than 12 characters skips both lookups and gets the
			// generic credit card name.
			if (sCreditCardNo != null && sCreditCardNo.Length >= 12)
			{
				// A scraper product name takes precedence over the prefix rules. This lookup uses
				// the region's default currency and not the currency selected on the page.
				IScraperContact aScraperContact = OnlineContactScraper.CreateCreditCardScraperContact(sCreditCardNo, ModelRegionInfo.DefaultCurrencyCode);

				if (aScraperContact != null)
				{
					sName = aScraperContact.ProductName;
				}

				if (sName == null)
				{
					// When there is no product name, the number prefix picks the text. For
					// example, "5412…" matches "54" and gets the NewAcctWizard_NameMasterCard
					// text, while "6011…" matches no rule and gets the generic name.
					if (sCreditCardNo.StartsWith("4"))
					{
						sName = Txt.Get("NewAcctWizard_NameVisa");
					}
					else if (sCreditCardNo.StartsWith("51") || sCreditCardNo.StartsWith("52") || sCreditCardNo.StartsWith("53") ||
						sCreditCardNo.StartsWith("54") || sCreditCardNo.StartsWith("55"))
					{
						sName = Txt.Get("NewAcctWizard_NameMasterCard");
					}
					else if (sCreditCardNo.StartsWith("34") || sCreditCardNo.StartsWith("37"))
					{
						sName = Txt.Get("NewAcctWizard_NameAmericanExpress");
					}
				}
			}

			if (sName == null)
			{
				sName = Txt.Get("NewAcctWizard_NameCreditCard");
			}

			return sName;
		}


		/// <summary>
		/// Four types have wizard-specific texts, and every other type falls back to
		/// FinModel.AcctType.GetName.
		/// </summary>
		internal static string GetAcctTypeName(AcctTypes nAcctType)
		{
			switch (nAcctType)
			{
				case AcctTypes.Cash:
					return Txt.Get("NewAcctWizard_AcctTypeCash");

				case AcctTypes.Portfolio:
					return Txt.Get("NewAcctWizard_AcctTypePortfolio");

				case AcctTypes.Asset:
					return Txt.Get("NewAcctWizard_AcctTypeAsset");

				case AcctTypes.Crypto:
					return Txt.Get("NewAcctWizard_AcctTypeCrypto");

				default:
					return FinModel.AcctType.GetName(nAcctType);
			}
		}


		private NewWizard.PanelNumber _GetAcctTypePanel(AcctTypes nAcctType)
		{
			// Types with no case of their own fall through to _Finish.
			NewWizard.PanelNumber nPanelNumber = NewWizard.PanelNumber._Finish;

			switch (nAcctType)
			{
				case AcctTypes.Bank:
					nPanelNumber = NewWizard.PanelNumber.BankAcct;
					break;

				case AcctTypes.Cash:
					nPanelNumber = NewWizard.PanelNumber.CashAcct;
					break;

				case AcctTypes.Crypto:
					nPanelNumber = NewWizard.PanelNumber.CryptoAcct;
					break;

				case AcctTypes.CreditCard:
					nPanelNumber = NewWizard.PanelNumber.CreditCardAcct;
					break;

				case AcctTypes.Portfolio:
					nPanelNumber = NewWizard.PanelNumber.PortfolioAcct;
					break;

				case AcctTypes.Asset:
					nPanelNumber = NewWizard.PanelNumber.AssetAcct;
					break;

				case AcctTypes.PayPal:
					nPanelNumber = NewWizard.PanelNumber.PayPalAcct;
					break;
			}
			return nPanelNumber;
		}


		private NewWizard.PanelNumber _GetBankingMethodPanel()
		{
			NewWizard.PanelNumber nPanelNumber = NewWizard.PanelNumber._Finish;

			switch (BankingMethod)
			{
				// None and Local need no sync page, so the wizard finishes.
				case BankingMethods.None:
				case BankingMethods.Local:
					nPanelNumber = NewWizard.PanelNumber._Finish;
					break;

				case BankingMethods.Scraper:
					nPanelNumber = NewWizard.PanelNumber.Scraper;
					break;

				case BankingMethods.PayPalAPI:
					nPanelNumber = NewWizard.PanelNumber.PayPalNVP;
					break;

				// RDHDigiKeys skips the key pages: it creates the FinContact and post action here
				// and goes straight to the contact panel.
				case BankingMethods.RDHDigiKeys:
					FinSecMediaType = FinSecurityMediaType.RDH;
					FinContact = CreateFinContact();
					PostAction = NewWizardPostAction.SyncNewContact;
					nPanelNumber = NewWizard.PanelNumber.FinContactPanel;
					break;

				// The other FinTS methods only record the security media type here, and
				// OnWizardNext then sends their key page on to FinContactPanel.
				case BankingMethods.FinKeyDB:
					FinSecMediaType = FinSecurityMediaType.PinTan;
					nPanelNumber = NewWizard.PanelNumber.FinKeys;
					break;

				case BankingMethods.FinKeyFile:
					FinSecMediaType = FinSecurityMediaType.DDV;
					nPanelNumber = NewWizard.PanelNumber.FinKeyFile;
					break;

				case BankingMethods.FinSmartCard:
					FinSecMediaType = FinSecurityMediaType.Chipcard;
					nPanelNumber = NewWizard.PanelNumber.FinSmartCard;
					break;

				// Each EBICS method records its security medium and enters the chain at its own
				// key page.
				case BankingMethods.EBICSKeyDB:
					EbicsSecMediaType = EbicsSecurityMediumType.A005_A006;
					nPanelNumber = NewWizard.PanelNumber.EbicsKeysPanel;
					break;

				case BankingMethods.EBICSKeyFile:
					EbicsSecMediaType = EbicsSecurityMediumType.A005_A006_FILE;
					nPanelNumber = NewWizard.PanelNumber.EbicsKeyFilePanel;
					break;

				case BankingMethods.EBICSSmartCard:
					EbicsSecMediaType = EbicsSecurityMediumType.A005_A006_SMARTCARD;
					nPanelNumber = NewWizard.PanelNumber.EbicsSmartCardPanel;
					break;
			}
			return nPanelNumber;
		}
	}
}
