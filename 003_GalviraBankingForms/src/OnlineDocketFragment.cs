/*
 * Full docket screen inside OnlineDocketActivity: a toolbar with a Cancel item and a list of the
 * current script's docket items shown through OnlineDocketListAdapter. After building the view it
 * registers as the docket proxy's TargetDocket; Append rebuilds the list, while Cancel and Finish
 * refresh the toolbar or close. Closing sets the activity result read by the caller of
 * StartActivityForResult, finishes the activity and notifies the current OnlineBanking, which
 * clears the shared script state.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;
using Galvira.FinModel;
using AndroidX.AppCompat.Widget;
using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.BotUtil;
using Android.Graphics.Drawables;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Galvira.BankingForms {

/// <summary>
/// A docket scope view.
/// </summary>

public class OnlineDocketFragment : Fragment, IOnlineDocket {

	public override View OnCreateView(LayoutInflater aInflater, ViewGroup aViewGroup, Bundle aSavedInstanceState) {
		View aView = aInflater.Inflate(Resource.Layout.onlinebankingactivity_docket, aViewGroup, false);
		m_aActionBar = aView.FindViewById<Toolbar>(Resource.Id.actionbar);
		AppTypeface.SetTitle(m_aActionBar, Resource.String.onlinedocket_title);


		// Ask the action bar to show an item.

		IMenu aMenu = m_aActionBar.Menu;
		// The Cancel item is the only menu entry, so the click handler does not check the item id.
		m_aCancelMenuItem = aMenu.Add(0, 1, 1, Resource.String.onlinedocket_cancel);
		m_aCancelMenuItem.SetShowAsAction(ShowAsAction.Always);

		m_aActionBar.NavigationClick += ActionBar_NavigationClick;
		m_aActionBar.MenuItemClick += ActionBar_MenuItemClick;

		// Setup the list adapter.

		ListView aListView = aView.FindViewById<ListView>(Android.Resource.Id.List);
		m_aDocketListAdapter = new OnlineDocketListAdapter(aListView.Context);
		// CurrentScript is read without a null check, so the view has to be created while
		// OnRunScript's script is still current; the list receives an array copy of its items.
		m_aDocketListAdapter.SetItems(OnlineBankingImpl.CurrentScript.DocketItems.ToArray());
		aListView.Adapter = m_aDocketListAdapter;


		// Update the UI based upon the current docket state.

		_UpdateState();

		// Subscribe as the target docket.
		m_aDocketProxy = OnlineBankingImpl.DocketProxy;
		// Registering last ensures the list adapter and toolbar exist before the first script
		// event arrives.
		m_aDocketProxy.TargetDocket = this;

		return aView;
		}


	/// <summary>
	/// Only the proxy link is cleared; toolbar event handlers are not detached.
	/// </summary>
	public override void OnDestroyView() {	
		// We no longer need to keep the docket tethered to external APIs that
		// have a longer lifetime, so as a precaution cancel all callbacks.

		// Unsubscribe as the target docket.
		m_aDocketProxy.TargetDocket = null;

		base.OnDestroyView();
		}

	// HandleBackPressed ========================================================

	public void CancelOrClose() {
		// No script closes as Canceled; a completed script closes as Ok unless a cancel was
		// requested; otherwise a cancel request is sent and the screen stays open until the script
		// finishes.
		OnlineScript aScript = OnlineBankingImpl.CurrentScript;
		if (aScript == null) {
			_Close(Result.Canceled);
			return;
			}

		if (aScript.DocketState == OnlineDocketState.Completed) {
			_Close(aScript.CancelFlag ? Result.Canceled : Result.Ok);
			return;
			}

		aScript.CancelScript();
		}

	// Event handlers =========================================================

	private void ActionBar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e) {
		CancelOrClose();
		}

	/// <summary>
	/// Unlike CancelOrClose, a completed script always closes as Canceled here.
	/// </summary>
	private void ActionBar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e) {
		OnlineScript aScript = OnlineBankingImpl.CurrentScript;
		if (aScript == null || aScript.DocketState == OnlineDocketState.Completed) {
			_Close(Result.Canceled);
			return;
			}

		aScript.CancelScript();
		}

	// IOnlineDocket members ==================================================

	public void Append(OnlineDocketIcon nIcon, string sText) {
		// The whole list is rebuilt from the script's items on each append; the arguments
		// themselves are not used.
		if (m_aDocketListAdapter != null) {
			OnlineScript aScript = OnlineBankingImpl.CurrentScript;
			if (aScript != null) {
				m_aDocketListAdapter.SetItems(OnlineBankingImpl.CurrentScript.DocketItems.ToArray());
				}
			}
		}

	public void Cancel() {
		_UpdateState();
		}

	public void Finish(bool fClose) {
		// Finish(false) keeps the screen open in its completed look so the user can read the items
		// before dismissing.
		if (fClose) {
			_Close(Result.Ok);
			}
			else {
			_UpdateState();
			}
		}

	public void GetCredential(AuthCredential aCredential) {
		AuthCredentialFragment.Show(
			ParentFragmentManager,
			aCredential
			);
		}

	public void PlaySound(OnlineDocketSound nSound) {
		OnlineBankingImpl.PlaySound(Activity, nSound);
		}

	public void SelectObject(string sHeading, string sPrompt, object aDefaultObject, object[] vObjects) {
		AuthSelectionFragment.Show(
			ParentFragmentManager,
			sHeading,
			sPrompt,
			aDefaultObject,
			vObjects
			);
		}

	// Helper methods =========================================================

	void _Close(Result nActivityResult) {
		// The result goes back under request code 1001 or 1002, as chosen in
		// OnlineBankingImpl._OpenVisibleDocket.
		Activity.SetResult(nActivityResult);
		Activity.Finish();

		OnlineBanking aBanking = OnlineBankingImpl.CurrentBanking;
		if (aBanking != null) {
			aBanking.OnDocketClosed(EventArgs.Empty);
			}
	}

	private void _UpdateState() {
		OnlineScript aScript = OnlineBankingImpl.CurrentScript;
		if (aScript == null) {
			return;
			}

		// Only Running and Completed change the toolbar; Exception and any other state leave it as
		// it was.
		switch(aScript.DocketState) {
			case OnlineDocketState.Running:
				// Change icon to a full action bar.
				m_aActionBar.NavigationIcon = null;
				m_aCancelMenuItem.SetVisible(! aScript.CancelFlag);
				break;

			case OnlineDocketState.Completed:
				// Change icon to a dismiss X.
				m_aActionBar.NavigationIcon = BotDrawable.CreateAppBarDrawable(m_aActionBar, Resource.Drawable.form_cancel);

				m_aActionBar.SetNavigationContentDescription(Resource.String.onlinedocket_ok);

				// Hide "Cancel" command.
				m_aCancelMenuItem.SetVisible(false);
				break;
			}
		}


	// Private ================================================================

	private Toolbar m_aActionBar;
	private IMenuItem m_aCancelMenuItem;
	private OnlineDocketListAdapter m_aDocketListAdapter;
	OnlineDocketProxy m_aDocketProxy;
	}

}
