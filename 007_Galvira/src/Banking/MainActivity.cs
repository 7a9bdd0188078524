using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BankingReplenish;
using Galvira.BotUtil;
using Galvira.Cloud;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Banking.Views;

namespace Galvira.Banking {
	[Activity]
	public class MainActivity : BotSecureActivity, IAcctHubHostActivity, IMainActivityLegacy, IViewMenu {

		private ModelSession m_aModelSession = null;
		private OnlineBankingImpl m_aBanking = null;
		private Payments m_aPayments = null;

		private int m_nDarkTheme = 0;
		private bool m_fScrim = false;

		private static NewWizard g_aNewWizard = null;

		private View m_aScrimView = null;

		private ViewID m_nViewID = ViewID.Unknown;
		private DrawerLayout m_aDrawerLayout = null;
		private ActionBarDrawerToggle m_aDrawerToggle = null;
		private NavigationView m_aMainMenuDrawerView = null;
		private ViewBase m_aNavView = null;
		private FrameLayout m_aNavFrame = null;
		private ViewBase m_aContentView = null;
		private FrameLayout m_aContentFrame = null;

		private static BotMenuItem[] g_vCustomMenuItems = null;

		private const int MENUGROUP_CUSTOM = 1;

		private const int MENUGROUP_NAVIGATEVIEW = 2;

		private const int MENUID_NOTIFYSETTINGS = 13107;

		private const int MENUGROUP_SETTINGS = 4;
		private const int MENUID_ADDACCT = 4001;                            // Do not change; possibly customer bookmarks to these number
		private const int MENUID_EDITACCTS = 4002;                          // Do not change; possibly customer bookmarks to these number
		private const int MENUID_SETTINGS = 4003;                           // Do not change; possibly customer bookmarks to these number
		private const int MENUID_BANKINGSETTINGS = 4004;                    // Do not change; possibly customer bookmarks to these number

		private const int MENUGROUP_IMPORTEXPORT = 7;
		private const int MENUID_IMPORT = 7001;     // Do not change; possibly customer bookmarks to these number
		private const int MENUID_EXPORT = 7002;     // Do not change; possibly customer bookmarks to these number

		private const int REQUESTCODE_NEWWIZARDACTIVITY = 1;
		private const int REQUESTCODE_CAPTUREPAYEEQRCODE = 2;
		private const int REQUESTCODE_CAPTUREPAYEEPHOTO = 3;
		private const int REQUESTCODE_ONLINETRACE = 4;

