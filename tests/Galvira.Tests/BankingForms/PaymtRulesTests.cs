using System;
using System.IO;
using Galvira.FinModel;
using Galvira.Swift;
using Xunit;

namespace Galvira.Tests.BankingForms
{
	// The model's rules that the payment forms rest on.
	[Collection("Device")]
	public class PaymtRulesTests : FinModel.WalletFileTests
	{
		private Model m_aModel;
		private Acct m_aAcct;

		public PaymtRulesTests()
		{
			m_aModel = new Model(m_aSubFile);
			m_aAcct = new Acct(m_aModel, AcctTypes.Bank);
			m_aAcct.AcctName = "Giro";
			m_aAcct.Currency = "EUR";
			m_aModel.Accts.AddAcct(m_aAcct);
		}

		public override void Dispose()
		{
			m_aModel.Close(false);
			base.Dispose();
		}

		private AcctStmtEntry _Book(DateTime tDate, decimal dAmount, string sPayee)
		{
			AcctStmtEntry aEntry = new AcctStmtEntry(m_aAcct, dAmount < 0);
			aEntry.Amount = Math.Abs(dAmount);
			aEntry.EntryDate = new SwiftDate(tDate);
			aEntry.PayeePayerName = sPayee;
			m_aAcct.Stmt.Add(aEntry);
			return aEntry;
		}

		[Fact]
		public void MonthlyDebitsOfOneAmountBecomeAnAutomaticStandingOrder()
		{
			for (int i = 0; i < 3; i++)
				_Book(new DateTime(2024, 1, 3).AddMonths(i), -49.90m, "Gym");
			_Book(new DateTime(2024, 1, 3), -20m, "Books");
			_Book(new DateTime(2024, 3, 20), -20m, "Books");
			_Book(new DateTime(2024, 4, 2), -20m, "Books");

			Ai.ProduceStandingOrders(m_aAcct);
			Assert.Equal(1, m_aAcct.Stos.Count);
			Assert.Equal("Gym", m_aAcct.Stos[0].PayeePayerName);
			Assert.Equal(AcctStoState._QuatetecFuzzy, m_aAcct.Stos[0].State);

			// made again, the automatic one is replaced rather than doubled
			Ai.ProduceStandingOrders(m_aAcct);
			Assert.Equal(1, m_aAcct.Stos.Count);
		}

		[Fact]
		public void DeletingPartOfASplitIsCaught()
		{
			AcctStmtEntry aEntry = _Book(new DateTime(2024, 3, 2), -100m, "Market");
			AcctStmtEntrySplitSlaves vSlaves = new AcctStmtEntrySplitSlaves(aEntry);
			AcctStmtEntrySplitSlave aPart = vSlaves.NewSplit();
			aPart.Amount = 70m;
			vSlaves.Add(aPart);
			vSlaves.Add(vSlaves.NewSplit());
			m_aAcct.Stmt.Split(vSlaves);

			ModelObjectList vSelection = new ModelObjectList();
			vSelection.Add(m_aAcct.Stmt[0]);
			Assert.True(AcctStmt.ContainsPartialSplits(vSelection, out AcctStmtEntrySplit nSplit));
			Assert.Equal(AcctStmtEntrySplit.SplitSlave, nSplit);
			vSelection.Add(m_aAcct.Stmt[1]);
			Assert.False(AcctStmt.ContainsPartialSplits(vSelection, out nSplit));
		}
	}
}
