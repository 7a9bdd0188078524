/*
 * Runs the main banking screen. It builds the navigation drawer menu, picks a single, split or
 * wide split layout from the screen width, and swaps view objects in and out of a content frame.
 * In split layouts a navigation frame also keeps the Home view. Navigation runs through
 * NavigateTo: it tears down the old content view, builds the new one with _CreateView, attaches it
 * with _InflateView, and then syncs the drawer's checked item. Wizards, camera grabs and the
 * document picker are started for result, and OnActivityResult routes each request code to the
 * banking or payments helper. A static wizard field carries the pending wizard across those round
 * trips. The model session must already exist as a singleton before OnCreate, and it is disposed
 * only when the activity finishes.
 */
namespace Galvira.BotBanking.Shared
{
    using System;

    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.OS;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using AndroidX.AppCompat.App;
    using AndroidX.AppCompat.Widget;
    using AndroidX.DrawerLayout.Widget;
    using AndroidX.Fragment.App;
    using Google.Android.Material.Navigation;
    using Galvira.AppBase;
    using Galvira.AuthUI;
    using Galvira.BankingForms;
    using Galvira.BankingReplenish;
    using static Galvira.BankingForms.GrabPaymt;
    using Galvira.BotBanking.Views;
    using Galvira.BotUtil;
    using Galvira.Cloud;
    using Galvira.EBICS;
    using Galvira.Forms;
    using Galvira.InAppPurchase;
    using Galvira.FinModel;
    using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

    /// <summary>
    /// Configuration changes listed in BotTheme.SplashConfigChanges are delivered to
    /// OnConfigurationChanged instead of destroying and recreating the activity.
    /// </summary>
    [Activity(ConfigurationChanges = BotTheme.SplashConfigChanges)]
    public class MainActivity : FormHostActivity, IMainActivityLegacy, IViewMenu, IAuthCallback
    {
        //---------------------------------------------------------------------
        private ModelSession m_aModelSession;
        /// <summary>
        /// Online banking helper created fresh for each activity instance in OnCreate. Its
        /// InProgress flag is what BankingInProgress checks before any wizard or account editor is
        /// opened.
        /// </summary>
        private OnlineBankingImpl m_aBanking;
        private Payments m_aPayments;
        /// <summary>
        /// Theme setting captured in OnCreate. OnResume compares it with the current setting and
        /// recreates the activity when they differ.
        /// </summary>
        private int m_nDarkTheme;
        /// <summary>
        /// Whether the scrim overlay is shown. It is saved and restored with the instance state, so
        /// a concealed screen stays concealed across recreation.
        /// </summary>
        private bool m_fScrim;
        /// <summary>
        /// Static so the wizard outlives this activity instance while the wizard activity runs.
        /// OnActivityResult reads it back and clears it on every path except StartOnboarding. On
        /// that path it stays set for the later REQUESTCODE_ONLINEINITIALIZECONTACT result, whose
        /// handler reads NewContact and then clears it.
        /// </summary>
        private static NewWizard g_aNewWizard;

        private View m_aScrimView;
        /// <summary>
        /// View shown in the content frame. Zero means nothing was restored, and OnCreate then
        /// falls back to Home.
        /// </summary>
        private ViewID m_nViewID;
        private DrawerLayout m_aDrawerLayout;
        private ActionBarDrawerToggle m_aDrawerToggle;
        private NavigationView m_aMainMenuDrawerView;
        /// <summary>
        /// Home view living in the navigation frame. It stays null in the single-view layout, where
        /// Home is shown in the content frame instead.
        /// </summary>
        private ViewBase m_aNavView;
        /// <summary>
        /// Non-null only when the chosen layout has a navigation frame. SplitView and several
        /// branches treat its nullness as the test for single-view mode.
        /// </summary>
        private FrameLayout m_aNavFrame;
        private ViewBase m_aContentView;
        private FrameLayout m_aContentFrame;
        /// <summary>
        /// Time of the last back press that showed the exit toast. It starts at DateTime.MinValue,
        /// so the first press never counts as the second of a pair.
        /// </summary>
        private DateTime m_tBackPressedTimeStamp;
        private Toast m_aToast;
        /// <summary>
        /// Static array read only when the drawer menu is built. Each custom item's menu id is its
        /// index in this array, and the click handler maps the id back to an element.
        /// </summary>
        private static BotMenuItem[] g_vCustomMenuItems;

        /// <summary>
        /// Drawer group ids. MainMenuView_NavigationItemSelected dispatches on these, and any other
        /// group, such as the store item's group 9, falls to its final else branch.
        /// </summary>
        private const int MENUGROUP_CUSTOM = 1;
        private const int MENUGROUP_NAVIGATEVIEW = 2;
        private const int MENUGROUP_SETTINGS = 4;
        private const int MENUGROUP_TOOLS = 7;

        /// <summary>
        /// These codes share one switch in OnActivityResult with the PaymentsImpl and
        /// OnlineBankingImpl request codes. The values must stay distinct, because a duplicate case
        /// label would not compile.
        /// </summary>
        private const int REQUESTCODE_NEWWIZARDACTIVITY = 1;
        private const int REQUESTCODE_ONLINETRACE = 4;
        private const int REQUESTCODE_OPENDOCUMENT = 5;

