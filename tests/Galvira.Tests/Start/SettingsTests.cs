using System;
using Galvira.BotBanking.Shared;
using Galvira.FinModel;
using Xunit;

namespace Galvira.Tests.Start
{
	// Settings pages as the user changes them through the host: each is applied, and kept when the wallet is locked and reopened.
	[Collection("Device")]
	public class SettingsTests : AppTests
	{
		public SettingsTests()
		{
			CreateWallet("Secret-Pass-42");
		}

		public override void Dispose()
		{
			// the amount settings outlive the app in this process
			ViewSettings.AmountFlags = ModelAmountFlags.None;
			base.Dispose();
		}

		private string Reopen(params string[] vCommands)
		{
			Run("tap mainactivity_lockbutton", "type PasswordEditText Secret-Pass-42", "tap OKButton");
			return Run(vCommands);
		}

		[Fact]
		public void BalanceDecimalsShowOnTheHomeList()
		{
			Run("menu ToolMenuItem_AddAcct", "tap NewAcctWizard_AcctTypeCash", "tap okButton", "menu ToolMenuItem_Settings", "tap List 10");
			Assert.Contains("Cash | Cash | 0,00\u00A0€", Run("check SettingsAmountFormatPanel_BalanceDecimalsCheckBox", "tap action_submit"));
			Assert.Contains("BalanceDecimalsCheckBox\" [x]", Reopen("menu ToolMenuItem_Settings", "tap List 10"));
		}

		[Fact]
		public void SendReceiveRunsWhenTheReopenedWalletStarts()
		{
			Run("menu ToolMenuItem_Settings", "tap List 2", "check SettingsAutoPanel_RundrufOnStartCheckbox", "check SettingsAutoPanel_DocketModalCheckbox", "tap action_submit");
			Assert.Contains("1: Banking not licensed", Reopen("wait 1000"));
			Assert.Contains("RundrufOnStartCheckbox\" [x]", Run("back", "menu ToolMenuItem_Settings", "tap List 2"));
		}

		[Fact]
		public void DarkThemeReturnsToTheProgram()
		{
			Run("menu ToolMenuItem_Settings", "tap List 9", "check SettingsThemePanel_DarkThemeCheckBox", "tap action_submit");
			Assert.IsType<MainActivity>(m_aHost.Activity);
			Assert.Contains("DarkThemeCheckBox\" [x]", Reopen("menu ToolMenuItem_Settings", "tap List 9"));
		}
	}
}
