/*
 * Edits one ExchangeRate: a target currency, a quote date and a rate entered on a calc pad with
 * six decimals. OnFormFillIn copies the rate into the controls, OnFormValidate rejects a missing
 * currency or EUR, and OnFormReadOut writes the values back, inverting the entered number for
 * precious metals. Both change handlers do nothing while FormFillingIn is set, so only user edits
 * relabel the rate field or restamp the date. New rates reach the model's exchange-rate list
 * through OnFormAddObject.
 */
using System;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using System.Xml.Serialization;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Exchange rate panel
	/// </summary>
	public sealed class ExchangeRatePanel : BankingPanelImpl
	{
		#region Constructors

		internal ExchangeRatePanel(Model aModel) : base(aModel)
		{
		}

		#endregion

		#region BankingPanelImpl overrrides

		protected override void OnFormCreate()
		{
			m_aCurrencySelectorComp = AddSelectorComponent(String.Empty);
			m_aCurrencySelectorComp.Mandatory = true;
			// All currency types are offered here; EUR is still rejected later in OnFormValidate.
			m_aCurrencySelectorComp.SetItems(GetCurrencyItems(AcctCurrencyTypes.AllMask));

			m_aDateComp = AddDatePickerComponent(Txt.Get("ExchangeRatePanel_DateLabel"));

			m_aRateCalcPadComp = AddCalcPadComponent(String.Empty);
			m_aRateCalcPadComp.Mandatory = true;
			m_aRateCalcPadComp.Decimals = 6;
			// NonZero is set on this amount, and the precious-metal branch of OnFormReadOut
			// divides one by it.
			m_aRateCalcPadComp.NonZero = true;

			SetDefaultComponent(m_aRateCalcPadComp);

			// Both handlers check FormFillingIn themselves, so values set during fill-in do not
			// trigger them.
			m_aCurrencySelectorComp.ItemSelected += CurrencyComboBox_SelectedIndexChanged;
			m_aRateCalcPadComp.AmountChanged += RateCalcPadComp_AmountChanged;
		}

		protected override void OnFormFillIn(object aObject)
		{
			ExchangeRate vExchangeRate = (ExchangeRate)aObject;

			FormTitle = vExchangeRate.Caption;
			// Only a rate without a parent may change its currency; for any other rate the
			// selector is disabled below.
			bool IsRootFormIns = vExchangeRate.Parent == null;

			var vCurrencyInfo = ModelRegionInfo.FindCurrency(vExchangeRate.TargetCurrencyCode);

			m_aCurrencySelectorComp.SelectedObject = vCurrencyInfo;
			m_aDateComp.Date = vExchangeRate.QuoteDateTime;
			m_aRateCalcPadComp.Amount = vExchangeRate.QuoteDisplayPrice;

			// Called directly because the ItemSelected handler ignores selections made during
			// fill-in.
			_UpdateCurrency(vCurrencyInfo);
			m_aCurrencySelectorComp.Enabled = IsRootFormIns;
		}

		protected override string OnFormValidate(object aObject)
		{
			AcctCurrencyInfo vCurrencyInfo = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedObject;

			if (vCurrencyInfo == null)
				return Txt.Get("ExchangeRatePanel_ErrorNoCurrency");
			if (vCurrencyInfo.Code == "EUR") // "EUR" as target currency code is invalid
				return Txt.Get("ExchangeRatePanel_ErrorNoDefaultCurrency");

			return base.OnFormValidate(aObject);
		}

		protected override void OnFormReadOut(object aObject)
		{
			ExchangeRate vExchangeRate = (ExchangeRate)aObject;
			AcctCurrencyInfo vCurrencyInfo = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedObject;

			vExchangeRate.BeginUpdate();

			vExchangeRate.TargetCurrencyCode = vCurrencyInfo.Code;
			vExchangeRate.QuoteDateTime = m_aDateComp.Date;
			// Example for a precious metal: an entered price of 0.0005 is stored as 1 / 0.0005 =
			// 2000; other currency types store the entered amount unchanged.
			if (vCurrencyInfo.CurrencyType == AcctCurrencyTypes.PreciousMetal)
			{
				// convert the input price from precious metal input ("1 EUR = 1 1/X" 1/x is the price of one troy ounze) to our model format ("1 X = 1/x EUR" we store 1/x).
				vExchangeRate.QuoteRate = decimal.One/m_aRateCalcPadComp.Amount;
			}
			else
			{
				vExchangeRate.QuoteRate = m_aRateCalcPadComp.Amount;
			}

			vExchangeRate.EndUpdate();
		}
		#endregion

		#region BankingPanelImpl abstract method implementations

		// add new exchange rate obects to the base exchange rates list
		protected override void OnFormAddObject(object aObject)
		{
			ExchangeRate vExchangeRate = (ExchangeRate)aObject;
			// New rates are handed to the model's exchange-rate list through InsertRate.
			Model.ExchangeRates.InsertRate(vExchangeRate);
		}
		#endregion

		#region Private methods

		// when selected currency changes
		private void CurrencyComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!FormFillingIn) // do not fire if we are updating the view
			{
				AcctCurrencyInfo vCurrencyInfo = (AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedObject;
				_UpdateCurrency(vCurrencyInfo);
			}
		}

		private void RateCalcPadComp_AmountChanged(object sender, EventArgs e)
		{
			// do not fire if we are updating the view
			if (FormFillingIn == false)
			{
				// Any user edit of the rate stamps the quote date with the current time, replacing
				// a date picked earlier.
				m_aDateComp.Date = DateTime.Now;
			}
		}

		/// <summary>
		/// Sets the rate field's label and unit: precious metals are priced in EUR, other
		/// currencies show their own symbol or code, and no selection shows the currency label with
		/// no symbol.
		/// </summary>
		private void _UpdateCurrency(AcctCurrencyInfo aCurrencyInfo)
		{
			if (aCurrencyInfo == null)
			{
				m_aRateCalcPadComp.Label = Txt.Get("ExchangeRatePanel_RateInfoCurrency");
				m_aRateCalcPadComp.CurrencySymbol = null;
			}
			else if (aCurrencyInfo.CurrencyType == AcctCurrencyTypes.PreciousMetal)
			{
				m_aRateCalcPadComp.Label = Txt.Get("ExchangeRatePanel_RateInfoPreciousMetal");
				m_aRateCalcPadComp.CurrencySymbol = ModelRegionInfo.GetCurrencySymbol("EUR");
			}
			else
			{
				m_aRateCalcPadComp.Label = Txt.Get("ExchangeRatePanel_RateInfoCurrency");
				m_aRateCalcPadComp.CurrencySymbol = aCurrencyInfo.SymbolOrCode;
			}
		}
		#endregion

		#region Fields

		#region Form components

		private FormSelectorComponent m_aCurrencySelectorComp;
		private FormDateComponent m_aDateComp;
		private FormCalcPadComponent m_aRateCalcPadComp;
		#endregion

		#endregion
	}
}
