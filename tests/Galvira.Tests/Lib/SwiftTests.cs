using System;
using System.IO;
using System.Text;
using Galvira.Sepa;
using Galvira.Swift;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class SwiftTests
	{
		// two bookings around the turn of the year: a SEPA direct debit and a credit
		const string MT940 =
			":20:STARTUMS\r\n:25:37040044/532013000\r\n:28C:1/1\r\n" +
			":60F:C191231EUR1000,00\r\n" +
			":61:1912310102DR12,50NDDTNONREF//B1234\r\n" +
			":86:105?00SEPA-LASTSCHRIFT?109310?20EREF+E2E-1?21MREF+M-77?22CRED+DE98ZZZ09999999999\r\n" +
			"?23SVWZ+Rechnung 12?24345 Januar?30COBADEFFXXX?31DE89370400440532013000?32Stadtwerke Muster\r\n?33stadt GmbH\r\n" +
			":61:2001030103C500,NTRFNONREF\r\n:86:166?00GUTSCHRIFT?20Gehalt?21Januar?32Muster AG\r\n" +
			":62F:C200103EUR1487,50\r\n-\r\n";

		static SwiftStatement _Read(string sText)
		{
			var aReader = new SwiftReader(new MemoryStream(Encoding.UTF8.GetBytes(sText)), SwiftOptions.All);
			return SwiftStatement.ReadMT940(new SwiftStatementReader(aReader, 940), false);
		}

		[Fact]
		public void Mt940IsReadToBalancesAndBookings()
		{
			SwiftStatement aStmt = _Read(MT940);
			Assert.Equal("37040044/532013000", aStmt.AccountIdentification);
			Assert.Equal(1487.50m, aStmt.ClosingBalance.DecValue);
			Assert.Equal(new SwiftDate(2020, 1, 3), aStmt.ClosingBalance.Date);
			Assert.Equal(2, aStmt.StatementLines.Count);

			var aDebit = (SwiftStatementLine)aStmt.StatementLines[0];
			Assert.True(aDebit.IsDebit);
			Assert.Equal(-12.50m, aDebit.DecValue);
			Assert.Equal("EUR", aDebit.Amount.Currency);
			Assert.Equal(new SwiftDate(2019, 12, 31), aDebit.ValueDate);
			Assert.Equal(new SwiftDate(2020, 1, 2), aDebit.EntryDate);
			Assert.Equal("NDDT", aDebit.TranTypeIdCode);
			Assert.Equal("B1234", aDebit.BankRef);
			Assert.Equal("105", aDebit.ZkaTranCode);
			Assert.Equal("9310", aDebit.PrimaNotaNo);
			Assert.Equal("Stadtwerke Musterstadt GmbH", aDebit.PayeePayerName);
			Assert.Equal("E2E-1", aDebit.EndToEndId);
			Assert.Equal("M-77", aDebit.MandateId);
			Assert.Equal("DE98ZZZ09999999999", aDebit.CreditorId);
			Assert.Equal("Rechnung 12345 Januar", aDebit.SepaPaymtPurpose);

			var aCredit = (SwiftStatementLine)aStmt.StatementLines[1];
			Assert.Equal(500m, aCredit.DecValue);
			Assert.Equal("Gehalt" + Environment.NewLine + "Januar", aCredit.SepaPaymtPurpose);
			Assert.Null(_Read(""));
		}

		[Fact]
		public void SeveralMessagesAreReadOneByOneOrAsOne()
		{
			string sSecond = MT940.Replace(":60F:C191231EUR1000,00", ":60F:C200103EUR1487,50")
								.Replace(":62F:C200103EUR1487,50", ":62F:C200103EUR1975,00");
			var aReader = new SwiftReader(new MemoryStream(Encoding.UTF8.GetBytes(MT940 + sSecond)), SwiftOptions.All);
			var aStmtReader = new SwiftStatementReader(aReader, 940);
			Assert.Equal(2, SwiftStatement.ReadMT940(aStmtReader, false).StatementLines.Count);
			Assert.Equal(1975m, SwiftStatement.ReadMT940(aStmtReader, false).ClosingBalance.DecValue);
			Assert.Null(SwiftStatement.ReadMT940(aStmtReader, false));

			SwiftStatement aAll = SwiftStatement.Load(new StringReader(MT940 + sSecond));
			Assert.Equal(4, aAll.StatementLines.Count);
			Assert.Equal(1975m, aAll.ClosingBalance.DecValue);
		}

		[Fact]
		public void Mt942ReportGivesPendingBookingsInItsCurrency()
		{
			string sMT942 = ":20:STARTDISPE\r\n:25:37040044/532013000\r\n:28C:1/1\r\n:34F:EURD0,\r\n:13D:2001031200+0100\r\n" +
							":61:2001030103DR20,NMSCNONREF\r\n:86:005?00LASTSCHRIFT?20Vormerkung\r\n:90D:1EUR20,\r\n-\r\n";
			var aReader = new SwiftReader(new MemoryStream(Encoding.UTF8.GetBytes(sMT942)), SwiftOptions.ISSBackwardsCompatible);
			SwiftInterimTransRept aRept = SwiftInterimTransRept.ReadMT942(new SwiftStatementReader(aReader, 942), true);
			SwiftStatementLine aLine = Assert.Single(aRept.StatementLines);
			Assert.Equal(-20m, aLine.DecValue);
			Assert.Equal("EUR", aLine.Amount.Currency);
			Assert.Equal("Vormerkung", aLine.SepaPaymtPurpose);
		}

		[Fact]
		public void Mt535GivesHoldingsWithQuantityAndPrice()
		{
			string sMT535 = ":16R:GENL\r\n:28E:1/ONLY\r\n:16S:GENL\r\n:16R:FIN\r\n" +
							":35B:ISIN DE0005140008\r\n/DE/514000\r\nDEUTSCHE BANK AG\r\nNAMENS-AKTIEN O.N.\r\n" +
							":90B::MRKT//ACTU/EUR12,34\r\n:98C::PRIC//20240301173000\r\n:93B::AGGR//UNIT/100,\r\n" +
							":16R:SUBBAL\r\n:93C::TAVI//UNIT/AVAI/100,\r\n:70C::SUBB//1 LAGERSTELLE\r\n:16S:SUBBAL\r\n" +
							":70E::HOLD//1STK++++20230102+\r\n210,5+EUR\r\n:16S:FIN\r\n-\r\n";
			var aReader = new SwiftReader(new MemoryStream(Encoding.UTF8.GetBytes(sMT535)), SwiftOptions.All);
			SwiftStatementOfHoldings aHoldings = SwiftStatementOfHoldings.Read(535, aReader);
			Assert.Equal(1, aHoldings.NumberOfFinancialInstruments);
			SwiftStatementOfHoldingsFinancialInstrument aItem = aHoldings[0];
			Assert.Equal("DE0005140008", aItem.ISIN);
			Assert.Equal("514000", aItem.WKN);
			Assert.Equal("DEUTSCHE BANK AG NAMENS-AKTIEN O.N.", aItem.SecurityName.Pack());
			Assert.Equal(SwiftQuantityType.UNIT, aItem.QuantityType);
			Assert.Equal(100m, aItem.Quantity);
			Assert.Equal(SwiftPriceType.AdvisedPrice, aItem.PriceType);
			Assert.Equal(12.34m, aItem.Price);
			Assert.Equal("EUR", aItem.PriceCurrency);
			Assert.Equal(new SwiftDate(2024, 3, 1), aItem.QuotationDateOfPrice);
			Assert.Equal(17, aItem.QuotationTimeOfPrice.Hour);
			Assert.Equal("1 LAGERSTELLE", aItem.GetSubBalance(0).PortfolioKey);
			Assert.Equal(10.5m, aItem.CostPriceRate);
			Assert.Equal(new SwiftDate(2023, 1, 2), aItem.BuyingDate);
		}

		[Fact]
		public void MalformedBookingThrowsSwiftException()
		{
			Assert.Throws<SwiftException>(() => _Read(MT940.Replace("DR12,50NDDT", "X12,50NDDT")));
		}

		[Fact]
		public void WrittenStatementIsReadBackWithItsClosingBalance()
		{
			var aStmt = new SwiftStatement("37040044/532013000", new SwiftBalance(-100m, "EUR", new SwiftDate(2024, 3, 1)));
			var aLine = new SwiftStatementLine();
			aLine.EntryDate = aLine.ValueDate = new SwiftDate(2024, 3, 4);
			aLine.DebitCreditMark = "C";
			aLine.Value = 250.25m;
			aLine.TranTypeIdCode = "NTRF";
			aLine.ZkaTranCode = "051";
			aLine.PayeePayerName = "Ein sehr langer Name des Auftraggebers";
			aLine.PaymtPurpose = new[] { "Rechnung 4711", "Danke?" };
			aStmt.AddStatementLine(aLine);

			var aText = new StringWriter();
			using (var aWriter = new SwiftWriter(aText)) {
				aStmt.WriteMT940(aWriter);
			}
			SwiftStatement aRead = SwiftStatement.Load(new StringReader(aText.ToString()));
			Assert.Equal(150.25m, aRead.ClosingBalance.DecValue);
			var aReadLine = (SwiftStatementLine)aRead.StatementLines[0];
			Assert.Equal(250.25m, aReadLine.DecValue);
			Assert.Equal("051", aReadLine.ZkaTranCode);
			Assert.Equal("Ein sehr langer Name des Auftraggebers", aReadLine.PayeePayerName);
			Assert.Equal(new[] { "Rechnung 4711", "Danke." }, aReadLine.PaymtPurpose);
		}

		[Fact]
		public void MxConversionGivesCamtStatement()
		{
			SepaStatement aStmt = SwiftMX.Convert(_Read(MT940));
			Assert.Equal("Stmt", aStmt.TagName);
			Assert.Equal("37040044", aStmt.Account.GermanBankCode);
			Assert.Equal("532013000", aStmt.Account.GermanAcctNo);
			Assert.Equal(SepaBalanceType.PreviouslyClosedBooked, aStmt.Balances[0].Type);
			Assert.Equal(1000m, aStmt.Balances[0].Amount.Value);
			Assert.Equal("CLBD", aStmt.Balances[1].TypeCode);
			Assert.Equal(2, aStmt.Entries.Count);

			SepaStatementEntry aEntry = aStmt.Entries[0];
			Assert.Equal(SepaCreditDebitIndicator.DBIT, aEntry.Amount.CreditDebitIndicator);
			Assert.Equal(12.50m, aEntry.Amount.Amount);
			Assert.Equal(new DateTime(2020, 1, 2), aEntry.BookingDate);
			Assert.Equal("NDDT+105+9310", aEntry.BankTransactionCode);
			SepaTransactionDetails aTx = aEntry.TransactionDetails[0];
			Assert.Equal("Stadtwerke Musterstadt GmbH", aTx.Creditor.Name);
			Assert.Equal("DE89370400440532013000", aTx.CreditorAccount.IBAN.IBAN);
			Assert.Equal("COBADEFFXXX", aTx.CreditorAgent.BIC.BIC);
			Assert.Equal("DE98ZZZ09999999999", aTx.Creditor.CreditorSchemeIdentification);
			Assert.Equal("Rechnung 12345 Januar", aTx.RemittanceInformation);
			Assert.Equal("Muster AG", aStmt.Entries[1].TransactionDetails[0].Debtor.Name);
		}

		[Fact]
		public void AmountsAndDatesAreReadInTheirTextForms()
		{
			Assert.Equal(1234.56m, SwiftAmt.Parse("1.234,56"));
			Assert.Equal(1234.56m, SwiftAmt.Parse("1,234.56"));
			Assert.Equal(100m, SwiftAmt.Parse("100,"));
			Assert.Throws<SwiftException>(() => SwiftAmt.Parse("12a"));
			Assert.Equal("-1234,5", SwiftAmt.Format(-1234.50m, ',', -1));

			Assert.Equal(new SwiftDate(2024, 2, 29), SwiftDate.Parse("2024-02-29", SwiftDateFormat.ISO));
			Assert.Equal(new SwiftDate(2024, 2, 29), SwiftDate.Parse("29.02.2024"));
			Assert.Equal("20240229", new SwiftDate(2024, 2, 29).ToString(SwiftDateFormat.YYYYMMDD));
			Assert.True(new SwiftDate(DateTime.MinValue).IsNull);
			Assert.Equal(DateTime.MinValue, SwiftDate.NullDate.ToDateTime());
			Assert.True(SwiftDate.NullDate < SwiftDate.Now);
		}

		[Fact]
		public void TextLinesAreWrappedPackedAndCut()
		{
			var aLines = new SwiftTextLines("Miete Januar\nWohnung 3 links, Hinterhaus");
			aLines.PackLines(20);
			Assert.Equal(new[] { "Miete Januar Wohnung", "3 links, Hinterhaus" }, aLines.ToArray());
			aLines.SetLineCount(3);
			Assert.Equal("", aLines[2]);
			Assert.Equal(new[] { "ABCDE", "FGH" }, new SwiftTextLines("ABCDEFGH   ", null, 5, false).ToArray());
			Assert.Equal("Miete Januar Wohn", aLines.Pack(17));
		}
	}
}
