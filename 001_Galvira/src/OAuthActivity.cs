/*
 * Walks the user through OAuth authorization for a cloud service, then attaches that service to
 * the wallet manager or detaches it. Its inputs arrive through static fields that the constructor
 * copies into instance fields, so they must be set before the activity is created. The OAuth
 * object's State drives everything: _UpdateState maps each state to status text, enabled buttons
 * and a progress dialog. The action button requests temporary credentials; the Authorization event
 * then opens the authorization page in a browser, and a new intent from the redirect requests the
 * token. The Authorized event then finishes with Ok. OAuth events are moved onto the UI thread
 * before any view is touched.
 */
using System;
using System.ComponentModel;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using Galvira.AppBase;
using Galvira.Cloud;
using Galvira.Util;


namespace Galvira
{
    /* 
     * 
     *  OAuthActivity
     *  
     */
    [Activity]
    public class OAuthActivity : Activity
    {
        private const string              LOGTAG = "OAuthActivity";

        /// <summary>
        /// Hand-off slots for the launcher; they are read only by the constructor.
        /// </summary>
        internal static WalletManager     OAuthWalletManager;
        internal static ICloudService     OAuthCloudService;
        internal static OAuth             OAuthParam;
        internal static string            OAuthNameParam;

        private WalletManager             m_aWalletManager;
        private ICloudService             m_aCloudService;

        private OAuth                     m_aOAuth;
        private string                    m_sOAuthName;
        private string                    m_sAppName;


        private TextView                  m_aStatusLabel;
        private Button                    m_aActionButton;
        private Button                    m_aDeleteButton;
        private View                      m_aCancelButton;
        private View                      m_aOKButton;

        private ProgressDialog            m_aProgressDialog;




        /// <summary>
        /// Reads the hand-off fields at construction, so a recreated activity gets whatever they
        /// hold at that moment.
        /// </summary>
        public OAuthActivity()
        {
            m_aWalletManager = OAuthWalletManager;
            m_aCloudService = OAuthCloudService;
            m_aOAuth = OAuthParam;
            m_sOAuthName = OAuthNameParam;

            // Used with the OAuth name in the status text for the Authorized state.
            m_sAppName = App.Singleton.Manifest.AppFullName;
        }



        /*
         * 
         *  Lifecycle
         * 
         */
        protected override void OnCreate(Bundle aBundle)
        {
            base.OnCreate(aBundle);

			SetContentView (Resource.Layout.oauth_setup);

            // The standard title view receives the OAuth name as the window title.
            var vTitle = (TextView)FindViewById(Android.Resource.Id.Title);



            m_aStatusLabel = (TextView)FindViewById(Resource.Id.oauth_status);

            m_aActionButton = (Button)FindViewById(Resource.Id.oauth_action_button);
            m_aDeleteButton = (Button)FindViewById(Resource.Id.oauth_delete_button);

            m_aOKButton = FindViewById(Resource.Id.ok_button);
            m_aOKButton.Visibility = ViewStates.Visible;

            m_aCancelButton = FindViewById(Resource.Id.cancel_button);
            m_aCancelButton.Visibility = ViewStates.Visible;

            //  WindowTitle
            vTitle.Text = m_sOAuthName;
         
            m_aActionButton.Click += ActionButton_Click;
            m_aDeleteButton.Click += DeleteButton_Click;

            // These subscriptions are removed in OnDestroy, so the OAuth object does not call back
            // into a destroyed activity.
            m_aOAuth.Authorization += OAuth_Authorization;
            m_aOAuth.Authorized += OAuth_Authorized;

            m_aOKButton.Click += OKButton_Click;
            m_aCancelButton.Click += CancelButton_Click;
        }


        protected override void OnDestroy()
        {
            // Cancels any pending request before detaching the handlers, so no completion arrives
            // for this activity afterwards.
            m_aOAuth.Cancel();
            m_aOAuth.Authorization -= OAuth_Authorization;
            m_aOAuth.Authorized -= OAuth_Authorized;

            _DisposeProgressDialog();
            base.OnDestroy();
        }


        protected override void OnNewIntent(Intent aIntent)
        {
            base.OnNewIntent(aIntent);

            // ActivityFlags.SingleTop delivers next event here, when the Activity is on top

            if (m_aOAuth != null)
            {
                // The token is only requested while temporary credentials are waiting for
                // approval; a new intent in any other state is ignored.
                if (m_aOAuth.State == OAuthState.TemporaryCredentials)
                {
                    m_aOAuth.RequestToken(null);
                }
            }
        }


        protected override void OnStart()
        {
            base.OnStart();

            // Now that this activity is present and views have been restored, honor request to launch the
            // authorization web page.

            _UpdateState();
        }


        protected override void OnResume()
        {
            base.OnResume();

            // Each resume hands this activity to MsgBox before any messages from this screen are
            // shown.
            MsgBox.SetContext(this);
        }

       

        /*
         * 
         * OKButton_Click
         * 
         */
        private void OKButton_Click(object sender, EventArgs e)
        {
            _Finish(Result.Ok);
        }


