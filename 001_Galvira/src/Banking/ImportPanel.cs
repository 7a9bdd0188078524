/*
 * Imports data from a file into the model: the user picks a subject, an account when the subject
 * needs one, a file format and a file, then presses the import button. The subject decides whether
 * the account selector is shown and which ImportExport filters are offered; the chosen filter
 * limits the file picker to its suffix. The click handler dispatches to the matching ImportExport
 * method, logs any exception and reports the result. Subject, account OID and filter name are
 * saved in the application settings after an import attempt and restored in OnFormFillIn.
 */
using System;
using System.Collections.Generic;

using Galvira.Forms;
using Galvira.Banking;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Util;


namespace Galvira.Banking
{
    class ImportPanel : FormPanelImpl
    {
        private Model m_aModel;

        private FormSelectorComponent m_aSubjectSelectorComp;
        private FormSelectorComponent m_aAcctSelectorComp;
        private FormSelectorComponent m_aFileFormatSelectorComp;
        private FormFilePickerComponent m_aFilePickerComp;
        private FormButtonComponent m_aImportButton;

        public ImportPanel(Model aModel)
        {
            m_aModel = aModel;
        }

        protected override void OnFormCreate()
        {
            m_aSubjectSelectorComp = AddSelectorComponent(Txt.Get("ImportPanel_SubjectLabel"));
            m_aSubjectSelectorComp.Mandatory = true;
            // Display texts are paired with ImportExportSupports values, so SelectedItem yields
            // the enum value and not the text.
            m_aSubjectSelectorComp.SetItems(new string[] { 
                Txt.Get("ImportPanel_ImportStmt"), 
                Txt.Get("ImportPanel_ImportStmtFile"), 
                Txt.Get("ImportPanel_ImportPayees"), 
                Txt.Get("ImportPanel_ImportCategories"), 
                Txt.Get("ImportPanel_ImportPaymts"), 
                Txt.Get("ImportPanel_ImportPaymtsFile") },
             new object[] {
                ImportExportSupports.ImportStmt,
                ImportExportSupports.ImportStmtFile,
                ImportExportSupports.ImportPayees,
                ImportExportSupports.ImportCategories,
                ImportExportSupports.ImportPaymts,
                ImportExportSupports.ImportPaymtsFile});

            m_aAcctSelectorComp = AddSelectorComponent(Txt.Get("ImportPanel_AcctLabel"));
            m_aAcctSelectorComp.Mandatory = true;
            // Offers only balance accounts, as returned by the model's account list for these
            // arguments.
            m_aAcctSelectorComp.SetItems(m_aModel.Accts.GetAccts(AcctTypes.Balance, true, true, OutboxOrderType.None)); 

            m_aFileFormatSelectorComp = AddSelectorComponent(Txt.Get("ImportPanel_FileFormatLabel"));
            m_aFileFormatSelectorComp.Mandatory = true;

            m_aFilePickerComp = AddFilePickerComponent(Txt.Get("ImportPanel_FilePickerLabel"));
            m_aFilePickerComp.Mandatory = true;
            // Key file suffixes plus "sub" and "wlt" are excluded from the picker.
            List<string> aList = new List<string>();
            aList.AddRange(KeyFiles.KeyFileSuffixes);
            aList.Add("sub");
            aList.Add("wlt");
            m_aFilePickerComp.ExcludeFileTypes = aList.ToArray();

            m_aImportButton = AddButtonComponent(String.Empty, Txt.Get("ImportPanel_ImportButton"));


            // Event Handlers
            m_aSubjectSelectorComp.ItemSelected += SubjectSelectorComp_ItemSelected;
            m_aFileFormatSelectorComp.ItemSelected += FileFormatSelectorComp_ItemSelected;
            m_aImportButton.Click += ImportButton_Click;
        }

        protected override void OnFormFillIn(object aObject)
        {
            // Set values from Settings
            AppSettings aSettings = App.Singleton.Settings;

            // Falls back to 1 when no subject has been stored, cast straight to the enum.
            ImportExportSupports nWhat = (ImportExportSupports)aSettings.GetIntValue("ImportFragment_Subject", 1);
            m_aSubjectSelectorComp.SelectedItem = nWhat;
            // Called directly so the account selector's visibility and the format list match the
            // restored subject.
            _UpdateSubject(nWhat);

            // An OID of 0 means nothing stored; a stored account is selected only if the model
            // still has it.
            int iAcctOID = aSettings.GetIntValue("ImportFragment_AcctOID", 0);
            if (iAcctOID != 0)
            {
                Acct aAcct = m_aModel.Accts.GetAcct(iAcctOID);
                if (aAcct != null)
                {
                    m_aAcctSelectorComp.SelectedItem = aAcct;
                }
            }

            string sFilterName = aSettings.GetValue("ImportFragment_FilterName");
            if (!String.IsNullOrEmpty(sFilterName))
            {
                // The format is restored by its name text, which matches an entry of the list that
                // _UpdateSubject has just loaded.
                m_aFileFormatSelectorComp.Text = sFilterName;
            }
        }

