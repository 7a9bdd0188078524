using System;
using System.Collections;
using System.IO;

using Galvira.Json;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	///  Exports statement entries as JSON: one object with the account and its opening balance
	///  and an array "entries", one object per entry (dates as yyyy-MM-dd, signed amounts).
	/// </summary>
	public class ImportExportJson : ImportExport
	{
		#region Construction and destruction

		public ImportExportJson()
		{
			Supports = ImportExportSupports.ExportStmt;
			FilterName = "JSON";
			FilterSuffix = "json";
		}

		#endregion

		#region Export

		protected override ImportExportResult OnExportStmt(TextWriter aWriter, Acct aAcct, SwiftBalance aOpeningBalance, IList vStmtEntries)
		{
			JsonObject aDocument = new JsonObject();
			aDocument.SetIfNotEmpty("iban", aAcct.IBAN);
			aDocument.SetIfNotEmpty("acctNo", aAcct.AcctNo);
			aDocument.SetIfNotEmpty("bankCode", aAcct.BankCode);
			aDocument.Add("currency", aAcct.Currency);
			if (aOpeningBalance != null)
			{
				aDocument.Add("openingBalance", aOpeningBalance.DecValue);
				aDocument.Add("openingDate", _FormatDate(aOpeningBalance.Date));
			}

			JsonArray vEntries = new JsonArray();
			foreach (AcctStmtEntry aStmtEntry in vStmtEntries)
			{
				JsonObject aEntry = new JsonObject();
				aEntry.Add("entryDate", _FormatDate(aStmtEntry.EntryDate));
				aEntry.SetIfNotEmpty("valueDate", _FormatDate(aStmtEntry.ValueDate));
				aEntry.Add("amount", aStmtEntry.DecValue);
				aEntry.Add("currency", aStmtEntry.CurrencyCode ?? aAcct.Currency);
				aEntry.SetIfNotEmpty("name", aStmtEntry.PayeePayerName);
				aEntry.SetIfNotEmpty("acctNo", aStmtEntry.PayeePayerAcctNo);
				aEntry.SetIfNotEmpty("bankCode", aStmtEntry.PayeePayerBankCode);
				aEntry.SetIfNotEmpty("purpose", aStmtEntry.PaymtPurpose.Join("\n"));
				aEntry.SetIfNotEmpty("entryText", aStmtEntry.EntryText);
				aEntry.SetIfNotEmpty("bankRef", aStmtEntry.BankRef);
				aEntry.SetIfNotEmpty("endToEndId", aStmtEntry.EndToEndId);
				aEntry.SetIfNotEmpty("mandateId", aStmtEntry.MandateId);
				aEntry.SetIfNotEmpty("creditorId", aStmtEntry.CreditorId);
				aEntry.SetIfNotEmpty("category", aStmtEntry.AutoCategory);
				vEntries.Add(aEntry);
			}
			aDocument.Add("entries", vEntries);

			aWriter.Write(aDocument.ToString());
			return ImportExportResult.Success;
		}

		#endregion

		private static string _FormatDate(SwiftDate tDate)
		{
			return tDate.IsNull ? null : tDate.ToDateTime().ToString("yyyy-MM-dd");
		}
	}
}
