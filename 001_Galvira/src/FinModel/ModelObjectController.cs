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
        NeedAcct = 0x000F
    }
}
