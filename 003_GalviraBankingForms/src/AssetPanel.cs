/*
 * Edits an AcctAsset through a form. OnFormCreate builds the account, description, amount,
 * currency, two date and interest rate components. OnFormFillIn copies the asset into them,
 * OnFormValidate checks the date order, and OnFormReadOut writes the values back. A signed asset
 * amount is shown as a magnitude plus a debit flag and is rebuilt from both on read-out. Changing
 * the account or the currency re-derives the amount pad's symbol and decimals from the explicitly
 * selected currency, or from the selected account's currency when none is chosen. OnFormAddObject
 * then attaches the asset to its account.
 */
using System;
using Android.Content;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	/*************************************************************************************************/
	public sealed class AssetPanel : BankingPanelImpl
	{
		private AcctSelectorComponent m_aAcctSelectorComp;
		private FormTextComponent m_aDescriptionTextComp;
		/// <summary>
		/// Holds the amount as a non-negative value; its Debit flag carries the sign of
		/// AcctAsset.Amount.
		/// </summary>
		private FormCalcPadComponent m_aAmountCalcPadComp;
		private FormSelectorComponent m_aCurrencySelectorComp;
		private FormDateComponent m_aDepositDateComp;
		private FormDateComponent m_aExpiryDateComp;
		private FormCalcPadComponent m_aInterestRateCalcPadComp;

		/*---------------------------------------------------------------------------------------------*/
		internal AssetPanel(Model aModel) :
			base(aModel)
		{
		}

		//-------------------------------------------------------------------------------------------------------------------------
		// BankingPanel overrides

		/*---------------------------------------------------------------------------------------------*/
		protected override void OnFormCreate()
		{
			// The selector gets a null label and is mandatory; OnFormAddObject adds the asset to
			// the asset list of the account read out of this selector.
			m_aAcctSelectorComp = AddAcctSelectorComponent(null);
			m_aAcctSelectorComp.Mandatory = true;

			m_aDescriptionTextComp = AddTextComponent(Txt.Get("AssetPanel_DescriptionLabel"), FormTextInputMode.Normal);

			m_aAmountCalcPadComp = AddDebitCreditCalcPadComponent(Txt.Get("AssetPanel_AmountLabel"));
			m_aAmountCalcPadComp.Mandatory = true;

			m_aCurrencySelectorComp = AddSelectorComponent(Txt.Get("AssetPanel_CurrencyLabel"));
			// The items wrap AcctCurrencyInfo objects, and _GetSelectedCurrencyCode casts the
			// selected object back to that type.
			m_aCurrencySelectorComp.SetItems(GetCurrencyItems(AcctCurrencyTypes.All));
			m_aCurrencySelectorComp.Mandatory = true;

			m_aDepositDateComp = AddDatePickerComponent(Txt.Get("AssetPanel_DepositDateLabel"));

			m_aExpiryDateComp = AddDatePickerComponent(Txt.Get("AssetPanel_ExpiryDateLabel"));

			m_aInterestRateCalcPadComp = AddCalcPadComponent(Txt.Get("AssetPanel_InterestRateLabel"));
			m_aInterestRateCalcPadComp.NonZero = true;
			m_aInterestRateCalcPadComp.MinDecimals = 2;
			m_aInterestRateCalcPadComp.MaxDecimals = 8;
			m_aInterestRateCalcPadComp.CurrencySymbol = "%";

			// Event handlers.
			m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;
			// Both handlers end in _UpdateAmountCalcPadCurrency, because the effective currency
			// depends on the currency selection and, when that is empty, on the selected account.
			m_aCurrencySelectorComp.ItemSelected += CurrencySelectorComp_ItemSelected;
		}

		/*---------------------------------------------------------------------------------------------*/
		protected override void OnFormFillIn(object aObject)
		{
			AcctAsset aAsset = (AcctAsset)aObject;

			FormTitle = aAsset.Caption;
			// The account list is loaded only for an asset without a Parent; otherwise the
			// selector keeps whatever list it already holds.
			if (aAsset.Parent == null)
			{
				m_aAcctSelectorComp.Accts = Model.Accts.GetAccts(
					AcctTypes.Asset, false, true
				);
			}

			m_aAcctSelectorComp.SelectedAcct = aAsset.Acct;
			m_aDescriptionTextComp.Text = aAsset.Description;
			// Example: an Amount of -250 shows 250 with Debit set, and 250 shows 250 with Debit
			// clear. Zero counts as credit, and OnFormReadOut reverses the mapping.
			m_aAmountCalcPadComp.Amount = Math.Abs(aAsset.Amount);
			m_aAmountCalcPadComp.Debit = aAsset.Amount < 0;
			m_aAmountCalcPadComp.Decimals = aAsset.CurrencyDecimals;
			m_aAmountCalcPadComp.CurrencySymbol = ModelRegionInfo.GetCurrencySymbol(aAsset.CurrencyCode);
			// FindCurrency may yield null for an unknown code; a null selection makes
			// _GetSelectedCurrencyCode fall back to the account's currency.
			m_aCurrencySelectorComp.SelectedObject = ModelRegionInfo.FindCurrency(aAsset.CurrencyCode);
			m_aDepositDateComp.Date = aAsset.DepositDate.ToDateTime();
			m_aExpiryDateComp.Date = aAsset.ExpiryDate.ToDateTime();
			m_aInterestRateCalcPadComp.Amount = aAsset.InterestRate;
		}

		/*---------------------------------------------------------------------------------------------*/
		protected override void OnFormReadOut(object aObject)
		{
			AcctAsset aAsset = (AcctAsset)aObject;

			// The assignments are bracketed by BeginUpdate and EndUpdate so they are applied to
			// the asset as one update.
			aAsset.BeginUpdate();
			aAsset.Acct = m_aAcctSelectorComp.SelectedAcct;
			aAsset.Description = m_aDescriptionTextComp.Text;
			aAsset.Amount = m_aAmountCalcPadComp.Debit ? -m_aAmountCalcPadComp.Amount : m_aAmountCalcPadComp.Amount;
			aAsset.CurrencyCode = _GetSelectedCurrencyCode();
			aAsset.DepositDate = new Swift.SwiftDate(m_aDepositDateComp.Date);
			aAsset.ExpiryDate = new Swift.SwiftDate(m_aExpiryDateComp.Date);
			aAsset.InterestRate = m_aInterestRateCalcPadComp.Amount;
			aAsset.EndUpdate();
		}

		/*---------------------------------------------------------------------------------------------*/
		protected override string OnFormValidate(object aObject)
		{
			string sError = null;

			DateTime dtDepositDate = m_aDepositDateComp.Date;
			DateTime dtExpiryDate = m_aExpiryDateComp.Date;
			// A date left at DateTime.MinValue counts as not set and skips the check. Only a
			// deposit later than the expiry fails, and equal dates pass. Example: deposit on the
			// 10th and expiry on the 5th of the same month returns the error text; null means
			// valid.
			if (dtDepositDate != DateTime.MinValue && dtExpiryDate != DateTime.MinValue && dtDepositDate > dtExpiryDate)
			{
				sError = Txt.Get("AssetPanel_ExpiryDateInvalid");
			}

			return sError;
		}

		/*---------------------------------------------------------------------------------------------*/
		protected override void OnFormAddObject(object aObject)
		{
			AcctAsset aAsset = (AcctAsset)aObject;
			// Uses the account stored on the asset, so Acct must already be assigned, as
			// OnFormReadOut does, before the asset is added.
			aAsset.Acct.Assets.Add(aAsset);
		}

		//-------------------------------------------------------------------------------------------------------------------------
		// Control Event Handlers

		/*---------------------------------------------------------------------------------------------*/
		private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
		{
			_UpdateAmountCalcPadCurrency();
		}

		/*---------------------------------------------------------------------------------------------*/
		private void CurrencySelectorComp_ItemSelected(object sender, EventArgs e)
		{
			_UpdateAmountCalcPadCurrency();
		}

		//-------------------------------------------------------------------------------------------------------------------------
		// Local Functions

		/*---------------------------------------------------------------------------------------------*/
		private void _UpdateAmountCalcPadCurrency()
		{
			// Resolves the effective currency. When no currency info matches, the pad shows no
			// symbol and falls back to 2 decimals.
			AcctCurrencyInfo aCurrency = ModelRegionInfo.FindCurrency(_GetSelectedCurrencyCode());
			if (aCurrency != null)
			{
				m_aAmountCalcPadComp.CurrencySymbol = aCurrency.SymbolOrCode;
				m_aAmountCalcPadComp.Decimals = aCurrency.Decimals;
			}
			else
			{
				m_aAmountCalcPadComp.CurrencySymbol = null;
				m_aAmountCalcPadComp.Decimals = 2;
			}
		}

		/*---------------------------------------------------------------------------------------------*/
		private string _GetSelectedCurrencyCode()
		{
			// A currency has been explicitly selected by the user.

			string sCurrencyCode = null;
			
			AcctCurrencyInfo aCurrency = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedObject;
			if (aCurrency != null)
			{
				sCurrencyCode = aCurrency.Code;
			}
			else
			{
				// If no currency has been explicitly selected use the selected account's currency
				// as a fallback.
				Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
				if (aAcct != null)
				{
					sCurrencyCode = aAcct.CurrencyCode;
				}
			}

			// Null when no currency is selected and no account is chosen.
			return sCurrencyCode;
		}
	}
}
