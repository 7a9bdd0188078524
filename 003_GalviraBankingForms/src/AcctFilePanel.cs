/*
 * Edits one AcctFile in a form panel built from Galvira.Forms components. OnFormCreate builds the
 * components once, and OnFormFillIn copies the file into them, choosing each component's
 * visibility, enablement and mandatory flag from the file's status and type. OnFormReadOut writes
 * back only from components that are in an editable state, between BeginUpdate and EndUpdate. The
 * discard and request toolbar buttons act on FormObject and then rerun _UpdateStatus and
 * _UpdateTools. Those two helpers share the header, info text and toolbar fields with the fill-in
 * step.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
/// <summary>
/// Form panel for an account file.
/// </summary>

public sealed class AcctFilePanel: BankingPanelImpl
{
//______________________________________________________________________________

    private Acct[] m_vAccts;

    private AcctSelectorComponent m_aAcctSelectorComponent;
    /// <summary>
    /// Header and small info text whose labels _UpdateStatus rewrites to match the file's download
    /// status.
    /// </summary>
    private FormComponent m_aFileTypeHeaderComponent;
    private FormComponent m_aFileTypeInfoComponent;
    private FormTextComponent m_aFileTitleTextComponent;
    private FormDateComponent m_aFileDateComponent;
    private FormTextComponent m_aFileNameComponent;
    /// <summary>
    /// Statement number and year are parsed with Model.ParseInt on read-out, and a stored value of
    /// 0 is shown as an empty box on fill-in.
    /// </summary>
    private FormTextComponent m_aStmtNumberTextComponent;
    private FormTextComponent m_aStmtYearTextComponent;
    /// <summary>
    /// Shows the file's DocumentID; it is disabled at creation and OnFormReadOut never reads it, so
    /// it is display-only.
    /// </summary>
    private FormTextComponent m_aStmtIIdTextComponent;
    private FormTextComponent m_aFileInfoTextComponent;

    /// <summary>
    /// Toolbar buttons for the download workflow; _UpdateTools decides whether they are shown and
    /// whether they can be clicked.
    /// </summary>
    private FormToolbarComponent m_aDiscardTool;
    private FormToolbarComponent m_aRequestTool;

//______________________________________________________________________________

    internal AcctFilePanel(Model aModel, Acct[] vAccts):
        base(aModel)
    {
        // Kept as given. Null or an empty array makes the selector offer only the file's own
        // account, and null also keeps the selector disabled in OnFormFillIn.
        m_vAccts = vAccts;
    }

//______________________________________________________________________________

    protected override void OnFormCreate()
    {
        // The account list and selection are assigned later, in OnFormFillIn.
        m_aAcctSelectorComponent = AddAcctSelectorComponent(null);
        m_aAcctSelectorComponent.Mandatory = true;

        // Created with empty text because _UpdateStatus fills these labels each time the form is
        // filled or a tool is clicked.
        m_aFileTypeHeaderComponent = AddHeader(string.Empty);
        m_aFileTypeInfoComponent = AddSmallText(string.Empty);

        m_aFileTitleTextComponent = AddTextComponent(
            Txt.Get("AcctFilePanel_FileTitleLabel"), 
            FormTextInputMode.SentenceText);

        m_aFileDateComponent = AddDatePickerComponent
            (Txt.Get("AcctFilePanel_FileDateLabel"));

        m_aFileNameComponent = AddTextComponent
            (Txt.Get("AcctFilePanel_FileNameLabel"), FormTextInputMode.Text);

        m_aStmtNumberTextComponent = AddTextComponent
            (Txt.Get("AcctFilePanel_StmtNumberLabel"), FormTextInputMode.Number);
        // Length caps: up to five digits for the statement number and four for the year.
        m_aStmtNumberTextComponent.MaxLength = 5;

        m_aStmtYearTextComponent = AddTextComponent
            (Txt.Get("AcctFilePanel_StmtYearLabel"), FormTextInputMode.Number);
        m_aStmtYearTextComponent.MaxLength = 4;

        m_aStmtIIdTextComponent = AddTextComponent
            (Txt.Get("AcctFilePanel_StmtIdLabel"), FormTextInputMode.Text);
        m_aStmtIIdTextComponent.Enabled = false;

        m_aFileInfoTextComponent = AddMultilineTextComponent
            (Txt.Get("AcctFilePanel_FileInfoLabel"));
        m_aFileInfoTextComponent.MinMultipleLines = 10;
        m_aFileInfoTextComponent.MaxMultipleLines = 20;

        m_aDiscardTool = AddToolbarComponent(FormButtonKind.Discard);
        m_aDiscardTool.Caption = Txt.Get("AcctFilePanel_DiscardButton");
        // Both handlers act on FormObject, so they assume a file has already been filled in.
        m_aDiscardTool.Click += DiscardTool_Click;


        m_aRequestTool = AddToolbarComponent(FormButtonKind.Discard);
        m_aRequestTool.Caption = Txt.Get("AcctFilePanel_RequestButton");
        m_aRequestTool.Click += RequestTool_Click;
    }

//______________________________________________________________________________

    protected override void OnFormFillIn(object aObject)
    {
        var aFile = (AcctFile)aObject;

        FormTitle = aFile.Caption;

        // bNewFile (an upload) is the only case where the date and the additional info can be
        // edited. bDownload (Download or Error status) makes the statement number and year
        // mandatory.
        bool bTopLevel = (aFile.Parent == null);
        bool bNewFile = (aFile.FileType == AcctFileType.Upload);
        bool bDownload =
            (aFile.Status == AcctFileStatus.Download ||
            aFile.Status == AcctFileStatus.Error);

        // Account selection is enabled if we are dealing 
        // with a top-level file -- i.e. the caller says so.
        m_aAcctSelectorComponent.Accts =
            (m_vAccts != null && m_vAccts.Length != 0) ?
            m_vAccts : new[] { aFile.Acct };
        // The selection is always the file's own account. For example, with an empty but non-null
        // m_vAccts array, a top-level file gets an enabled selector whose only entry is its own
        // account.
        m_aAcctSelectorComponent.SelectedAcct = aFile.Acct;
        m_aAcctSelectorComponent.Enabled = bTopLevel && m_vAccts != null;

        // Statuses without a case in _UpdateStatus, such as Error, leave the header and info
        // labels unchanged.
        _UpdateStatus(aFile);

        // An unset title shows as an empty box with DefaultFileTitle as the hint, so reading out
        // an untouched box writes back null rather than the default text.
        m_aFileTitleTextComponent.Text =
            (aFile.HasFileTitle ? aFile.FileTitle : null);

        m_aFileTitleTextComponent.Hint = aFile.DefaultFileTitle;

        // Download and Error files hide the date. Any other status shows the file date, and the
        // date can be edited only for uploads.
        if (aFile.Status == AcctFileStatus.Download || 
            aFile.Status == AcctFileStatus.Error)
        {
            m_aFileDateComponent.Visible = false;
        }
        else
        {
            m_aFileDateComponent.Date = aFile.FileDate;
            m_aFileDateComponent.Enabled = bNewFile;
        }

        // The file name can be entered only while the file is New.
        if (aFile.Status == AcctFileStatus.New)
        {
            m_aFileNameComponent.Text = 
                aFile.HasFileName ? aFile.FileName : null;

            m_aFileNameComponent.Hint = aFile.DefaultFileName;
        }
        else
        {
            m_aFileNameComponent.Visible = false;
        }

        // The statement fields appear for statements and uploads. For example, a StmtNumber of 7
        // shows "7", and 0 shows an empty box.
        if (aFile.IsStatement || aFile.FileType == AcctFileType.Upload)
        {
            m_aStmtNumberTextComponent.Visible = true;
            m_aStmtNumberTextComponent.Text =
                (aFile.StmtNumber != 0 ? aFile.StmtNumber.ToString() : null);
            m_aStmtNumberTextComponent.Enabled = true;
            m_aStmtNumberTextComponent.Mandatory = bDownload;

            m_aStmtYearTextComponent.Visible = true;
            m_aStmtYearTextComponent.Text =
                (aFile.StmtYear != 0 ? aFile.StmtYear.ToString() : null);
            m_aStmtYearTextComponent.Enabled = true;
            m_aStmtYearTextComponent.Mandatory = bDownload;
        }
        else
        {
            m_aStmtNumberTextComponent.Visible = false;
            m_aStmtYearTextComponent.Visible = false;
        }

        string sDocumentID = aFile.DocumentID;

        m_aStmtIIdTextComponent.Text = sDocumentID;
        // The ID box is hidden when the file has no document ID.
        m_aStmtIIdTextComponent.Visible = !string.IsNullOrEmpty(sDocumentID);

        if (aFile.Status == AcctFileStatus.Download || 
            aFile.Status == AcctFileStatus.Error)
        {
            m_aFileInfoTextComponent.Visible = false;
        }
        else
        {
            m_aFileInfoTextComponent.Text = aFile.FileAdditionalInfo;
            m_aFileInfoTextComponent.Enabled = bNewFile;
        }

        // The file is marked as read as soon as it is shown, before any save.
        aFile.ReadStatus = true;

        _UpdateTools(aFile);

      // Initial focus goes to the title for New and Ready files, and to the statement number for
      // Download and Error files, where that number is mandatory.
      switch (aFile.Status)
      {
        default:
            break;

        case AcctFileStatus.New:
        case AcctFileStatus.Ready:
            base.SetDefaultComponent(m_aFileTitleTextComponent);
            break;

        case AcctFileStatus.Download:
        case AcctFileStatus.Error:
            base.SetDefaultComponent(m_aStmtNumberTextComponent);
            break;
      }
    }

//______________________________________________________________________________

    protected override void OnFormReadOut(object aObject)
    {
        var aFile = (AcctFile)aObject;

        aFile.BeginUpdate();

        // Each field is written only when its component is enabled, and also visible where it can
        // be hidden, so values the panel hid or locked keep what the model already holds.
        if (m_aAcctSelectorComponent.Enabled)
        {
            aFile.Acct = m_aAcctSelectorComponent.SelectedAcct;
        }

        if (m_aFileTitleTextComponent.Enabled)
        {
            aFile.FileTitle = m_aFileTitleTextComponent.Text;
        }

        if (m_aFileDateComponent.Visible && m_aFileDateComponent.Enabled)
        {
            aFile.FileDate = m_aFileDateComponent.Date;
        }

        if (m_aFileNameComponent.Visible && m_aFileNameComponent.Enabled)
        {
            aFile.FileName = m_aFileNameComponent.Text;
        }

        if (m_aStmtNumberTextComponent.Visible && 
            m_aStmtNumberTextComponent.Enabled)
        {
            aFile.StmtNumber = 
                Model.ParseInt(m_aStmtNumberTextComponent.Text);
        }

        if (m_aStmtYearTextComponent.Visible && 
            m_aStmtYearTextComponent.Enabled)
        {
            aFile.StmtYear = 
                Model.ParseInt(m_aStmtYearTextComponent.Text);
        }

        if (m_aFileInfoTextComponent.Visible &&
            m_aFileInfoTextComponent.Enabled)
        {
            aFile.FileAdditionalInfo = m_aFileInfoTextComponent.Text;
        }

        // Saving a file in Error status puts it back to Download.
        if (aFile.Status == AcctFileStatus.Error)
        {
            aFile.Status = AcctFileStatus.Download;
        }

        aFile.EndUpdate();
    }

//______________________________________________________________________________

    protected override void OnFormAddObject(object aObject)
    {
        var aFile = (AcctFile)aObject;

        // The file is added to its account's Files collection, so Acct must already be set, either
        // from the selector during read-out or on the object itself.
        aFile.Acct.Files.Add(aFile);
    }

//______________________________________________________________________________

    private void DiscardTool_Click(object sender, EventArgs e)
    {
        // The refresh runs inside the delegate handed to Payments.DiscardDownload, so the header
        // and toolbar update only when that call invokes it.
        var aFile = (AcctFile)FormObject;

        Payments.DiscardDownload(aFile, delegate
            {
                _UpdateStatus(aFile);
                _UpdateTools(aFile);
            }
        );
    }

//______________________________________________________________________________

    private void RequestTool_Click(object sender, EventArgs e)
    {
        var aFile = (AcctFile)FormObject;

        // The panel refreshes right after the request so it shows whatever status and tool flags
        // RequestDownload leaves behind.
        aFile.RequestDownload();

        _UpdateStatus(aFile);
        _UpdateTools(aFile);
    }

//______________________________________________________________________________

    private void _UpdateStatus(AcctFile aFile)
    {
        // Error, and any status without a case, falls to default and changes nothing.
        switch (aFile.Status)
        {
            default:
                break;

            case AcctFileStatus.New:
            case AcctFileStatus.Ready:
                m_aFileTypeHeaderComponent.Label = aFile.Caption;
                m_aFileTypeInfoComponent.Label = string.Empty;
                m_aFileTypeInfoComponent.Visible = false;
                break;

            case AcctFileStatus.Pending:
                m_aFileTypeHeaderComponent.Label =
                    Txt.Get("AcctFilePanel_DownloadPendingHeader");
                m_aFileTypeInfoComponent.Label =
                    Txt.Get("AcctFilePanel_DownloadPendingInfo");
                m_aFileTypeInfoComponent.Visible = true;
                break;

            case AcctFileStatus.Download:
                m_aFileTypeHeaderComponent.Label =
                    Txt.Get("AcctFilePanel_DownloadRequestHeader");
                m_aFileTypeInfoComponent.Label =
                    Txt.Get("AcctFilePanel_DownloadRequestInfo");
                m_aFileTypeInfoComponent.Visible = true;
                break;

            case AcctFileStatus.Discarded:
                m_aFileTypeHeaderComponent.Label =
                    Txt.Get("AcctFilePanel_DownloadDiscardedHeader");
                m_aFileTypeInfoComponent.Label =
                    Txt.Get("AcctFilePanel_DownloadDiscardedInfo");
                m_aFileTypeInfoComponent.Visible = true;
                break;
        }
    }

//______________________________________________________________________________

    private void _UpdateTools(AcctFile aFile)
    {
        // Ready hides both tools. Any other status shows both, each enabled from the file's flag;
        // for example, a file whose CanRequestDownload is false shows a greyed-out request button.
        if (aFile.Status == AcctFileStatus.Ready)
        {
            m_aDiscardTool.Visible = false;
            m_aRequestTool.Visible = false;
        }
        else
        {
            m_aDiscardTool.Visible = true;
            m_aDiscardTool.Enabled = aFile.CanDiscardDownload;

            m_aRequestTool.Visible = true;
            m_aRequestTool.Enabled = aFile.CanRequestDownload;
        }
    }
}

} // end of namespace Galvira.BankingForms