		protected override void OnCreate(Bundle aBundle) {
			// Create model session in case we were killed while _WITHOUT_ the IWallet.
			if (ModelSession.Singleton == null) {
				// Has the app not been initialized yet? If not, cannot layer model session on top.
				if (CloudGlue.Wallet == null) {
					Log.Error(App.Singleton.Manifest.AppProductID, "MainActivity.OnCreate without ModelSession and without CloudGlue.");
					SetResult(0);
					Finish();
					// base.OnCreate still runs before returning, even though the activity is
					// finishing; Android requires the base call from every OnCreate path or it
					// throws.
					base.OnCreate(aBundle);
					return;
				}

				// The model session is rebuilt from the wallet the cloud layer still holds, so a
				// process restart lands here with a usable model instead of failing like the
				// branch above.
				ModelSession.Create(CloudGlue.Wallet.WalletFile, CloudGlue.Wallet.TouchKeyName, CloudGlue.IsNewWallet);

				// NOTE: When recreating ModelSession after it was lost, we do not actually start background services, they may be on periodic scheduled timers, better to wait.
				if(!ModelOEM.NoReplenish) {
					// Background services are stopped while the activity owns the model; OnDestroy
					// starts them again when the activity finishes.
					ReplenishServices.StopBackgroundServices(ModelSession.Singleton.Model);
				}
			}

			m_aModelSession = ModelSession.Singleton;
			m_aPayments = new PaymentsImpl(m_aModelSession.Model, this);
			m_aBanking = new OnlineBankingImpl(m_aModelSession.Model, this);

			// The theme setting is captured here so OnResume can compare against it and recreate
			// the activity when it has changed.
			m_nDarkTheme = BotTheme.DarkLightThemeSetting;      // Use to restart this activity if user changes DarkTheme

			if (aBundle != null) {
				// The scrim and view id are restored before the layout is built, so the restored
				// view id decides which view is created below.
				m_fScrim = aBundle.GetBoolean("m_fScrim");
				m_nViewID = (ViewID)aBundle.GetInt("m_nViewID");
			}

			// The model session and the banking objects already exist before base.OnCreate, so
			// anything base restores can reach them.
			base.OnCreate(aBundle);

			SetContentView(Resource.Layout.mainactivity);

			// Look up layout items we will need later
			m_aDrawerLayout = FindViewById<DrawerLayout>(Resource.Id.mainactivity_drawerlayout);
			m_aMainMenuDrawerView = FindViewById<NavigationView>(Resource.Id.mainactivity_mainmenu);

			_CreateMainMenu(m_aMainMenuDrawerView);

			// Inflate right layout based on width of screen
            LayoutInflater aInflater = LayoutInflater;
			FrameLayout aFrameRoot = FindViewById<FrameLayout>(Resource.Id.mainactivity_root);
			// The layout depends only on the current width in dp; see _ChooseLayout for the
			// thresholds. A rotation that crosses a threshold gets a different layout after the
			// activity is recreated.
			int nLayoutID = _ChooseLayout(Bot.WidthDP(this));
			View aRootView = aInflater.Inflate(nLayoutID, aFrameRoot, true);

			m_aNavFrame = aRootView.FindViewById<FrameLayout>(Resource.Id.mainactivity_navframe);
			m_aContentFrame = aRootView.FindViewById<FrameLayout>(Resource.Id.mainactivity_mainframe);

			// Only the split layouts contain a nav frame, so a null nav frame means the single
			// layout. SplitView relies on this same test.
			if (m_aNavFrame == null) {
				// Normal, non-slit view
				if (m_nViewID == ViewID.WelcomeView || m_nViewID == ViewID.Unknown) {
					// In the single layout the welcome view is never used as the main view, and an
					// unknown id falls back to Home as well.
					m_nViewID = ViewID.HomeView;
				}
				m_aContentView = _CreateView(m_nViewID);
				_InflateView(aInflater, m_aContentFrame, m_aContentView);
			} else {
				// Split view
				m_aNavView = _CreateView(ViewID.HomeView);
				_InflateView(aInflater, m_aNavFrame, m_aNavView);

				// Select a view if we need to
				if (m_nViewID == ViewID.WelcomeView || m_nViewID == ViewID.Unknown || m_nViewID == ViewID.AcctView || m_nViewID == ViewID.HomeView) {
					// If there is a selection, Acct is shown; otherwise Welcome fills the empty
					// right pane. A restored HomeView id therefore never ends up in the content
					// frame.
					m_nViewID = ModelSession.Singleton.HaveSelection                        // Use AcctView if it has a transaction
						? ViewID.AcctView
						: ViewID.WelcomeView;
				}
				m_aContentView = _CreateView(m_nViewID);
				_InflateView(aInflater, m_aContentFrame, m_aContentView);
			}

			// Other views
			m_aScrimView = FindViewById(Resource.Id.mainactivity_scrim);
			// The scrim visibility is restored from the saved flag so that concealed content stays
			// hidden after recreation.
			m_aScrimView.Visibility = m_fScrim ? ViewStates.Visible : ViewStates.Gone;
		}

		protected override void OnStart() {
			base.OnStart();

			BotNotifications.RemoveNotifications();
		}

		protected override void OnResume() {
			base.OnResume();

			// If user change major theme, we have to recreate entire activity to reload theme and also all drawables, so go with that here
			if (m_nDarkTheme != BotTheme.DarkLightThemeSetting) {
				// Recreate reloads the theme and its drawables. The rest of resume is skipped
				// because the new instance will run it.
				Recreate();
			} else {
				if (m_aModelSession.RundrufOnStart) {
					// The flag is cleared before sending so that a later resume does not start the
					// send/receive a second time.
					m_aModelSession.RundrufOnStart = false;
					m_aBanking.SendReceiveAll(OnlineSendReceiveFlags.None);
					// The help video prompt is skipped while the send/receive runs and waits for a
					// later resume.
					return;
				}

				if (HelpVideo.HasYouTubeVideo && !HelpVideo.DidAskYouTubeVideo && m_aModelSession.Model.HaveOnlineAccts(AcctTypes.HBCI)) {
					HelpVideo.ConfirmWatchYouTubeVideo(this);
				}
			}
		}

		protected override void OnPostResume() {
			base.OnPostResume();
			// This runs after resume so the drawer's checked item matches m_nViewID, including
			// after a restore.
			UpdateNavigationMenu(m_nViewID);
		}

		public override void OnBackPressed() {
			NavigateBack();
		}

		protected override void OnSaveInstanceState(Bundle aBundle) {
			base.OnSaveInstanceState(aBundle);

			aBundle.PutBoolean("m_fScrim", m_fScrim);
			aBundle.PutInt("m_nViewID", (int)m_nViewID);
		}

