using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Android.StandIn;
using Galvira.AppBase;
using Galvira.EBICS;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Printing;
using Galvira.Scraper;
using Galvira.SubFileSystem;
using Galvira.Tests.FinTS;
using Xunit;

namespace Galvira.Tests.FinModel
{
	[Collection("Device")]
	public class OnlineBankingTests : IDisposable
	{
		private string m_sDir;
		private SubFile m_aSubFile;
		private Model m_aModel;

		public OnlineBankingTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "galvira-online-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
			Device.Reset(Path.Combine(m_sDir, "data"));
			Device.RegisterResources(typeof(Galvira.Resource), Path.Combine(AppContext.BaseDirectory, "Resources"),
				Path.Combine(AppContext.BaseDirectory, "Assets"));
			App.CreateAppSingleton();
			InAppPurchases.StarterBankCode = null;
			m_aSubFile = new SubFile();
			Assert.Equal(SubFileResult.SUCCESS, m_aSubFile.Create(Path.Combine(m_sDir, "Test.wallet"), 4096, "secret", 1000,
				Guid.NewGuid(), SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC));
			m_aModel = new Model(m_aSubFile);
		}

		public void Dispose()
		{
			m_aModel.Close(false);
			m_aSubFile.Close();
			Directory.Delete(m_sDir, true);
		}

		private Acct _AddAcct(string sBankCode, string sAcctNo, string sContactName)
		{
			Acct aAcct = new Acct(m_aModel, AcctTypes.Bank);
			aAcct.AcctName = "Giro";
			aAcct.CountryCode = "DE";
			aAcct.BankCode = sBankCode;
			aAcct.AcctNo = sAcctNo;
			aAcct.Currency = "EUR";
			aAcct.ContactName = sContactName;
			m_aModel.Accts.AddAcct(aAcct);
			return aAcct;
		}

		const string MT940 =
			":20:STARTUMS\r\n:25:12345678/532013000\r\n:28C:1\r\n:60F:C240301EUR1000,00\r\n" +
			":61:2403040304D12,50NMSCNONREF\r\n:86:005?00Lastschrift?20Miete Maerz?32Hans Beispiel\r\n" +
			":62F:C240304EUR987,50\r\n-";

		/// <summary>
		/// A bank message of the test bank (PIN/TAN: the segments in a cryptogram that is not
		/// enciphered).
		/// </summary>
		static string _BankMessage(string sDialogID, int nMsgNo, string sSegments)
		{
			string sContent = "HNVSK:998:3+PIN:1+998+1+2::0+1:20240305:120000+2:2:13:@8@00000000:5:1+280:12345678:user1:V:0:0+0'" +
				"HNVSD:999:1+@" + sSegments.Length + "@" + sSegments + "'";
			string sEnd = "HNHBS:6:1+" + nMsgNo + "'";
			string sHead = "HNHBK:1:3+000000000000+300+" + sDialogID + "+" + nMsgNo + "'";
			int nSize = sHead.Length + sContent.Length + sEnd.Length;
			return sHead.Replace("000000000000", nSize.ToString("D12")) + sContent + sEnd;
		}

