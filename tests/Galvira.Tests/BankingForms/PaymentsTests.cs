using System;
using System.IO;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.SubFileSystem;
using Xunit;

namespace Galvira.Tests.BankingForms
{
	[Collection("Device")]
	public class PaymentsTests : IDisposable
	{
		private string m_sDir;
		private SubFile m_aSubFile;
		private Model m_aModel;
		private AndroidHost.Host m_aHost;

		public PaymentsTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "galvira-payments-" + Guid.NewGuid().ToString("N"));
			m_aHost = new AndroidHost.Host(typeof(PaymentsTests).Assembly, Path.Combine(m_sDir, "data"), Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(AppContext.BaseDirectory, "Assets"), typeof(Galvira.Resource));
			App.SetAppSingleton(new AppImpl(), typeof(App).Assembly);
			Assert.True(m_aHost.Start(typeof(FormHostActivity)));
			m_aSubFile = new SubFile();
			Assert.Equal(SubFileResult.SUCCESS, m_aSubFile.Create(Path.Combine(m_sDir, "Test.wallet"), 4096, "secret", 1000,
				Guid.NewGuid(), SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC));
			m_aModel = new Model(m_aSubFile);
			ModelSession.Create(m_aModel);
		}

		public void Dispose()
		{
			ModelSession.Singleton.Dispose();
			m_aModel.Close(false);
			m_aSubFile.Close();
			Directory.Delete(m_sDir, true);
		}

		// An online account whose orders go to a spooler folder, as an EBICS program reads them.
		private Acct _AddOrderAcct()
		{
			string sFolder = Path.Combine(m_sDir, "spooler");
			Directory.CreateDirectory(Path.Combine(sFolder, "HOST1", "PARTNER1"));
			OnlineContactSpoolerFolder aContact = new OnlineContactSpoolerFolder(m_aModel);
			aContact.ContactName = "Spooler";
			aContact.SpoolerFolderPath = sFolder;
			aContact.HostID = "HOST1";
			aContact.CustomerID = "PARTNER1";
			m_aModel.Contacts.AddContact(aContact);

			Acct aAcct = new Acct(m_aModel, AcctTypes.Bank);
			aAcct.AcctName = "Giro";
			aAcct.CountryCode = "DE";
			aAcct.IBAN = "DE89370400440532013000";
			aAcct.BIC = "COBADEFFXXX";
			aAcct.Currency = "EUR";
			aAcct.ContactName = "Spooler";
			m_aModel.Accts.AddAcct(aAcct);
			return aAcct;
		}

		[Fact]
		public void SepaTransferEnteredInThePaymentFormLandsInTheOutbox()
		{
			Acct aAcct = _AddOrderAcct();
			Payments aPayments = new PaymentsImpl(m_aModel, m_aHost.Activity);
			aPayments.NewSepaRemitt(aAcct);
			m_aHost.Pump();
			_Run("type Name Max Muster", "type IBAN DE02120300000000202051", "type BIC BYLADEM1001",
				"tap 0,00_€", "tap calcbutton_1", "tap calcbutton_2", "tap Button1", "type Purpose Invoice 4711", "menu Ok", "tap orderfooter_sendbutton");

			OutboxOrder aOrder = (OutboxOrder)m_aModel.Outbox.ObjectAt(0);
			Assert.Equal(OutboxOrderType.SepaSingRemitt, aOrder.OrderType);
			Assert.Equal(12m, aOrder.OrderAmount);
			Assert.Contains("DE02120300000000202051", aOrder.OrderData.OuterXml);
		}

		[Fact]
		public void TransferWithoutAmountCannotBeSent()
		{
			Payments aPayments = new PaymentsImpl(m_aModel, m_aHost.Activity);
			aPayments.NewSepaRemitt(_AddOrderAcct());
			m_aHost.Pump();
			string sScreen = _Run("type Name Max Muster", "type IBAN DE02120300000000202051", "type BIC BYLADEM1001", "menu Ok");

			Assert.Contains("Menu item 'Ok' is disabled.", sScreen);
			Assert.Equal(0, m_aModel.Outbox.Count);
		}

		[Fact]
		public void ReclassThatMakesNoOrderLeavesNoPayments()
		{
			Acct aSource = _AddOrderAcct();
			Acct aDest = new Acct(m_aModel, AcctTypes.Bank);
			aDest.AcctName = "Savings";
			aDest.IBAN = "DE02120300000000202051";
			aDest.BIC = "BYLADEM1001";
			m_aModel.Accts.AddAcct(aDest);
			OrderReclass aReclass = new OrderReclass();
			aReclass.SourceAcct = aSource;
			aReclass.DestinationAcct = aDest;
			aReclass.Amount = 50m;

			// The destination has no holder name, so the debit makes no SEPA order.
			Assert.Null(aReclass.SubmitOrder(m_aModel.Outbox, OutboxOrderType.SepaReclassification));
			Assert.Equal(0, aSource.Paymts.Count);
			Assert.Equal(0, aDest.Paymts.Count);
		}

		[Fact]
		public void StandingOrderOfAManualAccountIsKeptWithTheAccount()
		{
			Acct aAcct = new Acct(m_aModel, AcctTypes.Bank);
			aAcct.AcctName = "Savings";
			aAcct.Currency = "EUR";
			m_aModel.Accts.AddAcct(aAcct);
			Payments aPayments = new PaymentsImpl(m_aModel, m_aHost.Activity);
			Assert.True(aPayments.NewAcctSto(aAcct, true));
			m_aHost.Pump();
			_Run("type Name Landlord", "tap 0,00_€", "tap calcbutton_7", "tap calcbutton_0zero", "tap Button1", "tap action_submit");

			AcctSto aSto = (AcctSto)aAcct.Stos.ObjectAt(0);
			Assert.Equal("Landlord", aSto.PayeePayerName);
			Assert.Equal(700m, aSto.Amount);
			Assert.True(aSto.IsLocal);
		}

		[Fact]
		public void PayeeEnteredInThePayeeFormIsSaved()
		{
			Payments aPayments = new PaymentsImpl(m_aModel, m_aHost.Activity);
			aPayments.ShowPayeeAsPayee(new Payee(m_aModel));
			m_aHost.Pump();
			_Run("type PayeePanel_NameLabel Max Muster", "type PayeePanel_IBANLabel DE02120300000000202051", "tap action_submit");

			Payee aPayee = m_aModel.Payees[0];
			Assert.Equal("Max Muster", aPayee.Name);
			Assert.Equal("DE02120300000000202051", aPayee.IBAN);
			Assert.Equal(PayeeTypes.Payee, aPayee.PayeeType);
		}

		// The user's commands on the screen on top; the screen after the last.
		private string _Run(params string[] vsCommands)
		{
			string sScreen = null;
			foreach (string sCommand in vsCommands)
				sScreen = m_aHost.Execute(sCommand);
			return sScreen;
		}
	}
}
