using System;

using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	///  Import statement entries from a Credit Card CSV file.
	/// </summary>
	public class ImportExportDKB : ImportExportCsv
	{
		#region Private variables

		/// <summary>
		///  Balance line balance.
		/// </summary>
		private SwiftBalance m_aBalance = null;

		#endregion

		#region Construction and destruction

		/// <summary>
		///  Create a statement import-export file instance.
		/// </summary>
		public ImportExportDKB()
		{
			// Supports.
			//
			Supports = ImportExportSupports.ImportStmt;
			FilterName = "DKB Umsatzdaten CSV";
		}

		#endregion

		#region Protected methods

		/// <summary>
		///  Begin reading statement CSV file.
		/// </summary>
		protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			// Cleared first so a file without balance lines reports no balance from an earlier
			// import.
			m_aBalance = null;

			// Read file until statement header has been found.
			//
			string sBalanceValue = null;
			string sBalanceDate = null;
			bool fReadTitleId = true;

			// Lines before the "Umsatz abgerechnet" line carry the balance and its date; the file
			// is rejected if that line never comes.
			while (fReadTitleId)
			{
				// Read next line.
				//
				CsvValues aCsv = aCsvFile.ReadLine();
				if (aCsv == null)
					return false;

				switch (aCsv[0])
				{
				case "Saldo:":
					sBalanceValue = Model.Trim(aCsv[1]);
					break;

				case "Datum:":
					sBalanceDate = Model.Trim(aCsv[1]);
					break;

				case "Umsatz abgerechnet":
					fReadTitleId = false;
					break;
				}
			}

			// Kontostand:
			//
			if (sBalanceValue != null && sBalanceDate != null)
			{
				m_aBalance = _ParseBalance(sBalanceValue, sBalanceDate);
			}

			return true;
		}

		/// <summary>
		///  Convert a CSV entry into a statement entry.
		/// </summary>
		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			// Column 1 is the posting date and column 2 the receipt date, which becomes the entry
			// date.
			string sDate = aCsv[2];
			string sPostDate = aCsv[1];

			if (string.IsNullOrEmpty(sDate) || string.IsNullOrEmpty(sPostDate))
				return ImportExportErrorCode.Continue;

			SwiftDate dDocument = ParseDate(aCsv[2], "DMY");
			SwiftDate dPost = ParseDate(aCsv[1], "DMY");
			string sPayee = Model.Trim(aCsv[3]);

			if (dDocument == SwiftDate.NullDate || dPost == SwiftDate.NullDate)
				return ImportExportErrorCode.Error;

			// Value.
			//
			string sValue = aCsv[4]; // EUR

			if (string.IsNullOrEmpty(sValue))
				return ImportExportErrorCode.Error;

			decimal nValue = ParseValue(sValue, false);

			// Build statement entry.
			//
			aStmtEntry.EntryDate = dDocument; // use document date, not post date.
			aStmtEntry.ValueDate = dPost;

			aStmtEntry.PaymtPurpose = new SwiftTextLines(sPayee);
			aStmtEntry.Amount = Math.Abs(nValue);
			aStmtEntry.Debit = nValue < 0;

			return ImportExportErrorCode.OK;
		}

		/// <summary>
		///  Get final closing balance.
		/// </summary>
		protected override SwiftBalance GetFinalClosingBalance()
		{
			return m_aBalance;
		}

		#endregion

		#region Private methods

		/// <summary>
		///  Parse a balance.
		/// </summary>
		private SwiftBalance _ParseBalance(string sBalanceValue, string sBalanceDate)
		{
			// Value+Curr.
			//
			string[] vBalVC = sBalanceValue.Split();

			if (vBalVC.Length != 2)
				return null;

			// Validate currency.
			//
			if (!Model.IsValidCurrencyCode(vBalVC[1]))
				return null;

			decimal nValue = ParseValue(vBalVC[0], true);
			SwiftDate dDate = ParseDate(sBalanceDate, "DMY");

			return new SwiftBalance(nValue, vBalVC[1], dDate);
		}

		#endregion
	}
}
