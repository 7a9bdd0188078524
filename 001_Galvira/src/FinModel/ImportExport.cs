using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>
	///  Base of all import and export file formats. A format names itself (FilterName,
	///  FilterSuffix, FilterWildcards), tells what it supports (Supports) and overrides the On*
	///  methods of the subjects it reads or writes; the public methods open the file and hand
	///  imported objects to the model.
	/// </summary>
	public abstract class ImportExport
	{
		#region Construction and destruction

		private string m_sFilterName;
		private string m_sFilterSuffix;
		private string m_sFilterWildcards;
		private string m_sErrorText;
		private ImportExportSupports m_nSupports;

		// Text files other than XML are read and written in Windows-1252.
		static ImportExport()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		protected ImportExport()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		///  Name shown in the format list; also the name the panels save and restore.
		/// </summary>
		public string FilterName
		{
			get { return m_sFilterName; }
			set { m_sFilterName = value; }
		}

		/// <summary>
		///  File suffix without the dot.
		/// </summary>
		public string FilterSuffix
		{
			get { return m_sFilterSuffix; }
			set { m_sFilterSuffix = value; }
		}

		/// <summary>
		///  File name patterns separated by ';', e.g. "*.sta;*.940"; empty means "*." + FilterSuffix.
		/// </summary>
		public string FilterWildcards
		{
			get { return String.IsNullOrEmpty(m_sFilterWildcards) ? "*." + m_sFilterSuffix : m_sFilterWildcards; }
			set { m_sFilterWildcards = value; }
		}

		/// <summary>
		///  The subjects this format can read or write.
		/// </summary>
		public ImportExportSupports Supports
		{
			get { return m_nSupports; }
			set { m_nSupports = value; }
		}

		/// <summary>
		///  Why the last import or export failed; null if the format gave no reason.
		/// </summary>
		public string ErrorText
		{
			get { return m_sErrorText; }
		}

		/// <summary>
		///  The format's class name, shown beside the format choice.
		/// </summary>
		public virtual string FilterIdentifier
		{
			get { return GetType().Name; }
		}

		/// <summary>
		///  MIME type of the written file.
		/// </summary>
		public virtual string MimeType
		{
			get
			{
				switch (m_sFilterSuffix)
				{
				case "xml": return "application/xml";
				case "json": return "application/json";
				case "csv": return "text/csv";
				default: return "text/plain";
				}
			}
		}

		public override string ToString()
		{
			return m_sFilterName;
		}

		/// <summary>
		///  The suffixes of FilterWildcards, for the file picker.
		/// </summary>
		public string[] GetAllowedFileTypes()
		{
			List<string> vTypes = new List<string>();
			foreach (string sWildcard in FilterWildcards.Split(';'))
			{
				int nDot = sWildcard.LastIndexOf('.');
				vTypes.Add(nDot >= 0 ? sWildcard.Substring(nDot + 1) : sWildcard);
			}
			return vTypes.ToArray();
		}

		protected void SetErrorText(string sErrorText)
		{
			m_sErrorText = sErrorText;
		}

		/// <summary>
		///  XML is read and written in UTF-8, the other text formats in Windows-1252.
		/// </summary>
		protected virtual Encoding FileEncoding
		{
			get { return m_sFilterSuffix == "xml" ? Encoding.UTF8 : Encoding.GetEncoding(1252); }
		}

		#endregion

		#region Format list

		/// <summary>
		///  Every format that supports one of the subjects in nWhat, for the format selector.
		/// </summary>
		public static object[] GetFilters(ImportExportSupports nWhat)
		{
			return ImportExportFactory.CreateAll(null, nWhat).ToArray();
		}

		/// <summary>
		///  The name of a subject of the import and export panels, e.g. "Kontoauszüge".
		/// </summary>
		public static string GetTitle(ImportExportSupports nWhat)
		{
			return Txt.Get("ImportExport_Title" + _GetSubjectName(nWhat));
		}

		/// <summary>
		///  The view that shows a subject (whose icon the subject lists show).
		/// </summary>
		public static ViewID GetViewID(ImportExportSupports nWhat)
		{
			switch (nWhat)
			{
			case ImportExportSupports.AcctStatement:
			case ImportExportSupports.BankStatement:
			case ImportExportSupports.AcctStmt:			return ViewID.Acct;
			case ImportExportSupports.AcctPaymts:
			case ImportExportSupports.AcctPaymt:			return ViewID.Payments;
			case ImportExportSupports.AcctOrders:			return ViewID.Outbox;
			case ImportExportSupports.ScheduledPayments:	return ViewID.StandingOrders;
			case ImportExportSupports.OutgoingPayments:
			case ImportExportSupports.PayeeSelector:
			case ImportExportSupports.PayerSelector:		return ViewID.Payees;
			case ImportExportSupports.Category:
			case ImportExportSupports.CategorySelector:		return ViewID.Categories;
			case ImportExportSupports.Portfolio:
			case ImportExportSupports.PortfolioGroup:
			case ImportExportSupports.AcctPortf:			return ViewID.Portfolio;
			case ImportExportSupports.AcctFile:
			case ImportExportSupports.CustomerFile:			return ViewID.Files;
			case ImportExportSupports.AcctSelector:			return ViewID.Home;
			}
			return ViewID.None;
		}

		private static string _GetSubjectName(ImportExportSupports nWhat)
		{
			switch (nWhat)
			{
			case ImportExportSupports.AcctStatement:		return "AcctStatement";
			case ImportExportSupports.BankStatement:		return "BankStatement";
			case ImportExportSupports.AcctPaymts:			return "AcctPaymts";
			case ImportExportSupports.AcctOrders:			return "AcctOrders";
			case ImportExportSupports.OutgoingPayments:		return "OutgoingPayments";
			case ImportExportSupports.Category:				return "Category";
			case ImportExportSupports.ScheduledPayments:	return "ScheduledPayments";
			case ImportExportSupports.InvoicesPayable:		return "InvoicesPayable";
			case ImportExportSupports.Portfolio:			return "Portfolio";
			case ImportExportSupports.PortfolioGroup:		return "PortfolioGroup";
			case ImportExportSupports.AcctFile:				return "AcctFile";
			case ImportExportSupports.CustomerFile:			return "CustomerFile";
			case ImportExportSupports.AcctStmt:				return "AcctStmt";
			case ImportExportSupports.AcctPaymt:			return "AcctPaymt";
			case ImportExportSupports.AcctSelector:			return "AcctSelector";
			case ImportExportSupports.CategorySelector:		return "CategorySelector";
			case ImportExportSupports.PayeeSelector:		return "PayeeSelector";
			case ImportExportSupports.PayerSelector:		return "PayerSelector";
			case ImportExportSupports.InvoiceSelector:		return "InvoiceSelector";
			case ImportExportSupports.AcctPortf:			return "AcctPortf";
			}
			return nWhat.ToString();
		}

		#endregion

		#region Subjects of the import panel

		/// <summary>
		///  Reads sFilename as a subject of the import panel: a statement into aAcct, a file of
		///  statements or payments for the accounts of aModel, payments of aAcct, payees or
		///  categories. BadFile if this format does not read the subject.
		/// </summary>
		public ImportExportResult Import(ImportExportSupports nWhat, string sFilename, Model aModel, Acct aAcct)
		{
			m_sErrorText = null;
			if ((m_nSupports & nWhat) != 0)
			{
				switch (nWhat)
				{
				case ImportExportSupports.AcctStatement:	return ImportStmt(sFilename, aAcct);
				case ImportExportSupports.BankStatement:	return ImportStmtFile(sFilename, aModel);
				case ImportExportSupports.AcctPaymts:		return ImportPaymts(sFilename, aAcct);
				case ImportExportSupports.AcctOrders:		return ImportPaymtsFile(sFilename, aModel);
				case ImportExportSupports.OutgoingPayments:	return ImportPayees(sFilename, aModel.Payees);
				case ImportExportSupports.Category:			return ImportCategories(sFilename, aModel.Categories);
				}
			}
			SetErrorText(Txt.Format("ImportExport_SubjectNotRead", FilterName, GetTitle(nWhat)));
			return ImportExportResult.BadFile;
		}

		#endregion

		#region Statements

		/// <summary>
		///  Reads the statement file sFilename into aAcct: new entries are merged as a download
		///  would merge them, and the statement and accounts are saved.
		/// </summary>
		public ImportExportResult ImportStmt(string sFilename, Acct aAcct)
		{
			m_sErrorText = null;
			List<AcctStmtEntry> vStmtEntries = new List<AcctStmtEntry>();
			SwiftBalance aStmtBalance;
			ImportExportResult nResult = OnImportStmt(sFilename, aAcct, vStmtEntries, out aStmtBalance);
			if (nResult == ImportExportResult.Success)
			{
				AcctStmt aStmt = aAcct.Stmt;
				aStmt.ImportDownloadNew(vStmtEntries, aStmtBalance);
				aStmt.Save();
				aAcct.Model.Accts.Save();
			}
			return nResult;
		}

		/// <summary>
		///  Reads a file of statements for several accounts, each matched to its account.
		/// </summary>
		public ImportExportResult ImportStmtFile(string sFilename, Model aModel)
		{
			m_sErrorText = null;
			return OnImportStmtFile(sFilename, aModel);
		}

		/// <summary>
		///  Writes the entries vStmtEntries of aAcct, starting with aOpeningBalance.
		/// </summary>
		public ImportExportResult ExportStmt(string sFilename, Acct aAcct, SwiftBalance aOpeningBalance, IList vStmtEntries)
		{
			m_sErrorText = null;
			return OnExportStmt(sFilename, aAcct, aOpeningBalance, vStmtEntries);
		}

		protected virtual ImportExportResult OnImportStmt(string sFilename, Acct aAcct, IList vStmtEntries, out SwiftBalance aStmtBalance)
		{
			using (StreamReader aReader = new StreamReader(sFilename, FileEncoding, true))
			{
				return OnImportStmt(aReader, aAcct, vStmtEntries, out aStmtBalance);
			}
		}

		protected virtual ImportExportResult OnExportStmt(string sFilename, Acct aAcct, SwiftBalance aOpeningBalance, IList vStmtEntries)
		{
			using (StreamWriter aWriter = new StreamWriter(sFilename, false, FileEncoding))
			{
				return OnExportStmt(aWriter, aAcct, aOpeningBalance, vStmtEntries);
			}
		}

		protected virtual ImportExportResult OnImportStmt(TextReader aReader, Acct aAcct, IList vStmtEntries, out SwiftBalance aStmtBalance)
		{
			aStmtBalance = null;
			return ImportExportResult.BadFile;
		}

		protected virtual ImportExportResult OnExportStmt(TextWriter aWriter, Acct aAcct, SwiftBalance aOpeningBalance, IList vStmtEntries)
		{
			return ImportExportResult.BadFile;
		}

		protected virtual ImportExportResult OnImportStmtFile(string sFilename, Model aModel)
		{
			return ImportExportResult.BadFile;
		}

		#endregion

		#region Payments, payees, accounts, categories

		public virtual ImportExportResult ImportPaymts(string sFilename, Acct aAcct)
		{
			return ImportExportResult.BadFile;
		}

		public ImportExportResult ImportPaymtsFile(string sFilename, Model aModel)
		{
			m_sErrorText = null;
			return OnImportPaymtsFile(sFilename, aModel);
		}

		protected virtual ImportExportResult OnImportPaymtsFile(string sFilename, Model aModel)
		{
			return ImportExportResult.BadFile;
		}

		/// <summary>
		///  Writes the payments vPaymts (AcctPaymt objects) of aAcct.
		/// </summary>
		public virtual ImportExportResult ExportPaymts(string sFilename, Acct aAcct, IEnumerable vPaymts)
		{
			return ImportExportResult.BadFile;
		}

		public virtual ImportExportResult ImportPayees(string sFilename, Payees vPayees)
		{
			return ImportExportResult.BadFile;
		}

		public virtual ImportExportResult ExportPayees(string sFilename, IEnumerable vPayees)
		{
			return ImportExportResult.BadFile;
		}

		public virtual ImportExportResult ExportAccts(string sFilename, IEnumerable vAccts)
		{
			return ImportExportResult.BadFile;
		}

		/// <summary>
		///  Writes the securities of a portfolio account, or invoices; no format writes them yet.
		/// </summary>
		public virtual ImportExportResult ExportPortfItems(string sFilename, Acct aAcct, AcctPortfItem[] vItems)
		{
			return ImportExportResult.BadFile;
		}

		public virtual ImportExportResult ExportInvoices(string sFilename, IEnumerable vInvoices)
		{
			return ImportExportResult.BadFile;
		}

		public virtual ImportExportResult ImportCategories(string sFilename, Categories vCategories)
		{
			return ImportExportResult.BadFile;
		}

		public virtual ImportExportResult ExportCategories(string sFilename, Categories vCategories)
		{
			return ImportExportResult.BadFile;
		}

		#endregion
	}
}
