using Android.App;
using Android.Content;
using Android.Content.PM;
using Java.Lang;

namespace Galvira.BankingReplenish
{
    /// <summary>
    /// ReplenishBootReceiver. BootReceiver will start the ReplenishService.
    ///
    /// Users can be able to open the android OS and change permission of our app.
    /// Even if we don't want to start the REplenich service up again, it will stay forever
    /// as long as the app is in force stop mode.  Therefore, we only enable this service when
    /// the replenish service is running;  On this occasion, we will disable when replenish service
    /// is not running.
    /// </summary>
    [BroadcastReceiver(Enabled = false, Name = "galvira.bankingreplenish.BootReceiver")]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    [IntentFilter(new[] { "android.intent.action.QUICKBOOT_POWERON" })]
    [IntentFilter(new[] { "com.htc.intent.action.QUICKBOOT_POWERON" })]
    public class ReplenishBootReceiver : BroadcastReceiver
    {
        // DontKillApp changes the component state without restarting the running process.
        public static void Enable(bool fEnable)
        {
            var aContext = Application.Context;
            var aReceiver = new ComponentName(aContext, Class.FromType(typeof(ReplenishBootReceiver)));
            var dState = fEnable ? ComponentEnabledState.Enabled : ComponentEnabledState.Disabled;
            aContext.PackageManager.SetComponentEnabledSetting(aReceiver, dState, ComponentEnableOption.DontKillApp);
        }

        // Restarting the service reinstalls the replenish alarm and the saved balance alarms,
        // which the system drops on reboot.
        public override void OnReceive(Context aContext, Intent aIntent)
        {
            // this will only be called if the receiver is enabled.
            ReplenishService.StartService();
        }
    }
}