        //---------------------------------------------------------------------
        protected override void OnCreate(Bundle aBundle)
        {
            // Without a session nothing below can work, so the activity cancels and finishes.
            // base.OnCreate is still called because Android throws if an activity's onCreate
            // returns without calling the base implementation.
            if(ModelSession.Singleton == null)
            {
                Log.Error(App.Singleton.Manifest.AppProductID, "MainActivity.OnCreate without ModelSession.");
                this.SetResult(Result.Canceled);
                this.Finish();
                base.OnCreate(aBundle);
                return;
            }

            // Both helpers are bound to this activity, so they are rebuilt whenever the activity
            // is recreated, while the session itself is shared.
            m_aModelSession = ModelSession.Singleton;
            m_aPayments = new PaymentsImpl(m_aModelSession.Model, this);
            m_aBanking = new OnlineBankingImpl(this);
            m_nDarkTheme = BotTheme.DarkLightThemeSetting;

            // The saved view id and scrim flag are read before any view is built, so the same view
            // is recreated after rotation or process restore.
            if(aBundle != null)
            {
                m_fScrim = aBundle.GetBoolean("m_fScrim");
                m_nViewID = (ViewID)aBundle.GetInt("m_nViewID");
            }

            base.OnCreate(aBundle);

            this.SetContentView(Resource.Layout.mainactivity);

            // The drawer layout must be looked up before any _InflateView call, because
            // AddDrawerToggle registers the toggle on it.
            m_aDrawerLayout = this.FindViewById<DrawerLayout>(Resource.Id.mainactivity_drawerlayout);
            m_aMainMenuDrawerView = this.FindViewById<NavigationView>(Resource.Id.mainactivity_mainmenu);

            _CreateMainMenu(m_aMainMenuDrawerView);

            LayoutInflater aLayoutInflater = this.LayoutInflater;

            FrameLayout aActivityMainFrame = this.FindViewById<FrameLayout>(Resource.Id.mainactivity_root);
            // Width in dp selects the layout. For example, a 700 dp screen gets the split view,
            // and a 500 dp screen gets the single view.
            int nLayoutID = _ChooseLayout(Bot.WidthDP(this));
            View aRootView = aLayoutInflater.Inflate(nLayoutID, aActivityMainFrame, true);

            // Only the split layouts contain a navigation frame. In the single view this lookup
            // returns null, which marks single-view mode for the rest of the class.
            m_aNavFrame = aRootView.FindViewById<FrameLayout>(Resource.Id.mainactivity_navframe);
            m_aContentFrame = aRootView.FindViewById<FrameLayout>(Resource.Id.mainactivity_mainframe);

            // A restored Acct view would be meaningless without a selected account, so the
            // activity starts at Home in that case too.
            if(m_nViewID == 0 || !m_aModelSession.HaveSelection)
            {
                m_nViewID = ViewID.Home;
            }

            // In split layouts Home always occupies the navigation frame. The content frame is
            // then switched to Acct when an account is selected, or to Welcome otherwise, instead
            // of showing Home twice.
            if(m_aNavFrame != null)
            {
                m_aNavView = _CreateView(ViewID.Home);
                _InflateView(aLayoutInflater, m_aNavFrame, m_aNavView);

                if(m_nViewID == ViewID.Home)
                {
                    m_nViewID = m_aModelSession.HaveSelection ? ViewID.Acct : ViewID.Welcome;
                }
            }

            m_aContentView = _CreateView(m_nViewID);

            _InflateView(aLayoutInflater, m_aContentFrame, m_aContentView);

            // Restores the scrim from the flag read out of the bundle, or hides it on a fresh
            // start.
            m_aScrimView = this.FindViewById(Resource.Id.mainactivity_scrim);
            m_aScrimView.Visibility = m_fScrim ? ViewStates.Visible : ViewStates.Gone;
        }

        //---------------------------------------------------------------------
        protected override void OnStart()
        {
            base.OnStart();
        }

        //---------------------------------------------------------------------
        protected override void OnResume()
        {
            base.OnResume();

            // The theme was changed on another screen. The activity recreates itself and returns
            // at once, so no online sync starts on an instance that is about to be destroyed.
            if(m_nDarkTheme != BotTheme.DarkLightThemeSetting)
            {
                this.Recreate();
                return;
            }

            // One-shot start-up sync. The flag is cleared before SendReceiveAll so that a later
            // resume does not repeat it. The help video prompt is considered only on resumes
            // without that sync.
            if(m_aModelSession.RundrufOnStart)
            {
                m_aModelSession.RundrufOnStart = false;
                m_aBanking.SendReceiveAll(m_aModelSession.Model, OnlineSendReceiveFlags.None);
            }
            else if(HelpVideo.HasYouTubeVideo && !HelpVideo.DidAskYouTubeVideo)
            {
                // The video prompt appears only once online financial accounts exist and the user
                // has not been asked before.
                if(m_aModelSession.Model.HaveOnlineAccts(AcctTypes.FinAccount))
                {
                    HelpVideo.ConfirmWatchYouTubeVideo(this);
                }
            }
        }
        
        //---------------------------------------------------------------------
        protected override void OnPostResume()
        {
            base.OnPostResume();
            // After resume the content view may have changed its mode, so the drawer's checked
            // item is recomputed.
            this.UpdateNavigationMenu();
        }

        //---------------------------------------------------------------------
        public override void OnBackPressed()
        {
            // NAV-BACK PASSIVE
            if(this.NavigateBack())
            {
                return;
            }

            // CONFIRM EXIT
            if(AppSettingsAndroid.ConfirmExit)
            {
                // With ConfirmExit, exiting needs two back presses less than two seconds apart.
                // For example, presses at 0 s and 1.5 s exit. Presses at 0 s and 3 s only show the
                // toast again and restart the timer.
                DateTime tNow = DateTime.Now;
                TimeSpan tDiff = tNow - m_tBackPressedTimeStamp;

                if(tDiff.TotalSeconds < 2)
                {
                    // OK - EXIT PASSIVE
                    if(m_aToast != null)
                    {
                        // Cancels the reminder toast so it does not stay on screen after the
                        // activity closes.
                        m_aToast.Cancel();
                        m_aToast = null;
                    }

                    base.OnBackPressed();
                }
                else
                {
                    if(m_aToast == null)
                    {
                        // The toast is created once and reused for later presses until it is
                        // cancelled on exit.
                        m_aToast = Toast.MakeText(this, Resource.String.mainactivity_backpressedtoast, ToastLength.Short);
                    }

                    m_tBackPressedTimeStamp = tNow;
                    m_aToast.Show();
                }
            }
            else
            {
                base.OnBackPressed();
            }
        }
        
        //---------------------------------------------------------------------
        protected override void OnSaveInstanceState(Bundle aBundle)
        {
            base.OnSaveInstanceState(aBundle);

            // These keys must match the ones OnCreate reads when the bundle is restored.
            aBundle.PutBoolean("m_fScrim", m_fScrim);
            aBundle.PutInt("m_nViewID", (int)m_nViewID);
        }

