using System;
using Galvira.AppBase;

namespace Galvira.FinModel
{
	public class ViewSettingsChangedEventArgs : EventArgs
	{
		public ViewSettingsChangedEventArgs(string sSetting)
		{
			m_sSetting = sSetting;
		}
		public string Setting	{ get { return m_sSetting; } }
		private string m_sSetting;
	}

	/// <summary>
	/// Display preferences cached in static fields and written through to the app settings on every
	/// real change.
	/// </summary>
	public static class ViewSettings
	{
		#region Events

		public static event ViewSettingsChangedEventHandler Changed;

		#endregion

		#region Static Constructor

		static ViewSettings()
		{
			// Descending by default so newest entries come first.
			bool fSortOrderDescendingDefaultValue = true;	// newest entries first

			g_aSettings = App.Singleton.Settings;
			g_fSortOrderDescending = g_aSettings.GetBoolValue(SETTING_SORTORDERDESCENDING, fSortOrderDescendingDefaultValue);
			g_nMaxSummaryEntries = g_aSettings.GetIntValue(SETTING_MAXSUMMARYENTRIES, DEFAULT_MAXSUMMARYENTRIES);
			// No default passed, so the settings store decides the initial value.
			g_fOldStyleAmounts = g_aSettings.GetBoolValue(SETTING_OLDSTYLEAMOUNTS);
			g_fBalanceChartEnabled = g_aSettings.GetBoolValue(SETTING_BALANCECHARTENABLED);
			g_nAmountFlags = g_aSettings.GetIntValue(SETTING_AMOUNTFLAGS, 0);
		}

		#endregion

		#region Public Constants

		public const string SETTING_SORTORDERDESCENDING = "ViewAcctSortOrderDescending";
		public const string SETTING_MAXSUMMARYENTRIES = "MaxSummaryEntries";
		public const string SETTING_OLDSTYLEAMOUNTS = "AcctsViewOldStyleAmounts";
		public const string SETTING_BALANCECHARTENABLED = "BalanceChartEnabled";
		public const string SETTING_AMOUNTFLAGS = "ViewSettings_AmountFlags";

		#endregion

		#region Public Properties

		public static bool SortOrderDescending
		{
			get												{ return g_fSortOrderDescending; }
			set
			{
				// Setters skip equal values, so Changed fires only on a real change and nothing is
				// rewritten.
				if (value != g_fSortOrderDescending)
				{
					g_fSortOrderDescending = value;
					g_aSettings.SetBoolValue(SETTING_SORTORDERDESCENDING, g_fSortOrderDescending);
					_OnChanged(SETTING_SORTORDERDESCENDING);
				}
			}
		}

		public static int MaxSummaryEntries
		{
			get												{ return g_nMaxSummaryEntries; }
			set
			{
				if (value != g_nMaxSummaryEntries)
				{
					g_nMaxSummaryEntries = value;
					g_aSettings.SetIntValue(SETTING_MAXSUMMARYENTRIES, g_nMaxSummaryEntries);
					_OnChanged(SETTING_MAXSUMMARYENTRIES);
				}
			}
		}

		public static bool OldStyleAmounts
		{
			get												{ return g_fOldStyleAmounts; }
			set
			{
				if (value != g_fOldStyleAmounts)
				{
					g_fOldStyleAmounts = value;
					g_aSettings.SetBoolValue(SETTING_OLDSTYLEAMOUNTS, g_fOldStyleAmounts);
					_OnChanged(SETTING_OLDSTYLEAMOUNTS);
				}
			}
		}

		/// <summary>
		/// The balance chart at the top of a statement or portfolio list.
		/// </summary>
		public static bool BalanceChartEnabled
		{
			get												{ return g_fBalanceChartEnabled; }
			set
			{
				if (value != g_fBalanceChartEnabled)
				{
					g_fBalanceChartEnabled = value;
					g_aSettings.SetBoolValue(SETTING_BALANCECHARTENABLED, g_fBalanceChartEnabled);
					_OnChanged(SETTING_BALANCECHARTENABLED);
				}
			}
		}

		/// <summary>
		/// How amounts are shown, as bits of one setting: the currency in front of the amount, and
		/// minus and plus amounts in the text colour instead of red and green.
		/// </summary>
		public static bool PrefixCurrency				{ get { return _GetAmountFlag(1); } set { _SetAmountFlag(1, value); } }
		public static bool StmtBlackMinusAmount			{ get { return _GetAmountFlag(2); } set { _SetAmountFlag(2, value); } }
		public static bool StmtBlackPlusAmount			{ get { return _GetAmountFlag(4); } set { _SetAmountFlag(4, value); } }

		#endregion

		#region Private Methods

		private static bool _GetAmountFlag(int nFlag)
		{
			return (g_nAmountFlags & nFlag) != 0;
		}

		private static void _SetAmountFlag(int nFlag, bool fSet)
		{
			int nFlags = fSet ? (g_nAmountFlags | nFlag) : (g_nAmountFlags & ~nFlag);
			if (nFlags != g_nAmountFlags)
			{
				g_nAmountFlags = nFlags;
				g_aSettings.SetIntValue(SETTING_AMOUNTFLAGS, g_nAmountFlags);
				_OnChanged(SETTING_AMOUNTFLAGS);
			}
		}

		private static void _OnChanged(string sSetting)
		{
			if (Changed != null)
				Changed(null, new ViewSettingsChangedEventArgs(sSetting));
		}

		#endregion

		#region Private Fields

		private static AppSettings g_aSettings;
		private static bool g_fSortOrderDescending;
		private static int g_nMaxSummaryEntries;
		private static bool g_fOldStyleAmounts;
		private static bool g_fBalanceChartEnabled;
		private static int g_nAmountFlags;

		private const int DEFAULT_MAXSUMMARYENTRIES = 1;

		#endregion
	}
}
