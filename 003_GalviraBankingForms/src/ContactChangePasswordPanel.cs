/*
 * Shows a dialog that changes an online contact's password, prefilled with the contact's name and
 * user ID as read-only fields. The static ChangePassword opens it in edit mode, and the controls
 * built in OnFormCreate are read by the later hooks. OnFormAcceptable and OnFormValidate check
 * that the new and repeated entries agree before OnFormSubmit sends the change to the contact. On
 * success the contact's PIN is cleared and the form closes once the confirmation is dismissed.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
  public class ContactChangePasswordPanel : BankingPanelImpl
  {
    public static string Caption
    {
      get { return Txt.Get("ContactChangePasswordPanel_Caption"); }
    }

    FormTextComponent m_aContactNameTextBox;
    FormTextComponent m_aUserTextBox;
    FormPasswordComponent m_aOldPasswordTextBox;
    FormPasswordComponent m_aNewPasswordTextBox;
    FormPasswordComponent m_aRepeatTextBox;

    /// <summary>
    /// Does nothing when the contact is null or cannot change its password, so callers get no
    /// feedback in that case.
    /// </summary>
    public static void ChangePassword(IFormHost aFormHost, OnlineContact aContact)
    {
      if (aContact != null && aContact.CanChangePassword)
      {
        ContactChangePasswordPanel aDialog = new ContactChangePasswordPanel(aContact.Model);
        aFormHost.ShowForm(aDialog, aContact, FormMode.Edit);
      }
    }

    public ContactChangePasswordPanel(Model aModel) : base(aModel)
    {
      FormTitle = ContactChangePasswordPanel.Caption;
    }

    protected override void OnFormCreate()
    {
      AddHeader(ContactChangePasswordPanel.Caption);
      AddSmallText(Txt.Get("ContactChangePasswordPanel_Prompt"));

      m_aContactNameTextBox = AddTextComponent(Txt.Get("ContactChangePasswordPanel_ContactNameLabel"));
      m_aContactNameTextBox.Enabled = false;

      m_aUserTextBox = AddTextComponent(Txt.Get("ContactChangePasswordPanel_UserIDLabel"));
      m_aUserTextBox.Enabled = false;

      // The old password has no Mandatory flag or minimum length, unlike the two new-password
      // fields, which both require at least 6 characters.
      m_aOldPasswordTextBox = AddPasswordComponent(Txt.Get("ContactChangePasswordPanel_OldPasswordLabel"));
      m_aNewPasswordTextBox = AddPasswordComponent(Txt.Get("ContactChangePasswordPanel_NewPasswordLabel"));
      m_aNewPasswordTextBox.Mandatory = true;
      m_aNewPasswordTextBox.MinLength = 6;

      m_aRepeatTextBox = AddPasswordComponent(Txt.Get("ContactChangePasswordPanel_RepeatLabel"));
      m_aRepeatTextBox.Mandatory = true;
      m_aRepeatTextBox.MinLength = 6;
    }

    protected override void OnFormFillIn(object aObject)
    {
      OnlineContact aContact = (OnlineContact)aObject;

      m_aContactNameTextBox.Text = aContact.ContactName;
      m_aUserTextBox.Text = aContact.UserID;
    }

    protected override void OnFormSubmit(object aObject, bool fAddObject, Action fnCloseForm)
    {
      OnlineContact aContact = (OnlineContact)aObject;
      string sMessage = null;

      // Null texts are passed on as empty strings, so ChangePassword never receives null.
      string sOldPassword = m_aOldPasswordTextBox.Text ?? String.Empty;
      string sNewPassword = m_aNewPasswordTextBox.Text ?? String.Empty;
      bool fSuccess = aContact.ChangePassword(sOldPassword, sNewPassword, out sMessage);
      if (fSuccess)
      {
        // The PIN is cleared only after a successful change; on failure the contact is left as it
        // was.
        aContact.ClearPin();
        ShowInfo(aContact.ContactName, sMessage ?? Txt.Get("ContactChangePasswordPanel_SuccessChangePassword"), () =>
        {
          // The form closes only from the info callback, so it stays open until the user dismisses
          // the message, and stays open after a failure alert.
          if (fnCloseForm != null) fnCloseForm();
        });
      }
      else
      {
        ShowAlert(aContact.ContactName, sMessage ?? Txt.Get("ContactChangePasswordPanel_FailChangePassword"));
      }
    }

    protected override bool OnFormAcceptable()
    {
      // Compares lengths only, so "abcdef" and "abcdeg" count as acceptable here; OnFormValidate
      // compares the actual text.
      return m_aNewPasswordTextBox.TextLength == m_aRepeatTextBox.TextLength;
    }

    protected override string OnFormValidate(object aObject)
    {
      string sNewPassword = m_aNewPasswordTextBox.Text;
      string sRepeat = m_aRepeatTextBox.Text;
      if (sNewPassword != sRepeat)
      {
        // On a mismatch both fields are emptied and focus returns to the new password, so the user
        // types both again.
        m_aNewPasswordTextBox.Text = null;
        m_aRepeatTextBox.Text = null;
        m_aNewPasswordTextBox.Select();

        return Txt.Get("ContactChangePasswordPanel_PasswordMismatch");
      }

      // The extra strength check runs only for this OEM, and the rating's own message is returned
      // when the rating is None. A null return means the input passed.
      if (ModelOEM.OEMName == "POSTFINANCE")
      {
        string sDetails, sMessage;
        var rating = Galvira.Cloud.WalletManager.Singleton.GetPasswordRating(sNewPassword, out sDetails, out sMessage);
        if (rating == Galvira.Cloud.WalletPasswordRating.None) return sMessage;
      }

      return null;
    }
  }
}
