using System;
using System.IO;
using Android.StandIn;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.SubFileSystem;
using Galvira.Swift;
using Xunit;

namespace Galvira.Tests.BankingForms
{
	// The model's rules that the payment forms rest on.
	[Collection("Device")]
	public class PaymtRulesTests : IDisposable
	{
		private string m_sDir;
		private SubFile m_aSubFile;
		private Model m_aModel;
		private Acct m_aAcct;

		public PaymtRulesTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "galvira-paymtrules-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sDir);
			Device.Reset(Path.Combine(m_sDir, "data"));
			Device.RegisterResources(typeof(Galvira.Resource), Path.Combine(AppContext.BaseDirectory, "Resources"),
				Path.Combine(AppContext.BaseDirectory, "Assets"));
			App.CreateAppSingleton();
			m_aSubFile = new SubFile();
			Assert.Equal(SubFileResult.SUCCESS, m_aSubFile.Create(Path.Combine(m_sDir, "Test.wallet"), 4096, "secret", 1000,
				Guid.NewGuid(), SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC));
			m_aModel = new Model(m_aSubFile);
			m_aAcct = new Acct(m_aModel, AcctTypes.Bank);
			m_aAcct.AcctName = "Giro";
			m_aAcct.Currency = "EUR";
			m_aModel.Accts.AddAcct(m_aAcct);
		}

		public void Dispose()
		{
			m_aModel.Close(false);
			m_aSubFile.Close();
			Directory.Delete(m_sDir, true);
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
