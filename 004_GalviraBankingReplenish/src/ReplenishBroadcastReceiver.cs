/*
 * Receives the replenish, mark-as-read and alarm broadcasts built by the other helpers and hands
 * each intent to ReplenishService's job queue, so the work runs off the receiver's main thread.
 */
using Android.App;
using Android.Content;

namespace Galvira.BankingReplenish
{
    [BroadcastReceiver(Name = "galvira.bankingreplenish.ReplenishBroadcastReceiver", Exported = false)]
    [IntentFilter(new[] { ReplenishService.ACTION_REPLENISH })]
    [IntentFilter(new[] { ReplenishService.ACTION_MARKASREAD })]
    [IntentFilter(new[] { ReplenishService.ACTION_ALARM })]
    public class ReplenishBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context aContext, Intent aIntent)
        {
            ReplenishService.EnqueueWork(aContext, aIntent);
        }
    }
}
