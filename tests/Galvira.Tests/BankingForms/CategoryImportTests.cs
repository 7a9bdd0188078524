using System;
using System.IO;
using System.Text;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.SubFileSystem;
using Xunit;

namespace Galvira.Tests.BankingForms
{
	// The category and import forms, shown by Payments over a screen of the app.
	[Collection("Device")]
	public class CategoryImportTests : IDisposable
	{
		private string m_sDir;
		private SubFile m_aSubFile;
		private Model m_aModel;
		private AndroidHost.Host m_aHost;
		private Payments m_aPayments;

		public CategoryImportTests()
		{
			m_sDir = Path.Combine(Path.GetTempPath(), "galvira-catimport-" + Guid.NewGuid().ToString("N"));
			m_aHost = new AndroidHost.Host(typeof(CategoryImportTests).Assembly, Path.Combine(m_sDir, "data"), Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(AppContext.BaseDirectory, "Assets"), typeof(Galvira.Resource));
			App.SetAppSingleton(new AppImpl(), typeof(App).Assembly);
			Assert.True(m_aHost.Start(typeof(FormHostActivity)));
			m_aSubFile = new SubFile();
			Assert.Equal(SubFileResult.SUCCESS, m_aSubFile.Create(Path.Combine(m_sDir, "Test.wallet"), 4096, "secret", 1000,
				Guid.NewGuid(), SubFileSecurityFlags.NONE, SubFileCipher.AES_CTR_HMAC));
			m_aModel = new Model(m_aSubFile);
			ModelSession.Create(m_aModel);
			m_aPayments = new PaymentsImpl(m_aModel, m_aHost.Activity);
		}

		public void Dispose()
		{
			ModelSession.Singleton.Dispose();
			m_aModel.Close(false);
			m_aSubFile.Close();
			Directory.Delete(m_sDir, true);
		}

		[Fact]
		public void CategoryEnteredInTheCategoryFormIsCreated()
		{
			// as the categories view adds one: a new category, shown for change
			m_aPayments.ShowCategory(new Category(m_aModel, "Kategorie"), FormMode.Change);
			m_aHost.Pump();
			_Run("type CategoryPanel_NameLabel Miete", "type CategoryPanel_ParentLabel Wohnen", "tap action_submit");

			Category aCategory = m_aModel.Categories.FindCategory("Wohnen:Miete");
			Assert.NotNull(aCategory);
			Assert.Equal("Miete", aCategory.Name);
			Assert.NotNull(m_aModel.Categories.FindCategory("Wohnen"));
		}

		[Fact]
		public void Mt940FileImportedThroughTheImportFormFillsTheStatement()
		{
			Acct aAcct = new Acct(m_aModel, AcctTypes.Bank);
			aAcct.AcctName = "Giro";
			aAcct.Currency = "EUR";
			m_aModel.Accts.AddAcct(aAcct);
			// the file picker lists the downloads folder
			string sFolder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path;
			Directory.CreateDirectory(sFolder);
			string sFile = Path.Combine(sFolder, "umsaetze.sta");
			File.WriteAllText(sFile,
				":20:STARTUMS\r\n:25:10020030/1234567890\r\n:28C:0\r\n:60F:C140101EUR1000,00\r\n" +
				":61:1401020102DR12,50NMSCNONREF\r\n:86:005?00LASTSCHRIFT?20Miete?32Vermieter GmbH\r\n" +
				":61:1401030103CR100,00NMSCNONREF\r\n:86:051?00GUTSCHRIFT?20Gehalt?32Arbeitgeber AG\r\n" +
				":62F:C140103EUR1087,50\r\n-\r\n", Encoding.ASCII);

			m_aPayments.ShowImport(aAcct);
			m_aHost.Pump();
			// the format's choices list MT940 first, the file picker the file in the downloads folder
			_Run("pick ImportPanel_FileFormatLabel 0", "pick ImportPanel_FilePickerLabel 0", "tap ImportPanel_ImportButton");

			Assert.Equal(2, aAcct.Stmt.Count);
			Assert.Contains(aAcct.Stmt.ToArray(), o => ((AcctStmtEntry)o).PayeePayerName == "Vermieter GmbH" && ((AcctStmtEntry)o).Amount == 12.50m);
		}

		[Fact]
		public void RenamedCategoryTakesItsSubcategoriesAndEntriesAlong()
		{
			Acct aAcct = new Acct(m_aModel, AcctTypes.Cash);
			aAcct.AcctName = "Kasse";
			m_aModel.Accts.AddAcct(aAcct);
			m_aModel.Categories.AutoAddCategory("Auto:Sprit");
			AcctStmtEntry aEntry = new AcctStmtEntry(aAcct, true);
			aEntry.Amount = 50m;
			aEntry.UserCategory = "Auto:Sprit";
			aAcct.Stmt.Add(aEntry);

			m_aPayments.ShowCategory(m_aModel.Categories.FindCategory("Auto"), FormMode.Change);
			m_aHost.Pump();
			_Run("type CategoryPanel_NameLabel Fahrzeug", "tap action_submit");

			Assert.Null(m_aModel.Categories.FindCategory("Auto:Sprit"));
			Assert.NotNull(m_aModel.Categories.FindCategory("Fahrzeug:Sprit"));
			Assert.Equal("Fahrzeug:Sprit", aEntry.UserCategory);
		}

		[Fact]
		public void FormatThatDoesNotReadTheSubjectRefusesWithItsReason()
		{
			string sFile = Path.Combine(m_sDir, "kategorien.sta");
			File.WriteAllText(sFile, ":20:STARTUMS\r\n-\r\n");
			ImportExport aFormat = new ImportExportMT940();
			Assert.Equal(ImportExportResult.BadFile, aFormat.Import(ImportExportSupports.Category, sFile, m_aModel, null));
			Assert.False(ImportExportResult.BadFile.IsSuccess);
			Assert.Contains(aFormat.FilterName, ImportExportResult.BadFile.GetImportResultText("kategorien.sta", aFormat.ErrorText));
		}

		// The user's commands on the screen on top.
		private void _Run(params string[] vsCommands)
		{
			foreach (string sCommand in vsCommands)
				m_aHost.Execute(sCommand);
		}
	}
}
