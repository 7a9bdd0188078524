using System;

using Android.App;

using Galvira.AppBase;
using Galvira.BotUtil;

namespace Galvira.Cloud
{
	/// <summary>
	/// The glue between the wallet start screen and the main activity: the start screen hands the
	/// opened wallet to the Starter, which creates the model, prepares it and starts the main
	/// activity registered with it. Closing the main activity closes the wallet again.
	/// </summary>
	public abstract class CloudGlue
	{
		private static CloudGlue g_aStarter;
		private static Type g_tMainActivity;
		private static WalletInfo g_aWallet;
		private static bool g_fNewWallet;

		/// <summary>
		/// Constructor with the type of the main activity to start.
		/// </summary>
		protected CloudGlue(Type tMainActivity)
		{
			RegisterMainActivity(tMainActivity);
		}

		/// <summary>
		/// Registers the type of the main activity that an opened wallet starts.
		/// </summary>
		public static void RegisterMainActivity(Type tMainActivity)
		{
			g_tMainActivity = tMainActivity;
		}

		/// <summary>
		/// The glue the start screen hands opened wallets to.
		/// </summary>
		public static CloudGlue Starter
		{
			get { return g_aStarter; }
			set { g_aStarter = value; }
		}

		/// <summary>
		/// The wallet of the main activity, or null while no wallet is open.
		/// </summary>
		public static WalletInfo Wallet
		{
			get { return g_aWallet; }
		}

		/// <summary>
		/// Whether the wallet of the main activity has just been created.
		/// </summary>
		public static bool IsNewWallet
		{
			get { return g_fNewWallet; }
		}

		/// <summary>
		/// Starts the main activity on the opened wallet: the model is created from the wallet and
		/// prepared before the activity starts.
		/// </summary>
		public void StartMainActivity(Activity aActivity, WalletInfo aWalletInfo, bool fNewWallet, int nRequestCode)
		{
			g_aWallet = aWalletInfo;
			g_fNewWallet = fNewWallet;

			object aContext = OnCreateModel(aWalletInfo);
			OnPrepareModel(aContext);

			// The main activity's screens lock and hide themselves as the security settings say
			BotSecureActivity.TimeoutMilliseconds = App.Singleton.Settings.Timeout;
			BotSecureActivity.ScreenShotEnabled = AppSettingsAndroid.ScreenShotEnabled;

			aActivity.StartActivityForResult(g_tMainActivity, nRequestCode);
		}

		/// <summary>
		/// Called when the main activity finishes: the wallet is closed and written.
		/// </summary>
		public void CloseMainActivity()
		{
			WalletInfo aWalletInfo = g_aWallet;
			g_aWallet = null;
			g_fNewWallet = false;
			if (aWalletInfo != null)
				aWalletInfo.Close(false);
		}

		/// <summary>
		/// Creates the model of the opened wallet.
		/// </summary>
		protected virtual object OnCreateModel(WalletInfo aWalletInfo)
		{
			return null;
		}

		/// <summary>
		/// Prepares the model created by OnCreateModel before the main activity starts.
		/// </summary>
		protected virtual void OnPrepareModel(object aContext)
		{
		}
	}
}
