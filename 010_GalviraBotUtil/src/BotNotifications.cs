/*
 * Wraps Android notification setup: cached channel creation, a preconfigured NotificationCompat
 * builder, posting and clearing through NotificationManagerCompat, and a push token fetched from
 * Firebase Messaging. The static constructor runs on first use of any member. It creates the
 * channel cache and starts the token request, whose result reaches PushNotificationToken later on
 * a background continuation. Every method works from the application context, so none needs an
 * activity.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Gms.Extensions;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using Firebase.Messaging;

using Java.IO;

namespace Galvira.BotUtil
{
    public static class BotNotifications
    {
        /// <summary>
        /// Create a Notification Channel for app notifications..
        /// </summary>
        public static Android.App.NotificationChannel ProduceNotficationChannel(string sNotificationChannelID, string sNotificationChannelName)
        {
            Android.App.NotificationChannel aNotificationChannel = null; 
            // Returns null without creating anything when Play Services are unavailable or the
            // device is below Android 8.0, where channels do not exist. Otherwise the first call
            // for an ID creates and registers the channel, and later calls return the cached one,
            // ignoring any new name.
            if (Bot.IsPlayServicesAvailable() && Bot.AndroidMinVersion(BuildVersionCodes.O) && !g_vsNotificationChannels.TryGetValue(sNotificationChannelID, out aNotificationChannel))
            {
                aNotificationChannel = _CreateNotficationChannel(Android.App.Application.Context, sNotificationChannelID, sNotificationChannelName);
                g_vsNotificationChannels[sNotificationChannelID] = aNotificationChannel;
            }
            return aNotificationChannel;
        }

        /// <summary>
        /// Create a Notification Builder for a notification..
        /// </summary>
        public static AndroidX.Core.App.NotificationCompat.Builder CreateNotificationBuilder(Android.App.PendingIntent aContentIntent, string sNotificationChannelID, int nNotificationIconDrawableResID, int nLargeIconDrawableResID)
        {
            // The channel ID is used on Android 8.0 and later and ignored by older versions.
            var aNotificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(Android.App.Application.Context, sNotificationChannelID);
            aNotificationBuilder.SetPriority(AndroidX.Core.App.NotificationCompat.PriorityDefault);
            aNotificationBuilder.SetSmallIcon(nNotificationIconDrawableResID);
            // The large icon is decoded to a bitmap here, so the resource must be a bitmap image;
            // DecodeResource returns null for resources it cannot decode, such as vector
            // drawables.
            aNotificationBuilder.SetLargeIcon(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, nLargeIconDrawableResID));
            aNotificationBuilder.SetContentIntent(aContentIntent);
            // Defaults apply sound, vibration and lights on versions without channels; on 8.0 and
            // later the channel's settings govern these.
            aNotificationBuilder.SetDefaults((int)Android.App.NotificationDefaults.All);
            // Auto-cancel removes the notification when the user taps it and the content intent
            // fires.
            aNotificationBuilder.SetAutoCancel(true);
            aNotificationBuilder.SetShowWhen(true);
            aNotificationBuilder.SetColor(Android.App.Application.Context.Resources.GetColor(Resource.Color.notification));
            // Private visibility shows only a redacted version of the content on a secure lock
            // screen.
            aNotificationBuilder.SetVisibility(AndroidX.Core.App.NotificationCompat.VisibilityPrivate);
            var aNotificationWearableExtender = new AndroidX.Core.App.NotificationCompat.WearableExtender();
            aNotificationWearableExtender.SetHintHideIcon(true);
            aNotificationBuilder.Extend(aNotificationWearableExtender);
            return aNotificationBuilder;
        }

        /// <summary>
        /// Present a notification.
        /// </summary>
        public static void PostNotification(int nNotificationID, Android.App.Notification aNotification)
        {
            var aNotificationManager = AndroidX.Core.App.NotificationManagerCompat.From(Android.App.Application.Context);
            if (aNotificationManager != null)
            {
                // Posting again with the same ID replaces the earlier notification.
                aNotificationManager.Notify(nNotificationID, aNotification);
            }
        }

        /// <summary>
        /// Dismiss any existing notifications.
        /// </summary>
        public static void RemoveNotifications()
        {
            var aNotificationManager = AndroidX.Core.App.NotificationManagerCompat.From(Android.App.Application.Context);
            if (aNotificationManager != null)
            {
                // Cancels every notification this app has posted, whatever its ID.
                aNotificationManager.CancelAll();
            }
        }

        /// <summary>
        /// Get/set the push notification token. Set only by framework startup.
        /// </summary>
        public static string PushNotificationToken { get { return g_sPushNotificationToken; } set { g_sPushNotificationToken = value; } }        

        /// <summary>
        /// Initialization: Acquire the messaging token.
        /// </summary>
        static BotNotifications()
        {
            g_vsNotificationChannels = new Dictionary<string, Android.App.NotificationChannel>();

            // Exceptions while starting the request are swallowed, leaving the token null while
            // the rest of the class stays usable.
            try
            {
                // Request the Firebase token asynchronously.
                var aTasks = FirebaseMessaging.Instance?.GetToken();
                // The token arrives asynchronously, so PushNotificationToken keeps its previous
                // value (null on a fresh start) until this continuation runs; an empty result
                // leaves it unchanged.
                aTasks?.AsAsync().ContinueWith((aContinuation) => {
                    var oToken = aTasks.Result?.ToString();
                    if (!string.IsNullOrEmpty(oToken))
                    {
                        g_sPushNotificationToken = oToken;
                    }
                });
            }
            catch
            {
            }
        }

        private static NotificationChannel _CreateNotficationChannel(Android.Content.Context aContext, string sNotificationChannelID, string sNotificationChannelName)
        {
            var aNotificationChannel = new NotificationChannel(sNotificationChannelID, sNotificationChannelName, Android.App.NotificationImportance.Default);
            aNotificationChannel.LightColor = AndroidX.Core.Content.ContextCompat.GetColor(aContext, Resource.Color.notification);
            aNotificationChannel.SetShowBadge(true);
            var aNotificationManager = (NotificationManager)aContext.GetSystemService(Context.NotificationService);
            // Registration happens here once per ID per process, thanks to the cache in
            // ProduceNotficationChannel.
            aNotificationManager.CreateNotificationChannel(aNotificationChannel);
            return aNotificationChannel;
        }

        // Internal implementation
        private static Dictionary<string, Android.App.NotificationChannel> g_vsNotificationChannels;
        private static string g_sPushNotificationToken;
    }
}
