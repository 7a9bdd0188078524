/*
 * Compact status bar that OnlineBankingImpl puts into the main screen's docket slot for non-modal
 * scripts. On view creation it binds its widgets, paints the current state and then registers as
 * the docket proxy's TargetDocket, so script events arrive through the IOnlineDocket methods;
 * OnDestroyView undoes each step. Every event re-reads OnlineBankingImpl.CurrentScript and
 * repaints through _UpdateState, which also holds BotSecureActivity's timeout off only while a
 * script runs. Closing removes the fragment and calls OnDocketClosed, which clears the shared
 * static state.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Galvira.AuthUI;
using Galvira.BotUtil;
using Galvira.FinModel;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Galvira.BankingForms {
/// <summary>
/// A mini docket status bar view.
/// </summary>

public class OnlineDocketBar : Fragment, IOnlineDocket {

	public override View OnCreateView(LayoutInflater aInflater, ViewGroup aContainer, Bundle aSavedInstanceState) {
		View aView = aInflater.Inflate(Resource.Layout.onlinedocketbar, aContainer, false);

		m_aIconSource = new StatusIconSource(aContainer.Context);
		m_aProgressBar = aView.FindViewById<ProgressBar>(Resource.Id.onlinedocket_progressbar);
		m_aWorstIconImageView = aView.FindViewById<ImageView>(Resource.Id.onlinedocket_progressicon);
		m_aProgressTextView = aView.FindViewById<TextView>(Resource.Id.onlinedocket_progresstext);

		// Get control from xml forma tand hook up any events.
		m_aCancelButton = aView.FindViewById(Resource.Id.onlinedocket_cancelbutton);
		m_aCancelButton.Click += CancelButton_Click;

		// Runs before subscribing and after all four widget fields are set, because _UpdateState
		// writes to each of them.
		_UpdateState();

		// Subscribe as the target docket.
		m_aDocketProxy = OnlineBankingImpl.DocketProxy;
		// From here on script events are routed to this fragment instead of being held by the
		// proxy.
		m_aDocketProxy.TargetDocket = this;

		return aView;
		}


	public override void OnDestroyView() {	
		// We no longer need to keep the docket tethered to external APIs that
		// have a longer lifetime, so as a precaution cancel all callbacks.

		BotSecureActivity.SuppressTimeout = false;

		m_aIconSource = null;
		m_aProgressBar = null;
		m_aWorstIconImageView = null;
		m_aProgressTextView = null;

		// Unsubscribe from console controls.
		m_aCancelButton.Click -= CancelButton_Click;
		m_aCancelButton = null;

		// Unsubscribe as the target docket.
		m_aDocketProxy.TargetDocket = null;
		m_aDocketProxy = null;


		base.OnDestroyView();
		}

	// IOnlineDocket members ==================================================

	public void Append(OnlineDocketIcon nIcon, string sText) {
		// The icon and text arguments are not shown here; the bar only displays the script's
		// current or worst item, read again in _UpdateState.
		_UpdateState();
		}

	public void Cancel() {
		_UpdateState();
		}

	public void Finish(bool fClose) {
		_UpdateState();

		// Throw up a trace if it's risky!
		OnlineScript aScript = OnlineBankingImpl.CurrentScript;
		// A worst item of Warning or higher plus a saved trace closes the bar and then opens the
		// trace screen; otherwise it only closes. fClose is not consulted, so Finish always closes
		// the bar.
		if (aScript != null && aScript.WorstDocketItem.Icon >= OnlineDocketIcon.Warning && aScript.SavedTrace != null) {
			_Close();
			OnlineTraceActivity.ShowTrace((Activity)(base.Activity), 18193, aScript.SavedTrace);
			}
			else {
			_Close();
			}
		}

	public void GetCredential(AuthCredential aCredential) {
		// The credential dialog reports back to the host activity, so a host that does not
		// implement IAuthCallback fails here before any dialog is shown.
		if (! (Activity is IAuthCallback)) {
			throw new ApplicationException("Activity must implement IAuthActivityCallback!");
			}

		AuthCredentialFragment.Show(
			ParentFragmentManager,
			aCredential
			);
		}

	public void PlaySound(OnlineDocketSound nSound) {
		OnlineBankingImpl.PlaySound(Activity, nSound);
		}

	public void SelectObject(string sHeading, string sPrompt, object aDefaultObject, object[] vObjects) {
		if (! (Activity is IAuthCallback)) {
			throw new ApplicationException("Activity must implement IAuthActivityCallback!");
			}

		AuthSelectionFragment.Show(
			ParentFragmentManager,
			sHeading,
			sPrompt,
			aDefaultObject,
			vObjects
			);
		}

	// Helper methods =========================================================

	void _Close() {
		// CommitAllowingStateLoss lets the bar be removed even after the host activity has saved
		// its state.
		FragmentTransaction aTransaction = ParentFragmentManager.BeginTransaction();
		aTransaction.Remove(this);
		aTransaction.CommitAllowingStateLoss();

		OnlineBanking aBanking = OnlineBankingImpl.CurrentBanking;
		// Notifying OnlineBanking clears CurrentScript, CurrentBanking and DocketProxy, so later
		// repaints fall into the no-script branch.
		if (aBanking != null) {
			aBanking.OnDocketClosed(EventArgs.Empty);
			}
		}

	/// <summary>
	/// Three cases: no script shows a tap-to-close text; Completed or Exception shows the worst
	/// item's icon and text; anything else counts as running and shows the progress bar with the
	/// current item.
	/// </summary>
	void _UpdateState() {
		OnlineScript aScript = OnlineBankingImpl.CurrentScript;
		if (aScript == null) {
			BotSecureActivity.SuppressTimeout = false;
			m_aProgressBar.Visibility = ViewStates.Gone;
			m_aWorstIconImageView.Visibility = ViewStates.Gone;
			m_aProgressTextView.Text = GetString(Resource.String.onlinedocket_taptoclose);
			m_aCancelButton.Visibility = ViewStates.Visible;
			return;
			}

		if (aScript.DocketState == OnlineDocketState.Completed
				||
			aScript.DocketState == OnlineDocketState.Exception)
			{
			BotSecureActivity.SuppressTimeout = false;
			m_aProgressBar.Visibility = ViewStates.Gone;
			m_aWorstIconImageView.Visibility = ViewStates.Visible;
			m_aWorstIconImageView.SetImageDrawable(m_aIconSource.GetDocketIcon(aScript.WorstDocketItem.Icon));
			m_aProgressTextView.Text = aScript.WorstDocketItem.ToString();
			m_aCancelButton.Visibility = ViewStates.Visible;

			return;
			}

		// Only the running state suppresses the secure-activity timeout; both other branches turn
		// it back on.
		BotSecureActivity.SuppressTimeout = true;
		m_aProgressBar.Visibility = ViewStates.Visible;
		m_aWorstIconImageView.Visibility = ViewStates.Gone;
		m_aProgressTextView.Text = aScript.CurrentDocketItem.Text;
		// Once a cancel has been requested the button is hidden, so a second request cannot be
		// made while the script winds down.
		m_aCancelButton.Visibility = aScript.CancelFlag ? ViewStates.Gone : ViewStates.Visible;
		}

	void CancelButton_Click(object sender, EventArgs e) {
		OnlineScript aScript = OnlineBankingImpl.CurrentScript;
		// The same button closes the bar when there is no script or it has completed; in any other
		// state, including Exception, it asks the script to cancel.
		if (aScript == null || aScript.DocketState == OnlineDocketState.Completed) {
			_Close();
			return;
			}

		aScript.CancelScript();
		}

	StatusIconSource m_aIconSource;
	ProgressBar m_aProgressBar;
	ImageView m_aWorstIconImageView;
	TextView m_aProgressTextView;
	View m_aCancelButton;
	OnlineDocketProxy m_aDocketProxy;
	}

}
