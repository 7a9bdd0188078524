using System;
using System.IO;
using Android.StandIn;
using Galvira.AppBase;
using Galvira.SubFileSystem;
using Xunit;

namespace Galvira.Tests.FinModel
{
	// A new wallet file on the device, with the app's singleton: the base of the tests that work on a model of their own.
	public abstract class WalletFileTests : IDisposable
	{
		protected readonly string m_sDir = Path.Combine(Path.GetTempPath(), "galvira-wallet-" + Guid.NewGuid().ToString("N"));
		protected readonly SubFile m_aSubFile = new SubFile();

		protected WalletFileTests()
		{
			Directory.CreateDirectory(m_sDir);
			Device.Reset(Path.Combine(m_sDir, "data"));
			Device.RegisterResources(typeof(Galvira.Resource), Path.Combine(AppContext.BaseDirectory, "Resources"),
				Path.Combine(AppContext.BaseDirectory, "Assets"));
			App.CreateAppSingleton();
			Assert.Equal(SubFileResult.SUCCESS, m_aSubFile.Create(Path.Combine(m_sDir, "Test.wallet"), 4096, "secret", 1000,
				Guid.NewGuid(), SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC));
		}

		public virtual void Dispose()
		{
			m_aSubFile.Close();
			Directory.Delete(m_sDir, true);
		}
	}
}