		[Fact]
		public void FinTSContactFetchesTheStatementOfItsAccount()
		{
			const string BPD =
				"HIBPA:5:3:4+12+280:12345678+Testbank+3+1+300+0'" +
				"HIKAZS:6:7:4+1+1+0+90:N:N'" +
				"HIPINS:7:1:4+1+1+0+5:20:6:Benutzerkennung::HKKAZ:N'";
			const string UPD =
				"HIUPA:8:4:4+user1+3+0'" +
				"HIUPD:9:6:4+532013000::280:12345678+DE89370400440532013000+user1+1+EUR+Erika Muster++Girokonto++HKKAZ:1'";
			const string OK = "HIRMG:2:2+0010::Nachricht entgegengenommen.'";

			using (FinTestBank aBank = new FinTestBank(
				_BankMessage("D1", 1, OK + "HIRMS:3:2:4+0020::Auftrag ausgefuehrt.'" + BPD + UPD),
				_BankMessage("D1", 2, OK + "HIRMS:3:2:3+0020::Umsaetze.'HIKAZ:4:7:3+@" + MT940.Length + "@" + MT940 + "'"),
				_BankMessage("D1", 3, "HIRMG:2:2+0100::Dialog beendet.'")))
			{
				FinContact aFinContact = new FinContact(aBank.Url, 300, null, "12345678", "user1");
				aFinContact.BPD = FinBankParamData.Read(new MemoryStream(Encoding.Latin1.GetBytes(BPD)));
				aFinContact.UPD = FinUserParamData.Read(new MemoryStream(Encoding.Latin1.GetBytes(UPD)));
				aFinContact.CustSysID = "SYS1";
				OnlineContactFinTS aContact = new OnlineContactFinTS(m_aModel, m_aModel.Contacts.FactoryFinTS.ContactFolder, aFinContact);
				aContact.ContactName = "Testbank";
				aContact.StorePin("1234");
				Acct aAcct = _AddAcct("12345678", "532013000", "Testbank");

				StatementScript aScript = new StatementScript(m_aModel);
				Assert.Equal(OnlineContactResult.Success, aScript.FetchStatement(aContact, aAcct));

				Assert.Equal(3, aBank.Requests.Count);
				// a first download asks for all the bank has
				Assert.Contains("'HKKAZ:3:7+DE89370400440532013000+N'", Encoding.Latin1.GetString(aBank.Requests[1]));
				AcctStmtEntry aEntry = (AcctStmtEntry)aAcct.Stmt[0];
				Assert.Equal(-12.50m, aEntry.DecValue);
				Assert.Contains("Miete Maerz", aEntry.PaymtPurpose.Pack());
				Assert.Equal(987.50m, aAcct.StmtBalanceValue);
			}
		}

		[Fact]
		public void ExchangeRatesAreReadInTheFormatsOfTheEcbAndOfBitcoinCharts()
		{
			string sCubeFile = Path.Combine(m_sDir, "eurofxref-daily.xml");
			File.WriteAllText(sCubeFile,
				"<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
				"<gesmes:Envelope xmlns:gesmes=\"http://www.gesmes.org/xml/2002-08-01\" xmlns=\"http://www.ecb.int/vocabulary/2002-08-01/eurofxref\">" +
				"<gesmes:subject>Reference rates</gesmes:subject>" +
				"<Cube><Cube time=\"2024-03-05\"><Cube currency=\"USD\" rate=\"1.0850\"/><Cube currency=\"CHF\" rate=\"0.9580\"/></Cube></Cube>" +
				"</gesmes:Envelope>");
			XmlDocument aCube = new XmlDocument();
			aCube.Load(sCubeFile);
			ExchangeRates aRates = m_aModel.ExchangeRates;

			Assert.True(aRates.ImportCubeXml(aCube));
			Assert.Equal(108.50m, aRates.Convert("EUR", "USD", 100m));
			Assert.Equal(100m, aRates.Convert("USD", "EUR", 108.50m));
			Assert.Equal(new DateTime(2024, 3, 5), aRates.GetExchangeRate("EUR", "CHF").QuoteDateTime);
			Assert.False(aRates.ShouldDownload);

			Assert.True(aRates.ImportBitcoinJson("{\"EUR\": {\"24h\": \"50000.00\", \"7d\": \"48000.00\"}}"));
			Assert.Equal(0.00002m, aRates.GetExchangeRate("EUR", "XBT").QuoteRate);
			// a feed without a euro price changes nothing
			Assert.False(aRates.ImportBitcoinJson("{\"USD\": {\"24h\": \"54000.00\"}}"));
		}

		[Fact]
		public void ScraperContactReportsTheLicenceRefusingTheLogin()
		{
			ScraperService.FindScraper("N26"); // the built-in scrapers first, as in the program
			ScraperService.RegisterDummyScraper();
			Acct aAcct = _AddAcct("99000354", "9999999999", null);
			IScraperContact aScraperContact = OnlineContactScraper.CreateScraperContact(aAcct);
			OnlineContactScraper aContact = OnlineContactScraper.CreateNew(m_aModel, aScraperContact);
			aContact.UserID = "max";
			aContact.StorePin("123456");
			TestDocket aDocket = new TestDocket();

			Assert.False(aContact.Connect(aDocket, new List<Acct>()));
			Assert.Equal(new[] { "Error No valid Galvira XS2A API license token found!" }, aDocket.Lines.ToArray());
			Assert.False(aContact.Connected);
			// the PIN is not what the bank refused
			Assert.Equal("123456", aContact.GetStoredPin());
		}

