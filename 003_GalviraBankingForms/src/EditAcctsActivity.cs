/*
 * Hosts the account-editing screen: a toolbar with delete, help and sorting entries sits above a
 * ViewPager whose pages come from EditAcctsPagerAdapter. There is always an accounts page, and
 * unless ModelOEM.NoGroups is set there is also a groups page, with tabs and a floating button for
 * adding a group. Sorting is handled here, while delete and help are forwarded to whichever page
 * is current through IEditAcctsFragment. Pages call back into UpdateActionBar whenever their
 * checked items change, and the title and delete state are then recomputed from the current page's
 * CheckedItemCount.
 */
using System;
using System.Diagnostics;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;

using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Tabs;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BotUtil;

using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Galvira.BankingForms
{
    [Activity]
    public class EditAcctsActivity : BotSecureActivity
    {
        /// <summary>
        /// Menu ids for the activity toolbar; the page fragments receive MENUID_DELETE and
        /// MENUID_HELP unchanged through OnMenuItemClick and match on these same constants.
        /// </summary>
        internal const int MENUID_DELETE = 1;
        internal const int MENUID_HELP = 2;
        internal const int MENUID_SORTING = 3;

        private ViewPager m_aViewPager;
        private EditAcctsPagerAdapter m_aPagerAdapter;
        private Toolbar m_aActionBar;
        private IMenuItem m_aDeleteMenuItem;
        private IMenuItem m_aHelpMenuItem;
        private IMenuItem m_aSortingMenuItem;
        private FloatingActionButton m_aFAB;

        protected override void OnCreate(Bundle aBundle)
        {
            base.OnCreate(aBundle);
            SetContentView(Resource.Layout.editaccts_activity);

            m_aActionBar = FindViewById<Toolbar>(Resource.Id.actionbar);
            m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_back);
            m_aActionBar.SetNavigationContentDescription(Resource.String.editaccts_exit);

            // UpdateActionBar, first run from OnResume, enables this item only while the current
            // page has checked items.
            m_aDeleteMenuItem = m_aActionBar.Menu.Add(0, MENUID_DELETE, 1, Resource.String.editaccts_deletemenuitem);
            m_aDeleteMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_delete));
            m_aDeleteMenuItem.SetShowAsAction(ShowAsAction.Always);

            m_aHelpMenuItem = m_aActionBar.Menu.Add(0, MENUID_HELP, 2, Resource.String.editaccts_helpmenuitem);
            m_aHelpMenuItem.SetIcon(BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.ic_help));
            m_aHelpMenuItem.SetShowAsAction(ShowAsAction.IfRoom);

            // Sorting has no icon and is never shown as an action, so it appears only in the
            // overflow menu; its title comes from AcctSortPanel.MenuItem.Name rather than a
            // resource id.
            m_aSortingMenuItem = m_aActionBar.Menu.Add(0, MENUID_SORTING, 3, AcctSortPanel.MenuItem.Name);
            m_aSortingMenuItem.SetShowAsAction(ShowAsAction.Never);

            m_aActionBar.NavigationClick += new EventHandler<Toolbar.NavigationClickEventArgs>(ActionBar_NavigationClick);
            m_aActionBar.MenuItemClick += new EventHandler<Toolbar.MenuItemClickEventArgs>(ActionBar_MenuItemClick);

            m_aViewPager = FindViewById<ViewPager>(Resource.Id.editaccts_viewpager);
            // The adapter builds its page fragments once in its constructor and GetItem hands back
            // those same instances, which is what lets _GetCurrentFragment and
            // ViewPager_PageSelected reach the live pages through GetItem.
            m_aPagerAdapter = new EditAcctsPagerAdapter(this, SupportFragmentManager);
            m_aViewPager.Adapter = m_aPagerAdapter;
            m_aViewPager.PageSelected += new EventHandler<ViewPager.PageSelectedEventArgs>(ViewPager_PageSelected);

            TabLayout aTabLayout = FindViewById<TabLayout>(Resource.Id.editaccts_tablayout);
            // With NoGroups the adapter has a single page, so the tab strip is hidden instead of
            // linked; otherwise SetupWithViewPager fills the tabs from the adapter's page titles,
            // which needs the adapter assigned above first.
            if (ModelOEM.NoGroups)
            {
                aTabLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                aTabLayout.SetupWithViewPager(m_aViewPager);
            }

            m_aFAB = FindViewById<FloatingActionButton>(Resource.Id.fab);
            // The floating button only adds groups, so it is hidden when groups are disabled and
            // its click handler is attached only when they exist.
            if (ModelOEM.NoGroups)
            {
                m_aFAB.Visibility = ViewStates.Gone;
            }
            else
            {
              m_aFAB.Click += new System.EventHandler(FAB_Click);
            }
        }

        protected override void OnResume()
        {
            UpdateActionBar();
            base.OnResume();
        }

        /// <summary>
        /// Called from OnResume, on page changes and by the fragments whenever their adapter data
        /// changes. With nothing checked, the title reverts to the screen title and delete is
        /// disabled; with 3 checked items, for example, the title becomes "3" and delete is
        /// enabled. A null current fragment counts as zero checked.
        /// </summary>
        public void UpdateActionBar()
        {
            int nCheckedItemCount = 0;

            IEditAcctsFragment aFragment = _GetCurrentFragment();
            if (aFragment != null)
            {
                nCheckedItemCount = aFragment.CheckedItemCount;
            }

            if (nCheckedItemCount == 0)
            {
                m_aActionBar.SetTitle(Resource.String.editaccts_title);
                m_aDeleteMenuItem.SetEnabled(false);
            }
            else
            {
                m_aActionBar.Title = nCheckedItemCount.ToString();
                m_aDeleteMenuItem.SetEnabled(true);
            }
        }

        private void ActionBar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Sorting is the only item the activity handles itself, opening AcctSortPanel as a form in
        /// edit mode; every other id, delete and help among them, goes to the current page, whose
        /// switch ignores ids it does not list.
        /// </summary>
        private void ActionBar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            int nMenuItemID = e.Item.ItemId;

            switch (nMenuItemID)
            {
                case MENUID_SORTING:
                    {
                        AcctSortPanel aSortPanel = new AcctSortPanel(ModelSession.Singleton.Model);
                        FormActivity.ShowForm(this, 0, aSortPanel, null, FormMode.Edit);
                        break;
                    }

                default:
                    IEditAcctsFragment aFragment = _GetCurrentFragment();
                    if (aFragment != null)
                    {
                        aFragment.OnMenuItemClick(this, nMenuItemID);
                    }
                    break;
            }
        }

        private void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            // Pages differ in what is checked, so after the newly selected page is told it is
            // showing, the action bar is refreshed from that page's count.
            var aFragment = m_aPagerAdapter.GetItem(e.Position) as IEditAcctsFragment;
            if (aFragment != null)
            {
                aFragment.OnPageSelected(this);
            }

            UpdateActionBar();
        }

        private void FAB_Click(object sender, System.EventArgs e)
        {
            if (!ModelOEM.NoGroups)
            {
                // A fresh AcctGroup on the session model is opened in insert mode through
                // PaymentsImpl.
                var aGroup = new AcctGroup(ModelSession.Singleton.Model);

                Payments aPayments = new PaymentsImpl(aGroup.Model, this);
                aPayments.ShowGroup(aGroup, FormMode.Insert);
            }
        }

        private IEditAcctsFragment _GetCurrentFragment()
        {
            // The pager's current position maps straight to the adapter's cached fragment; the
            // cast yields null if that page is not an IEditAcctsFragment.
            int nPosition = m_aViewPager.CurrentItem;
            return (m_aPagerAdapter.GetItem(nPosition) as IEditAcctsFragment);
        }
    }
}
