/*
 * Hosts the full-screen docket that OnlineBankingImpl starts for a result when a script is modal
 * or the main screen has no docket slot. It localizes its context to the app's current locale and
 * places one OnlineDocketFragment under a fixed tag. It relays back presses to that fragment,
 * permission results to the AuthHHD handler, and credential and selection outcomes to the script
 * that OnlineBankingImpl.OnRunScript made current. The fragment's _Close sets the activity result
 * and finishes this activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.BotUtil;
using Galvira.FinModel;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Galvira.BankingForms {

[Activity(Theme = "@style/onlinebankingactivity")]
public class OnlineDocketActivity : AppCompatActivity, IAuthCallback {

	private const string TAG_ONLINEDOCKETFRAGMENT = "OnlineDocketFragment";

	protected override void AttachBaseContext(Context aBaseContext) {
		// The cast needs the app singleton to be an AppImpl; any other type throws
		// InvalidCastException before the base context is attached.
		AppImpl aApp = (AppImpl)App.Singleton;
		// With no current locale the base context is attached unchanged.
		if (aApp.CurrentLocale != null) {
			aBaseContext = Bot.LocalizeContext(
				aBaseContext,
				aApp.CurrentLocale
				);
			}

		base.AttachBaseContext(aBaseContext);
		}


	protected override void OnCreate(Bundle aSavedInstanceState) {
		base.OnCreate(aSavedInstanceState);

		SetContentView(Resource.Layout.onlinedocketactivity);

		// On recreation the fragment manager restores the tagged fragment by itself, so adding it
		// again here would stack a second docket.
		if (aSavedInstanceState == null) {
			OnlineDocketFragment aFragment = new OnlineDocketFragment();
			FragmentTransaction aTransaction = SupportFragmentManager.BeginTransaction();
			aTransaction.Replace(Resource.Id.onlinedocketactivity_root, aFragment, TAG_ONLINEDOCKETFRAGMENT);
			aTransaction.Commit();
			}
		}


	protected override void OnDestroy() {
		base.OnDestroy();

		// IsFinishing is false on a configuration change, so the AuthHHD state is discarded only
		// when the activity is really closing.
		if (IsFinishing) {
			AuthHHD.DiscardAuthHHD();
			}
		}


	public override void OnRequestPermissionsResult(
		int nRequestCode,
		string[] vsPermissions,
		[GeneratedEnum] Permission[] vnGrantResults
		)
	{
		if (AuthHHD.TheHHD != null) {
			AuthHHD.TheHHD.OnRequestPermissionsResult(
				nRequestCode,
				vsPermissions,
				vnGrantResults
				);
			}

		base.OnRequestPermissionsResult(nRequestCode, vsPermissions, vnGrantResults);
		}

	// AndroidX.AppCompat.App.AppCompatActivity overrides =====================

	public override void OnBackPressed() {
		// Base is never called, so the back key cannot finish the activity directly; the fragment
		// decides between cancelling the script and closing.
		OnlineDocketFragment aDocketFragment = (OnlineDocketFragment)
			SupportFragmentManager.FindFragmentByTag(
				TAG_ONLINEDOCKETFRAGMENT
			);

		if (aDocketFragment != null) {
			aDocketFragment.CancelOrClose();
			}
		}

	// IAuthCallback membersn  =====================

	public void GetCredentialFinished(
		bool fSuccess,
		bool fFromHHD
		)
	{
		// The license unlock happens only when the credential succeeded and came from the HHD; the
		// script is told the outcome in every case.
		if (fSuccess & fFromHHD)  {
			ModelLicense.Singleton.UnlockRSCT();
			}

		OnlineBankingImpl.CurrentScript.GetCredentialFinished(fSuccess);
		}

	public void SelectObjectFinished(object aObject) {
		OnlineBankingImpl.CurrentScript.SelectObjectFinished(aObject);
		}

	}
}
