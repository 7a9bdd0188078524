/*
 * Builds the wizard page for a new credit card account, where the card number drives a read-only
 * info line with a card name and icon, the preselected account name and whether online sync may be
 * switched on. Each user edit of the number refreshes the info line and asks OnlineContactScraper
 * whether the card is supported, and it ticks and enables the online box only in that case.
 * Fill-in refreshes the info line alone, so the online box stays disabled until the user types.
 * Read-out copies the number, a bank code when a scraper contact exists, and a Scraper or Local
 * banking method into the wizard, and the right button follows the same box.
 */
using System;
using Galvira.FinModel;
using Galvira.Json;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Page to add credit card account.
	/// </summary>
	internal sealed class NewAcctCreditCardAcctPanel : NewAcctAcctPanel
	{
		public NewAcctCreditCardAcctPanel(Model aModel)
			: base(aModel, AcctTypes.CreditCard)
		{}


		protected override void OnFormCreate()
		{
			base.OnFormCreate();
			m_aCreditCardNoComp = AddCreditCardNoComponent(Txt.Get("NewAcctCreditCardAcctPanel_CreditCardNoLabel"));
			m_aCreditCardNoComp.Mandatory = true;
			m_aCreditCardNoComp.TextChanged += CreditCardNoTextComp_TextChanged;
			// Starts empty; _UpdateCreditCardInfo later puts the card name and icon into it.
			m_aCreditCardInfoComp = AddStaticComponent(string.Empty, string.Empty);
			AddAcctNameComponent();
			AddAcctCurrencyComponent();
			AddHeader(Txt.Get("NewAcctCreditCardAcctPanel_OnlineHeading"));
			m_aOnlineInfoComp = AddSmallText(Txt.Get("NewAcctCreditCardAcctPanel_OnlineCreditCardInfo"));
			m_aOnlineCheckBox = AddCheckBoxComponent(null, Txt.Get("NewAcctCreditCardAcctPanel_OnlineCheckBox"));
			// Stays disabled until a number passes the support check in _UpdateOnlineCreditCard.
			m_aOnlineCheckBox.Enabled = false;
		}


		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);
			_UpdateCreditCardInfo();
		}


		protected override void OnFormReadOut(object aObject)
		{
			base.OnFormReadOut(aObject);
			NewAcctWizard aWizard = (NewAcctWizard)aObject;
			Acct aNewAcct = aWizard.NewAcct;
			aNewAcct.AcctNo = m_aCreditCardNoComp.Text;
			// The bank code is copied only when a scraper contact can be built for the new
			// account; otherwise this step leaves BankCode as it is.
			Scraper.IScraperContact aScraperContact = OnlineContactScraper.CreateScraperContact(aNewAcct);
			if (aScraperContact != null)
			{
				aNewAcct.BankCode = aScraperContact.BankCode;
			}
			aWizard.BankingMethod = m_aOnlineCheckBox.Checked ? BankingMethods.Scraper : BankingMethods.Local;
		}


		public override FormWizardButton FormWizardRightButton
		{
			get
			{
				// The box is null until OnFormCreate has run, and the button then defaults to
				// Next.
				if (m_aOnlineCheckBox == null)
				{
					return FormWizardButton.NextButton;
				}
				else if (m_aOnlineCheckBox.Checked)
				{
					return FormWizardButton.NextButton;
				}
				else
				{
					return FormWizardButton.AddButton;
				}
			}
		}


		private void CreditCardNoTextComp_TextChanged(object sender, EventArgs e)
		{
			// The guard keeps text set during fill-in from re-running the online support check.
			if (!FormFillingIn)
			{
				_UpdateCreditCardInfo();
				_UpdateOnlineCreditCard();
			}
		}


		private void _UpdateCreditCardInfo()
		{
			string sCreditCardNo = m_aCreditCardNoComp.Text;
			string sName = NewAcctWizard.GetCreditCardName(sCreditCardNo);
			string sIconName = AcctIcon.GetCreditCardIconName(sCreditCardNo, sName);
			// With no card-specific icon, the generic credit card type icon is used, and both
			// kinds then get the account icon prefix.
			if (string.IsNullOrEmpty(sIconName))
			{
				sIconName = AcctIcon.GetAcctTypeIconName(AcctTypes.CreditCard);
			}
			sIconName = NewAcctAcctPanel.ICONNAME_ACCTICONPREFIX + sIconName;
			SelectAcctName(sName);
			m_aCreditCardInfoComp.Text = sName;
			m_aCreditCardInfoComp.IconName = sIconName;
		}


		private void _UpdateOnlineCreditCard()
		{
			string sCurrency = GetSelectedCurrency();
			string sCreditCardNo = m_aCreditCardNoComp.Text;
			// The card counts as good only when the number is valid and the scraper supports a
			// query built from a fixed type code, the number and the currency selected at the time
			// of the edit.
			bool bGoodCreditCard = false;
			bool bCreditCardNo = Model.IsValidCreditCardNo(sCreditCardNo);
			if (bCreditCardNo)
			{
				JsonObject aJsonQuery = new JsonObject();
				aJsonQuery["AcctTpCd"] = "CRDC";
				aJsonQuery.SetIfNotEmpty("AcctNo", sCreditCardNo);
				aJsonQuery.SetIfNotEmpty("AcctCcy", sCurrency);
				if (OnlineContactScraper.IsSupported(aJsonQuery))
				{ bGoodCreditCard = true; }
			}

			if (bGoodCreditCard)
			{
				m_aOnlineInfoComp.Label = Txt.Get("NewAcctCreditCardAcctPanel_OnlineCreditCardGood");
				m_aOnlineCheckBox.Checked = true;
				m_aOnlineCheckBox.Enabled = true;
			}
			else
			{
				// The info text tells a valid but unsupported number apart from an invalid or
				// incomplete one.
				m_aOnlineInfoComp.Label = bCreditCardNo ?
					Txt.Get("NewAcctCreditCardAcctPanel_OnlineCreditCardBad") :
					Txt.Get("NewAcctCreditCardAcctPanel_OnlineCreditCardInfo");
				m_aOnlineCheckBox.Checked = false;
				m_aOnlineCheckBox.Enabled = false;
			}
		}


		private CreditCardNoComponent m_aCreditCardNoComp;

		private FormStaticComponent m_aCreditCardInfoComp;

		private FormComponent m_aOnlineInfoComp;

		private FormCheckBoxComponent m_aOnlineCheckBox;
	}
}
