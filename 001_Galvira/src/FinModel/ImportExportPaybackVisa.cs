/*
 * Imports card statement rows from a CSV whose header must contain Buchungsdatum, Kaufdatum and
 * Saldo, and supports only importing. Rows without a date, currency or Soll/Haben cell are skipped
 * with Continue rather than rejected. Rows whose dates parse to NullDate, or that lack an amount,
 * return Error.
 */
using System;
using Galvira.Swift;
using Galvira.Csv;
namespace Galvira.FinModel
{
public class ImportExportPaybackVisa : ImportExportCsv
{
// public member functions -----------------------------------------

	public
	ImportExportPaybackVisa()
	{
		Supports = ImportExportSupports.ImportStmt;

		FilterName = "Payback VISA CSV";
	}


// protected member functions --------------------------------------

	protected override bool
	BeginReadStmtCsv(CsvFile aCsvFile)
	{
		aCsvFile.ReadHeader();
		if ( aCsvFile.IndexOf("Buchungsdatum") < 0 ||
			 aCsvFile.IndexOf("Kaufdatum") < 0 ||
			 aCsvFile.IndexOf("Saldo") < 0) {
			return false;
		}
		return true;
	}


	protected override ImportExportErrorCode
	CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
	{
		string sEntryDate = Model.Trim(aCsv["Buchungsdatum"]);
		// The Kaufdatum column supplies the entry's value date.
		string sValueDate = Model.Trim(aCsv["Kaufdatum"]);
		string sPurpose = Model.Trim(aCsv["Verwendungszweck/Ort"]);
		string sCurrency = Model.Trim(aCsv["Währung"]);
		string sIsDebit = Model.Trim(aCsv["Soll/Haben"]);

		// some validity checks

		if (string.IsNullOrEmpty(sEntryDate) ||
			string.IsNullOrEmpty(sValueDate) ||
			string.IsNullOrEmpty(sCurrency) ||
			string.IsNullOrEmpty(sIsDebit)) {
			// normal situation: empty lines containing payment information
			return ImportExportErrorCode.Continue;
		}

		SwiftDate sswEntryDate = ParseDate(sEntryDate, "DMY");
		SwiftDate sswValueDate = ParseDate(sValueDate, "DMY");

		string sValue = Model.Trim(aCsv["Saldo"]);
		// A date that fails to parse, shown by NullDate, or a missing Saldo rejects the row.
		if (sswEntryDate == SwiftDate.NullDate ||
			sswValueDate == SwiftDate.NullDate ||
			string.IsNullOrEmpty(sValue)) {
			return ImportExportErrorCode.Error;
		}
		decimal decValue = ParseValue(sValue, false);

		aStmtEntry.EntryDate = sswEntryDate;
		aStmtEntry.ValueDate = sswValueDate;
		aStmtEntry.PaymtPurpose = new SwiftTextLines(sPurpose);
		aStmtEntry.CurrencyCode = sCurrency;
		// The amount is stored as parsed, with its sign left as is, and the direction comes only
		// from Soll/Haben: "S" makes it a debit, and any other text a credit.
		aStmtEntry.Amount = decValue;
		aStmtEntry.Debit = sIsDebit == "S";

		return ImportExportErrorCode.OK;
	}
}
}
