using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Galvira.FinModel;
using Galvira.FinModelClient;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Galvira.Tests.BankingViews
{
	// The totals report and the amount settings as a user works them through the host, and the telemetry opt-out.
	[Collection("Device")]
	public class TotalsReportTests : Start.AppTests
	{
		public TotalsReportTests()
		{
			CreateWallet("Secret-Pass-42");
			Run("menu ToolMenuItem_AddAcct", "tap NewAcctWizard_AcctTypeCash", "tap okButton");
		}

		public override void Dispose()
		{
			// the settings and the app's licence outlive the app in this process
			ViewSettings.AmountFlags = ModelAmountFlags.None;
			ModelLicense.Singleton = null;
			base.Dispose();
		}

		[Fact]
		public void TotalsReportHoldsTheFiguresOfTheTotalsScreen()
		{
			Run("menu ViewAcct", "tap fab", "type Name Shop", "type IBAN DE89370400440532013000", "tap 0,00_€",
				"tap calcbutton_4", "tap calcbutton_2", "tap Button1", "tap action_submit");
			Assert.Contains("42,00 € | Expense", Run("menu ViewTotals"));

			Run("menu Reportmenuitem");
			using PdfDocument aPdf = PdfReader.Open(Path.Combine(m_sDir, "device1", "files", "print", "print.pdf"), PdfDocumentOpenMode.Import);
			string sText = "";
			foreach (PdfPage aPage in aPdf.Pages)
				for (int i = 0; i < aPage.Contents.Elements.Count; i++)
					sText += Encoding.Latin1.GetString(aPage.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue);
			Assert.Contains("CategoryTotals_Expense", sText);
			Assert.Contains("-42,00", sText);
		}

		[Fact]
		public void CurrencyCodeSettingShowsTheCodeOnTheHomeList()
		{
			Run("menu ToolMenuItem_Settings", "tap List 10", "check SettingsAmountFormatPanel_UseCurrencyCodeCheckBox", "tap action_submit");
			Assert.Contains("Cash | Cash | 0\u00A0EUR", Run("menu ViewTotals", "menu ViewHome"));
		}

		[Fact]
		public void TelemetryIsNotSentWhenTheUserTurnedItOff()
		{
			TcpListener aListener = new TcpListener(IPAddress.Loopback, 0);
			aListener.Start();
			try
			{
				FimTelemetryServiceConfig.HostName = "127.0.0.1:" + ((IPEndPoint)aListener.LocalEndpoint).Port;
				LocalSettings.TelemetryDisabled = true;
				typeof(FimTelemetryService).GetMethod("_UnhandledException", BindingFlags.NonPublic | BindingFlags.Static)
					.Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new Exception("crash"), false) });
				Assert.False(aListener.Pending());
			}
			finally
			{
				FimTelemetryServiceConfig.HostName = null;
				aListener.Stop();
			}
		}
	}
}
