/*
 * Builds an export form where the user picks what to export (statement, payees, categories,
 * accounts or payments), an account, a date range, a file format and a file name, then writes the
 * chosen data through an ImportExport filter. The subject choice drives the rest of the form:
 * _SelectSubject shows or hides the account and date fields and reloads the format list, and
 * _CreateFileName derives a default name from the subject, the account and the format suffix. The
 * Export button passes the name to the subclass's Export, which resolves a path and calls back
 * into ExportToPath. Subject, account and format name are stored in app settings and restored the
 * next time the form is filled in.
 */
using System;
using System.Collections;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.Util;
using Galvira.BotUtil;
using Galvira.Crypto;

namespace Galvira.Banking
{
    abstract class ExportPanel : FormPanelImpl
    {
        //***********************************************************************
        // Constructor
        //***********************************************************************
        public ExportPanel(Model aModel)
        {
            m_aModel = aModel;

            m_aSettings = App.Singleton.Settings;
            // The remembered format name is read only here, and _SelectSubject reapplies it every
            // time the format list is rebuilt. ExportToPath writes a new value to settings but
            // does not update this field, so within one panel instance the preselected format
            // stays the one read at construction.
            m_sExportValue = m_aSettings.GetValue("ExportFragment_FilterName");
        }

        //***********************************************************************
        // Abstract Members
        //***********************************************************************
        protected abstract void Export(string sSuggestedFileName);

