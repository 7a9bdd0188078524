using System;
using System.Xml.Serialization;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
    public enum ImportExportResult
    {
        Success, Cancelled, 
        /// <summary>
        /// The value 2 is not used.
        /// </summary>
        BadFile = 3
    }

    public enum ImportExportErrorCode
    {
        OK = 0, Error = 1, Continue = 2
    }

    [Flags]
    public enum ImportExportSupports
    {
        None = 0,
        ImportStmt = 0x0001,        ExportStmt = 0x0002,
        ImportPaymts = 0x0004,      ExportPaymts = 0x0008,
        ImportAccts = 0x0010,       ExportAccts = 0x0020,
        ImportPayees = 0x0040,      ExportPayees = 0x0080,
        ImportCategories = 0x0100,  ExportCategories = 0x0200,
        ImportStmtFile = 0x1000,    ImportPaymtsFile = 0x2000,
        /// <summary>
        /// NeedAcct covers the statement and payment bits, the operations that need an account.
        /// </summary>
        NeedAcct = 0x000F,

        /// <summary>
        /// The subjects the import panel offers, each the bits of the operation that reads it.
        /// Subjects no format reads have a bit of their own.
        /// </summary>
        AcctStatement = ImportStmt,         BankStatement = ImportStmtFile,
        AcctPaymts = ImportPaymts,          AcctOrders = ImportPaymtsFile,
        OutgoingPayments = ImportPayees,    Category = ImportCategories,
        ScheduledPayments = 0x010000,       InvoicesPayable = 0x020000,
        Portfolio = 0x040000,               PortfolioGroup = 0x080000,
        AcctFile = 0x100000,                CustomerFile = 0x200000,

        /// <summary>
        /// The subjects the export panel offers; payers are written as payees are.
        /// </summary>
        AcctStmt = ExportStmt,              AcctPaymt = ExportPaymts,
        AcctSelector = ExportAccts,         CategorySelector = ExportCategories,
        PayeeSelector = ExportPayees,       PayerSelector = ExportPayees | 0x400000,
        InvoiceSelector = 0x800000,         AcctPortf = 0x1000000,

        StmtMask = ImportStmt | ExportStmt | ImportStmtFile,
        PaymtMask = ImportPaymts | ExportPaymts | ImportPaymtsFile,
        FileMask = AcctFile | CustomerFile,
        PortfMask = Portfolio | PortfolioGroup | AcctPortf
    }

    /// <summary>
    /// What the import and export panels ask of a result.
    /// </summary>
    public static class ImportExportResultExtensions
    {
        extension(ImportExportResult nResult)
        {
            public static ImportExportResult Failure => ImportExportResult.BadFile;

            public bool IsSuccess => nResult == ImportExportResult.Success;

            /// <summary>
            /// The message after reading sSubject, with the format's reason of a failure; null
            /// if the person cancelled.
            /// </summary>
            public string GetImportResultText(string sSubject, string sErrorText = null)
            {
                return _GetResultText(nResult, "ImportExport_ImportSucceeded", "ImportExport_ImportFailed", sSubject, sErrorText);
            }

            public string GetExportResultText(string sFileName, string sErrorText = null)
            {
                return _GetResultText(nResult, "ImportExport_ExportSucceeded", "ImportExport_ExportFailed", sFileName, sErrorText);
            }
        }

        private static string _GetResultText(ImportExportResult nResult, string sSucceeded, string sFailed, string sName, string sErrorText)
        {
            switch (nResult)
            {
                case ImportExportResult.Success:
                    return Txt.Format(sSucceeded, sName);
                case ImportExportResult.Cancelled:
                    return null;
            }
            string sText = Txt.Format(sFailed, sName);
            return String.IsNullOrEmpty(sErrorText) ? sText : sText + Environment.NewLine + sErrorText;
        }
    }
}
