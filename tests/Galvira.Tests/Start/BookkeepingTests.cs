using Xunit;

namespace Galvira.Tests.Start
{
	// Bookkeeping as a user keeps it in a cash account, from the program's start in the host.
	[Collection("Device")]
	public class BookkeepingTests : AppTests
	{
		[Fact]
		public void CashAccountBooksIncomeAndExpenseAndKeepsItsBalanceWhenAnAmountIsEdited()
		{
			CreateWallet("Secret-Pass-42");
			Run("menu ToolMenuItem_AddAcct", "tap NewAcctWizard_AcctTypeCash", "tap okButton", "menu ViewAcct", "pick acctspinner 1",
				"tap fab", "type Name Salary", "pick Amount 1", "tap 0,00_€", "tap calcbutton_1", "tap calcbutton_0zero", "tap Button1", "tap action_submit",
				"tap fab", "type Name Market", "tap 0,00_€", "tap calcbutton_5", "tap calcbutton_0", "tap Button1", "tap action_submit");

			string sScreen = Run("tap List 3", "tap 50,00_€", "tap calcbutton_plus", "tap calcbutton_5", "tap Button1", "tap action_submit", "back");
			Assert.Contains("Market | AcctStmtEntry_CashExpense | -55,00", sScreen);
			Assert.Contains("Salary | AcctStmtEntry_CashIncome | +100,00", sScreen);
			Assert.Contains("0: AllAccts_Caption | 45\u00A0€", Run("menu ViewHome"));
			Assert.Contains("0: AllAccts_Caption | 45\u00A0€", Run("tap mainactivity_lockbutton", "type PasswordEditText Secret-Pass-42", "tap OKButton"));
		}
	}
}
