using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/// <summary>
	///  Creates the import and export formats, in the order the format lists show them.
	/// </summary>
	public static class ImportExportFactory
	{
		/// <summary>
		///  Every format that supports one of the subjects in nWhat.
		/// </summary>
		public static List<ImportExport> CreateAll(Model aModel, ImportExportSupports nWhat)
		{
			ImportExport[] vAll = new ImportExport[] {
				new ImportExportMT940(),
				new ImportExportCAMT(),
				new ImportExportSupa(),
				new ImportExportJson(),
				new ImportExportQIF(),
				new ImportExportMeinGeldQIF(),
				new ImportExportTabCategories(),
				new ImportExportDTAZV(),
				new ImportExportMoneyMoneyCsv(),
				new ImportExportOutbankCsv(),
				new ImportExportOutbankMacCsv(),
				new ImportExportStarMoney(),
				new ImportExportStarMoneyMacCsv(),
				new ImportExportMoneyplex(),
				new ImportExportTOnlineBanking(false),
				new ImportExportTOnlineBanking(true),
				new ImportExportMeinGeldPayees(),
				new ImportExportVRNetWorldPayees(),
				new ImportExportBarclaysCsv(),
				new ImportExportCreditCardLbbCsv(),
				new ImportExportDKB(),
				new ImportExportHaspaCsv(),
				new ImportExportHypoCreditCsv(),
				new ImportExportIControlCsv(),
				new ImportExportINGDiBa(),
				new ImportExportKalixaCsv(),
				new ImportExportMilesMoreCsv(),
				new ImportExportMoneyBookersCsv(),
				new ImportExportPaybackVisa(),
				new ImportExportPayPalCsv(),
				new ImportExportPostbank(),
			};

			List<ImportExport> vFormats = new List<ImportExport>();
			foreach (ImportExport aFormat in vAll)
			{
				if ((aFormat.Supports & nWhat) != 0)
					vFormats.Add(aFormat);
			}
			return vFormats;
		}
	}
}
