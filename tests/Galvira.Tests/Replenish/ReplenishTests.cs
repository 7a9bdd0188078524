using System;
using System.IO;
using System.Reflection;
using Android.App;
using Android.StandIn;
using Galvira.AppBase;
using Galvira.BankingReplenish;
using Galvira.Cloud;
using Galvira.FinModel;
using Xunit;

namespace Galvira.Tests.Replenish
{
	// The background refresh as Android runs it: the alarm set when the app closed fires in a new process, its
	// broadcast hands the work to the service, which opens the wallet with its token, fetches and notifies.
	[Collection("Device")]
	public class ReplenishTests : IDisposable
	{
		readonly string m_sDir = Path.Combine(Path.GetTempPath(), "galvira-replenish-" + Guid.NewGuid().ToString("N"));

		const string MT940 =
			":20:STARTUMS\r\n:25:12345678/532013000\r\n:28C:1\r\n:60F:C240301EUR1000,00\r\n" +
			":61:2403040304D12,50NMSCNONREF\r\n:86:005?00Lastschrift?20Miete Maerz?32Hans Beispiel\r\n" +
			":62F:C240304EUR987,50\r\n-";

		public ReplenishTests()
		{
			Device.Reset(Path.Combine(m_sDir, "data"));
			Device.RegisterResources(typeof(Galvira.Resource), Path.Combine(AppContext.BaseDirectory, "Resources"),
				Path.Combine(AppContext.BaseDirectory, "Assets"));
			_StartProcess();
			_CloseAppWithReplenishWallet();
			_StartProcess();
		}

		public void Dispose()
		{
			ModelLicense.Singleton = null;
			Directory.Delete(m_sDir, true);
		}

		// A new process: the app starts and the wallet manager of an earlier one is gone; the test's licence has banking.
		static void _StartProcess()
		{
			ActivityStack.CreateApplication(typeof(Application));
			App.SetAppSingleton(new AppImpl(), typeof(App).Assembly);
			ModelLicense.Singleton = new BankingLicense();
			typeof(WalletManager).GetField("g_aSingleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		// A wallet with a Replenish account whose bank (a spooler folder) has a statement waiting; replenish is switched
		// on, as its settings do, and the app closes as the main screen does when it finishes.
		void _CloseAppWithReplenishWallet()
		{
			string sFolder = Path.Combine(m_sDir, "spooler");
			Directory.CreateDirectory(Path.Combine(sFolder, "HOST1", "PARTNER1"));
			File.WriteAllText(Path.Combine(sFolder, "HOST1", "PARTNER1", "STA_20240304.sta"), MT940);
			WalletInfo aWallet = WalletManager.Singleton.CreateWallet("Konten.sub", "secret");
			Model aModel = new Model(aWallet.WalletFile);
			OnlineContactSpoolerFolder aContact = new OnlineContactSpoolerFolder(aModel);
			aContact.ContactName = "Spooler";
			aContact.SpoolerFolderPath = sFolder;
			aContact.HostID = "HOST1";
			aContact.CustomerID = "PARTNER1";
			aContact.BankCode = "12345678";
			aModel.Contacts.AddContact(aContact);
			aContact.Save();
			Acct aAcct = new Acct(aModel, AcctTypes.Bank);
			aAcct.AcctName = "Giro";
			aAcct.CountryCode = "DE";
			aAcct.BankCode = "12345678";
			aAcct.AcctNo = "532013000";
			aAcct.Currency = "EUR";
			aAcct.ContactName = "Spooler";
			aAcct.SendRecvFlags = OnlineSendReceiveFlags.Statements;
			aAcct.Flags |= AcctFlags.IsReplenishAcct;
			aModel.Accts.AddAcct(aAcct);
			ReplenishTasks.Activate(aModel, true);

			ReplenishServices.StartBackgroundServices(aModel);
			aModel.Close(false);
			aWallet.Close(false);
			ReplenishService.StartService();
		}

		static void _FireReplenishAlarm()
		{
			Assert.Single(Device.Alarms).Send();
			Device.Pump();
		}

		[Fact]
		public void AlarmReplenishesTheWalletAndPostsItsNewEntryOnce()
		{
			_FireReplenishAlarm();

			Notification aNotification = Assert.Single(Device.Notifications.Values);
			Assert.Equal("Hans Beispiel: -12,50 €", aNotification.Title);
			Assert.Contains("Miete Maerz", aNotification.Text);

			// the next alarm finds nothing new and posts nothing
			_StartProcess();
			_FireReplenishAlarm();
			Assert.Same(aNotification, Assert.Single(Device.Notifications.Values));
		}
	}

	/// <summary>
	/// The test's licence, with online banking.
	/// </summary>
	internal sealed class BankingLicense : ModelLicense
	{
		public override bool HasBanking
		{
			get { return true; }
		}

		public override void AppendNoBankingDocketMessages(OnlineScript aScript)
		{
		}
	}
}
