/*
 * Maps table view preferences to string entries in the application settings, which are taken from
 * App.Singleton.Settings once, when the class is first used. Column layouts are stored under
 * '<view name>_<account types>'. The sort column and sort order of each view are stored under
 * '<view name>_SortColumn' and '<view name>_SortOrder'.
 */
using System;

using Galvira.AppBase;

namespace Galvira.FinModel
{
    //-------------------------------------------------------------------------
    /// <summary>
    /// This is the class where the model objects persists the view
    /// preferences.
    /// </summary>
    //-------------------------------------------------------------------------
    internal static class TableSettings
    {
        static AppSettings g_aSettings;

        //---------------------------------------------------------------------

        static TableSettings()
        {
            g_aSettings = App.Singleton.Settings;
        }

        //---------------------------------------------------------------------
        //
        public static string GetTableSettings(
            ViewID nViewID,
            AcctTypes nAcctTypes)
        {
            string sKey = _MakeLayoutSettingsKey(nViewID, nAcctTypes);
            return g_aSettings.GetValue(sKey);
        }

        public static void SetTableSettings(
            ViewID nViewID,
            AcctTypes nAcctTypes,
            string sSettings)
        {
            string sKey = _MakeLayoutSettingsKey(nViewID, nAcctTypes);
            g_aSettings.SetValue(sKey, sSettings);
        }

        //---------------------------------------------------------------------

        public static string GetTableSortColumn(ViewID nViewID)
        {
            string sKey = ViewName.GetViewName(nViewID) + "_SortColumn";
            return g_aSettings.GetValue(sKey);
        }

        public static void SetTableSortColumn(
            ViewID nViewID,
            string sSortColumn)
        {
            string sKey = ViewName.GetViewName(nViewID) + "_SortColumn";
            g_aSettings.SetValue(sKey, sSortColumn);
        }

        public static TableSortOrder GetTableSortOrder(ViewID nViewID)
        {
            string sKey = ViewName.GetViewName(nViewID) + "_SortOrder";
            string sSortOrder = g_aSettings.GetValue(sKey);

            // A missing value, or any text other than the two names, reads back as
            // TableSortOrder.None.
            if (sSortOrder != null)
            {
                switch (sSortOrder)
                {
                    case "Ascending": return TableSortOrder.Ascending;
                    case "Descending": return TableSortOrder.Descending;
                }
            }

            return TableSortOrder.None;
        }

        public static void SetTableSortOrder(
            ViewID nViewID,
            TableSortOrder nSortOrder)
        {
            string sKey = ViewName.GetViewName(nViewID) + "_SortOrder";

            // None, and any value other than Ascending or Descending, is passed to SetValue as
            // null.
            string sSortOrder = null;
            switch (nSortOrder)
            {
                case TableSortOrder.Ascending: sSortOrder = "Ascending"; break;
                case TableSortOrder.Descending: sSortOrder = "Descending"; break;
            }

            g_aSettings.SetValue(sKey, sSortOrder);
        }

        //---------------------------------------------------------------------
        // Helper methods

        private static string _MakeLayoutSettingsKey(
            ViewID nViewID,
            AcctTypes nAcctTypes)
        {
            string sViewName = ViewName.GetViewName(nViewID);
            string sAcctTypes = _AcctTypeToString(nAcctTypes);

            // Example: for a view named V with a single account type, the key is 'V_' plus that
            // type's name; with two or more types it is 'V_All'.
            string sKey = sViewName + "_" + sAcctTypes;

            return sKey;
        }

        private static string _AcctTypeToString(AcctTypes nAcctType)
        {
            string s;
            int nbits = 0;
            // Counts the set bits among the seven lowest flag values, 1 through 64; higher bits
            // are not counted.
            for (int i = 1; i < 0x80; i<<=1)
            {
                if (((int)nAcctType & i) != 0) nbits++;
            }

            switch (nbits)
            {
                case 0: s = String.Empty; break;  // Error
                // With exactly one flag set, the type's own name is used; a null name becomes
                // empty, giving a key that ends in '_'.
                case 1: s = AcctType.AcctTypeToString(nAcctType) ?? String.Empty; break;
                // Every combination of two or more flags maps to the same 'All' key, so such
                // layouts share one stored entry.
                default:  s = "All"; break;
            }

            return s;
        }
    }
}
