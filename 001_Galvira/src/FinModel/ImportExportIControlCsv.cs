using System;
using System.Text;

using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	///  Import statement entries from a iControl U2 CSV file.
	/// </summary>
	public class ImportExportIControlCsv : ImportExportCsv
	{
		#region Construction and destruction

		//---------------------------------------------------------------------
		/// <summary>
		///  Create a statement import-export file instance.
		/// </summary>
		//---------------------------------------------------------------------
		public ImportExportIControlCsv()
		{
			// Supports.
			//
			Supports = ImportExportSupports.ImportStmt;
			FilterName = "iControl CSV";
		}

		#endregion

		#region Protected methods

		/// <summary>
		///  Create a CSV value reader.
		/// </summary>
		protected override CsvFile CreateStmtCsv()
		{
			// iControl ships a CSV encoded with UTF-8 and a BOM marker.
			return new CsvFile() { Encoding = Encoding.UTF8 };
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
			// Positive values are credits, negative debits.
			//
			string sNotedDate = Model.Trim(aCsv["tx_date"]); // Booking date.
			string sValueDate = Model.Trim(aCsv["valudate"]); // Value date.
			string sValue = Model.Trim(aCsv["amount"]);

			// Validate CSV input data.
			//
			if (sNotedDate == null || sValue == null)
				return ImportExportErrorCode.Error;

			// Values.
			//
			SwiftDate dEntryDate = ParseDate(sNotedDate, "DMY");

			SwiftDate dValueDate;
			if (sValueDate != null)
				dValueDate = ParseDate(sValueDate, "DMY");
			else
				dValueDate = dEntryDate;

			// Copy into statement entry.
			//
			aStmtEntry.EntryDate = dEntryDate;
			aStmtEntry.ValueDate = dValueDate;

			decimal nValue = ParseValue(sValue, false);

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

			// The GV or SWIFT (two digit) transaction code to Galvira code.
			//
			string sGVCode = Model.Trim(aCsv["gvcode"]);
			// The GV code is mapped to the app's own transaction code, which the CAMT export turns
			// back into a GVC.
			aStmtEntry.TransactionCode = AcctStmtEntryHelper.GetTranCodeFromZkaTranCode(sGVCode);


			// Both name parts are joined with no separator in between.
			aStmtEntry.PayeePayerName = Model.Trim(aCsv["othername1"]) + Model.Trim(aCsv["othername2"]);
			aStmtEntry.PayeePayerAcctNo = Model.Trim(aCsv["othernumber"]);
			aStmtEntry.PayeePayerBankCode = Model.Trim(aCsv["otherblz"]);
			aStmtEntry.EntryText = Model.Trim(aCsv["tx_type"]);
			aStmtEntry.Primanota = Model.Trim(aCsv["primanota"]);
			aStmtEntry.Notes = Model.Trim(aCsv["comment"]);

			aStmtEntry.PaymtPurpose = new SwiftTextLines(Model.Trim(aCsv["description"]));

			aStmtEntry.UserCategory = Model.Trim(aCsv["category_name"]);

			return ImportExportErrorCode.OK;
		}

		#endregion
	}
}
