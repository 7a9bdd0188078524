/*
 * Builds and posts notifications from disclosures, all on one channel created in the static
 * constructor. Both public entry points fetch the notification manager and pass each disclosure to
 * _PostNotification, which sets the title, text, grouping, big-text style and an optional
 * mark-as-read button. Notification ids are disclosure OIDs, so ReplenishService can cancel the
 * same notification when the mark-as-read broadcast arrives.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Java.Lang;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingReplenish
{
    public static class ReplenishNotification
    {
        private static string g_sNotificationChannelID;

        static ReplenishNotification()
        {
            // The channel id is the app's base name. The static constructor runs before the first
            // member call, so the channel exists before any post.
            g_sNotificationChannelID = App.Singleton.Manifest.AppBaseName;
            BotNotifications.ProduceNotficationChannel(g_sNotificationChannelID, App.Singleton.Manifest.AppFullName);
        }

        public static void PostNotifications(ModelDisclosure[] vDisclosures)
        {
            var aApplicationContext = Application.Context;

            var aNotificationManager = NotificationManagerCompat.From(aApplicationContext);
            if (aNotificationManager == null)
                return; // If the user does not want to show notification

            foreach (var aDisclosure in vDisclosures)
            {
                _PostNotification(aApplicationContext, aNotificationManager, aDisclosure);
            }
        }

        public static void PostNotification(ModelDisclosure aDisclosure)
        {
            var aApplicationContext = Application.Context;

            var aNotificationManager = NotificationManagerCompat.From(aApplicationContext);
            if (aNotificationManager == null)
                return; // If the user does not want to show notification

            _PostNotification(aApplicationContext, aNotificationManager, aDisclosure);
        }

        private static void _PostNotification(Context aApplicationContext, NotificationManagerCompat aNotificationManager, ModelDisclosure aDisclosure)
        {
            var aNotificationBuilder = BotNotifications.CreateNotificationBuilder
                (_CreateLaunchIntent(aApplicationContext), g_sNotificationChannelID, Resource.Drawable.ic_notification_small, Resource.Drawable.backdrop);

            // With a value, the title becomes HTML such as "Title: <b>ValueString</b>", which
            // Html.FromHtml renders bold. Otherwise the plain title is used.
            if (aDisclosure.HasValue)
                aNotificationBuilder.SetContentTitle(Html.FromHtml(aDisclosure.Title + ": <b>" + aDisclosure.ValueString + "</b>"));
            else
                aNotificationBuilder.SetContentTitle(aDisclosure.Title);

            aNotificationBuilder.SetContentText(aDisclosure.Text);

            // Grouping by WalletOID applies only to alarm disclosures, and only from KitkatWatch
            // on. All other notifications stay ungrouped.
            if (aDisclosure.DisclosureType == ModelDisclosureType.Alarm && Bot.AndroidMinVersion(BuildVersionCodes.KitkatWatch))
            {
                // all notifications are placed in the singlular group for the account
                aNotificationBuilder.SetGroup(aDisclosure.WalletOID.ToString());
            }

            // BigTextStyle repeats the text so long messages can expand. The account name, when
            // present, becomes the summary line.
            var aNotificationStyle = new NotificationCompat.BigTextStyle();
            aNotificationBuilder.SetStyle(aNotificationStyle);
            aNotificationStyle.BigText(aDisclosure.Text);
            if (!string.IsNullOrEmpty(aDisclosure.AcctName))
                aNotificationStyle.SetSummaryText(aDisclosure.AcctName);

            // action buttons
            if ((aDisclosure.Actions & ModelDisclosureActions.MarkAsRead) != 0)
            {
                aNotificationBuilder.AddAction(Resource.Drawable.ic_notification_check, aApplicationContext.GetString(Resource.String.replenishservice_markasread), _CreateMarkAsReadIntent(aApplicationContext, aDisclosure));
            }

            // Because the OID is the notification id, posting the same disclosure twice replaces
            // the earlier notification instead of adding a second.
            BotNotifications.PostNotification(aDisclosure.OID, aNotificationBuilder.Build());
        }

        private static PendingIntent _CreateLaunchIntent(Context aApplicationContext)
        {
            // creates an intent to open app when notification is clicked on.
            var aLaunchIntent = aApplicationContext.PackageManager.GetLaunchIntentForPackage(aApplicationContext.PackageName);
            // With request code 0 and no flags, every notification shares one launch
            // PendingIntent.
            aLaunchIntent.AddFlags(ActivityFlags.FromBackground);
            return PendingIntent.GetActivity(aApplicationContext, 0, aLaunchIntent, 0);
        }

        private static PendingIntent _CreateMarkAsReadIntent(Context aApplicationContext, ModelDisclosure aDisclosure)
        {
            // user presses an action a button to mark as read
            var aMarkAsReadIntent = new Intent(aApplicationContext, typeof(ReplenishBroadcastReceiver));
            aMarkAsReadIntent.SetAction(ReplenishService.ACTION_MARKASREAD);
            // ReplenishService reads these extras with a default of 0. It skips MarkAsRead when
            // either value is 0, then cancels the notification whose id is ObjectOID.
            aMarkAsReadIntent.PutExtra(ReplenishService.INTENT_EXTRA_WALLETOID, aDisclosure.WalletOID);
            aMarkAsReadIntent.PutExtra(ReplenishService.INTENT_EXTRA_OBJECTOID, aDisclosure.OID);

            // Request code OID gives each disclosure its own PendingIntent. Its action differs
            // from ACTION_ALARM, so it never matches the alarm intent built with the same OID.
            return PendingIntent.GetBroadcast(aApplicationContext, aDisclosure.OID, aMarkAsReadIntent, PendingIntentFlags.UpdateCurrent);
        }
    }
}
