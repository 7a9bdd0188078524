/*
 * Opens the credential or selection dialog for a caller and routes the result back to the caller's
 * callback. Each method first stores the callback in the activity-scoped AuthCallbackViewModel,
 * where the fragment looks it up.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;

using Galvira.AppBase;

namespace Galvira.AuthUI {
public class AuthUI: ViewModel, IAuthUI {

	public AuthUI(FragmentActivity aParentActivity) {
		m_aParentActivity = aParentActivity;
		}

	public void GetCredentials(IAuthCallback aCallback, AuthCredential aCredential) {
		// Only one callback is held, so a newer request replaces the callback of an earlier one
		// still pending.
		var aViewModel = AndroidX.Lifecycle.ViewModelProviders.Of(m_aParentActivity).Get(Java.Lang.Class.FromType(typeof(AuthCallbackViewModel))) as AuthCallbackViewModel;
		aViewModel.Callback = aCallback;
		AuthCredentialFragment.Show(m_aParentActivity.SupportFragmentManager, aCredential);
		}

	public void SelectObject(IAuthCallback aCallback, String sHeading, String sPrompt, Object aDefaultObject, Object[] vObjects) {
		var aViewModel = AndroidX.Lifecycle.ViewModelProviders.Of(m_aParentActivity).Get(Java.Lang.Class.FromType(typeof(AuthCallbackViewModel))) as AuthCallbackViewModel;
		aViewModel.Callback = aCallback;
		AuthSelectionFragment.Show(m_aParentActivity.SupportFragmentManager, sHeading, sPrompt, aDefaultObject, vObjects);
		}

/*
Implementation
*/

private AndroidX.Fragment.App.FragmentActivity m_aParentActivity;

}//end class

}//end namespace
