/*
 * Identifies settings and tool menu items; ToolIconName maps them to icon names, ToolMenu builds
 * lists of them, and ToolMenuItem wraps one.
 */
namespace Galvira.BankingForms
{
    #region ToolMenuItemType

    public enum ToolMenuItemType
    {
        /// <summary>
        /// Zero; ToolIconName.GetToolType also returns it for unknown icon names, and callers treat
        /// it as no item.
        /// </summary>
        DIVIDER = 0,

        ADDACCT,
        ADDFINTS,
        ADDEBICS,
        EDITACCTS,
        SETTINGS,
        BANKINGSETTINGS,
        IMPORT,
        EXPORT,
        IMPORTLEDGER,
        EXPORTLEDGER,
        IMPORTCSV,

        // The names MainActivity's menu handler tests for these items.
        NewAccount = ADDACCT,
        NewFintsBank = ADDFINTS,
        NewEbicsBank = ADDEBICS,
        BankAccts = EDITACCTS,
        BankTypes = SETTINGS,
        Contacts = BANKINGSETTINGS,
        ImportMT940 = IMPORT,
        ExportMT940 = EXPORT,
    }

    #endregion // ToolMenuItemType
}
