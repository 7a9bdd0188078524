/*
 * Builds a form for importing a file into the model. The user chooses a subject (the kind of
 * data), an account for subjects that need one, a file format taken from the importers created for
 * that subject, and the file itself. OnFormFillIn restores the last subject, account and format
 * from app settings. Choosing a subject rebuilds the format list, and choosing a format limits
 * which file types the picker allows. The import button validates the form, runs the chosen
 * importer and shows its result; only a successful import writes the choices back to the same
 * settings keys that OnFormFillIn reads.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galvira.BankingForms;

public class ImportPanel : BankingPanelImpl
{
	private FormSelectorComponent m_aSubjectSelectorComp;

	private FormComponent m_aAcctHeader;

	private FormComponent m_aAcctAdvice;

	private AcctSelectorComponent m_aAcctSelectorComp;

	private FormSelectorComponent m_aFileFormatSelectorComp;

	private FormTextComponent m_aFilterIdTextComp;

	private FormFilePickerComponent m_aFilePickerComp;

	private FormActionButtonComponent m_aImportButton;

	private const string SETTING_IMPORTSUBJECT = "ImportFragment_Subject";

	private const string SETTING_IMPORTACCTOID = "ImportFragment_AcctOID";

	private const string SETTING_IMPORTFILTERNAME = "ImportFragment_FilterName";

	public ImportPanel(Model aModel)
		: base(aModel)
	{
	}

	protected override void OnFormCreate()
	{
		base.FormTitle = Txt.Get("ImportPanel_FormTitle");
		AddHeader(Txt.Get("ImportPanel_DataType"));
		m_aSubjectSelectorComp = AddSelectorComponent(null);
		m_aSubjectSelectorComp.Mandatory = true;
		m_aSubjectSelectorComp.Flags = FormSelectorComponentFlags.SelectAlways;
		m_aSubjectSelectorComp.SetItems(_GetSelectorItems());
		m_aSubjectSelectorComp.ItemSelected += SubjectSelectorComp_ItemSelected;
		m_aAcctHeader = AddHeader(Txt.Get("ImportPanel_AcctHeader"));
		m_aAcctAdvice = AddSmallText(Txt.Get("ImportPanel_AcctAdvice"));
		m_aAcctSelectorComp = AddAcctSelectorComponent(null);
		m_aAcctSelectorComp.Mandatory = true;
		// Online and offline accounts are included, so that files can be imported into either.
		m_aAcctSelectorComp.Accts = base.Model.Accts.GetAccts(AcctTypes.CurrentPlusCard, true, true);
		AddHeader(Txt.Get("ImportPanel_FileHeader"));
		m_aFileFormatSelectorComp = AddSelectorComponent(Txt.Get("ImportPanel_FileFormatLabel"));
		m_aFileFormatSelectorComp.Mandatory = true;
		m_aFileFormatSelectorComp.ItemSelected += FileFormatSelectorComp_ItemSelected;
		// The filter id field exists only on desktop platforms when ModelOEM.NoCmd is false;
		// otherwise it stays null, and FileFormatSelectorComp_ItemSelected checks for that.
		if ((App.Singleton.Platform & AppPlatform.Desktop) != 0 && !ModelOEM.NoCmd)
		{
			m_aFilterIdTextComp = AddTextComponent(Txt.Get("ImportPanel_FilterIdLabel"));
			// The field is read-only for display and is filled from the selected format's
			// FilterIdentifier.
			m_aFilterIdTextComp.Enabled = false;
		}
		m_aFilePickerComp = AddFilePickerComponent(Txt.Get("ImportPanel_FilePickerLabel"));
		m_aFilePickerComp.FileTypeName = Txt.Get("ImportPanel_FileTypeName");
		m_aFilePickerComp.Mandatory = true;
		m_aFilePickerComp.Temporary = true;
		// Key file suffixes plus "sub" and "wlt" are kept out of the picker.
		List<string> list = new List<string>();
		list.AddRange(KeyFiles.KeyFileSuffixes);
		list.Add("sub");
		list.Add("wlt");
		m_aFilePickerComp.ExcludeFileTypes = list.ToArray();
		m_aImportButton = AddActionButtonComponent();
		m_aImportButton.Style = AppThemeMessageStyle.Confirm;
		m_aImportButton.IconName = "ic_bullet";
		m_aImportButton.PrimaryText = Txt.Get("ImportPanel_ImportButton");
		// The starting state comes from FormAcceptable, and OnFormAcceptableChanged keeps it in
		// step afterwards.
		m_aImportButton.Enabled = base.FormAcceptable;
		m_aImportButton.Click += ImportButton_Click;
	}

	protected override void OnFormFillIn(object aObject)
	{
		Acct acct = aObject as Acct;
		AppSettings settings = App.Singleton.Settings;
		// The saved integer is cast straight to the enum and defaults to 1 when nothing has been
		// stored yet.
		ImportExportSupports num = (ImportExportSupports)settings.GetIntValue("ImportFragment_Subject", 1);
		m_aSubjectSelectorComp.SelectedObject = num;
		// Called directly so the account controls and the format list match the restored subject
		// before the account and format are restored.
		_SelectSubject(num);
		if (acct == null)
		{
			// An account passed to the form wins over the saved one; a saved OID of 0 means no
			// account.
			int intValue = settings.GetIntValue("ImportFragment_AcctOID", 0);
			if (intValue != 0)
			{
				acct = base.Model.Accts.GetAcct(intValue);
			}
		}
		if (acct != null)
		{
			m_aAcctSelectorComp.SelectedAcct = acct;
		}
		string value = settings.GetValue("ImportFragment_FilterName");
		if (!string.IsNullOrEmpty(value))
		{
			// The format is restored by its text after _SelectSubject has filled the list for the
			// subject.
			m_aFileFormatSelectorComp.Text = value;
		}
	}

	protected override void OnFormAcceptableChanged(EventArgs e)
	{
		m_aImportButton.Enabled = base.FormAcceptable;
		base.OnFormAcceptableChanged(e);
	}

	protected override string OnFormValidate(object aObject)
	{
		ImportExportSupports what = _GetSubject();
		Acct selectedAcct = m_aAcctSelectorComp.SelectedAcct;
		// The else-if chain checks a subject against the first group it matches; a subject in none
		// of the groups passes with null.
		if ((what & (ImportExportSupports.AcctStatement | ImportExportSupports.BankStatement)) != 0)
		{
			if (selectedAcct.Stmt == null)
			{
				return Txt.Get("ImportPanel_NeedAcctStmt");
			}
		}
		else if ((what & (ImportExportSupports.AcctPaymts | ImportExportSupports.AcctOrders)) != 0)
		{
			if (selectedAcct.Paymts == null)
			{
				return Txt.Get("ImportPanel_NeedAcctPaymts");
			}
		}
		else if ((what & (ImportExportSupports.AcctFile | ImportExportSupports.CustomerFile)) != 0)
		{
			if (selectedAcct.Files == null)
			{
				return Txt.Get("ImportPanel_NeedAcctFiles");
			}
		}
		else if ((what & (ImportExportSupports.Portfolio | ImportExportSupports.PortfolioGroup)) != 0 && selectedAcct.Portf == null)
		{
			return Txt.Get("ImportPanel_NeedAcctPortf");
		}
		return null;
	}

	private void SubjectSelectorComp_ItemSelected(object sender, EventArgs e)
	{
		_SelectSubject(_GetSubject());
	}

	private void FileFormatSelectorComp_ItemSelected(object sender, EventArgs e)
	{
		// When no importer is selected, the null-conditional sets AllowedFileTypes to null.
		m_aFilePickerComp.AllowedFileTypes = (m_aFileFormatSelectorComp.SelectedObject as ImportExport)?.GetAllowedFileTypes();
		if (m_aFilterIdTextComp != null)
		{
			m_aFilterIdTextComp.Text = (m_aFileFormatSelectorComp.SelectedObject as ImportExport)?.FilterIdentifier;
		}
	}

	private void ImportButton_Click(object sender, EventArgs e)
	{
		// Validation runs first, then the file path and format checks, so an alert about the
		// account comes before prompts for the missing file or format.
		string validateText = base.FormValidate(out FormComponent _);
		if (validateText != null)
		{
			ShowAlert(null, validateText);
			return;
		}
		string filePath = m_aFilePickerComp.FilePath;
		if (string.IsNullOrEmpty(filePath))
		{
			ShowInfo(null, Txt.Get("ImportPanel_FileNameRequired"), null);
			return;
		}
		ImportExport importExport = m_aFileFormatSelectorComp.SelectedObject as ImportExport;
		if (importExport == null)
		{
			ShowInfo(null, Txt.Get("ImportPanel_FileFormatRequired"), null);
			return;
		}
		ImportExportSupports what = _GetSubject();
		Acct selectedAcct = m_aAcctSelectorComp.SelectedAcct;
		ImportExportResult importExportResult = importExport.Import(what, filePath, base.Model, selectedAcct);
		// A null result is reported as a missing subject rather than as an import error.
		if (importExportResult == null)
		{
			ShowInfo(null, Txt.Get("ImportPanel_SubjectRequired"), null);
			return;
		}
		// The file name without its folder is used as the title and subject of the result message.
		string sSubject = Path.GetFileName(filePath);
		string importResultText = importExportResult.GetImportResultText(sSubject, importExport.ErrorText);
		if (importResultText != null)
		{
			ShowInfo(sSubject, importResultText, null);
		}
		// The result text is shown even when the import fails, but the choices are saved only on
		// success.
		if (!importExportResult.IsSuccess)
		{
			return;
		}
		AppSettings settings = App.Singleton.Settings;
		settings.SetIntValue("ImportFragment_Subject", (int)what);
		if (selectedAcct != null)
		{
			settings.SetIntValue("ImportFragment_AcctOID", selectedAcct.OID);
		}
		settings.SetValue("ImportFragment_FilterName", importExport.FilterName);
	}

	private ImportExportSupports _GetSubject()
	{
		object selectedObject = m_aSubjectSelectorComp.SelectedObject;
		if (selectedObject != null)
		{
			return (ImportExportSupports)selectedObject;
		}
		// With nothing selected, AcctStatement is assumed, so validation and import still have a
		// subject to work with.
		return ImportExportSupports.AcctStatement;
	}

	private void _SelectSubject(ImportExportSupports nWhat)
	{
		// Only subjects in this mask show and enable the account header, advice text and selector;
		// all others hide them.
		bool flag = (nWhat & (ImportExportSupports.AcctStatement | ImportExportSupports.BankStatement | ImportExportSupports.AcctPaymts | ImportExportSupports.AcctOrders | ImportExportSupports.CustomerFile | ImportExportSupports.Portfolio | ImportExportSupports.PortfolioGroup)) != 0;
		m_aAcctHeader.Visible = flag;
		m_aAcctAdvice.Visible = flag;
		m_aAcctSelectorComp.Visible = flag;
		m_aAcctSelectorComp.Enabled = flag;
		// The typed format text is kept across the list rebuild, so the same format stays chosen
		// when the new list contains it.
		string text = m_aFileFormatSelectorComp.Text;
		m_aFileFormatSelectorComp.SetObjects(Galvira.FinModel.ImportExportFactory.CreateAll(base.Model, nWhat).ToArray());
		m_aFileFormatSelectorComp.Text = text;
	}

	private static FormSelectorItem[] _GetSelectorItems()
	{
		List<FormSelectorItem> vItems = new List<FormSelectorItem>();
		// Each item takes its title from ImportExport and its icon from the view prefix plus the
		// name of that subject's view, and is enabled and visible.
		void __Add(ImportExportSupports nWhat)
		{
			FormSelectorItem item = new FormSelectorItem(nWhat, ImportExport.GetTitle(nWhat), null, ICONNAME_VIEWICONPREFIX + ViewName.GetViewName(ImportExport.GetViewID(nWhat)), null, FormSelectorItemFlags.EnabledBit | FormSelectorItemFlags.VisibleBit);
			vItems.Add(item);
		}
		// AcctStatement and Portfolio are always offered; the ModelOEM flags leave out the others,
		// and the order of these calls is the order in the selector.
		__Add(ImportExportSupports.AcctStatement);
		if (!ModelOEM.NoOrders)
		{
			if (!ModelOEM.NoPayees)
			{
				__Add(ImportExportSupports.OutgoingPayments);
			}
			if (!ModelOEM.NoPayers)
			{
				__Add(ImportExportSupports.ScheduledPayments);
			}
			if (!ModelOEM.NoAcctPaymts)
			{
				__Add(ImportExportSupports.AcctPaymts);
			}
		}
		if (!ModelOEM.NoInvoices)
		{
			__Add(ImportExportSupports.InvoicesPayable);
		}
		if (!ModelOEM.NoCategories)
		{
			__Add(ImportExportSupports.Category);
		}
		__Add(ImportExportSupports.Portfolio);
		if (!ModelOEM.NoAcctFiles)
		{
			__Add(ImportExportSupports.CustomerFile);
		}
		return vItems.ToArray();
	}
}
