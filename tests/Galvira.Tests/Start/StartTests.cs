using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Galvira.AppBase;
using Galvira.BotBanking.Shared;
using Galvira.Cloud;
using Galvira.FinModel;
using Xunit;

namespace Galvira.Tests.Start
{
	// The program as a user starts and works it through the host: create a wallet, open it, lock, reopen.
	[Collection("Device")]
	public class StartTests : AppTests
	{

		[Fact]
		public void NewWalletOpensTheMainScreenAndAfterLockReopensWithItsPassword()
		{
			CreateWallet("Secret-Pass-42");
			Assert.IsType<MainActivity>(m_aHost.Activity);
			Assert.Contains("mainactivity_mainmenu NavigationView", m_aHost.Screen);

			string sScreen = Run("tap mainactivity_lockbutton");
			Assert.Contains("0: Konten", sScreen);
			Assert.Null(CloudGlue.Wallet);

			Run("type PasswordEditText Secret-Pass-42", "tap OKButton");
			Assert.IsType<MainActivity>(m_aHost.Activity);
			// the new wallet got the standard categories, and kept them when it was locked
			Assert.Contains("Household", Run("menu ViewCategories"));
		}

		[Fact]
		public void WalletIsRenamedGetsANewPasswordAndIsDeleted()
		{
			CreateWallet("Secret-Pass-42");
			Run("tap mainactivity_lockbutton", "tap ContextButton", "pick List 0", "type Konten Privat", "tap action_submit");
			Assert.True(File.Exists(Path.Combine(App.Singleton.MyDocumentsPath, "Privat.sub")));

			string sScreen = Run("tap ContextButton", "pick List 1", "type Password_old Secret-Pass-42",
				"type Password Other-Pass-43", "type Password_repeat Other-Pass-43", "tap action_submit");
			Assert.Contains("Password wallet success", sScreen);
			Run("tap OK", "type PasswordEditText Other-Pass-43", "tap OKButton");
			Assert.Equal("Privat", CloudGlue.Wallet.WalletName);

			sScreen = Run("tap mainactivity_lockbutton", "tap ContextButton", "pick List 2", "tap OK");
			Assert.Contains("startactivity_list ListView (0 items)", sScreen);
			Assert.False(File.Exists(Path.Combine(App.Singleton.MyDocumentsPath, "Privat.sub")));
		}

		// A WebDAV server in the test: PROPFIND lists its files, PUT, GET and DELETE store, send and drop them.
		sealed class WebDAVServer : IDisposable
		{
			readonly HttpListener m_aListener = new HttpListener();
			public readonly Dictionary<string, (byte[] vbData, DateTime tModified)> Files = new Dictionary<string, (byte[], DateTime)>();
			public readonly string Url;

			public WebDAVServer()
			{
				var aSocket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				aSocket.Start();
				Url = "http://localhost:" + ((IPEndPoint)aSocket.LocalEndpoint).Port + "/dav/";
				aSocket.Stop();
				m_aListener.Prefixes.Add(Url);
				m_aListener.Start();
				m_aListener.BeginGetContext(Serve, null);
			}

			void Serve(IAsyncResult aResult)
			{
				HttpListenerContext c;
				try { c = m_aListener.EndGetContext(aResult); m_aListener.BeginGetContext(Serve, null); }
				catch (Exception) { return; }
				string sName = c.Request.Url.AbsolutePath.Substring("/dav/".Length);
				byte[] vbBody = new byte[0];
				lock (Files)
					switch (c.Request.HttpMethod)
					{
						case "PROPFIND":
							c.Response.StatusCode = 207;
							vbBody = Encoding.UTF8.GetBytes("<d:multistatus xmlns:d=\"DAV:\"><d:response><d:href>/dav/</d:href></d:response>" + string.Concat(Files.Select(f =>
								"<d:response><d:href>/dav/" + f.Key + "</d:href><d:propstat><d:prop><d:getlastmodified>" + f.Value.tModified.ToString("R") +
								"</d:getlastmodified><d:getcontentlength>" + f.Value.vbData.Length + "</d:getcontentlength></d:prop></d:propstat></d:response>")) + "</d:multistatus>");
							break;
						case "PUT":
							var aData = new MemoryStream();
							c.Request.InputStream.CopyTo(aData);
							Files[sName] = (aData.ToArray(), DateTime.UtcNow);
							c.Response.StatusCode = 201;
							break;
						case "GET":
							vbBody = Files[sName].vbData;
							break;
						case "DELETE":
							Files.Remove(sName);
							break;
					}
				c.Response.OutputStream.Write(vbBody, 0, vbBody.Length);
				c.Response.Close();
			}

			public void Dispose() => m_aListener.Close();
		}

		string Sync(params string[] vCommands)
		{
			Run(vCommands);
			for (int i = 0; i < 50 && m_aHost.Screen.Contains("[disabled]"); i++)
				Run("wait 100");
			return m_aHost.Screen;
		}

