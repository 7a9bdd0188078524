/*
 * Runs the launcher screen that lists the wallets of the WalletManager singleton and opens,
 * creates, renames, deletes and syncs them. OnCreate wires the manager's events, picks the default
 * wallet and may start a cloud lookup. WalletListChanged rebuilds one list item per wallet,
 * AsyncCompleted ends a cloud operation, and _SetState shows the status line and disables the list
 * while a cloud operation runs. Login opens the selected wallet by password or by a token released
 * through the biometric prompt, and a successful open hands the wallet to CloudGlue.Starter. The
 * results of the forms and activities it starts come back through OnActivityResult by request
 * code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using Android.Graphics;
using Galvira.Biometric;
using Galvira.BotUtil;
using Galvira.Cloud;
using Galvira.Crypto;
using Galvira.Forms;
using Galvira.SubFileSystem;
using Galvira.Util;
using Galvira.FinModel;
using Galvira.Banking;

namespace Galvira
{
    // Startup state
    enum StartActivityState
    {
        /// <summary>
        /// Splash lasts only until OnCreate sets List. WaitForUpload covers every running cloud
        /// operation, not just uploads.
        /// </summary>
        Splash, List, Error, WaitForUpload
    };

    // State of the local wallet and the one in the internet
    public enum WalletSyncState {
        /// <summary>
        /// SyncWallet maps these states to an action: push, pull or a new lookup. NoCloud and
        /// InSync start nothing.
        /// </summary>
        NoCloud,
        LocalOnly,
        InSync,
        RemoteOutdated,
        LocalOutdated,
        RemoteOnly,
        Unknown
    }
    /// <summary>
    /// The launcher: lists the wallets, creates, opens, renames, deletes them and changes their
    /// passwords. An opened wallet is handed to CloudGlue.Starter, which starts the main activity.
    /// A wallet whose token is stored under its TouchKeyName opens through the biometric prompt.
    /// </summary>
    [Activity(MainLauncher = true, ConfigurationChanges = BotTheme.SplashConfigChanges)]
    public class StartActivity : AndroidX.Fragment.App.FragmentActivity
    {
        /// <summary>
        /// OnActivityResult dispatches on these codes. Setup, main activity and cloud each have
        /// their own handling; the others only refresh the list.
        /// </summary>
        const int REQUESTCODE_SETUP = 1;
        const int REQUESTCODE_RENAME = 2;
        const int REQUESTCODE_CHANGEPASSWORD = 3;
        const int REQUESTCODE_ABOUT = 4;
        const int REQUESTCODE_MAINACTIVITY = 5;
        const int REQUESTCODE_CLOUD = 6;
        /// <summary>
        /// The same usage ID is given to IssueToken when a key is stored and to OpenWithToken when
        /// it is used, so a stored token is accepted on retrieval.
        /// </summary>
        const string TOKENUSAGEID_TOUCHKEY = "TOUCHKEY";

        /// <summary>
        /// Event handlers leave the status line alone while the state is still Splash.
        /// </summary>
        StartActivityState m_nState = StartActivityState.Splash;
        string m_sError;
        WalletManager m_aWalletManager;
        WalletInfo m_aSelectedWallet;         // The wallet that shows the login box
        StartSetupPanelParams m_aSetupParams;  // The parameters of the setup form while it is open
        /// <summary>
        /// One item per wallet, rebuilt by WalletManager_WalletListChanged; the adapter reads this
        /// list directly.
        /// </summary>
        List<StartActivityListItem> m_vListItems = new List<StartActivityListItem>();
        WalletListAdapter m_aListAdapter;
        ListView m_aListView;
        TextView m_aStatusTextView;
        TouchKeyImplBase m_aTouchKey;
        AndroidX.Fragment.App.Fragment m_aTouchKeyFragment;  // The parent of the biometric prompt

        protected override void OnCreate(Bundle aBundle)
        {
            base.OnCreate(aBundle);
            SetContentView(Resource.Layout.startactivity);

            m_aStatusTextView = FindViewById<TextView>(Resource.Id.startactivity_status);
            m_aListView = FindViewById<ListView>(Resource.Id.startactivity_list);
            m_aListAdapter = new WalletListAdapter(this);
            m_aListView.Adapter = m_aListAdapter;

            // The biometric implementation is installed once. It may be null, which HasTouchKey
            // allows for.
            m_aTouchKey = TouchKeyAndroid.InstallTouchKeyImpl();
            // A view-less fragment is added so that the biometric prompt has a parent; Login hands
            // it over before each prompt.
            m_aTouchKeyFragment = new AndroidX.Fragment.App.Fragment();
            SupportFragmentManager.BeginTransaction().Add(m_aTouchKeyFragment, "touchkey").Commit();

            m_aWalletManager = WalletManager.Singleton;
            // The handlers are attached before RefreshWalletList runs, so a WalletListChanged it
            // raises already reaches this activity.
            m_aWalletManager.WalletListChanged += WalletManager_WalletListChanged;
            m_aWalletManager.AsyncCompleted += WalletManager_AsyncCompleted;
            m_aWalletManager.CloudAuthorizedChanged += WalletManager_CloudAuthorizedChanged;

            // The last opened wallet shows its login box
            m_aWalletManager.RefreshWalletList();
            // The default wallet shows its login box at once, and _SetState leaves Splash.
            m_aSelectedWallet = m_aWalletManager.GetDefaultWallet();
            _SetState(StartActivityState.List);

            // With a cloud, its wallets are looked up
            if (m_aWalletManager.CloudStartFindAllFiles())
                _SetState(StartActivityState.WaitForUpload);
        }

        protected override void OnDestroy()
        {
            // The manager is a singleton that outlives the activity. Without detaching, its events
            // would keep calling a destroyed activity and keep it in memory.
            m_aWalletManager.WalletListChanged -= WalletManager_WalletListChanged;
            m_aWalletManager.AsyncCompleted -= WalletManager_AsyncCompleted;
            m_aWalletManager.CloudAuthorizedChanged -= WalletManager_CloudAuthorizedChanged;
            // Every list item is disposed with the activity.
            foreach (StartActivityListItem aItem in m_vListItems)
                aItem.Dispose();
            m_vListItems.Clear();
            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu aMenu)
        {
            MenuInflater.Inflate(Resource.Menu.startactivity, aMenu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem aMenuItem)
        {
            switch (aMenuItem.ItemId)
            {
                case Resource.Id.startactivity_newwallet:
                    // The parameters are kept in a field, so OnActivityResult can read the
                    // NewWalletInfo of this same object when the form returns.
                    m_aSetupParams = new StartSetupPanelParams();
                    m_aSetupParams.DefaultWalletName = OEM.WALLETDEFAULTNAME;
                    FormActivity.ShowForm(this, REQUESTCODE_SETUP, new StartSetupPanel(m_aWalletManager), m_aSetupParams, GetString(Resource.String.WalletsSetup));
                    return true;
                case Resource.Id.startactivity_cloud:
                    // Dropbox where the app is set up for it, else WebDAV
                    if (CloudFactory.AppSupportsDropbox())
                    {
                        string[] vsItems = new string[] { CloudDropbox.SERVICENAME, CloudWebDAV.SERVICENAME };
                        BotDialogs.Choose(this, aMenuItem.TitleFormatted?.ToString(), vsItems, delegate(object aSender, DialogClickEventArgs e)
                        {
                            // Choice 0 is Dropbox, in the order of vsItems; any other choice opens
                            // WebDAV.
                            if (e.Which == 0)
                                _ShowDropbox();
                            else
                                _ShowWebDAV();
                        });
                    }
                    else
                        _ShowWebDAV();
                    return true;
                case Resource.Id.startactivity_about:
                    BotActivity.StartForResult(this, new StartAboutFragment(), aMenuItem.TitleFormatted?.ToString(), REQUESTCODE_ABOUT);
                    return true;
            }
            return base.OnOptionsItemSelected(aMenuItem);
        }

        protected override void OnActivityResult(int nRequestCode, Result nResultCode, Intent aData)
        {
            base.OnActivityResult(nRequestCode, nResultCode, aData);
            switch (nRequestCode)
            {
                case REQUESTCODE_SETUP:
                    // The new wallet is open: it goes straight to the main activity
                    WalletInfo aNewWalletInfo = m_aSetupParams != null ? m_aSetupParams.NewWalletInfo : null;
                    m_aSetupParams = null;
                    if (nResultCode == Result.Ok && aNewWalletInfo != null)
                    {
                        m_aSelectedWallet = aNewWalletInfo;
                        _StartMainActivity(aNewWalletInfo, true);
                    }
                    break;

                case REQUESTCODE_MAINACTIVITY:
                    // The main activity has closed the wallet; with a cloud, the wallet goes up
                    m_aWalletManager.RefreshWalletList();
                    // After the main activity returns, the selected wallet is pushed when a cloud
                    // accepts it, and the list waits for the upload.
                    if (m_aSelectedWallet != null && m_aWalletManager.CloudStartPushFile(m_aSelectedWallet))
                        _SetState(StartActivityState.WaitForUpload);
                    break;

                case REQUESTCODE_CLOUD:
                    // A new cloud: its wallets are looked up
                    if (m_aWalletManager.CloudStartFindAllFiles())
                        _SetState(StartActivityState.WaitForUpload);
                    break;

                default:
                    // Rename, password change, About and any other code only need the list
                    // refreshed.
                    m_aWalletManager.RefreshWalletList();
                    break;
            }
        }

        #region Called by the list items

        /// <summary>
        /// Whether the wallet shows its login box.
        /// </summary>
        internal bool IsSelected(WalletInfo aWalletInfo)
        {
            // Reference equality, so the selection follows the WalletInfo object, not its name.
            return aWalletInfo == m_aSelectedWallet;
        }

        /// <summary>
        /// Shows the login box of the wallet.
        /// </summary>
        internal void SelectWallet(WalletInfo aWalletInfo)
        {
            // Selecting a wallet clears an error state. Every item is refreshed so that the old
            // login box closes, and the new one gets the password focus.
            m_aSelectedWallet = aWalletInfo;
            if (m_nState == StartActivityState.Error)
                _SetState(StartActivityState.List);
            foreach (StartActivityListItem aItem in m_vListItems)
            {
                aItem.RefreshView();
                if (aItem.WalletInfo == aWalletInfo)
                    aItem.FocusPassword(this);
            }
        }

        /// <summary>
        /// Brings the wallet and its copy in the cloud in step.
        /// </summary>
        internal void SyncWallet(WalletInfo aWalletInfo)
        {
            bool fStarted = false;
            // LocalOnly and RemoteOutdated push the local file, LocalOutdated and RemoteOnly pull
            // the remote one, and Unknown searches again. Other states start nothing and leave the
            // state as it is.
            switch (aWalletInfo.SyncState)
            {
                case WalletSyncState.LocalOnly:
                case WalletSyncState.RemoteOutdated:
                    fStarted = m_aWalletManager.CloudStartPushFile(aWalletInfo);
                    break;
                case WalletSyncState.LocalOutdated:
                case WalletSyncState.RemoteOnly:
                    fStarted = m_aWalletManager.CloudStartPullFile(aWalletInfo);
                    break;
                case WalletSyncState.Unknown:
                    fStarted = m_aWalletManager.CloudStartFindAllFiles();
                    break;
            }
            if (fStarted)
                _SetState(StartActivityState.WaitForUpload);
        }

        /// <summary>
        /// Offers rename, change password and delete for the wallet, and to open it with the typed
        /// password and keep its key for the biometric prompt (fnStoreTouchKey).
        /// </summary>
        internal void ShowContextMenu(WalletInfo aWalletInfo, Action fnStoreTouchKey)
        {
            // The order of these items is the one the switch below relies on: 0 rename, 1 change
            // password, 2 delete, 3 biometric key.
            string[] vsItems = new string[] {
                GetString(Resource.String.startactivity_rename),
                GetString(Resource.String.WalletsChangePassword),
                GetString(Resource.String.startactivity_delete),
                GetString(Resource.String.startactivity_touchkey)
            };
            BotDialogs.Choose(this, aWalletInfo.WalletName, vsItems, delegate(object aSender, DialogClickEventArgs e)
            {
                switch (e.Which)
                {
                    case 0:
                        FormActivity.ShowForm(this, REQUESTCODE_RENAME, new StartRenamePanel(m_aWalletManager), aWalletInfo, vsItems[0]);
                        break;
                    case 1:
                        FormActivity.ShowForm(this, REQUESTCODE_CHANGEPASSWORD, new StartChangePasswordPanel(m_aWalletManager), aWalletInfo, vsItems[1]);
                        break;
                    case 2:
                        _DeleteWallet(aWalletInfo);
                        break;
                    case 3:
                        fnStoreTouchKey();
                        break;
                }
            });
        }

        /// <summary>
        /// Whether the wallet's token is stored under its TouchKeyName.
        /// </summary>
        internal bool HasTouchKey(WalletInfo aWalletInfo)
        {
            // False without a biometric implementation, so callers need not test for it.
            return m_aTouchKey != null && m_aTouchKey.HaveTouchKey(aWalletInfo.TouchKeyName);
        }

        /// <summary>
        /// Opens the selected wallet with the password; a wrong one is reported. With fStoreTouchKey
        /// the wallet's token is stored under its TouchKeyName first. Without a password, a wallet
        /// with a stored token opens through the biometric prompt. A device without a biometric
        /// refuses both.
        /// </summary>
        internal void Login(string sPassword, bool fStoreTouchKey)
        {
            WalletInfo aWalletInfo = m_aSelectedWallet;
            // Without a selected wallet there is no login box, and nothing happens.
            if (aWalletInfo == null)
                return;

            // The stored token is used only when no password was typed and a token exists for the
            // wallet.
            bool fRetrieveTouchKey = String.IsNullOrEmpty(sPassword) && HasTouchKey(aWalletInfo);
            // Storing or using a token needs a biometric sensor. Without one, the error is
            // reported and no password login is tried either.
            if ((fStoreTouchKey || fRetrieveTouchKey) && TouchKey.BiometricType == BiometricType.None)
            {
                _Opened(aWalletInfo, SubFileResult.ErrorNoFingerprintReader);
                return;
            }
            if (fRetrieveTouchKey)
            {
                // The prompt releases the token; a cancelled prompt leaves the password to the user
                TouchKeyAndroid.SetTouchKeyImplParent(m_aTouchKeyFragment);
                if (!m_aTouchKey.RetrieveTouchKey(aWalletInfo.TouchKeyName, aWalletInfo.WalletName,
                    delegate(byte[] vbToken) { _Opened(aWalletInfo, aWalletInfo.OpenWithToken(TOKENUSAGEID_TOUCHKEY, vbToken)); },
                    delegate(string sError) { if (sError != null) _Opened(aWalletInfo, SubFileResult.ErrorUnknownFingerprint); }))
                    _Opened(aWalletInfo, SubFileResult.ErrorInvalidToken);
                return;
            }

            SubFileResult nResult = SubFileResult.NoError;
            // The token is issued from the typed password and stored before the wallet opens. When
            // issuing fails, Open is skipped and that error is reported.
            if (fStoreTouchKey)
            {
                byte[] vbToken;
                nResult = aWalletInfo.IssueToken(sPassword, TOKENUSAGEID_TOUCHKEY, out vbToken);
                if (nResult == SubFileResult.NoError)
                    m_aTouchKey.StoreTouchKey(aWalletInfo.TouchKeyName, vbToken);
            }
            if (nResult == SubFileResult.NoError)
                nResult = aWalletInfo.Open(sPassword);
            _Opened(aWalletInfo, nResult);
        }

        #endregion

        void _Opened(WalletInfo aWalletInfo, SubFileResult nResult)
        {
            // Failures show the manager's message under the wallet's name; only success starts the
            // main activity.
            if (nResult != SubFileResult.NoError)
                BotDialogs.Alert(this, WalletManager.GetErrorMessage(nResult), aWalletInfo.WalletName);
            else
                _StartMainActivity(aWalletInfo, false);
        }

        void _StartMainActivity(WalletInfo aWalletInfo, bool fNewWallet)
        {
            // The main activity is started with REQUESTCODE_MAINACTIVITY, so its return triggers
            // the refresh and the cloud push in OnActivityResult.
            CloudGlue.Starter.StartMainActivity(this, aWalletInfo, fNewWallet, REQUESTCODE_MAINACTIVITY);
        }

        void _ShowWebDAV()
        {
            // The current cloud is reused when it is a WebDAV one, so the form shows its settings;
            // otherwise a new WebDAV cloud is created for the form.
            CloudWebDAV aCloudWebDAV = m_aWalletManager.Cloud as CloudWebDAV ?? CloudFactory.CreateWebDAV();
            FormActivity.ShowForm(this, REQUESTCODE_CLOUD, new WebDAVFragment(m_aWalletManager, aCloudWebDAV), aCloudWebDAV, GetString(Resource.String.HeaderCloudWebDAV));
        }

        void _ShowDropbox()
        {
            CloudDropbox aCloudDropbox = m_aWalletManager.Cloud as CloudDropbox ?? CloudFactory.CreateDropbox();
            // When no Dropbox cloud can be created, nothing is shown.
            if (aCloudDropbox == null)
                return;
            // OAuthActivity takes its inputs from static fields, so they are set before the
            // activity starts.
            OAuthActivity.OAuthWalletManager = m_aWalletManager;
            OAuthActivity.OAuthCloudService = aCloudDropbox;
            OAuthActivity.OAuthParam = aCloudDropbox.OAuth;
            OAuthActivity.OAuthNameParam = aCloudDropbox.Name;
            StartActivityForResult(typeof(OAuthActivity), REQUESTCODE_CLOUD);
        }

        void _DeleteWallet(WalletInfo aWalletInfo)
        {
            BotDialogs.Confirm(this, aWalletInfo.WalletName, GetString(Resource.String.startactivity_deleteconfirm), delegate
            {
                // The selection is cleared first, so no login box is left for a deleted wallet.
                if (aWalletInfo == m_aSelectedWallet)
                    m_aSelectedWallet = null;
                if (m_aWalletManager.CanDeleteWalletFromCloud(aWalletInfo))
                {
                    // When a cloud copy can be deleted, the user chooses: yes deletes it too, no
                    // deletes the local wallet only.
                    BotDialogs.Question(this, aWalletInfo.WalletName, GetString(Resource.String.startactivity_deletecloud),
                        delegate { m_aWalletManager.DeleteWallet(aWalletInfo, true); },
                        delegate { m_aWalletManager.DeleteWallet(aWalletInfo, false); });
                }
                else
                    m_aWalletManager.DeleteWallet(aWalletInfo, false);
            });
        }

        void _SetState(StartActivityState nState)
        {
            m_nState = nState;

            // Error shows m_sError. List and WaitForUpload show the cloud status, or, with no
            // cloud and no wallets, the no-wallet hint. Splash shows nothing.
            string sStatus = null;
            switch (nState)
            {
                case StartActivityState.Error:
                    sStatus = m_sError;
                    break;
                case StartActivityState.List:
                case StartActivityState.WaitForUpload:
                    if (m_aWalletManager.Cloud != null)
                        sStatus = CloudFactory.GetCloudStatusText(m_aWalletManager.Cloud);
                    else if (m_aWalletManager.Count == 0)
                        sStatus = GetString(Resource.String.startactivity_nowallet);
                    break;
            }
            m_aStatusTextView.Text = sStatus;
            // The status line takes no space while it is empty.
            m_aStatusTextView.Visibility = sStatus != null ? ViewStates.Visible : ViewStates.Gone;
            // The list is disabled while a cloud operation runs, so no wallet can be opened or
            // changed in between.
            m_aListView.Enabled = nState != StartActivityState.WaitForUpload;
        }

        void WalletManager_WalletListChanged(object aSender, EventArgs e)
        {
            // One list item a wallet; items of wallets that are gone are freed
            List<StartActivityListItem> vItems = new List<StartActivityListItem>();
            foreach (WalletInfo aWalletInfo in m_aWalletManager)
            {
                // Items are reused by WalletInfo reference, so a wallet that stays keeps its item
                // and view state.
                StartActivityListItem aItem = m_vListItems.Find(i => i.WalletInfo == aWalletInfo);
                if (aItem == null)
                    aItem = new StartActivityListItem(this, aWalletInfo);
                vItems.Add(aItem);
            }
            // Items whose wallet has gone are disposed; the surviving ones move to the new list.
            foreach (StartActivityListItem aItem in m_vListItems)
                if (!vItems.Contains(aItem))
                    aItem.Dispose();
            m_vListItems = vItems;
            // A selection whose wallet has been removed is cleared.
            if (m_aSelectedWallet != null && !m_aWalletManager.Contains(m_aSelectedWallet))
                m_aSelectedWallet = null;

            foreach (StartActivityListItem aItem in m_vListItems)
                aItem.RefreshView();
            m_aListAdapter.NotifyDataSetChanged();
            // Reapplying the current state refreshes the status text, which depends on the cloud
            // and the wallet count.
            if (m_nState != StartActivityState.Splash)
                _SetState(m_nState);
        }

        void WalletManager_AsyncCompleted(object aSender, AsyncCompletedEventArgs e)
        {
            // An error moves to the Error state with its message. Success returns to List, which
            // also re-enables the list.
            if (e.Error != null)
            {
                m_sError = e.Error.Message;
                _SetState(StartActivityState.Error);
            }
            else
                _SetState(StartActivityState.List);
        }

        void WalletManager_CloudAuthorizedChanged(object aSender, EventArgs e)
        {
            // Reapplying the state refreshes the cloud status text.
            if (m_nState != StartActivityState.Splash)
                _SetState(m_nState);
        }

        /// <summary>
        /// The list of wallets: each row is the view of its list item.
        /// </summary>
        class WalletListAdapter : BaseAdapter
        {
            StartActivity m_aStartActivity;

            public WalletListAdapter(StartActivity aStartActivity)
            {
                m_aStartActivity = aStartActivity;
            }

            public override int Count
            {
                // Reads the activity's current list, so NotifyDataSetChanged after a rebuild shows
                // the new items.
                get { return m_aStartActivity.m_vListItems.Count; }
            }

            public override Java.Lang.Object GetItem(int nPosition)
            {
                // Rows are reached through the activity's list items, not through GetItem.
                return null;
            }

            public override long GetItemId(int nPosition)
            {
                // Row ids are simply positions.
                return nPosition;
            }

            public override View GetView(int nPosition, View aConvertView, ViewGroup aParent)
            {
                // Each call asks the list item for a new view; aConvertView is not reused.
                return m_aStartActivity.m_vListItems[nPosition].CreateView(aParent);
            }
        }
    }
}
