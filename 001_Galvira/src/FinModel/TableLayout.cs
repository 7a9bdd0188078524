/*
 * Keeps the per-view column layout of a table (visibility, width and order) and stores it as one
 * string in the application settings through TableSettings. The constructor builds one TableColumn
 * per TableColumnInfo of the view. Load then reads the stored string, applies each '|'-separated
 * entry to the column with the matching tag, reorders and renumbers the columns, and writes the
 * normalized string back. After loading, each change is saved at once, unless it is wrapped in
 * BeginUpdate/EndUpdate; the save then waits for the outermost EndUpdate. The same column order
 * drives report printing and the CSV export of a set of model objects.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Galvira.Printing;
using Galvira.Csv;

namespace Galvira.FinModel
{
    //=========================================================================
    /// <summary>
    /// The TableLayout manages the TableColumn layout settings (visibility,
    /// width and display index) for a given view (ViewID) and account types
    /// (AcctTypes).
    /// 
    /// The layout settings are saved in the application settings (persisted
    /// storage).
    /// </summary>
    //=========================================================================
    public sealed class TableLayout : IEnumerable<TableColumn>
    {
        /// <summary>
        /// Separates the per-column entries in the stored layout string; ToString joins the entries
        /// with it and InternalLoad splits on it, so the two must agree.
        /// </summary>
        private const char SEPARATOR = '|';

        private List<TableColumn> m_vColumns;  // Contains all columns (possibly hidden)
        private ViewID m_nViewID;
        private AcctTypes m_nAcctTypes;
        /// <summary>
        /// Nesting depth of BeginUpdate calls; InternalSave writes nothing while it is above zero.
        /// </summary>
        private int m_nUpdateCount;
        /// <summary>
        /// Set only by InternalLoad, so a layout created with the constructor alone never writes to
        /// the settings.
        /// </summary>
        private bool m_fAutoSave;

        //---------------------------------------------------------------------
        // Constructor
        //
        public TableLayout(
            ViewID nViewID,
            AcctTypes nAcctTypes)
        {
            m_nViewID = nViewID;
            // None is treated as All, so the columns and the settings key never get an empty
            // account-type set.
            m_nAcctTypes = nAcctTypes == AcctTypes.None ? AcctTypes.All : nAcctTypes;
            m_vColumns = new List<TableColumn>();

            // With no table info for the view, the layout stays empty and every lookup finds
            // nothing.
            TableInfo tableinfo = TableInfos.GetTableInfo(m_nViewID);

            if (tableinfo != null)
            {
                int nDisplayIndex = 0;

                foreach (TableColumnInfo info in tableinfo)
                {
                    // Initial display indexes follow the order of the table info: 0, 1, 2 and so
                    // on. Each column gets this layout so it can reach back into it.
                    TableColumn tc = new TableColumn(this, info, m_nAcctTypes, nDisplayIndex++);
                    m_vColumns.Add(tc);
                }
            }
        }

        //---------------------------------------------------------------------

        public static TableLayout Load(
            ViewID nViewID,
            AcctTypes nAcctTypes)
        {
            // InternalLoad must run after construction, because it needs the full column list to
            // match stored tags against, and it is what turns on automatic saving.
            TableLayout tablelayout = new TableLayout(nViewID, nAcctTypes);
            tablelayout.InternalLoad();
            return tablelayout;
        }

        //---------------------------------------------------------------------

        public void BeginUpdate() { m_nUpdateCount++; }
        /// <summary>
        /// Only the call that brings the counter back to zero saves, so nested Begin/End pairs
        /// produce a single write.
        /// </summary>
        public void EndUpdate()
        {
            if (--m_nUpdateCount == 0)
            {
                InternalSave();
            }
        }
        //---------------------------------------------------------------------

        public ViewID ViewID { get { return m_nViewID; } }
        public AcctTypes AcctTypes { get { return m_nAcctTypes; } }

        /// <summary>
        /// Returns the first column whose tag equals sTag exactly, or null when none does.
        /// </summary>
        public TableColumn FindColumn(string sTag)
        {
            return m_vColumns.Find(tc => tc.Tag == sTag);
        }

        /// <summary>
        /// Indexes the list in its current order, hidden columns included; after loading or moving,
        /// index n is the column with DisplayIndex n.
        /// </summary>
        public TableColumn this[int nIndex]
        {
            get { return m_vColumns[nIndex]; }
        }

        /// <summary>
        /// Yields lazily in layout order and skips hidden columns.
        /// </summary>
        public IEnumerable<TableColumn> EnumerateVisibleColumns()
        {
            foreach (TableColumn tc in m_vColumns)
            {
                if (tc.Visible)
                {
                    yield return tc;
                }
            }
        }

        //---------------------------------------------------------------------

        internal void InternalLoad()
        {
            string sLayout = TableSettings.GetTableSettings(m_nViewID, m_nAcctTypes);
            m_fAutoSave = true;  // save with each modification

            // A missing or empty setting leaves the constructor's default layout in place and
            // writes nothing.
            if (!String.IsNullOrEmpty(sLayout))
            {
                // Entries that are empty, have no tag, or name a tag this view does not have are
                // skipped; columns without an entry keep their defaults.
                string[] vStrings = sLayout.Split(TableLayout.SEPARATOR);

                //-------------------------------------------------------------
                // Init Columns from initstrings:
                //
                for (int i = 0; i < vStrings.Length; i++)
                {
                    string sInitString = vStrings[i];

                    if (!String.IsNullOrEmpty(sInitString))
                    {
                        string sColumnTag = TableColumn.GetInitStringTag(sInitString);

                        if (!String.IsNullOrEmpty(sColumnTag))
                        {
                            TableColumn tc = FindColumn(sColumnTag);

                            if (tc != null)
                            {
                                // Passes the entry's position i in the stored string along with
                                // its text.
                                tc.LoadInitString(sInitString, i);
                            }
                        }
                    }
                }

                //-------------------------------------------------------------
                // Sort columns according to .DisplayIndex!
                //
                m_vColumns.Sort((tc1, tc2) => tc1.DisplayIndex - tc2.DisplayIndex);

                //-------------------------------------------------------------
                // Fixup, in case some DisplayIndex's weren't set or were
                // duplicated. Update the DisplayIndex's:
                //
                for (int c = 0; c < m_vColumns.Count; c++)
                {
                    TableColumn tc = m_vColumns[c];
                    tc.SetDisplayIndex(c);
                }
                
                // Writes the normalized layout back, so unknown tags disappear from the setting
                // and the repaired indexes are stored; m_fAutoSave is already set at this point.
                InternalSave();
            }
        }

        internal void InternalSave()
        {
            // Saves only outside an update block and only after InternalLoad; otherwise the change
            // stays in memory until the next save that qualifies.
            if ((m_nUpdateCount == 0) && (m_fAutoSave))
            {
                string sLayout = this.ToString();
                TableSettings.SetTableSettings(m_nViewID, m_nAcctTypes, sLayout);
            }
        }

        /// <summary>
        /// nDisplayIndex is the target position after tc has been taken out. Example: with
        /// [A,B,C,D], moving A to 2 gives [B,C,D] and then [B,C,A,D], renumbered 0 to 3. tc is
        /// expected to belong to this layout.
        /// </summary>
        internal void InternalMoveColumn(TableColumn tc, int nDisplayIndex)
        {
            m_vColumns.Remove(tc);
            m_vColumns.Insert(nDisplayIndex, tc);
            // Renumbers every column so that DisplayIndex equals the list position.
            for (int i = 0; i < m_vColumns.Count; i++)
            {
                m_vColumns[i].SetDisplayIndex(i);
            }

            InternalSave();
        }

        //---------------------------------------------------------------------

        public override string ToString()
        {
            // Produces the string InternalLoad parses: each column's own ToString in layout order,
            // hidden columns included, joined by SEPARATOR with no trailing separator.
            StringBuilder sb = new StringBuilder();

            foreach (TableColumn tc in m_vColumns)
            {
                if (sb.Length > 0)
                {
                    sb.Append(TableLayout.SEPARATOR);
                }

                sb.Append(tc.ToString());
            }

            return sb.ToString();
        }

        public IEnumerator<TableColumn> GetEnumerator()
        {
            return m_vColumns.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_vColumns.GetEnumerator();
        }

        //---------------------------------------------------------------------
        // Create a report that can be printed with a ReportPrinter.
        //
        public ReportSnippet CreateReportSnippet(
            ModelSettings aSettings,
            ModelObject[] vObjects)
        {
            // Builds a ReportTable and returns it as the snippet. The header comes from the
            // visible text columns, and there is one row per object in array order; a null array
            // gives a table with headers only.
            ReportTable reporttable = new ReportTable();

            float fontsize = aSettings.PrintingTextSize;
            reporttable.HeaderFont = new ReportFont(ReportFontFamily.Arial, fontsize, ReportFontStyle.Bold);
            reporttable.DataFont = new ReportFont(ReportFontFamily.Arial, fontsize, ReportFontStyle.Regular);
            // The font scales automatically unless the settings fix the printed text size.
            reporttable.AutoScaleFont = !aSettings.PrintingTextSizeFixed;

            //-----------------------------------------------------------------
            // Define the column set for all visible columns:
            //
            List<TableColumnInfo> vInfo = new List<TableColumnInfo>();

            foreach (TableColumn tc in this)
            {
                // Only visible text columns are printed; non-text columns are left out even when
                // they are visible.
                if (tc.Visible && tc.IsTextColumn)
                {
                    TableColumnInfo info = tc.ColumnInfo;
                    TableColumnDisplayStyle nStyle = tc.DisplayStyle;
                    string sHdrText = tc.HeaderText;

                    ReportTableColumn reportcolumn = new ReportTableColumn();
                    reportcolumn.Tag = tc.Tag;
                    reportcolumn.HeaderText = sHdrText;
                    reportcolumn.Width = tc.Width;  // Control width
                    reportcolumn.PrintWidth = (float)tc.Width;
                    reportcolumn.Alignment = _GetAlignment(nStyle);
                    reporttable.Columns.Add(reportcolumn);
                    // vInfo is kept in step with reporttable.Columns, so the cells added for each
                    // row line up with their headers.
                    vInfo.Add(info);
                }
            }

            //-----------------------------------------------------------------
            // Print all currently visible rows in this layout:
            //
            if (vObjects != null)
            {
                int i = 0;
                foreach (ModelObject o in vObjects)
                {
                    ReportTableRow reportrow = new ReportTableRow(reporttable);

                    // Every second row (i = 1, 3, 5 and so on) gets a light gray background.
                    if ((i & 1) == 1)
                    {
                        reportrow.BackColor = ReportColor.LightGray;
                    }

                    foreach (TableColumnInfo info in vInfo)
                    {
                        // Each value is fetched by tag and formatted by the column's info, the
                        // same formatting the CSV export uses.
                        object oValue  = o.GetTableValue(info.Tag);
                        string sColumn = info.FormatValue(oValue);
            
                        reportrow.AddCell(sColumn);
                    }

                    reporttable.Rows.Add(reportrow);
                    i++;
                }
            }

            //-----------------------------------------------------------------
            return reporttable;
        }

        //---------------------------------------------------------------------

        public void CsvExport(
            string sFileName,
            bool fVisibleColumnsOnly,
            ModelObject[] vObjects)
        {
            // The visible-only export copies the visible columns; the full export uses the
            // layout's own list directly. Unlike the printed report, non-text columns are
            // included.
            List<TableColumn> vColumns = fVisibleColumnsOnly ? new List<TableColumn>(this.EnumerateVisibleColumns()) :
                                         m_vColumns;

            CsvFile file = new CsvFile();
            int nColumns = 0;
           
            try
            {
                file.Create(sFileName);

                // Define the column set for all columns:
                //
                CsvValues vTags = new CsvValues(file, vColumns.Count);

                nColumns = 0;
                foreach (TableColumn tc in vColumns)
                {
                    vTags[nColumns++] = tc.Tag;
                }

                // The header row holds the column tags, not the displayed header text.
                file.WriteHeader(vTags);

                // Print all rows:
                //
                foreach (ModelObject o in vObjects)
                {
                    var vValues = new CsvValues(file, vColumns.Count);

                    nColumns = 0;
                    foreach (TableColumn tc in vColumns)
                    {
                        object oValue  = o.GetTableValue(tc.Tag);
                        string sColumn = tc.ColumnInfo.FormatValue(oValue);

                        // Windows line breaks inside a value become single LF characters.
                        sColumn = sColumn.Replace("\r\n", "\n");

                        vValues[nColumns] = sColumn;
                        nColumns++;
                    }

                    file.WriteLine(vValues);
                }
            }
            finally
            {
                // Runs even when creating or writing fails, so the file is closed before any
                // exception propagates.
                file.Close();
            }
        }

        private static ReportTextAlignment _GetAlignment(TableColumnDisplayStyle nStyle)
        {
            ReportTextAlignment nAlignment = ReportTextAlignment.Left;

            if ((nStyle & TableColumnDisplayStyle.AlignCenter) != 0)
            {
                nAlignment = ReportTextAlignment.Center;
            }

            // Checked after center, so a style with both flags aligns right; with neither flag the
            // text stays left-aligned.
            if ((nStyle & TableColumnDisplayStyle.AlignRight) != 0)
            {
                nAlignment = ReportTextAlignment.Right;
            }

            return nAlignment;
        }
    }
}
