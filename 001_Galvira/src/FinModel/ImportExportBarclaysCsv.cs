using System;

using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	/// Import statement entries from a Barclaycard CSV file.
	/// <para>
	///  This file format is used for both Barclaycard International Classic and Black.
	/// </para>
	/// </summary>
	public class ImportExportBarclaysCsv : ImportExportCsv
	{
		#region Private constants

		// Barclaycard column names.
		//
		private const string COL_VALUEDATE   = "Belegdatum";
		private const string COL_ENTRYDATE   = "Buchung/ Valuta";
		private const string COL_ENTRYTEXT   = "Beschreibung";
		private const string COL_CARDNO      = "Kartennummer";
		private const string COL_CARDHOLDER  = "Karteninhaber";
		private const string COL_VALUE       = "Betrag(EUR)";

		#endregion

		#region Private types

		/// <summary>
		/// The member order mirrors the Barclaycard column order, so each value's integer is its
		/// column position; balance lines are read by this position because they do not fill the
		/// date columns.
		/// </summary>
		private enum CsvStmtIndex
		{
			ValueDate = 0,
			EntryDate,
			EntryText,
			CardNo,
			CardHolder,
			Value,

			/// <summary>
			/// Count of the columns above; keep it last when adding a member.
			/// </summary>
			_NumValues
		};

		#endregion

		#region Private variables

		/// <summary>
		///  Current value from balance entry.
		/// </summary>
		private string m_sBalanceValue;

		/// <summary>
		///  Current date from last statement entry.
		/// </summary>
		private SwiftDate m_tBalanceDate;

		#endregion

		#region Construction and destruction

		/// <summary>
		///  Create a statement import-export file instance.
		/// </summary>
		public ImportExportBarclaysCsv()
		{
			// Supports.
			//
			Supports = ImportExportSupports.ImportStmt;
			FilterName = "Barclays Card CSV";
		}

		#endregion

		/// <summary>
		///  Create a CSV value reader.
		/// </summary>
		protected override CsvFile CreateStmtCsv()
		{
			// Comma-separated by default; a "sep=" line in the file can still change the separator
			// before the header is reached.
			return new CsvFile(',', '"');
		}

		/// <summary>
		///  Begin reading statement CSV file.
		/// </summary>
		protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			// Initialise.
			//
			m_sBalanceValue = null;
			m_tBalanceDate = SwiftDate.NullDate;

			// Read until statement header has been found.
			//
			bool fReadTitleId = false;

			// Lines before the title line are either a "sep=" line or ignored; reading stops at
			// the first line that holds both the booking date and amount headers.
			while (!fReadTitleId)
			{
				// Read next line.
				//
				CsvValues aCsv = aCsvFile.ReadLine();
				if (aCsv == null)
					break;

				string sFirst = aCsv[0];

				// Detect a Barclays "sep=;" extension.
				//
				if (sFirst != null && sFirst.Length == 5 && sFirst.StartsWith("sep="))
				{
					// Set the next known separator character.
					//
					char cComma = sFirst[4];
					// A "sep=x" line has exactly five characters, so the fifth is the separator
					// used for all following lines.
					aCsvFile.Comma = cComma;
				}
				else
				{
					// Detect the title line.
					//
					if (aCsv.FindValue(COL_ENTRYDATE) >= 0 && aCsv.FindValue(COL_VALUE) >= 0)
					{
						// Mark title as found.
						//
						aCsvFile.SetHeader(aCsv);
						fReadTitleId = true;
					}
				}
			}

			// False when the file ends without a title line, which rejects the file.
			return fReadTitleId;
		}

		/// <summary>
		///  Convert a CSV entry into a statement entry.
		/// </summary>
		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			// Detect balance lines, these are remembered and put into the final balance.
			//
			if (Model.Trim(aCsv[(int)CsvStmtIndex.ValueDate]) == null)
			{
				// Lines without a receipt date are not entries; only the one whose card holder
				// column reads "Saldo" carries the balance, all others are skipped.
				if (Model.Trim(aCsv[(int)CsvStmtIndex.CardHolder]) == "Saldo")
					m_sBalanceValue = Model.Trim(aCsv[(int)CsvStmtIndex.Value]);

				return ImportExportErrorCode.Continue;
			}

			// Entry values are read by header name, so column order only matters for the balance
			// line check above.
			string sEntryDate   = Model.Trim(aCsv[COL_ENTRYDATE]);
			string sValue       = Model.Trim(aCsv[COL_VALUE]);

			if (sEntryDate == null || sValue == null)
				return ImportExportErrorCode.Error;

			SwiftDate dEntryDate = ParseDate(sEntryDate, "DMY");
			decimal nValue = _ParseValue(sValue);

			string sValueDate   = Model.Trim(aCsv[COL_VALUEDATE]);

			// Falls back to the booking date when the receipt date is empty.
			SwiftDate dValueDate;
			if (sValueDate != null)
				dValueDate = ParseDate(sValueDate, "DMY");
			else
				dValueDate = dEntryDate;

			aStmtEntry.EntryDate = dEntryDate;
			aStmtEntry.ValueDate = dValueDate;
			aStmtEntry.Amount = Math.Abs(nValue);
			aStmtEntry.Debit = nValue < 0;
			aStmtEntry.CurrencyCode = "EUR";

			SwiftTextLines aPaymtPurpose = new SwiftTextLines();

			string sEntryText   = Model.Trim(aCsv[COL_ENTRYTEXT]);
			if (sEntryText != null)
				aPaymtPurpose.AddText(sEntryText, ",");

			string sCardHolder  = Model.Trim(aCsv[COL_CARDHOLDER]);
			string sCardNo      = Model.Trim(aCsv[COL_CARDNO]);

			if (sCardNo != null && sCardHolder != null)
				aPaymtPurpose.AddLine(sCardHolder + " " + sCardNo);
			else if (sCardHolder != null)
				aPaymtPurpose.AddLine(sCardHolder);
			else if (sCardNo != null)
				aPaymtPurpose.AddLine(sCardNo);

			aStmtEntry.PaymtPurpose = aPaymtPurpose;

			// Keep entry date for the balance.
			//
			if (m_tBalanceDate.IsNull)
				m_tBalanceDate = dEntryDate;

			return ImportExportErrorCode.OK;
		}

		/// <summary>
		///  Get final closing balance.
		/// </summary>
		protected override SwiftBalance GetFinalClosingBalance()
		{
			// Without both a "Saldo" line and at least one entry, no closing balance is reported.
			if (m_sBalanceValue != null && !m_tBalanceDate.IsNull)
			{
				return new SwiftBalance(_ParseValue(m_sBalanceValue), "EUR", m_tBalanceDate);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		///  Parse a value.
		/// </summary>
		private decimal _ParseValue(string sValue)
		{
			// Minus before plus.
			//
			if (sValue.EndsWith("-"))
			{
				// The sign follows the number, e.g. "12,50-" gives -12.50 and "12,50+" gives
				// 12.50.
				return -ParseValue(sValue.TrimEnd('-'), false);
			}
			else
			{
				return ParseValue(sValue.TrimEnd('+'), false);
			}
		}
	}
}
