using System;
using System.Linq;
using System.Text;
using Galvira.Scraper;
using Galvira.Sepa;
using Xunit;

namespace Galvira.Tests.Scraper
{
	// The CSV files of the bank and card websites, each made here in the form its converter reads
	public class ScraperCsvTests
	{
		static SepaStatement _Convert(IScraperCsvConverter aConverter, string sCsv, Encoding aEncoding = null)
		{
			byte[] vbCsv = (aEncoding ?? Encoding.UTF8).GetBytes(sCsv);
			SepaStatement aStmt;
			ScraperResult tRes = aConverter.Convert(out aStmt, vbCsv, 0, vbCsv.Length);
			Assert.True(tRes.IsSuccess, tRes.DisplayText + " " + tRes.DiagnosticTrace);
			return aStmt;
		}

		static SepaStatementEntry _Entry(SepaStatement aStmt, decimal dValue)
		{
			return aStmt.Entries.Single(e => e.Amount.Value == dValue);
		}

		[Fact]
		public void AmExChargesBecomeDebitsAndRefundsCredits()
		{
			SepaStatement aStmt = _Convert(new ScraperCsvAmEx(),
				"24.12.2023;R1;12,50;Shop;Gift\n23.12.2023;R2;-1.100,00;Refund;Back\n");
			Assert.Equal(new DateTime(2023, 12, 24), _Entry(aStmt, -12.50m).BookingDate);
			Assert.Equal("Refund", _Entry(aStmt, 1100m).TransactionDetails[0].Debtor.Name);
		}

		[Fact]
		public void CreditDebitColumnsGiveSignedEntriesAndHeaderBalance()
		{
			// Bank of Scotland: Soll/Haben columns, balance and its date in the lines above the header
			SepaStatement aStmt = _Convert(new ScraperCsvBankOfScotland(),
				"Kontonummer:;123\nGuthaben:;1.234,56\nKontostand (31.12.2023);\nWertstellung;Verwendungszweck;Soll;Haben\n" +
				"28.12.2023;Miete;500,00;\n29.12.2023;Gehalt;;2.000,00\n");
			Assert.Equal(new DateTime(2023, 12, 28), _Entry(aStmt, -500m).ValueDate);
			Assert.Equal(SepaCreditDebitIndicator.CRDT, _Entry(aStmt, 2000m).Amount.CreditDebitIndicator);
			Assert.Equal(1234.56m, aStmt.Balances.Single().Amount.Value);
			Assert.Equal(new DateTime(2023, 12, 31), aStmt.Balances.Single().Date.Date);

			// VW Bank: Soll (EUR)/Haben (EUR); a row with both or neither is invalid
			const string VWHEADER = "Saldo (EUR);100,00\nNr.;Buchungsdatum;Umsatzart;Umsatzinformation;Wertstellung;Soll (EUR);Haben (EUR)\n";
			aStmt = _Convert(new ScraperCsvVW(), VWHEADER + "1;02.01.2024;Lastschrift;Strom;03.01.2024;45,10;\n2;05.01.2024;Gutschrift;Zins;05.01.2024;;0,99\n");
			Assert.Equal(new DateTime(2024, 1, 3), _Entry(aStmt, -45.10m).ValueDate);
			Assert.Equal(new DateTime(2024, 1, 5), _Entry(aStmt, 0.99m).BookingDate);
			byte[] vbBad = Encoding.UTF8.GetBytes(VWHEADER + "1;02.01.2024;X;Y;03.01.2024;1,00;2,00\n");
			Assert.Equal(ScraperResultCode.InvalidCsvData, new ScraperCsvVW().Convert(out aStmt, vbBad, 0, vbBad.Length).Code);

			// Revolut: Paid Out/Paid In in the currency named by the balance column
			aStmt = _Convert(new ScraperCsvRevolut(),
				"Completed Date;Description;Paid Out (EUR);Paid In (EUR);Exchange Out;Exchange In;Balance (EUR)\n" +
				"15 Mar 2024;Coffee;3,20;;;;96,80\n16 Mar 2024;Top-Up;;50,00;;;146,80\n");
			Assert.Equal(new DateTime(2024, 3, 15), _Entry(aStmt, -3.20m).BookingDate);
			Assert.Equal("EUR", _Entry(aStmt, 50m).Amount.Currency);
		}