		protected override void OnDestroy() {
			if (m_aNavView != null) {
				// _TeardownView also removes the drawer toggle, so the views are torn down before
				// base.OnDestroy.
				_TeardownView(m_aNavView);
				m_aNavView = null;
			}
			if (m_aContentView != null) {
				_TeardownView(m_aContentView);
				m_aContentView = null;
			}
			m_aNavFrame = null;
			m_aContentFrame = null;

			base.OnDestroy();

			// Global cleanup happens only when the activity is really finishing, not during a
			// configuration-change destroy, where the session and wizard must survive.
			if (IsFinishing) {
				if (OnlineBankingImpl.CurrentScript != null) {
					OnlineBankingImpl.CurrentScript.AbortScript();
				}


				// The wizard is static so that it survives recreation while it waits for a result;
				// it is cleared only on a real exit.
				g_aNewWizard = null;

				if (m_aModelSession != null) {
					// The model is kept in a local variable because Dispose and the null
					// assignment below would otherwise lose it before the services restart.
					Model aModelForCloud = m_aModelSession.Model;
					m_aModelSession.Dispose();
					m_aModelSession = null;

					// If this is a Replenished app, resume background periodic services
					if(!ModelOEM.NoReplenish) {
						ReplenishServices.StartBackgroundServices(aModelForCloud);
					}
				}

				// FINISHED with main activity, make sure cloud stuff is in proper state
				CloudGlue.CloseMainActivity();

				if(!ModelOEM.NoReplenish) {
					ReplenishService.StartService();
				}
			}
		}

        public override bool OnKeyUp(Android.Views.Keycode nKeycode, KeyEvent aKeyEvent) {
			bool fResult = false;

			if (nKeycode == Keycode.Menu) {
				if (m_aDrawerLayout.IsDrawerOpen(m_aMainMenuDrawerView)) {
					m_aDrawerLayout.CloseDrawers();
				} else {
					m_aDrawerLayout.OpenDrawer(m_aMainMenuDrawerView);
				}
				fResult = true;
			}

			// The Menu key is consumed here to toggle the drawer; any other key goes to base.
			return fResult || base.OnKeyUp(nKeycode, aKeyEvent);
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration aNewConfig) {
			if (m_aDrawerToggle != null) {
				// The toggle is null when no toolbar view has been inflated, for example between
				// teardown and the next inflate.
				m_aDrawerToggle.OnConfigurationChanged(aNewConfig);
			}
			base.OnConfigurationChanged(aNewConfig);
		}

		protected override void OnPostCreate(Bundle aSavedInstanceState) {
			if (m_aDrawerToggle != null) {
				// Syncs the hamburger icon with the drawer state that was restored during
				// OnCreate.
				m_aDrawerToggle.SyncState();
			}
			base.OnPostCreate(aSavedInstanceState);
		}

		public override bool OnOptionsItemSelected(IMenuItem aMenuItem) {
			if (m_aDrawerToggle != null) {
				m_aDrawerToggle.OnOptionsItemSelected(aMenuItem);
			}
			return base.OnOptionsItemSelected(aMenuItem);
		}

		public override void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions, [GeneratedEnum] Android.Content.PM.Permission[] vnGrantResults) {
			// Only a single camera permission result is handled. Request codes 2003 and 2004
			// restart the QR or photo grab once the permission is granted; a denial does nothing.
			if (vsPermissions.Length == 1 && vnGrantResults.Length == 1 && vsPermissions[0] == Android.Manifest.Permission.Camera) {
				bool fGranted = vnGrantResults[0] == Android.Content.PM.Permission.Granted;
				if (fGranted) {
					if (nRequestCode == 2003) {
						Payments.StartGrabQR();
					} else if (nRequestCode == 2004) {
						Payments.StartGrabPhoto();
					}
				}
			}

		}