        //---------------------------------------------------------------------
        protected override void OnDestroy()
        {
            // Views are torn down on every destroy, including recreation for a theme or
            // configuration change. Teardown also drops the drawer toggle.
            if(m_aNavView != null)
            {
                _TeardownView(m_aNavView);
                m_aNavView = null;
            }

            if(m_aContentView != null)
            {
                _TeardownView(m_aContentView);
                m_aContentView = null;
            }

            m_aNavFrame = null;
            m_aContentFrame = null;

            base.OnDestroy();

            // Only a real finish ends the running script, the pending wizard and the session. On
            // recreation the next instance reads ModelSession.Singleton again in OnCreate.
            if(this.IsFinishing)
            {
                if(OnlineBankingImpl.CurrentScript != null)
                {
                    OnlineBankingImpl.CurrentScript.AbortScript();
                }

                g_aNewWizard = null;

                if(m_aModelSession != null)
                {
                    // The model is captured before Dispose so it can still be handed to the
                    // background replenish services afterwards.
                    Model aModelForCloud = m_aModelSession.Model;
                    m_aModelSession.Dispose();
                    m_aModelSession = null;

                    // If this is a Replenished app, resume background periodic services
                    if(!ModelOEM.NoReplenish)
                    {
                        ReplenishServices.StartBackgroundServices(aModelForCloud);
                    }
                }

                CloudGlue.Starter.CloseMainActivity();

                if(!ModelOEM.NoReplenish)
                {
                    ReplenishService.StartService();
                }
            }
        }

        //---------------------------------------------------------------------
        public override bool OnKeyUp(Keycode nKeycode, KeyEvent aKeyEvent)
        {
            bool fHandled = false;

            // The hardware Menu key toggles the drawer and is reported as handled. Every other key
            // goes to the base class.
            if(nKeycode == Keycode.Menu)
            {
                if(m_aDrawerLayout.IsDrawerOpen(m_aMainMenuDrawerView))
                {
                    m_aDrawerLayout.CloseDrawers();
                }
                else
                {
                    m_aDrawerLayout.OpenDrawer(m_aMainMenuDrawerView);
                }

                fHandled = true;
            }

            return fHandled || base.OnKeyUp(nKeycode, aKeyEvent);
        }

        //---------------------------------------------------------------------
        public override void OnConfigurationChanged(Configuration aNewConfig)
        {
            // The toggle exists only after _InflateView attached one to a view's toolbar. It may
            // be null, for example after the views were torn down.
            if(m_aDrawerToggle != null)
            {
                // Pass any configuration change to the drawer toggle
                m_aDrawerToggle.OnConfigurationChanged(aNewConfig);
            }

            base.OnConfigurationChanged(aNewConfig);
        }

        //---------------------------------------------------------------------
        protected override void OnPostCreate(Bundle aSavedInstanceState)
        {
            if(m_aDrawerToggle != null)
            {
                // Sync the toggle state after onRestoreInstanceState has occurred.
                m_aDrawerToggle.SyncState();
            }

            base.OnPostCreate(aSavedInstanceState);
        }

        //---------------------------------------------------------------------
        public override bool OnOptionsItemSelected(IMenuItem aMenuItem)
        {
            // The toggle's return value is ignored, so base handling always runs as well.
            if(m_aDrawerToggle != null)
            {
                // Pass the event to ActionBarDrawerToggle
                m_aDrawerToggle.OnOptionsItemSelected(aMenuItem);
            }

            return base.OnOptionsItemSelected(aMenuItem);
        }

        //---------------------------------------------------------------------
        public override void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions, Permission[] vnGrantResults)
        {
            // Only a single camera permission that was granted resumes the grab that requested it.
            // A denial, or a multi-permission result, just falls through to the base class.
            if(vsPermissions.Length == 1 && vnGrantResults.Length == 1)
            {
                if(vsPermissions[0] == Android.Manifest.Permission.Camera && vnGrantResults[0] == Permission.Granted)
                {
                    switch(nRequestCode)
                    {
                        case PaymentsImpl.REQUESTCODE_GRABREMITTQR:
                            Payments.StartGrabQR();
                            break;

                        case PaymentsImpl.REQUESTCODE_GRABREMITTPHOTO:
                            Payments.StartGrabPhoto();
                            break;
                    }
                }
            }

            base.OnRequestPermissionsResult(nRequestCode, vsPermissions, vnGrantResults);
        }

