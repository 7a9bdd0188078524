using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Android.Support.V4.Content;
using Android.Support.V4.Widget;

using Galvira.Util;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	[Activity(Theme = "@style/mainactivity",
		ConfigurationChanges = ConfigChanges.Mcc | ConfigChanges.Mnc | ConfigChanges.Locale | ConfigChanges.Touchscreen |
			ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Navigation | ConfigChanges.Orientation |
			ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize |
			ConfigChanges.FontScale,
		WindowSoftInputMode = SoftInput.AdjustPan | SoftInput.StateAlwaysHidden)]
	class MainActivity : Activity
	{
		public MainActivity()
		{
			// Set at construction so Payments and dialogs can reach the activity; a newer instance
			// replaces it.
			MainActivity.Singleton = this;
			m_aModel = Main.Model;
			m_aPayments = new Payments(this);
			m_aSettings = App.Singleton.Settings;
			m_fConfirmExit = m_aSettings.GetBoolValue("ConfirmExit", true);
			m_fScreenShotEnabled = m_aSettings.GetBoolValue("ScreenShotEnabled");
			m_fSoundDisabled = m_aSettings.GetBoolValue("SoundDisabled");
			
			// *** Do rundruf after app start or resume.
			m_fRundrufOnResume = m_aModel.DoRundrufOnStart();	
			
			// Subscribes to the model's outbox to play a sound when an order is posted.
			m_aModel.Outbox.OrderPosted += Outbox_OrderPosted;
		}
		
		protected override void OnCreate(Bundle aBundle)
		{
			base.OnCreate(aBundle);

			// *** Create home view to get switch minimum to two pane layout based on default layout.
			m_aViewHome = (ViewHome)_CreateView(ViewID.Home);
			
			// *** Now set main content view depending on width available.
			_SetupLayout();
		}
		
		protected override void OnResume()
		{
			base.OnResume();

			// *** Re-attach context to MsgBox.
			Galvira.Util.MsgBox.SetContext(this);
			
			// *** Do rundruf after app start or resume.
			if (m_fRundrufOnResume)
			{
				m_fRundrufOnResume = false;
				OnlineBanking.SendReceiveAll(this);
			}
			
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
			{
				// *** Protect against screenshot attack.
				Window.SetFlags(m_fScreenShotEnabled ? 0 : WindowManagerFlags.Secure, WindowManagerFlags.Secure);
			}
		}
		
		protected override void OnDestroy()
		{
			m_aModel.Outbox.OrderPosted -= Outbox_OrderPosted;
			base.OnDestroy();
		}
		
		/// <summary>
		/// Back is tried in three stages: the views' own back stacks, then returning to Home, and
		/// only then exiting the activity.
		/// </summary>
		public override void OnBackPressed()
		{
			// *** If there is more backstack, just use that.
			bool fNavBack = NavigateBack();
			
			if (!fNavBack)
			{
				// *** Try to navigate back up.
				fNavBack = _NavigateUp();
				
				if (!fNavBack)
				{
					// *** Last come; as back wasn't handled at all, use the default handler which will quit the app.
					_ExitMainActivity();
				}
			}
		}

		public override bool OnKeyUp(Keycode nKeycode, KeyEvent aKeyEvent)
		{
			bool fHandled = false;
			
			// *** Give the current view a chance to intercept the Menu key.
			if (nKeycode == Keycode.Menu && m_aViewCurrent != null)
			{
				fHandled = m_aViewCurrent.MenuButtonPressed();
			}
			return fHandled || base.OnKeyUp(nKeycode, aKeyEvent);
		}
		
		public override bool OnSearchRequested()
		{
			if (m_aViewCurrent != null && m_aViewCurrent.ViewID == ViewID.SearchResult)
			{
				// *** If already on the search page, just refresh it.
				Refresh(RefreshReason.ModelCollectionChanged);
			}
			else
			{
				// *** Navigate with query pane open.
				NavigateTo(ViewID.SearchResult, null);
			}
			return true;
		}
		
		/// <summary>
		/// Orientation and size changes are handled here instead of recreating the activity (see
		/// ConfigurationChanges), so the layout is rebuilt only when the chosen layout resource
		/// changes; the views are always refreshed.
		/// </summary>
		public override void OnConfigurationChanged(Android.Content.Res.Configuration aNewConfiguration)
		{
			base.OnConfigurationChanged(aNewConfiguration);
            
            bool fSplitView;
            int nLayoutID = _ChooseLayout(out fSplitView);
            if (nLayoutID != m_nLayoutID)
            {
                _SetupLayout();
            }
            
            // *** Refresh the views.
            Refresh(RefreshReason.ModelCollectionChanged);
		}

		public override void OnCreateContextMenu(IContextMenu aMenu, View aView, IContextMenuContextMenuInfo aMenuInfo)
		{
			if (m_aViewHome.IsOurContextMenu(aView))
			{
				m_aContextView = m_aViewHome;
			}
			else if (m_aViewCurrent != null && m_aViewCurrent.IsOurContextMenu(aView))
			{
				m_aContextView = m_aViewCurrent;
			}
			else
			{
				m_aContextView = null;
			}

			if (m_aContextView != null)
			{
				var info = aMenuInfo as AdapterView.AdapterContextMenuInfo;
				if (info == null)
					return;

				m_nContextPosition = info.Position;

				int nMenuID = m_aContextView.GetContextMenuResourceID(m_nContextPosition);
				if (m_aContextView != null && nMenuID != 0)
				{
					MenuInflater.Inflate(nMenuID, aMenu);
					m_aContextView.OpenContextMenu(aMenu, m_nContextPosition);
				}
			}
		}

		public override bool OnContextItemSelected(IMenuItem aMenuItem)
		{
			bool fMenu = false;
			if (m_aContextView != null)
			{
				// *** Give the context view a chance to handle the item.
				fMenu = m_aContextView.ContextItemSelected(aMenuItem, m_nContextPosition);
			}
			if (!fMenu)
			{
				// *** Else, pass it on.
				fMenu = base.OnContextItemSelected(aMenuItem);
			}
			return fMenu;
		}

		/// <summary>
		/// Results are matched by the REQUESTCODE values below; most cases only refresh, and the
		/// refresh kind decides how much the views reload.
		/// </summary>
		protected override void OnActivityResult(int nRequestCode, Result nResultCode, Intent aIntent)
		{
			switch (nRequestCode)
			{
			// Second step of adding an account that needs initialisation: the account is created
			// only after the contact is initialised, and both static wizard fields are cleared on
			// every result.
			case REQUESTCODE_ONLINEINITRDH:
				if (nResultCode == Result.Ok && g_aOnlineInitRDH != null && !g_aOnlineInitRDH.NeedInitialisation)
				{
					ShowIniLetter(this, (OnlineContactFinTS)g_aOnlineInitRDH);
	
					g_aNewAcctWizard.CreateAcct(g_aOnlineInitRDH.ContactName);
					Refresh(RefreshReason.AcctCollectionChanged);
				}
				g_aOnlineInitRDH = null;
				g_aNewAcctWizard = null;
				break;
			case REQUESTCODE_NEWACCTACTIVITY:
				if (nResultCode == Result.Ok && g_aNewAcctWizard != null)
				{
					Refresh(RefreshReason.AcctCollectionChanged);
					
					var aNewContact = g_aNewAcctWizard.NewContact;
					if (aNewContact != null)
					{
						// g_aNewAcctWizard is kept here because the REQUESTCODE_ONLINEINITRDH
						// result still needs it to create the account.
						if (aNewContact.NeedInitialisation)
						{
							g_aOnlineInitRDH = aNewContact;
							OnlineBanking.InitRDH(this, aNewContact);
						}
						else
						{
							// *** All other banks will directly download the BPD and sync the accounts.
							OnlineBanking.SyncContact(this, aNewContact);
							g_aNewAcctWizard = null;
						}
					}
					else
					{
						g_aNewAcctWizard = null;
					}
				}
				break;
			case REQUESTCODE_NEWOBJECTACTIVITY:
				if (nResultCode == Result.Ok)
				{
					Refresh(RefreshReason.ModelCollectionChanged);	
				}
				break;			
			case REQUESTCODE_EDITOBJECTACTIVITY:
				Refresh(RefreshReason.ModelObjectChanged);
				break;
			case REQUESTCODE_CONTACTACTIVITY:
				Refresh(RefreshReason.ModelObjectChanged);
                break;
            case REQUESTCODE_ORDERACTIVITY:
                Refresh(RefreshReason.ModelCollectionChanged);

                // The order activity returns the new order's ID in the intent action; -1 means it
                // could not be parsed, and only an order that is still Active is sent.
                if (m_aModel.Settings.OutboxSendImmediately && aIntent != null)
				{
					// *** If there was a new order created, send it now if desired.
					int nOrderID = Txt.TryParseInt32(aIntent.Action, -1);
					var aOrderImmedSend = (OutboxOrder)m_aModel.Outbox.FindObject(nOrderID);
					if (aOrderImmedSend != null && aOrderImmedSend.State == OutboxOrderState.Active)
					{
						OnlineBanking.SendOrder(this, aOrderImmedSend);
					}
				}
				break;
			case REQUESTCODE_SHOWOBJECTACTIVITY:
				break;
			case REQUESTCODE_SETTINGSACTIVITY:
				if (nResultCode == Result.Ok)
				{
                    Refresh(RefreshReason.ModelObjectChanged);
				}
				break;
			case REQUESTCODE_EXPORTACTIVITY:
				break;
			case REQUESTCODE_IMPORTACTIVITY:
                Refresh(RefreshReason.ModelCollectionChanged);
                break;
			case REQUESTCODE_EDITACCTACTIVITY:
				if (nResultCode == Result.Ok)
				{
					Refresh(RefreshReason.AcctCollectionChanged);
				}
				break;
			case REQUESTCODE_EDITSPLITACTIVITY:
				if (nResultCode == Result.Ok)
				{
					Refresh(RefreshReason.ModelCollectionChanged);
				}
				break;			
			case REQUESTCODE_ONLINEBANKINGACTIVITY:
				Refresh(RefreshReason.AcctCollectionChanged);
				break;
				
			case REQUESTCODE_EDITACCTSACTIVITY:
				Refresh(RefreshReason.AcctCollectionChanged);
				break;
			case REQUESTCODE_TANLISTACTIVITY:
				Refresh(RefreshReason.ModelObjectChanged);
				break;
			case REQUESTCODE_QRCODEACTIVITY:
				if (nResultCode == Result.Ok && aIntent != null && aIntent.Action != null)
				{
					NewPaymtFromQRCode(aIntent.Action);
                }
                break;
			case REQUESTCODE_IBANHELPERACTIVITY:
				break;
			}
		}
		
		public Model Model
		{
			get 
			{
				return m_aModel;
			}
		}

		/// <summary>
		/// Aly current view is to be displayed at its minimum width in the half of the screen.
		/// </summary>
		public bool SplitView
		{
			get
			{
				return m_fSplitView;
			}
		}
		
		public void EditSplit(AcctStmtEntry aSplitEntry)
		{
			if (aSplitEntry == null)
			{
				return;
			}

			// *** Pass the slaves to the editor.
			var aSlaves = new AcctStmtEntrySplitSlaves(aSplitEntry);
            SplitFragment aSplitPanel = new SplitFragment(this, aSplitEntry.Model);

			ShowForm(REQUESTCODE_EDITSPLITACTIVITY, aSplitPanel, aSlaves, GetString(Resource.String.titleEditSplit), FormMode.OkCancel);
		}

		public void DeleteSplit(AcctStmtEntry aSplitEntry)
		{
			if (aSplitEntry != null)
			{
				aSplitEntry.Stmt.SplitDelete(aSplitEntry);
				Refresh(RefreshReason.ModelCollectionChanged);
			}
		}

		/// <summary>
		/// Width left for the current view in dp. Three-pane example: 1282 dp gives (1282 - 2) * 2
		/// / 3 = 853. Two-pane example: 800 dp gives 800 - 322 = 478. Below 642 the full width is
		/// returned.
		/// </summary>
		public int GetViewWidthDP()
		{
			int nWidth = Bot.WidthDP(this);
			
			if (nWidth >= 962)
			{
                nWidth -= 2;			// 2 for Holo's default divider width
                nWidth = (nWidth * 2) / 3;
			}
			else if (nWidth >= 642)
			{
                nWidth -= 322;			// 320 Defalut for third store view (?) plus 2 for Holo's default divider width
            }

            return nWidth;
		}
		
		public Payments Payments
		{
			get
			{
				return m_aPayments;
			}
		}
		
		public bool ConfirmExit
		{
			get
			{
				return m_fConfirmExit;
			}
			set
			{
				// *** Only process if flag is being changed.
				if (value != m_fConfirmExit)
				{
					m_fConfirmExit = value;
					m_aSettings.SetBoolValue("ConfirmExit", m_fConfirmExit);
				}
			}
		}

		public bool ScreenShotEnabled
		{
			get
			{
				return m_fScreenShotEnabled;
			}
			set
			{
				// *** Only process if flag is being changed.
				if (value != m_fScreenShotEnabled)
				{
					m_fScreenShotEnabled = value;
					m_aSettings.SetBoolValue("ScreenShotEnabled", m_fScreenShotEnabled);
				}
			}
		}

		public bool SoundDisabled
		{
			get
			{
				return m_fSoundDisabled;
			}
			set
			{
				// *** Only process if flag is being changed.
				if (value != m_fSoundDisabled)
				{
					m_fSoundDisabled = value;
					m_aSettings.SetBoolValue("SoundDisabled", m_fSoundDisabled);
				}
			}
		}
		
		/// <summary>
		/// Any previous player is released first, so only one sound plays at a time and no player
		/// is left behind. No sound plays when the notification volume is 0.
		/// </summary>
		public void PlaySound(int nSoundResID)
		{
			if (m_aMediaPlayer != null)
			{
				m_aMediaPlayer.Reset();
				m_aMediaPlayer.Release();
				m_aMediaPlayer = null;
			}
			
			if (!m_fSoundDisabled)
			{
				m_aMediaPlayer = MediaPlayer.Create(this, nSoundResID);

				var aAudioManager = (AudioManager)GetSystemService(Context.AudioService);
				int nVol = aAudioManager.GetStreamVolume(Android.Media.Stream.Notification);
				if (nVol > 0)
				{
					// *** Volume descaling algorithm from: http://developer.android.com/guide/topics/media/mediaplayer.html
					int nMaxVol = aAudioManager.GetStreamMaxVolume(Android.Media.Stream.Notification);
					// The log of (max - vol) over the log of max. Example: max 7, vol 4 gives ln 3
					// / ln 7 = 0.56, so playback volume is 0.44. At vol equal to max the log of 0
					// is negative infinity, which gives an infinite volume factor.
					float fVol = (float)(Math.Log(nMaxVol - nVol) / Math.Log(nMaxVol));
				
					m_aMediaPlayer.SetVolume(1f - fVol, 1f - fVol);
					m_aMediaPlayer.Start();
				}
			}
		}

		public void CaptureQRCode(Acct aOrderAcct)
		{
			StartActivityForResult(typeof(QRCodeActivity), REQUESTCODE_QRCODEACTIVITY);
		}

		/// <summary>
		/// The payment is built for the account currently shown; an unrecognised code shows an
		/// error together with the raw code text.
		/// </summary>
		public void NewPaymtFromQRCode(string sQRCode)
		{
			var aPaymt = new AcctPaymt(m_aCurrentAcct, true);
			var nOrderType = PaymtGrabber.GrabQrCode(m_aModel, aPaymt, sQRCode);
			switch (nOrderType)
			{
			case OutboxOrderType.SepaSingRemitt:
				m_aPayments.NewSepaRemitt(aPaymt);
				break;
			case OutboxOrderType.SepaSingDirDeb:
				m_aPayments.NewSepaDirDeb(aPaymt);
				break;
			case OutboxOrderType.None:
				BotDialogs.Info(this, GetString(Resource.String.msgQRCodeError) + System.Environment.NewLine + sQRCode, null);
				break;
			}
		}

		/// <summary>
		/// When no layout is given, order panels get the printable layout. The print callback
		/// builds a report from the edited object and opens it as a PDF.
		/// </summary>
		public void ShowPrintableObject(int nRequestCode, FormPanelImpl aForm, IPrintableObject aObject, string sTitle,
			FormMode nMode = FormMode.EditDone, int nLayoutResID = 0)
		{
			if (nLayoutResID == 0)
			{
				nLayoutResID = (aForm is OrderPanelBase) ? Resource.Layout.FormListAutomationPrintable : Resource.Layout.FormListAutomation;
			}
				
			FormActivity.ShowForm(this, nRequestCode, aForm, aObject, sTitle, nMode,
				aObject2 =>
				{
					var aPrintableObject = (IPrintableObject)aObject2;
					var aReport = aPrintableObject.CreateReport();
					var aPageFormat = m_aModel.GetFormsPageFormat();
					PrintPDF(aReport, aPageFormat);
				}, nLayoutResID);
		}
		
		public void ShowForm(int nRequestCode, FormPanelImpl aForm, object aObject, string sTitle,
			FormMode nMode = FormMode.OkCancel, int nLayoutResID = Resource.Layout.FormListAutomation)
		{
			FormActivity.ShowForm(this, nRequestCode, aForm, aObject, sTitle, nMode, null, nLayoutResID);
		}
		
		public void ShowNewAcct()
		{
			g_aNewAcctWizard = new NewAcctWizard(m_aModel);
			FormWizardActivity.ShowWizard(this, g_aNewAcctWizard, REQUESTCODE_NEWACCTACTIVITY);
		}
		
		public void ShowEditAcctSettings(Acct aAcct)
		{
			var aFormPanel = new AcctSettingsPanelImpl(this, aAcct.Model, aAcct.AcctType);
			ShowForm(REQUESTCODE_EDITACCTACTIVITY, aFormPanel, aAcct, GetString(Resource.String.titleAcctSettings));
		}
		
		public void ShowEditAcctDetails(Acct aAcct)
		{
			var aFormPanel = new AcctDetailsPanel(m_aModel, aAcct.AcctType);
			ShowForm(REQUESTCODE_EDITACCTACTIVITY, aFormPanel, aAcct, GetString(Resource.String.titleAcctDetails));
		}

		public void ShowEditAcctBalance(Acct aAcct)
		{
			var aFormPanel = new AcctBalancePanel();
			ShowForm(REQUESTCODE_EDITACCTACTIVITY, aFormPanel, aAcct, GetString(Resource.String.titleAcctBalance), FormMode.OkCancel, Resource.Layout.FormListAutomationPrintable);
		}
		
		public void ShowEditAccts()
		{
			EditAcctsFragment aEditAccts = new EditAcctsFragment(this, m_aModel.Accts);

			ShowForm(REQUESTCODE_EDITACCTSACTIVITY, aEditAccts, m_aModel.Accts, GetString(Resource.String.titleAccts), FormMode.Done, Resource.Layout.FormListEditAccts);
		}
        
		public void ShowContact(OnlineContact aContact)
		{
			ContactPanel aForm = ContactPanel.CreatePanel(this, aContact);
			if (aForm != null)
			{
                FormActivity.ShowForm(this, REQUESTCODE_CONTACTACTIVITY, aForm, aContact, Resource.String.titleOnline, 
					FormMode.EditDone, Resource.Layout.FormListAutomation);
			}
		}

		public void ShowIniLetter(Context aContext, OnlineContactFinTS aContact)
		{
			var aReport = OnlineContactFactoryFinTS.GenerateIniLetter(aContact);
			if (aReport == null)
			{
				BotDialogs.Info(aContext, Resource.String.msgRdhNoIniLetter);
				return;
			}

			PrintPDF(aReport, ReportPageFormat.DefaultPortraitA4);
		}

		public void ShowPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
			{
				return;
			}

            FormPanelImpl aFormPanel = null;
            FormMode nMode = FormMode.EditDone;
			OutboxOrderType nOrderType;
            int nLayoutResID = Resource.Layout.FormListAutomationPrintable;
          
            switch (aPaymt.Type)
            {
            case PaymtType.StatementEntry:
				// *** Switch to split editor.
				var aEntry = (AcctStmtEntry)aPaymt;
                // Split entries always open in the split editor instead of the entry form.
                if (aEntry.Split != AcctStmtEntrySplit.None)
                {
                    EditSplit(aEntry);
                    return;
                }

                if (aEntry.Acct.IsOnlineAccount && aEntry.Acct.AcctType == AcctTypes.Bank)
                {
					// *** Display the statement report version.
					aFormPanel = new StmtEntryReportFragment(aEntry, this);
                    nLayoutResID = Resource.Layout.FormListAutomationReport;
                }
                else
                {
					// *** Display the standard form.
                    aFormPanel = new StmtEntryPanelImpl(this, aEntry);
					nLayoutResID = Resource.Layout.FormListAutomationPrintableForm;
                }
                break;
            
            case PaymtType.StandingExpense:
            case PaymtType.StandingIncome:
				// *** Open as order if online setup.
				var aSto = (AcctSto)aPaymt;
				nOrderType = aSto.DeriveOrderType();
				if (aSto.Acct.OpensOrder(nOrderType))
				{
					m_aPayments.OpenOrder(aSto, nOrderType, OrderFormMode.ShowOrder);
				}
				else
				{
					// *** Else show only.
					aFormPanel = new StandingOrderPanelImpl(m_aPayments, aSto);
					// Online standing orders that do not open as orders are shown read-only.
					if (!aSto.IsLocal)
					{
						// *** If online STO, we do not allow EditDone.
						nMode = FormMode.Show;
					}
				}
                break;
            
            case PaymtType.Expense:
            case PaymtType.Income:
				// *** Open as order if online setup.
				var aPaymt1 = (AcctPaymt)aPaymt;
				nOrderType = aPaymt1.DeriveOrderType();
				if (aPaymt1.Acct.OpensOrder(nOrderType))
				{
					m_aPayments.OpenOrder(aPaymt1, nOrderType, OrderFormMode.ShowOrder);
				}
				else
				{
					aFormPanel = new PaymtPanelImpl(m_aPayments, aPaymt1);
					if (!aPaymt1.IsLocal)
					{
						// *** If online payment, we do not allow EditDone.
						nMode = FormMode.Show;
					}
				}
                break;
            }

            if (aFormPanel != null)
            {
                ShowPrintableObject(REQUESTCODE_EDITOBJECTACTIVITY, aFormPanel, aPaymt, aPaymt.TypeCaption, nMode, nLayoutResID);
            }
		}
		
		public void NewPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
			{
				return;
			}

			FormPanelImpl aFormPanel = null;
            int nLayoutResID = 0;

            switch (aPaymt.Type)
			{
			case PaymtType.StatementEntry:
				aFormPanel = new StmtEntryPanel((AcctStmtEntry)aPaymt);
				nLayoutResID = Resource.Layout.FormListAutomationPrintableForm;
				break;
			case PaymtType.Expense:
			case PaymtType.Income:
				aFormPanel = new PaymtPanel((AcctPaymt)aPaymt);
				nLayoutResID = Resource.Layout.FormListAutomationPrintable;
				break;
			case PaymtType.StandingExpense:
			case PaymtType.StandingIncome:
				aFormPanel = new StandingOrderPanel((AcctSto)aPaymt);
				nLayoutResID = Resource.Layout.FormListAutomationPrintable;
				break;
			}
			
			ShowPrintableObject(REQUESTCODE_NEWOBJECTACTIVITY, aFormPanel, aPaymt, aPaymt.TypeCaption, FormMode.New, nLayoutResID);
		}

		/// <summary>
		/// A view is reused only when the same ViewID is requested again; it is torn down either
		/// way and set up again on the main frame with the new account. Home always reuses the
		/// single m_aViewHome instance.
		/// </summary>
		public void NavigateTo(ViewID nViewID, Acct aAcct)
		{
			if (m_aViewCurrent != null)
			{
				_TeardownView(m_aViewCurrent);
				if (m_aViewCurrent.ViewID != nViewID)
				{
					m_aViewCurrent = null;
				}
			}
				
			// *** Now show new current statistics view.
			if (m_aViewCurrent == null)
			{
				m_aViewCurrent = (nViewID == ViewID.Home) ? m_aViewHome : _CreateView(nViewID);				
			}
			_SetupView(m_aMainFrame, m_aViewCurrent, aAcct);
			
			// *** Highlight home page according to current view.
			m_aViewHome.HighlightAcct = aAcct;
			
			m_nCurrentViewID = nViewID;
			m_aCurrentAcct = aAcct;
			//*** Fire event that view has been made visible.
			m_aViewCurrent.Shown();
		}
		
		/// <summary>
		/// Order matters: the current view gets the first chance, then the home view, but only in
		/// split mode where both are visible.
		/// </summary>
		public bool NavigateBack()
		{
			// *** It is possible that the view is not yet set up if called from the OnCreate.
			if (m_aViewCurrent == null)
			{
				return false;
			}

			if (m_aViewCurrent.NavigateBack())
			{
				// *** Handled internally.
				return true;
			}
			
			if (m_fSplitView && m_aViewHome.NavigateBack())
			{
				// *** Internally handled in the home view on the left.
				return true;
			}

			return false;
		}

		public void NavigateUp()
		{
			bool fNavUp = _NavigateUp();
			if (!fNavUp)
			{
				_ExitMainActivity();
			}
		}
		
		public void OpenDrawer(ViewBase aView)
		{
			if (aView != null && aView.Drawer != null)
			{
				DrawerLayout aFrame = (m_fSplitView && aView == m_aViewHome && aView != m_aViewCurrent) ? m_aNavFrame : m_aMainFrame;
				aFrame.OpenDrawer(aView.Drawer);
			}
		}
		
		public void CloseDrawer(ViewBase aView)
		{
			if (aView == m_aViewCurrent)
			{
				m_aMainFrame.CloseDrawers();
			}
			else
			{
				m_aNavFrame.CloseDrawers();
			}
		}
		
		public void ToggleDrawer(ViewBase aView)
		{
			if (aView == m_aViewCurrent)
			{
				if (m_aMainFrame.IsDrawerOpen(aView.Drawer))
				{
					m_aMainFrame.CloseDrawers();
				}
				else
				{
					m_aMainFrame.OpenDrawer(aView.Drawer);
				}
			}
			else if (m_fSplitView && aView == m_aViewHome)
			{
				if (m_aNavFrame.IsDrawerOpen(aView.Drawer))
				{
					m_aNavFrame.CloseDrawers();
				}
				else
				{
					m_aNavFrame.OpenDrawer(aView.Drawer);
				}
			}
		}
		
		public bool IsDrawerOpen(ViewBase aView)
		{
			if (aView == m_aViewCurrent)
			{
				return m_aMainFrame.IsDrawerOpen(aView.Drawer);
			}
			else if (m_fSplitView && aView == m_aViewHome)
			{
				return m_aNavFrame.IsDrawerOpen(aView.Drawer);
			}
			return false;
		}

		/// <summary>
		/// In split mode the home list reloads fully only when the account collection changed,
		/// while the current view reloads fully for any collection change. With a single pane only
		/// the visible view is refreshed.
		/// </summary>
		public void Refresh(RefreshReason nRefresh)
		{
			if (m_fSplitView)
			{
				m_aViewHome.Refresh(nRefresh == RefreshReason.AcctCollectionChanged);
				
				if (m_aViewCurrent != null)
				{
					m_aViewCurrent.Refresh(nRefresh != RefreshReason.ModelObjectChanged);
				}
			}
			else
			{
				if (m_aViewCurrent != null)
				{
					m_aViewCurrent.Refresh(nRefresh != RefreshReason.ModelObjectChanged);
				}
				else
				{
					m_aViewHome.Refresh(nRefresh != RefreshReason.ModelObjectChanged);
				}
			}
		}
		
		public void DeleteObject(Context aContext, ModelObject aObject, int nResID = Resource.String.msgObjectAskDelete)
		{
			BotDialogs.Confirm(aContext, aObject.Caption, nResID, 
				(a, e) => {
					aObject.Remove();
					Refresh(RefreshReason.ModelCollectionChanged);
				});
		}
		
		public void DeleteObjects(Context aContext, ModelCollection aCollection, ModelObjectList aObjectList, int nResID = Resource.String.msgObjectsAskDelete)
		{
			BotDialogs.Confirm(aContext, nResID, 
				(sender, e) =>
				{
					aCollection.RemoveList(aObjectList);
					Refresh(RefreshReason.ModelCollectionChanged);
				});
		}

		public void DeleteAcct(Context aContext, Acct aAcct)
		{
			string sMsg = GetString(Resource.String.msgRemoveAcct);
			
			// *** Protect against deleting all above/below accounts as the next sync will claim them all again.
			bool fDoNotAutoAddAccts = (!(m_aModel.DoNotAutoAddAccts || (aAcct.Contact == null)));
			if (fDoNotAutoAddAccts)
			{
				sMsg += GetString(Resource.String.msgRemoveAcctOth);
			}

			BotDialogs.Confirm(aContext, aAcct.Caption, sMsg, 
				(a, e) => {
					aAcct.Remove();
					
					// *** Protect against deleting all above/below accounts as the next sync will claim them all again.
					if (fDoNotAutoAddAccts)
					{
						m_aModel.DoNotAutoAddAccts = true;
					}
					Refresh(RefreshReason.AcctCollectionChanged);
				});
		}
		
		public void CreateNewMenu(Context aContext, IPaymtTemplate aPaymt, string sMenuCaption)
		{
			if (aPaymt == null)
			{
				return;
			}
			
			var aMenu = new BotMenu(aContext);
			aMenu.MenuTitle = sMenuCaption;
			bool fHaveAccts = m_aModel.HaveAccts(AcctTypes.Paymts);
			bool fHaveOnlineAccts = m_aModel.HaveOnlineAccts(AcctTypes.Paymts);
			bool fHaveOnlineBank = m_aModel.HaveOnlineAccts(AcctTypes.Bank);
			
			// *** Let the user choose the type of payment to create.
			var aMenuItem = new BotMenuItem();
			aMenuItem.Text = GetString(Resource.String.captionPayee);
			aMenuItem.TagObject = CREATENEW_PAYEE;
			aMenu.AddItem(aMenuItem);
			
			if (m_aModel.HaveOfflineAccts(AcctTypes.Balance))
			{
				// *** Show statement entry only if accounts exist but only to offline accounts.
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = GetString(aPaymt.Acct != null && aPaymt.Acct.IsOnlineAccount ? Resource.String.captionToBank : Resource.String.captionStmtEntry);
				aMenuItem.TagObject = CREATENEW_STMTENTRY;
				aMenu.AddItem(aMenuItem);
			}
			
			if (fHaveAccts)
			{
				// *** Simple expenses only when accounts exist.
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = GetString(Resource.String.captionPaymtExpense);
				aMenuItem.TagObject = CREATENEW_PAYMTEXPENSE;
				aMenu.AddItem(aMenuItem);
			}
			
			if (fHaveAccts)
			{			
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = GetString(Resource.String.captionPaymtIncome);
				aMenuItem.TagObject = CREATENEW_PAYMTINCOME;
				aMenu.AddItem(aMenuItem);
			}
			
			if (fHaveOnlineAccts)
			{
				// *** Standing orders only when online accounts exist.
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = GetString(Resource.String.captionStanExpense);
				aMenuItem.TagObject = CREATENEW_STOEXPENSE;
				aMenu.AddItem(aMenuItem);
			}
			
			if (fHaveOnlineAccts)
			{
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = GetString(Resource.String.captionStanIncome);
				aMenuItem.TagObject = CREATENEW_STOINCOME;
				aMenu.AddItem(aMenuItem);
			}
			
			if (m_aModel.HaveOnlineAccts(AcctTypes.Bank)) 
			{
				// *** Only show if there are online accounts.
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingRemitt);
				aMenuItem.TagObject = CREATENEW_SEPAREMITT;
				aMenu.AddItem(aMenuItem);
			}
			
			if (m_aModel.HaveOnlineAccts(AcctTypes.Paymts))
			{
				// *** Only show if there are online accounts.
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingOrder);
				aMenuItem.TagObject = CREATENEW_SETUPSTANDINGORDER;
				aMenu.AddItem(aMenuItem);
			}
			
			if (m_aModel.HaveOnlineAccts(AcctTypes.Bank)) 
			{
				// *** Only show if there are online accounts.
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingDirDeb);
				aMenuItem.TagObject = CREATENEW_SEPADIRDEB;
				aMenu.AddItem(aMenuItem);
			}
			
			if (m_aModel.HaveOnlineAccts(AcctTypes.Paymts))
			{
				// *** Only show if there are online accounts.
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingDirDeb);
				aMenuItem.TagObject = CREATENEW_SETUPSTANDINGDIRDEB;
				aMenu.AddItem(aMenuItem);
			}
			
			if (fHaveOnlineBank) 
			{
				// *** Only show if there are online bank accounts.
				aMenuItem = new BotMenuItem();
				aMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.DtazvDtazv);
				aMenuItem.TagObject = CREATENEW_INTREMITT;
				aMenu.AddItem(aMenuItem);
			}
			
			// The selected position is mapped back through the menu items, so the CREATENEW tag
			// and not the position decides the action. Items appear only when the matching
			// accounts exist.
			aMenu.Choose((aSender, aClick) => { CreateNewFromPaymt(aPaymt, aMenu.GetItem(aClick.Which)); });
		}
		
		public void CreateNewFromPaymt(IPaymtTemplate aPaymt, BotMenuItem aItem)
		{
			switch ((int)aItem.TagObject)
			{
			case CREATENEW_STMTENTRY:
				var aAcctOtherSt =  m_aModel.Accts.ChooseDefaultPaymtAcct(PaymtType.StatementEntry, aPaymt.Acct);
				if (aAcctOtherSt != null)
				{
					var aEntry = new AcctStmtEntry(aPaymt, aAcctOtherSt);
					NewPaymt(aEntry);
				}
				break;
				
			case CREATENEW_PAYMTEXPENSE:			
				var aAcctOtherEx =  m_aModel.Accts.ChooseDefaultPaymtAcct(PaymtType.Expense, aPaymt.Acct);
				if (aAcctOtherEx != null)
				{
					var aPaymtExpense = new AcctPaymt(aPaymt, PaymtClass.ANY, true);
					aPaymtExpense.Acct = aAcctOtherEx;
					NewPaymt(aPaymtExpense);
				}
				break;
				
			case CREATENEW_PAYMTINCOME:			
				var aAcctOtherIn =  m_aModel.Accts.ChooseDefaultPaymtAcct(PaymtType.Income, aPaymt.Acct);
				if (aAcctOtherIn != null)
				{
					var aPaymtIncome = new AcctPaymt(aPaymt, PaymtClass.ANY, false);
					aPaymtIncome.Acct = aAcctOtherIn;
					NewPaymt(aPaymtIncome);
				}
				break;
				
			case CREATENEW_STOEXPENSE:			
				var aAcctExpOutbox = m_aModel.Accts.ChooseDefaultPaymtAcct(PaymtType.StandingExpense, aPaymt.Acct);
				if (aAcctExpOutbox != null)
				{
					var aStoExpense = new AcctSto(aPaymt, PaymtClass.ANY, true);
					aStoExpense.Acct = aAcctExpOutbox;
					NewPaymt(aStoExpense);
				}
				break;
				
			case CREATENEW_STOINCOME:			
				var aAcctInOutbox = m_aModel.Accts.ChooseDefaultPaymtAcct(PaymtType.StandingIncome, aPaymt.Acct);
				if (aAcctInOutbox != null)
				{
					var aStoIncome = new AcctSto(aPaymt, PaymtClass.ANY, false);
					aStoIncome.Acct = aAcctInOutbox;
					NewPaymt(aStoIncome);
				}
				break;
				
			case CREATENEW_PAYEE:
				var aPayee = new Payee(aPaymt);
				var aPayeePanel = new PayeePanelImpl(this, aPayee.Model);
				ShowPrintableObject(REQUESTCODE_NEWOBJECTACTIVITY, aPayeePanel, aPayee, aItem.Text, FormMode.New, 0);
				break;
				
			case CREATENEW_SEPAREMITT:
				if (m_aModel.HaveOnlineAccts(AcctTypes.Bank))
				{
					// A null scheduled date lets the order form apply its default date.
					var aPaymtSepa = new AcctPaymt(aPaymt, PaymtClass.SEPA, true);
					// *** Use default strategy to default date.
					aPaymtSepa.ScheduledDate = SwiftDate.NullDate;
					m_aPayments.NewSepaRemitt(aPaymtSepa);
				}
				break;
				
			case CREATENEW_SEPADIRDEB:
				if (m_aModel.HaveOnlineAccts(AcctTypes.Bank))
				{
					var aPaymtSepaDirDeb = new AcctPaymt(aPaymt, PaymtClass.SEPA, true);
					// *** Use default strategy to default date.
					aPaymtSepaDirDeb.ScheduledDate = SwiftDate.NullDate;
					m_aPayments.NewSepaDirDeb(aPaymtSepaDirDeb);
				}
				break;
	
			case CREATENEW_SETUPSTANDINGORDER:
				if (m_aModel.HaveOnlineAccts(AcctTypes.Paymts))
				{
					var aSto = new AcctSto(aPaymt, PaymtClass.SEPA, true);
					m_aPayments.SetupStandingOrder(aSto);
				}
				break;
				
			case CREATENEW_SETUPSTANDINGDIRDEB:
				if (m_aModel.HaveOnlineAccts(AcctTypes.Paymts))
				{
					var aStoDirDeb = new AcctSto(aPaymt, PaymtClass.SEPA, false);
					m_aPayments.SetupStandingDirDeb(aStoDirDeb);
				}
				break;
				
			case CREATENEW_INTREMITT:
				if (m_aModel.HaveOnlineAccts(AcctTypes.Bank))
				{
					var aPaymtInt = new AcctPaymt(aPaymt, PaymtClass.DTAZV, true);
					// *** Use default strategy to default date.
					aPaymtInt.ScheduledDate = SwiftDate.NullDate;
					m_aPayments.NewIntRemitt(aPaymtInt);
				}
				break;
			}			
		}
		
		public Android.Graphics.Bitmap LoadIcon(int nIconResourceId)
		{
			return Android.Graphics.BitmapFactory.DecodeResource(this.Resources, nIconResourceId);
		}

		/// <summary>
		/// Always writes to the same file print/print.pdf under FilesDir, so each print replaces
		/// the previous one. The file is deleted first so a failed write cannot leave the old PDF
		/// to be shown.
		/// </summary>
		public void PrintPDF(ReportDocument aReport, Galvira.Printing.ReportPageFormat aPageFormat)
		{
			try
			{
				// *** Create a folder in the private area (FilesDir).
				var aPrintFolder = new Java.IO.File(FilesDir, "print");
				aPrintFolder.Mkdirs();
				
				// *** Now create a temp file for the export.
				var aFile = new Java.IO.File(aPrintFolder, "print.pdf");
				aFile.Delete();
				if (!aReport.WritePDF(aPageFormat, aFile.AbsolutePath))
				{
					aFile.Dispose();
					aFile = null;
                    aPrintFolder.Dispose();
                    aPrintFolder = null;
					Galvira.Util.MsgBox.ShowError(Resource.String.msgPrintPdf);
                    return;
				}
				
				// *** Wrap it into the sharable content provider URI.
				string sPackageName = ApplicationContext.PackageName;
				// The authority is package name plus ".fileprovider" and must match the provider
				// declared in the manifest; GrantReadUriPermission below lets the viewer read the
				// private file.
				var aURI = FileProvider.GetUriForFile(this, sPackageName + ".fileprovider", aFile);
				aFile.Dispose();
				aFile = null;
                aPrintFolder.Dispose();
                aPrintFolder = null;
                
                // *** Fire off the intent for the user to see the PDF.
				var aIntent = new Intent(Intent.ActionView);
				aIntent.SetDataAndType(aURI, "application/pdf");
				aIntent.SetFlags(ActivityFlags.ClearTop);				
				aIntent.AddFlags(ActivityFlags.GrantReadUriPermission);				
                StartActivity(aIntent);
			}
			catch (ActivityNotFoundException)
			{
				Galvira.Util.MsgBox.ShowError(Resource.String.msgPrintReader);
			}
			catch (Exception e)
			{
				Android.Util.Log.Error("PrintPDF", e.Message);
			}
		}
		
		public string GetMyDownloadPath()
		{
			// *** Use the public downloads, same as the browser does, etc.
			var aPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
			return aPath.Path;
		}

		/// <summary>
		/// Merges Downloads with the documents folder, keyed by file name, so a name in both places
		/// keeps the documents path because that list is added last. Folders that are missing or
		/// cannot be read are skipped silently.
		/// </summary>
		public SortedDictionary<string, string> GetImportFiles()
		{
			// *** Returns files in our private area or in Downloads on the external storage.
			string[] aExternFileList = null;
			try
			{
				if (Directory.Exists(GetMyDownloadPath()))
				{
					aExternFileList = Directory.GetFiles(GetMyDownloadPath());
				}
			}
			catch
			{
			}

			// *** Also return files in the user document path (for backup and restore)
			string[] aDocsFileList = null;
			try
			{
				if (Directory.Exists(App.Singleton.MyDocumentsPath))
				{
					aDocsFileList = Directory.GetFiles(App.Singleton.MyDocumentsPath);
				}
			}
			catch
			{
			}

			// *** Fill the sorted dictionary with the entries (sorted by name).
			var aAllFiles = new List<string>();
			if (aExternFileList != null)
			{
				aAllFiles.AddRange(aExternFileList);
			}
			if (aDocsFileList != null)
			{
				aAllFiles.AddRange(aDocsFileList);
			}

			var aFileList = new SortedDictionary<string, string>();
			foreach (var aPath in aAllFiles)
			{
				string sFileName = Path.GetFileName(aPath);
				// Wallet files (.sub, .wlt, any case) and key files never appear in the import
				// list.
				if (!_IsWalletFileName(sFileName))
				{
					// *** If it is a key file, exclude it to prevent the user from accidentally killing his key.
					if (!KeyFiles.IsKeyFileName(sFileName))
					{
						// *** Last loaded files wins.
						aFileList[sFileName] = aPath;
					}
				}
			}

			return aFileList;
		}
		
		void Outbox_OrderPosted(object aSender, OutboxOrderEventArgs aOutboxOrderEventArgs)
		{
			PlaySound(Resource.Raw.neworder);
		}

		/// <summary>
		/// Rebuilds the content view for the current width. Existing views are torn down first
		/// because their hierarchies belong to the old layout; the home view is kept as an object
		/// and reattached to the new navigation frame.
		/// </summary>
		void _SetupLayout()
		{
			if (m_aViewCurrent != null)
			{
				_TeardownView(m_aViewCurrent);
				m_aViewCurrent = null;
			}
		
			if (m_fSplitView)
			{
				_TeardownView(m_aViewHome);
			}
			
			// Sets m_fSplitView for the new layout, so the teardown check above used the flag of
			// the previous layout.
			m_nLayoutID = _ChooseLayout(out m_fSplitView);
			SetContentView(m_nLayoutID);

			m_aNavFrame = FindViewById<DrawerLayout>(Resource.Id.mainNavFrame);
			m_aMainFrame = FindViewById<DrawerLayout>(Resource.Id.mainMainFrame);
			
			ViewID nNewViewID = m_nCurrentViewID;
			Acct aNewCurrentAcct = _ChooseAcct(m_aCurrentAcct);
			if (m_fSplitView)
			{
				// *** Need to set up home view on navigation frame.
				_SetupView(m_aNavFrame, m_aViewHome, null);
				
				// *** Current view is not home, show a corresponding home page.
				if (nNewViewID == ViewID.None || nNewViewID == ViewID.Home)
				{
					if (aNewCurrentAcct == null)
					{
						nNewViewID = ViewID.None;
					}
					else if (aNewCurrentAcct.AcctType == AcctTypes.Portfolio)
					{
						nNewViewID = ViewID.Portfolio;
					}
					else if (aNewCurrentAcct.AcctType == AcctTypes.Asset)
					{
						nNewViewID = ViewID.Assets;
					}
					else 
					{
						nNewViewID = ViewID.Acct;
					}
				}
			}
			else
			{
				// *** If a single-panel view is active and it is a home page, we have no chance to move it to the second half, unless we 
				// *** remove it and navigate back to the home page.
				if (nNewViewID == ViewID.None || 
					((nNewViewID == ViewID.Acct && (aNewCurrentAcct == null || aNewCurrentAcct.Stmt == null)) || 
					(nNewViewID == ViewID.Portfolio && (aNewCurrentAcct == null || aNewCurrentAcct.Portf == null)) ||
					(nNewViewID == ViewID.Assets && (aNewCurrentAcct == null || aNewCurrentAcct.Assets == null))))
				{
					// *** Current view is not home on first launch or was home, show a corresponding home page.
					nNewViewID = ViewID.Home;
				}
			}
			
			// ViewID is a flag set; the account is passed only to views within AllAcctViews, all
			// others get null.
			if (nNewViewID != ViewID.None)
			{
				NavigateTo(nNewViewID, ((nNewViewID & Galvira.FinModel.ViewID.AllAcctViews) != 0) ? aNewCurrentAcct : null);
			}
		}
		
		/// <summary>
		/// Width breakpoints in dp: 962 and up gives three panes, 642 up to 961 gives two panes,
		/// anything below gives one pane. GetViewWidthDP must use the same breakpoints.
		/// </summary>
		int _ChooseLayout(out bool fSplitView)
		{
			// *** Use predefined fixed break screen widths.
			int nWidth = Bot.WidthDP(this);
			
			int nLayoutID;
			if (nWidth >= 962)
			{
				// *** Note: Three-pane view.
				nLayoutID = Resource.Layout.LayoutThreeView;
				fSplitView = true;
			}
			else if (nWidth >= 642)
			{	
				// *** Note: Two-pane view.
				nLayoutID = Resource.Layout.LayoutTwoView;
				fSplitView = true;
			}
			else
			{
				// *** Note: Single-pane view.
				nLayoutID = Resource.Layout.LayoutSingleView;
				fSplitView = false;
			}
			return nLayoutID;
		}
		
		/// <summary>
		/// Keeps the given account only if it is still in the model; otherwise falls back to the
		/// first account, or null when there are none, so a removed account is never reselected
		/// after a relayout.
		/// </summary>
		Acct _ChooseAcct(Acct aAcct)
		{
			var aAccts = m_aModel.Accts.GetAccts(AcctTypes.All, true, true);
			if (aAcct == null || Array.IndexOf(aAccts, aAcct) < 0)
			{
				aAcct = (aAccts.Length > 0) ? aAccts[0] : null;
			}
			return aAcct;
		}
		
		ViewBase _CreateView(ViewID nViewID)
		{
			// *** Create proper statistics view.
			ViewBase aViewBase = null;
			switch (nViewID)
			{
			case ViewID.Home:
				aViewBase = new ViewHome(this);
				break;
			case ViewID.Acct:
				aViewBase = new ViewAcct(this);
				break;
			case ViewID.Portfolio:
				aViewBase = new ViewPortf(this);
				break;
			case ViewID.Assets:
				aViewBase = new ViewAssets(this);
				break;
			case ViewID.Outbox:
				aViewBase = new ViewOutbox(this);
				break;
			case ViewID.Categories:
				aViewBase = new ViewCategories(this);
				break;
			case ViewID.Contacts:
				aViewBase = new ViewContacts(this);
				break;
			case ViewID.Payees:
				aViewBase = new ViewPayees(this);
				break;
			case ViewID.SearchResult:
				aViewBase = new ViewSearch(this);
				break;
			case ViewID.Totals:
				aViewBase = new ViewTotals(this);
				break;
			case ViewID.Traces:
				aViewBase = new ViewTraces(this);
				break;
            case ViewID.TanLists:
                aViewBase = new ViewTanLists(this);
                break;
			}
			return aViewBase;
		}
		
		View _SetupView(ViewGroup aFrameLayout, ViewBase aView, Acct aAcct)
		{
			// Inflated with the frame as parent for layout parameters but not attached (false), so
			// Setup can wire the hierarchy before the frame's old children are removed.
			var aViewHierarchy = (ViewGroup)LayoutInflater.Inflate(aView.LayoutResourceID, aFrameLayout, false);
			aView.Setup(aAcct, aViewHierarchy, aFrameLayout);

			// *** Clear out frame layout of view to replace.
			aFrameLayout.RemoveAllViews();
			// *** Attached the view hierarchy to the frame layout.
			aFrameLayout.AddView(aViewHierarchy);
			
			var aDrawer = aView.Drawer;
			if (aDrawer != null)
			{
				aFrameLayout.AddView(aDrawer);
			}
			
			return aViewHierarchy;
		}

		void _TeardownView(ViewBase aView)
		{
			aView.Teardown();
		}
		
		void _TeardownMainActivity()
		{
			if (m_aViewCurrent != null)
			{
				_TeardownView(m_aViewCurrent);
				m_aViewCurrent = null;
			}
			if (m_fSplitView && m_aViewHome != null)
			{
				_TeardownView(m_aViewHome);
				m_aViewHome = null;
			}
			
			// *** It is required to let the Model close and detach the views before actually exiting the app.
			SetContentView(Resource.Layout.LayoutWindow);
			SetResult(Result.Ok);
			Finish();
		}

		void _ExitMainActivity()
		{
			if (m_fConfirmExit)
			{
				BotDialogs.Question(this, null, Resource.String.msgAppExitConfirm, (a, e) => { _TeardownMainActivity(); }, null);
			}
			else
			{
				_TeardownMainActivity();
			}
		}
		
		/// <summary>
		/// Returns false in split mode or when already on Home, so the caller moves on to exiting;
		/// in single-pane mode it replaces the current view with Home.
		/// </summary>
		bool _NavigateUp()
		{
			if (m_aViewCurrent == null)
			{
				// *** Current view may not be set up yet if invoked from the main activities' OnCreate.
				return false;
			}
			
			// *** Re-create home page on top of back stack (only on single-pane interface).
			if (m_fSplitView || m_nCurrentViewID == ViewID.Home)
			{
				// *** No additionnla backstack to remove, resume normal OnBackPressed handling!
				return false;
			}
			
			NavigateTo(ViewID.Home, null);			
			return true;
		}

		static bool _IsWalletFileName(string sFileName)
		{
			var sExt = Path.GetExtension(sFileName);
			if (sExt != null)
			{
				if (string.Compare(sExt, ".sub", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}
				if (string.Compare(sExt, ".wlt", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}
			}
			return false;
		}

		internal const int REQUESTCODE_NEWACCTACTIVITY = 1;
		internal const int REQUESTCODE_EDITACCTACTIVITY = 2;
		internal const int REQUESTCODE_ONLINEBANKINGACTIVITY = 3;
		internal const int REQUESTCODE_CONTACTACTIVITY = 4;
		internal const int REQUESTCODE_NEWOBJECTACTIVITY = 5;
		internal const int REQUESTCODE_EDITOBJECTACTIVITY = 6;
		internal const int REQUESTCODE_ORDERACTIVITY = 7;
		internal const int REQUESTCODE_SHOWOBJECTACTIVITY = 8;
		internal const int REQUESTCODE_SETTINGSACTIVITY = 9;
		internal const int REQUESTCODE_EXPORTACTIVITY = 10;
		internal const int REQUESTCODE_IMPORTACTIVITY = 11;
		internal const int REQUESTCODE_EDITACCTSACTIVITY = 12;
		internal const int REQUESTCODE_EDITSPLITACTIVITY = 13;
        internal const int REQUESTCODE_TANLISTACTIVITY = 14;
        internal const int REQUESTCODE_QRCODEACTIVITY = 15;
		internal const int REQUESTCODE_IBANHELPERACTIVITY = 16;
		internal const int REQUESTCODE_ONLINEINITRDH = 17;
	
		/// <summary>
		/// Wizard to create new account.
		/// </summary>
		static NewAcctWizard g_aNewAcctWizard;
		
		/// <summary>
		/// The online contact that needs initialisation before going through the account wizard.
		/// </summary>
		static OnlineContact g_aOnlineInitRDH;
			
		const int CREATENEW_PAYEE = 0;
		const int CREATENEW_STMTENTRY = 1;
		const int CREATENEW_PAYMTEXPENSE = 2;
		const int CREATENEW_PAYMTINCOME = 3;
		const int CREATENEW_STOEXPENSE = 4;
		const int CREATENEW_STOINCOME = 5;
		const int CREATENEW_SEPAREMITT = 6;
		const int CREATENEW_SETUPSTANDINGORDER = 7;
		const int CREATENEW_SEPADIRDEB = 8;
		const int CREATENEW_SETUPSTANDINGDIRDEB = 9;
		const int CREATENEW_INTREMITT = 10;

		// *** Several fields primarily to cross-over from OnCreate to OnResume if app gets restored.
		Model m_aModel;
		Payments m_aPayments;
		
		// *** Two homes or single home, however these are always created to get screen size.
		ViewHome m_aViewHome;
		
		// *** Current view shown in the main frame.
		ViewBase m_aViewCurrent;
		
		// *** Navigation frame (left), holding the view home
		DrawerLayout m_aNavFrame;
		
		// *** Main frame (left or right), holding m_aViewHome (single pane) or m_aViewCurrent (multiple pane).
		DrawerLayout m_aMainFrame;
		
		ViewBase m_aContextView;
		int m_nContextPosition;
		AppSettings m_aSettings;

		// *** Custom settings.
		bool m_fConfirmExit;
		bool m_fScreenShotEnabled;
		bool m_fSoundDisabled;
		bool m_fRundrufOnResume;
		
		MediaPlayer m_aMediaPlayer;
		
		// *** Avtive layout state.
		bool m_fSplitView;
		int m_nLayoutID;
		ViewID m_nCurrentViewID;
		Acct m_aCurrentAcct;
		
		// *** Singleton reference for crossover communication as payment edit dialogs do not execute directly from here, but from Payments.cs.
		internal static MainActivity Singleton;

		internal enum RefreshReason
		{
			ModelObjectChanged,
			ModelCollectionChanged,
			AcctCollectionChanged
		}
	}
}
