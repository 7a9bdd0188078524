using System;
using System.IO;
using System.Collections;
using Galvira.Swift;
namespace Galvira.FinModel
{
/// <summary>
/// Reads and writes SWIFT MT940 statements, and imports whole MT940 files by matching each
/// statement to an account through its field 25.
/// </summary>
public class ImportExportMT940 : ImportExport
{
// public member functions -----------------------------------------

	public
	ImportExportMT940()
		: base()
	{
		Supports = ImportExportSupports.ImportStmt
				 | ImportExportSupports.ExportStmt
				 | ImportExportSupports.ImportStmtFile;
		FilterName = "Swift MT-940 STA";
		FilterSuffix = "sta";
		FilterWildcards = "*.sta;*.940";
	}


// protected member functions --------------------------------------

	protected override ImportExportResult
	OnImportStmt(
			TextReader				aReader,
			Acct					aAcct,
			IList					vStmtEntries,
			out SwiftBalance		aStmtBalance)
	{
		// The balance stays null when the reader yields no statement, and the result is still
		// Success.
		aStmtBalance = null;
		SwiftStatement sswStmt = SwiftStatement.Load(aReader);
		if (sswStmt != null) {
			foreach (SwiftStatementLine sswStmtLine in sswStmt) {
				AcctStmtEntry entry =
					AcctStmtEntry.ImportStmtLine(aAcct, sswStmtLine);
				vStmtEntries.Add(entry);
			}
			// The closing balance is handed back so the caller can reconcile it with the imported
			// entries.
			aStmtBalance = sswStmt.ClosingBalance;
		}
		return ImportExportResult.Success;
	}


	protected override ImportExportResult
	OnExportStmt(
			TextWriter				aWriter,
			Acct					aAcct,
			SwiftBalance			aOpeningBalance,
			IList					vStmtEntries)
	{
		// The opening balance is written as given; nothing here checks it against the sum of the
		// entries.
		SwiftStatement sswStmt = new SwiftStatement(
						aAcct.BuildSwiftField25(), aOpeningBalance);
		foreach (AcctStmtEntry entry in vStmtEntries) {
			sswStmt.AddStatementLine(_ConvertToStmtLine(aAcct, entry));
		}
		// Disposing the SwiftWriter finishes the MT940 output before Success is returned.
		using (SwiftWriter sswWriter = new SwiftWriter(aWriter)) {
			sswStmt.WriteMT940(sswWriter);
		}
		return ImportExportResult.Success;
	}


// private member functions ----------------------------------------

