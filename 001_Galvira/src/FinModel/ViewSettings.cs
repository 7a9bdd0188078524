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
		}

		#endregion

		#region Public Constants

		public const string SETTING_SORTORDERDESCENDING = "ViewAcctSortOrderDescending";
		public const string SETTING_MAXSUMMARYENTRIES = "MaxSummaryEntries";
		public const string SETTING_OLDSTYLEAMOUNTS = "AcctsViewOldStyleAmounts";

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

		#endregion

		#region Private Methods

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

		private const int DEFAULT_MAXSUMMARYENTRIES = 1;

		#endregion
	}
}
