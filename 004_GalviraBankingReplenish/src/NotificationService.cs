/*
 * Defines the notification interface the app calls, with a lazily created singleton that is always
 * a NotificationServiceImpl. ResetAlarms is the one routine shared by every implementation: it
 * clears a model's scheduled notifications, then schedules one per enabled account alarm at its
 * AlarmDateTime.
 */
using System;
using Galvira.FinModel;

namespace Galvira.BankingReplenish
{
    public abstract class NotificationService
    {
        private static NotificationService g_aSingleton;

        public abstract void PostNowNotification(ModelDisclosure aDisclosure);
        public abstract void ScheduleNotification(ModelDisclosure aDisclosure, DateTime tDate);
        public abstract void RemoveScheduledNotification(ModelDisclosure aDisclosure, DateTime tDate);
        public abstract void RemoveAllScheduledNotifications(Model aModel); // remove all scheduled notifications associated with this model
       
        public static NotificationService Singleton
        {
            get
            {
                if (g_aSingleton == null)
                {
                    g_aSingleton = new NotificationServiceImpl();
                }
                return g_aSingleton;
            }
        }

        /// <summary>
        /// Cancelling first matters, because otherwise alarms that were since disabled or moved
        /// would stay scheduled next to the new ones. Accounts whose Alarms list is null are
        /// skipped.
        /// </summary>
        public void ResetAlarms(Model aModel)
        {
            // cancel all existing alarms
            RemoveAllScheduledNotifications(aModel);

            var cAccts = aModel.Accts;
            foreach (Acct aAcct in cAccts)
            {
                var cAlarms = aAcct.Alarms;
                if (cAlarms != null)
                {
                    foreach (AcctAlarm aAlarm in cAlarms)
                    {
                        // install a new alarm
                        if (aAlarm.IsEnabled)
                        {
                            ScheduleNotification(aAlarm.GetDisclosure(), aAlarm.AlarmDateTime);
                        }
                    }
                }
            }
        }

        public virtual void EnsurePermissionsGiven()
        {
        }
    }
}
