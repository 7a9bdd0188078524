using System;
using System.Text;

using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	///  Import statement entries from a PayPal activity download (CSV, German or English column
	///  names). Only completed transactions in the account's currency are taken; the net amount
	///  is the entry's value and the balance of the newest line is the closing balance.
	/// </summary>
	public class ImportExportPayPalCsv : ImportExportCsv
	{
		#region Construction and destruction

		private string m_sCurrency;
		private SwiftBalance m_aBalance;

		public ImportExportPayPalCsv()
		{
			Supports = ImportExportSupports.ImportStmt;
			FilterName = "PayPal CSV";
		}

		#endregion

		#region Protected methods

		protected override CsvFile CreateStmtCsv()
		{
			CsvFile aCsvFile = new CsvFile(',', '"');
			aCsvFile.Encoding = Encoding.UTF8;
			return aCsvFile;
		}

		protected override bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			m_aBalance = null;
			m_sCurrency = null;
			aCsvFile.ReadHeader();
			return _Column(aCsvFile, "Datum", "Date") != null && _Column(aCsvFile, "Netto", "Net") != null;
		}

		protected override ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			CsvFile aCsvFile = aCsv.File;
			bool fGerman = aCsvFile.IndexOf("Datum") >= 0;
			string sDate = Model.Trim(aCsv[_Column(aCsvFile, "Datum", "Date")]);
			string sStatus = Model.Trim(aCsv[_Column(aCsvFile, "Status", "Status")]);
			string sCurrency = Model.Trim(aCsv[_Column(aCsvFile, "Währung", "Currency")]);
			string sNet = Model.Trim(aCsv[_Column(aCsvFile, "Netto", "Net")]);
			if (sDate == null || sNet == null)
				return ImportExportErrorCode.Error;

			// Pending, cancelled or other currencies' lines are not booked on this account.
			if (sStatus != null && sStatus != "Abgeschlossen" && sStatus != "Completed")
				return ImportExportErrorCode.Continue;
			string sAcctCurrency = aStmtEntry.Acct != null ? aStmtEntry.Acct.Currency : null;
			if (sCurrency != null && sAcctCurrency != null && sCurrency != sAcctCurrency)
				return ImportExportErrorCode.Continue;

			SwiftDate tDate = ParseDate(sDate, fGerman ? "DMY" : "MDY");
			decimal dNet = ParseValue(sNet, true);

			aStmtEntry.EntryDate = tDate;
			aStmtEntry.ValueDate = tDate;
			aStmtEntry.Debit = dNet < 0;
			aStmtEntry.Amount = Math.Abs(dNet);
			aStmtEntry.PayeePayerName = Model.Trim(aCsv[_Column(aCsvFile, "Name", "Name")]);
			aStmtEntry.EntryText = Model.Trim(aCsv[_Column(aCsvFile, "Typ", "Type")]);
			aStmtEntry.BankRef = Model.Trim(aCsv[_Column(aCsvFile, "Transaktionscode", "Transaction ID")]);
			string sSubject = Model.Trim(aCsv[_Column(aCsvFile, "Artikelbezeichnung", "Item Title")]);
			if (sSubject != null)
				aStmtEntry.PaymtPurpose = new SwiftTextLines(sSubject);

			string sBalance = Model.Trim(aCsv[_Column(aCsvFile, "Guthaben", "Balance")]);
			if (sBalance != null && (m_aBalance == null || tDate >= m_aBalance.Date))
			{
				m_sCurrency = sCurrency ?? sAcctCurrency;
				m_aBalance = new SwiftBalance(ParseValue(sBalance, true), m_sCurrency, tDate);
			}
			return ImportExportErrorCode.OK;
		}

		protected override SwiftBalance GetFinalClosingBalance()
		{
			return m_aBalance;
		}

		#endregion

		/// <summary>
		///  The column name the file uses, German or English; null if it has neither.
		/// </summary>
		private static string _Column(CsvFile aCsvFile, string sGerman, string sEnglish)
		{
			if (aCsvFile.IndexOf(sGerman) >= 0)
				return sGerman;
			return aCsvFile.IndexOf(sEnglish) >= 0 ? sEnglish : null;
		}
	}
}
