/*
 * Converts between OutBank CSV files and the model's payees and statement entries by overriding
 * the ImportExportCsv hooks that create the CSV, check or write its header and convert one row at
 * a time. Reading looks up each cell by its German header name, while writing places each value at
 * the position given by one of two private index enums. The header text and the enum order must
 * therefore stay in step. The shared m_nSeqNo counter is reset in each BeginWrite method and
 * incremented for every row written.
 */
using System;
using System.IO;
using System.Text;
using Galvira.Swift;
using Galvira.Csv;
namespace Galvira.FinModel
{
public class ImportExportOutbankCsv : ImportExportCsv
{
// local declarations ----------------------------------------------

	private enum CsvPayeeIndex {
		/// <summary>
		/// Column positions for the payee export; _NumValues comes to 8, one past the last real
		/// column, and sizes the header array.
		/// </summary>
		SeqNo = 0, Name, AcctNo, BankCode, IBAN, BIC, Comment, Purpose, _NumValues
	}

	/// <summary>
	/// Column positions for the statement export: 12 fixed columns at 0 to 11, then Purpose1 to
	/// Purpose14 at 12 to 25, so _NumValues is 26; the purpose members must stay consecutive
	/// because the loops address them as Purpose1 + i.
	/// </summary>
	private enum CsvStmtIndex {
		SeqNo = 0,
		EntryDate,   ValueDate,   Currency,    Value,
		PayeeName,   PayeeBankCode,  PayeeAcctNo,  EntryText, TextKey,
		Category,    Comment,        Purpose1,     Purpose2,  Purpose3,
		Purpose4,    Purpose5,       Purpose6,     Purpose7,  Purpose8,
		Purpose9,    Purpose10,      Purpose11,    Purpose12, Purpose13,
		Purpose14,
		_NumValues
	}

// private data ----------------------------------------------------

	private int			m_nSeqNo;


// public member functions -----------------------------------------

	public
	ImportExportOutbankCsv()
		: base()
	{
		// Payees and statements can be both imported and exported, but no file-level statement
		// import is offered.
		Supports = ImportExportSupports.ImportStmt
				 | ImportExportSupports.ExportStmt
				 | ImportExportSupports.ImportPayees
				 | ImportExportSupports.ExportPayees;
		FilterName = "OutBank CSV";
	}


// protected member functions --------------------------------------

	// payee export ------------------------------------------------

	protected override CsvFile
	CreatePayeeCsv()
	{
		return new CsvFile { Encoding = Encoding.UTF8 };
	}


	protected override bool
	BeginReadPayeeCsv(CsvFile aCsvFile)
	{
		// Only the Name column is required for the file to be accepted as a payee file; a false
		// result turns it down.
		aCsvFile.ReadHeader();
		if (aCsvFile.IndexOf("Name") < 0) {
			return false;
		}
		return true;
	}


	protected override void
	BeginWritePayeeCsv(CsvFile aCsvFile)
	{
		// Numbering restarts at 1 for every payee export; PayeeToCsv writes the current number and
		// then increments it.
		m_nSeqNo = 1;
		// write header line with symbolic column names
		CsvValues vsHeader = aCsvFile.CreateValues((int)CsvPayeeIndex._NumValues);
		// These labels are the same names that CsvToPayee looks up, so a payee file written here
		// can be read back by this class; Nummer is written but never read.
		vsHeader[(int)CsvPayeeIndex.SeqNo] = "Nummer";
		vsHeader[(int)CsvPayeeIndex.Name] = "Name";
		vsHeader[(int)CsvPayeeIndex.AcctNo] = "Kontonummer";
		vsHeader[(int)CsvPayeeIndex.BankCode] = "Bankleitzahl";
		vsHeader[(int)CsvPayeeIndex.IBAN] = "IBAN";
		vsHeader[(int)CsvPayeeIndex.BIC] = "BIC";
		vsHeader[(int)CsvPayeeIndex.Comment] = "Kommentar";
		vsHeader[(int)CsvPayeeIndex.Purpose] = "Verwendungszweck";
		aCsvFile.WriteHeader(vsHeader);
	}


	protected override ImportExportErrorCode
	CsvToPayee(CsvValues aCsv, Payee aPayee)
	{
		// A missing or empty name rejects the row with Error, while all other fields are copied
		// trimmed without further checks.
		string s = Model.Trim(aCsv["Name"]);
		if (String.IsNullOrEmpty(s)) {
			return ImportExportErrorCode.Error;
		}
		aPayee.Name = s;

		aPayee.AcctNo = Model.Trim(aCsv["Kontonummer"]);
		aPayee.BankCode = Model.Trim(aCsv["Bankleitzahl"]);
		aPayee.IBAN = Model.Trim(aCsv["IBAN"]);
		aPayee.BIC = Model.Trim(aCsv["BIC"]);
		aPayee.NameSupplemental =
			Model.Trim(aCsv["Kommentar"]);
		// The whole Verwendungszweck cell is passed to SwiftTextLines as one text.
		aPayee.PaymtPurpose = new SwiftTextLines(
				Model.Trim(aCsv["Verwendungszweck"]));

		return ImportExportErrorCode.OK;
	}


