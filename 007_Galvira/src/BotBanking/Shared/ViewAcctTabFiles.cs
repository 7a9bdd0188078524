/*
 * Backs the files tab of an account screen, showing account files through an AcctFilesView and a
 * list adapter that are reloaded whenever the view changes. Besides pull-to-refresh, send/receive
 * is offered as a menu item, and SetupTabPage adds a request-file menu item whose visibility
 * RefreshTab then controls. Adding a file opens a PDF document picker, and the host passes the
 * result back through OnOpenDocument. A single picked document opens in the file form, while
 * several are added straight to the only account's files. Export writes each selected file to a
 * temporary provided file and shares the resulting URIs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.BotBanking.ListAdapters;
using Galvira.BankingForms;
using AcctFilesView = Galvira.BankingViews.AcctFilesView;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;
using ViewAcctFilesListAdapter = Galvira.BotBanking.ListAdapters.ViewAcctFilesListAdapter;

namespace Galvira.BotBanking.Shared
{
    internal class ViewAcctTabFiles : ViewAcctTabBase
    {
        public ViewAcctTabFiles(ViewAcct aViewAcct) 
            : base(aViewAcct, ViewID.File)
        {
            m_aModelView = new AcctFilesView(ModelSession.Singleton.Model);
            m_aModelView.Changed += ModelView_Changed;

            m_aSendReceiveCommand = m_aModelView.GetSendReceiveCommand(aViewAcct.MainActivity.Banking);
            m_aSendReceiveCommand.EnabledChanged += SendReceiveCommand_EnabledChanged;

            // This tab exposes send/receive both through pull-to-refresh and as a menu item.
            SendReceiveOption = SendReceiveOptions.PullToRefresh | SendReceiveOptions.MenuItem;

            m_aAdapter = new ViewAcctFilesListAdapter(aViewAcct.MainActivity.Payments);
            m_aAdapter.SetItems(m_aModelView.GetObjects());
        }

        private void ModelView_Changed(object sender, EventArgs e)
        {
            m_aAdapter.SetItems(m_aModelView.GetObjects());

            ViewAcct.RefreshTabPageContext();
        }

        private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e)
        {
            ViewAcct.RefreshTabPageContext();
        }

        public override void Dispose()
        {
            if (m_aModelView != null)
            {
                m_aModelView.Changed -= ModelView_Changed;
                m_aModelView.Dispose();
                m_aModelView = null;
            }

            if (m_aSendReceiveCommand != null)
            {
                m_aSendReceiveCommand.EnabledChanged -= SendReceiveCommand_EnabledChanged;
                m_aSendReceiveCommand.Dispose();
                m_aSendReceiveCommand = null;
            }

            m_aAdapter = null;

            if (m_aRequestFileMenuItem != null)
            {
                ViewAcct.RemoveTabPageMenuItem(m_aRequestFileMenuItem);
                m_aRequestFileMenuItem = null;
            }

            base.Dispose();
        }

        public override void SetupTabPage()
        {
            // The menu item must exist before RefreshTab runs, because RefreshTab calls SetVisible
            // on it without a null check.
            m_aRequestFileMenuItem = ViewAcct.AddTabPageMenuItem(Activity.GetString(Resource.String.viewaccttabfiles_requestdocumentmenuitem), RequestFileMenuItemId, 0);
        }

        internal override void RefreshTab(bool fSelected)
        {
            // The request item is shown only while this tab is selected and at least one account
            // supports file requests.
            if (fSelected)
            {
                Acct[] vAccounts = m_aModelView.SupportsFileRequest();
                m_aRequestFileMenuItem.SetVisible(vAccounts.Length > 0);
            }
            else
            {
                m_aRequestFileMenuItem.SetVisible(false);
            }

            base.RefreshTab(fSelected);
        }

        public override void MenuItemClick(int nItemId)
        {
            // The id matches the one passed to AddTabPageMenuItem in SetupTabPage; any other id
            // goes to the base handler, which does nothing.
            if (nItemId == RequestFileMenuItemId)
            {
                AcctFile aFile = m_aModelView.NewFileRequest();
                MainActivity.Payments.ShowFileRequest(aFile);
            }
            else
            {
                base.MenuItemClick(nItemId);
            }
        }

        public override BaseAdapter Adapter { get { return m_aAdapter; } }

        public override bool SendReceiveEnable { get { return m_aSendReceiveCommand.Enabled; } }
        public override string SendReceiveName { get { return m_aSendReceiveCommand.Name; } }

        public override bool EnableAdd { get { return true; } }

        public override IModelObjectView ModelView { get { return m_aModelView; } }

        public override void Add()
        {
            // Only PDF documents are offered; the picked result comes back through OnOpenDocument.
            MainActivity.OpenDocument(true, new string[] { "application/pdf" });
        }

        public override void OnOpenDocument(Intent aIntent)
        {
            // Several picked documents arrive as ClipData items, while a single document may
            // arrive either as one ClipData item or only as the intent's Data URI.
            ClipData aClipData = aIntent.ClipData;
            if (aClipData != null)
            {
                int nItemCount = aClipData.ItemCount;
                if (nItemCount > 1)
                {
                    // Several files can only be added without a form when there is exactly one
                    // target account; otherwise the user gets an alert and nothing is added.
                    if (m_aModelView.AcctCount != 1)
                    {
                        BotDialogs.Alert(Activity, Resource.String.viewaccttabfiles_singleacctrequired, 17039380, null);
                        return;
                    }

                    AcctFiles aDstFiles = m_aModelView.FirstAcct.Files;

                    // The adds are wrapped in BeginUpdate and EndUpdate so the collection is
                    // updated as one batch, and documents that cannot be read are skipped.
                    aDstFiles.BeginUpdate();
                    for (int i = 0; i < nItemCount; i++)
                    {
                        ClipData.Item aItem = aClipData.GetItemAt(i);
                        AcctFile aSrcFile = _CreateFromUri(aItem.Uri);
                        if (aSrcFile != null)
                            aDstFiles.Add(aSrcFile);
                    }
                    aDstFiles.EndUpdate();
                }
                else
                {
                    // With exactly one item, the file opens in the modify form, where the user can
                    // review it before saving.
                    ClipData.Item aItem = aClipData.GetItemAt(0);
                    AcctFile aSrcFile = _CreateFromUri(aItem.Uri);
                    if (aSrcFile != null)
                    {
                        MainActivity.Payments.ShowFile(aSrcFile, Forms.FormMode.Modify);
                    }
                }
            }
            else
            {
                Android.Net.Uri aUri = aIntent.Data;
                AcctFile aSrcFile = _CreateFromUri(aUri);
                if (aSrcFile != null)
                {
                    MainActivity.Payments.ShowFile(aSrcFile, Forms.FormMode.Modify);
                }
            }
        }

        public override void OnExportSelection(ModelObjectList vMobs)
        {
            List<Android.Net.Uri> vUriList = new List<Android.Net.Uri>(vMobs.Count);
            foreach (AcctFile aFile in vMobs)
            {
                Android.Net.Uri aUri = _CreateTempFileUri(aFile);
                vUriList.Add(aUri);
            }

            Bot.Share(Activity, null, vUriList.ToArray());
        }

        public override void SendReceive()
        {
            if (m_aSendReceiveCommand.Enabled)
                m_aSendReceiveCommand.Execute();
        }

        public override ModelObject GetListItem(int nPosition)
        {
            return m_aAdapter.GetFileAt(nPosition);
        }

        public override void ListItemClick(int nPosition)
        {
            AcctFile aFile = m_aAdapter.GetFileAt(nPosition);
            if (aFile != null)
            {
                // Files still in New status are opened directly for viewing; any other status
                // opens the file's details form.
                if (aFile.Status == AcctFileStatus.New)
                {
                    BankingFormsUtil.ShowFile(Activity, aFile);
                }
                else
                {
                    MainActivity.Payments.ShowFile(aFile, Forms.FormMode.Modify);
                }
            }
        }

        public override void DeleteItems(ModelObjectList vObjectList)
        {
            MainActivity.Payments.DeleteFiles(vObjectList, null);
        }

        private AcctFile _CreateFromUri(Android.Net.Uri aDocumentUri)
        {
            // A null URI gives null, and every caller skips null results.
            if (aDocumentUri == null)
            {
                return null;
            }

            string sFileName = null;

            // The display name is read from the provider's _display_name column when it is
            // present; otherwise the name stays null and is passed to NewFile as such.
            Android.Database.ICursor cursor = Activity.ContentResolver.Query(aDocumentUri, null, null, null, null, null);
            if (cursor != null && cursor.MoveToFirst())
            {
                int colNameIndex = cursor.GetColumnIndex("_display_name");
                if (colNameIndex >= 0)
                    sFileName = cursor.GetString(colNameIndex);
            }

            // The whole document is copied into memory before the file object is created from the
            // bytes.
            MemoryStream aStream = new MemoryStream();
            using (Stream iStream = Activity.ContentResolver.OpenInputStream(aDocumentUri))
                iStream.CopyTo(aStream);

            byte[] vData = aStream.ToArray();

            return m_aModelView.NewFile(vData, sFileName);
        }

        private Android.Net.Uri _CreateTempFileUri(AcctFile aFile)
        {
            if (aFile == null)
            {
                return null;
            }

            try
            {
                // PrepareProvideFile returns the shareable URI and, through sPath, the local path
                // that the export then writes to.
                Android.Net.Uri aUri = Bot.PrepareProvideFile(Activity, "temp", aFile.FileName, out string sPath);

                using (FileStream aFileStream = File.Create(sPath))
                    aFile.Files.ExportFile(aFile, aFileStream, false);

                return aUri;
            }
            catch (Exception ex)
            {
                App.Singleton.Logging.Exception(ex, "_CreateTempFileUri");
                return null;
            }
        }

        /// <summary>
        /// Menu item id used both to register the request-file item and to recognize its clicks.
        /// </summary>
        private const int RequestFileMenuItemId = 21;

        private AcctFilesView m_aModelView;
        private ICommand m_aSendReceiveCommand;
        private ViewAcctFilesListAdapter m_aAdapter;
        private IMenuItem m_aRequestFileMenuItem;
    }
}
