/*
 * Reads and writes payee lists in the VR-NetWorld CSV layout. On export, BeginWritePayeeCsv writes
 * an eleven-column header ordered by CsvPayeeIndex, then PayeeToCsv fills each row by the same
 * indices. On import, columns are looked up by header name, so their order does not matter.
 */
namespace Galvira.FinModel
{
using Galvira.Csv;
using Galvira.Swift;

/// <summary>
/// Csv import and export of payees for www.vr-networld.de
/// </summary>
public class ImportExportVRNetWorldPayees : ImportExportCsv
{
	public ImportExportVRNetWorldPayees()
	{
		Supports = ImportExportSupports.ImportPayees
                 | ImportExportSupports.ExportPayees;
		FilterName = "VR-NetWorld CSV";
	}

	/// <summary>
	/// Member values are the column positions used on export; _NumValues (11) is the column count
	/// passed to CreateValues.
	/// </summary>
	private enum CsvPayeeIndex
	{
		Name = 0,
		FirstName = 1,
		StreetAdress = 2,
		City = 3,
		ZipCode = 4,
		Company = 5,
		AcctNo = 6,
		BankCode = 7,
		Branch = 8,
		IBAN = 9,
		BIC = 10,
    
		_NumValues
	};

	///
	/// Read Csv file up to beginning of the payee entries
	/// 
	/// Return false if file does not contain payee data or
	/// is malformed.
	protected override bool BeginReadPayeeCsv(CsvFile aCsvFile)
	{
		// Read header:
		aCsvFile.ReadHeader();
		// Accepts the file if either name column exists.
		if ((aCsvFile.IndexOf("Vorname") < 0) && (aCsvFile.IndexOf("Name") < 0))
			return false;

		return true;
	}

	///
	/// Begin exporting payees into a Csv file.
	protected override void BeginWritePayeeCsv(CsvFile aCsvFile)
	{
		CsvValues aCsv = aCsvFile.CreateValues((int)CsvPayeeIndex._NumValues);
           
		aCsv[(int)CsvPayeeIndex.Name] = "Name";
		aCsv[(int)CsvPayeeIndex.FirstName] = "Vorname";
		aCsv[(int)CsvPayeeIndex.StreetAdress] = "Adresse";
		aCsv[(int)CsvPayeeIndex.City] = "Wohnort";
		aCsv[(int)CsvPayeeIndex.ZipCode] = "Postleitzahl";
		aCsv[(int)CsvPayeeIndex.Company] = "Firma";
		aCsv[(int)CsvPayeeIndex.AcctNo] = "Kontonummer";
		aCsv[(int)CsvPayeeIndex.BankCode] = "Bankleitzahl";
		aCsv[(int)CsvPayeeIndex.Branch] = "Filiale";
		aCsv[(int)CsvPayeeIndex.IBAN] = "IBAN";
		aCsv[(int)CsvPayeeIndex.BIC] = "BIC (Swift-Code)";

		// Write header:
		aCsvFile.WriteHeader(aCsv);
	}

	protected override ImportExportErrorCode CsvToPayee(CsvValues aCsv, Payee aPayee)
	{
		string sFirstName = Model.Trim(aCsv["Vorname"]);
		string sName = Model.Trim(aCsv["Name"]);
		// A row is an error only when both the first name and the name are empty.
		if (string.IsNullOrEmpty(sFirstName) && string.IsNullOrEmpty(sName))
			return ImportExportErrorCode.Error;

		string sCompleteName;
		// First and last name are joined with a space and trimmed, so "Anna" with no last name
		// yields "Anna".
		if (sFirstName != null)
			sCompleteName = Model.Trim(sFirstName + ' ' + sName);
		else
			sCompleteName = sName;

		aPayee.Name		= sCompleteName;
		aPayee.AcctNo	= Model.Trim(aCsv["Kontonummer"]);
		aPayee.BankCode	= Model.Trim(aCsv["Bankleitzahl"]);
		aPayee.IBAN		= Model.Trim(aCsv["IBAN"]);
		aPayee.BIC		= Model.Trim(aCsv["BIC (Swift-Code)"]);

		return ImportExportErrorCode.OK;
	}

	protected override bool PayeeToCsv(Payee aPayee, CsvValues aCsv)
	{
		// Only name, account, bank code, IBAN and BIC are filled; the other header columns are
		// left as CreateValues produced them.
		aCsv[(int)CsvPayeeIndex.Name]		= aPayee.Name;
		aCsv[(int)CsvPayeeIndex.AcctNo]		= aPayee.AcctNo;
		aCsv[(int)CsvPayeeIndex.BankCode]	= aPayee.BankCode;
		aCsv[(int)CsvPayeeIndex.IBAN]		= aPayee.IBAN;
		aCsv[(int)CsvPayeeIndex.BIC]		= aPayee.BIC;

		return true;
	}
}
}
