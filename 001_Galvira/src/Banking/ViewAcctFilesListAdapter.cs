/*
 * Feeds the account files list. Each row shows the file's caption, its long file date, and a bold
 * caption when the file is emphasized, in reverse of the collection order. All position lookups go
 * through _GetFileAt, which maps list positions to collection indices and returns null when out of
 * range. Tapping a row marks the file read and, after confirmation, exports it to the documents
 * folder and opens it in an installed viewer. Deleting collects the selected files and hands them
 * to the main activity.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.IO;
using Android.Net;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Util;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	/// <summary>
	/// Adapter for filling the 'Acct files' list box.
	/// </summary>
	internal class ViewAcctFilesListAdapter : BaseAdapter, IViewAcctListController
	{
		MainActivity m_aMainActivity;
		AcctFiles m_vFiles;

		public ViewAcctFilesListAdapter(ViewBase aViewBase, AcctFiles vFiles)
		{
			m_aMainActivity = aViewBase.MainActivity;
			m_vFiles = vFiles;
		}

		public override int Count
		{
			get { return m_vFiles.Count; }
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			return null;	// Not supported
		}

		public override long GetItemId(int nPosition)
		{
			AcctFile aFile = _GetFileAt(nPosition);
			// Ids come from the file's OID, with -1 for an out-of-range position. HasStableIds
			// reports true for these ids.
			return (aFile != null ? aFile.OID : -1);
		}

		public override bool HasStableIds
		{
			get { return true; }
		}
		
		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			// Inflates a new row only when the list offers no recycled view. Both texts are always
			// rewritten.
			if(aConvertView == null)
				aConvertView = m_aMainActivity.LayoutInflater.Inflate(Resource.Layout.AcctStmtList_item_layout, aParentView, false);

			TextView vCaptionView = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text1);
			TextView vSubCaptionView = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text2);
			
			AcctFile aAcctFile = _GetFileAt(nPosition);
			if(aAcctFile != null)
			{
				vCaptionView.Text = aAcctFile.Caption;
				vSubCaptionView.Text = aAcctFile.FileDate.ToLongDateString();
				vCaptionView.SetTypeface(Typeface.Default, (aAcctFile.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal));
			}
			else
			{
				vCaptionView.Text = null;
				vSubCaptionView.Text = null;
			}


			return aConvertView;
		}

		public ModelObject GetObjectAt(int nPosition)
		{
			return _GetFileAt(nPosition);
		}

		public void PlusItemClick(Acct aAcct)
		{
			// no-op: 'plus' not supported
		}

		public void ListItemClick(int nPosition)
		{
			AcctFile aItem = _GetFileAt(nPosition);
			if(aItem != null)
			{
				// The read flag is set before the dialog, so it stays set even when the user
				// declines the export.
				aItem.BeginUpdate();
				aItem.ReadStatus = true;
				aItem.EndUpdate();

				BotDialogs.Confirm(m_aMainActivity, aItem.SuggestExportFileName(), Resource.String.AcctFiles_doExport_msg,
					(senderDlg, eClick) => _ExportAndShowFile(aItem)
				);
			}
		}

		public void OpenContextMenu(IContextMenu aMenu, int nPosition)
		{
			// No-op: there is no context menu for 'acct files'.
		}

		public bool ContextItemSelected(IMenuItem aMenuItem, int nPosition)
		{
			return false;
		}

		public decimal ContextTotalValue(System.Collections.Generic.List<int> vnPositions)
		{
			return -1;
		}

		public void DeleteItems(ModelCollection vModelCollection, System.Collections.Generic.List<int> vnPositions)
		{
			// Out-of-range positions are skipped, and nothing is deleted when no files remain.
			ModelObjectList vFilesToDelete = new ModelObjectList(vnPositions.Count);

			for(int i = 0; i < vnPositions.Count; i++)
			{
				AcctFile aFile = _GetFileAt(vnPositions[i]);
				if(aFile != null)
					vFilesToDelete.Add(aFile);
			}

			if(vFilesToDelete.Count > 0)
				m_aMainActivity.DeleteObjects(m_aMainActivity, vModelCollection, vFilesToDelete, Resource.String.AcctFiles_deleteOne);
		}

		private AcctFile _GetFileAt(int nPosition)
		{
			int nCount = m_vFiles.Count;
			// For example, with 5 files, position 0 maps to index 4 and position 4 to index 0.
			if(nPosition < 0 || nPosition >= nCount)
				return null;

			// Reverse the list (= put newest files at the top of the list.)
			return m_vFiles[nCount - nPosition - 1];
		}

		/// <summary>
		/// Exports a given file to the documents directory and shows the .txt or .pdf file
		/// in a viewer.
		/// </summary>
		private void _ExportAndShowFile(AcctFile aFile)
		{
			const bool fExportMetaData = true;

			try
			{
				// Get target file path

				string sFileName = aFile.SuggestExportFileName();
				string sDocPath = App.Singleton.MyDocumentsPath;
				string sFilePath = System.IO.Path.Combine(sDocPath, sFileName);

				// Export acctstmt file to file path above

				using(FileStream vStream = System.IO.File.Create(sFilePath))
				{
					// File.Create replaces any existing file with the suggested name.
					m_vFiles.ExportFile(aFile, vStream, fExportMetaData);
					vStream.Close();
				}

				// By creating a file:// URL and invoking it, an installed
				// viewer shows us the exported document.

				Java.IO.File res = new Java.IO.File(sFilePath);
				Android.Net.Uri vUri = Android.Net.Uri.FromFile(res);
				res.Dispose();
				res = null;

				Intent intent = new Intent(Intent.ActionView);
				// PDF statements are opened as application/pdf; every other file type is opened as
				// plain text.
				intent.SetDataAndType(vUri, (aFile.FileType == AcctFileType.StmtPDF ? "application/pdf" : "text/plain"));
				intent.SetFlags(ActivityFlags.ClearTop);
				m_aMainActivity.StartActivity(intent);
			}
			catch(ActivityNotFoundException)
			{
				// A missing viewer shows an error message. Any other failure, including a failed
				// export, is only logged.
				MsgBox.ShowError(Resource.String.AcctFiles_noViewerError);
			}
			catch(System.Exception eEx)
			{
				Android.Util.Log.Error("ViewFiles", eEx.Message);
			}
		}
	}
}
