/*
 * Manages the single repeating alarm that triggers periodic replenishment through
 * ACTION_REPLENISH. InstallReplenish arms it or disarms it depending on ReplenishTasks.Count.
 * CancelReplenish always disarms it.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace Galvira.BankingReplenish
{
    public static class ReplenishReplenish
    {
        public static int Count
        {
            get { return ReplenishTasks.Count; }
        }

        public static void InstallReplenish()
        {
            var aApplicationContext = Application.Context;
            var aReplenishIntent = _CreateReplenishIntent(aApplicationContext);
            var aAlarmManager = (AlarmManager)aApplicationContext.GetSystemService(Context.AlarmService);
            if (aAlarmManager != null)
            {
                if (Count > 0)
                {
                    // For example, IntervalSeconds 3600 gives 3,600,000 ms, so the first firing
                    // comes about 1,800,000 ms from now and later ones roughly hourly. Inexact
                    // repeating lets Android batch wake-ups.
                    long lMillis = ReplenishTasks.IntervalSeconds * 1000;
                    aAlarmManager.SetInexactRepeating(AlarmType.ElapsedRealtimeWakeup,
                        SystemClock.ElapsedRealtime() + lMillis / 2, lMillis, aReplenishIntent);
                }
                else
                    aAlarmManager.Cancel(aReplenishIntent);
            }
        }

        public static void CancelReplenish()
        {
            var aApplicationContext = Application.Context;
            var aReplenishIntent = _CreateReplenishIntent(aApplicationContext);
            var aAlarmManager = (AlarmManager)aApplicationContext.GetSystemService(Context.AlarmService);
            aAlarmManager?.Cancel(aReplenishIntent);
        }

        private static PendingIntent _CreateReplenishIntent(Context aContext)
        {
            // use an alarm to replenish accounts periodically
            var aReplenishIntent = new Intent(aContext, typeof(ReplenishBroadcastReceiver));
            aReplenishIntent.SetAction(ReplenishService.ACTION_REPLENISH);
            // The fixed request code returns the same PendingIntent on every call, so a new
            // install replaces the old schedule and Cancel finds it.
            return PendingIntent.GetBroadcast(aContext, ReplenishService.REQUESTCODE_REPLENISHINTENT, aReplenishIntent, PendingIntentFlags.UpdateCurrent);
        }
    }
}
