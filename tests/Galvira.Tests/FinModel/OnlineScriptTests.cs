using System;
using System.IO;
using Galvira.FinModel;
using Xunit;

namespace Galvira.Tests.FinModel
{
	[Collection("Device")]
	public class OnlineScriptTests : WalletFileTests
	{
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
