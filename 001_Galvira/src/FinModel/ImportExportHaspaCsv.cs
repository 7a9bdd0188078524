using System;

using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	///  Import statement entries from a HaSpa Visa CSV file.
	/// </summary>
	public class ImportExportHaspaCsv : ImportExportCsv
	{
		#region Construction and destruction

		//---------------------------------------------------------------------
		/// <summary>
		///  Create a statement import-export file instance.
		/// </summary>
		//---------------------------------------------------------------------
		public ImportExportHaspaCsv()
		{
			// Supports.
			//
			Supports = ImportExportSupports.ImportStmt;
			FilterName = "HaSpa CSV";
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

			// Both the booking date and amount columns must be present, otherwise the file is
			// rejected.
			int iDate = aCsvFile.IndexOf("Buchung");
			int iValue = aCsvFile.IndexOf("Betrag in Euro EUR");

			if (iDate < 0 || iValue < 0)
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
			string sNotedDay = Model.Trim(aCsv["Buchung"]);
			string sValueDay = Model.Trim(aCsv["Wert"]);
			string sComment = Model.Trim(aCsv["Verwendungszweck"]);
			string sValue = Model.Trim(aCsv["Betrag in Euro EUR"]);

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

			// Negative amounts are debits; the amount is always stored positive.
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

			if (sComment != null)
				aStmtEntry.PaymtPurpose = new SwiftTextLines(sComment);

			return ImportExportErrorCode.OK;
		}

		#endregion
	}
}
