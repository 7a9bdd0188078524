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
using Galvira.EBICS;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Printing;
using Galvira.Scraper;
using Galvira.Tests.FinTS;
using Xunit;

namespace Galvira.Tests.FinModel
{
	[Collection("Device")]
	public class OnlineBankingTests : WalletFileTests
	{
		private Model m_aModel;

		public OnlineBankingTests()
		{
			InAppPurchases.StarterBankCode = null;
			m_aModel = new Model(m_aSubFile);
			ModelLicense.Singleton = new Galvira.Tests.Replenish.BankingLicense();
		}

		public override void Dispose()
		{
			ModelLicense.Singleton = null;
			m_aModel.Close(false);
			base.Dispose();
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

		/// <summary>
		/// A line of the Bundesbank's bank code list (168 characters, fixed columns).
		/// </summary>
		static string _BlzLine(string sBankCode, string sName, string sBIC)
		{
			return (sBankCode + "1" + sName.PadRight(58) + "10115" + "Berlin".PadRight(35) + sName.PadRight(27) + "     " +
				sBIC.PadRight(11) + "00" + "000001" + "A" + "0" + "00000000").PadRight(168);
		}

		[Fact]
		public void BankDirectoryFindsTheBanksOfTheBanksFile()
		{
			string sBlzFile = Path.Combine(m_sDir, "blz.txt");
			File.WriteAllLines(sBlzFile, new[] {
				_BlzLine("12345678", "Testbank Berlin", "TESTDEBBXXX"),
				_BlzLine("20030000", "Beispielbank Hamburg", "BSPLDEHHXXX") }, Encoding.Latin1);
			Galvira.FinTS.Banks.FinBanksFile aWriter = new Galvira.FinTS.Banks.FinBanksFile();
			Assert.True(aWriter.LoadBundesbankFile(sBlzFile));
			string sBanksFile = Path.Combine(m_sDir, "FinBanks.dat");
			aWriter.SaveAs(sBanksFile);

			Galvira.FinBanks.FinBanksFile aBanksFile = new Galvira.FinBanks.FinBanksFile();
			aBanksFile.Load(sBanksFile);
			Galvira.FinBanks.BankInfoService aService = new Galvira.FinBanks.BankInfoService(aBanksFile);

			Galvira.Sepa.SepaBankInfo aInfo = aService.FindBankInfo("DE", "12345678");
			Assert.Equal("Testbank Berlin", aInfo.BankName);
			Assert.Equal("TESTDEBBXXX", aInfo.BIC.BIC);
			Assert.Equal(new[] { "20030000" }, Array.ConvertAll(aService.FindBankInfos("hamburg", new[] { "DE" }, 10, null), aBank => aBank.BankCode));
			Assert.Single(aService.FindBankInfos("bank", new[] { "DE" }, 1, null));
			Assert.Empty(aService.FindBankInfos("bank", new[] { "AT" }, 10, null));
			Assert.Null(aService.FindBankInfo("DE", "99999999"));
		}

		[Fact]
		public void LoadedBanksFileTakesTheNextBankCodeList()
		{
			string sBlzFile = Path.Combine(m_sDir, "blz.txt");
			File.WriteAllLines(sBlzFile, new[] { _BlzLine("12345678", "Testbank Berlin", "TESTDEBBXXX") }, Encoding.Latin1);
			Galvira.FinTS.Banks.FinBanksFile aWriter = new Galvira.FinTS.Banks.FinBanksFile();
			Assert.True(aWriter.LoadBundesbankFile(sBlzFile));
			string sBanksFile = Path.Combine(m_sDir, "FinBanks.dat");
			aWriter.SaveAs(sBanksFile);

			// the next list, read into the loaded file, adds a bank beside the known one
			File.WriteAllLines(sBlzFile, new[] {
				_BlzLine("12345678", "Testbank Berlin", "TESTDEBBXXX"),
				_BlzLine("20030000", "Beispielbank Hamburg", "BSPLDEHHXXX") }, Encoding.Latin1);
			Galvira.FinTS.Banks.FinBanksFile aUpdate = new Galvira.FinTS.Banks.FinBanksFile();
			aUpdate.Load(sBanksFile);
			Assert.True(aUpdate.LoadBundesbankFile(sBlzFile));
			aUpdate.SaveAs(sBanksFile);

			Galvira.FinBanks.FinBanksFile aBanksFile = new Galvira.FinBanks.FinBanksFile();
			aBanksFile.Load(sBanksFile);
			Galvira.FinBanks.BankInfoService aService = new Galvira.FinBanks.BankInfoService(aBanksFile);
			Assert.Equal("Testbank Berlin", aService.FindBankInfo("DE", "12345678").BankName);
			Assert.Equal("Beispielbank Hamburg", aService.FindBankInfo("DE", "20030000").BankName);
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
		public void ReplenishDisclosesTheNewEntriesOfItsAccounts()
		{
			string sFolder = Path.Combine(m_sDir, "spooler");
			Directory.CreateDirectory(Path.Combine(sFolder, "HOST1", "PARTNER1"));
			File.WriteAllText(Path.Combine(sFolder, "HOST1", "PARTNER1", "STA_20240304.sta"), MT940);
			OnlineContactSpoolerFolder aContact = new OnlineContactSpoolerFolder(m_aModel);
			aContact.ContactName = "Spooler";
			aContact.SpoolerFolderPath = sFolder;
			aContact.HostID = "HOST1";
			aContact.CustomerID = "PARTNER1";
			aContact.BankCode = "12345678";
			m_aModel.Contacts.AddContact(aContact);
			Acct aAcct = _AddAcct("12345678", "532013000", "Spooler");
			aAcct.SendRecvFlags = OnlineSendReceiveFlags.Statements;
			List<ModelDisclosure> vDisclosures = new List<ModelDisclosure>();
			OnlineBankingUnattended aBanking = new OnlineBankingUnattended(m_aModel);
			// without a Replenish account there is nothing to fetch
			Assert.Null(aBanking.SendReceiveReplenish(vDisclosures.Add));

			aAcct.Flags |= AcctFlags.IsReplenishAcct;
			aBanking.SendReceiveReplenish(vDisclosures.Add).AwaitScript();

			ModelDisclosure aDisclosure = Assert.Single(vDisclosures);
			AcctStmtEntry aEntry = (AcctStmtEntry)aAcct.Stmt[0];
			Assert.Equal(aEntry.OID, aDisclosure.OID);
			Assert.Equal(aAcct.Caption, aDisclosure.AcctName);
			Assert.Equal(aEntry.AmountDisplayString, aDisclosure.ValueString);
			Assert.Equal(ModelDisclosureActions.MarkAsRead, aDisclosure.Actions);
			Assert.False(aBanking.InProgress);
		}

		[Fact]
		public void JobWithoutBankingLicenceOnlyTellsWhy()
		{
			string sFolder = Path.Combine(m_sDir, "spooler");
			Directory.CreateDirectory(Path.Combine(sFolder, "HOST1", "PARTNER1"));
			OnlineContactSpoolerFolder aContact = new OnlineContactSpoolerFolder(m_aModel);
			aContact.ContactName = "Spooler";
			aContact.SpoolerFolderPath = sFolder;
			aContact.HostID = "HOST1";
			aContact.CustomerID = "PARTNER1";
			TestBanking aBanking = new TestBanking();
			ModelLicense.Singleton = new RefusingLicense();
			try
			{
				OnlineScript aScript = aBanking.SyncContact(aContact, false, null);
				aBanking.RunPending();

				Assert.Equal("No banking licence", aScript.CurrentDocketItem.Text);
				Assert.Null(m_aModel.Contacts.FindContact("Spooler"));
				Assert.False(aBanking.InProgress);

				// without any licence the job does not run either
				ModelLicense.Singleton = null;
				aScript = aBanking.SyncContact(aContact, false, null);
				aBanking.RunPending();
				Assert.Null(m_aModel.Contacts.FindContact("Spooler"));
			}
			finally
			{
				ModelLicense.Singleton = null;
			}
		}

		[Fact]
		public void EbicsContactSendsTheUserKeysAndPrintsTheIniLetter()
		{
			EbicsContact aEbicsContact = new EbicsContact(EbicsVersion.H004);
			EbicsSecurityMediumVoid aMedium = new EbicsSecurityMediumVoid(aEbicsContact);
			aMedium.Create(null, "keypass");
			aEbicsContact.AdoptSecurityMedium(aMedium);
			aMedium.Release();
			using (EbicsTestHost aHost = new EbicsTestHost(aEbicsContact))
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

		[Fact]
		public void EbicsContactFetchesTheHostKeysAndAStatement()
		{
			EbicsContact aEbicsContact = new EbicsContact(EbicsVersion.H004);
			EbicsSecurityMediumVoid aMedium = new EbicsSecurityMediumVoid(aEbicsContact);
			aMedium.Create(null, "");
			aEbicsContact.AdoptSecurityMedium(aMedium);
			aEbicsContact.UserKeysSent = true;
			using (EbicsTestHost aHost = new EbicsTestHost(aEbicsContact))
			{
				aHost.Statement = MT940;
				aEbicsContact.HostID = "HOST1";
				aEbicsContact.HostURL = aHost.Url;
				aEbicsContact.PartnerID = "PARTNER1";
				aEbicsContact.UserID = "USER1";
				aEbicsContact.Parameters["BankCode"] = "12345678";
				// keys made without a password need no PIN
				OnlineContactEbics aContact = m_aModel.Contacts.FactoryEBICS.NewContact(aEbicsContact);
				Assert.Equal(OnlineContactStatus.Pending, aContact.Status);
				Acct aAcct = _AddAcct("12345678", "532013000", aContact.ContactName);

				StatementScript aScript = new StatementScript(m_aModel);
				Assert.Equal(OnlineContactResult.Success, aScript.FetchStatement(aContact, aAcct));

				// synchronising fetched the host's keys; the statement was acknowledged
				Assert.Equal(new[] { "HPB", "HTD", "HTD", "STA", "Receipt" }, aHost.OrderTypes.ToArray());
				Assert.Equal(aHost.EncryptionKey.ExportParameters(false).Modulus, aEbicsContact.BankEncryptionKey.Modulus);
				Assert.Equal(OnlineContactStatus.Success, aContact.Status);
				Assert.Equal(-12.50m, ((AcctStmtEntry)aAcct.Stmt[0]).DecValue);
				Assert.Equal(987.50m, aAcct.StmtBalanceValue);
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
			RunAsSubScript(m_aDocket);
		}

		private TestDocket m_aDocket = new TestDocket();

		protected override void Run()
		{
		}

		public OnlineContactResult FetchStatement(OnlineContact aContact, Acct aAcct)
		{
			Assert.True(Connect(aContact), String.Join(" | ", m_aDocket.Lines));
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
	/// A licence without online banking, as the Play licence that refuses.
	/// </summary>
	internal sealed class RefusingLicense : ModelLicense
	{
		public override bool HasBanking
		{
			get { return false; }
		}

		public override void AppendNoBankingDocketMessages(OnlineScript aScript)
		{
			aScript.DocketAppend(OnlineDocketIcon.Info, "No banking licence");
		}
	}

	/// <summary>
	/// An EBICS host on 127.0.0.1 for one contact: keeps the order types asked for ("Receipt" for
	/// an acknowledgement) and the order data of INI and HIA (inflated); gives its own keys (HPB),
	/// no accounts (HTD) and Statement as STA, enciphered for the contact's E002 key.
	/// </summary>
	internal sealed class EbicsTestHost : IDisposable
	{
		public EbicsTestHost(EbicsContact aContact)
		{
			m_aContact = aContact;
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
		public RSA AuthenticationKey { get; } = RSA.Create(2048);
		public RSA EncryptionKey { get; } = RSA.Create(2048);
		public string Statement { get; set; }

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
				byte[] vbAnswer = Encoding.UTF8.GetBytes(_Answer(aRequest));
				aContext.Response.ContentType = "text/xml; charset=UTF-8";
				aContext.Response.OutputStream.Write(vbAnswer, 0, vbAnswer.Length);
				aContext.Response.Close();
			}
		}

		private string _Answer(XmlDocument aRequest)
		{
			string sOrderType = aRequest.SelectSingleNode("//*[local-name()='OrderType']")?.InnerText ?? "Receipt";
			OrderTypes.Add(sOrderType);
			switch (sOrderType)
			{
				case "INI":
				case "HIA":
					MemoryStream aOrderData = new MemoryStream();
					using (ZLibStream aZip = new ZLibStream(new MemoryStream(Convert.FromBase64String(
						aRequest.SelectSingleNode("//*[local-name()='OrderData']").InnerText)), CompressionMode.Decompress))
						aZip.CopyTo(aOrderData);
					XmlDocument aDoc = new XmlDocument();
					aDoc.Load(new MemoryStream(aOrderData.ToArray()));
					OrderData.Add(aDoc);
					return _Response("ebicsKeyManagementResponse", "", "000000", "");
				case "HPB":
					return _Response("ebicsKeyManagementResponse", "", "000000", _DataTransfer(
						"<HPBResponseOrderData xmlns=\"urn:org:ebics:H004\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">" +
						"<AuthenticationPubKeyInfo>" + _PubKeyValue(AuthenticationKey) + "<AuthenticationVersion>X002</AuthenticationVersion></AuthenticationPubKeyInfo>" +
						"<EncryptionPubKeyInfo>" + _PubKeyValue(EncryptionKey) + "<EncryptionVersion>E002</EncryptionVersion></EncryptionPubKeyInfo>" +
						"<HostID>HOST1</HostID></HPBResponseOrderData>"));
				case "STA":
					return _Response("ebicsResponse", "<TransactionID>0123456789ABCDEF0123456789ABCDEF</TransactionID><NumSegments>1</NumSegments>",
						"000000", _DataTransfer(Statement));
				case "Receipt":
					return _Response("ebicsResponse", "", "011000", "");
			}
			// no data, e.g. no accounts (HTD)
			return _Response("ebicsResponse", "", "000000", "", "090005");
		}

		private static string _Response(string sName, string sStatic, string sCode, string sBody, string sBodyCode = "000000")
		{
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><" + sName + " xmlns=\"urn:org:ebics:H004\" Version=\"H004\" Revision=\"1\">" +
				"<header authenticate=\"true\"><static>" + sStatic + "</static><mutable><ReturnCode>" + sCode + "</ReturnCode><ReportText>[EBICS]</ReportText></mutable></header>" +
				"<body>" + sBody + "<ReturnCode authenticate=\"true\">" + sBodyCode + "</ReturnCode></body></" + sName + ">";
		}

		private static string _PubKeyValue(RSA aKey)
		{
			RSAParameters aPublic = aKey.ExportParameters(false);
			return "<PubKeyValue><ds:RSAKeyValue><ds:Modulus>" + Convert.ToBase64String(aPublic.Modulus) + "</ds:Modulus><ds:Exponent>" +
				Convert.ToBase64String(aPublic.Exponent) + "</ds:Exponent></ds:RSAKeyValue></PubKeyValue>";
		}

		/// <summary>
		/// Order data as a host sends it: compressed, enciphered with a new AES key, the key
		/// enciphered for the user's E002 key.
		/// </summary>
		private string _DataTransfer(string sOrderData)
		{
			byte[] vbKey = RandomNumberGenerator.GetBytes(16);
			MemoryStream aCompressed = new MemoryStream();
			using (ZLibStream aZip = new ZLibStream(aCompressed, CompressionLevel.Optimal, true))
				aZip.Write(Encoding.UTF8.GetBytes(sOrderData));
			string sTransactionKey;
			using (RSA aUserKey = RSA.Create(m_aContact.GetUserPublicKey("E002")))
				sTransactionKey = Convert.ToBase64String(aUserKey.Encrypt(vbKey, RSAEncryptionPadding.Pkcs1));
			using (Aes aAes = Aes.Create())
			{
				aAes.Key = vbKey;
				return "<DataTransfer><DataEncryptionInfo authenticate=\"true\"><EncryptionPubKeyDigest Version=\"E002\">x</EncryptionPubKeyDigest>" +
					"<TransactionKey>" + sTransactionKey + "</TransactionKey></DataEncryptionInfo><OrderData>" +
					Convert.ToBase64String(aAes.EncryptCbc(aCompressed.ToArray(), new byte[16], PaddingMode.ANSIX923)) + "</OrderData></DataTransfer>";
			}
		}

		private EbicsContact m_aContact;
		private HttpListener m_aListener = new HttpListener();
	}
}
