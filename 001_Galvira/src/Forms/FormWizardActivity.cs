/*
 * Runs a FormWizard as an Android activity, showing one panel at a time in a fragment with Cancel,
 * Back, Next and OK buttons. ShowWizard hands the wizard over through a static field that the
 * constructor takes and clears, so it must be called before each start. FormSubmitted moves
 * forward: it records the current panel on the wizard's own history stack and asks WizardNext for
 * the next one, while Back pops that stack. A start or next panel outside 0 to PanelCount-1 calls
 * WizardOK and ends with an OK result.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;

using Galvira.Util;
using Galvira.BotUtil;

namespace Galvira.Forms {
  /// <summary>
  /// The activity handles these configuration changes itself instead of being recreated. This keeps
  /// the constructor, which can take the wizard from the static field only once, from running again
  /// for them.
  /// </summary>
  [Activity(Theme = "@style/formactivity", WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize,
            ConfigurationChanges = ConfigChanges.Mcc | ConfigChanges.Mnc | ConfigChanges.Locale | ConfigChanges.Touchscreen |
                                   ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Navigation |
                                   ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.UiMode |
                                   ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize | ConfigChanges.FontScale)]
  public class FormWizardActivity: BotFragmentActivity, IFormController {
    private static FormWizard g_aWizardParam;

    private FormWizard m_aWizard;
    /// <summary>
    /// Starts at the wizard's StartPanel and holds the number of the panel being shown.
    /// </summary>
    private int m_nCurrentPanelNumber;
    // The panels shown before the current one, so Back returns to the panel the user came from.
    private System.Collections.Generic.Stack<int> m_vPreviousPanels { get { return m_aWizard.PreviousPanels; } }
    private FormPanelImpl m_aCurrentPanel;
    private FormPanelFragment m_aCurrentFragment;

    private TextView m_aTitleView;
    private View m_aCancelButton;
    private View m_aBackButton;
    private View m_aNextButton;
    private View m_aOKButton;

    public static void ShowWizard(Activity aParentActivity, FormWizard aWizard, int nRequestCode = 0) {
      g_aWizardParam = aWizard;
      Intent aWizardIntent = new Intent(aParentActivity, typeof(FormWizardActivity));
      aParentActivity.StartActivityForResult(aWizardIntent, nRequestCode);
    }

    public FormWizardActivity() {
      m_aWizard = g_aWizardParam;
      g_aWizardParam = null;
      m_nCurrentPanelNumber = m_aWizard.StartPanel;
    }

    #region Activity implementation

    /// <summary>
    /// The wizard's start panel is shown first.
    /// </summary>
    protected override void OnCreate(Bundle aBundle) {
      base.OnCreate(aBundle);
      SetContentView(Resource.Layout.wizard);

      m_aTitleView = (TextView) FindViewById(Android.Resource.Id.Title);
      m_aCancelButton = FindViewById(Resource.Id.cancelButton);
      m_aCancelButton.Click += CancelButton_Click;
      m_aBackButton = FindViewById(Resource.Id.backButton);
      m_aBackButton.Click += BackButton_Click;
      m_aNextButton = FindViewById(Resource.Id.nextButton);
      m_aNextButton.Click += NextButton_Click;
      m_aOKButton = FindViewById(Resource.Id.okButton);
      m_aOKButton.Click += OKButton_Click;

      // A start panel outside 0 to PanelCount-1 (such as -1) ends the wizard at once, as a next panel does.
      if (m_nCurrentPanelNumber < 0 || m_nCurrentPanelNumber >= m_aWizard.PanelCount) {
        _FinishWizard();
        return;
      }
      _SwitchPanel(m_nCurrentPanelNumber);
    }

    protected override void OnResume() {
      base.OnResume();
      MsgBox.SetContext(this);
    }

    /// <summary>
    /// The system back key steps back like the Back button while there is history; with none, it
    /// cancels the wizard and leaves through the default handling.
    /// </summary>
    public override void OnBackPressed() {
      if (m_vPreviousPanels.Count == 0) {
        m_aWizard.WizardCancel();
        base.OnBackPressed();
      } else {
        m_nCurrentPanelNumber = m_vPreviousPanels.Pop();
        _SwitchPanel(m_nCurrentPanelNumber);
      }
    }

    #endregion
    #region Dialog buttons

    private void CancelButton_Click(Object aSender, EventArgs e) {
      FormCancelled();
    }

    private void BackButton_Click(Object sender, EventArgs e) {
      if (m_vPreviousPanels.Count > 0) {
        m_nCurrentPanelNumber = m_vPreviousPanels.Pop();
        _SwitchPanel(m_nCurrentPanelNumber);
      }
    }

    /// <summary>
    /// Next and OK both just ask the current panel to submit; the wizard moves on when
    /// FormSubmitted is called.
    /// </summary>
    private void NextButton_Click(Object sender, EventArgs e) {
      m_aCurrentPanel.FormSubmit(false);
    }

    private void OKButton_Click(Object aSender, EventArgs e) {
      m_aCurrentPanel.FormSubmit(false);
    }

    #endregion
    #region IFormController implementation

    /// <summary>
    /// The panel's left flags show Cancel and Back, and its right flags show Next and OK. Next and
    /// OK stay dimmed and disabled until the panel reports itself acceptable.
    /// </summary>
    public void FormUpdateButtons() {
      FormWizardButton aLeftButton = FormWizardButton.Null;
      FormWizardButton aRightButton = FormWizardButton.Null;
      bool fAcceptable = false;
      if (m_aCurrentPanel != null) {
        aLeftButton = m_aCurrentPanel.FormWizardLeftButton;
        aRightButton = m_aCurrentPanel.FormWizardRightButton;
        fAcceptable = m_aCurrentPanel.FormAcceptable;
      }

      m_aCancelButton.Visibility = ((aLeftButton & FormWizardButton.Cancel) != 0) ? ViewStates.Visible : ViewStates.Gone;
      m_aBackButton.Visibility = ((aLeftButton & FormWizardButton.Back) != 0) ? ViewStates.Visible : ViewStates.Gone;
      m_aNextButton.Visibility = ((aRightButton & FormWizardButton.Next) != 0) ? ViewStates.Visible : ViewStates.Gone;
      m_aOKButton.Visibility = ((aRightButton & FormWizardButton.Finish) != 0) ? ViewStates.Visible : ViewStates.Gone;

      _EnableButton(m_aNextButton, fAcceptable);
      _EnableButton(m_aOKButton, fAcceptable);
    }

    /// <summary>
    /// Ends the wizard with an OK result.
    /// </summary>
    private void _FinishWizard() {
      m_aWizard.WizardOK();
      SetResult(Result.Ok);
      Finish();
    }

    public void FormSubmitted() {
      // The current number is pushed before asking for the next, so Back returns here. For
      // example, with three panels, WizardNext(2) returning 3 finishes the wizard.
      m_vPreviousPanels.Push(m_nCurrentPanelNumber);
      m_nCurrentPanelNumber = m_aWizard.WizardNext(m_nCurrentPanelNumber);
      if (m_nCurrentPanelNumber < 0 || m_nCurrentPanelNumber >= m_aWizard.PanelCount) {
        _FinishWizard();
        return;
      }

      _SwitchPanel(m_nCurrentPanelNumber);
    }

    public void FormCancelled() {
      m_aWizard.WizardCancel();
      SetResult(Result.Canceled);
      Finish();
    }

    public void FormShowMessage(string sText, string sCaption) {
      BotDialogs.Info(this, sText, sCaption, null);
    }

    #endregion

    /// <summary>
    /// The new panel must be a FormPanelImpl. It is put in place, enabled and filled in from the
    /// wizard before FormCreated gives it this activity as its controller. The title is set last,
    /// from GetPanelTitle.
    /// </summary>
    private void _SwitchPanel(int i) {
      m_aCurrentPanel = (FormPanelImpl) m_aWizard.CreatePanel(i);
      m_aCurrentFragment = new FormPanelFragment(m_aCurrentPanel, Resource.Layout.fragmentscrollform);
      ReplaceFragment(Resource.Id.panel, m_aCurrentFragment);
      m_aCurrentPanel.FormEnabled = true;
      m_aCurrentPanel.FormFillIn(m_aWizard);
      m_aCurrentPanel.FormCreated(this);
      m_aTitleView.Text = m_aWizard.GetPanelTitle(i);
    }

    /// <summary>
    /// Each button passed here must be an ImageButton; a disabled one is drawn at alpha 96 of 255.
    /// </summary>
    private static void _EnableButton(View aButton, bool fEnabled) {
      ImageButton aImageButton = aButton as ImageButton;
      aImageButton.Enabled = fEnabled;
      aImageButton.SetAlpha(fEnabled ? 255 : 96);
    }
  }
}
