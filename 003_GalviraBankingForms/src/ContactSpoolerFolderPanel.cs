/*
 * Edits a contact that exchanges orders through a spooler folder on disk. Besides the name field,
 * it collects the folder, host and partner IDs, a spooler user name, a bare password box and a
 * flag for running the spooler. Validation runs the base checks first and then requires an
 * existing folder, valid EBICS IDs and an existing host/partner subfolder. Read-out writes every
 * field before calling the base read-out, with the partner ID stored as the contact's CustomerID.
 */
using System;
using System.IO;

using Galvira.EBICS;
using Galvira.Forms;
using Galvira.FinBanks;
using Galvira.FinModel;

namespace Galvira.BankingForms
{

internal sealed class ContactSpoolerFolderPanel : ContactPanel
{
    //
    // Lifecycle
    //
    public ContactSpoolerFolderPanel(Model aModel, OnlineBanking aParentBanking) : base(aModel, aParentBanking)
    {
    }

    //
    // ContactPanel Overrides
    //
    protected override void OnFormCreate()
    {
        AddContactNameComponent();

        AddHeader(Txt.Get("ContactSpoolerFolderPanel_FolderHeader"));
        AddSmallText(Txt.Get("ContactSpoolerFolderPanel_FolderInfo"));

        m_aSpoolerFolderPicker = AddFolderPickerComponent(Txt.Get("ContactSpoolerFolderPanel_FolderLabel"));
        m_aSpoolerFolderPicker.Mandatory = true;

        //
        // Config
        //
        m_aHostIDTextBox = AddTextComponent(Txt.Get("ContactSpoolerFolderPanel_HostIDLabel"), FormTextInputMode.Alphanumeric);
        // Host and partner IDs are both capped at 35 characters in the input.
        m_aHostIDTextBox.MaxLength = 35;
        m_aHostIDTextBox.Mandatory = true;

        m_aPartnerIDTextBox = AddTextComponent(Txt.Get("ContactSpoolerFolderPanel_PartnerIDLabel"), FormTextInputMode.Alphanumeric);
        m_aPartnerIDTextBox.MaxLength = 35;
        m_aPartnerIDTextBox.Mandatory = true;
        
        AddHeader(Txt.Get("ContactSpoolerFolderPanel_SpoolerUserHeader"));
        AddSmallText(Txt.Get("ContactSpoolerFolderPanel_SpoolerUserInfo"));

        m_aSpoolerUserNameTextBox = AddTextComponent(Txt.Get("ContactSpoolerFolderPanel_SpoolerUserLabel"), FormTextInputMode.Normal);
        
        // Only the password box is added, with no header, info text or alpha-PIN checkbox, so
        // those base fields stay null.
        AddContactPasswordTextBox();
        
        AddDivider();
        AddSmallText(Txt.Get("ContactSpoolerFolderPanel_SpoolerExecuteInfo"));
        m_aSpoolerExecuteCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("ContactSpoolerFolderPanel_SpoolerExecuteCheckBox"));

        AddSyncTool();
    }

    //
    // ContactPanel Overrides
    //
    protected override void OnFormFillIn(object aObject)
    {
        base.OnFormFillIn(aObject);
        OnlineContactSpoolerFolder rContactSpoolerFolder = (OnlineContactSpoolerFolder)aObject;
        
        m_aSpoolerFolderPicker.FolderPath = rContactSpoolerFolder.SpoolerFolderPath;
        m_aHostIDTextBox.Text = rContactSpoolerFolder.HostID;
        // The partner ID field is backed by the contact's CustomerID property.
        m_aPartnerIDTextBox.Text = rContactSpoolerFolder.CustomerID;
        m_aSpoolerUserNameTextBox.Text = rContactSpoolerFolder.UserID;
        m_aSpoolerExecuteCheckBox.Checked = rContactSpoolerFolder.ExecuteSpooler;
    }

    protected override string OnFormValidate(object aObject)
    {
        string sError;

        sError = base.OnFormValidate(aObject);
        if (!String.IsNullOrEmpty(sError))
        {
            return sError;
        }

        // Validation and read-out take the picker's Text, while fill-in sets its FolderPath.
        string sSpoolerFolderPath = m_aSpoolerFolderPicker.Text;
        // Directory.Exists returns false for a null, empty or missing path, which gives the
        // folder-not-found message.
        if (!Directory.Exists(sSpoolerFolderPath))
        {
            return Txt.Get("ContactSpoolerFolderPanel_FolderNotFound");
        }

        string sHostID = m_aHostIDTextBox.Text;
        if (!EbicsUtil.IsValidHostID(sHostID))
        {
            return Txt.Get("ContactSpoolerFolderPanel_InvalidHostID");
        }
        
        string sPartnerID = m_aPartnerIDTextBox.Text;
        if (!EbicsUtil.IsValidID(sPartnerID))
        {
            return Txt.Get("ContactSpoolerFolderPanel_InvalidPartnerID");
        }
        
        // The order folder is the spooler folder with host ID and partner ID appended. For
        // example, folder Spool, host H1 and partner P1 give Spool/H1/P1. This check only runs
        // after both IDs are valid, and it reuses the folder-not-found message.
        string sOrderFolderPath = Path.Combine(sSpoolerFolderPath, sHostID, sPartnerID);
        if (!Directory.Exists(sOrderFolderPath))
        {
            return Txt.Get("ContactSpoolerFolderPanel_FolderNotFound");
        }

        return null;
    }
    
    protected override void OnFormReadOut(object aObject)
    {
        OnlineContactSpoolerFolder rContactSpoolerFolder = (OnlineContactSpoolerFolder)aObject;
        
        rContactSpoolerFolder.SpoolerFolderPath = m_aSpoolerFolderPicker.Text;
        rContactSpoolerFolder.HostID = m_aHostIDTextBox.Text;
        rContactSpoolerFolder.CustomerID = m_aPartnerIDTextBox.Text;
        rContactSpoolerFolder.UserID = m_aSpoolerUserNameTextBox.Text;
        rContactSpoolerFolder.ExecuteSpooler = m_aSpoolerExecuteCheckBox.Checked;

        // The base read-out runs last so its rename and change notification follow the spooler
        // field writes.
        base.OnFormReadOut(aObject);
    }

    //
    // Data
    //
    private FormFolderPickerComponent m_aSpoolerFolderPicker;
    private FormTextComponent m_aHostIDTextBox;
    private FormTextComponent m_aPartnerIDTextBox;
    private FormTextComponent m_aSpoolerUserNameTextBox;
    private FormCheckBoxComponent m_aSpoolerExecuteCheckBox;
}

} // namespace Galvira.BankingForms
