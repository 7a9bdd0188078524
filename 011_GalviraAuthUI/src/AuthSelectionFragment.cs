/*
 * Shows a modal list of objects, lets the user pick one, and reports the pick, or null on cancel.
 * Show passes the heading, prompt and list through Init into static fields before adding the
 * fragment. OnCreateView reads those fields back, and _SelectObjectFinished clears them. The
 * result goes first to the callback held in the activity's AuthCallbackViewModel, then to the
 * activity itself if it implements IAuthCallback, so both can be notified.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;

#pragma warning disable 0168    // unused variable

namespace Galvira.AuthUI {

public class AuthSelectionFragment: AndroidX.Fragment.App.DialogFragment {

	public const String TAG = "AuthSelectionFragment";

	public static void Show(AndroidX.Fragment.App.FragmentManager aFragmentManager, String sHeading, String sPrompt, Object aDefaultObject, Object[] vObjects) {
		AuthSelectionFragment aAuthSelectionFragment = new AuthSelectionFragment();
		aAuthSelectionFragment.Init(sHeading, sPrompt, aDefaultObject, vObjects);
		FragmentTransaction aFragmentTransaction = aFragmentManager.BeginTransaction();
		aFragmentTransaction.Add(aAuthSelectionFragment, TAG);
		// Commits even after the activity has saved its state, so the dialog can still be
		// requested at that point.
		aFragmentTransaction.CommitAllowingStateLoss();
		}

	public override void OnStart() {
		// Taps outside do not close the dialog; back still cancels it, which reports null through
		// OnCancel.
		Dialog.SetCanceledOnTouchOutside(false);
		base.OnStart();
		}

	public override View OnCreateView(LayoutInflater aInflater, ViewGroup aViewGroup, Bundle aSavedInstanceState) {
		View aRootView = aInflater.Inflate(Resource.Layout.authselectionfragment, aViewGroup, false);
		aRootView.FindViewById<TextView>(Android.Resource.Id.Title).Text = g_sSelectionHeading;
		aRootView.FindViewById<TextView>(Resource.Id.onlinebankingactivity_selectionprompt).Text = g_sSelectionPrompt;
		ListView aListView = aRootView.FindViewById<ListView>(Android.Resource.Id.List);
		// After a selection the statics are null, so a recreated view shows an empty list instead
		// of throwing.
		ArrayAdapter aArrayAdapter = new ArrayAdapter(aInflater.Context, Resource.Layout.authselectionitem, g_vSelectionObjects ?? new Object[0]);
		aListView.Adapter = aArrayAdapter;
		aListView.ItemClick += SelectionListView_ItemClick;
		return aRootView;
		}
	public override void OnDestroyView() {
		Dialog?.SetDismissMessage(null);   
		base.OnDestroyView();
		}

	public override void OnCancel(IDialogInterface aDialog) {
		_SelectObjectFinished(null);
		base.OnCancel(aDialog);
		}

	private void SelectionListView_ItemClick(Object sender, AdapterView.ItemClickEventArgs e) {
		// Position indexes the same array the adapter was built from.
		Object anObject = g_vSelectionObjects[e.Position];
		_SelectObjectFinished(anObject);
		DismissAllowingStateLoss();
		}
	private void _SelectObjectFinished(Object aObject) {
		IAuthCallback aCallback;
		// AuthUI stores this callback before showing the dialog. The result is null when no view
		// model or callback is found.
		aCallback = (AndroidX.Lifecycle.ViewModelProviders.Of(Activity)?.Get(Java.Lang.Class.FromType(typeof(AuthCallbackViewModel))) as AuthCallbackViewModel)?.Callback;
		if (aCallback != null) {
			aCallback.SelectObjectFinished(aObject);
			}
		aCallback = (Activity as IAuthCallback);
		if (aCallback != null) {
			aCallback.SelectObjectFinished(aObject);
			}
		g_sSelectionHeading = null;
		g_sSelectionPrompt = null;
		g_vSelectionObjects = null;
		}


/*
Implementation
*/

public void Init(String sHeading, String sPrompt, Object aDefaultObject, Object[] vObjects) {
	g_sSelectionHeading = sHeading;
	g_sSelectionPrompt = sPrompt;
	g_vSelectionObjects = vObjects;
	// Drops the system title because the layout supplies its own title view.
	SetStyle((int)StyleNoTitle, 0);
	}

/// <summary>
/// These are static, so one set of values is shared by every instance and outlives a recreated
/// fragment.
/// </summary>
private static String g_sSelectionHeading;
private static String g_sSelectionPrompt;
private static Object[] g_vSelectionObjects;

}//end class

}//end namespace
