using System;
using Android.App;
using Android.Content;
using Galvira.BotUtil;
using Galvira.Printing;
using Galvira.Util;

namespace Galvira.Forms
{
	/// <summary>
	/// Prints reports: the report is written as a PDF file in the app's "print" folder, which the
	/// user's PDF viewer shows (and prints).
	/// </summary>
	public static class FormPrinter
	{
		public static void PrintReport(Activity aActivity, ReportDocument aReport, ReportPageFormat aPageFormat)
		{
			Android.Net.Uri aUri = Bot.PrepareProvideFile(aActivity, "print", "print.pdf", out string sFilePath);
			if (!aReport.WritePDF(aPageFormat, sFilePath))
			{
				BotDialogs.Alert(aActivity, Txt.Get("FormPrinter_WritePdfFailed"));
				return;
			}
			ShowPDF(aActivity, aUri);
		}

		/// <summary>
		/// Opens a PDF file shared by the app's file provider in the user's viewer.
		/// </summary>
		public static void ShowPDF(Activity aActivity, Android.Net.Uri aUri)
		{
			Intent aIntent = new Intent(Intent.ActionView);
			aIntent.SetDataAndType(aUri, "application/pdf");
			aIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
			try
			{
				aActivity.StartActivity(aIntent);
			}
			catch (ActivityNotFoundException)
			{
				BotDialogs.Alert(aActivity, Txt.Get("FormPrinter_NoPdfViewer"));
			}
		}
	}
}
