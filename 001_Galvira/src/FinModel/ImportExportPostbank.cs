using System;

using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	///  Import statement entries from a Postbank turnover download (CSV): a few lines about the
	///  account, among them the current balance, then the column header "Buchungstag;..." and
	///  one line per entry.
	/// </summary>
	public class ImportExportPostbank : ImportExportCsv
	{
		#region Construction and destruction

		private SwiftBalance m_aBalance;

		public ImportExportPostbank()
		{
			Supports = ImportExportSupports.ImportStmt;
			FilterName = "Postbank CSV";
		}

		#endregion

		#region Protected methods

		protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			m_aBalance = null;
			CsvValues aCsv;
			while ((aCsv = aCsvFile.ReadLine()) != null)
			{
				string sFirst = Model.Trim(aCsv[0]) ?? "";
				if (sFirst == "Buchungstag")
				{
					aCsvFile.SetHeader(aCsv);
					return aCsvFile.IndexOf("Wertstellung") >= 0;
				}
				// "Aktueller Kontostand: 1.234,56 €" or "Aktueller Kontostand:;1.234,56 €"
				if (sFirst.StartsWith("Aktueller Kontostand"))
				{
					string sValue = (aCsv.ActualValues > 1) ? aCsv[1] : sFirst.Substring(sFirst.IndexOf(':') + 1);
					m_aBalance = new SwiftBalance(_ParseAmount(sValue), "EUR", SwiftDate.Now);
				}
			}
			return false;
		}

		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			string sEntryDate = Model.Trim(aCsv["Buchungstag"]);
			string sValueDate = Model.Trim(aCsv["Wertstellung"]);
			string sAmount = Model.Trim(aCsv[aCsv.File.IndexOf("Betrag (€)") >= 0 ? "Betrag (€)" : "Betrag"]);
			if (sEntryDate == null || sAmount == null)
				return ImportExportErrorCode.Error;

			decimal dAmount = _ParseAmount(sAmount);
			aStmtEntry.EntryDate = ParseDate(sEntryDate, "DMY");
			aStmtEntry.ValueDate = (sValueDate != null) ? ParseDate(sValueDate, "DMY") : aStmtEntry.EntryDate;
			aStmtEntry.Debit = dAmount < 0;
			aStmtEntry.Amount = Math.Abs(dAmount);
			aStmtEntry.EntryText = Model.Trim(aCsv["Umsatzart"]);
			aStmtEntry.PayeePayerName = Model.Trim(aCsv[aStmtEntry.Debit ? "Empfänger" : "Auftraggeber"]);
			string sDetails = Model.Trim(aCsv["Buchungsdetails"]);
			if (sDetails != null)
				aStmtEntry.PaymtPurpose = SplitPaymtPurposeAtSepaTags(sDetails);
			return ImportExportErrorCode.OK;
		}

		protected override SwiftBalance GetFinalClosingBalance()
		{
			return m_aBalance;
		}

		#endregion

		private decimal _ParseAmount(string sAmount)
		{
			return ParseValue(sAmount.Replace("€", "").Replace("EUR", "").Trim(), true);
		}
	}
}
