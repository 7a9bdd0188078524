using System;
using System.Collections.Generic;
using Galvira.AppBase;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelRegionInfo

	/// <summary>
	/// The countries and currencies for the screens: one AcctRegionInfo for the app, and the
	/// currency the user chose for totals.
	/// </summary>
	public static class ModelRegionInfo
	{
		private static AcctRegionInfo g_aRegionInfo;

		private static AcctRegionInfo RegionInfo
		{
			get {
				if (g_aRegionInfo == null)
					g_aRegionInfo = new AcctRegionInfo();
				return g_aRegionInfo;
			}
		}

		public static string DefaultCountryCode						{ get { return AcctRegionInfo.DefaultCountryCode; } }
		public static string DefaultCurrencyCode					{ get { return AcctRegionInfo.DefaultCurrencyCode; } }
		public static AcctCurrencyInfo DefaultCurrency				{ get { return RegionInfo.DefaultCurrency; } }
		public static AcctCountryInfo FindCountry(string sCode)		{ return RegionInfo.FindCountry(sCode); }
		public static AcctCurrencyInfo FindCurrency(string sCode)	{ return RegionInfo.FindCurrency(sCode); }
		public static AcctCountryInfo[] GetCountries()				{ return RegionInfo.GetCountries(); }
		public static AcctCurrencyInfo[] GetCurrencies(AcctCurrencyTypes nTypes)	{ return RegionInfo.GetCurrencies(nTypes); }
		public static string GetCurrencySymbol(string sCode)		{ return RegionInfo.GetCurrencySymbol(sCode); }
		public static int GetCurrencyDecimals(string sCode)			{ return RegionInfo.GetCurrencyDecimals(sCode); }

		public static string[] GetCurrencyCodes(AcctCurrencyTypes nTypes)
		{
			List<string> vsCodes = new List<string>();
			foreach (AcctCurrencyInfo aInfo in GetCurrencies(nTypes))
				vsCodes.Add(aInfo.Code);
			return vsCodes.ToArray();
		}

		/// <summary>
		/// The currency of totals the user chose on this device; EUR when none.
		/// </summary>
		public static string CurrencyCodeSetting
		{
			get { return LocalSettings.GetValue(CURRENCYCODEKEY) ?? DefaultCurrencyCode; }
			set { LocalSettings.SetValue(CURRENCYCODEKEY, value); }
		}

		private const string CURRENCYCODEKEY = "ModelRegionInfo_CurrencyCode";
	}
}
