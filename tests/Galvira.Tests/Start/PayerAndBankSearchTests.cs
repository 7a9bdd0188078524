using Galvira.FinModel;
using Xunit;

namespace Galvira.Tests.Start
{
	// The payers list and the FinTS wizard's bank search, from the program's start in the host.
	[Collection("Device")]
	public class PayerAndBankSearchTests : AppTests
	{
		public PayerAndBankSearchTests()
		{
			CreateWallet("Secret-Pass-42");
		}

		[Fact]
		public void DeletedPayerIsGoneFromThePayersList()
		{
			Model aModel = ModelSession.Singleton.Model;
			Payee aPayer = new Payee(aModel, PayeeTypes.Payer) { Name = "Max Mustermann", MandateId = "M-1" };
			aModel.Payees.Add(aPayer);
			Assert.Contains("Max Mustermann", Run("menu ViewPayers"));

			Assert.DoesNotContain("Max Mustermann", Run("hold List 0", "menu Deleteselection", "tap Button1"));
			Assert.Same(aPayer, aModel.Payees[0]);
		}

		[Fact]
		public void FinTSBankSearchListsAShippedBankByNameAndByBankCode()
		{
			Assert.Contains("text1 TextView \"Testbank Berlin\"", Run("menu ToolMenuItem_AddFinTS", "type NewBankPanel_SearchTextFinTSLabel Testbank"));
			Assert.Contains("text1 TextView \"Testbank Berlin\"", Run("type NewBankPanel_SearchTextFinTSLabel 12345678"));
		}
	}
}