	protected override bool
	PayeeToCsv(Payee aPayee, CsvValues aCsv)
	{
		aCsv[(int)CsvPayeeIndex.SeqNo] = m_nSeqNo.ToString();
		aCsv[(int)CsvPayeeIndex.Name] = aPayee.Name;
		aCsv[(int)CsvPayeeIndex.AcctNo] = aPayee.AcctNo;
		aCsv[(int)CsvPayeeIndex.BankCode] = aPayee.BankCode;
		aCsv[(int)CsvPayeeIndex.IBAN] = aPayee.IBAN;
		aCsv[(int)CsvPayeeIndex.BIC] = aPayee.BIC;
		aCsv[(int)CsvPayeeIndex.Comment] = aPayee.NameSupplemental;
		// All purpose lines are joined into one cell with an empty separator.
		aCsv[(int)CsvPayeeIndex.Purpose] = aPayee.PaymtPurpose.Join("");
		m_nSeqNo++;
		return true;
	}


	// stmt export ------------------------------------------------

	protected override bool
	BeginReadStmtCsv(CsvFile aCsvFile)
	{
		aCsvFile.ReadHeader();
		// A statement file must have entry date, value date and amount columns, or it is turned
		// down.
		if ( aCsvFile.IndexOf("Buchungsdatum") < 0 ||
			 aCsvFile.IndexOf("Valutadatum") < 0 ||
			 aCsvFile.IndexOf("Betrag") < 0) {
			return false;
		}
		return true;
	}


	protected override CsvFile
	CreateStmtCsv()
	{
		return new CsvFile
		{
			Encoding = Encoding.UTF8
		};
	}


	protected override void
	BeginWriteStmtCsv(CsvFile aCsvFile, SwiftBalance aOpeningBalance)
	{
		// Row numbers restart at 1 for every statement export.
		m_nSeqNo = 1;
		// write header line with symbolic column names
		CsvValues vsHeader = aCsvFile.CreateValues((int)CsvStmtIndex._NumValues);
		// Each label matches a name that CsvToStmtEntry reads, so the export round-trips through
		// this class.
		vsHeader[(int)CsvStmtIndex.SeqNo] = "Nummer";
		vsHeader[(int)CsvStmtIndex.EntryDate] = "Buchungsdatum";
		vsHeader[(int)CsvStmtIndex.ValueDate] = "Valutadatum";
		vsHeader[(int)CsvStmtIndex.Currency] = "Waehrung";
		vsHeader[(int)CsvStmtIndex.Value] = "Betrag";
		vsHeader[(int)CsvStmtIndex.PayeeName] = "Empfaengername";
		vsHeader[(int)CsvStmtIndex.PayeeBankCode] = "Bankleitzahl";
		vsHeader[(int)CsvStmtIndex.PayeeAcctNo] = "Kontonummer";
		vsHeader[(int)CsvStmtIndex.EntryText] = "Referenz";
		vsHeader[(int)CsvStmtIndex.TextKey] = "Textschluessel";
		vsHeader[(int)CsvStmtIndex.Category] = "Kategorie";
		vsHeader[(int)CsvStmtIndex.Comment] = "Kommentar";
		// This produces the headers Verwendungszweck_1 to Verwendungszweck_14 at positions 12 to
		// 25.
		for (int i = 0;  i < 14;  i++) {
			vsHeader[(int)CsvStmtIndex.Purpose1 + i] =
							"Verwendungszweck_" + (i + 1).ToString();
		}
		aCsvFile.WriteHeader(vsHeader);
	}