        //---------------------------------------------------------------------
        protected override void OnActivityResult(int nRequestCode, Result nResultCode, Intent aIntent)
        {
            // Each request code maps to one follow-up action. The intent action check after the
            // switch runs for every result that carries an intent.
            switch(nRequestCode)
            {
                case REQUESTCODE_NEWWIZARDACTIVITY:
                    // Only a successful wizard that produced a contact triggers a follow-up,
                    // chosen by its PostAction. Every other outcome discards the wizard.
                    if(nResultCode == Result.Ok && g_aNewWizard != null && g_aNewWizard.NewContact != null)
                    {
                        switch(g_aNewWizard.PostAction)
                        {
                            case NewWizardPostAction.StartOnboarding:
                                m_aBanking.Initialize(g_aNewWizard.NewContact, false);
                                break;

                            case NewWizardPostAction.QuickSyncNewContact:
                                m_aBanking.SyncContact(g_aNewWizard.NewContact, true, null);
                                g_aNewWizard = null;
                                break;

                            default:
                                g_aNewWizard = null;
                                break;
                        }
                    }
                    else
                    {
                        g_aNewWizard = null;
                    }

                    // The screen returns to Home after any wizard result, successful or not.
                    NavigateTo(ViewID.Home);
                    break;

                case OnlineBankingImpl.REQUESTCODE_ONLINEINITIALIZECONTACT:
                    // The INI letter is shown only after a successful initialization of the
                    // contact saved in the pending wizard.
                    if(nResultCode == Result.Ok && g_aNewWizard != null && g_aNewWizard.NewContact != null)
                    {
                        m_aBanking.ShowIniLetter(g_aNewWizard.NewContact);
                    }

                    g_aNewWizard = null;
                    break;

                case PaymentsImpl.REQUESTCODE_GRABPAYEEQR:
                    // The two payee grabs differ only in the grabber used. A failed or cancelled
                    // grab leaves the payments unchanged.
                    PaymtGrabResult aQRResult = QRCodeGrabber.ContinueGrab(nResultCode, aIntent);

                    if (aQRResult.IsSuccess)
                    {
                        m_aPayments.NewGrabbedPayee(aQRResult.ResultPaymt);
                    }
                    break;

                case PaymentsImpl.REQUESTCODE_GRABPAYEEPHOTO:
                    PaymtGrabResult aPhotoResult = PhotoGrabber.ContinueGrab(nResultCode, aIntent);

                    if (aPhotoResult.IsSuccess)
                    {
                        m_aPayments.NewGrabbedPayee(aPhotoResult.ResultPaymt);
                    }
                    break;

                // The remittance grabs mirror the payee grabs, but they feed NewGrabbedRemitt. The
                // camera-permission path also restarts these two grabs.
                case PaymentsImpl.REQUESTCODE_GRABREMITTQR:
                    PaymtGrabResult aRemittResult = QRCodeGrabber.ContinueGrab(nResultCode, aIntent);

                    if(aRemittResult.IsSuccess)
                    {
                        m_aPayments.NewGrabbedRemitt(aRemittResult.ResultPaymt);
                    }
                    break;

                case PaymentsImpl.REQUESTCODE_GRABREMITTPHOTO:
                    PaymtGrabResult aRemittPhotoResult = PhotoGrabber.ContinueGrab(nResultCode, aIntent);

                    if(aRemittPhotoResult.IsSuccess)
                    {
                        m_aPayments.NewGrabbedRemitt(aRemittPhotoResult.ResultPaymt);
                    }
                    break;

                case REQUESTCODE_OPENDOCUMENT:
                    // A cancelled picker is ignored. Otherwise the picked document goes to the
                    // current content view.
                    if(nResultCode == Result.Ok)
                    {
                        _OnOpenDocumentResult(aIntent);
                    }
                    break;

                case OnlineBankingImpl.REQUESTCODE_ONLINEBANKINGACTIVITY:
                    break;
            }

            // Independent of the request code, a result intent with action INTENT_SENDORDER sends
            // the outbox order it names. An id that fails int.TryParse is skipped, and the order
            // is sent only if it exists and is in the PaymentReady state.
            if(aIntent != null)
            {
                switch(aIntent.Action)
                {
                    case "INTENT_SENDORDER":
                        string sOutboxOrderOID = aIntent.GetStringExtra("INTENTEXTRA_SENDORDER_OID");
                        int nOutboxOrderOID = -1;

                        if(int.TryParse(sOutboxOrderOID, out nOutboxOrderOID))
                        {
                            OutboxOrder aOutboxOrder = (OutboxOrder) m_aModelSession.Model.Outbox.FindObject(nOutboxOrderOID);

                            if(aOutboxOrder != null && aOutboxOrder.State == OutboxOrderState.PaymentReady)
                            {
                                m_aBanking.SendOrder(aOutboxOrder);
                            }
                        }
                        break;
                }
            }
        }

        //---------------------------------------------------------------------
        // INTERFACE IMainActivity
        //---------------------------------------------------------------------
        public OnlineBanking Banking
        {
            // Exposes the concrete helper through its OnlineBanking base type.
            get { return m_aBanking; }
        }

        //---------------------------------------------------------------------
        public Payments Payments
        {
            get { return m_aPayments; }
        }

        //---------------------------------------------------------------------
        public bool SplitView
        {
            // True exactly when the inflated layout has a navigation frame, meaning one of the two
            // split layouts.
            get { return m_aNavFrame != null; }
        }

        //---------------------------------------------------------------------
        public void ExecuteNotificationAction(ModelNotification aNotification)
        {
            // The type of ActionContext depends on the action: ViewID, AcctPortfItem, string,
            // AcctPaymt[] or SupaUrlRequest. Each case casts it directly, so a mismatched context
            // throws InvalidCastException.
            object oContext = aNotification.ActionContext;

            switch(aNotification.Action)
            {
                case ModelNotificationAction.SendOutbox:

                    if(ModelOEM.NoOrders == false)
                    {
                        m_aBanking?.SendOutbox(m_aModelSession.Model.Outbox);
                    }
                    break;


                case ModelNotificationAction.NavigateTo:
                    ViewID nViewID = (ViewID) oContext;

                    // For a bank account type flag, all accounts are selected first. NavigateTo
                    // then turns the flag into the Acct view in that mode.
                    if((ViewID.BankAcctTypes & nViewID) != 0)
                    {
                        ModelSession.Singleton.SelectAllAccts();
                    }

                    this.NavigateTo(nViewID);
                    break;


                case ModelNotificationAction.ShowPortfItem:
                    AcctPortfItem aPortfItem = (AcctPortfItem) oContext;
                    m_aPayments?.ShowPortfItem(aPortfItem, FormMode.Edit);
                    break;


                case ModelNotificationAction.OpenUrl:
                    string sUrl = (string) oContext;
                    App.Singleton.LaunchWebPage(sUrl);
                    break;


                case ModelNotificationAction.ExecuteBulkOrder:
                    // Bulk orders are built and sent only when orders are enabled and PayCheck is
                    // off. Otherwise the notification is silently ignored.
                    if(ModelOEM.NoOrders == false && ModelOEM.PayCheck == false)
                    {
                        AcctPaymt[] vPaymtsForBulkOut = (AcctPaymt[]) oContext;
                        OutboxOrder[] vBulkOrders = BulkOrders.BulkSubmitOrder(m_aModelSession.Model, vPaymtsForBulkOut);
                        m_aBanking?.SendOrders(vBulkOrders);
                    }
                    break;

                case ModelNotificationAction.ShowNewAcctWizard:
                    this.ShowNewAcct();
                    break;

                case ModelNotificationAction.ShowNewFinWizard:
                    this.ShowNewFinWizard();
                    break;

                case ModelNotificationAction.ShowNewEbicsWizard:
                    this.ShowNewEbicsWizard();
                    break;

                case ModelNotificationAction.ShowOnboardingWizard:
                    this.ShowOnboarding();
                    break;

                case ModelNotificationAction.NavigateUrlRequest:
                    SupaUrlRequest aUrlRequest = (SupaUrlRequest) oContext;
                    m_aPayments?.ShowUrlRequest(aUrlRequest);
                    break;


                case ModelNotificationAction.ShowLicensePage:
                    ShowLicense();
                    break;


                // Actions this activity does not handle are handed back to the notification
                // itself.
                default:
                    aNotification.Activate();
                    break;
            }
        }