		protected override void OnActivityResult(int nRequestCode, [GeneratedEnum] Android.App.Result nResultCode, Intent aIntent) {
			switch (nRequestCode) {

				// Create a new bank ACCOUNT
				case REQUESTCODE_NEWWIZARDACTIVITY:
					// The wizard stays alive when initialization is needed, because request 1002
					// still reads its contact after the INI letter. In every other case it is
					// cleared.
					if (nResultCode == Android.App.Result.Ok && g_aNewWizard != null && g_aNewWizard.NewContact != null) {
						if (g_aNewWizard.NeedInitialization) {
							m_aBanking.Initialize(g_aNewWizard.NewContact);
						} else {
							m_aBanking.SyncContact(g_aNewWizard.NewContact, null);
							g_aNewWizard = null;
						}
					} else {
						g_aNewWizard = null;
					}
					break;

				// After Initialize() and display of INI letter and user confirmed INI letter, try again to Sync
				case 1002:
					if (nResultCode == Android.App.Result.Ok && g_aNewWizard != null && g_aNewWizard.NewContact != null) {
						m_aBanking.ShowIniLetter(g_aNewWizard.NewContact);
					}
					g_aNewWizard = null;
					break;

				// Grab payment data from QR-Code, foreground activity started by QRCodeGrabber in OnActivityResult
				case REQUESTCODE_CAPTUREPAYEEQRCODE: {
						// The 2 and 3 results are used as payee captures, while 2003 and 2004 are
						// used as remittance captures from the same grabbers.
						var aGrabResult = GrabPaymt.QRCodeGrabber.ContinueGrab(nResultCode, aIntent);
						if (aGrabResult.ResultCode == GrabPaymtResultCode.Success) {
							m_aPayments.NewGrabbedPayee(aGrabResult.ResultPaymt);
						} else if (aGrabResult.ResultCode == GrabPaymtResultCode.Error && aGrabResult.ErrorMessage != null) {
							Toast.MakeText(this, aGrabResult.ErrorMessage, ToastLength.Long).Show();
						}
						break;
					}

				// Grab payment data from PHOTO, foreground activity started by PhotoGrabber in OnActivityResult
				case REQUESTCODE_CAPTUREPAYEEPHOTO: {
						GrabPaymtResult aGrabResult = GrabPaymt.PhotoGrabber.ContinueGrab(nResultCode, aIntent);
						if (aGrabResult.ResultCode == GrabPaymtResultCode.Success) {
							m_aPayments.NewGrabbedPayee(aGrabResult.ResultPaymt);
						} else if (aGrabResult.ResultCode == GrabPaymtResultCode.Error && aGrabResult.ErrorMessage != null) {
							Toast.MakeText(this, aGrabResult.ErrorMessage, ToastLength.Long).Show();
						}
						break;
					}

				// Grab payment data from QR-Code, foreground activity started by QRCodeGrabber in OnActivityResult
				case 2003: {
						GrabPaymtResult aGrabResult = GrabPaymt.QRCodeGrabber.ContinueGrab(nResultCode, aIntent);
						if (aGrabResult.ResultCode == GrabPaymtResultCode.Success) {
							m_aPayments.NewGrabbedRemitt(aGrabResult.ResultPaymt);
						} else if (aGrabResult.ResultCode == GrabPaymtResultCode.Error && aGrabResult.ErrorMessage != null) {
							Toast.MakeText(this, aGrabResult.ErrorMessage, ToastLength.Long).Show();
						}
						break;
					}

				// Grab payment data from PHOTO, foreground activity started by PhotoGrabber in OnActivityResult
				case 2004: {
						GrabPaymtResult aGrabResult = GrabPaymt.PhotoGrabber.ContinueGrab(nResultCode, aIntent);
						if (aGrabResult.ResultCode == GrabPaymtResultCode.Success) {
							m_aPayments.NewGrabbedRemitt(aGrabResult.ResultPaymt);
						} else if (aGrabResult.ResultCode == GrabPaymtResultCode.Error && aGrabResult.ErrorMessage != null) {
							Toast.MakeText(this, aGrabResult.ErrorMessage, ToastLength.Long).Show();
						}
						break;
					}

				case 1001: {
						// Nothing to do here
						break;
					}
			}

			// This runs after the request-code switch and only looks at the intent action, so any
			// returning activity can trigger a send.
			if (aIntent != null) {
				switch (aIntent.Action) {
					// After "send" from online monitor trace with an outbox order automatically selected, SENDORDER sends the selected order
					case "INTENT_SENDORDER":
						string sOID = aIntent.GetStringExtra("INTENTEXTRA_SENDORDER_OID");
						int nOID = -1;
						// A missing or non-numeric id is ignored. Only a pending outbox order is
						// sent, which keeps an order that was already sent from going out again.
						if (int.TryParse(sOID, out nOID)) {
							ModelObject aObject = m_aModelSession.Model.Outbox.FindObject(nOID);
							if (aObject is OutboxOrder) {
								OutboxOrder aOrder = (OutboxOrder)aObject;
								if (aOrder.State == OutboxOrderState.Pending) {
									m_aBanking.SendOrder(aOrder);
								}
							}
						}
						break;
				}
			}
		}

		// MARK: MainActivity API

		public Payments Payments => m_aPayments;
		public OnlineBanking Banking => m_aBanking;

		public bool SplitView => m_aNavFrame != null;

		public void CapturePayeeQRCode() {
			// With no grabber configured this does nothing and starts no activity.
			GrabPaymt.QRCodeGrabber?.StartGrab(this, null, REQUESTCODE_CAPTUREPAYEEQRCODE);
		}

		public void CapturePayeePhoto() {
			GrabPaymt.PhotoGrabber?.StartGrab(this, null, REQUESTCODE_CAPTUREPAYEEPHOTO);
		}

