using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.StandIn;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Json;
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
			_Book(aAcct, new DateTime(2024, 3, 1), -800m, "Landlord", "Home:Rent").UltimatePayeePayerName = "Property Ltd";
			_Book(aAcct, new DateTime(2024, 3, 5), -60m, "ARAL", null);

			aModel = _Reopen(aModel);

			Acct aLoaded = aModel.Accts.FindAcct("Giro");
			Assert.NotNull(aLoaded);
			Assert.Equal("DE89370400440532013000", aLoaded.IBAN);
			Assert.Equal(-860m, aLoaded.StmtBalanceValue);
			Assert.Equal(2, aLoaded.Stmt.Count);
			Assert.Equal("Home:Rent", aLoaded.Stmt[0].UserCategory);
			Assert.Equal("Property Ltd", aLoaded.Stmt[0].UltimatePayeePayerName);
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

		private static AcctStmtEntry _DirectDebit(Acct aAcct, DateTime tDate, decimal dAmount, string sMandateId)
		{
			AcctStmtEntry aEntry = _Book(aAcct, tDate, -dAmount, "Gym Ltd", null);
			aEntry.MandateId = sMandateId;
			aEntry.CreditorId = "DE98ZZZ09999999999";
			return aEntry;
		}

		[Fact]
		public void MandatesComeFromTheDirectDebitsAndKeepTheNameGiven()
		{
			Model aModel = _CreateModel();
			Acct aAcct = _AddAcct(aModel, "Giro");
			_DirectDebit(aAcct, new DateTime(2024, 1, 2), 30m, "M-1");
			_DirectDebit(aAcct, new DateTime(2024, 2, 2), 30m, "M-1");
			AcctStmtEntry aLast = _DirectDebit(aAcct, new DateTime(2024, 3, 2), 35m, "M-1");
			_Book(aAcct, new DateTime(2024, 3, 3), -10m, "Kiosk", null);

			Mandates vMandates = aModel.Mandates;
			vMandates.CollectStmtEntries();
			vMandates.TrimMandates();
			Mandate aMandate = (Mandate)vMandates.ObjectAt(0);
			Assert.Equal(1, vMandates.Count);
			Assert.Equal(3, aMandate.TotalCount);
			Assert.Equal(35m, aMandate.LastAmount);
			Assert.Equal(1, aMandate.MonthPeriod);
			Assert.Equal(31.67m, aMandate.MonthAverage);
			Assert.True(aMandate.IsEmphasized);
			aMandate.UserName = "Gym";
			vMandates.RemoveStmtEntries();

			aModel = _Reopen(aModel);
			vMandates = aModel.Mandates;
			vMandates.CollectStmtEntries();
			Assert.Equal("Gym", ((Mandate)vMandates.ObjectAt(0)).Caption);
			Assert.Equal(3, ((Mandate)vMandates.ObjectAt(0)).TotalCount);

			// Without its entries the mandate goes.
			Acct aLoaded = aModel.Accts.FindAcct("Giro");
			foreach (AcctStmtEntry aEntry in aLoaded.Stmt)
				if (aEntry.MandateId != null)
					aLoaded.Stmt.Remove(aEntry);
			vMandates.CollectStmtEntries();
			vMandates.TrimMandates();
			Assert.True(vMandates.IsEmpty);
		}

		[Fact]
		public void ReceivableOwesDunningChargeAndInterestFromTheFirstLevel()
		{
			Model aModel = _CreateModel();
			Invoice aInvoice = new Invoice(aModel, InvoiceType.Receivable);
			aInvoice.Name = "Customer";
			aInvoice.InvoiceNumber = "R-17";
			aInvoice.Amount = 1000m;
			aInvoice.InvoiceDate = new DateTime(2024, 1, 1);
			aInvoice.DueDate = new DateTime(2024, 1, 31);
			aInvoice.DunningDate = new DateTime(2024, 3, 1);
			aInvoice.DunningCharge = 5m;
			aInvoice.DunningInterestPercent = 9.12m;
			aInvoice.DunningLevelCode = InvoiceDunningLevelConverter.ToCode(InvoiceDunningLevel.Gentle);
			aModel.Invoices.Add(aInvoice);
			Assert.Equal(1000m, aInvoice.AmountOpen);

			// From 1 February (the day after the due date) to 1 March: 29 days at 9.12 %.
			aInvoice.DunningLevelCode = InvoiceDunningLevelConverter.ToCode(InvoiceDunningLevel.First);
			aInvoice.AmountPaid = 12.25m;

			aModel = _Reopen(aModel);
			Invoice aLoaded = aModel.Invoices.GetInvoices()[0];
			Assert.Equal(InvoiceDunningLevel.First, aLoaded.DunningLevel);
			Assert.Equal(InvoiceState.Open, aLoaded.InvoiceState);
			Assert.Equal(1000m, aLoaded.AmountOpen);
			Assert.Equal(7.25m, Invoice.ComputeInterestAmount(new DateTime(2024, 2, 1), new DateTime(2024, 3, 1), 1000m, 9.12m, 2));
		}

		[Fact]
		public void TotalsSelectionListsTheCategoriesAndRatesTheBudget()
		{
			Model aModel = _CreateModel();
			_ImportCategories(aModel, "Home\n\tRent\n\tPower\nSalary\n");
			Category aHome = aModel.Categories.FindCategory("Home");
			aHome.BudgetAmount = 1000m;
			aHome.BudgetTime = CategoryTotalsRange.Month;
			Acct aAcct = _AddAcct(aModel, "Giro");
			_Book(aAcct, new DateTime(2024, 3, 1), -800m, "Landlord", "Home:Rent");
			_Book(aAcct, new DateTime(2024, 3, 5), -100m, "Power Co", "Home:Power");
			_Book(aAcct, new DateTime(2024, 3, 15), 2000m, "Employer", "Salary");
			_Book(aAcct, new DateTime(2024, 4, 1), -800m, "Landlord", "Home:Rent");
			_Book(aAcct, new DateTime(2024, 4, 5), -300m, "Power Co", "Home:Power");

			CategoryTotals[] vMonths = {
				new CategoryTotals(aModel, "EUR", new DateTime(2024, 3, 1), new DateTime(2024, 4, 1)),
				new CategoryTotals(aModel, "EUR", new DateTime(2024, 4, 1), new DateTime(2024, 5, 1)) };
			foreach (AcctStmtEntry aEntry in aAcct.Stmt)
				foreach (CategoryTotals aMonth in vMonths)
					aMonth.AddPaymt(aEntry);
			CategoryTotalsSelection aSelection = new CategoryTotalsSelection(aModel, "EUR", vMonths,
				CategoryTotalsRange.MonthRange, new DateTime(2024, 3, 1), 2);

			Assert.Equal(2000m, aSelection.IncomeTotal);
			Assert.Equal(-2000m, aSelection.ExpenseTotal);
			Assert.Equal(2000m, aSelection.BudgetTotal);
			CategoryTotalsItem[] vHome = aSelection.GetExpenseListItems("Home");
			Assert.Equal(CategoryTotalsItemType.Up, vHome[0].ItemType);
			Assert.Equal("Power", vHome[1].Label);
			Assert.Equal(-400m, vHome[1].DecValue);
			Assert.Equal(0.2m, vHome[1].Percent);
			CategoryTotalsItem aBudget = aSelection.GetBudgetListItems(null)[0];
			Assert.Equal(aHome, aBudget.Category);
			Assert.Equal(2000m, aBudget.DecValue);
			Assert.Equal(CategoryTotalsBudgetRating.Caution, aBudget.BudgetRating);
		}

		[Fact]
		public void AlarmOnAPaymentStaysWithItsAccount()
		{
			Model aModel = _CreateModel();
			Acct aAcct = _AddAcct(aModel, "Giro");
			AcctPaymt aPaymt = new AcctPaymt(aAcct);
			aPaymt.PayeePayerName = "Landlord";
			aPaymt.Amount = 800m;
			aAcct.Paymts.Add(aPaymt);
			AcctAlarm aAlarm = new AcctAlarm(aPaymt);
			aAlarm.IsEnabled = true;
			aAlarm.AlarmDateTime = new DateTime(2030, 5, 1, 8, 0, 0);
			aAcct.Alarms.Add(aAlarm);

			aModel = _Reopen(aModel);
			Acct aLoaded = aModel.Accts.FindAcct("Giro");
			AcctAlarm aLoadedAlarm = aLoaded.Alarms.FindAlarm(aLoaded.Paymts[0]);
			Assert.NotNull(aLoadedAlarm);
			ModelDisclosure aDisclosure = ModelDisclosure.FromJson(JsonObject.Parse(aLoadedAlarm.GetDisclosure().ToJson().ToString()));
			Assert.Equal(aAlarm.OID, aDisclosure.OID);
			Assert.Equal(ModelDisclosureType.Alarm, aDisclosure.DisclosureType);
			Assert.Equal(new DateTime(2030, 5, 1, 8, 0, 0), aDisclosure.DateStamp);
			Assert.Equal("Landlord", aDisclosure.Title);
			Assert.Equal("Giro", aDisclosure.AcctName);
		}

		[Fact]
		public void InternationalTransferToABankGivenByItsAddressIsValid()
		{
			Model aModel = _CreateModel();
			Acct aAcct = _AddAcct(aModel, "Giro");
			aAcct.BankCode = "12030000";
			aAcct.AcctNo = "202051";
			AcctPaymt aPaymt = new AcctPaymt(aAcct);
			aPaymt.Class = PaymtClass.DTAZV;
			aPaymt.PayeePayerName = "John Smith";
			aPaymt.PayeePayerAcctNo = "31926819";
			aPaymt.PayeePayerCountryCode = "GB";
			aPaymt.PayeePayerBankName = "Midland Bank";
			aPaymt.PayeePayerBankAddress = "1 High Street" + Environment.NewLine + "London";
			aPaymt.Amount = 100m;
			aPaymt.CurrencyCode = "GBP";
			aPaymt.CostBearer = IntRemittCostBearer.SHA;

			Assert.Null(aPaymt.ValidateOrder(OutboxOrderType.IntRemitt));
		}

		[Fact]
		public void AccountKeepingEntriesAlwaysPurgesNone()
		{
			Model aModel = _CreateModel();
			Acct aAcct = _AddAcct(aModel, "Giro");
			aAcct.StoragePeriod = Int32.MaxValue;
			_Book(aAcct, new DateTime(2001, 1, 2), -10m, "Shop", null);

			Assert.False(aAcct.Stmt.Purge());
			Assert.Equal(1, aAcct.Stmt.Count);
		}

		[Fact]
		public void PostingAnOrderDeletesTheSentOrdersOlderThanTheStoragePeriod()
		{
			Model aModel = _CreateModel();
			Acct aAcct = _AddAcct(aModel, "Giro");
			aAcct.StoragePeriod = 30;
			OutboxOrder aOldOrder = new OutboxOrder(aModel);
			aOldOrder.OrderAcctOID = aAcct.OID;
			aModel.Outbox.PostOrder(aOldOrder);
			aOldOrder.SetState(OutboxOrderState.Succeeded);
			aOldOrder.SetEntryDateTime(DateTime.Now.AddDays(-60));

			OutboxOrder aNewOrder = new OutboxOrder(aModel);
			aNewOrder.OrderAcctOID = aAcct.OID;
			aModel.Outbox.PostOrder(aNewOrder);

			Assert.False(aModel.Outbox.Contains(aOldOrder));
			Assert.True(aModel.Outbox.Contains(aNewOrder));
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