		[Fact]
		public void SignedAmountColumnsGiveSignedEntries()
		{
			// Commerzbank
			SepaStatement aStmt = _Convert(new ScraperCsvCommerzbank(),
				"Buchungstag;Wertstellung;Umsatzart;Buchungstext;Betrag;Währung\n" +
				"05.01.2024;04.01.2024;Lastschrift;Versicherung;-1.234,56;EUR\n03.01.2024;03.01.2024;Gutschrift;Gehalt;2.500,00;EUR\n");
			Assert.Equal(new DateTime(2024, 1, 4), _Entry(aStmt, -1234.56m).ValueDate);
			Assert.Equal(new DateTime(2024, 1, 3), _Entry(aStmt, 2500m).BookingDate);

			// bunq
			aStmt = _Convert(new ScraperCsvBunq(),
				"Date;Interest Date;Amount;Account;Counterparty;Name;Description\n" +
				"10.02.2024;10.02.2024;-19,99;NL12BUNQ0123456789;;Streaming;Abo\n11.02.2024;11.02.2024;100,00;NL12BUNQ0123456789;;Anna;Dinner\n");
			Assert.Equal("Streaming", _Entry(aStmt, -19.99m).TransactionDetails[0].Creditor.Name);
			Assert.Equal(new DateTime(2024, 2, 11), _Entry(aStmt, 100m).BookingDate);

			// Barclaycard
			aStmt = _Convert(new ScraperCsvBarclays(),
				"Buchung/ Valuta;Belegdatum;Beschreibung;Karte;Karteninhaber;Betrag(EUR)\n" +
				"07.03.2024;05.03.2024;Hotel;Visa;Max;-250,00\n08.03.2024;08.03.2024;Gutschrift;Visa;Max;12,00\n");
			Assert.Equal(new DateTime(2024, 3, 5), _Entry(aStmt, -250m).TransactionDetails[0].TransactionDateTime);
			Assert.Equal(new DateTime(2024, 3, 8), _Entry(aStmt, 12m).BookingDate);
		}

		[Fact]
		public void CardStatementsReadTheirBalanceAndSkipOtherRows()
		{
			// DKB VISA: balance lines, then header; the sum row is skipped
			SepaStatement aStmt = _Convert(new ScraperCsvDkbVisa(),
				"Saldo:;3.567,89 EUR\nDatum:;04.07.2013\nUmsatz abgerechnet;Wertstellung;Belegdatum;Beschreibung;Betrag (EUR);Ursprünglicher Betrag\n" +
				"Ja;03.07.2013;01.07.2013;Tankstelle;-60,00;\nJa;03.07.2013;02.07.2013;offene Umsätze gesamt;-60,00;\n");
			Assert.Equal(new DateTime(2013, 7, 1), aStmt.Entries.Single().BookingDate);
			Assert.Equal(-60m, aStmt.Entries.Single().Amount.Value);
			Assert.Equal(3567.89m, aStmt.Balances.Single().Amount.Value);

			// Barclaycard: a balance owed above the header keeps its minus
			aStmt = _Convert(new ScraperCsvBarclays(),
				"Aktueller Saldo;EUR -1.234,56\nBuchung/ Valuta;Belegdatum;Beschreibung;Karte;Karteninhaber;Betrag(EUR)\n" +
				"07.03.2024;05.03.2024;Hotel;Visa;Max;-250,00\n");
			Assert.Equal(-1234.56m, aStmt.Balances.Single().Amount.Value);

			// Miles & More (ISO-8859-1): pending rows have no dates
			aStmt = _Convert(new ScraperCsvMilesMore(),
				"Saldo:;-100,00\nDatum:;31.05.2024\nBelegdatum;Wertstellung;Beschreibung;Betrag (EUR);Ursprünglicher Betrag\n" +
				"28.05.2024;29.05.2024;Flug;-80,00;\nvorgemerkt;vorgemerkt;Taxi;-20,00;\n", Encoding.Latin1);
			Assert.Equal(new DateTime(2024, 5, 29), _Entry(aStmt, -80m).BookingDate);
			Assert.Equal("PDNG", _Entry(aStmt, -20m).Status);

			// LBB: fixed columns, the header row is skipped
			aStmt = _Convert(new ScraperCsvLbbCreditCard(),
				"Konto-/Kartennummer;Belegdatum;Valuta;Beschreibung1;Beschreibung2;Land;Betrag\n" +
				"4344123412341234;10.04.2024;12.04.2024;Buch;Versand;DE;-15,90\n");
			Assert.Equal(new DateTime(2024, 4, 12), aStmt.Entries.Single().BookingDate);
			Assert.Equal(-15.90m, aStmt.Entries.Single().Amount.Value);

			// Postbank: the running balance gives the statement balance
			aStmt = _Convert(new ScraperCsvPostbank(),
				"Aktueller Kontostand;1.000,00\nBuchungsdatum;Wertstellung;Umsatzart;Buchungsdetails;Auftraggeber;Empfänger;Betrag (€);Saldo (€)\n" +
				"02.01.2024;02.01.2024;Lastschrift;Strom;Max;Stadtwerke;-50,00;1.000,00\n");
			Assert.Equal(-50m, aStmt.Entries.Single().Amount.Value);
			Assert.Contains(aStmt.Balances, b => b.Amount.Value == 1000m);
		}
	}
}
