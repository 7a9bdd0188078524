using System;
using System.IO;
using Android.StandIn;
using Android.Views;
using Galvira.BotBanking.Shared;
using Galvira.Cloud;
using Xunit;

namespace Galvira.Tests.Start
{
	// A wallet's security as the user sets it up through the host: the lock timeout of the settings, the biometric key.
	[Collection("Device")]
	public class WalletSecurityTests : AppTests
	{
		public WalletSecurityTests()
		{
			CreateWallet("Secret-Pass-42");
		}

		[Fact]
		public void MainScreenLocksAfterTheTimeoutOfTheSettings()
		{
			// no screenshots unless the settings allow them
			Assert.True(m_aHost.Activity.Window.Attributes.Flags.HasFlag(WindowManagerFlags.Secure));
			Run("menu ToolMenuItem_Settings", "pick List 8", "check SettingsSecurityPanel_ScreenShotCheckBox",
				"pick SettingsSecurityPanel_TimeoutBodyText 0", "tap action_submit");
			Assert.False(m_aHost.Activity.Window.Attributes.Flags.HasFlag(WindowManagerFlags.Secure));

			Run("wait 8000");
			Assert.IsType<MainActivity>(m_aHost.Activity);
			Run("wait 3000");
			Assert.IsType<StartActivity>(m_aHost.Activity);
		}

		[Fact]
		public void WalletOpensThroughTheBiometricPromptOnceItsKeyIsStored()
		{
			// no biometric is enrolled: the key is refused
			Assert.Contains("\"No fingerprint reader.\"", Run("tap mainactivity_lockbutton", "type PasswordEditText Secret-Pass-42", "tap ContextButton", "pick List 3"));

			Device.BiometricEnrolled = true;
			Run("tap OK", "type PasswordEditText Secret-Pass-42", "tap ContextButton", "pick List 3", "tap mainactivity_lockbutton");
			Assert.Null(CloudGlue.Wallet);
			Run("tap OKButton");
			Assert.Equal("Konten", CloudGlue.Wallet?.WalletName);
		}
	}
}
