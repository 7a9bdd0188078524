using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.StandIn;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.SubFileSystem;
using Galvira.Swift;
using Xunit;

namespace Galvira.Tests.FinModel
{
	[Collection("Device")]
	public class ModelTests : IDisposable
	{
		private const string PASSWORD = "secret";
		private string m_sDir;
		private string m_sWallet;
		private SubFile m_aSubFile;

		public ModelTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "galvira-model-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
			Device.Reset(Path.Combine(m_sDir, "data"));
			Device.RegisterResources(typeof(Galvira.Resource), Path.Combine(AppContext.BaseDirectory, "Resources"),
				Path.Combine(AppContext.BaseDirectory, "Assets"));
			App.CreateAppSingleton();
			InAppPurchases.StarterBankCode = null;
			m_sWallet = Path.Combine(m_sDir, "Test.wallet");
		}

		public void Dispose()
		{
			m_aSubFile?.Close();
			Directory.Delete(m_sDir, true);
		}

		private Model _CreateModel()
		{
			m_aSubFile = new SubFile();
			Assert.Equal(SubFileResult.SUCCESS, m_aSubFile.Create(m_sWallet, 4096, PASSWORD, 1000, Guid.NewGuid(),
				SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC));
			return new Model(m_aSubFile);
		}

		private Model _Reopen(Model aModel)
		{
			aModel.Close(false);
			m_aSubFile.Close();
			m_aSubFile = new SubFile();
			Assert.Equal(SubFileResult.SUCCESS, m_aSubFile.Select(m_sWallet));
			Assert.Equal(SubFileResult.SUCCESS, m_aSubFile.Open(PASSWORD));
			return new Model(m_aSubFile);
		}

		private static void _ImportCategories(Model aModel, string sText)
		{
			using (Stream aStream = new MemoryStream(Encoding.ASCII.GetBytes(sText)))
				new ImportExportTabCategories().ImportCategories(aStream, aModel.Categories);
		}

		private static Acct _AddAcct(Model aModel, string sName)
		{
			Acct aAcct = new Acct(aModel, AcctTypes.Bank);
			aAcct.AcctName = sName;
			aAcct.IBAN = "DE89370400440532013000";
			aModel.Accts.AddAcct(aAcct);
			return aAcct;
		}

		private static AcctStmtEntry _Book(Acct aAcct, DateTime tDate, decimal dAmount, string sPayee, string sCategory)
		{
			AcctStmtEntry aEntry = new AcctStmtEntry(aAcct, dAmount < 0);
			aEntry.Amount = Math.Abs(dAmount);
			aEntry.EntryDate = new SwiftDate(tDate);
			aEntry.ValueDate = new SwiftDate(tDate);
			aEntry.PayeePayerName = sPayee;
			aEntry.UserCategory = sCategory;
			aAcct.Stmt.Add(aEntry);
			return aEntry;
		}

		[Fact]
		public void WalletKeepsAccountsPayeesCategoriesAndEntries()
		{
			Model aModel = _CreateModel();
			_ImportCategories(aModel, "Car:Vehicle costs\n\tFuel::ARAL SHELL\nHome\n\tRent\n");
			Acct aAcct = _AddAcct(aModel, "Giro");
			Payee aPayee = new Payee(aModel);
			aPayee.Name = "Landlord";
			aPayee.IBAN = "DE02120300000000202051";
			aModel.Payees.Add(aPayee);
			_Book(aAcct, new DateTime(2024, 3, 1), -800m, "Landlord", "Home:Rent");
			_Book(aAcct, new DateTime(2024, 3, 5), -60m, "ARAL", null);

			aModel = _Reopen(aModel);

			Acct aLoaded = aModel.Accts.FindAcct("Giro");
			Assert.NotNull(aLoaded);
			Assert.Equal("DE89370400440532013000", aLoaded.IBAN);
			Assert.Equal(-860m, aLoaded.StmtBalanceValue);
			Assert.Equal(2, aLoaded.Stmt.Count);
			Assert.Equal("Home:Rent", aLoaded.Stmt[0].UserCategory);
			Assert.Equal("Car:Fuel", aLoaded.Stmt[1].AutoCategory);
			Assert.Equal("Landlord", aModel.Payees[0].Name);
			Assert.NotNull(aModel.Categories.FindCategory("Car:Fuel"));
			Assert.Equal("Vehicle costs", aModel.Categories.FindCategory("Car").Description);
		}

		[Fact]
		public void CategoryTotalsCountOnlyThePeriod()
		{
			Model aModel = _CreateModel();
			_ImportCategories(aModel, "Home\n\tRent\nSalary\n");
			Acct aAcct = _AddAcct(aModel, "Giro");
			_Book(aAcct, new DateTime(2024, 2, 28), -800m, "Landlord", "Home:Rent");
			_Book(aAcct, new DateTime(2024, 3, 1), -810m, "Landlord", "Home:Rent");
			_Book(aAcct, new DateTime(2024, 3, 15), 2000m, "Employer", "Salary");

			CategoryTotals aTotals = new CategoryTotals(aModel, CategoryTotalsRange.Month, new DateTime(2024, 3, 10), 0);
			aTotals.Calculate();

			Assert.Equal(new DateTime(2024, 3, 1), aTotals.StartDate);
			Assert.Equal(-810m, aTotals.GetExpenseValue("Home", true));
			Assert.Equal(0m, aTotals.GetExpenseValue("Home", false));
			Assert.Equal(2000m, aTotals.IncomeTotal);
			Assert.Equal(-810m, aTotals.ExpenseTotal);
		}

