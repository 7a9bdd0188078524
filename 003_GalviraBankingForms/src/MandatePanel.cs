/*
 * Shows a mandate in a form where only the user name and the category can be edited and written
 * back. Everything else is display only: disabled text fields or static lines filled from the
 * mandate in OnFormFillIn. Fill-in hides the period section when MonthPeriod is 0, and hides the
 * entries section when TotalCount is not positive. Read-out writes only the name and, when a
 * category section exists, the category.
 */
using System;

using Galvira.Forms;

using Galvira.FinModel;
using Galvira.Sepa;

using Galvira.Swift;

namespace Galvira.BankingForms {
	public sealed class MandatePanel : BankingPanelImpl {

		// ------------------- INITIALIZATION -------------------

		internal MandatePanel(Model aModel) : base(aModel) {
		}

		protected override void OnFormCreate() {
			AddHeader(Txt.Get("MandatePanel_CreditorHeading"));

			m_aUserNameTextComp = AddTextComponent(Txt.Get("MandatePanel_NameLabel"), FormTextInputMode.Name);
			m_aUserNameTextComp.Mandatory = true;

			// Label and text start empty; fill-in puts the statement payee name and the purpose
			// here.
			m_aPayeeNameStaticComp = AddStaticComponent(
				string.Empty, string.Empty);

			m_aPurposeStaticComp = AddStaticComponent(
				string.Empty, string.Empty);

			AddHeader(Txt.Get("MandatePanel_DetailsHeading"));

			m_aMandateIdTextComp = AddTextComponent(
				Txt.Get("MandatePanel_MandateIdLabel"), FormTextInputMode.String);
			// Disabled fields are display only, and OnFormReadOut never reads them back.
			m_aMandateIdTextComp.Enabled = false;

			m_aCreditorIdTextComp = AddTextComponent(
				Txt.Get("MandatePanel_CreditorIdLabel"), FormTextInputMode.String);
			m_aCreditorIdTextComp.Enabled = false;

			m_aAcctIBANTextComp = AddTextComponent(
				Txt.Get("MandatePanel_AcctLabel"), FormTextInputMode.String);
			m_aAcctIBANTextComp.Enabled = false;

			// No label, so the account name sits under the IBAN line as its continuation.
			m_aAcctNameTextComp = AddTextComponent(null, FormTextInputMode.String);
			m_aAcctNameTextComp.Enabled = false;

			m_aPeriodHeading = AddHeader(Txt.Get("MandatePanel_PeriodHeading"));

			m_aMonthPeriodTextComp = AddTextComponent(
				Txt.Get("MandatePanel_MonthPeriodLabel"), FormTextInputMode.String);
			m_aMonthPeriodTextComp.Enabled = false;

			m_aMonthAverageTextComp = AddTextComponent(
				Txt.Get("MandatePanel_MonthAverageLabel"), FormTextInputMode.String);
			m_aMonthAverageTextComp.Enabled = false;

			m_aEntriesHeading = AddHeader(Txt.Get("MandatePanel_EntriesHeading"));

			m_aTotalCountTextComp = AddTextComponent(
				Txt.Get("MandatePanel_TotalCountLabel"), FormTextInputMode.String);
			m_aTotalCountTextComp.Enabled = false;

			m_aLastAmountTextComp = AddTextComponent(
				Txt.Get("MandatePanel_LastAmountLabel"), FormTextInputMode.String);
			m_aLastAmountTextComp.Enabled = false;

			m_aLastCollectionDateTextComp = AddTextComponent(
				Txt.Get("MandatePanel_LastCollectionDateLabel"), FormTextInputMode.String);
			m_aLastCollectionDateTextComp.Enabled = false;

			m_aCategoryComp = AddCategorySection();
		}

		protected override void OnFormFillIn(object aObject) {
			var aMandate = (Mandate) aObject;

			// The title is set per mandate at fill-in, not in the constructor.
			FormTitle = aMandate.Caption;
			m_aUserNameTextComp.Text = aMandate.UserName;

			m_aPayeeNameStaticComp.Text = aMandate.StmtPayeeName;
			m_aPurposeStaticComp.Text = aMandate.StmtPurpose;

			if (m_aCategoryComp != null) {
				m_aCategoryComp.Text = aMandate.UserCategory;
			}

			m_aMandateIdTextComp.Text = aMandate.MandateId;
			m_aCreditorIdTextComp.Text = SepaCreditorID.Format(aMandate.CreditorId);

			var nMonthPeriod = aMandate.MonthPeriod;
			// A period of 0 hides the heading and both period fields, and their texts are left
			// unset.
			if (nMonthPeriod != 0) {
				m_aMonthPeriodTextComp.Text = aMandate.MonthPeriodDescription;
				m_aMonthAverageTextComp.Text = ModelAmount.FormatCurrency(
					aMandate.MonthAverage, aMandate.CurrencyCode);
			} else {
				m_aPeriodHeading.Visible = false;
				m_aMonthPeriodTextComp.Visible = false;
				m_aMonthAverageTextComp.Visible = false;
			}

			// LastAcct is read only when at least one entry exists. Otherwise the account texts
			// are cleared while the account fields themselves stay visible.
			if (aMandate.TotalCount > 0) {
				Acct aLastAcct = aMandate.LastAcct;
				m_aAcctIBANTextComp.Text = SepaIBAN.Format(aLastAcct.IBAN);
				m_aAcctNameTextComp.Text = aLastAcct.AcctName;

				m_aTotalCountTextComp.Text = aMandate.TotalCount.ToString();
				m_aLastAmountTextComp.Text = ModelAmount.FormatCurrency(
					aMandate.LastAmount, aMandate.CurrencyCode);
				// The long date format of the current culture is used, unlike the short date used
				// elsewhere.
				m_aLastCollectionDateTextComp.Text = aMandate.LastCollectionDate.ToLongDateString();
			} else {
				m_aAcctIBANTextComp.Text = null;
				m_aAcctNameTextComp.Text = null;

				m_aEntriesHeading.Visible = false;
				m_aTotalCountTextComp.Visible = false;
				m_aLastAmountTextComp.Visible = false;
				m_aLastCollectionDateTextComp.Visible = false;
			}
		}

		// ------------------- FORM READ-OUT -------------------

		protected override void OnFormReadOut(object aObject) {
			var aMandate = (Mandate) aObject;

			aMandate.BeginUpdate();

			aMandate.UserName = m_aUserNameTextComp.Text;

			// Without a category section the stored category is left unchanged, not cleared.
			if (m_aCategoryComp != null) {
				aMandate.UserCategory = m_aCategoryComp.Text;
			}

			aMandate.EndUpdate();
		}

		// ------------------- DATA -------------------

		private FormTextComponent m_aUserNameTextComp;

		private FormStaticComponent m_aPayeeNameStaticComp;
		private FormStaticComponent m_aPurposeStaticComp;

		private FormTextComponent m_aMandateIdTextComp;
		private FormTextComponent m_aCreditorIdTextComp;

		private FormTextComponent m_aAcctIBANTextComp;
		private FormTextComponent m_aAcctNameTextComp;

		private FormComponent m_aPeriodHeading;
		private FormTextComponent m_aMonthPeriodTextComp;
		private FormTextComponent m_aMonthAverageTextComp;

		private FormComponent m_aEntriesHeading;
		private FormTextComponent m_aTotalCountTextComp;
		private FormTextComponent m_aLastAmountTextComp;
		private FormTextComponent m_aLastCollectionDateTextComp;

		private CategoryComponent m_aCategoryComp;
	}
}
