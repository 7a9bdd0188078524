/*
 * Shows an account's files as a tab page and adds a request-file menu item to the account view.
 * The constructor wires the files model view's Changed event and its send/receive command to
 * ViewAcct.RefreshTabPageContext, then fills the adapter. SetupTabPage must run before RefreshTab,
 * which shows the menu item only while the tab is selected and some account supports file
 * requests. Adding picks a local file through a picker dialog and turns it into a new file object.
 * Dispose removes the menu item from the account view and detaches both handlers.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;

using Galvira.FinModel;
using Galvira.BankingForms;
using Galvira.BotBanking.Data;
using Galvira.Forms;
using Galvira.BotUtil;

namespace Galvira.Banking {
  internal class ViewAcctTabFiles: ViewAcctTabBase {
    #region Fields

    /// <summary>
    /// Passed as the item id in SetupTabPage, so MenuItemClick can recognise clicks on the
    /// request-file item.
    /// </summary>
    private const int RequestFileMenuItemId = 14;

    private AcctFilesView m_aModelView;
    private ICommand m_aSendReceiveCommand;
    private ViewAcctFilesListAdapter m_aAdapter;
    private IMenuItem m_aRequestFileMenuItem;

    #endregion

    #region Constructors

    public ViewAcctTabFiles(ViewAcct aViewAcct): base(aViewAcct, ViewID.Files) {
      m_aModelView = new AcctFilesView(ModelSession.Singleton.Model);
      m_aModelView.Changed += ModelView_Changed;

      m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
      m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

      // Enables both pull-to-refresh and a send/receive menu item; PullToRefresh is already the
      // base default.
      SendReceiveOption |= SendReceiveOptions.PullToRefresh |
        SendReceiveOptions.MenuItem;

      m_aAdapter = new ViewAcctFilesListAdapter(aViewAcct.MainActivity.Payments);
      m_aAdapter.SetItems(m_aModelView.GetObjects());
    }

    #endregion

    #region Public Methods

    public override void Dispose() {
      if(m_aModelView != null) {
        m_aModelView.Changed -= ModelView_Changed;
        m_aModelView.Dispose();
        m_aModelView = null;
      }
      if (m_aSendReceiveCommand != null) {
        m_aSendReceiveCommand.EnabledChanged -= SendReceiveCommand_EnabledChanged;
        m_aSendReceiveCommand.Dispose();
        m_aSendReceiveCommand = null;
      }
      m_aAdapter = null;

      // The menu item lives in the account view's menu, so it is removed there and not merely
      // dropped.
      if (m_aRequestFileMenuItem != null) {
        ViewAcct.RemoveTabPageMenuItem(m_aRequestFileMenuItem);
        m_aRequestFileMenuItem = null;
      }

      base.Dispose();
    }

    public override void SetupTabPage() {
      m_aRequestFileMenuItem = ViewAcct.AddTabPageMenuItem(Activity.GetString(
        Resource.String.viewaccttabfiles_requestdocumentmenuitem),
        RequestFileMenuItemId,0);

    }

    internal override void RefreshTab(bool fSelected) {
      if (fSelected) {
        // If no account supports requests, the array is empty and the item is hidden; one or more
        // accounts show it. A deselected tab always hides it.
        Acct[] aAccts = m_aModelView.SupportsFileRequest();
        m_aRequestFileMenuItem.SetVisible(aAccts.Length > 0);
      }
      else
        m_aRequestFileMenuItem.SetVisible(false);

      // The base call then swaps the icon, adjusts its margin, sets the label colour and updates
      // the badge.
      base.RefreshTab(fSelected);
    }

    public override void MenuItemClick(int nItemId) {
      // Any other id falls through to the base handler, which does nothing.
      if(nItemId == RequestFileMenuItemId) {
        var aFile = m_aModelView.NewFileRequest();

        MainActivity.Payments.ShowFileRequest(aFile);
      }
      else 
        base.MenuItemClick(nItemId);
    }

    public override BaseAdapter Adapter {
      get { return m_aAdapter; }
    }

    public override bool SendReceiveEnable {
      get { return m_aSendReceiveCommand.Enabled; }
    }

    public override string SendReceiveName {
      get { return m_aSendReceiveCommand.Name; }
    }

    public override bool EnableAdd {
      get { return true; }
    }

    public override IModelObjectView ModelView {
      get { return m_aModelView; }
    }

    public override void Add() {
      // The offered extensions are the key file suffixes plus sub and wlt. When no matching file
      // exists, an info message replaces the picker.
      List<string> vExtensions = new List<string>();
      vExtensions.AddRange(KeyFiles.KeyFileSuffixes);
      vExtensions.Add("sub");
      vExtensions.Add("wlt");
      string[] vFilePaths = FormFilePickerComponentImpl.GetFilePaths(vExtensions.ToArray(), null);
      if (vFilePaths.Length == 0) {
        BotDialogs.Info(Activity, Resource.String.viewaccttabfiles_nofilestoadd, null);
      }
      else {
        FormFilePickerDialog xDialog = new FormFilePickerDialog(Activity, vFilePaths);
        xDialog.FileSelected += (sender, e) => {
          // A null result from NewFile opens nothing.
          AcctFile aFile = m_aModelView.NewFile(e.FilePath);
          if (aFile != null)
            MainActivity.Payments.ShowFile(aFile, FormMode.View);
        };
        xDialog.ShowPicker(null);
      }
    }

    public override void SendReceive() {
      if(m_aSendReceiveCommand.Enabled)
        m_aSendReceiveCommand.Execute();
    }

    public override ModelObject GetListItem(int nPosition) {
      return m_aAdapter.GetFileAt(nPosition);
    }

    public override void ListItemClick(int nPosition) {
      var aFile = m_aAdapter.GetFileAt(nPosition);
      if(aFile != null) {
        // A file not yet fetched is shown through BankingFormsUtil together with its account's
        // whole file list; fetched files open in the payments file form.
        if(aFile.Status == AcctFileStatus.NotFetched)
          BankingFormsUtil.ShowFile(Activity, aFile.Acct.Files, aFile);
        else 
          MainActivity.Payments.ShowFile(aFile, FormMode.View);
      }
    }

    public override void DeleteItems(ModelObjectList vObjectList) {
      MainActivity.Payments.DeleteFiles(vObjectList, null);
    }

    #endregion

    #region EventHandlers

    void ModelView_Changed(object sender, EventArgs e) {
      m_aAdapter.SetItems(m_aModelView.GetObjects());
      ViewAcct.RefreshTabPageContext();
    }

    private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e) {
      ViewAcct.RefreshTabPageContext();
    }

    #endregion
  }
}
