/*
 * Imports account statements and payees from T-Online Banking or Geldtipps HomeBanking CSV
 * exports, where the constructor flag picks the file filter. BeginReadStmtCsv checks the header
 * and clears the stored balance, then CsvToStmtEntry maps each row onto a statement entry.
 * GetFinalClosingBalance later returns the balance taken from the last row that carried one. Payee
 * files go through BeginReadPayeeCsv and then CsvToPayee per row.
 */
namespace Galvira.FinModel
{
using System;

using Galvira.Csv;
using Galvira.Swift;

/// <summary>
/// Csv import and export functionality.
/// </summary>
public class ImportExportTOnlineBanking : ImportExportCsv
{
	public ImportExportTOnlineBanking(bool fGeldtippsHomeBanking)
	{
		Supports = ImportExportSupports.ImportStmt
                 | ImportExportSupports.ImportPayees;

		if (fGeldtippsHomeBanking)
		{
			FilterName = "Geldtipps HomeBanking CSV";
			FilterSuffix = "gtmx";
			FilterWildcards = "*.gtmx";
		}
		else
		{
			FilterName = "T-Online Banking CSV";
		}
	}

	/// <summary>
	/// Shared across one statement read: it is reset in BeginReadStmtCsv and overwritten by every
	/// row with Saldo, Währung and Auszugsdatum, so the last such row wins.
	/// </summary>
	SwiftBalance	m_aBalance = null;

	protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
	{
		m_aBalance = null;

		// Find T-Online Banking header row:
		aCsvFile.ReadHeader();
		// Both booking date and amount columns must exist, or the file is rejected as not being
		// this format.
		if (aCsvFile.IndexOf("Buchungsdatum") < 0)
			return false;
		if (aCsvFile.IndexOf("Betrag") < 0)
			return false;

		return true;
	}

	///
	/// Returns:
	///    Error = booking date or amount is missing
	///    OK    = line was read successfully, but could be incomplete
	protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
	{
		// Get T-Online Banking values:
		string sBookDate  = Model.Trim(aCsv["Buchungsdatum"]);
		string sValue     = Model.Trim(aCsv["Betrag"]);

		// Check for eof:
		if ((sBookDate == null) || (sValue == null))
			return ImportExportErrorCode.Error;

		// Convert:
		SwiftDate sdBook = ParseDate(sBookDate, "DMY");
		// Negative amounts are split below into a positive Amount plus Debit=true; for example,
		// -12.50 becomes Amount 12.50, Debit.
		decimal dcValue = ParseValue(sValue, false);

		// Get Geldtipps balance, if any:
		string sBalance      = Model.Trim(aCsv["Saldo"]);
		string sCurrency     = Model.Trim(aCsv["Währung"]);
		string sStmtDate     = Model.Trim(aCsv["Auszugsdatum"]);

		// Convert:
		if ((sBalance != null) && (sCurrency != null) && (sStmtDate != null))
		{
			m_aBalance = new SwiftBalance();
			m_aBalance.DecValue	 = ParseValue(sBalance, false);
			m_aBalance.Currency	 = sCurrency;
			m_aBalance.Date		 = ParseDate(sStmtDate, "DMY");
		}

		// Get Geldtipps value date, if any:
		string sValueDate    = Model.Trim(aCsv["Wertstellungsdatum"]);
		// Without a value date column, the entry's value date falls back to the booking date.
		SwiftDate sdValue = (sValueDate != null) ? ParseDate(sValueDate, "DMY") : sdBook;

		// Handle values:
		aStmtEntry.EntryDate = sdBook;
		aStmtEntry.ValueDate = sdValue;
		if (dcValue < 0)
		{
			aStmtEntry.Amount = -dcValue;
			aStmtEntry.Debit = true;
		}
		else
		{
			aStmtEntry.Amount = dcValue;
			aStmtEntry.Debit = false;
		}

		aStmtEntry.EntryText	    = Model.Trim(aCsv["Geschäftsvorfall"]);
		aStmtEntry.PayeePayerName	= Model.Trim(aCsv["Empfänger"]);

		string sPaymtPurpose        = Model.Trim(aCsv["Verwendungszweck"]);
		if (sPaymtPurpose != null)
		{
			// T-Online Banking may only transfers in blocks of 28 characters:
			// Geldtipps may include an end-of-line in a field, and if so it's not split:
			SwiftTextLines aPaymtPurpose;
             
			// Purposes whose character at every 28th position is a space are cut into 28-character
			// lines. Any other purpose uses 140-character lines. A purpose shorter than 28
			// characters passes the block test trivially.
			if (_IsBlock(sPaymtPurpose, 28))
				aPaymtPurpose = new SwiftTextLines(sPaymtPurpose, null, 28, false);
			else
				aPaymtPurpose = new SwiftTextLines(sPaymtPurpose, null, 140, true);
              
			// The line list is capped at 14 by dropping lines from the end.
			while (aPaymtPurpose.Count > 14)
				aPaymtPurpose.RemoveAt(aPaymtPurpose.Count-1);
              
			aStmtEntry.PaymtPurpose	    = aPaymtPurpose;
		}

		// Default category:
		string sUserCategory        = Model.Trim(aCsv["Kategorie"]);
		// With no Kategorie column, the Geldtipps columns are joined as "Haupt:Unter".
		// Hauptkategorie alone is kept as is, and if it is missing the category stays null.
		if (sUserCategory == null)
		{
			// Geldtipps Hauptkategorie, Unterkategorie:
			sUserCategory           = Model.Trim(aCsv["Hauptkategorie"]);
			string sSubCategory = Model.Trim(aCsv["Unterkategorie"]);
			if ((sUserCategory != null) && (sSubCategory != null))
				sUserCategory = sUserCategory +':'+ sSubCategory;
		}
		aStmtEntry.UserCategory     = sUserCategory;

		// Default notes:
		aStmtEntry.Notes            = Model.Trim(aCsv["Notizen"]);

		return ImportExportErrorCode.OK;
	}

