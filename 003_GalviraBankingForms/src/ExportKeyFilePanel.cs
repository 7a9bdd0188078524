/*
 * Shows a form that asks for a password and a target file, then writes an online contact's key
 * file to that file. OnFormFillIn proposes a file name taken from the contact's name. OnFormSubmit
 * reads the password and passes _ExportToPath to the file-save component as the write step,
 * together with the close callback. The string that ExportKeyFile returns decides the outcome:
 * null is success, an empty string is a failure with no message, and any other text is shown to
 * the user.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;

using Galvira.BotUtil;

namespace Galvira.BankingForms
  {
	public sealed class ExportKeyFilePanel : BankingPanelImpl
	  {
		private FormPasswordComponent		m_aPasswordComp;
		private FormFileSaveComponent		m_aFileSaveComp;

		public ExportKeyFilePanel(Model aModel) : base(aModel)
		  {
		  }

		protected override void OnFormCreate()
		  {
			FormTitle = Txt.Get("ExportKeyFilePanel_FormTitle");

			AddSmallText(Txt.Get("ExportKeyFilePanel_InfoText"));
			m_aPasswordComp = AddPasswordComponent(Txt.Get("ExportKeyFilePanel_PasswordLabel"));
			m_aPasswordComp.Mandatory = true;
			m_aFileSaveComp = AddFileSaveComponent(Txt.Get("ExportKeyFilePanel_FileNameLabel"));
			m_aFileSaveComp.DefaultFileNameExtension = KeyFiles.DefaultKeyFileSuffix;
			m_aFileSaveComp.Mandatory = true;
		  }

		protected override void OnFormFillIn(object aObject)
		  {
			string									sFileNamePath;
			// GetFileNameWithoutExtension drops any directory part and the last extension, so a
			// contact named "Main.key" proposes "Main".
			sFileNamePath = System.IO.Path.GetFileNameWithoutExtension(((OnlineContact)aObject).ContactName);
			if (string.IsNullOrEmpty(sFileNamePath))
			  {
				// A null or empty contact name still yields a non-empty default.
				sFileNamePath = "exported";
				}
			m_aFileSaveComp.Text = sFileNamePath;
		  }

		protected override void OnFormSubmit(object aObject, bool fAddObject, Action fnCloseForm)
		  {
			FormReadOut(fAddObject);

			OnlineContact			aContact = (OnlineContact)aObject;
			// Read before SaveFile runs, so the lambda uses the password as it was entered at
			// submit time.
			string					sPassword = m_aPasswordComp.Text;

			m_aFileSaveComp.SaveFile(sFilePath =>
			  {
				return _ExportToPath(aContact, sPassword, sFilePath);
			  }, fnCloseForm);
		  }

		public override string FormSubmitButtonText
		  {
			get
			  {
				return Txt.Get("ExportKeyFilePanel_Button");
			  }
		  }

		/// <summary>
		/// Returns true only when ExportKeyFile yields null; this bool is what the lambda hands
		/// back to SaveFile.
		/// </summary>
		private bool _ExportToPath(OnlineContact aContact, string sPassword, string sFilePath)
		  {
			string				sExportError = aContact.ExportKeyFile(sFilePath, sPassword);

			if (sExportError == null)
				return true;

			if (sExportError == string.Empty)
				return false;

			ShowInfo(null, sExportError, null);

			return false;
		  }
	  }
  }
