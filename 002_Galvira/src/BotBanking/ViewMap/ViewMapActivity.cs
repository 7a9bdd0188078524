/*
 * Hosts the map fragment under a toolbar and implements IViewMenu, so the fragment can put its own
 * items on that toolbar and change them later. OnCreate must run first, since both menu methods
 * use the toolbar it stores. Tapping the toolbar's navigation icon closes the activity with an OK
 * result.
 */
using System;
using Android.App;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Widget;
using AndroidX.Core;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Galvira.BotBanking.Views;
using Galvira.BotUtil;
using AndroidX.Fragment.App;
using Android.Views;

namespace Galvira.BotBanking.ViewMap
{
	[Activity(Name="galvira.banking.viewmap.ViewMapActivity")]
	public class ViewMapActivity : AppCompatActivity, IViewMenu
	{
		/*--------------------------------------------------------
		 * ViewMapActivity.Activity member overrides
		 *------------------------------------------------------*/

		protected override void OnCreate(Bundle aBundle)
		{
			base.OnCreate(aBundle);

			// Switch to main view
			SetContentView(Resource.Layout.viewmap_activity);

			// Initialize Toolbar
			m_aActionBar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.actionbar);
			m_aActionBar.SetTitle(Resource.String.viewmapactivity_title);
			m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_back);
			m_aActionBar.SetNavigationContentDescription(Resource.String.viewmapactivity_exit);
			m_aActionBar.NavigationClick += ActionBar_NavigationClick;

			// Load fragment the first time
			if (aBundle == null)
			{
				ViewMapFragment aListFragment = new ViewMapFragment();

				// The fragment is only added on a fresh start, because on recreation the fragment
				// manager restores the existing one and a second Replace would build a duplicate.
				FragmentTransaction aTransaction = SupportFragmentManager.BeginTransaction();
				aTransaction.Replace(Resource.Id.viewmap_fragment, aListFragment, "ViewMapFragment");
				aTransaction.Commit();
			}
		}

		/*--------------------------------------------------------
		 * IViewMenu implementation
		 *------------------------------------------------------*/

		public IMenuItem AddMenuItem(string sTitle, int nItemId, int nIconResID, IMenuItemOnMenuItemClickListener aMenuItemClickListener)
		{
			// The item id also serves as its sort order, so fragment items appear sorted by id
			// within this group.
			IMenuItem aMenuItem = m_aActionBar.Menu.Add(MENUGROUP_VIEWPRIVATE, nItemId, nItemId, sTitle);

			// An item with an icon goes on the bar when there is room, while a zero resource id
			// keeps the item in the overflow menu.
			if (nIconResID != 0)
			{
				aMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, nIconResID));
				aMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
			}
			else
			{
				aMenuItem.SetShowAsAction(ShowAsAction.Never);
			}

			aMenuItem.SetOnMenuItemClickListener(aMenuItemClickListener);
			return aMenuItem;
		}

		/// <summary>
		/// Only the title and icon change; the show-as-action mode chosen in AddMenuItem stays as
		/// it was, and an icon id of 0 clears the icon.
		/// </summary>
		public void UpdateMenuItem(IMenuItem aMenuItem, string sTitle, int nIconResID)
		{
			aMenuItem.SetTitle(sTitle);

			if (nIconResID != 0)
			{
				aMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, nIconResID));
			}
			else
			{
				aMenuItem.SetIcon(null);
			}
		}

		/*--------------------------------------------------------
		 * Event handlers
		 *------------------------------------------------------*/

		private void ActionBar_NavigationClick(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
		{
			SetResult(Result.Ok);
			Finish();
		}

		/*--------------------------------------------------------
		 * Private members
		 *------------------------------------------------------*/

		private AndroidX.AppCompat.Widget.Toolbar m_aActionBar;

		/// <summary>
		/// Group id for every item added through AddMenuItem.
		/// </summary>
		private const int MENUGROUP_VIEWPRIVATE = 2;
	}
}
