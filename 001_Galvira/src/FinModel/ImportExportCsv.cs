using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using Galvira.Csv;
using Galvira.Swift;

namespace Galvira.FinModel
{
	/// <summary>
	///  Base of the CSV formats. A format creates its CsvFile (separator, quote), checks the
	///  header in BeginRead*Csv and converts one line at a time in CsvTo* and *ToCsv; this class
	///  runs the loops over the lines and the objects.
	/// </summary>
	public abstract class ImportExportCsv : ImportExport
	{
		#region Construction and destruction

		protected ImportExportCsv()
		{
			FilterSuffix = "csv";
		}

		#endregion

		#region Statements

		protected override ImportExportResult OnImportStmt(string sFilename, Acct aAcct, IList vStmtEntries, out SwiftBalance aStmtBalance)
		{
			byte[] vData = File.ReadAllBytes(sFilename);
			return InternalImportStmt(vData, 0, vData.Length, aAcct, vStmtEntries, out aStmtBalance);
		}

		/// <summary>
		///  Reads statement entries for aAcct from nCount bytes of vData at nOffset, as a file or
		///  a download holds them, into vStmtEntries; aStmtBalance is the closing balance the file
		///  gives, or null.
		/// </summary>
		public ImportExportResult InternalImportStmt(byte[] vData, int nOffset, int nCount, Acct aAcct, IList vStmtEntries, out SwiftBalance aStmtBalance)
		{
			aStmtBalance = null;
			CsvFile aCsvFile = CreateStmtCsv();
			aCsvFile.Open(new MemoryStream(vData, nOffset, nCount), aCsvFile.Encoding);
			try
			{
				if (!BeginReadStmtCsv(aCsvFile))
					return ImportExportResult.BadFile;

				CsvValues aCsv;
				while ((aCsv = aCsvFile.ReadLine()) != null)
				{
					if (aCsv.IsEmpty)
						continue;
					AcctStmtEntry aStmtEntry = new AcctStmtEntry(aAcct, false);
					switch (CsvToStmtEntry(aCsv, aStmtEntry))
					{
					case ImportExportErrorCode.OK:
						vStmtEntries.Add(aStmtEntry);
						break;
					case ImportExportErrorCode.Error:
						return ImportExportResult.BadFile;
					}
				}
				FinishReadStmtCsv(aAcct, vStmtEntries);
				aStmtBalance = GetFinalClosingBalance();
				return ImportExportResult.Success;
			}
			catch (FormatException)
			{
				return ImportExportResult.BadFile;
			}
			finally
			{
				aCsvFile.Close();
			}
		}

		protected override ImportExportResult OnExportStmt(string sFilename, Acct aAcct, SwiftBalance aOpeningBalance, IList vStmtEntries)
		{
			CsvFile aCsvFile = CreateStmtCsv();
			aCsvFile.Create(sFilename);
			try
			{
				BeginWriteStmtCsv(aCsvFile, aOpeningBalance);
				foreach (AcctStmtEntry aStmtEntry in vStmtEntries)
				{
					CsvValues aCsv = aCsvFile.CreateValues(0);
					if (StmtEntryToCsv(aStmtEntry, aCsv))
						aCsvFile.WriteLine(aCsv);
				}
			}
			finally
			{
				aCsvFile.Close();
			}
			return ImportExportResult.Success;
		}

		protected virtual CsvFile CreateStmtCsv()
		{
			return new CsvFile();
		}

		/// <summary>
		///  Reads what precedes the entries; false rejects the file. The default reads the column
		///  header line.
		/// </summary>
		protected virtual bool BeginReadStmtCsv(CsvFile aCsvFile)
		{
			aCsvFile.ReadHeader();
			return true;
		}

		/// <summary>
		///  OK takes the entry, Continue skips the line, Error rejects the file.
		/// </summary>
		protected virtual ImportExportErrorCode CsvToStmtEntry(CsvValues aCsv, AcctStmtEntry aStmtEntry)
		{
			return ImportExportErrorCode.Error;
		}

		protected virtual void FinishReadStmtCsv(Acct aAcct, IList vStmtEntries)
		{
		}

		/// <summary>
		///  The closing balance the file gave, or null.
		/// </summary>
		protected virtual SwiftBalance GetFinalClosingBalance()
		{
			return null;
		}

		protected virtual void BeginWriteStmtCsv(CsvFile aCsvFile, SwiftBalance aOpeningBalance)
		{
		}

		protected virtual bool StmtEntryToCsv(AcctStmtEntry aStmtEntry, CsvValues aCsv)
		{
			return false;
		}

		#endregion

		#region Payees

