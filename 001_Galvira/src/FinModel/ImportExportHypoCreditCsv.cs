using System;

using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	///  Import statement entries from a Hypo Credit Card CSV file.
	/// </summary>
	public class ImportExportHypoCreditCsv : ImportExportCsv
	{
		#region Construction and destruction

		//---------------------------------------------------------------------
		/// <summary>
		///  Create a statement import-export file instance.
		/// </summary>
		//---------------------------------------------------------------------
		public ImportExportHypoCreditCsv()
		{
			// Supports.
			//
			Supports = ImportExportSupports.ImportStmt;
			FilterName = "HypoVereinsbank Kreditkarte CSV";
		}

		#endregion

		#region Protected methods

		//---------------------------------------------------------------------
		/// <summary>
		///  Begin reading statement CSV file.
		/// </summary>
		//---------------------------------------------------------------------
		protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			// Read column header line.
			//
			aCsvFile.ReadHeader();

			// Rejects the file unless the receipt day, document date and amount columns are all
			// present.
			int iEntryDay = aCsvFile.IndexOf("Eingangstag");
			int iValueDay = aCsvFile.IndexOf("Belegdatum");
			int iValue = aCsvFile.IndexOf("Betrag");

			if (iEntryDay < 0 || iValueDay < 0 || iValue < 0)
				return false;

			return true;
		}

		//---------------------------------------------------------------------
		/// <summary>
		///  Convert a CSV entry into a statement entry.
		/// </summary>
		//---------------------------------------------------------------------
		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			// String values.
			//
			string sNotedDay = Model.Trim(aCsv["Eingangstag"]);
			string sValueDay = Model.Trim(aCsv["Belegdatum"]);
			string sComment = Model.Trim(aCsv["Text/Verwendungszweck"]);
			string sValue = Model.Trim(aCsv["Betrag"]);
			string sIsoCurr = Model.Trim(aCsv["Waehrung"]);

			// Validate CSV input data.
			//
			if (sNotedDay == null || sValueDay == null || sValue == null)
				return ImportExportErrorCode.Error;

			// Values.
			//
			SwiftDate dNotedDay = ParseDate(sNotedDay, "DMY");
			SwiftDate dValueDay = ParseDate(sValueDay, "DMY");
			decimal nValue = ParseValue(sValue, false);

			// Copy into statement entry.
			//
			aStmtEntry.EntryDate = dNotedDay; // Booking date.
			aStmtEntry.ValueDate = dValueDay; // Value date.

			if (nValue < 0)
			{
				aStmtEntry.Amount = -nValue;
				aStmtEntry.Debit = true;
			}
			else
			{
				aStmtEntry.Amount = nValue;
				aStmtEntry.Debit = false;
			}

			// Without a currency column value the entry keeps its default currency.
			if (sIsoCurr != null)
				aStmtEntry.CurrencyCode = sIsoCurr;

			// Rows without text keep the entry's existing purpose.
			if (sComment != null)
				aStmtEntry.PaymtPurpose = new SwiftTextLines(sComment);

			return ImportExportErrorCode.OK;
		}

		#endregion
	}
}