	protected override ImportExportErrorCode
	CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
	{
		// mandatory values, skip missing entries
		string sEntryDate = Model.Trim(aCsv["Buchungsdatum"]);
		string sValue = Model.Trim(aCsv["Betrag"]);
		// Entry date and amount are mandatory, and a row lacking either returns Error.
		if (sEntryDate == null  ||  sValue == null) {
			return ImportExportErrorCode.Error;
		}

		string sValueDate = Model.Trim(aCsv["Valutadatum"]);
		string sCurrency = Model.Trim(aCsv["Waehrung"]);

		// Dates are parsed day-month-year; when the value date is missing, the entry date is used
		// in its place.
		SwiftDate sswEntryDate = ParseDate(sEntryDate,  "DMY");
		SwiftDate sswValueDate = (sValueDate != null)
									? ParseDate(sValueDate, "DMY") : sswEntryDate;

		aStmtEntry.EntryDate = sswEntryDate;
		aStmtEntry.ValueDate = sswValueDate;
		aStmtEntry.CurrencyCode = sCurrency;
		// The signed amount is split into a magnitude and a direction: -12.50 becomes Amount 12.50
		// with Debit true, and 0 is stored as a credit.
		decimal decValue = ParseValue(sValue, false);
		if (decValue < 0) {
			aStmtEntry.Amount = -decValue;
			aStmtEntry.Debit = true;
		} else {
			aStmtEntry.Amount = decValue;
			aStmtEntry.Debit = false;
		}

		aStmtEntry.PayeePayerName =
			Model.Trim(aCsv["Empfaengername"]);
		aStmtEntry.PayeePayerBankCode =
			Model.Trim(aCsv["Bankleitzahl"]);
		aStmtEntry.PayeePayerAcctNo =
			Model.Trim(aCsv["Kontonummer"]);
		aStmtEntry.EntryText =
			Model.Trim(aCsv["Referenz"]);
		// key is formatted like '042'
		string sTextKey = Model.Trim(aCsv["Textschluessel"]);
		// Only the first three characters of the key are used, so "0421" becomes "042"; shorter or
		// missing keys leave TransactionCode untouched.
		if (sTextKey != null  &&  sTextKey.Length >= 3) {
			sTextKey = sTextKey.Substring(0, 3);
			aStmtEntry.TransactionCode =
							AcctStmtEntryHelper.GetTranCodeFromZkaTranCode(sTextKey);
		}

		aStmtEntry.UserCategory =
			Model.Trim(aCsv["Kategorie"]);
		aStmtEntry.Notes =
			Model.Trim(aCsv["Kommentar"]);

		string[] asPurpose = null;
		// Purpose cells are found by the position of Verwendungszweck_1 and read as 14 consecutive
		// columns from there; without that header the count is 0 and PaymtPurpose stays as it was.
		int nFirstIndex = aCsv.File.IndexOf("Verwendungszweck_1");
		// search for backwards compatible changes on CsvStmtIndex
		int nLineCount = (nFirstIndex >= 0) ? 14 : 0;
		// Trailing blank purpose columns are dropped by counting back from 14: if only _1 and _3
		// hold text, nLineCount stops at 3 and the blank _2 is kept as an inner line.
		for (; nLineCount > 0;  nLineCount--) {
			if (Model.Trim(aCsv[nFirstIndex + nLineCount-1]) != null) {
				break;
			}
		}
		if (nLineCount > 0) {
			asPurpose = new string[nLineCount];
			for (int i = 0;  i < nLineCount;  i++) {
				// The emptiness test above trims the cells, but the values stored here are the raw
				// cells.
				asPurpose[i] = aCsv[nFirstIndex + i];
			}
		}
		if (asPurpose != null) {
			aStmtEntry.PaymtPurpose = new SwiftTextLines(asPurpose);
		}

		return ImportExportErrorCode.OK;
	}


	protected override bool
	StmtEntryToCsv(AcctStmtEntry aStmtEntry, CsvValues aCsv)
	{
		aCsv[(int)CsvStmtIndex.SeqNo] = m_nSeqNo.ToString();
		// Dates are written dd.MM.yyyy, the same day-month-year order that the import parses.
		aCsv[(int)CsvStmtIndex.EntryDate] =
						aStmtEntry.EntryDate.ToDateTime().ToString("dd.MM.yyyy");
		aCsv[(int)CsvStmtIndex.ValueDate] =
						aStmtEntry.ValueDate.ToDateTime().ToString("dd.MM.yyyy");

		aCsv[(int)CsvStmtIndex.Currency] = aStmtEntry.CurrencyCode;
		// The amount is written from DecValue with a comma as decimal separator and two decimals.
		aCsv[(int)CsvStmtIndex.Value] =
						SwiftAmt.Format(aStmtEntry.DecValue, ',', 2);

		aCsv[(int)CsvStmtIndex.PayeeName] = aStmtEntry.PayeePayerName;
		aCsv[(int)CsvStmtIndex.PayeeBankCode] = aStmtEntry.PayeePayerBankCode;
		aCsv[(int)CsvStmtIndex.PayeeAcctNo] = aStmtEntry.PayeePayerAcctNo;

		aCsv[(int)CsvStmtIndex.EntryText] = aStmtEntry.EntryText;
		// The category is exported from AutoCategory, while the import fills UserCategory.
		aCsv[(int)CsvStmtIndex.Category] = aStmtEntry.AutoCategory;
		aCsv[(int)CsvStmtIndex.Comment] = aStmtEntry.Notes;

		// Each of the 14 purpose lines goes to its numbered column.
		for (int i = 0;  i < 14;  i++) {
			aCsv[(int)CsvStmtIndex.Purpose1 + i] = aStmtEntry.PaymtPurpose[i];
		}

		// The counter advances once per written row, so rows are numbered 1, 2, 3 in output order.
		m_nSeqNo++;
		return true;
	}
}
}
