/*
 * Decides which views, payment tools and extra tool items the toolbar offers, and stores which
 * ones the user hides. Each toolbar getter builds candidates in a fixed order from ModelOEM
 * options, plus Payments abilities for tools, then drops those named in a hidden list;
 * fIncludeHidden returns all candidates. Hidden lists live in ViewSettings as ';'-joined strings:
 * null or empty falls back to an OEM or built-in default, while an empty array is stored as "NONE"
 * to avoid that fallback. ToolIconName converts extra item types to and from stored names,
 * ToolMenu supplies candidate items, and ToolMenuItem holds each item's text and icon.
 */
using System;
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    #region ToolbarSettings

    /// <summary>
    /// Static helpers with no state of their own; all persistence goes through ViewSettings
    /// properties.
    /// </summary>
    static public class ToolbarSettings
    {
        #region Views

        /// <summary>
        /// The order of the __AddView calls below is the order of the returned array.
        /// </summary>
        static public ViewID[] GetToolbarViews(bool fIncludeHidden = false)
        {
            List<ViewID> vViewIDs = new List<ViewID>();

            // With fIncludeHidden an empty list lets every OEM-enabled view pass the filter;
            // otherwise the stored or default hidden names apply.
            string[] vsHiddenViews = (fIncludeHidden) ? new string[] { } : GetHiddenViewNames();
            // Local function capturing vsHiddenViews and vViewIDs: it adds the view only if its
            // ViewName string is not among the hidden names, and Array.IndexOf compares those
            // strings case-sensitively.
            void __AddView(ViewID nViewID)
            {
                if (Array.IndexOf(vsHiddenViews, ViewName.GetViewName(nViewID)) < 0)
                {
                    vViewIDs.Add(nViewID);
                }
            }

            // The monitor view takes the place of the transactions view, so exactly one of the two
            // is a candidate.
            if (ModelOEM.HasOEMOption("VIEWMONITOR"))
            {
                __AddView(ViewID.ToolMonitor);
            }
            else
            {
                __AddView(ViewID.ToolTransactions);
            }

            if (ModelOEM.HasOEMOption("ATMSEARCH"))
            {
                __AddView(ViewID.ToolATMSearch);
            }

            // One OEM switch gates both the Datev and the categories view.
            if (!ModelOEM.NoCategories)
            {
                __AddView(ViewID.ToolDatev);
                __AddView(ViewID.ToolCategories);
            }

            if (!ModelOEM.NoPayees)
            {
                __AddView(ViewID.ToolPayees);
            }

            if (!ModelOEM.NoPayers)
            {
                __AddView(ViewID.ToolPayers);
            }

            if (!ModelOEM.NoMandates)
            {
                __AddView(ViewID.ToolMandates);
            }

            if (!ModelOEM.NoInvoices)
            {
                __AddView(ViewID.ToolInvoices);
            }

            // Accounts and portfolio are candidates only with PayCheck, the reverse of
            // GetMainToolItems, where PayCheck removes import and export.
            if (ModelOEM.PayCheck)
            {
                __AddView(ViewID.ToolAccounts);
                __AddView(ViewID.ToolPortfolio);
            }

            // News has no OEM gate; only the hidden list can remove it.
            __AddView(ViewID.ToolNews);

            if (!ModelOEM.NoOrders)
            {
                __AddView(ViewID.ToolOrders);
            }

            return vViewIDs.ToArray();
        }

        /// <summary>
        /// The user setting wins; when it is null or empty the OEM default is used, and if both are
        /// empty nothing is hidden. Example: "A;B" yields {"A","B"}, and a stored "NONE" yields
        /// {"NONE"}, which keeps the OEM default from applying.
        /// </summary>
        static public string[] GetHiddenViewNames()
        {
            string sHidden = ViewSettings.ToolbarHiddenViews;
            if (String.IsNullOrEmpty(sHidden))
            {
                sHidden = ModelOEM.DefaultToolbarHiddenViews;
            }
            // Split keeps empty entries, so "A;;B" gives three names, one of them empty.
            return (String.IsNullOrEmpty(sHidden)) ? (new string[] { }) : sHidden.Split(';');
        }

        /// <summary>
        /// Null passes null to the setting, so the getter falls back to the OEM default. An empty
        /// array stores "NONE", so it does not fall back. Otherwise names are joined with ';', so a
        /// name containing ';' reads back as two.
        /// </summary>
        static public void SetHiddenViewNames(string[] vsViewNames)
        {
            if (vsViewNames == null)
            {
                ViewSettings.ToolbarHiddenViews = null;
                return;
            }
            if (vsViewNames.Length == 0)
            {
                ViewSettings.ToolbarHiddenViews = "NONE";
                return;
            }
            string sAllHiddenViews = String.Join(";", vsViewNames);
            ViewSettings.ToolbarHiddenViews = sAllHiddenViews;
        }

        #endregion // Views

        #region Tools

        /// <summary>
        /// Same fallback and splitting as GetHiddenViewNames, but using the tool setting and the
        /// OEM tool default; entries are matched against PaymtMenuItemTypeConverter item names.
        /// </summary>
        static public string[] GetHiddenToolNames()
        {
            string sHidden = ViewSettings.ToolbarHiddenTools;
            if (String.IsNullOrEmpty(sHidden))
            {
                sHidden = ModelOEM.DefaultToolbarHiddenTools;
            }
            return (String.IsNullOrEmpty(sHidden)) ? (new string[] { }) : sHidden.Split(';');
        }

        /// <summary>
        /// Mirrors SetHiddenViewNames: null resets to the OEM default, empty stores "NONE", and
        /// anything else is stored ';'-joined.
        /// </summary>
        static public void SetHiddenToolNames(string[] vsToolNames)
        {
            if (vsToolNames == null)
            {
                ViewSettings.ToolbarHiddenTools = null;
                return;
            }
            if (vsToolNames.Length == 0)
            {
                ViewSettings.ToolbarHiddenTools = "NONE";
                return;
            }
            string sAllHiddenTools = String.Join(";", vsToolNames);
            ViewSettings.ToolbarHiddenTools = sAllHiddenTools;
        }

        /// <summary>
        /// Builds payment tools in the order of ModelOEM.RemittTools. It skips QR and photo tools
        /// that aPayments cannot grab, and any tool whose item name is hidden. aPayments is only
        /// read for those two tool kinds.
        /// </summary>
        static public PaymtMenuItemType[] GetToolbarTools(Payments aPayments, bool fIncludeHidden = false)
        {
            List<PaymtMenuItemType> vPaymtMenuItemTypes = new List<PaymtMenuItemType>();

            string[] vsHiddenTools = (fIncludeHidden) ? (new string[] { }) : GetHiddenToolNames();
            // Set when a divider is requested after at least one item. The divider is written only
            // once a later item follows, so leading and trailing dividers are dropped and
            // consecutive ones collapse to one.
            bool fNeedDivider = false;
            void __AddTool(PaymtMenuItemType nPaymtMenuItemType)
            {
                // The hidden check runs first, so a hidden divider is ignored entirely.
                if (Array.IndexOf(vsHiddenTools, PaymtMenuItemTypeConverter.GetItemName(nPaymtMenuItemType)) < 0)
                {
                    if (nPaymtMenuItemType == PaymtMenuItemType.DIVIDER)
                    {
                        if (vPaymtMenuItemTypes.Count > 0)
                        {
                            fNeedDivider = true;
                        }
                    }
                    else 
                    {
                        if (fNeedDivider)
                        {
                            vPaymtMenuItemTypes.Add(PaymtMenuItemType.DIVIDER);
                            fNeedDivider = false;
                        }
                        vPaymtMenuItemTypes.Add(nPaymtMenuItemType);
                    }
                }
            }

            RemittTool[] vnRemittTools = ModelOEM.RemittTools;
            foreach (RemittTool nTool in vnRemittTools)
            {
                // A continue inside the switch moves to the next tool without adding it; tools no
                // case matches are always passed on.
                switch (nTool)
                {
                    case RemittTool.QR:
                        if (!aPayments.CanGrabQR) continue;
                        break;
                    case RemittTool.Photo:
                        if (!aPayments.CanGrabPhoto) continue;
                        break;
                }
                // Maps the tool into the remittance range: REMITTBASE, 100, plus the tool's
                // integer value, so value 4 gives 104.
                __AddTool((PaymtMenuItemType) ((int) PaymtMenuItemType.REMITTBASE + (int) nTool));
            }

            return vPaymtMenuItemTypes.ToArray();
        }

        /// <summary>
        /// Reads hidden extra types from their stored icon names; with no stored value, import and
        /// export are hidden. Any name GetToolType does not know, "NONE" included, maps to DIVIDER
        /// and is dropped, so a stored "NONE" yields an empty array.
        /// </summary>
        static public ToolMenuItemType[] GetHiddenToolbarExtras()
        {
            string sHiddenExtras = ViewSettings.ToolbarHiddenExtras;
            if (String.IsNullOrEmpty(sHiddenExtras))
            {
                sHiddenExtras = ToolIconName.ICONNAME_IMPORT + ";" + ToolIconName.ICONNAME_EXPORT;
            }

            List<ToolMenuItemType> vHiddenExtras = new List<ToolMenuItemType>();
            if (!String.IsNullOrEmpty(sHiddenExtras))
            {
                string[] vsHiddenExtras = sHiddenExtras.Split(';');
                foreach (string sIconName in vsHiddenExtras)
                {
                    ToolMenuItemType nToolMenuItemType = ToolIconName.GetToolType(sIconName);
                    if (nToolMenuItemType != ToolMenuItemType.DIVIDER)
                    {
                        vHiddenExtras.Add(nToolMenuItemType);
                    }
                }
            }

            return vHiddenExtras.ToArray();
        }

        /// <summary>
        /// Stores types as ';'-joined icon names; null resets to the import/export default, and
        /// empty stores "NONE". Only the five import and export types are restored by
        /// GetHiddenToolbarExtras; others are written under their icon names but read back as
        /// DIVIDER.
        /// </summary>
        static public void SetHiddenToolbarExtras(ToolMenuItemType[] vnHiddenExtras)
        {
            if (vnHiddenExtras == null)
            {
                ViewSettings.ToolbarHiddenExtras = null;
                return;
            }
            if (vnHiddenExtras.Length == 0)
            {
                ViewSettings.ToolbarHiddenExtras = "NONE";
                return;
            }

            string[] vsHiddenExtraNames = new string[vnHiddenExtras.Length];
            for (int n = 0; n < vnHiddenExtras.Length; n++)
            {
                vsHiddenExtraNames[n] = ToolIconName.GetIconName(vnHiddenExtras[n]);
            }
            string sHiddenExtras = String.Join(";", vsHiddenExtraNames);
            ViewSettings.ToolbarHiddenExtras = sHiddenExtras;
        }

        /// <summary>
        /// Returns GetMainToolItems minus the hidden extra types, keeping that method's order; with
        /// fIncludeHidden nothing is removed.
        /// </summary>
        static public ToolMenuItem[] GetToolbarExtras(bool fIncludeHidden = false)
        {
            List<ToolMenuItem> vToolbarExtras = new List<ToolMenuItem>();

            ToolMenuItemType[] vHiddenExtras = (fIncludeHidden) ? (new ToolMenuItemType[] { }) : GetHiddenToolbarExtras();

            ToolMenuItem[] vAllExtras = ToolMenu.GetMainToolItems();
            foreach (ToolMenuItem aExtra in vAllExtras)
            {
                // Matches by enum value against the types read from settings.
                if (Array.IndexOf(vHiddenExtras, aExtra.ItemType) < 0)
                {
                    vToolbarExtras.Add(aExtra);
                }
            }

            return vToolbarExtras.ToArray();
        }

        #endregion // Tools
    }

    #endregion // ToolbarSettings

    #region ToolIconName

    /// <summary>
    /// Two-way mapping between tool menu types and the icon names that are also stored as
    /// hidden-extra entries.
    /// </summary>
    static public class ToolIconName
    {
        public const string ICONNAME_ADD = "ToolAdd";
        public const string ICONNAME_BANKINGSETTINGS = "ToolBankingSettings";
        public const string ICONNAME_EDIT = "ToolEdit";
        public const string ICONNAME_EXPORT = "ToolExport";
        public const string ICONNAME_EXPORTLEDGER = "ToolExportLedger";
        public const string ICONNAME_MAGIC = "ToolMagic";
        public const string ICONNAME_IMPORT = "ToolImport";
        public const string ICONNAME_IMPORTCSV = "ToolImportCSV";
        public const string ICONNAME_IMPORTLEDGER = "ToolImportLedger";
        public const string ICONNAME_SEND = "ToolSend";
        public const string ICONNAME_SETTINGS = "ToolSettings";

        /// <summary>
        /// Several types share one name: ADDACCT, ADDFINTS and ADDEBICS all give ToolAdd, so those
        /// cannot be mapped back. DIVIDER and any type not listed give null.
        /// </summary>
        static public string GetIconName(ToolMenuItemType nToolMenuItemType)
        {
            switch (nToolMenuItemType)
            {
                case ToolMenuItemType.ADDACCT:
                case ToolMenuItemType.ADDFINTS:
                case ToolMenuItemType.ADDEBICS:
                    return (ICONNAME_ADD);
                case ToolMenuItemType.EDITACCTS:
                    return (ICONNAME_EDIT);
                case ToolMenuItemType.SETTINGS:
                    return (ICONNAME_SETTINGS);
                case ToolMenuItemType.BANKINGSETTINGS:
                    return (ICONNAME_BANKINGSETTINGS);
                case ToolMenuItemType.IMPORT:
                    return (ICONNAME_IMPORT);
                case ToolMenuItemType.EXPORT:
                    return (ICONNAME_EXPORT);
                case ToolMenuItemType.IMPORTCSV:
                    return (ICONNAME_IMPORTCSV);
                case ToolMenuItemType.IMPORTLEDGER:
                    return (ICONNAME_IMPORTLEDGER);
                case ToolMenuItemType.EXPORTLEDGER:
                    return (ICONNAME_EXPORTLEDGER);
            }
            return (null);
        }

        /// <summary>
        /// Reverse mapping for the five import and export names only; any other string, null
        /// included, returns DIVIDER as the no-match value.
        /// </summary>
        static public ToolMenuItemType GetToolType(string sIconName)
        {
            switch (sIconName)
            {
                case ICONNAME_IMPORT:
                    return (ToolMenuItemType.IMPORT);
                case ICONNAME_EXPORT:
                    return (ToolMenuItemType.EXPORT);
                case ICONNAME_IMPORTLEDGER:
                    return (ToolMenuItemType.IMPORTLEDGER);
                case ICONNAME_EXPORTLEDGER:
                    return (ToolMenuItemType.EXPORTLEDGER);
                case ICONNAME_IMPORTCSV:
                    return (ToolMenuItemType.IMPORTCSV);
            }
            return (ToolMenuItemType.DIVIDER);
        }
    }

    #endregion // ToolIconName

    #region ToolMenu

    /// <summary>
    /// Builds candidate item lists for the settings menu and the toolbar extras from ModelOEM and
    /// platform values.
    /// </summary>
    static public class ToolMenu
    {
        /// <summary>
        /// Fixed order: the add entries come first, then edit accounts, settings and banking
        /// settings, which are always present.
        /// </summary>
        static public ToolMenuItem[] GetMainSettingsItems()
        {
            List<ToolMenuItem> vToolMenuItems = new List<ToolMenuItem>();

            // Each add entry is gated by its own bit group of NewAcctBankingMethods (0x0007,
            // 0x00F0, 0x0700); FinTS and EBICS also need their No… switch unset. Example: 0x0011
            // enables ADDACCT and, without NoFinTS, ADDFINTS, but not ADDEBICS.
            if (((int)ModelOEM.NewAcctBankingMethods & 0x0007) != 0)
            {
                vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.ADDACCT));
            }
            if ((!ModelOEM.NoFinTS)
                && (((int)ModelOEM.NewAcctBankingMethods & 0x00F0) != 0))
            {
                vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.ADDFINTS));
            }
            if ((!ModelOEM.NoEBICS)
                && (((int)ModelOEM.NewAcctBankingMethods & 0x0700) != 0))
            {
                vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.ADDEBICS));
            }

            vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.EDITACCTS));
            vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.SETTINGS));
            vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.BANKINGSETTINGS));

            return (vToolMenuItems.ToArray());
        }

        /// <summary>
        /// Candidates for GetToolbarExtras, in the order import, export, CSV import, ledger import,
        /// ledger export.
        /// </summary>
        static public ToolMenuItem[] GetMainToolItems()
        {
            List<ToolMenuItem> vToolMenuItems = new List<ToolMenuItem>();

            if (!ModelOEM.PayCheck)
            {
                vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.IMPORT));
                vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.EXPORT));
            }
            // True when either of the two lowest bits of the platform value is set; this gates CSV
            // import and, together with Business, both ledger items.
            AppPlatform nPlat = App.Singleton.Platform;
            bool fHaveLocalFS = (((int)nPlat & 0x0003) != 0);
            if (fHaveLocalFS)
            {
                vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.IMPORTCSV));
            }
            if (ModelOEM.Business && fHaveLocalFS)
            {
                vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.IMPORTLEDGER));
                vToolMenuItems.Add(new ToolMenuItem(ToolMenuItemType.EXPORTLEDGER));
            }

            return (vToolMenuItems.ToArray());
        }
    }

    #endregion // ToolMenu

    #region ToolMenuItem

    /// <summary>
    /// Description of a menu item for settings (tools).
    /// </summary>
    public class ToolMenuItem : IBaseMenuItem
    {
        #region Members

        /// <summary>
        /// Set once in the constructor and never changed afterwards.
        /// </summary>
        private ToolMenuItemType  m_nType;
        private string            m_sName;
        private string            m_sDescription;
        private string            m_sIconName;

        #endregion // Members

        #region Construction

        /// <summary>
        /// The icon comes from ToolIconName, and the name and description from Txt.Get with a key
        /// pair per type. Types the switch does not list, such as DIVIDER, keep a null name and
        /// description.
        /// </summary>
        public ToolMenuItem(ToolMenuItemType nType)
        {
            m_nType = nType;
            m_sIconName = ToolIconName.GetIconName(nType);

            switch (nType)
            {
                case ToolMenuItemType.ADDACCT:
                    m_sName = Txt.Get("ToolMenuItem_AddAcct");
                    m_sDescription = Txt.Get("ToolMenuItem_AddAcctDescription");
                    break;
                case ToolMenuItemType.ADDFINTS:
                    m_sName = Txt.Get("ToolMenuItem_AddFinTS");
                    m_sDescription = Txt.Get("ToolMenuItem_AddFinTSDescription");
                    break;
                case ToolMenuItemType.ADDEBICS:
                    m_sName = Txt.Get("ToolMenuItem_AddEBICS");
                    m_sDescription = Txt.Get("ToolMenuItem_AddEBICSDescription");
                    break;
                case ToolMenuItemType.EDITACCTS:
                    m_sName = Txt.Get("ToolMenuItem_EditAccts");
                    m_sDescription = Txt.Get("ToolMenuItem_EditAcctsDescription");
                    break;
                case ToolMenuItemType.SETTINGS:
                    m_sName = Txt.Get("ToolMenuItem_Settings");
                    m_sDescription = Txt.Get("ToolMenuItem_SettingsDescription");
                    break;
                case ToolMenuItemType.BANKINGSETTINGS:
                    m_sName = Txt.Get("ToolMenuItem_BankingSettings");
                    m_sDescription = Txt.Get("ToolMenuItem_BankingSettingsDescription");
                    break;
                case ToolMenuItemType.IMPORT:
                    m_sName = Txt.Get("ToolMenuItem_Import");
                    m_sDescription = Txt.Get("ToolMenuItem_ImportDescription");
                    break;
                case ToolMenuItemType.IMPORTCSV:
                    m_sName = Txt.Get("ToolMenuItem_ImportCSV");
                    m_sDescription = Txt.Get("ToolMenuItem_ImportCSVDescription");
                    break;
                case ToolMenuItemType.EXPORT:
                    m_sName = Txt.Get("ToolMenuItem_Export");
                    m_sDescription = Txt.Get("ToolMenuItem_ExportDescription");
                    break;
                case ToolMenuItemType.IMPORTLEDGER:
                    m_sName = Txt.Get("ToolMenuItem_ImportLedger");
                    m_sDescription = Txt.Get("ToolMenuItem_ImportLedgerDescription");
                    break;
                case ToolMenuItemType.EXPORTLEDGER:
                    m_sName = Txt.Get("ToolMenuItem_ExportLedger");
                    m_sDescription = Txt.Get("ToolMenuItem_ExportLedgerDescription");
                    break;
            }
        }

        #endregion // Construction

        #region Properties

        public ToolMenuItemType ItemType => m_nType;

        public string Name => m_sName;
        public string Description => m_sDescription;
        public string IconName => m_sIconName;
        /// <summary>
        /// Every tool item reports the NUL character.
        /// </summary>
        public char KeyChar => '\0';

        #endregion // Properties
    }

    #endregion // ToolMenuItem
}
