/*
 * Shows a form that exports an online contact's key file to a path the user picks, protected by a
 * new file password. ExternalizeKeyFile opens it only for a non-null contact whose
 * CanExternalizeKeyFile is true. OnFormFillIn proposes a file name. OnFormAcceptable and
 * OnFormValidate require the new password and its repeat to match. OnFormSubmit then hands the
 * export to the file-save component, which calls _ExportToPath with the chosen path. Typing the
 * contact password copies it into both new-password boxes.
 */
using System;
using System.IO;

using Galvira.EBICS;
using Galvira.Cloud;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	public sealed class ContactExternalizeKeyFilePanel : BankingPanelImpl
	{
		private FormPasswordComponent m_aContactPasswordTextBox;
		private FormPasswordComponent m_aNewFilePasswordTextBox;
		private FormPasswordComponent m_aRepeatTextBox;
		private FormFileSaveComponent m_aFileSaveComp;

		public static string Caption
		{
			get
			{
				return Txt.Get("ContactExternalizeKeyFilePanel_Caption");
			}
		}

		public static void ExternalizeKeyFile(IFormHost aFormHost, OnlineContact aContact)
		{
			// Null contacts and contacts that cannot externalize are ignored without any message.
			if (aContact != null && aContact.CanExternalizeKeyFile)
			{
				ContactExternalizeKeyFilePanel lPanel;

				lPanel = new ContactExternalizeKeyFilePanel(aContact.Model);

				aFormHost.ShowForm(lPanel, aContact, FormMode.View);
			}
		}

		public ContactExternalizeKeyFilePanel(Model aModel) : base(aModel)
		{
			this.FormTitle = ContactExternalizeKeyFilePanel.Caption;
		}

		protected override void OnFormCreate()
		{
			this.AddHeader(Txt.Get("ContactExternalizeKeyFilePanel_ExportHeading"));
			this.AddSmallText(Txt.Get("ContactExternalizeKeyFilePanel_ExportInfo"));
			m_aContactPasswordTextBox = this.AddPasswordComponent(Txt.Get("ContactExternalizeKeyFilePanel_PasswordLabel"));
			m_aContactPasswordTextBox.Mandatory = true;
			m_aContactPasswordTextBox.TextChanged += new EventHandler(this.ContactPasswordTextBox_TextChanged);

			this.AddSmallText(Txt.Get("ContactExternalizeKeyFilePanel_KeyFilePasswordText"));
			m_aNewFilePasswordTextBox = this.AddPasswordComponent(Txt.Get("ContactExternalizeKeyFilePanel_NewPasswordLabel"));
			m_aNewFilePasswordTextBox.Mandatory = true;
			// Both new-password boxes need at least 6 characters; the repeat box must match
			// exactly, checked in OnFormValidate.
			m_aNewFilePasswordTextBox.MinLength = 6;

			m_aRepeatTextBox = this.AddPasswordComponent(Txt.Get("ContactExternalizeKeyFilePanel_RepeatLabel"));
			m_aRepeatTextBox.Mandatory = true;
			m_aRepeatTextBox.MinLength = 6;

			m_aFileSaveComp = this.AddFileSaveComponent(Txt.Get("ContactExternalizeKeyFilePanel_FileNameLabel"));
			m_aFileSaveComp.DefaultFileNameExtension = KeyFiles.DefaultKeyFileSuffix;
			m_aFileSaveComp.Mandatory = true;
		}

		protected override void OnFormFillIn(Object aObject)
		{
			OnlineContact lContact;
			String lDefaultFileName;

			lContact = (OnlineContact)aObject;

			// Proposes the contact name without extension, for example "Main.key" gives "Main"; an
			// empty result falls back to the user ID.
			lDefaultFileName = Path.GetFileNameWithoutExtension(lContact.ContactName);

			if (String.IsNullOrEmpty(lDefaultFileName))
			{
				lDefaultFileName = lContact.UserID;
			}

			m_aFileSaveComp.Text = lDefaultFileName;
		}

		protected override bool OnFormAcceptable()
		{
			Int32 lNewFilePasswordLength;
			Int32 lRepeatLength;
			Boolean lLengthMatch;

			lNewFilePasswordLength = m_aNewFilePasswordTextBox.TextLength;
			lRepeatLength = m_aRepeatTextBox.TextLength;
			// A cheap gate on lengths only: 6 against 7 characters blocks submission, while
			// equal-length but different texts are caught in OnFormValidate.
			lLengthMatch = (lNewFilePasswordLength == lRepeatLength);

			return (lLengthMatch && base.OnFormAcceptable());
		}

		protected override String OnFormValidate(Object aObject)
		{
			String lNewFilePassword;
			String lRepeat;
			String lMessage;

			lNewFilePassword = m_aNewFilePasswordTextBox.Text ?? String.Empty;
			lRepeat = m_aRepeatTextBox.Text ?? String.Empty;

			if (lNewFilePassword != lRepeat)
			{
				// On mismatch both boxes are emptied and focus returns to the first so the user
				// retypes both.
				m_aNewFilePasswordTextBox.Text = null;
				m_aRepeatTextBox.Text = null;
				m_aNewFilePasswordTextBox.Select();

				return Txt.Get("ContactExternalizeKeyFilePanel_PasswordMismatch");
			}

			// For one specific OEM build the new password is also rated, and a Low rating returns
			// the wallet manager's message.
			if (ModelOEM.OEMName == "OBDEVAN")
			{
				WalletPasswordRating lRating;
				String lRecommendations;

				lRating = WalletManager.Singleton.GetPasswordRating(lNewFilePassword, out lRecommendations, out lMessage);

				if (lRating == WalletPasswordRating.Low)
				{
					return lMessage;
				}
			}

			return base.OnFormValidate(aObject);
		}

		protected override void OnFormSubmit(Object aObject, Boolean fAddObject, Action fnCloseForm)
		{
			OnlineContact lContact;
			String lPassword;
			String lNewFilePassword;

			// Reads the form out before the password texts are captured for the export callback.
			this.FormReadOut(fAddObject);

			lContact = (OnlineContact)aObject;
			lPassword = m_aContactPasswordTextBox.Text ?? String.Empty;
			lNewFilePassword = m_aNewFilePasswordTextBox.Text ?? String.Empty;

			m_aFileSaveComp.SaveFile((String sFilePath) =>
				{
					// The export never adopts the written key file.
					Boolean lAdoptKeyFile = false;
					Boolean lResult;

					lResult = _ExportToPath(lContact, lPassword, sFilePath, lNewFilePassword, lAdoptKeyFile);

					return lResult;
				}, fnCloseForm);
		}

		public override String FormSubmitButtonText
		{
			get
			{
				return Txt.Get("ContactExternalizeKeyFilePanel_ExportButton");
			}
		}

		private void ContactPasswordTextBox_TextChanged(object sender, EventArgs e)
		{
			// Defaults both new-password boxes to the contact password; the user can overwrite
			// them afterwards.
			m_aRepeatTextBox.Text = m_aNewFilePasswordTextBox.Text = m_aContactPasswordTextBox.Text;
		}

		private Boolean _ExportToPath(OnlineContact aContact, String sPassword, String sFilePath, String sFilePassword, Boolean fAdoptKeyFile)
		{
			String lMessage;

			// ExternalizeKeyFile's result is read three ways: null means success, empty means a
			// silent failure, and any other text is shown to the user as the failure reason.
			lMessage = aContact.ExternalizeKeyFile(sFilePath, sPassword, sFilePassword, fAdoptKeyFile);

			if (lMessage == null)
			{
				return true;
			}
			else if (String.IsNullOrEmpty(lMessage))
			{
				return false;
			}
			else
			{
				ShowInfo(null, lMessage, null);

				return false;
			}
		}

	}
}
