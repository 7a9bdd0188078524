/*
 * Edits an order and submits it in one step, with no separate confirmation screen. ShowOrder
 * builds the fragment, passes in the form and the order through SetParam, and hands it to
 * FormActivity. The fragment is shown as a dialog when the caller is itself a FormActivity. The OK
 * item's enabled state follows the form's acceptability through _Acceptable. A successful
 * submission finishes the host with Ok, adding an Intent with the order's OID when orders are sent
 * immediately.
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
using Galvira.FinModel;
using Galvira.Forms;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Galvira.BankingForms
{
// When form itself is the state
public class OrderDirectFragment : FormFragmentBase 
{
	FormPanelImpl m_aForm;
	ISubmitOrder m_aOrder;
	OutboxOrderType m_nOrderType;

	Toolbar m_aActionBar;
	IMenuItem m_aOKMenuItem; 

	public static void ShowOrder(Activity aParentActivity, int nRequestCode, 
	FormPanelImpl aOrderForm, 
	ISubmitOrder aOrder, 
	OutboxOrderType nOrderType)
	{
	bool bShowAsDialog = (aParentActivity is FormActivity);

	OrderDirectFragment aFragment = new OrderDirectFragment();
	aFragment.SetParam(aOrderForm, aOrder, nOrderType);

	FormActivity.ShowFragment(aFragment, aParentActivity, nRequestCode, bShowAsDialog);
	}

	public void SetParam(FormPanelImpl aOrderForm, ISubmitOrder aOrder, 
	OutboxOrderType nOrderType)
	{
	// The two-argument base SetParam is called first, and the same values are also kept in this
	// class's own fields.
	SetParam(aOrderForm, aOrder);

	m_aForm = aOrderForm;
	m_aOrder = aOrder;
	m_nOrderType = nOrderType;
	}

	public override View OnCreateView(LayoutInflater aLayoutInflater, 
	ViewGroup aViewGroup, Bundle aBundle)
	{
	View aView = Bot.Inflate(aViewGroup, Resource.Layout.orderdirect);

	m_aActionBar = aView.FindViewById<Toolbar>(Resource.Id.actionbar);
	m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_cancel);
	m_aActionBar.SetNavigationContentDescription(Resource.String.formactivity_cancel);

	IMenu aOptionsMenu = m_aActionBar.Menu;

	m_aOKMenuItem = aOptionsMenu.Add(0, (int)ActionBarItemId.OK, 0, Resource.String.formactivity_ok);
	m_aOKMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_ok));
	m_aOKMenuItem.SetShowAsAction(ShowAsAction.Always);
	m_aOKMenuItem.SetVisible(true);

	ViewGroup aFormViewGroup = aView.FindViewById<ViewGroup>(Resource.Id.form);
	// Builds the form's widgets into the form container, so m_aForm must already have been set by
	// SetParam.
	m_aForm.FormCreate(this, aFormViewGroup, null);

	m_aForm.FormEnabled = true;
		
	// Activity title
	m_aActionBar.Title = m_aForm.FormTitle;
	// Keeps the toolbar title in step whenever the form changes its title.
	m_aForm.FormTitleChanged += delegate
	{
		m_aActionBar.Title = m_aForm.FormTitle;
	};

	m_aActionBar.NavigationClick += ActionBar_NavigationClick;
	m_aActionBar.MenuItemClick += ActionBar_MenuItemClick;

	// Runs after the form is built and enabled, so the OK state reflects the form's initial
	// contents.
	_Acceptable();
	return aView;
	}

	public override void OnDestroyView()
	{
	// The handlers are detached and the references cleared. After this, _Acceptable would fail,
	// because it uses m_aOKMenuItem.
	if (m_aActionBar != null)
	{
		m_aActionBar.NavigationClick -= ActionBar_NavigationClick;
		m_aActionBar.MenuItemClick -= ActionBar_MenuItemClick;
		m_aActionBar = null;
	}
	m_aOKMenuItem = null;

	base.OnDestroyView();
	}

	public override bool BackPressed() 
	{
	// Returning false lets the host's default back handling proceed, since this fragment has no
	// inner mode to step back from.
	return false;
	}

	public override void FormRevalidated()
	{
	_Acceptable();
	}

	public override void FormSubmitted()
	{
	// A non-null string from ValidateOrder is an error message. It is shown in an alert and
	// nothing is submitted.
	string sError = m_aOrder.ValidateOrder(m_nOrderType);
	if (sError != null)
	{
		BotDialogs.Alert(Activity, sError, Android.Resource.String.DialogAlertTitle);
		return;
	}
	if (m_aOrder.CanSubmitOrder(m_nOrderType))
	{
		OutboxOrder aSubmittedOrder = m_aOrder.SubmitOrder(ModelSession.Singleton.Model.Outbox, m_nOrderType);
		// If SubmitOrder returns null, or CanSubmitOrder was false, the fragment stays open and
		// shows no message.
		if (aSubmittedOrder != null)
		{
		Intent aResult = null;
		if (ModelSession.Singleton.Model.Settings.OutboxSendImmediately)
		{
			aResult = new Intent(OrderFragment.INTENT_SENDORDER);
			aResult.PutExtra(OrderFragment.INTENTEXTRA_SENDORDER_OID, aSubmittedOrder.OID.ToString());
		}

		Activity.SetResult(Result.Ok, aResult);
		Activity.Finish();
		}
	}
	}

	private void ActionBar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e) 
	{
	FormCancelled();
	}

	private void ActionBar_MenuItemClick(
	object sender,
	Toolbar.MenuItemClickEventArgs e)
	{
	switch ((ActionBarItemId)e.Item.ItemId)
	{
	case ActionBarItemId.OK:
	{
		// OK submits through the form rather than calling the order directly.
		m_aForm.FormSubmit(false);
	}
	break;
	}
	}

	private void _Acceptable()
	{
	m_aOKMenuItem.SetEnabled(m_aForm.FormAcceptable);
	}
} // class
} // namespace