        //---------------------------------------------------------------------
        public void ShowNewAcct()
        {
            // Each wizard launcher follows the same pattern. It refuses while banking runs, with
            // an info dialog. Otherwise it stores the wizard in the static field that
            // OnActivityResult reads and starts it with REQUESTCODE_NEWWIZARDACTIVITY.
            if(this.BankingInProgress())
            {
                return;
            }

            g_aNewWizard = new NewAcctWizard(m_aModelSession.Model);
            FormActivity.ShowWizard(g_aNewWizard, this, REQUESTCODE_NEWWIZARDACTIVITY);
        }

        //---------------------------------------------------------------------
        public void ShowEditAccts()
        {
            if(this.BankingInProgress())
            {
                return;
            }

            this.StartActivityForResult(typeof(EditAcctsActivity), 7077);
        }

        //---------------------------------------------------------------------
        public void ShowNewEbicsWizard()
        {
            if(this.BankingInProgress())
            {
                return;
            }

            // Same flow as ShowNewAcct, with the EBICS wizard as the pending wizard.
            g_aNewWizard = new NewEbicsWizard(m_aModelSession.Model);
            FormActivity.ShowWizard(g_aNewWizard, this, REQUESTCODE_NEWWIZARDACTIVITY);
        }

        //---------------------------------------------------------------------
        public void ShowImportEbics()
        {
            if(this.BankingInProgress())
            {
                return;
            }

            // Imports an existing EBICS setup using the PVC security medium type. The result
            // returns through the same wizard request code.
            g_aNewWizard = new NewEbicsImportWizard(m_aModelSession.Model, EbicsSecurityMediumType.PVC);
            FormActivity.ShowWizard(g_aNewWizard, this, REQUESTCODE_NEWWIZARDACTIVITY);
        }

        //---------------------------------------------------------------------
        public void ShowNewFinWizard()
        {
            if(this.BankingInProgress())
            {
                return;
            }

            g_aNewWizard = new NewFinWizard(m_aModelSession.Model, false);
            FormActivity.ShowWizard(g_aNewWizard, this, REQUESTCODE_NEWWIZARDACTIVITY);
        }

        //---------------------------------------------------------------------
        public void ShowOnboarding()
        {
            if(this.BankingInProgress())
            {
                return;
            }

            // Same wizard type as ShowNewFinWizard, built with true instead of false. Both results
            // arrive under REQUESTCODE_NEWWIZARDACTIVITY.
            g_aNewWizard = new NewFinWizard(m_aModelSession.Model, true);
            FormActivity.ShowWizard(g_aNewWizard, this, REQUESTCODE_NEWWIZARDACTIVITY);
        }

        //---------------------------------------------------------------------
        public void ShowTrace(OnlineTrace aTrace)
        {
            // Trace results come back under REQUESTCODE_ONLINETRACE, which OnActivityResult has no
            // case for.
            OnlineTraceActivity.ShowTrace(this, REQUESTCODE_ONLINETRACE, aTrace);
        }

        //---------------------------------------------------------------------
        public void ShowLicense()
        {
            // Nothing happens when no in-app store is available. The store callback re-checks the
            // session because it may already have been disposed by OnDestroy by the time the
            // callback runs.
            if(InAppStore.HasStore)
            {
                InAppStore.OpenStore(this, delegate
                {
                    Model aModel = m_aModelSession?.Model;

                    if(aModel != null)
                    {
                        ModelLicense.Singleton.ProduceNotifications(m_aModelSession.Model);
                    }
                });
            }
        }

        //---------------------------------------------------------------------
        public void NavigateTo(ViewID nNewViewID)
        {
            // Resolves the target first. A bank account type flag becomes the Acct view with that
            // flag as its mode, and Home in a split layout becomes Acct or Welcome. For example,
            // NavigateTo(Home) with a selection in a split layout shows Acct.
            if(nNewViewID == ViewID.None)
            {
                return;
            }

            ViewID nViewMode = ViewID.None;

            if((ViewID.BankAcctTypes & nNewViewID) != 0)
            {
                nViewMode = nNewViewID;
                nNewViewID = ViewID.Acct;
            }

            if(nNewViewID == ViewID.Home && m_aNavFrame != null)
            {
                nNewViewID = m_aModelSession.HaveSelection ? ViewID.Acct : ViewID.Welcome;
            }

            // Asking for the current view never rebuilds it. For Acct only a changed view mode is
            // applied, and the drawer is re-synced.
            if(m_aContentView != null && nNewViewID == m_nViewID)
            {
                if(nNewViewID == ViewID.Acct)
                {
                    ViewAcct aViewAcct = (ViewAcct) m_aContentView;

                    if(nViewMode != aViewAcct.CurrentViewMode)
                    {
                        aViewAcct.CurrentViewMode = nViewMode;
                        this.UpdateNavigationMenu();
                    }
                }

                return;
            }
            else if(m_aContentView != null)
            {
                // Teardown also removes the drawer toggle. Clearing the frame ensures the old
                // view's layout is gone before the new one is added.
                _TeardownView(m_aContentView);
                m_aContentFrame.RemoveAllViews();
                m_aContentView = null;
            }

            m_nViewID = nNewViewID;
            m_aContentView = _CreateView(m_nViewID);
            _InflateView(this.LayoutInflater, m_aContentFrame, m_aContentView);

            // The mode can be set only after the new Acct view has been created and set up. Its
            // default mode is kept when no bank account type was requested.
            if(m_nViewID == ViewID.Acct && nViewMode != ViewID.None)
            {
                ViewAcct aViewAcct = (ViewAcct) m_aContentView;
                aViewAcct.CurrentViewMode = nViewMode;
            }

            this.UpdateNavigationMenu();
        }

