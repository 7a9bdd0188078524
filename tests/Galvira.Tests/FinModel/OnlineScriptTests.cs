using System;
using System.IO;
using Android.StandIn;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.SubFileSystem;
using Xunit;

namespace Galvira.Tests.FinModel
{
	[Collection("Device")]
	public class OnlineScriptTests : IDisposable
	{
		private string m_sDir;
		private SubFile m_aSubFile;

		public OnlineScriptTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "galvira-script-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
			Device.Reset(Path.Combine(m_sDir, "data"));
			Device.RegisterResources(typeof(Galvira.Resource), Path.Combine(AppContext.BaseDirectory, "Resources"),
				Path.Combine(AppContext.BaseDirectory, "Assets"));
			App.CreateAppSingleton();
			m_aSubFile = new SubFile();
			Assert.Equal(SubFileResult.SUCCESS, m_aSubFile.Create(Path.Combine(m_sDir, "Test.wallet"), 4096, "secret", 1000,
				Guid.NewGuid(), SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC));
		}

		public void Dispose()
		{
			m_aSubFile.Close();
			Directory.Delete(m_sDir, true);
		}

		[Fact]
		public void DirectDebitIsRefusedWhileBusinessIsUnpaid()
		{
			Model aModel = new Model(m_aSubFile);
			Assert.False(InAppPurchases.HasBusiness);
			OutboxOrder aOrder = new OutboxOrder(aModel);
			aOrder.OrderType = OutboxOrderType.SepaSingDirDeb;
			TestDocket aDocket = new TestDocket();

			SendOrderScript aScript = new SendOrderScript(aModel, aDocket);
			Assert.Equal(OnlineContactResult.Error, aScript.TrySendOrder(aOrder));
			Assert.Contains(OnlineDocketIcon.Error + " OnlineScript_BusinessOrderNotAllowed", aDocket.Lines);
			Assert.NotEqual(OutboxOrderState.Sending, aOrder.State);
			aModel.Close(false);
		}
	}

	/// <summary>
	/// A script that sends one order through OnlineScript.SendOrder; a refused order never reaches
	/// the contact, so none is given.
	/// </summary>
	internal sealed class SendOrderScript : OnlineScript
	{
		public SendOrderScript(Model aModel, IOnlineDocket aDocket) : base(aModel)
		{
			RunAsSubScript(aDocket);
		}

		protected override void Run()
		{
		}

		public OnlineContactResult TrySendOrder(OutboxOrder aOrder)
		{
			return SendOrder(null, aOrder);
		}
	}
}
