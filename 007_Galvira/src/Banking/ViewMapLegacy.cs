/*
 * Hosts a ViewMapFragment inside the map view's layout. Setup adds the fragment under a fixed tag
 * unless one with that tag is already present, and teardown removes it again. Editing is disabled,
 * and no list object is ever returned for a position.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Banking.ViewMap;
using Galvira.Banking;

using Android.Content;
using Android.Graphics;
using Android.Views.Animations;
using Android.Support.V4.App;
using Android.Support.Design.Widget;


namespace Galvira.Banking
{
	public class ViewMapLegacy : ViewBase
	{
		private const string TAG = "ViewMapFragment";

		// ========================================================================
		public ViewMapLegacy(IMainActivityLegacy aMainActivity)
					: base(aMainActivity, ViewID.Map, Resource.Layout.viewmap_activity)
		{ }

		// ========================================================================
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			EnableEdit(false);

			FragmentManager aFragmentManager = Activity.SupportFragmentManager;
			// The tag lookup keeps a second map fragment from being added while one is already
			// attached.
			if (aFragmentManager.FindFragmentByTag(TAG) == null)
			{
				ViewMapFragment aViewMapFragment = new ViewMapFragment();
				FragmentTransaction aFragmentTransaction = aFragmentManager.BeginTransaction();
				aFragmentTransaction.Replace(Resource.Id.viewmap_fragment, aViewMapFragment, TAG);
				aFragmentTransaction.Commit();
			}
		}

		protected override void OnTeardown()
		{
			FragmentManager aFragmentManager = Activity.SupportFragmentManager;
			Fragment aViewMapFragment = aFragmentManager.FindFragmentByTag(TAG);
			if (aViewMapFragment != null)
			{
				FragmentTransaction aFragmentTransaction = aFragmentManager.BeginTransaction();
				aFragmentTransaction.Remove(aViewMapFragment);
				// CommitAllowingStateLoss lets the removal go through even after the activity has
				// saved its state, where Commit would throw.
				aFragmentTransaction.CommitAllowingStateLoss();
			}
		}

		protected override ModelObject OnGetObject(int nPosition)
		{ return null;  }

	}
}
