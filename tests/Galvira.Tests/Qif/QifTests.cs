using System.IO;
using Galvira.Qif;
using Xunit;

namespace Galvira.Tests.Qif
{
	public class QifTests
	{
		[Fact]
		public void ReaderReadsTransactionsOfABankFile()
		{
			string sQif = "!Type:Bank\nD03/15'2024\nT-1.234,56\nPRent\nMMarch\nLHousing\n^\nD4/1'24\nT12,5\nPSalary\n^\n";
			using var aReader = new QifReader(new StringReader(sQif));
			Assert.Equal(QifReaderState.Type, aReader.Read());
			Assert.Equal(QifDataType.Bank, aReader.DataType);

			Assert.Equal(QifReaderState.TransactionItem, aReader.Read());
			var aTrans = (QifTransaction)aReader.DataItem;
			Assert.Equal(-1234.56m, aTrans.Amount);
			Assert.Equal("Rent", aTrans.Payee);
			Assert.Equal("March", aTrans.Memo);
			Assert.Equal("Housing", aTrans.Category);

			Assert.Equal(QifReaderState.TransactionItem, aReader.Read());
			Assert.Equal(12.5m, ((QifTransaction)aReader.DataItem).Amount);
			Assert.Equal(QifReaderState.EndOfText, aReader.Read());
		}

		[Fact]
		public void ReaderTakesAHeaderAfterABlankLine()
		{
			string sQif = "!Type:Bank\r\nD4/1'24\r\nT12,5\r\n^\r\n\r\n!Type:CCard\r\nD4/2'24\r\nT-3\r\n^\r\n";
			using var aReader = new QifReader(new StringReader(sQif));
			Assert.Equal(QifReaderState.Type, aReader.Read());
			Assert.Equal(QifReaderState.TransactionItem, aReader.Read());
			Assert.Equal(QifReaderState.Type, aReader.Read());
			Assert.Equal(QifDataType.CCard, aReader.DataType);
			Assert.Equal(QifReaderState.TransactionItem, aReader.Read());
			Assert.Equal(-3m, ((QifTransaction)aReader.DataItem).Amount);
			Assert.Equal(QifReaderState.EndOfText, aReader.Read());
		}

		[Fact]
		public void DataLineBeforeAnyTypeHeaderIsRefused()
		{
			using var aReader = new QifReader(new StringReader("D1/1'24\nT1\n^\n"));
			Assert.Throws<QifException>(() => aReader.Read());
		}
	}
}
