/*
 * Concrete service returned by NotificationService.Singleton. Each override forwards straight to a
 * static Android helper: ReplenishNotification for immediate posts and ReplenishAlarms for
 * scheduling and cancelling. No state is kept in this class.
 */
using System;
using Galvira.FinModel;

namespace Galvira.BankingReplenish
{
    class NotificationServiceImpl : NotificationService
    {
        public override void PostNowNotification(ModelDisclosure aDisclosure)
        {
            ReplenishNotification.PostNotification(aDisclosure);
        }

        public override void RemoveAllScheduledNotifications(Model aModel)
        {
            ReplenishAlarms.CancelAllAlarms(aModel);
        }

        public override void RemoveScheduledNotification(ModelDisclosure aDisclosure, DateTime tDate)
        {
            ReplenishAlarms.CancelAlarm(aDisclosure, tDate);
        }

        public override void ScheduleNotification(ModelDisclosure aDisclosure, DateTime tDate)
        {
            ReplenishAlarms.InstallAlarm(aDisclosure, tDate);
        }
    }
}
