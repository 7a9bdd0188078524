using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Galvira.FinModel;
using Galvira.Swift;
using Xunit;

namespace Galvira.Tests.FinModel
{
	/// <summary>
	/// Each format family: a file made here is imported into an account, exported back and read
	/// into a second account, which must then hold the same entries.
	/// </summary>
	[Collection("Device")]
	public class ImportExportTests : WalletFileTests
	{
		private Model m_aModel;

		public ImportExportTests()
		{
			m_aModel = new Model(m_aSubFile);
		}

		public override void Dispose()
		{
			m_aModel.Close(false);
			base.Dispose();
		}

		private Acct _AddAcct(string sName)
		{
			Acct aAcct = new Acct(m_aModel, AcctTypes.Bank);
			aAcct.AcctName = sName;
			aAcct.AcctNo = "1234567890";
			aAcct.BankCode = "10020030";
			aAcct.IBAN = "DE89370400440532013000";
			aAcct.Currency = "EUR";
			m_aModel.Accts.AddAcct(aAcct);
			return aAcct;
		}

		private string _Write(string sName, string sText, Encoding aEncoding)
		{
			string sPath = Path.Combine(m_sDir, sName);
			File.WriteAllText(sPath, sText, aEncoding);
			return sPath;
		}

		private static string _Describe(Acct aAcct)
		{
			return String.Join(" | ", aAcct.Stmt.Cast<AcctStmtEntry>().Select(e =>
				e.EntryDate.ToDateTime().ToString("yyyy-MM-dd") + " " + e.DecValue.ToString("0.00") + " " + e.PayeePayerName));
		}

		/// <summary>
		/// Imports sFile into one account, exports that statement and imports the export into a
		/// second account; returns both accounts' entries.
		/// </summary>
		private string[] _RoundTrip(ImportExport aFormat, string sFile)
		{
			Acct aFirst = _AddAcct("First");
			Assert.Equal(ImportExportResult.Success, aFormat.ImportStmt(sFile, aFirst));

			ArrayList vEntries = new ArrayList();
			SwiftBalance aOpening = aFirst.Stmt.Export(SwiftDate.NullDate, SwiftDate.NullDate, true, vEntries);
			string sExport = Path.Combine(m_sDir, "export." + aFormat.FilterSuffix);
			Assert.Equal(ImportExportResult.Success, aFormat.ExportStmt(sExport, aFirst, aOpening, vEntries));

			Acct aSecond = _AddAcct("Second");
			Assert.Equal(ImportExportResult.Success, aFormat.ImportStmt(sExport, aSecond));
			return new string[] { _Describe(aFirst), _Describe(aSecond) };
		}

		private const string EXPECTED = "2014-01-02 -12.50 Vermieter GmbH | 2014-01-03 100.00 Arbeitgeber AG";

		[Fact]
		public void Mt940_StatementIsImportedAndExportedBack()
		{
			string sFile = _Write("stmt.sta",
				":20:STARTUMS\r\n:25:10020030/1234567890\r\n:28C:0\r\n:60F:C140101EUR1000,00\r\n" +
				":61:1401020102DR12,50NMSCNONREF\r\n:86:005?00LASTSCHRIFT?20Miete?32Vermieter GmbH\r\n" +
				":61:1401030103CR100,00NMSCNONREF\r\n:86:051?00GUTSCHRIFT?20Gehalt?32Arbeitgeber AG\r\n" +
				":62F:C140103EUR1087,50\r\n-\r\n", Encoding.ASCII);
			string[] vResult = _RoundTrip(new ImportExportMT940(), sFile);
			Assert.Equal(EXPECTED, vResult[0]);
			Assert.Equal(EXPECTED, vResult[1]);
		}

		[Fact]
		public void Mt940_EntryWithTransactionCode199_IsImported()
		{
			string sFile = _Write("stmt199.sta",
				":20:STARTUMS\r\n:25:10020030/1234567890\r\n:28C:0\r\n:60F:C140101EUR1000,00\r\n" +
				":61:1401020102DR12,50NMSCNONREF\r\n:86:199?00SONSTIGES?20Miete?32Vermieter GmbH\r\n" +
				":62F:C140102EUR987,50\r\n-\r\n", Encoding.ASCII);
			Acct aAcct = _AddAcct("Giro");
			Assert.Equal(ImportExportResult.Success, new ImportExportMT940().ImportStmt(sFile, aAcct));
			Assert.Equal("2014-01-02 -12.50 Vermieter GmbH", _Describe(aAcct));
		}

		private const string CAMT_ENTRY =
			"<Ntry><Amt Ccy=\"EUR\">{0}</Amt><CdtDbtInd>{1}</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>{2}</Dt></BookgDt>" +
			"<ValDt><Dt>{2}</Dt></ValDt><BkTxCd/><NtryDtls><TxDtls><RltdPties><{3}><Nm>{4}</Nm></{3}></RltdPties>" +
			"<RmtInf><Ustrd>{5}</Ustrd></RmtInf></TxDtls></NtryDtls></Ntry>";

