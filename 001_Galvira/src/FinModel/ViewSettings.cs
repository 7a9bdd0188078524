/*
 * Holds app-wide view settings in the app's settings store. Each real change is announced through
 * one static Changed event that carries the setting's key. Three settings are read into static
 * fields when the class is first used and are served from there. The others are read from the
 * store on every get. Every setter writes only when the value differs and then raises Changed, so
 * handlers see one event per actual change.
 */
using System;
using Galvira.AppBase;

namespace Galvira.FinModel
{
	/// <summary>
	/// Carries the key of the changed setting, one of the SETTING_ constants, so a handler can
	/// react only to the settings it shows.
	/// </summary>
	public class ViewSettingsChangedEventArgs : EventArgs
	{
		public ViewSettingsChangedEventArgs(string sSetting)
		{
			m_sSetting = sSetting;
		}
		public string Setting	{ get { return m_sSetting; } }
		private string m_sSetting;
	}

	public static class ViewSettings
	{
		#region Events

		public static event ViewSettingsChangedEventHandler Changed;

		#endregion

		#region Static Constructor

		static ViewSettings()
		{
			bool fSortOrderDescendingDefaultValue = true;	// newest entries first

			// This runs on the first use of the class, so App.Singleton and its settings must
			// exist by then. The cached fields are not read from the store again afterwards; only
			// the setters below change them.
			g_aSettings = App.Singleton.Settings;
			g_fSortOrderDescending = g_aSettings.GetBoolValue(SETTING_SORTORDERDESCENDING, fSortOrderDescendingDefaultValue);
			// With no stored value, the summary shows one entry.
			g_nMaxSummaryEntries = g_aSettings.GetIntValue(SETTING_MAXSUMMARYENTRIES, DEFAULT_MAXSUMMARYENTRIES);
			g_fOldStyleAmounts = g_aSettings.GetBoolValue(SETTING_OLDSTYLEAMOUNTS);
		}

		#endregion

		#region Public Constants

		public const string SETTING_SORTORDERDESCENDING = "ViewAcctSortOrderDescending";
		public const string SETTING_MAXSUMMARYENTRIES = "MaxSummaryEntries";
		public const string SETTING_OLDSTYLEAMOUNTS = "AcctsViewOldStyleAmounts";
		public const string SETTING_NOTIFYADVANCEDAYS = "NotifyAdvanceDays";
		public const string SETTING_TOOLBARHIDDENVIEWS = "ToolbarHiddenViews";
		public const string SETTING_TOOLBARHIDDENTOOLS = "ToolbarHiddenTools";
		public const string SETTING_TOOLBARHIDDENEXTRAS = "ToolbarHiddenExtras";
		public const string SETTING_BALANCECHARTENABLED = "BalanceChartEnabled";
		public const string SETTING_SHOWCATEGORIES = "ShowCategories";
		public const string SETTING_AMOUNTFORMAT = "ViewSettings_AmountFormat";
		public const string SETTING_AMOUNTFLAGS = "ViewSettings_AmountFlags";

		#endregion

		#region Public Properties

