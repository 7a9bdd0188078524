using System;
using System.IO;
using System.Text;
using Galvira.Csv;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class CsvTests
	{
		private static CsvFile _Open(CsvFile aCsv, string sText)
		{
			aCsv.Open(new MemoryStream(Encoding.UTF8.GetBytes(sText)), Encoding.UTF8);
			return aCsv;
		}

		[Fact]
		public void WrittenFileReadsBackWithQuotingAndHeader()
		{
			string sFile = Path.GetTempFileName();
			try
			{
				var aCsv = new CsvFile { Encoding = Encoding.UTF8 };
				aCsv.Create(sFile);
				CsvValues aHeader = aCsv.CreateValues(3);
				aHeader[0] = "Datum";
				aHeader[1] = "Betrag";
				aHeader[2] = "Text";
				aCsv.WriteHeader(aHeader);
				CsvValues aLine = aCsv.CreateValues(3);
				aLine["Datum"] = "15.03.2024";
				aLine["Betrag"] = "-1,50";
				aLine["Text"] = "Miete; \"März\"\r\nZeile 2";
				aCsv.WriteLine(aLine);
				aCsv.Close();
				Assert.Equal("Datum;Betrag;Text\r\n15.03.2024;-1,50;\"Miete; \"\"März\"\"\r\nZeile 2\"\r\n",
					File.ReadAllText(sFile, Encoding.UTF8));

				var aRead = new CsvFile();
				aRead.Open(File.OpenRead(sFile), Encoding.UTF8);
				aRead.ReadHeader();
				CsvValues aValues = aRead.ReadLine();
				Assert.Equal("Miete; \"März\"\r\nZeile 2", aValues["Text"]);
				Assert.Equal("-1,50", aValues[aRead.IndexOf("Betrag")]);
				Assert.Null(aValues["Saldo"]);
				Assert.Null(aRead.ReadLine());
				aRead.Close();
			}
			finally
			{
				File.Delete(sFile);
			}
		}

		[Fact]
		public void SeparatorAndQuoteAreTheFilesOwn()
		{
			CsvFile aComma = _Open(new CsvFile(',', '"'), "a,\"b,c\",d;e\n\n");
			CsvValues aValues = aComma.ReadLine();
			Assert.Equal(3, aValues.ActualValues);
			Assert.Equal("b,c", aValues[1]);
			Assert.Equal("d;e", aValues[2]);
			Assert.True(aComma.ReadLine().IsEmpty);
			Assert.Null(aComma.ReadLine());

			CsvFile aTab = _Open(new CsvFile('\t', '\0'), "x\"y\t\"z\"\r\n");
			CsvValues aTabValues = aTab.ReadLine();
			Assert.Equal("x\"y", aTabValues[0]);
			Assert.Equal("\"z\"", aTabValues[1]);
			Assert.Equal("x\"y\t\"z\"", aTabValues.ToString());

			var aQuoted = new CsvFile { AlwaysUseQuotes = true };
			CsvValues aAll = aQuoted.CreateValues(2);
			aAll[0] = "1";
			Assert.Equal("\"1\";\"\"", aAll.ToString());
		}
	}
}