        private void SubjectSelectorComp_ItemSelected(object sender, EventArgs e)
        {
            ImportExportSupports nWhat = _GetSubject();
            _UpdateSubject(nWhat);
        }

        private void FileFormatSelectorComp_ItemSelected(object sender, EventArgs e)
        {
            ImportExport aFormat = m_aFileFormatSelectorComp.SelectedItem as ImportExport;
            if (aFormat != null)
            {
                // Limits the picker to the one suffix of the chosen format, or lifts the limit
                // when no format is selected.
                m_aFilePickerComp.AllowedFileTypes = new string[] { aFormat.FilterSuffix };
            }
            else
            {
                m_aFilePickerComp.AllowedFileTypes = null;
            }
        }

        private void ImportButton_Click(object sender, EventArgs e)
        {
            string sFilePath = m_aFilePickerComp.Text;
            // File and format are checked before anything runs; a missing one shows a message and
            // returns without saving settings.
            if (String.IsNullOrEmpty(sFilePath))
            {
                ShowInfo(Txt.Get("ImportPanel_FileNameRequired"), null);
                return;
            }

            ImportExport aFormat = m_aFileFormatSelectorComp.SelectedItem as ImportExport;
            if (aFormat == null)
            {
                ShowInfo(Txt.Get("ImportPanel_FileFormatRequired"), null);
                return;
            }

            ImportExportSupports nWhat = _GetSubject();
            // May be null, e.g. when the selector is hidden for a subject without the NeedAcct
            // bit; it is passed on as is.
            Acct aAcct = m_aAcctSelectorComp.SelectedItem as Acct;

            // Starts as BadFile, so an import that throws is logged and still reported with the
            // bad-file message.
            ImportExportResult nResult = ImportExportResult.BadFile;

            try
            {
                switch (nWhat)
                {
                    case ImportExportSupports.ImportStmt:
                        nResult = aFormat.ImportStmt(sFilePath, aAcct); 
                        break;

                    case ImportExportSupports.ImportStmtFile:
                        nResult = aFormat.ImportStmtFile(sFilePath, m_aModel); 
                        break;

                    case ImportExportSupports.ImportPayees:
                        nResult = aFormat.ImportPayees(sFilePath, m_aModel.Payees); 
                        break;

                    case ImportExportSupports.ImportCategories:
                        nResult = aFormat.ImportCategories(sFilePath, m_aModel.Categories); 
                        break;

                    case ImportExportSupports.ImportPaymts:
                        nResult = aFormat.ImportPaymts(sFilePath, aAcct); 
                        break;

                    case ImportExportSupports.ImportPaymtsFile:
                        nResult = aFormat.ImportPaymtsFile(sFilePath, m_aModel); 
                        break;

                    // Reached when no subject is selected and _GetSubject returns the enum
                    // default; it returns before settings are saved.
                    default:
                        ShowInfo(Txt.Get("ImportPanel_SubjectRequired"), null);
                        return;
                }
            }
            catch (Exception aEx)
            {
                App.Singleton.Logging.Exception(aEx, "Import");
            }

            // Only Success and BadFile show a message; other results show nothing, but the
            // settings are still saved below.
            switch (nResult)
            {
                case ImportExportResult.Success:
                    ShowInfo(Txt.Get("ImportPanel_ImportSuccess"), sFilePath);
                    break;

                case ImportExportResult.BadFile:
                    string sMsg = Txt.Get("ImportPanel_ImportBadFile");
                    // Appends the format's own error text on a new line when it has one.
                    if (aFormat.ErrorText != null)
                        sMsg = sMsg + Environment.NewLine + aFormat.ErrorText;
                    ShowInfo(sMsg, sFilePath);
                    break;
            }
           
            // Save values to Settings
            AppSettings aSettings = App.Singleton.Settings;

            // Saved whatever the result; the account OID is kept only when an account was
            // selected.
            aSettings.SetIntValue("ImportFragment_Subject", (int)nWhat);
            if (aAcct != null)
                aSettings.SetIntValue("ImportFragment_AcctOID", aAcct.OID);
            aSettings.SetValue("ImportFragment_FilterName", aFormat.FilterName);
        }

        private void _UpdateSubject(ImportExportSupports nWhat)
        {
            // Example: a subject with the NeedAcct bit set makes the selector visible and enabled;
            // without that bit it is hidden and disabled.
            m_aAcctSelectorComp.Visible = !((nWhat & ImportExportSupports.NeedAcct) == 0);
            m_aAcctSelectorComp.Enabled = !((nWhat & ImportExportSupports.NeedAcct) == 0);

            // The old filter text is put back after reloading the list, so the chosen format
            // survives a change of subject.
            string sOldFilter = m_aFileFormatSelectorComp.Text;
            m_aFileFormatSelectorComp.SetItems(ImportExport.GetFilters(nWhat));
            m_aFileFormatSelectorComp.Text = sOldFilter;
        }

        private ImportExportSupports _GetSubject()
        {
            // Gives the default value if nothing is selected, since SelectedItem would be null.
            return (ImportExportSupports)(m_aSubjectSelectorComp.SelectedItem ?? default(ImportExportSupports));
        }
    }
}