		[Fact]
		public void Camt_StatementIsImportedAndExportedBack()
		{
			string sFile = _Write("stmt.xml",
				"<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
				"<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.02\"><BkToCstmrStmt>" +
				"<GrpHdr><MsgId>1</MsgId><CreDtTm>2014-01-03T12:00:00</CreDtTm></GrpHdr>" +
				"<Stmt><Id>1</Id><CreDtTm>2014-01-03T12:00:00</CreDtTm><Acct><Id><IBAN>DE89370400440532013000</IBAN></Id><Ccy>EUR</Ccy></Acct>" +
				"<Bal><Tp><CdOrPrtry><Cd>PRCD</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">1000.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>2014-01-01</Dt></Dt></Bal>" +
				"<Bal><Tp><CdOrPrtry><Cd>CLBD</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">1087.50</Amt><CdtDbtInd>CRDT</CdtDbtInd><Dt><Dt>2014-01-03</Dt></Dt></Bal>" +
				String.Format(CAMT_ENTRY, "12.50", "DBIT", "2014-01-02", "Cdtr", "Vermieter GmbH", "Miete") +
				String.Format(CAMT_ENTRY, "100.00", "CRDT", "2014-01-03", "Dbtr", "Arbeitgeber AG", "Gehalt") +
				"</Stmt></BkToCstmrStmt></Document>", new UTF8Encoding(false));
			string[] vResult = _RoundTrip(new ImportExportCAMT(), sFile);
			Assert.Equal(EXPECTED, vResult[0]);
			Assert.Equal(EXPECTED, vResult[1]);
		}

		[Fact]
		public void Qif_StatementIsImportedAndExportedBack()
		{
			string sFile = _Write("stmt.qif",
				"!Type:Bank\r\nD01/02/2014\r\nT-12.50\r\nPVermieter GmbH\r\nMMiete\r\n^\r\n" +
				"D01/03/2014\r\nT100.00\r\nPArbeitgeber AG\r\nMGehalt\r\n^\r\n", Encoding.ASCII);
			string[] vResult = _RoundTrip(new ImportExportQIF(), sFile);
			Assert.Equal(EXPECTED, vResult[0]);
			Assert.Equal(EXPECTED, vResult[1]);
		}

		[Fact]
		public void Csv_StatementIsImportedAndExportedBack()
		{
			string sFile = _Write("stmt.csv",
				"Datum;Wertstellung;Kategorie;Name;Verwendungszweck;Konto;Bank;Betrag;Währung\r\n" +
				"02.01.2014;02.01.2014;;Vermieter GmbH;Miete;;;-12,50;EUR\r\n" +
				"03.01.2014;03.01.2014;;Arbeitgeber AG;Gehalt;;;1.100,00;EUR\r\n", new UTF8Encoding(false));
			string[] vResult = _RoundTrip(new ImportExportMoneyMoneyCsv(), sFile);
			string sExpected = EXPECTED.Replace("100.00", "1100.00");
			Assert.Equal(sExpected, vResult[0]);
			Assert.Equal(sExpected, vResult[1]);
		}

		[Fact]
		public void Supa_StatementIsImportedAndExportedBack()
		{
			string sFile = _Write("stmt.supa",
				"BookgDt\tValDt\tAmt\tAmtCcy\tCdtDbtInd\tRmtdNm\tRmtInf\r\n" +
				"2014-01-02\t2014-01-02\t12.50\tEUR\tDBIT\tVermieter GmbH\tMiete\r\n" +
				"2014-01-03\t2014-01-03\t100.00\tEUR\tCRDT\tArbeitgeber AG\tGehalt\r\n", Encoding.ASCII);
			string[] vResult = _RoundTrip(new ImportExportSupa(), sFile);
			Assert.Equal(EXPECTED, vResult[0]);
			Assert.Equal(EXPECTED, vResult[1]);
		}

		[Fact]
		public void TabCategories_AreImportedAndExportedBack()
		{
			string sFile = _Write("cats.tre", "Wohnen:Haus und Hof:\r\n\tMiete::Vermieter\r\n", Encoding.ASCII);
			ImportExportTabCategories aFormat = new ImportExportTabCategories();
			Assert.Equal(ImportExportResult.Success, aFormat.ImportCategories(sFile, m_aModel.Categories));
			string sExport = Path.Combine(m_sDir, "export.tre");
			Assert.Equal(ImportExportResult.Success, aFormat.ExportCategories(sExport, m_aModel.Categories));
			string sText = File.ReadAllText(sExport, Encoding.ASCII);
			Assert.Contains("\r\nWohnen:Haus und Hof\r\n\tMiete::Vermieter\r\n", sText);
		}

		[Fact]
		public void BadFiles_AreReportedAsBadFile()
		{
			Acct aAcct = _AddAcct("Giro");
			// a SEPA message that is no statement, with the format's reason
			string sPain = _Write("pain.xml", "<?xml version=\"1.0\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\">" +
				"<CstmrCdtTrfInitn><GrpHdr><MsgId>1</MsgId><CreDtTm>2014-01-03T12:00:00</CreDtTm><NbOfTxs>0</NbOfTxs>" +
				"<InitgPty><Nm>X</Nm></InitgPty></GrpHdr></CstmrCdtTrfInitn></Document>", new UTF8Encoding(false));
			ImportExportCAMT aCamt = new ImportExportCAMT();
			Assert.Equal(ImportExportResult.BadFile, aCamt.ImportStmt(sPain, aAcct));
			Assert.Equal("ImportExportCAMT_WrongSepaMessageType", aCamt.ErrorText);
			// a CSV amount that is no number
			string sCsv = _Write("bad.csv", "Datum;Betrag\r\n02.01.2014;zwölf\r\n", new UTF8Encoding(false));
			Assert.Equal(ImportExportResult.BadFile, new ImportExportMoneyMoneyCsv().ImportStmt(sCsv, aAcct));
			Assert.Equal(0, aAcct.Stmt.Count);
		}
	}
}