	protected override SwiftBalance GetFinalClosingBalance()
	{
		return m_aBalance;
	}

	protected override bool BeginReadPayeeCsv(CsvFile aPayeesCsv)
	{
		aPayeesCsv.ReadHeader();
		if (aPayeesCsv.IndexOf("Empfänger Name") < 0)
			return false;

		return true;
	}

	protected override ImportExportErrorCode CsvToPayee(CsvValues aCsv, Payee aPayee)
	{
		string sName = Model.Trim(aCsv["Empfänger Name"]);
		// Rows without a payee name return Continue rather than Error.
		if (sName == null)
			return ImportExportErrorCode.Continue;

		aPayee.Name			 = sName;
		aPayee.AcctNo        = Model.Trim(aCsv["Empfänger Kontonr."]);
		aPayee.BankCode      = Model.Trim(aCsv["Empfänger BLZ"]);
		aPayee.BankName      = Model.Trim(aCsv["Empfänger Bankname"]);

		// Concat paymt purpose:
		string sPaymtPurpose = Model.Trim(aCsv["Verwendungszweck1"]);
		string sPaymtPurpose2 = Model.Trim(aCsv["Verwendungszweck2"]);
		if (sPaymtPurpose2 != null)
			sPaymtPurpose += ' ' + sPaymtPurpose2;

		string sPaymtPurpose3 = Model.Trim(aCsv["Verwendungszweck3"]);
		if (sPaymtPurpose3 != null)
			sPaymtPurpose += ' ' + sPaymtPurpose3;

		aPayee.PaymtPurpose     = new SwiftTextLines(sPaymtPurpose);
		aPayee.CurrencyCode     = Model.Trim(aCsv["Währung"]);
		aPayee.Amount           = ParseValue(Model.Trim(aCsv["Betrag"]), false);
              
		// Auto-recognize SEPA payee data, if present in paymt purpose:
		aPayee.SepaConvert();
       
		return ImportExportErrorCode.OK;
	}

	/// <summary>
	/// Checks indices nLineLength-1, 2*nLineLength-1 and so on; for example, with 60 characters and
	/// length 28, only indices 27 and 55 must be spaces.
	/// </summary>
	private bool _IsBlock(string sPurpose, int nLineLength)
	{
		for (int i = nLineLength-1; i < sPurpose.Length; i += nLineLength)
		{
			if (sPurpose[i] != ' ')
				return false;
		}

		return true;
	}
}
}
