/*
 * Imports statement entries from OutBank Mac CSV files, reading each row's cells by German header
 * names, several of which contain umlauts. The import is the only direction supported. Unlike the
 * other OutBank format, the whole purpose text comes from one column and is split into lines by
 * the inherited SplitPaymtPurposeAtSepaTags.
 */
using System;
using System.Text;
using Galvira.Swift;
using Galvira.Csv;
namespace Galvira.FinModel
{
public class ImportExportOutbankMacCsv : ImportExportCsv
{
// local declarations ----------------------------------------------

	private enum CsvStmtIndex
	{
		EntryText = 0,   Currency,     Value,        EntryDate, ValueDate,
		PayeeName,   PayeeBankCode,  PayeeAcctNo,  Purpose,   Reservation,
		EntryKey,    Comment,        Category,     PayPalPayeeName,
		PayPalEmailTo,   PayPalEmailFrom,  PayPalPostage, PayPalTransaction,
		PayPalState,
		_NumValues
	}

// public member functions -----------------------------------------

	public
	ImportExportOutbankMacCsv()
		: base()
	{
		Supports = ImportExportSupports.ImportStmt;
		FilterName = "OutBank Mac CSV";
	}


// protected member functions --------------------------------------

	protected override CsvFile
	CreateStmtCsv()
	{
		// UTF-8 decoding matters here because headers such as Währung and Buchungsschlüssel
		// contain umlauts.
		return new CsvFile
		{
			Encoding = Encoding.UTF8
		};
	}


	protected override ImportExportErrorCode
	CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
	{
		// mandatory values, skip missing entries
		string sEntryDate = Model.Trim(aCsv["Buchungstag"]);
		string sValue = Model.Trim(aCsv["Betrag"]);
		// Rows lacking a booking day or an amount return Error.
		if (sEntryDate == null  ||  sValue == null) {
			return ImportExportErrorCode.Error;
		}

		string sEntryText = Model.Trim(aCsv["Buchungstext"]);
		string sValueDate = Model.Trim(aCsv["Valuta-Datum"]);
		string sCurrency = Model.Trim(aCsv["Währung"]);

		// A missing value date falls back to the entry date; both are parsed day-month-year.
		SwiftDate sswEntryDate = ParseDate(sEntryDate, "DMY");
		SwiftDate sswValueDate = (sValueDate != null)
									? ParseDate(sValueDate, "DMY") : sswEntryDate;

		aStmtEntry.EntryText = sEntryText;
		aStmtEntry.EntryDate = sswEntryDate;
		aStmtEntry.ValueDate = sswValueDate;
		aStmtEntry.CurrencyCode = sCurrency;
		// A negative amount such as -8.00 is stored as Amount 8.00 with Debit true, while zero
		// counts as a credit.
		decimal decValue = ParseValue(sValue, false);
		if (decValue < 0) {
			aStmtEntry.Amount = -decValue;
			aStmtEntry.Debit = true;
		} else {
			aStmtEntry.Amount = decValue;
			aStmtEntry.Debit = false;
		}

		aStmtEntry.PayeePayerName =
			Model.Trim(aCsv["Empfänger/Auftraggeber"]);
		aStmtEntry.PayeePayerBankCode =
			Model.Trim(aCsv["Bankleitzahl"]);
		aStmtEntry.PayeePayerAcctNo =
			Model.Trim(aCsv["Kontonummer"]);
		// key is formatted like '042'
		string sEntryKey = Model.Trim(aCsv["Buchungsschlüssel"]);
		// Only the first three characters of the key select the transaction code, and shorter keys
		// are ignored.
		if (sEntryKey != null  &&  sEntryKey.Length >= 3) {
			sEntryKey = sEntryKey.Substring(0, 3);
			aStmtEntry.TransactionCode =
							AcctStmtEntryHelper.GetTranCodeFromZkaTranCode(sEntryKey);
		}
		aStmtEntry.UserCategory =
			Model.Trim(aCsv["Kategorie"]);
		aStmtEntry.Notes =
			Model.Trim(aCsv["Kommentar"]);

		string sPurpose =
			Model.Trim(aCsv["Verwendungszweck"]);
		if (sPurpose != null) {
			// A blank purpose column leaves PaymtPurpose unchanged.
			aStmtEntry.PaymtPurpose = SplitPaymtPurposeAtSepaTags(sPurpose);
		}

		return ImportExportErrorCode.OK;
	}
}
}
