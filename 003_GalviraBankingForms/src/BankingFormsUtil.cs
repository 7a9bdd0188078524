using System;
using System.IO;
using Android.Util;
using Android.Content;
using Android.Net;
using Galvira.BotUtil;
using Android.App;
using Galvira.FinModel;
using Galvira.Forms;


namespace Galvira.BankingForms {

	//
	// Summary:
	// Misc BankingForms Utils
	// 
	public class BankingFormsUtil {

		//
		// Summary:
		// Launch a file viewer for the AcctFile.
		// 
		public static void ShowFile(Activity aActivity, AcctFile aFile) {
			try {
				// Create a temp file for sharing with the external app
				var sSuggestName = aFile.SuggestExportFileName();
				// The temp file is created under a "print" area; sTempPath is the local path
				// written below, and aTempFile is what is handed to the viewer.
				var aTempFile = Bot.PrepareProvideFile(aActivity, "print", sSuggestName, out string sTempPath);

				// Transform the AcctFile for external rendering
				using (var aTempStream = File.Create(sTempPath)) {
					// Import complete PDFs to be displayed by a PDF viewer in Android
					aFile.Files.ExportFile(aFile, aTempStream, true);
				}

				// Share the file for external viewing
				FormPrinter.ShowPDF(aActivity, aTempFile);

				// Mark the file as read
				aFile.ReadStatus = true;
			} catch (System.Exception aException) {
				// Every failure is logged and swallowed, so callers get no error and the user sees
				// no viewer.
				Log.Error("ShowFile", aException.Message);
			}
		}
	}
}
