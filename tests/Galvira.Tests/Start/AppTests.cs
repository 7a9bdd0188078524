using System;
using System.IO;
using System.Reflection;
using Galvira.Cloud;
using Galvira.Crypto;
using Xunit;

namespace Galvira.Tests.Start
{
	// The program as a user starts and works it through the host: the base of the tests that go through its screens.
	public abstract class AppTests : IDisposable
	{
		protected readonly string m_sDir = Path.Combine(Path.GetTempPath(), "galvira-app-" + Guid.NewGuid().ToString("N"));
		protected AndroidHost.Host m_aHost;

		protected AppTests()
		{
			StartDevice(Path.Combine(m_sDir, "device1"));
		}

		protected void StartDevice(string sDataDir)
		{
			m_aHost = new AndroidHost.Host(typeof(Galvira.Resource).Assembly, sDataDir);
			// a new process: the wallet manager and the TouchKey implementation of an earlier one are gone
			typeof(WalletManager).GetField("g_aSingleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			TouchKey.SetTouchKeyImpl(null);
			Assert.True(m_aHost.Start());
		}

		public virtual void Dispose() => Directory.Delete(m_sDir, true);

		protected string Run(params string[] vCommands)
		{
			string sScreen = null;
			foreach (string sCommand in vCommands)
				sScreen = m_aHost.Execute(sCommand);
			return sScreen;
		}

		protected void CreateWallet(string sPassword)
		{
			Run("menu startactivity_newwallet", "type Password " + sPassword, "type Password_repeat " + sPassword, "tap action_submit");
		}
	}
}
