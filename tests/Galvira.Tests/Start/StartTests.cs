using System;
using System.IO;
using System.Reflection;
using Android.App;
using Android.OS;
using Galvira.AppBase;
using Galvira.Cloud;
using Xunit;

namespace Galvira.Tests.Start
{
	// The launcher as a user works it through the host: create a wallet, open it, lock, reopen.
	[Collection("Device")]
	public class StartTests : IDisposable
	{
		readonly string m_sDir = Path.Combine(Path.GetTempPath(), "galvira-start-" + Guid.NewGuid().ToString("N"));
		readonly AndroidHost.Host m_aHost;

		// Until the main activity builds, the opened wallet goes to this screen; like it, it closes the wallet when it finishes.
		[Activity] public class OpenedActivity : Activity { protected override void OnDestroy() { base.OnDestroy(); CloudGlue.Starter.CloseMainActivity(); } }
		class Glue : CloudGlue { public Glue() : base(typeof(OpenedActivity)) { } }

		public StartTests()
		{
			m_aHost = new AndroidHost.Host(typeof(Galvira.Resource).Assembly, m_sDir);
			App.SetAppSingleton(new AppImpl(), typeof(App).Assembly);
			CloudGlue.Starter = new Glue();
			// a new process: the wallet manager of an earlier test is gone
			typeof(WalletManager).GetField("g_aSingleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Assert.True(m_aHost.Start());
		}

		public void Dispose() => Directory.Delete(m_sDir, true);

		string Run(params string[] vCommands)
		{
			string sScreen = null;
			foreach (string sCommand in vCommands)
				sScreen = m_aHost.Execute(sCommand);
			return sScreen;
		}

		void CreateWallet(string sPassword)
		{
			Run("menu startactivity_newwallet", "type Password " + sPassword, "type Password_repeat " + sPassword, "tap action_submit");
		}

		[Fact]
		public void NewWalletOpensAndAfterLockReopensWithItsPassword()
		{
			CreateWallet("Secret-Pass-42");
			Assert.IsType<OpenedActivity>(m_aHost.Activity);
			Assert.True(CloudGlue.IsNewWallet);
			Assert.True(File.Exists(CloudGlue.Wallet.FilePath));

			string sScreen = Run("back");
			Assert.Contains("0: Konten", sScreen);
			Assert.Null(CloudGlue.Wallet);

			Run("type PasswordEditText Secret-Pass-42", "tap OKButton");
			Assert.IsType<OpenedActivity>(m_aHost.Activity);
			Assert.False(CloudGlue.IsNewWallet);
			Assert.Equal("Konten", CloudGlue.Wallet.WalletName);
		}

		[Fact]
		public void WalletIsRenamedGetsANewPasswordAndIsDeleted()
		{
			CreateWallet("Secret-Pass-42");
			Run("back", "tap ContextButton", "pick List 0", "type Konten Privat", "tap action_submit");
			Assert.True(File.Exists(Path.Combine(App.Singleton.MyDocumentsPath, "Privat.sub")));

			string sScreen = Run("tap ContextButton", "pick List 1", "type Password_old Secret-Pass-42",
				"type Password Other-Pass-43", "type Password_repeat Other-Pass-43", "tap action_submit");
			Assert.Contains("Password wallet success", sScreen);
			Run("tap OK", "type PasswordEditText Other-Pass-43", "tap OKButton");
			Assert.Equal("Privat", CloudGlue.Wallet.WalletName);

			sScreen = Run("back", "tap ContextButton", "pick List 2", "tap OK");
			Assert.Contains("startactivity_list ListView (0 items)", sScreen);
			Assert.False(File.Exists(Path.Combine(App.Singleton.MyDocumentsPath, "Privat.sub")));
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			CreateWallet("Secret-Pass-42");
			Run("back");

			string sScreen = Run("type PasswordEditText Secret-Pass-41", "tap OKButton");
			Assert.Contains("WalletManager_SubFileErrorWrongPassword", sScreen);
			Assert.IsType<StartActivity>(m_aHost.Activity);
			Assert.Null(CloudGlue.Wallet);
		}
	}
}
