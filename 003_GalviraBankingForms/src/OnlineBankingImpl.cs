using System;
using Android.App;
using Android.Content;
using AndroidX.Fragment.App;
using Galvira.AppBase;
using Galvira.AuthUI;
using Galvira.BotUtil;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Printing;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Galvira.BankingForms {

/// <summary>
/// Framework for performing online banking functions with a bank using different protocols.
/// </summary>

public class OnlineBankingImpl : OnlineBanking {
	public OnlineBankingImpl(Activity aActivity) {
		m_aActivity = aActivity;
		}

	/// <summary>
	/// Returns the current online banking instance or null if none is open.
	/// </summary>

	public static OnlineBanking CurrentBanking {
		get { return g_aCurrentBanking; }
		}

	/// <summary>
	/// Returns the current online script being performned or null if none is open.
	/// </summary>

	public static OnlineScript CurrentScript {
		get { return g_aCurrentScript; }
		}

	/// <summary>
	/// Returns the current docket object where input or output is taking place
	/// or null if none is open.
	/// </summary>

	public static OnlineDocketProxy DocketProxy {
		get { return g_aDocketProxy; }
		}

	/// <summary>
	/// See OnlineBanking.OnShowIniLetter().
	/// </summary>

	public override void OnShowIniLetter(ReportDocument aDocument) {
		FormPrinter.PrintReport(
			m_aActivity,
			aDocument,
			ReportPageFormat.DefaultPortraitA4
			);
		}

	// Protected methods ======================================================

	protected override bool OnRunScript(OnlineScript aScript) {
		// The static fields are set before the script runs, because RunScript may already call
		// back through the proxy.
		g_aCurrentBanking = this;
		g_aCurrentScript = aScript;
		g_aDocketProxy = new OnlineDocketProxy(aScript);

		aScript.RunScript(this, g_aDocketProxy, false);

		// If there is a docket view visible, use it.

		Activity aMainActivity = m_aActivity;
		// The inline docket bar is used only when the current activity layout has a container for
		// it.
		bool fHasDocket = aMainActivity.FindViewById(Resource.Id.mainactivity_docket) != null;

		// Modal scripts always get the full-screen docket, even when an inline container exists.
		if (aScript.Modal || !fHasDocket) {
			_OpenVisibleDocket(m_aActivity, aScript);
			}
			else {
			_OpenInvisibleDocket((FragmentActivity)m_aActivity, aScript);
			}

		return true;
		}

	public override void OnDocketClosed(EventArgs e) {
		base.OnDocketClosed(e);

		// The auth device is released before the static state is cleared, ending the whole
		// session.
		AuthHHD.DiscardAuthHHD();
		g_aCurrentScript = null;
		g_aCurrentBanking = null;
		g_aDocketProxy = null;
		}

	// Non-public ================================================================

	internal static void PlaySound(
		Context aContext,
		OnlineDocketSound nSound
		)
	{
		// Unknown sounds keep 0 and play nothing.
		int nResID = 0;
		switch(nSound) {
			case OnlineDocketSound.Ding:
				nResID = Resource.Raw.ding;
				break;

			case OnlineDocketSound.Finish:
				nResID = Resource.Raw.finish;
				break;

			case OnlineDocketSound.Error:
				nResID = Resource.Raw.warning;
				break;
		}

		if (nResID != 0) {
			BotSound.PlaySound(aContext, nResID);
			}
		}

	static void _OpenVisibleDocket(Activity aActivity, OnlineScript aScript) {
		// Initialize scripts use their own request code so the caller can tell the two results
		// apart.
		int nRequestCode = (aScript is OnlineInitializeScript) ? REQUESTCODE_ONLINEINITIALIZECONTACT : REQUESTCODE_ONLINEBANKINGACTIVITY;
		Intent aIntent = new Intent(aActivity, typeof(OnlineDocketActivity));
		aActivity.StartActivityForResult(aIntent, nRequestCode);
		}

	static void _OpenInvisibleDocket(FragmentActivity aActivity, OnlineScript aScript) {
		OnlineDocketBar aDocketBar = new OnlineDocketBar();
		FragmentTransaction aTransaction = aActivity.SupportFragmentManager.BeginTransaction();
		aTransaction.Replace(Resource.Id.mainactivity_docket, aDocketBar);
		// Allowing state loss lets the bar be shown even after the activity saved its state; it
		// would then be missing after a restore.
		aTransaction.CommitAllowingStateLoss();
		}

	// Private ================================================================

	private Activity m_aActivity;
	private static OnlineBanking g_aCurrentBanking;
	private static OnlineScript g_aCurrentScript;
	private static OnlineDocketProxy g_aDocketProxy;

	public const int REQUESTCODE_ONLINEBANKINGACTIVITY = 1001;
	public const int REQUESTCODE_ONLINEINITIALIZECONTACT = 1002;
	}
}
