/*
 * Schedules one-shot wake-up alarms with the Android AlarmManager and mirrors the scheduled
 * disclosures in a static list stored in shared preferences, so they outlive the process. The
 * static constructor reloads that list. InstallAlarms re-registers the reloaded entries,
 * InstallAlarm adds one, and the cancel methods remove entries from both the AlarmManager and the
 * list. Every change ends in _Save. A firing alarm broadcasts the disclosure as JSON to
 * ReplenishBroadcastReceiver.
 */
using Android.App;
using Android.Content;
using Galvira.FinModel;
using Galvira.Json;
using System;
using System.Collections.Generic;

namespace Galvira.BankingReplenish
{
    public static class ReplenishAlarms
    {
        private const string SHAREDPREFERENCE_ALARMSET = "SHAREDPREFERENCE_ALARMSET";

        private static ISharedPreferences g_vPreferences;
        /// <summary>
        /// Count exposes this list's size to StartService, which keeps the boot receiver enabled
        /// while it is non-empty.
        /// </summary>
        private static List<ModelDisclosure> g_vAlarms;

        static ReplenishAlarms()
        {
            g_vPreferences = Application.Context.GetSharedPreferences("ReplenishAlarms", FileCreationMode.Private);

            g_vAlarms = new List<ModelDisclosure>();
            // Entries are disclosures serialized as JSON. Entries that fail to parse or whose
            // DateStamp has passed are dropped here and vanish from storage at the next _Save.
            var osaAlarms = g_vPreferences.GetStringSet(SHAREDPREFERENCE_ALARMSET, null);
            if (osaAlarms != null)
            {
                foreach (var sAlarm in osaAlarms)
                {
                    ModelDisclosure aAlarm = ModelDisclosure.FromJson(JsonObject.Parse(sAlarm));
                    if (aAlarm != null)
                    {
                        DateTime tDate = DateTime.Now;
                        if (aAlarm.DateStamp > tDate)
                            g_vAlarms.Add(aAlarm); // only accept alarms for the future
                    }
                }
            }
        }

        public static int Count
        {
            get { return g_vAlarms.Count; }
        }

        internal static void InstallAlarms()
        {
            var aApplicationContext = Application.Context;
            var aAlarmManager = (AlarmManager)aApplicationContext.GetSystemService(Context.AlarmService);
            if (aAlarmManager != null)
            {
                DateTime tNow = DateTime.Now;
                foreach (var aAlarm in g_vAlarms)
                {
                    if (aAlarm.DateStamp > tNow)
                    {
                        // Restored alarms fire at their own DateStamp, which RtcWakeup reads as
                        // wall-clock milliseconds since the epoch.
                        long lMillis = (long)JsonDate.GetTime(aAlarm.DateStamp);
                        aAlarmManager.Set(AlarmType.RtcWakeup, lMillis, _CreateAlarmIntent(aApplicationContext, aAlarm));
                    }
                }
            }
        }

        public static void InstallAlarm(ModelDisclosure aDisclosure, DateTime tDate)
        {
            var aApplicationContext = Application.Context;
            var aAlarmManager = (AlarmManager)aApplicationContext.GetSystemService(Context.AlarmService);
            if (aAlarmManager != null)
            {
                // This alarm fires at tDate, but only the disclosure is stored, so a reload
                // schedules it by DateStamp. Nothing is stored when no AlarmManager exists.
                long lMillis = (long)JsonDate.GetTime(tDate);
                aAlarmManager.Set(AlarmType.RtcWakeup, lMillis, _CreateAlarmIntent(aApplicationContext, aDisclosure));
                g_vAlarms.Add(aDisclosure);
                _Save();
            }
        }

        public static void CancelAlarm(ModelDisclosure aDisclosure, DateTime tDate)
        {
            var aApplicationContext = Application.Context;

            // Matching uses the OID only, and tDate plays no part. Removing inside the foreach
            // works only because the loop breaks before the enumerator advances.
            foreach (var aAlarm in g_vAlarms)
            {
                if (aAlarm.OID == aDisclosure.OID)
                {
                    g_vAlarms.Remove(aAlarm);
                    _Save();
                    break;
                }
            }

            var aAlarmManager = (AlarmManager)aApplicationContext.GetSystemService(Context.AlarmService);
            if (aAlarmManager != null)
            {
                // A freshly built PendingIntent cancels the registered one because Android matches
                // request code, action and target component, not extras.
                aAlarmManager.Cancel(_CreateAlarmIntent(aApplicationContext, aDisclosure));
            }
        }

        public static void CancelAllAlarms(Model aModel)
        {
            var aApplicationContext = Application.Context;
            var aAlarmManager = (AlarmManager)aApplicationContext.GetSystemService(Context.AlarmService);
            if (aAlarmManager == null)
                return;

            // Only alarms whose WalletOID matches this model's wallet are cancelled. The ToArray
            // copy lets Remove change the list mid-loop. Without an AlarmManager, the list is left
            // unchanged.
            int lModelOID = ModelDisclosures.GetWalletOID(aModel.WalletFile);
            foreach (ModelDisclosure aAlarm in g_vAlarms.ToArray())
            {
                if (aAlarm.WalletOID == lModelOID)
                {
                    aAlarmManager.Cancel(_CreateAlarmIntent(aApplicationContext, aAlarm));
                    g_vAlarms.Remove(aAlarm);
                }
            }
            _Save();
        }

        public static void CancelAllAlarms()
        {
            var aApplicationContext = Application.Context;
            var aAlarmManager = (AlarmManager)aApplicationContext.GetSystemService(Context.AlarmService);
            if (aAlarmManager == null)
                return;

            foreach (ModelDisclosure aAlarm in g_vAlarms.ToArray())
            {
                aAlarmManager.Cancel(_CreateAlarmIntent(aApplicationContext, aAlarm));
                g_vAlarms.Remove(aAlarm);
            }
            _Save();
        }

        private static PendingIntent _CreateAlarmIntent(Context aContext, ModelDisclosure aDisclosure)
        {
            // The disclosure OID becomes the request code, so each disclosure gets its own
            // PendingIntent. Scheduling the same OID again replaces the earlier alarm, and
            // UpdateCurrent refreshes its JSON extra.
            int lPendingIntentId = ReplenishService.REQUESTCODE_ALARMINTENT;
            var aAlarmIntent = new Intent(aContext, typeof(ReplenishBroadcastReceiver));
            aAlarmIntent.SetAction(ReplenishService.ACTION_ALARM);
            if (aDisclosure != null)
            {
                aAlarmIntent.PutExtra(ReplenishService.INTENT_EXTRA_DISCLOSUREJSON, aDisclosure.ToJson().ToString());
                lPendingIntentId = aDisclosure.OID;
            }

            return PendingIntent.GetBroadcast(aContext, lPendingIntentId, aAlarmIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.OneShot);
        }

        private static void _Save()
        {
            // save list in persistant storage
            string[] sAlarms = new string[g_vAlarms.Count];
            // PutStringSet keeps no order and merges identical JSON strings. Commit writes before
            // returning.
            for (int i = 0; i < g_vAlarms.Count; i++)
            {
                sAlarms[i] = g_vAlarms[i].ToJson().ToString();
            }

            ISharedPreferencesEditor aEdit = g_vPreferences.Edit();
            aEdit.PutStringSet(SHAREDPREFERENCE_ALARMSET, sAlarms);
            aEdit.Commit();
        }
    }
}
