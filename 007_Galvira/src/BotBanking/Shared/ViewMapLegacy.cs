/*
 * Hosts a ViewMapFragment inside this view's layout and removes it again at teardown. The fragment
 * is tracked only by the TAG string in the activity's support fragment manager: setup adds one
 * only when none with that tag exists, and teardown removes whichever fragment carries the tag.
 * Editing is turned off, and no list objects are exposed.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Galvira;
using Galvira.FinModel;
using Galvira.BotUtil;
using Galvira.BotBanking.Shared;
using Galvira.BotBanking.ViewMap;

namespace Galvira.BotBanking.Shared
    {
    public class ViewMapLegacy : ViewBase
        {
        /// <summary>
        /// Both lookups use this tag, so it is what ties the fragment added in setup to the one
        /// removed in teardown.
        /// </summary>
        private const string TAG = "ViewMapFragment";
        public ViewMapLegacy(IMainActivityLegacy aMainActivity) : base(aMainActivity, ViewID.Map, Resource.Layout.viewmap_activity)
            {
            }
        //
        protected override void OnSetup(global::Android.Views.ViewGroup aViewLayout)
            {
            EnableEdit(false);
            //
            global::AndroidX.Fragment.App.FragmentManager aFragmentMgr = Activity.SupportFragmentManager;
            // This check stops a second map fragment from being added when one with the tag is
            // already registered.
            if (aFragmentMgr.FindFragmentByTag(TAG) == null)
                {
                ViewMapFragment aMapFragment = new ViewMapFragment();
                global::AndroidX.Fragment.App.FragmentTransaction aTrans = aFragmentMgr.BeginTransaction();
                // Replace puts the fragment into the viewmap_fragment container, displacing
                // whatever fragment was already there.
                aTrans.Replace(Resource.Id.viewmap_fragment, aMapFragment, TAG);
                aTrans.Commit();
                }
            }
        //
        protected override void OnTeardown()
            {
            global::AndroidX.Fragment.App.FragmentManager aFragmentMgr = Activity.SupportFragmentManager;
            global::AndroidX.Fragment.App.Fragment aFragment = aFragmentMgr.FindFragmentByTag(TAG);
            if (aFragment != null)
                {
                global::AndroidX.Fragment.App.FragmentTransaction aTrans = aFragmentMgr.BeginTransaction();
                aTrans.Remove(aFragment);
                // Unlike Commit, CommitAllowingStateLoss does not throw when the activity has
                // already saved its state; the removal is simply not kept in that saved state.
                aTrans.CommitAllowingStateLoss();
                }
            }
        //
        protected override ModelObject OnGetObject(int nPosition)
            {
            // No position maps to a model object on this view, so every lookup gets null.
            return null;
            }
        }
    }