		public static bool SortOrderDescending
		{
			get												{ return g_fSortOrderDescending; }
			set
			{
				// The field, the store and the event are updated together, and only on a change.
				// Setting the current value writes nothing and raises no event.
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
		/// The settings store the views keep their settings in.
		/// </summary>
		internal static AppSettings Settings
		{
			get												{ return g_aSettings; }
		}

		/// <summary>
		/// How many days ahead the notifications of due payments and standing orders look.
		/// </summary>
		public static int NotifyAdvanceDays
		{
			get												{ return g_aSettings.GetIntValue(SETTING_NOTIFYADVANCEDAYS, DEFAULT_NOTIFYADVANCEDAYS); }
			// The values are compared as strings: setting 3 while the stored or default value is 3
			// compares "3" with "3" and does nothing.
			set												{ _SetValue(SETTING_NOTIFYADVANCEDAYS, value.ToString(), NotifyAdvanceDays.ToString()); }
		}

		/// <summary>
		/// The views, tools and extras the toolbar leaves out (names parted by ';'); null lets the
		/// defaults apply.
		/// </summary>
		public static string ToolbarHiddenViews
		{
			get												{ return g_aSettings.GetValue(SETTING_TOOLBARHIDDENVIEWS); }
			set												{ _SetValue(SETTING_TOOLBARHIDDENVIEWS, value, ToolbarHiddenViews); }
		}

		public static string ToolbarHiddenTools
		{
			get												{ return g_aSettings.GetValue(SETTING_TOOLBARHIDDENTOOLS); }
			set												{ _SetValue(SETTING_TOOLBARHIDDENTOOLS, value, ToolbarHiddenTools); }
		}

		public static string ToolbarHiddenExtras
		{
			get												{ return g_aSettings.GetValue(SETTING_TOOLBARHIDDENEXTRAS); }
			set												{ _SetValue(SETTING_TOOLBARHIDDENEXTRAS, value, ToolbarHiddenExtras); }
		}

		public static bool BalanceChartEnabled
		{
			get												{ return g_aSettings.GetBoolValue(SETTING_BALANCECHARTENABLED, true); }
			// bool.ToString gives "True" or "False", and that string is what gets written to the
			// store.
			set												{ _SetValue(SETTING_BALANCECHARTENABLED, value.ToString(), BalanceChartEnabled.ToString()); }
		}

		public static bool ShowCategories
		{
			get												{ return g_aSettings.GetBoolValue(SETTING_SHOWCATEGORIES, true); }
			set												{ _SetValue(SETTING_SHOWCATEGORIES, value.ToString(), ShowCategories.ToString()); }
		}

		/// <summary>
		/// How amounts are written; the flags hold the currency's place and the colours.
		/// </summary>
		public static ModelAmountFormat AmountFormat
		{
			// Stored as the enum's integer value; with no stored value, the Default member
			// applies.
			get												{ return (ModelAmountFormat)g_aSettings.GetIntValue(SETTING_AMOUNTFORMAT, (int)ModelAmountFormat.Default); }
			set												{ _SetValue(SETTING_AMOUNTFORMAT, ((int)value).ToString(), ((int)AmountFormat).ToString()); }
		}

		public static ModelAmountFlags AmountFlags
		{
			// BalanceDecimals is OldStyleAmounts and is kept there; the bit stored with the other
			// flags is not read.
			get												{ return ((ModelAmountFlags)g_aSettings.GetIntValue(SETTING_AMOUNTFLAGS, (int)ModelAmountFlags.None) & ~ModelAmountFlags.BalanceDecimals) | (OldStyleAmounts ? ModelAmountFlags.BalanceDecimals : ModelAmountFlags.None); }
			set
			{
				// The old value must be read before OldStyleAmounts changes, because the getter
				// folds that flag back in. For example, turning on only BalanceDecimals from 0
				// would otherwise read the new value as the old one and skip both the write and
				// its event. As a result, one set can raise two events: first for the old-style
				// setting, then for the flags.
				string sOldValue = ((int)AmountFlags).ToString();
				OldStyleAmounts = (value & ModelAmountFlags.BalanceDecimals) != 0;
				_SetValue(SETTING_AMOUNTFLAGS, ((int)value).ToString(), sOldValue);
			}
		}

		/// <summary>
		/// Each of these reads through AmountFlags, so every call goes to the store.
		/// </summary>
		public static bool PrefixCurrency					{ get { return (AmountFlags & ModelAmountFlags.PrefixCurrency) != 0; } }
		public static bool UseCurrencyCode					{ get { return (AmountFlags & ModelAmountFlags.UseCurrencyCode) != 0; } }
		public static bool StmtBlackMinusAmount				{ get { return (AmountFlags & ModelAmountFlags.BlackMinusAmounts) != 0; } }
		public static bool StmtBlackPlusAmount				{ get { return (AmountFlags & ModelAmountFlags.BlackPlusAmounts) != 0; } }

		#endregion

		#region Private Methods

		private static void _SetValue(string sSetting, string sValue, string sOldValue)
		{
			// The string forms are compared by value, so a null value is written only when the old
			// value wasn't null.
			if (sValue != sOldValue)
			{
				g_aSettings.SetValue(sSetting, sValue);
				_OnChanged(sSetting);
			}
		}

		private static void _OnChanged(string sSetting)
		{
			// The sender is null because the class is static. Handlers run synchronously on the
			// thread that changed the setting.
			if (Changed != null)
				Changed(null, new ViewSettingsChangedEventArgs(sSetting));
		}

		#endregion

		#region Private Fields

		private static AppSettings g_aSettings;
		private static bool g_fSortOrderDescending;
		private static int g_nMaxSummaryEntries;
		private static bool g_fOldStyleAmounts;

		/// <summary>
		/// These defaults apply when the store has no value for the matching setting.
		/// </summary>
		private const int DEFAULT_MAXSUMMARYENTRIES = 1;
		private const int DEFAULT_NOTIFYADVANCEDAYS = 3;

		#endregion
	}
}
