/*
 * Shows the text of an online trace and lets the user save it as a text file. The text is loaded
 * on fill-in and kept in m_sTrace. The save button asks for confirmation, naming the target file,
 * before _Save writes that stored text.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.Forms;
using Galvira.FinModel;
using System;
using System.IO;

namespace Galvira.Banking
{
	internal class TraceFragment : FormPanelImpl
	{
		OnlineTrace m_aTrace;
		string m_sTrace;
		TextView m_aTraceEditText;
		Button m_aSaveButton;

		public TraceFragment(OnlineTrace aTrace)
		{
			m_aTrace = aTrace;
		}

		protected override void OnFormCreate()
		{
			m_aTraceEditText = (TextView)FragmentView.FindViewById(Resource.Id.Panel_TraceEditText);
			m_aSaveButton = (Button)FragmentView.FindViewById(Resource.Id.Panel_SaveButton);
			m_aSaveButton.Click += SaveButton_Click;
		}

		protected override void OnFormFillIn(Object aObject)
		{
			m_sTrace = m_aTrace.Load();
			m_aTraceEditText.Text = m_sTrace;
		}

		void SaveButton_Click(object sender, EventArgs e)
		{
			BotDialogs.Confirm(Activity, _GetFileName(), Resource.String.Panel_saveTraceFile_msg,
				(senderDlg, eDlg) => _Save()
			);
		}

		private void _Save()
		{
			try
			{
				// Writes into the documents folder under a fixed name, replacing any earlier file.
				// Any exception is caught and nothing is shown.
				string sFilePath = System.IO.Path.Combine(App.Singleton.MyDocumentsPath, _GetFileName());
				StreamWriter vWriter = File.CreateText(sFilePath);
				vWriter.Write(m_sTrace);
				vWriter.Close();
			}
			catch { }
		}

		private string _GetFileName()
		{
			return App.Singleton.Manifest.AppBaseName + "Trace.txt";
		}
	}
}
