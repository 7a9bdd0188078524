using System;
using System.IO;
using System.Linq;
using Galvira.BankingViews;
using Galvira.FinModel;
using Galvira.Swift;
using Xunit;
using AcctStmtView = Galvira.BankingViews.AcctStmtView;

namespace Galvira.Tests.BankingViews
{
	/// <summary>
	/// The rules the screens' view models show: the home list's totals, the statement's filter and
	/// order, the category totals of a period.
	/// </summary>
	[Collection("Device")]
	public class BankingViewsTests : FinModel.WalletFileTests
	{
		private Model m_aModel;

		public BankingViewsTests()
		{
			m_aModel = new Model(m_aSubFile);
			ModelSession.Create(m_aModel);
		}

		public override void Dispose()
		{
			ModelSession.Singleton?.Dispose();
			base.Dispose();
		}

		private Acct _AddAcct(string sName, decimal dBalance)
		{
			Acct aAcct = new Acct(m_aModel, AcctTypes.Bank);
			aAcct.AcctName = sName;
			m_aModel.Accts.AddAcct(aAcct);
			aAcct.SetStmtBalance(dBalance, new SwiftDate(new DateTime(2024, 3, 31)));
			return aAcct;
		}

		private AcctStmtEntry _Book(Acct aAcct, DateTime tDate, decimal dAmount, string sPayee, string sCategory)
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
		public void HomeListsAllAccountsThenEachGroupWithItsAccountsAndTotals()
		{
			Acct aGiro = _AddAcct("Giro", 1000m);
			Acct aSavings = _AddAcct("Savings", 500m);
			Acct aCard = _AddAcct("Card", -200m);
			Acct aSafe = _AddAcct("Safe", 70m);
			aSafe.ExcludeFromTotals = true;
			AcctGroup aFamily = new AcctGroup(m_aModel);
			aFamily.Name = "Family";
			m_aModel.Groups.Add(aFamily);
			aSavings.GroupOID = aFamily.OID;
			aCard.GroupOID = aFamily.OID;

			HomeView aView = new HomeView(m_aModel);
			AcctChoice[] vChoices = aView.GetObjects();

			Assert.Equal(new AcctChoice[] { ModelSession.Singleton.AllAcctsChoice, aFamily, aSavings, aCard, aGiro, aSafe }, vChoices);
			Assert.Equal(1300m, vChoices[0].DecValue);
			Assert.Equal(300m, aFamily.DecValue);

			// A filter keeps the group and the "all accounts" rows and the matching accounts only.
			aView.FilterText = "Giro";
			Assert.Equal(new AcctChoice[] { ModelSession.Singleton.AllAcctsChoice, aFamily, aGiro }, aView.GetObjects());
			aView.Dispose();
		}

		[Fact]
		public void StatementListsNewestFirstAndOnlyWhatTheFilterPasses()
		{
			Acct aGiro = _AddAcct("Giro", 1140m);
			AcctStmtEntry aRent = _Book(aGiro, new DateTime(2024, 3, 1), -800m, "Landlord", null);
			AcctStmtEntry aFuel = _Book(aGiro, new DateTime(2024, 3, 5), -60m, "ARAL", null);
			AcctStmtEntry aSalary = _Book(aGiro, new DateTime(2024, 3, 15), 2000m, "Employer", null);
			ViewSettings.SortOrderDescending = true;

			AcctStmtView aView = new AcctStmtView(m_aModel);
			Assert.Equal(new[] { aSalary, aFuel, aRent }, aView.GetObjects());

			AcctStmtFilter aFilter = new AcctStmtFilter(m_aModel);
			aFilter.AmountFilter = AcctStmtFilterAmount.IncludeDebit;
			aView.Filter = aFilter;
			Assert.True(aView.FilterOn);
			Assert.Equal(new[] { aFuel, aRent }, aView.GetObjects());

			// Renaming the filter shows its changes at once.
			aFilter.Search = "ARAL";
			aFilter.FilterName = "ARAL debits";
			Assert.Equal(new[] { aFuel }, aView.GetObjects());

			aView.ClearFilter();
			Assert.False(aView.FilterOn);
			Assert.Equal(3, aView.Count);
			aView.Dispose();
		}

		[Fact]
		public void StatementSortsByTheColumnTheTableChose()
		{
			Acct aGiro = _AddAcct("Giro", 1140m);
			AcctStmtEntry aRent = _Book(aGiro, new DateTime(2024, 3, 1), -800m, "Landlord", null);
			AcctStmtEntry aSalary = _Book(aGiro, new DateTime(2024, 3, 15), 2000m, "Employer", null);
			AcctStmtEntry aFuel = _Book(aGiro, new DateTime(2024, 3, 5), -60m, "ARAL", null);
			AcctStmtView aView = new AcctStmtView(m_aModel);
			try
			{
				aView.SetSortOrder("EntryDate", TableSortOrder.Ascending);
				Assert.Equal(new[] { aRent, aFuel, aSalary }, aView.GetObjects());
				aView.SetSortOrder("EntryDate", TableSortOrder.Descending);
				Assert.Equal(new[] { aSalary, aFuel, aRent }, aView.GetObjects());
			}
			finally
			{
				aView.SetSortOrder(null, TableSortOrder.None);
				aView.Dispose();
			}
		}

