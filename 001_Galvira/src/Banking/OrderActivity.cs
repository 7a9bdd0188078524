using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Util;
using System;

namespace Galvira.Banking
{
  /// <summary>
  /// Activity that hosts a form panel that creates an instance of an outbox
  /// order.
  /// </summary>
  [Activity(
    WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize,
    ConfigurationChanges = ConfigChanges.Mcc | ConfigChanges.Mnc |
      ConfigChanges.Locale | ConfigChanges.Touchscreen |
      ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden |
      ConfigChanges.Navigation | ConfigChanges.Orientation |
      ConfigChanges.ScreenLayout | ConfigChanges.UiMode |
      ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize |
      ConfigChanges.FontScale,
    Theme = "@style/orderactivity"
  )]
  public class OrderActivity : BotFragmentActivity, IFormController
  {
    private const string LOGTAG = "OrderActivity";

    // These parameters are set before the activity is started
    // They are copied into the instance by the constructor
    // This decouples the activity from MainActivity
    internal static FormPanelImpl FormParam;
    internal static string TitleParam;
    internal static Outbox OutboxParam;
    internal static ISubmitOrder OrderParam;
    internal static OutboxOrderType OrderTypeParam;
    /// <summary>
    /// Not copied in the constructor; read directly in OnCreate to pick the first state.
    /// </summary>
    internal static OrderFormMode StateParam;

    // UI widgets
    private View m_aCancelButton;
    private View m_aEditButton;
    private View m_aOKButton;
    private View m_aOrderFooterView;
    private Button m_aSendButton;
    private Button m_aSaveButton;

    // State
    private FormPanelImpl m_aForm;
    private string m_sTitle;
    private Outbox m_aOutbox;
    private ISubmitOrder m_aOrder;
    private OutboxOrderType m_nOrderType;
    private OrderFormMode m_nState;

    // Fragment
    private FormPanelFragment m_aFormFragment;

    //------------------------------------------------------------------------
    // Activity Life Cycle
    //

    public OrderActivity()
    {
      m_aForm = FormParam;
      m_sTitle = TitleParam;
      m_aOutbox = OutboxParam;
      m_aOrder = OrderParam;
      m_nOrderType = OrderTypeParam;
    }

    /// <summary>
    /// Called when the activity is created.
    /// </summary>
    protected override void OnCreate(Bundle aSavedInstanceState)
    {
      base.OnCreate(aSavedInstanceState);

      // Create the library order form fragment
      m_aFormFragment = new FormPanelFragment(m_aForm, Resource.Layout.form_order);

      // A container ID of 0 finds no view, so the fragment's view becomes the whole content view.
      View aContentView = ReplaceFragment(0, m_aFormFragment);

      if (m_sTitle != null)
      {
        // The layout's own title label is used when present; otherwise the window title shows the
        // text.
        var aLabelText = (TextView)aContentView.FindViewById(Android.Resource.Id.Title);
        if (aLabelText != null)
        {
          aLabelText.Text = m_sTitle;
        }
        else
        {
          Title = m_sTitle;
        }
      }

      // Locate the expected control views
      m_aCancelButton = aContentView.FindViewById(Resource.Id.CancelButton);
      m_aEditButton = aContentView.FindViewById(Resource.Id.EditButton);
      m_aOKButton = aContentView.FindViewById(Resource.Id.OKButton);
      m_aOrderFooterView = aContentView.FindViewById(Resource.Id.OrderFooterView);
      m_aSendButton = (Button)aContentView.FindViewById(Resource.Id.SendButton);
      m_aSaveButton = (Button)aContentView.FindViewById(Resource.Id.SaveButton);

      // Set the action string for the send button
      m_aSendButton.Text = (m_aOutbox.Model.Settings.OutboxSendImmediately)
        ? GetString(Resource.String.label_sendorder)
        : GetString(Resource.String.label_addorder);

      // Switch to the initial state
      _SwitchState(StateParam);

      // Hook up events
      m_aCancelButton.Click += CancelButton_Click;
      m_aEditButton.Click += EditButton_Click;
      m_aOKButton.Click += OKButton_Click;
      m_aSendButton.Click += SendButton_Click;
      m_aSaveButton.Click += SaveButton_Click;

      // Fill the form in and let it know it's in place
      m_aForm.FormFillIn(m_aOrder);
      // Called last, once the buttons exist, because the form may call back into
      // FormUpdateButtons.
      m_aForm.FormCreated(this);
    }

    /// <summary>
    /// Called when the user navigates back to this activity after visiting another.
    /// </summary>
    protected override void OnResume()
    {
      base.OnResume();
      // Messages shown by MsgBox appear over whichever activity was resumed most recently.
      MsgBox.SetContext(this);
    }

