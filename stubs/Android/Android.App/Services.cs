// Stand-in for the Android platform: services, notifications, alarms and pending intents. Notifications and
// alarms are kept on the device for the host to show; a pending intent is fired when the host (or a test) sends it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;

namespace Android.App
{
	public enum StartCommandResult { Sticky = 1, NotSticky = 2 }
	[Flags] public enum StartCommandFlags {  }

	public abstract class Service : ContextWrapper
	{
		static readonly Dictionary<Type, Service> s_vRunning = new Dictionary<Type, Service>();

		protected Service() : base(null) { }

		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent aIntent, StartCommandFlags nFlags, int nStartId) => StartCommandResult.Sticky;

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
	}

	public enum NotificationImportance { Default = 3 }
	[Flags] public enum NotificationDefaults { All = -1 }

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
		public NotificationChannel(string sId, string sName, NotificationImportance nImportance) { Id = sId; Name = sName; Importance = nImportance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public int LightColor { get; set; }
		public bool CanShowBadge { get; private set; } = true;
		public void SetShowBadge(bool f) => CanShowBadge = f;
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly Dictionary<string, NotificationChannel> s_vChannels = new Dictionary<string, NotificationChannel>();
		public void CreateNotificationChannel(NotificationChannel aChannel) => s_vChannels[aChannel.Id] = aChannel;
		public void Notify(int nId, Notification aNotification) => Device.Notifications[nId] = aNotification;
		public void Cancel(int nId) => Device.Notifications.Remove(nId);
		public void CancelAll() => Device.Notifications.Clear();
	}

	[Flags] public enum PendingIntentFlags { OneShot = 1073741824, UpdateCurrent = 134217728 }

	public sealed class PendingIntent : Java.Lang.Object
	{
		enum Kind { Activity, Broadcast, Service }
		readonly Kind m_nKind;
		readonly Context m_aContext;

		PendingIntent(Kind nKind, Context aContext, int nRequestCode, Intent aIntent) { m_nKind = nKind; m_aContext = aContext; RequestCode = nRequestCode; Intent = aIntent; }

		public Intent Intent { get; }
		public int RequestCode { get; }

		public static PendingIntent GetActivity(Context aContext, int nRequestCode, Intent aIntent, PendingIntentFlags nFlags) => new PendingIntent(Kind.Activity, aContext, nRequestCode, aIntent);
		public static PendingIntent GetBroadcast(Context aContext, int nRequestCode, Intent aIntent, PendingIntentFlags nFlags) => new PendingIntent(Kind.Broadcast, aContext, nRequestCode, aIntent);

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

		// Two pending intents are the same when kind, request code and intent target match (as filterEquals).
		public override bool Equals(object o) => o is PendingIntent p && p.m_nKind == m_nKind && p.RequestCode == RequestCode && p.Intent.ComponentType == Intent.ComponentType && p.Intent.Action == Intent.Action;
		public override int GetHashCode() => RequestCode;
	}

	public enum AlarmType { RtcWakeup = 0, ElapsedRealtimeWakeup = 2 }

	/// <summary>Alarms are kept on the device (Device.Alarms); the host or a test fires them with PendingIntent.Send.</summary>
	public class AlarmManager : Java.Lang.Object
	{
		static void Keep(PendingIntent aOperation)
		{
			Device.Alarms.Remove(aOperation);
			Device.Alarms.Add(aOperation);
		}

		public void Set(AlarmType nType, long nTriggerAtMillis, PendingIntent aOperation) => Keep(aOperation);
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
	}
}
