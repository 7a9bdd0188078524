using System;
using System.Globalization;

namespace Galvira.FinModel
{
	/// <summary>
	/// How amounts are written: the number format and where the currency goes.
	/// </summary>
	public enum ModelAmountFormat
	{
		Default = 0,
		DefaultWithSpaces
	}

	[Flags]
	public enum ModelAmountFlags
	{
		None = 0,
		PrefixCurrency = 0x0001,
		UseCurrencyCode = 0x0002,
		BalanceDecimals = 0x0004,
		BlackMinusAmounts = 0x0008,
		BlackPlusAmounts = 0x0010
	}


	public static class ModelAmountFormatConverter
	{
		/// <summary>
		/// The formats the settings offer, e.g. "1.234,56" and "1 234,56".
		/// </summary>
		public static ModelAmountFormat[] GetSelectableFormats()
		{
			return new ModelAmountFormat[] { ModelAmountFormat.Default, ModelAmountFormat.DefaultWithSpaces };
		}

		public static string GetDescription(ModelAmountFormat nFormat)
		{
			return new ModelAmount(nFormat, 1234.56m, null).AmountString;
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelAmount

	/// <summary>
	/// An amount with its currency as the screens show it, in the fixed number format of the
	/// model ("1.234,56 €").
	/// </summary>
	public class ModelAmount
	{
		private ModelAmountFormat m_nFormat;
		private decimal m_dAmount;
		private string m_sCurrencyCode;

		public ModelAmount(decimal dAmount, string sCurrencyCode)
			: this(ModelAmountFormat.Default, dAmount, sCurrencyCode)
		{
		}

		public ModelAmount(ModelAmountFormat nFormat, decimal dAmount, string sCurrencyCode)
		{
			m_nFormat = nFormat;
			m_dAmount = dAmount;
			m_sCurrencyCode = sCurrencyCode ?? ModelRegionInfo.DefaultCurrencyCode;
		}

		public string CurrencySymbolOrCode
		{
			get { return ViewSettings.UseCurrencyCode ? m_sCurrencyCode : ModelRegionInfo.GetCurrencySymbol(m_sCurrencyCode) ?? m_sCurrencyCode; }
		}

		public string AmountString
		{
			get { return _Format(FormatAmount(m_dAmount, ModelRegionInfo.GetCurrencyDecimals(m_sCurrencyCode))); }
		}

		/// <summary>
		/// The amount without decimals.
		/// </summary>
		public string RoundedAmountString
		{
			get { return _Format(FormatAmount(decimal.Round(m_dAmount, 0, MidpointRounding.AwayFromZero), 0)); }
		}

		public override string ToString()
		{
			return AmountString + " " + CurrencySymbolOrCode;
		}

		public static IFormatProvider CurrentNumberFormatInfo
		{
			get { return Model.DecimalFormatInfo; }
		}

		public static string FormatCurrency(decimal dAmount, string sCurrencyCode)
		{
			return new ModelAmount(dAmount, sCurrencyCode).ToString();
		}

		public static string FormatAmount(decimal dAmount, int nDecimals)
		{
			return Model.FormatAmount(dAmount, nDecimals);
		}

		public static string FormatAmount(decimal dAmount, string sCurrencyCode)
		{
			return Model.FormatAmount(dAmount, ModelRegionInfo.GetCurrencyDecimals(sCurrencyCode));
		}

		public static decimal ParseAmount(string sAmount)
		{
			return Model.ParseAmount(sAmount);
		}

		/// <summary>
		/// With spaces, the thousands are parted by blanks instead of dots.
		/// </summary>
		private string _Format(string sAmount)
		{
			return (m_nFormat == ModelAmountFormat.DefaultWithSpaces) ? sAmount.Replace('.', ' ') : sAmount;
		}
	}
}
