/*
 * Shows a dialog that asks the user for an online banking credential and hands the result back to
 * the current banking script. Show creates the fragment and Init stores the credential and an
 * optional Bluetooth TAN generator in static fields, which OnCreateView reads to build the form. A
 * chipTAN challenge brings up a tab strip with chipTAN, Bluetooth and QR code panels, and a photo
 * challenge shows a decoded image. The user finishes with the action button, the keyboard Done key
 * or a generator finalize call, and each path ends in _FinishOK or _FinishCancel. OnDestroyView
 * saves the selected tab, unhooks handlers and stops the generator.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Json;
using Galvira.Swift;
using System;
using System.Linq;
using System.Text;
using BotTheme= Galvira.BotUtil.BotTheme;
using Bitmap= Android.Graphics.Bitmap;
using Options= ZXing.Common.EncodingOptions;

namespace Galvira.BankingForms
{
    public class OnlineDocketCredentialFragment :
    DialogFragment,
    IOnlineDocketHHD
    {
        public const string     TAG= "OnlineDocketCredentialFragment";

        /// <summary>
        /// Each value is a distinct bit, so tabs can be ORed into a set of visible tabs and tested
        /// with a bitwise AND. A tab's own tag always holds exactly one of these values.
        /// </summary>
        [System.FlagsAttribute]
        private enum TanTab
        {
                None= 0x0000,
                ChipTAN= 0x0001,
                Bluetooth=0x0002,
                QRCode= 0x0004
        }

        /// <summary>
        /// Static, so this value and g_aHHD are shared by every instance and outlive any one
        /// fragment. A fragment recreated without Init still sees the last values set.
        /// </summary>
        private static OnlineCredential         g_aCredential;
        private static OnlineDocketHHD          g_aHHD;
        /// <summary>
        /// Transmission block for the Bluetooth generator. It is built in OnCreateView and sent at
        /// most once, on the first selection of the Bluetooth tab, which then clears it.
        /// </summary>
        private byte[]  m_vbBluetoothHHDUC;
        
        private Bitmap              m_aCredentialTanBitmap;
        
        private FloatingActionButton    m_aActionButton;
        private TextView                m_aUserNameLabelTextView;
        private EditText                m_aUserNameEditText;
        private TextView                m_aCredentialLabelTextView;
        private EditText                m_aCredentialEditText;
        private ImageButton             m_aCredentialAlphaButton;
        private CheckBox                m_aCredentialSaveCheckBox;
        private TextView                m_aCredentialDisclaimerTextView;
        private TextView                m_aCredentialPromptLabel;
        private TabLayout               m_aTabStripView;
        private View                    m_aTanPanelView;
        private View                    m_aChipTanView;
        private TanBeamerView           m_aCredentialTanBeamer;
        private View                    m_aBluetoothView;
        private ImageView               m_aBluetoothImageView;
        private TextView                m_aBluetoothStatusTextView;
        private ImageView               m_aQRCodeImageView;
        private ImageView               m_aCredentialTanImageView;

        /// <summary>
        /// Adds the dialog with CommitAllowingStateLoss, so it can be shown even after the activity
        /// state has been saved.
        /// </summary>
        public static void Show(FragmentManager aFragmentManager, OnlineCredential aCredential, OnlineDocketHHD aHHD)
        {
            OnlineDocketCredentialFragment  aFragment= new OnlineDocketCredentialFragment();
            aFragment.Init(aCredential, aHHD);
            FragmentTransaction aTransaction= aFragmentManager.BeginTransaction();
            aTransaction.Add(aFragment, TAG);
            aTransaction.CommitAllowingStateLoss();
        }

        public void Init(OnlineCredential aCredential, OnlineDocketHHD aHHD)
        {
            g_aCredential= aCredential;
            g_aHHD= aHHD;
            // No title style is set here, but OnCreateView still fills the layout's own title view
            // with the caption.
            SetStyle((int)Android.Support.V4.App.DialogFragment.StyleNoTitle, 0);
        }
        
        public override void OnStart()
        {
			// The dialog can't be dismissed by a tap outside it, so it only closes through the
			// action button, the Done key, a finalize call or a cancel such as the back key.
			Dialog.SetCanceledOnTouchOutside(false);
            base.OnStart();
        }

        public override View OnCreateView(LayoutInflater aInflater, ViewGroup aViewGroup, Bundle aSavedInstanceState)
        {
            // A missing credential means nothing can be shown or returned, so the dialog closes at
            // once and no view is built. OnDestroyView then sees a null action button and skips
            // its cleanup.
            if (g_aCredential == null)
            {
                DismissAllowingStateLoss();
                return null;
            }
            View    aView= aInflater.Inflate(Resource.Layout.onlinebankingactivity_credential, aViewGroup, false);
            aView.FindViewById<TextView>(Android.Resource.Id.Title).Text= g_aCredential.Caption;
            m_aActionButton= aView.FindViewById<FloatingActionButton>(Resource.Id.onlinebankingactivity_actionbutton);
            m_aUserNameLabelTextView= aView.FindViewById<TextView>(Resource.Id.onlinebankingactivity_usernamelabel);
            m_aUserNameEditText= aView.FindViewById<EditText>(Resource.Id.onlinebankingactivity_usernameedittext);
            m_aCredentialLabelTextView= aView.FindViewById<TextView>(Resource.Id.onlinebankingactivity_credentiallabel);
            m_aCredentialEditText= aView.FindViewById<EditText>(Resource.Id.onlinebankingactivity_credentialedittext);
            m_aCredentialAlphaButton= aView.FindViewById<ImageButton>(Resource.Id.onlinebankingactivity_credentialalphabutton);
            m_aCredentialSaveCheckBox= aView.FindViewById<CheckBox>(Resource.Id.onlinebankingactivity_savecheckbox);
            m_aCredentialDisclaimerTextView= aView.FindViewById<TextView>(Resource.Id.onlinebankingactivity_credentialdisclaimer);
            m_aCredentialPromptLabel= aView.FindViewById<TextView>(Resource.Id.onlinebankingactivity_credentialprompt);
            FrameLayout aChipTanPanelLayout= aView.FindViewById<FrameLayout>(Resource.Id.onlinebankingactivity_chiptan);
            // The chipTAN beamer is created in code and filled into the layout's frame, so it
            // takes the frame's full size.
            m_aCredentialTanBeamer= new TanBeamerView(aChipTanPanelLayout.Context);
            m_aCredentialTanBeamer.LayoutParameters= new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
            aChipTanPanelLayout.AddView(m_aCredentialTanBeamer);
            m_aBluetoothImageView= aView.FindViewById<ImageView>(Resource.Id.onlinebankingactivity_bluetoothstatusicon);
            m_aBluetoothStatusTextView= aView.FindViewById<TextView>(Resource.Id.onlinebankingactivity_bluetoothstatustext);
            m_aQRCodeImageView= aView.FindViewById<ImageView>(Resource.Id.onlinebankingactivity_qrcode);
            m_aCredentialTanImageView= aView.FindViewById<ImageView>(Resource.Id.onlinebankingactivity_phototan);

            m_aCredentialPromptLabel.Text= g_aCredential.Prompt;

            if (g_aCredential.UserNameLabel != null)
            {
                m_aUserNameLabelTextView.Text= g_aCredential.UserNameLabel;
                m_aUserNameLabelTextView.Visibility= ViewStates.Visible;
                m_aUserNameEditText.Text= g_aCredential.UserNameValue;
                // The user name is always shown when a label exists, but it can only be edited if
                // the credential flags allow it. _ReadCredential copies it back under the same
                // flag.
                m_aUserNameEditText.Enabled= g_aCredential.Flags.HasFlag(OnlineCredentialFlags.UserNameEditable);
                m_aUserNameEditText.Visibility= ViewStates.Visible;
            }
            else
            {
                m_aUserNameLabelTextView.Visibility= ViewStates.Gone;
                m_aUserNameEditText.Visibility= ViewStates.Gone;
            }
            if (g_aCredential.SecretLabel != null)
            {
                m_aCredentialLabelTextView.Text= g_aCredential.SecretLabel;
                m_aCredentialLabelTextView.Visibility= ViewStates.Visible;
            }
            else
            {
                m_aCredentialLabelTextView.Visibility= ViewStates.Gone;
            }
            // With PromptOnly the form only asks for confirmation, so there is no secret field and
            // the action button always shows OK.
            if (g_aCredential.Flags.HasFlag(OnlineCredentialFlags.PromptOnly))
            {
                m_aCredentialEditText.Visibility= ViewStates.Gone;
                m_aCredentialAlphaButton.Visibility= ViewStates.Gone;
            }
            else
            {
                m_aCredentialEditText.Visibility= ViewStates.Visible;
                m_aCredentialEditText.Text= g_aCredential.SecretValue;
                m_aCredentialEditText.ImeOptions= ImeAction.Done;
                // A limit of zero or less adds no length filter, so the input has no limit.
                if (g_aCredential.SecretMaxLength > 0)
                {
                    m_aCredentialEditText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(g_aCredential.SecretMaxLength) });
                }
                bool    bIsNumeric= (g_aCredential.Flags & OnlineCredentialFlags.NumericInput) != 0;
                if ((g_aCredential.Flags & OnlineCredentialFlags.VisibleInput) != 0)
                {
                    // Example: NumericInput with VisibleInput gives a plain number keyboard, and
                    // NumericInput without it gives a masked number password. Without NumericInput
                    // the field is a visible or masked text password.
                    m_aCredentialEditText.InputType= bIsNumeric ? InputTypes.ClassNumber|InputTypes.NumberVariationNormal : InputTypes.ClassText|InputTypes.TextVariationVisiblePassword;
                }
                else
                {
                    m_aCredentialEditText.InputType= bIsNumeric ? InputTypes.ClassNumber|InputTypes.NumberVariationPassword : InputTypes.ClassText|InputTypes.TextVariationPassword;
                }
                // The alpha button is offered only for numeric input, as the one way to switch to
                // a text keyboard.
                m_aCredentialAlphaButton.Visibility= bIsNumeric != false ? ViewStates.Visible : ViewStates.Gone;
            }
            if ((g_aCredential.Flags & OnlineCredentialFlags.SaveOption) != 0)
            {
                m_aCredentialSaveCheckBox.Visibility= ViewStates.Visible;
                m_aCredentialSaveCheckBox.Text= g_aCredential.SaveOption;
                // The save option always starts unchecked. The disclaimer is hidden when its text
                // is null or empty.
                m_aCredentialSaveCheckBox.Checked= false;
                m_aCredentialDisclaimerTextView.Visibility= String.IsNullOrEmpty(g_aCredential.SaveOptionDisclaimer) ? ViewStates.Gone : ViewStates.Visible;
                m_aCredentialDisclaimerTextView.Text= g_aCredential.SaveOptionDisclaimer;
            }
            else
            {
                m_aCredentialSaveCheckBox.Visibility= ViewStates.Gone;
                m_aCredentialDisclaimerTextView.Visibility= ViewStates.Gone;
            }

            m_aTabStripView= aView.FindViewById<TabLayout>(Resource.Id.onlinebankingactivity_tabstrip);
            m_aTanPanelView= aView.FindViewById(Resource.Id.onlinebankingactivity_tanpanel);
            // The handler is attached before any tab is built, so selections made while the tabs
            // are built and restored below already switch the panels.
            m_aTabStripView.TabSelected += TabStripView_TabSelected;

            m_aChipTanView= aView.FindViewById(Resource.Id.onlinebankingactivity_chiptan);
            m_aBluetoothView= aView.FindViewById(Resource.Id.onlinebankingactivity_bluetooth);

            // Every panel starts hidden. Only the handler for the selected tab shows one of them.
            m_aTabStripView.Visibility= ViewStates.Gone;
            m_aTanPanelView.Visibility= ViewStates.Gone;
            m_aChipTanView.Visibility= ViewStates.Gone;
            m_aBluetoothView.Visibility= ViewStates.Gone;
            m_aQRCodeImageView.Visibility= ViewStates.Gone;

            TanTab  nSelectTanTab= TanTab.None;
            TanTab  nVisibleTanTabs= TanTab.None;

            // A chipTAN challenge always makes the chipTAN and QR code tabs visible. The Bluetooth
            // tab is added only when a supported generator was passed to Init.
            if (g_aCredential.ChallengeHHDUC != null)
            {
                nSelectTanTab= TanTab.ChipTAN;
                nVisibleTanTabs|= TanTab.ChipTAN;
                FinChallengeHHDUC   aTanHHD= FinChallengeHHDUC.FromString(g_aCredential.ChallengeHHDUC, g_aCredential.VersionHHDUC);
                m_aCredentialTanBeamer.ChallengeHHDUC= aTanHHD;
                // The beamer is started as soon as the view is built, whichever tab ends up
                // selected.
                m_aCredentialTanBeamer.Start();
                if (g_aHHD != null && g_aHHD.Supported)
                {
                    nVisibleTanTabs|= TanTab.Bluetooth;
                    m_vbBluetoothHHDUC= aTanHHD.CreateTransmissionBlock();
                    // The fragment registers itself to get state, TAN and error callbacks. The
                    // current state is then applied by hand so the icon and text are right before
                    // the first callback arrives.
                    g_aHHD.Callback= this;
                    BluetoothStateChanged(g_aHHD.State, g_aHHD.StateText);
                }
                string  sQR= aTanHHD.CreateBQR();
                m_aQRCodeImageView.SetImageBitmap(_CreateQRCode(sQR));
                nVisibleTanTabs|= TanTab.QRCode;
            }
            else
            {
                // With no chipTAN challenge the beamer is stopped and cleared, so it can't keep
                // showing an older challenge.
                m_aCredentialTanBeamer.Stop();
                m_aCredentialTanBeamer.ChallengeHHDUC= null;
            }
            if (g_aCredential.ChallengeMatrixCode != null)
            {
                m_aCredentialTanBitmap= BitmapFactory.DecodeByteArray(g_aCredential.ChallengeMatrixCode, 0, g_aCredential.ChallengeMatrixCode.Length);
                m_aCredentialTanImageView.SetImageBitmap(m_aCredentialTanBitmap);
                m_aCredentialTanImageView.Visibility= ViewStates.Visible;
                // The image height is capped before scaling. Example: a bitmap 500 pixels high
                // passes 320 to Bot.ScaleDP, while a bitmap 200 pixels high passes 200.
                m_aCredentialTanImageView.LayoutParameters.Height= Bot.ScaleDP(m_aCredentialTanImageView.Context, Math.Min(m_aCredentialTanBitmap.Height, 320));
            }
            else
            {
                m_aCredentialTanBitmap= null;
                m_aCredentialTanImageView.SetImageDrawable(null);
                m_aCredentialTanImageView.Visibility= ViewStates.Gone;
            }
            
            _VisibleTanTab(nVisibleTanTabs);

            if (g_aCredential.ChallengeHHDUC != null)
            {
                // The last selected tab is restored only if it is visible now. Example: a saved
                // Bluetooth (2) with visible chipTAN and QR code (1|4=5) gives 2&5=0, so chipTAN
                // stays selected. A stored 0 never matches either.
                TanTab  nLastSelectTanTab= (TanTab)App.Singleton.Settings.GetIntValue("OnlineDocketCredentialFragment_LastChipTab", 0);
                if ((nLastSelectTanTab & nVisibleTanTabs) != 0)
                {
                    nSelectTanTab= nLastSelectTanTab;
                }
            }

            _SelectTanTab(nSelectTanTab);
            _UpdateCredentialActionButton();
            // The keyboard is raised only when there is no challenge to look at. Otherwise it
            // would cover the flicker code, QR code or photo.
            if (g_aCredential.ChallengeHHDUC == null && g_aCredential.ChallengeMatrixCode == null)
            {
                m_aCredentialEditText.RequestFocus();
                Dialog.Window.SetSoftInputMode(Android.Views.SoftInput.StateVisible);
            }

            m_aCredentialAlphaButton.Click+= CredentialAlphaButton_Click;
            m_aCredentialEditText.AfterTextChanged+= CredentialEditText_AfterTextChanged;
            m_aCredentialEditText.EditorAction+= CredentialEditText_EditorAction;
            m_aActionButton.Click+= ActionButton_Click;
            
            return aView;
        }

        /// <summary>
        /// A cancel, such as the back key, reports failure to the script the same way as an
        /// empty-field cancel through the action button.
        /// </summary>
        public override void OnCancel(IDialogInterface aDialog)
        {
            _FinishCancel();
            base.OnCancel(aDialog);
        }
        
        /// <summary>
        /// Runs for every teardown, including after OnCreateView bailed out early. That is why the
        /// null action button check comes before anything that uses g_aCredential or the views.
        /// </summary>
        public override void OnDestroyView()
        {
            var aDialog= this.Dialog;
            if (aDialog != null)
            {
                aDialog.SetDismissMessage(null);
            }
            if (m_aActionButton == null)
            {
                base.OnDestroyView();
                return;
            }

            // Only the tab chosen for a chipTAN challenge is saved. A dialog without one leaves
            // the stored choice alone.
            if (g_aCredential.ChallengeHHDUC != null)
            {
                TanTab      nSelectTanTab= _GetSelectedTanTab();
                App.Singleton.Settings.SetIntValue("OnlineDocketCredentialFragment_LastChipTab", (int)nSelectTanTab);
            }

            m_aTabStripView.TabSelected-= TabStripView_TabSelected;
            m_aBluetoothImageView.Visibility= ViewStates.Gone;
            m_aBluetoothImageView= null;

            m_aCredentialTanBeamer.Stop();
            m_aCredentialTanBeamer.ChallengeHHDUC= null;
            m_aCredentialTanBeamer= null;
            m_aCredentialTanImageView.SetImageDrawable(null);
            m_aCredentialTanImageView= null;
            m_aCredentialTanBitmap= null;

            m_aCredentialAlphaButton.Click-= CredentialAlphaButton_Click;
            m_aCredentialAlphaButton= null;
            m_aCredentialEditText.AfterTextChanged-= CredentialEditText_AfterTextChanged;
            m_aCredentialEditText.EditorAction-= CredentialEditText_EditorAction;
            m_aCredentialEditText= null;
            m_aActionButton.Click-= ActionButton_Click;
            m_aActionButton= null;
            m_aCredentialSaveCheckBox= null;
            m_aCredentialDisclaimerTextView= null;
            m_aCredentialPromptLabel= null;

            // The generator is aborted and unhooked so later callbacks no longer reach this
            // fragment's released views.
            if (g_aHHD != null)
            {
				g_aHHD.AbortHHDUC();
                g_aHHD.Callback= null;
            }
            base.OnDestroyView();
        }
        
        /// <summary>
        /// Updates the Bluetooth status text and icon. Each view is checked for null because
        /// OnDestroyView may already have released it.
        /// </summary>
        public void BluetoothStateChanged(Galvira.BluetoothHHD.HHDHostState nState, string sStateText)
        {
            if (m_aBluetoothStatusTextView != null)
            {
                m_aBluetoothStatusTextView.Text= sStateText;
            }
            if (m_aBluetoothImageView != null)
            {
                Android.Content.Context aContext= m_aBluetoothImageView.Context;
                Drawable                    aDrawable= null;
                // A state not listed here leaves the drawable null, which clears the icon.
                switch (nState)
                {
                    case Galvira.BluetoothHHD.HHDHostState.HHD_Disabled:
                    case Galvira.BluetoothHHD.HHDHostState.HHD_Failed:
                    {
                        aDrawable= BotTheme.CreateIconDrawable(aContext, Resource.Drawable.ic_bluetooth_off);
                        break;
                    }
                    case Galvira.BluetoothHHD.HHDHostState.HHD_Scanning:
                    {
                        // While scanning, the icon loops between the scan and plain Bluetooth
                        // images, 750 ms and 500 ms a frame, until another state replaces the
                        // drawable.
                        AnimationDrawable   aAnimDrawable= new AnimationDrawable() { OneShot= false };
                        aAnimDrawable.AddFrame(BotTheme.CreateIconDrawable(aContext, Resource.Drawable.ic_bluetooth_scan), 750);
                        aAnimDrawable.AddFrame(BotTheme.CreateIconDrawable(aContext, Resource.Drawable.ic_bluetooth), 500);
                        aAnimDrawable.Start();
                        aDrawable= aAnimDrawable;
                        break;
                    }
                    case Galvira.BluetoothHHD.HHDHostState.HHD_Transmitting:
                    {
                        aDrawable= BotTheme.CreateIconDrawable(aContext, Resource.Drawable.ic_bluetooth);
                        break;
                    }
                    case Galvira.BluetoothHHD.HHDHostState.HHD_Done:
                    {
                        aDrawable= BotTheme.CreateIconDrawable(aContext, Resource.Drawable.ic_bluetooth_connected);
                        break;
                    }
                }
                m_aBluetoothImageView.SetImageDrawable(aDrawable);
            }
        }

        /// <summary>
        /// Puts a TAN into the secret field. The text change then updates the action button through
        /// AfterTextChanged. Nothing happens if the view has already been torn down.
        /// </summary>
        public void ReceiveTAN(string sTan)
        {
            if (m_aCredentialEditText != null)
            {
                m_aCredentialEditText.Text= sTan;
            }
        }
        
        /// <summary>
        /// Completes the dialog as OK only when the secret field exists and is not empty. On
        /// success it first calls ModelLicense.Singleton.UnlockRSCT.
        /// </summary>
        public void ReceiveFinalize()
        {
            if (_AcceptableCredential())
            {
                ModelLicense.Singleton.UnlockRSCT();
                _FinishOK();
            }
        }
        
        /// <summary>
        /// The error is both written to the current script's docket and shown as a long toast, so
        /// the dialog stays open.
        /// </summary>
        public void ReceiveError(string sErrorText)
        {
            OnlineBankingImpl.CurrentScript.DocketAppend(OnlineDocketIcon.Error, sErrorText);
            Toast.MakeText(this.Activity, sErrorText, ToastLength.Long).Show();
        }
        
        /// <summary>
        /// Rebuilds the tab strip from scratch in the fixed order chipTAN, Bluetooth, QR code,
        /// keeping only the tabs whose bits are set. An empty set hides both the strip and the
        /// panel.
        /// </summary>
        private void _VisibleTanTab(TanTab nTanTab)
        {
            m_aTabStripView.Visibility= nTanTab == TanTab.None ? ViewStates.Gone : ViewStates.Visible;
            m_aTabStripView.RemoveAllTabs();
            if ((nTanTab & TanTab.ChipTAN) != 0)
            {
                TabLayout.Tab   aTab= m_aTabStripView.NewTab();
                // The tag holds the TanTab value, which is how _GetSelectedTanTab and
                // _SelectTanTab find tabs no matter where they sit in the strip.
                aTab.SetTag(new Java.Lang.Integer((int)TanTab.ChipTAN));
                aTab.SetText(Resource.String.onlinebankingactivity_chiptantab);
                m_aTabStripView.AddTab(aTab);
            }
            if ((nTanTab & TanTab.Bluetooth) != 0)
            {
                TabLayout.Tab   aTab= m_aTabStripView.NewTab();
                aTab.SetTag(new Java.Lang.Integer((int)TanTab.Bluetooth));
                aTab.SetText(Resource.String.onlinebankingactivity_bluetoothtab);
                m_aTabStripView.AddTab(aTab);
            }
            if ((nTanTab & TanTab.QRCode) != 0)
            {
                TabLayout.Tab   aTab= m_aTabStripView.NewTab();
                aTab.SetTag(new Java.Lang.Integer((int)TanTab.QRCode));
                aTab.SetText(Resource.String.onlinebankingactivity_qrcodetab);
                m_aTabStripView.AddTab(aTab);
            }
            m_aTanPanelView.Visibility= nTanTab == TanTab.None ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Shows exactly one panel for the selected tab, or none for an unknown tab.
        /// </summary>
        private void TabStripView_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            TanTab      nSelectTanTab= _GetSelectedTanTab();
            switch (nSelectTanTab)
            {
                case TanTab.ChipTAN:
                {
                    m_aChipTanView.Visibility= ViewStates.Visible;
                    m_aBluetoothView.Visibility= ViewStates.Gone;
                    m_aQRCodeImageView.Visibility= ViewStates.Gone;
                    break;
                }
                case TanTab.Bluetooth:
                {
                    // Choosing Bluetooth starts the transfer to the generator, and the block is
                    // cleared so selecting the tab again doesn't send it twice.
                    if (g_aHHD != null && m_vbBluetoothHHDUC != null)
                    {
                        g_aHHD.TransmitHHDUC(this.Activity, m_vbBluetoothHHDUC);
                        m_vbBluetoothHHDUC= null;
                    }
                    m_aChipTanView.Visibility= ViewStates.Gone;
                    m_aBluetoothView.Visibility= ViewStates.Visible;
                    m_aQRCodeImageView.Visibility= ViewStates.Gone;
                    break;
                }
                case TanTab.QRCode:
                {
                    m_aChipTanView.Visibility= ViewStates.Gone;
                    m_aBluetoothView.Visibility= ViewStates.Gone;
                    m_aQRCodeImageView.Visibility= ViewStates.Visible;
                    break;
                }
                default:
                {
                    m_aChipTanView.Visibility= ViewStates.Gone;
                    m_aBluetoothView.Visibility= ViewStates.Gone;
                    m_aQRCodeImageView.Visibility= ViewStates.Gone;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns None when no tab is selected, since the selected position is then out of range,
        /// for example -1. Otherwise it returns the TanTab value stored in the selected tab's tag.
        /// </summary>
        private TanTab _GetSelectedTanTab()
        {
            TanTab      nSelectTanTab= TanTab.None;
            int         iSelectTabIdx= m_aTabStripView.SelectedTabPosition;
            if (iSelectTabIdx >= 0 && iSelectTabIdx < m_aTabStripView.TabCount)
            {
                TabLayout.Tab   aTab= m_aTabStripView.GetTabAt(iSelectTabIdx);
                nSelectTanTab= (TanTab)((Java.Lang.Integer)aTab.Tag).IntValue();
            }
            return nSelectTanTab;
        }
        
        /// <summary>
        /// Selects the first tab whose tag matches. If no tab matches, as with None, the selection
        /// is left alone.
        /// </summary>
        private void _SelectTanTab(TanTab nSelectTanTab)
        {
            for (int iIdx= 0 ; iIdx < m_aTabStripView.TabCount ; iIdx++)
            {
                TabLayout.Tab   aTab= m_aTabStripView.GetTabAt(iIdx);
                if (((Java.Lang.Integer)aTab.Tag).IntValue() == (int)nSelectTanTab)
                {
                    aTab.Select();
                    break;
                }
            }
        }
        
        /// <summary>
        /// Copies the user's input back into the shared credential, but only for the parts the
        /// flags made editable or visible. The script reads the result from there.
        /// </summary>
        private void _ReadCredential()
        {
            if (g_aCredential.Flags.HasFlag(OnlineCredentialFlags.UserNameEditable))
            {
                g_aCredential.UserNameValue= m_aUserNameEditText.Text;
            }
            if (g_aCredential.Flags.HasFlag(OnlineCredentialFlags.PromptOnly) == false)
            {
                g_aCredential.SecretValue= m_aCredentialEditText.Text;
            }
            if (g_aCredential.Flags.HasFlag(OnlineCredentialFlags.SaveOption))
            {
                g_aCredential.SaveSecretValue= m_aCredentialSaveCheckBox.Checked;
            }
        }
        
        /// <summary>
        /// An empty or already released secret field is never acceptable.
        /// </summary>
        private bool _AcceptableCredential()
        {
            return m_aCredentialEditText != null && m_aCredentialEditText.Length() > 0;
        }
        
        /// <summary>
        /// For a secret entry, the button shows Cancel while the field is empty and OK once it has
        /// text. ActionButton_Click follows the same test, so the icon always matches the action.
        /// </summary>
        private void _UpdateCredentialActionButton()
        {
            if (g_aCredential.Flags.HasFlag(OnlineCredentialFlags.PromptOnly))
            {
                m_aActionButton.ContentDescription= this.GetString(Android.Resource.String.Ok);
                m_aActionButton.SetImageResource(Resource.Drawable.form_ok);
                m_aActionButton.Enabled= true;
            }
            else
            {
                if (m_aCredentialEditText.Length() == 0)
                {
                    m_aActionButton.ContentDescription= this.GetString(Android.Resource.String.Cancel);
                    m_aActionButton.SetImageResource(Resource.Drawable.form_cancel);
                    m_aActionButton.Enabled= true;
                }
                else
                {
                    m_aActionButton.ContentDescription= this.GetString(Android.Resource.String.Ok);
                    m_aActionButton.SetImageResource(Resource.Drawable.form_ok);
                    m_aActionButton.Enabled= true;
                }
            }
        }

        private void CredentialAlphaButton_Click(object sender, EventArgs e)
        {
            // Switches to a text keyboard while keeping whether the input is visible or masked.
            // The button then hides itself, so the switch can't be undone.
            m_aCredentialEditText.InputType= (g_aCredential.Flags & OnlineCredentialFlags.VisibleInput) != 0 ? InputTypes.ClassText|InputTypes.TextVariationVisiblePassword : InputTypes.ClassText|InputTypes.TextVariationPassword;
            m_aCredentialAlphaButton.Visibility= ViewStates.Gone;
        }
        
        private void CredentialEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            _UpdateCredentialActionButton();
        }

        /// <summary>
        /// On the Done key, the dialog closes only with a non-empty secret. With an empty one the
        /// event is marked unhandled.
        /// </summary>
        private void CredentialEditText_EditorAction(object aSender, TextView.EditorActionEventArgs e)
        {
            Bot.EditorAction(aSender, e, ImeAction.Done, delegate(){
                if (_AcceptableCredential())
                {
                    _FinishOK();
                    e.Handled= true;
                }
                else
                {
                    e.Handled= false;
                }
            });
        }

        private void ActionButton_Click(object aSender, EventArgs e)
        {
            if (g_aCredential.Flags.HasFlag(OnlineCredentialFlags.PromptOnly))
            {
                _FinishOK();
            }
            else
            {
                // An empty secret field makes the button act as Cancel, matching the icon set by
                // _UpdateCredentialActionButton.
                if (m_aCredentialEditText.Length() == 0)
                {
                    _FinishCancel();
                }
                else
                {
                    if (_AcceptableCredential())
                    {
                        _FinishOK();
                    }
                }
            }
        }
        
        /// <summary>
        /// Input is read into the credential before the dismissal tears down the views and before
        /// the script is told the outcome.
        /// </summary>
        private void _FinishOK()
        {
            _ReadCredential();
            DismissAllowingStateLoss();
            OnlineBankingImpl.CurrentScript.GetCredentialFinished(true);
        }

        /// <summary>
        /// Any Bluetooth transfer still running is aborted before the script is told the credential
        /// was refused.
        /// </summary>
        private void _FinishCancel()
        {
            if (g_aHHD != null)
            {
                g_aHHD.AbortHHDUC();
            }
            DismissAllowingStateLoss();
            OnlineBankingImpl.CurrentScript.GetCredentialFinished(false);
        }

        /// <summary>
        /// Encodes the challenge's BQR text as a 224 by 224 QR code with a margin of 4. The shared
        /// form bitmap renderer draws it into an Android bitmap.
        /// </summary>
        private Bitmap _CreateQRCode(string sQR)
        {
            Options             aOptions = new Options(){
                Width= 224,
                Height= 224,
                Margin= 4
            };

            var barcodeWriter = new ZXing.BarcodeWriter<Bitmap>(){
                Renderer = new Galvira.Forms.FormBitmapRenderer(),
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options =  aOptions
            };

            return barcodeWriter.Write(sQR);
        }
    }
}
