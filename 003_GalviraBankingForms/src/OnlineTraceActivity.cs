/*
 * Shows one online trace in a two-tab pager and closes when the toolbar's navigation icon is
 * tapped. The trace is not put into the Intent; ShowTrace stores it in a static field just before
 * starting the activity. OnCreate reads that field and finishes at once if it is empty. A share
 * item is added only when a support email is configured, and it mails the trace.
 */
using System;

using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;

using Android.Graphics;

using Google.Android.Material.Snackbar;
using Google.Android.Material.Tabs;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.AppBase;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Galvira.BankingForms
{
[Android.App.Activity(Theme = "@style/onlinebankingactivity")]
public class OnlineTraceActivity : BotSecureActivity
{
	const int MENUID_SHARE = 1;

	private AndroidX.ViewPager.Widget.ViewPager m_aViewPager;

	private static OnlineTrace g_aCurrentTrace;

	public static void ShowTrace(Activity aParentActivity, int nRequestCode, OnlineTrace aTrace)
	{
		g_aCurrentTrace = aTrace;
		aParentActivity.StartActivityForResult(typeof(OnlineTraceActivity), nRequestCode);
	}

	protected override void OnCreate(Bundle aSavedInstanceState)
	{
	base.OnCreate(aSavedInstanceState);
		
	// Null when no trace was handed over through ShowTrace, or when an earlier instance cleared it
	// on finishing, so there is nothing to show.
	if (g_aCurrentTrace == null)
	{
		Finish();
		return;
	}
		
	SetContentView(Resource.Layout.onlinetracefragment);
	
	Toolbar aToolbar = FindViewById<Toolbar>(Resource.Id.actionbar);
	aToolbar.NavigationIcon = BotDrawable.CreateAppBarDrawable(aToolbar, Resource.Drawable.form_cancel);
	AppTypeface.SetTitle(aToolbar, Resource.String.onlinetraceactivity_title);
	
	aToolbar.NavigationClick += delegate
	{
		Finish();
	};
	aToolbar.MenuItemClick += ActionBar_MenuItemClick;

	if (AppEmail.HasSupportEmail)
	{
		IMenuItem aShareMenuItem = aToolbar.Menu.Add(0, MENUID_SHARE, 1, Resource.String.onlinetraceactivity_sharemenuitem);
		aShareMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
		aShareMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(aToolbar, Resource.Drawable.ic_menu_send));
	}

	m_aViewPager = FindViewById<AndroidX.ViewPager.Widget.ViewPager>(Resource.Id.onlinetracefragment_viewpager);
	// LoadTraceData runs once per creation, and the pager adapter hands its result to both tabs.
	m_aViewPager.Adapter = new OnlineTracePagerAdapter(this, SupportFragmentManager, g_aCurrentTrace.LoadTraceData());

	TabLayout aTabLayout = FindViewById<TabLayout>(Resource.Id.onlinetracefragment_tablayout);
	aTabLayout.SetupWithViewPager(m_aViewPager);
	}

	protected override void OnDestroy()
	{
	base.OnDestroy();
	// IsFinishing is false when the activity is destroyed for recreation, such as a rotation, so
	// the static trace survives for the next instance.
	if (IsFinishing)
	{
		g_aCurrentTrace = null;
	}
	}

	private void ActionBar_MenuItemClick(
	object sender, 
	Toolbar.MenuItemClickEventArgs e)
	{
	int menuitemid = e.Item.ItemId;
	switch (menuitemid)
	{
	case MENUID_SHARE:
		// A payments helper is built on the trace's own model for each click, with this activity
		// passed as the context.
		Payments aPayments = new PaymentsImpl(g_aCurrentTrace.Model, this);
		aPayments.HelpSendTraceByEMail(g_aCurrentTrace);
		break;
	}
	}
} // class
} // namespace