	private SwiftStatementLine
	_ConvertToStmtLine(Acct aAcct, AcctStmtEntry aStmtEntry)
	{
		SwiftStatementLine sswStmtLine = new SwiftStatementLine();

		// copy some attributes
		sswStmtLine.EntryDate = aStmtEntry.EntryDate;
		// An entry without a value date takes its entry date, so every exported line carries both
		// dates.
		if (aStmtEntry.ValueDate.IsNull) {
			sswStmtLine.ValueDate = sswStmtLine.EntryDate;
		} else {
			sswStmtLine.ValueDate = aStmtEntry.ValueDate;
		}
		sswStmtLine.DebitCreditMark = aStmtEntry.Debit ? "D" : "C";
		sswStmtLine.Value = aStmtEntry.Amount;
		sswStmtLine.Currency = aAcct.Currency;

		// MT940 field lengths limit the owner reference to 35 characters; longer values are cut,
		// not rejected.
		sswStmtLine.OwnerRef = Model.Trim(aStmtEntry.PmtInfId, 35);

		string s = aStmtEntry.BankRef;
		sswStmtLine.BankRef = s;

		// 6th, 7th and 8th remark field #22#-#24#
		// contain bank code, account no. and account holder's name
		s = aStmtEntry.PayeePayerAcctNo;
		// Account number and bank code are only written when they fit the SWIFT character set,
		// otherwise the remark fields stay empty.
		if (s != null && SwiftCharset.IsAlphaNumeric(s)) {
			sswStmtLine.PayeePayerAcctNo = Model.Trim(s, 34);
		}
		s = aStmtEntry.PayeePayerBankCode;
		if (s != null && SwiftCharset.IsAlphaNumeric(s)) {
			sswStmtLine.PayeePayerBankCode = Model.Trim(s, 12);
		}

		// fetch payee name (often stored in variable purpose fields #27#-#30#
		sswStmtLine.PayeePayerName = aStmtEntry.PayeePayerName;

		// write transaction code and my remark fields #06#, #25#, #26#
		AcctStmtEntryHelper.SetTranCodeInStmtLine(
						sswStmtLine, aStmtEntry.TransactionCode,
						aStmtEntry.IsExpense);

		// fill in 9th remark field #00# for payment transaction
		sswStmtLine.EntryText = Model.Trim(aStmtEntry.EntryText, 27);

		// fill #32 for local primanota
		sswStmtLine.PrimaNotaNo = Model.Trim(aStmtEntry.Primanota, 10);

		// unpack stmt's purpose lines and push in the tag fields 01-14
		SwiftTextLines sswPaymtPurpose = aStmtEntry.PaymtPurpose.Clone();
		// The purpose is repacked into 27-character lines on a clone, so the entry's own purpose
		// lines are left as they are.
		sswPaymtPurpose.PackLines(27);
		// At most 14 purpose lines fit; for example 20 packed lines are cut to the first 14 and
		// the rest is dropped.
		if (sswPaymtPurpose.Count > 14) {
			sswPaymtPurpose.SetLineCount(14);
		}
		sswStmtLine.PaymtPurpose = sswPaymtPurpose.ToArray();

		return sswStmtLine;
	}


	protected override ImportExportResult
	OnImportStmtFile(string sFilename, Model aModel)
	{
		ArrayList vStmts = new ArrayList();

		// One file may hold several statements for different accounts, so they are read in a loop
		// until ReadMT940 returns null.
		using (FileStream fs = File.Open(sFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
			SwiftReader sswReader = new SwiftReader(fs);
			SwiftStatementReader sswStmtReader =
					new SwiftStatementReader(sswReader, 940);
			while (true) {
				SwiftStatement sswStmt =
						SwiftStatement.ReadMT940(sswStmtReader, false);
				if (sswStmt == null) break;
				string sAcctId = sswStmt.AccountIdentification;
				SwiftBalance sswLastBalance = sswStmt.ClosingBalance;
				string sCurrency = (sswLastBalance != null)
									? sswLastBalance.Currency : null;

				// find matching account
				foreach (Acct acct in aModel.Accts) {
					// An account only matches when both its identification and the closing balance
					// currency agree; a statement without a closing balance is matched with a null
					// currency.
					if (acct.MatchSwiftField25(sAcctId, sCurrency)) {
						// try to import statement to given account
						AcctStmt acctStmt = acct.Stmt;
						if (acctStmt != null) {
							acctStmt.ImportSwiftStatement(sswStmt);
							// Several statements in one file can belong to the same account, so
							// each AcctStmt is listed only once for saving.
							if (!vStmts.Contains(acctStmt)) {
								vStmts.Add(acctStmt);
							}
							// Clearing the reference marks the statement as consumed; a statement
							// no account takes is skipped silently.
							sswStmt = null;  // cleanup SwiftStmt in any case
							break;
						}
					}
				}
				if (sswStmt != null) {
					// failed to find matching account
					continue;  // skip this statement and go on with import process
				}
			}
		}

		// save the changed statements and balances
		foreach (AcctStmt stmt in vStmts) {
			// Statements are saved only after the whole file has been read, so nothing is written
			// if reading throws.
			stmt.Save();
		}

		// Accounts are saved only when at least one statement was imported.
		if (vStmts.Count > 0) {
			// and save the adjusted accounts, too
			aModel.Accts.Save();
		}

		return ImportExportResult.Success;
	}
}
}