        //---------------------------------------------------------------------
        public bool NavigateBack()
        {
            // Back is consumed in this order: closing the open drawer, the content view's own back
            // handling, the navigation view's, and finally a return to Home in single-view mode.
            // False lets OnBackPressed continue with the exit logic.
            if(m_aDrawerLayout.IsDrawerOpen(m_aMainMenuDrawerView))
            {
                // Close drawer, and get new view, stay on current view.
                m_aDrawerLayout.CloseDrawers();

                // No further processing.
                return true;
            }

            if(m_aContentView != null && m_aContentView.NavigateBack())
            {
                return true;
            }

            if(m_aNavView != null && m_aNavView.NavigateBack())
            {
                return true;
            }

            if(this.SplitView == false && m_nViewID != ViewID.Home)
            {
                this.NavigateTo(ViewID.Home);
                return true;
            }

            return false;
        }

        //---------------------------------------------------------------------
        public void UpdateNavigationMenu()
        {
            // Drawer item ids are ViewID values. For the Acct view, the item for the current view
            // mode is tried first, then the item for the view id. When neither exists, the checked
            // item is cleared so no stale entry stays highlighted.
            IMenuItem aMenuItem = null;

            if(m_nViewID == ViewID.Acct)
            {
                ViewAcct aViewAcct = m_aContentView as ViewAcct;

                if(aViewAcct != null)
                {
                    aMenuItem = m_aMainMenuDrawerView.Menu.FindItem((int) aViewAcct.CurrentViewMode);
                }
            }

            if(aMenuItem == null)
            {
                aMenuItem = m_aMainMenuDrawerView.Menu.FindItem((int) m_nViewID);
            }

            if(aMenuItem == null)
            {
                m_aMainMenuDrawerView.CheckedItem?.SetChecked(false);
            }
            else
            {
                m_aMainMenuDrawerView.CheckedItem = aMenuItem;
            }
        }

        //---------------------------------------------------------------------
        internal void AddDrawerToggle(Toolbar aToolbar)
        {
            // The same string resource serves as both the open and close descriptions. SyncState
            // draws the indicator for the drawer's current state straight away.
            m_aDrawerToggle = new ActionBarDrawerToggle(this, m_aDrawerLayout, aToolbar, Resource.String.mainactivity_mainmenu, Resource.String.mainactivity_mainmenu);
            m_aDrawerLayout.AddDrawerListener(m_aDrawerToggle);
            m_aDrawerToggle.SyncState();
        }

        //---------------------------------------------------------------------
        internal void RemoveDrawerToggle()
        {
            // Does nothing when no toggle is attached, so it can be called on every teardown.
            if(m_aDrawerToggle != null)
            {
                m_aDrawerLayout.RemoveDrawerListener(m_aDrawerToggle);
                m_aDrawerToggle = null;
            }
        }

        //---------------------------------------------------------------------
        // INTERFACE IMainActivityLegacy
        //---------------------------------------------------------------------
        public void Conceal(bool fConceal)
        {
            // Both the flag and the view are updated, so the state written in OnSaveInstanceState
            // always matches what is on screen.
            m_fScrim = fConceal;
            m_aScrimView.Visibility = m_fScrim ? ViewStates.Visible : ViewStates.Gone;
        }

        //---------------------------------------------------------------------
        public static void SetCustomMenuItems(BotMenuItem[] vCustomMenuItems)
        {
            // Takes effect only when a MainActivity next builds its drawer menu. The click handler
            // reads the array at click time, so replacing it later can change which item an
            // existing menu index refers to.
            g_vCustomMenuItems = vCustomMenuItems;
        }

        //---------------------------------------------------------------------
        internal bool BankingInProgress()
        {
            // Shows the in-progress dialog as a side effect. Callers simply return when this
            // yields true.
            if(m_aBanking.InProgress)
            {
                BotDialogs.Info(this, Resource.String.mainactivity_bankinginprogress, null);
                return true;
            }

            return false;
        }

        //---------------------------------------------------------------------
        // INTERFACE IViewMenu
        //---------------------------------------------------------------------
        public IMenuItem AddMenuItem(string sTitle, int nItemId, int nIconResID, IMenuItemOnMenuItemClickListener aMenuItemClickListener)
        {
            // Forwards to the current content view and wires the listener onto the returned item.
            // This assumes a content view exists.
            IMenuItem aMenuItem = m_aContentView.AddMenuItem(sTitle, nItemId, nIconResID);
            aMenuItem.SetOnMenuItemClickListener(aMenuItemClickListener);
            return aMenuItem;
        }

        //---------------------------------------------------------------------
        public void UpdateMenuItem(IMenuItem aMenuItem, string sTitle, int nIconResID)
        {
            m_aContentView?.UpdateMenuItem(aMenuItem, sTitle, nIconResID);
        }

        //---------------------------------------------------------------------
        // INTERFACE IAuthCallback
        //---------------------------------------------------------------------
        public void GetCredentialFinished(bool fSuccess, bool fFromHHD)
        {
            // A successful credential obtained through HHD also calls UnlockRSCT. In every case
            // the outcome is forwarded to the currently running online script.
            if(fSuccess == true && fFromHHD == true)
            {
                ModelLicense.Singleton.UnlockRSCT();
            }

            OnlineBankingImpl.CurrentScript.GetCredentialFinished(fSuccess);
        }

        //---------------------------------------------------------------------
        public void SelectObjectFinished(object aObject)
        {
            // Forwards the user's choice to the currently running online script.
            OnlineBankingImpl.CurrentScript.SelectObjectFinished(aObject);
        }

        //---------------------------------------------------------------------
        public void OpenDocument(bool fAllowMultiple, params string[] vsMimeTypes)
        {
            Intent aIntent = new Intent(Intent.ActionOpenDocument);
            aIntent.SetType("*/*");
            aIntent.AddCategory(Intent.CategoryOpenable);

            if(fAllowMultiple == true)
            {
                aIntent.PutExtra(Intent.ExtraAllowMultiple, true);
            }

            if(vsMimeTypes != null && vsMimeTypes.Length > 0)
            {
                aIntent.PutExtra(Intent.ExtraMimeTypes, vsMimeTypes);
            }

            this.StartActivityForResult(aIntent, REQUESTCODE_OPENDOCUMENT);
        }

