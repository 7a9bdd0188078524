/*
 * Builds a form for a SEPA reclassification order that moves an amount from a source account to a
 * destination account, with a purpose text. The source list is taken from the model's accounts at
 * construction. Choosing a source refills the destination list, may preselect a destination, and
 * rebuilds the payment limits and the balance label. The limits held in m_aLimits are replaced
 * whenever either account changes. Validation and purpose formatting then read those limits.
 * Fill-in copies an OrderReclass into the fields, read-out writes them back, and validation checks
 * the amount first and the purpose second.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Swift;


namespace Galvira.BankingForms
{
	public class ReclassPanel : BankingPanelImpl
	{
		// *** Construction

		public ReclassPanel(Model aModel)
			: base(aModel)
		{
			OutboxOrderType eOrderType = OutboxOrderType.SepaReclassification;
			// The starting limits are tied to no account (null) and use the generic
			// reclassification type; _UpdatePaymtLimits replaces them once accounts are known.
			m_aLimits = new PaymtLimits(null, eOrderType);
			m_vOrderAccts = OrderReclass.GetReclassAccts(aModel.Accts);
		}


		// *** Properties

		private PaymtLimits m_aLimits;
		private Acct[] m_vOrderAccts;
		private AcctSelectorComponent m_aAcctSelectorComp;
		private AcctSelectorComponent m_aDestAcctSelectorComp;
		private FormCalcPadComponent m_aCalcPadComp;
		private FormTextComponent m_aPurposeTextComp;


		// *** Events

		protected override void OnFormCreate()
		{
			// Create the standard form header.
			FormTitle = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaReclassification);

			// Add source account.
			AddHeader(Txt.Get("ReclassPanel_SourceAcctHeader"));
			m_aAcctSelectorComp = AddAcctSelectorComponent(null);
			m_aAcctSelectorComp.Accts = m_vOrderAccts;
			m_aAcctSelectorComp.Mandatory = true;
			m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
			m_aAcctSelectorComp.Name = Txt.Get("ReclassPanel_SourceAcctHeader");

			// Add destination account.
			AddHeader(Txt.Get("ReclassPanel_DestAcctHeader"));
			m_aDestAcctSelectorComp = AddAcctSelectorComponent(null);
			m_aDestAcctSelectorComp.Mandatory = true;
			m_aDestAcctSelectorComp.SelectedAcctChanged += DestAcctSelectorComp_SelectedAcctChanged;
			m_aDestAcctSelectorComp.Name = Txt.Get("ReclassPanel_DestAcctHeader");

			// Add Amount
			AddHeader(Txt.Get("ReclassPanel_AmountHeader"));
			m_aCalcPadComp = AddCalcPadComponent(string.Empty);
			m_aCalcPadComp.Mandatory = true;
			m_aCalcPadComp.NonZero = true;
			m_aCalcPadComp.Big = true;
			m_aCalcPadComp.Name = Txt.Get("ReclassPanel_AmountHeader");

			// Add Purpose
			AddHeader(Txt.Get("ReclassPanel_PurposeHeader"));
			m_aPurposeTextComp = AddTextComponent(string.Empty, FormTextInputMode.Purpose, FormAccessory.None);
			m_aPurposeTextComp.MaxLength = 140;
			m_aPurposeTextComp.LostFocus += Purpose_LostFocus;
			m_aPurposeTextComp.Name = Txt.Get("ReclassPanel_PurposeHeader");


			// Select the amount as default component, so the pad appears initially.
			SetDefaultComponent(m_aCalcPadComp);
		}

		protected override void OnFormFillIn(object aObject)
		{
			OrderReclass aReclass = (OrderReclass)aObject;

			// Fill in fields.
			m_aAcctSelectorComp.SelectedAcct = aReclass.SourceAcct;

			// Only a non-null destination is pushed into the selector, so a missing one does not
			// overwrite the selector's current choice.
			if (aReclass.DestinationAcct != null)
				m_aDestAcctSelectorComp.SelectedAcct = aReclass.DestinationAcct;

			// Limits are rebuilt only after both accounts are set, so they match the order type
			// that the filled-in pair resolves to.
			_UpdatePaymtLimits();

			m_aCalcPadComp.Amount = aReclass.Amount;
			m_aCalcPadComp.CurrencySymbol = ModelRegionInfo.GetCurrencySymbol(aReclass.CurrencyCode);

			_SetBalanceText();

			m_aPurposeTextComp.Text = aReclass.Purpose.ToString();
		}

		protected override void OnFormReadOut(object aObject)
		{
			OrderReclass aReclass = (OrderReclass)aObject;

			// Write out fields.
			aReclass.SourceAcct = m_aAcctSelectorComp.SelectedAcct;
			aReclass.DestinationAcct = m_aDestAcctSelectorComp.SelectedAcct;

			aReclass.Amount = m_aCalcPadComp.Amount;
			aReclass.Purpose = m_aPurposeTextComp.Text;
		}

		/// <summary>
		/// Returns null when valid, otherwise the limits' error text for the first failing check.
		/// The purpose is only checked once the amount has passed.
		/// </summary>
		protected override string OnFormValidate(object aObject)
		{
			string sErrorText = null;
			bool bValid;

			decimal curAmount = m_aCalcPadComp.Amount;
			bValid = m_aLimits.ValidateAmount(curAmount, 2);

			if (!bValid)
				sErrorText = m_aLimits.ErrorText;
			else
			{
				bValid = m_aLimits.ValidatePurpose(m_aPurposeTextComp.Text);

				if (!bValid)
					sErrorText = m_aLimits.ErrorText;
			}

			return sErrorText;
		}


		// *** Comp Events

		private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
		{
			// When the source becomes null nothing happens, so the destination list, limits and
			// balance label keep their previous values.
			Acct aSrcAcct = m_aAcctSelectorComp.SelectedAcct;
			Acct aDestAcct = m_aDestAcctSelectorComp.SelectedAcct;

			if (aSrcAcct != null)
			{
				Acct[] vDestAccts = OrderReclass.GetDestinationAccts(aSrcAcct);
				m_aDestAcctSelectorComp.Accts = vDestAccts;

				// The current destination is passed in as well; a null result leaves the
				// selector's selection untouched.
				aDestAcct = OrderReclass.ChooseDefaultDestinationAcct(aSrcAcct, aDestAcct);
				if (aDestAcct != null)
					m_aDestAcctSelectorComp.SelectedAcct = aDestAcct;

				_UpdatePaymtLimits();
				_SetBalanceText();
			}
		}

		private void DestAcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
		{
			_UpdatePaymtLimits();
			// Rebuilding the limits can change what OnFormValidate accepts, so the components are
			// checked again right away.
			FormRevalidateComponents();
		}

		private void Purpose_LostFocus(object sender, EventArgs e)
		{
			// The purpose is rewritten in the form the current limits produce, so the user sees
			// the text as it will be stored.
			SwiftTextLines vFormattedText = m_aLimits.FormatPurpose(m_aPurposeTextComp.Text);
			m_aPurposeTextComp.Text = vFormattedText.ToString();
		}

		/// <summary>
		/// Shows the label followed by the source account's available balance in that account's
		/// currency, or clears the text when no source is selected.
		/// </summary>
		private void _SetBalanceText()
		{
			Acct aAcct = m_aAcctSelectorComp.SelectedAcct;

			if (aAcct != null)
			{
				m_aCalcPadComp.Balance = Txt.Get("ReclassPanel_BalanceLabel") + " "
					+ ModelAmount.FormatCurrency(aAcct.AvailableBalance(), aAcct.CurrencyCode);
			}
			else
			{
				m_aCalcPadComp.Balance = null;
			}
		}

		/// <summary>
		/// If the pair resolves to OutboxOrderType.None, the limits fall back to the account-less
		/// reclassification limits used at construction. Otherwise they are bound to the source
		/// account and the resolved type.
		/// </summary>
		private void _UpdatePaymtLimits()
		{
			OutboxOrderType eType = OrderReclass.GetRealOrderType(m_aAcctSelectorComp.SelectedAcct, m_aDestAcctSelectorComp.SelectedAcct);

			if (eType == OutboxOrderType.None)
				m_aLimits = new PaymtLimits(null, OutboxOrderType.SepaReclassification);
			else
				m_aLimits = new PaymtLimits(m_aAcctSelectorComp.SelectedAcct, eType);
		}
	}
}