		public override ImportExportResult ImportPayees(string sFilename, Payees vPayees)
		{
			SetErrorText(null);
			CsvFile aCsvFile = CreatePayeeCsv();
			aCsvFile.Open(File.OpenRead(sFilename), aCsvFile.Encoding);
			vPayees.BeginUpdate();
			try
			{
				if (!BeginReadPayeeCsv(aCsvFile))
					return ImportExportResult.BadFile;

				CsvValues aCsv;
				while ((aCsv = aCsvFile.ReadLine()) != null)
				{
					if (aCsv.IsEmpty)
						continue;
					Payee aPayee = new Payee(vPayees.Model);
					switch (CsvToPayee(aCsv, aPayee))
					{
					case ImportExportErrorCode.OK:
						vPayees.Add(aPayee);
						break;
					case ImportExportErrorCode.Error:
						return ImportExportResult.BadFile;
					}
				}
			}
			catch (FormatException)
			{
				return ImportExportResult.BadFile;
			}
			finally
			{
				vPayees.EndUpdate();
				aCsvFile.Close();
			}
			vPayees.Save();
			return ImportExportResult.Success;
		}

		public override ImportExportResult ExportPayees(string sFilename, IEnumerable vPayees)
		{
			SetErrorText(null);
			CsvFile aCsvFile = CreatePayeeCsv();
			aCsvFile.Create(sFilename);
			try
			{
				BeginWritePayeeCsv(aCsvFile);
				foreach (Payee aPayee in vPayees)
				{
					CsvValues aCsv = aCsvFile.CreateValues(0);
					if (PayeeToCsv(aPayee, aCsv))
						aCsvFile.WriteLine(aCsv);
				}
			}
			finally
			{
				aCsvFile.Close();
			}
			return ImportExportResult.Success;
		}

		protected virtual CsvFile CreatePayeeCsv()
		{
			return new CsvFile();
		}

		protected virtual bool BeginReadPayeeCsv(CsvFile aCsvFile)
		{
			aCsvFile.ReadHeader();
			return true;
		}

		protected virtual ImportExportErrorCode CsvToPayee(CsvValues aCsv, Payee aPayee)
		{
			return ImportExportErrorCode.Error;
		}

		protected virtual void BeginWritePayeeCsv(CsvFile aCsvFile)
		{
		}

		protected virtual bool PayeeToCsv(Payee aPayee, CsvValues aCsv)
		{
			return false;
		}

		#endregion

		#region Accounts

		public override ImportExportResult ExportAccts(string sFilename, IEnumerable vAccts)
		{
			SetErrorText(null);
			CsvFile aCsvFile = CreateAcctCsv();
			aCsvFile.Create(sFilename);
			try
			{
				BeginWriteAcctCsv(aCsvFile);
				foreach (Acct aAcct in vAccts)
				{
					CsvValues aCsv = aCsvFile.CreateValues(0);
					if (AcctToCsv(aAcct, aCsv))
						aCsvFile.WriteLine(aCsv);
				}
			}
			finally
			{
				aCsvFile.Close();
			}
			return ImportExportResult.Success;
		}

		protected virtual CsvFile CreateAcctCsv()
		{
			return new CsvFile();
		}

		protected virtual void BeginWriteAcctCsv(CsvFile aCsvFile)
		{
		}

		protected virtual bool AcctToCsv(Acct aAcct, CsvValues aCsv)
		{
			return false;
		}

		#endregion

		#region Payments

		public override ImportExportResult ImportPaymts(string sFilename, Acct aAcct)
		{
			SetErrorText(null);
			CsvFile aCsvFile = CreatePaymtsCsv();
			aCsvFile.Open(File.OpenRead(sFilename), aCsvFile.Encoding);
			AcctPaymts vPaymts = aAcct.Paymts;
			vPaymts.BeginUpdate();
			try
			{
				if (!BeginReadPaymtsCsv(aCsvFile))
					return ImportExportResult.BadFile;

				CsvValues aCsv;
				while ((aCsv = aCsvFile.ReadLine()) != null)
				{
					if (aCsv.IsEmpty)
						continue;
					AcctPaymt aPaymt = new AcctPaymt(aAcct);
					switch (CsvToPaymt(aCsv, aPaymt))
					{
					case ImportExportErrorCode.OK:
						vPaymts.Add(aPaymt);
						break;
					case ImportExportErrorCode.Error:
						return ImportExportResult.BadFile;
					}
				}
			}
			catch (FormatException)
			{
				return ImportExportResult.BadFile;
			}
			finally
			{
				vPaymts.EndUpdate();
				aCsvFile.Close();
			}
			vPaymts.Save();
			return ImportExportResult.Success;
		}

		public override ImportExportResult ExportPaymts(string sFilename, Acct aAcct, IEnumerable vPaymts)
		{
			SetErrorText(null);
			CsvFile aCsvFile = CreatePaymtsCsv();
			aCsvFile.Create(sFilename);
			try
			{
				BeginWritePaymtsCsv(aCsvFile);
				foreach (AcctPaymt aPaymt in vPaymts)
				{
					CsvValues aCsv = aCsvFile.CreateValues(0);
					if (PaymtToCsv(aPaymt, aCsv))
						aCsvFile.WriteLine(aCsv);
				}
			}
			finally
			{
				aCsvFile.Close();
			}
			return ImportExportResult.Success;
		}