		public void NewPrepaidLoad() {
			// Every account or payment action is blocked while banking runs; the user gets an info
			// dialog instead.
			if (BankingInProgress()) {
				return;
			}

			m_aPayments.NewPrepaidLoad(m_aModelSession.FirstAcct);
		}

		public void ShowNewAcct() {
			if (BankingInProgress()) {
				return;
			}

            // The wizard is stored statically so that OnActivityResult can read its result even if
            // this activity was recreated in between.
            g_aNewWizard = new NewAcctWizard(m_aModelSession.Model, m_aModelSession.Model.BankCodeLock);

			FormActivity.ShowWizard(g_aNewWizard, this, REQUESTCODE_NEWWIZARDACTIVITY);
		}

		public void ShowEditAccts() {
			if (BankingInProgress()) {
				return;
			}

			// Request code 7077 has no case in OnActivityResult, so the edit screen's result is
			// ignored.
			StartActivityForResult(typeof(EditAcctsActivity), 7077);
		}

		public void ShowAddEbics() {
			if (BankingInProgress()) {
				return;
			}

            g_aNewWizard = new NewEbicsWizard(m_aModelSession.Model);

			FormActivity.ShowWizard(g_aNewWizard, this, REQUESTCODE_NEWWIZARDACTIVITY);
		}

		public void ShowAddHbci() {
			if (BankingInProgress()) {
				return;
			}

            g_aNewWizard = new NewFinWizard(m_aModelSession.Model, m_aModelSession.Model.BankCodeLock);

			FormActivity.ShowWizard(g_aNewWizard, this, REQUESTCODE_NEWWIZARDACTIVITY);
		}

		public void ShowTrace(OnlineTrace aTrace) {
			OnlineTraceActivity.ShowTrace(this, REQUESTCODE_ONLINETRACE, aTrace);
		}

		public void ShowAcctHub(Acct aAcct) {
			AcctHubFragment aAcctHubFragment = new AcctHubFragment();
			aAcctHubFragment.Init(aAcct);
			aAcctHubFragment.Show(SupportFragmentManager, "AcctHubFragment");
		}

		public void NavigateTo(ViewID nNewViewID) {
			// Special handling to overcome temporary weird view mode chooser bug
			ViewID nNewViewMode = ViewID.Unknown;
			// Balance, Activity and Graph are mode flags of the account view. They are turned into
			// AcctView plus a mode, so NavigateTo(ViewID.Balance) opens AcctView in Balance mode.
			if ((nNewViewID & (ViewID.Balance | ViewID.Activity | ViewID.Graph)) != 0 && nNewViewID != ViewID.AcctView) {
				nNewViewMode = nNewViewID;
				nNewViewID = ViewID.AcctView;
			}

			// If this is a split view and we are changing the nav view, we have to recreate it fully, other frame just update content
			if (m_aNavFrame != null && nNewViewID == ViewID.HomeView) {
				// Changing nav frame content
				if (m_aNavView != null) {
					_TeardownView(m_aNavView);
					m_aNavFrame.RemoveAllViews();
				}
				m_aNavView = _CreateView(nNewViewID);
				_InflateView(LayoutInflater, m_aNavFrame, m_aNavView);
				return;
			}

			// If already on this view, forget it
			if (nNewViewID != ViewID.AcctView) {
				if (nNewViewID == m_nViewID) {
					return;
				}
			}

			// Account for split mode
			if (nNewViewID == ViewID.Unknown && m_aNavFrame == null) {
				return;
			}

			// Changing content frame
			if (m_aContentView != null) {
				_TeardownView(m_aContentView);
				m_aContentFrame.RemoveAllViews();
			}

			m_nViewID = nNewViewID;
			if (m_nViewID != ViewID.Unknown) {
				m_aContentView = _CreateView(m_nViewID);
				_InflateView(LayoutInflater, m_aContentFrame, m_aContentView);

				// Set the new view mode
				if (m_aContentView is ViewAcct aView && nNewViewMode != ViewID.Unknown) {
					aView.CurrentViewMode = nNewViewMode;
				}
			}

			// Cause menu selection state to update for new view
			UpdateNavigationMenu(m_nViewID);
		}

		/// <summary>
		/// Navigate "back" to previous view
		/// </summary>
		public void NavigateBack() {
			// If open, close navigation drawer
			if (m_aDrawerLayout.IsDrawerOpen(m_aMainMenuDrawerView)) {
				m_aDrawerLayout.CloseDrawers();
				return;
			}

			// If inner content view has back navigation "history" use that
			if (m_aContentView != null) {
				// See if content frame view has inner navigation "history"
				if (m_aContentView.NavigateBack()) {
					return;
				}
			}

			// See if nav frame view has inner navigation "history"
			if (m_aNavView != null) {
				if (m_aNavView.NavigateBack()) {
					return;
				}
			}

			// Go to home view from anywhere
			if (!SplitView && m_nViewID != ViewID.HomeView) {
				NavigateTo(ViewID.HomeView);
				return;
			}

			// Exit app
			ExitMainActivity(AppSettingsAndroid.ConfirmExit);
		}

