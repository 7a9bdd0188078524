/*
 * Converts account statement entries, payees, accounts and payments between the model objects and
 * tab-separated rows with named header columns, by overriding the hooks of the CSV base class. For
 * each record kind, a Create hook builds the CsvFile, a BeginWrite hook writes the header row, and
 * a ToCsv hook fills one row by positions taken from a private index enum. On import, a BeginRead
 * hook (payees and payments only) checks the header, and a CsvTo hook reads values by column name.
 * Shared helpers turn dates to and from yyyy-MM-dd, read and write amounts with XmlConvert, and
 * split or join two-line addresses. The only instance state is the flag that picks which category
 * a statement export writes.
 */
using System;
using System.Xml;
using Galvira.Util;
using Galvira.Csv;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinModel
{
	// This class implements the import/export interface for the Galvira
	// SUPA format. This class is a specialization of ImportExportCsv
	// for Galvira SUPA. The file name filter is "Galvira SUPA"
	// (file suffix supa) and the SUPA-specific tab separated layout is used.

	public class ImportExportSupa : ImportExportCsv
	{
		// Constructor
		//
		public ImportExportSupa()
		{
			// What does this class support?

			this.Supports =
				(ImportExportSupports.ImportStmt
				| ImportExportSupports.ExportStmt
				| ImportExportSupports.ImportPaymts
				| ImportExportSupports.ExportPaymts
				| ImportExportSupports.ExportAccts
				| ImportExportSupports.ImportPayees
				| ImportExportSupports.ExportPayees
				);

			// Label shown for this format; the bookkeeping constructor appends to it, which works
			// because its ": this()" runs this body first.
			this.FilterName = "Galvira SUPA";
			this.FilterSuffix = "supa";			// Suffix, do not include '.'
		}

		/// <summary>
		/// The variant for bookkeeping writes only the categories the person chose, not the
		/// proposed ones.
		/// </summary>
		public ImportExportSupa(bool fUserCategoriesOnly) : this()
		{
			// Set after the parameterless constructor has already filled Supports and the filter
			// name.
			m_fUserCategoriesOnly = fUserCategoriesOnly;
			// Only the bookkeeping variant gets the localized suffix, so the two variants end up
			// with different filter names.
			if (fUserCategoriesOnly)
				this.FilterName += " (" + Txt.Get("ImportExportSupa_UserCategoriesOnly") + ")";
		}

		/// <summary>
		/// False when the parameterless constructor is used; StmtEntryToCsv reads it to choose
		/// between UserCategory and AutoCategory for the Category column.
		/// </summary>
		private bool m_fUserCategoriesOnly;


		//
		// IAcctStmtRepository implementation (overrides)
		// ----------------------------------------------------------------
		//
		
		protected override CsvFile CreateStmtCsv()
		{
			// Tab is the separator; every record kind in this class builds its file the same way.
			return new CsvFile('\t', '\0');
		}

		protected override void BeginWriteStmtCsv(CsvFile aCsvFile, SwiftBalance aOpeningBalance)
		{
			// The count 29 equals CsvStmtIndex._NumValues, and each header goes at its enum index
			// so header and data columns line up. A new column needs the enum, this count, the
			// header and StmtEntryToCsv changed together.
			CsvValues vCsvStmtHeaders = aCsvFile.CreateValues(29);

			vCsvStmtHeaders[ (int)CsvStmtIndex.Id                    ] = "Id";

			// Owner account columns 1 to 5; StmtEntryToCsv fills them only when the entry has an
			// account.
			vCsvStmtHeaders[ (int)CsvStmtIndex.OwnrAcctCcy           ] = "OwnrAcctCcy";
			vCsvStmtHeaders[ (int)CsvStmtIndex.OwnrAcctIBAN          ] = "OwnrAcctIBAN";
			vCsvStmtHeaders[ (int)CsvStmtIndex.OwnrAcctNo            ] = "OwnrAcctNo";
			vCsvStmtHeaders[ (int)CsvStmtIndex.OwnrAcctBIC           ] = "OwnrAcctBIC";
			vCsvStmtHeaders[ (int)CsvStmtIndex.OwnrAcctBankCode      ] = "OwnrAcctBankCode";

			vCsvStmtHeaders[ (int)CsvStmtIndex.BookgDt               ] = "BookgDt";
			vCsvStmtHeaders[ (int)CsvStmtIndex.ValDt                 ] = "ValDt";
			vCsvStmtHeaders[ (int)CsvStmtIndex.Amt                   ] = "Amt";
			vCsvStmtHeaders[ (int)CsvStmtIndex.AmtCcy                ] = "AmtCcy";
			vCsvStmtHeaders[ (int)CsvStmtIndex.CdtDbtInd             ] = "CdtDbtInd";

			vCsvStmtHeaders[ (int)CsvStmtIndex.EndToEndId            ] = "EndToEndId";
			vCsvStmtHeaders[ (int)CsvStmtIndex.PmtInfId              ] = "PmtInfId";
			vCsvStmtHeaders[ (int)CsvStmtIndex.MndtId                ] = "MndtId";
			vCsvStmtHeaders[ (int)CsvStmtIndex.CdtrId                ] = "CdtrId";
			vCsvStmtHeaders[ (int)CsvStmtIndex.RmtInf                ] = "RmtInf";

			vCsvStmtHeaders[ (int)CsvStmtIndex.BookgTxt              ] = "BookgTxt";
			vCsvStmtHeaders[ (int)CsvStmtIndex.PrimaNotaNo           ] = "PrimaNotaNo";
			vCsvStmtHeaders[ (int)CsvStmtIndex.BankRef               ] = "BankRef";
			vCsvStmtHeaders[ (int)CsvStmtIndex.BkTxCd                ] = "BkTxCd";

			// The remote account has paired columns, IBAN or plain number and BIC or bank code,
			// and export fills only one column of each pair.
			vCsvStmtHeaders[ (int) CsvStmtIndex.RmtdNm               ] = "RmtdNm";
			vCsvStmtHeaders[ (int) CsvStmtIndex.RmtdAcctCtry         ] = "RmtdAcctCtry";
			vCsvStmtHeaders[ (int) CsvStmtIndex.RmtdAcctIBAN         ] = "RmtdAcctIBAN";
			vCsvStmtHeaders[ (int) CsvStmtIndex.RmtdAcctNo           ] = "RmtdAcctNo";
			vCsvStmtHeaders[ (int) CsvStmtIndex.RmtdAcctBIC          ] = "RmtdAcctBIC";
			vCsvStmtHeaders[ (int) CsvStmtIndex.RmtdAcctBankCode     ] = "RmtdAcctBankCode";

			vCsvStmtHeaders[ (int) CsvStmtIndex.Category             ] = "Category";
			vCsvStmtHeaders[ (int) CsvStmtIndex.Notes                ] = "Notes";

			vCsvStmtHeaders[ (int)CsvStmtIndex.BookgSts              ] = "BookgSts";

			aCsvFile.WriteHeader(vCsvStmtHeaders);
		}

		/// <summary>
		/// Values are looked up by header name rather than position, so the layout written by
		/// BeginWriteStmtCsv is not needed to find a column. Returns Continue to skip a row, Error
		/// for a bad row, and OK once every field is copied.
		/// </summary>
		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, Galvira.FinModel.AcctStmtEntry aStmtEntry)
		{
			// A row with no booking date, such as a blank line, is skipped with Continue rather
			// than failing the import.
			string	sDate = Model.Trim(aCsv[ "BookgDt" ]);
			if( string.IsNullOrEmpty(sDate) )
				return ImportExportErrorCode.Continue;

			// The remote account identifiers are read up front and combined into single entry
			// fields further down.
			string  sAcctNo        = Model.Trim(aCsv[ "RmtdAcctNo"         ]);
			string  sAcctIBAN      = Model.Trim(aCsv[ "RmtdAcctIBAN"       ]);
			string  sBankCode      = Model.Trim(aCsv[ "RmtdAcctBankCode"   ]);
			string  sBankBIC       = Model.Trim(aCsv[ "RmtdAcctBIC"        ]);
			string  sTransactionCd = Model.Trim(aCsv[ "BkTxCd"             ]);

			SwiftDate tEntryDate = _ParseDate(sDate);
			string sAmount = aCsv[ "Amt" ];
			// A booking date that parses to NullDate, or a missing amount, makes the row an Error,
			// unlike the missing-date case above, which is only skipped. The amount is not
			// trimmed.
			if( tEntryDate == SwiftDate.NullDate || string.IsNullOrEmpty(sAmount) )
				return ImportExportErrorCode.Error;

			aStmtEntry.EntryDate        = tEntryDate;
			aStmtEntry.ValueDate        = _ParseDate(aCsv[ "ValDt" ]);
			aStmtEntry.Amount           = _ParseAmount(sAmount);
			aStmtEntry.CurrencyCode     = Model.Trim(aCsv[ "AmtCcy" ]);
			// The value is not trimmed, so only the exact text "DBIT" marks a debit. "CRDT", an
			// empty value or any other spelling gives a credit.
			aStmtEntry.Debit            = (aCsv[ "CdtDbtInd" ] == "DBIT");

			aStmtEntry.EndToEndId       = Model.Trim(aCsv[ "EndToEndId" ]);
			aStmtEntry.PmtInfId         = Model.Trim(aCsv[ "PmtInfId"   ]);
			aStmtEntry.MandateId        = Model.Trim(aCsv[ "MndtId"     ]);
			aStmtEntry.CreditorId       = Model.Trim(aCsv[ "CdtrId"     ]);
			// RmtInf is passed untrimmed. On export this column is written with
			// PaymtPurpose.Pack().
			aStmtEntry.PaymtPurpose     = new SwiftTextLines(aCsv[ "RmtInf" ]);

			aStmtEntry.EntryText        = Model.Trim(aCsv[ "BookgTxt"    ]);
			aStmtEntry.Primanota        = Model.Trim(aCsv[ "PrimaNotaNo" ]);
			aStmtEntry.BankRef          = Model.Trim(aCsv[ "BankRef"     ]);

			// The first character is dropped without being checked, so any four-character value is
			// accepted. A null value or any other length falls back to Other.
			if( sTransactionCd != null && sTransactionCd.Length == 4 )
				aStmtEntry.TransactionCode = AcctStmtEntryHelper.ToTranCode(sTransactionCd.Substring(1));  // Chop up N244 -> 244
			else
				aStmtEntry.TransactionCode = AcctStmtEntryTranCode.Other;
			
			aStmtEntry.PayeePayerName        = Model.Trim(aCsv[ "RmtdNm"       ]);
			aStmtEntry.PayeePayerCountryCode = Model.Trim(aCsv[ "RmtdAcctCtry" ]);
			// The IBAN wins whenever it is non-null, and the plain number is used only when the
			// IBAN lookup yields null. An empty string is not null and would still win. The same
			// rule applies to BIC over bank code.
			aStmtEntry.PayeePayerAcctNo      = (sAcctIBAN ?? sAcctNo);
			aStmtEntry.PayeePayerBankCode    = (sBankBIC ?? sBankCode);

			aStmtEntry.UserCategory          = Model.Trim(aCsv[ "Category" ]);
			aStmtEntry.Notes                 = Model.Trim(aCsv[ "Notes"    ]);
			aStmtEntry.BookingStatusCode     = Model.Trim(aCsv[ "BookgSts" ]);

	   		return ImportExportErrorCode.OK;
		}

		/// <summary>
		/// Always returns true, so every entry given to it produces a row. Columns it never assigns
		/// stay at whatever CreateValues put there.
		/// </summary>
		protected override bool StmtEntryToCsv(AcctStmtEntry aStmtEntry, CsvValues aCsv)
		{
			// The validity checks decide which column of each pair gets the value. A valid IBAN
			// goes to RmtdAcctIBAN with RmtdAcctNo left null, and anything else goes to
			// RmtdAcctNo.
			bool bIsIBAN    = SepaIBAN.IsValid(aStmtEntry.PayeePayerAcctNo);
			bool bIsBankBIC = SepaBIC.IsValid(aStmtEntry.PayeePayerBankCode);

			// The object id is written out, but CsvToStmtEntry does not read the Id column back.
			aCsv[ (int) CsvStmtIndex.Id                    ] = aStmtEntry.OID.ToString();

			Acct tAcct = aStmtEntry.Acct;
			// Entries with no account leave all owner columns unset.
			if( tAcct != null )
			{
				aCsv[ (int) CsvStmtIndex.OwnrAcctCcy           ] = tAcct.Currency;
				aCsv[ (int) CsvStmtIndex.OwnrAcctIBAN          ] = tAcct.IBAN;
				aCsv[ (int) CsvStmtIndex.OwnrAcctNo            ] = tAcct.AcctNo;
				aCsv[ (int) CsvStmtIndex.OwnrAcctBIC           ] = tAcct.BIC;
				aCsv[ (int) CsvStmtIndex.OwnrAcctBankCode      ] = tAcct.BankCode;		
			}

			aCsv[ (int) CsvStmtIndex.BookgDt               ] = _FormatDate(aStmtEntry.EntryDate);
			aCsv[ (int) CsvStmtIndex.ValDt                 ] = _FormatDate(aStmtEntry.ValueDate);
			// XmlConvert writes a culture-invariant number with '.' as the decimal separator, for
			// example 1234.5 becomes "1234.5", which _ParseAmount reads back unchanged.
			aCsv[ (int) CsvStmtIndex.Amt                   ] = XmlConvert.ToString(aStmtEntry.Amount);
			aCsv[ (int) CsvStmtIndex.AmtCcy                ] = aStmtEntry.CurrencyCode;
			// These are the two values that CsvToStmtEntry tests, and only "DBIT" reads back as a
			// debit.
			aCsv[ (int) CsvStmtIndex.CdtDbtInd             ] = aStmtEntry.Debit ? "DBIT" : "CRDT";

			aCsv[ (int) CsvStmtIndex.EndToEndId            ] = aStmtEntry.EndToEndId;
			aCsv[ (int) CsvStmtIndex.PmtInfId              ] = aStmtEntry.PmtInfId;
			aCsv[ (int) CsvStmtIndex.MndtId                ] = aStmtEntry.MandateId;
			aCsv[ (int) CsvStmtIndex.CdtrId                ] = aStmtEntry.CreditorId;
			aCsv[ (int) CsvStmtIndex.RmtInf                ] = aStmtEntry.PaymtPurpose.Pack();
			aCsv[ (int) CsvStmtIndex.BookgTxt    		   ] = aStmtEntry.EntryText;
			aCsv[ (int) CsvStmtIndex.PrimaNotaNo		   ] = aStmtEntry.Primanota;
			aCsv[ (int) CsvStmtIndex.BankRef    		   ] = aStmtEntry.BankRef;
			// The "N" prefix matches the import side, which removes the first character of a
			// four-character code. The code survives a round trip only if FromTranCode yields
			// exactly three characters.
			aCsv[ (int) CsvStmtIndex.BkTxCd				   ] = "N" + AcctStmtEntryHelper.FromTranCode(aStmtEntry.TransactionCode);

			aCsv[ (int) CsvStmtIndex.RmtdNm				   ] = aStmtEntry.PayeePayerName;
			aCsv[ (int) CsvStmtIndex.RmtdAcctCtry		   ] = aStmtEntry.PayeePayerCountryCode;
			aCsv[ (int) CsvStmtIndex.RmtdAcctIBAN		   ] = (bIsIBAN ?    aStmtEntry.PayeePayerAcctNo   : null);
			aCsv[ (int) CsvStmtIndex.RmtdAcctNo			   ] = (bIsIBAN ?    null                         : aStmtEntry.PayeePayerAcctNo);
			aCsv[ (int) CsvStmtIndex.RmtdAcctBIC		   ] = (bIsBankBIC ? aStmtEntry.PayeePayerBankCode : null);
			aCsv[ (int) CsvStmtIndex.RmtdAcctBankCode	   ] = (bIsBankBIC ? null                          : aStmtEntry.PayeePayerBankCode);

			// The Category column is filled from AutoCategory on export (the bookkeeping variant:
			// UserCategory), while CsvToStmtEntry stores that same column into UserCategory on
			// import.
			aCsv[ (int) CsvStmtIndex.Category    		   ] = m_fUserCategoriesOnly ? aStmtEntry.UserCategory : aStmtEntry.AutoCategory;     // Proposed category is exported!
			aCsv[ (int) CsvStmtIndex.Notes    			   ] = aStmtEntry.Notes;
			aCsv[ (int) CsvStmtIndex.BookgSts  			   ] = aStmtEntry.BookingStatusCode;

			return true;
		}


		//
		// IPayeeRepository implementation (overrides)
		// ----------------------------------------------------------------
		//


		protected override CsvFile CreatePayeeCsv()
		{
			// Same tab-separated construction as the statement file.
			return new CsvFile('\t', '\0');
		}

		protected override bool BeginReadPayeeCsv(CsvFile aCsvFile)
		{
			// The header must be read before any row, so that the name lookups in CsvToPayee
			// resolve.
			aCsvFile.ReadHeader();

			int nPayeeNameIx = aCsvFile.IndexOf("RmtdNm");		// This is the only required field
			// Only the RmtdNm column is required in the header, and returning false rejects the
			// file. Every other payee column may be absent.
			if( nPayeeNameIx < 0 )
				return false;			

			return true;
		}

		protected override void BeginWritePayeeCsv(CsvFile aCsvFile)
		{
			// The count 18 equals CsvPayeeIndex._NumValues, and positions come from that enum.
			CsvValues vCsvPayeeHeaders = aCsvFile.CreateValues(18);

			vCsvPayeeHeaders[ (int) CsvPayeeIndex.Id                   ] = "Id";

			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdNm               ] = "RmtdNm";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdNmMemo           ] = "RmtdNmMemo";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAdrLine1         ] = "RmtdAdrLine1";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAdrLine2         ] = "RmtdAdrLine2";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAcctCtry         ] = "RmtdAcctCtry";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAcctBankAdrLine1 ] = "RmtdAcctBankAdrLine1";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAcctBankAdrLine2 ] = "RmtdAcctBankAdrLine2";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAcctIBAN         ] = "RmtdAcctIBAN";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAcctNo           ] = "RmtdAcctNo";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAcctBIC          ] = "RmtdAcctBIC";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAcctBankCode     ] = "RmtdAcctBankCode";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtdAcctBankName     ] = "RmtdAcctBankName";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.RmtInf               ] = "RmtInf";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.Category             ] = "Category";

			vCsvPayeeHeaders[ (int) CsvPayeeIndex.MndtId               ] = "MndtId";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.MndtDtOfSgntr        ] = "MndtDtOfSgntr";
			vCsvPayeeHeaders[ (int) CsvPayeeIndex.MndtLclInstrm        ] = "MndtLclInstrm";

			aCsvFile.WriteHeader(vCsvPayeeHeaders);
		}

		/// <summary>
		/// All validity checks run before anything is written into aPayee, so a skipped or failed
		/// row leaves it untouched. Invalid country, IBAN or BIC skips the row with Continue, while
		/// a missing name is an Error.
		/// </summary>
		protected override ImportExportErrorCode CsvToPayee(CsvValues aCsv, Payee aPayee)
		{
			string sCountryCode = Model.Trim(aCsv[ "RmtdAcctCtry" ]);
			// An empty country code is accepted. Only a non-empty value that fails the check
			// causes the skip.
			if( !string.IsNullOrEmpty(sCountryCode) && !Model.IsValidCountryCode(sCountryCode) )
				return ImportExportErrorCode.Continue;		// Ignore invalid country code

			string sIBAN = Model.Trim(aCsv[ "RmtdAcctIBAN" ]);
			if( !string.IsNullOrEmpty(sIBAN) && !SepaIBAN.IsValid(sIBAN) )
				return ImportExportErrorCode.Continue;		// Ignore invalid IBAN

			string sBIC = Model.Trim(aCsv[ "RmtdAcctBIC" ]);
			if( !string.IsNullOrEmpty(sBIC) && !SepaBIC.IsValid(sBIC) )
				return ImportExportErrorCode.Continue;		// Ignore invalid BIC

			// The name is checked after the validity checks, so a row with no name and a bad IBAN
			// is skipped rather than reported as an error.
			string sName = Model.Trim(aCsv[ "RmtdNm" ]);
			if( string.IsNullOrEmpty(sName) )
				return ImportExportErrorCode.Error;			// Fail on missing remote name
	
			aPayee.Name              = sName;
			aPayee.NameSupplemental  = Model.Trim(aCsv[ "RmtdNmMemo" ]);
			// The two lines are merged into one newline-separated string. PayeeToCsv splits it
			// again with _GetAddressLine1 and _GetAddressLine2.
			aPayee.Address           = _AddressLinesToAddress(Model.Trim(aCsv[ "RmtdAdrLine1"         ]),
			                                                  Model.Trim(aCsv[ "RmtdAdrLine2"         ]));
			aPayee.CountryCode       = sCountryCode;
			aPayee.BankAddress       = _AddressLinesToAddress(Model.Trim(aCsv[ "RmtdAcctBankAdrLine1" ]),
			                                                  Model.Trim(aCsv[ "RmtdAcctBankAdrLine2" ]));
			aPayee.IBAN              = sIBAN;
			aPayee.AcctNo            = Model.Trim(aCsv[ "RmtdAcctNo"       ]);
			aPayee.BIC               = sBIC;
			aPayee.BankCode          = Model.Trim(aCsv[ "RmtdAcctBankCode" ]);
			aPayee.BankName          = Model.Trim(aCsv[ "RmtdAcctBankName" ]);
			// Unlike statement and payment import, the purpose text is trimmed here before being
			// wrapped.
			aPayee.PaymtPurpose      = new SwiftTextLines(Model.Trim(aCsv[ "RmtInf" ]));
			aPayee.UserCategory      = Model.Trim(aCsv[ "Category" ]);

			aPayee.MandateId                 = Model.Trim(aCsv[ "MndtId"        ]);
			// An empty signature date becomes NullDate, which PayeeToCsv in turn leaves unwritten.
			aPayee.MandateDateOfSignature    = _ParseDate(aCsv[ "MndtDtOfSgntr" ]);

			return ImportExportErrorCode.OK;
		}

		/// <summary>
		/// Always returns true, so every payee produces a row.
		/// </summary>
		protected override bool PayeeToCsv(Payee aPayee, CsvValues aCsv)
		{
			aCsv[ (int) CsvPayeeIndex.Id                    ] = aPayee.OID.ToString();

			aCsv[ (int) CsvPayeeIndex.RmtdNm                ] = aPayee.Name;
			aCsv[ (int) CsvPayeeIndex.RmtdNmMemo            ] = aPayee.NameSupplemental;
			aCsv[ (int) CsvPayeeIndex.RmtdAdrLine1          ] = _GetAddressLine1(aPayee.Address);
			aCsv[ (int) CsvPayeeIndex.RmtdAdrLine2          ] = _GetAddressLine2(aPayee.Address);
			aCsv[ (int) CsvPayeeIndex.RmtdAcctCtry          ] = aPayee.CountryCode;
			aCsv[ (int) CsvPayeeIndex.RmtdAcctBankAdrLine1  ] = _GetAddressLine1(aPayee.BankAddress);
			aCsv[ (int) CsvPayeeIndex.RmtdAcctBankAdrLine2  ] = _GetAddressLine2(aPayee.BankAddress);
			aCsv[ (int) CsvPayeeIndex.RmtdAcctIBAN          ] = aPayee.IBAN;
			aCsv[ (int) CsvPayeeIndex.RmtdAcctNo            ] = aPayee.AcctNo;
			aCsv[ (int) CsvPayeeIndex.RmtdAcctBIC           ] = aPayee.BIC;
			aCsv[ (int) CsvPayeeIndex.RmtdAcctBankCode      ] = aPayee.BankCode;
			aCsv[ (int) CsvPayeeIndex.RmtdAcctBankName      ] = aPayee.BankName;
			// Payee purpose lines are concatenated with no separator, whereas statements and
			// payments use Pack().
			aCsv[ (int) CsvPayeeIndex.RmtInf                ] = aPayee.PaymtPurpose.Join("");
			aCsv[ (int) CsvPayeeIndex.Category              ] = aPayee.UserCategory;

			aCsv[ (int) CsvPayeeIndex.MndtId                ] = aPayee.MandateId;

			// A NullDate is not formatted, so the column stays unset.
			if( aPayee.MandateDateOfSignature != SwiftDate.NullDate )
				aCsv[ (int) CsvPayeeIndex.MndtDtOfSgntr     ] = _FormatDate(aPayee.MandateDateOfSignature);

			return true;
		}

		//
		// IAcctRepository implementation (overrides)
		// ----------------------------------------------------------------
		//

		protected override CsvFile CreateAcctCsv()
		{
			// Same tab-separated construction as the other files.
			return new CsvFile('\t', '\0');
		}

		protected override void BeginWriteAcctCsv(CsvFile aCsvFile)
		{
			// The count 13 equals CsvAcctIndex._NumValues. Accounts are only exported (Supports
			// has ExportAccts but no account import), so there is no read hook.
			CsvValues vCsvAcctHeaders = aCsvFile.CreateValues(13);

			vCsvAcctHeaders[ (int) CsvAcctIndex.Id              ] = "Id";

			vCsvAcctHeaders[ (int) CsvAcctIndex.AcctCtry        ] = "AcctCtry";
			vCsvAcctHeaders[ (int) CsvAcctIndex.AcctIBAN        ] = "AcctIBAN";
			vCsvAcctHeaders[ (int) CsvAcctIndex.AcctNo          ] = "AcctNo";
			vCsvAcctHeaders[ (int) CsvAcctIndex.AcctBIC         ] = "AcctBIC";
			vCsvAcctHeaders[ (int) CsvAcctIndex.AcctBankCode    ] = "AcctBankCode";
			vCsvAcctHeaders[ (int) CsvAcctIndex.AcctCcy         ] = "AcctCcy";
			vCsvAcctHeaders[ (int) CsvAcctIndex.AcctNm          ] = "AcctNm";
			vCsvAcctHeaders[ (int) CsvAcctIndex.AcctTpCd        ] = "AcctTpCd";
			vCsvAcctHeaders[ (int) CsvAcctIndex.OwnrNm          ] = "OwnrNm";

			vCsvAcctHeaders[ (int) CsvAcctIndex.BalAmt			] = "BalAmt";		// SUPA has current or end-of-day balance; 
			vCsvAcctHeaders[ (int) CsvAcctIndex.BalCdtDbtInd    ] = "BalCdtDbtInd";	// credit or debit balance
			vCsvAcctHeaders[ (int) CsvAcctIndex.BalDt			] = "BalDt";		// valid on a certain day.

			aCsvFile.WriteHeader(vCsvAcctHeaders);
		}

		protected override bool AcctToCsv(Acct aAcct, CsvValues aCsv)
		{
			string sSupaAcctTpCd = null;		// Leave field empty, if you don't know
			// Matching is on the exact enum value. The combined value Bank | Cash has its own
			// case, and it and any type not listed leave the code null.
			switch( aAcct.AcctType )
			{
			case AcctTypes.Cash:
				sSupaAcctTpCd = "CASH";			// UPA 4.7.2: ExternalCashAccountType1Code: CACC
				break;
			case AcctTypes.Bank:
				sSupaAcctTpCd = "GIRO";			// UPA 4.7.1: ExternalAccountIdentification1Code: IBAN or BBAN
				break;
			case AcctTypes.Portfolio:
				sSupaAcctTpCd = "PRTF";			// Portfolio depot
				break;
			case AcctTypes.Asset:
				sSupaAcctTpCd = "DPST";			// Deposit
				break;
			case AcctTypes.CreditCard:
				sSupaAcctTpCd = "CRDC";			// Credit card
				break;
			case AcctTypes.Bank | AcctTypes.Cash:
				break;
			}

			aCsv[ (int) CsvAcctIndex.Id          ] = aAcct.OID.ToString();

			aCsv[ (int) CsvAcctIndex.AcctCtry    ] = aAcct.CountryCode;
			aCsv[ (int) CsvAcctIndex.AcctIBAN    ] = aAcct.IBAN;
			aCsv[ (int) CsvAcctIndex.AcctNo      ] = aAcct.AcctNo;
			aCsv[ (int) CsvAcctIndex.AcctBIC     ] = aAcct.BIC;
			aCsv[ (int) CsvAcctIndex.AcctBankCode] = aAcct.BankCode;
			aCsv[ (int) CsvAcctIndex.AcctCcy     ] = aAcct.Currency;
			aCsv[ (int) CsvAcctIndex.AcctNm      ] = aAcct.AcctName;
			aCsv[ (int) CsvAcctIndex.AcctTpCd    ] = sSupaAcctTpCd;
			aCsv[ (int) CsvAcctIndex.OwnrNm      ] = aAcct.AcctHolderName;

			// The statement balance is preferred, and the online balance is used only when the
			// statement balance date is null. When both dates are null, the three balance columns
			// stay empty.
			decimal tBalanceValue = 0m;
			SwiftDate tBalanceDate  = SwiftDate.NullDate;

			if( !aAcct.StmtBalanceDate.IsNull)
			{
				tBalanceDate  = aAcct.StmtBalanceDate;
				tBalanceValue = aAcct.StmtBalanceValue;	
			}
			else if( !aAcct.OnlineBalanceDate.IsNull )
			{
				tBalanceDate  = aAcct.OnlineBalanceDate;
				tBalanceValue = aAcct.OnlineBalanceValue;	
			}
			if( !tBalanceDate.IsNull )
			{
				// The amount is written as a magnitude with a separate indicator. For example,
				// -250.75 gives BalAmt "250.75" and "DBIT", and zero gives "0" and "CRDT".
				aCsv[ (int) CsvAcctIndex.BalAmt      ] = XmlConvert.ToString(Math.Abs(tBalanceValue));
				aCsv[ (int) CsvAcctIndex.BalCdtDbtInd] = tBalanceValue < 0 ? "DBIT" : "CRDT";
				aCsv[ (int) CsvAcctIndex.BalDt       ] = _FormatDate(tBalanceDate);
			}

			return true;
		}

		//
		// IAcctPaymtRepository implementation (overrides)
		// ----------------------------------------------------------------
		//
		protected override CsvFile CreatePaymtsCsv()
		{
			// Same tab-separated construction as the other files.
			return new CsvFile('\t', '\0');
		}

		protected override bool BeginReadPaymtsCsv(CsvFile aCsvFile)
		{
			// The header must be read first, and a file without a SvcLvl column is rejected. No
			// other column is required at this stage.
			aCsvFile.ReadHeader();

			int nSvcLvlIx = aCsvFile.IndexOf("SvcLvl");		// This is an indication for a SUPA payment export file
			if( nSvcLvlIx < 0 )
				return false;

			return true;
		}

		protected override void BeginWritePaymtsCsv(CsvFile aCsvFile)
		{
			// The count 33 equals CsvPaymtsIndex._NumValues, and positions come from that enum.
			CsvValues vCsvPaymtHeaders = aCsvFile.CreateValues(33);

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.Id                 ] = "Id";

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.SvcLvl             ] = "SvcLvl";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.PmtMtd             ] = "PmtMtd";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.ReqdExctnDt        ] = "ReqdExctnDt";

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.Amt                ] = "Amt";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.AmtCcy             ] = "AmtCcy";

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.EndToEndId         ] = "EndToEndId";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.PmtInfId           ] = "PmtInfId";

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.MndtId             ] = "MndtId";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.MndtDtOfSgntr      ] = "MndtDtOfSgntr";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.MndtLclInstrm      ] = "MndtLclInstrm";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.CdtrId             ] = "CdtrId";

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.SeqTp              ] = "SeqTp";

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtInf             ] = "RmtInf";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.PurpCd             ] = "PurpCd";
			
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.CostBearer         ] = "CostBearer";
			
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.OwnrNm             ] = "OwnrNm";

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.OwnrAcctCtry       ] = "OwnrAcctCtry";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.OwnrAcctIBAN       ] = "OwnrAcctIBAN";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.OwnrAcctNo         ] = "OwnrAcctNo";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.OwnrAcctBIC        ] = "OwnrAcctBIC";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.OwnrAcctBankCode   ] = "OwnrAcctBankCode";

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdNm             ] = "RmtdNm";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAdrLine1       ] = "RmtdAdrLine1";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAdrLine2       ] = "RmtdAdrLine2";

			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAcctCtry       ] = "RmtdAcctCtry";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAcctBankAdrLine1]= "RmtdAcctBankAdrLine1";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAcctBankAdrLine2]= "RmtdAcctBankAdrLine2";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAcctIBAN       ] = "RmtdAcctIBAN";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAcctNo         ] = "RmtdAcctNo";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAcctBIC        ] = "RmtdAcctBIC";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAcctBankCode   ] = "RmtdAcctBankCode";
			vCsvPaymtHeaders[ (int) CsvPaymtsIndex.RmtdAcctBankName   ] = "RmtdAcctBankName";

			aCsvFile.WriteHeader(vCsvPaymtHeaders);
		}

		/// <summary>
		/// Fields shared by all classes are copied first, then SvcLvl picks the class and which
		/// account columns are used. An unknown SvcLvl returns Error, but by then the shared fields
		/// have already been written into aPaymt.
		/// </summary>
		protected override ImportExportErrorCode CsvToPaymt(CsvValues aCsv, AcctPaymt aPaymt)
		{
			string sSvcLvl;
			sSvcLvl = Model.Trim(aCsv[ "SvcLvl"    ]);

			// After trimming, only the exact text "TRF" sets Debit. PaymtToCsv writes "TRF" for
			// Debit and "DD" otherwise, so both values read back.
			aPaymt.Debit                     = (Model.Trim(aCsv[ "PmtMtd" ]) == "TRF");
			aPaymt.ScheduledDate             = _ParseDate(aCsv[ "ReqdExctnDt" ]);

			aPaymt.Amount                    = _ParseAmount(aCsv[ "Amt"    ]);
			aPaymt.CurrencyCode              = Model.Trim(aCsv[ "AmtCcy" ]);

			aPaymt.EndToEndId                = Model.Trim(aCsv[ "EndToEndId" ]);
			aPaymt.PmtInfId                  = Model.Trim(aCsv[ "PmtInfId"   ]);

			aPaymt.CreditorId                = Model.Trim(aCsv[ "CdtrId" ]);
			aPaymt.PaymtPurpose              = new SwiftTextLines(aCsv[ "RmtInf" ]);

			aPaymt.PayeePayerName            = Model.Trim(aCsv[ "RmtdNm" ]);
			aPaymt.PayeePayerCountryCode     = Model.Trim(aCsv[ "RmtdAcctCtry" ]);

			// SvcLvl is compared exactly and case-sensitively after trimming, so for example
			// "sepa" reaches the Error branch.
			if( sSvcLvl == "DTA" )				// Classic domestic German DTAUS debit or credit transfer
			{
				aPaymt.Class                     = PaymtClass.DTAUS;
				aPaymt.PayeePayerAcctNo          = Model.Trim(aCsv[ "RmtdAcctNo"        ]);
				aPaymt.PayeePayerBankCode        = Model.Trim(aCsv[ "RmtdAcctBankCode"  ]);
			}
			else if( sSvcLvl == "SEPA" )		// SEPA direct debit or credit transfer
			{
				aPaymt.Class                     = PaymtClass.SEPA;
				// SEPA rows take the account from the IBAN and BIC columns only; the plain number
				// and bank code columns are ignored.
				aPaymt.PayeePayerAcctNo          = Model.Trim(aCsv[ "RmtdAcctIBAN"    ]);
				aPaymt.PayeePayerBankCode        = Model.Trim(aCsv[ "RmtdAcctBIC"     ]);

				// Mandate and sequence fields are read only when Debit is false, and the purpose
				// code only when Debit is true, so the columns of the other group are ignored.
				if( !aPaymt.Debit )
				{
					aPaymt.MandateId                 = Model.Trim(aCsv[ "MndtId"          ]);
					aPaymt.MandateDateOfSignature    = _ParseDate(aCsv [ "MndtDtOfSgntr"  ]);

					aPaymt.LocalInstrumentCode       = Model.Trim(aCsv[ "MndtLclInstrm"   ]);
					aPaymt.SequenceType              = Model.Trim(aCsv[ "SeqTp"           ]);			// One of: FRST, RCUR, FNAL, OOFF
				}
				else
				{
					aPaymt.PurposeCode               = Model.Trim(aCsv[ "PurpCd"         ]);			// SEPA purpose code
				}
			}
			else if( sSvcLvl == "AZV" )			// Classic DTAUS domestic EU or foreign payment
			{
				aPaymt.Class                     = PaymtClass.DTAZV;

				// AZV rows use both column pairs and prefer a non-null IBAN or BIC, the same rule
				// as statement import.
				string sAcctIBAN = Model.Trim(aCsv[ "RmtdAcctIBAN" ]);
				string sAcctNo   = Model.Trim(aCsv[ "RmtdAcctNo" ]);

				string sBankBIC  = Model.Trim(aCsv[ "RmtdAcctBIC" ]);
				string sBankCode = Model.Trim(aCsv[ "RmtdAcctBankCode" ]);

				aPaymt.PayeePayerAcctNo				= (sAcctIBAN ?? sAcctNo);
				aPaymt.PayeePayerBankCode			= (sBankBIC ?? sBankCode);

				aPaymt.PayeePayerAddressStreet		= Model.Trim(aCsv[ "RmtdAdrLine1" ]);
				aPaymt.PayeePayerAddressCity		= Model.Trim(aCsv[ "RmtdAdrLine2" ]);
				aPaymt.PayeePayerBankName			= Model.Trim(aCsv[ "RmtdAcctBankName" ]);
				aPaymt.PayeePayerBankAddressStreet	= Model.Trim(aCsv[ "RmtdAcctBankAdrLine1" ]);
				aPaymt.PayeePayerBankAddressCity	= Model.Trim(aCsv[ "RmtdAcctBankAdrLine2" ]);

				aPaymt.CostBearerCode				= Model.Trim(aCsv[ "CostBearer" ]);
			}
			else
			{
				return ImportExportErrorCode.Error;
			}

			return ImportExportErrorCode.OK;
		}

		protected override bool PaymtToCsv(AcctPaymt aPaymt, CsvValues aCsv)
		{
			// This is a bitwise test, so the flag counts even when other state bits are set. This
			// is the only path where this method returns false.
			if( (aPaymt.State & AcctPaymtState.BatchMaster) == AcctPaymtState.BatchMaster )
				return false;		        // Ignore batch masters

			// These decide which column of each remote account pair receives the value, as in
			// StmtEntryToCsv.
			bool bIsPayerIBAN    = SepaIBAN.IsValid(aPaymt.PayeePayerAcctNo);
			bool bIsPayerBankBIC = SepaBIC.IsValid(aPaymt.PayeePayerBankCode);

			aCsv[ (int) CsvPaymtsIndex.Id            ] = aPaymt.OID.ToString();

			// The class maps to SvcLvl through _GetSvcLvl, and any class other than DTAUS, SEPA or
			// DTAZV is written as "DTA".
			aCsv[ (int) CsvPaymtsIndex.SvcLvl        ] = _GetSvcLvl(aPaymt.Class);
			aCsv[ (int) CsvPaymtsIndex.PmtMtd        ] = aPaymt.Debit ? "TRF" : "DD";

			// A null scheduled date leaves the column empty, which _ParseDate reads back as
			// NullDate.
			if( !aPaymt.ScheduledDate.IsNull )
				aCsv[ (int) CsvPaymtsIndex.ReqdExctnDt ] = _FormatDate(aPaymt.ScheduledDate);

			aCsv[ (int) CsvPaymtsIndex.Amt           ] = XmlConvert.ToString(aPaymt.Amount);
			aCsv[ (int) CsvPaymtsIndex.AmtCcy        ] = aPaymt.CurrencyCode;	

			aCsv[ (int) CsvPaymtsIndex.EndToEndId    ] = aPaymt.EndToEndId;
			aCsv[ (int) CsvPaymtsIndex.PmtInfId      ] = aPaymt.PmtInfId;

			// For SEPA all mandate fields and the purpose code are written whatever the value of
			// Debit, while CsvToPaymt reads only one of those groups depending on Debit.
			if( aPaymt.Class == PaymtClass.SEPA )
			{
				aCsv[ (int) CsvPaymtsIndex.MndtId      ] = aPaymt.MandateId;
				
				if( aPaymt.MandateDateOfSignature != SwiftDate.NullDate )
					aCsv[ (int) CsvPaymtsIndex.MndtDtOfSgntr ] = _FormatDate(aPaymt.MandateDateOfSignature);
				
				aCsv[ (int) CsvPaymtsIndex.MndtLclInstrm] = aPaymt.LocalInstrumentCode;

				aCsv[ (int) CsvPaymtsIndex.SeqTp       ] = aPaymt.SequenceType;

				aCsv[ (int) CsvPaymtsIndex.PurpCd      ] = aPaymt.PurposeCode;
			}
			else if( aPaymt.Class == PaymtClass.DTAZV )
			{
				// The cost bearer is written only for DTAZV. DTAUS payments get neither this nor
				// the mandate columns.
				aCsv[ (int) CsvPaymtsIndex.CostBearer  ] = aPaymt.CostBearerCode;
			}

			// Creditor id and purpose are written for every class, and CsvToPaymt also reads
			// CdtrId for every class.
			aCsv[ (int) CsvPaymtsIndex.CdtrId        ] = aPaymt.CreditorId;
			aCsv[ (int) CsvPaymtsIndex.RmtInf        ] = aPaymt.PaymtPurpose.Pack();

			Acct tAcct = aPaymt.Acct;
			// A payment with no account leaves the six owner columns unset.
			if( tAcct != null )
			{
				aCsv[ (int) CsvPaymtsIndex.OwnrNm        ] = tAcct.AcctHolderName;
				aCsv[ (int) CsvPaymtsIndex.OwnrAcctCtry  ] = tAcct.CountryCode;
				aCsv[ (int) CsvPaymtsIndex.OwnrAcctIBAN  ] = tAcct.IBAN;
				aCsv[ (int) CsvPaymtsIndex.OwnrAcctNo    ] = tAcct.AcctNo;
				aCsv[ (int) CsvPaymtsIndex.OwnrAcctBIC   ] = tAcct.BIC;
				aCsv[ (int) CsvPaymtsIndex.OwnrAcctBankCode]=tAcct.BankCode;
			}

			aCsv[ (int) CsvPaymtsIndex.RmtdNm        ] = aPaymt.PayeePayerName;
			// Both lines come from splitting the single PayeePayerAddress string at Model.NEWLINE.
			aCsv[ (int) CsvPaymtsIndex.RmtdAdrLine1  ] = _GetAddressLine1(aPaymt.PayeePayerAddress);
			aCsv[ (int) CsvPaymtsIndex.RmtdAdrLine2  ] = _GetAddressLine2(aPaymt.PayeePayerAddress);
			aCsv[ (int) CsvPaymtsIndex.RmtdAcctCtry  ] = aPaymt.PayeePayerCountryCode;

			aCsv[ (int) CsvPaymtsIndex.RmtdAcctBankAdrLine1]=_GetAddressLine1(aPaymt.PayeePayerBankAddress);
			aCsv[ (int) CsvPaymtsIndex.RmtdAcctBankAdrLine2]=_GetAddressLine2(aPaymt.PayeePayerBankAddress);
			// Same IBAN/BIC versus plain number/bank code pairing as in StmtEntryToCsv.
			aCsv[ (int) CsvPaymtsIndex.RmtdAcctIBAN  ] = (bIsPayerIBAN ?    aPaymt.PayeePayerAcctNo   : null);
			aCsv[ (int) CsvPaymtsIndex.RmtdAcctNo    ] = (bIsPayerIBAN ?    null                     : aPaymt.PayeePayerAcctNo);
			aCsv[ (int) CsvPaymtsIndex.RmtdAcctBIC   ] = (bIsPayerBankBIC ? aPaymt.PayeePayerBankCode : null);
			aCsv[ (int) CsvPaymtsIndex.RmtdAcctBankCode] = (bIsPayerBankBIC ? null                     : aPaymt.PayeePayerBankCode);
			aCsv[ (int) CsvPaymtsIndex.RmtdAcctBankName] = aPaymt.PayeePayerBankName;

			return true;
		}

		//
		// Private helpers
		// ----------------------------------------------------------------
		//

		private static SwiftDate _ParseDate(string sDate)
		{
			// Null or empty yields NullDate; any other text, with dashes removed, must be in the
			// form the YYYYMMDD format accepts, and callers compare against NullDate to detect a
			// missing date.
			if( sDate == null || sDate == "" )
				return SwiftDate.NullDate;

			// Every dash is removed before parsing, so both "YYYY-MM-DD" and "YYYYMMDD" text reach
			// the parser in the same form. The input is not trimmed.
			return SwiftDate.Parse(sDate.Replace("-", ""), SwiftDateFormat.YYYYMMDD);
		}

		/// <summary>
		/// Null or empty yields 0, and anything else goes through XmlConvert.ToDecimal. That call
		/// expects '.' as the decimal separator and throws FormatException on text such as "12,50".
		/// </summary>
		private static decimal _ParseAmount(string sAmount)
		{
			if( sAmount == null || sAmount == "" )
				return 0m;

			return XmlConvert.ToDecimal(sAmount);
		}

		/// <summary>
		/// Returns the text before the first Model.NEWLINE, or the whole string when it has none.
		/// For example, "A" + NEWLINE + "B" gives "A", "A" gives "A", and null gives null.
		/// </summary>
		private string _GetAddressLine1(string sAddress)
		{
			string sLine1 = null;
			if( sAddress != null )
			{
				if( sAddress.IndexOf(Model.NEWLINE) != -1 )
				{
					String[] vLines = Txt.Split(sAddress, Model.NEWLINE);
					if( vLines[0] != null )
						sLine1 = vLines[0];					
				}
				else
				{
					sLine1 = sAddress;
				}
			}
			return sLine1;
		}

		/// <summary>
		/// Gives null unless the address contains Model.NEWLINE. Only element 1 of the split result
		/// is returned, so "A" + NEWLINE + "B" gives "B" and any further lines are not written.
		/// </summary>
		private string _GetAddressLine2(string sAddress)
		{
			string sLine2 = null;
			if( sAddress != null && sAddress.IndexOf(Model.NEWLINE) != -1 )
			{
				String[] vLines = Txt.Split(sAddress, Model.NEWLINE);
				if( vLines.Length > 1 && vLines[1] != null )
					sLine2 = vLines[1];
			}
			return sLine2;
		}

		private string _AddressLinesToAddress(string sAddressLine1, string sAddressLine2)
		{
			string sAddress = null;
			if( sAddressLine1 != null || sAddressLine2 != null )
			{
				if( sAddressLine1 == null )
					sAddress = Model.NEWLINE + sAddressLine2;
				if( sAddressLine2 == null )
					sAddress = sAddressLine1;
				else
					sAddress = sAddressLine1 + Model.NEWLINE + sAddressLine2;
			}
			return sAddress;
		}

		/// <summary>
		/// These are the three SvcLvl values CsvToPaymt accepts. Any other class falls to the
		/// default and is written as "DTA", so it reads back as DTAUS.
		/// </summary>
		private static string _GetSvcLvl(PaymtClass nPaymtClass)
		{
			string sSvcLvl = null;
			switch( nPaymtClass )
			{
				case PaymtClass.DTAUS: 
					sSvcLvl = "DTA"; 
					break;
				case PaymtClass.SEPA:  
					sSvcLvl = "SEPA"; 
					break;
				case PaymtClass.DTAZV:
					sSvcLvl = "AZV";
					break;
				default:
					sSvcLvl = "DTA";
					break;
			}

			return sSvcLvl;
		}

		private static string _FormatDate(SwiftDate tSwiftDate)
		{
			// Writes through DateTime with the "yyyy-MM-dd" pattern, which _ParseDate accepts once
			// the dashes are removed.
			return tSwiftDate.ToDateTime().ToString("yyyy-MM-dd");
		}

		/// <summary>
		/// Column positions of the account file. The values must run from 0 without gaps, because
		/// they index the row that CreateValues(13) builds. _NumValues is the count, not a column.
		/// </summary>
		private enum CsvAcctIndex
		{
			Id				= 0,
		
			AcctCtry		= 1,
			AcctIBAN		= 2,
			AcctNo			= 3,
			AcctBIC			= 4,
			AcctBankCode	= 5,
			AcctCcy			= 6,
			AcctNm			= 7,
			AcctTpCd		= 8,
			OwnrNm			= 9,

			BalAmt			= 10,
			BalCdtDbtInd	= 11,
			BalDt			= 12,

			_NumValues		= 13
		}

		/// <summary>
		/// Column positions of the payee file, written by BeginWritePayeeCsv and PayeeToCsv. The
		/// import side looks columns up by name instead.
		/// </summary>
		private enum CsvPayeeIndex
		{
			Id							= 0,

			RmtdNm						= 1,
			RmtdNmMemo                  = 2,
			RmtdAdrLine1				= 3,
			RmtdAdrLine2				= 4,
			RmtdAcctCtry				= 5,
			RmtdAcctBankAdrLine1        = 6,
			RmtdAcctBankAdrLine2        = 7,
			RmtdAcctIBAN				= 8,
			RmtdAcctNo					= 9,
			RmtdAcctBIC					= 10,
			RmtdAcctBankCode			= 11,
			RmtdAcctBankName            = 12,
			RmtInf				        = 13,
			Category                    = 14,
			
			MndtId                      = 15,
			MndtDtOfSgntr               = 16,
			MndtLclInstrm               = 17,

			_NumValues					= 18
		}

		/// <summary>
		/// Column positions of the payment file. _NumValues (33) must stay equal to the count
		/// passed to CreateValues in BeginWritePaymtsCsv.
		/// </summary>
		private enum CsvPaymtsIndex
		{
			Id							= 0,

			SvcLvl				        = 1,
			PmtMtd				        = 2,
			ReqdExctnDt					= 3,

			Amt					        = 4,
			AmtCcy						= 5,

			EndToEndId			        = 6,
			PmtInfId				    = 7,

			MndtId						= 8,
			MndtDtOfSgntr				= 9,
			MndtLclInstrm				= 10,
			CdtrId						= 11,
			SeqTp                       = 12,
			RmtInf						= 13,
			PurpCd						= 14,

			CostBearer					= 15,

			OwnrNm				        = 16,
			OwnrAcctCtry	            = 17,
			OwnrAcctIBAN	            = 18,
			OwnrAcctNo		            = 19,
			OwnrAcctBIC		            = 20,
			OwnrAcctBankCode	        = 21,

			RmtdNm				        = 22,
			RmtdAdrLine1		        = 23,
			RmtdAdrLine2		        = 24,

			RmtdAcctCtry				= 25,
			RmtdAcctBankAdrLine1		= 26,
			RmtdAcctBankAdrLine2		= 27,
			RmtdAcctIBAN				= 28,
			RmtdAcctNo					= 29,
			RmtdAcctBIC					= 30,
			RmtdAcctBankCode			= 31,
			RmtdAcctBankName			= 32,

			_NumValues					= 33
		}

		/// <summary>
		/// Column positions of the statement file, used only on export. CsvToStmtEntry reads the
		/// same columns by their header names.
		/// </summary>
		private enum CsvStmtIndex
		{
			Id							= 0,

			OwnrAcctCcy                 = 1,
			OwnrAcctIBAN                = 2,
			OwnrAcctNo                  = 3,
			OwnrAcctBIC                 = 4,
			OwnrAcctBankCode            = 5,

			BookgDt		        = 6,
			ValDt			    = 7,
			Amt			        = 8,
			AmtCcy				= 9,
			CdtDbtInd			= 10,

			EndToEndId          = 11,
			PmtInfId            = 12,
			MndtId              = 13,
			CdtrId              = 14,
			RmtInf				= 15,

			BookgTxt			= 16,
			PrimaNotaNo			= 17,
			BankRef				= 18,
			BkTxCd				= 19,

            RmtdNm				= 20,
			RmtdAcctCtry		= 21,
			RmtdAcctIBAN		= 22,
			RmtdAcctNo			= 23,
			RmtdAcctBIC			= 24,
			RmtdAcctBankCode	= 25,

			Category			= 26,
			Notes				= 27,

			BookgSts			= 28,

			_NumValues					= 29
		}

	}

}