		[Fact]
		public void StatementListShowsTheChartOrAChipPerFilterThenTheStatusAndADateRowBeforeEachNewDate()
		{
			Acct aGiro = _AddAcct("Giro", 1140m);
			AcctStmtEntry aRent = _Book(aGiro, new DateTime(2024, 3, 1), -800m, "Landlord", null);
			AcctStmtEntry aFuel = _Book(aGiro, new DateTime(2024, 3, 5), -60m, "ARAL", null);
			AcctStmtEntry aSalary = _Book(aGiro, new DateTime(2024, 3, 5), 2000m, "Employer", null);
			ViewSettings.SortOrderDescending = true;
			ViewSettings.BalanceChartEnabled = true;
			AcctStmtView aView = new AcctStmtView(m_aModel);
			var aAdapter = new Galvira.BotBanking.ListAdapters.ViewAcctStmtListAdapter(aView, null, null, 0, aView.ListFlags);

			// The balance chart, the status, 5 March with its two entries, 1 March with one.
			aAdapter.SetItems(aView.GetObjects());
			Assert.Equal(Galvira.BotBanking.ListAdapters.ViewAcctStmtListAdapter.PREFIX_BALANCECHART, aAdapter.GetPrefixTypeAt(0));
			Assert.Equal(new Paymt[] { null, null, null, aSalary, aFuel, null, aRent },
				Enumerable.Range(0, aAdapter.Count).Select(aAdapter.GetPaymtAt).ToArray());

			// A filtered list has no chart but a chip for the amount filter.
			aView.Filter.AmountFilter = AcctStmtFilterAmount.IncludeDebit;
			aView.Filter.FilterName = "Debits";
			aAdapter.SetItems(aView.GetObjects());
			Assert.Equal(Galvira.BotBanking.ListAdapters.ViewAcctStmtListAdapter.PREFIX_FILTERAMOUNT, aAdapter.GetPrefixTypeAt(0));
			Assert.Equal(new Paymt[] { null, null, null, aFuel, null, aRent },
				Enumerable.Range(0, aAdapter.Count).Select(aAdapter.GetPaymtAt).ToArray());
			aView.Dispose();
		}

		[Fact]
		public void CategoryTotalsSumEachCategoryOverThePeriodSelected()
		{
			m_aModel.Categories.AddCategory(new Category(m_aModel, "Home"));
			m_aModel.Categories.AddCategory(new Category(m_aModel, "Food"));
			m_aModel.Categories.AddCategory(new Category(m_aModel, "Salary"));
			Acct aGiro = _AddAcct("Giro", 0m);
			_Book(aGiro, new DateTime(2024, 2, 1), -800m, "Landlord", "Home");
			_Book(aGiro, new DateTime(2024, 2, 20), -40m, "Market", "Food");
			_Book(aGiro, new DateTime(2024, 3, 1), -810m, "Landlord", "Home");
			_Book(aGiro, new DateTime(2024, 3, 9), -25m, "Market", "Food");
			_Book(aGiro, new DateTime(2024, 3, 12), -35m, "Market", "Food");
			_Book(aGiro, new DateTime(2024, 3, 15), 2000m, "Employer", "Salary");

			CategoryTotalsView aView = new CategoryTotalsView(m_aModel);
			aView.Calculate();
			aView.SelectRange(CategoryTotalsRange.Month, new DateTime(2024, 3, 10));

			CategoryTotalsSelection aMarch = aView.CurrentSelection;
			Assert.Equal(new DateTime(2024, 3, 1), aMarch.StartDate);
			Assert.Equal(2000m, aMarch.IncomeTotal);
			Assert.Equal(-870m, aMarch.ExpenseTotal);
			Assert.Equal(-60m, _GetValue(aMarch.GetExpenseListItems(null), "Food"));
			Assert.Equal(-810m, _GetValue(aMarch.GetExpenseListItems(null), "Home"));
			Assert.True(aView.HasPrev);

			aView.SelectRange(CategoryTotalsRange.MonthRange, new DateTime(2024, 2, 1), 2);
			Assert.Equal(-100m, _GetValue(aView.CurrentSelection.GetExpenseListItems(null), "Food"));
			Assert.Equal(-1710m, aView.CurrentSelection.ExpenseTotal);
			aView.Dispose();
		}

		[Fact]
		public void IconSourcesReadTheirIconsFromTheImageArchives()
		{
			var aNotificationIcons = new Galvira.BotBanking.ListAdapters.NotificationIconSource(Android.App.Application.Context);
			Assert.NotNull(aNotificationIcons.GetIcon(ModelNotificationIconName.GetIconName(ModelNotificationSeverity.Warning)));
			Assert.Null(aNotificationIcons.GetIcon("NoSuchIcon"));

			// The security icons fall back to the default icon.
			var aSecurityIcons = new Galvira.BotBanking.ListAdapters.SecurityIconSource(Android.App.Application.Context);
			Assert.NotNull(aSecurityIcons.GetIcon(OnlineContactIcon.ChipTan));
			Assert.NotNull(aSecurityIcons.GetIcon("NoSuchIcon"));
		}

		private static decimal _GetValue(CategoryTotalsItem[] vItems, string sCategory)
		{
			foreach (CategoryTotalsItem aItem in vItems)
			{
				if (aItem.Category != null && aItem.Category.FullName == sCategory)
					return aItem.DecValue;
			}
			return 0m;
		}
	}
}