		[Fact]
		public void JobRunsAsScriptAndNoSecondStartsUntilItsDocketCloses()
		{
			string sFolder = Path.Combine(m_sDir, "spooler");
			Directory.CreateDirectory(Path.Combine(sFolder, "HOST1", "PARTNER1"));
			OnlineContactSpoolerFolder aContact = new OnlineContactSpoolerFolder(m_aModel);
			aContact.ContactName = "Spooler";
			aContact.SpoolerFolderPath = sFolder;
			aContact.HostID = "HOST1";
			aContact.CustomerID = "PARTNER1";
			TestBanking aBanking = new TestBanking();

			OnlineScript aScript = aBanking.SyncContact(aContact, false, null);
			Assert.True(aBanking.InProgress);
			Assert.Null(aBanking.SendOutbox(m_aModel.Outbox));

			aBanking.RunPending();
			Assert.False(aBanking.InProgress);
			Assert.Equal(OnlineDocketState.Completed, aScript.DocketState);
			Assert.True(aScript.Success);
			Assert.Same(aContact, m_aModel.Contacts.FindContact("Spooler"));
			Assert.NotNull(aScript.SavedTrace);

			// a folder that is not there is reported, and the job fails
			aContact.CustomerID = "PARTNER2";
			aScript = aBanking.SyncContact(aContact, false, null);
			aBanking.RunPending();
			Assert.False(aScript.Success);
			Assert.Equal(OnlineDocketIcon.Error, aScript.WorstDocketItem.Icon);
		}

