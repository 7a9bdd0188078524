/*
 * Shows a dialog that asks for a user name and a secret or TAN, then reports the outcome through a
 * callback. Show creates the fragment and stores the credential in a static field, which the later
 * lifecycle methods read. When a chip challenge is present, OnCreateView builds tabs for the
 * beamer, a Bluetooth device transfer and a QR code. When a matrix image is present, it shows the
 * image, copies it to a wearable and may hand it to an external app. A value can come from the
 * typed fields, from the device through the IAuthHHD callbacks, or from the external app through
 * OnActivityResult. Each finish path notifies the callback and dismisses the dialog, and
 * OnDestroyView saves the chosen tab and releases views, device and wearable data.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Lifecycle;

using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Tabs;

using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.BluetoothHHD;
using Galvira.Biometric;
using AuthChallengeHHDUC = Galvira.FinTS.FinChallengeHHDUC;
using IAuthHHD = Galvira.BankingForms.IOnlineDocketHHD;

namespace Galvira.AuthUI
{
  //--Types--

  //==AuthCredentialFragment==
  public class AuthCredentialFragment : AndroidX.Fragment.App.DialogFragment, IAuthHHD
  {

    //--Constants--
    public const string TAG = "AuthCredentialFragment";

    //--Constants--
    private const int REQUESTCODE_ACTIVETAN = 0x1D78;

    //--Static Fields--
    private static AuthCredential g_aCredential;

    //--Dynamic Fields--
    private byte[] m_vbBluetoothHHDUC;
    /// <summary>
    /// Decoded matrix challenge image. It is kept so its height can size the image view, and is
    /// dropped in OnDestroyView.
    /// </summary>
    private Bitmap m_aCredentialTanBitmap;
    /// <summary>
    /// URI of the data item written to the wearable. When it is non-null, _RemoveImageFromCompanion
    /// knows there is something to delete.
    /// </summary>
    private Android.Net.Uri m_aWearableUri;
    private FloatingActionButton m_aActionButton;
    private TextView m_aUserNameLabelTextView;
    private EditText m_aUserNameEditText;
    private TextView m_aCredentialLabelTextView;
    private EditText m_aCredentialEditText;
    private ImageButton m_aCredentialAlphaButton;
    private CheckBox m_aCredentialSaveCheckBox;
    private TextView m_aCredentialDisclaimerTextView;
    private TextView m_aCredentialPromptLabel;
    private TabLayout m_aTabStripView;
    private View m_aTanPanelView;
    private View m_aChipTanView;
    private AuthTanBeamerView m_aCredentialTanBeamer;
    private View m_aBluetoothView;
    private ImageView m_aBluetoothImageView;
    private TextView m_aBluetoothStatusTextView;
    private ImageView m_aQRCodeImageView;
    private ImageView m_aCredentialTanImageView;

    //--Dynamic Fields--
    private string m_sActiveTanFilePath;


    //--Static Methods--

    //----Show
    public static void Show(AndroidX.Fragment.App.FragmentManager aFragmentManager, AuthCredential aCredential)
    {
      // Init must run before the fragment is added, because OnCreateView dismisses at once when
      // the static credential is null.
      AuthCredentialFragment aCredentialFragment = new AuthCredentialFragment();
      aCredentialFragment.Init(aCredential);
      AndroidX.Fragment.App.FragmentTransaction aFragmentTransaction = aFragmentManager.BeginTransaction();
      aFragmentTransaction.Add(aCredentialFragment, TAG);
      // Allowing state loss lets the dialog be shown even after the activity has saved its state;
      // the transaction is then not kept across a state restore.
      aFragmentTransaction.CommitAllowingStateLoss();
    }


    //--Fields--
    
    //----Init
    public void Init(AuthCredential aCredential)
    {
      // The credential is held statically, so it is shared by every instance. A fragment the
      // system recreates without Init still finds it as long as the process lives, and a newly
      // shown fragment replaces it.
      g_aCredential = aCredential;
      SetStyle(AndroidX.Fragment.App.DialogFragment.StyleNoTitle, 0);
    }


    //--AuthCredentialFragment--
    //----OnCreate
    public override void OnCreate(Bundle aSavedInstanceState)
    {
      // The touch key implementation is installed here; OnResume later attaches it to this
      // fragment as parent.
      base.OnCreate(aSavedInstanceState);
      //--Install Implementations--
      TouchKeyAndroid.InstallTouchKeyImpl();
    }

    //----OnCreateView
    public override View OnCreateView(LayoutInflater aInflater, ViewGroup aViewGroup, Bundle aSavedInstanceState)
    {
      // A null credential means Init never ran in this process, for example after the fragment was
      // restored on its own. The dialog closes itself and builds no view, which leaves
      // m_aActionButton null for OnDestroyView to test.
      if (g_aCredential == null)
      {
        DismissAllowingStateLoss();
        return null;
      }
      // The layout supplies all controls, and the dialog title comes from the credential caption
      // because Init removed the system title.
      View aView = aInflater.Inflate(Resource.Layout.authcredentialfragment, aViewGroup, false);
      //--Init View--
      aView.FindViewById<TextView>(Android.Resource.Id.Title).Text = g_aCredential.Caption;
      //--Link Controls--
      m_aActionButton = aView.FindViewById<FloatingActionButton>(Resource.Id.authcredentialfragment_actionbutton);
      m_aUserNameLabelTextView = aView.FindViewById<TextView>(Resource.Id.authcredentialfragment_usernamelabel);
      m_aUserNameEditText = aView.FindViewById<EditText>(Resource.Id.authcredentialfragment_usernameedittext);
      m_aCredentialLabelTextView = aView.FindViewById<TextView>(Resource.Id.authcredentialfragment_credentiallabel);
      m_aCredentialEditText = aView.FindViewById<EditText>(Resource.Id.authcredentialfragment_credentialedittext);
      m_aCredentialAlphaButton = aView.FindViewById<ImageButton>(Resource.Id.authcredentialfragment_credentialalphabutton);
      m_aCredentialSaveCheckBox = aView.FindViewById<CheckBox>(Resource.Id.authcredentialfragment_savecheckbox);
      m_aCredentialDisclaimerTextView = aView.FindViewById<TextView>(Resource.Id.authcredentialfragment_credentialdisclaimer);
      m_aCredentialPromptLabel = aView.FindViewById<TextView>(Resource.Id.authcredentialfragment_credentialprompt);
      //--Chip Tan Init--
      FrameLayout aFrameLayout = aView.FindViewById<FrameLayout>(Resource.Id.authcredentialfragment_chiptan);
      // The beamer view is created in code and stretched to fill the chiptan frame from the
      // layout.
      m_aCredentialTanBeamer = new AuthTanBeamerView(aFrameLayout.Context);
      m_aCredentialTanBeamer.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
      aFrameLayout.AddView(m_aCredentialTanBeamer);
      //--Bluetooth Tan Init--
      m_aBluetoothImageView = aView.FindViewById<ImageView>(Resource.Id.authcredentialfragment_bluetoothstatusicon);
      m_aBluetoothStatusTextView = aView.FindViewById<TextView>(Resource.Id.authcredentialfragment_bluetoothstatustext);
      //--QRCode Init--
      m_aQRCodeImageView = aView.FindViewById<ImageView>(Resource.Id.authcredentialfragment_qrcode);
      //--Matrix Code Init--
      m_aCredentialTanImageView = aView.FindViewById<ImageView>(Resource.Id.authcredentialfragment_phototan);

      //--Init Controls--
      m_aCredentialPromptLabel.Text = g_aCredential.Prompt;
      //--User Name dependent inits--
      if (g_aCredential.UserNameLabel != null)
      {
        //--Init User Name--
        m_aUserNameLabelTextView.Text = g_aCredential.UserNameLabel;
        // A non-null UserNameLabel shows the user name row. The field is editable only with the
        // UserNameEdit flag, so a preset name can be shown read-only.
        m_aUserNameLabelTextView.Visibility = ViewStates.Visible;
        m_aUserNameEditText.Text = g_aCredential.UserNameValue;
        m_aUserNameEditText.Enabled = g_aCredential.Flags.HasFlag(AuthCredentialFlags.UserNameEdit);
        m_aUserNameEditText.Visibility = ViewStates.Visible;
      }
      else
      {
        m_aUserNameLabelTextView.Visibility = ViewStates.Gone;
        m_aUserNameEditText.Visibility = ViewStates.Gone;
      }
      //--Secret inits--
      if (g_aCredential.SecretLabel != null)
      {
        //--Init Credential--
        m_aCredentialLabelTextView.Text = g_aCredential.SecretLabel;
        m_aCredentialLabelTextView.Visibility = ViewStates.Visible;
      }
      else
      {
        m_aCredentialLabelTextView.Visibility = ViewStates.Gone;
      }
      // The SecretNA flag hides the secret field and its toggle button; the action button then
      // always offers OK, since nothing needs to be typed.
      if (g_aCredential.Flags.HasFlag(AuthCredentialFlags.SecretNA))
      {
        m_aCredentialEditText.Visibility = ViewStates.Gone;
        m_aCredentialAlphaButton.Visibility = ViewStates.Gone;
      }
      else
      {
        m_aCredentialEditText.Visibility = ViewStates.Visible;
        m_aCredentialEditText.Text = g_aCredential.SecretValue;
        m_aCredentialEditText.ImeOptions = ImeAction.Done;
        // A maximum of 0 or less installs no length filter. For example, a SecretMaxLength of 6
        // stops input after six characters.
        if (g_aCredential.SecretMaxLength > 0)
        {
          m_aCredentialEditText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(g_aCredential.SecretMaxLength) });
        }
        bool fCredentialPassword = g_aCredential.Flags.HasFlag(AuthCredentialFlags.Password);
        if (g_aCredential.Flags.HasFlag(AuthCredentialFlags.Numeric))
        {
          m_aCredentialEditText.InputType = fCredentialPassword ? InputTypes.ClassNumber : (InputTypes.ClassText | InputTypes.TextVariationVisiblePassword);
        }
        else
        {
          m_aCredentialEditText.InputType = fCredentialPassword ? (InputTypes.ClassNumber | InputTypes.NumberVariationPassword) : (InputTypes.ClassText | InputTypes.TextVariationPassword);
        }
        // The alpha toggle is offered only when the Password flag is set;
        // CredentialAlphaButton_Click switches the field to a text class and hides the button
        // again.
        m_aCredentialAlphaButton.Visibility = fCredentialPassword ? ViewStates.Visible : ViewStates.Gone;
      }
      //--Save options inits--
      if (g_aCredential.Flags.HasFlag(AuthCredentialFlags.SaveOption))
      {
        m_aCredentialSaveCheckBox.Visibility = ViewStates.Visible;
        m_aCredentialSaveCheckBox.Text = g_aCredential.SaveOption;
        m_aCredentialSaveCheckBox.Checked = false;
        // The disclaimer line is shown only when its text is non-empty, while the checkbox itself
        // always starts unchecked.
        m_aCredentialDisclaimerTextView.Visibility = string.IsNullOrEmpty(g_aCredential.SaveOptionDisclaimer) ? ViewStates.Gone : ViewStates.Visible;
        m_aCredentialDisclaimerTextView.Text = g_aCredential.SaveOptionDisclaimer;
      }
      else
      {
        m_aCredentialSaveCheckBox.Visibility = ViewStates.Gone;
        m_aCredentialDisclaimerTextView.Visibility = ViewStates.Gone;
      }
      //--Calculate TAN tab existance inits--
      m_aTabStripView = aView.FindViewById<TabLayout>(Resource.Id.authcredentialfragment_tabstrip);
      m_aTanPanelView = aView.FindViewById(Resource.Id.authcredentialfragment_tanpanel);
      // The handler is attached before any tabs are built, so a selection made while building tabs
      // or in _SelectTanTab updates the panels.
      m_aTabStripView.TabSelected += TabStripView_TabSelected;
      m_aChipTanView = aView.FindViewById(Resource.Id.authcredentialfragment_chiptan);
      m_aBluetoothView = aView.FindViewById(Resource.Id.authcredentialfragment_bluetooth);
      // Every TAN panel starts hidden; later steps show only those the challenge supports.
      m_aTabStripView.Visibility = ViewStates.Gone;
      m_aTanPanelView.Visibility = ViewStates.Gone;
      m_aChipTanView.Visibility = ViewStates.Gone;
      m_aBluetoothView.Visibility = ViewStates.Gone;
      m_aQRCodeImageView.Visibility = ViewStates.Gone;
      //--Calculate inits--
      AuthCredentialFragment.TanTab nProposedTanTab = TanTab.None;
      AuthCredentialFragment.TanTab nAvailableTanTabs = TanTab.None;
      //--Visible TAN tabs--
      //----Chip TAN--
      if (g_aCredential.ChallengeHHDUC != null)
      {
        // A chip challenge always offers the beamer and the QR code. The Bluetooth tab is added
        // only when a supported device host exists.
        nProposedTanTab = TanTab.ChipTAN;
        nAvailableTanTabs |= TanTab.ChipTAN;
        //--Ready challenge beamer--
        AuthChallengeHHDUC aChallengeHHDUC = AuthChallengeHHDUC.FromString(g_aCredential.ChallengeHHDUC, g_aCredential.VersionHHDUC);
        m_aCredentialTanBeamer.ChallengeHHDUC = aChallengeHHDUC;
        m_aCredentialTanBeamer.Start();
        //--Bluetooth Tan--
        AuthHHD aAuthHHD = AuthHHD.ProduceAuthHHD();
        if (aAuthHHD != null && aAuthHHD.Supported)
        {
          nAvailableTanTabs |= TanTab.Bluetooth;
          // The transmission block is built now but sent only when the Bluetooth tab is first
          // selected, and the state callback is called once so the icon and text start correct.
          m_vbBluetoothHHDUC = aChallengeHHDUC.CreateTransmissionBlock();
          aAuthHHD.Callback = this;
          BluetoothStateChanged(aAuthHHD.State, aAuthHHD.StateText);
        }
        //--Ready QR code (BQR Version)--
        string sQRCode = aChallengeHHDUC.CreateBQR();
        Bitmap aQRCode = _CreateQRCode(sQRCode);
        m_aQRCodeImageView.SetImageBitmap(aQRCode);
        nAvailableTanTabs |= TanTab.QRCode;
      }
      else
      {
        // Without a chip challenge the beamer is stopped and its challenge cleared, so it animates
        // nothing.
        m_aCredentialTanBeamer.Stop();
        m_aCredentialTanBeamer.ChallengeHHDUC = null;
      }
      //----Matrix Code Image--
      if (g_aCredential.ChallengeMatrixCode != null)
      {
        m_aCredentialTanBitmap = BitmapFactory.DecodeByteArray(g_aCredential.ChallengeMatrixCode, 0, g_aCredential.ChallengeMatrixCode.Length);
        m_aCredentialTanImageView.SetImageBitmap(m_aCredentialTanBitmap);
        m_aCredentialTanImageView.Visibility = ViewStates.Visible;
        // Image height is capped at 320 before ScaleDP is applied. A 500-pixel-high image uses
        // 320; a 200-pixel-high image uses 200.
        m_aCredentialTanImageView.LayoutParameters.Height = m_aCredentialTanImageView.Context.ScaleDP((double)Math.Min(m_aCredentialTanBitmap.Height, 320));
        // Each matrix image shown is also written to the wearable data layer. The else branch and
        // OnDestroyView delete it again.
        _SendImageToCompanion(g_aCredential.ChallengeMatrixCode);
        //--ActiveTan--
        AuthMethod aAuthMethod = g_aCredential.Method;
        // The external handoff happens only for a method of type PHOTO_OTP whose name contains the
        // matched text; other photo methods only show the image.
        if ((aAuthMethod != null) && (aAuthMethod.AuthType == @"PHOTO_OTP") && (aAuthMethod.Name != null) && aAuthMethod.Name.Contains("activeTAN"))
        {
          _SendToActiveTan();
        }
      }
      else
      {
        m_aCredentialTanBitmap = null;
        m_aCredentialTanImageView.SetImageDrawable(null);
        m_aCredentialTanImageView.Visibility = ViewStates.Gone;
        _RemoveImageFromCompanion();
      }
      //--Set TAN tabs--
      _VisibleTanTab(nAvailableTanTabs);
      AuthCredentialFragment.TanTab nDefaultTanTab = nProposedTanTab;
      if (g_aCredential.ChallengeHHDUC != null)
      {
        // The last tab used is saved per app setting, not per credential. Example: saved Bluetooth
        // (2) with available ChipTAN|Bluetooth|QRCode (7) gives 2 & 7 = 2, so Bluetooth is chosen.
        // If Bluetooth is unsupported (available 5), 2 & 5 = 0 and the default ChipTAN stays.
        AuthCredentialFragment.TanTab nLastTanTab = (AuthCredentialFragment.TanTab)App.Singleton.Settings.GetIntValue(@"OnlineDocketCredentialFragment_LastChipTab", (int)AuthCredentialFragment.TanTab.None);
        if ((nLastTanTab & nAvailableTanTabs) != 0)
        {
          nDefaultTanTab = nLastTanTab;
        }
      }
      _SelectTanTab(nDefaultTanTab);
      // The action button state must match the secret field before any text change occurs, since
      // AfterTextChanged is attached only further down.
      _UpdateCredentialActionButton();

      //--Focus First Edit Box - Keyboard Popup--
      if ((g_aCredential.ChallengeHHDUC == null) && (g_aCredential.ChallengeMatrixCode == null))
      {
        // The keyboard opens only for plain credential dialogs. Focus goes to the user name when
        // it is visible, editable and still empty, and to the secret field otherwise.
        if ((m_aUserNameEditText.Visibility == ViewStates.Visible) && m_aUserNameEditText.Enabled && (m_aUserNameEditText.Length() == 0))
        {
          m_aUserNameEditText.RequestFocus();
        }
        else
        {
          m_aCredentialEditText.RequestFocus();
        }
        Dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
      }

      //--Attach events--
      m_aCredentialAlphaButton.Click += CredentialAlphaButton_Click;
      // Events are attached only after the fields are filled, so setting the initial secret text
      // does not go through the handlers.
      m_aCredentialEditText.AfterTextChanged += CredentialEditText_AfterTextChanged;
      m_aCredentialEditText.EditorAction += CredentialEditText_EditorAction;
      m_aActionButton.Click += ActionButton_Click;

      //--Return View--
      return aView;
    }

    //----OnStart
    public override void OnStart()
    {
      // Dialogs that show a challenge fill the whole window to leave room for the beamer or image,
      // while plain credential dialogs keep the default size.
      if ((g_aCredential.ChallengeHHDUC != null) || (g_aCredential.ChallengeMatrixCode != null))
      {
        Dialog.Window?.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
      }
      // Touching outside does not cancel; back still cancels, and that reaches OnCancel.
      Dialog.SetCanceledOnTouchOutside(false);
      base.OnStart();
    }

    //----OnResume
    public override void OnResume()
    {
      // The fragment is set as parent of the touch key implementation on each resume, after
      // base.OnResume has run.
      base.OnResume();
      //--Install Fragment-based TouchKeyApi.impl--
      TouchKeyAndroid.SetTouchKeyImplParent(this);
    }

    //----OnCancel
    public override void OnCancel(IDialogInterface aDialog)
    {
      // A cancel from the dialog (for example, back) is reported as a failed credential before the
      // base class handles it.
      _FinishCancel();
      base.OnCancel(aDialog);
    }

    //----OnDestroyView
    public override void OnDestroyView()
    {
      if (Dialog != null)
      {
        Dialog.SetDismissMessage(null);
      }
      // A null action button means OnCreateView returned early, so no controls, events or device
      // callbacks exist to release.
      if (m_aActionButton == null)
      {
        base.OnDestroyView();
        return;
      }
      //--Remember the authentication method being used--
      if (g_aCredential.ChallengeHHDUC != null)
      {
        // The selected tab is saved before the tab strip is unhooked; OnCreateView reads this
        // value back to choose the next default tab.
        AuthCredentialFragment.TanTab nSelectedTanTab = _GetSelectedTanTab();
        App.Singleton.Settings.SetIntValue(@"OnlineDocketCredentialFragment_LastChipTab", (int)nSelectedTanTab);
      }
      //--Free Resources--
      m_aTabStripView.TabSelected -= TabStripView_TabSelected;
      m_aBluetoothImageView.Visibility = ViewStates.Gone;
      m_aBluetoothImageView = null;
      // The beamer is stopped and detached so its animation ends with the view.
      m_aCredentialTanBeamer.Stop();
      m_aCredentialTanBeamer.ChallengeHHDUC = null;
      m_aCredentialTanBeamer = null;
      m_aCredentialTanImageView.SetImageDrawable(null);
      m_aCredentialTanImageView = null;
      m_aCredentialTanBitmap = null;
      // Clearing the image view is followed by deleting the wearable copy of the matrix image.
      _RemoveImageFromCompanion();
      m_aCredentialAlphaButton.Click -= CredentialAlphaButton_Click;
      m_aCredentialAlphaButton = null;
      m_aCredentialEditText.AfterTextChanged -= CredentialEditText_AfterTextChanged;
      m_aCredentialEditText.EditorAction -= CredentialEditText_EditorAction;
      m_aCredentialEditText = null;
      m_aActionButton.Click -= ActionButton_Click;
      m_aActionButton = null;
      m_aCredentialSaveCheckBox = null;
      m_aCredentialDisclaimerTextView = null;
      m_aCredentialPromptLabel = null;
      // Any running device transfer is aborted and the callback cleared, so later device events no
      // longer reach this fragment.
      if (AuthHHD.TheHHD != null)
      {
        AuthHHD.TheHHD.AbortHHDUC();
        AuthHHD.TheHHD.Callback = null;
      }
      base.OnDestroyView();
    }

    //----OnActivityResult
    [System.Obsolete]
    public override void OnActivityResult(int nRequestCode, int nResultCode, Intent aIntent)
    {
      // Only the request started by _SendToActiveTan is handled here; every other code goes to the
      // base class.
      if (nRequestCode == REQUESTCODE_ACTIVETAN)
      {
        if (nResultCode == (int)Android.App.Result.Ok)
        {
          // Reading the result file also deletes it, so a second result for the same request finds
          // no path and returns null.
          AuthActiveTan aActiveTan = _ReadFromActiveTan();
          if (aActiveTan != null)
          {
            // A positive Atc value is written into the user name field as text; zero or less
            // leaves the field unchanged.
            if ((m_aUserNameEditText != null) && (aActiveTan.Atc > 0))
            {
              m_aUserNameEditText.Text = aActiveTan.Atc.ToString();
            }
            m_aCredentialEditText.Text = aActiveTan.Tan;
            // Only a result with status released finishes the dialog automatically. Any other
            // status just fills the field and leaves confirmation to the user.
            if (aActiveTan.Status == "released")
            {
              //--Authenticate--
              _FinishOK(false);
            }
          }
        }
      }
      else
      {
        base.OnActivityResult(nRequestCode, nResultCode, aIntent);
      }
    }


    //--IAuthHHD--
    //----BluetoothStateChanged
    public void BluetoothStateChanged(HHDHostState nState, string sStateText)
    {
      // The views may already be gone when the device reports a change, so each update checks its
      // view first.
      if (m_aBluetoothStatusTextView != null)
      {
        m_aBluetoothStatusTextView.Text = sStateText;
      }
      if (m_aBluetoothImageView != null)
      {
        Android.Content.Context aContext = m_aBluetoothImageView.Context;
        Drawable aDrawable = null;
        // A state not listed here leaves the drawable null, which clears the icon.
        switch (nState)
        {
          case HHDHostState.BluetoothOff:
          case HHDHostState.BluetoothAbsent:
            aDrawable = aContext.CreateIconDrawable(Resource.Drawable.ic_bluetooth_off);
            break;
          case HHDHostState.Scanning:
          {
            // Scanning loops forever between two icons: the scan icon for 750 ms, then the plain
            // icon for 500 ms, one full cycle every 1250 ms.
            AnimationDrawable aAnimationDrawable = new AnimationDrawable()
            {
              OneShot = false
            };
            aAnimationDrawable.AddFrame(aContext.CreateIconDrawable(Resource.Drawable.ic_bluetooth_scan), 750);
            aAnimationDrawable.AddFrame(aContext.CreateIconDrawable(Resource.Drawable.ic_bluetooth), 500);
            aAnimationDrawable.Start();
            aDrawable = aAnimationDrawable;
          }
          break;
          case HHDHostState.Idle:
            aDrawable = aContext.CreateIconDrawable(Resource.Drawable.ic_bluetooth);
            break;
          case HHDHostState.IsTransmitting:
            aDrawable = aContext.CreateIconDrawable(Resource.Drawable.ic_bluetooth_connected);
            break;
        }
        m_aBluetoothImageView.SetImageDrawable(aDrawable);
      }
    }

    //----ReceiveTAN
    public void ReceiveTAN(string sTan)
    {
      // A TAN from the device only fills the secret field. ReceiveFinalize decides whether the
      // dialog completes.
      if (m_aCredentialEditText != null)
      {
        m_aCredentialEditText.Text = sTan;
      }
    }

    //----ReceiveFinalize
    public void ReceiveFinalize()
    {
      // The dialog completes only when a non-empty TAN is in the field, and it then reports
      // fFromHHD as true.
      if (_AcceptableCredential())
      {
        _FinishOK(true);
      }
    }

    //----ReceiveError
    public void ReceiveError(string sErrorText)
    {
      // Device errors are shown as a long toast and leave the dialog open.
      Toast.MakeText(Context, sErrorText, ToastLength.Long).Show();
    }


    //--Methods--
    //----_VisibleTanTab
    private void _VisibleTanTab(AuthCredentialFragment.TanTab nTanTab)
    {
      // The strip is cleared and rebuilt, adding tabs in a fixed order: chip, Bluetooth, QR. Each
      // tab's Tag holds its TanTab value as a Java Integer, which _GetSelectedTanTab and
      // _SelectTanTab read back.
      m_aTabStripView.Visibility = (nTanTab == AuthCredentialFragment.TanTab.None) ? ViewStates.Gone : ViewStates.Visible;
      m_aTabStripView.RemoveAllTabs();
      //--Add ChipTAN sheet and build conditions of when to show which kind of ChipTAN view--
      if ((nTanTab & AuthCredentialFragment.TanTab.ChipTAN) != 0)
      {
        TabLayout.Tab aTab = m_aTabStripView.NewTab();
        aTab.SetTag(new Java.Lang.Integer((int)AuthCredentialFragment.TanTab.ChipTAN));
        aTab.SetText(Resource.String.authcredentialfragment_chiptantab);
        m_aTabStripView.AddTab(aTab);
      }
      if ((nTanTab & AuthCredentialFragment.TanTab.Bluetooth) != 0)
      {
        TabLayout.Tab aTab = m_aTabStripView.NewTab();
        aTab.SetTag(new Java.Lang.Integer((int)AuthCredentialFragment.TanTab.Bluetooth));
        aTab.SetText(Resource.String.authcredentialfragment_bluetoothtab);
        m_aTabStripView.AddTab(aTab);
      }
      if ((nTanTab & AuthCredentialFragment.TanTab.QRCode) != 0)
      {
        TabLayout.Tab aTab = m_aTabStripView.NewTab();
        aTab.SetTag(new Java.Lang.Integer((int)AuthCredentialFragment.TanTab.QRCode));
        aTab.SetText(Resource.String.authcredentialfragment_qrcodetab);
        m_aTabStripView.AddTab(aTab);
      }
      //--Tan Panel--
      m_aTanPanelView.Visibility = (nTanTab == AuthCredentialFragment.TanTab.None) ? ViewStates.Gone : ViewStates.Visible;
    }

    //----TabStripView_TabSelected
    private void TabStripView_TabSelected(object sender, TabLayout.TabSelectedEventArgs e)
    {
      // The selected tab decides which of the three panels is visible; an unknown or missing
      // selection hides all of them.
      switch (_GetSelectedTanTab())
      {
        case AuthCredentialFragment.TanTab.ChipTAN:
          m_aChipTanView.Visibility = ViewStates.Visible;
          m_aBluetoothView.Visibility = ViewStates.Gone;
          m_aQRCodeImageView.Visibility = ViewStates.Gone;
          break;
        case AuthCredentialFragment.TanTab.Bluetooth:
          // The block is sent at most once: after the first transmission it is set to null, so
          // selecting the tab again only shows the panel.
          if ((AuthHHD.TheHHD != null) && (m_vbBluetoothHHDUC != null))
          {
            AuthHHD.TheHHD.TransmitHHDUC(Activity, m_vbBluetoothHHDUC);
            //--Transfer Is Destructive--
            m_vbBluetoothHHDUC = null;
          }
          m_aChipTanView.Visibility = ViewStates.Gone;
          m_aBluetoothView.Visibility = ViewStates.Visible;
          m_aQRCodeImageView.Visibility = ViewStates.Gone;
          break;
        case AuthCredentialFragment.TanTab.QRCode:
          m_aChipTanView.Visibility = ViewStates.Gone;
          m_aBluetoothView.Visibility = ViewStates.Gone;
          m_aQRCodeImageView.Visibility = ViewStates.Visible;
          break;
        default:
          m_aChipTanView.Visibility = ViewStates.Gone;
          m_aBluetoothView.Visibility = ViewStates.Gone;
          m_aQRCodeImageView.Visibility = ViewStates.Gone;
          break;
      }
    }

    //----_GetSelectedTanTab
    private AuthCredentialFragment.TanTab _GetSelectedTanTab()
    {
      AuthCredentialFragment.TanTab nTanTab = AuthCredentialFragment.TanTab.None;
      // SelectedTabPosition is -1 when no tab is selected, and the range check then yields None.
      int nTabPosition = m_aTabStripView.SelectedTabPosition;
      if (nTabPosition >= 0 && nTabPosition < m_aTabStripView.TabCount)
      {
        nTanTab = (AuthCredentialFragment.TanTab)(m_aTabStripView.GetTabAt(nTabPosition).Tag as Java.Lang.Integer).IntValue();
      }
      return nTanTab;
    }

    //----_SelectTanTab
    private void _SelectTanTab(AuthCredentialFragment.TanTab nSelectTanTab)
    {
      // A value with no matching tab, such as None, selects nothing and leaves the current
      // selection in place.
      for (int a = 0; a < m_aTabStripView.TabCount; a++)
      {
        TabLayout.Tab tab = m_aTabStripView.GetTabAt(a);
        AuthCredentialFragment.TanTab nTabTag = (AuthCredentialFragment.TanTab)((tab.Tag) as Java.Lang.Integer).IntValue();
        if (nTabTag == nSelectTanTab)
        {
          tab.Select();
          break;
        }
      }
    }

    //----_ReadCredential
    private void _ReadCredential()
    {
      // Only the parts the dialog let the user change are copied back. A read-only user name, a
      // hidden secret or a missing save option keep their values in the credential.
      if (g_aCredential.Flags.HasFlag(AuthCredentialFlags.UserNameEdit))
      {
        g_aCredential.UserNameValue = m_aUserNameEditText.Text;
      }
      if (!g_aCredential.Flags.HasFlag(AuthCredentialFlags.SecretNA))
      {
        g_aCredential.SecretValue = m_aCredentialEditText.Text;
      }
      if ((g_aCredential.Flags & AuthCredentialFlags.SaveOption) != 0)
      {
        g_aCredential.SaveSecretValue = m_aCredentialSaveCheckBox.Checked;
      }
    }

    //----_AcceptableCredential
    private bool _AcceptableCredential()
    {
      // A credential is acceptable when the secret field still exists and holds at least one
      // character.
      return (m_aCredentialEditText != null) && (m_aCredentialEditText.Length() > 0);
    }

    //----_UpdateCredentialActionButton
    private void _UpdateCredentialActionButton()
    {
      // With no secret requested the button always confirms. Otherwise an empty field turns it
      // into a cancel button, and any text turns it back into OK.
      if (g_aCredential.Flags.HasFlag(AuthCredentialFlags.SecretNA))
      {
        //--Show Ok Button--
        m_aActionButton.ContentDescription = GetString(Android.Resource.String.Ok);
        m_aActionButton.SetImageResource(Resource.Drawable.ic_fab_ok);
        m_aActionButton.Enabled = true;
      }
      else
      {
        if (m_aCredentialEditText.Length() == 0)
        {
          //--Show Cancel Button--
          m_aActionButton.ContentDescription = GetString(Android.Resource.String.Cancel);
          m_aActionButton.SetImageResource(Resource.Drawable.ic_fab_cancel);
          m_aActionButton.Enabled = true;
        }
        else
        {
          //--Show Ok Button--
          m_aActionButton.ContentDescription = GetString(Android.Resource.String.Ok);
          m_aActionButton.SetImageResource(Resource.Drawable.ic_fab_ok);
          m_aActionButton.Enabled = true;
        }
      }
    }

    //----CredentialAlphaButton_Click
    private void CredentialAlphaButton_Click(object sender, EventArgs e)
    {
      // The toggle switches the field to a text class, so letters can be typed; the button hides
      // itself because no way back is offered.
      m_aCredentialEditText.InputType = g_aCredential.Flags.HasFlag(AuthCredentialFlags.Numeric) ? (InputTypes.ClassText | InputTypes.TextVariationVisiblePassword) : (InputTypes.ClassText | InputTypes.TextVariationPassword);
      m_aCredentialAlphaButton.Visibility = ViewStates.Gone;
    }

    //----CredentialEditText_AfterTextChanged
    private void CredentialEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
    {
      _UpdateCredentialActionButton();
    }

    //----CredentialEditText_EditorAction
    private void CredentialEditText_EditorAction(object aSender, TextView.EditorActionEventArgs e)
    {
      // The delegate runs for the Done action and marks the event handled only when it finishes
      // the dialog, so an empty field leaves the action unhandled.
      Bot.EditorAction(aSender, e, ImeAction.Done, delegate ()
      {
        if (_AcceptableCredential())
        {
          _FinishOK(false);
          e.Handled = true;
        }
        else
        {
          e.Handled = false;
        }
      });
    }

    //----ActionButton_Click
    private void ActionButton_Click(object aSender, EventArgs e)
    {
      // The click follows the icon set by _UpdateCredentialActionButton: OK when no secret is
      // needed, cancel when the field is empty, OK otherwise.
      if (g_aCredential.Flags.HasFlag(AuthCredentialFlags.SecretNA))
      {
        //--Nothing was requested--
        _FinishOK(false);
      }
      else
      {
        if (m_aCredentialEditText.Length() == 0)
        {
          _FinishCancel();
        }
        else
        {
          if (_AcceptableCredential())
          {
            _FinishOK(false);
          }
        }
      }
    }

    //----_FinishOK
    private void _FinishOK(bool fFromHHD)
    {
      // Field values are copied into the credential before the callback runs, so the receiver sees
      // the entered data.
      _ReadCredential();
      _GetCredentialFinished(true, fFromHHD);
      DismissAllowingStateLoss();
    }

    //----_FinishCancel
    private void _FinishCancel()
    {
      // Cancel skips _ReadCredential, so the credential keeps the values it was shown with.
      _GetCredentialFinished(false, false);
      DismissAllowingStateLoss();
    }

    //----_GetCredentialFinished
    private void _GetCredentialFinished(bool fSuccess, bool fFromHHD)
    {
      //--Pull the callback--
      IAuthCallback aAuthCallback = (ViewModelProviders.Of(Activity)?.Get(Java.Lang.Class.FromType(typeof(AuthCallbackViewModel))) as AuthCallbackViewModel)?.Callback;
      if (aAuthCallback != null)
      {
        aAuthCallback.GetCredentialFinished(fSuccess, fFromHHD);
      }
      //--Alternative Pull of callback--
      aAuthCallback = Activity as IAuthCallback;
      if (aAuthCallback != null)
      {
        aAuthCallback.GetCredentialFinished(fSuccess, fFromHHD);
      }
    }

    //----_CreateQRCode
    private Bitmap _CreateQRCode(string sQR)
    {
      // The QR bitmap is 224 by 224 pixels with a margin of 4 around the code.
      ZXing.Common.EncodingOptions aEncodingOptions = new ZXing.Common.EncodingOptions()
      {
        Width = 224,
        Height = 224,
        Margin = 4
      };
      ZXing.Android.BarcodeWriter aBarcodeWriter = new ZXing.Android.BarcodeWriter()
      {
        Format = ZXing.BarcodeFormat.QR_CODE,
        Options = aEncodingOptions
      };
      Bitmap aBitmap = aBarcodeWriter.Write(sQR);
      return aBitmap;
    }

    //----_SendImageToCompanion
    private void _SendImageToCompanion(byte[] vbChallengeMatrixCode)
    {
      try
      {
        // Wearable errors are logged and swallowed, so a missing wearable API never stops the
        // dialog.
        Android.Gms.Wearable.DataClient aDataClient = Android.Gms.Wearable.WearableClass.GetDataClient(Activity);
        if (aDataClient != null)
        {
          Android.Gms.Wearable.Asset aImageAsset = Android.Gms.Wearable.Asset.CreateFromBytes(vbChallengeMatrixCode);
          Android.Gms.Wearable.PutDataRequest aDataMapRequest = Android.Gms.Wearable.PutDataRequest.Create("/photoTAN");
          // The item's URI is kept so _RemoveImageFromCompanion can delete exactly this item
          // later.
          m_aWearableUri = aDataMapRequest.Uri;
          aDataMapRequest.PutAsset("photoTAN", aImageAsset);
          // The image is stored as an asset under the photoTAN key at path /photoTAN, and the
          // request is marked urgent.
          aDataMapRequest.SetUrgent();
          aDataClient.PutDataItem(aDataMapRequest);
        }
      }
      catch (Exception e)
      {
        App.Singleton.Logging.Exception(e, @"_SendImageToCompanion");
      }
    }

    //----_RemoveImageFromCompanion
    private void _RemoveImageFromCompanion()
    {
      if (m_aWearableUri != null)
      {
        try
        {
          Android.Gms.Wearable.DataClient aDataClient = Android.Gms.Wearable.WearableClass.GetDataClient(Activity);
          if (aDataClient != null)
          {
            // The URI is cleared only after a delete call without exception; after an exception it
            // stays set, so a later call tries again.
            aDataClient.DeleteDataItems(m_aWearableUri);
          }
          m_aWearableUri = null;
        }
        catch (Exception e)
        {
          App.Singleton.Logging.Exception(e, @"_RemoveImageFromCompanion");
        }
      }
    }

    //----_SendToActiveTan
    private bool _SendToActiveTan()
    {
      try
      {
        string sPackageName = Context.ApplicationContext.PackageName;
        // The credential is written to a temp file that can be shared through a content URI. The
        // file path is kept in m_sActiveTanFilePath, which _ReadFromActiveTan reads when the
        // result arrives.
        Android.Net.Uri aUri = Bot.PrepareProvideFile(Context, @"temp", @"activetan.json", out m_sActiveTanFilePath);
        AuthActiveTan.WriteActiveTan(g_aCredential, m_sActiveTanFilePath);
        Intent aIntent = new Intent(@"de.efdis.activeTAN.PUSH");
        aIntent.SetDataAndType(aUri, @"application/json");
        // Read and write grants let the receiving app read the request and write its answer into
        // the same file.
        aIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
        aIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);
        Android.Content.PM.PackageManager aPackageManager = Context.PackageManager;
        ComponentName aComponentName = aIntent.ResolveActivity(aPackageManager);
        if (aComponentName != null)
        {
          // The intent is started only when the resolved app is signed with the same key as this
          // app; a mismatch is logged and the method returns false.
          if (aPackageManager.CheckSignatures(sPackageName, aComponentName.PackageName) == Android.Content.PM.SignatureResult.Match)
          {
            StartActivityForResult(aIntent, REQUESTCODE_ACTIVETAN);
            return true;
          }
          App.Singleton.Logging.Message(@"Signature of " + aComponentName.PackageName + @" does not match!");
        }
      }
      catch (Exception e)
      {
        App.Singleton.Logging.Exception(e, @"_SendToActiveTan()");
      }
      return false;
    }

    //----_ReadFromActiveTan
    private AuthActiveTan _ReadFromActiveTan()
    {
      AuthActiveTan aActiveTan = null;
      try
      {
        // An empty path means no request is pending, and the method returns null without touching
        // the file system.
        if (!string.IsNullOrEmpty(m_sActiveTanFilePath))
        {
          aActiveTan = AuthActiveTan.ReadActiveTan(m_sActiveTanFilePath);
          // The file is deleted and the path cleared right after reading, so each result is used
          // once.
          System.IO.File.Delete(m_sActiveTanFilePath);
          m_sActiveTanFilePath = null;
        }
      }
      catch (Exception e)
      {
        App.Singleton.Logging.Exception(e, @"_ReadFromActiveTan()");
        try
        {
          // When reading fails, the file's length is logged as a diagnostic, and any error in this
          // second read is ignored.
          string sJSON = System.IO.File.ReadAllText(m_sActiveTanFilePath);
          App.Singleton.Logging.Message(@"activetan.json length: " + sJSON.Length);
        }
        catch
        {
        }
      }
      return aActiveTan;
    }


    //--Types--

    //----TanTab
    [System.Flags]
    private enum TanTab
    {
      None = 0,
      /// <summary>
      /// Each value is a separate bit, so several tabs can be combined into one mask and tested
      /// with &amp;. The numbers are stored as tab tags and in the settings value for the last used
      /// tab.
      /// </summary>
      ChipTAN = 0x0001,
      Bluetooth = 0x0002,
      QRCode = 0x0004
    }

  }
}