		/// <summary>
		/// Exit the main activity, finishing/destroying it
		/// </summary>
		/// <param name="fConfirmExit"></param>
		public void ExitMainActivity(bool fConfirmExit) {
			if (fConfirmExit) {
				BotDialogs.Question(this, null, Resource.String.mainactivity_confirmexit, (x, y) => { Finish(); }, null);
			} else {
				Finish();
			}
		}
		internal void UpdateNavigationMenu(ViewID nViewID) {
			// Menu item ids in the view group are ViewID values. Views that have no menu entry,
			// such as AcctView, check Home instead.
			IMenuItem aMenuItem = m_aMainMenuDrawerView.Menu.FindItem((int)nViewID);
			if (aMenuItem == null) {
				aMenuItem = m_aMainMenuDrawerView.Menu.FindItem((int)ViewID.HomeView);
			}
			if (aMenuItem != null) {
				aMenuItem.SetChecked(true);
			}
		}

		internal void AddDrawerToggle(Android.Support.V7.Widget.Toolbar aToolbar) {
			m_aDrawerToggle = new ActionBarDrawerToggle(this, m_aDrawerLayout, aToolbar,
				Resource.String.mainactivity_mainmenu, Resource.String.mainactivity_mainmenu);
			// The toggle is rebuilt for every toolbar-bearing view, because each view brings its
			// own toolbar.
			m_aDrawerLayout.AddDrawerListener(m_aDrawerToggle);
			m_aDrawerToggle.SyncState();
		}


		internal void RemoveDrawerToggle() {
			if (m_aDrawerToggle != null) {
				m_aDrawerLayout.RemoveDrawerListener(m_aDrawerToggle);
				m_aDrawerToggle = null;
			}
		}

		public void ShowAcctSettings(Galvira.FinModel.Acct aAcct) {
			m_aPayments.ShowAcctSettings(aAcct);
		}