		[Fact]
		public void SplitBookingKeepsBalanceAndCountsEachPart()
		{
			Model aModel = _CreateModel();
			_ImportCategories(aModel, "Food\nHousehold\n");
			Acct aAcct = _AddAcct(aModel, "Giro");
			AcctStmtEntry aEntry = _Book(aAcct, new DateTime(2024, 3, 2), -100m, "Market", null);

			AcctStmtEntrySplitSlaves vSlaves = new AcctStmtEntrySplitSlaves(aEntry);
			AcctStmtEntrySplitSlave aFood = vSlaves.NewSplit();
			aFood.Amount = 70m;
			aFood.UserCategory = "Food";
			vSlaves.Add(aFood);
			AcctStmtEntrySplitSlave aHousehold = vSlaves.NewSplit();
			aHousehold.Amount = 30m;
			aHousehold.UserCategory = "Household";
			vSlaves.Add(aHousehold);
			aAcct.Stmt.Split(vSlaves);

			Assert.Equal(-100m, aAcct.StmtBalanceValue);
			Assert.Equal(2, aAcct.Stmt.Count);
			CategoryTotals aTotals = new CategoryTotals(aModel, CategoryTotalsRange.Month, new DateTime(2024, 3, 2), 0);
			aTotals.Calculate();
			Assert.Equal(-70m, aTotals.GetExpenseValue("Food", false));
			Assert.Equal(-30m, aTotals.GetExpenseValue("Household", false));
		}

		[Fact]
		public void StarterRefusesASecondBankCodeWhileUnpaid()
		{
			Model aModel = _CreateModel();
			Assert.False(InAppPurchases.HasMultiBank);

			TestScript aScript = new TestScript(aModel);
			Assert.True(aScript.TryConnect(new TestContact(aModel, "First", "10020030")));
			Assert.Equal("10020030", InAppPurchases.StarterBankCode);
			Assert.False(aScript.TryConnect(new TestContact(aModel, "Second", "50010517")));
			Assert.True(aScript.TryConnect(new TestContact(aModel, "Again", "10020030")));
		}
	}
}

namespace Galvira.Tests.FinModel
{
	/// <summary>
	/// A script that only connects contacts, with a docket that keeps what is appended.
	/// </summary>
	internal sealed class TestScript : OnlineScript
	{
		public TestScript(Model aModel) : base(aModel)
		{
			RunAsSubScript(new TestDocket());
		}

		protected override void Run()
		{
		}

		public bool TryConnect(OnlineContact aContact)
		{
			return Connect(aContact);
		}
	}

	internal sealed class TestDocket : IOnlineDocket
	{
		public List<string> Lines = new List<string>();
		public event EventHandler<OnlineDocketFinishedEventArgs> Finished { add { } remove { } }
		public OnlineDocketState State => OnlineDocketState.Running;
		public void Init(string sTitle) { }
		public bool CancelFlag => false;
		public void Abort() { }
		public void Cancel() { }
		public void Append(OnlineDocketIcon nIcon, string sText) { Lines.Add(nIcon + " " + sText); }
		public void Finish() { }
		public void TraceAppend(string sText) { }
		public void TraceAppendLine(string sText) { }
		public bool ConnectToInternet() => true;
		public void DisconnectFromInternet() { }
		public bool GetCredential(OnlineCredential aCredential) => false;
		public object SelectObject(string sHeading, string sPrompt, object[] vObjects) => null;
		public OnlineDocketIcon WorstIcon => OnlineDocketIcon.None;
	}

	/// <summary>
	/// A bank contact that connects without a server.
	/// </summary>
	internal sealed class TestContact : OnlineContact
	{
		public TestContact(Model aModel, string sName, string sBankCode) : base(aModel)
		{
			ContactName = sName;
			BankCode = sBankCode;
		}

		public override string ContactName { get; set; }
		public override string BankCode { get; set; }
		public override string UserID { get; set; }
		public override string CustomerID { get; set; }
		public override string Internet { get; set; }
		public override string TanProcedure { get; set; }
		public override OnlineContactProtocol Protocol => OnlineContactProtocol.FinTS;
		public override int Version { get; set; }
		public override OnlineContact ParentContact => null;
		public override OnlineContactSecurityMediaType SecurityMediaType => OnlineContactSecurityMediaType.None;
		public override string SecurityMediaID { get; set; }
		protected override string Pin { get; set; }
		protected override OnlineContactPinState PinState { get; set; }
		protected override bool OnConnect(IList<Acct> vAcctList) => true;
		protected override void OnDisconnect(bool fAbort) { }
		protected override void OnDelete() { }
	}
}
