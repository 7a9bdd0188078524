using System;
using System.IO;
using Galvira.Sepa;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class SepaTests
	{
		const string CAMT053 =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
			"<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.02\"><BkToCstmrStmt>" +
			"<GrpHdr><MsgId>M1</MsgId><CreDtTm>2024-03-05T08:00:00</CreDtTm></GrpHdr>" +
			"<Stmt><Id>S1</Id><CreDtTm>2024-03-05T08:00:00</CreDtTm>" +
			"<Acct><Id><IBAN>DE89370400440532013000</IBAN></Id><Ccy>EUR</Ccy>" +
			"<Svcr><FinInstnId><BIC>COBADEFFXXX</BIC></FinInstnId></Svcr></Acct>" +
			"<Bal><Tp><CdOrPrtry><Cd>PRCD</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">100.00</Amt><CdtDbtInd>DBIT</CdtDbtInd><Dt><Dt>2024-03-01</Dt></Dt></Bal>" +
			"<Bal><Tp><CdOrPrtry><Cd>CLBD</Cd></CdOrPrtry></Tp><Amt Ccy=\"EUR\">37.55</Amt><CdtDbtInd>DBIT</CdtDbtInd><Dt><Dt>2024-03-04</Dt></Dt></Bal>" +
			"<Ntry><Amt Ccy=\"EUR\">62.45</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts>" +
			"<BookgDt><Dt>2024-03-04</Dt></BookgDt><ValDt><Dt>2024-03-04</Dt></ValDt>" +
			"<BkTxCd><Prtry><Cd>NTRF+166+9310</Cd><Issr>ZKA</Issr></Prtry></BkTxCd>" +
			"<NtryDtls><TxDtls><Refs><EndToEndId>E2E-9</EndToEndId></Refs>" +
			"<RltdPties><Dbtr><Nm>Max Muster</Nm></Dbtr><DbtrAcct><Id><IBAN>AT611904300234573201</IBAN></Id></DbtrAcct></RltdPties>" +
			"<RmtInf><Ustrd>Rechnung 17</Ustrd><Ustrd>Danke</Ustrd></RmtInf></TxDtls></NtryDtls>" +
			"<AddtlNtryInf>GUTSCHRIFT</AddtlNtryInf></Ntry></Stmt></BkToCstmrStmt></Document>";

		[Fact]
		public void IbanIsCheckedByItsCheckDigits()
		{
			Assert.True(SepaIBAN.IsValid("DE89370400440532013000"));
			Assert.True(SepaIBAN.IsValid(" de89 3704 0044 0532 0130 00"));
			Assert.False(SepaIBAN.IsValid("DE88370400440532013000"));
			Assert.False(SepaIBAN.IsValid("DE8937040044053201300"));
			Assert.False(SepaIBAN.IsValid(null));
			Assert.Equal("DE89 3704 0044 0532 0130 00", SepaIBAN.Format("de89370400440532013000"));
			Assert.True(SepaIBAN.TryCapture("DE88370400440532013000").IsNull);
			var e = Assert.Throws<SepaException>(() => new SepaIBAN("DE88370400440532013000"));
			Assert.Equal(SepaExceptionCode.InvalidIban, e.ExceptionCode);
		}

		[Fact]
		public void GermanIbanIsDerivedAndTakenApart()
		{
			string sIBAN, sBIC;
			new SepaGermanIBAN().DetermineIBAN("37040044", "532013000", 0, out sIBAN, out sBIC);
			Assert.Equal("DE89370400440532013000", sIBAN);
			Assert.Equal("37040044", SepaGermanIBAN.GetBankCode(sIBAN));
			Assert.Equal("532013000", SepaGermanIBAN.GetAcctNo(sIBAN));
			Assert.Null(SepaGermanIBAN.GetBankCode("AT611904300234573201"));
		}

		[Fact]
		public void CreditorIdAndReferenceAreCheckedByTheirCheckDigits()
		{
			Assert.True(SepaCreditorID.IsValid("DE98ZZZ09999999999"));
			Assert.False(SepaCreditorID.IsValid("DE97ZZZ09999999999"));
			Assert.True(SepaCreditorID.SameCreditor("DE98ZZZ09999999999", "de98 abc 09999999999"));
			Assert.True(SepaRF.IsValid("RF18 5390 0754 7034"));
			Assert.False(SepaRF.IsValid("RF19539007547034"));
		}

		[Fact]
		public void Camt053IsReadToBalancesAndEntries()
		{
			SepaDocument aDoc = SepaDocument.NewDocument(new StringReader(CAMT053));
			Assert.Equal(SepaMessageType.Camt053, aDoc.MessageType);
			SepaStatement aStmt = ((SepaBankToCustomerMessage)aDoc.Message).Statement;
			Assert.Equal("DE89370400440532013000", aStmt.Account.IBAN.IBAN);
			Assert.Equal("COBADEFFXXX", aStmt.Account.Servicer.BIC.BIC);
			Assert.Equal(SepaBalanceType.PreviouslyClosedBooked, aStmt.Balances[0].Type);
			Assert.Equal(-100m, aStmt.Balances[0].Amount.Value);
			Assert.Equal(-37.55m, aStmt.Balances[1].Amount.Value);
			Assert.Equal(new DateTime(2024, 3, 4), aStmt.Balances[1].Date);

			SepaStatementEntry aEntry = aStmt.Entries[0];
			Assert.Equal(62.45m, aEntry.Amount.Value);
			Assert.Equal(SepaStatementEntryStatus.Booked, aEntry.StatusCode);
			Assert.Equal("NTRF+166+9310", aEntry.BankTransactionCode);
			Assert.Equal("GUTSCHRIFT", aEntry.AdditionalEntryInformation);
			SepaTransactionDetails aTx = aEntry.TransactionDetails[0];
			Assert.Equal("Max Muster", aTx.Debtor.Name);
			Assert.Equal("AT611904300234573201", aTx.DebtorAccount.IBAN.IBAN);
			Assert.Equal("E2E-9", aTx.EndToEndId);
			Assert.Equal("Rechnung 17" + Environment.NewLine + "Danke", aTx.RemittanceInformation);
			Assert.Equal(62.45m, aTx.TransactionAmount.Value);
		}

		[Fact]
		public void CamtWithInvalidIbanOrNoXmlThrowsSepaException()
		{
			var e = Assert.Throws<SepaException>(() => SepaDocument.NewDocument(
						new StringReader(CAMT053.Replace("AT611904300234573201", "AT611904300234573202"))));
			Assert.Equal(SepaExceptionCode.InvalidIban, e.ExceptionCode);
			Assert.Throws<SepaException>(() => SepaDocument.NewDocument(new StringReader("no xml")));
		}

		[Fact]
		public void CamtStatementIsWrittenAndReadBack()
		{
			SepaMessageInfo aInfo = SepaMessageInfo.Create(SepaWellKnownMessageInfos.Camt053d4);
			var aMessage = (SepaBankToCustomerMessage)aInfo.NewMessage();
			SepaStatement aStmt = aMessage.Statement;
			aStmt.Account.IBAN = new SepaIBAN("DE89370400440532013000");
			aStmt.Balances.Add(new SepaBalance(-5m, "EUR", new DateTime(2024, 3, 1), SepaBalanceType.ClosingBooked));
			var aTx = new SepaTransactionDetails();
			aTx.Creditor.Name = "Shop";
			aTx.CreditorAgent.BIC = new SepaBIC("COBADEFFXXX");
			SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aTx);
			aEntry.Amount.SetValue(-9.99m);
			aEntry.Amount.Currency = "EUR";
			aEntry.BookingDate = new DateTime(2024, 3, 2);
			aStmt.Entries.Add(aEntry);

			var aStream = new MemoryStream();
			new SepaDocument(aInfo, aMessage).WriteDocument(aStream);
			aStream.Position = 0;
			SepaStatement aRead = ((SepaBankToCustomerMessage)SepaDocument.NewDocument(aStream).Message).Statement;
			Assert.Equal(-5m, aRead.Balances[0].Amount.Value);
			Assert.Equal("CLBD", aRead.Balances[0].TypeCode);
			Assert.Equal(-9.99m, aRead.Entries[0].Amount.Value);
			Assert.Equal("COBADEFFXXX", aRead.Entries[0].TransactionDetails[0].CreditorAgent.BIC.BIC);
		}

		[Fact]
		public void Pain001IsWrittenAndReadBack()
		{
			SepaMessageInfo aInfo = SepaMessageInfo.Create(SepaWellKnownMessageInfos.Pain00100109ZKA_BdbOeV23);
			var aPain = (SepaPaymentInitiation)aInfo.NewMessage();
			aPain.InitiatingParty.Name = "Erika Muster";
			var aPmtInf = (SepaCreditTransferPaymentInformation)aPain.NewPaymentInformation();
			aPmtInf.RequestedExecutionDate = new DateTime(2024, 5, 2);
			aPmtInf.Debtor.Name = "Erika Muster";
			aPmtInf.DebtorAccountIBAN = new SepaIBAN("DE89370400440532013000");
			aPmtInf.DebtorAgentBIC = new SepaBIC("COBADEFFXXX");
			aPain.PaymentInformations.Add(aPmtInf);
			foreach (decimal dAmount in new[] { 10.50m, 4m }) {
				var aTx = (SepaCreditTransferTransactionInformation)aPmtInf.NewTransactionInformation();
				aTx.Amount = dAmount;
				aTx.AmountCurrency = "EUR";
				aTx.Creditor.Name = "Hans Beispiel";
				aTx.CreditorAccountIBAN = new SepaIBAN("AT611904300234573201");
				aTx.RemittanceInformation = "Rechnung " + dAmount;
				aPmtInf.TransactionInformations.Add(aTx);
			}

			var aText = new StringWriter();
			new SepaDocument(aInfo, aPain).WriteDocument(aText);
			Assert.Contains("urn:iso:std:iso:20022:tech:xsd:pain.001.003.03", aText.ToString());

			SepaDocument aRead = SepaDocument.NewDocument(new StringReader(aText.ToString()));
			Assert.Equal(SepaMessageType.CreditTransfer, aRead.MessageType);
			Assert.Equal("pain.001.003.03", aRead.MessageInfo.PainIdentifier);
			var aReadPain = (SepaCreditTransferPaymentInitiation)aRead.Message;
			Assert.Equal(14.50m, aReadPain.ControlSum);
			var aReadPmtInf = (SepaCreditTransferPaymentInformation)aReadPain.PaymentInformations[0];
			Assert.Equal(new DateTime(2024, 5, 2), aReadPmtInf.RequestedExecutionDate);
			Assert.Equal("DE89370400440532013000", aReadPmtInf.DebtorAccountIBAN.IBAN);
			var aReadTx = (SepaCreditTransferTransactionInformation)aReadPmtInf.TransactionInformations[1];
			Assert.Equal(4m, aReadTx.Amount);
			Assert.Equal("AT611904300234573201", aReadTx.CreditorAccountIBAN.IBAN);
			Assert.True(aReadTx.CreditorAgentBIC.IsNull);
			Assert.Equal("Rechnung 4", aReadTx.RemittanceInformation);
			Assert.Null(aReadTx.EndToEndId);
		}

		[Fact]
		public void Pain008KeepsMandateAndCreditorData()
		{
			SepaMessageInfo aInfo = SepaMessageInfo.Create(SepaWellKnownMessageInfos.Pain00800303ZKA_BdbOeV23);
			var aPain = (SepaPaymentInitiation)aInfo.NewMessage();
			var aPmtInf = (SepaDirectDebitPaymentInformation)aPain.NewPaymentInformation();
			aPmtInf.LocalInstrumentCode = "CORE";
			aPmtInf.SequenceType = "RCUR";
			aPmtInf.CreditorAccountIBAN = new SepaIBAN("DE89370400440532013000");
			aPain.PaymentInformations.Add(aPmtInf);
			var aTx = (SepaDirectDebitTransactionInformation)aPmtInf.NewTransactionInformation();
			aTx.Amount = 30m;
			aTx.MandateIdentification = "M-1";
			aTx.MandateDateOfSignature = new DateTime(2023, 11, 30);
			aTx.CreditorSchemeIdentification = "DE98ZZZ09999999999";
			aTx.DebtorAccountIBAN = new SepaIBAN("AT611904300234573201");
			aPmtInf.TransactionInformations.Add(aTx);

			var aText = new StringWriter();
			new SepaDocument(aInfo, aPain).WriteDocument(aText);
			SepaDocument aRead = SepaDocument.NewDocument(new StringReader(aText.ToString()));
			Assert.Equal(SepaMessageType.DirectDebit, aRead.MessageType);
			var aReadPmtInf = (SepaDirectDebitPaymentInformation)((SepaDirectDebitPaymentInitiation)aRead.Message).PaymentInformations[0];
			Assert.Equal("CORE", aReadPmtInf.LocalInstrumentCode);
			Assert.Equal("RCUR", aReadPmtInf.SequenceType);
			Assert.Equal(DateTime.MinValue, aReadPmtInf.RequestedCollectionDate);
			var aReadTx = (SepaDirectDebitTransactionInformation)aReadPmtInf.TransactionInformations[0];
			Assert.Equal("M-1", aReadTx.MandateIdentification);
			Assert.Equal(new DateTime(2023, 11, 30), aReadTx.MandateDateOfSignature);
			Assert.Equal("DE98ZZZ09999999999", aReadTx.CreditorSchemeIdentification);
		}

		[Fact]
		public void PainFormatNamesAreMappedToWellKnownFormats()
		{
			Assert.Equal(SepaWellKnownMessageInfos.Pain00100109ZKA_BdbOeV23,
				SepaMessageInfo.GetZkaWellKnownMessageInfo("urn:iso:std:iso:20022:tech:xsd:pain.001.003.03"));
			Assert.Equal(SepaWellKnownMessageInfos.Pain_008_002_02,
				SepaMessageInfo.GetZkaWellKnownMessageInfo("pain.008.002.02.xsd"));
			Assert.Equal(SepaWellKnownMessageInfos.Undefined, SepaMessageInfo.GetZkaWellKnownMessageInfo("pain.999"));
			// the kinds carry their message family number, as in "pain.001."
			Assert.Equal("pain.008.", string.Format("pain.{0:D3}.", (int)SepaMessageType.SingleDirectDebit));
			Assert.All(SepaMessageInfo.GetAllWellKnownMessageInfos(SepaMessageType.CreditTransfer),
				aInfo => Assert.StartsWith("pain.001.", aInfo.PainIdentifier));
		}

		[Fact]
		public void GiroCodeIsReadToAccountAmountAndPurpose()
		{
			SepaQrCode aCode = SepaQrCode.TryParse(
				"BCD\n002\n1\nSCT\nCOBADEFFXXX\nHans Beispiel\nDE89 3704 0044 0532 0130 00\nEUR123.45\n\nRF18539007547034\nRechnung 17");
			Assert.Equal("DE89370400440532013000", aCode.BeneficiaryIBAN.IBAN);
			Assert.Equal("COBADEFFXXX", aCode.BeneficiaryBIC.BIC);
			Assert.Equal("Hans Beispiel", aCode.BeneficiaryName);
			Assert.Equal(123.45m, aCode.Amount);
			Assert.Equal("EUR", aCode.Currency);
			Assert.Equal("RF18539007547034", aCode.CreditorReferenceInformation);
			Assert.Equal("Rechnung 17", aCode.RemittanceInformation);

			Assert.Null(SepaQrCode.TryParse("BCD\n002\n1\nSCT\n\nHans\nDE88370400440532013000\nEUR1.00"));
			var aNew = new SepaQrCode { BeneficiaryName = "Hans", BeneficiaryIBAN = SepaIBAN.TryCapture("DE89370400440532013000") };
			Assert.Equal("DE89370400440532013000", SepaQrCode.TryParse(aNew.Create(SepaQrCodeCharacterSet.UTF8)).BeneficiaryIBAN.IBAN);
		}

		[Fact]
		public void EntriesAreInsertedInBookingDateOrder()
		{
			var vEntries = new SepaStatementEntries();
			foreach (int nDay in new[] { 5, 2, 0, 3 }) {
				var aEntry = new SepaStatementEntry();
				aEntry.BookingDate = nDay == 0 ? DateTime.MinValue : new DateTime(2024, 1, nDay);
				vEntries.InsertEntry(aEntry);
			}
			Assert.Equal(new[] { 2, 3, 5, 1 }, vEntries.ConvertAll(e => e.BookingDate.Day).ToArray());
			Assert.Equal("Mueller .", SepaUtil.EnforceCharset("Müller &", '.'));
		}
	}
}