		[Fact]
		public void WalletGoesToTheWebDAVCloudAndComesDownOnAnotherDevice()
		{
			using var aServer = new WebDAVServer();
			CreateWallet("Secret-Pass-42");
			Run("tap mainactivity_lockbutton");
			Sync("menu startactivity_cloud", "type Web_davserver_URL " + aServer.Url, "tap action_submit");
			Sync("tap Icon2");
			Assert.True(aServer.Files.ContainsKey("Konten.sub"));

			StartDevice(Path.Combine(m_sDir, "device2"));
			string sScreen = Sync("menu startactivity_cloud", "type Web_davserver_URL " + aServer.Url, "tap action_submit");
			Assert.Contains("0: Konten", sScreen);
			Assert.False(File.Exists(Path.Combine(App.Singleton.MyDocumentsPath, "Konten.sub")));

			Sync("tap Icon2");
			Run("tap text1", "type PasswordEditText Secret-Pass-42", "tap OKButton");
			Assert.Equal("Konten", CloudGlue.Wallet?.WalletName);
		}

		// A bank account whose orders go to a spooler folder (test data in the open wallet).
		void AddOrderAcct()
		{
			Model aModel = ModelSession.Singleton.Model;
			var aContact = new OnlineContactSpoolerFolder(aModel) { ContactName = "Spooler", SpoolerFolderPath = m_sDir, HostID = "HOST1", CustomerID = "PARTNER1" };
			aModel.Contacts.AddContact(aContact);
			var aAcct = new Acct(aModel, AcctTypes.Bank) { AcctName = "Giro", CountryCode = "DE", IBAN = "DE02120300000000202051", BIC = "BYLADEM1001", Currency = "EUR", ContactName = "Spooler" };
			aModel.Accts.AddAcct(aAcct);
		}

		[Fact]
		public void QRCodeOfATransferFillsTheTransferForm()
		{
			string sPicture = Path.Combine(m_sDir, "qr.png");
			var aWriter = new ZXing.Android.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 400, Margin = 4 } };
			using (var aFile = File.Create(sPicture))
				aWriter.Write("BCD\n002\n1\nSCT\nCOBADEFFXXX\nMax Muster\nDE89370400440532013000\nEUR12.34\n\n\nRechnung 4711").Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, aFile);
			CreateWallet("Secret-Pass-42");
			AddOrderAcct();

			string sScreen = Run("menu Remittmenuitem", "tap RemittTool_QR", "camera " + sPicture);
			Assert.Contains("\"Max Muster\"", sScreen);
			Assert.Contains("\"DE89 3704 0044 0532 0130 00\"", sScreen);
			Assert.Contains("\"Rechnung 4711\"", sScreen);
		}

		[Fact]
		public void PhotoOfAnInvoiceFillsTheTransferForm()
		{
			string sPicture = Path.Combine(m_sDir, "invoice.png");
			using (var aFile = File.Create(sPicture))
				Android.Graphics.Bitmap.CreateBitmap(new int[64 * 48], 64, 48, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, aFile);
			CreateWallet("Secret-Pass-42");
			AddOrderAcct();

			string sScreen = Run("menu Remittmenuitem", "tap RemittTool_Photo", "text Max Muster\\nIBAN DE89 3704 0044 0532 0130 00\\nBetrag 12,34 EUR",
				"camera " + sPicture, "tap grabactivity_triggerbutton");
			Assert.Contains("grabactivity_amountchip BotChipTextView \"12,34\"", sScreen);
			sScreen = Run("tap grabactivity_nextbutton");
			Assert.Contains("\"Max Muster\"", sScreen);
			Assert.Contains("\"DE89 3704 0044 0532 0130 00\"", sScreen);

			// A total beyond 21.4 million is offered, and the transfer form still opens
			sScreen = Run("back", "menu Remittmenuitem", "tap RemittTool_Photo", "text Erika Muster\\nIBAN DE89 3704 0044 0532 0130 00\\nBetrag 25.000.000,00 EUR",
				"camera " + sPicture, "tap grabactivity_triggerbutton");
			Assert.Contains("grabactivity_amountchip BotChipTextView \"25.000.000,00\"", sScreen);
			Assert.Contains("AutoCompleteTextView \"Erika Muster\"", Run("tap grabactivity_nextbutton"));
		}

		[Fact]
		public void MapListsTheBranchesOrTheCashMachines()
		{
			CreateWallet("Secret-Pass-42");
			((MainActivity)m_aHost.Activity).NavigateTo(ViewID.Map);
			m_aHost.Pump();
			Assert.Contains("0: Cash machine", m_aHost.Screen);
			Assert.Contains("0: Bank branch", Run("tap viewmap_filter_banks"));
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			CreateWallet("Secret-Pass-42");
			Run("tap mainactivity_lockbutton");

			string sScreen = Run("type PasswordEditText Secret-Pass-41", "tap OKButton");
			Assert.Contains("Wrong password.", sScreen);
			Assert.IsType<StartActivity>(m_aHost.Activity);
			Assert.Null(CloudGlue.Wallet);
		}

		[Fact]
		public void ViewsShowNoButtonThatDoesNothing()
		{
			CreateWallet("Secret-Pass-42");
			// the older screens' buttons (delete, print, send, SEPA) are not in the outbox and payees the drawer opens
			Assert.DoesNotMatch("(delete|print|send)_image_button |sepa_button ", Run("menu ViewOutbox") + Run("menu ViewPayees"));
			// nor an add button in the views that add nothing (the traces open from the help menu)
			string sTraces = Run("menu HelpMenu_Caption", "tap List 0");
			Assert.Contains("actionbar Toolbar \"ViewTraces\"", sTraces);
			Assert.DoesNotContain("fab FloatingActionButton", Run("menu ViewTotals") + Run("menu ViewMandates") + sTraces);
		}
	}
}