        /* 
         * 
         * CancelButton_Click
         * 
         */
        private void CancelButton_Click(object sender, EventArgs e)
        {
            _Finish(Result.Canceled);
        }


        // 
        // BackButton_Click
        // 
        // Called when BackButton is pressed
        //
        private void BackButton_Click(object sender, EventArgs e)
        {
            // Same as no authorization at all

            _Finish(Result.Canceled);
        }


        /*
         * 
         *  _Finish
         * 
         */
        private void _Finish(Result nResult)
        {
            // The result is set before any cloud change, and Finish comes last.
            SetResult(nResult);

            switch (nResult)
            {
                case Result.Ok:
                    // Ok attaches the service that was just authorized.
                    m_aWalletManager.ConnectCloud(m_aCloudService);
                    break;
                   
                case Result.Canceled:               // Leave the cloud connection as it is
                    break;

                // FirstUser serves as a custom result code meaning the authorization was deleted,
                // which detaches the cloud.
                case Result.FirstUser:              // Authorization deleted
                    m_aWalletManager.ConnectCloud(null);
                    break;
            }

            Finish();
        }


        /*
         * 
         *  ActionButton_Click
         *  
         */
        private void ActionButton_Click(object sender, EventArgs e)
        {
            // _NetworkAvailable shows its own error, so the click simply ends here.
            if (_NetworkAvailable() == false)
            {
                return;
            }

            switch (m_aOAuth.State)
            {
                case OAuthState.Null:
                case OAuthState.Authorized:
                    m_aOAuth.RequestTemporaryCredentials(App.Singleton.Manifest.AppBaseName.ToLower() + "://OAuthActivity");
                    _UpdateState();
                    break;

                case OAuthState.TemporaryCredentials:
                    m_aOAuth.RequestToken(null);
                    _UpdateState();
                    break;

                // Clicks during a pending request are ignored; _UpdateState also disables the
                // button in these states.
                case OAuthState.RequestingTemporaryCredentials:
                    break;

                case OAuthState.RequestingToken:
                    break;
            }
          
        }



        /*
         * 
         *  DeleteButton
         *  
         */
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // Same as stopping authorization
            m_aOAuth.DeleteTokenSecret();

            // The delete button is only enabled in the Authorized state, and this path always ends
            // with the FirstUser result.
            _UpdateState();

            _Finish(Result.FirstUser);        // Custom result
        }



        /*
         * 
         *  OAuth_Authorization
         * 
         *  This is an event handler from a seperate thread
         * 
         */
        private void OAuth_Authorization(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Marshalled to the UI thread because the handler updates views and dialogs.
            RunOnUiThread(() => _Authorization(e));
        }


        /*
         * 
         *  OAuth_Authorized
         * 
         *  This is an event handler from a seperate thread
         * 
         */
        private void OAuth_Authorized(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            RunOnUiThread(() => _Authorized(e));
        }


