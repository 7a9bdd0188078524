using Galvira.FinModel;

namespace Galvira.BankingReplenish
{
    public static class ReplenishServices
    {
        public static void StopBackgroundServices(Model aModel)
        {
        }

        /// <summary>
        /// The replenish task is activated before the alarms are rebuilt from this wallet's
        /// accounts.
        /// </summary>
        public static void StartBackgroundServices(Model aModel)
        {
            // start the replenish task
            ReplenishTasks.ActivateOrDeactivate(aModel, false);

            // set the alarms of all accounts
            NotificationService.Singleton.ResetAlarms(aModel);
        }
    }
}