		public void Conceal(bool fConceal) {
			m_fScrim = fConceal;
			// Hides content behind the scrim. The flag is saved in OnSaveInstanceState so the
			// state survives recreation.
			m_aScrimView.Visibility = m_fScrim ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// Set custom menu items, call before MainActivity created or all payments menus.
		/// </summary>
		public static void SetCustomMenuItems(BotMenuItem[] vCustomMenuItems) {
			g_vCustomMenuItems = vCustomMenuItems;
		}

		internal bool BankingInProgress() {
			if (m_aBanking.InProgress) {
				BotDialogs.Info(this, Resource.String.mainactivity_bankinginprogress, null);
				return true;
			}
			return false;
		}

		private void _CreateMainMenu(Android.Support.Design.Widget.NavigationView aMenuView) {
			// The drawer menu is built from code on each create; the menu layout itself starts
			// empty.
			var aHeaderView = aMenuView.InflateHeaderView(Resource.Layout.mainactivity_navheader);

			// The OEM name controls both which items are added here and how the settings item
			// behaves when selected.
			bool fIsValnoRia = (ModelOEM.OEMName == "VALNORIA");

			aHeaderView.FindViewById<ImageButton>(Resource.Id.mainactivity_lockbutton).Click += delegate {
				ExitMainActivity(false);
			};

			int nBackdropResID = aHeaderView.Context.Theme.ObtainStyledAttributes(
				new int[] { Resource.Attribute.bankingBackdrop }).GetResourceId(0, 0);
			if (nBackdropResID != 0) {
				aHeaderView.FindViewById<AppCompatImageView>(Resource.Id.mainactivity_navbanner).SetImageResource(nBackdropResID);
			}

			IMenu aMenu = aMenuView.Menu;

			var aViewIconSource = new ViewIconSource(aMenuView.Context, BotTheme.GetColor(aMenuView.Context, Resource.Attribute.shinyColorBranding, false));

			aMenuView.NavigationItemSelected += MainMenuView_NavigationItemSelected;

			// If custom player provided custom menu items, add those to the menu
			if (g_vCustomMenuItems != null) {
				// Custom item ids are array indexes starting at 0, and the selection handler
				// indexes g_vCustomMenuItems with them. They live in their own group, so they
				// cannot collide with ViewID ids.
				int nItemID = 0;
				foreach (var aCustomMenuItem in g_vCustomMenuItems) {
					IMenuItem aMenuItem = aMenu.Add(MENUGROUP_CUSTOM, nItemID, 0, aCustomMenuItem.Text);
					if (aCustomMenuItem.ImageDrawableResID != 0) {
						aMenuItem.SetIcon(aCustomMenuItem.ImageDrawableResID);
					}
					nItemID++;
				}
			}

			// Payments part of the main menu
			void _AddViewEntryToMenu(ViewID nViewID) {
				aMenu.Add(MENUGROUP_NAVIGATEVIEW, (int)nViewID, 0, ViewName.GetViewDisplayName(nViewID))
					.SetIcon(aViewIconSource.GetViewIcon(nViewID));
			};
			_AddViewEntryToMenu(ViewID.HomeView);

			if (ModelOEM.HasOEMOption("ATMSEARCH")) {
				_AddViewEntryToMenu(ViewID.Map);
			}

			if (!ModelOEM.NoCategories) {
				_AddViewEntryToMenu(ViewID.TotalsView);
				if (!fIsValnoRia) {
					_AddViewEntryToMenu(ViewID.Categories);
				}
			}
			if (!fIsValnoRia && !ModelOEM.NoPayees) {
				_AddViewEntryToMenu(ViewID.Payees);
			}
			if (!ModelOEM.NoPayers) {
				_AddViewEntryToMenu(ViewID.Payers);
			}
			if (!ModelOEM.NoMandates) {
				_AddViewEntryToMenu(ViewID.Mandates);
			}
			if (!fIsValnoRia) {
				_AddViewEntryToMenu(ViewID.ExchangeRates);
				if (!ModelOEM.NoOrders) {
					_AddViewEntryToMenu(ViewID.Outbox);
				}
			}

			if (fIsValnoRia) {
				// Specially for valnoria; Add menu entry notification settings to main menu
				aMenu.Add(MENUGROUP_NAVIGATEVIEW, MENUID_NOTIFYSETTINGS, 0, Resource.String.mainactivity_notifysettings)
					.SetIcon(aViewIconSource.GetIcon("ViewAlerts"));
			}
			// Exclusive checking applies only to the view group, so settings and help items never
			// show as checked.
			aMenu.SetGroupCheckable(MENUGROUP_NAVIGATEVIEW, true, true);

			// Accounts part of main menu

			// Create menu entry to add an account
			aMenu.Add(MENUGROUP_SETTINGS, MENUID_ADDACCT, 0, Resource.String.mainactivity_mainmenu_addacct).SetIcon(Resource.Drawable.ic_add);

			// Create menu entry to edit an account
			aMenu.Add(MENUGROUP_SETTINGS, MENUID_EDITACCTS, 0, Resource.String.mainactivity_mainmenu_editaccts).SetIcon(Resource.Drawable.ic_edit);

			// Create menu entry for overall app settings
			aMenu.Add(MENUGROUP_SETTINGS, MENUID_SETTINGS, 0, Resource.String.mainactivity_settings).SetIcon(Resource.Drawable.ic_tool_settings);

			// Create menu entry for ViewBanking settings
			if (ModelOEM.OEMName != "VALNORIA") {
				aMenu.Add(MENUGROUP_SETTINGS, MENUID_BANKINGSETTINGS, 0, ViewName.GetViewDisplayName(ViewID.BankingSettings))
					.SetIcon(aViewIconSource.GetViewIcon(ViewID.BankingSettings));
			}

			// Create import / export menus
			aMenu.Add(MENUGROUP_IMPORTEXPORT, MENUID_IMPORT, 0, Resource.String.mainactivity_import).SetIcon(Resource.Drawable.ic_import);
			aMenu.Add(MENUGROUP_IMPORTEXPORT, MENUID_EXPORT, 0, Resource.String.mainactivity_export).SetIcon(Resource.Drawable.ic_export);

			// Help part of menu
			HelpMenu.AddHelpMenuGroup(aMenu);
		}

		private void MainMenuView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e) {
			IMenuItem aMenuItem = e.MenuItem;
			// Group is tested before id, because custom ids 0..n could match other ids.
			if (aMenuItem.GroupId == MENUGROUP_NAVIGATEVIEW) {
				// Monitor (notification settings) view condition apply only to valnoria
				if (aMenuItem.ItemId == MENUID_NOTIFYSETTINGS) {
					MonitorDefs.ShowNotificationSettings(m_aPayments);
				} else {
					// Possible view ids out of ViewID
					ViewID nSelectedViewID = (ViewID)aMenuItem.ItemId;
					NavigateTo(nSelectedViewID);
				}
			} else if (aMenuItem.GroupId == MENUGROUP_CUSTOM) {
				// If custom player provided custom menu items
				int nCustomMenuItemIndex = aMenuItem.ItemId;
				if (g_vCustomMenuItems != null && nCustomMenuItemIndex >= 0 && nCustomMenuItemIndex < g_vCustomMenuItems.Length) {
					g_vCustomMenuItems[nCustomMenuItemIndex].RaiseClickEvent(this);
				}
			} else {
				switch (aMenuItem.ItemId) {
					case MENUID_IMPORT:
						m_aPayments.ShowImport(m_aModelSession.FirstAcct, FormMode.Plain);
						break;
					case MENUID_EXPORT:
						m_aPayments.ShowExport(m_aModelSession.FirstAcct, FormMode.Plain);
						break;
					case MENUID_ADDACCT:
						ShowNewAcct();
						break;
					case MENUID_EDITACCTS:
						ShowEditAccts();
						break;
					case MENUID_SETTINGS:
						// valnoria settings menu
						if (ModelOEM.OEMName == "VALNORIA") {
							new SettingsMenu(this).ChooseSettings(Payments, NavigateTo);
						} else {
						    m_aPayments.ShowSettings();
						}
						break;
					case MENUID_BANKINGSETTINGS:
						NavigateTo(ViewID.BankingSettings);
						break;
					// 9001 is the help item that HelpMenu.AddHelpMenuGroup adds.
					case 9001:      // In another group in ordinary menus but flattened in drawer
						new HelpMenu(this).ChooseHelp(NavigateTo);
						break;
				}
			}
			m_aDrawerLayout.CloseDrawer(m_aMainMenuDrawerView);
		}

