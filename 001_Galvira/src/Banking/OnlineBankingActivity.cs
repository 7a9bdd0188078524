/*
 * Shows the live log of an online banking script and acts as that script's docket, so the script
 * reports back to the screen through the IOnlineDocket members. OnCreate starts the script, which
 * runs on its own thread and calls back to append log lines, request a credential or a selection,
 * and finish. Those calls are posted to the UI thread with RunOnUiThread. Credential and selection
 * requests block the script thread on an AutoResetEvent until OK, Cancel, an editor action, a list
 * tap or a Bluetooth TAN device releases it. _SwitchToState swaps the content view between the
 * docket, credential and selection layouts and rewires the bottom buttons. Each appended line also
 * goes into a text trace, which is saved when the script finishes; the highest icon seen picks the
 * closing sound and decides whether the docket may close itself.
 */
using System;
using System.Threading;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using Galvira.AppBase;
using Galvira.Util;
using Galvira.BotUtil;
using Galvira.Printing;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.BluetoothHHD;
//
namespace Galvira.Banking
{
    //
    [Activity(Theme="@style/onlinebankingactivity",WindowSoftInputMode=SoftInput.StateAlwaysVisible,ConfigurationChanges=ConfigChanges.KeyboardHidden|ConfigChanges.Orientation|ConfigChanges.ScreenSize)]
    public class OnlineBankingActivity : Activity, IOnlineDocket
    {
        /// <summary>
        /// Used both as a bit mask and as a single choice. _InitCredential combines ChipTAN (1) and
        /// Bluetooth (2) with |= into a mask that tells _VisibleTanTab which tabs to show, while
        /// _SelectTanTab takes one value. None is 0, so an &amp; test against None means that tab
        /// is absent.
        /// </summary>
        private enum TanTab
        {
            None = 0,
            ChipTAN = 1,
            Bluetooth = 2
        }
        //
        private Bitmap m_aSuccessIcon = null;
        /// <summary>
        /// Icon bitmaps start as null and are decoded on first request in GetDocketIconBitmap, then
        /// reused for later list items.
        /// </summary>
        private Bitmap m_aInfoIcon = null;
        private Bitmap m_aErrorIcon = null;
        private Bitmap m_aFatalIcon = null;
        //
        private ImageButton m_aCredentialAlphaButton = null;
        /// <summary>
        /// _InitCredential looks up these credential widgets each time the credential layout is
        /// shown. When that state is left, _KillCredential detaches their handlers and sets most of
        /// them back to null.
        /// </summary>
        private EditText m_aCredentialEditText = null;
        private Button m_aCredentialActionButton = null;
        private CheckBox m_aCredentialSaveCheckBox = null;
        private TextView m_aCredentialPromptLabel = null;
        private View m_aTabStripView = null;
        private TextView m_aChipTanTab = null;
        private TextView m_aBluetoothTab = null;
        private View m_aTanPanelView = null;
        private View m_aChipTanView = null;
        private TanBeamerView m_aCredentialTanBeamer = null;
        private View m_aBluetoothView = null;
        private ImageView m_aBluetoothImageView = null;
        private TextView m_aBluetoothStatusTextView = null;
        private ImageView m_aCredentialTanImageView = null;
        /// <summary>
        /// The tab last selected in the credential dialog. _KillCredential reads it to store
        /// whether Bluetooth is preferred next time.
        /// </summary>
        private TanTab m_nSelectedTanTab = TanTab.None;
        /// <summary>
        /// Created by _CreateHHD the first time a chipTAN challenge arrives on API level 18 or
        /// higher. It is kept across credential dialogs and disposed in _Finish.
        /// </summary>
        private HHD m_aHHD = null;
        //
        private Button m_aOKButton = null;
        private Button m_aCancelButton = null;
        //
        private OnlineScript m_aScript = null;
        /// <summary>
        /// Written on the UI thread by _SwitchToState and on the script thread by Abort. Both
        /// threads read it.
        /// </summary>
        private OnlineDocketState m_nState;
        /// <summary>
        /// Set by _Cancel when the user cancels, or by Abort. The script reads it through
        /// CancelFlag. When the user closes with OK, a set flag turns the activity result into
        /// Canceled.
        /// </summary>
        private bool m_fCancelFlag = false;
        private string m_sAction = null;
        /// <summary>
        /// Collects both the script's raw trace text and one line per appended log entry. _Finish
        /// saves it as one trace.
        /// </summary>
        private StringBuilder m_sTrace;
        /// <summary>
        /// A running maximum of the icons appended so far, compared by enum order. _Finish uses it
        /// to pick the sound and decide on auto-close, and OnDestroy reports it through Finished.
        /// </summary>
        private OnlineDocketIcon m_nWorstIcon;
        /// <summary>
        /// Non-null only while a GetCredential call is pending. The script thread stores it before
        /// the credential layout is built and clears it after the wait ends.
        /// </summary>
        private OnlineCredential m_aCredential = null;
        private Bitmap m_aCredentialTanBitmap = null;
        /// <summary>
        /// Set only while SelectObject waits. _InitSelection fills the selection view from them,
        /// and the list tap writes m_aSelection.
        /// </summary>
        private string m_sSelectionHeading = null;
        private string m_sSelectionPrompt = null;
        private object[] m_vSelectionObjects = null;
        private object m_aSelection = null;
        private OnlineDocketListAdapter m_aDocketListAdapter;
        /// <summary>
        /// The script thread waits on this event and the UI handlers set it. m_fDialogOK carries
        /// the answer: true for OK or a list tap, false for cancel.
        /// </summary>
        private AutoResetEvent m_aDialogSignal;
        private bool m_fDialogOK = false;
        //
        protected override void OnResume()
        {
            //
            base.OnResume();
            //
            MsgBox.SetContext(this);
        }
        //
        protected override void OnCreate(Bundle aBundle)
        {
            //
            base.OnCreate(aBundle);
            //
            m_nState = OnlineDocketState.Null;
            m_fCancelFlag = false;
            m_sAction = null;
            // The trace builder starts with room for 10000 characters and grows as the script adds
            // to it.
            m_sTrace = new StringBuilder(10000);
            m_nWorstIcon = OnlineDocketIcon.None;
            m_aCredential = null;
            // Created once per activity. _InitDocket binds it again each time the docket layout is
            // inflated, so log entries survive credential and selection dialogs.
            m_aDocketListAdapter = new OnlineDocketListAdapter(this);
            // The event starts unsignalled, so the first WaitOne blocks until a UI handler sets
            // it.
            m_aDialogSignal = new AutoResetEvent(false);
            m_fDialogOK = false;
            //
            // Get parameter arguments...
            //
            m_sAction = Intent.GetStringExtra("Action");
            // Entering Running before the script starts inflates the docket layout and binds the
            // list. It also wires OK and Cancel, with OK disabled until the script finishes; the
            // action text is then logged as the first entry.
            _SwitchToState(OnlineDocketState.Running);
            _Append(OnlineDocketIcon.None, m_sAction);
            //
            m_aScript = OnlineBanking.CreateScript(Intent, Main.Model);
            m_aScript.RunScript(this);
            //
        }
        //
        protected override void OnDestroy()
        {
            //
            m_aScript.AbortScript();
            //
            base.OnDestroy();
            //
            OnFinished(new OnlineDocketFinishedEventArgs(m_nWorstIcon, m_fCancelFlag));
        }
        //
        public override void OnBackPressed()
        {
            //
            switch (m_nState)
            {
                default:
                    break;
                //
                case OnlineDocketState.Running:
                    // While the script runs, Back acts as Cancel only once. After the cancel flag
                    // is set, further presses do nothing.
                    if (!m_fCancelFlag)
                    {
                        CancelButton_Click(this, EventArgs.Empty);
                    }
                    break;
                //
                case OnlineDocketState.Finished:
                    // After the script has finished, Back behaves like OK, which closes the
                    // activity with its result.
                    OKButton_Click(this, EventArgs.Empty);
                    break;
                //
                case OnlineDocketState.GetCredential:
                // In either dialog, Back cancels it. This releases the waiting script thread with
                // false or null.
                case OnlineDocketState.SelectObject:
                    CancelButton_Click(this, EventArgs.Empty);
                    break;
            }
        }
        //
        public override void OnConfigurationChanged(Configuration aNewConfig)
        {
            //
            base.OnConfigurationChanged(aNewConfig);
            //
            switch (m_nState)
            {
                // The activity declares orientation, screen size and keyboard changes itself, so
                // it is not recreated and the waiting script thread keeps its docket. Only the
                // credential layout needs work: resizing the matrix image and refreshing the
                // Bluetooth status.
                case OnlineDocketState.GetCredential:
                    _CredentialConfigurationChanged();
                    break;
                //
                default:
                    break;
            }
        }
        //
        internal Bitmap GetDocketIconBitmap(OnlineDocketIcon nIcon)
        {
            //
            Bitmap aIcon = null;
            //
            switch (nIcon)
            {
                // None, Progress and any unlisted value yield null, so those entries carry no
                // bitmap.
                default:
                    break;
                //
                case OnlineDocketIcon.None:
                    break;
                //
                case OnlineDocketIcon.Progress:
                    break;
                //
                case OnlineDocketIcon.Success:
                    if (m_aSuccessIcon == null)
                    {
                        // Decoded on first use and then cached in the field, so later Success
                        // entries reuse the same bitmap.
                        m_aSuccessIcon = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Success);
                    }
                    aIcon = m_aSuccessIcon;
                    break;
                //
                case OnlineDocketIcon.Info:
                    if (m_aInfoIcon == null)
                    {
                        m_aInfoIcon = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Info);
                    }
                    aIcon = m_aInfoIcon;
                    break;
                //
                case OnlineDocketIcon.Error:
                    if (m_aErrorIcon == null)
                    {
                        m_aErrorIcon = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Error);
                    }
                    aIcon = m_aErrorIcon;
                    break;
                //
                case OnlineDocketIcon.Fatal:
                    if (m_aFatalIcon == null)
                    {
                        m_aFatalIcon = BitmapFactory.DecodeResource(Resources, Resource.Drawable.Fatal);
                    }
                    aIcon = m_aFatalIcon;
                    break;
            }
            //
            return aIcon;
        }
        // -----------------------------------------------
        // Finished event...
        // -----------------------------------------------
        //
        public event EventHandler<OnlineDocketFinishedEventArgs> Finished;
        //
        OnlineDocketState IOnlineDocket.State { get { return m_nState; } }
        /// <summary>
        /// Has no body. The action text is read from the Intent extra in OnCreate instead.
        /// </summary>
        void IOnlineDocket.Init(string sAction)
        {
            //
            // Disguise this method because it's too low-level.
            //
        }
        /// <summary>
        /// Lets the script see a user cancel or an Abort. Nothing here interrupts the script; it
        /// has to check this flag.
        /// </summary>
        bool IOnlineDocket.CancelFlag { get { return m_fCancelFlag; } }
        /// <summary>
        /// Runs on the script thread and writes the fields directly, without touching any view.
        /// Setting Aborted makes Cancel, Append, Finish, GetCredential and SelectObject return at
        /// once from then on.
        /// </summary>
        void IOnlineDocket.Abort()
        {
            //
            // This method is called from OnlineScript thread, possibly from app background while
            // the user has tapped the Home button.
            //
            m_fCancelFlag = true;
            m_nState = OnlineDocketState.Aborted;
        }
        /// <summary>
        /// Posted to the UI thread, because _Cancel disables the Cancel button.
        /// </summary>
        void IOnlineDocket.Cancel()
        {
            //
            // This method is called from OnlineScript thread.
            //
            if (m_nState == OnlineDocketState.Aborted)
            {
                // We cannot throw an exception here because the OnlineScript thread is
                // running in the background as a service, so the app might have been killed
                // by the time the exception handler gets back control.
                //
                return;
            }
            //
            RunOnUiThread(
                delegate()
                {
                    _Cancel();
                });
            //
        }
        /// <summary>
        /// Posted to the UI thread, because _Append changes the list adapter that backs a visible
        /// ListView. Posted delegates run in the order they were posted, which keeps the log in
        /// script order.
        /// </summary>
        void IOnlineDocket.Append(OnlineDocketIcon nIcon, string sText)
        {
            //
            // This method is called from OnlineScript thread.
            //
            if (m_nState == OnlineDocketState.Aborted)
            {
                // We cannot throw an exception here because the OnlineScript thread is
                // running in the background as a service, so the app might have been killed
                // by the time the exception handler gets back control.
                //
                return;
            }
            //
            RunOnUiThread(
                delegate()
                {
                    _Append(nIcon, sText);
                });
            //
        }
        /// <summary>
        /// Posted to the UI thread, because _Finish switches layouts, plays a sound and may close
        /// the activity.
        /// </summary>
        void IOnlineDocket.Finish()
        {
            //
            // This method is called from OnlineScript thread.
            //
            if (m_nState == OnlineDocketState.Aborted)
            {
                // We cannot throw an exception here because the OnlineScript thread is
                // running in the background as a service, so the app might have been killed
                // by the time the exception handler gets back control.
                //
                return;
            }
            //
            RunOnUiThread(
                delegate()
                {
                    _Finish();
                });
            //
        }
        /// <summary>
        /// Runs on the script thread and writes only to the trace builder, not to the visible list.
        /// </summary>
        void IOnlineDocket.TraceAppend(string sText)
        {
            //
            m_sTrace.Append(sText);
        }
        /// <summary>
        /// Same as TraceAppend, but adds the model's CRLF line ending.
        /// </summary>
        void IOnlineDocket.TraceAppendLine(string sText)
        {
            //
            m_sTrace.Append(sText + Model.CRLF);
        }
        /// <summary>
        /// Always reports a connection. DisconnectFromInternet does nothing.
        /// </summary>
        bool IOnlineDocket.ConnectToInternet()
        {
            return true;
        }
        void IOnlineDocket.DisconnectFromInternet()
        {
        }
        /// <summary>
        /// Blocks the script thread until the user answers the credential dialog. It returns true
        /// only through the OK path: the OK button, the editor action, the action button with text,
        /// or a TAN device finalize. Cancel returns false, and an aborted docket returns false at
        /// once. The event is reset before the layout switch is posted, so an earlier Set cannot
        /// end this wait early.
        /// </summary>
        bool IOnlineDocket.GetCredential(OnlineCredential aCredential)
        {
            //
            // This method is called from OnlineScript thread.
            //
            // 1. Prepare.
            //
            if (m_nState == OnlineDocketState.Aborted)
            {
                // We cannot throw an exception here because the OnlineScript thread is
                // running in the background as a service, so the app might have been killed
                // by the time the exception handler gets back control.
                //
                return false;
            }
            //
            m_aDialogSignal.Reset();
            m_fDialogOK = false;
            // Must be stored before the UI delegate runs, because _SwitchToState and
            // _InitCredential read its caption, prompt, flags and challenges.
            m_aCredential = aCredential;
            //
            // 2. Set dialog mode in foreground thread.
            //
            RunOnUiThread(
                delegate()
                {
                    // Leaving the docket for the credential layout happens on the UI thread, while
                    // this thread goes on to WaitOne.
                    _SwitchToState(OnlineDocketState.GetCredential);
                });
            //
            // 3. Wait for user's input.
            //
            m_aDialogSignal.WaitOne();
            // On OK, _ReadCredential has already copied the entered text into the credential
            // before the event was set. Clearing the field here ends the credential's lifetime in
            // this activity.
            m_aCredential = null;
            //
            return m_fDialogOK;
        }
        /// <summary>
        /// Blocks the script thread until the user taps an item or cancels, and returns the tapped
        /// object. Cancel and an aborted docket both give null. The OK button in this state sets no
        /// selection, so null is returned then as well.
        /// </summary>
        Object IOnlineDocket.SelectObject(string sHeading, string sPrompt, object[] vObjects)
        {
            //
            // This method is called from OnlineScript thread.
            //
            // 1. Prepare.
            //
            if (m_nState == OnlineDocketState.Aborted)
            {
                // We cannot throw an exception here because the OnlineScript thread is
                // running in the background as a service, so the app might have been killed
                // by the time the exception handler gets back control.
                //
                return null;
            }
            //
            m_aDialogSignal.Reset();
            m_fDialogOK = false;
            m_sSelectionHeading = sHeading;
            m_sSelectionPrompt = sPrompt;
            m_vSelectionObjects = vObjects;
            m_aSelection = null;
            //
            // 2. Set dialog mode in foreground thread.
            //
            RunOnUiThread(
                delegate()
                {
                    _SwitchToState(OnlineDocketState.SelectObject);
                });
            //
            // 3. Wait for user's input.
            //
            m_aDialogSignal.WaitOne();
            // The selection is copied before the shared fields are cleared for the next request.
            Object aSelection = m_aSelection;
            m_sSelectionHeading = null;
            m_sSelectionPrompt = null;
            m_vSelectionObjects = null;
            m_aSelection = null;
            return aSelection;
        }
        OnlineDocketIcon IOnlineDocket.WorstIcon { get { return m_nWorstIcon; } }
        //
        private void OKButton_Click(object sender, EventArgs e)
        {
            //
            switch (m_nState)
            {
                default:
                    break;
                //
                case OnlineDocketState.Finished:
                    //
                    _SwitchToState(OnlineDocketState.Closed);
                    //
                    SetResult((m_fCancelFlag) ? Result.Canceled : Result.Ok, Intent);
                    // Finish closes the activity. OnDestroy then aborts the script and raises
                    // Finished with the worst icon and the cancel flag.
                    Finish();
                    break;
                //
                case OnlineDocketState.GetCredential:
                    //
                    _ReadCredential();
                    // The entered text must be read before switching state. Leaving GetCredential
                    // runs _KillCredential, which sets the edit text and checkbox fields to null.
                    _SwitchToState(OnlineDocketState.Running);
                    m_fDialogOK = true;
                    // m_fDialogOK is assigned before Set, so the script thread sees the answer as
                    // soon as it wakes.
                    m_aDialogSignal.Set();
                    break;
                //
                case OnlineDocketState.SelectObject:
                    //
                    _SwitchToState(OnlineDocketState.Running);
                    m_fDialogOK = true;
                    m_aDialogSignal.Set();
                    break;
            }
        }
        //
        private void CancelButton_Click(object sender, EventArgs e)
        {
            //
            switch (m_nState)
            {
                default:
                    break;
                //
                case OnlineDocketState.Running:
                    //
                    _Append(OnlineDocketIcon.Info, GetString(Resource.String.CancellingTransaction));
                    // The Cancel press is logged as an entry first, then the flag is set and the
                    // button disabled. The script keeps running until it acts on CancelFlag.
                    _Cancel();
                    break;
                //
                case OnlineDocketState.GetCredential:
                    //
                    _SwitchToState(OnlineDocketState.Running);
                    // A false answer makes GetCredential return false to the script.
                    m_fDialogOK = false;
                    m_aDialogSignal.Set();
                    break;
                //
                case OnlineDocketState.SelectObject:
                    //
                    _SwitchToState(OnlineDocketState.Running);
                    // The selection stays null here, so SelectObject returns null.
                    m_fDialogOK = false;
                    m_aDialogSignal.Set();
                    break;
            }
        }
        //
        private void _SwitchToState(OnlineDocketState nNewState)
        {
            //
            if (nNewState != m_nState)
            {
                //
                // 1. Save state.
                //
                if (m_nState == OnlineDocketState.GetCredential)
                {
                    // Leaving the credential state for any other state first stores the chosen TAN
                    // tab, aborts any pending device transfer, and detaches the credential
                    // handlers and fields.
                    _KillCredential();
                }
                //
                switch (nNewState)
                {
                    case OnlineDocketState.Running:
                        if (m_nState == OnlineDocketState.GetCredential)
                        {
                            BotUtil.Bot.HideSoftInput(this, m_aCredentialEditText);
                        }
                        // Each return to Running inflates a fresh docket layout. _InitDocket binds
                        // it to the existing adapter, so earlier entries reappear.
                        SetContentView(Resource.Layout.OnlineDocket);
                        _SetTitle(GetString(Resource.String.OnlineDocket));
                        _InitDocket();
                        break;
                    //
                    case OnlineDocketState.GetCredential:
                        SetContentView(Resource.Layout.OnlineCredential);
                        // m_aCredential must already be set here; GetCredential stores it before
                        // posting this switch.
                        _SetTitle(m_aCredential.Caption);
                        _InitCredential();
                        break;
                    //
                    case OnlineDocketState.SelectObject:
                        SetContentView(Resource.Layout.OnlineSelection);
                        _SetTitle(m_sSelectionHeading);
                        _InitSelection();
                        break;
                    //
                    case OnlineDocketState.Closed:
                        // Closed keeps the current layout; only the button states below change.
                        break;
                }
                // The new state is recorded only after the layout is built, so the init methods
                // above still run while the previous state is current.
                m_nState = nNewState;
                // The buttons are looked up in the current layout. A layout without a bottom bar
                // gives null, and no handler is attached.
                m_aOKButton = FindViewById<Button>(Resource.Id.BottomBarOKButton);
                m_aCancelButton = FindViewById<Button>(Resource.Id.BottomBarCancelButton);
                if (m_aOKButton != null)
                {
                    m_aOKButton.Click += OKButton_Click;
                }
                if (m_aCancelButton != null)
                {
                    m_aCancelButton.Click += CancelButton_Click;
                }
                // These cases use both buttons without checking for null, so the docket layout
                // must provide both bottom bar buttons.
                switch (nNewState)
                {
                    default:
                        break;
                    //
                    case OnlineDocketState.Running:
                        m_aOKButton.Text = GetString(Resource.String.Ok);
                        m_aOKButton.Enabled = false;
                        // After a cancel, Cancel stays disabled even when the docket is rebuilt on
                        // returning from a dialog.
                        m_aCancelButton.Enabled = (!m_fCancelFlag);
                        break;
                    //
                    case OnlineDocketState.Finished:
                        m_aOKButton.Text = GetString(Resource.String.Ok);
                        m_aOKButton.Enabled = true;
                        m_aCancelButton.Enabled = false;
                        break;
                    //
                    case OnlineDocketState.Closed:
                        m_aOKButton.Text = GetString(Resource.String.Ok);
                        m_aOKButton.Enabled = false;
                        m_aCancelButton.Enabled = false;
                        break;
                }
            }
        }
        //
        private void _SetTitle(string sTitle)
        {
            //
            if (sTitle != null)
            {
                // A title view with the platform title id is used if the layout has one; otherwise
                // the activity title is set. A null title leaves the title unchanged.
                TextView aTextView = FindViewById<TextView>(Android.Resource.Id.Title);
                if (aTextView != null)
                {
                    aTextView.Text = sTitle;
                }
                else
                {
                    Title = sTitle;
                }
            }
        }
        //
        private void _Cancel()
        {
            m_fCancelFlag = true;
            m_aCancelButton.Enabled = false;
        }
        //
        private void _Finish()
        {
            // The Bluetooth device is released when the script ends. A later credential request in
            // this activity would create a new one through _CreateHHD.
            if (m_aHHD != null)
            {
                m_aHHD.Dispose();
                m_aHHD = null;
            }
            string sDescription = m_sAction;
            // The trace description is the action text cut to 40 characters. For example, a
            // 55-character action keeps its first 40.
            if (sDescription.Length > 40)
            {
                sDescription = sDescription.Substring(0, 40);
            }
            // The trace is saved with the current time before the state switch, whether or not the
            // docket then auto-closes.
            Main.Model.Traces.SaveTrace(DateTime.Now, sDescription, m_sTrace.ToString());
            _SwitchToState(OnlineDocketState.Finished);
            //
            if (m_nWorstIcon >= OnlineDocketIcon.Error)
            {
                // Error and any icon ranked above it in the enum play the error sound; lower icons
                // play the OK sound.
                MainActivity.Singleton.PlaySound(Resource.Raw.numeric_error);
            }
            else
            {
                MainActivity.Singleton.PlaySound(Resource.Raw.numeric_ok);
            }
            // Auto-close needs the model setting and a worst icon ranked no higher than Success.
            // It then returns Ok without appending the completion line. In every other case the
            // docket stays open with OK enabled.
            if (Main.Model.AutoCloseDocket && m_nWorstIcon <= OnlineDocketIcon.Success)
            {
                SetResult(Result.Ok, Intent);
                Finish();
            }
            else
            {
                _Append(m_nWorstIcon, GetString(Resource.String.TransactionComplete));
            }
        }
        //
        private void _Append(OnlineDocketIcon nIcon, string sText)
        {
            //
            if (nIcon > m_nWorstIcon)
            {
                // The worst icon only ever rises: a later entry with a lower icon leaves it
                // unchanged.
                m_nWorstIcon = nIcon;
            }
            // The entry is added even while a credential or selection layout is showing. It
            // appears once _InitDocket binds the adapter again.
            m_aDocketListAdapter.Add(new OnlineDocketListItem(nIcon, sText));
            string sIconText = OnlineDocketIconText.FromValue(nIcon);
            // Each entry becomes a trace line of the form "#### " + icon text + ": " + text +
            // CRLF.
            m_sTrace.Append("#### " + sIconText + ": " + sText + Model.CRLF);
        }
        //
        private void _InitDocket()
        {
            // The docket layout's list uses the platform list id; the adapter passed in is the one
            // created in OnCreate.
            ListView aListView = FindViewById<ListView>(Android.Resource.Id.List);
            aListView.Adapter = m_aDocketListAdapter;
        }
        //
        protected void OnFinished(OnlineDocketFinishedEventArgs e)
        {
            //
            if (Finished != null)
            {
                // Raised from OnDestroy, so subscribers hear about the close after the script has
                // been aborted.
                Finished(this, e);
            }
        }
        //
        private void _InitCredential()
        {
            //
            m_aCredentialAlphaButton = FindViewById<ImageButton>(Resource.Id.CredentialAlphaButton);
            m_aCredentialEditText = FindViewById<EditText>(Resource.Id.CredentialEditText);
            m_aCredentialActionButton = FindViewById<Button>(Resource.Id.CredentialActionButton);
            m_aCredentialSaveCheckBox = FindViewById<CheckBox>(Resource.Id.CredentialSaveCheckBox);
            m_aCredentialPromptLabel = FindViewById<TextView>(Resource.Id.CredentialPromptLabel);
            FrameLayout aTanBeamerLayout = FindViewById<FrameLayout>(Resource.Id.CredentialTanBeamerLayout);
            // The beamer view is created in code each time the credential layout is inflated and
            // fills its frame.
            m_aCredentialTanBeamer = new TanBeamerView(aTanBeamerLayout.Context);
            m_aCredentialTanBeamer.LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
            m_aCredentialTanBeamer.SetBackgroundColor(Resources.GetColor(Resource.Color.BeamerBackground));
            aTanBeamerLayout.AddView(m_aCredentialTanBeamer);
            m_aBluetoothImageView = FindViewById<ImageView>(Resource.Id.BluetoothImageView);
            m_aBluetoothStatusTextView = FindViewById<TextView>(Resource.Id.BluetoothStatusTextView);
            m_aCredentialTanImageView = FindViewById<ImageView>(Resource.Id.CredentialTanImageView);
            //
            m_aCredentialPromptLabel.Text = m_aCredential.Prompt;
            m_aCredentialEditText.Hint = m_aCredential.SecretLabel;
            m_aCredentialEditText.Text = m_aCredential.SecretValue;
            if (m_aCredential.SecretMaxLength > 0)
            {
                // A maximum length of 0 or less means no length filter is set.
                m_aCredentialEditText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(m_aCredential.SecretMaxLength) });
            }
            bool fNumeric = ((m_aCredential.Flags & OnlineCredentialFlags.NumericInput) != 0);
            // Visible numeric input shows plain digits, and visible text uses the visible-password
            // variant. Hidden input uses the numeric or text password variant.
            if ((m_aCredential.Flags & OnlineCredentialFlags.VisibleInput) != 0)
            {
                m_aCredentialEditText.InputType = (fNumeric) ? Android.Text.InputTypes.ClassNumber : (Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationVisiblePassword);
            }
            else
            {
                m_aCredentialEditText.InputType = (fNumeric) ? (Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberVariationPassword) : (Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword);
                // Below API level 11, masking is also set through the password transformation
                // method.
                if ((int)Build.VERSION.SdkInt < 11)
                {
                    m_aCredentialEditText.TransformationMethod = PasswordTransformationMethod.Instance;
                }
            }
            // The alpha button appears only for numeric input. Pressing it switches the field to a
            // text keyboard; see CredentialAlphaButton_Click.
            m_aCredentialAlphaButton.Visibility = (fNumeric) ? ViewStates.Visible : ViewStates.Gone;
            //
            if ((m_aCredential.Flags & OnlineCredentialFlags.SaveOption) != 0)
            {
                // When the credential offers saving, the checkbox shows the credential's label and
                // starts unchecked every time.
                m_aCredentialSaveCheckBox.Visibility = ViewStates.Visible;
                m_aCredentialSaveCheckBox.Text = m_aCredential.SaveOption;
                m_aCredentialSaveCheckBox.Checked = false;
            }
            else
            {
                m_aCredentialSaveCheckBox.Visibility = ViewStates.Gone;
            }
            //
            m_aTabStripView = FindViewById(Resource.Id.TanTabStripView);
            m_aTanPanelView = FindViewById(Resource.Id.TanPanelView);
            //
            m_aChipTanTab = FindViewById<TextView>(Resource.Id.ChipTanTabTextView);
            m_aBluetoothTab = FindViewById<TextView>(Resource.Id.BluetoothTabTextView);
            m_aChipTanTab.Click += ChipTanTab_Click;
            m_aBluetoothTab.Click += BluetoothTab_Click;
            //
            m_aChipTanView = FindViewById(Resource.Id.CredentialChipTanView);
            m_aBluetoothView = FindViewById(Resource.Id.BluetoothView);
            //
            m_aTabStripView.Visibility = ViewStates.Gone;
            m_aTanPanelView.Visibility = ViewStates.Gone;
            m_aChipTanTab.Visibility = ViewStates.Gone;
            m_aChipTanView.Visibility = ViewStates.Gone;
            m_aBluetoothTab.Visibility = ViewStates.Gone;
            m_aBluetoothView.Visibility = ViewStates.Gone;
            // nInitialTanTab is the tab to select, while nVisibleTan collects the tabs to show as
            // a bit mask.
            TanTab nInitialTanTab = TanTab.None;
            TanTab nVisibleTan = TanTab.None;
            // An HHDUC challenge starts the chipTAN beamer. A Bluetooth device object is created
            // only on API level 18 or higher, and only if none exists yet.
            if (m_aCredential.ChallengeHHDUC != null)
            {
                nInitialTanTab = TanTab.ChipTAN;
                nVisibleTan |= TanTab.ChipTAN;
                FinChallengeHHDUC aHHDUC = FinChallengeHHDUC.FromString(m_aCredential.ChallengeHHDUC, m_aCredential.VersionHHDUC);
                m_aCredentialTanBeamer.ChallengeHHDUC = aHHDUC;
                m_aCredentialTanBeamer.Start();
                if (m_aHHD == null && (int)Build.VERSION.SdkInt >= 18)
                {
                    _CreateHHD();
                }
                // With Bluetooth hardware present, the Bluetooth tab is offered and the same
                // challenge is sent to the device at once as a transmission block.
                if (m_aHHD != null && m_aHHD.BluetoothPresent)
                {
                    nVisibleTan |= TanTab.Bluetooth;
                    _UpdateBluetoothIcon();
                    byte[] aData = aHHDUC.CreateTransmissionBlock();
                    m_aHHD.TransmitHHDUC(aData);
                }
            }
            else
            {
                // Without an HHDUC challenge, the beamer is stopped and its challenge cleared.
                m_aCredentialTanBeamer.Stop();
                m_aCredentialTanBeamer.ChallengeHHDUC = null;
            }
            // A matrix-code challenge arrives as encoded image bytes. They are decoded into the
            // image view, independently of the tabs.
            if (m_aCredential.ChallengeMatrixCode != null)
            {
                m_aCredentialTanBitmap = BitmapFactory.DecodeByteArray(m_aCredential.ChallengeMatrixCode, 0, m_aCredential.ChallengeMatrixCode.Length);
                m_aCredentialTanImageView.SetImageBitmap(m_aCredentialTanBitmap);
                m_aCredentialTanImageView.Visibility = ViewStates.Visible;
            }
            else
            {
                m_aCredentialTanBitmap = null;
                m_aCredentialTanImageView.SetImageDrawable(null);
                m_aCredentialTanImageView.Visibility = ViewStates.Gone;
            }
            _VisibleTanTab(nVisibleTan);
            if ((nVisibleTan & TanTab.Bluetooth) != TanTab.None)
            {
                // This setting is written by _KillCredential from the tab selected when the
                // previous credential dialog closed.
                bool fPreferBluetooth = App.Singleton.Settings.GetBoolValue("OnlineBankingActivity_PreferBluetooth");
                if (fPreferBluetooth)
                {
                    nInitialTanTab = TanTab.Bluetooth;
                }
            }
            _SelectTanTab(nInitialTanTab);
            // Sets the action button label from the prefilled secret, before any text handler is
            // attached.
            _UpdateCredentialActionButton();
            //
            _CredentialConfigurationChanged();
            //
            m_aCredentialAlphaButton.Click += CredentialAlphaButton_Click;
            // Handlers are attached last, so prefilling the text above does not run them.
            m_aCredentialEditText.AfterTextChanged += CredentialEditText_AfterTextChanged;
            m_aCredentialEditText.EditorAction += CredentialEditText_EditorAction;
            m_aCredentialActionButton.Click += CredentialActionButton_Click;
        }
        //
        private void HHD_BluetoothStateChanged(Object sender, EventArgs e)
        {
            //
            if (m_aBluetoothImageView != null)
            {
                // Device state changes arriving after the credential dialog closed are ignored,
                // because _KillCredential sets the image view field to null.
                _UpdateBluetoothIcon();
            }
        }
        //
        private void HHD_ReceiveTAN(Object sender, HHDTanEventArgs e)
        {
            //
            if (m_aCredentialEditText != null)
            {
                // A TAN received from the device fills the field, which updates the action button.
                // The device is then told to finalize, and its finalize event submits the
                // credential.
                m_aCredentialEditText.Text = e.Tan;
                m_aHHD.FinalizeHHDUC(true);
            }
        }
        //
        private void HHD_ReceiveFinalize(Object sender, EventArgs e)
        {
            //
            if (_AcceptableCredential())
            {
                // Submits the credential like an OK press, but only when the field is non-empty.
                OKButton_Click(this, e);
            }
        }
        //
        private void HHD_ReceiveError(Object sender, HHDErrorEventArgs e)
        {
            // A cancel reported by the device is logged as Info; every other device error is
            // logged as Error and so raises the worst icon. Each is also shown as a long toast.
            OnlineDocketIcon nIcon = OnlineDocketIcon.Error;
            string sErrorText = e.ErrorText;
            switch (e.Error)
            {
                case HHDError.Canceled:
                    nIcon = OnlineDocketIcon.Info;
                    break;
                default:
                    break;
            }
            _Append(nIcon, sErrorText);
            Toast.MakeText(this, sErrorText, ToastLength.Long).Show();
        }
        //
        private void _CreateHHD()
        {
            // Subscribes all four device events to this activity's handlers.
            HHDHost aHost = new HHDHost();
            m_aHHD = new HHD(aHost);
            m_aHHD.BluetoothStateChanged += HHD_BluetoothStateChanged;
            m_aHHD.ReceiveTAN += HHD_ReceiveTAN;
            m_aHHD.ReceiveFinalize += HHD_ReceiveFinalize;
            m_aHHD.ReceiveError += HHD_ReceiveError;
        }
        //
        private void _UpdateBluetoothIcon()
        {
            // Without a device, the status text is null and the icon is drawn as disabled.
            HHDHostState nHostState = (m_aHHD != null) ? m_aHHD.BluetoothState : HHDHostState.Disabled;
            string sHostStateText = (m_aHHD != null) ? m_aHHD.BluetoothStateText : null;
            m_aBluetoothStatusTextView.Text = sHostStateText;
            switch (nHostState)
            {
                default:
                    break;
                //
                case HHDHostState.Disabled:
                case HHDHostState.Disconnected:
                    m_aBluetoothImageView.SetImageResource(Resource.Drawable.bluetooth_gray);
                    break;
                //
                case HHDHostState.Connecting:
                    // The connecting drawable is an animation, which is started explicitly.
                    m_aBluetoothImageView.SetImageResource(Resource.Drawable.AnimBluetooth);
                    ((AnimationDrawable)m_aBluetoothImageView.Drawable).Start();
                    break;
                //
                case HHDHostState.Connected:
                    m_aBluetoothImageView.SetImageResource(Resource.Drawable.bluetooth_color);
                    _SelectTanTab(TanTab.Bluetooth);    // Always switch to Bluetooth when connected.
                    break;
                //
                case HHDHostState.Disconnecting:
                    // The red icon marks a disconnect in progress.
                    m_aBluetoothImageView.SetImageResource(Resource.Drawable.bluetooth_red);
                    break;

            }
        }
        //
        private void _VisibleTanTab(TanTab nTanTab)
        {
            //
            m_aTabStripView.Visibility = (nTanTab != TanTab.None) ? ViewStates.Visible : ViewStates.Gone;
            // For example, a mask of ChipTAN|Bluetooth (3) shows the strip, the panel and both
            // tabs, while None hides all of them.
            m_aTanPanelView.Visibility = (nTanTab != TanTab.None) ? ViewStates.Visible : ViewStates.Gone;
            m_aChipTanTab.Visibility = ((nTanTab & TanTab.ChipTAN) != TanTab.None) ? ViewStates.Visible : ViewStates.Gone;
            m_aBluetoothTab.Visibility = ((nTanTab & TanTab.Bluetooth) != TanTab.None) ? ViewStates.Visible : ViewStates.Gone;
        }
        //
        private void _SelectTanTab(TanTab nTanTab)
        {
            //
            switch (nTanTab)
            {
                // Selecting one tab shows its panel and colours its text as selected, and
                // deselects and hides the other.
                case TanTab.ChipTAN:
                    m_aChipTanTab.Selected = true;
                    m_aChipTanTab.SetTextColor(Resources.GetColor(Resource.Color.TanTabSelectedText));
                    m_aChipTanView.Visibility = ViewStates.Visible;
                    m_aBluetoothTab.Selected = false;
                    m_aBluetoothTab.SetTextColor(Resources.GetColor(Resource.Color.TanTabUnselectedText));
                    m_aBluetoothView.Visibility = ViewStates.Gone;
                    break;
                case TanTab.Bluetooth:
                    m_aChipTanTab.Selected = false;
                    m_aChipTanTab.SetTextColor(Resources.GetColor(Resource.Color.TanTabUnselectedText));
                    m_aChipTanView.Visibility = ViewStates.Gone;
                    m_aBluetoothTab.Selected = true;
                    m_aBluetoothTab.SetTextColor(Resources.GetColor(Resource.Color.TanTabSelectedText));
                    m_aBluetoothView.Visibility = ViewStates.Visible;
                    break;
                // None, or any other value, leaves both tabs unselected and both panels hidden.
                default:
                    m_aChipTanTab.Selected = false;
                    m_aChipTanTab.SetTextColor(Resources.GetColor(Resource.Color.TanTabUnselectedText));
                    m_aChipTanView.Visibility = ViewStates.Gone;
                    m_aBluetoothTab.Selected = false;
                    m_aBluetoothTab.SetTextColor(Resources.GetColor(Resource.Color.TanTabUnselectedText));
                    m_aBluetoothView.Visibility = ViewStates.Gone;
                    break;
            }
            // Stored so _KillCredential can save the Bluetooth preference.
            m_nSelectedTanTab = nTanTab;

        }
        //
        private void ChipTanTab_Click(object sender, EventArgs e)
        {
            //
            _SelectTanTab(TanTab.ChipTAN);
        }
        //
        private void BluetoothTab_Click(object sender, EventArgs e)
        {
            //
            _SelectTanTab(TanTab.Bluetooth);
        }
        //
        private void _KillCredential()
        {
            //
            if (m_aHHD != null)
            {
                // Any pending challenge transfer to the device is aborted before the dialog goes
                // away.
                m_aHHD.AbortHHDUC();
            }
            // If ChipTAN was selected, Bluetooth is no longer preferred; if Bluetooth was
            // selected, it is. With None selected, the stored setting stays unchanged.
            if ((m_nSelectedTanTab & TanTab.ChipTAN) != TanTab.None)
            {
                App.Singleton.Settings.SetBoolValue("OnlineBankingActivity_PreferBluetooth", false);
            }
            else if ((m_nSelectedTanTab & TanTab.Bluetooth) != TanTab.None)
            {
                App.Singleton.Settings.SetBoolValue("OnlineBankingActivity_PreferBluetooth", true);
            }
            // The next SetContentView discards these views. Handlers are detached and references
            // dropped, and _InitCredential finds and wires fresh ones.
            m_aChipTanTab.Click -= ChipTanTab_Click;
            m_aBluetoothTab.Click -= BluetoothTab_Click;
            m_aBluetoothImageView.Visibility = ViewStates.Gone;
            m_aBluetoothImageView = null;
            // The beamer is stopped and its challenge cleared before the view is dropped.
            m_aCredentialTanBeamer.Stop();
            m_aCredentialTanBeamer.ChallengeHHDUC = null;
            m_aCredentialTanBeamer = null;
            m_aCredentialTanImageView.SetImageDrawable(null);
            m_aCredentialTanImageView = null;
            m_aCredentialTanBitmap = null;
            m_aCredentialAlphaButton.Click -= CredentialAlphaButton_Click;
            m_aCredentialAlphaButton = null;
            m_aCredentialEditText.AfterTextChanged -= CredentialEditText_AfterTextChanged;
            m_aCredentialEditText.EditorAction -= CredentialEditText_EditorAction;
            m_aCredentialEditText = null;
            m_aCredentialActionButton.Click -= CredentialActionButton_Click;
            m_aCredentialActionButton = null;
            m_aCredentialSaveCheckBox = null;
            m_aCredentialPromptLabel = null;
        }
        //
        private void _CredentialConfigurationChanged()
        {
            //
            if (m_aCredential.ChallengeMatrixCode != null)
            {
                // The image height is the bitmap height capped at 320, scaled as dp. For example,
                // a 400-pixel bitmap is laid out at 320 dp.
                m_aCredentialTanImageView.LayoutParameters.Height = BotUtil.Bot.ScaleDP(m_aCredentialTanImageView.Context, Math.Min(m_aCredentialTanBitmap.Height, 320));
            }
            _UpdateBluetoothIcon();
        }
        //
        private void _ReadCredential()
        {
            // The secret is always copied; the save choice is copied only when the save option was
            // offered.
            m_aCredential.SecretValue = m_aCredentialEditText.Text;
            if ((m_aCredential.Flags & OnlineCredentialFlags.SaveOption) != 0)
            {
                m_aCredential.SaveSecretValue = m_aCredentialSaveCheckBox.Checked;
            }
        }
        //
        private bool _AcceptableCredential()
        {
            // Any non-empty text is acceptable. After _KillCredential the edit text is null, so
            // the answer is false.
            return (m_aCredentialEditText != null) && (m_aCredentialEditText.Length() > 0);
        }
        //
        private void _UpdateCredentialActionButton()
        {
            // An empty field turns the action button into Cancel; any text turns it into OK. The
            // button stays enabled either way.
            int nLength = m_aCredentialEditText.Length();
            if (nLength == 0)
            {
                m_aCredentialActionButton.Text = GetString(Android.Resource.String.Cancel);
                m_aCredentialActionButton.Enabled = true;
            }
            else
            {
                m_aCredentialActionButton.Text = GetString(Android.Resource.String.Ok);
                m_aCredentialActionButton.Enabled = true;
            }
        }
        //
        private void CredentialAlphaButton_Click(object sender, EventArgs e)
        {
            // Switches to a text keyboard while keeping the visible or hidden setting. The button
            // then hides, so this switch cannot be undone in the same dialog.
            m_aCredentialEditText.InputType = ((m_aCredential.Flags & OnlineCredentialFlags.VisibleInput) != 0) ? (Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationVisiblePassword) : (Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword);
            m_aCredentialAlphaButton.Visibility = ViewStates.Gone;
        }
        //
        private void CredentialEditText_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Runs after every edit, keeping the action button label in step with whether the
            // field is empty.
            _UpdateCredentialActionButton();
        }
        //
        private void CredentialEditText_EditorAction(object aSender, TextView.EditorActionEventArgs e)
        {
            // The keyboard action submits only in the credential state and with non-empty text.
            // Otherwise the event is left unhandled, so default processing applies.
            if (m_nState == OnlineDocketState.GetCredential && _AcceptableCredential())
            {
                OKButton_Click(aSender, EventArgs.Empty);
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }
        //
        private void CredentialActionButton_Click(object aSender, EventArgs e)
        {
            // The action button cancels when the field is empty and submits otherwise, matching
            // the label set by _UpdateCredentialActionButton.
            if (m_aCredentialEditText.Length() == 0)
            {
                CancelButton_Click(aSender, e);
            }
            else if (_AcceptableCredential())
            {
                OKButton_Click(aSender, e);
            }
        }
        //
        private void _InitSelection()
        {
            //
            TextView aPromptLabel = FindViewById<TextView>(Resource.Id.SelectionPromptLabel);
            // The selection layout reuses the platform list id; its adapter is built from the
            // script's objects.
            ListView aListView = FindViewById<ListView>(Android.Resource.Id.List);
            aPromptLabel.Text = m_sSelectionPrompt;
            ArrayAdapter aAdapter = new ArrayAdapter(this, Resource.Layout.OnlineSelectionItem, m_vSelectionObjects);
            aListView.Adapter = aAdapter;
            // The handler is attached to the freshly inflated list each time the selection layout
            // is shown.
            aListView.ItemClick += SelectionListView_ItemClick;
        }
        //
        private void SelectionListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The tapped object is stored before the state switch and the event, so SelectObject
            // reads it after waking.
            m_aSelection = m_vSelectionObjects[e.Position];
            _SwitchToState(OnlineDocketState.Running);
            m_fDialogOK = true;
            // Releases the script thread with the selection, as OK would.
            m_aDialogSignal.Set();
        }
        //
    }
}
