using System;

using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	///  Import statement entries from a LBB Credit Card CSV file.
	/// </summary>
	public class ImportExportCreditCardLbbCsv : ImportExportCsv
	{
		#region Private variables

		/// <summary>
		///  Previous statement entry being imported.
		/// </summary>
		private AcctStmtEntry m_aPrevStmtEntry = null;

		#endregion

		#region Construction and destruction

		//---------------------------------------------------------------------
		/// <summary>
		///  Create a statement import-export file instance.
		/// </summary>
		//---------------------------------------------------------------------
		public ImportExportCreditCardLbbCsv()
		{
			// Supports.
			//
			Supports = ImportExportSupports.ImportStmt;
			FilterName = "LBB/Amazon/AirBerlin/ADAC Kreditkartenumsätze CSV";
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
			return true;
		}

		//---------------------------------------------------------------------
		/// <summary>
		///  Convert a CSV entry into a statement entry.
		/// </summary>
		//---------------------------------------------------------------------
		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			// Columns are read by position: 1 receipt date, 2 posting date, 3 card holder or text,
			// 6 the amount in EUR.
			string sCardHldr = Model.Trim(aCsv[3]);
			string sValue = Model.Trim(aCsv[6]); // EUR

			// Skip orginal value entries.
			//
			if (string.IsNullOrEmpty(sValue) && m_aPrevStmtEntry != null)
			{
				// Add to previous.
				//
				m_aPrevStmtEntry.AppendPaymtPurpose(sCardHldr);

				return ImportExportErrorCode.Continue;
			}

			// Document date.
			string sDate = aCsv[1];
			string sPostDate = aCsv[2];

			// Lines without both dates are skipped, which also skips header and trailer lines.
			if (string.IsNullOrEmpty(sDate) || string.IsNullOrEmpty(sPostDate))
				return ImportExportErrorCode.Continue;

			SwiftDate dDocument = ParseDate(sDate, "DMY");
			SwiftDate dPost = ParseDate(sPostDate, "DMY");

			if (dDocument == SwiftDate.NullDate || dPost == SwiftDate.NullDate)
				return ImportExportErrorCode.Error;

			// Value.
			//
			decimal nValue = ParseValue(sValue, false);

			// Build statement entry.
			//
			aStmtEntry.EntryDate = dDocument; // use document date, not post date.
			aStmtEntry.ValueDate = dPost;

			aStmtEntry.PaymtPurpose = new SwiftTextLines(sCardHldr);
			aStmtEntry.Amount = Math.Abs(nValue);
			aStmtEntry.Debit = nValue < 0;


			// Remember last entry.
			//
			m_aPrevStmtEntry = aStmtEntry;

			return ImportExportErrorCode.OK;
		}

		/// <summary>
		///  Clean up after reading statement CSV file.
		/// </summary>
		protected override void FinishReadStmtCsv(Acct aAcct, System.Collections.IList vStmtEntries)
		{
			// Reset last entry.
			//
			m_aPrevStmtEntry = null;
		}

		#endregion
	}
}
