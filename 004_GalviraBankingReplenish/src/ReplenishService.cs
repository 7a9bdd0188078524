using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Galvira.BotUtil;
using Galvira.Cloud;
using Galvira.FinModel;
using Galvira.Json;
using System;
using System.Threading;
using Permission = Android.Content.PM.Permission;

namespace Galvira.BankingReplenish
{
    /// <summary>
    /// ReplenishService. This class is a payload task to create and schedule an intent.
    /// This replenish service will then call ReplenishTasks to replenish acccounts
    /// periodically.  This is called asynchronously because replenishing connects to the network
    /// in order to fetch acct balances.  The code needs to be run in a thread rather than
    /// in the main thread otherwise the application may crash.
    ///
    /// ReplenishService is run asynchronously by the service.
    /// </summary>
    [Service(Label = "@string/oem_replenishservice", Name = "galvira.bankingreplenish.ReplenishService", Permission = "android.permission.BIND_JOB_SERVICE")]

    public class ReplenishService : JobIntentService
    {
        ////////////////////////////////////////////////////////////////////////
        // Constants

        public const string ACTION_REPLENISH = "galvira.bankingreplenish.ACTION_REPLENISH";
        public const string ACTION_MARKASREAD = "galvira.bankingreplenish.ACTION_MARKASREAD";
        public const string ACTION_ALARM = "galvira.bankingreplenish.ACTION_ALARM";

        public const string INTENT_EXTRA_WALLETOID = "WalletOID";
        public const string INTENT_EXTRA_OBJECTOID = "ObjectOID";
        public const string INTENT_EXTRA_DISCLOSUREJSON = "DisclosureJSON";

        /// <summary>
        /// The two request codes must stay apart and should not clash with disclosure OIDs used as
        /// request codes.
        /// </summary>
        public const int REQUESTCODE_REPLENISHINTENT = 1967;
        public const int REQUESTCODE_ALARMINTENT = 1968;

        public static void EnqueueWork(Context aContext, Intent aIntent)
        {
            var aComponentName = new ComponentName(aContext, Java.Lang.Class.FromType(typeof(ReplenishService)));
            // All work goes through job id 1000; JobIntentService runs queued items one after
            // another on a background thread.
            EnqueueWork(aContext, aComponentName, 1000, aIntent);
        }

        protected override void OnHandleWork(Intent aIntent)
        {
            // Work may arrive in a fresh process after a boot or an alarm, so the wallet statics
            // are set up first.
            InitStatics();

            switch (aIntent.Action)
            {
                case ACTION_REPLENISH:
                    ReplenishTasks.ReplenishActiveWallets(aDisclosure =>
                    {
                        ReplenishNotification.PostNotification(aDisclosure);
                    });
                    break;
                case ACTION_MARKASREAD:
                    {
                        int lModelOID = aIntent.GetIntExtra(INTENT_EXTRA_WALLETOID, 0);
                        int lDisclosureOID = aIntent.GetIntExtra(INTENT_EXTRA_OBJECTOID, 0);
                        // Zero means the extra was missing; nothing is marked, but the
                        // notification is still cancelled.
                        if (lModelOID != 0 && lDisclosureOID != 0)
                        {
                            ModelDisclosures.MarkAsRead(lModelOID, lDisclosureOID);
                        }

                        var aNotificationManager = NotificationManagerCompat.From(ApplicationContext);
                        if (aNotificationManager == null)
                            return; // If the user does not want to show notification

                        aNotificationManager.Cancel(lDisclosureOID);
                    }
                    break;
                case ACTION_ALARM:
                    {
                        // The alarm carries its whole disclosure as JSON, so it can post without
                        // loading the wallet.
                        ReplenishNotification.PostNotification(ModelDisclosure.FromJson(JsonObject.Parse(aIntent.GetStringExtra(INTENT_EXTRA_DISCLOSUREJSON))));
                    }
                    break;
            }
        }

        public static void InitStatics()
        {
            // Returns early once the wallet manager exists, so later calls cost nothing.
            if (WalletManager.IsCreated)
                return;

            // Off the main thread, the setup is posted to the main looper and this thread blocks
            // until it finishes.
            if (Looper.MyLooper() != Looper.MainLooper)
            {
                Handler aHandler = new Handler(Looper.MainLooper);
                using (var mre = new ManualResetEvent(false))
                {
                    aHandler.Post(() =>
                    {
                        // First we need to initialize all statics in main thread
                        // We need wallet manager to initialize for sqlite to initialize
                        var aWalletManager = WalletManager.Singleton;
                        aWalletManager.RefreshWalletList();

                        mre.Set();
                    });
                    // Waits with no timeout; if the main thread is blocked, this worker waits
                    // forever.
                    mre.WaitOne();
                }
                return;
            }

            // We need wallet manager to initialize for sqlite to initialize
            var aWalletManager2 = WalletManager.Singleton;
            aWalletManager2.RefreshWalletList();
        }

        public static void StartService()
        {
            // don't start service unless we have the permissions we need
            // otherwise the service will die prior to giving us a chance to request them
            if (Bot.AndroidMinVersion(BuildVersionCodes.M) && Application.Context.CheckSelfPermission("android.permission.WRITE_EXTERNAL_STORAGE") != Permission.Granted)
                return;

            InitStatics();

            ReplenishReplenish.InstallReplenish();
            ReplenishAlarms.InstallAlarms();
            // The boot receiver stays enabled only while something would need to be reinstalled
            // after a reboot.
            ReplenishBootReceiver.Enable(ReplenishReplenish.Count > 0 || ReplenishAlarms.Count > 0);
        }

        public static void KillService()
        {
            // shut down everything!
            InitStatics();

            ReplenishReplenish.CancelReplenish();
            // Removes every stored alarm for all wallets and saves the empty list.
            ReplenishAlarms.CancelAllAlarms();

            ReplenishBootReceiver.Enable(false);
        }
    }
}