        //---------------------------------------------------------------------
        private void _CreateMainMenu(NavigationView aMenuView)
        {
            // The header's lock button closes the activity. The finishing path of OnDestroy then
            // disposes the session.
            View aHeaderView = aMenuView.InflateHeaderView(Resource.Layout.mainactivity_navheader);

            AppCompatImageButton aLockButton = aHeaderView.FindViewById<AppCompatImageButton>(Resource.Id.mainactivity_lockbutton);

            if(aLockButton != null)
            {
                aLockButton.Click += delegate
                {
                    this.Finish();
                };
            }

            AppCompatImageView aBanner = aHeaderView.FindViewById<AppCompatImageView>(Resource.Id.mainactivity_navbanner);
            // The theme attributes are read by their position in this array: 0 banner image, 1
            // banner tint, 2 header background, 3 close icon tint. Zero means the attribute is not
            // set.
            TypedArray aStyleAttrs = aHeaderView.Context.Theme.ObtainStyledAttributes(new int[]
            {
                Resource.Attribute.bankingNavHeaderImage, Resource.Attribute.bankingNavHeaderTintColor, Resource.Attribute.bankingNavHeaderBackColor,
                Resource.Attribute.bankingNavHeaderCloseIconTintColor
            });

            if(aStyleAttrs.IndexCount > 0)
            {
                if(aBanner != null)
                {
                    int nImageResourceID = aStyleAttrs.GetResourceId(0, 0);

                    if(nImageResourceID != 0)
                    {
                        aBanner.SetImageResource(nImageResourceID);
                    }

                    Color aTintColor = aStyleAttrs.GetColor(1, 0);

                    if(aTintColor != 0)
                    {
                        aBanner.SupportImageTintList = Android.Content.Res.ColorStateList.ValueOf(aTintColor);
                    }
                }

                Color aBannerColor = aStyleAttrs.GetColor(2, 0);

                if(aBannerColor != 0)
                {
                    aHeaderView.SetBackgroundColor(aBannerColor);
                }

                if(aLockButton != null)
                {
                    Color aCloseIconTintColor = aStyleAttrs.GetColor(3, 0);

                    if(aCloseIconTintColor != 0)
                    {
                        // The lock button is forced to full opacity only when the theme supplies a
                        // tint for it.
                        aLockButton.Alpha = 1.0F;
                        aLockButton.SupportImageTintList = Android.Content.Res.ColorStateList.ValueOf(aCloseIconTintColor);
                    }
                }
            }

            // A TypedArray must be recycled after use.
            aStyleAttrs.Recycle();

            IMenu aMainMenu = aMenuView.Menu;
            // All drawer selections go through one handler that dispatches on the group id.
            aMenuView.NavigationItemSelected += MainMenuView_NavigationItemSelected;

            ViewIconSource aViewIconSource = new ViewIconSource(aMenuView.Context);
            ToolIconSource aToolIconSource = new ToolIconSource(aMenuView.Context);

            // Add "Custom" group items
            if(g_vCustomMenuItems != null)
            {
                // Custom item ids are their array indices. For example, the third custom item gets
                // id 2, which the handler uses to index g_vCustomMenuItems.
                int nItemIndex = 0;

                foreach(BotMenuItem aBotMenuItem in g_vCustomMenuItems)
                {
                    IMenuItem aMenuItem = aMainMenu.Add(MENUGROUP_CUSTOM, nItemIndex, 0, aBotMenuItem.Text);

                    if(aBotMenuItem.ImageDrawableResID != 0)
                    {
                        aMenuItem.SetIcon(aBotMenuItem.ImageDrawableResID);
                    }

                    nItemIndex++;
                }
            }

            // "View" / "NavigateView" group.
            ViewID[] vViewIDs_View = ToolbarSettings.GetToolbarViews(false);

            foreach(ViewID nViewID in vViewIDs_View)
            {
                // The ViewID value itself is the menu id. UpdateNavigationMenu and the click
                // handler both rely on this mapping.
                IMenuItem aMenuItem = aMainMenu.Add(MENUGROUP_NAVIGATEVIEW, (int) nViewID, 0, ViewName.GetViewDisplayName(nViewID));
                aMenuItem.SetIcon( aViewIconSource.GetViewIcon(nViewID ) );
            }

            // Only navigation items can show a checked state, and at most one of them at a time.
            aMainMenu.SetGroupCheckable(MENUGROUP_NAVIGATEVIEW, true, true);

            // Add SETTINGS Group items
            ToolMenuItem[] vSettingsItems = ToolMenu.GetMainSettingsItems();

            foreach(ToolMenuItem aSettingsItem in vSettingsItems)
            {
                IMenuItem aMenuItem = aMainMenu.Add(MENUGROUP_SETTINGS, (int) aSettingsItem.ItemType, 0, aSettingsItem.Name);
                aMenuItem.SetIcon(aToolIconSource.GetIcon(aSettingsItem.IconName));
            }

            // Add TOOLS Group items
            ToolMenuItem[] vToolItems = ToolMenu.GetMainToolItems();

            foreach(ToolMenuItem aToolItem in vToolItems)
            {
                IMenuItem aMenuItem = aMainMenu.Add(MENUGROUP_TOOLS, (int) aToolItem.ItemType, 0, aToolItem.Name);
                aMenuItem.SetIcon(aToolIconSource.GetIcon(aToolItem.IconName));
            }

            // Add "License" item:
            if(InAppStore.HasStore)
            {
                // Group 9 matches none of the named groups, so id 9001 is handled in the handler's
                // final else branch.
                IMenuItem aMenuItem = aMainMenu.Add(9, 9001, 0, Resource.String.mainactivity_shopmenuitem);
                aMenuItem.SetIcon(Resource.Drawable.ic_menu_shop);
            }

            // Add "Help" item:
            HelpMenuImpl.AddHelpMenuGroup(aMainMenu);
        }

        //---------------------------------------------------------------------
        private void MainMenuView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            IMenuItem aMenuItem = e.MenuItem;

            if(aMenuItem.GroupId == MENUGROUP_NAVIGATEVIEW)
            {
                ViewID nViewID = (ViewID) aMenuItem.ItemId;

                // Picking a bank account type from the drawer shows all accounts in that mode,
                // just as a NavigateTo notification does.
                if((ViewID.BankAcctTypes & nViewID) != 0)
                {
                    m_aModelSession.SelectAllAccts();
                }

                NavigateTo(nViewID);
            }