		protected virtual CsvFile CreatePaymtsCsv()
		{
			return new CsvFile();
		}

		protected virtual bool BeginReadPaymtsCsv(CsvFile aCsvFile)
		{
			aCsvFile.ReadHeader();
			return true;
		}

		protected virtual ImportExportErrorCode CsvToPaymt(CsvValues aCsv, AcctPaymt aPaymt)
		{
			return ImportExportErrorCode.Error;
		}

		protected virtual void BeginWritePaymtsCsv(CsvFile aCsvFile)
		{
		}

		protected virtual bool PaymtToCsv(AcctPaymt aPaymt, CsvValues aCsv)
		{
			return false;
		}

		#endregion

		#region Parsing helpers

		/// <summary>
		///  Parses a date whose day, month and year stand in the order sOrder ("DMY" or "YMD"),
		///  separated by '.', '/' or '-' ("24.12.2014", "2014-12-24") or not at all ("24122014",
		///  "20141224"); a two-digit year is in this century. An empty text is the null date.
		/// </summary>
		protected SwiftDate ParseDate(string sDate, string sOrder)
		{
			if (String.IsNullOrEmpty(sDate))
				return SwiftDate.NullDate;

			string[] vParts = sDate.Trim().Split('.', '/', '-');
			if (vParts.Length == 1)
			{
				string s = vParts[0];
				int nYearLen = s.Length - 4;
				if (nYearLen != 2 && nYearLen != 4)
					throw new FormatException(sDate);
				vParts = (sOrder == "YMD")
					? new string[] { s.Substring(0, nYearLen), s.Substring(nYearLen, 2), s.Substring(nYearLen + 2, 2) }
					: new string[] { s.Substring(0, 2), s.Substring(2, 2), s.Substring(4) };
			}
			if (vParts.Length != 3)
				throw new FormatException(sDate);

			int nYear = Int32.Parse(vParts[sOrder.IndexOf('Y')], CultureInfo.InvariantCulture);
			int nMonth = Int32.Parse(vParts[sOrder.IndexOf('M')], CultureInfo.InvariantCulture);
			int nDay = Int32.Parse(vParts[sOrder.IndexOf('D')], CultureInfo.InvariantCulture);
			if (nYear < 100)
				nYear += 2000;
			if (nMonth < 1 || nMonth > 12 || nDay < 1 || nDay > DateTime.DaysInMonth(nYear, nMonth))
				throw new FormatException(sDate);
			return new SwiftDate(nYear, nMonth, nDay);
		}

		/// <summary>
		///  Parses an amount such as "-1.234,56", "1,234.56", "12,50" or "+12.50". Where both '.'
		///  and ',' appear, the last one is the decimal separator. A single separator is the
		///  decimal separator, unless fGrouped says the text may group thousands and exactly three
		///  digits follow it ("1.234" is 1234). An empty text is zero.
		/// </summary>
		protected decimal ParseValue(string sValue, bool fGrouped)
		{
			if (String.IsNullOrEmpty(sValue))
				return 0;

			string s = sValue.Trim().Replace(" ", "").Replace("\u00a0", "");
			int nDot = s.LastIndexOf('.');
			int nComma = s.LastIndexOf(',');
			int nDecimal = Math.Max(nDot, nComma);
			if (nDot >= 0 && nComma >= 0)
			{
				// both: the last one separates the decimals
			}
			else if (nDecimal >= 0 && s.IndexOf(s[nDecimal]) != nDecimal)
			{
				nDecimal = -1;              // "1.234.567": group separators only
			}
			else if (nDecimal >= 0 && fGrouped && s.Length - nDecimal - 1 == 3)
			{
				nDecimal = -1;              // "1.234": a thousands group
			}

			string sInteger = (nDecimal >= 0) ? s.Substring(0, nDecimal) : s;
			string sFraction = (nDecimal >= 0) ? s.Substring(nDecimal + 1) : "";
			sInteger = sInteger.Replace(".", "").Replace(",", "");
			return Decimal.Parse(sInteger + (sFraction.Length > 0 ? "." + sFraction : ""),
					NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
		}

		private static readonly Regex g_aSepaTagRegex = new Regex(
				@"(?=\b(?:EREF|KREF|MREF|CRED|DEBT|SVWZ|ABWA|ABWE|COAM|OAMT|IBAN|BIC)\+)");

		/// <summary>
		///  Splits a purpose text so that each SEPA keyword ("EREF+", "SVWZ+", ...) starts a line.
		/// </summary>
		protected SwiftTextLines SplitPaymtPurposeAtSepaTags(string sPurpose)
		{
			SwiftTextLines vLines = new SwiftTextLines();
			if (sPurpose == null)
				return vLines;
			foreach (string sPart in g_aSepaTagRegex.Split(sPurpose))
			{
				string sLine = sPart.Trim();
				if (sLine.Length > 0)
					vLines.AddLine(sLine);
			}
			return vLines;
		}

		#endregion
	}
}
