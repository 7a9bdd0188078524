// Stand-in for the Android platform: services, notifications, alarms and pending intents. Notifications and
// alarms are kept on the device for the host to show; a pending intent is fired when the host (or a test) sends it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
	public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
	[Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

	public abstract class Service : ContextWrapper
	{
		static readonly Dictionary<Type, Service> s_vRunning = new Dictionary<Type, Service>();

		protected Service() : base(null) { }
		protected Service(IntPtr pHandle, Android.Runtime.JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		public Application Application => Device.Application;
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent aIntent, StartCommandFlags nFlags, int nStartId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent aIntent);
		public virtual void OnDestroy() { }
		public void StopSelf() => Stop(GetType());
		public void StopSelf(int nStartId) => StopSelf();
		public void StartForeground(int nId, Notification aNotification) => Device.Notifications[nId] = aNotification;
		public void StopForeground(bool fRemoveNotification) { }

		// A started service runs on the main thread's queue.
		internal static ComponentName Start(Context aFrom, Intent aIntent)
		{
			var tService = aIntent.ComponentType;
			if (tService == null)
				return null;
			Device.Post(() =>
			{
				if (!s_vRunning.TryGetValue(tService, out var aService))
				{
					aService = (Service)Activator.CreateInstance(tService, true);
					aService.Attach(Device.Application);
					s_vRunning[tService] = aService;
					aService.OnCreate();
				}
				aService.OnStartCommand(aIntent, 0, 1);
			});
			return new ComponentName(aFrom, tService);
		}

		internal static bool Stop(Intent aIntent) => aIntent.ComponentType != null && Stop(aIntent.ComponentType);

		static bool Stop(Type tService)
		{
			if (!s_vRunning.TryGetValue(tService, out var aService))
				return false;
			s_vRunning.Remove(tService);
			aService.OnDestroy();
			return true;
		}
	}

	public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
	[Flags] public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }
	public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }
	public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }

	public class Notification : Java.Lang.Object
	{
		public string ChannelId { get; internal set; }
		public string Title { get; internal set; }
		public string Text { get; internal set; }
		public string BigText { get; internal set; }
		public PendingIntent ContentIntent { get; internal set; }
		public List<(string, PendingIntent)> Actions { get; } = new List<(string, PendingIntent)>();
		public bool AutoCancel { get; internal set; }
		public string Group { get; internal set; }
		public override string ToString() => Title + (Text == null ? "" : ": " + Text);
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string sId, Java.Lang.ICharSequence sName, NotificationImportance nImportance) : this(sId, sName?.ToString(), nImportance) { }
		public NotificationChannel(string sId, string sName, NotificationImportance nImportance) { Id = sId; Name = sName; Importance = nImportance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
		public int LightColor { get; set; }
		public bool CanShowBadge { get; private set; } = true;
		public void SetShowBadge(bool f) => CanShowBadge = f;
		public void EnableLights(bool f) { }
		public void EnableVibration(bool f) { }
		public void SetSound(Android.Net.Uri aUri, Java.Lang.Object oAttributes) { }
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly Dictionary<string, NotificationChannel> s_vChannels = new Dictionary<string, NotificationChannel>();
		public void CreateNotificationChannel(NotificationChannel aChannel) => s_vChannels[aChannel.Id] = aChannel;
		public NotificationChannel GetNotificationChannel(string sId) => s_vChannels.TryGetValue(sId, out var c) ? c : null;
		public void Notify(int nId, Notification aNotification) => Device.Notifications[nId] = aNotification;
		public void Notify(string sTag, int nId, Notification aNotification) => Device.Notifications[nId] = aNotification;
		public void Cancel(int nId) => Device.Notifications.Remove(nId);
		public void CancelAll() => Device.Notifications.Clear();
		public bool AreNotificationsEnabled() => true;
	}

	[Flags] public enum PendingIntentFlags { OneShot = 1073741824, NoCreate = 536870912, CancelCurrent = 268435456, UpdateCurrent = 134217728, Immutable = 67108864, Mutable = 33554432 }

	public sealed class PendingIntent : Java.Lang.Object
	{
		enum Kind { Activity, Broadcast, Service }
		readonly Kind m_nKind;
		readonly Context m_aContext;

		PendingIntent(Kind nKind, Context aContext, int nRequestCode, Intent aIntent) { m_nKind = nKind; m_aContext = aContext; RequestCode = nRequestCode; Intent = aIntent; }

		public Intent Intent { get; }
		public int RequestCode { get; }
		public string CreatorPackage => Device.PackageName;

		public static PendingIntent GetActivity(Context aContext, int nRequestCode, Intent aIntent, PendingIntentFlags nFlags) => new PendingIntent(Kind.Activity, aContext, nRequestCode, aIntent);
		public static PendingIntent GetBroadcast(Context aContext, int nRequestCode, Intent aIntent, PendingIntentFlags nFlags) => new PendingIntent(Kind.Broadcast, aContext, nRequestCode, aIntent);
		public static PendingIntent GetService(Context aContext, int nRequestCode, Intent aIntent, PendingIntentFlags nFlags) => new PendingIntent(Kind.Service, aContext, nRequestCode, aIntent);

		/// <summary>Fire the intent: start the activity or service, or deliver the broadcast to the receiver class it names.</summary>
		public void Send()
		{
			switch (m_nKind)
			{
				case Kind.Activity: m_aContext.StartActivity(Intent); break;
				case Kind.Service: m_aContext.StartService(Intent); break;
				default:
					if (Intent.ComponentType != null && typeof(BroadcastReceiver).IsAssignableFrom(Intent.ComponentType))
					{
						var aReceiver = (BroadcastReceiver)Activator.CreateInstance(Intent.ComponentType, true);
						Device.Post(() => aReceiver.OnReceive(Device.Application ?? m_aContext, Intent));
					}
					else
						m_aContext.SendBroadcast(Intent);
					break;
			}
		}

		public void Cancel() => Device.Alarms.Remove(this);

		// Two pending intents are the same when kind, request code and intent target match (as filterEquals).
		public override bool Equals(object o) => o is PendingIntent p && p.m_nKind == m_nKind && p.RequestCode == RequestCode && p.Intent.ComponentType == Intent.ComponentType && p.Intent.Action == Intent.Action;
		public override int GetHashCode() => RequestCode;
	}

	public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

	/// <summary>Alarms are kept on the device (Device.Alarms); the host or a test fires them with PendingIntent.Send.</summary>
	public class AlarmManager : Java.Lang.Object
	{
		public const long IntervalFifteenMinutes = 900000;
		public const long IntervalHalfHour = 1800000;
		public const long IntervalHour = 3600000;
		public const long IntervalDay = 86400000;

		static void Keep(PendingIntent aOperation)
		{
			Device.Alarms.Remove(aOperation);
			Device.Alarms.Add(aOperation);
		}

		public void Set(AlarmType nType, long nTriggerAtMillis, PendingIntent aOperation) => Keep(aOperation);
		public void SetExact(AlarmType nType, long nTriggerAtMillis, PendingIntent aOperation) => Keep(aOperation);
		public void SetAndAllowWhileIdle(AlarmType nType, long nTriggerAtMillis, PendingIntent aOperation) => Keep(aOperation);
		public void SetExactAndAllowWhileIdle(AlarmType nType, long nTriggerAtMillis, PendingIntent aOperation) => Keep(aOperation);
		public void SetRepeating(AlarmType nType, long nTriggerAtMillis, long nIntervalMillis, PendingIntent aOperation) => Keep(aOperation);
		public void SetInexactRepeating(AlarmType nType, long nTriggerAtMillis, long nIntervalMillis, PendingIntent aOperation) => Keep(aOperation);
		public void Cancel(PendingIntent aOperation) => Device.Alarms.Remove(aOperation);
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";

		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
			}
		}
	}

	public static class OpenableColumns
	{
		public const string DisplayName = "_display_name";
		public const string Size = "_size";
	}

	public static class Settings
	{
		public const string ActionSettings = "android.settings.SETTINGS";
		public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
		public const string ActionSecuritySettings = "android.settings.SECURITY_SETTINGS";
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
	}
}