        /// <summary>
        /// Always dismisses the progress dialog and refreshes the UI before checking the outcome,
        /// so a failed request still leaves usable buttons.
        /// </summary>
        private void _Authorization(System.ComponentModel.AsyncCompletedEventArgs e)
        {
            _DisposeProgressDialog();
            _UpdateState();

            if (e.Cancelled)
            {
                Log.Warn(LOGTAG, "OAuth_Authorization: Cancelled");
            }
            else if (e.Error != null)
            {
                Log.Error(LOGTAG, "OAuth_Authorization: " + e.Error.Message);
                MsgBox.ShowError(e.Error.Message);
            }


            // Launch the web page

            if (m_aOAuth.State == OAuthState.TemporaryCredentials)
            {
                string sUrl = m_aOAuth.BuildAuthorizationUrl();

                var aIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(sUrl));
                // NoHistory and ExcludeFromRecents keep the browser page out of the back stack and
                // recent tasks; NewTask starts it in a separate task.
                aIntent.SetFlags(ActivityFlags.NoHistory | ActivityFlags.NewTask | ActivityFlags.ExcludeFromRecents);

                try
                {
                    // When user's browser approves the authorization, it is redirected back to this app.

                    StartActivity(aIntent);
                }
                catch (System.Exception Ex)
                {
                    // A failure to open the browser is only logged; the screen stays in the
                    // TemporaryCredentials state, so the action button can retry the token step.
                    Log.Error(LOGTAG, "OAuth_Authorization: " + Ex.Message);
                }
            }
         }


        /*
         * 
         * _Authorized
         * 
         */
        private void _Authorized(System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // On cancellation or error the activity stays open, showing whatever _UpdateState set
            // for the current state.
            _DisposeProgressDialog();
            _UpdateState();

            if (e.Cancelled)
            {
                Log.Warn(LOGTAG, "OAuth_Authorized: Cancelled");
                return;
            }

            if (e.Error != null)
            {
                Log.Error(LOGTAG, "OAuth_Authorized: " + e.Error.Message);
                MsgBox.ShowError(e.Error.Message);
                return;
            }

            // Authorization complete!
            
            _Finish(Result.Ok);   // Same as OK
        }


        /*
         * 
         *  _UpdateState
         * 
         */
        private void _UpdateState()
        {
            // Hmm... we get this called from various states, so make sure that the Progress box is gone
            _DisposeProgressDialog();

            // Each state sets the status text and buttons. The two requesting states show an
            // indeterminate, non-cancelable progress dialog and leave the action button's text
            // unchanged. Delete is visible and OK enabled only in Authorized.
            switch (m_aOAuth.State)
            {
                case OAuthState.Null:
                    m_aStatusLabel.Text = GetString(Resource.String.token_stage_1_desc);
                    m_aActionButton.Text = GetString(Resource.String.token_stage_1_button);
                    m_aActionButton.Enabled = true;
                    m_aDeleteButton.Enabled = false;
                    m_aDeleteButton.Visibility = ViewStates.Gone;
                    _EnableButton(m_aOKButton, false);
                    break;
               
                case OAuthState.RequestingTemporaryCredentials:
                    _ShowProgressDialog(Resource.String.token_stage_2_desc);
                    m_aStatusLabel.Text = GetString(Resource.String.token_stage_2_desc);
                    m_aActionButton.Enabled = false;
                    m_aDeleteButton.Enabled = false;
                    m_aDeleteButton.Visibility = ViewStates.Gone;
                    _EnableButton(m_aOKButton, false);
                    break;
                   
                case OAuthState.TemporaryCredentials:	
                    m_aStatusLabel.Text = GetString(Resource.String.token_stage_3_desc);
                    m_aActionButton.Text = GetString(Resource.String.token_stage_3_button);
                    m_aActionButton.Enabled = true;
                    m_aDeleteButton.Enabled = false;
                    m_aDeleteButton.Visibility = ViewStates.Gone;
                    _EnableButton(m_aOKButton, false);
                    break;
                    
                case OAuthState.RequestingToken:
                    _ShowProgressDialog(Resource.String.token_stage_4_desc);
                    m_aStatusLabel.Text = GetString(Resource.String.token_stage_4_desc);
                    m_aActionButton.Enabled = false;
                    m_aDeleteButton.Enabled = false;
                    m_aDeleteButton.Visibility = ViewStates.Gone;
                    _EnableButton(m_aOKButton, false);
                    break;
                   
               case OAuthState.Authorized:
                    // The format string takes the app name as {0} and the OAuth name as {1}.
                    m_aStatusLabel.Text = string.Format(GetString(Resource.String.token_stage_5_desc), m_sAppName, m_sOAuthName);
                    m_aActionButton.Text = GetString(Resource.String.token_stage_5_button);
                    m_aActionButton.Enabled = true;
                    m_aDeleteButton.Enabled = true;
                    m_aDeleteButton.Visibility = ViewStates.Visible;
                    _EnableButton(m_aOKButton, true);
                    break;
            }
        }



        /*
         * 
         * _ShowProgressDialog
         * 
         */
        private void _ShowProgressDialog(int nResID)
        {
            // Arguments are title, message, indeterminate = true and cancelable = false, so the
            // dialog blocks until it is dismissed in code.
            m_aProgressDialog = ProgressDialog.Show(this, m_sOAuthName, GetString(nResID), true, false);
        }



        /*
         * 
         * _DisposeProgressDialog
         * 
         */
        private void _DisposeProgressDialog()
        {
            // Safe to call repeatedly; nulling the field makes later calls do nothing.
            if (m_aProgressDialog != null)
            {
                m_aProgressDialog.Dismiss();
                m_aProgressDialog = null;
            }
        }



        /*
         * 
         * _NetworkAvailable
         * 
         */
        private bool _NetworkAvailable()
        {
            // Three checks in turn: a connectivity service, an active network, and that network's
            // availability. Each failure shows its own message and returns false.
            var aConnectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);

            if (aConnectivityManager == null)
            {
                MsgBox.ShowError(Resource.String.err_no_connectivity);
                return false;
            }


            NetworkInfo aNetworkInfo = aConnectivityManager.ActiveNetworkInfo;

            if (aNetworkInfo == null)
            {
                MsgBox.ShowError(Resource.String.err_no_network);
                return false;
            }

            if (aNetworkInfo.IsAvailable == false)
            {
                MsgBox.ShowError(Resource.String.err_network_not_available);
                return false;
            }

            return true;
        }


        /*
         * 
         * _EnableButton
         * 
         * Android are so lame, they didn't think about this
         * 
         * There is no way to look like a button when disabled.
         * 
         */
        private static void _EnableButton (View aButton, bool fEnabled)
        {
            // The OK view is expected to be an ImageButton; when disabled it is drawn at alpha 96
            // of 255 (about 38%), so it looks inactive.
            var vButton = aButton as ImageButton;

            vButton.Enabled = fEnabled;
            vButton.SetAlpha (fEnabled ? 255 : 96);
        }
    }
}
