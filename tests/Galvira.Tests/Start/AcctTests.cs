using System;
using System.IO;
using System.Text;
using Galvira.EBICS;
using Galvira.FinModel;
using Galvira.FinTS;
using Xunit;

namespace Galvira.Tests.Start
{
	// Accounts and bank contacts as a user makes and opens them, from the program's start in the host.
	[Collection("Device")]
	public class AcctTests : AppTests
	{
		public AcctTests()
		{
			CreateWallet("Secret-Pass-42");
		}

		[Fact]
		public void ManualBankAccountOfTheWizardIsListedAtOnceAndInTheAccountChooser()
		{
			string sScreen = Run("menu ToolMenuItem_AddAcct", "tap Bank_account", "type NewAcctBankAcctPanel_IbanLabel DE02120300000000202051", "tap okButton");
			Assert.Contains("1: DE02 1203 0000 0000 2020 51 |", sScreen);
			Assert.Contains("1: DE02 1203 0000 0000 2020 51 | DE02", Run("menu ViewAcct", "pick acctspinner 1"));
		}

		[Fact]
		public void IbanHelperOfTheWizardsIbanFieldPutsTheIbanOfTheBankFoundIntoTheField()
		{
			string sScreen = Run("menu ToolMenuItem_AddAcct", "tap Bank_account", "tap NewAcctBankAcctPanel_IbanLabel", "type IbanHelperPanel_AcctNoLabel 202051",
				"tap IbanHelperPanel_BankCodeLabel", "type BankSearchPanel_SearchTextLabel Test", "tap Testbank_Berlin", "tap action_submit", "tap action_cancel");
			Assert.Contains("EditText \"DE44 1234 5678 0000 2020 51\"", sScreen);
			Assert.Contains("NewAcctWizard_Title", sScreen);
		}

		[Fact]
		public void SearchOfTheAccountViewLeavesTheMatchingEntriesAndClearingItBringsAllBack()
		{
			Acct aAcct = new Acct(ModelSession.Singleton.Model, AcctTypes.Bank) { AcctName = "Giro", Currency = "EUR" };
			ModelSession.Singleton.Model.Accts.AddAcct(aAcct);
			foreach (string sName in new[] { "Aral", "Bakery" })
				aAcct.Stmt.Add(new AcctStmtEntry(aAcct, true) { PayeePayerName = sName, Amount = 4m });

			string sScreen = Run("menu ViewAcct", "pick acctspinner 1", "menu Search", "type Search ara", "wait 600");
			Assert.Contains("Aral |", sScreen);
			Assert.DoesNotContain("Bakery", sScreen);
			Assert.Contains("Bakery |", Run("type Search", "wait 600"));
		}

		[Fact]
		public void BitcoinAccountIsKeptInBitcoin()
		{
			string sScreen = Run("menu ToolMenuItem_AddAcct", "tap NewAcctWizard_AcctTypeCrypto", "pick NewAcctAcctPanel_CurrencyLabel 0", "tap okButton");
			Assert.Contains("1: Bitcoin | Bitcoin | 0\u00A0₿", sScreen);
		}

		[Fact]
		public void AccountWithAFileOffersItsFilesAndTakesADocument()
		{
			Model aModel = ModelSession.Singleton.Model;
			Acct aAcct = new Acct(aModel, AcctTypes.Bank) { AcctName = "Giro", Currency = "EUR" };
			aModel.Accts.AddAcct(aAcct);
			// a statement the bank sent earlier
			AcctFile aFile = new AcctFile(aAcct) { FileTitle = "Statement 1" };
			aFile.PrimeData(Encoding.ASCII.GetBytes("%PDF"), 0, 4, null);
			aAcct.Files.Add(aFile);
			string sDocument = Path.Combine(m_sDir, "invoice.pdf");
			File.WriteAllBytes(sDocument, Encoding.ASCII.GetBytes("%PDF"));

			string sScreen = Run("menu ViewAcct", "pick acctspinner 1", "tap ViewFiles", "tap fab", "file " + sDocument, "tap action_submit");
			Assert.Contains("0: [ ] invoice.pdf", sScreen);
			Assert.Equal(2, aAcct.Files.Count);
		}

		[Fact]
		public void FinTSAndEbicsContactsOpenInTheContactsView()
		{
			Model aModel = ModelSession.Singleton.Model;
			aModel.Contacts.AddContact(new OnlineContactFinTS(aModel, aModel.Contacts.FactoryFinTS.ContactFolder,
				new FinContact("https://127.0.0.1:9/fints", 300, null, "12345678", "user1")) { ContactName = "Testbank" });
			aModel.Contacts.AddContact(aModel.Contacts.FactoryEBICS.NewContact(
				new EbicsContact(EbicsVersion.H004) { HostID = "HOST1", HostURL = "http://127.0.0.1:9/ebics", PartnerID = "PARTNER1", UserID = "USER1" }));

			Assert.Contains("EditText \"user1\"", Run("menu ToolMenuItem_BankingSettings", "tap List 1"));
			Assert.Contains("0: Einzelunterschrift (E)", Run("tap action_cancel", "tap action_cancel", "tap List 0"));
		}

		[Fact]
		public void ImportEbicsOpensTheKeyFilePanel()
		{
			Assert.Contains("NewEbicsKeyFilePanel_KeyFileLabel", Run("menu ToolMenuItem_BankingSettings", "menu Importebicsmenuitem"));
		}

		[Fact]
		public void EbicsAccessWhoseIniTheLicenceStopsIsNotKept()
		{
			Run("menu ToolMenuItem_AddEBICS", "type NewBankPanel_SearchTextEBICSLabel Testbank", "tap okButton",
				"type NewEbicsKeysPanel_PasswordLabel Key-Pass-77", "type NewEbicsKeysPanel_PasswordRepeatLabel Key-Pass-77", "tap okButton",
				"type NewEbicsHostPanel_HostIDLabel HOST1", "type NewEbicsHostPanel_HostURLLabel http://127.0.0.1:9/ebics", "tap nextButton",
				"type NewEbicsUserPanel_UserIDLabel USER1", "type NewEbicsUserPanel_PartnerIDLabel PARTNER1", "tap okButton");

			Assert.Contains("1: Banking not licensed", Run("tap NewEbicsFinishPanel_IniButtonSuccess_NewEbicsFinishPanel_IniButtonStatusSuccess"));
			Assert.Contains("NewEbicsFinishPanel_IniButtonFailed", Run("back"));
			Assert.Equal(0, ModelSession.Singleton.Model.Contacts.Count);
		}
	}
}