		private static int _ChooseLayout(int nWidthDP) {
			int nLayoutID = Resource.Layout.mainactivity_singleview;
			// Widths of at least 962 dp use the wide split and widths of at least 642 dp use the
			// normal split; anything narrower uses the single layout. For example, 700 dp gives
			// the normal split.
			if (nWidthDP >= 962) {
				nLayoutID = Resource.Layout.mainactivity_widesplitview;
			} else if (nWidthDP >= 642) {   // Note that for checking available space, we substract 320, for nav frame layout_weighted_width value=320dp
				nLayoutID = Resource.Layout.mainactivity_splitview;
			}
			return nLayoutID;
		}

		private ViewBase _CreateView(ViewID nViewID) {
			ViewBase aView = null;
			// Ids with no case, including Unknown and the mode flags, return null. The callers
			// above must not pass them, because _InflateView would fail on null.
			switch (nViewID) {
				case ViewID.HomeView:
					aView = new ViewHome(this);
					break;
				case ViewID.AcctView:
					aView = new ViewAcct(this);
					break;
				case ViewID.BankingSettings:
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
				case ViewID.ExchangeRates:
					aView = new ViewExchangeRates(this);
					break;
				case ViewID.Categories:
					aView = new ViewCategories(this);
					break;
				case ViewID.TotalsView:
					aView = new ViewTotals(this);
					break;
				case ViewID.Traces:
					aView = new ViewTraces(this);
					break;
				case ViewID.WelcomeView:
					aView = new ViewWelcome(this);
					break;
				case ViewID.Map:
					aView = new ViewMapLegacy(this);
					break;
			}
			return aView;
		}

		private void _InflateView(LayoutInflater aLayoutInflater, ViewGroup aFrameLayout, ViewBase aView) {
			aFrameLayout.RemoveAllViews();
			// Inflating without attaching first lets the frame's layout parameters apply; the view
			// is then added explicitly.
			ViewGroup aViewGroup = (ViewGroup)aLayoutInflater.Inflate(aView.LayoutResourceID, aFrameLayout, false);
			aFrameLayout.AddView(aViewGroup);
			aView.Setup(aViewGroup);
			aView.Shown();

			var aToolbar = aViewGroup.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.actionbar);

			// Not in split mode, or this is the nav frame view
			if (m_aNavFrame == null || aView.ViewID == ViewID.HomeView) {
				AddDrawerToggle(aToolbar);
			}
		}

		private void _TeardownView(ViewBase aView) {
			aView.Teardown();
			// Every teardown drops the toggle, and the next inflate recreates it.
			RemoveDrawerToggle();
		}

		// MARK: IMainActivity

		public IMenuItem AddMenuItem(String sTitle, int nItemId, int nIconResID, IMenuItemOnMenuItemClickListener aMenuItemClickListener) {
			// Without a content view this would throw, unlike UpdateMenuItem, which skips null.
			IMenuItem aMenuItem = m_aContentView.AddMenuItem(sTitle, nItemId, nIconResID);
			aMenuItem.SetOnMenuItemClickListener(aMenuItemClickListener);
			return aMenuItem;
		}

		public void UpdateMenuItem(IMenuItem aMenuItem, String sTitle, int nIconResID) {
			m_aContentView?.UpdateMenuItem(aMenuItem, sTitle, nIconResID);
		}
	}
}
