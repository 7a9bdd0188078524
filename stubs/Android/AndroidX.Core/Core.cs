// Stand-in for the Android platform: AndroidX Core (compat helpers, notifications, file provider uris).
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Widget;

namespace AndroidX.Core.App
{
	public class ActivityCompat : AndroidX.Core.Content.ContextCompat
	{
		public static void RequestPermissions(Android.App.Activity aActivity, string[] vsPermissions, int nRequestCode) => aActivity.RequestPermissions(vsPermissions, nRequestCode);
	}

	public class NotificationCompat : Java.Lang.Object
	{
		public const int PriorityDefault = 0;
		public const int VisibilityPrivate = 0;

		public interface IExtender : Android.Runtime.IJavaObject
		{
			Builder Extend(Builder aBuilder);
		}

		public abstract class Style : Java.Lang.Object
		{
			internal virtual void Apply(Notification aNotification) { }
		}

		public class BigTextStyle : Style
		{
			string m_sBigText;
			public BigTextStyle() { }
			public BigTextStyle BigText(string sText) { m_sBigText = sText; return this; }
			public BigTextStyle SetSummaryText(string sText) => this;
			internal override void Apply(Notification aNotification) => aNotification.BigText = m_sBigText;
		}

		public class WearableExtender : Java.Lang.Object, IExtender
		{
			public WearableExtender SetHintHideIcon(bool f) => this;
			public Builder Extend(Builder aBuilder) => aBuilder;
		}

		public class Builder : Java.Lang.Object
		{
			readonly Notification m_aNotification = new Notification();
			Style m_aStyle;

			public Builder(Context aContext, string sChannelId) { m_aNotification.ChannelId = sChannelId; }
			public Builder(Context aContext) { }

			public Builder SetContentTitle(string s) { m_aNotification.Title = s; return this; }
			public Builder SetContentTitle(Java.Lang.ICharSequence s) => SetContentTitle(s?.ToString());
			public Builder SetContentText(string s) { m_aNotification.Text = s; return this; }
			public Builder SetContentIntent(PendingIntent a) { m_aNotification.ContentIntent = a; return this; }
			public Builder SetAutoCancel(bool f) { m_aNotification.AutoCancel = f; return this; }
			public Builder SetGroup(string s) { m_aNotification.Group = s; return this; }
			public Builder SetSmallIcon(int n) => this;
			public Builder SetLargeIcon(Bitmap a) => this;
			public Builder SetColor(int n) => this;
			public Builder SetDefaults(int n) => this;
			public Builder SetPriority(int n) => this;
			public Builder SetVisibility(int n) => this;
			public Builder SetShowWhen(bool f) => this;
			public Builder SetStyle(Style a) { m_aStyle = a; return this; }
			public Builder Extend(IExtender a) => a.Extend(this);
			public Builder AddAction(int nIcon, string sTitle, PendingIntent a) { m_aNotification.Actions.Add((sTitle, a)); return this; }
			public Notification Build()
			{
				m_aStyle?.Apply(m_aNotification);
				return m_aNotification;
			}
		}
	}

	public class NotificationManagerCompat : Java.Lang.Object
	{
		readonly NotificationManager m_aManager;
		internal NotificationManagerCompat(Context aContext) { m_aManager = (NotificationManager)aContext.GetSystemService(Context.NotificationService); }
		public static NotificationManagerCompat From(Context aContext) => new NotificationManagerCompat(aContext);
		public void Notify(int nId, Notification aNotification) => m_aManager.Notify(nId, aNotification);
		public void Cancel(int nId) => m_aManager.Cancel(nId);
		public void CancelAll() => m_aManager.CancelAll();
		public bool AreNotificationsEnabled() => true;
	}

	/// <summary>Work queued for a background job; it runs on the device's queue.</summary>
	public abstract class JobIntentService : Service
	{
		protected JobIntentService() { }
		protected abstract void OnHandleWork(Intent aIntent);

		public override StartCommandResult OnStartCommand(Intent aIntent, StartCommandFlags nFlags, int nStartId)
		{
			OnHandleWork(aIntent);
			return StartCommandResult.NotSticky;
		}

		public static void EnqueueWork(Context aContext, ComponentName aComponent, int nJobId, Intent aWork)
		{
			var aIntent = new Intent(aWork) { ComponentType = aComponent.Type };
			aContext.StartService(aIntent);
		}
	}
}

namespace AndroidX.Core.Content
{
	public class ContextCompat : Java.Lang.Object
	{
		public static Permission CheckSelfPermission(Context aContext, string sPermission) => aContext.CheckSelfPermission(sPermission);
		public static int GetColor(Context aContext, int nResId) => aContext.Resources.GetColor(nResId).ToArgb();
		public static Drawable GetDrawable(Context aContext, int nResId) => aContext.Resources.GetDrawable(nResId);
	}

	/// <summary>content:// uris for the app's files, readable through the device's ContentResolver.</summary>
	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context aContext, string sAuthority, Java.IO.File aFile) => ContentStore.UriOf(sAuthority, aFile.Path);
	}
}

namespace AndroidX.Core.Graphics
{
	public static class ColorUtils
	{
		public static int SetAlphaComponent(int nColor, int nAlpha) => (nColor & 0x00ffffff) | (nAlpha << 24);
	}
}

namespace AndroidX.Core.Graphics.Drawable
{
	public static class DrawableCompat
	{
		public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable aDrawable) => aDrawable;
		public static void SetTint(Android.Graphics.Drawables.Drawable aDrawable, int nColor) => aDrawable.SetTint(nColor);
	}
}

namespace AndroidX.Core.Text
{
	public static class HtmlCompat
	{
		public static Android.Text.ISpanned FromHtml(string sSource, int nFlags) => Android.Text.Html.FromHtml(sSource);
	}
}

namespace AndroidX.Core.Widget
{
	public static class ImageViewCompat
	{
		public static void SetImageTintList(ImageView aView, ColorStateList aTint) => aView.ImageTintList = aTint;
	}
}
