/*
 * Moves one order through a small state machine of form modes. NewOrder and EditOrder let the user
 * change the form. ConfirmOrder and ShowOrder show it read-only with send and save buttons in a
 * footer, and CancelOrder shows only the send button. ShowOrder creates the fragment with an
 * initial mode. OnCreateView builds the toolbar items and footer, then applies the mode through
 * _SetupState, which alone sets icons, menu visibility, footer buttons and form enabling. Footer
 * buttons submit to the outbox or save, then finish the host activity.
 */
using System;

using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Fragment.App;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;

using Galvira.BotUtil;
using Galvira.EBICS;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.AuthUI;
using Galvira.Forms;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Galvira.BankingForms
{
public class OrderFragment : FormFragmentBase 
{
	/// <summary>
	/// Action and extra key of the result Intent that asks the caller to send a submitted order at
	/// once. OrderDirectFragment uses the same keys.
	/// </summary>
	public const string INTENT_SENDORDER = "INTENT_SENDORDER";
	public const string INTENTEXTRA_SENDORDER_OID = "INTENTEXTRA_SENDORDER_OID";

	FormPanelImpl m_aForm;
	ISubmitOrder m_aOrder;
	OutboxOrderType m_nOrderType;
	/// <summary>
	/// The current mode. Apart from the initial value set by SetParam, it changes only through
	/// _SetupState.
	/// </summary>
	OrderFormMode m_nState;
	
	Toolbar m_aActionBar;
	IMenuItem m_aEditMenuItem, m_aOKMenuItem; 
	View m_aOrderFooterView;
	Button m_aSendButton, m_aSaveButton;

	public static void ShowOrder(Activity aParentActivity, int nRequestCode, 
	FormPanelImpl aOrderForm, 
	ISubmitOrder aOrder, 
	OutboxOrderType nOrderType,
	OrderFormMode nInitialState)
	{
	bool bShowAsDialog = (aParentActivity is FormActivity);

	OrderFragment aFragment = new OrderFragment();
	aFragment.SetParam(aOrderForm, aOrder, nOrderType, nInitialState);

	FormActivity.ShowFragment(aFragment, aParentActivity, nRequestCode, bShowAsDialog);
	}

	public void SetParam(FormPanelImpl aOrderForm, ISubmitOrder aOrder, 
	OutboxOrderType nOrderType, OrderFormMode nInitialState)
	{
	SetParam(aOrderForm, aOrder);

	m_aForm = aOrderForm;
	m_aOrder = aOrder;
	m_nOrderType = nOrderType;
	m_nState = nInitialState;
	}

	public override View OnCreateView(LayoutInflater aLayoutInflater, 
	ViewGroup aViewGroup, Bundle aBundle)
	{
	View aView = Bot.Inflate(aViewGroup, Resource.Layout.order);

	m_aActionBar = aView.FindViewById<Toolbar>(Resource.Id.actionbar);

	IMenu aOptionsMenu = m_aActionBar.Menu;

	m_aEditMenuItem = aOptionsMenu.Add(0, (int)ActionBarItemId.Edit, 0, Resource.String.formactivity_edit);
	m_aEditMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_edit));
	m_aEditMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
	// Both items start hidden, and _SetupState decides which one shows for the current mode.
	m_aEditMenuItem.SetVisible(false);
	m_aOKMenuItem = aOptionsMenu.Add(0, (int)ActionBarItemId.OK, 0, Resource.String.formactivity_ok);
	m_aOKMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_ok));
	m_aOKMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
	m_aOKMenuItem.SetVisible(false);

	// Footer
	m_aOrderFooterView = aView.FindViewById(Resource.Id.orderfooter);
	m_aSendButton = aView.FindViewById<Button>(Resource.Id.orderfooter_sendbutton);
	m_aSaveButton = aView.FindViewById<Button>(Resource.Id.orderfooter_savebutton);

	// The label shows whether orders go out immediately or wait in the outbox. It is read once per
	// view creation.
	m_aSendButton.Text = ModelSession.Singleton.Model.Settings.OutboxSendImmediately ? 
		GetString(Resource.String.orderfragment_send) : GetString(Resource.String.orderfragment_outbox);

	ViewGroup aFormViewGroup = aView.FindViewById<ViewGroup>(Resource.Id.form);
	m_aForm.FormCreate(this, aFormViewGroup, null);

	// Must run after the footer views and the form exist, because _SetupState touches all of them.
	_SetupState(m_nState);

	// Activity title
	m_aActionBar.Title = m_aForm.FormTitle;
	m_aForm.FormTitleChanged += delegate
	{
		m_aActionBar.Title = m_aForm.FormTitle;
	};

	m_aActionBar.NavigationClick += ActionBar_NavigationClick;
	m_aActionBar.MenuItemClick += ActionBar_MenuItemClick;
	m_aSendButton.Click += SendButton_Click;
	m_aSaveButton.Click += SaveButton_Click;

	return aView;
	}

	public override bool BackPressed() 
	{
	// In EditOrder, back discards the changes by refilling the form from the order, returns to
	// ShowOrder and consumes the press. In any other mode, false lets the host handle it.
	if (m_nState == OrderFormMode.EditOrder)
	{
		m_aForm.FormFillIn(m_aOrder);
		_SetupState(OrderFormMode.ShowOrder);
		return true;
	}
	else
	{
		return false;
	}
	}

	public override void FormRevalidated()
	{
	_Acceptable();
	}

	public override void FormSubmitted()
	{
	// Validation runs before any mode change, so an invalid NewOrder never reaches ConfirmOrder
	// and an invalid edit stays in EditOrder.
	string sError = m_aOrder.ValidateOrder(m_nOrderType);
	if (sError != null)
	{
		BotDialogs.Alert(Activity, sError, Android.Resource.String.DialogAlertTitle);
		return;
	}

	switch (m_nState)
	{
	case OrderFormMode.NewOrder: 
		_SetupState(OrderFormMode.ConfirmOrder);
		break;

	case OrderFormMode.EditOrder:
		// When saving is not allowed the edit is not stored, but the fragment still returns to
		// ShowOrder.
		if (m_aOrder.CanSaveOrder(m_nOrderType))
		{
			m_aOrder.SaveOrder(m_nOrderType);
		}
		_SetupState(OrderFormMode.ShowOrder);
		break;
	}
	}

	private void ActionBar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e) 
	{
	// In EditOrder, the navigation icon cancels only the edit, as back does. Every other mode
	// cancels the whole form.
	switch (m_nState)
	{
	case OrderFormMode.EditOrder:
		m_aForm.FormFillIn(m_aOrder);
		_SetupState(OrderFormMode.ShowOrder);
		break;

	case OrderFormMode.NewOrder:
	case OrderFormMode.ConfirmOrder:
	case OrderFormMode.ShowOrder:
	case OrderFormMode.CancelOrder:
		FormCancelled();
		break;
	}
	}

	private void ActionBar_MenuItemClick(
	object sender,
	Toolbar.MenuItemClickEventArgs e)
	{
	switch ((ActionBarItemId)e.Item.ItemId)
	{
	case ActionBarItemId.Edit:
	{
		_OnEditClick();
	}
	break;
	case ActionBarItemId.OK:
	{
		_OnSaveClick();
	}
	break;
	}
	}
	
	private void _OnEditClick()
	{
	switch (m_nState)
	{
	// Edit from ConfirmOrder returns to NewOrder so the new order can be changed before confirming
	// again. From ShowOrder it enters EditOrder. Other modes ignore it, and the item is hidden in
	// those modes.
	case OrderFormMode.ConfirmOrder:
		_SetupState(OrderFormMode.NewOrder);
		break;
	case OrderFormMode.ShowOrder:
		_SetupState(OrderFormMode.EditOrder);
		break;
	}
	}
	
	private void _OnSaveClick()
	{
	switch (m_nState)
	{
	// OK is visible only in these two modes, and it submits through the form.
	case OrderFormMode.NewOrder:
	case OrderFormMode.EditOrder:
		m_aForm.FormSubmit(false);
		break;
	}
	}

	private void SendButton_Click(object sender, EventArgs e)
	{
	// NewOrder and EditOrder are ignored here, and the footer holding this button is hidden in
	// those modes.
	switch (m_nState)
	{
	case OrderFormMode.ShowOrder:
	case OrderFormMode.ConfirmOrder:
	case OrderFormMode.CancelOrder:
		{
		string sError = m_aOrder.ValidateOrder(m_nOrderType);
		if (sError != null)
		{
			BotDialogs.Alert(Activity, sError, Android.Resource.String.DialogAlertTitle);
			return;
		}

		// If CanSubmitOrder is false or SubmitOrder returns null, nothing happens and the fragment
		// stays open.
		if (m_aOrder.CanSubmitOrder(m_nOrderType))
		{
			OutboxOrder aSubmittedOrder = m_aOrder.SubmitOrder(ModelSession.Singleton.Model.Outbox, m_nOrderType);
			if (aSubmittedOrder != null)
			{
			Intent aResult = null;
			// With immediate sending on, the result carries the new order's OID as a string for
			// the caller. Otherwise the result has no data.
			if (ModelSession.Singleton.Model.Settings.OutboxSendImmediately)
			{
				aResult = new Intent(INTENT_SENDORDER);
				aResult.PutExtra(INTENTEXTRA_SENDORDER_OID, aSubmittedOrder.OID.ToString());
			}

			Activity.SetResult(Result.Ok, aResult);
			Activity.Finish();
			}
		}
		break;
		}
	}
	}

	private void SaveButton_Click(object sender, EventArgs e)
	{
	switch (m_nState)
	{
	// Saving from the footer works only in ConfirmOrder, the one mode where the save button is
	// shown. It stores the order and closes with Ok but no Intent.
	case OrderFormMode.ConfirmOrder:
	{
		if (m_aOrder.CanSaveOrder(m_nOrderType))
		{
		m_aOrder.SaveOrder(m_nOrderType);
		Activity.SetResult(Result.Ok);
		Activity.Finish();
		}
		break;
	}
	}
	}

	private void _SetupState(OrderFormMode nNewState)
	{
	// The mode is stored before the layout switch so that _Acceptable at the end sees the new
	// mode.
	m_nState = nNewState;

	// Layout
	switch (m_nState)
	{
	case OrderFormMode.NewOrder:
	case OrderFormMode.EditOrder:
		m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_cancel);
		m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_cancel);
		m_aEditMenuItem.SetVisible(false);
		m_aOKMenuItem.SetVisible(true);

		m_aOrderFooterView.Visibility = ViewStates.Gone;
		m_aForm.FormEnabled = true;
		break;

	case OrderFormMode.ConfirmOrder: 
		m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_cancel);
		m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_cancel);
		m_aEditMenuItem.SetVisible(true);
		m_aOKMenuItem.SetVisible(false);
			
		m_aOrderFooterView.Visibility = ViewStates.Visible;

		// Invisible, unlike Gone, keeps the button's space in the footer when saving is not
		// allowed. Enabled is set to match.
		m_aSaveButton.Visibility = m_aOrder.CanSaveOrder(m_nOrderType) ? 
			ViewStates.Visible : ViewStates.Invisible;
		m_aSaveButton.Enabled = m_aOrder.CanSaveOrder(m_nOrderType);
			
		m_aSendButton.Visibility = ViewStates.Visible;
		m_aSendButton.Enabled = m_aOrder.CanSubmitOrder(m_nOrderType);

		m_aForm.FormEnabled = false;
		break;

	case OrderFormMode.ShowOrder: 
		// ShowOrder is the only mode that shows a back icon with a close description instead of
		// cancel.
		m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_back);
		m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_close);
		m_aEditMenuItem.SetVisible(true);
		m_aOKMenuItem.SetVisible(false);

		m_aOrderFooterView.Visibility = ViewStates.Visible;

		m_aSaveButton.Visibility = ViewStates.Invisible;
		m_aSaveButton.Enabled = false;

		m_aSendButton.Visibility = ViewStates.Visible;
		m_aSendButton.Enabled = m_aOrder.CanSubmitOrder(m_nOrderType);

		m_aForm.FormEnabled = false;
		break;
	
	case OrderFormMode.CancelOrder: 
		m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_cancel);
		m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_cancel);
		m_aEditMenuItem.SetVisible(false);
		m_aOKMenuItem.SetVisible(false);

		m_aOrderFooterView.Visibility = ViewStates.Visible;

		m_aSaveButton.Visibility = ViewStates.Invisible;
		m_aSaveButton.Enabled = false;

		m_aSendButton.Visibility = ViewStates.Visible;
		m_aSendButton.Enabled = m_aOrder.CanSubmitOrder(m_nOrderType);

		m_aForm.FormEnabled = false;
		break;
	}
	
	// Re-run after every mode change, because OK's enabled state depends on the mode as well as
	// the form.
	_Acceptable();
	}

	private void _Acceptable()
	{
	switch (m_nState)
	{
	// Only allow OK for edit-state
	case OrderFormMode.NewOrder:
	case OrderFormMode.EditOrder: 
		// For example, in EditOrder with a form that is not acceptable, OK is visible but disabled
		// until a revalidation finds the form acceptable.
		m_aOKMenuItem.SetEnabled(m_aForm.FormAcceptable);
		break;
	case OrderFormMode.CancelOrder:
	default:
		// ConfirmOrder and ShowOrder also fall here, so OK is disabled in every mode where it is
		// hidden.
		m_aOKMenuItem.SetEnabled(false);
		break;
	}
	}
} // class
} // namespace