		[Fact]
		public void EbicsContactSendsTheUserKeysAndPrintsTheIniLetter()
		{
			EbicsContact aEbicsContact = new EbicsContact(EbicsVersion.H004);
			EbicsSecurityMediumVoid aMedium = new EbicsSecurityMediumVoid(aEbicsContact);
			aMedium.Create(null, "keypass");
			aEbicsContact.AdoptSecurityMedium(aMedium);
			aMedium.Release();
			using (EbicsTestHost aHost = new EbicsTestHost())
			{
				aEbicsContact.HostID = "HOST1";
				aEbicsContact.HostURL = aHost.Url;
				aEbicsContact.PartnerID = "PARTNER1";
				aEbicsContact.UserID = "USER1";
				OnlineContactEbics aContact = m_aModel.Contacts.FactoryEBICS.NewContact(aEbicsContact);
				aContact.StorePin("keypass");
				Assert.True(aContact.NeedInitialisation);
				Assert.True(aContact.CanCreateIniLetter);

				aContact.Initialize(new TestDocket());

				Assert.Equal(new[] { "INI", "HIA" }, aHost.OrderTypes.ToArray());
				XmlDocument aINI = aHost.OrderData[0];
				Assert.Equal("SignaturePubKeyOrderData", aINI.DocumentElement.LocalName);
				RSAParameters aSignatureKey = aEbicsContact.GetUserPublicKey("A006");
				Assert.Equal(Convert.ToBase64String(aSignatureKey.Modulus), aINI.SelectSingleNode("//*[local-name()='Modulus']").InnerText);
				Assert.Equal("USER1", aINI.SelectSingleNode("//*[local-name()='UserID']").InnerText);
				Assert.Equal(2, aHost.OrderData[1].SelectNodes("//*[local-name()='RSAKeyValue']").Count);
				Assert.Equal(OnlineContactStatus.Pending, aContact.Status);
				Assert.False(aContact.NeedInitialisation);
				Assert.Same(aContact, m_aModel.Contacts.FindContact(aContact.ContactName));
				Assert.NotNull(aContact.CreateIniLetter());

				// a wrong password opens no keys and is dropped
				aContact.StorePin("wrong");
				TestDocket aDocket = new TestDocket();
				aContact.Initialize(aDocket);
				Assert.Contains("Error OnlineContactEbics_WrongPassword", aDocket.Lines);
				Assert.Null(aContact.GetStoredPin());
			}
		}
	}

	/// <summary>
	/// Connects a contact, fetches the statement of an account and disconnects, as send and
	/// receive does.
	/// </summary>
	internal sealed class StatementScript : OnlineScript
	{
		public StatementScript(Model aModel) : base(aModel)
		{
			RunAsSubScript(new TestDocket());
		}

		protected override void Run()
		{
		}

		public OnlineContactResult FetchStatement(OnlineContact aContact, Acct aAcct)
		{
			Assert.True(Connect(aContact));
			OnlineContactResult cr = DownloadStatement(aContact, aAcct);
			Disconnect(aContact, false);
			return cr;
		}
	}

	/// <summary>
	/// An OnlineBanking without docket view: a job waits until RunPending runs it, unattended.
	/// </summary>
	internal sealed class TestBanking : OnlineBanking
	{
		private OnlineScript m_aPending;

		protected override bool OnRunScript(OnlineScript aScript)
		{
			m_aPending = aScript;
			return true;
		}

		public override void OnShowIniLetter(ReportDocument aDocument)
		{
		}

		public void RunPending()
		{
			OnlineScript aScript = m_aPending;
			m_aPending = null;
			aScript.RunScript(this, null, true);
			aScript.AwaitScript();
		}
	}

	/// <summary>
	/// An EBICS host on 127.0.0.1 that takes the user's keys (INI, HIA): it keeps the order type
	/// and the order data (inflated) of each request and answers 000000.
	/// </summary>
	internal sealed class EbicsTestHost : IDisposable
	{
		public EbicsTestHost()
		{
			TcpListener aPortFinder = new TcpListener(IPAddress.Loopback, 0);
			aPortFinder.Start();
			int nPort = ((IPEndPoint)aPortFinder.LocalEndpoint).Port;
			aPortFinder.Stop();
			Url = "http://127.0.0.1:" + nPort + "/ebics/";
			m_aListener.Prefixes.Add(Url);
			m_aListener.Start();
			Task.Run(_Serve);
		}

		public string Url { get; }
		public List<string> OrderTypes { get; } = new List<string>();
		public List<XmlDocument> OrderData { get; } = new List<XmlDocument>();

		public void Dispose()
		{
			m_aListener.Close();
		}

		private async Task _Serve()
		{
			while (m_aListener.IsListening)
			{
				HttpListenerContext aContext;
				try
				{
					aContext = await m_aListener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				XmlDocument aRequest = new XmlDocument();
				aRequest.Load(aContext.Request.InputStream);
				OrderTypes.Add(aRequest.SelectSingleNode("//*[local-name()='OrderType']").InnerText);
				MemoryStream aOrderData = new MemoryStream();
				using (ZLibStream aZip = new ZLibStream(new MemoryStream(Convert.FromBase64String(
					aRequest.SelectSingleNode("//*[local-name()='OrderData']").InnerText)), CompressionMode.Decompress))
					aZip.CopyTo(aOrderData);
				XmlDocument aDoc = new XmlDocument();
				aDoc.Load(new MemoryStream(aOrderData.ToArray()));
				OrderData.Add(aDoc);
				byte[] vbAnswer = Encoding.UTF8.GetBytes(
					"<?xml version=\"1.0\" encoding=\"UTF-8\"?><ebicsKeyManagementResponse xmlns=\"urn:org:ebics:H004\" Version=\"H004\" Revision=\"1\">" +
					"<header authenticate=\"true\"><static/><mutable><ReturnCode>000000</ReturnCode><ReportText>[EBICS_OK] OK</ReportText></mutable></header>" +
					"<body><ReturnCode authenticate=\"true\">000000</ReturnCode></body></ebicsKeyManagementResponse>");
				aContext.Response.ContentType = "text/xml; charset=UTF-8";
				aContext.Response.OutputStream.Write(vbAnswer, 0, vbAnswer.Length);
				aContext.Response.Close();
			}
		}

		private HttpListener m_aListener = new HttpListener();
	}
}
