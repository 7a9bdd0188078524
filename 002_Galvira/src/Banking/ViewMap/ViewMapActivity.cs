/*
 * Hosts the bank map screen and gives the fragment inside it access to the toolbar menu. OnCreate
 * inflates the layout and sets up the toolbar's title, back icon and navigation handler. On the
 * first creation only, it places a ViewMapFragment into the viewmap_fragment container. Through
 * IViewMenu, the fragment adds toolbar items and later changes their title and icon. Pressing the
 * navigation icon ends the activity with result Ok.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;

using Android.Gms.Maps;
using Android.Locations;
using Android.Gms.Maps.Model;

using Galvira.FinModel;

using Galvira.Banking.Views;

namespace Galvira.Banking.ViewMap
{
	//===========================================================
	// class ViewMapActivity (activity)
	//===========================================================

	[Activity (Name="galvira.banking.viewmap.ViewMapActivity")]
	public class ViewMapActivity : Android.Support.V7.App.AppCompatActivity,
		IViewMenu
	{
		/// <summary>
		/// The toolbar created in OnCreate; AddMenuItem and UpdateMenuItem use it, so they only
		/// work after OnCreate has run.
		/// </summary>
		Android.Support.V7.Widget.Toolbar m_aActionBar;

		//-----------------------------------------------------------

		const int MENUGROUP_VIEWPRIVATE = 2;

		protected override void OnCreate(Bundle aBundle)
		{
			base.OnCreate (aBundle);

			SetContentView (Resource.Layout.viewmap_activity);

			m_aActionBar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.actionbar);
			m_aActionBar.SetTitle (Resource.String.viewmapactivity_title);
			m_aActionBar.NavigationIcon = Galvira.BotUtil.BotDrawable.CreateAppBarDrawable (m_aActionBar, Resource.Drawable.form_back);
			m_aActionBar.SetNavigationContentDescription (Resource.String.viewmapactivity_exit);
			m_aActionBar.NavigationClick += ActionBar_NavigationClick;
			
			// Begin code only executed first time activity was created

			if (aBundle == null) {
				// When aBundle is not null, the fragment manager restores the fragment under the
				// tag "ViewMapFragment", so adding it again would show a second copy.
				ViewMapFragment aFragment;

				aFragment = new ViewMapFragment ();
				Android.Support.V4.App.FragmentTransaction aFragmentTransaction = SupportFragmentManager.BeginTransaction ();
				aFragmentTransaction.Replace (Resource.Id.viewmap_fragment, aFragment, "ViewMapFragment");
				aFragmentTransaction.Commit ();
			}
		}

		//----------------------------------------------------------

		public IMenuItem AddMenuItem (string sTitle,
		                              int nItemId,
		                              int nIconResID,
		                              IMenuItemOnMenuItemClickListener aMenuItemClickListener)
		{
			// The item id is also used as its order, so items sort by id; for example, an item
			// with id 1 comes before one with id 2.
			IMenuItem aNewMenuItem = m_aActionBar.Menu.Add (MENUGROUP_VIEWPRIVATE, nItemId, nItemId, sTitle);
			// An icon id of 0 means no icon, so the item goes only to the overflow menu; with an
			// icon, it shows in the bar when there is room.
			if (nIconResID != 0) {
				aNewMenuItem.SetIcon (Galvira.BotUtil.BotDrawable.CreateAppBarDrawable (m_aActionBar, nIconResID));
				aNewMenuItem.SetShowAsAction (ShowAsAction.IfRoom);
			}
			else {
				aNewMenuItem.SetShowAsAction (ShowAsAction.Never);
			}
			aNewMenuItem.SetOnMenuItemClickListener (aMenuItemClickListener);

			return aNewMenuItem;
		}

		//----------------------------------------------------------

		public void UpdateMenuItem (IMenuItem aMenuItem,
		                            string sTitle,
		                            int nIconResID)
		{
			aMenuItem.SetTitle (sTitle);

			if (nIconResID != 0) {
				aMenuItem.SetIcon (Galvira.BotUtil.BotDrawable.CreateAppBarDrawable (m_aActionBar, nIconResID));
			}
			else {
				// Passing 0 removes the icon, but the item keeps the show-as-action mode set by
				// AddMenuItem.
				aMenuItem.SetIcon (null);
			}
		}

		//-----------------------------------------------------------

		private void ActionBar_NavigationClick (object sender,
		                                        Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e)
		{
			this.SetResult (Result.Ok);
			Finish();
		}
	}
}
