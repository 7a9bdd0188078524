/*
 * Configures the QIF importer and exporter for WISO Mein Geld files by choosing its date format
 * and reader flags; all reading and writing is inherited from ImportExportQIF.
 */
using Galvira.Qif;
using Galvira.Util;
using Galvira.Swift;

namespace Galvira.FinModel
{
    /// <summary>
    /// Mein Geld Quicken Interchange Format (QIF)
    /// </summary>
    public class ImportExportMeinGeldQIF: ImportExportQIF
    {
        public ImportExportMeinGeldQIF()
        {
            FilterName = "WISO Mein Geld QIF";
            Supports = ImportExportSupports.ImportStmt | ImportExportSupports.ExportStmt;
            DefaultQifDateFormat = Galvira.Qif.QifDateFormat.WisoMeinGeld;
            QifReaderFlags = Galvira.Qif.QifReaderFlags.WisoMeinGeld;
        }
    }
}