    /// <summary>
    /// Called when the user navigates back
    /// </summary>
    public override void OnBackPressed()
    {
      // Back in edit mode discards the edits by refilling the form from the order and returns to
      // show mode, instead of leaving the activity.
      switch (m_nState)
      {
        case OrderFormMode.EditOrder:
          m_aForm.FormFillIn(m_aOrder);
          _SwitchState(OrderFormMode.ShowOrder);
          break;

        default:
          base.OnBackPressed();
          break;
      }
    }

    //------------------------------------------------------------------------
    // Events
    //

    /// <summary>
    /// Event handler for when the user clicks the CancelButton.
    /// </summary>
    private void CancelButton_Click(object sender, EventArgs e)
    {
      switch (m_nState)
      {
        case OrderFormMode.EditOrder:
          m_aForm.FormFillIn(m_aOrder);
          _SwitchState(OrderFormMode.ShowOrder);
          break;

        case OrderFormMode.NewOrder:
        case OrderFormMode.ConfirmOrder:
        case OrderFormMode.ShowOrder:
        case OrderFormMode.CancelOrder:
          FormCancelled();
          break;

        default:
          Android.Util.Log.Error(LOGTAG, "Bad state in CancelButton_Click");
          break;
      }
    }

    /// <summary>
    /// Event handler for when the user clicks the EditButton.
    /// </summary>
    private void EditButton_Click(object sender, EventArgs e)
    {
      switch (m_nState)
      {
        case OrderFormMode.ConfirmOrder:
          _SwitchState(OrderFormMode.NewOrder);
          break;

        case OrderFormMode.ShowOrder:
          _SwitchState(OrderFormMode.EditOrder);
          break;

        default:
          Android.Util.Log.Error(LOGTAG, "Bad state in EditButton_Click");
          break;
      }
    }

    /// <summary>
    /// Event handler for when the user clicks the OKButton.
    /// </summary>
    private void OKButton_Click(object sender, EventArgs e)
    {
      switch (m_nState)
      {
        case OrderFormMode.NewOrder:
        case OrderFormMode.EditOrder:
          // The form validates and calls FormSubmitted back when it accepts the input; the state
          // then moves on there.
          m_aForm.FormSubmit(false);
          break;

        default:
          Android.Util.Log.Error(LOGTAG, "Bad state in OKButton_Click");
          break;
      }
    }

    /// <summary>
    /// Event handler for when the user clicks the SendButton.
    /// </summary>
    private void SendButton_Click(object sender, EventArgs e)
    {
      switch (m_nState)
      {
        case OrderFormMode.ConfirmOrder:
        case OrderFormMode.ShowOrder:
        case OrderFormMode.CancelOrder:
          // Revalidate the order before we submit it
          string sError = m_aOrder.ValidateOrder(m_nOrderType);
          if (sError != null)
          {
            Android.Util.Log.Error(LOGTAG, "Invalid order in SendButton_Click");
            MsgBox.ShowError(sError);
            return;
          }

          // If we can't submit the order - don't.
          if (!m_aOrder.CanSubmitOrder(m_nOrderType))
          {
            Android.Util.Log.Error(LOGTAG, "Cannot submit order in SendButton_Click");
            return;
          }

          OutboxOrder aOutboxOrder = m_aOrder.SubmitOrder(m_aOutbox, m_nOrderType);
          if (aOutboxOrder != null)
          {
            // Inform the launching activity that the user wants to send this order.
            this.SetResult(Android.App.Result.Ok,
              new Intent(aOutboxOrder.OID.ToString()));
            Finish();
          }
          break;

        case OrderFormMode.EditOrder:
        default:
          Android.Util.Log.Error(LOGTAG, "Bad state in SendButton_Click");
          break;
      }
    }

    /// <summary>
    /// Event handler for when the user clicks the Save button.
    /// </summary>
    private void SaveButton_Click(object sender, EventArgs e)
    {
      switch (m_nState)
      {
        case OrderFormMode.ConfirmOrder:
          // Saving is only offered while confirming a new order; in show mode the save button is
          // hidden and disabled.
          if (m_aOrder.CanSaveOrder(m_nOrderType))
          {
            // Inform the launching activity that the user wants to save this order.
            m_aOrder.SaveOrder(m_nOrderType);
            this.SetResult(Android.App.Result.Ok);
            Finish();
          }
          break;

        default:
          Android.Util.Log.Error(LOGTAG, "Bad state in SaveButton_Click");
          break;
      }
    }

    //------------------------------------------------------------------------
    // IFormController Methods
    //