            else if(aMenuItem.GroupId == MENUGROUP_CUSTOM)
            {
                int nItemID = aMenuItem.ItemId;

                // The range check drops clicks whose index no longer fits the current custom item
                // array.
                if(g_vCustomMenuItems != null && nItemID >= 0 && nItemID < g_vCustomMenuItems.Length)
                {
                    BotMenuItem aBotMenuItem = g_vCustomMenuItems[nItemID];
                    aBotMenuItem.RaiseClickEvent(this, null);
                }
            }

            else if(aMenuItem.GroupId == MENUGROUP_SETTINGS)
            {
                ToolMenuItemType nItemType = (ToolMenuItemType) aMenuItem.ItemId;

                switch(nItemType)
                {
                    case ToolMenuItemType.NewAccount:
                        ShowNewAcct();
                        break;

                    case ToolMenuItemType.NewFintsBank:
                        ShowNewFinWizard();
                        break;

                    case ToolMenuItemType.NewEbicsBank:
                        ShowNewEbicsWizard();
                        break;

                    case ToolMenuItemType.BankAccts:
                        ShowEditAccts();
                        break;

                    case ToolMenuItemType.BankTypes:
                        m_aPayments.ShowSettings();
                        break;

                    case ToolMenuItemType.Contacts:
                        NavigateTo(ViewID.Contacts);
                        break;
                }
            }

            else if(aMenuItem.GroupId == MENUGROUP_TOOLS)
            {
                ToolMenuItemType nItemType = (ToolMenuItemType) aMenuItem.ItemId;

                switch(nItemType)
                {
                    case ToolMenuItemType.ImportMT940:
                        this.m_aPayments.ShowImport(m_aModelSession.FirstAcct, FormMode.Add);
                        break;

                    case ToolMenuItemType.ExportMT940:
                        m_aPayments.ShowExport(m_aModelSession.FirstAcct, FormMode.Add);
                        break;
                }
            }

            else
            {
                int nItemId = aMenuItem.ItemId;

                switch(nItemId)
                {
                    // Ids in the final branch come from the store item added in _CreateMainMenu
                    // and from the help menu group.
                    case 9001:  // PURCHASE
                        ShowLicense();
                        break;

                    case 9002:  // HELP
                        HelpMenuImpl aHelpImpl = new HelpMenuImpl(m_aPayments);
                        BotMenu aHelpMenu = aHelpImpl.CreateMenu(NavigateTo);
                        aHelpMenu.Choose();
                        break;
                }
            }

            // The drawer is closed after every selection, whichever group it came from.
            m_aDrawerLayout.CloseDrawer(m_aMainMenuDrawerView);
        }

        //---------------------------------------------------------------------
        private static int _ChooseLayout(int nWidthDP)
        {
            // The thresholds are 962 dp and 642 dp. For example, a width of 962 gives the wide
            // split view, 961 gives the split view, and 641 gives the single view.
            int nLayoutID;

            if(nWidthDP >= 960 + 2)
            {
                nLayoutID = Resource.Layout.mainactivity_widesplitview;
            }
            else if(nWidthDP >= 640 + 2)
            {
                nLayoutID = Resource.Layout.mainactivity_splitview;
            }
            else
            {
                nLayoutID = Resource.Layout.mainactivity_singleview;
            }

            return nLayoutID;
        }

        //---------------------------------------------------------------------
        private ViewBase _CreateView(ViewID nViewID)
        {
            // Ids without a case yield null, which _InflateView cannot handle because it reads the
            // view's layout id.
            ViewBase aView = null;

            switch(nViewID)
            {
                case ViewID.Home:
                    aView = new ViewHome(this);
                    break;

                case ViewID.Acct:
                    aView = new ViewAcct(this);
                    break;

                case ViewID.Contacts:
                    aView = new ViewContacts(this);
                    break;

                case ViewID.Outbox:
                    aView = new ViewOutbox(this);
                    break;

                case ViewID.Payees:
                    aView = new ViewPayees(this);
                    break;

                case ViewID.Payers:
                    aView = new ViewPayers(this);
                    break;

                case ViewID.Mandates:
                    aView = new ViewMandates(this);
                    break;

                case ViewID.Rates:
                    aView = new ViewExchangeRates(this);
                    break;

                case ViewID.Categories:
                    aView = new ViewCategories(this);
                    break;

                case ViewID.Totals:
                    aView = new ViewTotals(this);
                    break;

                case ViewID.Traces:
                    aView = new ViewTraces(this);
                    break;

                case ViewID.Welcome:
                    aView = new ViewWelcome(this);
                    break;

                case ViewID.Map:
                    aView = new ViewMapLegacy(this);
                    break;

                case ViewID.Invoices:
                    aView = new ViewInvoices(this);
                    break;
            }

            return aView;
        }

        //---------------------------------------------------------------------
        private void _InflateView(LayoutInflater aLayoutInflater, ViewGroup aFrameLayout, ViewBase aView)
        {
            // The frame is cleared first so it holds only the new view. Inflating with
            // attachToRoot false and then calling AddView yields the inflated root itself, which
            // is passed on to Setup.
            aFrameLayout.RemoveAllViews();

            const bool fAttachToRoot = false;

            ViewGroup aInflatedView = (ViewGroup) aLayoutInflater.Inflate(aView.LayoutResourceID, aFrameLayout, fAttachToRoot);
            aFrameLayout.AddView(aInflatedView);

            // Setup receives the inflated layout before Shown is called.
            aView.Setup(aInflatedView);
            aView.Shown();

            Toolbar aToolbar = aInflatedView.FindViewById<Toolbar>(Resource.Id.actionbar);

            // A drawer toggle is attached to the view's toolbar only in single-view mode, or for
            // the Home view in the navigation frame.
            if(m_aNavFrame == null || aView.ViewID == ViewID.Home)
            {
                this.AddDrawerToggle(aToolbar);
            }
        }

        //---------------------------------------------------------------------
        private void _TeardownView(ViewBase aView)
        {
            // Every teardown also detaches the drawer toggle.
            aView.Teardown();

            this.RemoveDrawerToggle();
        }

        //---------------------------------------------------------------------
        private void _OnOpenDocumentResult(Intent aIntent)
        {
            // Document results are ignored when no content view exists.
            m_aContentView?.OnOpenDocument(aIntent);
        }
    }
}