        //***********************************************************************
        // Event Handling
        //***********************************************************************
        protected override void OnFormCreate()
        {
            // Each display text is paired by position with an ImportExportSupports value, and
            // _GetSubject later unboxes that value from SelectedItem, so the two arrays must keep
            // the same length and order.
            m_aSubjectSelectorComp = AddSelectorComponent(Txt.Get("ExportPanel_SubjectLabel"));
            m_aSubjectSelectorComp.Mandatory = true;
            m_aSubjectSelectorComp.SetItems(new string[] {
                    Txt.Get("ExportPanel_ExportStmt"),
                    Txt.Get("ExportPanel_ExportPayees"),
                    Txt.Get("ExportPanel_ExportCategories"),
                    Txt.Get("ExportPanel_ExportAccts"),
                    Txt.Get("ExportPanel_ExportPaymts") },
                new object[] {
                    ImportExportSupports.ExportStmt,
                    ImportExportSupports.ExportPayees,
                    ImportExportSupports.ExportCategories,
                    ImportExportSupports.ExportAccts,
                    ImportExportSupports.ExportPaymts }
            );

            m_aAcctSelectorComp = AddSelectorComponent(Txt.Get("ExportPanel_AcctLabel"));
            m_aAcctSelectorComp.Mandatory = true;
            // The account list is taken from the model once, when the form is created.
            m_aAcctSelectorComp.SetItems(m_aModel.Accts.GetAccts(AcctTypes.Balance, true, true, OutboxOrderType.None));

            m_aFromDateComp = AddDatePickerComponent(Txt.Get("ExportPanel_FromLabel"));
            m_aToDateComp = AddDatePickerComponent(Txt.Get("ExportPanel_ToLabel"));

            // The format list starts empty here; _SelectSubject fills it once a subject is known.
            m_aFileFormatSelectorComp = AddSelectorComponent(Txt.Get("ExportPanel_FileFormatLabel"));
            m_aFileFormatSelectorComp.Mandatory = true;

            m_aFileNameTextComp = AddTextComponent(Txt.Get("ExportPanel_FileNameLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aFileNameTextComp.Mandatory = true;
            m_aExportButton = AddButtonComponent("", Txt.Get("ExportPanel_ExportButton"));

            // Account and format changes regenerate the file name, while a subject change only
            // reconfigures the fields and the format list and does not itself rebuild the name.
            m_aSubjectSelectorComp.ItemSelected += new EventHandler(SubjectSelectorComp_ItemSelected);
            m_aAcctSelectorComp.ItemSelected += new EventHandler(AcctSelectorComp_ItemSelected);
            m_aFileFormatSelectorComp.ItemSelected += new EventHandler(FileFormatSelectorComp_ItemSelected);
            m_aExportButton.Click += new EventHandler(ExportButton_Click);
        }


        protected override void OnFormFillIn(object aObject)
        {
            // Restores the last exported subject from settings, or the integer 2 when none has
            // been saved, and calls _SelectSubject directly so that field visibility and the
            // format list match the restored subject.
            ImportExportSupports nSubject = (ImportExportSupports)m_aSettings.GetIntValue("ExportFragment_Subject", 2);
            m_aSubjectSelectorComp.SelectedItem = nSubject;
            _SelectSubject(nSubject);

            int nAcct = m_aSettings.GetIntValue("ExportFragment_Acct", 0);
            // An account OID of 0 means no account was stored, so the selector keeps its default
            // choice.
            if (nAcct != 0) {
                m_aAcctSelectorComp.SelectedItem = m_aModel.Accts.GetAcct(nAcct);
            }

            // The name is built last because it depends on the subject, account and format chosen
            // above.
            m_aFileNameTextComp.Text = _CreateFileName();
        }

        private void SubjectSelectorComp_ItemSelected(object sender, EventArgs e)
        {
            _SelectSubject(_GetSubject());
        }

        private void AcctSelectorComp_ItemSelected(object sender, EventArgs e)
        {
            // Regenerating the name replaces any name the user has typed.
            m_aFileNameTextComp.Text = _CreateFileName();
        }

        private void FileFormatSelectorComp_ItemSelected(object sender, EventArgs e)
        {
            m_aFileNameTextComp.Text = _CreateFileName();
        }

        private void ExportButton_Click(object sender, EventArgs e)
        {
            string sFileName;

            sFileName = m_aFileNameTextComp.Text;
            // An emptied name field falls back to the generated default instead of exporting with
            // no name.
            if (String.IsNullOrEmpty(sFileName)) {
                sFileName = _CreateFileName();
            }

            // The subclass decides the final path and may delay the actual write, for example
            // until the user confirms an overwrite.
            Export(sFileName);
        }

        //***********************************************************************
        // Protected
        //***********************************************************************
        protected void ExportToPath(string sFilePath)
        {
            // All inputs are read from the form at call time; the account is null when none is
            // selected, and only the statement and payment cases use it.
            ImportExportSupports nWhat = _GetSubject();
            Acct aAcct = m_aAcctSelectorComp.SelectedItem as Acct;
            ImportExport aFilter = m_aFileFormatSelectorComp.SelectedItem as ImportExport;

            string sFileName = sFilePath;

            // export
            ImportExportResult nResult = ImportExportResult.BadFile;
            // Because nResult starts as BadFile, an exception thrown by any export call is logged
            // and then reported as a failed export.
            try {
                switch (nWhat) {
                    case ImportExportSupports.ExportStmt: {
                        SwiftDate aFromDate = new SwiftDate(m_aFromDateComp.Date);
                        SwiftDate aToDate = new SwiftDate(m_aToDateComp.Date);
                        ArrayList aEntries = new ArrayList();
                        // Export fills aEntries with the statement entries between the two dates
                        // and returns the opening balance. A null balance is treated as no
                        // entries, and the early return skips both the result message and the
                        // settings update.
                        SwiftBalance aStartBalance = aAcct.Stmt.Export(aFromDate, aToDate, true, aEntries);
                        if (aStartBalance == null) {
                            ShowInfo(Txt.Get("ExportPanel_NoStmtEntries"), null);
                            return;
                        }
                        nResult = aFilter.ExportStmt(sFileName, aAcct, aStartBalance, aEntries);
                        break;
                    }

                    case ImportExportSupports.ExportPayees: {
                        nResult = aFilter.ExportPayees(sFileName, m_aModel.Payees);
                        break;
                    }

                    case ImportExportSupports.ExportCategories: {
                        nResult = aFilter.ExportCategories(sFileName, m_aModel.Categories);
                        break;
                    }

                    case ImportExportSupports.ExportAccts: {
                        nResult = aFilter.ExportAccts(sFileName, m_aModel.Accts);
                        break;
                    }

                    case ImportExportSupports.ExportPaymts: {
                        nResult = aFilter.ExportPaymts(sFileName, aAcct, aAcct.Paymts);
                        break;
                    }

                }

            } catch (Exception x) {
                App.Singleton.Logging.Exception(x, "_Export");
            }
            // Only Success and BadFile produce a message; any other result gets no message, and
            // only the settings update below runs.
            switch (nResult) {
                case ImportExportResult.Success:
                    string sOkMsg = Txt.Format("ExportPanel_ExportSuccess", sFileName);
                    ShowInfo(sOkMsg, null);
                    break;
                case ImportExportResult.BadFile:
                    string sBadMsg = Txt.Format("ExportPanel_ExportFailed", sFileName);
                    ShowInfo(sBadMsg, null);
                    break;
            }

            // save settings
            m_aSettings.SetIntValue("ExportFragment_Subject", (int)nWhat);
            // Settings are stored even after a failed export, so the next fill-in restores this
            // subject, account and format. The account is stored only when one is selected, which
            // leaves the previously stored OID in place otherwise.
            if (aAcct != null) {
                m_aSettings.SetIntValue("ExportFragment_Acct", aAcct.OID);
            }
            // _SelectSubject later assigns this ToString value to the format selector's Text to
            // preselect the format.
            m_aSettings.SetValue("ExportFragment_FilterName", aFilter.ToString());
        }

        private ImportExportSupports _GetSubject()
        {
            // Unboxes the ImportExportSupports value that OnFormCreate paired with the selected
            // display text.
            return (ImportExportSupports)m_aSubjectSelectorComp.SelectedItem;
        }

        private void _SelectSubject(ImportExportSupports nWhat)
        {
            // Statements need an account and a date range, payments need only an account, and the
            // model-wide lists of accounts, payees and categories need neither. Hidden fields are
            // also disabled.
            switch (nWhat) {
                case ImportExportSupports.ExportStmt: {
                    m_aAcctSelectorComp.Visible = true;
                    m_aAcctSelectorComp.Enabled = true;
                    m_aFromDateComp.Visible = true;
                    m_aFromDateComp.Enabled = true;
                    m_aToDateComp.Visible = true;
                    m_aToDateComp.Enabled = true;
                    break;
                }
                case ImportExportSupports.ExportAccts:
                case ImportExportSupports.ExportPayees:
                case ImportExportSupports.ExportCategories: {
                    m_aAcctSelectorComp.Visible = false;
                    m_aAcctSelectorComp.Enabled = false;
                    m_aFromDateComp.Visible = false;
                    m_aFromDateComp.Enabled = false;
                    m_aToDateComp.Visible = false;
                    m_aToDateComp.Enabled = false;
                    break;
                }
                case ImportExportSupports.ExportPaymts: {
                    m_aAcctSelectorComp.Visible = true;
                    m_aAcctSelectorComp.Enabled = true;
                    m_aFromDateComp.Visible = false;
                    m_aFromDateComp.Enabled = false;
                    m_aToDateComp.Visible = false;
                    m_aToDateComp.Enabled = false;
                    break;
                }
            }

            // Replacing the items drops the current format choice, so the remembered format name
            // is reapplied just below whenever one exists.
            m_aFileFormatSelectorComp.SetItems(ImportExport.GetFilters(nWhat));

            if (!String.IsNullOrEmpty(m_sExportValue)) {
                m_aFileFormatSelectorComp.Text = m_sExportValue;
            }
        }

        private string _CreateFileName()
        {
            // X remains only when the subject matches none of the cases below.
            string sFileName = "X";
            ImportExportSupports nWhat = _GetSubject();
            Acct aAcct = m_aAcctSelectorComp.SelectedItem as Acct;
            switch (nWhat) {
                case ImportExportSupports.ExportStmt: {
                    // Statements are named after the account number when there is one. For
                    // example, account number 12345 with a format whose suffix is csv gives
                    // 12345.csv; otherwise the localized subject label is used.
                    if (aAcct != null && !String.IsNullOrEmpty(aAcct.AcctNo)) {
                        sFileName = aAcct.AcctNo;
                    } else {
                        sFileName = Txt.Get("ExportPanel_ExportStmt");
                    }
                    break;
                }
                case ImportExportSupports.ExportPayees: {
                    sFileName = Txt.Get("ExportPanel_ExportPayees");
                    break;
                }
                case ImportExportSupports.ExportCategories: {
                    sFileName = Txt.Get("ExportPanel_ExportCategories");
                    break;
                }
                case ImportExportSupports.ExportAccts: {
                    sFileName = Txt.Get("ExportPanel_ExportAccts");
                    break;
                }
                case ImportExportSupports.ExportPaymts: {
                    sFileName = Txt.Get("ExportPanel_ExportPaymts");
                    break;
                }

            }
            ImportExport aImportExport = (ImportExport)m_aFileFormatSelectorComp.SelectedItem;
            if (aImportExport != null) {
                // When no format is selected, the name has no extension.
                sFileName = sFileName + "." + aImportExport.FilterSuffix;
            }

            return sFileName;
        }

        //***********************************************************************
        // Private
        //***********************************************************************
        private Model m_aModel;
        private FormSelectorComponent m_aSubjectSelectorComp;
        private FormSelectorComponent m_aAcctSelectorComp;
        private FormDateComponent m_aFromDateComp;
        private FormDateComponent m_aToDateComp;
        private FormSelectorComponent m_aFileFormatSelectorComp;
        private FormTextComponent m_aFileNameTextComp;
        private FormButtonComponent m_aExportButton;

        private AppSettings m_aSettings;
        private string m_sExportValue;
    }
}