    public void FormSubmitted()
    {
      // Revalidate the order before we submit it
      string sError = m_aOrder.ValidateOrder(m_nOrderType);
      if (sError != null)
      {
        MsgBox.ShowError(sError);
        return;
      }

      switch (m_nState)
      {
        case OrderFormMode.NewOrder:
          _SwitchState(OrderFormMode.ConfirmOrder);
          break;

        case OrderFormMode.EditOrder:
          // Leaving edit mode saves the edits when the order allows saving, and then shows the
          // order again either way.
          if (m_aOrder.CanSaveOrder(m_nOrderType))
            m_aOrder.SaveOrder(m_nOrderType);
          _SwitchState(OrderFormMode.ShowOrder);
          break;
      }
    }

    public void FormCancelled()
    {
      this.SetResult(Android.App.Result.Canceled);
      Finish();
    }

    public void FormUpdateButtons()
    {
      _Acceptable();
    }

    public void FormShowMessage(string sText, string sCaption)
    {
      BotDialogs.Info(this, sText, sCaption, null);
    }

    //------------------------------------------------------------------------
    // Private Methods
    //

    private void _SwitchState(OrderFormMode nNewState)
    {
      // Because of this check, the first call must use a state other than the default field value
      // to lay out the buttons.
      if (nNewState != m_nState)
      {
        m_nState = nNewState;

        m_aCancelButton.Visibility = ViewStates.Visible;

        switch (m_nState)
        {
          case OrderFormMode.NewOrder:
          case OrderFormMode.EditOrder:
            m_aEditButton.Visibility = ViewStates.Gone;
            m_aOKButton.Visibility = ViewStates.Visible;
            m_aOrderFooterView.Visibility = ViewStates.Gone;

            m_aForm.FormEnabled = true;
            break;

          case OrderFormMode.ConfirmOrder:
            m_aEditButton.Visibility = ViewStates.Visible;
            m_aOKButton.Visibility = ViewStates.Gone;
            m_aOrderFooterView.Visibility = ViewStates.Visible;

            m_aSaveButton.Visibility = ViewStates.Visible;
            m_aSaveButton.Enabled = m_aOrder.CanSaveOrder(m_nOrderType);

            m_aSendButton.Visibility = ViewStates.Visible;
            m_aSendButton.Enabled = m_aOrder.CanSubmitOrder(m_nOrderType);

            m_aForm.FormEnabled = false;
            break;

          case OrderFormMode.ShowOrder:
            m_aEditButton.Visibility = ViewStates.Visible;
            m_aOKButton.Visibility = ViewStates.Gone;
            m_aOrderFooterView.Visibility = ViewStates.Visible;

            // Invisible rather than Gone keeps the footer layout the same width as in confirm
            // mode.
            m_aSaveButton.Visibility = ViewStates.Invisible;
            m_aSaveButton.Enabled = false;

            m_aSendButton.Visibility = ViewStates.Visible;
            m_aSendButton.Enabled = m_aOrder.CanSubmitOrder(m_nOrderType);

            m_aForm.FormEnabled = false;
            break;

          case OrderFormMode.CancelOrder:
            m_aEditButton.Visibility = ViewStates.Gone;
            m_aOKButton.Visibility = ViewStates.Gone;
            m_aOrderFooterView.Visibility = ViewStates.Visible;

            m_aSaveButton.Visibility = ViewStates.Invisible;
            m_aSaveButton.Enabled = false;

            m_aSendButton.Visibility = ViewStates.Visible;
            m_aSendButton.Enabled = m_aOrder.CanSubmitOrder(m_nOrderType);

            m_aForm.FormEnabled = false;
            break;

          case OrderFormMode.Null:
          case OrderFormMode.Disposed:
            break;
        }

        // The OK button's enabling follows the form's acceptability only in the two editing
        // states.
        _Acceptable();
      }
    }

    private void _Acceptable()
    {
      switch (m_nState)
      {
        case OrderFormMode.NewOrder:
        case OrderFormMode.EditOrder:
          _EnableButton(m_aOKButton, m_aForm.FormAcceptable);
          break;

        default:
          _EnableButton(m_aOKButton, false);
          break;
      }
    }

    /// <summary>
    /// Dimmed to alpha 96 of 255 when disabled so the state can be seen on an image button.
    /// </summary>
    private static void _EnableButton(View aButton, bool fEnabled)
    {
      var aImageButton = aButton as ImageButton;
      // The view must be an ImageButton.
      aImageButton.Enabled = fEnabled;
      aImageButton.SetAlpha((fEnabled) ? 255 : 96);
    }
  }
}
