/*
 * Lets the user choose what to export (statements, payees, payers, payments, invoices, categories,
 * portfolio items or accounts), an account and a date range where the subject needs them, a file
 * format and a file name, and writes the file through the chosen ImportExport filter. Picking a
 * subject shows or hides the account and date controls and rebuilds the format list. Picking an
 * account or a format recomputes the proposed file name and MIME type. The export runs from its
 * own action button, enabled whenever the form is acceptable, including the rule that the from
 * date is not after the to date. After a successful export the subject, account id and format name
 * are saved to app settings and restored when the form is next filled in.
 */
using System;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Galvira.Swift;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Export form panel
	/// </summary>
	public sealed class ExportPanel : BankingPanelImpl
	{
		/// <summary>
		/// Settings keys under which the choices of the last successful export are stored.
		/// </summary>
		private const string SETTING_EXPORTSUBJECT = "ExportPanel_Subject";
		private const string SETTING_EXPORTACCTOID = "ExportPanel_Acct";
		private const string SETTING_EXPORTFILTERNAME = "ExportPanel_FilterName";

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Galvira.BankingForms.ExportPanel"/> class.
		/// </summary>
		public ExportPanel(Model aModel) : base(aModel)
		{
		}
		#endregion

		#region BankingPanelImpl overrrides

		protected override void OnFormCreate()
		{
			FormTitle	= Txt.Get("ExportPanel_FormTitle");

			AddHeader(Txt.Get("ExportPanel_DataType"));
			m_aSubjectSelectorComp = AddSelectorComponent(null);
			m_aSubjectSelectorComp.Mandatory = true;
			// Collapsed list holding one item per subject from _GetSelectorItems.
			m_aSubjectSelectorComp.Flags = FormSelectorComponentFlags.IsCollapsed;
			m_aSubjectSelectorComp.SetItems(_GetSelectorItems());
			m_aSubjectSelectorComp.ItemSelected += SubjectSelectorComp_ItemSelected;

			m_aAcctHeader = AddHeader(Txt.Get("ExportPanel_AcctHeader"));
			m_aAcctSelectorComp = AddAcctSelectorComponent(null);
			m_aAcctSelectorComp.Mandatory = true;
			m_aAcctSelectorComp.Accts = Model.Accts.GetAccts(AcctTypes.All, true, true);
			m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;

			m_aDateRangeHeader = AddHeader(Txt.Get("ExportPanel_DateRangeHeader"));
			m_aDateRangeAdvice = AddSmallText(Txt.Get("ExportPanel_DateRangeAdvice"));
			m_aFromDateComp = AddDatePickerComponent(Txt.Get("ExportPanel_FromLabel"));
			m_aToDateComp = AddDatePickerComponent(Txt.Get("ExportPanel_ToLabel"));

			AddHeader(Txt.Get("ExportPanel_FileHeader"));
			m_aFileFormatSelectorComp = AddSelectorComponent(Txt.Get("ExportPanel_FileFormatLabel"));
			m_aFileFormatSelectorComp.Mandatory = true;
			m_aFileFormatSelectorComp.ItemSelected += FileFormatSelectorComp_ItemSelected;
			// The filter-id field is created only on Android or iOS when NoCmd is off, so
			// m_aFilterIdTextComp stays null elsewhere and FileFormatSelectorComp_ItemSelected
			// checks for that.
			if ((App.Singleton.Platform & (AppPlatform.Android | AppPlatform.iOS)) != 0 && !ModelOEM.NoCmd)
			{
				m_aFilterIdTextComp = AddTextComponent(Txt.Get("ExportPanel_FilterIdLabel"));
				m_aFilterIdTextComp.Enabled = false;
			}

			m_aFileSaveComp = AddFileSaveComponent(Txt.Get("ExportPanel_FileNameLabel"));
			m_aFileSaveComp.Mandatory = true;

			// Export runs from this button's click handler; OnFormAcceptableChanged keeps its
			// Enabled state in step with FormAcceptable.
			m_aExportButton = AddActionButtonComponent();
			m_aExportButton.Style = AppThemeMessageStyle.Neutral;
			m_aExportButton.IconName = "ic_bullet";
			m_aExportButton.PrimaryText = Txt.Get("ExportPanel_ExportButton");
			m_aExportButton.Enabled = true;
			m_aExportButton.Click += ExportButton_Click;
		}

		protected override void OnFormFillIn(object aObject)
		{
			// The argument may be an Acct to preselect; if it is anything else, including null,
			// the account saved by the last export is used.
			Acct vAcct = aObject as Acct;

			AppSettings vSettings = App.Singleton.Settings;

			// Defaults to statements when no subject has been saved.
			ImportExportSupports nSubject = (ImportExportSupports)vSettings.GetIntValue(SETTING_EXPORTSUBJECT, (int)ImportExportSupports.AcctStmt);
			m_aSubjectSelectorComp.SelectedObject = nSubject;
			// The subject is applied before the account and the format, so the format list already
			// holds this subject's filters when the saved filter name is assigned below.
			_SelectSubject(nSubject);

			if (vAcct == null)
			{
				int nAcctOId = vSettings.GetIntValue(SETTING_EXPORTACCTOID, 0);
				// 0 means no account id has been saved yet.
				if (nAcctOId != 0)
				{
					vAcct = Model.Accts.GetAcct(nAcctOId);
				}
			}
			if (vAcct != null)
			{
				m_aAcctSelectorComp.SelectedAcct = vAcct;
			}

			string sFilterName = vSettings.GetValue(SETTING_EXPORTFILTERNAME);
			if (!String.IsNullOrEmpty(sFilterName))
			{
				m_aFileFormatSelectorComp.Text = sFilterName;
			}

			// Called again at the end because the account and the format may have changed since
			// _SelectSubject computed the name.
			_UpdateFileName();
		}

		protected override void OnFormAcceptableChanged(EventArgs e)
		{
			m_aExportButton.Enabled = FormAcceptable;
			base.OnFormAcceptableChanged(e);
		}

		protected override bool OnFormAcceptable()
		{
			bool fAccept = base.OnFormAcceptable();

			// The order check applies only when both pickers are enabled and set: a from date five
			// days after the to date makes the form unacceptable, while an empty to date leaves it
			// acceptable.
			if (m_aFromDateComp.Enabled && m_aFromDateComp.Date > DateTime.MinValue &&
				m_aToDateComp.Enabled && m_aToDateComp.Date > DateTime.MinValue)
			{
				fAccept = fAccept && (m_aFromDateComp.Date <= m_aToDateComp.Date);
			}

			return fAccept;
		}

		protected override string OnFormValidate(object aObject)
		{
			// The masks are tested in order and only the first matching one is checked, so the
			// account must have the statement, payments, files or portfolio collection that the
			// subject needs. With no account selected, no check is made here.
			ImportExportSupports nSubject = _GetSubject();
			Acct vAcct = m_aAcctSelectorComp.SelectedAcct;
			if (vAcct != null)
			{
				if ((nSubject & ImportExportSupports.StmtMask) != 0)
				{
					if (vAcct.Stmt == null)
						return Txt.Get("ExportPanel_NeedAcctStmt");
				}
				else if ((nSubject & ImportExportSupports.PaymtMask) != 0)
				{
					if (vAcct.Paymts == null)
						return Txt.Get("ExportPanel_NeedAcctPaymts");
				}
				else if ((nSubject & ImportExportSupports.FileMask) != 0)
				{
					if (vAcct.Files == null)
						return Txt.Get("ExportPanel_NeedAcctFiles");
				}
				else if ((nSubject & ImportExportSupports.PortfMask) != 0)
				{
					if (vAcct.Portf == null)
						return Txt.Get("ExportPanel_NeedAcctPortf");
				}
			}
			// Null means the form is valid.
			return null;
		}
		#endregion

		#region Event handlers

		private void SubjectSelectorComp_ItemSelected(object sender, EventArgs e)
		{
			ImportExportSupports nSubject = _GetSubject();

			_SelectSubject(nSubject);
		}

		private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
		{
			_UpdateFileName();
		}

		private void FileFormatSelectorComp_ItemSelected(object sender, EventArgs e)
		{
			if (m_aFilterIdTextComp != null)
			{
				ImportExport vImportExport = m_aFileFormatSelectorComp.SelectedObject as ImportExport;
				// Shows the chosen filter's identifier, or clears the field when no ImportExport
				// is selected.
				m_aFilterIdTextComp.Text = vImportExport?.FilterIdentifier;
			}
			_UpdateFileName();
		}

		private void ExportButton_Click(object sender, EventArgs e)
		{
			// validate
			FormComponent vFormComp;
			// The click does its own validation; a non-null message is shown and stops the export.
			string sValidate = FormValidate(out vFormComp);
			if (sValidate != null)
			{
				ShowAlert(null, sValidate);
				return;
			}

			// The close action is a no-op, so the panel stays open after saving.
			m_aFileSaveComp.SaveFile(_ExportToPath, () => { });
		}

		/// <summary>
		/// SaveFile calls this with the path chosen by the user; the return value reports whether
		/// the export succeeded.
		/// </summary>
		private bool _ExportToPath(string sFilePath)
		{
			ImportExportSupports nSubject = _GetSubject();
			Acct vAcct = m_aAcctSelectorComp.SelectedAcct;

			ImportExport vImportExport = m_aFileFormatSelectorComp.SelectedObject as ImportExport;
			if (vImportExport == null)
				return false; // should not happen, because we validated first

			ImportExportResult eExportResult;
			try
			{
				// Each subject calls the matching ImportExport method with the data to export; a
				// subject not listed here yields Failure.
				switch (nSubject)
				{
				case ImportExportSupports.AcctSelector:
					eExportResult = vImportExport.ExportAccts(sFilePath, Model.Accts.GetAccts(AcctTypes.All, true, true));
					break;

				case ImportExportSupports.AcctStmt:
				{
					// filter periode
					SwiftDate vDateFrom = new SwiftDate(m_aFromDateComp.Date);
					SwiftDate vDateTo =   new SwiftDate(m_aToDateComp.Date);

					List<AcctStmtEntry> vEntries = new List<AcctStmtEntry>();
					// fetch slected entries (and SWIFt balance objects)
					SwiftBalance vStartBalance = vAcct.Stmt.Export(vDateFrom, vDateTo, false, vEntries);
					// Export fills vEntries for the period and returns the starting balance; a
					// null balance is reported with the no-entries message and returns false,
					// skipping the result text below.
					if (vStartBalance == null)
					{
						ShowInfo(null, Txt.Get("ExportPanel_NoStmtEntries"), null);
						return false;
					}

					// export 
					eExportResult = vImportExport.ExportStmt(sFilePath, vAcct, vStartBalance, vEntries);
					break;
				}

				case ImportExportSupports.PayeeSelector:
					// PayeeSelector exports debtors and creditors together, while PayerSelector
					// below exports creditors only.
					PayeeTypes nPayeeTypes = PayeeTypes.DebtorAndCreditor;
					eExportResult = vImportExport.ExportPayees(sFilePath, Model.Payees.GetPayees(nPayeeTypes, null));
					break;

				case ImportExportSupports.PayerSelector:
					eExportResult = vImportExport.ExportPayees(sFilePath, Model.Payees.GetPayees(PayeeTypes.Creditor, null));
					break;

				case ImportExportSupports.AcctPaymt:
					// Payments are selected by the STQueuedMask and STBatchSlave values passed to
					// GetPaymts.
					eExportResult = vImportExport.ExportPaymts(sFilePath, vAcct, vAcct.Paymts.GetPaymts(AcctPaymtState.STQueuedMask, AcctPaymtState.STBatchSlave));
					break;

				case ImportExportSupports.AcctPortf:
				{
					eExportResult = vImportExport.ExportPortfItems(sFilePath, vAcct, vAcct.Portf.GetPortfItems());
					break;
				}

				case ImportExportSupports.InvoiceSelector:
					eExportResult = vImportExport.ExportInvoices(sFilePath, Model.Invoices.GetInvoices());
					break;

				case ImportExportSupports.CategorySelector:
					eExportResult = vImportExport.ExportCategories(sFilePath, Model.Categories);
					break;

				default:
					eExportResult = ImportExportResult.Failure;
					break;
				}
			}
			catch (Exception e)
			{
				// Any exception from a filter is logged and reported as Failure.
				App.Singleton.Logging.Exception(e, "Export");
				eExportResult = ImportExportResult.Failure;
			}

			// inform
			string sFileName = Path.GetFileName(sFilePath);
			// GetExportResultText builds the message from the file name and the filter's
			// ErrorText; a null text means no message is shown.
			string sInfo = eExportResult.GetExportResultText(sFileName, vImportExport.ErrorText);
			if (sInfo != null)
			{
				ShowInfo(sFileName, sInfo, null);
			}

			// Settings are written only after success, so a failed attempt keeps the earlier
			// choices for the next fill-in.
			if (eExportResult.IsSuccess)
			{
				AppSettings vSettings = App.Singleton.Settings;
				vSettings.SetIntValue(SETTING_EXPORTSUBJECT, (int)nSubject);
				if (vAcct != null)
				{
					vSettings.SetIntValue(SETTING_EXPORTACCTOID, vAcct.OID);
				}
				vSettings.SetValue(SETTING_EXPORTFILTERNAME, vImportExport.FilterName);
			}

			return eExportResult.IsSuccess;
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Falls back to AcctStmt when nothing is selected, the same default OnFormFillIn uses.
		/// </summary>
		private ImportExportSupports _GetSubject()
		{
			object oWhat = m_aSubjectSelectorComp.SelectedObject;
			if (oWhat != null)
				return (ImportExportSupports)oWhat;

			return ImportExportSupports.AcctStmt;
		}

		/// <summary>
		/// Subjects not listed in the switch leave the visibility unchanged; disabling the date
		/// pickers also turns off the date-order check in OnFormAcceptable.
		/// </summary>
		private void _SelectSubject(ImportExportSupports nWhat)
		{
			switch (nWhat)
			{
			case ImportExportSupports.AcctStmt:
				m_aAcctHeader.Visible = true;
				m_aAcctSelectorComp.Visible = true;
				m_aAcctSelectorComp.Enabled = true;
				m_aDateRangeHeader.Visible = true;
				m_aDateRangeAdvice.Visible = true;
				m_aFromDateComp.Visible = true;
				m_aFromDateComp.Enabled = true;
				m_aToDateComp.Visible = true;
				m_aToDateComp.Enabled = true;
				break;

			case ImportExportSupports.AcctSelector:
			case ImportExportSupports.CategorySelector:
			case ImportExportSupports.PayeeSelector:
			case ImportExportSupports.PayerSelector:
			case ImportExportSupports.InvoiceSelector:
				m_aAcctHeader.Visible = false;
				m_aAcctSelectorComp.Visible = false;
				m_aAcctSelectorComp.Enabled = false;
				m_aDateRangeHeader.Visible = false;
				m_aDateRangeAdvice.Visible = false;
				m_aFromDateComp.Visible = false;
				m_aFromDateComp.Enabled = false;
				m_aToDateComp.Visible = false;
				m_aToDateComp.Enabled = false;
				break;

			case ImportExportSupports.AcctPaymt:
			case ImportExportSupports.AcctPortf:
				m_aAcctHeader.Visible = true;
				m_aAcctSelectorComp.Visible = true;
				m_aAcctSelectorComp.Enabled = true;
				m_aDateRangeHeader.Visible = false;
				m_aDateRangeAdvice.Visible = false;
				m_aFromDateComp.Visible = false;
				m_aFromDateComp.Enabled = false;
				m_aToDateComp.Visible = false;
				m_aToDateComp.Enabled = false;
				break;
			}

			// The format name shown before is written back after the list is replaced, so a format
			// of the same name can stay selected when the new subject offers it.
			string sFormatName = m_aFileFormatSelectorComp.Text;
			m_aFileFormatSelectorComp.SetObjects(ImportExportFactory.CreateAll(Model, nWhat).ToArray());
			m_aFileFormatSelectorComp.Text = sFormatName;

			_UpdateFileName();
		}

		/// <summary>
		/// Builds the proposed file name from the subject title, or the account number for
		/// statements, plus the filter's suffix; for example account number 12345 with suffix sta
		/// gives 12345.sta.
		/// </summary>
		private void _UpdateFileName()
		{
			ImportExportSupports nSubject = _GetSubject();
			Acct vAcct = m_aAcctSelectorComp.SelectedAcct;

			string sFileName = ImportExport.GetTitle(nSubject);
			string sExtension = null;
			string sMimeType = "*/*";
			if (nSubject == ImportExportSupports.AcctStmt && vAcct != null && !String.IsNullOrEmpty(vAcct.AcctNo))
			{
				sFileName = vAcct.AcctNo;
			}

			ImportExport vImportExport = (ImportExport)m_aFileFormatSelectorComp.SelectedObject;
			if (vImportExport != null)
			{
				sExtension = "." + vImportExport.FilterSuffix;
				sFileName += sExtension;
				if (!String.IsNullOrEmpty(vImportExport.MimeType))
				{
					sMimeType = vImportExport.MimeType;
				}
			}

			m_aFileSaveComp.Text = sFileName;
			m_aFileSaveComp.DefaultFileNameExtension = sExtension;
			m_aFileSaveComp.MimeType = sMimeType;
		}

		#endregion

		/// <summary>
		/// Builds the subject list in the order shown. Payees, payers and payments need orders
		/// enabled plus their own OEM switch, while invoices and categories each depend on a single
		/// switch. Statements and portfolio are always listed, and accounts only when the session
		/// model already has accounts.
		/// </summary>
		private static FormSelectorItem[] _GetSelectorItems()
		{
			var vItems = new List<FormSelectorItem>();

			void __Add(ImportExportSupports nWhat)
			{
				// Each item carries the subject value as its object, which _GetSubject casts back,
				// and an icon name built from the subject's view name.
				var vFormItem = new FormSelectorItem(nWhat, ImportExport.GetTitle(nWhat), null, ICONNAME_VIEWICONPREFIX + ViewName.GetViewName(ImportExport.GetViewID(nWhat)), null, FormSelectorItemFlags.IsSelectable | FormSelectorItemFlags.IsExpandable);
				vItems.Add(vFormItem);
			}

			__Add(ImportExportSupports.AcctStmt);

			if (!ModelOEM.NoOrders)
			{
				if (!ModelOEM.NoPayees)
				{
					__Add(ImportExportSupports.PayeeSelector);
				}
				if (!ModelOEM.NoPayers)
				{
					__Add(ImportExportSupports.PayerSelector);
				}
				if (!ModelOEM.NoAcctPaymts)
				{
					__Add(ImportExportSupports.AcctPaymt);
				}
			}

			if (!ModelOEM.NoInvoices)
			{
				__Add(ImportExportSupports.InvoiceSelector);
			}

			if (!ModelOEM.NoCategories)
			{
				__Add(ImportExportSupports.CategorySelector);
			}

			__Add(ImportExportSupports.AcctPortf);

			if (ModelSession.Singleton.Model.Accts.Count > 0)
				__Add(ImportExportSupports.AcctSelector);

			return vItems.ToArray();
		}

		#region Fields

		#region Form components
		private FormSelectorComponent m_aSubjectSelectorComp;
		/// <summary>
		/// Headers and advice text are kept in fields so _SelectSubject can show or hide them
		/// together with their controls.
		/// </summary>
		private FormComponent m_aAcctHeader;
		private AcctSelectorComponent m_aAcctSelectorComp;
		private FormComponent m_aDateRangeHeader;
		private FormComponent m_aDateRangeAdvice;
		private FormDateComponent m_aFromDateComp;
		private FormDateComponent m_aToDateComp;
		private FormSelectorComponent m_aFileFormatSelectorComp;
		/// <summary>
		/// Null unless created on Android or iOS; see OnFormCreate.
		/// </summary>
		private FormTextComponent m_aFilterIdTextComp;
		private FormFileSaveComponent m_aFileSaveComp;
		private FormActionButtonComponent m_aExportButton;
		#endregion

		#endregion
	}
}
